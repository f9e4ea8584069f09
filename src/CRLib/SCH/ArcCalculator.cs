/*
 * Derives the circle that carries a schematic arc or circle: its center, radius, start angle and
 * end angle. For an arc given by three points it finds the circumscribed circle. It then orders
 * the angles so that the sweep from AngleBegin to AngleEnd, in increasing CartesianAngle, passes
 * through the middle point. For a circle given by two diameter ends it takes their midpoint and a
 * full 0 to 360 sweep. All results are computed once in the constructor and read through the
 * properties.
 */
using System;
using SDKImporter.Common.Geometry;
using SDKImporter.Zuken;

namespace CRLib.SCH
{
    internal class ArcCalculator
    {
        #region Const
        public CoordPoint Center { get; private set; }
        public double Radius { get; private set; }
        public double AngleBegin { get; private set; }
        public double AngleEnd { get; private set; }
        #endregion

        /// <summary>
        /// Center must exist before Calc runs, because Calc writes its X and Y instead of replacing
        /// it; that is why both other constructors chain here.
        /// </summary>
        public ArcCalculator()
        {
            this.Center = new CoordPoint();

            this.AngleBegin = 0;
            this.AngleEnd = 0;
        }

        public ArcCalculator(Arc arc)
            : this()
        {
            Calc(arc);
        }

        public ArcCalculator(Circle circle)
            : this()
        {
            Calc(circle);
        }

        private void Calc(Arc arc)
        {
            Condition.Check(arc != null, "Arc is undefined.");
            Condition.Check(arc.Pt1 != null, "Pt1 is undefined.");
            Condition.Check(arc.Pt2 != null, "Pt2 is undefined.");
            Condition.Check(arc.Pt3 != null, "Pt3 is undefined.");

            var a = GeometryUtils.GetDistanceBetweenPoints(arc.Pt1, arc.Pt2);
            var b = GeometryUtils.GetDistanceBetweenPoints(arc.Pt2, arc.Pt3);
            var c = GeometryUtils.GetDistanceBetweenPoints(arc.Pt1, arc.Pt3);
            
            // Circumradius R = abc / (4 * area), with the area taken from Heron's formula. Sides
            // 3, 4 and 5 give 60 / sqrt(12*6*4*2) = 60 / 24 = 2.5.
            this.Radius = a * b * c / Math.Sqrt((a + b + c) * (b + c - a) * (c + a - b) * (a + b - c));

            // Chords from Pt1 to Pt2 and to Pt3; vertical and horizontal chords need no slope.
            var bx = arc.Pt2.X - arc.Pt1.X;
            var by = arc.Pt2.Y - arc.Pt1.Y;
            var cx = arc.Pt3.X - arc.Pt1.X;
            var cy = arc.Pt3.Y - arc.Pt1.Y;
            // d is twice the cross product of the two chords. It is zero when the three points are
            // collinear, and the double divisions below then give infinite or NaN coordinates.
            var d = 2 * (bx * cy - by * cx);

            // Intersection of the perpendicular bisectors of the two chords (the circumcenter).
            this.Center.X = arc.Pt1.X + (cy * (bx * bx + by * by) - by * (cx * cx + cy * cy)) / d;
            this.Center.Y = arc.Pt1.Y + (bx * (cx * cx + cy * cy) - cx * (bx * bx + by * by)) / d;

            Pt radius_1 = new Pt(arc.Pt1.X, arc.Pt1.Y);
            radius_1.MoveBy(-this.Center.X, -this.Center.Y);

            Pt radius_2 = new Pt(arc.Pt3.X, arc.Pt3.Y);
            radius_2.MoveBy(-this.Center.X, -this.Center.Y);

            this.AngleBegin = GeometryUtils.CartesianAngle(radius_1.X, radius_1.Y);
            this.AngleEnd = GeometryUtils.CartesianAngle(radius_2.X, radius_2.Y);

            Pt point = new Pt(arc.Pt2.X, arc.Pt2.Y);
            point.MoveBy(-this.Center.X, -this.Center.Y);

            double angle = GeometryUtils.CartesianAngle(point.X, point.Y);

            // The end angle and the middle angle are both brought into the turn just below
            // AngleBegin. Comparing them then tells which point is met first when sweeping from
            // Pt1 in decreasing angle.
            double endAngle = this.AngleEnd;
            if (endAngle < this.AngleBegin - 360.0)
            {
                endAngle += 360.0;
            }
            else if (endAngle > this.AngleBegin)
            {
                endAngle -= 360.0;
            }

            if (angle < this.AngleBegin - 360.0)
            {
                angle += 360.0;
            }
            else if (angle > this.AngleBegin)
            {
                angle -= 360.0;
            }

            // If Pt2 comes before Pt3 on that decreasing sweep, the arc runs the other way and the
            // ends swap. Take Pt1 at 0, Pt2 at 270 and Pt3 at 180: angle -90 exceeds endAngle
            // -180, so AngleBegin becomes 180 and AngleEnd 0. With Pt2 at 90 instead, -270 is
            // below -180 and the order stays.
            if (angle > endAngle)
            {
                double temp = this.AngleBegin;
                this.AngleBegin = this.AngleEnd;
                this.AngleEnd = temp;
            }
        }

        private void Calc(Circle circle)
        {
            Condition.Check(circle != null, "Circle is undefined.");
            Condition.Check(circle.Pt1 != null, "Pt1 is undefined.");
            Condition.Check(circle.Pt2 != null, "Pt2 is undefined.");

            // The center is the midpoint of the two diameter ends; for example (0,0) and (4,0)
            // give center (2,0) and radius 2.
            this.Center.X = (circle.Pt1.X + circle.Pt2.X) / 2;
            this.Center.Y = (circle.Pt1.Y + circle.Pt2.Y) / 2;

            this.Radius = GeometryUtils.GetDistanceBetweenPoints(circle.Pt1.X, circle.Pt1.Y, this.Center.X, this.Center.Y);

            this.AngleBegin = 0;
            this.AngleEnd = 360;
        }
    }
}
