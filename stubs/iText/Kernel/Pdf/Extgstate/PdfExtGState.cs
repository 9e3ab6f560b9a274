// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

namespace iText.Kernel.Pdf.Extgstate
{
    /// <summary>
    /// Graphics state parameters set together, here only the blend mode.
    /// </summary>
    public class PdfExtGState
    {
        /// <summary>
        /// The blend mode, or null for none.
        /// </summary>
        internal PdfName BlendMode { get; private set; }

        /// <summary>
        /// Sets the blend mode (/BM).
        /// </summary>
        public PdfExtGState SetBlendMode(PdfName blendMode)
        {
            BlendMode = blendMode;
            return this;
        }
    }
}
