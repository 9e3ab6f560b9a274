// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: bounding boxes, intervals, lines, rays, rectangles.
namespace Rhino.Geometry
{
    /// <summary>An axis-aligned box from Min to Max.</summary>
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>The smallest box holding the points; Empty when there are none.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points)
            {
                Union(new BoundingBox(p, p));
            }
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        /// <summary>An invalid box (Min above Max) that a Union replaces.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        /// <summary>Grows this box to hold other; an invalid box takes other as it is.</summary>
        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        /// <summary>
        /// The eight corners: 0 = Min, then counter-clockwise seen from above along the bottom
        /// (1 = max X at min Y, 2 = max X and Y, 3 = max Y), then 4..7 the same at max Z.
        /// </summary>
        public Point3d[] GetCorners()
        {
            var corners = new Point3d[8];
            for (int i = 0; i < 8; i++)
            {
                var q = i % 4;
                corners[i] = new Point3d(q == 1 || q == 2 ? Max.X : Min.X, q >= 2 ? Max.Y : Min.Y, i >= 4 ? Max.Z : Min.Z);
            }
            return corners;
        }
    }

    /// <summary>A parameter range from T0 to T1.</summary>
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;

        /// <summary>Maps 0..1 onto T0..T1.</summary>
        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    }

    /// <summary>A straight segment From → To.</summary>
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public Vector3d Direction => To - From;
        public double Length => Direction.Length;

        /// <summary>Point at normalized parameter t (0 = From, 1 = To).</summary>
        public Point3d PointAt(double t) => From + Direction * t;

        /// <summary>A degree-1 NURBS curve over 0..Length.</summary>
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To }, new Interval(0, Length));
    }

    /// <summary>A half-line from Position along Direction.</summary>
    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }

    /// <summary>A rectangle given by a corner and its two neighbours.</summary>
    public struct Rectangle3d
    {
        private Point3d _corner0, _corner1, _corner3;

        public static Rectangle3d Unset => new Rectangle3d { _corner0 = Point3d.Unset, _corner1 = Point3d.Unset, _corner3 = Point3d.Unset };

        /// <summary>True when both sides have length.</summary>
        public bool IsValid => _corner0.IsValid && _corner1.IsValid && _corner3.IsValid
            && _corner0.DistanceTo(_corner1) > RhinoMath.ZeroTolerance && _corner0.DistanceTo(_corner3) > RhinoMath.ZeroTolerance;

        /// <summary>Corners 0..3 in order round the rectangle; 0 and 2 are opposite.</summary>
        public Point3d Corner(int index) => index switch
        {
            0 => _corner0,
            1 => _corner1,
            2 => _corner1 + (_corner3 - _corner0),
            _ => _corner3,
        };

        /// <summary>The rectangle through the first, second and fourth point of a closed four-sided polyline.</summary>
        public static Rectangle3d CreateFromPolyline(IEnumerable<Point3d> polyline)
        {
            var p = polyline.ToArray();
            return p.Length < 4 ? Unset : new Rectangle3d { _corner0 = p[0], _corner1 = p[1], _corner3 = p[3] };
        }
    }
}
