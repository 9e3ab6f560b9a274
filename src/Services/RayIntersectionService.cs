using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for calculating ray-geometry intersections.
    /// </summary>
    public static class RayIntersectionService
    {
        /// <summary>
        /// Finds all intersection points between a ray and a geometry object.
        /// </summary>
        /// <param name="ray">The ray to intersect.</param>
        /// <param name="geometry">The geometry to intersect with.</param>
        /// <param name="doc">The Rhino document (for tolerance values).</param>
        /// <returns>List of intersection points.</returns>
        public static List<Point3d> GetRayGeometryIntersections(Ray3d ray, GeometryBase geometry, RhinoDoc doc)
        {
            // Unsupported geometry types and failures return an empty list.
            var intersectionPoints = new List<Point3d>();

            try
            {
                // Handle Brep geometry
                if (geometry is Brep brep)
                {
                    // With a reflection limit of 1, only the first surface struck is reported.
                    var intersections = Intersection.RayShoot(ray, new[] { brep }, 1);
                    if (intersections != null)
                    {
                        intersectionPoints.AddRange(intersections);
                    }
                }
                // Handle Mesh geometry
                else if (geometry is Mesh mesh)
                {
                    var intersections = Intersection.RayShoot(ray, new[] { mesh }, 1);
                    if (intersections != null)
                    {
                        intersectionPoints.AddRange(intersections);
                    }
                }
                // Handle Surface geometry (convert to brep first)
                else if (geometry is Surface surface)
                {
                    var surfaceBrep = surface.ToBrep();
                    if (surfaceBrep != null)
                    {
                        var intersections = Intersection.RayShoot(ray, new[] { surfaceBrep }, 1);
                        if (intersections != null)
                        {
                            intersectionPoints.AddRange(intersections);
                        }
                    }
                }
                // Handle Curve geometry
                else if (geometry is Curve curve)
                {
                    // For curves, check intersection with a line representation of the ray
                    // We'll use a very long line to represent the ray
                    var rayLine = new Line(ray.Position, ray.Position + ray.Direction * 10000);
                    // The model absolute tolerance serves as both the intersection and the overlap
                    // tolerance.
                    var intersections = Intersection.CurveLine(curve, rayLine, doc.ModelAbsoluteTolerance, doc.ModelAbsoluteTolerance);
                    if (intersections != null)
                    {
                        foreach (var intersectionEvent in intersections)
                        {
                            // PointA lies on the curve. An overlap event contributes only its
                            // first point.
                            intersectionPoints.Add(intersectionEvent.PointA);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Intersection failures yield the points found so far
            }

            return intersectionPoints;
        }
    }
}
