/*
 * Runs the layout and print commands through TelraVikHost and checks the layouts, details and PDF
 * files they produce. Templates are found in the Resources folder beside the plug-in assembly, and
 * the tests compare the macros the commands echo against those paths. PlanView builds a box,
 * levels and the named view "floorPlan_Level 00". Each test instance writes its PDFs to its own
 * temporary folder, which Dispose removes, and reads them back with PdfSharp. Drawing turns a
 * page's content stream into a short list of operators, so the colour print's overlay structure
 * can be asserted.
 */
using System.Reflection;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Xunit;

namespace TelraVik.Tests
{
    /// <summary>
    /// The layout jobs (import a sheet template, add a detail) and printing a layout to PDF
    /// </summary>
    public sealed class LayoutAndPrintTests : IDisposable
    {
        /// <summary>
        /// This makes a 20 by 10 box of height 6 and two levels. It then saves a plan view of Level
        /// 00, cut at 1.2, as "floorPlan_Level 00".
        /// </summary>
        private static readonly string[] PlanView =
        {
            "_Box 0,0,0 20,10,0 6",
            "_telraVikCreatelevels 2 0 2.7 3 2.7 _Enter",
            "_telraVikCreatePlandAndSectionViews plan \"Level 00_SSL (0.00m)\" floorPlan 1.2 finite 3 _Enter",
        };

        /// <summary>
        /// The arguments are the named view, a scale of 1:50, and the page corners of the detail
        /// frame.
        /// </summary>
        private const string AddDetail = "_telraVikAddLayoutDetail \"floorPlan_Level 00\" 50 0.05,0.05 0.25,0.2";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own fresh folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "telravik-" + Guid.NewGuid().ToString("N"));

        private static string Templates => Path.Combine(Path.GetDirectoryName(typeof(TelraVikPlugin).Assembly.Location), "Resources");

        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void ImportLayoutTemplatePostsImportLayoutThatAddsTheActiveLayoutOnIdle()
        {
            using var host = new TelraVikHost();
            // Subscribed before the command, so on Idle it runs before the macro the command posts.
            int layoutsAtIdle = -1;
            // The handler is added before the command runs. The count of 0 therefore shows the
            // layout is added after the command returns, by the macro it posts for Idle.
            RhinoApp.Idle += (s, e) => layoutsAtIdle = host.Doc.Views.GetPageViews().Length;

            var output = host.Run("_telraVikImportLayoutTemplate A1");

            // A1 is imported as layout number 2 of the template.
            Assert.Contains($"Running: ! -ImportLayout \"{Templates}/LayoutTemplate_A1.3dm\" _2 _Enter", output);
            Assert.Equal(0, layoutsAtIdle);
            var layout = Assert.Single(host.Doc.Views.GetPageViews());
            Assert.Equal("LayoutTemplate_A1", layout.PageName);
            Assert.Same(layout, host.Doc.Views.ActiveView);
            Assert.Equal(0.42, layout.PageWidth, 6);
            Assert.Equal(0.297, layout.PageHeight, 6);

            // Cancelling at the page-size prompt adds no second layout.
            host.Run("_telraVikImportLayoutTemplate _Cancel");
            Assert.Single(host.Doc.Views.GetPageViews());
        }

        [Fact]
        public void EachPageSizeImportsItsOwnTemplateWithItsLayoutNumber()
        {
            using var host = new TelraVikHost();

            // A0, A2 and A3 carry layout numbers 1, 3 and 4, so each template holds its layout at
            // its own position.
            var output = host.Run("_telraVikImportLayoutTemplate A0", "_telraVikImportLayoutTemplate A2", "_telraVikImportLayoutTemplate A3");

            Assert.Contains($"\"{Templates}/LayoutTemplate_A0.3dm\" _1 _Enter", output);
            Assert.Contains($"\"{Templates}/LayoutTemplate_A2.3dm\" _3 _Enter", output);
            Assert.Contains($"\"{Templates}/LayoutTemplate_A3.3dm\" _4 _Enter", output);
            Assert.Equal(new[] { "LayoutTemplate_A0", "LayoutTemplate_A2", "LayoutTemplate_A3" },
                host.Doc.Views.GetPageViews().Select(p => p.PageName));
        }

