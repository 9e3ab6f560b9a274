// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: CommonObject, whose FromJSON reads opennurbs JSON through Rhino3dm.
extern alias rhino3dm;

using Rhino.Geometry;
using Native = rhino3dm::Rhino.Geometry;

namespace Rhino.Runtime
{
    /// <summary>Base of the geometry classes.</summary>
    public abstract class CommonObject
    {
        /// <summary>
        /// Reads an object from opennurbs JSON with Rhino3dm. A curve comes back as a PolylineCurve
        /// through its polyline vertices (sampled at 64 segments when it is not a polyline) over
        /// the same domain; anything else gives null.
        /// </summary>
        public static CommonObject FromJSON(string json)
        {
            using var native = rhino3dm::Rhino.Runtime.CommonObject.FromJSON(json);
            if (native is not Native.Curve curve)
            {
                return null;
            }
            var points = curve.TryGetPolyline(out var polyline)
                ? polyline.ToArray()
                : Enumerable.Range(0, 65).Select(i => curve.PointAt(curve.Domain.ParameterAt(i / 64.0))).ToArray();
            return new PolylineCurve(points.Select(p => new Point3d(p.X, p.Y, p.Z)))
            {
                Domain = new Interval(curve.Domain.T0, curve.Domain.T1),
            };
        }
    }
}
