using System.Xml.Serialization;
using SDKImporter.Common.Geometry;

namespace CRLib.PCB
{
    /// <summary>
    /// Donut element.
    /// In Zuken CR5000 it is the DONUT element.
    /// </summary>
    internal class Donut : Geometry
    {
        /// <summary>
        /// Donut outer radius.
        /// In DSN file it is the OUT element in the DONUT element.
        /// </summary>
        public double? Out { get; set; }

        /// <summary>
        /// Donut inner radius.
        /// In DSN file it is the IN element in the DONUT element.
        /// </summary>
        public double? In { get; set; }

        public override CoordRect Rect()
        {
            // Out must have a value. For example, centre (0,0) with Out 5 gives x from -5 to 5 and
            // y from 5 down to -5; In does not affect the bounds.
            return new CoordRect(this.Pt.X - Out.Value, this.Pt.X + Out.Value, this.Pt.Y + Out.Value,
                this.Pt.Y - Out.Value);
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var donut = geometry as Donut;
            if (donut == null)
                return false;

            // Compares size only, so equal donuts at different positions count as equal.
            return this.Out == donut.Out && this.In == donut.In;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            this.Pt.RotateAboutPoint(center, angleInDegrees);
        }

        public override Geometry CreateInstance()
        {
            return new Donut();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var donut = geometry as Donut;
            if (donut == null)
                return;

            base.CopyFrom(donut);
            this.Out = donut.Out;
            this.In = donut.In;
        }

        public override void MoveBy(double x, double y)
        {
            this.Pt.MoveBy(x, y);
        }
    }
}
