// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: text entities and text dots.
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>Horizontal and vertical justification flags of text.</summary>
    [Flags]
    public enum TextJustification
    {
        Left = 1,
        Center = 2,
        Middle = 0x20000,
        Top = 0x40000,
    }

    /// <summary>
    /// Text on a plane. Its extents come from the text height: each character is 0.6 heights
    /// wide and lines are 1.6 heights apart; without Top or Middle the text sits above the origin.
    /// </summary>
    public class TextEntity : GeometryBase
    {
        private TextJustification _justification;

        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";

        /// <summary>The text (the stand-in keeps no formatting, so this is PlainText).</summary>
        public string Text
        {
            get => PlainText;
            set => PlainText = value;
        }

        public double TextHeight { get; set; } = 1;
        public Font Font { get; set; }
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }

        /// <summary>Setting it sets TextHorizontalAlignment too.</summary>
        public TextJustification Justification
        {
            get => _justification;
            set
            {
                _justification = value;
                TextHorizontalAlignment = value.HasFlag(TextJustification.Center) ? TextHorizontalAlignment.Center : TextHorizontalAlignment.Left;
            }
        }

        public override bool Transform(Transform xform)
        {
            var plane = Plane;
            TextHeight *= (xform * (plane.Origin + plane.XAxis)).DistanceTo(xform * plane.Origin);
            plane.Transform(xform);
            Plane = plane;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var lines = PlainText.Split('\n');
            var width = lines.Max(l => l.TrimEnd('\r').Length) * 0.6 * TextHeight;
            var height = TextHeight * (1 + 1.6 * (lines.Length - 1));
            var x = -width * (int)TextHorizontalAlignment / 2;
            var y = _justification.HasFlag(TextJustification.Top) ? -height : _justification.HasFlag(TextJustification.Middle) ? -height / 2 : 0;
            return new BoundingBox(new[] { Plane.PointAt(x, y), Plane.PointAt(x + width, y), Plane.PointAt(x, y + height), Plane.PointAt(x + width, y + height) });
        }
    }

    /// <summary>A text label at a point.</summary>
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }
        public Point3d Point { get; set; }

        public override bool Transform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
    }
}
