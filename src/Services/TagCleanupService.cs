using TelraVik.Models;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraVik.Services
{
    /// <summary>
    /// Handles the main tag cleanup algorithm
    /// </summary>
    public static class TagCleanupService
    {
        /// <summary>
        /// Places tags row by row, and within a row from left to right. Each tag sees only the tags
        /// placed before it, so a tag placed earlier keeps its spot and later tags have to avoid
        /// it. Changing the visiting order changes the layout.
        /// </summary>
        public static CleanupResult PerformCleanupWithRTree(RhinoDoc doc, List<List<LabelItem>> rows, TagCleanupOptions options)
        {
            var result = new CleanupResult();
            using var placedRTree = new RTree();
            var placedBoxes = new List<BoundingBox>();

            // Used only for progress reporting. If every row is empty this is zero, and the loop
            // body never runs.
            int totalTags = rows.Sum(r => r.Count);
            int processedTags = 0;

            RhinoApp.WriteLine($"Starting cleanup of {totalTags} tags in {rows.Count} rows...");

            // Get the tags layer once for efficiency
            Layer tagsLayer = GetTagsLayerFromRows(doc, rows);

            foreach (var itemRow in rows)
            {
                // A row is lined up at the mean anchor Y of its tags. An empty row in the list
                // would make Average throw, so each row must hold at least one tag.
                double rowY = itemRow.Average(item => item.Anchor.Y);

                var sortedRow = itemRow.OrderBy(item => item.Anchor.X).ToList();
                foreach (var item in sortedRow)
                {
                    processedTags++;
                    ShowProgress(processedTags, totalTags, doc);

                    // Get alignment vector for this tag
                    Vector3d? alignmentVector = item.IsAligned
                        ? TagAlignmentService.GetTagAlignmentVector(item)
                        : null;

                    // Generate candidates with alignment awareness
                    var candidates = GenerateCandidatePositionsWithAlignment(item,
                        options.SearchDistance, alignmentVector);

                    // The placed boxes are passed in so candidates that hit a tag placed earlier
                    // are skipped. Scoring compares only the candidates that survive.
                    var bestPosition = FindBestPosition(candidates, item, options,
                        placedRTree, placedBoxes, rowY);

                    if (!bestPosition.Found)
                    {
                        // When no candidate is free, the tag stays where it is or is nudged, and
                        // it is counted as unchanged even if the nudge moves it.
                        bestPosition = HandleFallbackPosition(item, placedRTree,
                            placedBoxes, options.MinSpacing);
                        result.UnchangedCount++;
                    }
                    else
                    {
                        // The best spot may be where the tag already stands; it is then unchanged.
                        if (bestPosition.Position.DistanceTo(item.CurrentPos) > RhinoMath.ZeroTolerance)
                            result.MovedCount++;
                        else
                            result.UnchangedCount++;

                        // A tag on a free spot counts as aligned when its Y is within MinSpacing
                        // of the row's mean Y. For example, with rowY 10 and MinSpacing 0.5, Y
                        // 10.4 counts and Y 10.6 does not.
                        if (Math.Abs(bestPosition.Position.Y - rowY) <= options.MinSpacing)
                        {
                            result.AlignedCount++;
                        }
                    }

                    // Move the text to the new position (with tail line)
                    TagMovementService.MoveTextToPositionWithTail(doc, item,
                        bestPosition.Position, bestPosition.IsAligned, tagsLayer);

                    // Update spatial index and collections for collision detection
                    placedRTree.Insert(bestPosition.BoundingBox, placedBoxes.Count);
                    // The R-tree stores each box under its index in placedBoxes.
                    // Inserting before Add keeps that index equal to the box's position in the
                    // list, and overlap checks rely on that match.
                    placedBoxes.Add(bestPosition.BoundingBox);
                }
            }

            RhinoApp.WriteLine($"Cleanup complete: {result.MovedCount} moved, " +
                $"{result.AlignedCount} aligned, {result.UnchangedCount} unchanged");

            return result;
        }

        /// <summary>
        /// Generates candidate positions that respect tag alignment direction
        /// </summary>
        public static IEnumerable<CandidateInfo> GenerateCandidatePositionsWithAlignment(LabelItem item,
            double searchDistance, Vector3d? alignmentVector)
        {
            // The sequence is lazy. Candidates are produced while FindBestPosition walks them, and
            // they are not stored.
            var anchor = item.Anchor;

            // Always include the current position as the first candidate
            yield return new CandidateInfo
            {
                Position = item.CurrentPos,
                IsAlignmentBased = true // Current position should score well
            };

            // If the tag is aligned, prioritize alignment-based candidates
            if (item.IsAligned && alignmentVector.HasValue)
            {
                // Generate alignment-based candidates first
                foreach (var candidate in GenerateAlignmentBasedCandidates(anchor,
                    searchDistance, alignmentVector.Value))
                {
                    // For an aligned tag, these candidates come before the compass ones. On an
                    // exact score tie, the first candidate seen wins.
                    yield return candidate;
                }
            }

            // Generate compass-based candidates as fallback or for non-aligned tags
            foreach (var candidate in GenerateCompassCandidates(anchor, searchDistance))
            {
                // Every tag gets these eight compass points plus four half-distance points,
                // whether it is aligned or not.
                yield return candidate;
            }
        }

        /// <summary>
        /// Finds the best position from candidates with alignment-aware scoring
        /// </summary>
        private static BestPositionResult FindBestPosition(IEnumerable<CandidateInfo> candidates,
            LabelItem item, TagCleanupOptions options, RTree placedRTree,
            List<BoundingBox> placedBoxes, double rowY)
        {
            // Null means no candidate was free of overlap. Found is false in that case.
            Point3d? bestCandidate = null;
            double bestScore = double.MaxValue;
            BoundingBox bestBoundingBox = BoundingBox.Empty;
            bool bestIsAligned = false;

            // Get item's alignment vector for scoring
            Vector3d? itemAlignmentVector = item.IsAligned
                ? TagAlignmentService.GetTagAlignmentVector(item)
                : null;

            foreach (var candidateInfo in candidates)
            {
                var candidate = candidateInfo.Position;
                var isAlignmentBased = candidateInfo.IsAlignmentBased;

                var testBox = GeometryHelper.CreateBoundingBoxAt(item, candidate);

                // Any overlap with a tag already placed rules a candidate out entirely, however
                // well it would score.
                if (CollisionDetectionService.HasOverlap(testBox, placedRTree, placedBoxes))
                    continue;

                var score = CalculateCandidateScore(candidate, item, options, rowY, itemAlignmentVector);

                // Only a strictly lower score replaces the current best, so on ties the earlier
                // candidate is kept.
                if (score < bestScore)
                {
                    bestScore = score;
                    bestCandidate = candidate;
                    bestBoundingBox = testBox;
                    bestIsAligned = isAlignmentBased;
                }
            }

            // If nothing was accepted, the result falls back to the current position and its box,
            // so callers always get a usable box.
            return new BestPositionResult
            {
                Found = bestCandidate.HasValue,
                Position = bestCandidate ?? item.CurrentPos,
                BoundingBox = bestBoundingBox.IsValid ? bestBoundingBox :
                    GeometryHelper.CreateBoundingBoxAt(item, item.CurrentPos),
                IsAligned = bestIsAligned
            };
        }

        /// <summary>
        /// Calculates candidate score with alignment preference
        /// </summary>
        private static double CalculateCandidateScore(Point3d candidate, LabelItem item,
            TagCleanupOptions options, double rowY, Vector3d? alignmentVector)
        {
            // Lower scores are better. Distance from the anchor is the base cost.
            double distance = candidate.DistanceTo(item.Anchor);

            // Base distance penalty
            double score = distance;

            // Alignment penalty (stay close to intended row)
            double alignmentPenalty = options.AlignmentWeight * Math.Abs(candidate.Y - rowY);

            // Alignment vector bonus (prefer candidates in alignment direction)
            double alignmentBonus = 0.0;
            // The direction bonus is skipped for a candidate sitting on the anchor, because a zero
            // vector cannot be unitized.
            if (alignmentVector.HasValue && distance > RhinoMath.ZeroTolerance)
            {
                var directionVector = candidate - item.Anchor;
                directionVector.Unitize();

                // Calculate how well the candidate direction aligns with tag alignment
                double alignment = Math.Abs(Vector3d.Multiply(directionVector, alignmentVector.Value));
                // The absolute dot product treats movement along the axis in either direction the
                // same. Example: distance 4, directly along the axis, gives a bonus of -2.
                // Perpendicular gives 0.
                alignmentBonus = -alignment * distance * 0.5; // Negative bonus = better score
            }

            return score + alignmentPenalty + alignmentBonus;
        }

        /// <summary>
        /// Handles fallback when no collision-free position is found
        /// </summary>
        private static BestPositionResult HandleFallbackPosition(LabelItem item,
            RTree placedRTree, List<BoundingBox> placedBoxes, double nudgeDistance)
        {
            var fallbackPosition = item.CurrentPos;
            var fallbackTestBox = GeometryHelper.CreateBoundingBoxAt(item, fallbackPosition);
            bool isAligned = true;

            // The tag keeps its current position unless that position overlaps a tag already
            // placed. Only then is it nudged, by up to MinSpacing.
            if (CollisionDetectionService.HasOverlap(fallbackTestBox, placedRTree, placedBoxes))
            {
                fallbackPosition = CollisionDetectionService.FindNudgedPosition(item,
                    placedRTree, placedBoxes, nudgeDistance);
                fallbackTestBox = GeometryHelper.CreateBoundingBoxAt(item, fallbackPosition);
                // A nudged position is reported as not aligned, so the mover draws a leader for it
                // if it lies away from the anchor.
                isAligned = false;
            }

            return new BestPositionResult
            {
                Found = false,
                Position = fallbackPosition,
                BoundingBox = fallbackTestBox,
                IsAligned = isAligned
            };
        }

        /// <summary>
        /// Shows progress information periodically
        /// </summary>
        private static void ShowProgress(int processedTags, int totalTags, RhinoDoc doc)
        {
            // Logs on the first tag, every tenth tag and the last tag. Example: with 23 tags, it
            // logs at 1, 10, 20 and 23.
            if (processedTags % 10 == 0 || processedTags == 1 || processedTags == totalTags)
            {
                int progress = (int)((processedTags / (double)totalTags) * 100);
                RhinoApp.WriteLine($"Progress: {progress}% ({processedTags}/{totalTags})");

                // Redraws only on multiples of 25 that are also log points. RhinoApp.Wait lets the
                // UI process pending messages during the long loop.
                if (processedTags % 25 == 0) // Update less frequently for better performance
                {
                    doc.Views.Redraw();
                    RhinoApp.Wait();
                }
            }
        }

        /// <summary>
        /// Gets the tags layer from the label item rows for tail line creation
        /// </summary>
        private static Layer GetTagsLayerFromRows(RhinoDoc doc, List<List<LabelItem>> rows)
        {
            // Assumes every tag shares the first tag's layer. With no tags, the layer is null and
            // no leader lines are drawn.
            if (rows.Count > 0 && rows[0].Count > 0)
            {
                var firstItem = rows[0][0];
                return doc.Layers.FindIndex(firstItem.TextObj.Attributes.LayerIndex);
            }
            return null;
        }

        /// <summary>
        /// Generates candidates that prioritize movement along the tag's alignment axis
        /// </summary>
        private static IEnumerable<CandidateInfo> GenerateAlignmentBasedCandidates(Point3d anchor,
            double searchDistance, Vector3d alignmentVector)
        {
            // Used as given. Distances along the axis match the intended distance only if this
            // vector has unit length.
            var alignmentDir = alignmentVector; // Unit vector in alignment direction
            // The axis rotated 90° in the XY plane. The perpendicular offsets stay on the sheet
            // plane.
            var perpendicularDir = new Vector3d(-alignmentDir.Y, alignmentDir.X, 0); // Perpendicular direction

            // Generate candidates along alignment direction at multiple distances
            double[] distances = { searchDistance * 0.25, searchDistance * 0.5,
                                  searchDistance * 0.75, searchDistance };

            // Each ring yields 8 candidates, so the four rings give 32. Only the two pure
            // along-axis points are marked as alignment-based.
            foreach (var distance in distances)
            {
                // Candidates along alignment axis (positive and negative)
                yield return new CandidateInfo
                {
                    Position = anchor + (alignmentDir * distance),
                    IsAlignmentBased = true
                };
                yield return new CandidateInfo
                {
                    Position = anchor + (-alignmentDir * distance),
                    IsAlignmentBased = true
                };

                // Small perpendicular offsets for some candidates
                yield return new CandidateInfo
                {
                    Position = anchor + (perpendicularDir * distance * 0.5),
                    IsAlignmentBased = false
                };
                yield return new CandidateInfo
                {
                    Position = anchor - (perpendicularDir * distance * 0.5),
                    IsAlignmentBased = false
                };

                // Combination positions (along alignment + small perpendicular offset)
                yield return new CandidateInfo
                {
                    Position = anchor + (alignmentDir * distance) + (perpendicularDir * distance * 0.3),
                    IsAlignmentBased = false
                };
                yield return new CandidateInfo
                {
                    Position = anchor + (alignmentDir * distance) - (perpendicularDir * distance * 0.3),
                    IsAlignmentBased = false
                };
                yield return new CandidateInfo
                {
                    Position = anchor - (alignmentDir * distance) + (perpendicularDir * distance * 0.3),
                    IsAlignmentBased = false
                };
                yield return new CandidateInfo
                {
                    Position = anchor - (alignmentDir * distance) - (perpendicularDir * distance * 0.3),
                    IsAlignmentBased = false
                };
            }
        }

        /// <summary>
        /// Generates traditional compass-based candidates
        /// </summary>
        private static IEnumerable<CandidateInfo> GenerateCompassCandidates(Point3d anchor, double searchDistance)
        {
            // Cardinal directions
            var candidates = new[]
            {
                new Point3d(anchor.X, anchor.Y + searchDistance, 0),                    // N
                new Point3d(anchor.X + searchDistance, anchor.Y + searchDistance, 0),   // NE
                new Point3d(anchor.X + searchDistance, anchor.Y, 0),                    // E
                new Point3d(anchor.X + searchDistance, anchor.Y - searchDistance, 0),   // SE
                new Point3d(anchor.X, anchor.Y - searchDistance, 0),                    // S
                new Point3d(anchor.X - searchDistance, anchor.Y - searchDistance, 0),   // SW
                new Point3d(anchor.X - searchDistance, anchor.Y, 0),                    // W
                new Point3d(anchor.X - searchDistance, anchor.Y + searchDistance, 0)    // NW
            };

            // All candidates here are placed at Z = 0, matching the flattened anchors and
            // positions built in TagCollectionService.
            foreach (var candidate in candidates)
            {
                yield return new CandidateInfo
                {
                    Position = candidate,
                    IsAlignmentBased = false
                };
            }

            // Additional closer positions for better space utilization
            double halfDistance = searchDistance * 0.5;
            // These closer points, at half the search distance, are yielded after the far ring, so
            // they win only on a strictly better score.
            yield return new CandidateInfo
            {
                Position = new Point3d(anchor.X + halfDistance, anchor.Y, 0),
                IsAlignmentBased = false
            };
            yield return new CandidateInfo
            {
                Position = new Point3d(anchor.X - halfDistance, anchor.Y, 0),
                IsAlignmentBased = false
            };
            yield return new CandidateInfo
            {
                Position = new Point3d(anchor.X, anchor.Y + halfDistance, 0),
                IsAlignmentBased = false
            };
            yield return new CandidateInfo
            {
                Position = new Point3d(anchor.X, anchor.Y - halfDistance, 0),
                IsAlignmentBased = false
            };
        }
    }

    /// <summary>
    /// Helper class to store position candidate information
    /// </summary>
    internal class BestPositionResult
    {
        public bool Found { get; set; }
        public Point3d Position { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public bool IsAligned { get; set; }
    }
}
