/*
 * Shows a list of level-and-type choices by display name and returns the chosen
 * TelraVikLevelSelection object itself, or null on cancel. Dropdown entries are built from
 * _selections in the same order, so the selected index picks the matching object directly. OK is
 * enabled only while an entry is selected.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI;
using TelraVik.Services;

namespace TelraVik
{
    /// <summary>
    /// Simple dialog for selecting a Level and Type
    /// </summary>
    public sealed class TelraVikLevelSelectionDialog : Dialog<TelraVikLevelSelection>
    {
        private readonly DropDown _dropDown;
        private readonly Button _ok;
        private readonly Button _cancel;
        /// <summary>
        /// Same order as the dropdown's display names. A null list passed in becomes an empty one,
        /// which leaves OK disabled.
        /// </summary>
        private readonly List<TelraVikLevelSelection> _selections;

        public TelraVikLevelSelectionDialog(List<TelraVikLevelSelection> selections, TelraVikLevelSelection initialSelection = null)
        {
            _dropDown = new DropDown();
            _ok = new Button { Text = "OK" };
            _cancel = new Button { Text = "Cancel" };

            Title = "Select Level and Type";
            Resizable = false;

            _selections = selections ?? new List<TelraVikLevelSelection>();
            var names = _selections.Select(s => s.DisplayName).ToList();
            _dropDown.DataStore = names;

            // Set initialSelection
            int initialIndex = initialSelection != null
                ? _selections.FindIndex(s => s.Level.Name == initialSelection.Level.Name && s.LevelType == initialSelection.LevelType)
                : (_selections.Count > 0 ? 0 : -1);
            // A match needs both the same level name and the same LevelType. A pair found in
            // neither field gives -1, so nothing is selected and OK starts disabled.
            _dropDown.SelectedIndex = initialIndex;
            _ok.Enabled = _dropDown.SelectedIndex >= 0;

            _ok.Click += (s, e) =>
            {
                // Returns the object from the list passed in, not a copy.
                Result = _dropDown.SelectedIndex >= 0 ? _selections[_dropDown.SelectedIndex] : null;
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
                    new Label { Text = "Select level and type:", VerticalAlignment = VerticalAlignment.Center },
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
        /// Parents the dialog to Rhino's main window. The result is null unless OK was pressed.
        /// </summary>
        public new TelraVikLevelSelection ShowModal() => ShowModal(RhinoEtoApp.MainWindow);
    }
}
