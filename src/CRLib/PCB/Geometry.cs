/*
 * Abstract base for board primitives, each anchored by a point Pt. DeepCopy builds a fresh object
 * of the same concrete type through CreateInstance and then lets CopyFrom fill it, so each
 * subclass overrides both and calls base.CopyFrom to clone Pt.
 */
using System.Collections.Generic;
using SDKImporter.Common.Geometry;

namespace CRLib.PCB
{
    internal abstract class Geometry
    {
        public Pt Pt { get; set; }

        public abstract CoordRect Rect();

        public abstract bool ShapeEquals(Geometry geometry);

        public abstract void RotateAboutPoint(Pt center, double angleInDegrees);

        public abstract Geometry CreateInstance();

        public Geometry DeepCopy()
        {
            Geometry geometry = CreateInstance();
            geometry.CopyFrom(this);
            return geometry;
        }

        public virtual void CopyFrom(Geometry geometry)
        {
            // A null Pt stays null; otherwise a separate copy of the point is made.
            Pt = ((geometry.Pt != null) ? (Pt)geometry.Pt.DeepCopy() : null);
        }

        public abstract void MoveBy(double x, double y);
    }

    internal class GeometryList : List<Geometry>
    {
    }

    internal class PrimitiveSize
    {
        private double? Width { get; set; }
        private double? Height { get; set; }
    }
}
