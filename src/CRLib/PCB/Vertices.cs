/*
 * Defines the two kinds of path vertex, a point Pt and an arc Arc, behind a common Vertex contract
 * for bounds, shape equality, rotation, translation and deep copy. VertexList folds these
 * operations over an ordered sequence. Arc holds its Begin, Center and End as Pt objects, so
 * moving or rotating an arc moves those three points. Tarc and Fillet are plain data attached to a
 * Pt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDKImporter.Common.Geometry;
using SDKImporter.Zuken;

namespace CRLib.PCB
{
    internal abstract class Vertex
    {
        public abstract CoordRect Rect();

        public abstract bool ShapeEquals(Vertex vertex);

        public abstract void RotateAboutPoint(Pt center, double angleInDegrees);

        public abstract Vertex DeepCopy();

        public abstract void MoveBy(double x, double y);

    }

    internal class Tarc
    {
        public bool? Value { get; set; }
        public double? R { get; set; }
    }

    internal class Pt : Vertex
    {
        /// <summary>
        /// Coordinates live in a CoordPoint; X and Y read and write through to it, so changing X
        /// changes Point.X.
        /// </summary>
        public CoordPoint Point { get; private set; }
        public double X
        {
            set
            {
                Point.X = value;
            }
            get
            {
                return Point.X;
            }
        }
        public double Y
        {
            set
            {
                Point.Y = value;
            }
            get
            {
                return Point.Y;
            }
        }
        public double? Width { get; set; }
        public Tarc Tarc { get; set; }
        public Fillet Fillet { get; set; }

        public override CoordRect Rect()
        {
            return new CoordRect(X, X, Y, Y);
        }

        /// <summary>
        /// Coordinates are compared exactly with ==, so tiny floating-point differences make points
        /// unequal; Width, Tarc and Fillet play no part.
        /// </summary>
        public override bool ShapeEquals(Vertex vertex)
        {
            if (vertex is Pt)
            {
                var vx = (Pt)vertex;

                return (X == vx.X && Y == vx.Y);
            }

            return false;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            // Properties can't be passed by ref, so the coordinates go through locals and are
            // written back after rotation.
            var x = this.X;
            var y = this.Y;
            GeometryUtils.RotatePoint(center.X, center.Y, angleInDegrees, ref x, ref y);
            X = x;
            Y = y;
        }

        public override Vertex DeepCopy()
        {
            return new Pt(X, Y);
        }

        public override void MoveBy(double x, double y)
        {
            X += x;
            Y += y;
        }

        public override string ToString()
        {
            return String.Format("Pt in [{0}, {1}]", X, Y);
        }

        public Pt(double x, double y)
        {
            Point = new CoordPoint(x, y);
        }

        public Pt(double x, double y, double w)
        {
            Point = new CoordPoint(x, y);
            Width = w;
        }

    }

    internal class Arc : Vertex
    {
        public ArcDirection Direction { get; set; }
        public double? R { get; set; }
        public Pt Begin { get; set; }
        public Pt Center { get; set; }
        public Pt End { get; set; }
        public CoordPoint PhysicalCenter { get; set; }

        public override CoordRect Rect()
        {
            // R.Value is read below for the extreme points, so an unset radius is rejected before
            // any work is done.
            Condition.Check(R.HasValue, "Radius is undefined.");
            var calc = new ArcCalculator(this);

            var vertices = new VertexList();

            Pt begin = null;
            Pt end = null;
            // The centre used for the box comes from ArcCalculator rather than from the Center
            // field.
            CoordPoint center = calc.Center;

            // Swapping the ends for CCW lets the tests below treat every arc as running clockwise
            // from begin to end; an unknown direction yields null instead of a rectangle.
            switch (Direction)
            {
                case ArcDirection.CCW:
                    begin = End;
                    end = Begin;
                    break;
                case ArcDirection.CW:
                    begin = Begin;
                    end = End;
                    break;
                default:
                    return null;
            }

            // An arc crosses the vertical line through the centre when begin and end have x
            // offsets of opposite sign, which makes their product negative; the y test does the
            // same for the horizontal line. Zero offsets give a zero product and count as no
            // crossing.
            var hasXInsect = ((begin.X - center.X) * (end.X - center.X)) < 0;
            var hasYInsect = ((begin.Y - center.Y) * (end.Y - center.Y)) < 0;

            var hasNInsect = false;
            var hasPInsect = false;
            var hasWInsect = false;
            var hasEInsect = false;

            if (hasYInsect)
            {
                hasNInsect = (begin.Y > end.Y);
                hasPInsect = (begin.Y < end.Y);
            }
            else
            {
                hasNInsect = (((begin.Y < center.Y) && (begin.X < end.X)) || ((begin.Y > center.Y) && (begin.X > end.X)));
                hasPInsect = (((begin.Y < center.Y) && (begin.X < end.X)) || ((begin.Y > center.Y) && (begin.X > end.X)));
            }

            if (hasXInsect)
            {
                hasWInsect = (begin.X < end.X);
                hasEInsect = (begin.X > end.X);
            }
            else
            {
                hasWInsect = (((begin.X < center.X) && (begin.Y > end.Y)) || ((begin.X > center.X) && (begin.Y < end.Y)));
                hasEInsect = (((begin.X < center.X) && (begin.Y > end.Y)) || ((begin.X > center.X) && (begin.Y < end.Y)));
            }

            // The box is built from begin, end and whichever axis extreme points are flagged.
            // Example: centre (0, 0), R 1, clockwise from (0, 1) to (0, -1): only the y offsets
            // differ in sign and begin.Y > end.Y, so (1, 0) is added, and the box spans X 0..1 and
            // Y -1..1.
            vertices.Add(begin);

            if (hasNInsect)
            {
                vertices.Add(new Pt(center.X + R.Value, center.Y));
            }

            if (hasPInsect)
            {
                vertices.Add(new Pt(center.X - R.Value, center.Y));
            }

            if (hasWInsect)
            {
                vertices.Add(new Pt(center.X, center.Y + R.Value));
            }

            if (hasEInsect)
            {
                vertices.Add(new Pt(center.X, center.Y - R.Value));
            }

            vertices.Add(end);

            return vertices.Rect();
        }

        public override bool ShapeEquals(Vertex vertex)
        {
            if (vertex is Arc)
            {
                var vx = (Arc)vertex;

                // All three points and R must match; Direction and PhysicalCenter aren't compared.
                if (Begin.ShapeEquals(vx.Begin) && Center.ShapeEquals(vx.Center) && End.ShapeEquals(vx.End))
                {
                    return (R == vx.R);
                }
            }

            return false;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            Begin.RotateAboutPoint(center, angleInDegrees);
            Center.RotateAboutPoint(center, angleInDegrees);
            End.RotateAboutPoint(center, angleInDegrees);
        }

        public override Vertex DeepCopy()
        {
            // Each point is cloned and PhysicalCenter is copied only when set, so the copy shares
            // no point objects with the source.
            return new Arc()
            {
                Direction = Direction,
                R = R,
                Begin = (Pt)Begin.DeepCopy(),
                Center = (Pt)Center.DeepCopy(),
                End = (Pt)End.DeepCopy(),
                PhysicalCenter = (PhysicalCenter != null) ? PhysicalCenter.DeepCopy() : null
            };
        }

        public override void MoveBy(double x, double y)
        {
            Begin.MoveBy(x, y);
            Center.MoveBy(x, y);
            End.MoveBy(x, y);
        }
    }

    internal class VertexList : List<Vertex>
    {
        public CoordRect Rect()
        {
            // An empty list yields the rectangle from CoordRect's default constructor.
            var result = new CoordRect();
            foreach (var vx in this)
            {
                result.Extend(vx.Rect());
            }
            return result;
        }

        public bool ShapeEquals(VertexList vertexList)
        {
            // Lists match only with equal counts and pairwise equal vertices in the same order, so
            // the same path starting at another vertex is unequal.
            if (Count != vertexList.Count)
            {
                return false;
            }

            for (var i = 0; i < Count; ++i)
            {
                var vertex = this.ElementAt(i);
                var vx = vertexList.ElementAt(i);

                if (!vertex.ShapeEquals(vx))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the point at index, or for an arc one of its points: a negative direction gives
        /// End, a positive one gives Begin, and zero gives Center. An index outside 0..Count-1, or
        /// another vertex type, gives null.
        /// </summary>
        public Pt GetPoint(int index, int direction)
        {
            if (index >= 0 && index < Count)
            {
                if (this[index] is Pt)
                {
                    return (Pt)this[index];
                }
                else if (this[index] is Arc)
                {
                    if (direction < 0)
                    {
                        return ((Arc)this[index]).End;
                    }
                    else if (direction > 0)
                    {
                        return ((Arc)this[index]).Begin;
                    }
                    else
                    {
                        return ((Arc)this[index]).Center;
                    }
                }
            }
            return null;

        }
    }

    /// <summary>
    /// Plain data for a fillet: its type, its direction, and optional width and length values.
    /// </summary>
    internal class Fillet
    {
        private FilletType type;
        private FilletDir dir;


        public FilletType Type
        {
            get { return type; }
            set { type = value; }
        }
        public FilletDir Dir
        {
            get { return dir; }
            set { dir = value; }
        }
        public double? FilletWidth { get; set; }
        public double? Length { get; set; }
        public double? Width { get; set; }
    }
}
