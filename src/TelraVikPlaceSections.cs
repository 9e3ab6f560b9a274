/*
 * Adds a named architectural section to a Rhino document through a series of command-line prompts:
 * a name, two points for the section line, a look direction picked with a live preview, and a
 * depth type. Once every prompt succeeds, RunCommand creates a blue section layer with a red
 * clipping sublayer. It then adds the tagged section line, a vertical clipping plane through the
 * line's midpoint, arrows and name labels at both ends, a named view and a group of the created
 * objects. The flip flag chosen in the preview is passed to every creation step, so metadata,
 * clipping side and arrow direction agree. Names are checked case-insensitively against
 * section-line metadata already stored on document objects.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraVik.Services;

namespace TelraVik
{
    public class TelraVikPlaceSections : Command
    {
        public TelraVikPlaceSections()
        {
            // The constructor sets Instance, so it refers to the most recently constructed command
            // object.
            Instance = this;
        }

        public static TelraVikPlaceSections Instance { get; private set; }

        public override string EnglishName => "telraVikPlaceSections";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The view is captured once so the finally block restores this same view even when a
            // later prompt is cancelled.
            var activeView = doc.Views.ActiveView;
            if (activeView == null)
            {
                RhinoApp.WriteLine("No active view found.");
                return Result.Failure;
            }

            // Setup plan view with geometry selection
            var setupResult = GeometryHelper.SetupPlanViewWithGeometrySelection(doc, activeView, false);
            // A failed or cancelled setup returns before the try block, so the perspective reset
            // in finally does not run in that case.
            if (setupResult != Result.Success)
            {
                return setupResult;
            }

            // From here on every exit, including a cancel at any prompt or an exception, passes
            // through the finally block.
            try
            {
                // Interactive prompts
                var nameResult = GetSectionName(doc);
                // Each prompt returns a tuple, and its Result is passed straight back on cancel or
                // rejection; nothing has been added to the document at that point.
                if (!nameResult.success) return nameResult.result;
                string sectionName = nameResult.sectionName;
                
                var lineResult = GetSectionLine(doc);
                if (!lineResult.success) return lineResult.result;
                Line sectionLine = lineResult.sectionLine;
                
                var flipResult = GetFlipWithPreview(doc, sectionLine, sectionName);
                if (!flipResult.success) return flipResult.result;
                bool isFlipped = flipResult.isFlipped;
                
                // Depth is asked last; its infinite flag and distance are only used by the
                // clipping plane.
                var depthResult = GetSectionDepth();
                if (!depthResult.success) return depthResult.result;

                // Create layer structure first
                var layerResult = CreateSectionLayerStructure(doc, sectionName);
                // Layers are created before any geometry because every object's attributes need a
                // layer index; they stay in the document even if a later step returns Failure.
                var sectionParentLayer = layerResult.sectionLayer;
                var sectionClippingLayer = layerResult.clippingLayer;

                // Create section line geometry
                var sectionObjectIds = new List<Guid>();
                var sectionLineId = CreateSectionLineGeometry(doc, sectionLine, sectionName, sectionParentLayer, isFlipped);
                if (sectionLineId == Guid.Empty)
                {
                    return Result.Failure;
                }
                sectionObjectIds.Add(sectionLineId);

                // Create clipping plane
                var clippingResult = CreateSectionClippingPlane(doc, sectionLine, sectionName, 
                    depthResult.isInfinite, depthResult.distance, sectionClippingLayer, isFlipped);
                // Returning here leaves the already added section line and the layers in the
                // document, without a group.
                if (!clippingResult.success)
                {
                    return Result.Failure;
                }
                sectionObjectIds.Add(clippingResult.clippingPlaneId);

                // Create arrow and text objects
                var arrowTextIds = CreateSectionArrowsAndText(doc, sectionLine, sectionName, sectionParentLayer, isFlipped);
                // Ids of arrows or labels that failed to add were already left out by
                // CreateSectionArrowsAndText.
                sectionObjectIds.AddRange(arrowTextIds);

                // Create named view
                CreateSectionNamedView(doc, sectionLine, sectionName, isFlipped);

                // Group all section objects
                CreateSectionGroup(doc, sectionObjectIds, sectionName);

                // Example: "Section 01", flipped, finite depth 3.5 prints "Created section
                // 'Section 01' (flipped) with 3.50 depth"; when not flipped the empty string
                // leaves two spaces before "with".
                RhinoApp.WriteLine($"Created section '{sectionName}' {(isFlipped ? "(flipped)" : "")} with {(depthResult.isInfinite ? "infinite" : $"{depthResult.distance:F2}")} depth");

                return Result.Success;
            }
            finally
            {
                // Runs on success, cancel and exception alike, switching the captured viewport to
                // a perspective projection with a symmetric frustum and a 50 lens length.
                activeView.ActiveViewport.ChangeToPerspectiveProjection(true, 50.0);
                activeView.Redraw();
            }
        }

        private void CreateSectionGroup(RhinoDoc doc, List<Guid> objectIds, string sectionName)
        {
            // Nothing is created for an empty list, so no empty group is left behind.
            if (objectIds.Count == 0) return;

            try
            {
                string groupName = $"Section_{sectionName}";
                // Groups.Add gives a negative index on failure, in which case the objects are left
                // ungrouped with no message.
                int groupIndex = doc.Groups.Add(groupName);
                
                if (groupIndex >= 0)
                {
                    foreach (var id in objectIds)
                    {
                        var obj = doc.Objects.FindId(id);
                        // Ids that no longer resolve are skipped, but the logged count still uses
                        // objectIds.Count.
                        if (obj != null)
                        {
                            obj.Attributes.AddToGroup(groupIndex);
                            // CommitChanges writes the edited attributes back to the document;
                            // without it the group membership would not be stored.
                            obj.CommitChanges();
                        }
                    }
                    RhinoApp.WriteLine($"Created group '{groupName}' with {objectIds.Count} objects");
                }
            }
            catch (Exception ex)
            {
                // Grouping problems become a warning only, and the caller ignores this method's
                // outcome, so the command still succeeds.
                RhinoApp.WriteLine($"Warning: Could not create section group: {ex.Message}");
            }
        }

        /// <summary>
        /// Loops until OK or a cancel; the conduit redraws the line, arrows and direction glyph for
        /// the current flip state before every prompt.
        /// </summary>
        private (bool success, bool isFlipped, Result result) GetFlipWithPreview(RhinoDoc doc, Line sectionLine, string sectionName)
        {
            // Preview conduit to show initial direction
            var conduit = new SectionPreviewConduit(sectionLine, false, 1.0) { Enabled = true };
            doc.Views.Redraw();
            
            try
            {
                bool isFlipped = false;
                
                while (true)
                {
                    // A fresh GetOption each pass lets the prompt glyph follow the state: ◄ when
                    // unflipped, ► when flipped, the same symbols the conduit draws.
                    var go = new GetOption();
                    string dirGlyph = isFlipped ? "►" : "◄";
                    go.SetCommandPrompt($"Section '{sectionName}' direction - Looking {dirGlyph}");
                    int flipIdx = go.AddOption("Flip");
                    int okIdx = go.AddOption("OK");
                    
                    // Update preview BEFORE prompting
                    conduit.Update(sectionLine, isFlipped);
                    doc.Views.Redraw();
                    
                    // Any non-option result, such as Escape, cancels the whole command.
                    if (go.Get() != GetResult.Option)
                    {
                        return (false, false, Result.Cancel);
                    }
                    
                    int idx = go.OptionIndex();
                    // Example: Flip, Flip, OK toggles twice and returns isFlipped false.
                    if (idx == flipIdx)
                    {
                        isFlipped = !isFlipped;
                        // Preview will update on next loop iteration
                        continue;
                    }
                    else if (idx == okIdx)
                    {
                        break;
                    }
                }
                
                return (true, isFlipped, Result.Success);
            }
            finally
            {
                // Disabling in finally removes the preview on OK, cancel or exception alike.
                conduit.Enabled = false;
                doc.Views.Redraw();
            }
        }

        private (bool success, string sectionName, Result result) GetSectionName(RhinoDoc doc)
        {
            // The default is the first free "Section NN" name, so accepting it never hits the
            // duplicate check below.
            string defaultName = GenerateSectionName(doc);
            
            var gs = new GetString();
            gs.SetCommandPrompt("Section name");
            gs.SetDefaultString(defaultName);
            if (gs.Get() != GetResult.String)
            {
                return (false, null, Result.Cancel);
            }
            
            // Whitespace-only input trims to empty and falls back to the default name.
            string sectionName = gs.StringResult().Trim();
            if (string.IsNullOrEmpty(sectionName))
            {
                sectionName = defaultName;
            }

            // A duplicate ends the command with Failure instead of asking again.
            if (SectionNameExists(doc, sectionName))
            {
                RhinoApp.WriteLine($"Section '{sectionName}' already exists. Please choose a different name.");
                return (false, null, Result.Failure);
            }

            return (true, sectionName, Result.Success);
        }

        private (bool success, Line sectionLine, Result result) GetSectionLine(RhinoDoc doc)
        {
            // The same GetPoint is reused for the second point so it keeps its settings.
            var gp = new GetPoint();
            gp.SetCommandPrompt("First point of section line");
            
            if (gp.Get() != GetResult.Point)
            {
                return (false, Line.Unset, Result.Cancel);
            }
            
            var p0 = gp.Point();
            
            gp.SetCommandPrompt("Second point of section line");
            // The second point is picked relative to p0, with the distance shown in the status
            // bar.
            gp.SetBasePoint(p0, true);
            EventHandler<GetPointDrawEventArgs> dynamicHandler = (s, e) => 
            {
                // Draws a blue rubber-band line from p0 to the cursor while the second point is
                // being picked.
                e.Display.DrawLine(p0, e.CurrentPoint, System.Drawing.Color.Blue, 2);
            };
            gp.DynamicDraw += dynamicHandler;
            if (gp.Get() != GetResult.Point)
            {
                return (false, Line.Unset, Result.Cancel);
            }
            
            var p1 = gp.Point();
            
            // Two equal points give a zero-length line that is not rejected here; BuildArrowXform
            // then falls back to the X axis for the arrows.
            var sectionLine = new Line(p0, p1);
            return (true, sectionLine, Result.Success);
        }

        private (bool success, bool isInfinite, double distance, Result result) GetSectionDepth()
        {
            var go = new GetOption();
            go.SetCommandPrompt("Section depth type");
            // Only the infinite index is kept; any other chosen option is treated as finite.
            int infiniteIdx = go.AddOption("infinite");
            go.AddOption("finite");
            if (go.Get() != GetResult.Option)
            {
                return (false, false, 0, Result.Cancel);
            }
            
            bool isInfinite = go.OptionIndex() == infiniteIdx;
            double distance = 0.0;
            
            if (!isInfinite)
            {
                // distance starts at 0 as the prompt default; a cancelled entry or a value such as
                // 0 or -2 cancels the command.
                if (RhinoGet.GetNumber("Section depth distance", false, ref distance) != Result.Success || 
                    distance <= 0)
                {
                    return (false, false, 0, Result.Cancel);
                }
            }
            
            return (true, isInfinite, distance, Result.Success);
        }

        private string GenerateSectionName(RhinoDoc doc)
        {
            // Names are padded to two digits: Section 01 … Section 99, then Section 100; if
            // "Section 01" and "section 02" exist, "Section 03" is returned.
            int counter = 1;
            while (true)
            {
                string name = $"Section {counter:D2}";
                if (!SectionNameExists(doc, name))
                {
                    return name;
                }
                counter++;
            }
        }

        private bool SectionNameExists(RhinoDoc doc, string sectionName)
        {
            // Scans every document object on each call, so GenerateSectionName does one full scan
            // per counter value it tries.
            foreach (var obj in doc.Objects)
            {
                var metadata = MetadataService.GetSectionLineMetadata(obj);
                // The comparison ignores case, so "SECTION 01" counts as a clash with "Section
                // 01".
                if (metadata != null && string.Equals(metadata.SectionName, sectionName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up "telraVik::sections::&lt;name&gt;" and its "::clipping" sublayer by full path
        /// and reuses either one if it exists, so re-running with a name whose section line was
        /// deleted keeps the old layers and their colours.
        /// </summary>
        private (Layer sectionLayer, Layer clippingLayer) CreateSectionLayerStructure(RhinoDoc doc, string sectionName)
        {
            // The parent comes from LayerService, and the section path is built from its actual
            // FullPath.
            var parentLayer = GetOrCreateSectionParentLayer(doc);

            // Create immediate section layer in blue
            string sectionLayerPath = $"{parentLayer.FullPath}::{sectionName}";
            // FindByFullPath returns the passed UnsetIntIndex, which is negative, when the path is
            // missing.
            var sectionLayerIndex = doc.Layers.FindByFullPath(sectionLayerPath, RhinoMath.UnsetIntIndex);
            Layer sectionLayer;
            if (sectionLayerIndex >= 0)
            {
                sectionLayer = doc.Layers[sectionLayerIndex];
            }
            else
            {
                var newLayer = new Layer
                {
                    Name = sectionName,
                    ParentLayerId = parentLayer.Id,
                    Color = System.Drawing.Color.Blue
                };
                // Add returns the new layer's index, which is used to fetch the stored layer so
                // its Id and Index are valid.
                sectionLayer = doc.Layers[doc.Layers.Add(newLayer)];
            }

            // Create clipping sublayer in red
            string clippingLayerPath = $"{sectionLayerPath}::clipping";
            var clippingLayerIndex = doc.Layers.FindByFullPath(clippingLayerPath, RhinoMath.UnsetIntIndex);
            Layer clippingLayer;
            if (clippingLayerIndex >= 0)
            {
                clippingLayer = doc.Layers[clippingLayerIndex];
            }
            else
            {
                var newLayer = new Layer
                {
                    Name = "clipping",
                    ParentLayerId = sectionLayer.Id,
                    Color = System.Drawing.Color.Red
                };
                clippingLayer = doc.Layers[doc.Layers.Add(newLayer)];
            }

            return (sectionLayer, clippingLayer);
        }

        private Layer GetOrCreateSectionParentLayer(RhinoDoc doc)
        {
            return LayerService.CreateOrGetLayer(doc, "sections", null);
        }

        private Guid CreateSectionLineGeometry(RhinoDoc doc, Line sectionLine, string sectionName, Layer sectionLayer, bool isFlipped)
        {
            // ColorFromLayer makes the line take its layer's colour: blue for a new layer, or
            // whatever colour a reused layer has.
            var objectAttributes = new ObjectAttributes
            {
                Name = $"SectionLine_{sectionName}",
                LayerIndex = sectionLayer.Index,
                ColorSource = ObjectColorSource.ColorFromLayer
            };

            var objectId = doc.Objects.AddLine(sectionLine, objectAttributes);
            
            if (objectId != Guid.Empty)
            {
                var obj = doc.Objects.FindId(objectId);
                if (obj != null)
                {
                    // The tag stores the name and flip state; SectionNameExists reads this tag to
                    // detect duplicate names.
                    MetadataService.TagSectionLine(obj, sectionName, isFlipped);
                }
            }

            return objectId;
        }

        // Centralized transform for section arrows: anchor at endpoint, point along section direction,
        // and scale down on demand. Always flattens to XY plane (Z ignored).
        private static Transform BuildArrowXform(Point3d at, Vector3d dir, double scale)
        {
            // normalize XY, ignore Z entirely
            if (!dir.Unitize())
            {
                // Unitizing happens before Z is dropped, so a steep direction like (0.1,0,1)
                // leaves a short XY vector; the rotation angle below is unaffected by that length.
                dir = Vector3d.XAxis; // default to X if zero length
            }
            dir.Z = 0;
            if (dir.IsTiny())
            {
                // A purely vertical direction such as (0,0,1) unitizes fine but becomes zero after
                // flattening, which this second check catches.
                dir = Vector3d.XAxis; // default to X if becomes zero after flattening
            }

            // rotate source +X to equal dir, about +Z only (never tilt)
            double ang = Vector3d.VectorAngle(Vector3d.XAxis, dir, Plane.WorldXY);
            // VectorAngle measured in WorldXY is signed, so dir (0,1,0) gives π/2 and dir (0,-1,0)
            // gives 3π/2 instead of π/2.
            var S = Transform.Scale(Point3d.Origin, scale);
            // Transforms apply right to left: scale, then rotate, then translate; at (5,2,0) with
            // dir +Y, the source point (1,0,0) becomes (0,1,0) and then (5,3,0).
            var R = Transform.Rotation(ang, Vector3d.ZAxis, Point3d.Origin);
            
            // order: scale, rotate, then translate to target
            return Transform.Translation(at - Point3d.Origin) * R * S;
        }

        private List<Guid> CreateSectionArrowsAndText(
            RhinoDoc doc, Line sectionLine, string sectionName,
            Layer sectionLayer, bool isFlipped)
        {
            var ids = new List<Guid>();
            var curves = SectionArrowService.GetArrowCurves();
            // One direction serves both ends, so both arrows point the same way.
            var dir = SectionArrowService.GetSectionDirection(sectionLine, isFlipped);

            double arrowScale = 1.0;

            // Ensure the Arial dimension style uses the Arial font
            var dimStyle = doc.DimStyles.FindName("Arial");
            // Changes the document's "Arial" dimension style, if one exists, for every annotation
            // that uses it; without such a style nothing is modified.
            if (dimStyle != null && !string.Equals(dimStyle.Font.FamilyName, "Arial", StringComparison.OrdinalIgnoreCase))
            {
                dimStyle.Font = new Font("Arial");
                doc.DimStyles.Modify(dimStyle, dimStyle.Id, quiet: true);
            }

            var ends = new[] { sectionLine.From, sectionLine.To };
            foreach (var at in ends)
            {
                // arrows
                var xform = BuildArrowXform(at, dir, arrowScale);

                foreach (var baseCrv in curves)
                {
                    // Each end gets its own copy so the curves from the service are never
                    // transformed in place.
                    var arrowCurve = (Curve)baseCrv.Duplicate();
                    arrowCurve.Transform(xform);
                    var attrs = new ObjectAttributes
                    {
                        Name = $"SectionArrow_{sectionName}",
                        LayerIndex = sectionLayer.Index,
                        ColorSource = ObjectColorSource.ColorFromObject,
                        ObjectColor = System.Drawing.Color.Blue
                    };
                    var id = doc.Objects.AddCurve(arrowCurve, attrs);
                    if (id != Guid.Empty) ids.Add(id);
                }

                // section name label
                var textPlane = new Plane(at, Vector3d.XAxis, Vector3d.YAxis);
                var textEntity = new TextEntity
                {
                    PlainText = sectionName,
                    Plane = textPlane,
                    TextHeight = 0.2,
                    TextHorizontalAlignment = TextHorizontalAlignment.Right
                };
                var textAttrs = new ObjectAttributes
                {
                    Name = $"SectionText_{sectionName}",
                    LayerIndex = sectionLayer.Index,
                    ColorSource = ObjectColorSource.ColorFromObject,
                    ObjectColor = System.Drawing.Color.Black
                };
                var textId = doc.Objects.AddText(textEntity, textAttrs);
                if (textId != Guid.Empty) ids.Add(textId);
            }

            // Per end this holds one id per arrow curve plus one label, so two arrow curves give
            // up to six ids.
            return ids;
        }

        private (bool success, Guid clippingPlaneId) CreateSectionClippingPlane(RhinoDoc doc, Line sectionLine, string sectionName, 
            bool isInfinite, double viewDepth, Layer clippingLayer, bool isFlipped)
        {
            try
            {
                // Create clipping plane from section line
                var midpoint = sectionLine.PointAt(0.5);
                var sectionDirection = sectionLine.Direction;
                sectionDirection.Unitize();

                // Create a vertical plane running along the section line
                var worldZ = Vector3d.ZAxis;
                // The plane's normal is sectionDirection × Z; a line from (0,0,0) to (10,0,0)
                // gives origin (5,0,0) and normal -Y.
                var clippingPlane = new Plane(midpoint, sectionDirection, worldZ);
                if (isFlipped)
                {
                    // Flip swaps the plane's X and Y axes, reversing the normal, so the example
                    // above becomes +Y.
                    clippingPlane.Flip();
                }

                var clippingSurface = new ClippingPlaneSurface(clippingPlane);
                
                // Depth is set only for a finite, positive value; GetSectionDepth already rejects
                // non-positive input.
                if (!isInfinite && viewDepth > 0)
                {
                    clippingSurface.PlaneDepthEnabled = true;
                    clippingSurface.PlaneDepth = viewDepth;
                }

                // Add the clipping plane to the document
                var clippingPlaneAttributes = new ObjectAttributes
                {
                    Name = $"SectionClipping_{sectionName}",
                    LayerIndex = clippingLayer.Index
                };

                // Added with no viewport list; the active viewport is attached below.
                var clippingPlaneId = doc.Objects.AddClippingPlaneSurface(clippingSurface, clippingPlaneAttributes, null, false);
                
                if (clippingPlaneId == Guid.Empty)
                {
                    return (false, Guid.Empty);
                }

                // Get the clipping plane object for additional configuration
                if (doc.Objects.FindId(clippingPlaneId) is ClippingPlaneObject clippingObj)
                {
                    // Add metadata
                    MetadataService.TagSectionClippingPlane(clippingObj, sectionName, viewDepth, isInfinite, isFlipped);

                    // Turn on for current viewport (viewport-specific only)
                    var activeView = doc.Views.ActiveView;
                    if (activeView is not null)
                    {
                        // Clipping is turned on only in the active viewport, with the change
                        // committed at once; other viewports are not clipped.
                        clippingObj.AddClipViewport(activeView.ActiveViewport, true);
                    }
                }

                return (true, clippingPlaneId);
            }
            catch (Exception ex)
            {
                // Exceptions become a failure tuple, so RunCommand returns Failure with the
                // section line already in the document.
                RhinoApp.WriteLine($"Error creating section clipping plane: {ex.Message}");
                return (false, Guid.Empty);
            }
        }

        private void CreateSectionNamedView(RhinoDoc doc, Line sectionLine, string sectionName, bool isFlipped)
        {
            var activeView = doc.Views.ActiveView;
            if (activeView == null) return;

            string namedViewName = $"section_{sectionName}";
            // Saves the active viewport as it is now, before the finally block in RunCommand
            // switches it to perspective.
            doc.NamedViews.Add(namedViewName, activeView.ActiveViewport.Id);

            RhinoApp.WriteLine($"Created named view: {namedViewName}");
        }

        /// <summary>
        /// Holds the line and flip state that DrawForeground reads; the owner changes them with
        /// Update and then redraws the views.
        /// </summary>
        private sealed class SectionPreviewConduit : DisplayConduit
        {
            private readonly IReadOnlyList<Curve> _arrowCurves;
            private Line _line;
            private bool _isFlipped;
            private readonly double _scale;
            
            public SectionPreviewConduit(Line line, bool isFlipped, double scale = 1.0)
            {
                _line = line;
                _isFlipped = isFlipped;
                _scale = scale;
                // The arrow curves are fetched once and duplicated on every draw, so the stored
                // copies stay untransformed.
                _arrowCurves = SectionArrowService.GetArrowCurves();
            }
            
            /// <summary>
            /// Update does not redraw; the caller must call Redraw for the change to show.
            /// </summary>
            public void Update(Line line, bool isFlipped)
            {
                _line = line;
                _isFlipped = isFlipped;
            }

            protected override void DrawForeground(DrawEventArgs e)
            {
                // Draw the section line in blue
                e.Display.DrawLine(_line, System.Drawing.Color.Blue, 3);
                
                // Get direction and draw arrows
                var dir = SectionArrowService.GetSectionDirection(_line, _isFlipped);
                var xformStart = SectionArrowService.ComputeArrowTransform(_line.From, dir, _scale);
                var xformEnd = SectionArrowService.ComputeArrowTransform(_line.To, dir, _scale);
                
                foreach (var baseCrv in _arrowCurves)
                {
                    // Start arrow
                    var startArrow = (Curve)baseCrv.Duplicate();
                    startArrow.Transform(xformStart);
                    e.Display.DrawCurve(startArrow, System.Drawing.Color.Red, 2);
                    
                    // End arrow
                    var endArrow = (Curve)baseCrv.Duplicate();
                    endArrow.Transform(xformEnd);
                    e.Display.DrawCurve(endArrow, System.Drawing.Color.Red, 2);
                }
                
                // Draw direction text using Rhino's Draw3dText in Arial
                var sectionDirection = _line.Direction;
                sectionDirection.Unitize();
                
                // Calculate perpendicular direction for text offset
                var perpendicular = new Vector3d(-sectionDirection.Y, sectionDirection.X, 0);
                perpendicular.Unitize();
                
                // Position text above the midpoint of the line
                var textOffset = perpendicular * 0.5; // 0.5 units above the line
                var textStart = _line.PointAt(0.5);
                var textPosition = textStart + textOffset;
                
                // Create plane for text with orientation relative to line
                var textPlane = new Plane(textPosition, perpendicular, sectionDirection);
                
                // Direction arrow symbol, no dashes
                string arrowSymbol = _isFlipped ? "►" : "◄";
                
                // Draw text using Rhino's internal display in Arial
                e.Display.Draw3dText(arrowSymbol, System.Drawing.Color.DarkGreen, textPlane, 1.0, 
                    "Arial");
            }

            protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
            {
                // Include the section line endpoints in bounding box
                var bbox = new BoundingBox(new[] { _line.From, _line.To });
                e.IncludeBoundingBox(bbox);
            }
        }
    }
}
