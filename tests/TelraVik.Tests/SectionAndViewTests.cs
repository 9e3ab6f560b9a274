/*
 * Tests the section and view commands by running command macros in a fresh TelraVikHost and then
 * inspecting what they leave in the document: objects, layers, TelraVik user strings, groups,
 * named views and the active viewport. WithLevels draws a box and creates levels before the macros
 * under test, so every plan or section macro can rely on "Level 00" existing. The helpers look
 * objects up by their unique name, read user strings under the "TelraVik:" prefix and compare
 * points within 1e-6. Macros run in the order given, and later assertions depend on what earlier
 * macros left behind.
 */
using System.Drawing;
using Eto.Forms;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using TelraVik.Services;
using Xunit;

namespace TelraVik.Tests
{
    /// <summary>
    /// The sections and views jobs: telraVikPlaceSections, telraVikCreatePlandAndSectionViews,
    /// telraVikAdjustViewBoundary, telraVikSyncClippingPlanes, telraVikResetDisplay
    /// </summary>
    public class SectionAndViewTests
    {
        /// <summary>
        /// The line runs along +Y from (10,-2) to (10,12), so its midpoint (10,5,0) is the clipping
        /// plane origin the first test expects.
        /// </summary>
        private const string SectionA = "_telraVikPlaceSections _Enter A 10,-2 10,12 OK finite 5";
        /// <summary>
        /// Cut height 1.2 and finite view depth 3; the first plan test expects the plane's depth to
        /// be 1.2 + 3 = 4.2.
        /// </summary>
        private const string FloorPlan = "_telraVikCreatePlandAndSectionViews plan \"Level 00_SSL (0.00m)\" floorPlan 1.2 finite 3 _Enter";
        /// <summary>
        /// The level name, level type and view type joined by underscores, as the asserts on this
        /// plane read it.
        /// </summary>
        private const string Plan = "Level 00_SSL_FloorPlan_ClippingPlane";
        private const string Sync = "_telraVikSyncClippingPlanes";

        /// <summary>
        /// The box spans 20 x 10 x 6 from the origin; the level lines added next are what the plan
        /// tests later find as "Level 00_SSL" and "Level 00_Ceiling".
        /// </summary>
        private static TelraVikHost WithLevels(params string[] macros)
        {
            var host = new TelraVikHost();
            host.Run("_Box 0,0,0 20,10,0 6", "_telraVikCreatelevels 2 0 2.7 3 2.7 _Enter");
            host.Run(macros);
            return host;
        }

        /// <summary>
        /// Single throws on zero or several matches, so each lookup also checks that the name is
        /// unique.
        /// </summary>
        private static RhinoObject Named(TelraVikHost host, string name) => host.Doc.Objects.Single(o => o.Name == name);

        /// <summary>
        /// The cast throws if the named object is not a clipping plane.
        /// </summary>
        private static ClippingPlaneSurface Clip(TelraVikHost host, string name) => ((ClippingPlaneObject)Named(host, name)).ClippingPlaneGeometry;

        /// <summary>
        /// Returns -1 when the path is missing, so an equality check against a real LayerIndex then
        /// fails.
        /// </summary>
        private static int Layer(TelraVikHost host, string path) => host.Doc.Layers.FindByFullPath("telraVik::" + path, -1);

        /// <summary>
        /// Values come back in the order of the keys, which lets asserts compare them as one array.
        /// </summary>
        private static string[] Strings(TelraVikHost host, string name, params string[] keys) =>
            keys.Select(k => Named(host, name).Attributes.GetUserString("TelraVik:" + k)).ToArray();

        private static RhinoViewport Viewport(TelraVikHost host) => host.Doc.Views.ActiveView.ActiveViewport;

        /// <summary>The names of the clipping planes that clip the active viewport</summary>
        private static string[] Clipping(TelraVikHost host) => host.Doc.Objects.OfType<ClippingPlaneObject>()
            .Where(c => c.ClippingPlaneGeometry.ViewportIds().Contains(Viewport(host).Id)).Select(c => c.Name).ToArray();

        /// <summary>
        /// Yields Point3d.Unset when the document has no objects.
        /// </summary>
        private static Point3d ExtentsCenter(TelraVikHost host) => RhinoObject.GetTightBoundingBox(host.Doc.Objects, out var box) ? box.Center : Point3d.Unset;

