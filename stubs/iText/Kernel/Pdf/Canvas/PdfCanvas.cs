// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

using iText.Kernel.Pdf.Extgstate;
using iText.Kernel.Pdf.Xobject;
using PdfSharp.Drawing;

namespace iText.Kernel.Pdf.Canvas
{
    /// <summary>
    /// Draws on one page of a written document, through a PDFsharp XGraphics.
    /// </summary>
    public class PdfCanvas
    {
        private readonly PdfPage page;
        private readonly XGraphics gfx;

        /// <summary>
        /// A canvas appending to the page's content.
        /// </summary>
        public PdfCanvas(PdfPage page)
        {
            this.page = page;
            gfx = XGraphics.FromPdfPage(page.Page);
            page.Document.AddCanvas(this);
        }

        /// <summary>
        /// Draws the form with its lower-left corner at (x, y) in PDF points.
        /// </summary>
        public PdfCanvas AddXObjectAt(PdfFormXObject xObject, float x, float y)
        {
            var form = xObject.Form;
            form.PageNumber = xObject.PageNumber;
            // XGraphics measures y downwards from the top of the page.
            double top = gfx.PageSize.Height - y - form.PointHeight;
            gfx.DrawImage(form, x, top);
            return this;
        }

        /// <summary>
        /// Saves the graphics state (q).
        /// </summary>
        public PdfCanvas SaveState()
        {
            gfx.Save();
            return this;
        }

        /// <summary>
        /// Restores the last saved graphics state (Q).
        /// </summary>
        public PdfCanvas RestoreState()
        {
            gfx.Restore();
            return this;
        }

        /// <summary>
        /// Adds the state to the page's resources and applies it (gs).
        /// </summary>
        public PdfCanvas SetExtGState(PdfExtGState extGState)
        {
            var output = page.Document.Output;
            var state = new PdfSharp.Pdf.Advanced.PdfExtGState(output);
            if (extGState.BlendMode != null)
            {
                state.Elements.SetName("/BM", "/" + extGState.BlendMode.Value);
            }
            output.Internals.AddObject(state);
            string name = page.Page.Resources.AddExtGState(state);
            gfx.Internals.ContentStringBuilder.Append(name + " gs\n");
            return this;
        }

        /// <summary>
        /// Ends the drawing, writing the content to the page.
        /// </summary>
        internal void Finish()
        {
            gfx.Dispose();
        }
    }
}
