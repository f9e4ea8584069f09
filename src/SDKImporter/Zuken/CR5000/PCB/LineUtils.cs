using System;
using System.Collections.Generic;
using System.Linq;

using SDKImporter.Common;
using SDKImporter.Common.Geometry;

using CRLib.PCB;

using EDP;
using Utils = EDP.Utils;

namespace SDKImporter.Zuken.CR5000.PCB
{
    internal static class LineUtils
    {
        #region PrepareVerticesForDrawing

        /// <summary>
        /// Corners marked as rounded are turned into arcs first, so dash splitting works on the
        /// final shape.
        /// </summary>
        public static void PrepareVerticesForDrawing(Line line, VertexList preparedVertices)
        {
            VertexList processedVertices = new VertexList();
            ProcessTarcs(line.Vertices, processedVertices);

            if (line.IsDashed())
            {
                VertexList dashedVertices = new VertexList();
                SplitVerticesToDashes(processedVertices, line.DashLine, dashedVertices);
                preparedVertices.AddRange(dashedVertices);
            }
            else
            {
                preparedVertices.AddRange(processedVertices);
            }
        }

        #endregion

        #region ProcessTarcs

        private static void ProcessTarcs(VertexList srcVertices, VertexList processedVertices)
        {
            for (int i = 0; i < srcVertices.Count; ++i)
            {
                var currVertex = srcVertices.ElementAt(i);

                var tarcPt = currVertex as Pt;
                if ((tarcPt == null) || (tarcPt.Tarc == null) || (tarcPt.Tarc.Value != true))
                {
                    processedVertices.Add(currVertex);
                    continue;
                }

                // The second argument of GetPoint appears to give the search direction for the
                // nearest point neighbour; null means none was found, and the list is then treated
                // as closed.
                var prevPt = srcVertices.GetPoint(i - 1, -1);
                var nextPt = srcVertices.GetPoint(i + 1, 1);

                // if vertex is first or last
                if (prevPt == null)
                {
                    // Wrap-around takes the last vertex; if it is an arc, its end point is the
                    // neighbour the corner meets.
                    var prevVertex = srcVertices.ElementAt(srcVertices.Count - 1);
                    if (prevVertex as Pt != null)
                    {
                        prevPt = prevVertex as Pt;
                    }
                    else if (prevVertex as Arc != null)
                    {
                        prevPt = (prevVertex as Arc).End; // previous vertex is an arc 
                    }
                }
                if (nextPt == null)
                {
                    var nextVertex = srcVertices.ElementAt(0);
                    if (nextVertex as Pt != null)
                    {
                        nextPt = nextVertex as Pt;
                    }
                    else if (nextVertex as Arc != null)
                    {
                        // For an arc after the corner, its begin point is where the rounded corner
                        // must end.
                        nextPt = (nextVertex as Arc).Begin; // next vertex is an arc 
                    }
                }

                var arc = ConvertTarcToArc2(tarcPt, prevPt, nextPt);
                processedVertices.Add(arc);
            }
        }

        #endregion

        #region SplitVerticesToDashes
        private static void SplitVerticesToDashes(VertexList verticesToProcess, DashLine dashLine, VertexList processedVertices)
        {
            Pt prevGoodPt = null;
            double dashOffset = 0;

            // A run of vertices is cut piece by piece, carrying the dash offset between pieces so
            // the pattern stays continuous over corners and arcs.
            foreach (Vertex v in verticesToProcess)
            {
                Arc arc = v as Arc;
                if (arc != null)
                {
                    // The straight gap between the last point and the arc start is dashed first;
                    // matching points are skipped because a zero-length track throws.
                    if (prevGoodPt != null && prevGoodPt.ShapeEquals(arc.Begin) == false)
                    {
                        dashOffset = SplitTrackToDashes(prevGoodPt, arc.Begin, dashLine, dashOffset, processedVertices);
                    }
                    else if (prevGoodPt != null)
                    {
                        // The point the arc begins at still gives its width; the pen is lifted
                        // after it, as the first dash may start past an owed blank.
                        processedVertices.Add(prevGoodPt);
                        processedVertices.Add(null);
                    }

                    dashOffset = SplitArcToDashes(arc, dashLine, dashOffset, processedVertices);
                    prevGoodPt = arc.End;

                    continue;
                }

                Pt pt = v as Pt;
                if (pt != null)
                {
                    if (prevGoodPt != null && prevGoodPt.ShapeEquals(pt) == false)
                    {
                        dashOffset = SplitTrackToDashes(prevGoodPt, pt, dashLine, dashOffset, processedVertices);
                    }

                    prevGoodPt = pt;

                    continue;
                }

                // Only points and arcs are expected in the list.
                throw new ZukenException("Unknown Vertex Type: " + v.GetType());
            }
        }

