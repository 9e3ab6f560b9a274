// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the document's view table and named-view table.
using System.Collections;
using Rhino.Display;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public partial class RhinoDoc
    {
        private ViewTable views;
        private NamedViewTable namedViews;

        /// <summary>The open views; a new document has one model view, "Perspective".</summary>
        public ViewTable Views => views ??= new ViewTable(this);

        public NamedViewTable NamedViews => namedViews ??= new NamedViewTable(this);
    }
}

namespace Rhino.DocObjects
{
    /// <summary>A named view: a name and a saved camera.</summary>
    public class ViewInfo
    {
        internal ViewInfo(string name, RhinoViewport camera)
        {
            Name = name;
            Camera = camera;
        }

        public string Name { get; }
        internal RhinoViewport Camera { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The open views (model views and layouts) in the order they were opened, and the active one.</summary>
    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoView> views = new();
        private RhinoView activeView;

        internal ViewTable(RhinoDoc doc)
        {
            this.doc = doc;
            activeView = new RhinoView(doc, new RhinoViewport(doc, "Perspective", 800, 600, 800 / 600.0, DisplayModeDescription.FindByName("Shaded")));
            views.Add(activeView);
        }

        /// <summary>The view commands work in; only an open view can be made active.</summary>
        public RhinoView ActiveView
        {
            get => activeView;
            set => activeView = views.Contains(value) ? value : activeView;
        }

        public RhinoPageView[] GetPageViews() => views.OfType<RhinoPageView>().ToArray();

        /// <summary>Opens a new layout of that page size (page units) and makes it the active view.</summary>
        public RhinoPageView AddPageView(string title, double pageWidth, double pageHeight)
        {
            if (pageWidth <= 0 || pageHeight <= 0)
            {
                return null;
            }
            var page = new RhinoPageView(doc, title, pageWidth, pageHeight);
            views.Add(page);
            activeView = page;
            return page;
        }

        public void Redraw()
        {
        }

        public IEnumerator<RhinoView> GetEnumerator() => views.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Closes a view; the first open view becomes active when it was the active one.</summary>
        internal bool Remove(RhinoView view)
        {
            if (!views.Remove(view))
            {
                return false;
            }
            activeView = activeView == view ? views.FirstOrDefault() : activeView;
            return true;
        }

        /// <summary>The viewport with that id: a view's main viewport or a detail's.</summary>
        internal RhinoViewport FindViewport(Guid viewportId) =>
            views.Select(v => v.MainViewport).Concat(doc.Objects.OfType<DetailViewObject>().Select(d => d.Viewport)).FirstOrDefault(v => v.Id == viewportId);
    }

    /// <summary>Named views: saved viewport cameras, found by name in any case.</summary>
    public class NamedViewTable : IEnumerable<ViewInfo>
    {
        private readonly RhinoDoc doc;
        private readonly List<ViewInfo> namedViews = new();

        internal NamedViewTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        public int Count => namedViews.Count;

        public ViewInfo this[int index] => namedViews[index];

        /// <summary>The index of the named view, or -1.</summary>
        public int FindByName(string name) => namedViews.FindIndex(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Saves the camera of the viewport with that id under the name (replacing one of that name); its index, or -1.</summary>
        public int Add(string name, Guid viewportId)
        {
            var viewport = doc.Views.FindViewport(viewportId);
            if (string.IsNullOrEmpty(name) || viewport == null)
            {
                return -1;
            }
            var index = FindByName(name);
            var view = new ViewInfo(name, viewport.Duplicate());
            if (index < 0)
            {
                namedViews.Add(view);
                return namedViews.Count - 1;
            }
            namedViews[index] = view;
            return index;
        }

        /// <summary>Puts the saved camera into the viewport.</summary>
        public bool Restore(int index, RhinoViewport viewport)
        {
            if (index < 0 || index >= namedViews.Count || viewport == null)
            {
                return false;
            }
            viewport.CopyCameraFrom(namedViews[index].Camera);
            return true;
        }

        public IEnumerator<ViewInfo> GetEnumerator() => namedViews.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