        [Fact]
        public void AddLayoutDetailShowsTheNamedViewAtScaleInTechnical()
        {
            using var host = new TelraVikHost();
            host.Run(PlanView);
            var plan = host.Doc.Views.ActiveView.MainViewport;
            // A box far outside the named view, so that zooming the detail to the model is not the view.
            host.Run("_Box 100,100,0 100.4,100.4,3", "_telraVikImportLayoutTemplate A1");

            var output = host.Run(AddDetail);

            Assert.Contains("Created detail with named view 'floorPlan_Level 00' at scale 1:50", output);
            var layout = (RhinoPageView)host.Doc.Views.ActiveView;
            var detail = Assert.Single(layout.GetDetailViews());
            Assert.Equal("Detail", detail.Attributes.Name);
            var box = detail.Geometry.GetBoundingBox(true);
            Assert.Equal((0.05, 0.05, 0.25, 0.2), (box.Min.X, box.Min.Y, box.Max.X, box.Max.Y));
            Assert.Equal(plan.CameraLocation, detail.Viewport.CameraLocation);
            Assert.Equal(plan.CameraDirection, detail.Viewport.CameraDirection);
            Assert.Equal(plan.CameraUp, detail.Viewport.CameraUp);
            Assert.True(detail.Viewport.IsParallelProjection);
            // At 1:50, one page unit shows 50 model units.
            Assert.Equal(1.0 / 50, detail.DetailGeometry.PageToModelRatio, 9);
            Assert.Equal("Technical", detail.Viewport.DisplayMode.EnglishName);
            // After the command, no detail is left active and view drawing is enabled again.
            Assert.Null(layout.ActiveDetail);
            Assert.True(RhinoView.EnableDrawing);
        }

        [Fact]
        public void AddLayoutDetailFailsOnAModelViewAndCancelsAtScaleZero()
        {
            using var host = new TelraVikHost();
            host.Run(PlanView);

            // With only a model view active, RunScript returns false. The message is read from
            // host.Output because Run is not used here.
            Assert.False(RhinoApp.RunScript(AddDetail, true));
            Assert.Contains("Command can only be run when a layout is active", host.Output);

            host.Run("_telraVikImportLayoutTemplate A1");
            // A scale of 0 ends the command before it asks for the rectangle.
            var output = host.Run("_telraVikAddLayoutDetail \"floorPlan_Level 00\" 0 0.05,0.05 0.25,0.2");

            Assert.DoesNotContain("First corner of rectangle", output);
            Assert.Empty(host.Doc.Objects.OfType<DetailViewObject>());
        }

        [Fact]
        public void AddLayoutDetailWithAMissingNamedViewAddsNothing()
        {
            using var host = new TelraVikHost();
            host.Run(PlanView);
            host.Run("_telraVikImportLayoutTemplate A1");

            // The named view is checked before the scale prompt, so a missing one ends the command
            // earlier.
            Assert.False(RhinoApp.RunScript("_telraVikAddLayoutDetail \"section_A\" 50 0.05,0.05 0.25,0.2", true));

            Assert.DoesNotContain("Enter scale", host.Output);
            Assert.Empty(host.Doc.Objects.OfType<DetailViewObject>());
        }

        [Fact]
        public void PrintBlackWhiteWritesOnePageOfTheLayoutsSize()
        {
            using var host = new TelraVikHost();
            // Pages in millimetres, the model in metres.
            host.Doc.PageUnitSystem = UnitSystem.Millimeters;
            host.Run(PlanView);
            host.Run("_telraVikImportLayoutTemplate A1", AddDetail);

            // The file name has no extension, so ".pdf" is added to it.
            host.Run($"_telraVikPrint LayoutTemplate_A1 BlackWhite {_dir}/out/sheet");

            Assert.Equal(new[] { "sheet.pdf" }, Directory.GetFiles(Path.Combine(_dir, "out")).Select(Path.GetFileName));
            using var pdf = PdfReader.Open(Path.Combine(_dir, "out", "sheet.pdf"), PdfDocumentOpenMode.Import);
            Assert.Equal(1, pdf.PageCount);
            // 0.42 m / 0.0254 × 72 gives about 1190.55 points, and 0.297 m gives about 841.89,
            // each checked to within one point.
            Assert.Equal(0.42 / 0.0254 * 72, pdf.Pages[0].Width.Point, 1.0);
            Assert.Equal(0.297 / 0.0254 * 72, pdf.Pages[0].Height.Point, 1.0);
        }

        [Fact]
        public void PrintColourLeavesOnlyTheOverlayOfTheTwoPrints()
        {
            using var host = new TelraVikHost();
            host.Run(PlanView);
            host.Run("_telraVikImportLayoutTemplate A1", AddDetail);
            var layout = host.Doc.Views.GetPageViews().Single();

            var output = host.Run($"_telraVikPrint LayoutTemplate_A1 Colour {_dir}/out/sheet");

            // The colour print first writes a "_shaded" PDF. Only the "_colour" overlay is left in
            // the folder.
            Assert.Contains($"Created PDF using FilePdf: {_dir}/out/sheet_shaded.pdf", output);
            Assert.Equal(new[] { "sheet_colour.pdf" }, Directory.GetFiles(Path.Combine(_dir, "out")).Select(Path.GetFileName));
            using var pdf = PdfReader.Open(Path.Combine(_dir, "out", "sheet_colour.pdf"), PdfDocumentOpenMode.Import);
            var page = Assert.Single(pdf.Pages.Cast<PdfPage>());
            Assert.Equal(0.42 / 0.0254 * 72, page.Width.Point, 1.0);
            // Two form XObjects are drawn, with a graphics state using the Overlay blend mode set
            // between them.
            Assert.Equal(new[] { "Do /Form", "gs /Overlay", "Do /Form" }, Drawing(page));
            // The temporary layout is closed with its copy of the detail.
            Assert.Equal(new[] { layout }, host.Doc.Views.GetPageViews());
            Assert.Same(layout, host.Doc.Views.ActiveView);
            Assert.Single(host.Doc.Objects.OfType<DetailViewObject>());
        }

