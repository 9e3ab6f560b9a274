/*
 * Resets the active view to a perspective camera looking down on the model from a fixed diagonal,
 * framed to the model's extents, and turns off every clipping plane's effect on that viewport. The
 * display mode is read before the projection change and written back afterwards so the switch
 * leaves it as it was. Any exception is caught, logged and reported as a failed command.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik
{
    /// <summary>
    /// Resets the current view to perspective projection, keeping its current display mode
    /// Positions camera at standard isometric angle and zooms to extents
    /// </summary>
    public class TelraVikResetView : Command
    {
        public TelraVikResetView()
        {
            Instance = this;
        }

        public static TelraVikResetView Instance { get; private set; }

        public override string EnglishName => "telraVikResetDisplay";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var view = doc.Views.ActiveView;
                if (view == null)
                {
                    RhinoApp.WriteLine("No active view found.");
                    return Result.Failure;
                }

                RhinoViewport activeViewport = view.ActiveViewport;
                
                var displayModeDescription = activeViewport.DisplayMode;
                
                // The first argument asks for a symmetric frustum and 50 is the lens length in
                // millimetres.
                activeViewport.ChangeToPerspectiveProjection(true, 50);
                activeViewport.DisplayMode = displayModeDescription;

                DeactivateAllClippingPlanes(doc, activeViewport);

                // Location and direction aim at the origin: (10, -10, 5) plus 10 times (-1, 1,
                // -0.5) is (0, 0, 0), so the camera looks in from front right and above;
                // ZoomExtents then refits the framing.
                Point3d cameraLocation = new Point3d(10, -10, 5);
                Vector3d cameraDirection = new Vector3d(-1, 1, -0.5);

                activeViewport.SetCameraLocation(cameraLocation, true);
                activeViewport.SetCameraDirection(cameraDirection, true);
                activeViewport.CameraUp = Vector3d.ZAxis;
                activeViewport.ZoomExtents();
                
                // The viewport is renamed whatever it was called before.
                activeViewport.Name = "Perspective";

                view.Redraw();

                RhinoApp.WriteLine($"Reset view to perspective with {displayModeDescription.EnglishName} display mode");
                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error resetting view: {ex.Message}");
                return Result.Failure;
            }
        }

        private void DeactivateAllClippingPlanes(RhinoDoc doc, RhinoViewport viewport)
        {
            try
            {
                int deactivatedCount = 0;
                // Every clipping plane in the document is visited; the count covers only those
                // whose removal call returned true.
                var clippingPlanes = doc.Objects.Where(obj => obj is ClippingPlaneObject)
                                               .Cast<ClippingPlaneObject>();

                foreach (var clippingPlane in clippingPlanes)
                {
                    bool wasActive = clippingPlane.RemoveClipViewport(viewport, true);
                    if (wasActive)
                    {
                        deactivatedCount++;
                    }
                }

                if (deactivatedCount > 0)
                {
                    RhinoApp.WriteLine($"Deactivated {deactivatedCount} clipping plane(s)");
                }
                else
                {
                    RhinoApp.WriteLine("No active clipping planes found");
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged as a warning and do not stop the rest of the reset.
                RhinoApp.WriteLine($"Warning: Could not deactivate clipping planes: {ex.Message}");
            }
        }
    }
}
