// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: GeometryBase and the curves (all piecewise linear).
using Rhino.Runtime;

namespace Rhino.Geometry
{
    /// <summary>Base of all geometry: copy, transform, bounding box.</summary>
    public abstract class GeometryBase : CommonObject
    {
        /// <summary>An independent copy (transforms replace data, so a member-wise copy is one).</summary>
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();

        /// <summary>Applies xform to the geometry in place.</summary>
        public abstract bool Transform(Transform xform);

        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    /// <summary>A curve through its vertices, straight between them, over Domain.</summary>
    public abstract class Curve : GeometryBase
    {
        internal Point3d[] Points;

        private protected Curve(IEnumerable<Point3d> points, Interval domain)
        {
            Points = points.ToArray();
            Domain = domain;
        }

        public Interval Domain { get; set; }
        public Point3d PointAtStart => Points[0];
        public Point3d PointAtEnd => Points[^1];
        public bool IsValid => Points.Length > 1 && Points.All(p => p.IsValid);

        public Point3d PointAt(double t)
        {
            var (i, s) = Locate(t);
            return Points[i] + (Points[i + 1] - Points[i]) * s;
        }

        /// <summary>Unit direction of the segment holding t.</summary>
        public Vector3d TangentAt(double t)
        {
            var i = Locate(t).Segment;
            var tangent = Points[i + 1] - Points[i];
            tangent.Unitize();
            return tangent;
        }

        public double GetLength() => Enumerable.Range(1, Points.Length - 1).Sum(i => Points[i].DistanceTo(Points[i - 1]));

        public override bool Transform(Transform xform)
        {
            Points = Points.Select(p => xform * p).ToArray();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);

        /// <summary>Segment index and fraction along it for parameter t; segments share Domain equally.</summary>
        private (int Segment, double Fraction) Locate(double t)
        {
            var n = Points.Length - 1;
            var x = Domain.Length == 0 ? 0 : Math.Clamp((t - Domain.T0) / Domain.Length, 0, 1) * n;
            var i = Math.Min((int)x, n - 1);
            return (i, x - i);
        }
    }

    /// <summary>A curve holding one line, over 0..Length.</summary>
    public class LineCurve : Curve
    {
        public LineCurve(Line line)
            : base(new[] { line.From, line.To }, new Interval(0, line.Length))
        {
        }

        public Line Line => new Line(PointAtStart, PointAtEnd);
    }

    /// <summary>A polyline curve over 0..(point count - 1).</summary>
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points)
            : base(points, default)
        {
            Domain = new Interval(0, Points.Length - 1);
        }
    }

    /// <summary>A NURBS curve; the stand-in makes only degree-1 ones (from lines).</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points, Interval domain)
            : base(points, domain)
        {
        }
    }
}
