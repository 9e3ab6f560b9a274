using System.IO;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Extgstate;
using iText.Kernel.Pdf.Xobject;
using iText.Kernel.Geom;

namespace TelraVik.Services
{
    /// <summary>
    /// Overlays the first page of two PDFs, with the second (PDF2) above the first (PDF1).
    /// If <paramref name="useOverlayBlend"/> is true, applies the Overlay blend mode to PDF2;
    /// otherwise uses Normal blend.
    /// </summary>
    internal static class PdfOverlayHelper
    {
        /// <summary>
        /// Compose output = Page1 with Page2 drawn on top. Page 2 uses Overlay blend when requested.
        /// </summary>
        /// <param name="inputPath1">PDF 1 (usually grayscale linework)</param>
        /// <param name="inputPath2">PDF 2 (solid fills), drawn on top</param>
        /// <param name="outputPath">Where to save the resulting PDF</param>
        /// <param name="useOverlayBlend">Apply the Overlay blend mode to PDF2</param>
        internal static void Overlay(string inputPath1, string inputPath2, string outputPath, bool useOverlayBlend = true)
        {
            // These checks run before any file is opened, so a missing input never creates or
            // truncates the output file.
            if (!File.Exists(inputPath1)) throw new FileNotFoundException(inputPath1);
            if (!File.Exists(inputPath2)) throw new FileNotFoundException(inputPath2);

            using var pdf1Doc = new PdfDocument(new PdfReader(inputPath1));
            using var pdf2Doc = new PdfDocument(new PdfReader(inputPath2));
            // Declared last, so it is disposed first while both sources are still open. Disposal
            // closes and writes the output, replacing any existing file at that path.
            using var outDoc  = new PdfDocument(new PdfWriter(outputPath));

            // Only the first page of each input is used; any other pages are ignored.
            var page1 = pdf1Doc.GetPage(1);
            var page2 = pdf2Doc.GetPage(1);

            // Prepare canvas size to Page 1's size
            var canvas = new PdfCanvas(outDoc.AddNewPage(new PageSize(page1.GetPageSize())));

            // Get each page as a Form XObject
            var xObj1 = page1.CopyAsFormXObject(outDoc);
            // Both pages are copied as Form XObjects belonging to the output document, so their
            // resources travel with them.
            var xObj2 = page2.CopyAsFormXObject(outDoc);

            // Draw Page 1 at origin (0,0)
            canvas.AddXObjectAt(xObj1, 0, 0);

            if (useOverlayBlend)
            {
                // --- Apply Overlay blend to Page 2 ----------------------
                var gs = new PdfExtGState().SetBlendMode(PdfName.Overlay);

                // Save and restore confine the blend mode to page 2, so page 1 keeps normal
                // compositing.
                canvas.SaveState();
                canvas.SetExtGState(gs);
                canvas.AddXObjectAt(xObj2, 0, 0);
                canvas.RestoreState();
            }
            else
            {
                // Normal compositing: simple stack of page 2 above page 1
                canvas.AddXObjectAt(xObj2, 0, 0);
            }
        }
    }
}