        private static double SplitTrackToDashes(Pt begin, Pt end, DashLine dashLine, double offset, VertexList vertexList)
        {
            Condition.Check(dashLine != null, "DashLine is undefined.");
            Condition.Check(dashLine.Dash.HasValue, "Dash is undefined.");
            Condition.Check(dashLine.Blank.HasValue, "Blank is undefined.");

            double dX = end.X - begin.X;
            double dY = end.Y - begin.Y;
            double dTotal = Math.Sqrt(Math.Pow(dX, 2) + Math.Pow(dY, 2));

            if (dTotal == 0)
            {
                throw new ZukenException(string.Format(
                    "Cannot split track with zero length (begin: [{0}, {1}] end: [{2}, {3}])" , begin.X, begin.Y, end.X, end.Y));
            }

            double xCoef = dX / dTotal;
            double yCoef = dY / dTotal;

            // A blank still owed from the previous segment is skipped first, so the first dash
            // starts after it; the begin point is still written, with the pen lifted after it, so
            // its width is passed on. A segment no longer than that blank draws nothing else and
            // passes the rest of the blank on.
            if (offset > 0)
            {
                vertexList.Add(begin);
                vertexList.Add(null);
                if (offset >= dTotal)
                {
                    return offset - dTotal;
                }
                begin = new Pt(begin.X + offset * xCoef, begin.Y + offset * yCoef);
                offset = 0;
            }
            vertexList.Add(begin);
            Pt lastPt = begin;

            double minX = Math.Min(begin.X, end.X), maxX = Math.Max(begin.X, end.X);
            double minY = Math.Min(begin.Y, end.Y), maxY = Math.Max(begin.Y, end.Y);
            // The carried offset is added to the first dash: a negative value (the part of a dash
            // already drawn on the previous segment) shortens it.
            double currentLength = dashLine.Dash.Value + offset;
            bool isLastDash = true;

            while (true)
            {
                double dXcurr = currentLength * xCoef;
                double dYcurr = currentLength * yCoef;

                // check whether next point will be outside of a boundary box (defined by easting and northing)
                if (lastPt.X + dXcurr < minX || lastPt.X + dXcurr > maxX || 
                    lastPt.Y + dYcurr < minY || lastPt.Y + dYcurr > maxY)
                {
                    break;
                }

                lastPt = new Pt(lastPt.X + dXcurr, lastPt.Y + dYcurr);
                vertexList.Add(lastPt);
                isLastDash = false;

                currentLength = dashLine.Dash.Value;
                offset = 0;
                // A null entry ends the current dash, so the drawing code lifts the pen between
                // dashes.
                vertexList.Add(null);

                dXcurr = dashLine.Blank.Value * xCoef;
                dYcurr = dashLine.Blank.Value * yCoef;

                // check coordinates again
                if (lastPt.X + dXcurr < minX || lastPt.X + dXcurr > maxX ||
                    lastPt.Y + dYcurr < minY || lastPt.Y + dYcurr > maxY)
                {
                    break;
                }
                
                lastPt = new Pt(lastPt.X + dXcurr, lastPt.Y + dYcurr);
                vertexList.Add(lastPt);
                isLastDash = true;
            }

            // calculate remaining length
            double remainingLength = Math.Sqrt(Math.Pow(end.X - lastPt.X, 2) + Math.Pow(end.Y - lastPt.Y, 2));

            double result;

            // if last dash was drawn put end point to vertex list and return negative remaining length
            if (isLastDash)
            {
                vertexList.Add(end);
                // Negative result means the dash is still open at the end point, with this much of
                // it drawn (on earlier pieces too while no dash has ended); the next segment starts
                // its first dash shorter by this amount so the dash pattern runs on across corners.
                result = offset - remainingLength;
            }
            else
            {// otherwise return positive blank length minus remaining length
                // Positive result is the part of the blank not yet used; e.g. blank 2 with 0.5
                // left before the end returns 1.5, which delays the first dash of the next segment
                // by that much.
                result = dashLine.Blank.Value - remainingLength;
            }

            return result;
        }

