/*
 * Collects tag cleanup settings through a repeated Rhino option prompt and returns them, or
 * returns null if the user cancels. Distances are shown and entered in millimetres but stored in
 * the options in metres, so every read multiplies by 1000 and every write divides by 1000. The
 * prompt is rebuilt on each pass so it shows the latest values, and only the Start option ends the
 * loop.
 */
using Rhino;
using Rhino.Input.Custom;
using Rhino.Geometry;
using TelraVik.Models;
using System;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for handling user input for tag cleanup operations
    /// </summary>
    public static class TagCleanupInputService
    {
        /// <summary>
        /// Gets cleanup options from user through Rhino prompts
        /// </summary>
        public static TagCleanupOptions? GetCleanupOptions()
        {
            // Starting values come from the TagCleanupOptions defaults.
            var options = new TagCleanupOptions();

            // Loop until user selects Start to begin the operation
            while (true)
            {
                // Show current values
                double searchDist = options.SearchDistance * 1000; // Convert to mm for display
                double minSpace = options.MinSpacing * 1000; // Convert to mm for display

                // A fresh GetOption on each pass carries the updated values into both the prompt
                // text and the option defaults.
                var go = new GetOption();
                go.SetCommandPrompt($"Tag cleanup settings - SearchDist: {searchDist:F1}mm, Spacing: {minSpace:F1}mm, Weight: {options.AlignmentWeight:F2}");

                // The bounds limit input to 5–100 mm for search distance, 0.5–20 mm for spacing
                // and 0–1 for weight.
                var searchOption = new OptionDouble(searchDist, 5.0, 100.0);
                var spacingOption = new OptionDouble(minSpace, 0.5, 20.0);
                var weightOption = new OptionDouble(options.AlignmentWeight, 0.0, 1.0);

                int searchIndex = go.AddOptionDouble("SearchDistance", ref searchOption);
                int spacingIndex = go.AddOptionDouble("MinSpacing", ref spacingOption);
                int weightIndex = go.AddOptionDouble("AlignmentWeight", ref weightOption);
                int startIndex = go.AddOption("Start");

                // Pressing Enter alone does not finish the prompt; only Start does.
                go.AcceptNothing(false);

                var result = go.Get();
                // Cancelling discards any values changed so far. Results other than Cancel and
                // Option go round the loop again.
                if (result == Rhino.Input.GetResult.Cancel)
                    return null;

                if (result == Rhino.Input.GetResult.Option)
                {
                    // The index is compared with the values returned by the Add calls, since those
                    // indices identify each option.
                    int currentOption = go.OptionIndex();

                    if (currentOption == searchIndex)
                    {
                        // For example, entering 25 mm stores 0.025.
                        options.SearchDistance = searchOption.CurrentValue / 1000.0;
                        RhinoApp.WriteLine($"SearchDistance set to {searchOption.CurrentValue:F1}mm");
                    }
                    else if (currentOption == spacingIndex)
                    {
                        options.MinSpacing = spacingOption.CurrentValue / 1000.0;
                        RhinoApp.WriteLine($"MinSpacing set to {spacingOption.CurrentValue:F1}mm");
                    }
                    else if (currentOption == weightIndex)
                    {
                        options.AlignmentWeight = weightOption.CurrentValue;
                        RhinoApp.WriteLine($"AlignmentWeight set to {weightOption.CurrentValue:F2}");
                    }
                    else if (currentOption == startIndex)
                    {
                        // User selected "Start" option
                        break; // Exit the loop and start processing
                    }
                }
            }

            // Show final values
            RhinoApp.WriteLine("\n=== Final Cleanup Options ===");
            RhinoApp.WriteLine($"SearchDistance: {options.SearchDistance * 1000:F1}mm");
            RhinoApp.WriteLine($"MinSpacing: {options.MinSpacing * 1000:F1}mm");
            // RowTolerance is not offered as an option, so it always shows its default, printed to
            // three decimals.
            RhinoApp.WriteLine($"RowTolerance: {options.RowTolerance * 1000:F3}mm");
            RhinoApp.WriteLine($"AlignmentWeight: {options.AlignmentWeight:F2}");
            RhinoApp.WriteLine("================================\n");

            return options;
        }
    }
}
