/*
 * Models a polyline as a VertexList of points and arcs plus a line style. Rotating and moving act
 * on each vertex in place, and bounds come from the vertex list. CopyFrom rebuilds the vertex list
 * from deep copies, so no vertex is shared between copies.
 */
using SDKImporter.Common.Geometry;
using SDKImporter.Zuken;

namespace CRLib.PCB
{
    internal class Line : Geometry
    {
        public LineType LineType { get; set; }
        public DashLine DashLine { get; set; }
        public VertexList Vertices { get; private set; }

        public Line()
        {
            Vertices = new VertexList();
        }

        public override CoordRect Rect()
        {
            return Vertices.Rect();
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var line = geometry as Line;
            if (line == null)
            {
                return false;
            }

            // Only the vertices decide equality; LineType and DashLine aren't compared.
            if (!Vertices.ShapeEquals(line.Vertices))
            {
                return false;
            }

            return true;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            foreach (var vertex in Vertices)
            {
                vertex.RotateAboutPoint(center, angleInDegrees);
            }
        }

        public override Geometry CreateInstance()
        {
            return new Line();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var line = geometry as Line;
            if (line == null)
            {
                return;
            }

            base.CopyFrom(line);

            LineType = line.LineType;
            if (line.DashLine != null)
            {
                // A new DashLine is built so the copy doesn't share the style object with its
                // source.
                DashLine = new DashLine(line.DashLine.Dash, line.DashLine.Blank) { Dot = line.DashLine.Dot };
            }

            // Existing vertices are dropped first, so copying into a populated line replaces its
            // vertices rather than appending to them.
            Vertices.Clear();
            foreach (var vertex in line.Vertices)
            {
                Vertices.Add(vertex.DeepCopy());
            }
        }

        public override void MoveBy(double x, double y)
        {
            foreach (var vertex in Vertices)
            {
                vertex.MoveBy(x, y);
            }
        }

        public bool IsDashed()
        {
            // A DASH type without DashLine lengths isn't treated as dashed.
            return LineType == LineType.DASH && DashLine != null;
        }
    }

    /// <summary>
    /// Holds dash, blank and optional dot lengths for a dashed line; each of them may be unset.
    /// </summary>
    internal class DashLine
    {
        public double? Dash { get; set; }
        public double? Blank { get; set; }
        public double? Dot { get; set; }

        public DashLine()
        {
        }

        public DashLine(double? dash, double? blank)
        {
            Dash = dash;
            Blank = blank;
        }
    }
}
