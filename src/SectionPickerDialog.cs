/*
 * Lets the user pick one section name found in section-line metadata on the document's objects,
 * and returns it or null. The constructor scans the document once through FindAllSections, and the
 * resulting list feeds both the dropdown and the OK handler, so a dropdown index maps straight to
 * a name. With no sections, a placeholder entry is shown and both the dropdown and OK are
 * disabled.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI;
using TelraVik.Services;

namespace TelraVik
{
    /// <summary>
    /// Simple dialog for selecting a section from available sections in the document
    /// </summary>
    public sealed class SectionPickerDialog : Dialog<string>
    {
        private readonly DropDown _dropDown;
        private readonly Button _ok;
        private readonly Button _cancel;
        /// <summary>
        /// Index-aligned with the dropdown when non-empty. When empty, the dropdown holds a
        /// placeholder that is not in this list, which is why the handlers also test Count &gt; 0.
        /// </summary>
        private readonly List<string> _sectionNames;

        public SectionPickerDialog(RhinoDoc doc)
        {
            _dropDown = new DropDown();
            _ok = new Button { Text = "OK" };
            _cancel = new Button { Text = "Cancel" };

            Title = "Select Section";
            Resizable = false;

            _sectionNames = FindAllSections(doc);

            if (_sectionNames.Count == 0)
            {
                // Selecting index 0 of the placeholder keeps the box from looking blank, but that
                // index must never be used against _sectionNames.
                _dropDown.DataStore = new[] { "No sections found" };
                _dropDown.SelectedIndex = 0;
                _dropDown.Enabled = false;
                _ok.Enabled = false;
            }
            else
            {
                _dropDown.DataStore = _sectionNames;
                _dropDown.SelectedIndex = 0;
            }

            _ok.Click += OnOkClick;
            _cancel.Click += OnCancelClick;
            _dropDown.SelectedIndexChanged += OnSelectionChanged;

            DefaultButton = _ok;
            AbortButton = _cancel;

            var layout = new StackLayout
            {
                Padding = 12,
                Spacing = 8,
                Items =
                {
                    new Label { Text = "Available sections:", VerticalAlignment = VerticalAlignment.Center },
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

        private List<string> FindAllSections(RhinoDoc doc)
        {
            // The default comparer is case-sensitive, so "A" and "a" stay as two separate
            // sections.
            var sectionNames = new HashSet<string>();

            foreach (var obj in doc.Objects)
            {
                var metadata = MetadataService.GetSectionLineMetadata(obj);
                // Objects without section metadata, or with an empty section name, are skipped.
                if (metadata != null && !string.IsNullOrEmpty(metadata.SectionName))
                {
                    sectionNames.Add(metadata.SectionName);
                }
            }

            // Sorts with the default culture-sensitive string comparison.
            return sectionNames.OrderBy(s => s).ToList();
        }

        public new string ShowModal() => ShowModal(RhinoEtoApp.MainWindow);

        private void OnOkClick(object? sender, EventArgs e)
        {
            // The Count check stops the placeholder's index 0 from being used on an empty list.
            Result = _dropDown.SelectedIndex >= 0 && _sectionNames.Count > 0
                ? _sectionNames[_dropDown.SelectedIndex]
                : null;

            Close();
        }

        private void OnCancelClick(object? sender, EventArgs e)
        {
            Result = null;
            Close();
        }

        private void OnSelectionChanged(object? sender, EventArgs e)
        {
            // OK stays disabled while nothing is selected or only the placeholder is shown.
            _ok.Enabled = _dropDown.SelectedIndex >= 0 && _sectionNames.Count > 0;
        }
    }
}
