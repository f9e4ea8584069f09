using System;
using System.Xml.Serialization;
using SDKImporter.Common.Geometry;

namespace CRLib.PCB
{
    /// <summary>
    /// Arrow type element.
    /// In Zuken CR5000 it is the ARW and AARW elements in the DIMENSION element.
    /// </summary>
    internal class Arrow
    {
        /// <summary>
        /// Arrow shape.
        /// </summary>
        public DimArrowShape ArrowShape { get; set; }

        /// <summary>
        /// Arrow position.
        /// In DSN file it is the PT element in the ARW and AARW elements.
        /// </summary>
        public Pt ArrowPoint { get; set; }

        /// <summary>
        /// Arrow line aren't connected line lenght.
        /// In DSN file it is the VALUE element in the ARW and AARW elements.
        /// </summary>
        public double? ArrowLineLength { get; set; }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public Arrow DeepCopy()
        {
            // Uses a virtual factory so that copying an AssistArrow yields an AssistArrow, with
            // its assist fields included.
            var inst = CreateInstance();
            inst.CopyFrom(this);
            return inst;
        }

        protected virtual Arrow CreateInstance()
        {
            return new Arrow();
        }

        public virtual void CopyFrom(Arrow arrow)
        {
            ArrowShape = arrow.ArrowShape;
            // Unlike DimensionText.DeepCopy, a null point is allowed here.
            ArrowPoint = arrow.ArrowPoint == null ? null : (Pt) arrow.ArrowPoint.DeepCopy();
            ArrowLineLength = arrow.ArrowLineLength;
        }
    }

    /// <summary>
    /// Assist arrow type element.
    /// In Zuken CR5000 it is the AARW element in the BEGIN and END elements.
    /// </summary>
    internal class AssistArrow : Arrow
    {
        /// <summary>
        /// Arrow position.
        /// In DSN file it is the PT element in the PTA element.
        /// </summary>
        public Pt AssistPoint { get; set; }

        /// <summary>
        /// Delete an arrow.
        /// In DSN file it is the ONSW element in the AARW element.
        /// </summary>
        public bool? AssistOmit { get; set; }

        protected override Arrow CreateInstance()
        {
            return new AssistArrow();
        }

        public override void CopyFrom(Arrow arrow)
        {
            // Copying from a plain Arrow silently does nothing, leaving even the base fields
            // unchanged.
            var aarw = arrow as AssistArrow;
            if (aarw == null)
                return;

            base.CopyFrom(aarw);
            AssistPoint = aarw.AssistPoint == null ? null : (Pt)aarw.AssistPoint.DeepCopy();
            AssistOmit = aarw.AssistOmit;
        }
    }

    /// <summary>
    /// Leader text type element.
    /// In Zuken CR5000 it is the LTEXT element in the DIMENSION element.
    /// </summary>
    internal class LeaderText : DimensionText
    {
        /// <summary>
        /// Arrow type element.
        /// In DSN file it is the ARW element in the LTEXT element.
        /// </summary>
        public Arrow Arrow { get; set; }

        /// <summary>
        /// Line begin point.
        /// In DSN file it is the PT element in the BEGIN element of LTEXT element.
        /// </summary>
        public Pt BeginPoint { get; set; }

        /// <summary>
        /// Line end point.
        /// In DSN file it is the PT element in the END element of LTEXT element.
        /// </summary>
        public Pt EndPoint { get; set; }

        /// <summary>
        /// Leader arrow direction.
        /// In DSN file it is the MODE element in the LTEXT element.
        /// </summary>
        public DimArrowDir ArrowDir { get; set; }

        /// <summary>
        /// Leader text type.
        /// In DSN file it is the TYPE element in the LTEXT element.
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// Base class of Dimension entities.
    /// </summary>
    internal abstract class Dimension : Geometry
    {
        /// <summary>
        /// Dimension arrow direction.
        /// In DSN file it is the MODE element in the DIMENSION element.
        /// </summary>
        public DimArrowDir ArrowDir { get; set; }

        /// <summary>
        /// Dimension line omit.
        /// In DSN file it is the ONSW element in the LINE element.
        /// </summary>
        public bool? LineOmit { get; set; }

        /// <summary>
        /// Dimension text.
        /// In Zuken CR5000 it is the DTEXT element in the DIMENSION element.
        /// </summary>
        public DimensionText Text { get; set; }

        /// <summary>
        /// Dimension begin point.
        /// In Zuken CR5000 it is the AARW element in the BEGIN element.
        /// </summary>
        public AssistArrow BeginPoint { get; set; }

        /// <summary>
        /// Dimension end point.
        /// In Zuken CR5000 it is the AARW element in the END element.
        /// </summary>
        public AssistArrow EndPoint { get; set; }

        /// <summary>
        /// The length of outside line of the reference line of a dimension.
        /// In DSN file it is the VALUE element in the TERM element.
        /// </summary>
        public double? TermOffset { get; set; }

