/*
 * Axis-aligned bounding box with Y growing upward, so Top is at least Bottom once set. The default
 * constructor stores a sentinel that IsUndefined recognises: Left and Bottom at Double.MinValue,
 * Right and Top at Double.MaxValue. Extend replaces that sentinel with the first real extents and
 * takes unions after that, so callers can start empty and grow the box one part at a time. MoveBy
 * and RotateBy shift the box in place, and IsCrossed and IsIncluded test it against another box or
 * a point.
 */
using System;
using SDKImporter.Common.Geometry;

namespace CRLib
{
    internal class CoordRect
    {
        public Double Left { get; set; }
        public Double Right { get; set; }
        public Double Top { get; set; }
        public Double Bottom { get; set; }

        /// <summary>
        /// The sentinel spans every finite coordinate, so test IsUndefined instead of reading the
        /// sides of a fresh box.
        /// </summary>
        public CoordRect()
        {
            this.Left = Double.MinValue;
            this.Right = Double.MaxValue;
            this.Top = Double.MaxValue;
            this.Bottom = Double.MinValue;
        }

        public CoordRect(Double left, Double right, Double top, Double bottom)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        public bool IsUndefined()
        {
            return (this.Left == Double.MinValue) && (this.Right == Double.MaxValue) && (this.Top == Double.MaxValue) && (this.Bottom == Double.MinValue);
        }

        public void Extend(Double left, Double right, Double top, Double bottom)
        {
            // Without this branch the union with the sentinel would keep its extreme sides and
            // swallow every real value.
            if (IsUndefined())
            {
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
                return;
            }

            Left = Math.Min(Left, left);
            Right = Math.Max(Right, right);
            Top = Math.Max(Top, top);
            Bottom = Math.Min(Bottom, bottom);
        }

        public void Extend(CoordRect rect)
        {
            // An empty box contributes nothing here; passing its sentinel sides on would widen the
            // union out to the sentinel's limits.
            if (rect.IsUndefined()) return;
            Extend(rect.Left, rect.Right, rect.Top, rect.Bottom);
        }

        public void MoveBy(Double x, Double y)
        {
            this.Left += x;
            this.Right += x;
            this.Top += y;
            this.Bottom += y;
        }

        public bool IsCrossed(CoordRect rect)
        {
            // True when the two boxes are apart on some side, for example when this Bottom is 5
            // and rect Top is 3. Overlapping boxes and boxes that only touch at an edge give
            // false.
            return (this.Bottom > rect.Top) || (this.Top < rect.Bottom) || (this.Right < rect.Left) || (this.Left > rect.Right);
        }

        public bool IsIncluded(CoordPoint point)
        {
            return point.X <= this.Right && point.X >= this.Left && point.Y <= this.Top && point.Y >= this.Bottom;
        }

        /// <summary>
        /// Only the box's center is turned about center by angle, and the box moves by that
        /// center's displacement while keeping its size. At 90 and 270 degrees the width and height
        /// also trade places.
        /// </summary>
        public void RotateBy(CoordPoint center, double angle)
        {
            var thisPoint = new CoordPoint((this.Right + this.Left) / 2, (this.Top + this.Bottom) / 2);
            var x = thisPoint.X;
            var y = thisPoint.Y;

            GeometryUtils.RotatePoint(center.X, center.Y, angle, ref x, ref y);

            var newPoint = new CoordPoint(x, y);

            var dx = newPoint.X - thisPoint.X;
            var dy = newPoint.Y - thisPoint.Y;

            this.Left += dx;
            this.Right += dx;

            this.Top += dy;
            this.Bottom += dy;

            if (angle == 90 || angle == 270)
            {
                var top = this.Top;
                var bottom = this.Bottom;
                var left = this.Left;
                var right = this.Right;

                // The top-right and bottom-left corners are turned a quarter turn about the new
                // center and then reassigned, which swaps the extents: a box 4 wide and 2 tall
                // ends up 2 wide and 4 tall.
                GeometryUtils.RotatePoint(newPoint.X, newPoint.Y, 90, ref right, ref top);
                GeometryUtils.RotatePoint(newPoint.X, newPoint.Y, 90, ref left, ref bottom);

                this.Top = top;
                this.Left = right;
                this.Bottom = bottom;
                this.Right = left;
            }
        }
    }
}
