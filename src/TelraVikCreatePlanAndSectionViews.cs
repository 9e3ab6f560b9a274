/*
 * Builds either a plan view or a section view in the active Rhino viewport, depending on the mode
 * the user picks first. Each branch gathers its prompts in order and runs the shared
 * plan-and-selection setup in GeometryHelper. It then configures the viewport and saves a named
 * view that points at the active viewport's id. The plan branch creates a horizontal clipping
 * plane on the level's pre-created clipping layer, tags it with metadata and adds it to the level
 * group. The section branch reuses the clipping plane that MetadataService finds by section name.
 * Both branches remove every clipping plane from the viewport before enabling the one they want,
 * so a single plane clips the view.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraVik.Services;

namespace TelraVik
{
    /// <summary>
    /// Holds no per-run state: every step reads what it needs from the document or from the tuples
    /// returned by the prompt helpers.
    /// </summary>
    public class TelraVikCreatePlanAndSectionViews : Command
    {
        public TelraVikCreatePlanAndSectionViews()
        {
            // Keeps the most recently constructed command object reachable through the static
            // Instance property.
            Instance = this;
        }

        public static TelraVikCreatePlanAndSectionViews Instance { get; private set; }

        /// <summary>
        /// This string is the name typed at the Rhino command line to run the command, so changing
        /// it changes how the command is invoked.
        /// </summary>
        public override string EnglishName => "telraVikCreatePlandAndSectionViews";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The run mode is not consulted; the branch depends only on the option the user
            // clicked, and a false proceed flag carries back the Cancel result unchanged.
            var (proceed, isSection, result) = GetViewMode();
            if (!proceed)
            {
                return result;
            }

            if (isSection)
            {
                return CreateSectionView(doc);
            }
            else
            {
                return CreatePlanView(doc);
            }
        }

        private (bool proceed, bool isSection, Result result) GetViewMode()
        {
            var go = new GetOption();
            go.SetCommandPrompt("Select view mode");
            go.AddOption("plan");
            var sectionOption = go.AddOption("section");

            // Anything other than an option click, such as Enter or Escape, counts as a cancel, so
            // the command ends before touching the document.
            if (go.Get() != GetResult.Option)
            {
                return (false, false, Result.Cancel);
            }

            // Only the section option's index is checked, so any other option index falls through
            // to the plan branch.
            var isSection = (go.OptionIndex() == sectionOption);
            return (true, isSection, Result.Success);
        }

        private Result CreateSectionView(RhinoDoc doc)
        {
            var activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                RhinoApp.WriteLine("No active view found.");
                return Result.Failure;
            }

            // Get existing section selection
            var (proceed, sectionName, sectionLine, result) = GetExistingSection(doc);
            if (!proceed)
            {
                return result;
            }

            // Plan view, then geometry selection, then the section viewport
            var setupResult = GeometryHelper.SetupPlanViewWithGeometrySelection(doc, activeView, false);
            if (setupResult != Result.Success)
            {
                return setupResult;
            }

            var viewSetupResult = ConfigureSectionViewport(doc, sectionLine, sectionName);
            if (viewSetupResult != Result.Success)
            {
                return viewSetupResult;
            }

            // Activate section clipping plane and create named view (like plan command)
            var viewAfterConfig = doc.Views.ActiveView;
            if (viewAfterConfig != null)
            {
                // First deactivate all other clipping planes
                DeactivateAllClippingPlanes(doc, viewAfterConfig.ActiveViewport);

                // Then activate only the section clipping plane
                var clippingPlane = MetadataService.FindSectionClippingPlane(doc, sectionName);
                // When no clipping plane carries this section name, the view is still named and
                // saved, just without section clipping.
                if (clippingPlane != null)
                {
                    clippingPlane.AddClipViewport(viewAfterConfig.ActiveViewport, true);
                    RhinoApp.WriteLine($"Activated section clipping plane for '{sectionName}'");
                }
            }

            // Create named view (like plan command)
            CreateSectionNamedView(doc, sectionName);

            RhinoApp.WriteLine($"Created section view '{sectionName}'");

            return Result.Success;
        }

        private Result CreatePlanView(RhinoDoc doc)
        {
            var activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                RhinoApp.WriteLine("No active view found.");
                return Result.Failure;
            }

            // Get TelraVik level selection
            var (levelChosen, levelSelection, levelResult) = GetTelraVikLevel(doc);
            if (!levelChosen) return levelResult;

            // The null-forgiving operator is used because levelChosen is true only when a selection
            // was returned.
            var selectedLevel = levelSelection!.Level;

            // Get view type (rcp or floorPlan)
            var (typeChosen, isRcp, viewType, typeResult) = GetViewType(levelSelection.LevelTypeForViewSuggestion);
            if (!typeChosen) return typeResult;

            // Get cut distance
            var cutDistance = GetCutDistance();
            // A null distance means the number prompt did not succeed; zero and negative distances
            // are accepted as typed.
            if (!cutDistance.HasValue) return Result.Cancel;

            // Get view depth
            var (depthChosen, isInfinite, viewDepth, depthResult) = GetViewDepth();
            if (!depthChosen) return depthResult;

            // Plan view, then geometry selection, then the viewport
            var setupResult = GeometryHelper.SetupPlanViewWithGeometrySelection(doc, activeView, isRcp);
            if (setupResult != Result.Success)
            {
                return setupResult;
            }

            // Create clipping plane
            var planeId = CreateClippingPlane(doc, selectedLevel, levelSelection.Height, isRcp, cutDistance.Value, isInfinite, viewDepth, doc.Views.ActiveView, levelSelection.LevelType);

            if (planeId == Guid.Empty)
            {
                return Result.Failure;
            }

            // Generate unique viewport name
            var viewportName = NamingService.GenerateUniqueViewportName(doc, viewType, selectedLevel.Name);
            // Names the view captured at the start of the command, which is assumed to be the one
            // the setup and clipping plane worked on.
            activeView.ActiveViewport.Name = viewportName;

            // Create named view with camera settings
            CreateNamedView(doc, viewType, selectedLevel.Name);

            // Same formula as the clipping plane's height: for a level height of 3.0 and a cut of
            // 1.2, a floorPlan reports 4.2 and an rcp reports 1.8.
            var changedHeight = isRcp ? levelSelection.Height - cutDistance.Value : levelSelection.Height + cutDistance.Value;
            RhinoApp.WriteLine($"Created {viewType} view for {levelSelection.DisplayName} at elevation {changedHeight}");

            return Result.Success;
        }

        /// <summary>
        /// Walks every document object, keeps only clipping planes and detaches each one from the
        /// given viewport. Any exception is reported as a warning, so the caller carries on and
        /// activates its own plane anyway.
        /// </summary>
        private void DeactivateAllClippingPlanes(RhinoDoc doc, RhinoViewport viewport)
        {
            try
            {
                var clippingPlanes = doc.Objects
                    .Where(obj => obj is ClippingPlaneObject)
                    .Cast<ClippingPlaneObject>();

                int deactivatedCount = 0;
                foreach (var plane in clippingPlanes)
                {
                    // Remove clipping plane from the viewport's clipping plane list
                    if (plane.RemoveClipViewport(viewport, updateViewport: true))
                    {
                        deactivatedCount++;
                    }
                }

                if (deactivatedCount > 0)
                {
                    RhinoApp.WriteLine($"Deactivated {deactivatedCount} existing clipping plane(s)");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Could not deactivate existing clipping planes: {ex.Message}");
            }
        }

        /// <summary>
        /// The first tuple field reports whether the caller may proceed. A dismissed or empty
        /// picker gives Cancel, while a name with no matching line gives Failure, so the two
        /// outcomes reach the user differently.
        /// </summary>
        private (bool success, string? sectionName, Line sectionLine, Result result) GetExistingSection(RhinoDoc doc)
        {
            // Show section picker dialog
            var picker = new SectionPickerDialog(doc);
            var selectedSection = picker.ShowModal();
            if (string.IsNullOrEmpty(selectedSection))
            {
                return (false, null, Line.Unset, Result.Cancel);
            }

            // Find the corresponding section line
            foreach (var obj in doc.Objects)
            {
                var metadata = MetadataService.GetSectionLineMetadata(obj);
                // The name match is ordinal and therefore case-sensitive; the first matching
                // object whose geometry is a LineCurve wins.
                if (metadata != null && string.Equals(metadata.SectionName, selectedSection, StringComparison.Ordinal))
                {
                    // A matching object whose geometry is some other curve type is skipped, and
                    // the scan keeps looking for a straight line with that name.
                    if (obj.Geometry is LineCurve lineCurve)
                    {
                        return (true, selectedSection, lineCurve.Line, Result.Success);
                    }
                }
            }

            RhinoApp.WriteLine($"Could not find section line for '{selectedSection}'");
            return (false, null, Line.Unset, Result.Failure);
        }


        /// <summary>
        /// Reads the flip state stored on the section's clipping plane, then places a
        /// parallel-projection camera off the line's midpoint facing back toward it, and finally
        /// gives the viewport a unique section name.
        /// </summary>
        private Result ConfigureSectionViewport(RhinoDoc doc, Line sectionLine, string sectionName)
        {
            var activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                return Result.Failure;
            }

            // Check clipping plane metadata to determine current flip state
            bool isCurrentlyFlipped = false;
            var clippingPlane = MetadataService.FindSectionClippingPlane(doc, sectionName);
            if (clippingPlane != null)
            {
                var cpMetadata = MetadataService.GetSectionClippingPlaneMetadata(clippingPlane);
                if (cpMetadata != null)
                {
                    isCurrentlyFlipped = cpMetadata.IsFlipped;
                }
            }

            // Calculate camera position based on flip state
            var sectionMidpoint = sectionLine.PointAt(0.5);
            var sectionDirection = SectionArrowService.GetSectionDirection(sectionLine, isCurrentlyFlipped);

            // For a midpoint of (0,0,0) and a unit direction of (1,0,0), the camera sits at
            // (10,0,0) and looks along (-1,0,0); under parallel projection this distance does not
            // change the drawing scale.
            var cameraPosition = sectionMidpoint + sectionDirection * 10; // Camera at 10 units distance
            var cameraDirection = -sectionDirection; // Looking towards section
            var cameraUp = Vector3d.ZAxis; // Keep horizontal

            // Set viewport camera parameters directly
            activeView.ActiveViewport.SetCameraLocation(cameraPosition, false);
            activeView.ActiveViewport.SetCameraDirection(cameraDirection, false);
            activeView.ActiveViewport.CameraUp = cameraUp;

            // Set parallel projection
            activeView.ActiveViewport.ChangeToParallelProjection(true);

            // Generate unique viewport name
            var viewportName = NamingService.GenerateUniqueViewportName(doc, "section", sectionName);
            activeView.ActiveViewport.Name = viewportName;

            return Result.Success;
        }

        /// <summary>
        /// Uses the same unique-name generator as plan views with a "section" prefix. It saves
        /// whatever the active viewport shows, so it must run after the camera and clipping are
        /// set.
        /// </summary>
        private void CreateSectionNamedView(RhinoDoc doc, string sectionName)
        {
            var activeView = doc.Views.ActiveView;

            // Generate unique view name using same pattern as plan views
            var viewName = NamingService.GenerateUniqueViewName(doc, "section", sectionName);

            // Add named view to current viewport
            doc.NamedViews.Add(viewName, activeView.ActiveViewport.Id);
        }

        /// <summary>
        /// Returns Failure when no levels exist and Cancel when the dialog is dismissed, so the
        /// caller can pass either result straight back to Rhino.
        /// </summary>
        private (bool success, TelraVikLevelSelection? selection, Result result) GetTelraVikLevel(RhinoDoc doc)
        {
            var allLevels = TelraVikLevelDiscovery.FindAllLevels(doc);

            if (allLevels.Count == 0)
            {
                RhinoApp.WriteLine("No valid TelraVik levels found. Please run telraVikCreatelevels first.");
                return (false, null, Result.Failure);
            }

            // Transform into selection entries:
            // For each level, one item for SSL and one for Ceiling, where each exists.
            var levelSelections = BuildLevelSelections(doc, allLevels);

            var pickerDialog = new TelraVikLevelSelectionDialog(levelSelections, null);

            var selectedSelection = pickerDialog.ShowModal();

            if (selectedSelection == null)
            {
                return (false, null, Result.Cancel);
            }

            return (true, selectedSelection, Result.Success);
        }

        /// <summary>
        /// Suggestion text is chosen case-insensitively from the level type, with ceiling checked
        /// before SSL. The returned viewType string, "rcp" or "floorPlan", is later reused for
        /// viewport names, view names and clipping plane metadata.
        /// </summary>
        private (bool success, bool isRcp, string viewType, Result result) GetViewType(string? levelType)
        {
            var go = new GetOption();
            var isCeilingLevel = levelType != null && levelType.ToLower().Contains("ceiling");
            var isSSLLevel = levelType != null && levelType.ToLower().Contains("ssl");

            var prompt = "Select view type";
            if (isCeilingLevel)
            {
                prompt += " (suggested: rcp for ceiling level)";
            }
            else if (isSSLLevel)
            {
                prompt += " (suggested: floor plan for SSL level)";
            }

            go.SetCommandPrompt(prompt);
            var rcpOption = go.AddOption("rcp");
            go.AddOption("floorPlan");

            if (go.Get() != GetResult.Option)
            {
                return (false, false, null, Result.Cancel);
            }

            var isRcp = (go.OptionIndex() == rcpOption);
            var viewType = isRcp ? "rcp" : "floorPlan";
            return (true, isRcp, viewType, Result.Success);
        }

        private double? GetCutDistance()
        {
            double distance = 0;
            // Starts from 0 as the default shown to the user; any non-success result, such as
            // Escape, becomes null for the caller.
            var result = RhinoGet.GetNumber("Cut distance from level", false, ref distance);
            if (result != Result.Success) return null;

            return distance;
        }

        /// <summary>
        /// An infinite depth is returned as 0. A finite depth must be strictly positive; entering
        /// zero or a negative number cancels the whole command rather than re-prompting.
        /// </summary>
        private (bool success, bool isInfinite, double viewDepth, Result result) GetViewDepth()
        {
            var go = new GetOption();
            go.SetCommandPrompt("View depth type");
            var infiniteOption = go.AddOption("infinite");
            go.AddOption("finite");

            if (go.Get() != GetResult.Option)
            {
                return (false, false, 0, Result.Cancel);
            }

            var isInfinite = (go.OptionIndex() == infiniteOption);
            double viewDepth = 0;

            if (!isInfinite)
            {
                var result = RhinoGet.GetNumber("View depth distance", false, ref viewDepth);
                if (result != Result.Success || viewDepth <= 0)
                {
                    return (false, false, 0, Result.Cancel);
                }
            }

            return (true, isInfinite, viewDepth, Result.Success);
        }

        /// <summary>
        /// Places a horizontal clipping plane over the selection's centre at the cut height,
        /// optionally limits its depth, and adds it to the level's clipping layer with a generated
        /// name. It then tags it, makes it the only plane clipping the active viewport and groups
        /// it with the level. Returns Guid.Empty on any failure, which the caller turns into
        /// Failure.
        /// </summary>
        private Guid CreateClippingPlane(RhinoDoc doc, TelraVikLevel level, double selectedHeight, bool isRcp, double cutDistance, bool isInfinite, double viewDepth, RhinoView? activeView, string? levelType)
        {
            // Calculate bounding box of the selected objects
            var selectedObjects = doc.Objects.GetSelectedObjects(false, false);
            // Fall back to all visible, unlocked objects if nothing is selected
            if (selectedObjects == null || !selectedObjects.Any())
            {
                // The fallback skips deleted, hidden and locked objects and objects without
                // geometry, so the plane is centred on what the user can actually see and edit.
                selectedObjects = doc.Objects
                    .Where(obj => obj != null && !obj.IsDeleted && !obj.IsHidden && !obj.IsLocked && obj.Geometry != null)
                    .ToArray();
            }

            if (!selectedObjects.Any())
            {
                RhinoApp.WriteLine("No objects available to determine clipping plane position.");
                return Guid.Empty;
            }

            // Starting from BoundingBox.Empty lets the first Union adopt the first object's box;
            // if no object contributes a valid box, the result stays invalid and is caught below.
            var boundingBox = BoundingBox.Empty;
            foreach (var obj in selectedObjects)
            {
                var geo = obj.Geometry;
                if (geo != null)
                {
                    boundingBox.Union(geo.GetBoundingBox(true));
                }
            }

            if (!boundingBox.IsValid)
            {
                RhinoApp.WriteLine("Could not compute valid bounding box for clipping plane positioning.");
                return Guid.Empty;
            }

            // Only X and Y of the centre are kept; the plane's height comes from the level, not
            // from the objects.
            var centerPoint = boundingBox.Center;

            // Position clipping plane at selected height area modified by cut distance
            var clippingZ = isRcp ? selectedHeight - cutDistance : selectedHeight + cutDistance;

            var planePoint = new Point3d(centerPoint.X, centerPoint.Y, clippingZ);

            // The normal starts as +Z, and floor plans flip it to -Z, so rcp and floorPlan planes
            // clip opposite sides of the cut.
            var plane = new Plane(
                planePoint,
                Vector3d.ZAxis  // Horizontal plane normal as specification
            );

            //flip the plane if it's an floorPlan
            if (!isRcp)
            {
                plane.Flip();
            }

            var clippingPlane = new ClippingPlaneSurface(plane);

            // Set depth - use finite depth if not infinite
            if (!isInfinite && viewDepth > 0)
            {
                // For finite depth, use PlaneDepth to limit the clipping plane depth
                // This keeps the plane infinite in I/V direction but limits the depth
                clippingPlane.PlaneDepthEnabled = true;
                // Adding the cut distance measures the depth from the level rather than from the
                // plane: a cut of 1.2 and a view depth of 3 give a plane depth of 4.2, reaching 3
                // past the level height.
                clippingPlane.PlaneDepth = viewDepth + cutDistance;
            }
            // If infinite, both Infinite and others remain default (infinite)

            // Find the pre-created clipping layer for this level and type
            var clippingLayer = level.GetClippingLayer(levelType!);
            if (clippingLayer == null)
            {
                RhinoApp.WriteLine($"Error: Could not find clipping layer for {level.Name} {levelType}");
                return Guid.Empty;
            }

            // Generate clipping plane name using naming convention
            var clippingPlaneName = NamingService.MakeClippingPlaneName(level.Name, levelType!, isRcp);

            // Add clipping plane to the pre-created clipping layer
            var attributes = new ObjectAttributes
            {
                Name = clippingPlaneName,
                LayerIndex = clippingLayer.Index
            };

            // The clipping plane object is created here; its returned id is the value handed back
            // to the caller on success.
            var planeId = doc.Objects.AddClippingPlaneSurface(clippingPlane, attributes, null, false);

            if (planeId == Guid.Empty) return Guid.Empty;

            // Tag the clipping plane with metadata
            var clippingPlaneObject = doc.Objects.FindId(planeId) as ClippingPlaneObject;
            if (clippingPlaneObject == null) return Guid.Empty;

            var viewType = isRcp ? "rcp" : "floorPlan";
            // The generated view name is stored in the plane's metadata, together with the level,
            // type, cut distance and view depth.
            var viewName = NamingService.GenerateUniqueViewName(doc, viewType, level.Name);
            MetadataService.TagClippingPlane(clippingPlaneObject, level.Name, levelType, isRcp, viewName, cutDistance, viewDepth);

            // First deactivate all other clipping planes
            DeactivateAllClippingPlanes(doc, activeView!.ActiveViewport);

            // Activate the current clipping plane by adding the viewport to its ClipViewportIds
            clippingPlaneObject.AddClipViewport(activeView.ActiveViewport, true);
            RhinoApp.WriteLine($"Activated new clipping plane for {level.Name} {levelType}");

            // Add clipping plane to level group
            AddClippingPlaneToLevelGroup(doc, clippingPlaneObject, level.Name, levelType ?? "");

            return planeId;
        }

        /// <summary>
        /// Adds the plane to the group named levelName_levelType, such as "L1_SSL". A missing group
        /// or an exception only prints a warning, so the plane stays in the document ungrouped.
        /// </summary>
        private void AddClippingPlaneToLevelGroup(RhinoDoc doc, ClippingPlaneObject cpo, string levelName, string levelType)
        {
            try
            {
                var groupName = $"{levelName}_{levelType}";
                var groupIndex = FindGroupByName(doc, groupName);
                if (groupIndex >= 0)
                {
                    cpo.Attributes.AddToGroup(groupIndex);
                    // CommitChanges writes the modified attributes back to the document; without
                    // it the group membership would not be applied.
                    cpo.CommitChanges();
                    RhinoApp.WriteLine($"Added clipping plane to group '{groupName}'");
                }
                else
                {
                    RhinoApp.WriteLine($"Warning: Could not find group '{groupName}' to add clipping plane");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Could not add clipping plane to level group: {ex.Message}");
            }
        }

        /// <summary>
        /// Scans groups by index and returns the first ordinal, case-sensitive name match, or -1
        /// when none matches.
        /// </summary>
        private int FindGroupByName(RhinoDoc doc, string groupName)
        {
            for (int i = 0; i < doc.Groups.Count; i++)
            {
                var group = doc.Groups[i];
                if (group != null && string.Equals(group.Name, groupName, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        private void CreateNamedView(RhinoDoc doc, string viewType, string levelName)
        {
            // Saves the current state of the active viewport under a unique name built from the
            // view type and level name, so it must run after the plane is active and the viewport
            // is named.
            var activeView = doc.Views.ActiveView;

            // Generate unique view name
            var viewName = NamingService.GenerateUniqueViewName(doc, viewType, levelName);

            // Add named view to current viewport
            doc.NamedViews.Add(viewName, activeView.ActiveViewport.Id);
        }

        // Build list of level+type entries
        private List<TelraVikLevelSelection> BuildLevelSelections(RhinoDoc doc, List<TelraVikLevel> levels)
        {
            // Entries keep the level order from discovery, with SSL before Ceiling for each level;
            // a level with neither height is left out of the dialog. Each stored height is the
            // current value reported by SyncService, and that height is later used as the base for
            // the cut.
            var selections = new List<TelraVikLevelSelection>();

            foreach (var level in levels)
            {
                // SSL
                var sslHeight = SyncService.GetCurrentLevelHeight(doc, level, "SSL");
                if (sslHeight.HasValue)
                {
                    selections.Add(new TelraVikLevelSelection(level, "SSL", sslHeight.Value));
                }

                // Ceiling
                var ceilingHeight = SyncService.GetCurrentLevelHeight(doc, level, "Ceiling");
                if (ceilingHeight.HasValue)
                {
                    selections.Add(new TelraVikLevelSelection(level, "Ceiling", ceilingHeight.Value));
                }
            }

            return selections;
        }
    }
}
