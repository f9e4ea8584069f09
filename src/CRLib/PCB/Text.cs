/*
 * Holds a text item anchored at Pt with its string, font numbers, size, spacing and orientation
 * settings. Moving and rotating shift only the anchor, while bounds and equality use the string
 * and size.
 */
using SDKImporter.Zuken;
namespace CRLib.PCB
{
    internal class Text : Geometry
    {
        public string String { get; set; }
        public int? Font { get; set; }
        public int? KFont { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Space { get; set; }
        public double? VSpace { get; set; }
        public double? StrokeWidth { get; set; }
        public double? TextAngle { get; set; }
        public TextDir Dir { get; set; }
        public TextJustify Justify { get; set; }
        public TextFlip Flip { get; set; }
        public bool? Reverse { get; set; }

        public override CoordRect Rect()
        {
            // Without a width the text has no extent, and an empty rectangle is returned.
            if (!Width.HasValue)
            {
                return new CoordRect();
            }

            // The box runs from the anchor by Width in X and Height in Y, ignoring TextAngle, Dir
            // and Justify; an anchor at (10, 5) with width 4 and height 2 gives X 10..14 and Y
            // 5..7.
            return new CoordRect(Pt.X, Pt.X + Width.Value, Pt.Y + Height.Value, Pt.Y);
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var text = geometry as Text;
            if (text == null)
            {
                return false;
            }

            // Position and style settings don't count; two texts at different places with equal
            // string, width and height are shape-equal.
            if ((String != text.String) || (Width != text.Width) || (Height != text.Height))
            {
                return false;
            }

            return true;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            Pt.RotateAboutPoint(center, angleInDegrees);
        }

        public override Geometry CreateInstance()
        {
            return new Text();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var text = geometry as Text;
            if (text == null)
            {
                return;
            }

            // After the anchor, every property is copied field by field.
            base.CopyFrom(text);
            String = text.String;
            Font = text.Font;
            KFont = text.KFont;
            Width = text.Width;
            Height = text.Height;
            Space = text.Space;
            VSpace = text.VSpace;
            StrokeWidth = text.StrokeWidth;
            TextAngle = text.TextAngle;
            Dir = text.Dir;
            Justify = text.Justify;
            Flip = text.Flip;
            Reverse = text.Reverse;
        }

        public override void MoveBy(double x, double y)
        {
            Pt.MoveBy(x, y);
        }
    }
}
