using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for managing tag legends in detail views
    /// </summary>
    public static class LegendService
    {
        /// <summary>
        /// Creates a legend for tagged objects visible in the specified detail
        /// </summary>
        /// <param name="doc">Current document</param>
        /// <param name="taggedObjects">List of tagged objects (already filtered by detail)</param>
        /// <param name="visibilityResults">Dictionary of object visibility results</param>
        /// <param name="pageView">Page view to place the legend on</param>
        /// <param name="tagsLayer">tags layer to place the legend on</param>
        /// <param name="layoutName">Layout name for metadata</param>
        /// <param name="detailName">Detail name for metadata</param>
        /// <returns>True if legend was created successfully</returns>
        public static bool CreateLegend(RhinoDoc doc, 
            List<RhinoObject> taggedObjects, 
            Dictionary<Guid, bool> visibilityResults, 
            RhinoPageView pageView,
            Layer tagsLayer,
            string layoutName, 
            string detailName)
        {
            try
            {
                // Collect unique tag code + description pairs from visible objects
                var legendEntries = CollectLegendEntries(taggedObjects, visibilityResults);
                
                // With nothing visible and described there is no legend, and false is returned
                // without adding an object.
                if (legendEntries.Count == 0)
                {
                    RhinoApp.WriteLine("No visible tagged objects found for legend creation.");
                    return false;
                }

                // Format and sort legend text
                var legendText = FormatLegendTextWithTabsAndSpacing(legendEntries);

                // Create text entity in page space
                var legendTextId = CreateLegendTextEntity(doc, legendText, pageView, tagsLayer, layoutName, detailName);

                if (legendTextId != Guid.Empty)
                {
                    RhinoApp.WriteLine($"Created legend with {legendEntries.Count} entries.");
                    return true;
                }
                else
                {
                    RhinoApp.WriteLine("Failed to create legend text entity.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error creating legend: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Removes existing legend text entities for the current detail
        /// </summary>
        public static void RemoveExistingLegend(RhinoDoc doc, Layer tagsLayer, string layoutName, string detailName)
        {
            try
            {
                var legendIdsToDelete = new List<Guid>();
                
                // Find objects with legend metadata
                foreach (var obj in doc.Objects.GetObjectList(ObjectType.Annotation))
                {
                    // Only annotations on the tags layer are checked, so a legend moved to another
                    // layer is no longer found.
                    if (obj.Attributes.LayerIndex == tagsLayer.Index)
                    {
                        var layoutNameAttr = obj.Attributes.GetUserString("LayoutName");
                        var detailNameAttr = obj.Attributes.GetUserString("DetailName");
                        var isLegendAttr = obj.Attributes.GetUserString("IsLegend");
                        
                        // All three user strings must match exactly, including IsLegend equal to
                        // "true".
                        if (layoutNameAttr == layoutName && detailNameAttr == detailName && isLegendAttr == "true")
                        {
                            legendIdsToDelete.Add(obj.Id);
                        }
                    }
                }
                
                // Delete legend objects
                foreach (var id in legendIdsToDelete)
                {
                    // IDs are collected first and deleted afterwards, so the object list is not
                    // changed while being enumerated.
                    doc.Objects.Delete(id, true);
                }
                
                if (legendIdsToDelete.Count > 0)
                {
                    RhinoApp.WriteLine($"Removed {legendIdsToDelete.Count} existing legend(s) for this detail.");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Error removing existing legend: {ex.Message}");
            }
        }

        #region Private Methods

        /// <summary>
        /// Collects unique tag code + description pairs from visible tagged objects
        /// </summary>
        private static Dictionary<string, string> CollectLegendEntries(
            List<RhinoObject> taggedObjects, 
            Dictionary<Guid, bool> visibilityResults)
        {
            var legendEntries = new Dictionary<string, string>();
            
            foreach (var obj in taggedObjects)
            {
                try
                {
                    // Only include visible objects
                    if (!visibilityResults.ContainsKey(obj.Id) || !visibilityResults[obj.Id])
                        continue;
                    
                    var tagCode = GetUserText(obj, "TagCode");
                    var description = GetUserText(obj, "Legend description");
                    
                    // Only include objects with both tag code and description
                    if (!string.IsNullOrEmpty(tagCode) && !string.IsNullOrEmpty(description))
                    {
                        // Ensure unique tag codes - use the first description found for each tag
                        if (!legendEntries.ContainsKey(tagCode))
                        {
                            legendEntries[tagCode] = description;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Warning: Error processing object for legend: {ex.Message}");
                }
            }
            
            return legendEntries;
        }

        /// <summary>
        /// Formats legend text with spacing between code and description and between entries
        /// </summary>
        private static string FormatLegendTextWithTabsAndSpacing(Dictionary<string, string> legendEntries)
        {
            // Sort by tag code
            var sortedEntries = legendEntries.OrderBy(kvp => kvp.Key).ToList();
            
            var formattedLines = new List<string>();
            
            foreach (var entry in sortedEntries)
            {
                var tagCode = entry.Key;
                var description = entry.Value;
                
                // Format as: "tag:    description"
                formattedLines.Add($"{tagCode}:    {description}"); // Use 4 spaces for additional spacing
            }
            
            // Add extra line breaks between entries for more spacing
            return string.Join("\n\n", formattedLines);
        }

        /// <summary>
        /// Creates a text entity in page space with the formatted legend content
        /// </summary>
        private static Guid CreateLegendTextEntity(RhinoDoc doc, 
            string legendText, 
            RhinoPageView pageView,
            Layer tagsLayer,
            string layoutName, 
            string detailName)
        {
            try
            {
                // Create text plane near origin
                var textPlane = new Plane(new Point3d(0.01, 0, 0), Vector3d.XAxis, Vector3d.YAxis);
                
                // Create text entity
                var textEntity = new TextEntity
                {
                    Plane = textPlane,
                    PlainText = legendText,
                    Font = new Rhino.DocObjects.Font("Arial"),
                    TextHeight = 0.002, // Small text height
                    Justification = TextJustification.Left | TextJustification.Top
                };
                
                // Create attributes for the text entity
                var attributes = new ObjectAttributes
                {
                    LayerIndex = tagsLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromObject,
                    ObjectColor = System.Drawing.Color.Black,
                    Space = ActiveSpace.PageSpace,
                    ViewportId = pageView.MainViewport.Id,
                    Name = $"Legend_{layoutName}_{detailName}"
                };
                attributes.SetUserString("LayoutName", layoutName);
                attributes.SetUserString("DetailName", detailName);
                attributes.SetUserString("IsLegend", "true");
                
                // Add to document
                return doc.Objects.AddText(textEntity, attributes);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error creating legend text entity: {ex.Message}");
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Gets user text from an object's attributes
        /// </summary>
        private static string GetUserText(RhinoObject ro, string key)
        {
            if (ro == null)
                return null;

            // Check object attributes
            return ro.Attributes?.GetUserString(key);
        }

        #endregion
    }
}
