using System.Collections.Generic;
using System.Linq;

namespace CRLib.PCB
{
    /// <summary>
    /// A pad definition of a footprint library; its geometries are drawn around the origin. An
    /// entry of GeometryList is null when the builder could not read that geometry.
    /// </summary>
    internal class PCBFootprintPad : PCBObject
    {
        public string Name { get; set; }
        public int? Uver { get; set; }
        public CoordRect Area { get; set; }
        public bool? PanelUse { get; set; }
        public GeometryList GeometryList { get; private set; }

        public PCBFootprintPad()
        {
            GeometryList = new GeometryList();
        }
    }

    /// <summary>
    /// A padstack definition of a footprint library: the pads per footprint layer and the hole.
    /// </summary>
    internal class PCBFootprintPadstack : PCBObject
    {
        public string Name { get; set; }
        public int? Uver { get; set; }
        public CoordRect Area { get; set; }
        public FootprintPadstackType PadstackType { get; set; }
        public FootprintPadstackThroughMode ThroughMode { get; set; }
        public bool? PanelUse { get; set; }
        public bool? IsBuildupVia { get; set; }
        public PCBFootprintPadSet PadSet { get; private set; }
        public PCBFootprintHole Hole { get; set; }

        public PCBFootprintPadstack()
        {
            PadSet = new PCBFootprintPadSet();
        }
    }

    internal class PCBFootprintHole
    {
        public PCBFootprintLayer FootLayer { get; set; }
        public int? HoleType { get; set; }
        public Circle Circle { get; set; }
    }

    /// <summary>
    /// One pad of a padstack on one footprint layer, with how it connects there.
    /// </summary>
    internal class FootprintPadstackPadConnectStatus
    {
        public PCBFootprintPad Pad { get; set; }
        public PCBFootprintLayer Layer { get; set; }
        public PadstackLayerConnectStatus Status { get; set; }
    }

    internal class PCBFootprintPadSet : List<FootprintPadstackPadConnectStatus>
    {
        public void Add(PCBFootprintPad pad, PCBFootprintLayer layer, PadstackLayerConnectStatus status)
        {
            Add(new FootprintPadstackPadConnectStatus { Pad = pad, Layer = layer, Status = status });
        }
    }

    internal class PCBFootprintPadList : List<PCBFootprintPad>
    {
        /// <summary>
        /// The first pad with exactly that name, or null (also for a null name).
        /// </summary>
        public PCBFootprintPad GetByName(string name)
        {
            return name == null ? null : this.FirstOrDefault(pad => pad.Name == name);
        }
    }

    internal class PCBFootprintPadstackList : List<PCBFootprintPadstack>
    {
        /// <summary>
        /// The first padstack with exactly that name, or null (also for a null name).
        /// </summary>
        public PCBFootprintPadstack GetByName(string name)
        {
            return name == null ? null : this.FirstOrDefault(padstack => padstack.Name == name);
        }
    }
}
