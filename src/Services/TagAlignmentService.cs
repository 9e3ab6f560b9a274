using System;
using TelraVik.Models;
using Rhino;
using Rhino.Geometry;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for detecting and working with tag alignment
    /// </summary>
    public static class TagAlignmentService
    {
        /// <summary>
        /// Gets the alignment vector from a tag's orientation
        /// </summary>
        /// <param name="item">The label item to check</param>
        /// <returns>Unit vector representing the tag's orientation, or null if not valid</returns>
        public static Vector3d? GetTagAlignmentVector(LabelItem item)
        {
            try
            {
                var textGeometry = item.TextObj.TextGeometry;
                if (textGeometry is not null)
                {
                    // Get the tag's plane which represents its orientation
                    var textPlane = textGeometry.Plane;

                    // Extract direction vectors from the plane
                    Vector3d xAxis = textPlane.XAxis;

                    // Project onto XY plane (remove Z component) and normalize
                    xAxis = new Vector3d(xAxis.X, xAxis.Y, 0);

                    // Use X-axis as primary orientation (text baseline direction)
                    Vector3d alignmentVector = xAxis;

                    // Only normalize if the axis has meaningful length in XY plane
                    if (alignmentVector.Length > RhinoMath.ZeroTolerance)
                    {
                        alignmentVector.Unitize();
                        return alignmentVector;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as null rather than thrown, so one bad tag does
                // not stop a batch.
                RhinoApp.WriteLine($"Warning: Could not get alignment vector for tag '{item.TagCode}': {ex.Message}");
            }

            return null;
        }


    }
}
