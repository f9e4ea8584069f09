/*
 * Models a filled area as one closed Shape plus any number of open shapes. Every operation fans
 * out: bounds are the union of the shape's and the open shapes' boxes, and equality checks the
 * shape and then the open shapes pair by pair in order. Rotate, move and copy visit each vertex or
 * element. Shape and OpenShape extend Line, so each CopyFrom override runs the next one up the
 * chain before adding its own fields.
 */
using System.Linq;
using SDKImporter.Common.Geometry;
using SDKImporter.Zuken;

namespace CRLib.PCB
{
    internal class Surface : Geometry
    {
        /// <summary>
        /// Both members are created with the surface and exposed without setters, so they are never
        /// replaced; CopyFrom fills them in place instead.
        /// </summary>
        private Shape shape = new Shape();
        public Shape Shape
        {
            get { return shape; }
        }
        private OpenShapeList openShapes = new OpenShapeList();
        public OpenShapeList OpenShapes
        {
            get { return openShapes; }
        }

        public override CoordRect Rect()
        {
            // Starting from an empty rectangle lets each part be merged in with Extend.
            var rect = new CoordRect();
            rect.Extend(Shape.Rect());

            if (OpenShapes.Count > 0)
            {
                rect.Extend(OpenShapes.Rect());
            }

            return rect;
        }

        public override bool ShapeEquals(Geometry geometry)
        {
            var surface = geometry as Surface;
            if (surface == null)
            {
                return false;
            }

            if (!Shape.ShapeEquals(surface.Shape))
            {
                return false;
            }

            // Open shapes match only when the counts agree and each pair at the same index
            // matches; the same shapes in another order compare unequal.
            if (OpenShapes.Count != surface.OpenShapes.Count)
            {
                return false;
            }

            for (var i = 0; i < OpenShapes.Count; ++i)
            {
                var os = OpenShapes.ElementAt(i);
                var osx = surface.OpenShapes.ElementAt(i);

                if (!os.ShapeEquals(osx))
                {
                    return false;
                }
            }

            return true;
        }

        public override void RotateAboutPoint(Pt center, double angleInDegrees)
        {
            foreach (var vertex in this.Shape.Vertices)
            {
                vertex.RotateAboutPoint(center, angleInDegrees);
            }

            foreach (var openShape in this.OpenShapes)
            {
                foreach (var vertex in openShape.Vertices)
                {
                    vertex.RotateAboutPoint(center, angleInDegrees);
                }
            }
        }

        public override Geometry CreateInstance()
        {
            return new Surface();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var surface = geometry as Surface;
            if (surface == null)
            {
                return;
            }

            base.CopyFrom(surface);
            Shape.CopyFrom(surface.Shape);

            // The list is cleared before copying so the result holds exactly the source's open
            // shapes; the cast holds because DeepCopy of an OpenShape or a Shape returns an
            // instance of its own type.
            OpenShapes.Clear();
            foreach (var os in surface.OpenShapes)
            {
                OpenShapes.Add((OpenShape)os.DeepCopy());
            }
        }

        public override void MoveBy(double x, double y)
        {
            Shape.MoveBy(x, y);
            foreach (var openShape in OpenShapes)
            {
                openShape.MoveBy(x, y);
            }
        }
    }

    internal class OpenShape : Line
    {
        public double? OutlineWidth { get; set; }

        /// <summary>
        /// OutlineWidth plays no part; because Shape derives from OpenShape, a Shape and an
        /// OpenShape with the same vertices also compare equal.
        /// </summary>
        public override bool ShapeEquals(Geometry geometry)
        {
            var os = geometry as OpenShape;
            if (os == null)
            {
                return false;
            }

            return Vertices.ShapeEquals(os.Vertices);
        }

        public override Geometry CreateInstance()
        {
            return new OpenShape();
        }

        public override void CopyFrom(Geometry geometry)
        {
            var os = geometry as OpenShape;
            if (os == null)
            {
                return;
            }

            base.CopyFrom(os);
            OutlineWidth = os.OutlineWidth;
        }
    }

    internal class Shape : OpenShape
    {
        public double? FillWidth { get; set; }
        public double? FillAngle { get; set; }
        public bool? AlreadySpread { get; set; }

        public override Geometry CreateInstance()
        {
            return new Shape();
        }

        /// <summary>
        /// When the source is not a Shape nothing is copied, not even inherited fields, since the
        /// early return skips the whole base chain.
        /// </summary>
        public override void CopyFrom(Geometry geometry)
        {
            var shape = geometry as Shape;
            if (shape == null)
            {
                return;
            }

            base.CopyFrom(shape);
            FillWidth = shape.FillWidth;
            FillAngle = shape.FillAngle;
            AlreadySpread = shape.AlreadySpread;
        }
    }

    internal class OpenShapeList : System.Collections.Generic.List<OpenShape>
    {
        public CoordRect Rect()
        {
            var rect = new CoordRect();
            foreach (var os in this)
            {
                rect.Extend(os.Rect());
            }

            return rect;
        }

        /// <summary>
        /// Creates an empty open shape, appends it and returns it so the caller can fill its
        /// vertices.
        /// </summary>
        public OpenShape Add()
        {
            var os = new OpenShape();
            base.Add(os);
            return os;
        }
    }
}
