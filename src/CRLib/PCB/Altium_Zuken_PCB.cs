using System;
using System.Collections.Generic;
using System.Linq;

namespace CRLib.PCB
{
    /// <summary>
    /// Represents a PCB line, which consists of many vertices.  This class
    /// adds properties not found in the base Line class for specific
    /// uses.
    /// </summary>
    internal class PCBLine : PCBPrimitive
    {
        /// <summary>
        /// The basic line that defines this primitive
        /// </summary>
        public Line Line { get; set; }


        /// <summary>
        /// Does this line contribute to the PCB thermal data?
        /// </summary>
        public bool? ThermalData { get; set; }


        /// <summary>
        /// Locks this primative from being deleted
        /// </summary>
        public bool? DeleteLock { get; set; }


        /// <summary>
        /// Prevents this primitive from being moved
        /// </summary>
        public bool? MoveLock { get; set; }


        /// <summary>
        /// Message Tag number specific to this specific line
        /// </summary>
        public string MsgTag { get; set; }


        public PCBLine(PCBLayer layer, int tag)
            : base(layer, tag)
        { }


        public override CoordRect Rect()
        {
            // Line must be assigned before this is called; the rectangle comes directly from it.
            return Line.Rect();
        }


        public override string ToString()
        {
            // A line with no Line assigned reads "Line with 0 vertices".
            return String.Format("Line with {0} vertices", Line != null ? Line.Vertices.Count : 0);
        }
    }



    /// <summary>
    /// Represents a PCBHole, a drilled round hole in the PCB which may also be
    /// plated
    /// </summary>
    internal class PCBHole : PCBPrimitive
    {
        /// <summary>
        /// Locks this primative from being deleted
        /// </summary>
        public bool? DeleteLock { get; set; }


        /// <summary>
        /// Prevents this primitive from being moved
        /// </summary>
        public bool? MoveLock { get; set; }


        /// <summary>
        /// Layers connected by this hole
        /// </summary>
        public ConductiveLayerPair FromTo { get; set; }


        /// <summary>
        /// The kind of drilling used for this hole
        /// </summary>
        public DrillType DrillType { get; set; }


        /// <summary>
        /// Defines the center point of this hole and the hole diameter
        /// </summary>
        public Geometry Geometry { get; set; }


        public PCBHole(PCBLayer layer, int tag)
            : base(layer, tag)
        { }


        public override CoordRect Rect()
        {
            // A hole without geometry reports an empty default rectangle instead of throwing.
            if (Geometry == null)
                return new CoordRect();

            return Geometry.Rect();
        }


        public override void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            base.GetUsedLayers(layers);

            // Each end of the layer pair is added only when it is set, and it is cast to PCBLayer
            // so it can join the same set as the layers gathered by the base call.
            if (FromTo.FromLayer != null && !layers.Contains((PCBLayer)FromTo.FromLayer))
                layers.Add((PCBLayer)FromTo.FromLayer);

            if (FromTo.ToLayer != null && !layers.Contains((PCBLayer)FromTo.ToLayer))
                layers.Add((PCBLayer)FromTo.ToLayer);
        }


        public override string ToString()
        {
            // A missing geometry or centre point gives "Hole on [undefined,undefined]".
            string x = Geometry != null && Geometry.Pt != null ? Geometry.Pt.X.ToString() : "undefined";
            string y = Geometry != null && Geometry.Pt != null ? Geometry.Pt.Y.ToString() : "undefined";
            return String.Format("Hole on [{0},{1}]", x, y);
        }
    }
}
