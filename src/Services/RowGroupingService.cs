using System;
using System.Collections.Generic;
using System.Linq;
using TelraVik.Models;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for grouping labels into rows based on Y-coordinate similarity.
    /// </summary>
    public static class RowGroupingService
    {
        /// <summary>
        /// Groups labels into rows based on their Y-coordinate anchor positions.
        /// Labels within the same row (Y-coordinates within tolerance) are grouped together.
        /// </summary>
        /// <param name="items">List of label items to group</param>
        /// <param name="tolerance">Tolerance for Y-coordinate comparison</param>
        /// <returns>List of rows, where each row is a list of labels in ascending Y order</returns>
        public static List<List<LabelItem>> GroupByRow(List<LabelItem> items, double tolerance)
        {
            // An empty input returns an empty list.
            var rows = new List<List<LabelItem>>();

            // Sort items by ascending Y-coordinate
            var sortedItems = items.OrderBy(item => item.Anchor.Y).ToList();

            foreach (var item in sortedItems)
            {
                // Find a row where this item's Y-coordinate is within tolerance of the row's Y-coordinate
                var row = rows.FirstOrDefault(r => Math.Abs(r.First().Anchor.Y - item.Anchor.Y) <= tolerance);

                if (row == null)
                {
                    row = new List<LabelItem>();
                    rows.Add(row);
                }

                row.Add(item);
            }

            return rows;
        }
    }
}
