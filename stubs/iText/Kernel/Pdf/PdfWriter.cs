// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// Names the file a new PDF is written to when its document is disposed.
    /// </summary>
    public class PdfWriter
    {
        /// <summary>
        /// Writes to the given file; nothing is written before the document is disposed.
        /// </summary>
        public PdfWriter(string filename)
        {
            Path = filename;
        }

        internal string Path { get; }
    }
}
