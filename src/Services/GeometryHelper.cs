using System;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Input.Custom;
using Rhino.Commands;
using TelraVik.Models;

namespace TelraVik.Services
{
    /// <summary>
    /// Helper class for geometry operations related to document bounds calculation and view setup.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Sets up a plan view and zooms to selected geometry extent, or all objects if nothing is selected.
        /// </summary>
        /// <param name="doc">The Rhino document</param>
        /// <param name="view">The view to configure</param>
        /// <param name="useReflectedProjection">Whether to use reflected parallel projection</param>
        /// <returns>Command result</returns>
        public static Result SetupPlanViewWithGeometrySelection(RhinoDoc doc, RhinoView view, bool useReflectedProjection = false)
        {
            // Check if there are currently selected objects
            var selectedObjects = doc.Objects.GetSelectedObjects(false, false);
            
            // A current selection is used as-is; the user is prompted only when nothing is
            // selected.
            if (selectedObjects == null || !selectedObjects.Any())
            {
                // No objects currently selected, try geometry selection
                var go = new GetObject();
                go.SetCommandPrompt("Select objects to zoom to (Enter for all objects)");
                go.AcceptNothing(true);
                // Minimum 1 and maximum 0 (no limit) with AcceptNothing lets Enter finish with
                // zero objects, which reports Nothing instead of Success.
                go.GetMultiple(1, 0);
                
                var getResult = go.CommandResult();
                if (getResult == Result.Cancel)
                {
                    return Result.Cancel;
                }
                
                if (getResult == Result.Success)
                {
                    // Objects picked here are read from the GetObject refs rather than from the
                    // document selection.
                    selectedObjects = go.Objects().Select(o => o.Object()).ToArray();
                }
                else
                {
                    // User pressed Enter with no selection - use all documents objects
                    selectedObjects = doc.Objects
                    .Where(obj => obj != null && !obj.IsDeleted && !obj.IsHidden && !obj.IsLocked && obj.Geometry != null)
                    .ToArray();
                }
            }
            
            // This covers an empty current selection list and a document with no visible, unlocked
            // geometry.
            if (!selectedObjects.Any())
            {
                RhinoApp.WriteLine("No objects available to zoom to.");
                return Result.Failure;
            }
            
            var extentBBox = BoundingBox.Empty;
            foreach (var obj in selectedObjects)
            {
                var geometry = obj.Geometry;
                if (geometry != null)
                {
                    // Union with an empty box adopts the other box, so the first object seeds the
                    // extent.
                    extentBBox.Union(geometry.GetBoundingBox(true));
                }
            }

            // If every object's geometry was null, the box stays Empty, which is invalid.
            if (!extentBBox.IsValid)
            {
                RhinoApp.WriteLine("Could not compute valid bounding box from selected objects.");
                return Result.Failure;
            }

            // Deselect objects to avoid grips in view
            doc.Objects.UnselectAll();

            // Set up plan view
            view.ActiveViewport.SetToPlanView(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, true);

            // Set projection type
            if (useReflectedProjection)
            {
                // A reflected projection gives a ceiling view as seen from below, used for
                // reflected ceiling plans.
                view.ActiveViewport.ChangeToParallelReflectedProjection();
            }
            else
            {
                view.ActiveViewport.ChangeToParallelProjection(true);
            }
            
            // Zoom to extents
            view.ActiveViewport.ZoomBoundingBox(extentBBox);
            // Zooming happens after the projection change, so the extent is fitted in the final
            // camera.
            view.Redraw();
            
            RhinoApp.WriteLine("Set up plan view and zoomed to selected extent.");
            return Result.Success;
        }

        /// <summary>
        /// Calculate the union bounding box of all objects in the document.
        /// Returns null if no objects exist or bounding box calculation fails.
        /// </summary>
        /// <param name="doc">The Rhino document to analyze.</param>
        /// <returns>Bounding box encompassing all objects, or null if none exist.</returns>
        public static BoundingBox? GetDocumentBoundingBox(RhinoDoc doc)
        {
            // Calculate the union bounding box of all objects in the document
            // This includes every object in the table and does not filter out hidden or locked
            // objects.
            bool hasBounds = RhinoObject.GetTightBoundingBox(doc.Objects, out BoundingBox docBounds);
            
            if (hasBounds && docBounds.IsValid)
            {
                return docBounds;
            }
            return null;
        }
        
        /// <summary>
        /// Get the centroid (center of mass) of an object's geometry.
        /// Supports Brep, Surface, and Mesh objects with appropriate centroid calculation methods.
        /// Falls back to bounding box center if centroid calculation fails.
        /// </summary>
        public static Point3d GetVolumetricCentroid(RhinoObject obj)
        {
            var geometry = obj.Geometry;
            if (geometry == null)
            {
                return Point3d.Unset;
            }

            // Try Brep-specific volumetric calculation first
            if (geometry is Brep brep)
            {
                // A volume centroid only makes sense for closed solids; open Breps fail this step
                // and fall through to the area calculation.
                var results = VolumeMassProperties.Compute(brep);
                if (results != null)
                {
                    var centroid = results.Centroid;
                    if (centroid.IsValid)
                    {
                        return centroid;
                    }
                }
            }
            
            // Try Mesh volumetric calculation
            else if (geometry is Mesh mesh)
            {
                var results = VolumeMassProperties.Compute(mesh);
                if (results != null)
                {
                    var centroid = results.Centroid;
                    if (centroid.IsValid)
                    {
                        return centroid;
                    }
                }
            }

            // Try Surface/Face area centroid calculation
            if (geometry is Surface surface)
            {
                // This is an independent chain, not a continuation of the one above. A Brep whose
                // volume step failed reaches the Brep area branch here.
                var results = AreaMassProperties.Compute(surface);
                if (results != null)
                {
                    var centroid = results.Centroid;
                    if (centroid.IsValid)
                    {
                        return centroid;
                    }
                }
            }
            
            // Try Brep area centroid calculation
            else if (geometry is Brep brepArea)
            {
                var results = AreaMassProperties.Compute(brepArea);
                if (results != null)
                {
                    var centroid = results.Centroid;
                    if (centroid.IsValid)
                    {
                        return centroid;
                    }
                }
            }
            
            // Try Mesh area centroid calculation
            else if (geometry is Mesh meshArea)
            {
                var results = AreaMassProperties.Compute(meshArea);
                if (results != null)
                {
                    var centroid = results.Centroid;
                    if (centroid.IsValid)
                    {
                        return centroid;
                    }
                }
            }

            // Final fallback to bounding box center
            var boundingBox = geometry.GetBoundingBox(accurate: false);
            if (boundingBox.IsValid)
            {
                return boundingBox.Center;
            }

            // Ultimate fallback
            return Point3d.Unset;
        }
        
        /// <summary>
        /// Creates a bounding box for a label item at the specified position
        /// </summary>
        public static BoundingBox CreateBoundingBoxAt(LabelItem item, Point3d center)
        {
            // The box is flat at Z = 0 regardless of the label's height, which matches the 2D-only
            // overlap test.
            var halfWidth = item.Width * 0.5;
            var halfHeight = item.Height * 0.5;
            
            return new BoundingBox(
                new Point3d(center.X - halfWidth, center.Y - halfHeight, 0),
                new Point3d(center.X + halfWidth, center.Y + halfHeight, 0)
            );
        }
    }
}
