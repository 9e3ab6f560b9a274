namespace TelraVik
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using TelraVik.Services;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Rhino;
    using Rhino.Commands;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.Display;

    /// <summary>
    /// The telraVikCreatelevels command.
    /// </summary>

    public class TelraVikCreateLevels : Command
    {
        public TelraVikCreateLevels()
        {
            Instance = this;
        }

        ///<summary>The only instance of the TelraVikCreateLevels command.</summary>
        public static TelraVikCreateLevels Instance { get; private set; }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "telraVikCreatelevels";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Get number of levels

            var numLevelsResult = GetNumLevels();
            if (!numLevelsResult.Success) return numLevelsResult.Result;

            // Get level heights for each level

            var levelHeightsResult = GetLevelHeights(numLevelsResult.NumLevels);
            if (!levelHeightsResult.Success) return levelHeightsResult.Result;

            // Get level line extents

            var lineExtents = GetLevelLineLength(doc);

            // A cancelled selection stops the command before anything is added; any other
            // selection result falls back to the document bounds inside GetLevelLineLength.
            if (lineExtents == null) return Result.Cancel;
            var (levelLength, (startX, startY)) = lineExtents.Value;

            // Get or create linetype for level lines
            var lineType = GetLinetype(doc);

            // Setup Layer Structure

            SetupLayerStructure(doc);

            // Create Level and Ceiling Lines

            var levelLayers = CreateLevelAndCeilingLines(
                doc, levelHeightsResult.Data, levelLength, startX, startY, lineType);

            // Store TelraVik level information in the document

            StoreTelraVikLevels(doc, levelLayers);

            return Result.Success;
        }

        /// <summary>
        /// Gets or creates a linetype for level lines
        /// </summary>
        private static Rhino.DocObjects.Linetype GetLinetype(RhinoDoc doc)
        {
            // The lookup is by the name "Levels", so running the command again reuses the linetype
            // rather than adding a duplicate. This branch checks with Find, while the else branch
            // fetches with FindName.
            if (doc.Linetypes.Find("Levels") == -1)
            {
                // Create a new linetype for level lines if it doesn't exist
                var linetype = new Rhino.DocObjects.Linetype
                {
                    Name = "Levels",
                    AlwaysModelDistances = true
                };

                // Segments alternate dash and gap, with negative values read as gaps: a 200 dash,
                // a 50 gap, a 100 dash, then a 50 gap, repeating every 400 units. Because
                // AlwaysModelDistances is set, these are model units and do not scale with the
                // viewport.
                linetype.SetSegments(new double[] { 200, -50, 100, -50 });

                int index = doc.Linetypes.Add(linetype);

                if (index < 0)
                {
                    throw new InvalidOperationException("Failed to add linetype.");
                }

                // Return the table's entry instead of the local object, so the caller gets the
                // linetype that is now stored in the document.
                return doc.Linetypes[index];
            }
            else
            {
                // Use existing linetype if available
                return doc.Linetypes.FindName("Levels");
            }
        }

        private static (double levelLength, (double startX, double startY))? GetLevelLineLength(RhinoDoc doc)
        {
            // Try to get element selection first
            var selectionResult = GetElementSelection(doc);
            if (selectionResult.Result == Result.Cancel) return null;

            // If no selection or selection failed, use document bounding box
            if (!selectionResult.Success || selectionResult.SelectedObjects == null ||
                selectionResult.SelectedObjects.Count == 0)
            {
                RhinoApp.WriteLine("No objects selected. Using document bounding box.");

                // Use the document bounding box if no objects are selected
                var docBounds = GeometryHelper.GetDocumentBoundingBox(doc);

                // With no geometry in the model there are no bounds. The zero length returned here
                // still makes the command draw zero-length lines at the origin.
                if (!docBounds.HasValue)
                    return (0, (0, 0));

                var corners = docBounds.Value.GetCorners();

                double levelLength = corners[1].DistanceTo(corners[0]);

                var result = (corners[0].X, corners[0].Y);

                return (levelLength, result);
            }

            // Calculate bounding box from selected objects
            var elementBounds = CalculateBoundingBoxFromObjects(selectionResult.SelectedObjects);

            // If we couldn't calculate bounds from selection, use document bounding box
            if (!elementBounds.HasValue)
            {
                RhinoApp.WriteLine("Could not calculate bounding box from selected objects. Using document bounding box.");

                var docBounds = GeometryHelper.GetDocumentBoundingBox(doc);

                if (!docBounds.HasValue)
                    return (0, (0, 0));

                var corners = docBounds.Value.GetCorners();

                double levelLength = corners[1].DistanceTo(corners[0]);

                var result = (corners[0].X, corners[0].Y);

                return (levelLength, result);
            }

            // Extract bounds info from the calculated bounding box
            var boundingCoordinates = elementBounds.Value.GetCorners();
            // Corners 0 and 1 of a bounding box differ only in X, so this length is the box width
            // in X. For example, a box from (2,3,0) to (12,8,5) gives lines 10 long that start at
            // (2,3). Extent in Y is ignored.
            var lineLength = boundingCoordinates[1].DistanceTo(boundingCoordinates[0]);
            var startingCoords = (boundingCoordinates[0].X, boundingCoordinates[0].Y);

            RhinoApp.WriteLine($"Level lines will span {lineLength:F2} units based on selected objects.");

            return (lineLength, startingCoords);
        }

        /// <summary>
        /// Gets a selection of objects from the model using native Rhino GetObject
        /// </summary>
        private static (bool Success, List<RhinoObject> SelectedObjects, Result Result) GetElementSelection(RhinoDoc doc)
        {
            try
            {
                var go = new GetObject();
                go.SetCommandPrompt("Select objects to define level extent (Press Enter to use entire document)");
                go.GeometryFilter = ObjectType.AnyObject;
                go.SubObjectSelect = false;
                go.GroupSelect = true;
                go.EnablePreSelect(true, true); // Allow pre-selection and preview highlighting
                go.DeselectAllBeforePostSelect = false; // Keep pre-selected objects
                go.AcceptNothing(true); // Allow Enter to use entire document

                // A minimum of 1 with a maximum of 0 means any number of objects. Together with
                // AcceptNothing, pressing Enter returns GetResult.Nothing instead of asking again.
                var result = go.GetMultiple(1, 0);

                if (result == GetResult.Cancel)
                {
                    return (false, null, Result.Cancel);
                }

                var selectedObjects = new List<RhinoObject>();

                // An empty list with Success counts as "no selection", and the caller then falls
                // back to the whole-document bounds.
                if (result == GetResult.Nothing)
                {
                    // User pressed Enter - use entire document
                    return (true, selectedObjects, Result.Success);
                }

                // Convert ObjRef to RhinoObject
                for (int i = 0; i < go.ObjectCount; i++)
                {
                    // A single unreadable ObjRef only logs a warning, so the remaining objects can
                    // still define the extent.
                    try
                    {
                        var rhinoObject = go.Object(i)?.Object();
                        if (rhinoObject != null)
                        {
                            selectedObjects.Add(rhinoObject);
                        }
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine($"Warning: Could not access selected object {i}: {ex.Message}");
                    }
                }

                RhinoApp.WriteLine($"Using {selectedObjects.Count} selected objects to define level extent.");
                return (true, selectedObjects, Result.Success);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error in object selection: {ex.Message}");
                return (false, null, Result.Failure);
            }
        }

        /// <summary>
        /// Calculates a bounding box from a list of Rhino objects
        /// </summary>
        private static BoundingBox? CalculateBoundingBoxFromObjects(List<RhinoObject> objects)
        {
            if (objects == null || objects.Count == 0)
                return null;

            try
            {
                // Start from BoundingBox.Empty so the first valid box sets the union. If no object
                // adds a valid box, the union stays invalid and the method returns null.
                var unionBox = BoundingBox.Empty;

                foreach (var obj in objects)
                {
                    if (obj?.Geometry == null) continue;

                    // For a complete bounding box, use the visual bounding box
                    // accurate: true includes text objects, annotations, arced lines, etc.
                    var objBoundingBox = obj.Geometry.GetBoundingBox(true);
                    if (objBoundingBox.IsValid)
                    {
                        unionBox.Union(objBoundingBox);
                    }
                }

                return unionBox.IsValid ? unionBox : null;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error calculating bounding box: {ex.Message}");
                return null;
            }
        }

        private (bool Success, int NumLevels, Result Result) GetNumLevels()
        {
            var gi = new GetInteger();
            gi.SetCommandPrompt("Enter number of levels");
            // The range is 1 to 50 inclusive, because the false flag leaves each limit non-strict.
            // That keeps the storey count, and the number of layers and groups made, bounded.
            gi.SetLowerLimit(1, false);
            gi.SetUpperLimit(50, false);

            var result = gi.Get();

            if (result != GetResult.Number)
            {
                return (false, 0, Result.Cancel);
            }

            return (true, gi.Number(), Result.Success);
        }

        private (bool Success, TelraVikLevel[] Data, Result Result) GetLevelHeights(int numLevels)
        {
            // Each storey asks for two numbers in turn. A cancel at any prompt discards every
            // value entered so far and aborts the whole command.
            TelraVikLevel[] levels = new TelraVikLevel[numLevels];

            for (int currentLevelIndex = 0; currentLevelIndex < numLevels; currentLevelIndex++)
            {
                // D2 pads the index to two digits, so names sort in order in the layer panel up to
                // Level 99. The upper limit of 50 keeps within that.
                string levelName = $"Level {currentLevelIndex:D2}"; // i.e. Level 00, Level 01

                var gnLevel = new GetNumber();
                gnLevel.SetCommandPrompt("Enter level height for " + levelName);

                // The floor height has no limits, so zero and negative elevations, for example
                // basements, are accepted.
                if (gnLevel.Get() != GetResult.Number)
                {
                    return (false, null, Result.Cancel);
                }

                var gnCeiling = new GetNumber();
                gnCeiling.SetCommandPrompt("Enter ceiling height for " + levelName);
                // The ceiling height must be at least 0.1. This keeps the ceiling line strictly
                // above its floor line.
                gnCeiling.SetLowerLimit(0.1, false);

                if (gnCeiling.Get() != GetResult.Number)
                {
                    return (false, null, Result.Cancel);
                }

                // Create the level from the entered heights
                levels[currentLevelIndex] = new TelraVikLevel(levelName, gnLevel.Number(), gnCeiling.Number());
            }

            return (true, levels, Result.Success);
        }

        private List<TelraVikLevel> CreateLevelAndCeilingLines(RhinoDoc doc, TelraVikLevel[] levels, double levelLength,
            double startX, double startY, Rhino.DocObjects.Linetype lineType)
        {
            // Get the parent levels layer that was already created by SetupLayerStructure
            int telraVikLevelsLayerIndex = doc.Layers.FindByFullPath("telraVik::levels", -1);
            Layer levelsParentLayer = null;

            // Layers should already exist from SetupLayerStructure call
            if (telraVikLevelsLayerIndex >= 0)
            {
                levelsParentLayer = doc.Layers[telraVikLevelsLayerIndex];
            }
            else
            {
                // If we didn't find it (unlikely but possible), look for the simple "levels" layer
                int simpleLevelsLayerIndex = doc.Layers.FindByFullPath("levels", -1);
                if (simpleLevelsLayerIndex >= 0)
                {
                    levelsParentLayer = doc.Layers[simpleLevelsLayerIndex];
                }
                else
                {
                    RhinoApp.WriteLine("Warning: Could not find levels parent layer. Creating it now.");
                    levelsParentLayer = CreateOrGetLayer(doc, "levels", null);
                }
            }
                    
            // Create level layers and geometry
            var createdLevels = new List<TelraVikLevel>();

            for (int i = 0; i < levels.Length; i++)
            {
                var level = levels[i];

                // Create layers for this level
                var telraVikLevel = CreateLevelLayer(doc, level.Name, level.LevelHeight, level.CeilingHeight, levelsParentLayer);

                // Create level line (floor)
                var floorLineIds = new List<Guid>(); // Track floor line IDs for grouping
                var ceilingLineIds = new List<Guid>(); // Track ceiling line IDs for grouping

                var floorStartPoint = new Point3d(startX, startY, levels[i].LevelHeight);
                var floorEndPoint = new Point3d(startX + levelLength, startY, levels[i].LevelHeight);
                var floorLine = new Line(floorStartPoint, floorEndPoint);

                var floorAttributes = new ObjectAttributes
                {
                    Name = level.Name + "_SSL",
                    ColorSource = ObjectColorSource.ColorFromObject,
                    ObjectColor = Color.Blue,
                    LinetypeSource = ObjectLinetypeSource.LinetypeFromObject,
                    LinetypeIndex = doc.Linetypes.Find(lineType.Id, false),
                    LayerIndex = telraVikLevel.FloorLayer.Index
                };
                
                telraVikLevel.FloorLineId = doc.Objects.AddLine(floorLine, floorAttributes);
                
                // Add floor line to group list
                if (telraVikLevel.FloorLineId != Guid.Empty)
                {
                    floorLineIds.Add(telraVikLevel.FloorLineId);
                    // Tag the created floor line with metadata
                    var floorObj = doc.Objects.FindId(telraVikLevel.FloorLineId);
                    if (floorObj != null)
                    {
                        MetadataService.TagLevelLine(floorObj, level.Name, "SSL", level.LevelHeight);
                    }
                }

                // Create ceiling line
                double ceilingZ = levels[i].LevelHeight + levels[i].CeilingHeight;
                var ceilingStartPoint = new Point3d(startX, startY, ceilingZ);
                var ceilingEndPoint = new Point3d(startX + levelLength, startY, ceilingZ);
                var ceilingLine = new Line(ceilingStartPoint, ceilingEndPoint);

                var ceilingAttributes = new ObjectAttributes
                {
                    Name = level.Name + "_Ceiling",
                    ColorSource = ObjectColorSource.ColorFromObject,
                    ObjectColor = Color.Orange,
                    LinetypeSource = ObjectLinetypeSource.LinetypeFromObject,
                    LinetypeIndex = doc.Linetypes.Find(lineType.Id, false),
                    LayerIndex = telraVikLevel.CeilingLayer.Index
                };
                
                telraVikLevel.CeilingLineId = doc.Objects.AddLine(ceilingLine, ceilingAttributes);
                
                // Add ceiling line to group list
                if (telraVikLevel.CeilingLineId != Guid.Empty)
                {
                    ceilingLineIds.Add(telraVikLevel.CeilingLineId);
                    // Tag the created ceiling line with metadata
                    var ceilingObj = doc.Objects.FindId(telraVikLevel.CeilingLineId);
                    if (ceilingObj != null)
                    {
                        MetadataService.TagLevelLine(ceilingObj, level.Name, "Ceiling", level.LevelHeight + level.CeilingHeight);
                    }
                }

                // Add text labels showing level heights
                var floorLabelPosition = new Point3d(startX - 0.5, startY, levels[i].LevelHeight);
                var floorLabelId = CreateLevelLabel(doc, level, floorLabelPosition, "SSL", levels[i].LevelHeight);
                if (floorLabelId != Guid.Empty)
                {
                    floorLineIds.Add(floorLabelId);
                }

                var ceilingLabelPosition = new Point3d(startX - 0.5, startY, ceilingZ);
                var ceilingLabelId = CreateLevelLabel(doc, level, ceilingLabelPosition, "Ceiling", ceilingZ);
                if (ceilingLabelId != Guid.Empty)
                {
                    ceilingLineIds.Add(ceilingLabelId);
                }

                // Create groups for each level (floor line + label, ceiling line + label)
                CreateLevelGroup(doc, floorLineIds, level.Name + "_SSL");
                CreateLevelGroup(doc, ceilingLineIds, level.Name + "_Ceiling");

                createdLevels.Add(telraVikLevel);
            }

            // These counts assume every line, label and group was created. Failures are not
            // subtracted here.
            RhinoApp.WriteLine($"Created {levels.Length * 2} lines and {levels.Length * 2} labels in {levels.Length * 2} groups");
            RhinoApp.WriteLine("Layer structure: telraVik::levels::labels, telraVik::levels::[Level Name]::floor::clipping, telraVik::levels::[Level Name]::ceiling::clipping");
            
            return createdLevels;
        }

        /// <summary>
        /// Creates a group for level lines and their associated labels
        /// </summary>
        private void CreateLevelGroup(RhinoDoc doc, List<Guid> objectIds, string groupName)
        {
            // An empty list would create an empty group, so nothing is made when both the line and
            // the label failed.
            if (objectIds.Count == 0) return;

            try
            {
                // First, remove any existing group with the same name
                RemoveExistingGroup(doc, groupName);

                // Also remove any older groups with this base name plus numbers (cleanup)
                RemoveNumberedGroupVariations(doc, groupName);

                // Create the group
                int groupIndex = doc.Groups.Add(groupName);

                if (groupIndex >= 0)
                {
                    var group = doc.Groups[groupIndex];

                    // Verify the group name matches what we expect
                    if (group != null && group.Name != groupName)
                    {
                        RhinoApp.WriteLine($"Warning: Group was created with name '{group.Name}' instead of '{groupName}'");
                    }

                    // Add all objects to the group
                    foreach (var objectId in objectIds)
                    {
                        var obj = doc.Objects.FindId(objectId);
                        if (obj != null)
                        {
                            // Changes to Attributes stay local until CommitChanges writes them
                            // back to the document object.
                            obj.Attributes.AddToGroup(groupIndex);
                            obj.CommitChanges();
                        }
                    }

                    RhinoApp.WriteLine($"Created group '{group?.Name ?? groupName}' with {objectIds.Count} objects");
                }
                else
                {
                    RhinoApp.WriteLine($"Warning: Failed to create group '{groupName}'");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Could not create level group '{groupName}': {ex.Message}");
            }
        }
        /// <summary>
        /// Removes an existing group by name if it exists
        /// </summary>
        private void RemoveExistingGroup(RhinoDoc doc, string groupName)
        {
            try
            {
                // Find and remove existing group with the same name
                var groupsToRemove = new List<int>();

                for (int i = 0; i < doc.Groups.Count; i++)
                {
                    var group = doc.Groups[i];
                    if (group != null && string.Equals(group.Name, groupName, StringComparison.Ordinal))
                    {
                        groupsToRemove.Add(i);
                    }
                }

                // Remove groups in reverse order to maintain indices
                for (int i = groupsToRemove.Count - 1; i >= 0; i--)
                {
                    doc.Groups.Delete(groupsToRemove[i]);
                }

                if (groupsToRemove.Count > 0)
                {
                    RhinoApp.WriteLine($"Removed {groupsToRemove.Count} existing group(s) named '{groupName}'");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Could not remove existing group '{groupName}': {ex.Message}");
            }
        }

        /// <summary>
        /// Removes any existing groups that match the pattern baseName + number
        /// </summary>
        private void RemoveNumberedGroupVariations(RhinoDoc doc, string baseGroupName)
        {
            try
            {
                var groupsToRemove = new List<int>();

                for (int i = 0; i < doc.Groups.Count; i++)
                {
                    var group = doc.Groups[i];
                    if (group?.Name != null && 
                        group.Name.StartsWith(baseGroupName, StringComparison.Ordinal) && 
                        group.Name.Length > baseGroupName.Length &&
                        Regex.IsMatch(group.Name.Substring(baseGroupName.Length), @"^\d+$"))
                    {
                        groupsToRemove.Add(i);
                    }
                }

                // Remove groups in reverse order to maintain indices
                for (int i = groupsToRemove.Count - 1; i >= 0; i--)
                {
                    doc.Groups.Delete(groupsToRemove[i]);
                }

                if (groupsToRemove.Count > 0)
                {
                    RhinoApp.WriteLine($"Removed {groupsToRemove.Count} numbered variation(s) of group '{baseGroupName}'");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Could not remove numbered variations of group '{baseGroupName}': {ex.Message}");
            }
        }

        private void StoreTelraVikLevels(RhinoDoc doc, List<TelraVikLevel> levels)
        {
            // Store level information in document user text
            // Format: Name:LevelHeight:CeilingHeight
            doc.Strings.SetString("TelraVikLevels", string.Join(";", levels.Select(l => 
                FormattableString.Invariant($"{l.Name}:{l.LevelHeight}:{l.CeilingHeight}"))));
        }
        
        private void SetupLayerStructure(RhinoDoc doc)
        {
            // Create the root level layer and store it for other layers to create as sublayers
            var levelsLayer = CreateOrGetLayer(doc, "levels", null);
            
            // Create only the shared labels layer
            CreateOrGetLayer(doc, "labels", levelsLayer);
            
            // Individual levels will create their own floor/ceiling clipping layers
        }
        
        private Layer CreateOrGetLayer(RhinoDoc doc, string layerName, Layer parentLayer)
        {
            return LayerService.CreateOrGetLayer(doc, layerName, parentLayer);
        }
        
        private TelraVikLevel CreateLevelLayer(RhinoDoc doc, string levelName, double levelHeight, double ceilingHeight, Layer parentLayer)
        {
            // Create level layer
            var levelLayer = CreateOrGetLayer(doc, levelName, parentLayer);
            
            // Create floor and ceiling layers
            var floorLayer = CreateOrGetLayer(doc, "floor", levelLayer);
            var ceilingLayer = CreateOrGetLayer(doc, "ceiling", levelLayer);
            
            // Create clipping layers (off by default)
            var floorClippingLayer = CreateOrGetLayer(doc, "clipping", floorLayer);
            var ceilingClippingLayer = CreateOrGetLayer(doc, "clipping", ceilingLayer);
            
            // Set clipping layers to off by default
            floorClippingLayer.IsVisible = false;
            floorClippingLayer.IsExpanded = false;
            
            ceilingClippingLayer.IsVisible = false;
            ceilingClippingLayer.IsExpanded = false;
            
            return new TelraVikLevel(levelName, levelHeight, ceilingHeight)
            {
                LevelLayer = levelLayer,
                FloorLayer = floorLayer,
                CeilingLayer = ceilingLayer,
                FloorClippingLayer = floorClippingLayer,
                CeilingClippingLayer = ceilingClippingLayer
            };
        }
        
        private Guid CreateLevelLabel(RhinoDoc doc, TelraVikLevel level, Point3d position, string labelType, double height)
        {
            // Create text label showing the height
            string labelText = $"{level.Name}_{labelType}: {height:F2}m";
            
            // Find the labels layer (shared across all levels)
            int labelsLayerIndex = doc.Layers.FindByFullPath("telraVik::levels::labels", -1);
            
            // If layer doesn't exist, try alternative path or default to layer 0
            if (labelsLayerIndex < 0) 
            {
                labelsLayerIndex = doc.Layers.FindByFullPath("levels::labels", -1);
                
                // If still not found, create the labels layer under the levels layer
                if (labelsLayerIndex < 0)
                {
                    // If no parent layer is found, the index is -1. Whether the indexer then
                    // returns null or throws is up to RhinoCommon.
                    var fallbackLayer = doc.Layers[doc.Layers.FindByFullPath("telraVik::levels", -1)];
                    if (fallbackLayer != null)
                    {
                        labelsLayerIndex = LayerService.CreateOrGetLayer(doc, "labels", fallbackLayer).Index;
                    }
                }
            }

            var attributes = new ObjectAttributes
            {
                Name = level.Name + "_" + labelType + "_Label",
                ColorSource = ObjectColorSource.ColorFromObject,
                ObjectColor = labelType == "SSL" ? Color.Blue : Color.Orange,
                LayerIndex = labelsLayerIndex >= 0 ? labelsLayerIndex : 0 // Use found layer or default to first layer
            };
            
            // Create a text dot
            return doc.Objects.AddTextDot(labelText, position, attributes);
        }
    }
}
