using TelraVik.Models;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace TelraVik.Services
{
    /// <summary>
    /// Handles movement and positioning of tag text objects
    /// </summary>
    public static class TagMovementService
    {
        /// <summary>
        /// Moves a text object to a new position and optionally creates a tail line
        /// </summary>
        public static void MoveTextToPositionWithTail(RhinoDoc doc, LabelItem item, Point3d newPosition, 
            bool isAlignmentBased, Layer tagsLayer)
        {
            try
            {
                // The text is replaced rather than edited, so the tag gets a new object id. The
                // LabelItem still refers to the deleted object afterwards.
                var originalTextEntity = item.TextObj.TextGeometry;
                
                // Create a new TextEntity with the moved position
                var newTextEntity = originalTextEntity.Duplicate() as TextEntity;
                // Keeping the original X and Y axes preserves the text's rotation, and only the
                // origin changes.
                var plane = originalTextEntity.Plane;

                // Move the new text entity to the new position while keeping the same orientation
                var newPlane = new Plane(newPosition, plane.XAxis, plane.YAxis);
                newTextEntity.Plane = newPlane;

                // Get original attributes to preserve all properties
                var originalAttributes = item.TextObj.Attributes.Duplicate();
                
                // Store anchor point for future reference
                StoreAnchorPoint(originalAttributes, item.Anchor);
                
                // Delete the original text object
                doc.Objects.Delete(item.TextObj.Id, true);

                // Add the new text object
                var newTextId = doc.Objects.AddText(newTextEntity, originalAttributes);
                
                // If adding fails, the original is already deleted, so the tag is gone from the
                // document.
                if (newTextId == System.Guid.Empty)
                {
                    RhinoApp.WriteLine($"Warning: Failed to add new text object for tag '{item.TagCode}'");
                    return;
                }
                
                // Create tail line from anchor to final position if text was moved
                double moveDistance = newPosition.DistanceTo(item.Anchor);
                // Alignment-based placements get no leader line. A tag that stays on its anchor,
                // or a run with no layer, also gets none.
                if (!isAlignmentBased && moveDistance > RhinoMath.ZeroTolerance && tagsLayer != null)
                {
                    CreateTailLine(doc, item.Anchor, newPosition, item.TagCode, tagsLayer);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Failed to move text '{item.TagCode}': {ex.Message}");
            }
        }

        /// <summary>
        /// Creates a tail line from anchor point to final text position
        /// </summary>
        public static void CreateTailLine(RhinoDoc doc, Point3d startPoint, Point3d endPoint, 
            string tagCode, Layer tagsLayer)
        {
            try
            {
                // Calculate tail line direction and length
                var direction = endPoint - startPoint;
                var totalLength = direction.Length;
                
                // Don't create tail line if text moved very little
                const double minTailLength = 0.005;
                // Moves shorter than 0.005 sheet units get no line, even when the caller asked for
                // one.
                if (totalLength < minTailLength)
                    return;
                
                // Calculate end point
                var tailEndPoint = endPoint;
                
                // Make tail line end slightly short of the text position
                const double textOffset = 0.003; // Small offset so line doesn't overlap the text
                
                // Stops the line 0.003 short of the text origin. Example: for a length of 1, the
                // line ends at 0.997. The extra tolerance keeps a very short line from being
                // reversed.
                if (totalLength > textOffset + RhinoMath.ZeroTolerance)
                {
                    direction.Unitize();
                    tailEndPoint = endPoint - (direction * textOffset);
                }
                
                // Create the tail line
                var tailLine = new Line(startPoint, tailEndPoint);
                var tailCurve = tailLine.ToNurbsCurve();
                
                // Create attributes for the tail line
                var tailAttributes = new ObjectAttributes
                {
                    LayerIndex = tagsLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromObject,
                    ObjectColor = System.Drawing.Color.Black,
                    Space = ActiveSpace.PageSpace,
                    Name = $"TagTail_{tagCode}"
                };
                
                // Add user data to identify this as a tail line
                tailAttributes.SetUserString("TagCode", tagCode);
                // The IsTagTail and TagCode user strings identify the line as this tag's leader.
                tailAttributes.SetUserString("IsTagTail", "true");
                
                // Add the tail curve to the document
                doc.Objects.AddCurve(tailCurve, tailAttributes);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Warning: Failed to create tail line for '{tagCode}': {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the anchor point in the text object's attributes for future reference
        /// </summary>
        private static void StoreAnchorPoint(ObjectAttributes attributes, Point3d anchor)
        {
            try
            {
                var userDictionary = attributes.UserDictionary;
                // If the dictionary is null, no anchor is stored, and the next run falls back to
                // the text origin.
                if (userDictionary != null)
                {
                    var anchorPageDict = new Rhino.Collections.ArchivableDictionary();
                    anchorPageDict.Set("P", anchor);
                    userDictionary.Set("AnchorPage", anchorPageDict);
                }
            }
            catch (Exception ex)
            {
                // Don't fail operation if we can't store anchor info
                RhinoApp.WriteLine($"Warning: Failed to store anchor point: {ex.Message}");
            }
        }
    }
}
