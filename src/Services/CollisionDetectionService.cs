using System.Collections.Generic;
using Rhino.Geometry;
using TelraVik.Models;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for handling collision detection between label bounding boxes.
    /// Provides overlap checking and nudging functionality over a fixed set of directions.
    /// </summary>
    public static class CollisionDetectionService
    {
        /// <summary>
        /// Checks if a test bounding box overlaps with any previously placed boxes using the R-tree for performance.
        /// Only performs 2D overlap detection (ignores Z-axis).
        /// </summary>
        /// <param name="testBox">The bounding box to test</param>
        /// <param name="rtree">R-tree containing placed bounding boxes</param>
        /// <param name="placedBoxes">List of placed bounding boxes for reference</param>
        /// <returns>True if overlap is detected, false otherwise</returns>
        public static bool HasOverlap(BoundingBox testBox, RTree rtree, List<BoundingBox> placedBoxes)
        {
            // The search does not stop at the first hit, so every candidate is visited; the result
            // is true if any candidate overlaps.
            bool hasOverlap = false;
            
            // Search the R-tree for potentially overlapping boxes
            rtree.Search(testBox, (sender, args) =>
            {
                // R-tree ids must be indexes into placedBoxes, so boxes have to be inserted with
                // their list position as the id.
                var candidateBox = placedBoxes[args.Id];
                // The R-tree search is 3D and coarse; this exact 2D test rejects boxes that only
                // touch edges.
                if (BoundingBoxesOverlap2D(testBox, candidateBox))
                {
                    hasOverlap = true;
                }
            });
            
            return hasOverlap;
        }

        /// <summary>
        /// Finds a nudged position for an item to avoid collision.
        /// Tests offset positions in eight directions until a collision-free position is found.
        /// </summary>
        /// <param name="item">The label item that needs repositioning</param>
        /// <param name="rtree">R-tree containing placed bounding boxes</param>
        /// <param name="placedBoxes">List of placed bounding boxes</param>
        /// <param name="nudgeDistance">Base distance for nudging</param>
        /// <returns>Position vector for collision-free placement, or original position if no solution found</returns>
        public static Point3d FindNudgedPosition(LabelItem item, RTree rtree, List<BoundingBox> placedBoxes, double nudgeDistance)
        {
            // Create multiple nudge patterns to find collision-free position
            var nudgePatterns = new[]
            {
                new Vector3d(nudgeDistance, 0, 0),         // Right
                new Vector3d(-nudgeDistance, 0, 0),        // Left
                new Vector3d(0, nudgeDistance, 0),         // Up
                new Vector3d(0, -nudgeDistance, 0),        // Down
                new Vector3d(nudgeDistance, nudgeDistance, 0),    // Right-Up
                new Vector3d(-nudgeDistance, nudgeDistance, 0),   // Left-Up
                new Vector3d(nudgeDistance, -nudgeDistance, 0),   // Right-Down
                new Vector3d(-nudgeDistance, -nudgeDistance, 0)   // Left-Down
            };

            // Directions are tried in fixed order with a single step each. Diagonals move sqrt(2)
            // × nudgeDistance, and the first free position wins.
            foreach (var pattern in nudgePatterns)
            {
                var testPosition = item.CurrentPos + pattern;
                var testBoundingBox = GeometryHelper.CreateBoundingBoxAt(item, testPosition);
                
                // Use R-tree to check for actual collision
                if (!HasOverlap(testBoundingBox, rtree, placedBoxes))
                {
                    // The candidate positions are not added to the R-tree here; the caller must
                    // register the accepted box before placing later labels.
                    return testPosition;
                }
            }

            // If no position found, return original
            return item.CurrentPos;
        }

        /// <summary>
        /// Checks if two bounding boxes overlap in 2D (ignoring Z-axis).
        /// </summary>
        /// <param name="a">First bounding box</param>
        /// <param name="b">Second bounding box</param>
        /// <returns>True if boxes overlap in XY plane, false otherwise</returns>
        private static bool BoundingBoxesOverlap2D(BoundingBox a, BoundingBox b)
        {
            // Check if boxes are separated in X direction
            if (a.Max.X <= b.Min.X || a.Min.X >= b.Max.X)
                return false;
                
            // Check if boxes are separated in Y direction  
            if (a.Max.Y <= b.Min.Y || a.Min.Y >= b.Max.Y)
                return false;
                
            // Boxes overlap in both X and Y, so they overlap in 2D
            return true;
        }
    }
}
