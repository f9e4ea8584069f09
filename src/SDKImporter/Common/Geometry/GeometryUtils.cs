/*
 * Plane geometry helpers in degrees and doubles over CRLib PCB and schematic points, holding no
 * state. Segment intersection first intersects the two infinite lines through slope and intercept,
 * and the segment variant then keeps that point only by an X-range test. The left and right
 * perpendicular and circle helpers wrap one general routine, call it with its outputs in swapped
 * order and pick one of them. Null is the usual result for "no point".
 */
using System;
using Pt = CRLib.PCB.Pt;
using SPt = CRLib.SCH.Pt;

namespace SDKImporter.Common.Geometry
{
    static class GeometryUtils
    {
        /// <summary>
        /// Equals 180 / pi, so an angle in radians times this value is in degrees.
        /// </summary>
        private const double RadiansToDegrees = 57.29577951308232;

        /// <summary>
        /// Returns the direction of (x, y) from the origin in degrees within [0, 360), choosing the
        /// quadrant by sign so that each arctangent takes a positive ratio and yields 0 to 90; e.g.
        /// (-1, 1) gives atan(1) = 45 plus 90 = 135.
        /// </summary>
        public static double CartesianAngle(double x, double y)
        {
            if (x > 0 && y > 0)
                return Math.Atan(y / x) * RadiansToDegrees;

            if (x < 0 && y > 0)
                return Math.Atan(-x / y) * RadiansToDegrees + 90;

            if (x < 0 && y < 0)
                return Math.Atan(y / x) * RadiansToDegrees + 180;

            if (x > 0 && y < 0)
                return Math.Atan(-x / y) * RadiansToDegrees + 270;

            if (x == 0 && y > 0)
                return 90;

            if (x < 0 && y == 0)
                return 180;

            if (x == 0 && y < 0)
                return 270;

            // Reached for points on the positive X axis and for the origin, both reported as 0
            // degrees.
            return 0;
        }

        /// <summary>
        /// Rotates (pointX, pointY) about the center with the standard rotation matrix and writes
        /// the result back through the ref parameters.
        /// </summary>
        public static void RotatePoint(double centerX, double centerY, double angle, ref double pointX, ref double pointY)
        {
            double alpha = EDP.Utils.DegreesToRadians(angle);
            double cosAlpha = Math.Cos(alpha);
            double sinAlpha = Math.Sin(alpha);
            double x = pointX - centerX;
            double y = pointY - centerY;
            // Only the rotated offset is rounded to a whole number; the center is added after
            // rounding, so a fractional center still shows in the result.
            pointX = centerX + Math.Round(x * cosAlpha - y * sinAlpha);
            pointY = centerY + Math.Round(x * sinAlpha + y * cosAlpha);
        }

        /// <summary>
        /// Moves the point along the ray from the origin through it by delta, lengthening the
        /// vector for positive delta; e.g. (3, 4) with delta 5 has cos 0.6 and sin 0.8, giving (6,
        /// 8). At the origin the angle is 0, so the point moves along +X.
        /// </summary>
        public static void IncVector(double x, double y, double delta, out double newX, out double newY)
        {
            double theta = EDP.Utils.DegreesToRadians(CartesianAngle(x, y));
            double dx = delta * Math.Cos(theta);
            double dy = delta * Math.Sin(theta);
            newX = x + dx;
            newY = y + dy;
        }

        /// <summary>
        /// Intersects the infinite lines through the two segments, not the segments themselves, and
        /// returns null when no single point exists: both lines vertical, or equal slopes, which
        /// includes overlapping lines.
        /// </summary>
        public static Pt GetPossibleIntersectionOfTwoSegments(Pt segment1Begin, Pt segment1End, Pt segment2Begin, Pt segment2End)
        {
            double x1 = segment1Begin.X;
            double y1 = segment1Begin.Y;
            double x2 = segment1End.X;
            double y2 = segment1End.Y;
            double x3 = segment2Begin.X;
            double y3 = segment2Begin.Y;
            double x4 = segment2End.X;
            double y4 = segment2End.Y;
            if (x1 > x2)
            {
                double swap = x1; x1 = x2; x2 = swap;
                swap = y1; y1 = y2; y2 = swap;
            }
            if (x3 > x4)
            {
                double swap = x3; x3 = x4; x4 = swap;
                swap = y3; y3 = y4; y4 = swap;
            }
            if (x1 == x2 && x3 == x4)
                return null;
            double a1, b1, x21, a2, b2, y21, x, y;
            // A vertical first line fixes x, so the answer is the second line's y = a2 * x + b2 at
            // that x.
            if (x1 == x2)
            {
                a2 = (y4 - y3) / (x4 - x3); b2 = y3 - a2 * x3;
                x = x1;
                y = a2 * x + b2;
                return new Pt(x, y);
            }
            if (x3 == x4)
            {
                a1 = (y2 - y1) / (x2 - x1); b1 = y1 - a1 * x1;
                x21 = x3;
                y21 = a1 * x21 + b1;
                return new Pt(x21, y21);
            }
            a1 = x2 != x1 ? (y2 - y1) / (x2 - x1) : 0;
            a2 = x4 != x3 ? (y4 - y3) / (x4 - x3) : 0;
            if (a1 == a2) return null;
            b1 = y1 - a1 * x1;
            // Solves a1 * x + b1 = a2 * x + b2 with b2 written out as y3 - a2 * x3; e.g.
            // (0,0)-(2,2) against (0,2)-(2,0) gives a1 = 1, b1 = 0, a2 = -1, so x = (2 - 0) / 2 =
            // 1 and y = 1.
            x = (y3 - a2 * x3 - b1) / (a1 - a2);
            y = a1 * x + b1;
            return new Pt(x, y);
        }