        /// <summary>
        /// The `?.` skips null entries in the group table, and Single requires exactly one group
        /// with the name; the member names keep the order GroupMembers returns.
        /// </summary>
        private static IEnumerable<string> Members(TelraVikHost host, string group) => host.Doc.Groups.GroupMembers(
            Enumerable.Range(0, host.Doc.Groups.Count).Single(i => host.Doc.Groups[i]?.Name == group)).Select(o => o.Name);

        /// <summary>
        /// Distance tolerance 1e-6 absorbs floating error from the plane and camera math.
        /// </summary>
        private static void Near(Point3d expected, Point3d actual) => Assert.InRange(expected.DistanceTo(actual), 0, 1e-6);

        /// <summary>
        /// A vector is compared as the point it reaches from the origin.
        /// </summary>
        private static void Near(double x, double y, double z, Vector3d actual) => Near(new Point3d(x, y, z), Point3d.Origin + actual);

        /// <summary>
        /// The point at the middle of the curve's domain; the arrow tests treat it as the arrow's
        /// tip.
        /// </summary>
        private static Point3d Tip(RhinoObject arrow) => arrow.Geometry is Curve c ? c.PointAt(c.Domain.ParameterAt(0.5)) : Point3d.Unset;

        [Fact]
        public void PlaceSectionsAddsLineClippingPlaneArrowsTextsViewAndGroup()
        {
            using var host = WithLevels(SectionA);

            Assert.Equal(Color.Blue.ToArgb(), host.Doc.Layers[Layer(host, "sections::A")].Color.ToArgb());
            Assert.Equal(Color.Red.ToArgb(), host.Doc.Layers[Layer(host, "sections::A::clipping")].Color.ToArgb());
            // The section line sits on the section's own layer, not on its clipping sublayer.
            Assert.Equal(Layer(host, "sections::A"), Named(host, "SectionLine_A").Attributes.LayerIndex);
            Assert.Equal(new[] { "A" }, Strings(host, "SectionLine_A", "SectionName"));

            // Through the midpoint, normal = (0,1,0) × Z, depth 5, clipping the active viewport.
            var clip = Clip(host, "SectionClipping_A");
            Near(new Point3d(10, 5, 0), clip.Plane.Origin);
            Near(1, 0, 0, clip.Plane.Normal);
            Assert.Equal((true, 5.0), (clip.PlaneDepthEnabled, clip.PlaneDepth));
            Assert.Equal(new[] { "SectionClipping_A" }, Clipping(host));
            // The depth is stored with six decimals and the flags as "False"/"True".
            Assert.Equal(new[] { "A", "5.000000", "False", "False" },
                Strings(host, "SectionClipping_A", "SectionName", "SectionDepth", "SectionInfinite", "SectionFlipped"));

            // The arrow read from the JSON, centred on each end, its tip on the side the plane faces.
            var ends = new[] { new Point3d(10, -2, 0), new Point3d(10, 12, 0) };
            // Where rather than Named, because both arrows share one name.
            var arrows = host.Doc.Objects.Where(o => o.Name == "SectionArrow_A").ToArray();
            Assert.Equal(2, arrows.Length);
            // Zip pairs the arrows in document order with the start end first.
            foreach (var (arrow, end) in arrows.Zip(ends))
            {
                var curve = (Curve)arrow.Geometry;
                // The chord midpoint of each arrow curve lands on the section end it marks.
                Near(end, curve.PointAtStart + (curve.PointAtEnd - curve.PointAtStart) * 0.5);
                // The tip lies sqrt(0.125) ≈ 0.354 along +X, the side the normal (1,0,0) points
                // to.
                Near(end + new Vector3d(Math.Sqrt(0.125), 0, 0), Tip(arrow));
            }
            var texts = host.Doc.Objects.OfType<TextObject>().Select(o => o.TextGeometry).ToArray();
            Assert.Equal(new[] { "A", "A" }, texts.Select(t => t.PlainText));
            // Exact equality: each text origin is the end point itself.
            Assert.Equal(ends, texts.Select(t => t.Plane.Origin));

            Assert.True(host.Doc.NamedViews.FindByName("section_A") >= 0);
            // The group lists the line and the plane first, then one arrow and text pair for each
            // end.
            Assert.Equal(new[] { "SectionLine_A", "SectionClipping_A", "SectionArrow_A", "SectionText_A", "SectionArrow_A", "SectionText_A" }, Members(host, "Section_A"));
            Assert.True(Viewport(host).IsPerspectiveProjection);
        }

