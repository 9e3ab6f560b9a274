/*
 * Runs the level commands through TelraVikHost and checks the lines, dot labels, layers, linetype,
 * groups and "TelraVikLevels" document string they create. Named finds an object by its unique
 * name, and LineOf and DotOf read its geometry. The point checks allow 1e-9 so values computed in
 * floating point still match. Two tests call TelraVikLevelDiscovery and MetadataService directly
 * to check how stored heights parse under another culture.
 */
using System.Globalization;
using Rhino.DocObjects;
using Rhino.Geometry;
using TelraVik.Services;
using Xunit;

namespace TelraVik.Tests
{
    /// <summary>
    /// The levels jobs: telraVikCreatelevels and telraVikUpdateLevelLabels, and the branches they rest on
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// The box spans 0 to 20 in X, 0 to 10 in Y, and 0 to 6 in Z.
        /// </summary>
        private const string Box = "_Box 0,0,0 20,10,0 6";
        /// <summary>
        /// This gives two levels: floors at 0 and 3, each with a 2.7 ceiling height. The ceilings
        /// therefore sit at 2.7 and 5.7.
        /// </summary>
        private const string TwoLevels = "_telraVikCreatelevels 2 0 2.7 3 2.7 _Enter";

        private static RhinoObject Named(TelraVikHost host, string name) =>
            host.Doc.Objects.Single(o => o.Name == name);

        private static Line LineOf(TelraVikHost host, string name) => ((LineCurve)Named(host, name).Geometry).Line;

        private static TextDot DotOf(TelraVikHost host, string name) => (TextDot)Named(host, name).Geometry;

        private static void AssertPoint(Point3d expected, Point3d actual)
        {
            Assert.True(expected.DistanceTo(actual) < 1e-9, $"expected {expected.X},{expected.Y},{expected.Z} but was {actual.X},{actual.Y},{actual.Z}");
        }

        private static void AssertLine(Point3d from, Point3d to, Line actual)
        {
            AssertPoint(from, actual.From);
            AssertPoint(to, actual.To);
        }

        private static string[] GroupMemberNames(TelraVikHost host, string groupName)
        {
            // Single fails unless exactly one group has the name. The ?. operator skips null group
            // slots.
            var index = Enumerable.Range(0, host.Doc.Groups.Count).Single(i => host.Doc.Groups[i]?.Name == groupName);
            return host.Doc.Groups.GroupMembers(index).Select(o => o.Name).ToArray();
        }

        [Fact]
        public void CreateLevelsAddsLinesLabelsLayersGroupsAndTheDocumentString()
        {
            using var host = new TelraVikHost();
            host.Run(Box, TwoLevels);
            var doc = host.Doc;

            Assert.True(doc.Layers.FindByFullPath("telraVik::levels::labels", -1) >= 0);
            foreach (var level in new[] { "Level 00", "Level 01" })
            {
                foreach (var part in new[] { "floor", "ceiling" })
                {
                    var path = $"telraVik::levels::{level}::{part}";
                    Assert.True(doc.Layers[doc.Layers.FindByFullPath(path, -1)].IsVisible);
                    Assert.False(doc.Layers[doc.Layers.FindByFullPath(path + "::clipping", -1)].IsVisible);
                }
            }

            var linetype = doc.Linetypes.FindName("Levels");
            Assert.True(linetype.AlwaysModelDistances);
            // Dashes are returned as positive lengths and gaps as negative: a 200 dash, a 50 gap,
            // a 100 dash, then a 50 gap.
            var segments = Enumerable.Range(0, linetype.SegmentCount).Select(i =>
            {
                linetype.GetSegment(i, out double length, out bool solid);
                return solid ? length : -length;
            });
            Assert.Equal(new double[] { 200, -50, 100, -50 }, segments);

            var expected = new[] { ("Level 00", "SSL", 0.0), ("Level 00", "Ceiling", 2.7), ("Level 01", "SSL", 3.0), ("Level 01", "Ceiling", 5.7) };
            foreach (var (level, type, z) in expected)
            {
                var name = $"{level}_{type}";
                var line = Named(host, name);
                // Each line runs along the box's X extent, at its minimum Y of 0, at the level's
                // height.
                AssertLine(new Point3d(0, 0, z), new Point3d(20, 0, z), ((LineCurve)line.Geometry).Line);
                Assert.Equal($"telraVik::levels::{level}::{(type == "SSL" ? "floor" : "ceiling")}", doc.Layers[line.Attributes.LayerIndex].FullPath);
                Assert.Equal(linetype.Index, line.Attributes.LinetypeIndex);
                Assert.Equal(level, line.Attributes.GetUserString("TelraVik:LevelName"));
                Assert.Equal(type, line.Attributes.GetUserString("TelraVik:LevelType"));
                // Heights are stored with six decimals, so 2.7 becomes "2.700000".
                Assert.Equal(z.ToString("F6"), line.Attributes.GetUserString("TelraVik:LevelHeight"));

                var label = Named(host, name + "_Label");
                Assert.Equal($"{name}: {z:F2}m", ((TextDot)label.Geometry).Text);
                // Each label sits 0.5 left of its line's start, at the same height.
                AssertPoint(new Point3d(-0.5, 0, z), ((TextDot)label.Geometry).Point);
                Assert.Equal("telraVik::levels::labels", doc.Layers[label.Attributes.LayerIndex].FullPath);

                Assert.Equal(new[] { name, name + "_Label" }, GroupMemberNames(host, name));
            }

            // Each entry is name, floor and relative ceiling height, separated by colons, and
            // entries are joined by ";". Level 01 is stored with 2.7, not 5.7.
            Assert.Equal("Level 00:0:2.7;Level 01:3:2.7", doc.Strings.GetValue("TelraVikLevels"));
        }