        /// <summary>
        /// Keeps the line intersection only when its X lies within the X span of both segments,
        /// endpoints included; Y is not compared.
        /// </summary>
        public static Pt GetIntersectionOfTwoSegments(Pt segment1Begin, Pt segment1End, Pt segment2Begin, Pt segment2End)
        {
            Pt intersection = GetPossibleIntersectionOfTwoSegments(segment1Begin, segment1End, segment2Begin, segment2End);
            if (intersection == null)
                return null;
            double x1 = segment1Begin.X;
            double x2 = segment1End.X;
            double x3 = segment2Begin.X;
            double x4 = segment2End.X;
            if (x1 > x2) { double swap = x1; x1 = x2; x2 = swap; }
            if (x3 > x4) { double swap = x3; x3 = x4; x4 = swap; }
            double x = intersection.X;
            if (x >= x1 && x <= x2 && x >= x3 && x <= x4)
                return intersection;
            return null;
        }

        /// <summary>
        /// Rounds the double distance with Math.Round, which sends exact halves to the even
        /// integer; (0,0) to (3,4) gives 5. Convert.ToInt32 throws OverflowException if the rounded
        /// value is outside the int range.
        /// </summary>
        public static int GetDistanceBetweenPoints(int x1, int y1, int x2, int y2)
        {
            return Convert.ToInt32(Math.Round(GetDistanceBetweenPoints((double)x1, (double)y1, (double)x2, (double)y2)));
        }

