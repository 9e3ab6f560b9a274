/*
 * Keeps derived objects in a Rhino document in step with the geometry they depend on. Level labels
 * (text dots) and stored level-line metadata follow the Z of the SSL or Ceiling curve on each
 * level's layer. Level clipping planes follow that same height plus or minus a cut distance, and
 * section clipping planes follow the midpoint and direction of their section lines. The SyncAll
 * methods gather candidates, remove repeats by section name or named view name, and hand each one
 * to a per-item method that turns any exception into a failed SyncResult. GetCurrentLevelHeight is
 * the single height source for both label and level-plane sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraVik.Models;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for syncing level labels and section clipping planes
    /// </summary>
    public static class SyncService
    {
        /// <summary>
        /// Sync all level labels in the document
        /// </summary>
        public static List<SyncResult> SyncAllLevelLabels(RhinoDoc doc)
        {
            // Filled with one result per level and type, or with a single summary failure if
            // discovery throws.
            var results = new List<SyncResult>();

            // SyncLevelLabels catches its own errors, so an exception that reaches this catch
            // comes from level discovery or iteration; results already gathered are kept and one
            // failure entry is added after them.
            try
            {
                var levels = TelraVikLevelDiscovery.FindAllLevels(doc);

                // Each level yields two results, SSL first and then Ceiling, so three levels give
                // six entries.
                foreach (var level in levels)
                {
                    // Sync SSL label
                    var sslResult = SyncLevelLabels(doc, level, "SSL");
                    results.Add(sslResult);

                    // Sync Ceiling label
                    var ceilingResult = SyncLevelLabels(doc, level, "Ceiling");
                    results.Add(ceilingResult);
                }
            }
            catch (Exception ex)
            {
                results.Add(new SyncResult
                {
                    Type = "Label",
                    Name = "All Labels",
                    Success = false,
                    ErrorMessage = $"Error syncing labels: {ex.Message}"
                });
            }

            return results;
        }

        /// <summary>
        /// Sync a specific level's labels (named LEVELCODE_TYPE_Label)
        /// </summary>
        public static SyncResult SyncLevelLabels(RhinoDoc doc, TelraVikLevel level, string levelType)
        {
            try
            {
                // Get the current level height
                var currentHeight = GetCurrentLevelHeight(doc, level, levelType);

                // A null height means no matching curve was found or the lookup threw; returning
                // here leaves both the metadata and the labels untouched.
                if (!currentHeight.HasValue)
                {
                    return new SyncResult
                    {
                        Type = "Label",
                        Name = $"{level.Name} ({levelType})",
                        Success = false,
                        ErrorMessage = "Could not determine current level height"
                    };
                }

                // Update the level line metadata to match the actual position
                var metadataUpdated = UpdateLevelLineMetadata(doc, level, levelType, currentHeight.Value);

                // Find all labels named "LEVELCODE_TYPE_Label"
                var labels = FindLevelLabels(doc, level.Name, levelType);

                // The metadata update above has already run, so the level-line height can be
                // rewritten even when this result reports that no label was found.
                if (labels.Count == 0)
                {
                    return new SyncResult
                    {
                        Type = "Label",
                        Name = $"{level.Name} ({levelType})",
                        Success = false,
                        ErrorMessage = "Label not found"
                    };
                }

                // Update all found labels
                int labelsUpdated = 0;
                foreach (var label in labels)
                {
                    // FindLevelLabels returns only TextDot objects, so this test also gives the
                    // typed variable needed below.
                    if (label.Geometry is TextDot textDot)
                    {
                        bool labelChanged = false;
                        // Both values start from the existing dot, so a dot that needs only one
                        // change keeps its other value.
                        string newText = textDot.Text;
                        Point3d newPosition = textDot.Point;
                        
                        // Calculate expected text in legacy format (no offsets by default)
                        string expectedText = $"{level.Name}_{levelType}: {currentHeight.Value:F2}m";
                        
                        // Update text if needed
                        if (!string.Equals(textDot.Text, expectedText, StringComparison.Ordinal))
                        {
                            // For example, level "FF", type "SSL" and height 3.5 give "FF_SSL:
                            // 3.50m"; the F2 format follows the current culture, so the decimal
                            // separator can differ between machines.
                            newText = expectedText;
                            labelChanged = true;
                        }

                        // Calculate expected position - keep X and Y, update Z
                        Point3d expectedPosition = new Point3d(textDot.Point.X, textDot.Point.Y, currentHeight.Value);

                        // Check if position needs updating
                        if (textDot.Point.DistanceTo(expectedPosition) > 0.001)
                        {
                            // X and Y are copied, so the distance is just the Z gap; a dot at Z
                            // 3.4995 against a height of 3.5 is 0.0005 away and stays where it is.
                            newPosition = expectedPosition;
                            labelChanged = true;
                        }

                        if (labelChanged)
                        {
                            // The dot is rebuilt from the combined text and position and swapped
                            // in by object id, and it is counted once even if both the text and
                            // the position changed.
                            var newTextDot = new TextDot(newText, newPosition);
                            doc.Objects.Replace(label.Id, newTextDot);
                            labelsUpdated++;
                        }
                    }
                }

                // Success with WasAdjusted set when any label or the metadata changed;
                // DistanceMoved stays 0 because labels can move by different amounts.
                return new SyncResult
                {
                    Type = "Label",
                    Name = $"{level.Name} ({levelType})",
                    Success = true,
                    WasAdjusted = labelsUpdated > 0 || metadataUpdated,
                    DistanceMoved = 0.0  // Not using distance for this sync
                };
            }
            catch (Exception ex)
            {
                // The raw exception message is reported under the same Type and Name used by the
                // other outcomes.
                return new SyncResult
                {
                    Type = "Label",
                    Name = $"{level.Name} ({levelType})",
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Sync all section clipping planes in the document
        /// </summary>
        public static List<SyncResult> SyncAllSectionClippingPlanes(RhinoDoc doc)
        {
            var results = new List<SyncResult>();
            // Several clipping planes can carry the same section name; this set makes sure each
            // section is synced only once.
            var processedSections = new HashSet<string>();

            // Find all clipping planes with section metadata
            var sectionClippingPlanes = doc.Objects.Where(o => o is ClippingPlaneObject)
                .Select(o => new { Object = o, Metadata = MetadataService.GetSectionClippingPlaneMetadata(o as ClippingPlaneObject) })
                .Where(x => x.Metadata != null)
                .ToList();

            foreach (var sectionClippingPlane in sectionClippingPlanes)
            {
                // The Where filter above removed null metadata, so the null-forgiving operator is
                // safe to rely on here.
                var sectionName = sectionClippingPlane.Metadata!.SectionName;

                // A second plane with an already seen name is skipped. SyncSectionClippingPlane
                // looks up its own plane through FindSectionClippingPlane, so that lookup, not
                // this loop, decides which plane moves.
                if (processedSections.Contains(sectionName))
                    continue; // Already processed this section

                processedSections.Add(sectionName);

                // Only the name is passed, so the section line and the clipping plane are found
                // again inside the call.
                var result = SyncSectionClippingPlane(doc, sectionName);
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Sync all level clipping planes in the document
        /// </summary>
        public static List<SyncResult> SyncAllLevelClippingPlanes(RhinoDoc doc)
        {
            var results = new List<SyncResult>();
            // Repeats are keyed by NamedViewName, so only the first plane's metadata is used for
            // each named view.
            var processedClippingPlanes = new HashSet<string>();

            // Find all clipping planes with level metadata
            var allClippingPlanes = doc.Objects.Where(o => o is ClippingPlaneObject)
                .Select(o => new { Object = o, Metadata = MetadataService.GetClippingPlaneMetadata(o as ClippingPlaneObject) })
                .Where(x => x.Metadata != null)
                .ToList();

            foreach (var clippingPlane in allClippingPlanes)
            {
                // The Where filter removed null metadata, so the null-forgiving operator is safe
                // to rely on here.
                var metadata = clippingPlane.Metadata!;
                
                // Skip if we've already processed this clipping plane
                if (processedClippingPlanes.Contains(metadata.NamedViewName))
                    continue; // Already processed this level clipping plane

                processedClippingPlanes.Add(metadata.NamedViewName);

                // The metadata supplies the level name, level type, cut distance and IsRcp. The
                // plane to move is found again by its named view.
                var result = SyncLevelClippingPlane(doc, metadata);
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Sync a specific section's clipping plane to match its corresponding section line
        /// </summary>
        public static SyncResult SyncSectionClippingPlane(RhinoDoc doc, string sectionName)
        {
            try
            {
                // Find the section line
                var sectionLine = FindSectionLine(doc, sectionName);
                // FindSectionLine returns the first non-clipping-plane object whose section
                // metadata name matches ordinally.
                if (sectionLine == null)
                {
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = false,
                        ErrorMessage = "Section line not found"
                    };
                }

                // The section line metadata is read again here because IsFlipped decides which way
                // the expected plane faces.
                var sectionMetadata = MetadataService.GetSectionLineMetadata(sectionLine);
                if (sectionMetadata == null)
                {
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = false,
                        ErrorMessage = "Section line metadata not found"
                    };
                }

                // Extract line geometry from the section line
                Line sectionLineGeometry;
                // A LineCurve gives its exact line. Other curves are reduced to the chord from
                // start point to end point, so interior vertices and bulges are ignored.
                if (sectionLine.Geometry is LineCurve lineCurve)
                {
                    sectionLineGeometry = lineCurve.Line;
                }
                else if (sectionLine.Geometry is PolylineCurve polyline)
                {
                    // PolylineCurve is also a Curve, so this branch gives the same result the
                    // general Curve branch would.
                    sectionLineGeometry = new Line(polyline.PointAtStart, polyline.PointAtEnd);
                }
                else if (sectionLine.Geometry is Curve curve)
                {
                    sectionLineGeometry = new Line(curve.PointAtStart, curve.PointAtEnd);
                }
                else
                {
                    // Reached for non-curve geometry or a null Geometry, which is reported as
                    // "null".
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = false,
                        ErrorMessage = $"Cannot extract line from {sectionLine.Geometry?.GetType().Name ?? "null"}"
                    };
                }

                // A chord shorter than 1e-6 has no usable direction; a closed curve whose start
                // point equals its end point fails here.
                if (sectionLineGeometry.Length < 1e-6)
                {
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = false,
                        ErrorMessage = "Section line has zero length"
                    };
                }

                // Find the corresponding clipping plane
                var clippingPlane = MetadataService.FindSectionClippingPlane(doc, sectionName);
                // The section is reported as failed when the line exists but nothing is tied to
                // it, and the document is not changed.
                if (clippingPlane == null)
                {
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = false,
                        ErrorMessage = "Associated clipping plane not found"
                    };
                }

                // Calculate expected clipping plane
                var expectedPlane = CalculateExpectedSectionClippingPlane(sectionLineGeometry, sectionMetadata.IsFlipped);

                // Compare current state
                var currentPlane = clippingPlane.ClippingPlaneGeometry.Plane;
                // Only the origin distance and the angle between normals (in radians) are
                // compared, so a plane that differs only by a spin about its normal counts as in
                // sync.
                var deltaDistance = expectedPlane.Origin.DistanceTo(currentPlane.Origin);
                var deltaNormal = Vector3d.VectorAngle(expectedPlane.Normal, currentPlane.Normal);

                // The tolerances are 0.001 model units for position and 1e-6 radians for
                // direction.
                bool needsAdjustment = deltaDistance > 0.001 || deltaNormal > 1e-6;

                if (!needsAdjustment)
                {
                    return new SyncResult
                    {
                        Type = "Section",
                        Name = sectionName,
                        Success = true,
                        WasAdjusted = false,
                        DistanceMoved = 0.0
                    };
                }

                // Apply the transform to relocate the clipping plane
                var transform = Transform.PlaneToPlane(currentPlane, expectedPlane);
                // PlaneToPlane maps the current frame onto the expected one, moving and rotating
                // in one step. Passing true replaces the original object instead of adding a copy.
                doc.Objects.Transform(clippingPlane, transform, true);

                // DistanceMoved reports only the origin shift; any rotation is not reflected in
                // it.
                return new SyncResult
                {
                    Type = "Section",
                    Name = sectionName,
                    Success = true,
                    WasAdjusted = true,
                    DistanceMoved = deltaDistance
                };
            }
            catch (Exception ex)
            {
                return new SyncResult
                {
                    Type = "Section",
                    Name = sectionName,
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Sync a specific level's clipping plane to match its current level position
        /// </summary>
        public static SyncResult SyncLevelClippingPlane(RhinoDoc doc, ClippingPlaneMetadata metadata)
        {
            try
            {
                // Find the level
                var levels = TelraVikLevelDiscovery.FindAllLevels(doc);
                // The first level whose name matches ordinally is used.
                var level = levels.FirstOrDefault(l => l.Name == metadata.LevelName);
                
                if (level == null)
                {
                    return new SyncResult
                    {
                        Type = "Level",
                        Name = $"{metadata.LevelName} ({metadata.LevelType})",
                        Success = false,
                        ErrorMessage = "Level not found"
                    };
                }
                
                // Get the current level height
                var currentHeight = GetCurrentLevelHeight(doc, level, metadata.LevelType);
                // Without a height nothing can be placed, so the plane is left where it is.
                if (!currentHeight.HasValue)
                {
                    return new SyncResult
                    {
                        Type = "Level",
                        Name = $"{metadata.LevelName} ({metadata.LevelType})",
                        Success = false,
                        ErrorMessage = "Could not determine current level height"
                    };
                }
                
                // Calculate new clipping plane position
                double newClippingPlaneHeight;
                // With a height of 3.0 and a CutDistance of 1.2, IsRcp gives 1.8; otherwise the
                // result is 4.2.
                if (metadata.IsRcp)
                {
                    newClippingPlaneHeight = currentHeight.Value - metadata.CutDistance;
                }
                else
                {
                    newClippingPlaneHeight = currentHeight.Value + metadata.CutDistance;
                }
                
                // Find the clipping plane
                var clippingPlane = MetadataService.FindClippingPlaneByNamedView(doc, metadata.NamedViewName);
                // The plane is looked up by its named view, the same key used to remove repeats in
                // SyncAllLevelClippingPlanes.
                if (clippingPlane == null)
                {
                    return new SyncResult
                    {
                        Type = "Level",
                        Name = $"{metadata.LevelName} ({metadata.LevelType})",
                        Success = false,
                        ErrorMessage = "Clipping plane not found"
                    };
                }
                
                // Calculate current clipping plane position
                var currentPlane = clippingPlane.ClippingPlaneGeometry.Plane;
                // Only the origin's Z is compared, and the move below is purely vertical, so the
                // plane's orientation and X/Y position are kept.
                double currentClippingPlaneHeight = currentPlane.Origin.Z;
                
                // Calculate the distance to move
                double deltaHeight = Math.Abs(newClippingPlaneHeight - currentClippingPlaneHeight);
                
                // Only move if the difference is significant
                if (deltaHeight <= 0.001)
                {
                    // Differences of 0.001 or less count as in sync and leave the document
                    // unchanged.
                    return new SyncResult
                    {
                        Type = "Level",
                        Name = $"{metadata.LevelName} ({metadata.LevelType})",
                        Success = true,
                        WasAdjusted = false,
                        DistanceMoved = 0.0
                    };
                }
                
                // Create transform to move the clipping plane
                var transform = Transform.Translation(0, 0, newClippingPlaneHeight - currentClippingPlaneHeight);
                
                // Apply the transform
                doc.Objects.Transform(clippingPlane, transform, true);

                // DistanceMoved is the absolute vertical shift, whether the plane moved up or
                // down.
                return new SyncResult
                {
                    Type = "Level",
                    Name = $"{metadata.LevelName} ({metadata.LevelType})",
                    Success = true,
                    WasAdjusted = true,
                    DistanceMoved = deltaHeight
                };
            }
            catch (Exception ex)
            {
                return new SyncResult
                {
                    Type = "Level",
                    Name = $"{metadata.LevelName} ({metadata.LevelType})",
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// Finds the same curve GetCurrentLevelHeight reads, using the same layer, the same name
        /// test and the first match. It rewrites the stored Height only when that value differs
        /// from actualHeight by more than 1e-6, and returns true only when it retagged the line.
        /// </summary>
        private static bool UpdateLevelLineMetadata(RhinoDoc doc, TelraVikLevel level, string levelType, double actualHeight)
        {
            try
            {
                // Find the level line object (SSL or Ceiling)
                RhinoObject? levelLine = null;
                
                // Any levelType other than "SSL" (case-insensitive) is treated as Ceiling.
                if (levelType.Equals("SSL", StringComparison.OrdinalIgnoreCase))
                {
                    // Find SSL line on floor layer
                    levelLine = doc.Objects.FindByLayer(level.FloorLayer!)
                        .FirstOrDefault(o => o.Name.Contains("SSL"));
                }
                else
                {
                    // Find Ceiling line on ceiling layer
                    levelLine = doc.Objects.FindByLayer(level.CeilingLayer!)
                        .FirstOrDefault(o => o.Name.Contains("Ceiling"));
                }

                // A missing line is not an error; it just reports that nothing was updated.
                if (levelLine == null)
                {
                    return false;
                }

                // Get current metadata
                var currentMetadata = MetadataService.GetLevelLineMetadata(levelLine);
                // Lines without existing metadata are not tagged here; only lines already tagged
                // get their height refreshed.
                if (currentMetadata == null)
                {
                    return false;
                }

                // Check if the height needs updating
                if (Math.Abs(currentMetadata.Height - actualHeight) > 0.000001)
                {
                    // Update the metadata to match actual position
                    MetadataService.TagLevelLine(levelLine, level.Name, levelType, actualHeight);
                    // TagLevelLine rewrites the level name and type together with the new height.
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as "not updated", so label sync goes on.
                RhinoApp.WriteLine($"Error updating level line metadata: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns every TextDot on the labels layer whose name is exactly
        /// "{levelName}_{levelType}_Label". An empty list means either the layer is missing or
        /// nothing matched, and both cases are logged.
        /// </summary>
        private static List<RhinoObject> FindLevelLabels(RhinoDoc doc, string levelName, string levelType)
        {
            var labels = new List<RhinoObject>();

            // Find the labels layer (with or without telraVik:: prefix)
            int labelsLayerIndex = doc.Layers.FindByFullPath("telraVik::levels::labels", -1);
            // The prefixed path is tried first; the unprefixed path is used only when it is
            // absent.
            if (labelsLayerIndex < 0)
            {
                labelsLayerIndex = doc.Layers.FindByFullPath("levels::labels", -1);
            }

            if (labelsLayerIndex < 0)
            {
                RhinoApp.WriteLine("FindLevelLabels: Could not find labels layer. Tried 'telraVik::levels::labels' and 'levels::labels'");
                return labels;
            }

            // Expected label name format: "LevelName_LevelType_Label"
            // Examples: "FF_SSL_Label", "FF_Ceiling_Label", "RF_SSL_Label", "RF_Ceiling_Label", "dRF_SSL_Label", "dRF_Ceiling_Label"
            string expectedLabelName = $"{levelName}_{levelType}_Label";

            // The index is non-negative here, so indexing the layer table is valid.
            var labelsLayer = doc.Layers[labelsLayerIndex];
            var allObjectsOnLayer = doc.Objects.FindByLayer(labelsLayer);
            
            // Diagnostic output is written for every call and for each object checked, so large
            // label layers produce long command-line logs.
            RhinoApp.WriteLine($"FindLevelLabels: Looking for label '{expectedLabelName}' on layer '{labelsLayer.FullPath}' (found {allObjectsOnLayer.Length} objects)");
            
            foreach (var obj in allObjectsOnLayer)
            {
                RhinoApp.WriteLine($"  Checking object: Name='{obj.Name}', Type={obj.Geometry?.GetType().Name}");
                // The match is ordinal and exact: for level "FF" and type "Ceiling", a dot named
                // "ff_ceiling_label" would not match. All matching dots are returned, not only the
                // first.
                if (obj.Geometry is TextDot)
                {
                    // Required: Exact name match
                    if (string.Equals(obj.Name, expectedLabelName, StringComparison.Ordinal))
                    {
                        RhinoApp.WriteLine($"  Found matching label: '{obj.Name}'");
                        labels.Add(obj);
                    }
                }
            }

            if (labels.Count == 0)
            {
                RhinoApp.WriteLine($"FindLevelLabels: No labels found with name '{expectedLabelName}' on layer '{labelsLayer.FullPath}'");
            }

            return labels;
        }

        /// <summary>
        /// Try to get the current level height from SSL/Ceiling lines on level layers
        /// </summary>
        public static double? GetCurrentLevelHeight(RhinoDoc doc, TelraVikLevel level, string levelType)
        {
            // Uses the start point of the first object on the level layer whose name contains
            // "SSL" or "Ceiling", so a sloped curve reports its start Z. Returns null when no
            // object matches, the geometry is not a Curve, or the lookup throws.
            try
            {
                // Look for the SSL or Ceiling line on the level's layer
                if (levelType.Equals("SSL", StringComparison.OrdinalIgnoreCase))
                {
                    var sslLine = doc.Objects.FindByLayer(level.FloorLayer!)
                        .FirstOrDefault(o => o.Name.Contains("SSL"));
                    if (sslLine?.Geometry is Curve sslCurve)
                    {
                        return sslCurve.PointAtStart.Z;
                    }
                }
                else
                {
                    var ceilingLine = doc.Objects.FindByLayer(level.CeilingLayer!)
                        .FirstOrDefault(o => o.Name.Contains("Ceiling"));
                    if (ceilingLine?.Geometry is Curve ceilingCurve)
                    {
                        return ceilingCurve.PointAtStart.Z;
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error getting level height: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Clipping planes are excluded so that a plane carrying section metadata is never taken
        /// for the line itself; the first ordinal match wins.
        /// </summary>
        private static RhinoObject? FindSectionLine(RhinoDoc doc, string sectionName)
        {
            return doc.Objects.FirstOrDefault(o =>
                o is not ClippingPlaneObject &&
                MetadataService.GetSectionLineMetadata(o) is { } metadata &&
                string.Equals(metadata.SectionName, sectionName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Builds a vertical plane through the line's midpoint with the line direction as X and
        /// world Z as Y. The normal is therefore direction × Z: a line along +X gives a normal of
        /// −Y. Flip swaps X and Y and reverses the normal, giving +Y in that example.
        /// </summary>
        private static Plane CalculateExpectedSectionClippingPlane(Line sectionLine, bool isFlipped)
        {
            // Midpoint of section line
            var midpoint = sectionLine.PointAt(0.5);

            // Line direction, unitized
            var direction = sectionLine.Direction;
            // Direction has the line's length, so it is normalized before being used as an axis.
            direction.Unitize();

            // World Z-axis
            var upVector = Vector3d.ZAxis;

            // Calculate initial plane
            var plane = new Plane(midpoint, direction, upVector);

            // Apply flip if needed
            if (isFlipped)
            {
                // Flipping reverses the side the clipping plane faces while keeping its origin.
                plane.Flip();
            }

            return plane;
        }

        /// <summary>
        /// Update the stored TelraVik levels metadata in the document
        /// </summary>
        public static void UpdateStoredTelraVikLevels(RhinoDoc doc)
        {
            var levels = TelraVikLevelDiscovery.FindAllLevels(doc);
            // Entries have the form "Name:LevelHeight:CeilingHeight" joined by ";", for example
            // "FF:3.5:6.2;RF:9:12". Invariant formatting keeps '.' as the decimal separator, and
            // with no levels an empty string is stored.
            var storedData = string.Join(";", levels.Select(l => FormattableString.Invariant($"{l.Name}:{l.LevelHeight}:{l.CeilingHeight}")));
            // Any earlier value under the same key is overwritten.
            doc.Strings.SetString("TelraVikLevels", storedData);
        }

        #endregion
    }
}
