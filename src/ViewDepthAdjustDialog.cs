/*
 * Lets the user edit a view's cut distance and view depth, starting from given values, and returns
 * them as a new ViewDepthSettings. Apply raises SettingsChanged with a snapshot and keeps the
 * dialog open, so the caller can apply it and the user can keep editing. OK stores a snapshot as
 * Result and closes. There is no cancel button, so closing the window without OK leaves Result
 * null. The infinite checkbox only disables the depth stepper, and the stepper's value is still
 * read into every snapshot.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace TelraVik
{
    /// <summary>
    /// Settings data for view depth
    /// </summary>
    public class ViewDepthSettings
    {
        public double CutDistance { get; set; }
        public double ViewDepth { get; set; }
        /// <summary>
        /// When true, ViewDepth still carries a number, and readers should treat depth as
        /// unbounded.
        /// </summary>
        public bool IsInfinite { get; set; }
    }

    /// <summary>
    /// Dialog for adjusting view cut distance and view depth
    /// </summary>
    public class ViewDepthAdjustDialog : Dialog<ViewDepthSettings>
    {
        private readonly NumericStepper _cutDistanceControl;
        private readonly NumericStepper _viewDepthControl;
        private readonly CheckBox _infiniteDepthControl;
        private readonly Button _applyButton;
        private readonly Button _okButton;
        private readonly Label _viewNameLabel;
        private readonly Label _levelInfoLabel;
        private readonly Label _currentSettingsLabel;

        /// <summary>
        /// Raised only by Apply, each time with a new settings object.
        /// </summary>
        public event EventHandler<ViewDepthSettings>? SettingsChanged;

        public ViewDepthAdjustDialog(string viewName, string levelInfo, ViewDepthSettings currentSettings)
        {
            Title = "Adjust View Depth";
            Resizable = false;
            Size = new Size(450, 350);

            // Create labels
            _viewNameLabel = new Label { Text = $"View: {viewName}", Font = SystemFonts.Bold() };
            _levelInfoLabel = new Label { Text = levelInfo };

            // Values show with two decimals, so a cut of 3.456 with depth 10 reads "Current: Cut
            // 3.46, View 10.00".
            string currentDepthText = currentSettings.IsInfinite
                ? $"Current: Cut {currentSettings.CutDistance:F2}, Infinite Depth"
                : $"Current: Cut {currentSettings.CutDistance:F2}, View {currentSettings.ViewDepth:F2}";

            _currentSettingsLabel = new Label
            {
                Text = currentDepthText,
                Font = SystemFonts.Default(),
                TextColor = Colors.DarkBlue
            };

            // Create controls
            _cutDistanceControl = new NumericStepper
            {
                Value = currentSettings.CutDistance,
                DecimalPlaces = 2,
                Increment = 0.1,
                MinValue = 0
            };

            // Both steppers stop at zero and step by 0.1. This one starts disabled when the
            // current depth is infinite, matching the checkbox.
            _viewDepthControl = new NumericStepper
            {
                Value = currentSettings.ViewDepth,
                DecimalPlaces = 2,
                Increment = 0.1,
                MinValue = 0,
                Enabled = !currentSettings.IsInfinite
            };

            _infiniteDepthControl = new CheckBox
            {
                Text = "Infinite Depth",
                Checked = currentSettings.IsInfinite
            };

            _applyButton = new Button { Text = "Apply" };
            _okButton = new Button { Text = "OK" };

            // Wire up events
            _infiniteDepthControl.CheckedChanged += (s, e) =>
            {
                // Keeps the depth stepper's enabled state in step with the checkbox on every
                // toggle.
                _viewDepthControl.Enabled = !_infiniteDepthControl.Checked!.Value;
            };

            // Leaves Result unchanged, so pressing Apply and then closing the window still returns
            // null.
            _applyButton.Click += (s, e) =>
            {
                // Fire event but don't close
                SettingsChanged?.Invoke(this, GetCurrentSettings());
            };

            _okButton.Click += (s, e) =>
            {
                Result = GetCurrentSettings();
                Close();
            };

            // Layout
            DefaultButton = _okButton;

            var layout = new TableLayout();
            layout.Padding = new Padding(12);
            layout.Spacing = new Size(8, 8);

            layout.Rows.Add(new TableRow(_viewNameLabel));
            layout.Rows.Add(new TableRow(_levelInfoLabel));
            layout.Rows.Add(new TableRow(_currentSettingsLabel));
            // Empty rows act as vertical spacers between groups.
            layout.Rows.Add(new TableRow());
            // Rows pairing a caption string with a control form a two-column label/value grid.
            layout.Rows.Add(new TableRow("Cut Distance:", _cutDistanceControl));
            layout.Rows.Add(new TableRow(_infiniteDepthControl));
            layout.Rows.Add(new TableRow("View Depth:", _viewDepthControl));
            layout.Rows.Add(new TableRow());
            // Apply and OK sit in the third and fourth cells after two empty cells. Neither button
            // cell scales in width.
            layout.Rows.Add(new TableRow
            {
                Cells =
                {
                    new TableCell(),
                    new TableCell(),
                    new TableCell(_applyButton, false),
                    new TableCell(_okButton, false)
                }
            });

            Content = layout;
        }

        /// <summary>
        /// Reads the controls into a new object on each call, so a snapshot already handed out does
        /// not change with later edits.
        /// </summary>
        private ViewDepthSettings GetCurrentSettings()
        {
            return new ViewDepthSettings
            {
                CutDistance = _cutDistanceControl.Value,
                ViewDepth = _viewDepthControl.Value,
                IsInfinite = _infiniteDepthControl.Checked!.Value
            };
        }

        /// <summary>
        /// Parents the dialog to Rhino's main window and returns the OK snapshot, or null.
        /// </summary>
        public new ViewDepthSettings ShowModal() => ShowModal(RhinoEtoApp.MainWindow);
    }
}
