// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas;
using PdfSharp.Drawing;

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// A PDF being read (from a <see cref="PdfReader"/>) or written (to a <see cref="PdfWriter"/>).
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private readonly PdfReader reader;
        private readonly PdfWriter writer;
        private readonly List<PdfCanvas> canvases = new List<PdfCanvas>();

        /// <summary>
        /// A document read from an existing PDF.
        /// </summary>
        public PdfDocument(PdfReader reader)
        {
            this.reader = reader;
            Form = XPdfForm.FromStream(reader.Stream);
        }

        /// <summary>
        /// A new, empty document, saved when disposed.
        /// </summary>
        public PdfDocument(PdfWriter writer)
        {
            this.writer = writer;
            Output = new PdfSharp.Pdf.PdfDocument();
        }

        /// <summary>
        /// The pages of a read document, drawable as forms.
        /// </summary>
        internal XPdfForm Form { get; }

        /// <summary>
        /// The PDFsharp document being written.
        /// </summary>
        internal PdfSharp.Pdf.PdfDocument Output { get; }

        /// <summary>
        /// The page with the given 1-based number of a read document.
        /// </summary>
        public PdfPage GetPage(int pageNum)
        {
            Form.PageNumber = pageNum;
            return new PdfPage(this, Form.Page, pageNum);
        }

        /// <summary>
        /// Adds a page of the given size at the end of a written document.
        /// </summary>
        public PdfPage AddNewPage(PageSize pageSize)
        {
            var page = Output.AddPage();
            page.MediaBox = new PdfSharp.Pdf.PdfRectangle(
                new XRect(pageSize.X, pageSize.Y, pageSize.Width, pageSize.Height));
            return new PdfPage(this, page, Output.PageCount);
        }

        /// <summary>
        /// Keeps a canvas so that its drawing is finished before the document is saved.
        /// </summary>
        internal void AddCanvas(PdfCanvas canvas)
        {
            canvases.Add(canvas);
        }

        /// <summary>
        /// Saves a written document to its file; closes a read one.
        /// </summary>
        public void Dispose()
        {
            if (Output != null)
            {
                foreach (var canvas in canvases)
                {
                    canvas.Finish();
                }
                canvases.Clear();
                Output.Save(writer.Path);
                Output.Dispose();
            }
            else
            {
                Form.Dispose();
                reader.Stream.Dispose();
            }
        }
    }
}
