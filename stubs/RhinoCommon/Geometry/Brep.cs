// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: breps of planar faces, meshes, plane and clipping-plane surfaces, mass properties.
using System.Collections.ObjectModel;

namespace Rhino.Geometry
{
    /// <summary>A boundary representation made of planar polygon faces.</summary>
    public class Brep : GeometryBase
    {
        private const double Tolerance = 1e-9;

        /// <summary>The planar faces, each by its corners counter-clockwise seen from outside.</summary>
        internal List<Point3d[]> Loops = new List<Point3d[]>();

        /// <summary>The edges, each shared by the faces that run along it.</summary>
        public BrepEdgeList Edges
        {
            get
            {
                var edges = new List<BrepEdge>();
                foreach (var (a, b) in Loops.SelectMany(f => f.Select((p, i) => (p, f[(i + 1) % f.Length]))))
                {
                    var edge = edges.Find(e => Same(e.PointAtStart, a) && Same(e.PointAtEnd, b) || Same(e.PointAtStart, b) && Same(e.PointAtEnd, a));
                    if (edge != null)
                    {
                        edge.FaceCount++;
                    }
                    else
                    {
                        edges.Add(new BrepEdge(a, b));
                    }
                }
                return new BrepEdgeList(edges);
            }
        }

        /// <summary>Closed: every edge joins exactly two faces.</summary>
        public bool IsSolid => Loops.Count > 0 && Edges.All(e => e.FaceCount == 2);

        /// <summary>A box from its eight corners in BoundingBox.GetCorners order.</summary>
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var c = corners.ToArray();
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            return new Brep { Loops = faces.Select(f => f.Select(i => c[i]).ToArray()).ToList() };
        }

        /// <summary>One planar face per mesh face.</summary>
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            var faces = mesh.Faces.Select(f => (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(i => mesh.Vertices[i]).ToArray());
            return new Brep { Loops = faces.ToList() };
        }

        /// <summary>Where the faces cross the plane, joined into polylines.</summary>
        public static Curve[] CreateContourCurves(Brep brepToContour, Plane sectionPlane)
        {
            var segments = new List<Point3d[]>();
            foreach (var f in brepToContour.Loops)
            {
                var d = f.Select(sectionPlane.DistanceTo).ToArray();
                var hits = new List<Point3d>();
                for (int i = 0; i < f.Length; i++)
                {
                    int j = (i + 1) % f.Length;
                    if (Math.Abs(d[i]) < Tolerance)
                    {
                        hits.Add(f[i]);
                    }
                    else if (Math.Abs(d[j]) >= Tolerance && d[i] * d[j] < 0)
                    {
                        hits.Add(f[i] + (f[j] - f[i]) * (d[i] / (d[i] - d[j])));
                    }
                }
                // A face lying in the plane adds nothing: its neighbours give its outline.
                if (hits.Count < 2 || d.All(x => Math.Abs(x) < Tolerance))
                {
                    continue;
                }
                var end = hits.MaxBy(p => p.DistanceTo(hits[0]));
                var start = hits.MaxBy(p => p.DistanceTo(end));
                if (!Same(start, end) && !segments.Any(s => Same(s[0], start) && Same(s[1], end) || Same(s[0], end) && Same(s[1], start)))
                {
                    segments.Add(new[] { start, end });
                }
            }
            var curves = new List<Curve>();
            while (segments.Count > 0)
            {
                var chain = new List<Point3d>(segments[0]);
                segments.RemoveAt(0);
                for (int i = 0; i < segments.Count; i++)
                {
                    var s = segments[i];
                    if (Same(chain[^1], s[0]) || Same(chain[^1], s[1]))
                    {
                        chain.Add(Same(chain[^1], s[0]) ? s[1] : s[0]);
                    }
                    else if (Same(chain[0], s[0]) || Same(chain[0], s[1]))
                    {
                        chain.Insert(0, Same(chain[0], s[0]) ? s[1] : s[0]);
                    }
                    else
                    {
                        continue;
                    }
                    segments.RemoveAt(i);
                    i = -1;
                }
                curves.Add(new PolylineCurve(chain));
            }
            return curves.ToArray();
        }

        public override bool Transform(Transform xform)
        {
            Loops = Loops.Select(f => f.Select(p => xform * p).ToArray()).ToList();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Loops.SelectMany(f => f));

        /// <summary>The faces split into triangles (fans), keeping their orientation.</summary>
        internal IEnumerable<(Point3d A, Point3d B, Point3d C)> Triangles() =>
            Loops.SelectMany(f => Enumerable.Range(1, Math.Max(0, f.Length - 2)).Select(i => (f[0], f[i], f[i + 1])));

