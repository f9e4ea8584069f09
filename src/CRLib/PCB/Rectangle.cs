using System.Xml.Serialization;
using SDKImporter.Common.Geometry;

namespace CRLib.PCB
{
    /// <summary>
    /// Rectangle geometry.
    /// In DSN file it is the RECTANGLE element.
    /// </summary>
    internal class Rectangle : Geometry
    {
        /// <summary>
        /// Rectangle width.
        /// In DSN file it is the WIDTH element in RECTANGLE element.
        /// </summary>
        public double? Width { get; set; }

        /// <summary>
        /// Rectangle height.
        /// In DSN file it is the HEIGHT element in RECTANGLE element.
        /// </summary>
        public double? Height { get; set; }

        /// <summary>
        /// Rotation angle around axis Z in degree.
        /// In DSN file it is the RANGLE element in RECTANGLE element.
        /// </summary>
        public double? RAngle { get; set; }

        /// <summary>
        /// Outline width.
        /// In DSN file it is the OUTLINE element in RECTANGLE element.
        /// </summary>
        public double? OutlineWidth { get; set; }

        /// <summary>
        /// Fill width.
        /// In DSN file it is the FILL element in RECTANGLE element.
        /// </summary>
        public double? FillWidth { get; set; }

        /// <summary>
        /// Fill angle.
        /// In DSN file it is the FANGLE element in RECTANGLE element.
        /// </summary>
        public double? FillAngle { get; set; }

        /// <summary>
        /// Gets the rectangle of this geometry.
        /// </summary>
        /// <returns></returns>
        public override CoordRect Rect()
        {
            // Ignores RAngle, so a rotated rectangle gets its unrotated box. Width and Height must
            // have values. CoordRect arguments are passed as left, right, top, bottom, matching
            // the other shapes.
            return new CoordRect(this.Pt.X - Width.Value / 2.0, this.Pt.X + Width.Value / 2.0,
                    this.Pt.Y + Height.Value / 2.0, this.Pt.Y - Height.Value / 2.0);
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var rectangle = geometry as Rectangle;
            if (rectangle == null)
                return false;

            // Compares size and angle only, not position. Two null angles count as equal.
            return this.Width == rectangle.Width &&
                this.Height == rectangle.Height &&
                this.RAngle == rectangle.RAngle;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            this.Pt.RotateAboutPoint(center, angleInDegrees);
            // The angle passed in is added to RAngle. Rotating a rectangle at 30 by 90 leaves it
            // at 120.
            this.RAngle = (this.RAngle ?? 0) + angleInDegrees;
        }

        public override Geometry CreateInstance()
        {
            return new Rectangle();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var rect = geometry as Rectangle;
            if (rect == null)
                return;

            base.CopyFrom(rect);
            this.Width = rect.Width;
            this.Height = rect.Height;
            this.RAngle = rect.RAngle;
            this.OutlineWidth = rect.OutlineWidth;
            this.FillWidth = rect.FillWidth;
            this.FillAngle = rect.FillAngle;
        }

        public VertexList ContourVertices()
        {
            var points = new VertexList();
            // Corners run counter-clockwise from the bottom left. For example, centre (0,0), Width
            // 4 and Height 2 give (-2,-1), (-2,1), (2,1), (2,-1) before rotation.
            points.Add(new Pt(this.Pt.X - Width.Value / 2.0, this.Pt.Y - Height.Value / 2.0));
            points.Add(new Pt(this.Pt.X - Width.Value / 2.0, this.Pt.Y + Height.Value / 2.0));
            points.Add(new Pt(this.Pt.X + Width.Value / 2.0, this.Pt.Y + Height.Value / 2.0));
            points.Add(new Pt(this.Pt.X + Width.Value / 2.0, this.Pt.Y - Height.Value / 2.0));

            // Only ContourVertices applies RAngle. Rect and X1 to Y2 stay axis-aligned.
            if (RAngle.HasValue)
            {
                foreach (var vertex in points)
                    vertex.RotateAboutPoint(this.Pt, RAngle.Value);
            }

            return points;
        }

        /// <summary>
        /// X1, Y1, X2 and Y2 are the unrotated edges around Pt, matching Rect.
        /// </summary>
        public double X1
        {
            get
            {
                return this.Pt.X - Width.Value / 2.0;
            }
        }

        public double Y1
        {
            get
            {
                return this.Pt.Y - Height.Value / 2.0;
            }
        }

        public double X2
        {
            get
            {
                return this.Pt.X + Width.Value / 2.0;
            }
        }

        public double Y2
        {
            get
            {
                return this.Pt.Y + Height.Value / 2.0;
            }
        }

        public override void MoveBy(double x, double y)
        {
            this.Pt.MoveBy(x, y);
        }
    }
}
