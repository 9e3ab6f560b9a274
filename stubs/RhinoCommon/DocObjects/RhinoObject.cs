// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: document objects (RhinoObject and its kinds) and ObjRef.
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// An object of a document: geometry, attributes, selection. Replace and Transform put a new instance
    /// with the same id in the table; the old one is then deleted (stale).
    /// </summary>
    public class RhinoObject
    {
        private bool selected;

        internal RhinoObject(GeometryBase geometry)
        {
            Geometry = geometry;
        }

        public Guid Id { get; internal set; }
        public RhinoDoc Document { get; internal set; }

        /// <summary>The live attributes; changes are kept by <see cref="CommitChanges"/>.</summary>
        public ObjectAttributes Attributes { get; internal set; }

        /// <summary>The live geometry; edits in place are kept by <see cref="CommitChanges"/>.</summary>
        public GeometryBase Geometry { get; private set; }

        public string Name => Attributes.Name;
        public bool IsDeleted { get; internal set; }
        public bool IsHidden => Attributes.Mode == ObjectMode.Hidden;
        public bool IsLocked => Attributes.Mode == ObjectMode.Locked;

        public ObjectType ObjectType => this switch
        {
            CurveObject => ObjectType.Curve,
            BrepObject => ObjectType.Brep,
            TextObject => ObjectType.Annotation,
            TextDotObject => ObjectType.TextDot,
            ClippingPlaneObject => ObjectType.ClipPlane,
            DetailViewObject => ObjectType.Detail,
            _ => ObjectType.None
        };

        /// <summary>True while this instance is the document's object; false once deleted or replaced.</summary>
        public bool CommitChanges() => !IsDeleted && Document != null;

        /// <summary>Selects or unselects; returns 1 when the object is selected afterwards, else 0.</summary>
        public int Select(bool on)
        {
            selected = on && !IsDeleted;
            return IsSelected(false);
        }

        public int IsSelected(bool checkSubObjects) => selected && !IsDeleted ? 1 : 0;

        /// <summary>The union of the objects' tight bounding boxes; false when none is valid.</summary>
        public static bool GetTightBoundingBox(IEnumerable<RhinoObject> rhinoObjects, out BoundingBox boundingBox)
        {
            boundingBox = BoundingBox.Empty;
            foreach (var obj in rhinoObjects)
            {
                if (obj?.Geometry != null)
                {
                    boundingBox.Union(obj.Geometry.GetBoundingBox(true));
                }
            }
            return boundingBox.IsValid;
        }

        /// <summary>A copy of this object (same id, kind and selection) holding other geometry and a copy of the attributes.</summary>
        internal virtual RhinoObject WithGeometry(GeometryBase geometry)
        {
            var copy = (RhinoObject)MemberwiseClone();
            copy.Geometry = geometry;
            copy.Attributes = Attributes.Duplicate();
            return copy;
        }
    }

    /// <summary>A curve in the document.</summary>
    public class CurveObject : RhinoObject
    {
        internal CurveObject(Curve curve) : base(curve)
        {
        }
    }

    /// <summary>A brep in the document.</summary>
    public class BrepObject : RhinoObject
    {
        internal BrepObject(Brep brep) : base(brep)
        {
        }
    }

    /// <summary>A text entity in the document.</summary>
    public class TextObject : RhinoObject
    {
        internal TextObject(TextEntity text) : base(text)
        {
        }

        public TextEntity TextGeometry => (TextEntity)Geometry;
    }

    /// <summary>A text dot in the document.</summary>
    public class TextDotObject : RhinoObject
    {
        internal TextDotObject(TextDot dot) : base(dot)
        {
        }
    }

    /// <summary>A clipping plane; the viewports it clips are kept by its surface.</summary>
    public class ClippingPlaneObject : RhinoObject
    {
        internal ClippingPlaneObject(ClippingPlaneSurface surface) : base(surface)
        {
        }

        public ClippingPlaneSurface ClippingPlaneGeometry => (ClippingPlaneSurface)Geometry;

        /// <summary>Makes the plane clip a viewport; true only when it did not clip it yet.</summary>
        public bool AddClipViewport(RhinoViewport viewport, bool commit) => ClippingPlaneGeometry.AddClipViewportId(viewport.Id);

        /// <summary>Stops the plane clipping a viewport; true only when it clipped it.</summary>
        public bool RemoveClipViewport(RhinoViewport viewport, bool updateViewport) => ClippingPlaneGeometry.RemoveClipViewportId(viewport.Id);
    }

    /// <summary>A reference to a document object by id.</summary>
    public class ObjRef
    {
        private readonly RhinoDoc doc;

        public ObjRef(RhinoObject rhinoObject)
        {
            doc = rhinoObject.Document;
            ObjectId = rhinoObject.Id;
        }

        public Guid ObjectId { get; }

        /// <summary>The document's current object with this id, or null.</summary>
        public RhinoObject Object() => doc?.Objects.FindId(ObjectId);
    }
}
