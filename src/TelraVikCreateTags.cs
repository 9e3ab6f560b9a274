/*
 * Assigns tag codes to objects whose user text holds both ElementType and Material, and can then
 * place matching text labels in the model. RunCommand collects objects, either picked or every
 * qualifying object in the document, and asks about overwriting and material prefixes. It then
 * groups objects by the key from CreateGroupingKey and gives each group a code of a prefix from
 * GetPrefix plus a shared running number. The code and key are written back as TagCode and Legend
 * description. If labels are requested, PlaceTextTags switches views to wireframe and rebuilds
 * labels through ApplyTextTagsToObjects each time TagSizeDialog applies settings; the views are
 * restored in a finally block.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraVik.Services;

namespace TelraVik
{
    /// <summary>
    /// TelraVikCreateTags command - Tag assignment to selected objects
    /// </summary>
    public class TelraVikCreateTags : Command
    {
        /// <summary>
        /// Case-insensitive lookup from ElementType value to its short prefix, so "beam" and "Beam"
        /// both give "B"; types missing here fall back to "X" in GetElementTypePrefix.
        /// </summary>
        private static readonly Dictionary<string, string> ElementTypePrefixes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Column"] = "C",
            ["Beam"] = "B",
            ["Brace"] = "Br",
            ["Truss"] = "Tr",
            ["Slab"] = "S",
            ["Wall"] = "W",
            ["Foundation"] = "F",
            ["Shell"] = "Sh",
        };

        public TelraVikCreateTags()
        {
            Instance = this;
        }

        public static TelraVikCreateTags Instance { get; private set; }

        public override string EnglishName => "TelraVikCreateTags";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // A false flag means selection ended the command, and the returned result is
                // passed on: Cancel on escape, Failure on error, or Success when auto-selection
                // found nothing.
                var (gotObjects, objects, result) = GetObjectSelection(doc);
                if (!gotObjects) return result;

                // Reached when selection succeeded but yielded no usable objects, for example when
                // every picked reference failed to resolve.
                if (objects == null || objects.Count == 0)
                {
                    RhinoApp.WriteLine("No objects selected .");
                    return Result.Success;
                }

                // Filter objects that have required UserText
                var validObjects = objects
                    .Where(obj =>
                        obj?.Attributes != null &&
                        HasUserText(obj, "ElementType") &&
                        HasUserText(obj, "Material"))
                    .ToList();

                if (validObjects.Count == 0)
                {
                    RhinoApp.WriteLine("No selected objects found with ElementType and Material in UserText.");
                    return Result.Success;
                }

                // Check for existing TagCode
                var existingTagObjects = validObjects
                    .Where(obj => HasUserText(obj, "TagCode") || HasUserText(obj, "Legend description"))
                    .ToList();

                bool shouldOverwriteTags = true;
                if (existingTagObjects.Count > 0)
                {
                    var (getConfirmation, overwriteConfirmed, confirmResult) = GetOverwriteConfirmation(existingTagObjects.Count, validObjects.Count);
                    if (!getConfirmation) return confirmResult;

                    // Declining leaves the command before any user text is written, so the flag
                    // below is only set on a confirmed overwrite.
                    if (!overwriteConfirmed)
                        return Result.Cancel;

                    shouldOverwriteTags = overwriteConfirmed;
                }

                // Ask for material grouping
                var groupByMaterial = GetGroupByMaterialOption();
                // Null means the prompt was escaped rather than answered No.
                if (!groupByMaterial.HasValue)
                    return Result.Cancel;

                // Create groups
                var groupedObjects = validObjects
                    .Where(obj => obj != null)
                    .GroupBy(obj => CreateGroupingKey(obj!))
                    .Where(g => !string.IsNullOrEmpty(g.Key))
                    .OrderBy(g => g.Key)
                    .ToList();

                if (groupedObjects.Count == 0)
                {
                    RhinoApp.WriteLine("No valid groups created from selected objects.");
                    return Result.Success;
                }

                // Create tag assignments
                var tagAssignments = new Dictionary<string, string>();
                // One counter runs across all groups, not per prefix: with groups "Beam, GL30c"
                // and "Column, Steel S355" the codes become B01 and C02, or T.B01 and S.C02 with
                // material grouping.
                int tagCounter = 1;

                foreach (var group in groupedObjects)
                {
                    if (group != null && group.Any())
                    {
                        var firstObj = group.FirstOrDefault();
                        if (firstObj != null)
                        {
                            // The prefix comes from the group's first object only; because the key
                            // uses ElementName when present, objects sharing an ElementName but
                            // differing in ElementType get the first object's type prefix.
                            var prefix = GetPrefix(firstObj, groupByMaterial.Value);
                            // D2 pads to two digits, so 1 becomes 01; from 100 on the number
                            // simply grows to three digits.
                            var tagCode = $"{prefix}{tagCounter:D2}";
                            tagAssignments[group.Key] = tagCode;
                            tagCounter++;
                        }
                    }
                }

                // Apply tags
                int taggedCount = 0;
                foreach (var obj in validObjects)
                {
                    if (obj?.Attributes != null)
                    {
                        // The key is rebuilt with the same function used for grouping, so it
                        // matches an entry in tagAssignments unless it is empty.
                        var groupKey = CreateGroupingKey(obj);
                        if (!string.IsNullOrEmpty(groupKey) && tagAssignments.TryGetValue(groupKey, out var tagCode))
                        {
                            try
                            {
                                obj.Attributes.SetUserString("TagCode", tagCode);
                                // The grouping key text doubles as the legend description, e.g.
                                // "Slab, C30/37, t=200".
                                obj.Attributes.SetUserString("Legend description", groupKey);
                                // Attribute edits only reach the document object once committed; a
                                // failure here skips that object and the count excludes it.
                                obj.CommitChanges();
                                taggedCount++;
                            }
                            catch (Exception ex)
                            {
                                RhinoApp.WriteLine($"Warning: Failed to tag object: {ex.Message}");
                            }
                        }
                    }
                }

                // Report results
                RhinoApp.WriteLine($"Tagged {taggedCount} objects in {groupedObjects.Count} groups:");
                // Ordered by tag code text, so the report lists codes alphabetically rather than
                // by key.
                foreach (var assignment in tagAssignments.OrderBy(kvp => kvp.Value))
                {
                    try
                    {
                        // Each code is matched back to its group by key to report how many objects
                        // share it.
                        var group = groupedObjects.FirstOrDefault(g => g.Key == assignment.Key);
                        var count = group?.Count() ?? 0;
                        RhinoApp.WriteLine($"  {assignment.Value}: {assignment.Key} ({count} objects)");
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine($"  {assignment.Value}: {assignment.Key} (count unavailable - {ex.Message})");
                    }
                }

                // Ask for text tag placement
                var placeText = GetPlaceTextOption();
                // An escaped prompt (null) is treated the same as No.
                if (placeText.HasValue && placeText.Value)
                {
                    // All valid objects are passed; ApplyTextTagsToObjects skips any that ended up
                    // without a TagCode.
                    var textTagResult = PlaceTextTags(doc, validObjects, shouldOverwriteTags);
                    if (textTagResult != Result.Success)
                    {
                        RhinoApp.WriteLine("Warning: Some text tags may not have been placed correctly.");
                    }
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error in TelraVikTags: " + ex.Message);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Returns true for Yes, false for No, and null when the prompt ends without an option
        /// choice.
        /// </summary>
        private bool? GetPlaceTextOption()
        {
            var getOpt = new Rhino.Input.Custom.GetOption();
            getOpt.SetCommandPrompt("Place text tags in document?");
            var yesIdx = getOpt.AddOption("Yes");
            getOpt.AddOption("No");

            var res = getOpt.Get();
            if (res != Rhino.Input.GetResult.Option)
                return null;

            return getOpt.OptionIndex() == yesIdx;
        }

        /// <summary>
        /// Runs the text-size dialog, where each applied setting replaces the preview labels, and
        /// either keeps the result or on cancel rolls back to the labels that existed before.
        /// </summary>
        private Result PlaceTextTags(RhinoDoc doc, List<RhinoObject> taggedObjects, bool shouldOverwriteTags)
        {
            // Declared outside the try so the finally block can restore whatever views were
            // switched, even after an exception or early return.
            var originalDisplayModes = new Dictionary<Guid, DisplayModeDescription>();

            try
            {
                // Check for existing text tags with our source IDs
                var existingTextTags = new List<Guid>();
                // Without overwrite, any existing label for these objects stops label creation
                // entirely and leaves existing labels untouched.
                if (!shouldOverwriteTags)
                {
                    existingTextTags = FindExistingTextTags(doc, taggedObjects);
                    if (existingTextTags.Count > 0)
                    {
                        RhinoApp.WriteLine($"Found {existingTextTags.Count} existing text tags. Skipping text tag creation since overwrite was not selected.");
                        return Result.Success;
                    }
                }
                else
                {
                    // When overwriting, find and mark existing text tags for deletion
                    existingTextTags = FindExistingTextTags(doc, taggedObjects);
                }

                // Set all views to wireframe for better text tag visibility
                SetAllViewsToWireframe(doc, originalDisplayModes);

                // Show text size dialog
                var dialog = new TagSizeDialog(0.1);
                List<Guid> createdTags = new List<Guid>();
                // Kept so that a cancel can bring back the tags a preview deleted.
                var replacedTags = existingTextTags.Select(id => doc.Objects.FindId(id)).ToList();

                // Apply tags when SettingsApplied
                dialog.SettingsApplied += (_, settings) =>
                {
                    ApplyTextTagsToObjects(doc, taggedObjects, settings, createdTags, existingTextTags, shouldOverwriteTags);
                };

                var finalSettings = dialog.ShowModal();

                if (finalSettings == null)
                {
                    // A cancel after a preview removes the preview tags and restores the replaced ones.
                    createdTags.ForEach(id => doc.Objects.Delete(id, true));
                    // Only labels actually deleted by a preview are restored; ones never touched
                    // are skipped by the IsDeleted check.
                    replacedTags.Where(tag => tag != null && tag.IsDeleted).ToList().ForEach(tag => doc.Objects.Undelete(tag));
                    return Result.Cancel;
                }

                // Confirming without any preview that produced labels still places them once with
                // the final settings.
                if (createdTags.Count == 0)
                {
                    // Fallback apply once if not already applied
                    ApplyTextTagsToObjects(doc, taggedObjects, finalSettings, createdTags, existingTextTags, shouldOverwriteTags);
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error placing text tags: " + ex.Message);
                return Result.Failure;
            }
            finally
            {
                // Restore original display modes
                RestoreOriginalDisplayModes(doc, originalDisplayModes);
            }
        }

        /// <summary>
        /// Finds text objects whose SourceObjectId user text parses as the id of one of the given
        /// objects; malformed ids and non-text annotations are ignored.
        /// </summary>
        private List<Guid> FindExistingTextTags(RhinoDoc doc, List<RhinoObject> taggedObjects)
        {
            var existingTags = new List<Guid>();
            // A hash set keeps the id test constant time per annotation.
            var taggedObjectIds = taggedObjects.Select(obj => obj.Id).ToHashSet();

            var textObjects = doc.Objects.GetObjectList(ObjectType.Annotation);

            foreach (var obj in textObjects)
            {
                if (obj is TextObject textObj)
                {
                    // Check if this text object has a source ID that matches our tagged objects
                    var sourceId = textObj.Attributes?.GetUserString("SourceObjectId");
                    if (!string.IsNullOrEmpty(sourceId) && Guid.TryParse(sourceId, out var sourceGuid) && taggedObjectIds.Contains(sourceGuid))
                    {
                        existingTags.Add(textObj.Id);
                    }
                }
            }

            return existingTags;
        }

        private void SetAllViewsToWireframe(RhinoDoc doc, Dictionary<Guid, DisplayModeDescription> originalModes)
        {
            // If no display mode with this name exists, nothing is stored, so the later restore
            // changes nothing.
            var wireframeMode = DisplayModeDescription.FindByName("Wireframe");
            if (wireframeMode == null) return;

            foreach (var view in doc.Views)
            {
                if (view?.ActiveViewport != null)
                {
                    // Store original display mode
                    originalModes[view.ActiveViewport.Id] = view.ActiveViewport.DisplayMode;

                    // Set to wireframe
                    view.ActiveViewport.DisplayMode = wireframeMode;
                }
            }

            doc.Views.Redraw();
        }

        private void RestoreOriginalDisplayModes(RhinoDoc doc, Dictionary<Guid, DisplayModeDescription> originalModes)
        {
            // Views not recorded in originalModes, such as ones opened since, keep their current
            // mode.
            foreach (var view in doc.Views)
            {
                if (view?.ActiveViewport != null && originalModes.TryGetValue(view.ActiveViewport.Id, out var originalMode))
                {
                    view.ActiveViewport.DisplayMode = originalMode;
                }
            }

            doc.Views.Redraw();
        }

        /// <summary>
        /// Rebuilds labels with the given size: clears earlier previews, removes old labels when
        /// overwriting, then adds a centred label per tagged object on a sublayer of "tags" named
        /// after that object's layer.
        /// </summary>
        private void ApplyTextTagsToObjects(RhinoDoc doc, List<RhinoObject> taggedObjects, TagSizeSettings settings, List<Guid> createdTags, List<Guid> existingTextTags, bool shouldOverwriteTags)
        {
            // Delete previously created tags for this preview
            if (createdTags.Count > 0)
            {
                foreach (var id in createdTags)
                {
                    doc.Objects.Delete(id, true);
                }
                // Clearing keeps a later apply from deleting the same ids again.
                createdTags.Clear();
            }

            // Delete existing text tags if overwrite is enabled
            if (shouldOverwriteTags && existingTextTags.Count > 0)
            {
                foreach (var id in existingTextTags)
                {
                    doc.Objects.Delete(id, true);
                }
                // Emptying the shared list makes old labels deleted only on the first apply; the
                // cancel path relies on replacedTags instead.
                existingTextTags.Clear();
            }

            // If not overwriting and we found existing tags, skip
            if (!shouldOverwriteTags && existingTextTags.Count > 0)
            {
                RhinoApp.WriteLine("Existing text tags found. Skipping creation since overwrite was not selected.");
                return;
            }

            // Objects are grouped by layer so the tag layer for each source layer is looked up
            // once.
            var layerGroups = taggedObjects.GroupBy(obj => obj.Attributes.LayerIndex).ToList();
            int tagsCreated = 0;

            foreach (var layerGroup in layerGroups)
            {
                var layerIndex = layerGroup.Key;
                var originalLayer = doc.Layers.FindIndex(layerIndex);

                // Objects on a layer index that no longer resolves get no label.
                if (originalLayer == null) continue;

                // Create "tags" parent layer
                var tagsLayer = LayerService.CreateOrGetLayer(doc, "tags");

                // Create sublayer under tags
                var tagLayer = LayerService.CreateOrGetLayer(doc, originalLayer.Name, tagsLayer);
                // A missing tag layer skips every object from that source layer.
                if (tagLayer == null)
                {
                    RhinoApp.WriteLine($"Warning: Could not create tag layer for {originalLayer.Name}");
                    continue;
                }

                foreach (var obj in layerGroup)
                {
                    try
                    {
                        var tagCode = GetUserText(obj, "TagCode");
                        if (string.IsNullOrEmpty(tagCode))
                            continue;

                        // Get a stable anchor point for objects (center for volumetric, centroid for planar)
                        var anchorPoint = GetVolumetricCentroid(obj);
                        // Objects without a usable anchor, such as those with no geometry or an
                        // invalid bounding box, get no label.
                        if (!anchorPoint.IsValid)
                            continue;

                        // Create text entity
                        var textEntity = new TextEntity
                        {
                            Plane = new Plane(anchorPoint, Vector3d.XAxis, Vector3d.ZAxis),
                            Text = tagCode,
                            Font = new Rhino.DocObjects.Font("Arial"),
                            TextHeight = settings.TextSize,
                            Justification = TextJustification.Center | TextJustification.Middle
                        };

                        // Create text attributes
                        var textAttributes = new ObjectAttributes
                        {
                            LayerIndex = tagLayer.Index,
                            Name = $"Tag_{tagCode}"
                        };

                        // Add text to document with source object ID
                        var textId = doc.Objects.AddText(textEntity, textAttributes);
                        if (textId != Guid.Empty)
                        {
                            var textObject = doc.Objects.FindId(textId);
                            if (textObject != null)
                            {
                                // Store the source object ID for future overwrite detection
                                textObject.Attributes.SetUserString("SourceObjectId", obj.Id.ToString());
                                textObject.Attributes.SetUserString("TagCode", tagCode);
                                textObject.CommitChanges();
                            }

                            // The id is recorded even if the object lookup failed, so later
                            // previews and a cancel can still delete it.
                            createdTags.Add(textId);
                            tagsCreated++;
                        }
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine($"Warning: Failed to create text tag: {ex.Message}");
                    }
                }
            }

            // Redraw to show new text tags
            doc.Views.Redraw();

            RhinoApp.WriteLine($"Created {tagsCreated} text tags in document.");
        }

        /// <summary>
        /// Picks a label anchor in order: volume centroid for breps and meshes, then area centroid
        /// for surfaces, breps and meshes, then bounding-box centre; Point3d.Unset if none works.
        /// </summary>
        private Point3d GetVolumetricCentroid(RhinoObject obj)
        {
            var geometry = obj.Geometry;
            if (geometry == null) return Point3d.Unset;

            // Try volume mass properties for solid geometry
            if (geometry is Brep brep)
            {
                var vmp = VolumeMassProperties.Compute(brep);
                if (vmp != null && vmp.Centroid.IsValid)
                {
                    return vmp.Centroid;
                }
            }
            else if (geometry is Mesh mesh)
            {
                var vmp = VolumeMassProperties.Compute(mesh);
                if (vmp != null && vmp.Centroid.IsValid)
                {
                    return vmp.Centroid;
                }
            }

            // Fallback to area centroid for planar geometry
            if (geometry is Surface surface)
            {
                var amp = AreaMassProperties.Compute(surface);
                if (amp != null && amp.Centroid.IsValid)
                {
                    return amp.Centroid;
                }
            }
            else if (geometry is Brep planarBrep)
            {
                var amp = AreaMassProperties.Compute(planarBrep);
                if (amp != null && amp.Centroid.IsValid)
                {
                    return amp.Centroid;
                }
            }
            else if (geometry is Mesh planarMesh)
            {
                var amp = AreaMassProperties.Compute(planarMesh);
                if (amp != null && amp.Centroid.IsValid)
                {
                    return amp.Centroid;
                }
            }

            // Final fallback to bounding box center
            var boundingBox = geometry.GetBoundingBox(false);
            if (boundingBox.IsValid)
            {
                return boundingBox.Center;
            }

            return Point3d.Unset;
        }

        /// <summary>
        /// Returns success=false with the result the command should end with; on success the list
        /// holds the picked or auto-found objects.
        /// </summary>
        private (bool success, List<RhinoObject>? objects, Result result) GetObjectSelection(RhinoDoc doc)
        {
            try
            {
                var go = new Rhino.Input.Custom.GetObject();
                go.SetCommandPrompt("Select objects to tag (Press Enter for all objects with ElementType and Material)");
                go.GeometryFilter = ObjectType.AnyObject;
                go.SubObjectSelect = false;
                go.GroupSelect = true;
                // Allows objects selected before the command started to be used without a new
                // pick.
                go.EnablePreSelect(true, true);
                go.DeselectAllBeforePostSelect = false;
                // Pressing Enter without picking returns Nothing, which triggers the
                // auto-selection branch below.
                go.AcceptNothing(true);

                // At least one object, and 0 as the maximum means no upper limit.
                var getResult = go.GetMultiple(1, 0);

                if (getResult == Rhino.Input.GetResult.Cancel)
                    return (false, null, Result.Cancel);

                List<RhinoObject> objects;
                if (getResult == Rhino.Input.GetResult.Nothing)
                {
                    // No selection - auto-select all objects with required UserText
                    objects = doc.Objects
                        .Where(obj =>
                            obj?.Attributes != null &&
                            HasUserText(obj, "ElementType") &&
                            HasUserText(obj, "Material"))
                        .ToList();

                    if (objects.Count == 0)
                    {
                        RhinoApp.WriteLine("No objects found with ElementType and Material in UserText.");
                        // Success with false ends the command quietly, since having nothing to tag
                        // is not treated as an error.
                        return (false, new List<RhinoObject>(), Result.Success);
                    }

                    RhinoApp.WriteLine($"Auto-selected {objects.Count} objects with ElementType and Material.");
                }
                else
                {
                    // Manual selection
                    objects = new List<RhinoObject>();
                    for (int i = 0; i < go.ObjectCount; i++)
                    {
                        try
                        {
                            // A reference that throws is reported and skipped so the other picks
                            // are kept.
                            var objRef = go.Object(i);
                            var rhinoObj = objRef?.Object();
                            if (rhinoObj != null)
                            {
                                objects.Add(rhinoObj);
                            }
                        }
                        catch (Exception ex)
                        {
                            RhinoApp.WriteLine($"Warning: Could not access selected object {i}: {ex.Message}");
                        }
                    }
                }

                return (true, objects, Result.Success);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error in object selection: " + ex.Message);
                return (false, null, Result.Failure);
            }
        }

        /// <summary>
        /// getConfirmation is false when the prompt was escaped; otherwise overwriteConfirmed tells
        /// Yes from No.
        /// </summary>
        private (bool getConfirmation, bool overwriteConfirmed, Result result) GetOverwriteConfirmation(int existingTagCount, int totalCount)
        {
            var getOpt = new Rhino.Input.Custom.GetOption();
            var promptMessage = $"{existingTagCount} of {totalCount} selected objects already have TagCode. Existing tags will be overwritten, continue?";
            getOpt.SetCommandPrompt(promptMessage);
            var yesIdx = getOpt.AddOption("Yes");
            getOpt.AddOption("No");

            var res = getOpt.Get();
            if (res != Rhino.Input.GetResult.Option)
                return (false, false, Result.Cancel);

            var overwriteConfirmed = getOpt.OptionIndex() == yesIdx;

            return (true, overwriteConfirmed, Result.Success);
        }

        private bool? GetGroupByMaterialOption()
        {
            var getOpt = new Rhino.Input.Custom.GetOption();
            getOpt.SetCommandPrompt("Group by material for prefix selection?");
            var yesIdx = getOpt.AddOption("Yes");
            getOpt.AddOption("No");

            var res = getOpt.Get();
            if (res != Rhino.Input.GetResult.Option)
                return null;

            return getOpt.OptionIndex() == yesIdx;
        }

        /// <summary>
        /// Builds the text that decides which objects share a tag code. ElementName overrides
        /// ElementType in the text; GeometryType "line" appends SectionDimensions and "surface"
        /// appends t=Thickness, matched case-insensitively. Example: ElementType Beam, Material
        /// GL30c, GeometryType Line, SectionDimensions 90x315 gives "Beam, GL30c, 90x315". A
        /// missing dimension leaves a trailing ", " rather than dropping the part. An empty result
        /// excludes the object from tagging.
        /// </summary>
        private string CreateGroupingKey(RhinoObject obj)
        {
            if (obj?.Attributes == null) return string.Empty;

            var elementType = GetUserText(obj, "ElementType") ?? "";
            var elementName = GetUserText(obj, "ElementName") ?? "";
            var geometryType = GetUserText(obj, "GeometryType") ?? "";
            var material = GetUserText(obj, "Material") ?? "";

            // Skip if missing essential data
            if (string.IsNullOrEmpty(elementType) || string.IsNullOrEmpty(material))
                return string.Empty;

            // Use ElementName if available, otherwise ElementType
            var baseType = !string.IsNullOrEmpty(elementName) ? elementName : elementType;

            // Geometry-specific logic
            switch (geometryType.ToLowerInvariant())
            {
                case "line":
                    var sectionDimensions = GetUserText(obj, "SectionDimensions") ?? "";
                    return $"{baseType}, {material}, {sectionDimensions}";

                case "surface":
                    var thickness = GetUserText(obj, "Thickness") ?? "";
                    return $"{baseType}, {material}, t={thickness}";

                default:
                    // Default behavior - use ElementType
                    return $"{baseType}, {material}";
            }
        }

        /// <summary>
        /// Returns the type prefix, or with material grouping "T.", "S." or "X." in front; e.g.
        /// Beam with "IPE 300" gives "S.B", with "GL30c" gives "T.B".
        /// </summary>
        private string GetPrefix(RhinoObject obj, bool groupByMaterial)
        {
            if (obj?.Attributes == null) return "X";

            var elementType = GetUserText(obj, "ElementType") ?? "";
            var material = GetUserText(obj, "Material") ?? "";

            // Always start with ElementType-based prefix
            var typePrefix = GetElementTypePrefix(elementType);

            if (!groupByMaterial)
                return typePrefix;

            // Material-based prefix: add material indicator
            var materialKey = material.ToLowerInvariant();
            var materialPrefix = "X";

            // Timber is tested first, so a material text containing both "gl" and "steel" gets T;
            // these are plain substring checks on the lowercased text.
            if (materialKey.Contains("gl") || materialKey.Contains("timber"))
                materialPrefix = "T";
            else if (materialKey.Contains("hea") || materialKey.Contains("ipe") || materialKey.Contains("steel"))
                materialPrefix = "S";

            return $"{materialPrefix}.{typePrefix}";
        }

        private static string GetElementTypePrefix(string elementType)
        {
            if (string.IsNullOrEmpty(elementType))
                return "X";

            if (ElementTypePrefixes.TryGetValue(elementType, out var prefix))
                return prefix;

            return "X";
        }

        /// <summary>
        /// Returns null when the object or its attributes are null; callers coalesce the result to
        /// an empty string.
        /// </summary>
        private static string? GetUserText(RhinoObject ro, string key)
        {
            if (ro == null) return null;
            return ro.Attributes?.GetUserString(key);
        }

        /// <summary>
        /// Treats an empty value the same as an absent key.
        /// </summary>
        private static bool HasUserText(RhinoObject ro, string key)
            => !string.IsNullOrEmpty(ro?.Attributes?.GetUserString(key));
    }
}