        private static double SplitArcToDashes(Arc arc, DashLine dashLine, double offset, VertexList vertexList)
        {
            Condition.Check(dashLine != null, "DashLine is undefined.");
            Condition.Check(dashLine.Dash.HasValue, "Dash is undefined.");
            Condition.Check(dashLine.Blank.HasValue, "Blank is undefined.");
            Condition.Check(arc != null, "Arc is undefined.");
            Condition.Check(arc.R.HasValue, "Arc radius is undefined.");

            ArcCalculator arcCalculator = new ArcCalculator(arc);
            // The dashes run from Begin in the arc's direction. A clockwise arc is walked with its
            // angles negated (mirrored about the centre), so adding angles still sweeps it, and
            // sign turns them back into points.
            double sign = arc.Direction == ArcDirection.CW ? -1 : 1;

            Pt arcBeginPoint = arc.Begin;

            double startAngle = sign * GeometryUtils.CartesianAngle(arc.Begin.X - arcCalculator.Center.X, arc.Begin.Y - arcCalculator.Center.Y);
            double arcEndAngle = sign * GeometryUtils.CartesianAngle(arc.End.X - arcCalculator.Center.X, arc.End.Y - arcCalculator.Center.Y);
            // The end angle is unwrapped to lie above the start angle so sweeping
            // counter-clockwise by adding angles reaches it; e.g. begin 350 and end 10 becomes an
            // end of 370.
            double endAngle = (arcEndAngle <= startAngle) ? (arcEndAngle + 360) : (arcEndAngle);
            // As in the straight case, a blank still owed is skipped first; the begin point is
            // still written, with the pen lifted after it, so its width is passed on.
            if (offset > 0)
            {
                vertexList.Add(arc.Begin);
                vertexList.Add(null);
                double blankAngle = Utils.RadiansToDegrees(offset / arc.R.Value);
                if (startAngle + blankAngle >= endAngle)
                {
                    return offset - arc.R.Value * Utils.DegreesToRadians(endAngle - startAngle);
                }
                startAngle += blankAngle;
                arcBeginPoint = PointOnArc(arc, arcCalculator.Center, sign, startAngle);
                offset = 0;
            }
            double currentLength = dashLine.Dash.Value + offset;
            // As in the straight case, an arc too short for its first dash is drawn whole.
            bool isLastDash = true;

            while (true)
            {
                // Arc length over radius gives the swept angle; e.g. length 3 on radius 6 is 0.5
                // rad, about 28.6 degrees.
                double dAngle = Utils.RadiansToDegrees(currentLength / arc.R.Value);

                if (startAngle + dAngle >= endAngle)
                {
                    break;
                }

                startAngle += dAngle;
                currentLength = dashLine.Dash.Value;
                offset = 0;

                Pt arcEndPoint = PointOnArc(arc, arcCalculator.Center, sign, startAngle);

                // Each dash piece keeps the arc's direction, so pieces follow the growing start
                // angle.
                Arc newArc = new CRLib.PCB.Arc()
                {
                    Direction = arc.Direction,
                    Begin = arcBeginPoint,
                    End = arcEndPoint,
                    PhysicalCenter = arcCalculator.Center,
                    R = arc.R,
                };

                vertexList.Add(newArc);
                vertexList.Add(null);
                isLastDash = false;

                dAngle = Utils.RadiansToDegrees(dashLine.Blank.Value / arc.R.Value);

                if (startAngle + dAngle >= endAngle)
                {
                    break;
                }

                startAngle += dAngle;


                arcBeginPoint = PointOnArc(arc, arcCalculator.Center, sign, startAngle);
                isLastDash = true;
            }

            // calculate remaining length
            double dAngleFinal = endAngle - startAngle;
            // The remaining sweep converted back to arc length is handled the same way as for
            // straight tracks.
            double remainingLength = arc.R.Value*Utils.DegreesToRadians(dAngleFinal);

            double result;

            // if last dash was drawn put end point to vertex list and return negative remaining length
            if (isLastDash)
            {
                Arc newArc = new CRLib.PCB.Arc()
                {
                    Direction = arc.Direction,
                    Begin = arcBeginPoint,
                    End = arc.End,
                    PhysicalCenter = arcCalculator.Center,
                    R = arc.R,
                };

                vertexList.Add(newArc);
                result = offset - remainingLength;
            }
            else
            {// otherwise return positive blank length minus remaining length
                result = dashLine.Blank.Value - remainingLength;
            }

            return result;
        }

        /// <summary>
        /// The point of the arc at the given angle, with the angle negated (sign -1) for a
        /// clockwise arc.
        /// </summary>
        private static Pt PointOnArc(Arc arc, CRLib.CoordPoint center, double sign, double angle)
        {
            return new Pt(arc.R.Value * Math.Cos(Utils.DegreesToRadians(angle)) + center.X,
                sign * arc.R.Value * Math.Sin(Utils.DegreesToRadians(angle)) + center.Y);
        }

        #endregion
        
        #region Helping methods

