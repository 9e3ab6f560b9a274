// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

namespace iText.Kernel.Geom
{
    /// <summary>
    /// The size of a new page.
    /// </summary>
    public class PageSize : Rectangle
    {
        /// <summary>
        /// A page size equal to the given rectangle.
        /// </summary>
        public PageSize(Rectangle rect)
            : base(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }
    }
}
