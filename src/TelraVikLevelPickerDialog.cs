/*
 * Shows a modal dropdown of TelraVik levels and returns the chosen level object, or null on
 * Cancel. The dropdown text is built from the list in the same order, so a selected index maps
 * straight back into the stored list, and the OK button is enabled only while some entry is
 * selected.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace TelraVik
{
    /// <summary>
    /// Dropdown dialog to pick a TelraVikLevel.
    /// Returns the selected TelraVikLevel, or null if cancelled.
    /// </summary>
    public sealed class TelraVikLevelPickerDialog : Dialog<TelraVikLevel>
    {
        private readonly DropDown _dropDown;
        private readonly Button _ok, _cancel;
        private readonly List<TelraVikLevel> _levels;

        public TelraVikLevelPickerDialog(List<TelraVikLevel> levels, TelraVikLevel initialSelection = null)
        {
            Title = "Select TelraVik Level";
            Resizable = false;

            // A null list is treated as empty: the dropdown then has no items, nothing is selected
            // and OK stays disabled.
            _levels = levels ?? new List<TelraVikLevel>();

            // Show SSL human height and ceiling level elevation in the dropdown text only
            var items = new List<string>();
            // The ceiling shown is LevelHeight plus CeilingHeight, e.g. Name "000" with 1.2 and
            // 2.8 gives "000 (SSL: 1.20m, Ceiling: 4.00m)".
            foreach (var l in _levels)
                items.Add($"{l.Name} (SSL: {l.LevelHeight:F2}m, Ceiling: {(l.LevelHeight + l.CeilingHeight):F2}m)");

            _dropDown = new DropDown { DataStore = items };

            // The initial level is matched by Name, not by reference; with no initial level the
            // first entry is chosen, and an unmatched name gives -1, leaving nothing selected.
            int initIndex = initialSelection == null
                ? (_levels.Count > 0 ? 0 : -1)
                : _levels.FindIndex(l => l.Name == initialSelection.Name);
            _dropDown.SelectedIndex = initIndex;

            _ok = new Button { Text = "OK" };
            _cancel = new Button { Text = "Cancel" };

            _ok.Enabled = _dropDown.SelectedIndex >= 0;

            _ok.Click += (s, e) =>
            {
                Result = (_dropDown.SelectedIndex >= 0) ? _levels[_dropDown.SelectedIndex] : null;
                Close();
            };
            _cancel.Click += (s, e) =>
            {
                Result = null;
                Close();
            };

            _dropDown.SelectedIndexChanged += (s, e) => _ok.Enabled = (_dropDown.SelectedIndex >= 0);

            DefaultButton = _ok;
            AbortButton = _cancel;

            var layout = new StackLayout
            {
                Padding = new Padding(12),
                Spacing = 8,
                Items =
                {
                    new Label { Text = "TelraVik Level:", VerticalAlignment = VerticalAlignment.Center },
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
        /// Hides the base ShowModal so callers get a dialog parented to the Rhino main window and
        /// receive the selected level as its result.
        /// </summary>
        public new TelraVikLevel ShowModal()
        {
            return ShowModal(RhinoEtoApp.MainWindow);
        }
    }
}