        private static bool Same(Point3d a, Point3d b) => a.DistanceTo(b) < Tolerance;
    }

    /// <summary>A straight brep edge.</summary>
    public class BrepEdge : Curve
    {
        internal int FaceCount = 1;

        internal BrepEdge(Point3d from, Point3d to)
            : base(new[] { from, to }, new Interval(0, from.DistanceTo(to)))
        {
        }

        public Curve EdgeCurve => new LineCurve(new Line(PointAtStart, PointAtEnd));
    }

    /// <summary>The edges of a brep.</summary>
    public class BrepEdgeList : ReadOnlyCollection<BrepEdge>
    {
        internal BrepEdgeList(IList<BrepEdge> edges)
            : base(edges)
        {
        }
    }

    /// <summary>A polygon mesh of triangles and quads; no job makes one, the plug-in only checks for it.</summary>
    public class Mesh : GeometryBase
    {
        public List<Point3d> Vertices { get; private set; } = new List<Point3d>();
        public List<MeshFace> Faces { get; } = new List<MeshFace>();

        public override bool Transform(Transform xform)
        {
            Vertices = Vertices.Select(p => xform * p).ToList();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);
    }

    /// <summary>A mesh face by vertex indices; a triangle repeats C as D.</summary>
    public struct MeshFace
    {
        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }
        public bool IsQuad => C != D;
    }

    /// <summary>Base of surfaces.</summary>
    public abstract class Surface : GeometryBase
    {
        public abstract Brep ToBrep();
    }

    /// <summary>A rectangle on a plane, over the plane's X and Y extents.</summary>
    public class PlaneSurface : Surface
    {
        private readonly Interval _xExtents, _yExtents;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            Plane = plane;
            _xExtents = xExtents;
            _yExtents = yExtents;
        }

        public Plane Plane { get; set; }

        public override Brep ToBrep()
        {
            var corners = new[] { (_xExtents.T0, _yExtents.T0), (_xExtents.T1, _yExtents.T0), (_xExtents.T1, _yExtents.T1), (_xExtents.T0, _yExtents.T1) };
            return new Brep { Loops = { corners.Select(c => Plane.PointAt(c.Item1, c.Item2)).ToArray() } };
        }

        public override bool Transform(Transform xform)
        {
            var plane = Plane;
            plane.Transform(xform);
            Plane = plane;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => ToBrep().GetBoundingBox(accurate);
    }

    /// <summary>A clipping plane: its plane (no extent), an optional depth and the ids of the viewports it clips.</summary>
    public class ClippingPlaneSurface : PlaneSurface
    {
        private List<Guid> _viewportIds = new List<Guid>();

        public ClippingPlaneSurface(Plane plane)
            : base(plane, new Interval(0, 0), new Interval(0, 0))
        {
        }

        /// <summary>How far behind the plane clipping reaches, when PlaneDepthEnabled.</summary>
        public double PlaneDepth { get; set; }
        public bool PlaneDepthEnabled { get; set; }

        public Guid[] ViewportIds() => _viewportIds.ToArray();

        /// <summary>False when the viewport was already in the list.</summary>
        public bool AddClipViewportId(Guid viewportId)
        {
            if (_viewportIds.Contains(viewportId))
            {
                return false;
            }
            _viewportIds.Add(viewportId);
            return true;
        }

        /// <summary>False when the viewport was not in the list.</summary>
        public bool RemoveClipViewportId(Guid viewportId) => _viewportIds.Remove(viewportId);

        public override GeometryBase Duplicate()
        {
            var copy = (ClippingPlaneSurface)base.Duplicate();
            copy._viewportIds = _viewportIds.ToList();
            return copy;
        }
    }

    /// <summary>Volume centroid of a closed brep or mesh.</summary>
    public class VolumeMassProperties
    {
        public Point3d Centroid { get; private set; }

        /// <summary>Null unless the brep is closed and has volume.</summary>
        public static VolumeMassProperties Compute(Brep brep)
        {
            if (!brep.IsSolid)
            {
                return null;
            }
            var o = brep.Loops[0][0];
            double volume = 0;
            var moment = new Vector3d();
            foreach (var (a, b, c) in brep.Triangles())
            {
                var v = Vector3d.Multiply(a - o, Vector3d.CrossProduct(b - o, c - o)) / 6;
                volume += v;
                moment += ((a - o) + (b - o) + (c - o)) * (v / 4);
            }
            return Math.Abs(volume) < RhinoMath.ZeroTolerance ? null : new VolumeMassProperties { Centroid = o + moment / volume };
        }

        public static VolumeMassProperties Compute(Mesh mesh) => Compute(Brep.CreateFromMesh(mesh, false));
    }

    /// <summary>Area centroid of faces.</summary>
    public class AreaMassProperties
    {
        public Point3d Centroid { get; private set; }

        /// <summary>Null when the faces have no area.</summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            double area = 0;
            var moment = new Vector3d();
            var o = Point3d.Origin;
            foreach (var (a, b, c) in brep.Triangles())
            {
                var t = Vector3d.CrossProduct(b - a, c - a).Length / 2;
                area += t;
                moment += ((a - o) + (b - o) + (c - o)) * (t / 3);
            }
            return area < RhinoMath.ZeroTolerance ? null : new AreaMassProperties { Centroid = o + moment / area };
        }

        public static AreaMassProperties Compute(Surface surface) => Compute(surface.ToBrep());

        public static AreaMassProperties Compute(Mesh mesh) => Compute(Brep.CreateFromMesh(mesh, false));
    }
}