        [Fact]
        public void StoredHeightsReadTheSameUnderACommaLocaleAndAMalformedEntryIsSkipped()
        {
            using var host = new TelraVikHost();
            host.Run(Box, TwoLevels);
            // A malformed entry is put in front of the two good ones.
            host.Doc.Strings.SetString("TelraVikLevels", "Bad:x:2.7;" + host.Doc.Strings.GetValue("TelraVikLevels"));

            // The de-DE culture uses a decimal comma, so these reads would get different numbers
            // if they followed the current culture. The culture is set back before the assertions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var levels = TelraVikLevelDiscovery.FindAllLevels(host.Doc);
            double height = MetadataService.GetLevelLineMetadata(Named(host, "Level 01_Ceiling")).Height;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal(new[] { "Level 00 0 2.7", "Level 01 3 2.7" }, levels.Select(l => $"{l.Name} {l.LevelHeight} {l.CeilingHeight}"));
            Assert.Equal(5.7, height, 9);
        }

        [Fact]
        public void UpdateLevelLabelsPutsAMovedLevelsLabelAndHeightOnItsLine()
        {
            using var host = new TelraVikHost();
            host.Run(Box, TwoLevels);
            var labelId = Named(host, "Level 01_SSL_Label").Id;

            // The Level 01 floor line moves up by 0.2, from z 3 to 3.2.
            var output = host.Run("_Move \"Level 01_SSL\" _Enter 0,0,3 0,0,3.2", "_telraVikUpdateLevelLabels");

            var label = Named(host, "Level 01_SSL_Label");
            // The same label object is updated, not replaced.
            Assert.Equal(labelId, label.Id);
            Assert.Equal("telraVik::levels::labels", host.Doc.Layers[label.Attributes.LayerIndex].FullPath);
            Assert.Equal("Level 01_SSL: 3.20m", DotOf(host, "Level 01_SSL_Label").Text);
            AssertPoint(new Point3d(-0.5, 0, 3.2), DotOf(host, "Level 01_SSL_Label").Point);
            Assert.Equal("3.200000", Named(host, "Level 01_SSL").Attributes.GetUserString("TelraVik:LevelHeight"));

            Assert.Contains("Updated label 'Level 01 (SSL)' - text/position corrected and metadata synced", output);
            Assert.Contains("Label 'Level 00 (SSL)' is already correctly positioned", output);
            Assert.Contains("Label 'Level 01 (Ceiling)' is already correctly positioned", output);
            Assert.Contains("Level label update complete: 4 processed, 1 adjusted", output);
            // The Level 01 ceiling line was not moved, so its label stays at 5.7.
            AssertPoint(new Point3d(-0.5, 0, 5.7), DotOf(host, "Level 01_Ceiling_Label").Point);
        }

