// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: view capture settings and FilePdf, a blank-page PDF writer.
using System.Drawing;
using System.Text;
using Rhino.Display;

namespace Rhino.Display
{
    /// <summary>How a view is captured: its page, the media size in pixels and the resolution.</summary>
    public class ViewCaptureSettings
    {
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

        /// <summary>Writes the pages as a PDF 1.4 file: catalog, page tree, one empty content stream shared by the pages.</summary>
        public void Write(string filename)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{i + 4} 0 R"))}] /Count {pages.Count} >>",
                "<< /Length 0 >>\nstream\n\nendstream",
            };
            objects.AddRange(pages.Select(p => FormattableString.Invariant(
                $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {p.Width:0.###} {p.Height:0.###}] /Resources << >> /Contents 3 0 R >>")));
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(filename, pdf.ToString(), Encoding.ASCII);
        }
    }
}
