using TelraVik.Models;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TelraVik.Services
{
    /// <summary>
    /// Handles collection and organization of tags from the current page detail
    /// </summary>
    public static class TagCollectionService
    {
        /// <summary>
        /// Collects the text objects on the 'tags' layer of the selected detail.
        /// </summary>
        /// <param name="doc">The active Rhino document.</param>
        /// <returns>A list of TextObjects that serve as tags.</returns>
        public static List<TextObject> GetTelraVikPageTextObjects(RhinoDoc doc)
        {
            // Get the current page detail from the selection dialog
            var detailResult = GetDetailFromDialog(doc);
            
            // An empty list is returned for a cancelled dialog as well as a failure, so callers
            // cannot tell the two apart.
            if (!detailResult.Success)
            {
                RhinoApp.WriteLine("No detail selected for tag cleanup.");
                return new List<TextObject>();
            }

            var pageView = detailResult.PageView;
            var selectedDetail = detailResult.Detail;
            
            // Get layout and detail names to construct the tags layer path
            string layoutName = GetLayoutName(pageView);
            // This name must match the one used when the tag layer path was built. Otherwise the
            // layer lookup below finds nothing.
            string detailName = GetDetailName(selectedDetail);
            
            // Construct the expected tags layer path: "telraVik::layouts::layoutName::detailName::tags"
            string expectedLayerName = $"telraVik::layouts::{layoutName}::{detailName}::tags";
            
            // Layer path format: telraVik::layouts::<layout>::<detail>::tags.
            RhinoApp.WriteLine($"Looking for layer: '{expectedLayerName}'");

            // Find the tags layer directly by name
            Layer tagsLayer = FindTagsLayer(doc, expectedLayerName);

            // A missing layer is not an error here. The caller simply receives no tags.
            if (tagsLayer == null)
            {
                RhinoApp.WriteLine($"Layer '{expectedLayerName}' not found.");
                return new List<TextObject>();
            }
            
            RhinoApp.WriteLine($"Found target layer: '{tagsLayer.FullPath}' (Index: {tagsLayer.Index})");

            // Only text objects whose own layer is exactly the tags layer are collected. Text on
            // sublayers is not included.
            return CollectTextObjectsFromLayer(doc, tagsLayer);
        }

        /// <summary>
        /// Converts TextObjects to LabelItems with optimized performance.
        /// </summary>
        /// <param name="doc">The active Rhino document.</param>
        /// <param name="textObjects">The list of TextObjects to convert.</param>
        /// <param name="padding">Additional padding to add to bounding boxes.</param>
        /// <returns>A list of LabelItem objects.</returns>
        public static List<LabelItem> BuildLabelItems(RhinoDoc doc, List<TextObject> textObjects, double padding)
        {
            var labelItems = new List<LabelItem>();

            // Parallelize for larger datasets
            if (textObjects.Count > 50)
            {
                // Each index is written by exactly one iteration, so the array needs no locking
                // and keeps the input order. Null entries from failed builds are dropped
                // afterwards.
                var parallelItems = new LabelItem[textObjects.Count];
                
                Parallel.For(0, textObjects.Count, i =>
                {
                    parallelItems[i] = BuildSingleLabelItem(doc, textObjects[i], padding);
                });
                
                // The output order matches the input order in both branches.
                labelItems.AddRange(parallelItems.Where(item => item != null));
            }
            else
            {
                // Sequential processing for smaller datasets
                foreach (var textObj in textObjects)
                {
                    var item = BuildSingleLabelItem(doc, textObj, padding);
                    if (item != null)
                    {
                        labelItems.Add(item);
                    }
                }
            }

            return labelItems;
        }

        /// <summary>
        /// Gets the detail from the current page using a selection dialog
        /// </summary>
        public static DetailSelectionResult GetDetailFromDialog(RhinoDoc doc)
        {
            var pageView = doc.Views.ActiveView as RhinoPageView;
            if (pageView == null)
            {
                RhinoApp.WriteLine("This command must be run from a layout. Please activate a layout first.");
                return new DetailSelectionResult { Success = false, Result = Result.Failure };
            }

            var detailViews = pageView.GetDetailViews();
            if (detailViews.Length == 0)
            {
                RhinoApp.WriteLine("No details found on the current layout.");
                return new DetailSelectionResult { Success = false, Result = Result.Failure };
            }

            // Build the list of selectable details
            var options = new List<DetailOption>();
            foreach (var detail in detailViews)
            {
                // The same label as in the picker's list, so the choice matches back.
                string name = DetailPickerDialog.GetDetailLabel(detail);

                options.Add(new DetailOption { DisplayName = name, Detail = detail });
            }

            // The picker returns a display name, which is matched back against the names built
            // above. If two details share a name, the first one wins.
            var dialog = new DetailPickerDialog(doc, null);
            string selectedDetailName = dialog.ShowModal();
            
            // A null or empty return from the picker is treated as a cancel.
            if (string.IsNullOrEmpty(selectedDetailName))
            {
                return new DetailSelectionResult { Success = false, Result = Result.Cancel }; // User cancelled
            }

            // The match is exact and case-sensitive.
            var selectedOption = options.FirstOrDefault(d => d.DisplayName == selectedDetailName);
            
            if (selectedOption?.Detail == null)
            {
                RhinoApp.WriteLine("Could not find selected detail: " + selectedDetailName);
                return new DetailSelectionResult { Success = false, Result = Result.Failure };
            }

            RhinoApp.WriteLine($"Selected detail: {selectedDetailName} on layout '{pageView.PageName}'");
            return new DetailSelectionResult { Success = true, PageView = pageView, Detail = selectedOption.Detail, Result = Result.Success };
        }

        /// <summary>
        /// Builds a single LabelItem from a TextObject
        /// </summary>
        private static LabelItem BuildSingleLabelItem(RhinoDoc doc, TextObject textObj, double padding)
        {
            try
            {
                var textGeom = textObj.TextGeometry;
                // Null results are filtered out by the caller, so one bad object does not stop the
                // whole run.
                if (textGeom == null) return null;

                var plane = textGeom.Plane;
                
                // Try to get stored anchor point first (from page to model space conversion)
                var storedAnchor = GetStoredAnchorPoint(textObj);
                // A stored anchor takes precedence over the text origin. After a move, the origin
                // no longer marks the anchor.
                var anchor = storedAnchor ?? plane.Origin;

                // Calculate bounding box
                var textBbox = textObj.Geometry.GetBoundingBox(false);
                // A minimum extent of 0.001 keeps a degenerate text from giving a zero-size box
                // before padding is added.
                double width = Math.Max(0.001, textBbox.Max.X - textBbox.Min.X) + padding;
                double height = Math.Max(0.001, textBbox.Max.Y - textBbox.Min.Y) + padding;

                // Get additional text properties
                // First try the UserString (which should have the correct unmodified TagCode)
                string tagCode = textObj.Attributes.GetUserString("TagCode") ?? 
                               textGeom.PlainText;
                // An empty SourceObjectId means the value was absent.
                string sourceObjectId = textObj.Attributes.GetUserString("SourceObjectId") ?? "";
                
                // Get alignment status (default to false)
                bool isAligned = bool.Parse(textObj.Attributes.GetUserString("IsAligned") ?? "false");

                // Anchor and position are flattened to Z = 0, so all distance and overlap checks
                // happen in the XY plane.
                return new LabelItem
                {
                    TextObj = textObj,
                    Anchor = new Rhino.Geometry.Point3d(anchor.X, anchor.Y, 0),
                    CurrentPos = new Rhino.Geometry.Point3d(plane.Origin.X, plane.Origin.Y, 0),
                    Width = width,
                    Height = height,
                    TagCode = tagCode,
                    SourceObjectId = sourceObjectId,
                    IsAligned = isAligned
                };
            }
            catch (Exception ex)
            {
                // A bad IsAligned string makes bool.Parse throw, and the tag is then skipped by
                // this catch.
                RhinoApp.WriteLine($"Warning: Failed to build label item: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Gets stored anchor point from text object user data
        /// </summary>
        private static Rhino.Geometry.Point3d? GetStoredAnchorPoint(TextObject textObj)
        {
            try
            {
                var userDict = textObj.Attributes.UserDictionary;
                // Reads the same AnchorPage/P entry that TagMovementService.StoreAnchorPoint
                // writes.
                if (userDict != null && userDict.ContainsKey("AnchorPage"))
                {
                    var anchorDict = userDict.GetDictionary("AnchorPage");
                    if (anchorDict != null && anchorDict.TryGetPoint3d("P", out Rhino.Geometry.Point3d anchor))
                    {
                        return anchor;
                    }
                }
            }
            catch { }
            // Null here means the caller falls back to the text plane origin.
            return null;
        }

        /// <summary>
        /// Finds the tags layer in the document
        /// </summary>
        private static Layer FindTagsLayer(RhinoDoc doc, string expectedLayerName)
        {
            // A linear scan over all layers with a case-insensitive full-path match. The first
            // match wins.
            foreach (var layer in doc.Layers)
            {
                if (layer.FullPath.Equals(expectedLayerName, StringComparison.OrdinalIgnoreCase))
                {
                    return layer;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects text objects from the specified layer
        /// </summary>
        private static List<TextObject> CollectTextObjectsFromLayer(RhinoDoc doc, Layer targetLayer)
        {
            var textObjects = new List<TextObject>();
            
            // Annotation covers several kinds of object, and only TextObject instances are kept.
            foreach (var obj in doc.Objects.GetObjectList(ObjectType.Annotation))
            {
                if (obj is TextObject textObj && 
                    textObj.Attributes.LayerIndex == targetLayer.Index)
                {
                    textObjects.Add(textObj);
                }
            }
            
            RhinoApp.WriteLine($"Found {textObjects.Count} text objects on layer '{targetLayer.FullPath}'");
            return textObjects;
        }

        /// <summary>
        /// Gets the layout (page view) name
        /// </summary>
        private static string GetLayoutName(RhinoPageView pageView)
        {
            return pageView.PageName ?? "UnknownLayout";
        }

        /// <summary>
        /// Gets the detail name
        /// </summary>
        private static string GetDetailName(DetailViewObject detail)
        {
            // Try to get the detail name from attributes
            string detailName = detail.Attributes?.Name;
            // Empty names fall through to the next source, just like null.
            if (!string.IsNullOrEmpty(detailName))
                return detailName;

            // If no name, try descriptive title
            string title = detail.DescriptiveTitle;
            if (!string.IsNullOrEmpty(title))
                return title;

            // Fallback to Detail_<Id>
            return $"Detail_{detail.Id.ToString().Substring(0, 8)}";
        }
    }
}
