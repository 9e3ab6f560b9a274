// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

using System.IO;

namespace iText.Kernel.Pdf
{
    /// <summary>
    /// Opens an existing PDF file for reading.
    /// </summary>
    public class PdfReader
    {
        /// <summary>
        /// Opens the file; throws if it cannot be opened.
        /// </summary>
        public PdfReader(string filename)
        {
            Stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        internal FileStream Stream { get; }
    }
}
