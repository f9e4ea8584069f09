using System;
using System.Collections.Generic;
using System.Linq;

namespace CRLib.PCB
{
    /// <summary>
    /// A footprint of a library. Its primitives are its heelprint items and its pins.
    /// </summary>
    internal class PCBFootprint : PCBContainer
    {
        public PCBFootprintLibrary Library { get; private set; }
        public string Name { get; set; }
        public int? Uver { get; set; }
        public CoordRect Area { get; set; }
        public CoordRect MinRect { get; set; }
        public CoordRect HeelprintMinRect { get; set; }

        public PCBFootprint(PCBFootprintLibrary library, int tag)
            : base(tag)
        {
            Library = library;
        }

        public override string ToString()
        {
            return String.Format("Footprint '{0}'", Name);
        }
    }

    /// <summary>
    /// Base of footprint pins and board pins; the primitives are the pads and padstacks of the pin.
    /// </summary>
    internal abstract class PCBPin : PCBContainer
    {
        public string Name { get; set; }
        public Pt Pt { get; set; }
        public CoordRect MinRect { get; set; }

        protected PCBPin(int tag)
            : base(tag)
        {
        }

        public override string ToString()
        {
            return String.Format("Pin '{0}'", Name);
        }
    }

    internal class PCBFootprintPin : PCBPin
    {
        public PCBFootprintPin(int tag)
            : base(tag)
        {
        }
    }

    /// <summary>
    /// Base of the placed pads: a library pad definition put at Pt and turned by Angle.
    /// </summary>
    internal abstract class PCBPad : PCBPrimitive
    {
        public Pt Pt { get; set; }
        public double? Angle { get; set; }
        public PCBFootprintPad FootprintPad { get; set; }

        protected PCBPad(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }

        /// <summary>
        /// The bounds of the pad geometries, which are drawn around the origin, turned by Angle and
        /// moved to Pt. Without Pt or a pad definition the rect is undefined.
        /// </summary>
        public override CoordRect Rect()
        {
            var result = new CoordRect();
            if (Pt == null || FootprintPad == null)
                return result;

            foreach (var geometry in FootprintPad.GeometryList.Where(item => item != null))
                result.Extend(PlaceRect(geometry.Rect(), Pt.X, Pt.Y, Angle, false));
            return result;
        }

        public override string ToString()
        {
            return String.Format("Pad '{0}' (tag {1})", FootprintPad != null ? FootprintPad.Name : null, Tag);
        }
    }

    internal class PCBFootprintFpad : PCBPad
    {
        public PCBFootprintFpad(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }

    /// <summary>
    /// Base of the placed padstacks: a library padstack put at Pt and turned by Angle.
    /// </summary>
    internal abstract class PCBPadstack : PCBPrimitive
    {
        public Pt Pt { get; set; }
        public double? Angle { get; set; }
        public string PadstackGroup { get; set; }
        public string FootprintPadstackName { get; set; }
        public PCBFootprintPadstack FootprintPadstack { get; set; }
        public PCBPin Pin { get; set; }

        protected PCBPadstack(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }

        /// <summary>
        /// Pt joined with the bounds of every pad of the padstack, placed like a pad. Without Pt
        /// the rect is undefined.
        /// </summary>
        public override CoordRect Rect()
        {
            var result = new CoordRect();
            if (Pt == null)
                return result;

            result.Extend(Pt.Rect());
            if (FootprintPadstack != null)
            {
                foreach (var status in FootprintPadstack.PadSet)
                {
                    foreach (var geometry in status.Pad.GeometryList.Where(item => item != null))
                        result.Extend(PlaceRect(geometry.Rect(), Pt.X, Pt.Y, Angle, false));
                }
            }
            return result;
        }

        public override string ToString()
        {
            return String.Format("Padstack '{0}' (tag {1})", FootprintPadstackName, Tag);
        }
    }

    internal class PCBFootprintFpadstack : PCBPadstack
    {
        public PCBFootprintFpadstack(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }

        /// <summary>
        /// Besides its own (system) layer, the footprint layers of its pads and of its hole.
        /// </summary>
        public override void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            base.GetUsedLayers(layers);
            if (FootprintPadstack == null)
                return;

            foreach (var status in FootprintPadstack.PadSet)
                layers.Add(status.Layer);
            if (FootprintPadstack.Hole != null && FootprintPadstack.Hole.FootLayer != null)
                layers.Add(FootprintPadstack.Hole.FootLayer);
        }
    }
}
