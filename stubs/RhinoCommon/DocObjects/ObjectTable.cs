// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the object table (add, find, delete, undelete, replace, transform, selection).
using System.Collections;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's objects in creation order. Enumeration walks a snapshot, so the table may change meanwhile.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> objects = new();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => ((IEnumerable<RhinoObject>)objects.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Adds an object made by the stand-in: a new id, this document, a copy of the attributes (defaults when null).</summary>
        internal Guid AddRhinoObject(RhinoObject obj, ObjectAttributes attributes)
        {
            obj.Id = Guid.NewGuid();
            obj.Document = doc;
            obj.Attributes = attributes?.Duplicate() ?? new ObjectAttributes();
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddLine(Line line, ObjectAttributes attributes) =>
            AddRhinoObject(new CurveObject(new LineCurve(line)), attributes);

        public Guid AddCurve(Curve curve, ObjectAttributes attributes) =>
            AddRhinoObject(new CurveObject((Curve)curve.Duplicate()), attributes);

        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) =>
            AddRhinoObject(new BrepObject((Brep)brep.Duplicate()), attributes);

        public Guid AddText(TextEntity text, ObjectAttributes attributes) =>
            AddRhinoObject(new TextObject((TextEntity)text.Duplicate()), attributes);

        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) =>
            AddRhinoObject(new TextDotObject(new TextDot(text, location)), attributes);

        public Guid AddClippingPlaneSurface(ClippingPlaneSurface clippingPlane, ObjectAttributes attributes, HistoryRecord history, bool reference) =>
            AddRhinoObject(new ClippingPlaneObject((ClippingPlaneSurface)clippingPlane.Duplicate()), attributes);

        /// <summary>The object with this id, or null.</summary>
        public RhinoObject FindId(Guid id) => objects.Find(o => o.Id == id);

        /// <summary>The objects whose own layer is this one (sublayers not included).</summary>
        public RhinoObject[] FindByLayer(Layer layer) => objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();

        public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) => objects.Where(o => (o.ObjectType & typeFilter) != 0).ToArray();

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => objects.Where(o => o.IsSelected(false) > 0).ToArray();

        /// <summary>Unselects every object; returns how many were selected.</summary>
        public int UnselectAll()
        {
            var selected = objects.Where(o => o.IsSelected(false) > 0).ToList();
            selected.ForEach(o => o.Select(false));
            return selected.Count;
        }

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null)
            {
                return false;
            }
            objects.Remove(obj);
            obj.IsDeleted = true;
            return true;
        }

        /// <summary>Puts a deleted object of this document back, at the end of the table.</summary>
        public bool Undelete(RhinoObject obj)
        {
            if (obj?.Document != doc || !obj.IsDeleted)
            {
                return false;
            }
            obj.IsDeleted = false;
            objects.Add(obj);
            return true;
        }

        /// <summary>Replaces the object's geometry, keeping its id and attributes.</summary>
        public bool Replace(Guid objectId, TextDot dot)
        {
            var obj = FindId(objectId);
            return obj != null && Swap(obj, dot.Duplicate()) != Guid.Empty;
        }

        /// <summary>
        /// Replaces the object by one with transformed geometry (same id, attributes, clipped viewports; the old
        /// instance is stale). Every caller passes deleteOriginal true, so no copy is ever added.
        /// </summary>
        public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
        {
            if (obj?.Document != doc || obj.IsDeleted)
            {
                return Guid.Empty;
            }
            var geometry = obj.Geometry.Duplicate();
            return geometry.Transform(xform) ? Swap(obj, geometry) : Guid.Empty;
        }

        private Guid Swap(RhinoObject old, GeometryBase geometry)
        {
            var replacement = old.WithGeometry(geometry);
            objects[objects.IndexOf(old)] = replacement;
            old.IsDeleted = true;
            return replacement.Id;
        }
    }
}
