/*
 * Shows a modal Eto dialog holding one numeric stepper for the tag text size and three buttons.
 * Apply raises SettingsApplied with a snapshot of the current value and leaves the dialog open. OK
 * stores a snapshot as the dialog's result and closes it. Cancel closes it with the result left
 * null. ShowModal opens it with Rhino's main window as its parent.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace TelraVik
{
    /// <summary>
    /// Dialog for choosing the text size of the 3-D text tags
    /// </summary>
    public class TagSizeDialog : Dialog<TagSizeSettings>
    {
        private readonly NumericStepper _textSizeControl;
        private readonly Button _applyButton;
        private readonly Button _okButton;
        private readonly Button _cancelButton;

        /// <summary>
        /// Raised by Apply with a fresh snapshot so the caller can preview the tags while the dialog
        /// stays open.
        /// </summary>
        public event EventHandler<TagSizeSettings>? SettingsApplied;

        public TagSizeDialog(double textSize)
        {
            Title = "Tag Text Size";
            Resizable = false;

            // The stepper moves in 0.05 steps, shows two decimals, and cannot go below 0.01.
            _textSizeControl = new NumericStepper
            {
                Value = textSize,
                DecimalPlaces = 2,
                Increment = 0.05,
                MinValue = 0.01
            };

            _applyButton = new Button { Text = "Apply" };
            _okButton = new Button { Text = "OK" };
            _cancelButton = new Button { Text = "Cancel" };

            // Each click builds a new TagSizeSettings, so a handler that keeps one is not changed
            // by later edits in the stepper.
            _applyButton.Click += (s, e) => SettingsApplied?.Invoke(this, GetCurrentSettings());

            _okButton.Click += (s, e) =>
            {
                Result = GetCurrentSettings();
                Close();
            };

            // Result stays null, which the caller reads as a cancel.
            _cancelButton.Click += (s, e) => Close();

            // Enter runs the OK handler and Escape runs the Cancel handler, the same paths the
            // buttons take.
            DefaultButton = _okButton;
            AbortButton = _cancelButton;

            var layout = new TableLayout();
            layout.Padding = new Padding(12);
            layout.Spacing = new Size(8, 8);

            layout.Rows.Add(new TableRow("Text Size:", _textSizeControl));
            layout.Rows.Add(new TableRow());
            layout.Rows.Add(new TableRow
            {
                Cells =
                {
                    new TableCell(),
                    new TableCell(_applyButton, false),
                    new TableCell(_okButton, false),
                    new TableCell(_cancelButton, false)
                }
            });

            Content = layout;
        }

        private TagSizeSettings GetCurrentSettings()
        {
            return new TagSizeSettings { TextSize = _textSizeControl.Value };
        }

        /// <summary>
        /// The new keyword hides the base ShowModal, so callers get the dialog owned by Rhino's
        /// main window without passing a parent.
        /// </summary>
        public new TagSizeSettings ShowModal() => ShowModal(RhinoEtoApp.MainWindow);
    }
}