        [Fact]
        public void FlipReversesNormalAndArrowsAndInfiniteDepthLeavesDepthOff()
        {
            // Flip is given before OK, and "infinite" replaces the finite depth.
            using var host = WithLevels("_telraVikPlaceSections _Enter A 10,-2 10,12 Flip OK infinite");

            Near(-1, 0, 0, Clip(host, "SectionClipping_A").Plane.Normal);
            Assert.False(Clip(host, "SectionClipping_A").PlaneDepthEnabled);
            // With the normal reversed, the first arrow's tip moves to the -X side of (10,-2).
            Near(new Point3d(10 - Math.Sqrt(0.125), -2, 0), Tip(host.Doc.Objects.First(o => o.Name == "SectionArrow_A")));
            Assert.Equal(new[] { "True", "True" }, Strings(host, "SectionClipping_A", "SectionInfinite", "SectionFlipped"));
        }

        [Fact]
        public void EnterGivesNumberedNamesAndAnExistingNameFails()
        {
            // An empty name yields numbered names; the second section is offset by one unit, so
            // the two lines do not coincide.
            using var host = WithLevels("_telraVikPlaceSections _Enter _Enter 0,0 5,5 OK finite 2", "_telraVikPlaceSections _Enter _Enter 0,1 5,6 OK finite 2");
            Assert.Equal(new[] { "Section 01" }, Strings(host, "SectionLine_Section 01", "SectionName"));
            Assert.Equal(new[] { "Section 02" }, Strings(host, "SectionLine_Section 02", "SectionName"));

            // The count taken here shows that the failed command adds nothing.
            int count = host.Doc.Objects.Count();
            Assert.Contains("Section 'section 01' already exists. Please choose a different name.",
                host.Run("_telraVikPlaceSections _Enter \"section 01\" 0,2 5,7 OK finite 2"));
            Assert.Equal(count, host.Doc.Objects.Count());
        }

        [Fact]
        public void ASectionDeletedWithItsLayersKeptIsPlacedAgainOnThem()
        {
            using var host = WithLevels(SectionA);
            // The layer count is kept to show that placing the section again reuses the existing
            // layers.
            int layers = host.Doc.Layers.Count;
            // Removes every object whose name ends in "_A", that is the line, plane, arrows and
            // texts, while the sections::A layers stay; unnamed objects fail the `== true` test.
            foreach (var obj in host.Doc.Objects.Where(o => o.Name?.EndsWith("_A") == true))
            {
                host.Doc.Objects.Delete(obj.Id, true);
            }

            // Placing "A" again succeeds at x=5 even though its layers remain.
            Assert.Contains("Created section 'A'", host.Run("_telraVikPlaceSections _Enter A 5,-2 5,12 OK finite 5"));
            Assert.Equal(layers, host.Doc.Layers.Count);
            Assert.Equal(Layer(host, "sections::A::clipping"), Named(host, "SectionClipping_A").Attributes.LayerIndex);
        }

