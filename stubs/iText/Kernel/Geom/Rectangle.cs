// Stand-in replacing iText 7 for TelraVik: hands the work to PDFsharp.

namespace iText.Kernel.Geom
{
    /// <summary>
    /// A rectangle in PDF points: lower-left corner, width and height.
    /// </summary>
    public class Rectangle
    {
        internal Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal double X { get; }

        internal double Y { get; }

        internal double Width { get; }

        internal double Height { get; }
    }
}
