/*
 * Lets the user pick a named view whose name contains "_Level", activates it, and edits the depth
 * of the clipping plane tied to that view through a dialog. ClippingPlaneService supplies the
 * plane and its current settings. Each SettingsChanged event from the dialog applies the new
 * settings at once, so the model updates while the dialog is open. When the dialog returns
 * settings they are applied once more, and a failure there ends the command as Failure; a dialog
 * that returns null ends it as Success with no final apply.
 */
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;
using System;
using System.Linq;
using TelraVik.Models;
using TelraVik.Services;

namespace TelraVik
{
    public class TelraVikAdjustViewDepth : Command
    {
        public TelraVikAdjustViewDepth()
        {
            Instance = this;
        }

        public static TelraVikAdjustViewDepth Instance { get; private set; }

        public override string EnglishName => "telraVikAdjustViewBoundary";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select the view
            var viewResult = GetNamedViewToAdjust(doc);
            if (!viewResult.success)
                return viewResult.result;

            string viewName = viewResult.selectedName;
            
            // Activate the view
            if (!ClippingPlaneService.ActivateNamedView(doc, viewName))
            {
                RhinoApp.WriteLine($"Failed to activate named view: {viewName}");
                return Result.Failure;
            }

            // Find the associated clipping plane
            var (clippingPlane, currentSettings) = ClippingPlaneService.FindClippingPlaneForView(doc, viewName);

            // The view has already been activated at this point, so a view with no matching
            // clipping plane fails the command while remaining on screen.
            if (clippingPlane == null)
            {
                RhinoApp.WriteLine($"No clipping plane found for view: {viewName}");
                return Result.Failure;
            }

            // Extract the level info
            string levelInfo = ExtractLevelInfoFromViewName(viewName);

            // Show the dialog
            var dialog = new ViewDepthAdjustDialog(viewName, levelInfo, currentSettings);
            
            // The handler captures doc and viewName, so every change in the dialog is written to
            // that view's clipping plane immediately, and a failed update is passed over without
            // any message.
            dialog.SettingsChanged += (s, settings) =>
            {
                if (ClippingPlaneService.UpdateClippingPlane(doc, viewName, settings))
                {
                    RhinoApp.WriteLine($"Applied settings - Cut: {settings.CutDistance:F2}, Depth: {settings.ViewDepth:F2}, Infinite: {settings.IsInfinite}");
                }
            };

            var finalSettings = dialog.ShowModal();
            if (finalSettings != null)
            {
                // Apply final settings to ensure they persist
                if (!ClippingPlaneService.UpdateClippingPlane(doc, viewName, finalSettings))
                {
                    RhinoApp.WriteLine("Failed to apply final settings");
                    return Result.Failure;
                }
                RhinoApp.WriteLine($"View depth adjusted for '{viewName}'");
                return Result.Success;
            }
            
            return Result.Success;
        }

        private (bool success, string selectedName, Result result) GetNamedViewToAdjust(RhinoDoc doc)
        {
            if (doc.NamedViews.Count == 0)
            {
                RhinoApp.WriteLine("No named views found in document.");
                return (false, null, Result.Failure);
            }

            // Filter for TelraVik views only
            var telraVikViews = Enumerable.Range(0, doc.NamedViews.Count)
                .Select(i => doc.NamedViews[i].Name)
                .Where(name => name.Contains("_Level"))
                .ToList();

            if (telraVikViews.Count == 0)
            {
                RhinoApp.WriteLine("No TelraVik views found. Views must contain '_Level' in the name.");
                return (false, null, Result.Failure);
            }

            // Pick from all named views
            var dialog = new NamedViewPickerDialog(doc);
            string selectedView = dialog.ShowModal();

            if (string.IsNullOrWhiteSpace(selectedView))
                return (false, null, Result.Cancel);

            if (!selectedView.Contains("_Level"))
            {
                RhinoApp.WriteLine("Selected view is not a TelraVik view. Please select a view containing '_Level'.");
                return (false, null, Result.Failure);
            }

            return (true, selectedView, Result.Success);
        }

        private string ExtractLevelInfoFromViewName(string viewName)
        {
            // For view names like "1_FLOOR_1200X2000", extract level and type
            string[] parts = viewName.Split('_');
            // Splits on every underscore, takes the first part as the type and rejoins the rest as
            // the level, so "A_Level2_North" gives "Level: Level2_North, Type: A". Names reaching
            // here contain "_Level", so they always split into at least two parts.
            if (parts.Length >= 2)
            {
                string typeCode = parts[0];
                string levelPart = string.Join("_", parts.Skip(1));
                return $"Level: {levelPart}, Type: {typeCode}";
            }
            return $"Level: {viewName}";
        }
    }
}