        [Fact]
        public void PrintCancelsAtTheLayoutDialogAndFailsInColourWithoutDetails()
        {
            using var host = new TelraVikHost();
            host.Run("_telraVikImportLayoutTemplate A1");

            // Cancelling at the layout choice ends the command before the output folder is
            // created.
            Assert.False(RhinoApp.RunScript($"_telraVikPrint _Cancel Colour {_dir}/sheet", true));
            Assert.False(Directory.Exists(_dir));

            Assert.False(RhinoApp.RunScript($"_telraVikPrint LayoutTemplate_A1 Colour {_dir}/sheet", true));
            // The colour print fails when the layout has no details, but sheet.pdf is still in the
            // folder.
            Assert.Equal(new[] { "sheet.pdf" }, Directory.GetFiles(_dir).Select(Path.GetFileName));
            Assert.Equal(new[] { "LayoutTemplate_A1" }, host.Doc.Views.GetPageViews().Select(p => p.PageName));
        }

        [Fact]
        public void PrintKeepsAFileNameThatEndsInPdf()
        {
            using var host = new TelraVikHost();
            host.Run("_telraVikImportLayoutTemplate A1");

            host.Run($"_telraVikPrint LayoutTemplate_A1 BlackWhite {_dir}/sheet.PDF");

            // The extension is matched without regard to case and left as typed, so no second
            // ".pdf" is added.
            Assert.Equal(new[] { "sheet.PDF" }, Directory.GetFiles(_dir).Select(Path.GetFileName));
        }

        [Fact]
        public void PdfOverlayRefusesAMissingInputBeforeWritingAnything()
        {
            using var host = new TelraVikHost();
            host.Run("_telraVikImportLayoutTemplate A1");
            host.Run($"_telraVikPrint LayoutTemplate_A1 BlackWhite {_dir}/sheet");
            string sheet = Path.Combine(_dir, "sheet.pdf");
            string output = Path.Combine(_dir, "colour.pdf");
            File.WriteAllText(output, "earlier");
            // The helper is non-public, so it is reached by reflection. Any exception it throws
            // comes back wrapped in TargetInvocationException.
            var overlay = typeof(TelraVikPlugin).Assembly.GetType("TelraVik.Services.PdfOverlayHelper")
                .GetMethod("Overlay", BindingFlags.Static | BindingFlags.NonPublic);

            var first = Assert.Throws<TargetInvocationException>(() => overlay.Invoke(null, new object[] { Path.Combine(_dir, "none.pdf"), sheet, output, true }));
            var second = Assert.Throws<TargetInvocationException>(() => overlay.Invoke(null, new object[] { sheet, Path.Combine(_dir, "none.pdf"), output, true }));

            Assert.IsType<FileNotFoundException>(first.InnerException);
            Assert.IsType<FileNotFoundException>(second.InnerException);
            // The existing output file is unchanged whichever input is missing.
            Assert.Equal("earlier", File.ReadAllText(output));
        }

        /// <summary>
        /// The page's drawing operators in order: each XObject drawn with its subtype, each graphics state
        /// set with its blend mode (states without one left out)
        /// </summary>
        private static IEnumerable<string> Drawing(PdfPage page)
        {
            // Names in the content stream refer to entries under the page's /Resources dictionary.
            var resources = page.Elements.GetDictionary("/Resources");
            foreach (var op in ContentReader.ReadContent(page).OfType<COperator>())
            {
                // Both Do and gs take a single name operand, the key of the XObject or graphics
                // state.
                string name = op.Operands.OfType<CName>().FirstOrDefault()?.Name;
                if (op.OpCode.Name == "Do")
                {
                    yield return "Do " + resources.Elements.GetDictionary("/XObject").Elements.GetDictionary(name).Elements.GetName("/Subtype");
                }
                else if (op.OpCode.Name == "gs")
                {
                    string blend = resources.Elements.GetDictionary("/ExtGState").Elements.GetDictionary(name).Elements.GetName("/BM");
                    // A graphics state without /BM gives an empty name, so it is skipped.
                    if (blend != "")
                    {
                        yield return "gs " + blend;
                    }
                }
            }
        }
    }
}