        /// <summary>
        /// Builds the fillet arc for a rounded corner at currPt between the lines to prevPt and
        /// nextPt, with the radius taken from the corner's tarc data.
        /// </summary>
        private static Arc ConvertTarcToArc2(Pt currPt, Pt prevPt, Pt nextPt)
        {
            Condition.Check(currPt != null, "currPt is not assigned.");
            Condition.Check(prevPt != null, "prevPt is not assigned.");
            Condition.Check(nextPt != null, "nextPt is not assigned.");
            Condition.Check(currPt.Tarc != null, "currPt tarc is not assigned.");
            Condition.Check(currPt.Tarc.R.HasValue, "currPt tarc radius is not assigned.");

            double beginX, beginY, endX, endY;

            double prevAngle = GeometryUtils.CartesianAngle(prevPt.X - currPt.X, prevPt.Y - currPt.Y);
            double nextAngle = GeometryUtils.CartesianAngle(nextPt.X - currPt.X, nextPt.Y - currPt.Y);

            // Both directions are moved into the range -180 to 180 so their difference and mean
            // can be compared directly.
            if (prevAngle > 180)
            {
                prevAngle -= 360;
            }
            if (nextAngle > 180)
            {
                nextAngle -= 360;
            }

            // angle between the two neighbouring points, seen from the current point
            double posAlpha = Math.Abs(nextAngle - prevAngle);
            // The corner angle is kept at most 180 degrees, measured the short way between the two
            // lines.
            if (posAlpha > 180)
            {
                posAlpha = 360 - posAlpha;
            }


            // half angle, reduced to at most 90 degrees
            double alpha = posAlpha / 2;
            while (alpha > 90)
            {
                alpha -= 90;
            }

            // length b
            double b = currPt.Tarc.R.Value * Math.Tan(Utils.DegreesToRadians(90 - alpha));

            // distances to points
            double currPrevDiff = GeometryUtils.GetDistanceBetweenPoints(prevPt.X, prevPt.Y, currPt.X, currPt.Y);
            double currNextDiff = GeometryUtils.GetDistanceBetweenPoints(nextPt.X, nextPt.Y, currPt.X, currPt.Y);

            // length a
            double a1 = currPrevDiff - b;
            double a2 = currNextDiff - b;

            // coordinates of the begin point of the arc
            beginX = ((a1 * currPt.X + b * prevPt.X) / (a1 + b));
            beginY = ((a1 * currPt.Y + b * prevPt.Y) / (a1 + b));

            // coordinates of the end point of the arc
            endX = ((a2 * currPt.X + b * nextPt.X) / (a2 + b));
            endY = ((a2 * currPt.Y + b * nextPt.Y) / (a2 + b));

            int c1x = 1, c1y = 1;

            double secAngle = nextAngle + prevAngle;
            secAngle /= 2;
            // When the two directions are more than 180 apart, their plain mean points away from
            // the corner, so it is turned by 180.
            if (Math.Abs(nextAngle - prevAngle) > 180)
            {
                secAngle += 180;
            }
            if (secAngle < 0)
            {
                secAngle += 360;
            }

            // The signs pick the quadrant of the bisector, so the center is placed inside the
            // corner.
            if (secAngle >= 0 && secAngle <= 90)
            {
                c1x = 1;
                c1y = 1;
            }
            else if (secAngle >= 90 && secAngle <= 180)
            {
                c1x = -1;
                c1y = 1;
            }
            else if (secAngle >= 180 && secAngle <= 270)
            {
                c1x = -1;
                c1y = -1;
            }
            else if (secAngle >= 270 && secAngle <= 360)
            {
                c1x = 1;
                c1y = -1;
            }

            // length of p
            double p = Math.Sqrt(Math.Pow(b, 2) + Math.Pow(currPt.Tarc.R.Value, 2));

            // x & y coordinates of the center of the arc

            double cX, cY;

            double greaterAngle = Math.Abs(nextAngle + prevAngle);
            greaterAngle /= 2;

            while (greaterAngle > 90)
            {
                greaterAngle -= 180;
            }

            greaterAngle = Math.Abs(greaterAngle);

            // Rounded to the ninth decimal, not to whole units: a footprint's units are
            // millimetres.
            cX = Math.Round(p * Math.Cos(Utils.DegreesToRadians(greaterAngle)), 9);
            cY = Math.Round(p * Math.Sin(Utils.DegreesToRadians(greaterAngle)), 9);

            CRLib.PCB.Arc resultArc = new Arc();

            resultArc.Begin = new Pt(beginX, beginY);
            resultArc.End = new Pt(endX, endY);
            resultArc.R = currPt.Tarc.R;

            // The turn direction depends on whether the short way between the two directions
            // crosses the -180/180 seam.
            if (Math.Abs(nextAngle - prevAngle) > 180)
            {
                resultArc.Direction = (nextAngle > prevAngle) ? ArcDirection.CCW : ArcDirection.CW;
            }
            else
            {
                resultArc.Direction = (nextAngle > prevAngle) ? ArcDirection.CW : ArcDirection.CCW;
            }
            resultArc.PhysicalCenter = new CRLib.CoordPoint(c1x*cX + currPt.X, c1y*cY + currPt.Y);

            return resultArc;
        }

        #endregion
    }
}
