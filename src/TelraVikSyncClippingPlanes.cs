/*
 * Realigns section and level clipping planes through the sync service, gathering both result lists
 * into one and printing a line per plane plus a summary. Views are redrawn only when some plane
 * was actually moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using TelraVik.Services;
using TelraVik.Models;

namespace TelraVik
{
    /// <summary>
    /// Synchronizes clipping plane positions with their associated TelraVik level lines
    /// This command iterates through all section and TelraVikLevel clipping planes,
    /// checking if they need adjustment to follow their associated level lines.
    /// </summary>
    public class TelraVikSyncClippingPlanes : Command
    {
        public TelraVikSyncClippingPlanes()
        {
            Instance = this;
        }

        public static TelraVikSyncClippingPlanes Instance { get; private set; }

        public override string EnglishName => "telraVikSyncClippingPlanes";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var allResults = new List<SyncResult>();
            
            // Sync clipping planes
            allResults.AddRange(SyncService.SyncAllSectionClippingPlanes(doc));
            // Section planes are synced before level planes, so their results appear first in the
            // report.
            allResults.AddRange(SyncService.SyncAllLevelClippingPlanes(doc));

            ReportResults(allResults);
            
            // Any successful adjustment gives Success; successes with no moves give Nothing; no
            // success at all, including an empty result list, gives Failure.
            if (allResults.Any(r => r.Success && r.WasAdjusted))
            {
                doc.Views.Redraw();
                return Result.Success;
            }
            
            return allResults.Any(r => r.Success) ? Result.Nothing : Result.Failure;
        }

        private void ReportResults(List<SyncResult> results)
        {
            // An empty list prints a single message and no summary.
            if (results.Count == 0)
            {
                RhinoApp.WriteLine("No clipping planes found to sync.");
                return;
            }

            int totalProcessed = 0;
            int totalAdjusted = 0;
            int totalErrors = 0;

            foreach (var result in results)
            {
                // Each result lands in one bucket: failed results count as errors, successful ones
                // as processed, and adjusted successes additionally as adjusted.
                if (result.Success)
                {
                    totalProcessed++;
                    if (result.WasAdjusted)
                    {
                        totalAdjusted++;
                        // Distances print to three decimals, e.g. 0.12345 shows as 0.123.
                        RhinoApp.WriteLine($"Adjusted {result.Type.ToLower()} '{result.Name}' - moved {result.DistanceMoved:F3} units");
                    }
                    else
                    {
                        RhinoApp.WriteLine($"{result.Type} '{result.Name}' is already correctly positioned");
                    }
                }
                else
                {
                    totalErrors++;
                    RhinoApp.WriteLine($"Error syncing {result.Type.ToLower()} '{result.Name}': {result.ErrorMessage}");
                }
            }

            // Adjusted and error counts are appended only when non-zero, e.g. "Clipping plane sync
            // complete: 5 processed, 2 adjusted".
            string summary = $"Clipping plane sync complete: {totalProcessed} processed";
            if (totalAdjusted > 0) summary += $", {totalAdjusted} adjusted";
            if (totalErrors > 0) summary += $", {totalErrors} errors";

            RhinoApp.WriteLine(summary);
        }
    }
}
