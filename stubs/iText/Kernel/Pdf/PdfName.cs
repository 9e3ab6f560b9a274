// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// A PDF name object, such as a blend mode.
    /// </summary>
    public class PdfName
    {
        /// <summary>
        /// The Overlay blend mode.
        /// </summary>
        public static readonly PdfName Overlay = new PdfName("Overlay");

        private PdfName(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The name without its leading slash.
        /// </summary>
        internal string Value { get; }
    }
}
