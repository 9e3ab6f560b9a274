// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: views, layouts (page views) and their details.
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>A model view: one viewport. Nothing is drawn.</summary>
    public class RhinoView
    {
        internal RhinoView(RhinoDoc doc, RhinoViewport mainViewport)
        {
            Document = doc;
            MainViewport = mainViewport;
        }

        /// <summary>Whether views repaint; the stand-in draws nothing either way.</summary>
        public static bool EnableDrawing { get; set; } = true;

        public RhinoDoc Document { get; }
        public RhinoViewport MainViewport { get; }

        /// <summary>The viewport commands work in: the main one, or a layout's active detail.</summary>
        public virtual RhinoViewport ActiveViewport => MainViewport;

        public void Redraw()
        {
        }
    }

    /// <summary>
    /// A layout: a page of PageWidth × PageHeight page units, shown at 96 pixels an inch, whose main
    /// viewport looks down on the page. Its details are the page-space DetailViewObjects of that viewport.
    /// </summary>
    public class RhinoPageView : RhinoView
    {
        private Guid activeDetailId;

        internal RhinoPageView(RhinoDoc doc, string pageName, double pageWidth, double pageHeight)
            : base(doc, NewViewport(doc, pageName, pageWidth, pageHeight))
        {
            PageWidth = pageWidth;
            PageHeight = pageHeight;
            MainViewport.SetToPlanView(new Point3d(pageWidth / 2, pageHeight / 2, 0), Vector3d.XAxis, Vector3d.YAxis, false);
            MainViewport.HalfHeight = pageHeight / 2;
        }

        /// <summary>The page's name, which is its main viewport's name.</summary>
        public string PageName
        {
            get => MainViewport.Name;
            set => MainViewport.Name = value;
        }

        public double PageWidth { get; }
        public double PageHeight { get; }

        public override RhinoViewport ActiveViewport => ActiveDetail?.Viewport ?? MainViewport;

        /// <summary>The active detail, or null when the page itself is active.</summary>
        public DetailViewObject ActiveDetail => GetDetailViews().FirstOrDefault(d => d.Id == activeDetailId);

        public DetailViewObject[] GetDetailViews() =>
            Document.Objects.OfType<DetailViewObject>().Where(d => d.Attributes.ViewportId == MainViewport.Id).ToArray();

        /// <summary>
        /// Adds a detail named title over the page rectangle between the corners, a top view zoomed to the model (Top is the
        /// only projection the plug-in asks for); null for an empty rectangle.
        /// </summary>
        public DetailViewObject AddDetailView(string title, Point2d corner0, Point2d corner1, DefinedViewportProjection initialProjection)
        {
            var min = new Point3d(Math.Min(corner0.X, corner1.X), Math.Min(corner0.Y, corner1.Y), 0);
            var max = new Point3d(Math.Max(corner0.X, corner1.X), Math.Max(corner0.Y, corner1.Y), 0);
            if (max.X <= min.X || max.Y <= min.Y)
            {
                return null;
            }
            var viewport = NewViewport(Document, title, max.X - min.X, max.Y - min.Y);
            viewport.SetToPlanView(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, false);
            viewport.ZoomExtents();
            return AddDetail(new DetailView(min, max, viewport, Document), new ObjectAttributes { Name = title });
        }

        /// <summary>Makes the detail active, so that ActiveViewport is its viewport; false when it is not on this page.</summary>
        public bool SetActiveDetail(Guid detailId)
        {
            if (GetDetailViews().All(d => d.Id != detailId))
            {
                return false;
            }
            activeDetailId = detailId;
            return true;
        }

        public void SetPageAsActive() => activeDetailId = Guid.Empty;

        /// <summary>A new layout of the same page, made the active view; with duplicatePageGeometry its details are copied.</summary>
        public RhinoPageView Duplicate(bool duplicatePageGeometry)
        {
            var copy = Document.Views.AddPageView(PageName, PageWidth, PageHeight);
            foreach (var detail in duplicatePageGeometry ? GetDetailViews() : Array.Empty<DetailViewObject>())
            {
                var geometry = detail.DetailGeometry;
                copy.AddDetail(new DetailView(geometry.Min, geometry.Max, detail.Viewport.Duplicate(), Document), detail.Attributes);
            }
            return copy;
        }

        /// <summary>Closes the layout and deletes the objects on its page; false when it was not open.</summary>
        public bool Close()
        {
            foreach (var obj in Document.Objects.Where(o => o.Attributes.Space == ActiveSpace.PageSpace && o.Attributes.ViewportId == MainViewport.Id))
            {
                Document.Objects.Delete(obj.Id, true);
            }
            return Document.Views.Remove(this);
        }

        private DetailViewObject AddDetail(DetailView geometry, ObjectAttributes attributes)
        {
            attributes = attributes.Duplicate();
            attributes.Space = ActiveSpace.PageSpace;
            attributes.ViewportId = MainViewport.Id;
            return (DetailViewObject)Document.Objects.FindId(Document.Objects.AddRhinoObject(new DetailViewObject(geometry), attributes));
        }

        /// <summary>A wireframe viewport over width × height page units at 96 pixels an inch.</summary>
        private static RhinoViewport NewViewport(RhinoDoc doc, string name, double width, double height)
        {
            var pixelsPerUnit = 96 * RhinoMath.UnitScale(doc.PageUnitSystem, UnitSystem.Inches);
            return new RhinoViewport(doc, name, (int)Math.Round(width * pixelsPerUnit), (int)Math.Round(height * pixelsPerUnit), width / height, DisplayModeDescription.FindByName("Wireframe"));
        }
    }
}
