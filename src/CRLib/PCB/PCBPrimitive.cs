using System;
using System.Collections.Generic;
using System.Linq;

namespace CRLib.PCB
{
    internal class PCBProperty
    {
        public PropertyType Type { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }

        public PCBProperty(PropertyType type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Anything that can carry the source properties of its node.
    /// </summary>
    internal abstract class PCBObject
    {
        private readonly List<PCBProperty> properties = new List<PCBProperty>();

        public void AddProperty(PropertyType type, string name, string value)
        {
            properties.Add(new PCBProperty(type, name, value));
        }

        /// <summary>
        /// The value of the first property with that name, compared without regard to case, or
        /// null when there is none.
        /// </summary>
        public string TryGetPropertyValueS(string name)
        {
            var property = properties.FirstOrDefault(item => String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            return property != null ? property.Value : null;
        }
    }

    /// <summary>
    /// A drawn or placed item on one layer. Tag is the tag of the source node.
    /// </summary>
    internal abstract class PCBPrimitive : PCBObject
    {
        public PCBLayer Layer { get; private set; }

        public int Tag { get; private set; }

        public PCBNet Net { get; set; }

        protected PCBPrimitive(PCBLayer layer, int tag)
        {
            Layer = layer;
            Tag = tag;
        }

        public abstract CoordRect Rect();

        public virtual void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            if (Layer != null && !layers.Contains(Layer))
                layers.Add(Layer);
        }

        public override string ToString()
        {
            return String.Format("{0} (tag {1})", GetType().Name, Tag);
        }

        /// <summary>
        /// Bounds of rect after it is mirrored (x becomes -x) when asked, turned by angle degrees
        /// counter-clockwise about the origin and moved by (x, y). The four corners are turned
        /// exactly, without rounding. An undefined or null rect gives an undefined one.
        /// </summary>
        protected static CoordRect PlaceRect(CoordRect rect, double x, double y, double? angle, bool mirror)
        {
            var result = new CoordRect();
            if (rect == null || rect.IsUndefined())
                return result;

            double radians = (angle ?? 0) * Math.PI / 180;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            foreach (var corner in new[] { new CoordPoint(rect.Left, rect.Bottom), new CoordPoint(rect.Left, rect.Top),
                new CoordPoint(rect.Right, rect.Bottom), new CoordPoint(rect.Right, rect.Top) })
            {
                double cx = mirror ? -corner.X : corner.X;
                double px = cx * cos - corner.Y * sin + x;
                double py = cx * sin + corner.Y * cos + y;
                result.Extend(px, px, py, py);
            }
            return result;
        }
    }

    internal class PCBPrimitiveList : List<PCBPrimitive>
    {
    }

    /// <summary>
    /// A primitive made of other primitives: the document root, footprints, pins, components.
    /// </summary>
    internal class PCBContainer : PCBPrimitive
    {
        public PCBPrimitiveList Primitives { get; private set; }

        public PCBContainer(int tag)
            : this(null, tag)
        {
        }

        public PCBContainer(PCBLayer layer, int tag)
            : base(layer, tag)
        {
            Primitives = new PCBPrimitiveList();
        }

        public void AddPrimitive(PCBPrimitive primitive)
        {
            Primitives.Add(primitive);
        }

        /// <summary>
        /// Union of the children; children with no bounds (null or undefined) are skipped, and an
        /// empty container gives an undefined rect.
        /// </summary>
        public override CoordRect Rect()
        {
            var result = new CoordRect();
            foreach (var primitive in Primitives)
            {
                var rect = primitive.Rect();
                if (rect != null)
                    result.Extend(rect);
            }
            return result;
        }

        public override void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            base.GetUsedLayers(layers);
            foreach (var primitive in Primitives)
                primitive.GetUsedLayers(layers);
        }
    }

    internal class PCBShieldLine : PCBLine
    {
        public string ShieldNet { get; set; }

        public PCBShieldLine(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }

    internal class PCBShieldSurface : PCBSurface
    {
        public string ShieldNet { get; set; }

        public PCBShieldSurface(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }

    internal class PCBSymbolText : PCBText
    {
        public SymbolTextType SymbolTextType { get; set; }

        public PCBSymbolText(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }

    /// <summary>
    /// An area whose geometry is a line, a surface or a text.
    /// </summary>
    internal class PCBArea : PCBPrimitive
    {
        public bool? DeleteLock { get; set; }
        public bool? MoveLock { get; set; }
        public double? UpperHeight { get; set; }
        public double? LowerHeight { get; set; }
        public Geometry Geometry { get; set; }

        public PCBArea(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }

        public override CoordRect Rect()
        {
            return Geometry != null ? Geometry.Rect() : new CoordRect();
        }
    }

    internal abstract class PCBAbstractDimension : PCBPrimitive
    {
        public Dimension Geometry { get; set; }

        protected PCBAbstractDimension(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }

        public override CoordRect Rect()
        {
            return Geometry != null ? Geometry.Rect() : new CoordRect();
        }
    }

    internal class PCBDimension : PCBAbstractDimension
    {
        public int? Font { get; set; }
        public int? InfoTag { get; set; }
        public bool? DimensionConnect { get; set; }

        public PCBDimension(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }
}
