/*
 * Geometry and model types for schematic import. Pt wraps a mutable CoordPoint. Every shape
 * derived from Geometry reports its bounding CoordRect, and point lists and shape lists merge
 * these through CoordRect.Extend. SCHCellList and SCHComponentList index cells and components by
 * name. SCHComponent groups instances into parts numbered from 1 in the order they were first
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCB;

namespace CRLib.SCH
{
    internal class Pt
    {
        /// <summary>
        /// Each Pt creates its own CoordPoint in the constructor, and X and Y read and write
        /// through it.
        /// </summary>
        private CoordPoint Point { get; set; }

        public Double X
        {
            get
            {
                return Point.X;
            }
            set
            {
                Point.X = value;
            }
        }
        public Double Y
        {
            get
            {
                return Point.Y;
            }
            set
            {
                Point.Y = value;
            }
        }

        public Pt(Double x, Double y)
        {
            Point = new CoordPoint(x, y);
        }

        public void MoveBy(Double x, Double y)
        {
            X += x;
            Y += y;
        }

        public override string ToString()
        {
            return String.Format("Pt in [{0}, {1}]", X, Y);
        }

        /// <summary>
        /// A point yields a zero-size box, with Left equal to Right and Top equal to Bottom.
        /// </summary>
        public CoordRect Rect()
        {
            return new CoordRect(X, X, Y, Y);
        }

        public Pt DeepCopy()
        {
            return new Pt(X, Y);
        }

        #region inherited methods

        public override bool Equals(Object obj)
        {
            var pt = obj as Pt;
            if (pt == null)
            {
                return false;
            }

            // Equality compares both coordinates exactly, so points that differ only by rounding
            // are unequal.
            return X == pt.X && Y == pt.Y;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }

    internal class PtList : List<Pt>
    {
        /// <summary>
        /// Starts from the undefined sentinel, so an empty list returns a box for which IsUndefined
        /// is true.
        /// </summary>
        public CoordRect Rect()
        {
            var rect = new CoordRect();
            foreach (var item in this)
                rect.Extend(item.Rect());
            return rect;
        }
    }

    internal class PageSize
    {
        public Pt Pt1 { get; set; }

        public Pt Pt2 { get; set; }

        /// <summary>
        /// Width and height are Pt2 minus Pt1. They are positive when Pt1 is the lower-left corner
        /// and Pt2 the upper-right, the same layout IsFullyInclude relies on.
        /// </summary>
        public double GetWidth()
        {
            return Pt2.X - Pt1.X;
        }

        public double GetHeight()
        {
            return Pt2.Y - Pt1.Y;
        }

        public bool IsFullyInclude(CoordRect rect)
        {
            // Edges lying on the page border still count as inside: a page from (0,0) to (100,50)
            // includes a box with Left 0, Right 100, Bottom 0 and Top 50.
            return rect.Left >= Pt1.X && rect.Bottom >= Pt1.Y && rect.Right <= Pt2.X && rect.Top <= Pt2.Y;
        }
    }

    internal abstract class Display
    {
        #region Const

        public SchOrientation Orientation { get; set; }

        public Pt Origin { get; set; }

        #endregion

        protected Display()
        {
        }
    }

    internal class Transform : Display
    {
        #region Const

        public Pt ScaleX { get; set; }
        public Pt ScaleY { get; set; }

        #endregion
    }

    internal abstract class Geometry
    {
        public abstract CoordRect Rect();
    }

    internal class GeometryList : List<Geometry>
    {
        /// <summary>
        /// Follows the same empty-start rule as PtList.Rect: with no items the result stays
        /// undefined, and Extend skips child boxes that are undefined.
        /// </summary>
        public CoordRect Rect()
        {
            var rect = new CoordRect();
            foreach (var item in this)
                rect.Extend(item.Rect());
            return rect;
        }
    }

    internal abstract class PointListGeometry : Geometry
    {
        public PtList PointList { get; private set; }

        protected PointListGeometry()
        {
            PointList = new PtList();
        }

        public override CoordRect Rect()
        {
            return PointList.Rect();
        }
    }

    internal class Polygon : PointListGeometry
    {
    }

    internal class PathGeometry : PointListGeometry
    {
        public Pt StartPoint()
        {
            // Start and finish are the first and last listed points, or null when the path has no
            // points.
            return PointList.FirstOrDefault();
        }

        public Pt FinishPoint()
        {
            return PointList.LastOrDefault();
        }
    }

    internal class Arc : Geometry
    {
        public Pt Pt1 { get; set; }
        public Pt Pt2 { get; set; }
        public Pt Pt3 { get; set; }

        /// <summary>
        /// The box covers only the three defining points.
        /// </summary>
        public override CoordRect Rect()
        {
            var rect = new CoordRect();

            rect.Extend(Pt1.Rect());
            rect.Extend(Pt2.Rect());
            rect.Extend(Pt3.Rect());

            return rect;
        }
    }

    internal class Circle : Geometry
    {
        public Pt Pt1 { get; set; }
        public Pt Pt2 { get; set; }

        public override CoordRect Rect()
        {
            // Pt1 and Pt2 are opposite ends of a diameter, so the box is square about their middle.
            double radius = Math.Sqrt((Pt2.X - Pt1.X) * (Pt2.X - Pt1.X) + (Pt2.Y - Pt1.Y) * (Pt2.Y - Pt1.Y)) / 2;
            double x = (Pt1.X + Pt2.X) / 2, y = (Pt1.Y + Pt2.Y) / 2;
            return new CoordRect(x - radius, x + radius, y + radius, y - radius);
        }
    }

    internal class SCHCell : SCHPrimitive
    {
        public string Rename { get; set; }
        public SchCellType CellType { get; set; }
        public SCHView View { get; set; }
        public SCHLibrary Library { get; private set; }

        public SCHCell(int tag, SCHLibrary library)
            : base(tag)
        {
            Library = library;
        }
    }

    internal class SCHCellList : Dictionary<string, SCHCell>
    {
        /// <summary>
        /// Returns false instead of adding when the cell is null, has no name, or has a name
        /// already present, so the first cell with a given name wins.
        /// </summary>
        public bool Add(SCHCell cell)
        {
            if (cell == null || string.IsNullOrEmpty(cell.Name))
                return false;

            if (ContainsKey(cell.Name))
                return false;

            Add(cell.Name, cell);
            return true;
        }

        public SCHCell FindByName(string name)
        {
            SCHCell result;
            // An unknown name yields null rather than an exception.
            return TryGetValue(name, out result) ? result : null;
        }
    }

    internal class SCHComponent
    {
        public string Name { get; set; }
        public int PartsCount { get { return storage.Count; } }
        /// <summary>
        /// Each entry holds the lower-cased cell name, the gCount property value (null when absent)
        /// and the first instance seen for that pair. An entry's list position plus one is its part
        /// id.
        /// </summary>
        private List<Tuple<string, string, SCHInstance>> storage = new List<Tuple<string, string, SCHInstance>>();

        public SCHComponent(string name)
        {
            Name = name;
        }

        private string NormalizeName(string name)
        {
            return name == null ? null : name.ToLower();
        }

        public void AddInstance(SCHInstance instance)
        {
            // Cell names compare case-insensitively through lower-casing, while gCount values
            // compare exactly. An instance that repeats an existing pair is dropped, so the
            // earlier instance keeps the part. For example, GATE with gCount 1, gate with gCount 1
            // and GATE with gCount 2 give two parts.
            var cellName = NormalizeName(instance.View.Cell.Name);
            var cellNumberProperty = instance.Properties.FindByName("gCount");
            var cellNumber  = cellNumberProperty != null ? cellNumberProperty.Value : null;

            if (storage.Any(pair => pair.Item1 == cellName && pair.Item2 == cellNumber))
                return;

            storage.Add(new Tuple<string, string, SCHInstance>(cellName, cellNumber, instance));
        }

        public int GetPartId(SCHInstance instance)
        {
            var cellName = NormalizeName(instance.View.Cell.Name);
            var cellNumberProperty = instance.Properties.FindByName("gCount");
            var cellNumber = cellNumberProperty != null ? cellNumberProperty.Value : null;

            var pair = storage.FirstOrDefault(item => item.Item1 == cellName && item.Item2 == cellNumber);

            // Part ids start at 1; 0 means this instance's pair of cell name and gCount was never
            // added.
            return pair != null ? storage.IndexOf(pair) + 1 : 0;
        }

        public SCHInstance GetInstanceByPartId(int partId)
        {
            // ElementAtOrDefault returns null for out-of-range ids, including 0 and negative ids,
            // so those give a null instance.
            var pair = storage.ElementAtOrDefault(partId - 1);
            return pair != null ? pair.Item3 : null;
        }

        public override string ToString()
        {
            return String.Format("Component {0} ({1} parts).", Name, PartsCount);
        }
    }

    internal class SCHComponentList : Dictionary<string, SCHComponent>
    {
        public void ProcessInstance(SCHInstance instance)
        {
            // Instances without a component name are ignored. A component is created on its first
            // instance, and every instance is then passed to AddInstance, which drops repeated
            // parts.
            var name = instance.ComponentName;
            if (String.IsNullOrEmpty(name))
                return;

            var component = FindByName(name);
            if (component == null)
            {
                component = new SCHComponent(name);
                Add(name, component);
            }

            component.AddInstance(instance);
        }

        public SCHComponent FindByName(String name)
        {
            // Null or empty names return null before the dictionary is consulted.
            if (String.IsNullOrEmpty(name))
                return null;

            SCHComponent result;
            return TryGetValue(name, out result) ? result : null;
        }
    }
}
