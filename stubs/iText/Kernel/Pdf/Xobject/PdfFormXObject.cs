// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

using PdfSharp.Drawing;

namespace iText.Kernel.Pdf.Xobject
{
    /// <summary>
    /// A page of another PDF, drawn as a form XObject.
    /// </summary>
    public class PdfFormXObject
    {
        internal PdfFormXObject(XPdfForm form, int pageNumber)
        {
            Form = form;
            PageNumber = pageNumber;
        }

        /// <summary>
        /// The source document's pages.
        /// </summary>
        internal XPdfForm Form { get; }

        /// <summary>
        /// The 1-based number of the page this form shows.
        /// </summary>
        internal int PageNumber { get; }
    }
}
