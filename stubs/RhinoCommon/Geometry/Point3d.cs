// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: points and vectors.
namespace Rhino.Geometry
{
    /// <summary>A location in 3-D space.</summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>True when every coordinate is finite and set.</summary>
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (other - this).Length;

        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => point + -vector;
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    /// <summary>A point on a plane (page or screen coordinates).</summary>
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A direction and length in 3-D space.</summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>True when every component is within RhinoMath.ZeroTolerance of zero.</summary>
        public bool IsTiny() => Math.Abs(X) <= RhinoMath.ZeroTolerance && Math.Abs(Y) <= RhinoMath.ZeroTolerance && Math.Abs(Z) <= RhinoMath.ZeroTolerance;

        /// <summary>Scales the vector to length 1; false (vector unchanged) for a zero or unset vector.</summary>
        public bool Unitize()
        {
            var length = Length;
            if (!IsValid || length <= 0)
            {
                return false;
            }
            this = this / length;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>Dot product.</summary>
        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>Angle between two vectors in radians (0..pi); RhinoMath.UnsetValue for a zero vector.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize())
            {
                return RhinoMath.UnsetValue;
            }
            return Math.Acos(Math.Clamp(Multiply(a, b), -1, 1));
        }

        /// <summary>Counter-clockwise angle from a to b seen in the plane (0..2pi), both projected onto it.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            var angle = Math.Atan2(Multiply(b, plane.YAxis), Multiply(b, plane.XAxis)) - Math.Atan2(Multiply(a, plane.YAxis), Multiply(a, plane.XAxis));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => a + -b;
        /// <summary>The reversed vector (0 - x, so that zero components stay 0 rather than -0).</summary>
        public static Vector3d operator -(Vector3d v) => new Vector3d(0 - v.X, 0 - v.Y, 0 - v.Z);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator *(double t, Vector3d v) => v * t;
        public static Vector3d operator /(Vector3d v, double t) => v * (1 / t);
    }
}
