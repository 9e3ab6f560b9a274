/*
 * Exports a chosen layout to PDF, either as a single black-and-white print or as a colour overlay.
 * The command picks a layout by name, asks for the mode, and prints a black-and-white PDF to the
 * chosen path. For colour it duplicates the layout, switches the copy's first detail to a drawing
 * display mode, prints that copy in print colour, and merges the two files through the overlay
 * helper into a "_colour" file. The temporary layout is then closed and both intermediate PDFs are
 * deleted.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.UI;
using System;
using System.Drawing;
using System.IO;

namespace TelraVik
{
    public class TelraVikPrint : Command
    {
        public TelraVikPrint() { Instance = this; }
        public static TelraVikPrint Instance { get; private set; }
        public override string EnglishName => "telraVikPrint";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Pick layout
            var layout = PickLayout(doc);
            if (layout == null) return Result.Cancel;

            // Ask user for black/white or colour
            bool colour = AskColour();

            // File path
            var savePath = GetSavePath(layout.PageName);
            if (string.IsNullOrWhiteSpace(savePath)) return Result.Cancel;
            // The extension check ignores case, so "Plan.PDF" is kept as is while "Plan" becomes
            // "Plan.pdf".
            if (!savePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                savePath += ".pdf";

            // First PDF (black/white). For colour output this file is only an intermediate and is
            // deleted after the overlay; for black/white it is the result.
            if (!PrintLayoutToPdf(doc, layout, savePath, blackAndWhite: true))
            {
                RhinoApp.WriteLine("Failed to produce first PDF.");
                return Result.Failure;
            }

            // If colour requested, create temp layout
            if (!colour) return Result.Success;
            var tempLayout = CreateTempLayout(doc, layout);

            var tempDetails = tempLayout.GetDetailViews();
            // Returning here leaves the black-and-white PDF already written at the save path in
            // place.
            if (tempDetails.Length == 0)
            {
                tempLayout.Close();
                return Result.Failure;
            }

            var detail = tempDetails[0];
            // Only the first detail is changed; if no display mode of that name exists, the copy
            // is printed with that detail's current mode.
            var drawingMode = DisplayModeDescription.FindByName("DrawingShader");
            if (drawingMode != null)
            {
                // The detail is made active before its viewport is changed and committed, and the
                // page is made active again afterwards.
                tempLayout.SetActiveDetail(detail.Id);
                detail.Viewport.DisplayMode = drawingMode;
                detail.CommitViewportChanges();
                tempLayout.SetPageAsActive();
            }

            // Second PDF (shaded version)
            string shadedPath = Path.Combine(
                Path.GetDirectoryName(savePath) ?? "",
                Path.GetFileNameWithoutExtension(savePath) + "_shaded.pdf"
            );

            if (!PrintLayoutToPdf(doc, tempLayout, shadedPath, blackAndWhite: false))
            {
                RhinoApp.WriteLine("Failed to produce shaded PDF.");
                if (tempLayout != null) tempLayout.Close();
                return Result.Failure;
            }

            // Build colour overlay PDF
            string colourOut = Path.Combine(
                Path.GetDirectoryName(savePath) ?? "",
                Path.GetFileNameWithoutExtension(savePath) + "_colour.pdf"
            );

            // Both inputs must exist on disk before the overlay; e.g. "Plan.pdf" gives the
            // intermediate "Plan_shaded.pdf" and the result "Plan_colour.pdf" in the same folder.
            if (File.Exists(savePath) && File.Exists(shadedPath))
                Services.PdfOverlayHelper.Overlay(savePath, shadedPath, colourOut, true);
            else
            {
                RhinoApp.WriteLine("Overlay skipped: one or both PDFs missing.");
                if (tempLayout != null) tempLayout.Close();
                return Result.Failure;
            }

            // Cleanup
            doc.Views.ActiveView = layout;
            if (tempLayout != null) tempLayout.Close();

            // Both intermediates are removed, so after a colour run only the "_colour" file
            // remains.
            TryDelete(savePath);
            TryDelete(shadedPath);

            RhinoApp.WriteLine("Created colour overlay: " + colourOut);
            return Result.Success;
        }

        private RhinoPageView PickLayout(RhinoDoc doc)
        {
            var dlg = new LayoutPickerDialog(doc);
            var selectedName = dlg.ShowModal();
            // A blank selection counts as cancel; the page is then looked up by name ignoring
            // case, giving null when none matches.
            if (string.IsNullOrWhiteSpace(selectedName)) return null;

            return doc.Views.GetPageViews().FirstOrDefault(pv => string.Equals(pv.PageName, selectedName, StringComparison.OrdinalIgnoreCase));
        }

        private bool AskColour()
        {
            var opt = new Rhino.Input.Custom.GetOption();
            opt.SetCommandPrompt("Select print mode");
            int colIdx = opt.AddOption("Colour");
            int bwIdx = opt.AddOption("BlackWhite");

            // The prompt repeats until one of the two options is picked; cancelling it yields
            // black and white rather than aborting the command.
            while (true)
            {
                var res = opt.Get();
                if (res == Rhino.Input.GetResult.Cancel) return false;
                if (res == Rhino.Input.GetResult.Option)
                {
                    var option = opt.Option();
                    if (option.Index == colIdx) return true;
                    if (option.Index == bwIdx) return false;
                }
            }
        }

        private string GetSavePath(string suggestedName)
        {
            var dlg = new SaveFileDialog { Filter = "PDF Files (*.pdf)|*.pdf", FileName = suggestedName + ".pdf", Title = "Save PDF" };
            // Returns null when the save dialog is dismissed, which the caller treats as cancel.
            return dlg.ShowSaveDialog() ? dlg.FileName : null;
        }

        private RhinoPageView CreateTempLayout(RhinoDoc doc, RhinoPageView source)
        {
            // The copy gets a suffixed page name so it can be told apart from the source layout.
            var tempLayout = source.Duplicate(true);
            tempLayout.PageName = source.PageName + "_TEMP_PRINT";
            return tempLayout;
        }

        private bool PrintLayoutToPdf(RhinoDoc doc, RhinoPageView layout, string path, bool blackAndWhite)
        {
            try
            {
                var pdfFile = FilePdf.Create();

                int dpi = 300;
                double pageWidth = layout.PageWidth;
                double pageHeight = layout.PageHeight;

                // Convert page size from page units → inches
                UnitSystem currentUnit = doc.PageUnitSystem;
                // Pixel size is page size in inches times 300 dpi, truncated: an A4 page of 210 x
                // 297 mm gives 210 / 25.4 * 300 = 2480.3, so 2480, and 297 / 25.4 * 300 = 3507.9,
                // so 3507 pixels.
                double pageWidthInches = RhinoMath.UnitScale(currentUnit, UnitSystem.Inches) * pageWidth;
                double pageHeightInches = RhinoMath.UnitScale(currentUnit, UnitSystem.Inches) * pageHeight;

                // Match document aspect ratio exactly
                System.Drawing.Size sizePx = new System.Drawing.Size(
                    (int)(pageWidthInches * dpi),
                    (int)(pageHeightInches * dpi)
                );

                // Capture settings
                var capture = new ViewCaptureSettings(layout, sizePx, dpi);
                // Vector output is requested; the colour mode is the only capture setting that
                // differs between the two passes.
                capture.RasterMode = false;
                capture.OutputColor = blackAndWhite ? ViewCaptureSettings.ColorMode.BlackAndWhite : ViewCaptureSettings.ColorMode.PrintColor;

                pdfFile.AddPage(capture);

                // Ensure directory exists
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                pdfFile.Write(path);

                RhinoApp.WriteLine("Created PDF using FilePdf: " + path);
 
                // Success means the file exists and is non-empty; any exception is logged and
                // reported as false instead of propagating.
                return File.Exists(path) && new FileInfo(path).Length > 0;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("FilePdf error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Polls every 200 ms while letting Rhino process pending work, and returns true once the
        /// file shows the same non-zero length on three consecutive polls; a change in length
        /// restarts the count, and reaching the timeout returns false.
        /// </summary>
        private bool WaitForPdf(string path, int timeoutMs)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            long lastLen = -1; int stable = 0;
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (File.Exists(path))
                {
                    long len = 0; try { len = new FileInfo(path).Length; } catch { }
                    if (len > 0)
                    {
                        if (len == lastLen) { stable++; if (stable >= 2) return true; }
                        else { stable = 0; lastLen = len; }
                    }
                }
                System.Threading.Thread.Sleep(200);
                RhinoApp.Wait();
            }
            return false;
        }

        /// <summary>
        /// Errors while deleting are swallowed so cleanup cannot stop the command.
        /// </summary>
        private void TryDelete(string file) { try { if (File.Exists(file)) File.Delete(file); } catch { } }
    }
}
