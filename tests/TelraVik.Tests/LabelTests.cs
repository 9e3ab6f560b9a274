/*
 * Drives the plug-in's label commands through TelraVikHost with macro strings, then checks the
 * document's objects, user strings, layers and text geometry. Model builds the shared scene: two
 * walls and two columns with user text, one level, a plan named view, an A1 layout, and a 1:100
 * detail. It also adds a fifth column at 100,100 that the detail does not show. The small helpers
 * find boxes, texts by name prefix, layer paths and bounding boxes. The last two tests call the
 * cleanup services directly, bypassing the commands, so they can check overlap and row rules on
 * known numbers.
 */
using Rhino.DocObjects;
using Rhino.Geometry;
using TelraVik.Models;
using TelraVik.Services;
using Xunit;

namespace TelraVik.Tests
{
    /// <summary>
    /// The label jobs: tag codes and 3-D text tags, page-space labels with a legend on a detail, and
    /// the cleanup of clashing labels, with the rules they rest on
    /// </summary>
    public class LabelTests
    {
        /// <summary>
        /// Page labels and the legend go to this layer. The path is the layout template's name,
        /// then the detail name "Detail", then "tags".
        /// </summary>
        private const string TagsLayer = "telraVik::layouts::LayoutTemplate_A1::Detail::tags";

        /// <summary>Walls and columns with user text, a plan view in a 1:100 detail, a column far outside it</summary>
        private static string[] Model(params string[] extra) => Element("0,0,0 8,0.3,3", "Wall", "Concrete")
            .Concat(Element("0,4,0 8,4.3,3", "Wall", "Concrete")).Concat(Element("4,2,0 4.4,2.4,3", "Column", "Steel"))
            .Concat(Element("4.5,2,0 4.9,2.4,3", "Column", "Steel"))
            .Append("_telraVikCreatelevels 1 0 2.7 _Enter")
            .Append("_telraVikCreatePlandAndSectionViews plan \"Level 00_SSL (0.00m)\" floorPlan 1.2 finite 3 _Enter")
            .Concat(Element("100,100,0 100.4,100.4,3", "Column", "Steel"))
            .Append("_telraVikImportLayoutTemplate A1")
            .Append("_telraVikAddLayoutDetail \"floorPlan_Level 00\" 100 0.05,0.05 0.25,0.2")
            .Concat(extra).ToArray();

        /// <summary>
        /// Each box is selected as soon as it is made, so the two SetUserText calls reach only that
        /// box. It is then deselected so the next command starts with an empty selection.
        /// </summary>
        private static string[] Element(string corners, string type, string material) => new[]
        {
            $"_Box {corners}", "_SelLast", $"_SetUserText ElementType {type}", $"_SetUserText Material {material}", "_SelNone",
        };

        /// <summary>
        /// The boxes come back in the order they were added. The tests rely on this through Take(4)
        /// and [^2].
        /// </summary>
        private static RhinoObject[] Boxes(TelraVikHost host) => host.Doc.Objects.Where(o => o.Geometry is Brep).ToArray();

        private static TextObject[] Texts(TelraVikHost host, string namePrefix) =>
            host.Doc.Objects.OfType<TextObject>().Where(t => t.Name.StartsWith(namePrefix)).ToArray();

        private static string LayerOf(TelraVikHost host, RhinoObject o) => host.Doc.Layers.FindIndex(o.Attributes.LayerIndex).FullPath;

        /// <summary>
        /// Passing false asks for the quick bounding box rather than the tight one.
        /// </summary>
        private static BoundingBox BoxOf(RhinoObject o) => o.Geometry.GetBoundingBox(false);

        /// <summary>
        /// The comparisons are strict, so boxes that only share an edge do not count as
        /// overlapping. The cleanup test relies on this.
        /// </summary>
        private static bool Overlap(BoundingBox a, BoundingBox b) =>
            a.Min.X < b.Max.X && b.Min.X < a.Max.X && a.Min.Y < b.Max.Y && b.Min.Y < a.Max.Y;

