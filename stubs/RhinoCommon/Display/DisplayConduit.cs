// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: display conduits and the drawing calls, which draw nothing.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>Extra drawing in the views; no renderer is rebuilt, so an enabled conduit is never called.</summary>
    public class DisplayConduit
    {
        public bool Enabled { get; set; }

        protected virtual void DrawForeground(DrawEventArgs e)
        {
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
        }
    }

    /// <summary>What a conduit's drawing call gets; never made here (see <see cref="DisplayConduit"/>).</summary>
    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs()
        {
        }

        public DisplayPipeline Display { get; }
    }

    /// <summary>What a conduit's bounding-box call gets; never made here.</summary>
    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        public void IncludeBoundingBox(BoundingBox box)
        {
        }
    }

    /// <summary>Drawing calls; they draw nothing.</summary>
    public class DisplayPipeline
    {
        private DisplayPipeline()
        {
        }

        public void DrawLine(Line line, Color color, int thickness)
        {
        }

        public void DrawLine(Point3d from, Point3d to, Color color, int thickness)
        {
        }

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
        }

        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface)
        {
        }
    }
}