        [Fact]
        public void LinesSpanTheSelectionElseTheDocumentElseZeroLengthAtTheOrigin()
        {
            using (var host = new TelraVikHost())
            {
                // Preselected box: its X extent, starting at its own min X and Y.
                host.Run("_Box 30,0,0 40,4,1", "_Box 2,3,0 12,8,5", "_SelLast", "_telraVikCreatelevels 1 0 2.7");
                AssertLine(new Point3d(2, 3, 0), new Point3d(12, 3, 0), LineOf(host, "Level 00_SSL"));
            }
            using (var host = new TelraVikHost())
            {
                // Enter: the bounds of the whole document.
                host.Run("_Box 30,0,0 40,4,1", "_Box 2,3,0 12,8,5", "_SelNone", "_telraVikCreatelevels 1 0 2.7 _Enter");
                AssertLine(new Point3d(2, 0, 2.7), new Point3d(40, 0, 2.7), LineOf(host, "Level 00_Ceiling"));
            }
            using (var host = new TelraVikHost())
            {
                // An empty document has no bounds.
                host.Run("_telraVikCreatelevels 1 0 2.7 _Enter");
                // With nothing to measure, the line has zero length at the origin, and its label
                // still sits 0.5 to the left.
                AssertLine(new Point3d(0, 0, 0), new Point3d(0, 0, 0), LineOf(host, "Level 00_SSL"));
                AssertPoint(new Point3d(-0.5, 0, 2.7), DotOf(host, "Level 00_Ceiling_Label").Point);
            }
        }

        [Fact]
        public void LevelCountOutsideOneToFiftyIsAskedAgain()
        {
            using var host = new TelraVikHost();

            // The counts 0 and 51 are refused and asked for again, then 1 is accepted.
            var output = host.Run(Box, "_telraVikCreatelevels 0 51 1 0 2.7 _Enter");

            Assert.Contains("0: out of range (1 to 50).", output);
            Assert.Contains("51: out of range (1 to 50).", output);
            Assert.Equal("Level 00:0:2.7", host.Doc.Strings.GetValue("TelraVikLevels"));
        }

        [Fact]
        public void CancelAtAnyPromptAddsNothing()
        {
            // At the count, a floor height, a ceiling height, and the extent selection.
            foreach (var answers in new[] { "_Cancel", "2 0 2.7 _Cancel", "2 0 2.7 3 _Cancel", "2 0 2.7 3 2.7 _Cancel" })
            {
                using var host = new TelraVikHost();
                host.Run(Box, "_telraVikCreatelevels " + answers);

                Assert.Single(host.Doc.Objects);
                // Only the default layer remains. No linetype, group or level string was created.
                Assert.Equal(1, host.Doc.Layers.Count);
                Assert.Equal(0, host.Doc.Linetypes.Count);
                Assert.Equal(0, host.Doc.Groups.Count);
                Assert.Null(host.Doc.Strings.GetValue("TelraVikLevels"));
            }
        }

        [Fact]
        public void RerunReplacesGroupsOfTheSameNameAndTheirNumberedVariants()
        {
            using var host = new TelraVikHost();
            host.Run(Box, TwoLevels);
            // This adds a numbered variant of an existing group name.
            host.Doc.Groups.Add("Level 00_SSL2");
            var oldLine = Named(host, "Level 00_SSL").Id;

            // This rerun makes one level, with its floor at 0.5 and a ceiling height of 2.5.
            var output = host.Run("_telraVikCreatelevels 1 0.5 2.5 _Enter");

            Assert.Contains("Removed 1 existing group(s) named 'Level 00_SSL'", output);
            Assert.Contains("Removed 1 numbered variation(s) of group 'Level 00_SSL'", output);
            var names = Enumerable.Range(0, host.Doc.Groups.Count).Select(i => host.Doc.Groups[i]?.Name).Where(n => n != null);
            // The Level 01 groups from the first run stay first. The Level 00 groups are made
            // again and come after them.
            Assert.Equal(new[] { "Level 01_SSL", "Level 01_Ceiling", "Level 00_SSL", "Level 00_Ceiling" }, names);

            // The new group holds the new line and label; the old line stays, out of any group.
            var index = Enumerable.Range(0, host.Doc.Groups.Count).Single(i => host.Doc.Groups[i]?.Name == "Level 00_SSL");
            var members = host.Doc.Groups.GroupMembers(index);
            Assert.Equal(0.5, ((LineCurve)members[0].Geometry).Line.From.Z);
            Assert.Equal("Level 00_SSL: 0.50m", ((TextDot)members[1].Geometry).Text);
            // The old line is removed from its group but stays in the document.
            Assert.Null(host.Doc.Objects.FindId(oldLine).Attributes.GetGroupList());
            // The "Levels" linetype is reused, not added a second time.
            Assert.Equal(1, host.Doc.Linetypes.Count);
            // The string now holds only the new level, even though the Level 01 objects remain.
            Assert.Equal("Level 00:0.5:2.5", host.Doc.Strings.GetValue("TelraVikLevels"));
        }
    }
}
