// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: viewports with a camera, display modes, defined projections.
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>Projections a new detail can start with.</summary>
    public enum DefinedViewportProjection
    {
        Top = 1
    }

    /// <summary>A display mode; only Rhino's stock modes exist.</summary>
    public class DisplayModeDescription
    {
        private static readonly DisplayModeDescription[] Stock = new[]
        {
            "Wireframe", "Shaded", "Rendered", "Ghosted", "X-Ray", "Technical", "Artistic", "Pen", "Arctic", "Raytraced", "Monochrome"
        }.Select(name => new DisplayModeDescription(name)).ToArray();

        private DisplayModeDescription(string englishName)
        {
            EnglishName = englishName;
        }

        public string EnglishName { get; }

        /// <summary>The stock mode of that English name (any case), or null.</summary>
        public static DisplayModeDescription FindByName(string englishName) =>
            Stock.FirstOrDefault(m => string.Equals(m.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A viewport: a camera (location, direction, up, target; parallel, perspective or parallel reflected)
    /// and the pixel rectangle it draws in. A perspective frustum is 24 mm film high behind the lens.
    /// </summary>
    public class RhinoViewport
    {
        private struct Camera
        {
            public Point3d Location, Target;
            public Vector3d Direction, Up;
            public bool Parallel, Reflected;
            public double Lens, HalfHeight;
        }

        private readonly RhinoDoc doc;
        private Camera cam;
        private double aspect;

        /// <summary>A perspective viewport looking at the origin, width × height pixels, of that width / height ratio.</summary>
        internal RhinoViewport(RhinoDoc doc, string name, int width, int height, double aspect, DisplayModeDescription mode)
        {
            this.doc = doc;
            Name = name;
            Bounds = new Rectangle(0, 0, width, height);
            this.aspect = aspect;
            DisplayMode = mode;
            cam = new Camera { Location = new Point3d(30, -40, 25), Up = Vector3d.ZAxis, Lens = 50 };
            SetCameraDirection(Point3d.Origin - cam.Location, false);
        }

        public Guid Id { get; private set; } = Guid.NewGuid();
        public string Name { get; set; }
        public DisplayModeDescription DisplayMode { get; set; }

        /// <summary>The client rectangle in pixels; WorldToClient maps the view onto it.</summary>
        public Rectangle Bounds { get; }

        public Point3d CameraLocation => cam.Location;
        public Vector3d CameraDirection => cam.Direction;
        public Point3d CameraTarget => cam.Target;
        public bool IsParallelProjection => cam.Parallel;
        public bool IsPerspectiveProjection => !cam.Parallel;

        /// <summary>The camera's up direction, kept square to the camera direction.</summary>
        public Vector3d CameraUp
        {
            get => cam.Up;
            set => cam.Up = Square(value, cam.Direction);
        }

        private double TargetDistance => Math.Max(Vector3d.Multiply(cam.Target - cam.Location, cam.Direction), RhinoMath.ZeroTolerance);

        /// <summary>Moves the camera; with updateTargetLocation the target moves along, keeping its distance ahead.</summary>
        public void SetCameraLocation(Point3d cameraLocation, bool updateTargetLocation)
        {
            var distance = TargetDistance;
            cam.Location = cameraLocation;
            if (updateTargetLocation)
            {
                cam.Target = cameraLocation + cam.Direction * distance;
            }
        }

        /// <summary>Turns the camera; with updateTargetLocation the target is put ahead at its former distance.</summary>
        public void SetCameraDirection(Vector3d cameraDirection, bool updateTargetLocation)
        {
            if (!cameraDirection.Unitize())
            {
                return;
            }
            var distance = updateTargetLocation ? (cam.Target - cam.Location).Length : 0;
            cam.Direction = cameraDirection;
            cam.Up = Square(cam.Up, cameraDirection);
            if (updateTargetLocation)
            {
                cam.Target = cam.Location + cameraDirection * distance;
            }
        }

        /// <summary>Parallel projection framing what the view showed at the target.</summary>
        public bool ChangeToParallelProjection(bool symmetricFrustum)
        {
            cam.HalfHeight = HalfHeight;
            cam.Parallel = true;
            cam.Reflected = false;
            return true;
        }

        /// <summary>A parallel view from the other side of the target, mirrored left to right (a reflected ceiling plan).</summary>
        public bool ChangeToParallelReflectedProjection()
        {
            if (!cam.Reflected)
            {
                ChangeToParallelProjection(true);
                var distance = TargetDistance;
                cam.Direction = -cam.Direction;
                cam.Location = cam.Target - cam.Direction * distance;
                cam.Reflected = true;
            }
            return true;
        }

        /// <summary>Perspective with that lens; the camera moves along its axis so the target keeps its framing.</summary>
        public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength)
        {
            if (lensLength <= 0)
            {
                return false;
            }
            var halfHeight = HalfHeight;
            cam.Parallel = false;
            cam.Reflected = false;
            cam.Lens = lensLength;
            cam.Location = cam.Target - cam.Direction * (halfHeight * lensLength / 12);
            return true;
        }

        /// <summary>A parallel view looking down on the plane, its Y axis up, centred on its origin.</summary>
        public void SetToPlanView(Point3d planeOrigin, Vector3d planeXaxis, Vector3d planeYaxis, bool setConstructionPlane)
        {
            ChangeToParallelProjection(true);
            var normal = Vector3d.CrossProduct(planeXaxis, planeYaxis);
            normal.Unitize();
            var distance = TargetDistance;
            cam.Direction = -normal;
            cam.Up = Square(planeYaxis, cam.Direction);
            cam.Target = planeOrigin;
            cam.Location = planeOrigin + normal * distance;
        }

        /// <summary>Centres the view on the box and fits it in; the camera ends up outside the box.</summary>
        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid)
            {
                return false;
            }
            var right = Vector3d.CrossProduct(cam.Direction, cam.Up);
            var center = box.Center;
            double halfHeight = 0, radius = 0;
            foreach (var corner in box.GetCorners())
            {
                var v = corner - center;
                halfHeight = Math.Max(halfHeight, Math.Max(Math.Abs(Vector3d.Multiply(v, cam.Up)), Math.Abs(Vector3d.Multiply(v, right)) / aspect));
                radius = Math.Max(radius, v.Length);
            }
            halfHeight = halfHeight > 0 ? halfHeight : 1;
            radius = radius > 0 ? radius : 1;
            var tan = 12 / cam.Lens * Math.Min(1, aspect);
            var distance = cam.Parallel ? 2 * radius : radius / Math.Sin(Math.Atan(tan));
            cam.HalfHeight = halfHeight;
            cam.Target = center;
            cam.Location = center - cam.Direction * distance;
            return true;
        }

        /// <summary>Zooms to the visible model-space objects of the document.</summary>
        public bool ZoomExtents()
        {
            var box = BoundingBox.Empty;
            foreach (var obj in doc.Objects.Where(o => !o.IsHidden && o.Attributes.Space != ActiveSpace.PageSpace
                && doc.Layers.FindIndex(o.Attributes.LayerIndex)?.IsVisible != false))
            {
                box.Union(obj.Geometry.GetBoundingBox(true));
            }
            return ZoomBoundingBox(box);
        }

        /// <summary>Where a world point shows within <see cref="Bounds"/> (Y grows downwards).</summary>
        public Point2d WorldToClient(Point3d worldPoint)
        {
            var v = worldPoint - cam.Location;
            var right = Vector3d.CrossProduct(cam.Direction, cam.Up);
            var halfHeight = cam.Parallel ? cam.HalfHeight : Vector3d.Multiply(v, cam.Direction) * 12 / cam.Lens;
            var fx = Vector3d.Multiply(v, right) / (halfHeight * aspect) * (cam.Reflected ? -1 : 1);
            var fy = Vector3d.Multiply(v, cam.Up) / halfHeight;
            return new Point2d(Bounds.Left + (fx + 1) / 2 * Bounds.Width, Bounds.Top + (1 - fy) / 2 * Bounds.Height);
        }

        /// <summary>Half the height the view shows at the target (model units); setting it sizes a parallel view.</summary>
        internal double HalfHeight
        {
            get => cam.Parallel ? cam.HalfHeight : TargetDistance * 12 / cam.Lens;
            set => cam.HalfHeight = value;
        }

        /// <summary>Takes over another viewport's camera and projection.</summary>
        internal void CopyCameraFrom(RhinoViewport other) => cam = other.cam;

        /// <summary>A copy with its own id (camera, name, size and display mode copied).</summary>
        internal RhinoViewport Duplicate()
        {
            var copy = (RhinoViewport)MemberwiseClone();
            copy.Id = Guid.NewGuid();
            return copy;
        }

        private static Vector3d Square(Vector3d up, Vector3d direction)
        {
            var squared = up - direction * Vector3d.Multiply(up, direction);
            if (!squared.Unitize())
            {
                squared = Math.Abs(direction.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.YAxis;
                squared -= direction * Vector3d.Multiply(squared, direction);
                squared.Unitize();
            }
            return squared;
        }
    }
}
