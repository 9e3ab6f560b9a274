using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;

namespace TelraVik
{
    /// <summary>
    /// Picker dialog for selecting details.
    /// </summary>
    public sealed class DetailPickerDialog : PickerDialogBase
    {
        /// <summary>Creates a detail picker populated from the active layout when possible.</summary>
        /// <param name="doc">Active Rhino document.</param>
        /// <param name="initialSelection">Initially selected detail label.</param>
        public DetailPickerDialog(RhinoDoc doc, string initialSelection = null)
            : base("Select Detail", "Detail:", GetDetailNames(doc), initialSelection)
        {
        }

        /// <summary>A detail's label: its name, else its descriptive title, else a short ID.</summary>
        /// <param name="detail">The detail object.</param>
        /// <returns>The label shown for the detail.</returns>
        public static string GetDetailLabel(DetailViewObject detail)
        {
            // An empty name counts as none. Substring(0, 8) takes the first eight hex characters
            // of the GUID's string form.
            return string.IsNullOrEmpty(detail.Attributes?.Name) ? detail.DescriptiveTitle ?? $"Detail {detail.Id.ToString().Substring(0, 8)}" : detail.Attributes.Name;
        }

        /// <summary>Collects detail labels from the active layout, or from all layouts when no layout is active.</summary>
        /// <param name="doc">Active Rhino document.</param>
        /// <returns>Detail labels displayed to the user.</returns>
        private static IEnumerable<string> GetDetailNames(RhinoDoc doc)
        {
            // Labels fall back to the descriptive title, then to a short ID, so no entry is left
            // blank.
            var list = new List<string>();

            // With a layout active, only its details are listed, without a layout prefix.
            var activeLayout = doc.Views.ActiveView as RhinoPageView;
            if (activeLayout != null)
            {
                foreach (var detail in activeLayout.GetDetailViews())
                {
                    list.Add(GetDetailLabel(detail));
                }
            }
            else
            {
                foreach (var layout in doc.Views.GetPageViews())
                {
                    foreach (var detail in layout.GetDetailViews())
                    {
                        string name = GetDetailLabel(detail);
                        string layoutName = layout.PageName ?? "Unknown Layout";
                        // The layout prefix tells apart details that share a name across layouts.
                        list.Add($"{layoutName} - {name}");
                    }
                }
            }

            // Shows a placeholder entry so the list is never empty; callers must treat that label
            // as no selection.
            return list.Any() ? list : new[] { "No details found" };
        }
    }
}
