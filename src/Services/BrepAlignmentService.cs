using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for analyzing Brep edges and calculating tag alignment based on the longest edge.
    /// This service provides functionality to determine optimal tag orientation based on
    /// the longest edge of Brep objects, with proper projection onto view planes.
    /// </summary>
    public static class BrepAlignmentService
    {
        /// <summary>
        /// Gets the longest edge direction vector for a Brep object, projected onto a specific view plane.
        /// Returns Vector3d.XAxis if the object is not a Brep or has no edges.
        /// </summary>
        /// <param name="obj">The RhinoObject to analyze</param>
        /// <param name="viewPlaneNormal">The normal vector of the view plane for projection</param>
        /// <returns>The longest edge direction vector projected onto the view plane</returns>
        public static Vector3d GetLongestEdgeAlignmentInViewPlane(RhinoObject obj, Vector3d viewPlaneNormal)
        {
            // Every early exit returns world X rather than a zero vector, so callers always get a
            // usable direction even for null objects or unsupported geometry.
            if (obj?.Geometry == null)
            {
                return Vector3d.XAxis;
            }

            // Curves, points and anything else that cannot become a Brep come back null here and
            // also fall through to world X.
            var geometry = GetBrepFromGeometry(obj.Geometry);
            if (geometry == null)
            {
                return Vector3d.XAxis;
            }

            var longestEdgeVector = GetLongestEdgeVector(geometry);
            // The edge direction is 3D; projecting drops the component along the view normal so
            // the tag axis lies in the screen plane. An edge pointing straight at the viewer
            // projects to nothing and is replaced by a fallback direction.
            return ProjectVectorOntoViewPlane(longestEdgeVector, viewPlaneNormal);
        }

        /// <summary>
        /// Creates an aligned plane for tag insertion where one axis follows the longest edge
        /// projected onto the view plane and the other axis follows the view's up direction.
        /// </summary>
        /// <param name="obj">The RhinoObject whose geometry determines alignment</param>
        /// <param name="centroid">The centroid point for the plane</param>
        /// <param name="viewPlaneNormal">The normal vector of the view plane</param>
        /// <param name="viewUpVector">The current view's up vector for the second axis</param>
        /// <returns>An aligned plane with proper orientation</returns>
        public static Plane GetAlignedTagPlaneInViewPlane(RhinoObject obj, Point3d centroid, Vector3d viewPlaneNormal, Vector3d viewUpVector)
        {
            try
            {
                // Get the primary axis from longest edge projection
                var primaryAxis = GetLongestEdgeAlignmentInViewPlane(obj, viewPlaneNormal);
                
                // Validate and fall back if needed
                if (!primaryAxis.IsValid || !primaryAxis.Unitize())
                {
                    // Unitize fails on a zero-length vector, so a primary axis that collapsed to
                    // zero is replaced by the view's up direction projected into the view plane.
                    primaryAxis = GetDefaultAlignmentInViewPlane(viewPlaneNormal, viewUpVector);
                }
                
                // Calculate secondary axis: perpendicular to primary axis and view normal
                Vector3d secondaryAxis = Vector3d.CrossProduct(viewPlaneNormal, primaryAxis);
                // Normal cross primary is zero when the primary axis is parallel to the view
                // normal; the second axis must be non-zero and non-parallel for the Plane
                // constructor to produce a usable frame.
                if (!secondaryAxis.Unitize())
                {
                    // If edge alignment fails, use view up projection
                    secondaryAxis = ProjectVectorOntoViewPlane(viewUpVector, viewPlaneNormal);
                    // If the up vector is also parallel to the normal, world Y is used even though
                    // it may not be perpendicular to the primary axis.
                    if (!secondaryAxis.Unitize())
                    {
                        // Last resort fallback
                        secondaryAxis = Vector3d.YAxis;
                    }
                }
                
                // Create the aligned plane
                return new Plane(centroid, primaryAxis, secondaryAxis);
            }
            catch (Exception ex)
            {
                // Any exception still yields a world-aligned plane at the centroid, so tag
                // placement never aborts because of orientation.
                RhinoApp.WriteLine($"Warning: Failed to create aligned tag plane: {ex.Message}");
                return new Plane(centroid, Vector3d.XAxis, Vector3d.YAxis); // Safe fallback
            }
        }

        /// <summary>
        /// Projects a 3D vector onto a 2D plane defined by its normal vector.
        /// Uses the standard projection formula: proj_n(v) = v - (v·n)n where n is the normalized plane normal.
        /// </summary>
        /// <param name="vector">The vector to project</param>
        /// <param name="viewPlaneNormal">The normal vector of the target plane</param>
        /// <returns>The projected vector, or Vector3d.XAxis if projection fails</returns>
        public static Vector3d ProjectVectorOntoViewPlane(Vector3d vector, Vector3d viewPlaneNormal)
        {
            // The normal is passed by value, so unitizing it here does not change the caller's
            // vector.
            try
            {
                // Check for null or invalid vectors
                if (!vector.IsValid || !viewPlaneNormal.IsValid)
                {
                    // Unset or NaN inputs cannot be projected; world X is returned instead of
                    // propagating an invalid vector.
                    return Vector3d.XAxis;
                }

                // Normalize the plane normal
                if (!viewPlaneNormal.Unitize())
                {
                    // A zero-length normal defines no plane, so there is nothing to project onto.
                    return Vector3d.XAxis;
                }

                // Calculate projection: v - (v·n)n
                double dotProduct = Vector3d.Multiply(vector, viewPlaneNormal);
                // Example: v = (1, 0, 1), n = (0, 0, 1): v·n = 1, projection = (1, 0, 0).
                Vector3d projection = vector - dotProduct * viewPlaneNormal;
                
                // Check if projection is too small (vector is perpendicular to plane normal)
                if (projection.IsTiny() || !projection.Unitize())
                {
                    // Return the most stable non-perpendicular vector
                    // For a plane normal, we can use cross products to find perpendicular directions
                    Vector3d stableVector = Vector3d.CrossProduct(viewPlaneNormal, Vector3d.ZAxis);
                    // Normal × Z is zero only when the normal is parallel to Z, as in a top view;
                    // crossing with X then gives a direction in that plane, (0, -1, 0) for n = (0,
                    // 0, 1).
                    if (stableVector.IsTiny())
                    {
                        // If cross with Z fails, the normal must be parallel to Z
                        stableVector = Vector3d.CrossProduct(viewPlaneNormal, Vector3d.XAxis);
                    }
                    
                    // The fallback is perpendicular to the normal, so it still lies in the view
                    // plane, but it is unrelated to the input vector's direction.
                    if (stableVector.Unitize())
                    {
                        return stableVector;
                    }
                    
                    // Final fallback
                    return Vector3d.XAxis;
                }
                
                // This result is always unit length because Unitize succeeded in the condition
                // above.
                return projection;
            }
            catch (Exception ex)
            {
                // Log warning and return fallback
                RhinoApp.WriteLine($"Warning: Error projecting vector onto view plane: {ex.Message}");
                return Vector3d.XAxis; // Safe fallback
            }
        }

        /// <summary>
        /// Gets the default alignment vector for a view plane when BREP analysis fails.
        /// Uses the view's up vector projected onto the view plane as the primary axis.
        /// </summary>
        /// <param name="viewPlaneNormal">The view plane normal</param>
        /// <param name="viewUpVector">The view's up vector</param>
        /// <returns>A default 2D vector for alignment</returns>
        private static Vector3d GetDefaultAlignmentInViewPlane(Vector3d viewPlaneNormal, Vector3d viewUpVector)
        {
            // The result is always non-zero so the caller can build a plane from it; world X is
            // the last resort.
            try
            {
                // Project the view's up vector onto the view plane
                Vector3d projectedUp = ProjectVectorOntoViewPlane(viewUpVector, viewPlaneNormal);
                
                if (projectedUp.IsValid && projectedUp.Unitize())
                {
                    return projectedUp;
                }
                
                // If projection fails, use cross product to find a perpendicular vector
                Vector3d crossVector = Vector3d.CrossProduct(viewPlaneNormal, Vector3d.ZAxis);
                // Same Z-then-X cross product strategy as in ProjectVectorOntoViewPlane, for a
                // normal parallel to Z.
                if (crossVector.IsTiny())
                {
                    crossVector = Vector3d.CrossProduct(viewPlaneNormal, Vector3d.XAxis);
                }
                
                if (crossVector.Unitize())
                {
                    return crossVector;
                }
                
                // Final fallback
                return Vector3d.XAxis;
            }
            catch (Exception)
            {
                return Vector3d.XAxis; // Safe fallback
            }
        }

        /// <summary>
        /// Gets the longest edge direction vector for a Brep object.
        /// Returns Vector3d.XAxis if the object is not a Brep or has no edges.
        /// </summary>
        /// <param name="obj">The RhinoObject to analyze</param>
        /// <returns>The longest edge direction vector, or Vector3d.XAxis as fallback</returns>
        public static Vector3d GetLongestEdgeAlignment(RhinoObject obj)
        {
            if (obj?.Geometry == null)
            {
                return Vector3d.XAxis;
            }

            // Unlike the view-plane variant, the 3D edge direction is returned without projection
            // and may point out of the screen.
            var geometry = GetBrepFromGeometry(obj.Geometry);
            if (geometry == null)
            {
                return Vector3d.XAxis;
            }

            return GetLongestEdgeVector(geometry);
        }

        /// <summary>
        /// Gets detailed information about a Brep object's edges for debugging purposes.
        /// </summary>
        /// <param name="obj">The RhinoObject to analyze</param>
        /// <returns>EdgeInfo containing details about the longest edge</returns>
        public static BrepEdgeInfo GetEdgeInfo(RhinoObject obj)
        {
            // Defaults describe "no Brep": unset vectors rather than XAxis, so a caller can tell a
            // fallback apart from a real result.
            var edgeInfo = new BrepEdgeInfo
            {
                HasValidBrep = false,
                EdgeCount = 0,
                LongestEdgeLength = 0.0,
                LongestEdgeVector = Vector3d.Unset,
                LongestEdgeVectorProjected = Vector3d.Unset
            };

            if (obj?.Geometry == null)
            {
                return edgeInfo;
            }

            var geometry = GetBrepFromGeometry(obj.Geometry);
            if (geometry == null)
            {
                return edgeInfo;
            }

            edgeInfo.HasValidBrep = true;
            // Set before the zero-edge check, so a Brep with no edges reports HasValidBrep true
            // with EdgeCount 0.
            edgeInfo.EdgeCount = geometry.Edges.Count;

            if (geometry.Edges.Count == 0)
            {
                return edgeInfo;
            }

            var longestEdge = FindLongestEdge(geometry);
            if (longestEdge != null)
            {
                edgeInfo.LongestEdgeLength = longestEdge.GetLength();
                edgeInfo.LongestEdgeVector = GetEdgeVector(longestEdge);
                
                // Also calculate projected version for debugging
                edgeInfo.LongestEdgeVectorProjected = ProjectVectorOntoViewPlane(edgeInfo.LongestEdgeVector, Vector3d.ZAxis);
            }

            return edgeInfo;
        }

        /// <summary>
        /// Extracts Brep geometry from any geometry type.
        /// Handles Brep, Surface, and Mesh conversion to Brep when needed.
        /// </summary>
        /// <param name="geometry">Input geometry</param>
        /// <returns>Brep representation or null if conversion fails</returns>
        private static Brep GetBrepFromGeometry(GeometryBase geometry)
        {
            // Handle direct Brep
            if (geometry is Brep brep)
            {
                return brep;
            }

            // Convert Surface to Brep
            if (geometry is Surface surface)
            {
                // A surface converts to a single-face Brep whose edges are the surface's boundary
                // curves.
                return surface.ToBrep();
            }

            // Convert Mesh to Brep (for simple cases)
            if (geometry is Mesh mesh)
            {
                // For simple meshes, try to create a brep
                // This is a simplified conversion - more complex meshes might need additional processing
                return Brep.CreateFromMesh(mesh, trimmedTriangles: false);
            }

            // For other geometry types (Curves, Points), return null
            return null;
        }

        /// <summary>
        /// Finds the longest edge in a Brep.
        /// Returns null if the Brep has no edges.
        /// </summary>
        /// <param name="brep">The Brep to analyze</param>
        /// <returns>The longest edge or null if no edges exist</returns>
        private static BrepEdge FindLongestEdge(Brep brep)
        {
            // Returns null for a missing or empty edge list; callers treat null as "use XAxis".
            if (brep?.Edges == null || brep.Edges.Count == 0)
            {
                return null;
            }

            BrepEdge longestEdge = null;
            // Starting at zero means zero-length edges are never chosen; if every edge has length
            // zero, null is returned.
            double maxLength = 0.0;

            // Find the longest edge by comparing edge lengths
            foreach (var edge in brep.Edges)
            {
                try
                {
                    // Safely get the edge curve and check for validity
                    if (edge?.EdgeCurve != null)
                    {
                        double edgeLength = edge.GetLength();
                        // Strict greater-than keeps the first edge found among equal-length edges,
                        // so ties resolve by edge index order.
                        if (edgeLength > maxLength)
                        {
                            maxLength = edgeLength;
                            longestEdge = edge;
                        }
                    }
                }
                catch (Exception)
                {
                    // Skip problematic edges and continue with others
                    continue;
                }
            }

            return longestEdge;
        }

        /// <summary>
        /// Gets the direction vector from the longest edge of a Brep.
        /// </summary>
        /// <param name="brep">The Brep to analyze</param>
        /// <returns>The direction vector of the longest edge</returns>
        private static Vector3d GetLongestEdgeVector(Brep brep)
        {
            var longestEdge = FindLongestEdge(brep);
            if (longestEdge == null)
            {
                return Vector3d.XAxis; // Fallback for Breps without edges
            }

            return GetEdgeVector(longestEdge);
        }

        /// <summary>
        /// Gets the direction vector of a BrepEdge.
        /// Uses start-to-end vector for linear edges, or calculates a representative tangent for curved edges.
        /// </summary>
        /// <param name="edge">The BrepEdge to analyze</param>
        /// <returns>The edge direction vector</returns>
        private static Vector3d GetEdgeVector(BrepEdge edge)
        {
            try
            {
                // Callers always pass edges that FindLongestEdge already checked, but the null
                // check keeps this safe for direct use.
                if (edge?.EdgeCurve == null)
                {
                    return Vector3d.XAxis; // Safe fallback
                }

                var curve = edge.EdgeCurve;
                var startPoint = curve.PointAtStart;
                var endPoint = curve.PointAtEnd;

                // Calculate start-to-end vector
                var edgeVector = endPoint - startPoint;

                // Normalize if valid
                if (edgeVector.IsValid && edgeVector.Length > RhinoMath.ZeroTolerance)
                {
                    // The chord from start to end is used even for curved edges. For a closed
                    // edge, such as a full circle, the chord is zero and the code falls through to
                    // the tangent.
                    edgeVector.Unitize();
                    return edgeVector;
                }

                // If start-to-end vector is problematic, try tangent at parameter 0.5 (middle)
                var domain = curve.Domain;
                // The normalized parameter 0.5 maps to the middle of the domain whatever its
                // actual range, e.g. 0.5 maps to 5 for a domain of 0 to 10.
                var midParameter = domain.ParameterAt(0.5);
                var tangent = curve.TangentAt(midParameter);

                if (tangent.IsValid && tangent.Length > RhinoMath.ZeroTolerance)
                {
                    tangent.Unitize();
                    return tangent;
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Error getting edge vector: {ex.Message}");
            }

            // Final fallback
            return Vector3d.XAxis;
        }
    }

    /// <summary>
    /// Information about Brep edges for debugging and analysis
    /// </summary>
    public class BrepEdgeInfo
    {
        /// <summary>
        /// Whether the geometry conversion to Brep was successful
        /// </summary>
        public bool HasValidBrep { get; set; }

        /// <summary>
        /// Total number of edges in the Brep
        /// </summary>
        public int EdgeCount { get; set; }

        /// <summary>
        /// Length of the longest edge
        /// </summary>
        public double LongestEdgeLength { get; set; }

        /// <summary>
        /// Direction vector of the longest edge
        /// </summary>
        public Vector3d LongestEdgeVector { get; set; }

        /// <summary>
        /// Direction vector of the longest edge (projected onto Z-plane for debugging)
        /// </summary>
        public Vector3d LongestEdgeVectorProjected { get; set; }
    }
}
