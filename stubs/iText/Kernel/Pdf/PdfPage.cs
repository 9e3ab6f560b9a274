// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

using iText.Kernel.Geom;
using iText.Kernel.Pdf.Xobject;

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// One page of a <see cref="PdfDocument"/>.
    /// </summary>
    public class PdfPage
    {
        internal PdfPage(PdfDocument document, PdfSharp.Pdf.PdfPage page, int number)
        {
            Document = document;
            Page = page;
            Number = number;
        }

        internal PdfDocument Document { get; }

        internal PdfSharp.Pdf.PdfPage Page { get; }

        /// <summary>
        /// The 1-based page number.
        /// </summary>
        internal int Number { get; }

        /// <summary>
        /// The page's media box.
        /// </summary>
        public Rectangle GetPageSize()
        {
            var box = Page.MediaBox;
            return new Rectangle(box.X1, box.Y1, box.Width, box.Height);
        }

        /// <summary>
        /// This page as a form XObject to draw in <paramref name="toDocument"/>; PDFsharp copies
        /// the page and its resources into that document when the form is drawn.
        /// </summary>
        public PdfFormXObject CopyAsFormXObject(PdfDocument toDocument)
        {
            return new PdfFormXObject(Document.Form, Number);
        }
    }
}
