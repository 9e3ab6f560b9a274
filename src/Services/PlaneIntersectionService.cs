using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for checking if objects intersect with planes.
    /// </summary>
    public static class PlaneIntersectionService
    {
        /// <summary>
        /// Checks if an object intersects with a plane.
        /// </summary>
        /// <param name="targetObject">The Rhino object to check.</param>
        /// <param name="plane">The plane to check intersection with.</param>
        /// <returns>True if the object intersects with the plane; otherwise, false.</returns>
        public static bool DoesObjectIntersectPlane(RhinoObject targetObject, Plane plane)
        {
            try
            {
                var geometry = targetObject.Geometry;
                if (geometry == null)
                {
                    return false;
                }

                // Handle Brep geometry
                if (geometry is Brep brep)
                {
                    // Type tests run in order, and the first match decides which check applies.
                    return DoesBrepIntersectPlane(brep, plane);
                }

                // Handle Mesh geometry
                if (geometry is Mesh mesh)
                {
                    return DoesMeshIntersectPlane(mesh, plane);
                }

                // Handle Surface geometry
                if (geometry is Surface surface)
                {
                    return DoesSurfaceIntersectPlane(surface, plane);
                }

                // Handle Curve geometry
                if (geometry is Curve curve)
                {
                    return DoesCurveIntersectPlane(curve, plane);
                }

                // Other geometry types are not supported
                return false;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as no intersection, so callers cannot tell an
                // error from a miss.
                RhinoApp.WriteLine($"Error checking intersection with plane: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks if a brep intersects with a plane using contour curves.
        /// </summary>
        /// <param name="brep">The brep to check.</param>
        /// <param name="plane">The plane to check intersection with.</param>
        /// <returns>True if the brep intersects with the plane; otherwise, false.</returns>
        public static bool DoesBrepIntersectPlane(Brep brep, Plane plane)
        {
            try
            {
                // Use Brep.CreateContourCurves to find intersection curves
                // This method creates curves where a surface intersects the plane
                var contourCurves = Brep.CreateContourCurves(brep, plane);

                // If we get one or more curves, the brep intersects the plane
                if (contourCurves != null && contourCurves.Length > 0)
                {
                    // Check if there's at least one valid, non-degenerate contour curve
                    foreach (var curve in contourCurves)
                    {
                        // Contours no longer than ZeroTolerance are ignored, so merely touching
                        // the plane at a point is not counted.
                        if (curve != null && curve.IsValid && curve.GetLength() > RhinoMath.ZeroTolerance)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a mesh intersects with a plane using distance checks.
        /// </summary>
        /// <param name="mesh">The mesh to check.</param>
        /// <param name="plane">The plane to check intersection with.</param>
        /// <returns>True if the mesh intersects with the plane; otherwise, false.</returns>
        public static bool DoesMeshIntersectPlane(Mesh mesh, Plane plane)
        {
            try
            {
                // Check if mesh vertices are on both sides of the plane
                // If this happens, the mesh intersects with the plane
                const double tolerance = RhinoMath.ZeroTolerance;

                // A hit requires a single face with corners strictly on both sides. Crossings are
                // never combined across faces.
                for (int i = 0; i < mesh.Faces.Count; i++)
                {
                    var face = mesh.Faces[i];
                    // Triangles use corners A to C; D is read only for quads.
                    var points = new Point3d[face.IsQuad ? 4 : 3];
                    points[0] = mesh.Vertices[face.A];
                    points[1] = mesh.Vertices[face.B];
                    points[2] = mesh.Vertices[face.C];
                    if (face.IsQuad)
                    {
                        points[3] = mesh.Vertices[face.D];
                    }

                    bool hasPositive = false;
                    bool hasNegative = false;

                    for (int j = 0; j < (face.IsQuad ? 4 : 3); j++)
                    {
                        var distance = plane.DistanceTo(points[j]);
                        if (distance > tolerance)
                        {
                            hasPositive = true;
                        }
                        if (distance < -tolerance)
                        {
                            hasNegative = true;
                        }

                        if (hasPositive && hasNegative)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a surface intersects with a plane.
        /// </summary>
        /// <param name="surface">The surface to check.</param>
        /// <param name="plane">The plane to check intersection with.</param>
        /// <returns>True if the surface intersects with the plane; otherwise, false.</returns>
        public static bool DoesSurfaceIntersectPlane(Surface surface, Plane plane)
        {
            try
            {
                // Convert surface to brep and check intersection
                var brep = surface.ToBrep();
                if (brep == null)
                {
                    return false;
                }

                return DoesBrepIntersectPlane(brep, plane);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a curve intersects with a plane.
        /// </summary>
        /// <param name="curve">The curve to check.</param>
        /// <param name="plane">The plane to check intersection with.</param>
        /// <returns>True if the curve intersects with the plane; otherwise, false.</returns>
        public static bool DoesCurveIntersectPlane(Curve curve, Plane plane)
        {
            try
            {
                // Skip curves without a valid bounding box
                var bbox = curve.GetBoundingBox(false);
                // An invalid bounding box, such as from an empty curve, counts as no intersection.
                if (!bbox.IsValid)
                {
                    return false;
                }

                // Sample points along the curve
                var domain = curve.Domain;
                double t0 = domain.Min;
                double t1 = domain.Max;

                // Check start and end points
                var startPoint = curve.PointAt(t0);
                var endPoint = curve.PointAt(t1);

                var startDistance = plane.DistanceTo(startPoint);
                var endDistance = plane.DistanceTo(endPoint);

                // If points are on opposite sides, curve intersects
                if (Math.Sign(startDistance) != Math.Sign(endDistance))
                {
                    return true;
                }

                // Sample additional points along the curve for better accuracy
                int samples = 10;
                // This checks 9 interior points plus the two ends. For domain 0..1 the samples are
                // t=0.1 through 0.9, so a curve that crosses and returns between two samples is
                // missed.
                for (int i = 1; i < samples; i++)
                {
                    double t = t0 + (t1 - t0) * i / samples;
                    var point = curve.PointAt(t);
                    var distance = plane.DistanceTo(point);

                    // Each sample is compared with the start point only. Sign changes between
                    // later samples that both differ from the start are found on the first of
                    // them.
                    if (Math.Sign(distance) != Math.Sign(startDistance))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
