// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: layout details (the page rectangle geometry and its object).
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Geometry
{
    /// <summary>A detail's geometry: its rectangle on the page (page units, z = 0) and the viewport shown in it.</summary>
    public class DetailView : GeometryBase
    {
        private readonly RhinoDoc doc;

        internal DetailView(Point3d min, Point3d max, RhinoViewport viewport, RhinoDoc doc)
        {
            Min = min;
            Max = max;
            Viewport = viewport;
            this.doc = doc;
        }

        internal Point3d Min { get; private set; }
        internal Point3d Max { get; private set; }
        internal RhinoViewport Viewport { get; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Min, Max);

        /// <summary>Moves the rectangle on the page; the viewport keeps its camera.</summary>
        public override bool Transform(Transform xform)
        {
            var box = new BoundingBox(new[] { xform * Min, xform * Max });
            Min = box.Min;
            Max = box.Max;
            return true;
        }

        /// <summary>
        /// Makes pageLength (pageUnits) on the page show modelLength (modelUnits) of the model, by
        /// sizing the parallel view around its target; false for a perspective view.
        /// </summary>
        public bool SetScale(double modelLength, UnitSystem modelUnits, double pageLength, UnitSystem pageUnits)
        {
            if (!Viewport.IsParallelProjection || modelLength <= 0 || pageLength <= 0)
            {
                return false;
            }
            var halfHeight = (Max.Y - Min.Y) / 2 * RhinoMath.UnitScale(doc.PageUnitSystem, pageUnits);
            Viewport.HalfHeight = halfHeight * modelLength / pageLength * RhinoMath.UnitScale(modelUnits, doc.ModelUnitSystem);
            return true;
        }

        /// <summary>A length on the page over the model length it shows at the target (both in metres): 0.01 at 1:100.</summary>
        public double PageToModelRatio =>
            (Max.Y - Min.Y) * RhinoMath.UnitScale(doc.PageUnitSystem, UnitSystem.Meters) / (2 * Viewport.HalfHeight * RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters));
    }
}

namespace Rhino.DocObjects
{
    /// <summary>A detail on a layout: a page-space object whose viewport shows the model.</summary>
    public class DetailViewObject : RhinoObject
    {
        internal DetailViewObject(DetailView detail) : base(detail)
        {
        }

        public DetailView DetailGeometry => (DetailView)Geometry;
        public RhinoViewport Viewport => DetailGeometry.Viewport;

        /// <summary>The title of the detail's viewport.</summary>
        public string DescriptiveTitle => Viewport.Name;

        /// <summary>Keeps the viewport's camera and display mode (the viewport is live, so this only checks the object is current).</summary>
        public bool CommitViewportChanges() => CommitChanges();
    }
}