        [Fact]
        public void CreateTagsWritesCodesAndDescriptionsAndPlacesVerticalTextTags()
        {
            using var host = new TelraVikHost();
            // Codes are numbered in the key order of "Type, Material": "Column, Steel" sorts first
            // and gets C01, and "Wall, Concrete" gets W02.
            host.Run(Model("_TelraVikCreateTags _Enter No Yes 0.2"));

            foreach (var box in Boxes(host))
            {
                bool column = box.Attributes.GetUserString("ElementType") == "Column";
                Assert.Equal(column ? "C01" : "W02", box.Attributes.GetUserString("TagCode"));
                Assert.Equal(column ? "Column, Steel" : "Wall, Concrete", box.Attributes.GetUserString("Legend description"));
            }

            var tags = Texts(host, "Tag_");
            // All five boxes get a 3-D tag, including the column outside the detail.
            Assert.Equal(5, tags.Length);
            foreach (var tag in tags)
            {
                var source = host.Doc.Objects.FindId(Guid.Parse(tag.Attributes.GetUserString("SourceObjectId")));
                var text = tag.TextGeometry;
                Assert.Equal(source.Attributes.GetUserString("TagCode"), text.PlainText);
                Assert.Equal("telraVik::tags::Default", LayerOf(host, tag));
                Assert.Equal(0.2, text.TextHeight, 9);
                // The tag's origin is the centre of its source box. A Y axis with Z equal to 1
                // means the text stands upright.
                Assert.True(text.Plane.Origin.DistanceTo(BoxOf(source).Center) < 1e-9);
                Assert.Equal(1, text.Plane.YAxis.Z, 9);
            }
        }

        [Fact]
        public void CreateTagsAsksBeforeOverwritingAndEndsWithoutChangeWhenNothingHasBothKeys()
        {
            using var host = new TelraVikHost();
            // The box has ElementType but no Material, so the command stops and writes no TagCode.
            var output = host.Run("_Box 0,0,0 1,1,1", "_SelLast", "_SetUserText ElementType Column", "_SelNone", "_TelraVikCreateTags _Enter");
            Assert.Contains("No objects found with ElementType and Material in UserText.", output);
            var box = Assert.Single(host.Doc.Objects);
            Assert.Null(box.Attributes.GetUserString("TagCode"));

            host.Run("_SelAll", "_SetUserText Material Steel", "_SelNone", "_TelraVikCreateTags _Enter No Yes 0.2");
            host.Run("_SelAll", "_SetUserText Material Timber", "_SelNone");
            // Answering No to the overwrite question keeps the first run's description, even
            // though the material is now Timber.
            Assert.Contains("1 of 1 selected objects already have TagCode.", host.Run("_TelraVikCreateTags _Enter No"));
            Assert.Equal("Column, Steel", box.Attributes.GetUserString("Legend description"));
            var oldTag = Assert.Single(Texts(host, "Tag_")).Id;

            // Answering Yes regenerates everything. The description picks up Timber, and the old
            // tag is replaced by a new object with the new height of 0.3.
            host.Run("_TelraVikCreateTags _Enter Yes No Yes 0.3");
            Assert.Equal("Column, Timber", box.Attributes.GetUserString("Legend description"));
            var newTag = Assert.Single(Texts(host, "Tag_"));
            Assert.Equal((false, 0.3), (newTag.Id == oldTag, newTag.TextGeometry.TextHeight));

            // Cancelled after a preview, the dialog leaves the tags as they were.
            Rhino.Runtime.Host.DialogHook = dialog =>
            {
                // Apply shows a preview first. Abort then closes the dialog, and the check below
                // shows the preview was not kept.
                dialog.Children.OfType<Eto.Forms.Button>().Single(b => b.Text == "Apply").PerformClick();
                dialog.AbortButton.PerformClick();
            };
            host.Run("_TelraVikCreateTags _Enter Yes No Yes");
            Assert.Equal(newTag.Id, Assert.Single(Texts(host, "Tag_")).Id);
        }

        [Fact]
        public void TagCodePrefixesFollowTheTypeAndWithMaterialGroupingTheMaterial()
        {
            using var host = new TelraVikHost();
            // The four elements have four different types and materials, and each ends in its own
            // group.
            host.Run(Element("0,0,0 1,1,1", "Wall", "Concrete").Concat(Element("2,0,0 3,1,1", "Beam", "GL24h"))
                .Concat(Element("4,0,0 5,1,1", "Column", "HEA200")).Concat(Element("6,0,0 7,1,1", "Pipe", "Copper"))
                .Concat(new[] { "_TelraVikCreateTags _Enter Yes No" }).ToArray());

            // Groups in key order: "Beam, GL24h", "Column, HEA200", "Pipe, Copper", "Wall, Concrete".
            Assert.Equal(new[] { "X.W04", "T.B01", "S.C02", "X.X03" }, Boxes(host).Select(b => b.Attributes.GetUserString("TagCode")));
        }

