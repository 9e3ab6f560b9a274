// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: ray shooting, curve/line intersection and the R-tree.
using System.Collections.ObjectModel;

namespace Rhino.Geometry.Intersect
{
    /// <summary>Intersections computed on the stand-in's planar faces and polylines.</summary>
    public static class Intersection
    {
        /// <summary>
        /// Follows the ray through up to maxReflections hits on the breps, reflecting at each face; returns
        /// the hit points in order, empty when nothing is hit.
        /// </summary>
        public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
        {
            var faces = geometry.OfType<Brep>().SelectMany(b => b.Loops).ToList();
            var hits = new List<Point3d>();
            var (position, direction) = (ray.Position, ray.Direction);
            while (hits.Count < maxReflections)
            {
                var best = double.MaxValue;
                var normal = new Vector3d();
                foreach (var f in faces)
                {
                    var n = new Vector3d();
                    for (int i = 0; i < f.Length; i++)
                    {
                        n += Vector3d.CrossProduct(f[i] - f[0], f[(i + 1) % f.Length] - f[0]);
                    }
                    var along = n.Unitize() ? Vector3d.Multiply(n, direction) : 0;
                    var t = Math.Abs(along) < RhinoMath.ZeroTolerance ? 0 : Vector3d.Multiply(n, f[0] - position) / along;
                    if (t <= 1e-9 || t >= best)
                    {
                        continue;
                    }
                    var q = position + direction * t;
                    if (f.Select((p, i) => Vector3d.Multiply(Vector3d.CrossProduct(f[(i + 1) % f.Length] - p, q - p), n)).All(s => s >= -1e-12))
                    {
                        (best, normal) = (t, n);
                    }
                }
                if (best == double.MaxValue)
                {
                    break;
                }
                position += direction * best;
                direction -= normal * (2 * Vector3d.Multiply(direction, normal));
                hits.Add(position);
            }
            return hits.ToArray();
        }

        /// <summary>Where the curve comes within tolerance of the infinite line through line.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            var events = new List<IntersectionEvent>();
            var d = line.Direction;
            var p = curve.Points;
            for (int i = 0; i + 1 < p.Length; i++)
            {
                var e = p[i + 1] - p[i];
                var r = p[i] - line.From;
                double a = Vector3d.Multiply(e, e), b = Vector3d.Multiply(e, d), c = Vector3d.Multiply(d, d);
                var denominator = a * c - b * b;
                var s = denominator <= RhinoMath.ZeroTolerance * a * c ? 0 : Math.Clamp((b * Vector3d.Multiply(d, r) - c * Vector3d.Multiply(e, r)) / denominator, 0, 1);
                var onCurve = p[i] + e * s;
                var onLine = line.From + d * (Vector3d.Multiply(d, onCurve - line.From) / c);
                if (onCurve.DistanceTo(onLine) <= tolerance && (events.Count == 0 || events[^1].PointA.DistanceTo(onCurve) > tolerance))
                {
                    events.Add(new IntersectionEvent { PointA = onCurve });
                }
            }
            return new CurveIntersections(events);
        }
    }

    /// <summary>The events of a curve intersection.</summary>
    public class CurveIntersections : ReadOnlyCollection<IntersectionEvent>
    {
        internal CurveIntersections(IList<IntersectionEvent> events)
            : base(events)
        {
        }
    }

    /// <summary>One intersection; PointA is on the curve.</summary>
    public class IntersectionEvent
    {
        public Point3d PointA { get; internal set; }
    }
}

namespace Rhino.Geometry
{
    /// <summary>A spatial index of elements by box; search reports every element whose box meets the search box.</summary>
    public class RTree : IDisposable
    {
        private readonly List<(BoundingBox Box, int Id)> _elements = new List<(BoundingBox, int)>();

        public bool Insert(BoundingBox box, int elementId)
        {
            _elements.Add((box, elementId));
            return true;
        }

        public bool Search(BoundingBox box, EventHandler<RTreeEventArgs> callback)
        {
            foreach (var (b, id) in _elements.Where(e => e.Box.Min.X <= box.Max.X && e.Box.Max.X >= box.Min.X
                && e.Box.Min.Y <= box.Max.Y && e.Box.Max.Y >= box.Min.Y && e.Box.Min.Z <= box.Max.Z && e.Box.Max.Z >= box.Min.Z))
            {
                callback(this, new RTreeEventArgs(id));
            }
            return true;
        }

        /// <summary>Nothing native is held here.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The element found by an RTree search.</summary>
    public class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
