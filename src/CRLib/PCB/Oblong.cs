/*
 * Describes a shape given by two end points and a width rather than by the inherited anchor point.
 * The bounding box, shape comparison, rotation, move and copy all work on Pt1, Pt2 and Width only.
 */
using System.Xml.Serialization;
using SDKImporter.Common.Geometry;

namespace CRLib.PCB
{
    internal class Oblong : Geometry
    {
        public double? Width { get; set; }

        public Pt Pt1 { get; set; }

        public Pt Pt2 { get; set; }

        public override CoordRect Rect()
        {
            // Width must have a value, or .Value throws. Each end point gets a square box of half
            // the width on every side. With Width 2, Pt1 (0,0) and Pt2 (10,0) the boxes span x
            // −1..1 and x 9..11, both y −1..1. Then rect1 is extended by rect2 and returned.
            double halfWidth = Width.Value / 2.0;
            var rect1 = new CoordRect(Pt1.X - halfWidth, Pt1.X + halfWidth,
                Pt1.Y + halfWidth, Pt1.Y - halfWidth);

            var rect2 = new CoordRect(Pt2.X - halfWidth, Pt2.X + halfWidth,
                Pt2.Y + halfWidth, Pt2.Y - halfWidth);
            rect1.Extend(rect2);
            return rect1;
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var oblong = geometry as Oblong;
            if (oblong == null)
                return false;

            return this.Width == oblong.Width &&
                   this.Pt1.ShapeEquals(oblong.Pt1) &&
                   this.Pt2.ShapeEquals(oblong.Pt2);
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            this.Pt1.RotateAboutPoint(center, angleInDegrees);
            this.Pt2.RotateAboutPoint(center, angleInDegrees);
        }

        public override Geometry CreateInstance()
        {
            return new Oblong();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var oblong = geometry as Oblong;
            if (oblong == null)
                return;

            base.CopyFrom(oblong);
            this.Width = oblong.Width;
            // Pt1 and Pt2 must be non-null in the source. Each is copied through DeepCopy, so the
            // copy does not share those point objects.
            this.Pt1 = (Pt)oblong.Pt1.DeepCopy();
            this.Pt2 = (Pt)oblong.Pt2.DeepCopy();
        }

        public override void MoveBy(double x, double y)
        {
            Pt1.MoveBy(x, y);
            Pt2.MoveBy(x, y);
        }
    }
}
