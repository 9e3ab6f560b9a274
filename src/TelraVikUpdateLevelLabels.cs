/*
 * Runs the level-label sync from the sync service, prints one line per label and a summary, and
 * redraws views only when some label was changed. It returns Success when any label was adjusted,
 * Nothing when some succeeded but none changed, and Failure when none succeeded or no labels were
 * found.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using TelraVik.Services;

namespace TelraVik
{
    /// <summary>
    /// Command to update level label text and position
    /// </summary>
    public class TelraVikUpdateLevelLabels : Command
    {
        public TelraVikUpdateLevelLabels()
        {
            Instance = this;
        }

        public static TelraVikUpdateLevelLabels Instance { get; private set; }

        public override string EnglishName => "telraVikUpdateLevelLabels";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var allResults = new List<SyncResult>();
            
            // Update level labels
            allResults.AddRange(SyncService.SyncAllLevelLabels(doc));

            ReportResults(allResults);
            
            if (allResults.Any(r => r.Success && r.WasAdjusted))
            {
                doc.Views.Redraw();
                return Result.Success;
            }
            
            return allResults.Any(r => r.Success) ? Result.Nothing : Result.Failure;
        }

        private void ReportResults(List<SyncResult> results)
        {
            // With no results only the not-found message is printed, and the command then returns
            // Failure.
            if (results.Count == 0)
            {
                RhinoApp.WriteLine("No level labels found to update.");
                return;
            }

            int totalProcessed = 0;
            int totalAdjusted = 0;
            int totalErrors = 0;

            foreach (var result in results)
            {
                if (result.Success)
                {
                    totalProcessed++;
                    // For labels the distance moved is not printed; an adjusted label is reported
                    // as having its text, position and metadata corrected.
                    if (result.WasAdjusted)
                    {
                        totalAdjusted++;
                        RhinoApp.WriteLine($"Updated {result.Type.ToLower()} '{result.Name}' - text/position corrected and metadata synced");
                    }
                    else
                    {
                        RhinoApp.WriteLine($"{result.Type} '{result.Name}' is already correctly positioned");
                    }
                }
                else
                {
                    // A failure prints the result's error message and counts toward the error
                    // total but not the processed total.
                    totalErrors++;
                    RhinoApp.WriteLine($"Error updating {result.Type.ToLower()} '{result.Name}': {result.ErrorMessage}");
                }
            }

            // The summary omits the adjusted and error counts when they are zero.
            string summary = $"Level label update complete: {totalProcessed} processed";
            if (totalAdjusted > 0) summary += $", {totalAdjusted} adjusted";
            if (totalErrors > 0) summary += $", {totalErrors} errors";

            RhinoApp.WriteLine(summary);
        }
    }
}