        [Fact]
        public void PlanAndRcpViewsMakeTheirClippingPlanesViewsAndNamedViews()
        {
            using var host = WithLevels(SectionA);
            // Taken before the plan macro runs, so the camera target is compared with the extents
            // of the box, levels and section.
            var center = ExtentsCenter(host);
            host.Run(FloorPlan);

            var clip = Clip(host, Plan);
            // Origin at the 1.2 cut height; depth 4.2 = 1.2 + 3, rounded to nine places to absorb
            // float error.
            Assert.Equal((1.2, true, 4.2), (clip.Plane.Origin.Z, clip.PlaneDepthEnabled, Math.Round(clip.PlaneDepth, 9)));
            Near(0, 0, -1, clip.Plane.Normal);
            Assert.Equal(Layer(host, "levels::Level 00::floor::clipping"), Named(host, Plan).Attributes.LayerIndex);
            Assert.Equal(new[] { "Level 00", "SSL", "FloorPlan", "floorPlan_Level 00", "1.200000", "3.000000" },
                Strings(host, Plan, "LevelName", "LevelType", "ViewType", "NamedView", "CutDistance", "ViewDepth"));
            // The plan's plane joins the group of the level line it was cut from.
            Assert.Contains(Plan, Members(host, "Level 00_SSL"));

            Assert.True(Viewport(host).IsParallelProjection);
            Near(0, 0, -1, Viewport(host).CameraDirection);
            // The top view is centred on the extents measured before the plane was added.
            Near(center, Viewport(host).CameraTarget);
            Assert.Equal(new[] { Plan }, Clipping(host));
            Assert.True(host.Doc.NamedViews.FindByName("floorPlan_Level 00") >= 0);

            // RCP: below the ceiling, facing up, seen from below.
            host.Run("_telraVikCreatePlandAndSectionViews plan \"Level 00_Ceiling (2.70m)\" rcp 0.3 infinite _Enter");
            clip = Clip(host, "Level 00_Ceiling_RCP_ClippingPlane");
            Assert.Equal((2.4, false), (Math.Round(clip.Plane.Origin.Z, 9), clip.PlaneDepthEnabled));
            Near(0, 0, 1, clip.Plane.Normal);
            Near(0, 0, 1, Viewport(host).CameraDirection);
            // Only the RCP plane still clips, so the floor plan plane no longer clips the
            // viewport.
            Assert.Equal(new[] { "Level 00_Ceiling_RCP_ClippingPlane" }, Clipping(host));

            // The planes carry the level's keys, yet its lines are still found as its lines.
            var level = TelraVikLevelDiscovery.FindAllLevels(host.Doc).Single(l => l.Name == "Level 00");
            // FindAllLevels still maps the level to its floor and ceiling lines despite the planes
            // that carry LevelName and LevelType keys.
            Assert.Equal((Named(host, "Level 00_SSL").Id, Named(host, "Level 00_Ceiling").Id), (level.FloorLineId, level.CeilingLineId));
        }

        [Fact]
        public void SectionViewLooksAlongThePlaneNormalClippedByTheSectionOnly()
        {
            using var host = WithLevels(SectionA, FloorPlan);
            Assert.Contains("Created section view 'A'", host.Run("_telraVikCreatePlandAndSectionViews section A _Enter"));

            Assert.True(Viewport(host).IsParallelProjection);
            // The camera looks along the section normal (1,0,0).
            Near(1, 0, 0, Viewport(host).CameraDirection);
            // The floor plan's plane stops clipping once the section view is active.
            Assert.Equal(new[] { "SectionClipping_A" }, Clipping(host));
            // "section_A" already exists from placement; restoring "section_A_02" after a reset
            // brings back the section view's camera direction.
            host.Run("_telraVikResetDisplay", "_-NamedView _Restore section_A_02 _Enter");
            Near(1, 0, 0, Viewport(host).CameraDirection);
        }

        [Fact]
        public void PlanViewWithoutLevelsFails()
        {
            using var host = new TelraVikHost();
            host.Run("_Box 0,0,0 20,10,0 6");

            Assert.Contains("No valid TelraVik levels found. Please run telraVikCreatelevels first.", host.Run(FloorPlan));
            // The failing command adds no clipping plane.
            Assert.Empty(host.Doc.Objects.OfType<ClippingPlaneObject>());
        }

