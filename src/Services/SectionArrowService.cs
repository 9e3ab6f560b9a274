using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for computing section line arrow placement and generating arrow geometry.
    /// </summary>
    public static class SectionArrowService
    {
        // Arrow geometry stored as JSON
        private const string ArrowJson = "{\"version\":10000,\"archive3dm\":80,\"opennurbs\":-1875079279,\"data\":\"+n8CAKkAAAAAAAAA+/8CABQAAAAAAAAA5tTXTkfp0xG/5QAQgwEi8E6cu9v8/wIAcQAAAAAAAAAQAwAAAAAAAAAAAMS8zTt/Zp6g1j8AAAAAAAAAANc7f2aeoNa/AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAzTt/Zp6g1r8AAAAAAAAAAAMAAAAAAAAAAAAAAAEAAAAAAOA/AgAAAAAA8D8DAAAAa78x4f9/AoAAAAAAAAAAAA==\"}";
        /// <summary>
        /// This cache is shared by all callers. An empty result is not treated as cached, so a
        /// failed load is retried on every call.
        /// </summary>
        private static List<Curve>? _arrowCurves;

        /// <summary>
        /// Gets the arrow geometry curves from the embedded JSON.
        /// </summary>
        /// <returns>List of arrow curves centered at origin</returns>
        public static IReadOnlyList<Curve> GetArrowCurves()
        {
            if (_arrowCurves != null && _arrowCurves.Count > 0)
            {
                return _arrowCurves;
            }

            try
            {
                // Load curve from JSON using Rhino 8 method
                if (CommonObject.FromJSON(ArrowJson) is Curve curve)
                {
                    // The cached list holds the parsed curve itself. Callers that transform it
                    // change the copy that later callers receive.
                    _arrowCurves = new List<Curve> { curve };
                    return _arrowCurves;
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error loading arrow from JSON: {ex.Message}");
            }

            // Fallback: return empty list if loading fails
            _arrowCurves = new List<Curve>();
            return _arrowCurves;
        }

        /// <summary>
        /// Computes the section arrow direction perpendicular to the section line.
        /// Arrow should point away from drawing subject (outward).
        /// </summary>
        /// <param name="sectionLine">The section line</param>
        /// <param name="isFlipped">True if arrow should point opposite to default direction</param>
        /// <returns>Unit vector pointing along the arrow direction</returns>
        public static Vector3d GetSectionDirection(Line sectionLine, bool isFlipped = false)
        {
            // Get direction along section line
            var lineDir = sectionLine.Direction;
            if (!lineDir.Unitize())
            {
                lineDir = Vector3d.XAxis; // Fallback
            }

            // Compute perpendicular direction (in XY plane, perpendicular to section line)
            // Use cross product with Z-axis to get perpendicular in plan view
            var perpendicular = Vector3d.CrossProduct(Vector3d.ZAxis, lineDir);
            if (!perpendicular.Unitize())
            {
                perpendicular = Vector3d.YAxis; // Fallback
            }

            // Default direction is perpendicular, flip if needed
            if (!isFlipped)
            {
                return perpendicular;
            }
            else
            {
                return -perpendicular;
            }
        }

        /// <summary>
        /// Computes the arrow transform to place and orient the arrow geometry.
        /// </summary>
        /// <param name="position">Position at section line end</param>
        /// <param name="viewDirection">View direction vector (TopSectionDir or FrontSectionDir)</param>
        /// <param name="scale">Scale factor for arrow</param>
        /// <returns>Transform to apply to arrow geometry</returns>
        public static Transform ComputeArrowTransform(Point3d position, Vector3d viewDirection, double scale = 1.0)
        {
            // Arrow geometry originally points along +X axis
            // We need to orient it to point along the specified view direction
            // View direction is the direction the arrow should point

            // Normalize view direction (should already be unit, but ensure it)
            var targetDir = viewDirection;
            if (!targetDir.Unitize())
            {
                targetDir = Vector3d.XAxis; // Fallback
            }

            // Create a plane at the position with the target direction as its X-axis
            // and world Z as its Y-axis
            var zAxis = Vector3d.ZAxis;

            // The second axis is world Z, so the arrow stands upright in the vertical plane that
            // contains the target direction.
            var targetPlane = new Plane(position, targetDir, zAxis);

            // Create transform from world XY plane to target plane
            var xform = Transform.PlaneToPlane(Plane.WorldXY, targetPlane);

            // Apply scale if needed
            if (Math.Abs(scale - 1.0) > 1e-10)
            {
                var scaleXform = Transform.Scale(position, scale);
                // Scaling is about the placement point and is applied after orientation, so the
                // arrow grows around where it sits.
                xform = scaleXform * xform;
            }

            return xform;
        }

        /// <summary>
        /// Creates the text content for a section label.
        /// </summary>
        /// <param name="sectionName">Section name (e.g., "Section 01")</param>
        /// <param name="isFlipped">True if arrow is flipped</param>
        /// <returns>Text content for the section label</returns>
        public static string CreateSectionLabel(string sectionName, bool isFlipped = false)
        {
            // Add arrow symbol based on direction
            var arrowSymbol = isFlipped ? "\u2191" : "\u2193"; // Up or down arrow in Unicode
            return $"{sectionName} {arrowSymbol}";
        }
    }
}
