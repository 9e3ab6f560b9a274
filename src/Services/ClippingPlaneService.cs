/*
 * Finds the clipping plane that belongs to a named view, reads its cut distance and view depth,
 * and writes new values back by resizing and moving the plane. The lookup tries the plane's stored
 * metadata first. If that fails, it matches a plane name derived from the view name. Cut distance
 * is the vertical gap between the plane origin and a level height, which is the level itself for
 * an SSL type and the level plus ceiling height otherwise. Plane depth holds cut distance plus
 * view depth. UpdateClippingPlane uses FindClippingPlaneForView to locate the object and refreshes
 * the metadata after any move.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for managing clipping planes and named views
    /// </summary>
    public static class ClippingPlaneService
    {
        /// <summary>
        /// Finds the clipping plane associated with a named view
        /// </summary>
        public static (ClippingPlaneObject clippingPlane, ViewDepthSettings settings) FindClippingPlaneForView(RhinoDoc doc, string namedViewName)
        {
            // Try to find by metadata first
            var clippingPlane = MetadataService.FindClippingPlaneByNamedView(doc, namedViewName);
            if (clippingPlane != null)
            {
                var metadata = MetadataService.GetClippingPlaneMetadata(clippingPlane);
                // A plane found by its view but with no readable metadata does not return here; it
                // falls through to the name-based search below.
                if (metadata != null)
                {
                    var settings = ExtractSettingsFromMetadata(clippingPlane, metadata);
                    return (clippingPlane, settings);
                }
            }

            // Fallback to string parsing
            if (!NamingService.TryGetExpectedClippingPlaneNameFromView(namedViewName, out string expectedName, out string levelName, out string levelType, out bool isRcp))
            {
                return (null, null);
            }

            // The first clipping plane whose name equals or contains the expected name wins, so a
            // longer name that holds it as a substring can match before an exact name later in the
            // table.
            foreach (var obj in doc.Objects.Where(o => o is ClippingPlaneObject))
            {
                if (obj.Name == expectedName || obj.Name?.Contains(expectedName) == true)
                {
                    clippingPlane = obj as ClippingPlaneObject;
                    // With no stored metadata, the settings are rebuilt from the plane geometry
                    // and the level heights.
                    var currentSettings = ExtractCurrentSettingsFromClippingPlane(clippingPlane, levelName, levelType);
                    return (clippingPlane, currentSettings);
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Extracts view depth settings from metadata
        /// </summary>
        private static ViewDepthSettings ExtractSettingsFromMetadata(ClippingPlaneObject cpo, ClippingPlaneMetadata metadata)
        {
            var plane = cpo.ClippingPlaneGeometry;
            // A disabled depth counts as zero, so the drift check below treats that plane as
            // having no depth.
            var currentPlaneDepth = plane.PlaneDepthEnabled ? plane.PlaneDepth : 0;

            var cutDistance = metadata.CutDistance;
            var viewDepth = metadata.ViewDepth;

            var calculatedPlaneDepth = cutDistance + viewDepth;
            
            // Stored values stand unless the live plane depth differs from cut plus view depth by
            // more than 0.001. In that case view depth is rebuilt from the live depth: cut 1.2,
            // stored depth 3 and live depth 5 gives 3.8, clamped at zero. With depth disabled, the
            // stored view depth is kept.
            if (Math.Abs(currentPlaneDepth - calculatedPlaneDepth) > 0.001)
            {
                if (plane.PlaneDepthEnabled)
                {
                    viewDepth = Math.Max(0, currentPlaneDepth - cutDistance);
                }
            }

            return new ViewDepthSettings
            {
                CutDistance = cutDistance,
                ViewDepth = viewDepth,
                IsInfinite = !plane.PlaneDepthEnabled
            };
        }

        /// <summary>
        /// Extracts current settings from clipping plane geometry
        /// </summary>
        private static ViewDepthSettings ExtractCurrentSettingsFromClippingPlane(ClippingPlaneObject cpo, string levelName, string levelType)
        {
            var plane = cpo.ClippingPlaneGeometry;
            var planeDepth = plane.PlaneDepthEnabled ? plane.PlaneDepth : 0;

            var cutDistance = CalculateCurrentCutDistance(cpo, levelName, levelType);
            // With depth disabled, planeDepth is 0, so view depth comes out 0 and IsInfinite marks
            // the case.
            var viewDepth = Math.Max(0, planeDepth - cutDistance);

            return new ViewDepthSettings
            {
                CutDistance = cutDistance,
                ViewDepth = viewDepth,
                IsInfinite = !plane.PlaneDepthEnabled
            };
        }

        /// <summary>
        /// Calculates the current cut distance from the clipping plane
        /// </summary>
        private static double CalculateCurrentCutDistance(ClippingPlaneObject cpo, string levelName, string levelType)
        {
            try
            {
                var levels = TelraVikLevelDiscovery.FindAllLevels(cpo.Document);
                var levelInfo = levels.FirstOrDefault(l => l.Name == levelName);
                
                if (levelInfo != null)
                {
                    var plane = cpo.ClippingPlaneGeometry.Plane;
                    var currentZ = plane.Origin.Z;
                    
                    // Example: level height 3.0, ceiling 2.7, type not SSL and plane at Z 5.2
                    // gives |5.2 − 5.7| = 0.5. The absolute value drops whether the plane sits
                    // above or below that height.
                    var expectedHeight = levelType.Equals("SSL", StringComparison.OrdinalIgnoreCase) 
                        ? levelInfo.LevelHeight 
                        : levelInfo.LevelHeight + levelInfo.CeilingHeight;
                    
                    return Math.Abs(currentZ - expectedHeight);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error calculating current cut distance: {ex.Message}");
            }
            
            // Returned when no level matches the name or the lookup throws, so callers get 1.0
            // instead of an error.
            return 1.0;
        }

        /// <summary>
        /// Updates a clipping plane with new depth settings
        /// </summary>
        public static bool UpdateClippingPlane(RhinoDoc doc, string namedViewName, ViewDepthSettings settings)
        {
            try
            {
                var (clippingPlane, _) = FindClippingPlaneForView(doc, namedViewName);
                if (clippingPlane == null)
                {
                    RhinoApp.WriteLine("Could not find clipping plane for view.");
                    return false;
                }

                var metadata = MetadataService.GetClippingPlaneMetadata(clippingPlane);
                string levelName, levelType;
                bool isRcp;
                
                // Level data comes from the metadata when it exists, otherwise from parsing the
                // plane's name. A name that cannot be parsed aborts before anything is changed.
                if (metadata != null)
                {
                    levelName = metadata.LevelName;
                    levelType = metadata.LevelType;
                    isRcp = metadata.IsRcp;
                }
                else
                {
                    if (!NamingService.TryParseClippingPlaneName(clippingPlane.Name, out levelName, out levelType, out isRcp))
                    {
                        return false;
                    }
                }

                var levels = TelraVikLevelDiscovery.FindAllLevels(doc);
                var levelInfo = levels.FirstOrDefault(l => l.Name == levelName);
                
                if (levelInfo == null)
                {
                    return false;
                }

                var levelHeight = levelType.Equals("SSL", StringComparison.OrdinalIgnoreCase) 
                    ? levelInfo.LevelHeight 
                    : levelInfo.LevelHeight + levelInfo.CeilingHeight;
                
                // RCP planes sit below the level height and others above it. An SSL level at 3.0
                // with cut 1.2 gives 4.2, or 1.8 for RCP.
                var targetZ = isRcp ? levelHeight - settings.CutDistance : levelHeight + settings.CutDistance;
                
                var plane = clippingPlane.ClippingPlaneGeometry;
                var currentZ = plane.Plane.Origin.Z;
                var deltaZ = targetZ - currentZ;

                // Plane depth spans cut plus view depth, which is how both Extract methods read it
                // back. A negative view depth still enables depth but leaves the existing depth
                // value in place.
                plane.PlaneDepthEnabled = !settings.IsInfinite;
                if (!settings.IsInfinite && settings.ViewDepth >= 0)
                {
                    plane.PlaneDepth = settings.ViewDepth + settings.CutDistance;
                }

                // Depth edits are committed before the move so that the translated replacement
                // carries them.
                clippingPlane.CommitChanges();

                // Moves of 1e-6 or less are skipped, which keeps the original object and its id.
                if (Math.Abs(deltaZ) > 1e-6)
                {
                    var translation = Transform.Translation(0, 0, deltaZ);
                    // Passing true deletes the original, so the plane is replaced rather than
                    // copied; the metadata goes on the replacement that now holds the id.
                    var movedId = doc.Objects.Transform(clippingPlane, translation, true);
                    clippingPlane = doc.Objects.FindId(movedId) as ClippingPlaneObject;
                }

                // Metadata is written to whichever object now holds the plane, which is the
                // replacement if the plane was translated.
                MetadataService.UpdateClippingPlaneMetadata(clippingPlane, settings.CutDistance, settings.ViewDepth);

                doc.Views.Redraw();
                return true;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error updating clipping plane: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Activates a named view
        /// </summary>
        public static bool ActivateNamedView(RhinoDoc doc, string namedViewName)
        {
            var namedViewIndex = doc.NamedViews.FindByName(namedViewName);
            // FindByName returns -1 when no named view matches. Otherwise the view is restored
            // into the active view's viewport.
            if (namedViewIndex == -1)
            {
                return false;
            }

            var activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                return false;
            }

            return doc.NamedViews.Restore(namedViewIndex, activeView.ActiveViewport);
        }
    }
}