        public static double GetDistanceBetweenPoints(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double GetDistanceBetweenPoints(Pt pt1, Pt pt2)
        {
            return GetDistanceBetweenPoints(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        public static double GetDistanceBetweenPoints(SPt pt1, SPt pt2)
        {
            return GetDistanceBetweenPoints(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// Returns the point at distanceFromBegin along the unit vector (dx, dy) / length; the
        /// distance is not clamped, so larger or negative values land past either end. (0,0)-(10,0)
        /// with 4 gives (4,0), and a zero-length segment divides zero by zero and yields NaN
        /// coordinates.
        /// </summary>
        public static Pt GetPointOnSegment(Pt segmentBegin, Pt segmentEnd, double distanceFromBegin)
        {
            double dx = segmentEnd.X - segmentBegin.X;
            double dy = segmentEnd.Y - segmentBegin.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double sinX = dx / length;
            double sinY = dy / length;
            double length1 = distanceFromBegin;
            double l = length1 * sinX;
            double ll = length1 * sinY;
            double x1 = segmentBegin.X + l;
            double y1 = segmentBegin.Y + ll;
            return new Pt(x1, y1);
        }

        /// <summary>
        /// Places two points on the line through perpendicularPoint at right angles to the
        /// direction from segmentBeginPoint, each perpendicularLength / 2 away from it, so they are
        /// perpendicularLength apart.
        /// </summary>
        public static void GetPerpendicularInPoint(Pt segmentBeginPoint, Pt perpendicularPoint, double perpendicularLength, out Pt rightPoint, out Pt leftPoint)
        {
            double dx = perpendicularPoint.X - segmentBeginPoint.X;
            double dy = perpendicularPoint.Y - segmentBeginPoint.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double s = dx / length;
            double s2 = dy / length;

            double sinX = s;
            double sinY = s2;
            double cosY = sinX;

            double sinX1 = sinY;

            // (-sinY, sinX) is the unit direction turned a quarter turn counterclockwise;
            // rightPoint gets that offset and leftPoint its opposite, e.g. begin (0,0), point
            // (10,0), length 4 gives l = 0, ll = 2, right (10, 2), left (10, -2).
            double l = sinX1 * perpendicularLength / 2;
            double ll = cosY * perpendicularLength / 2;

            rightPoint = new Pt(perpendicularPoint.X - l, perpendicularPoint.Y + ll);
            leftPoint = new Pt(perpendicularPoint.X + l, perpendicularPoint.Y - ll);
        }

        public static Pt GetLeftPerpendicularInPoint(Pt segmentBeginPoint, Pt perpendicularPoint, double perpendicularLength)
        {
            Pt pt1, pt2;

            // Doubling the length puts each point a full perpendicularLength away, and the swapped
            // outputs put rightPoint into pt2, so this returns the counterclockwise-side point:
            // (0,0), (10,0), 3 gives (10, 3).
            GetPerpendicularInPoint(segmentBeginPoint, perpendicularPoint, perpendicularLength * 2, out pt2, out pt1);
            return pt2;
        }

        public static Pt GetRightPerpendicularInPoint(Pt segmentBeginPoint, Pt perpendicularPoint, double perpendicularLength)
        {
            Pt pt1, pt2;

            // Same call as the left variant; pt1 receives leftPoint, the clockwise-side point,
            // (10, -3) for the example above.
            GetPerpendicularInPoint(segmentBeginPoint, perpendicularPoint, perpendicularLength * 2, out pt2, out pt1);
            return pt1;
        }

        /// <summary>
        /// Returns how many points the two circles share, 0, 1 or 2, and fills the outputs, with
        /// null for each point not found.
        /// </summary>
        public static int GetPossibleIntersectionOfTwoCircles(Pt center1, double r1, Pt center2, double r2, out Pt first, out Pt second)
        {
            double xCenter1 = center1.X;
            double yCenter1 = center1.Y;
            double xCenter2 = center2.X;
            double yCenter2 = center2.Y;

            double distance = Math.Sqrt(Math.Pow(Math.Abs(xCenter1 - xCenter2), 2) + Math.Pow(Math.Abs(yCenter1 - yCenter2), 2));

            // A zero distance would divide by zero below, so concentric circles report no points,
            // as do circles farther apart than the sum of their radii.
            if (distance == 0 || distance > r1 + r2)
            {
                first = null;
                second = null;
                return 0;
            }

            // a is the distance from center1 to the midpoint of the common chord along the center
            // line, and h is half the chord; e.g. centers (0,0) and (8,0), both radius 5: a = 64 /
            // 16 = 4, h = 3, midpoint (4, 0).
            double a = (r1*r1 - r2*r2 + distance*distance)/(2*distance);
            double h = Math.Sqrt(Math.Pow(r1, 2) - Math.Pow(a, 2));
            double x2 = xCenter1 + a*(xCenter2 - xCenter1)/distance;
            double y2 = yCenter1 + a*(yCenter2 - yCenter1)/distance;

            // first is offset from the midpoint by h along the center line turned clockwise, (4,
            // -3) in the example; second takes the opposite offset, (4, 3).
            first = new Pt(x2 + h * (yCenter2 - yCenter1) / distance, y2 - h * (xCenter2 - xCenter1) / distance);

            // a equals r1 exactly when the circles just touch; h is then 0 and the single point is
            // first.
            if (a == r1)
            {
                second = null;
                return 1;
            }

            second = new Pt(x2 - h * (yCenter2 - yCenter1) / distance, y2 + h * (xCenter2 - xCenter1) / distance);
            return 2;
        }

        public static Pt GetLeftIntersectionOfTwoCircles(Pt center1, double r1, Pt center2, double r2)
        {
            Pt one, two;
            // The outputs are given in swapped order, so "one" receives the second point, which
            // is null when count is 1; the single touching point is then in "two".
            int count = GetPossibleIntersectionOfTwoCircles(center1, r1, center2, r2, out two, out one);
            return count == 1 ? two : one;
        }

        public static Pt GetRightIntersectionOfTwoCircles(Pt center1, double r1, Pt center2, double r2)
        {
            Pt one, two;
            // Outputs are swapped as in the left variant, so two holds first, the clockwise-side
            // point, which is also the touching point when count is 1; (4, -3) in the example
            // above.
            int count = GetPossibleIntersectionOfTwoCircles(center1, r1, center2, r2, out two, out one);
            if (count == 0)
                return null;
            return two;
        }
    }
}