        [Fact]
        public void AddTagsLabelsTheObjectsTheDetailShowsInsideItAndAddsALegend()
        {
            using var host = new TelraVikHost();
            // Enter takes the tagged model objects, not their text tags.
            Assert.Contains("Auto-selected 5 objects with TagCode.", host.Run(Model("_TelraVikCreateTags _Enter No Yes 0.2", "_TelraVikAddTags Detail _Enter")));

            var boxes = Boxes(host);
            var frame = BoxOf(host.Doc.Objects.Single(o => o.Name == "Detail"));
            // ToDictionary throws if two labels share a source, so this also proves each box has
            // only one label.
            var labels = Texts(host, "PageTag_").ToDictionary(l => l.Attributes.GetUserString("SourceObjectId"));
            // Every box but the column at 100,100, which the detail does not show.
            Assert.Equal(boxes.Take(4).Select(b => b.Id.ToString()).Order(), labels.Keys.Order());
            foreach (var source in boxes.Take(4))
            {
                var label = labels[source.Id.ToString()];
                var a = label.Attributes;
                Assert.Equal((TagsLayer, ActiveSpace.PageSpace), (LayerOf(host, label), a.Space));
                Assert.Equal(source.Attributes.GetUserString("TagCode"), a.GetUserString("TagCode"));
                Assert.Equal(a.GetUserString("TagCode"), label.TextGeometry.PlainText);
                Assert.Equal("LayoutTemplate_A1 Detail False", $"{a.GetUserString("LayoutName")} {a.GetUserString("DetailName")} {a.GetUserString("IsAligned")}");
                var origin = label.TextGeometry.Plane.Origin;
                // The label stores its page anchor as point "P" in an "AnchorPage" dictionary.
                // Before cleanup, the label sits exactly on that anchor.
                Assert.True(a.UserDictionary.GetDictionary("AnchorPage").TryGetPoint3d("P", out var anchor));
                Assert.True(origin.DistanceTo(anchor) < 1e-12);
                Assert.InRange(origin.X, frame.Min.X, frame.Max.X);
                Assert.InRange(origin.Y, frame.Min.Y, frame.Max.Y);
            }

            // At 1:100 the walls' centroids, 4 apart, and the columns', 0.5 apart.
            var at = boxes.Take(4).Select(b => labels[b.Id.ToString()].TextGeometry.Plane.Origin).ToArray();
            Assert.Equal(0.04, at[1].Y - at[0].Y, 9);
            Assert.Equal(0.005, at[3].X - at[2].X, 9);

            var legend = Assert.Single(Texts(host, "Legend_"));
            Assert.Equal(TagsLayer, LayerOf(host, legend));
            // Each legend line is code, colon, then description. Lines are sorted by code and
            // separated by a blank line.
            Assert.Equal("C01:    Column, Steel\n\nW02:    Wall, Concrete", legend.TextGeometry.PlainText);
            Assert.Equal("true", legend.Attributes.GetUserString("IsLegend"));
            // The legend belongs to the layout's own viewport, not to the detail.
            Assert.Equal(host.Doc.Views.GetPageViews().Single().MainViewport.Id, legend.Attributes.ViewportId);

            // Run again and overwritten, the legend of this detail is found by its metadata and replaced,
            // and the first run's labels are not labelled.
            var again = host.Run("_TelraVikAddTags Detail Yes _Enter");
            Assert.Contains("Removed 1 existing legend(s) for this detail.", again);
            // The count is still 5 after the first run added page labels that carry TagCode, so
            // those labels are not counted again.
            Assert.Contains("Auto-selected 5 objects with TagCode.", again);
            Assert.NotEqual(legend.Id, Assert.Single(Texts(host, "Legend_")).Id);
        }

