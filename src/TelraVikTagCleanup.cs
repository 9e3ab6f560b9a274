using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using TelraVik.Services;
using TelraVik.Models;

namespace TelraVik
{
    /// <summary>
    /// Command to clean up overlapping text object tags in drawing views and details
    /// Works on TextObject tags in page-space views
    /// Only processes TelraVik-managed tags with proper identification
    /// </summary>
    public class TelraVikTagCleanup : Command
    {
        public TelraVikTagCleanup() { Instance = this; }
        
        /// <summary>
        /// The singleton instance of the TelraVikTagCleanup command
        /// </summary>
        public static TelraVikTagCleanup Instance { get; private set; }
        
        /// <summary>
        /// The English name of this command used in Rhino's command line
        /// </summary>
        public override string EnglishName => "TelraVikTagCleanup";

        /// <summary>
        /// Main command execution method that performs tag cleanup and alignment in page-space views.
        /// Groups the tags into rows, then repositions conflicting tags and aligns them to their rows.
        /// </summary>
        /// <param name="doc">The active Rhino document</param>
        /// <param name="mode">The command run mode (interactive or scripted)</param>
        /// <returns>Success if cleanup completed, Cancel if no tags were found or user cancelled, Failure if error occurred</returns>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // Collect TelraVik page-space tags
                var telraVikTags = TagCollectionService.GetTelraVikPageTextObjects(doc);

                // Returns before asking for options, so the user is never prompted when there is
                // nothing to clean.
                if (telraVikTags.Count == 0)
                {
                    RhinoApp.WriteLine("No TelraVik page-space tags found to clean up.");
                    return Result.Cancel;
                }

                // A null result means the user backed out of the options prompt.
                var cleanupOptions = TagCleanupInputService.GetCleanupOptions();
                if (cleanupOptions == null)
                {
                    return Result.Cancel;
                }

                // Start the cleanup process
                RhinoApp.WriteLine($"Found {telraVikTags.Count} tags to clean up...");
                
                // Group TelraVik page-space tags into rows BEFORE cleanup for alignment
                var labelItems = TagCollectionService.BuildLabelItems(doc, telraVikTags, cleanupOptions.MinSpacing);
                // RowTolerance decides how far apart vertically tags can be and still share a row.
                var rows = RowGroupingService.GroupByRow(labelItems, cleanupOptions.RowTolerance);
                RhinoApp.WriteLine($"Grouped tags into {rows.Count} rows for alignment.");
                
                // Run the cleanup process on TelraVik page-space tags
                var result = TagCleanupService.PerformCleanupWithRTree(doc, rows, cleanupOptions);
                
                // Report completion results
                RhinoApp.WriteLine($"Cleanup complete: {result.MovedCount} tags repositioned, {result.AlignedCount} tags aligned to rows.");
                
                // Redraw the affected views to show changes
                doc.Views.Redraw();
                
                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error in TelraVikTagCleanup: {ex.Message}");
                return Result.Failure;
            }
        }
    }
}
