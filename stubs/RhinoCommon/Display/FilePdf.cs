// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: view capture settings and FilePdf, blank pages written through PDFsharp.
using System.Drawing;
using Rhino.Display;

namespace Rhino.Display
{
    /// <summary>How a view is captured: its page, the media size in pixels and the resolution.</summary>
    public class ViewCaptureSettings
    {
        /// <summary>How colours are printed; nothing is drawn, so it is only kept.</summary>
        public enum ColorMode
        {
            DisplayColor,
            PrintColor,
            BlackAndWhite
        }

        public ViewCaptureSettings(RhinoPageView sourcePageView, Size mediaSize, int dpi)
        {
            MediaSize = mediaSize;
            Resolution = dpi;
        }

        public Size MediaSize { get; }
        public double Resolution { get; }
        public bool RasterMode { get; set; }
        public ColorMode OutputColor { get; set; }
    }
}

namespace Rhino.FileIO
{
    /// <summary>A PDF of captured views: one page per view, of the captured size, with nothing drawn (no renderer).</summary>
    public class FilePdf
    {
        private readonly List<(double Width, double Height)> pages = new();

        private FilePdf()
        {
        }

        public static FilePdf Create() => new FilePdf();

        /// <summary>Adds a page of the media size (pixels at the resolution, in points); its index.</summary>
        public int AddPage(ViewCaptureSettings settings)
        {
            pages.Add((settings.MediaSize.Width * 72 / settings.Resolution, settings.MediaSize.Height * 72 / settings.Resolution));
            return pages.Count - 1;
        }

        /// <summary>Writes the pages, each blank, through PDFsharp.</summary>
        public void Write(string filename)
        {
            using var pdf = new PdfSharp.Pdf.PdfDocument();
            foreach (var (width, height) in pages)
            {
                var page = pdf.AddPage();
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(width);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(height);
            }
            pdf.Save(filename);
        }
    }
}