        [Fact]
        public void AddTagsSkipsAnObjectHiddenBehindAnotherAndFollowsTheLongestEdge()
        {
            using var host = new TelraVikHost();
            // A slab above both columns, a wall running along Y, and a low foundation beside it that
            // the plan detail, a parallel view, shows.
            host.Run(Model(Element("3,1,3.5 6,3.5,3.8", "Slab", "Concrete").Concat(Element("10,0,0 10.3,4,3", "Wall", "Concrete"))
                .Concat(Element("12,2,0 12.4,2.4,0.2", "Foundation", "Concrete"))
                .Concat(new[] { "_TelraVikCreateTags _Enter No No" }).ToArray()));
            // A detail without a name, which Rhino gives as empty, is offered under its title.
            var detail = host.Doc.Objects.Single(o => o.Name == "Detail");
            detail.Attributes.Name = "";
            detail.CommitChanges();
            host.Run("_TelraVikAddTags Detail _Enter");

            var labels = Texts(host, "PageTag_");
            // Three labels read W04: the two first walls and the wall along Y. The foundation and
            // slab take F02 and S03.
            Assert.Equal(new[] { "F02", "S03", "W04", "W04", "W04" }, labels.Select(l => l.TextGeometry.PlainText).OrderBy(c => c));
            var along = labels.Single(l => l.Attributes.GetUserString("IsAligned") == "True");
            // The second-to-last box is the wall running along Y. It is the only aligned label,
            // and its text X axis follows ±Y.
            Assert.Equal(Boxes(host)[^2].Id.ToString(), along.Attributes.GetUserString("SourceObjectId"));
            Assert.Equal(1, Math.Abs(along.TextGeometry.Plane.XAxis.Y), 9);
            Assert.Equal("F02:    Foundation, Concrete\n\nS03:    Slab, Concrete\n\nW04:    Wall, Concrete",
                Assert.Single(Texts(host, "Legend_")).TextGeometry.PlainText);
        }

        [Fact]
        public void TagCleanupMovesOverlappingLabelsApartAlignsRowsAndAddsTails()
        {
            using var host = new TelraVikHost();
            host.Run(Model("_TelraVikCreateTags _Enter No No", "_TelraVikAddTags Detail _Enter"));
            var before = Texts(host, "PageTag_C01");
            // The two column labels start only 0.005 apart, so their text boxes overlap.
            Assert.True(Overlap(BoxOf(before[0]), BoxOf(before[1])));
            var anchors = before.Select(t => t.TextGeometry.Plane.Origin).OrderBy(p => p.X).ToArray();

            var output = host.Run("_TelraVikTagCleanup Detail Start");

            // The 5 boxes on the tags layer are the four labels plus the legend. No pair of them
            // overlaps after cleanup.
            Assert.Contains("Cleanup complete: 1 tags repositioned, 5 tags aligned to rows.", output);
            var boxes = host.Doc.Objects.OfType<TextObject>().Where(t => LayerOf(host, t) == TagsLayer).Select(BoxOf).ToArray();
            Assert.Equal(5, boxes.Length);
            Assert.DoesNotContain(true, boxes.SelectMany((a, i) => boxes.Skip(i + 1).Select(b => Overlap(a, b))));

            // The first column label keeps its place; the second moves along the row, with a tail.
            var columns = Texts(host, "PageTag_C01").Select(t => t.TextGeometry.Plane.Origin).OrderBy(p => p.X).ToArray();
            // The first column label stays on its anchor. The second keeps its anchor's Y, so it
            // moved only along X.
            Assert.True(columns[0].DistanceTo(anchors[0]) < 1e-12);
            Assert.Equal(anchors[1].Y, columns[1].Y, 12);
            var tail = host.Doc.Objects.Single(o => o.Name == "TagTail_C01");
            Assert.Equal("true", tail.Attributes.GetUserString("IsTagTail"));
            Assert.True(((Curve)tail.Geometry).PointAtStart.DistanceTo(anchors[1]) < 1e-12, "the tail starts at the anchor");
            // The tail runs from the moved label's anchor to a point 0.003 from the label's new
            // origin.
            Assert.Equal(0.003, ((Curve)tail.Geometry).PointAtEnd.DistanceTo(columns[1]), 9);

            // Labelled and cleaned up again, the old tails go with the labels they belonged to.
            host.Run("_TelraVikAddTags Detail Yes _Enter", "_TelraVikTagCleanup Detail Start");
            Assert.Single(host.Doc.Objects, o => o.Name == "TagTail_C01");
        }

