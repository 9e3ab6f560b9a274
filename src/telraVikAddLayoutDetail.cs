/*
 * Adds a detail to the active layout page from three inputs gathered in a fixed order: a named
 * view from a picker dialog, a scale number, then a rectangle drawn on the page. Each prompt
 * returns early on cancel or failure, so nothing is created unless all three inputs are valid.
 * CreateDetailOnLayout then adds a top-projection detail spanning the rectangle, restores the
 * chosen named view into it through a scripted NamedView command, applies the scale and, when that
 * mode exists, the "Technical" display mode. Screen drawing is paused around the creation and
 * switched back on in both the failure and success paths.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;
using System;
using TelraVik.Models;
using Rhino.Display;

namespace TelraVik
{
    public class TelraVikAddLayoutDetail : Command
    {
        public TelraVikAddLayoutDetail()
        {
            Instance = this;
        }

        public static TelraVikAddLayoutDetail Instance { get; private set; }

        public override string EnglishName => "telraVikAddLayoutDetail";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var layout = doc.Views.ActiveView as RhinoPageView;
            // The cast yields null for model views, so the command refuses to run unless a layout
            // page is active.
            if (layout == null)
            {
                RhinoApp.WriteLine("Command can only be run when a layout is active. Please activate a layout first.");
                return Result.Failure;
            }

            var namedViewResult = GetNamedView(doc);
            if (!namedViewResult.success)
                return namedViewResult.result;

            var scaleResult = GetScale();
            // A null scale covers both a cancelled prompt and a value of zero or less, and both
            // end the command as Cancel rather than Failure.
            if (scaleResult == null)
                return Result.Cancel;

            var rectangleResult = GetDetailRectangle();
            if (!rectangleResult.success)
                return rectangleResult.result;

            // Drawing stays suspended while the detail is built, so every return after this point
            // must switch it back on or the views stay frozen.
            RhinoView.EnableDrawing = false;

            var createResult = CreateDetailOnLayout(doc, layout, namedViewResult.selectedName, scaleResult.Value, rectangleResult.rectangle);
            if (createResult != Result.Success)
            {
                RhinoView.EnableDrawing = true;
                return createResult;
            }

            RhinoView.EnableDrawing = true;

            doc.Views.Redraw();
            
            RhinoApp.WriteLine($"Created detail with named view '{namedViewResult.selectedName}' at scale 1:{scaleResult.Value}");

            return Result.Success;
        }

        private (bool success, string selectedName, Result result) GetNamedView(RhinoDoc doc)
        {
            var dialog = new NamedViewPickerDialog(doc);
            var selectedView = dialog.ShowModal();

            if (string.IsNullOrWhiteSpace(selectedView))
                return (false, null, Result.Cancel);

            return (true, selectedView, Result.Success);
        }

        private double? GetScale()
        {
            double scale = 100.0;
            // The prompt starts at 100, meaning 1:100; entering 50 gives a 1:50 detail, while
            // entering -5 makes the method return null.
            var scaleResult = RhinoGet.GetNumber("Enter scale (1:X format, enter X)", false, ref scale);
            return (scaleResult == Result.Success && scale > 0.0) ? scale : null;
        }

        private (bool success, Rectangle3d rectangle, Result result) GetDetailRectangle()
        {
            var rectangleResult = RhinoGet.GetRectangle(out Point3d[] rectanglePoints);
            
            if (rectangleResult != Result.Success)
                return (false, Rectangle3d.Unset, rectangleResult);

            var detailRectangle = Rectangle3d.CreateFromPolyline(rectanglePoints);
            if (!detailRectangle.IsValid)
            {
                RhinoApp.WriteLine("Invalid rectangle.");
                return (false, Rectangle3d.Unset, Result.Failure);
            }

            return (true, detailRectangle, Result.Success);
        }

        private Result CreateDetailOnLayout(RhinoDoc doc, RhinoPageView layout, string namedViewName, 
                    double scale, Rectangle3d rectangle)
        {
            // Set the layout as active (switching to it)
            layout.SetPageAsActive();
            
            // Convert rectangle to 2D points for detail creation
            var corner1 = new Point2d(rectangle.Corner(0).X, rectangle.Corner(0).Y);
            // Corners 0 and 2 are diagonally opposite, which is all AddDetailView needs; the
            // rectangle's Z is dropped because page points are 2D.
            var corner2 = new Point2d(rectangle.Corner(2).X, rectangle.Corner(2).Y);
            
            // Create detail view with top projection
            var detail = layout.AddDetailView("Detail", corner1, corner2, DefinedViewportProjection.Top);
            
            if (detail == null)
            {
                RhinoApp.WriteLine("Failed to create detail view");
                return Result.Failure;
            }
            
            // Activate the detail view
            layout.SetActiveDetail(detail.Id);
            
            // Restore the named view for the detail
            var scriptViewName = namedViewName.Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            // Double quotes and line breaks are stripped so the name stays one quoted script
            // argument. The restore acts on the active viewport, which is why the new detail was
            // activated first.
            RhinoApp.RunScript($"_-NamedView _Restore \"{scriptViewName}\" _Enter", false);
            
            // Set scale to model and page both
            detail.DetailGeometry.SetScale(scale, doc.ModelUnitSystem, 1.0, doc.PageUnitSystem);
            
            // Find the "Technical" display mode
            var technicalMode = DisplayModeDescription.FindByName("Technical");
            
            if (technicalMode != null)
            {
                detail.Viewport.DisplayMode = technicalMode;
            }
            
            // Commit changes
            detail.CommitChanges();
            // SetScale maps scale model-unit lengths to one page-unit length, so 100 gives 100
            // model units per page unit. Both commits are called because the scale sits on the
            // detail geometry and the display mode on its viewport.
            detail.CommitViewportChanges();
            
            // Switch back to the layout to show the detail creation is complete
            layout.SetPageAsActive();
            
            RhinoApp.WriteLine($"Created detail view with named view '{namedViewName}' at scale 1:{scale}");
            
            return Result.Success;
        }
    }
}