        /// <summary>
        /// Dimension value measure type.
        /// In DSN file it is the TYPE element in the DIMENSION element.
        /// </summary>
        public DimMeasureType MeasureType { get; set; }

        /// <summary>
        /// Hide line and end.
        /// </summary>
        public bool HideLine { get; set; }

        /// <summary>
        /// Gets the rectangle of this geometry.
        /// </summary>
        /// <returns></returns>
        public override CoordRect Rect()
        {
            // All four points must be non-null; Pt, the anchor, is not included in the bounds.
            return new VertexList
            {
                BeginPoint.ArrowPoint, BeginPoint.AssistPoint, EndPoint.ArrowPoint, EndPoint.AssistPoint
            }.Rect();
        }

        /// <summary>
        /// Equal when both are the same kind of dimension with the same four arrow and assist
        /// points; the anchor and the text are not compared.
        /// </summary>
        public override bool ShapeEquals(Geometry geometry)
        {
            var dimension = geometry as Dimension;
            if (dimension == null || dimension.GetType() != GetType())
                return false;

            return SameArrow(BeginPoint, dimension.BeginPoint) && SameArrow(EndPoint, dimension.EndPoint);
        }

        private static bool SameArrow(AssistArrow arrow1, AssistArrow arrow2)
        {
            if (arrow1 == null || arrow2 == null)
                return arrow1 == arrow2;

            return SamePoint(arrow1.ArrowPoint, arrow2.ArrowPoint) && SamePoint(arrow1.AssistPoint, arrow2.AssistPoint);
        }

        private static bool SamePoint(Pt pt1, Pt pt2)
        {
            if (pt1 == null || pt2 == null)
                return pt1 == pt2;

            return pt1.ShapeEquals(pt2);
        }

        /// <summary>
        /// Rotates the anchor, when there is one, and all four arrow points. Text is not rotated.
        /// </summary>
        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            if (this.Pt != null)
                this.Pt.RotateAboutPoint(center, angleInDegrees);
            BeginPoint.ArrowPoint.RotateAboutPoint(center, angleInDegrees);
            BeginPoint.AssistPoint.RotateAboutPoint(center, angleInDegrees);
            EndPoint.ArrowPoint.RotateAboutPoint(center, angleInDegrees);
            EndPoint.AssistPoint.RotateAboutPoint(center, angleInDegrees);
        }

        public override void CopyFrom(Geometry geometry)
        {
            var d = geometry as Dimension;
            if (d == null)
                return;

            // Null Text, BeginPoint or EndPoint on the source leave this object's existing values
            // in place rather than clearing them.
            base.CopyFrom(geometry);
            this.ArrowDir = d.ArrowDir;
            this.LineOmit = d.LineOmit;
            if (d.Text != null)
                this.Text = d.Text.DeepCopy();
            if (d.BeginPoint != null)
                this.BeginPoint = (AssistArrow)d.BeginPoint.DeepCopy();
            if (d.EndPoint != null)
                this.EndPoint = (AssistArrow)d.EndPoint.DeepCopy();
            this.TermOffset = d.TermOffset;
            this.MeasureType = d.MeasureType;
            this.HideLine = d.HideLine;
        }

        /// <summary>
        /// Moves the anchor and all four arrow points; Text.BasePoint is not moved.
        /// </summary>
        public override void MoveBy(double x, double y)
        {
            this.Pt.MoveBy(x, y);
            this.BeginPoint.AssistPoint.MoveBy(x, y);
            this.BeginPoint.ArrowPoint.MoveBy(x, y);
            this.EndPoint.AssistPoint.MoveBy(x, y);
            this.EndPoint.ArrowPoint.MoveBy(x, y);
        }
    }

    /// <summary>
    /// Linear dimension.
    /// In Zuken CR5000 it is the LDIMENSION element.
    /// </summary>
    internal class LinearDimension : Dimension
    {
        public override Geometry CreateInstance()
        {
            return new LinearDimension();
        }
    }

    /// <summary>
    /// Angle dimension element.
    /// In Zuken CR5000 it is the ADIMENSION element.
    /// </summary>
    internal class AngleDimension : Dimension
    {
        public Pt GetBasePoint()
        {
            // The base point is where the lines through each arrow point and its assist point
            // meet. This may be null, for example when the lines are parallel.
            return GeometryUtils.GetPossibleIntersectionOfTwoSegments(BeginPoint.ArrowPoint, BeginPoint.AssistPoint, EndPoint.ArrowPoint, EndPoint.AssistPoint);
        }

        public override Geometry CreateInstance()
        {
            return new AngleDimension();
        }

        public override string ToString()
        {
            return string.Format(
                "Angular Dimension: Text={0}, ArrowDir={1} BeginPoint.ArrowPoint={2}, BeginPoint.AssistPoint={3}, EndPoint.ArrowPoint={4}, EndPoint.AssistPoint={5}.",
                Text, ArrowDir, BeginPoint.ArrowPoint, BeginPoint.AssistPoint, EndPoint.ArrowPoint, EndPoint.AssistPoint);
        }
    }
}
