/*
 * Builds a scrolling side panel of styled buttons, each of which runs a named Rhino command. The
 * constructor sets the colours, creates a DynamicLayout inside a Scrollable, then adds rows in
 * order: a title, section headers, command buttons and spacers. AddSectionHeader and
 * AddCommandButton both append to _main, so they only work after _main has been created. A button
 * click passes its command name to ExecuteCommand, which runs it as a script and reports failures
 * on the Rhino command line. If building throws, the panel shows a red error message instead.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using System;

namespace TelraVik
{
    [System.Runtime.InteropServices.Guid("7e3c9f2a-4b5c-4d6e-8f9a-1b2c3d4e5f6a")]
    public class TelraVikPanel : Panel
    {
        private readonly Color _bg;
        /// <summary>
        /// Despite the name, this is the accent colour: it is the text colour of the title and
        /// headers and the button background on hover.
        /// </summary>
        private readonly Color _labelBg;
        /// <summary>
        /// Button text colour while the mouse is over a button.
        /// </summary>
        private readonly Color _labelFg;
        private readonly Size _spacing;

        /// <summary>
        /// Every command button gets this fixed size, together with ButtonWidth.
        /// </summary>
        private const int ControlHeight = 32;
        private const int ButtonWidth = 200;

        /// <summary>
        /// Every row is added to this layout, and the Scrollable wraps it so a long list can scroll
        /// in a short panel.
        /// </summary>
        private DynamicLayout _main;
        private Scrollable _scrollable;

        public TelraVikPanel()
        {
            // Eto takes the components as red, green, blue, alpha on 0–255, so an alpha of 255
            // means the colour is opaque.
            _bg = Color.FromArgb(245, 245, 245, 255);
            _labelBg = Color.FromArgb(240, 77, 34, 255);
            _labelFg = Colors.White;
            _spacing = new Size(8, 6);
            
            // Any exception while the layout is built replaces the whole panel content with an
            // error label.
            try
            {
                _main = new DynamicLayout
                {
                    Padding = new Padding(20),
                    Spacing = _spacing
                };

                _scrollable = new Scrollable
                {
                    Content = _main,
                    BackgroundColor = _bg,
                    Border = BorderType.None
                };

                BackgroundColor = _bg;

                // Header
                _main.Add(new Label
                {
                    Text = "telraVik",
                    Font = new Font(SystemFonts.Bold().FamilyName, 14, FontStyle.Bold),
                    TextAlignment = TextAlignment.Left,
                    TextColor = _labelBg
                });
                // In a DynamicLayout row, the trailing null is a spacer cell that takes the spare
                // width, so the control stays at its own size on the left.
                _main.AddRow(new Panel { Height = 8 }, null);

                AddSectionHeader("Setup");

                // Create Levels
                AddCommandButton("Create Levels", "telraVikCreatelevels", "Create level and ceiling heights to use for plan/rcp views");
                // This 12-pixel empty row separates sections; the gap under the title is 8.
                _main.AddRow(new Panel { Height = 12 }, null);
                AddSectionHeader("View Management");

                AddCommandButton("Place Sections", "telraVikPlaceSections", "Create section cuts");
                // Create Plan/Section Views
                AddCommandButton("Create Plan/Section Views", "telraVikCreatePlandAndSectionViews", "Create floor plan, RCP, or section named views for use in layout details");     
                // Adjust Cut Depth
                AddCommandButton("Adjust View Boundaries", "telraVikAdjustViewBoundary", "Modify cut distance and view depth of existing plans/sections");
                // Update Level Labels
                AddCommandButton("Update Level Labels", "telraVikUpdateLevelLabels", "Correct level labeling and metadata to match actual geometry elevations");       
                // Sync Clipping Planes
                AddCommandButton("Sync Clipping Planes", "telraVikSyncClippingPlanes", "Synchronize clipping planes to reference lines if they have been moved separately");

                _main.AddRow(new Panel { Height = 12 }, null);

                AddSectionHeader("Reset Display");

                // Reset Display
                AddCommandButton("Reset Display", "telraVikResetDisplay", "Return to normal 3D perspective with no active clipping plane. Clipping plane layers must be on");
                _main.AddRow(new Panel { Height = 12 }, null);

                AddSectionHeader("Layouts");

                AddCommandButton("Import Template", "telraVikImportLayoutTemplate", "Import sheet templates with title blocks");

                AddCommandButton("Add Detail Views", "telraVikAddLayoutDetail", "add scaled details on layouts from named view: must be run from a layout");

                AddCommandButton("Create labels", "TelraVikCreateTags", "Generate label text and add 3d labels to model");

                AddCommandButton("Add labels to detail", "TelraVikAddTags", "Add labels to detail view in layout space");

                AddCommandButton("Cleanup labels", "TelraVikTagCleanup", "Automatically resolve label clashes");

                // Plot submission
                AddCommandButton("Print", "telraVikPrint", "Print current layout in technical/shaded overlay");
                _main.AddRow(new Panel { Height = 12 }, null); // Add space after command buttons

                // A null item is a vertical spacer that takes the spare height, so all rows stay
                // packed at the top.
                _main.Add(null); // Spacer

                // Content is set only after every row is built, so a failure part way through
                // never shows a half-built list.
                Content = _scrollable;
                MinimumSize = new Size(280, 400);
                Size = new Size(280, 500);

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the command line;
                // the panel itself only shows a short message.
                RhinoApp.WriteLine("TelraVikPanel init error: " + ex);
                var errLabel = new Label
                {
                    Text = "Failed to load TelraVik panel. See Rhino command line for details.",
                    TextColor = Colors.Red,
                    Wrap = WrapMode.Word
                };
                Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Padding = 10,
                    Items = { new StackLayoutItem(errLabel) }
                };
            }
        }

        /// <summary>
        /// Adds a bold 10-point header in the accent colour as its own row, left-aligned by the
        /// trailing spacer cell.
        /// </summary>
        private void AddSectionHeader(string text)
        {
            var label = new Label
            {
                Text = text,
                Font = new Font(SystemFonts.Bold().FamilyName, 10, FontStyle.Bold),
                TextColor = _labelBg,
                TextAlignment = TextAlignment.Left
            };
            _main.AddRow(label, null);
        }

        /// <summary>
        /// Adds one fixed-size button whose tooltip, hover colours and click action are bound to
        /// this call's arguments.
        /// </summary>
        private void AddCommandButton(string displayName, string commandName, string tooltip)
        {
            var button = new Button
            {
                Text = displayName,
                Width = ButtonWidth,
                Height = ControlHeight,
                BackgroundColor = Color.FromArgb(250, 250, 250, 255),
                TextColor = Color.FromArgb(60, 60, 60, 255),
                ToolTip = tooltip,
                Font = new Font(SystemFonts.Default().FamilyName, 10, FontStyle.None)
            };

            // On hover the button switches to the accent background with white text. The leave
            // handler restores the same default colours used at creation, so these literals must
            // be changed together.
            button.MouseEnter += (s, e) =>
            {
                try
                {
                    button.BackgroundColor = _labelBg;
                    button.TextColor = _labelFg;
                }
                catch { }
            };

            button.MouseLeave += (s, e) =>
            {
                try
                {
                    button.BackgroundColor = Color.FromArgb(250, 250, 250, 255);
                    button.TextColor = Color.FromArgb(60, 60, 60, 255);
                }
                catch { }
            };

            // The lambda captures this call's commandName, so each button runs its own command.
            button.Click += (s, e) => ExecuteCommand(commandName);
            _main.AddRow(button, null);
        }

        /// <summary>
        /// Prefixes an underscore and runs the command as a script. For example, "telraVikPrint"
        /// becomes "_telraVikPrint", which Rhino treats as the English command name. Echo is off. A
        /// false result and any exception are only logged, never rethrown.
        /// </summary>
        private void ExecuteCommand(string commandName)
        {
            try
            {
                RhinoApp.WriteLine($"Executing command: {commandName}");
                var result = RhinoApp.RunScript("_" + commandName, false);
                if (!result)
                {
                    RhinoApp.WriteLine($"Failed to execute command: {commandName}");
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error executing command {commandName}: {ex.Message}");
            }
        }
    }
}