        [Fact]
        public void AdjustViewBoundaryRefusesAViewWithoutLevelAndMovesThePlaneForGood()
        {
            using var host = WithLevels(SectionA, FloorPlan, "_telraVikResetDisplay");
            // A section named view is refused, and the plan's plane stays at 1.2.
            Assert.Contains("Selected view is not a TelraVik view", host.Run("_telraVikAdjustViewBoundary section_A 1.5 No 4"));
            Assert.Equal(1.2, Clip(host, Plan).Plane.Origin.Z, 9);

            Assert.Contains("View depth adjusted for 'floorPlan_Level 00'", host.Run("_telraVikAdjustViewBoundary \"floorPlan_Level 00\" 1.5 No 4"));

            Near(0, 0, -1, Viewport(host).CameraDirection);
            // The depth follows the same rule as before: 1.5 + 4 = 5.5.
            Assert.Equal((1.5, 5.5), (Math.Round(Clip(host, Plan).Plane.Origin.Z, 9), Math.Round(Clip(host, Plan).PlaneDepth, 9)));
            Assert.Equal(new[] { "1.500000", "4.000000" }, Strings(host, Plan, "CutDistance", "ViewDepth"));
            // Sync treats the plane at the adjusted 1.5 as correct and does not move it back to
            // the 1.2 offset it was created with.
            Assert.Contains("Level 'Level 00 (SSL)' is already correctly positioned", host.Run(Sync));
            Assert.Equal(1.5, Clip(host, Plan).Plane.Origin.Z, 9);

            // Reopened, the dialog shows the values it was left with.
            var shown = new List<string>();
            // For the depth dialog, the hook records its labels and stepper values and returns
            // without clicking; any other dialog gets "floorPlan_Level 00" chosen and its default
            // button pressed.
            Host.DialogHook = dialog =>
            {
                if (dialog is ViewDepthAdjustDialog)
                {
                    shown.AddRange(dialog.Children.OfType<Label>().Select(l => l.Text));
                    shown.AddRange(dialog.Children.OfType<NumericStepper>().Select(s => s.Value.ToString("F2")));
                    return;
                }
                dialog.Children.OfType<DropDown>().Single().SelectedValue = "floorPlan_Level 00";
                dialog.DefaultButton.PerformClick();
            };
            host.Run("_telraVikAdjustViewBoundary");
            Assert.Contains("Current: Cut 1.50, View 4.00", shown);
            // The last two steppers are prefilled with the stored cut and view depth.
            Assert.Equal(new[] { "1.50", "4.00" }, shown.TakeLast(2));
        }

        [Fact]
        public void SyncMovesPlanesAfterTheirLinesAndLeavesPlanesInPlace()
        {
            using var host = WithLevels(SectionA, FloorPlan);
            var untouched = host.Run(Sync);
            Assert.Contains("Section 'A' is already correctly positioned", untouched);
            Assert.Contains("Level 'Level 00 (SSL)' is already correctly positioned", untouched);

            var output = host.Run("_Move \"Level 00_SSL\" _Enter 0,0,0 0,0,0.5", "_Move SectionLine_A _Enter 0,0,0 2,0,0", Sync);
            Assert.Contains("Adjusted level 'Level 00 (SSL)' - moved 0.500 units", output);
            Assert.Contains("Adjusted section 'A' - moved 2.000 units", output);
            // 1.2 + 0.5 = 1.7: the plane keeps its cut distance above the moved line.
            Assert.Equal(1.7, Clip(host, Plan).Plane.Origin.Z, 9);
            // (10,5,0) + (2,0,0) = (12,5,0), with the normal unchanged.
            Near(new Point3d(12, 5, 0), Clip(host, "SectionClipping_A").Plane.Origin);
            Near(1, 0, 0, Clip(host, "SectionClipping_A").Plane.Normal);
        }

        [Fact]
        public void ResetDisplayTurnsToPerspectiveAndDropsEveryClippingPlane()
        {
            using var host = WithLevels(FloorPlan, SectionA);
            // A non-default display mode shows that the reset keeps it.
            Viewport(host).DisplayMode = DisplayModeDescription.FindByName("Technical");
            // Two planes are deactivated: the floor plan's and the section's.
            Assert.Contains("Deactivated 2 clipping plane(s)", host.Run("_telraVikResetDisplay"));

            var viewport = Viewport(host);
            Assert.True(viewport.IsPerspectiveProjection);
            // A unit direction: (4 + 4 + 1) / 9 = 1.
            Near(-2 / 3.0, 2 / 3.0, -1 / 3.0, viewport.CameraDirection);
            Near(ExtentsCenter(host), viewport.CameraTarget);
            // The viewport takes the name "Perspective" but keeps the Technical display mode.
            Assert.Equal(("Perspective", "Technical"), (viewport.Name, viewport.DisplayMode.EnglishName));
            Assert.Empty(Clipping(host));
        }
    }
}
