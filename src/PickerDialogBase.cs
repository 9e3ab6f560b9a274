/*
 * Modal dialogs let the user pick one name from a dropdown and return it as a string, or null when
 * cancelled. The two sealed subclasses only read names from the Rhino document (page view names,
 * or named view names) and pass them with a title and label to the base constructor. The base
 * constructor cleans the list, picks the starting entry and builds the layout. OK copies the
 * selected entry into Result, Cancel sets null, and both close the dialog.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace TelraVik
{
    public sealed class LayoutPickerDialog : PickerDialogBase
    {
        public LayoutPickerDialog(RhinoDoc doc, string initialSelection = null)
            : base("Select Layout", "Layout:", doc.Views.GetPageViews().Select(pv => pv.PageName), initialSelection)
        {
        }
    }

    public sealed class NamedViewPickerDialog : PickerDialogBase
    {
        public NamedViewPickerDialog(RhinoDoc doc, string initialSelection = null)
            : base("Select Named View", "Named view:", Enumerable.Range(0, doc.NamedViews.Count).Select(i => doc.NamedViews[i].Name), initialSelection)
        {
        }
    }

    // Base helper that presents a sorted dropdown list of distinct names
    public class PickerDialogBase : Dialog<string>
    {
        private readonly DropDown _dropDown;
        private readonly Button _ok;
        private readonly Button _cancel;

        public PickerDialogBase(string title, string labelText, IEnumerable<string> items, string initialSelection = null)
        {
            _dropDown = new DropDown();
            _ok = new Button { Text = "OK" };
            _cancel = new Button { Text = "Cancel" };

            Title = title;
            Resizable = false;

            // Null items become an empty list, blank or whitespace names are dropped, names
            // differing only in case collapse to the first one seen, and the rest sort
            // case-insensitively: {"b", "A", " ", "a"} becomes {"A", "b"}.
            var names = (items ?? Enumerable.Empty<string>()).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();
            _dropDown.DataStore = names;

            // Set initial selection
            _dropDown.SelectedIndex = !string.IsNullOrEmpty(initialSelection)
                ? names.FindIndex(n => string.Equals(n, initialSelection, StringComparison.OrdinalIgnoreCase))
                : (names.Count > 0 ? 0 : -1);
            // An initialSelection that matches no name makes FindIndex return -1, so nothing is
            // selected and OK starts disabled rather than falling back to the first entry.
            _ok.Enabled = _dropDown.SelectedIndex >= 0;

            _ok.Click += (s, e) =>
            {
                Result = _dropDown.SelectedIndex >= 0 ? (string)_dropDown.SelectedValue : null;
                Close();
            };

            _cancel.Click += (s, e) =>
            {
                Result = null;
                Close();
            };

            _dropDown.SelectedIndexChanged += (s, e) =>
            {
                _ok.Enabled = _dropDown.SelectedIndex >= 0;
            };

            DefaultButton = _ok;
            AbortButton = _cancel;

            var layout = new StackLayout
            {
                Padding = 12,
                Spacing = 8,
                Items =
                {
                    new Label { Text = labelText, VerticalAlignment = VerticalAlignment.Center },
                    _dropDown,
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Items = { null, _ok, _cancel }
                    }
                }
            };

            Content = layout;
        }

        /// <summary>
        /// Hides the parameterless ShowModal so the dialog is parented to Rhino's main window. It
        /// returns Result, which stays null if the window is closed without OK.
        /// </summary>
        public new string ShowModal() => ShowModal(RhinoEtoApp.MainWindow);
    }
}
