using System;
using SDKImporter.Common.Geometry;
using SDKImporter.Zuken;

namespace CRLib.PCB
{
    /// <summary>
    /// Centre, radius and angles (degrees, 0 to 360) of a PCB arc. The arc runs counter-clockwise
    /// from AngleBegin to AngleEnd, so for a CW arc AngleBegin is the angle of its End point.
    /// </summary>
    internal class ArcCalculator
    {
        public CoordPoint Center { get; private set; }
        public double Radius { get; private set; }
        public double AngleBegin { get; private set; }
        public double AngleEnd { get; private set; }

        public ArcCalculator(Arc arc)
        {
            Condition.Check(arc != null, "Arc is undefined.");
            Condition.Check(arc.Begin != null, "Begin of arc is undefined.");
            Condition.Check(arc.End != null, "End of arc is undefined.");
            Condition.Check(arc.R.HasValue, "Radius is undefined.");

            Radius = arc.R.Value;
            Center = arc.PhysicalCenter ?? CalcCenter(arc);

            double angleBegin = GeometryUtils.CartesianAngle(arc.Begin.X - Center.X, arc.Begin.Y - Center.Y);
            double angleEnd = GeometryUtils.CartesianAngle(arc.End.X - Center.X, arc.End.Y - Center.Y);
            AngleBegin = arc.Direction == ArcDirection.CW ? angleEnd : angleBegin;
            AngleEnd = arc.Direction == ArcDirection.CW ? angleBegin : angleEnd;
        }

        /// <summary>
        /// The centre is a point at distance R from both ends. Of the two such points, the one
        /// nearer to the arc's Center point is taken when that is set; otherwise the one that makes
        /// the shorter arc in the arc's direction (left of Begin to End for CCW, right for CW). When
        /// no such point exists (R shorter than half the chord, or Begin equal to End) the Center
        /// point is used.
        /// </summary>
        private static CoordPoint CalcCenter(Arc arc)
        {
            Pt right;
            Pt left;
            int count = GeometryUtils.GetPossibleIntersectionOfTwoCircles(arc.Begin, arc.R.Value, arc.End, arc.R.Value, out right, out left);
            if (count == 0)
            {
                Condition.Check(arc.Center != null, "Center of arc is undefined.");
                return new CoordPoint(arc.Center.X, arc.Center.Y);
            }

            Pt center;
            if (count == 1)
            {
                center = right;
            }
            else if (arc.Center != null)
            {
                center = GeometryUtils.GetDistanceBetweenPoints(right, arc.Center) <= GeometryUtils.GetDistanceBetweenPoints(left, arc.Center) ? right : left;
            }
            else
            {
                center = arc.Direction == ArcDirection.CW ? right : left;
            }
            return new CoordPoint(center.X, center.Y);
        }
    }
}
