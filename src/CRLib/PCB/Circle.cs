/*
 * Represents a circle as an anchor point Pt plus an optional radius R; moving or rotating shifts
 * only Pt, while bounds and shape equality depend on R.
 */
namespace CRLib.PCB
{
    internal class Circle : Geometry
    {
        public double? R { get; set; }

        public override CoordRect Rect()
        {
            // R must be set before bounds are asked for; the box spans Pt.X ± R horizontally and
            // Pt.Y ± R vertically, so a radius of 2 at (5, 5) gives 3..7 on both axes.
            SDKImporter.Zuken.Condition.Check(R.HasValue, "Radius is undefined.");
            return new CoordRect(Pt.X - R.Value, Pt.X + R.Value, Pt.Y + R.Value, Pt.Y - R.Value);
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var circle = geometry as Circle;
            if (circle == null)
            {
                return false;
            }

            if (R != circle.R)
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
            return new Circle();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var circle = geometry as Circle;
            if (circle == null)
            {
                return;
            }

            base.CopyFrom(circle);
            R = circle.R;
        }

        public override void MoveBy(double x, double y)
        {
            Pt.MoveBy(x, y);
        }
    }
}