        [Fact]
        public void TagCleanupOptionsChangeThePromptAndAValueOutsideItsLimitsIsRefused()
        {
            using var host = new TelraVikHost();
            host.Run(Model());
            // A model with no page labels ends at once with this message.
            Assert.Contains("No TelraVik page-space tags found to clean up.", host.Run("_TelraVikTagCleanup Detail Start"));

            host.Run("_TelraVikCreateTags _Enter No No", "_TelraVikAddTags Detail _Enter");
            // Each option is given once out of range and then once in range. Refused values leave
            // the prompt open, and _Cancel ends it before any cleanup runs.
            var output = host.Run("_TelraVikTagCleanup Detail SearchDistance 4 SearchDistance 40 MinSpacing 21 MinSpacing 1 AlignmentWeight 1.1 AlignmentWeight 0.8 _Cancel");

            Assert.Contains("SearchDistance: 4 refused", output);
            Assert.Contains("MinSpacing: 21 refused", output);
            Assert.Contains("AlignmentWeight: 1.1 refused", output);
            // The last accepted values are shown in millimetres, with the weight to two decimals.
            Assert.Contains("Tag cleanup settings - SearchDist: 40.0mm, Spacing: 1.0mm, Weight: 0.80", output);
            Assert.DoesNotContain("Cleanup complete", output);
        }

        [Fact]
        public void CleanupSeparatesLabelsWhoseBoxesOverlapWhileTouchingBoxesDoNotOverlap()
        {
            using var host = new TelraVikHost();
            // 7 mm apart, 11 mm wide with padding: the centres lie outside each other's boxes.
            foreach (var x in new[] { 0.0, 0.007 })
            {
                // The texts are centred, 5 mm high and 7 mm apart.
                var text = new TextEntity { Plane = new Plane(new Point3d(x, 0, 0), Vector3d.XAxis, Vector3d.YAxis), PlainText = "C01", TextHeight = 0.005 };
                text.Justification = TextJustification.Middle | TextJustification.Center;
                host.Doc.Objects.AddText(text, new ObjectAttributes { Space = ActiveSpace.PageSpace });
            }
            var options = new TagCleanupOptions();
            // The labels are built with the default minimum spacing as padding, grouped into rows
            // by the default tolerance, and cleaned up without going through the command.
            var items = TagCollectionService.BuildLabelItems(host.Doc, host.Doc.Objects.OfType<TextObject>().ToList(), options.MinSpacing);
            TagCleanupService.PerformCleanupWithRTree(host.Doc, RowGroupingService.GroupByRow(items, options.RowTolerance), options);
            var boxes = host.Doc.Objects.OfType<TextObject>().Select(BoxOf).ToArray();
            Assert.False(Overlap(boxes[0], boxes[1]));

            // The two boxes meet only along x = 0.011. HasOverlap does not treat that as a
            // collision.
            var placed = new List<BoundingBox> { new BoundingBox(Point3d.Origin, new Point3d(0.011, 0.007, 0)) };
            var tree = new RTree();
            tree.Insert(placed[0], 0);
            Assert.False(CollisionDetectionService.HasOverlap(new BoundingBox(new Point3d(0.011, 0, 0), new Point3d(0.022, 0.007, 0)), tree, placed));
        }

        [Fact]
        public void RowsGatherAnchorsWithinTheToleranceOfTheRowsFirstAnchor()
        {
            var items = new[] { 0.106, 0.1, 0.2, 0.104 }.Select(y => new LabelItem { Anchor = new Point3d(0, y, 0) }).ToList();

            // Sorted, the anchors are 0.1, 0.104, 0.106 and 0.2. The value 0.106 is only 0.002
            // from 0.104 but 0.006 from 0.1, and it still starts a new row. This shows the
            // tolerance is measured from the row's first anchor, not from its last member.
            var rows = RowGroupingService.GroupByRow(items, new TagCleanupOptions().RowTolerance);

            Assert.Equal(new[] { "0.1 0.104", "0.106", "0.2" }, rows.Select(r => string.Join(" ", r.Select(i => i.Anchor.Y))));
        }
    }
}
