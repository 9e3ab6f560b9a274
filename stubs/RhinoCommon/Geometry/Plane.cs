// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: planes and 4x4 transforms.
namespace Rhino.Geometry
{
    /// <summary>An origin with a right-handed orthonormal frame; ZAxis is the normal.</summary>
    public struct Plane
    {
        /// <summary>A plane through origin with the given normal; the X axis is picked perpendicular to it.</summary>
        public Plane(Point3d origin, Vector3d normal)
            : this(origin, Perpendicular(normal), Vector3d.CrossProduct(normal, Perpendicular(normal)))
        {
        }

        /// <summary>X along xDirection, Y the part of yDirection perpendicular to it.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            xDirection.Unitize();
            var z = Vector3d.CrossProduct(xDirection, yDirection);
            z.Unitize();
            XAxis = xDirection;
            YAxis = Vector3d.CrossProduct(z, xDirection);
            ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        /// <summary>Swaps X and Y, which reverses the normal.</summary>
        public void Flip()
        {
            (XAxis, YAxis) = (YAxis, XAxis);
            ZAxis = -ZAxis;
        }

        /// <summary>Signed distance, positive on the normal's side.</summary>
        public double DistanceTo(Point3d testPoint) => Vector3d.Multiply(testPoint - Origin, ZAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public bool Transform(Transform xform)
        {
            var origin = xform * Origin;
            this = new Plane(origin, xform * (Origin + XAxis) - origin, xform * (Origin + YAxis) - origin);
            return true;
        }

        private static Vector3d Perpendicular(Vector3d normal)
        {
            var nearZ = Math.Abs(normal.Z) >= Math.Abs(normal.X) && Math.Abs(normal.Z) >= Math.Abs(normal.Y);
            var x = Vector3d.CrossProduct(nearZ ? Vector3d.YAxis : Vector3d.ZAxis, normal);
            x.Unitize();
            return x;
        }
    }

    /// <summary>A 4x4 matrix acting on points; a product applies its right factor first.</summary>
    public struct Transform
    {
        private double[] _m;

        /// <summary>Matrix entry; an unset transform is all zeros.</summary>
        public double this[int row, int column]
        {
            get => _m == null ? 0 : _m[row * 4 + column];
            set
            {
                var m = _m == null ? new double[16] : (double[])_m.Clone();
                m[row * 4 + column] = value;
                _m = m;
            }
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz) => Affine((r, c) => r == c ? 1 : 0, Point3d.Origin, new Point3d(dx, dy, dz));

        /// <summary>Uniform scale about anchor.</summary>
        public static Transform Scale(Point3d anchor, double scaleFactor) => Affine((r, c) => r == c ? scaleFactor : 0, anchor, anchor);

        /// <summary>Counter-clockwise rotation about an axis through rotationCenter (right-hand rule).</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            rotationAxis.Unitize();
            double cos = Math.Cos(angleRadians), sin = Math.Sin(angleRadians);
            return Affine((r, c) => (r == c ? cos : 0) + (1 - cos) * Component(rotationAxis, r) * Component(rotationAxis, c)
                + sin * Component(Vector3d.CrossProduct(rotationAxis, Axis(c)), r), rotationCenter, rotationCenter);
        }

        /// <summary>Maps plane0's origin and axes onto plane1's.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            Vector3d[] a = { plane0.XAxis, plane0.YAxis, plane0.ZAxis }, b = { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
            return Affine((r, c) => Enumerable.Range(0, 3).Sum(i => Component(b[i], r) * Component(a[i], c)), plane0.Origin, plane1.Origin);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var m = new Transform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return m;
        }

        public static Point3d operator *(Transform m, Point3d p)
        {
            double Row(int r) => m[r, 0] * p.X + m[r, 1] * p.Y + m[r, 2] * p.Z + m[r, 3];
            var w = Row(3);
            w = w == 0 ? 1 : w;
            return new Point3d(Row(0) / w, Row(1) / w, Row(2) / w);
        }

        /// <summary>Linear part from linear(row, column); translation so that fixedFrom goes to fixedTo.</summary>
        private static Transform Affine(Func<int, int, double> linear, Point3d fixedFrom, Point3d fixedTo)
        {
            var m = new Transform();
            m[3, 3] = 1;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    m[r, c] = linear(r, c);
                }
            }
            var moved = m * fixedFrom;
            m[0, 3] = fixedTo.X - moved.X;
            m[1, 3] = fixedTo.Y - moved.Y;
            m[2, 3] = fixedTo.Z - moved.Z;
            return m;
        }

        private static double Component(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        private static Vector3d Axis(int i) => i == 0 ? Vector3d.XAxis : i == 1 ? Vector3d.YAxis : Vector3d.ZAxis;
    }
}
