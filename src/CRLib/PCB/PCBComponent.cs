using System;
using System.Collections.Generic;
using System.Linq;

namespace CRLib.PCB
{
    /// <summary>
    /// A footprint placed on a board. Primitives are relative to Pt and are turned by Angle (and
    /// mirrored first on the "B" side); AbsoluteCoordinateContainer holds the items given in board
    /// coordinates, such as the designator text.
    /// </summary>
    internal class PCBComponent : PCBContainer
    {
        public Pt Pt { get; set; }
        public double? Angle { get; set; }
        public string PlacementSide { get; set; }
        public string Reference { get; set; }
        public string Part { get; set; }
        public string OriginalReference { get; set; }
        public string FootprintSpec { get; set; }
        public string Footprint { get; set; }
        public string ReverseFootprint { get; set; }
        public PCBFootprint FootprintReference { get; set; }
        public PCBFootprint ReverseFootprintReference { get; set; }
        public PCBContainer AbsoluteCoordinateContainer { get; private set; }
        public PCBComponentLayerMap LayerMap { get; private set; }

        public PCBComponent(int tag)
            : base(tag)
        {
            AbsoluteCoordinateContainer = new PCBContainer(tag);
            LayerMap = new PCBComponentLayerMap();
        }

        /// <summary>
        /// The bounds of the relative primitives, mirrored for the "B" side, turned by Angle and
        /// moved to Pt, joined with the bounds of the absolute ones.
        /// </summary>
        public override CoordRect Rect()
        {
            var result = base.Rect();
            if (Pt != null)
            {
                bool mirror = String.Equals(PlacementSide, "B", StringComparison.OrdinalIgnoreCase);
                result = PlaceRect(result, Pt.X, Pt.Y, Angle, mirror);
            }
            result.Extend(AbsoluteCoordinateContainer.Rect());
            return result;
        }

        /// <summary>
        /// The layers of all primitives, with footprint layers replaced by the board layers the
        /// layer map assigns to them.
        /// </summary>
        public override void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            var ownLayers = new HashSet<PCBLayer>();
            base.GetUsedLayers(ownLayers);
            AbsoluteCoordinateContainer.GetUsedLayers(ownLayers);
            foreach (var layer in ownLayers)
            {
                var footLayer = layer as PCBFootprintLayer;
                layers.Add(footLayer != null ? LayerMap.BoardLayerByFootLayer(footLayer) : layer);
            }
        }

        public override string ToString()
        {
            return String.Format("Component '{0}'", Reference);
        }
    }

    /// <summary>
    /// Which board layer each footprint layer of a component is placed on, keyed by the footprint
    /// layer name.
    /// </summary>
    internal class PCBComponentLayerMap : Dictionary<string, PCBLayer>
    {
        public void Add(PCBFootprintLayer footLayer, PCBLayer boardLayer)
        {
            this[footLayer.Name] = boardLayer;
        }

        /// <summary>
        /// A footprint layer that the map does not name is returned as it is.
        /// </summary>
        public PCBLayer BoardLayerByFootLayer(PCBFootprintLayer footLayer)
        {
            PCBLayer boardLayer;
            return footLayer.Name != null && TryGetValue(footLayer.Name, out boardLayer) ? boardLayer : footLayer;
        }
    }

    internal class PCBBoardPin : PCBPin
    {
        public PCBComponent Component { get; set; }
        public PinLockMode LockMode { get; set; }

        public PCBBoardPin(int tag)
            : base(tag)
        {
        }
    }

    internal class PCBBoardPad : PCBPad
    {
        public PCBBoardPad(PCBLayer layer, int tag)
            : base(layer, tag)
        {
        }
    }

    /// <summary>
    /// A padstack placed on a board: a via, or the padstack of a board pin.
    /// </summary>
    internal class PCBBoardPadstack : PCBPadstack
    {
        public ConductiveLayerPair FromTo { get; set; }

        /// <summary>
        /// How the padstack connects on each conductive layer.
        /// </summary>
        public List<Tuple<PCBConductiveLayer, PadstackLayerConnectStatus>> ConductiveLayers { get; private set; }

        public PCBBoardPadstack(PCBLayer layer, int tag)
            : base(layer, tag)
        {
            ConductiveLayers = new List<Tuple<PCBConductiveLayer, PadstackLayerConnectStatus>>();
        }

        public override void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            base.GetUsedLayers(layers);
            foreach (var item in ConductiveLayers.Where(item => item.Item1 != null))
                layers.Add(item.Item1);
            if (FromTo.FromLayer != null)
                layers.Add(FromTo.FromLayer);
            if (FromTo.ToLayer != null)
                layers.Add(FromTo.ToLayer);
        }
    }

    internal class PCBNet
    {
        public string Name { get; set; }
        public NetType Type { get; set; }
        public NetLockMode LockMode { get; set; }

        public PCBNet()
        {
        }

        public PCBNet(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Nets of a board keyed by their unique name.
    /// </summary>
    internal class PCBNetList : Dictionary<string, PCBNet>
    {
        /// <summary>
        /// Unnamed nets and repeated names are rejected; the first net with a name is kept.
        /// </summary>
        public bool Add(PCBNet net)
        {
            if (net == null || String.IsNullOrEmpty(net.Name) || ContainsKey(net.Name))
                return false;

            Add(net.Name, net);
            return true;
        }

        public PCBNet FindByName(string name)
        {
            PCBNet net;
            return name != null && TryGetValue(name, out net) ? net : null;
        }
    }
}
