/*
 * Places page-space tag text for a chosen detail on a layout, labelling each model object that
 * carries a TagCode user string and is judged visible in that detail. RunCommand runs a strict
 * sequence: pick the detail, resolve layout and detail names, build the layer path
 * layouts/<layout>/<detail>/tags, confirm overwriting when annotations already sit there, gather
 * objects, run visibility analysis while the detail viewport is still active, clear old tags and
 * legend, switch to page space, then create the tags and finally the legend. Each tag is placed at
 * the object's volumetric centroid, projected through the detail's viewport into the detail frame
 * on the page. Its text may be rotated to follow the object's longest edge as seen in the detail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using TelraVik.Models;
using TelraVik.Services;

namespace TelraVik
{
    public class TelraVikAddTags : Command
    {
        public TelraVikAddTags()
        {
            Instance = this;
        }

        public static TelraVikAddTags Instance { get; private set; }
        public override string EnglishName => "TelraVikAddTags";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // Get target detail from layout
                var detailResult = GetDetailFromDialog(doc);
                // Each failed step returns its own Result, so a cancelled dialog ends the command
                // as Cancel rather than Failure.
                if (!detailResult.success) return detailResult.result;
                
                var activeLayout = detailResult.pageView;
                var activeDetail = detailResult.detail;
                
                // Set the active detail
                activeLayout.SetActiveDetail(activeDetail.Id);
                
                // Get the detail's viewport properties
                var detailViewport = activeLayout.ActiveViewport;
                // Activating the detail first makes the page view's ActiveViewport the detail's
                // viewport, which the visibility analysis below needs in place of the page
                // viewport.
                if (detailViewport == null)
                {
                    RhinoApp.WriteLine("Could not access detail viewport.");
                    return Result.Failure;
                }

                // Create layout hierarchy
                string layoutName = GetLayoutName(activeLayout);
                // GetLayoutName substitutes "UnknownLayout" for a null page name, so this check
                // only fails on an empty one.
                if (string.IsNullOrEmpty(layoutName))
                {
                    RhinoApp.WriteLine("Could not determine layout name.");
                    return Result.Failure;
                }

                // Get or create detail name
                string detailName = GetDetailName(activeDetail);
                if (string.IsNullOrEmpty(detailName))
                {
                    RhinoApp.WriteLine("Could not determine detail name.");
                    return Result.Failure;
                }

                // Create or get layers
                var tagsLayer = CreateDetailTagsLayer(doc, layoutName, detailName);
                // A null layer means building the four-level path threw; CreateDetailTagsLayer has
                // already printed the exception message.
                if (tagsLayer == null)
                {
                    RhinoApp.WriteLine("Failed to create tags layer structure.");
                    return Result.Failure;
                }

                // Check for existing tags for this specific detail
                int existingDetailTags = CountExistingDetailTags(doc, tagsLayer);
                // Only annotations on this detail's tags layer are counted, so a first run goes
                // straight to object selection without asking.
                if (existingDetailTags > 0)
                {
                    var confirmResult = GetOverwriteConfirmation(existingDetailTags, detailName);
                    if (!confirmResult.success) return confirmResult.result;
                    // Choosing No cancels before anything is deleted or created.
                    if (!confirmResult.confirmed) return Result.Cancel;
                }

                // Get objects to tag
                var objectsResult = GetObjectsToTag(doc);
                if (!objectsResult.success) return objectsResult.result;
                var taggedObjects = objectsResult.objects;

                if (taggedObjects.Count == 0)
                {
                    RhinoApp.WriteLine("No objects with TagCode found.");
                    return Result.Success;
                }
                
                // Perform visibility analysis
                var visibilityResults = PerformVisibilityAnalysis(doc, taggedObjects, detailViewport);
                
                // Remove existing tags for this detail (excluding legend)
                RemoveExistingDetailTags(doc, tagsLayer);
                
                // Remove existing legend for this detail
                LegendService.RemoveExistingLegend(doc, tagsLayer, layoutName, detailName);

                // Change to page space and create page-space tags and legend
                activeLayout.SetPageAsActive();
                
                // Visibility was computed while the detail was active; only now is the page made
                // active, so the new text lands in page space. Old tags and the old legend are
                // already gone at this point.
                var tagCreationResult = CreatePageSpaceTags(doc, taggedObjects, visibilityResults, activeDetail, 
                    tagsLayer, layoutName, detailName);
                
                if (tagCreationResult == Result.Success)
                {
                    // The legend is only attempted after the tags were created; a legend failure
                    // prints a warning but leaves the command's result as Success.
                    if (!LegendService.CreateLegend(doc, taggedObjects, visibilityResults, activeLayout, 
                        tagsLayer, layoutName, detailName))
                    {
                        RhinoApp.WriteLine("Warning: Failed to create legend.");
                    }
                }

                doc.Views.Redraw();
                return tagCreationResult;
            }
            catch (Exception ex)
            {
                // An exception from any step, the service calls included, ends the command as
                // Failure with only its message printed.
                RhinoApp.WriteLine("Error in TelraVikAddTags: " + ex.Message);
                return Result.Failure;
            }
        }

        private (bool success, RhinoPageView pageView, DetailViewObject detail, Result result) GetDetailFromDialog(RhinoDoc doc)
        {
            var result = TagCollectionService.GetDetailFromDialog(doc);
            // Unpacks the service's result object into a tuple so RunCommand can test success and
            // return the service's Result directly.
            return (result.Success, result.PageView, result.Detail, result.Result);
        }

        private string GetDetailName(DetailViewObject detail)
        {
            // The name falls back from the object's name to the detail's descriptive title, then
            // to "Detail_" plus the first eight characters of the Guid string, which are its first
            // hex group.
            string detailName = detail.Attributes?.Name;
            if (!string.IsNullOrEmpty(detailName))
                return detailName;
            
            string title = detail.DescriptiveTitle;
            if (!string.IsNullOrEmpty(title))
                return title;
            
            return "Detail_" + detail.Id.ToString().Substring(0, 8);
        }

        private string GetLayoutName(RhinoPageView pageView)
        {
            return pageView.PageName ?? "UnknownLayout";
        }

        private Layer CreateDetailTagsLayer(RhinoDoc doc, string layoutName, string detailName)
        {
            try
            {
                // Layers are requested parent first, each nested under the previous one, so layout
                // "A1" and detail "Plan" give layouts > A1 > Plan > tags.
                var layoutsLayer = LayerService.CreateOrGetLayer(doc, "layouts", null);
                var layoutLayer = LayerService.CreateOrGetLayer(doc, layoutName, layoutsLayer);
                var detailLayer = LayerService.CreateOrGetLayer(doc, detailName, layoutLayer);
                var tagsLayer = LayerService.CreateOrGetLayer(doc, "tags", detailLayer);
                
                return tagsLayer;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error creating layer structure: " + ex.Message);
                return null;
            }
        }

        private int CountExistingDetailTags(RhinoDoc doc, Layer tagsLayer)
        {
            int count = 0;
            // Every annotation on the tags layer is counted, whatever its user strings; curves on
            // that layer are not counted.
            var objectEnumerator = doc.Objects.GetObjectList(ObjectType.Annotation);
            
            foreach (var obj in objectEnumerator)
            {
                if (obj.Attributes.LayerIndex == tagsLayer.Index)
                {
                    count++;
                }
            }
            
            return count;
        }

        private (bool success, bool confirmed, Result result) GetOverwriteConfirmation(int existingTagCount, string detailName)
        {
            var go = new GetOption();
            string message = $"{existingTagCount} existing tags and legend found for detail '{detailName}'. Overwrite existing tags and legend?";
            go.SetCommandPrompt(message);
            
            int yesOption = go.AddOption("Yes");
            go.AddOption("No");
            
            var res = go.Get();
            // Any result other than a chosen option, such as Escape, cancels; picking No gives a
            // successful but unconfirmed answer, and only Yes sets confirmed.
            if (res != GetResult.Option)
                return (false, false, Result.Cancel);
            
            bool confirmed = (go.OptionIndex() == yesOption);
            return (true, confirmed, Result.Success);
        }

        private void RemoveExistingDetailTags(RhinoDoc doc, Layer tagsLayer)
        {
            // Ids are collected first and deleted afterwards, so the object table is not changed
            // while it is being enumerated.
            var tagsToDelete = new List<Guid>();
            // Curves are included alongside annotations; objects whose IsLegend user string is
            // exactly "true" are kept for LegendService to remove.
            var objectEnumerator = doc.Objects.GetObjectList(ObjectType.Annotation | ObjectType.Curve);
            
            foreach (var obj in objectEnumerator)
            {
                if (obj.Attributes.LayerIndex == tagsLayer.Index)
                {
                    // Don't remove legend tags here - they'll be handled by LegendService
                    if (obj.Attributes.GetUserString("IsLegend") != "true")
                    {
                        tagsToDelete.Add(obj.Id);
                    }
                }
            }
            
            foreach (var id in tagsToDelete)
            {
                doc.Objects.Delete(id, true);
            }
            
            if (tagsToDelete.Count > 0)
            {
                RhinoApp.WriteLine($"Removed {tagsToDelete.Count} existing tags for this detail.");
            }
        }

        private (bool success, List<RhinoObject> objects, Result result) GetObjectsToTag(RhinoDoc doc)
        {
            try
            {
                var getObjects = new GetObject();
                getObjects.SetCommandPrompt("Select objects to tag (Press Enter to tag all objects with TagCode)");
                getObjects.GeometryFilter = ObjectType.AnyObject;
                getObjects.SubObjectSelect = false;
                getObjects.GroupSelect = true;
                getObjects.EnablePreSelect(true, true);
                getObjects.DeselectAllBeforePostSelect = false;
                getObjects.AcceptNothing(true);
                
                // GetMultiple(1, 0) asks for at least one object with no upper limit, and
                // AcceptNothing lets Enter return Nothing, which switches to tagging every
                // eligible object.
                var getResult = getObjects.GetMultiple(1, 0);
                
                if (getResult == GetResult.Cancel)
                    return (false, null, Result.Cancel);
                
                List<RhinoObject> taggedObjects;
                if (getResult == GetResult.Nothing)
                {
                    // The automatic pass skips objects carrying SourceObjectId or IsTagTail. Tags
                    // made by this command carry SourceObjectId along with a copied TagCode, so
                    // without this filter they would be tagged again. The manual branch filters on
                    // TagCode alone.
                    taggedObjects = doc.Objects.Where(obj => 
                        obj?.Attributes != null && HasUserText(obj, "TagCode")
                        && !HasUserText(obj, "SourceObjectId") && !HasUserText(obj, "IsTagTail")).ToList();
                    
                    if (taggedObjects.Count == 0)
                    {
                        RhinoApp.WriteLine("No objects found with TagCode. Run TelraVikCreateTags first.");
                        // An empty result comes back as not successful but with Result.Success, so
                        // RunCommand ends as Success before any old tag is deleted.
                        return (false, new List<RhinoObject>(), Result.Success);
                    }
                    
                    RhinoApp.WriteLine($"Auto-selected {taggedObjects.Count} objects with TagCode.");
                }
                else
                {
                    taggedObjects = new List<RhinoObject>();
                    for (int i = 0; i < getObjects.ObjectCount; i++)
                    {
                        try
                        {
                            // Each selected reference is resolved on its own, so one unreadable
                            // selection only prints a warning and the rest are still checked.
                            var objRef = getObjects.Object(i);
                            var obj = objRef?.Object();
                            if (obj != null && HasUserText(obj, "TagCode"))
                            {
                                taggedObjects.Add(obj);
                            }
                        }
                        catch (Exception ex)
                        {
                            RhinoApp.WriteLine($"Warning: Could not access selected object {i}: {ex.Message}");
                            continue;
                        }
                    }

                    if (taggedObjects.Count == 0)
                    {
                        RhinoApp.WriteLine("No selected objects have TagCode. Run TelraVikCreateTags first.");
                        return (false, new List<RhinoObject>(), Result.Success);
                    }
                }

                return (true, taggedObjects, Result.Success);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error in object selection: " + ex.Message);
                return (false, null, Result.Failure);
            }
        }

        private Dictionary<Guid, bool> PerformVisibilityAnalysis(RhinoDoc doc, List<RhinoObject> objects, 
                                                                RhinoViewport detailViewport)
        {
            // Returns a map from object Id to a visibility flag, computed against the detail
            // viewport passed in.
            return VisibilityAnalysisService.PerformOptimizedVisibilityAnalysis(doc, objects, detailViewport);
        }

        private Point3d TransformWorldToPageSpace(Point3d worldPoint, DetailViewObject detail)
        {
            try
            {
                var detailViewport = detail.Viewport;
                var worldToClientPoint = detailViewport.WorldToClient(worldPoint);
                var detailBounds = detail.Geometry.GetBoundingBox(false);
                
                // An invalid frame box yields Point3d.Unset, which callers test with IsValid
                // before using the point.
                if (!detailBounds.IsValid)
                    return Point3d.Unset;
                
                var clientRect = detailViewport.Bounds;
                
                // World points become detail client pixels, are normalized against the viewport
                // bounds with Y flipped because client Y grows downward, then mapped linearly into
                // the detail's page bounding box. For example, bounds 400×200 at the origin and
                // client point (100, 50) give 0.25 and 0.75, and a frame from (10, 20) to (50, 40)
                // then yields page point (20, 35, 0). Points outside the view give values outside
                // 0 to 1 and land outside the frame.
                double normalizedX = (worldToClientPoint.X - clientRect.Left) / clientRect.Width;
                double normalizedY = 1.0 - (worldToClientPoint.Y - clientRect.Top) / clientRect.Height;
                
                double pageX = detailBounds.Min.X + normalizedX * (detailBounds.Max.X - detailBounds.Min.X);
                double pageY = detailBounds.Min.Y + normalizedY * (detailBounds.Max.Y - detailBounds.Min.Y);
                
                return new Point3d(pageX, pageY, 0);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error transforming to page space: " + ex.Message);
                return Point3d.Unset;
            }
        }

        private Point3d GetVolumetricCentroid(RhinoObject obj)
        {
            return GeometryHelper.GetVolumetricCentroid(obj);
        }
        
        // Safe UserString access
        private static string GetUserText(RhinoObject ro, string key)
        {
            if (ro == null) return null;
            return ro.Attributes?.GetUserString(key);
        }

        private static bool HasUserText(RhinoObject ro, string key)
        {
            // A null object, null attributes, a missing key and an empty value all count as
            // absent.
            return !string.IsNullOrEmpty(ro?.Attributes?.GetUserString(key));
        }

        private Result CreatePageSpaceTags(RhinoDoc doc, List<RhinoObject> taggedObjects, 
            Dictionary<Guid, bool> visibilityResults, DetailViewObject activeDetail, 
            Layer tagsLayer, string layoutName, string detailName)
        {
            // tagCount counts added text objects, skippedCount counts only objects judged hidden,
            // and alignedCount counts those given a rotated plane; objects dropped for a missing
            // code, invalid centroid or failed transform are in none of them.
            int tagCount = 0;
            int skippedCount = 0;
            int alignedCount = 0;

            // Get the detail viewport to calculate Brep edge alignments
            var detailViewport = activeDetail.Viewport;
            if (detailViewport == null)
            {
                RhinoApp.WriteLine("Could not access detail viewport for alignment calculation.");
                return Result.Failure;
            }

            // Get the camera direction from the detail viewport
            var cameraDirection = detailViewport.CameraDirection;
            cameraDirection.Unitize();

            foreach (var obj in taggedObjects)
            {
                try
                {
                    string tagCode = GetUserText(obj, "TagCode");
                    if (string.IsNullOrEmpty(tagCode)) continue;
                    
                    var volumetricCentroid = GetVolumetricCentroid(obj);
                    if (!volumetricCentroid.IsValid) continue;
                    
                    // A missing visibility entry counts as hidden, the same as false.
                    if (!visibilityResults.ContainsKey(obj.Id) || !visibilityResults[obj.Id])
                    {
                        skippedCount++;
                        continue;
                    }
                    
                    Point3d pageSpacePoint = TransformWorldToPageSpace(volumetricCentroid, activeDetail);
                    // Objects whose centroid cannot be mapped to the page are dropped without a
                    // message.
                    if (!pageSpacePoint.IsValid) continue;
                    
                    // Calculate longest edge alignment for this object
                    Vector3d longestEdgeAlignment = BrepAlignmentService.GetLongestEdgeAlignment(obj);
                    
                    // Determine if we should use rotated text
                    bool useRotatedText = !longestEdgeAlignment.Equals(Vector3d.XAxis); // Not using default XAxis
                    
                    // Create text plane - use aligned if available, otherwise default
                    Plane textPlane;
                    // A result exactly equal to Vector3d.XAxis is read as no alignment, so an edge
                    // lying exactly along world X also gets the default plane.
                    if (useRotatedText)
                    {
                        // Transform the longest edge alignment vector from model space to page space
                        
                        // Transform both the centroid and the alignment tip to page space
                        // The direction is projected by mapping two points, the centroid and the
                        // centroid plus the unit edge vector, and taking their page difference.
                        // This follows the detail's view, so an edge seen end-on collapses to near
                        // zero and falls back to horizontal text.
                        var alignedTipPoint = volumetricCentroid + longestEdgeAlignment;
                        
                        var transformedOrigin = TransformWorldToPageSpace(volumetricCentroid, activeDetail);
                        var transformedTip = TransformWorldToPageSpace(alignedTipPoint, activeDetail);
                        
                        if (transformedOrigin.IsValid && transformedTip.IsValid)
                        {
                            // Calculate the page-space alignment direction
                            var pageAlignmentDirection = transformedTip - transformedOrigin;
                            // Z is dropped so the direction stays in the page plane: a page
                            // difference of (3, 4, 0.2) becomes (3, 4, 0), then unitizes to (0.6,
                            // 0.8, 0).
                            pageAlignmentDirection = new Vector3d(pageAlignmentDirection.X, pageAlignmentDirection.Y, 0.0); // Keep in XY plane
                            
                            if (pageAlignmentDirection.Length > RhinoMath.ZeroTolerance && pageAlignmentDirection.Unitize())
                            {
                                // Create Y-axis as 90 degrees counter-clockwise rotation of X-axis
                                // Transform (x, y) -> (-y, x)
                                // Since pageAlignmentDirection is valid in XY plane, YAxis won't be zero
                                var yAxisDirection = new Vector3d(-pageAlignmentDirection.Y, pageAlignmentDirection.X, 0.0);
                                // With X = (0.6, 0.8, 0) the Y axis is (-0.8, 0.6, 0), a
                                // right-handed pair whose normal is page +Z, so the text runs
                                // along the edge without being mirrored.
                                if (yAxisDirection.Unitize())
                                {
                                    textPlane = new Plane(pageSpacePoint, pageAlignmentDirection, yAxisDirection);
                                    alignedCount++;
                                }
                                else
                                {
                                    // Y-axis is zero - this shouldn't happen with valid 2D vector, but fallback to default
                                    textPlane = new Plane(pageSpacePoint, Vector3d.XAxis, Vector3d.YAxis);
                                    // Each fallback clears useRotatedText, so the IsAligned flag
                                    // and the vectors stored below match the plane actually used.
                                    useRotatedText = false;
                                }
                            }
                            else
                            {
                                // Page alignment direction is zero or invalid, use default
                                textPlane = new Plane(pageSpacePoint, Vector3d.XAxis, Vector3d.YAxis);
                                useRotatedText = false;
                            }
                        }
                        else
                        {
                            // Failed to transform points, use default
                            textPlane = new Plane(pageSpacePoint, Vector3d.XAxis, Vector3d.YAxis);
                            useRotatedText = false;
                        }
                    }
                    else
                    {
                        // No alignment available, use default orientation
                        textPlane = new Plane(pageSpacePoint, Vector3d.XAxis, Vector3d.YAxis);
                    }
                    
                    // Create page-space text entity with alignment
                    var textEntity = new TextEntity
                    {
                        Plane = textPlane,
                        PlainText = tagCode,
                        Font = new Rhino.DocObjects.Font("Arial"),
                        TextHeight = 5.0 / 1000.0,
                        Justification = TextJustification.Middle | TextJustification.Center
                    };
                    
                    // Create attributes for page-space tag
                    var tagAttributes = new ObjectAttributes
                    {
                        LayerIndex = tagsLayer.Index,
                        ColorSource = ObjectColorSource.ColorFromObject,
                        ObjectColor = Color.Black,
                        Space = ActiveSpace.PageSpace,
                        Name = $"PageTag_{tagCode}_{layoutName}_{detailName}"
                    };
                    
                    // Set user strings for identification
                    tagAttributes.SetUserString("SourceObjectId", obj.Id.ToString());
                    // The copied TagCode would make this tag taggable itself; the SourceObjectId
                    // set above is what the automatic selection in GetObjectsToTag uses to exclude
                    // it.
                    tagAttributes.SetUserString("TagCode", tagCode);
                    tagAttributes.SetUserString("LayoutName", layoutName);
                    tagAttributes.SetUserString("DetailName", detailName);
                    // bool.ToString writes "True" or "False" with a capital first letter.
                    tagAttributes.SetUserString("IsAligned", useRotatedText.ToString());
                    
                    // Store alignment vector if text is rotated
                    if (useRotatedText)
                    {
                        // The page vector is the plane's X axis after any fallback, such as
                        // 0.600000,0.800000,0.000000; the model vector is the raw edge direction
                        // before projection.
                        var pageAlignVector = textPlane.XAxis;
                        // Vectors are stored as comma-separated components with six decimals,
                        // written with the invariant culture so the commas stay unambiguous.
                        tagAttributes.SetUserString("PageAlignmentVector", FormattableString.Invariant($"{pageAlignVector.X:F6},{pageAlignVector.Y:F6},{pageAlignVector.Z:F6}"));
                        tagAttributes.SetUserString("ModelAlignmentVector", FormattableString.Invariant($"{longestEdgeAlignment.X:F6},{longestEdgeAlignment.Y:F6},{longestEdgeAlignment.Z:F6}"));
                    }
                    
                    // Add text object - ALWAYS add to page space, never to model space
                    var guid = doc.Objects.AddText(textEntity, tagAttributes);
                    // An empty Guid means the text was not added, so it is neither counted nor
                    // given an anchor.
                    if (guid != Guid.Empty)
                    {
                        // Re-read the object
                        var added = doc.Objects.FindId(guid);
                        if (added != null)
                        {
                            // The exact page point is also kept in the added object's user
                            // dictionary under AnchorPage with key P, and CommitChanges is called
                            // so that change is saved to the document object.
                            var userDictionary = added.Attributes.UserDictionary;
                            if (userDictionary != null)
                            {
                                // Anchor for precise PAGE point
                                var anchor = new ArchivableDictionary();
                                anchor.Set("P", pageSpacePoint);     // Point3d in PAGE space
                                userDictionary.Set("AnchorPage", anchor);
                                added.CommitChanges();
                            }
                        }

                        tagCount++;
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one object is reported and the loop moves on, so the remaining
                    // objects are still tagged.
                    RhinoApp.WriteLine($"Warning: Failed to create page-space tag for object: {ex.Message}");
                }
            }
            
            RhinoApp.WriteLine($"Created {tagCount} page-space tags for detail '{detailName}' on layout '{layoutName}'. " +
                $"Aligned {alignedCount} tags to element directions (as viewed in detail). " +
                $"Skipped {skippedCount} tags for hidden objects.");

            // Report final layer structure
            RhinoApp.WriteLine($"Page-space tags created on layer: {tagsLayer.FullPath}");
            
            // Success is returned even when no tag was created; the counts in the message above
            // show what happened.
            return Result.Success;
        }
    }
}
