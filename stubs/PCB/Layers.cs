// Stand-in for the host program: the board layers, layer sets and layer iterators.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCB
{
    /// <summary>
    /// The legacy layer numbers; a V7 layer of one of these layers has the same number as its ID.
    /// </summary>
    public enum TV6_Layer
    {
        eNoLayer = 0,
        eTopLayer = 1,
        eMidLayer1 = 2,
        eMidLayer2 = 3,
        eMidLayer3 = 4,
        eMidLayer4 = 5,
        eMidLayer5 = 6,
        eMidLayer6 = 7,
        eMidLayer7 = 8,
        eMidLayer8 = 9,
        eMidLayer9 = 10,
        eMidLayer10 = 11,
        eMidLayer11 = 12,
        eMidLayer12 = 13,
        eMidLayer13 = 14,
        eMidLayer14 = 15,
        eMidLayer15 = 16,
        eMidLayer16 = 17,
        eMidLayer17 = 18,
        eMidLayer18 = 19,
        eMidLayer19 = 20,
        eMidLayer20 = 21,
        eMidLayer21 = 22,
        eMidLayer22 = 23,
        eMidLayer23 = 24,
        eMidLayer24 = 25,
        eMidLayer25 = 26,
        eMidLayer26 = 27,
        eMidLayer27 = 28,
        eMidLayer28 = 29,
        eMidLayer29 = 30,
        eMidLayer30 = 31,
        eBottomLayer = 32,
        eTopOverlay = 33,
        eBottomOverlay = 34,
        eTopPaste = 35,
        eBottomPaste = 36,
        eTopSolder = 37,
        eBottomSolder = 38,
        eInternalPlane1 = 39,
        eInternalPlane2 = 40,
        eInternalPlane3 = 41,
        eInternalPlane4 = 42,
        eInternalPlane5 = 43,
        eInternalPlane6 = 44,
        eInternalPlane7 = 45,
        eInternalPlane8 = 46,
        eInternalPlane9 = 47,
        eInternalPlane10 = 48,
        eInternalPlane11 = 49,
        eInternalPlane12 = 50,
        eInternalPlane13 = 51,
        eInternalPlane14 = 52,
        eInternalPlane15 = 53,
        eInternalPlane16 = 54,
        eDrillGuide = 55,
        eKeepOutLayer = 56,
        eMechanical1 = 57,
        eMechanical2 = 58,
        eMechanical3 = 59,
        eMechanical4 = 60,
        eMechanical5 = 61,
        eMechanical6 = 62,
        eMechanical7 = 63,
        eMechanical8 = 64,
        eMechanical9 = 65,
        eMechanical10 = 66,
        eMechanical11 = 67,
        eMechanical12 = 68,
        eMechanical13 = 69,
        eMechanical14 = 70,
        eMechanical15 = 71,
        eMechanical16 = 72,
        eDrillDrawing = 73,
        eMultiLayer = 74
    }

    public enum TLayerPartition
    {
        ePartitionNone,
        ePartitionTop,
        ePartitionMiddle,
        ePartitionBottom,
        ePartitionAdditional,
        ePartitionLC,
        ePartitionMech0,
        ePartitionMech1,
        ePartitionMech2,
        ePartitionMech3,
        ePartitionMech4,
        ePartitionMech5,
        ePartitionMech6
    }

    /// <summary>
    /// Layer groups; 0 means none.
    /// </summary>
    public enum TLayerConstant
    {
        eNoLayerConstant = 0,
        eSignalLayers,
        ePlaneLayers,
        eMechanicalLayers,
        ePCB3Dv6MidLayers
    }

    public interface IV7_Layer
    {
        uint GetID();
    }

    /// <summary>
    /// A board layer by ID. The stand-in models the layers of TV6_Layer (signal, internal plane,
    /// overlay, paste, solder mask, drill, keep-out, mechanical 1-16, multi-layer); it has no
    /// family layers and sets no layer flags. Two layers with the same ID are equal.
    /// </summary>
    public class V7_Layer : IV7_Layer
    {
        public V7_Layer(TV6_Layer layer)
        {
            ID = (uint)layer;
        }

        public V7_Layer(IV7_Layer layer)
        {
            ID = layer.GetID();
        }

        public uint ID { get; private set; }

        public int Flags
        {
            get { return 0; }
        }

        /// <summary>
        /// The layer's sort: 1 signal, 2 internal plane, 3 overlay, 4 paste, 5 solder mask, 6 drill
        /// guide, 7 keep-out, 8 mechanical, 9 drill drawing, 10 multi-layer, 0 none.
        /// </summary>
        public int Species
        {
            get
            {
                if (IsSignalLayer()) return 1;
                if (IsInternalPlaneLayer()) return 2;
                if (IsMechanicalLayer()) return 8;
                switch ((TV6_Layer)ID)
                {
                    case TV6_Layer.eTopOverlay:
                    case TV6_Layer.eBottomOverlay:
                        return 3;
                    case TV6_Layer.eTopPaste:
                    case TV6_Layer.eBottomPaste:
                        return 4;
                    case TV6_Layer.eTopSolder:
                    case TV6_Layer.eBottomSolder:
                        return 5;
                    case TV6_Layer.eDrillGuide:
                        return 6;
                    case TV6_Layer.eKeepOutLayer:
                        return 7;
                    case TV6_Layer.eDrillDrawing:
                        return 9;
                    case TV6_Layer.eMultiLayer:
                        return 10;
                    default:
                        return 0;
                }
            }
        }

        public uint GetID()
        {
            return ID;
        }

        public bool IsFamilyLayer()
        {
            return false;
        }

        public bool IsSignalLayer()
        {
            return IsTopLayer() || IsMidLayer() || IsBottomLayer();
        }

        public bool IsMidLayer()
        {
            return ID >= (uint)TV6_Layer.eMidLayer1 && ID <= (uint)TV6_Layer.eMidLayer30;
        }

        public bool IsTopLayer()
        {
            return ID == (uint)TV6_Layer.eTopLayer;
        }

        public bool IsBottomLayer()
        {
            return ID == (uint)TV6_Layer.eBottomLayer;
        }

        public bool IsInternalPlaneLayer()
        {
            return ID >= (uint)TV6_Layer.eInternalPlane1 && ID <= (uint)TV6_Layer.eInternalPlane16;
        }

        public bool IsMechanicalLayer()
        {
            return ID >= (uint)TV6_Layer.eMechanical1 && ID <= (uint)TV6_Layer.eMechanical16;
        }

        /// <summary>
        /// Top side (top signal, overlay, paste, solder), middle (mid layers, planes), bottom side,
        /// additional (drill, keep-out, multi-layer), mechanical (Mech0), or none.
        /// </summary>
        public TLayerPartition LayerPartition()
        {
            if (IsMidLayer() || IsInternalPlaneLayer()) return TLayerPartition.ePartitionMiddle;
            if (IsMechanicalLayer()) return TLayerPartition.ePartitionMech0;
            switch ((TV6_Layer)ID)
            {
                case TV6_Layer.eTopLayer:
                case TV6_Layer.eTopOverlay:
                case TV6_Layer.eTopPaste:
                case TV6_Layer.eTopSolder:
                    return TLayerPartition.ePartitionTop;
                case TV6_Layer.eBottomLayer:
                case TV6_Layer.eBottomOverlay:
                case TV6_Layer.eBottomPaste:
                case TV6_Layer.eBottomSolder:
                    return TLayerPartition.ePartitionBottom;
                case TV6_Layer.eDrillGuide:
                case TV6_Layer.eKeepOutLayer:
                case TV6_Layer.eDrillDrawing:
                case TV6_Layer.eMultiLayer:
                    return TLayerPartition.ePartitionAdditional;
                default:
                    return TLayerPartition.ePartitionNone;
            }
        }

        public string LayerConstantToString(TLayerConstant constant)
        {
            switch (constant)
            {
                case TLayerConstant.eSignalLayers:
                    return "Signal Layers";
                case TLayerConstant.ePlaneLayers:
                    return "Internal Planes";
                case TLayerConstant.eMechanicalLayers:
                    return "Mechanical Layers";
                case TLayerConstant.ePCB3Dv6MidLayers:
                    return "Mid Layers";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The layer on the other side of the board: top and bottom signal, overlay, paste and
        /// solder swap; any other layer stays.
        /// </summary>
        internal V7_Layer FlippedSide()
        {
            switch ((TV6_Layer)ID)
            {
                case TV6_Layer.eTopLayer: return new V7_Layer(TV6_Layer.eBottomLayer);
                case TV6_Layer.eBottomLayer: return new V7_Layer(TV6_Layer.eTopLayer);
                case TV6_Layer.eTopOverlay: return new V7_Layer(TV6_Layer.eBottomOverlay);
                case TV6_Layer.eBottomOverlay: return new V7_Layer(TV6_Layer.eTopOverlay);
                case TV6_Layer.eTopPaste: return new V7_Layer(TV6_Layer.eBottomPaste);
                case TV6_Layer.eBottomPaste: return new V7_Layer(TV6_Layer.eTopPaste);
                case TV6_Layer.eTopSolder: return new V7_Layer(TV6_Layer.eBottomSolder);
                case TV6_Layer.eBottomSolder: return new V7_Layer(TV6_Layer.eTopSolder);
                default: return this;
            }
        }

        /// <summary>
        /// The display name, e.g. "Top Layer", "Mid-Layer 3", "Internal Plane 2", "Mechanical 13".
        /// </summary>
        public override string ToString()
        {
            if (IsMidLayer()) return "Mid-Layer " + (ID - (uint)TV6_Layer.eTopLayer);
            if (IsInternalPlaneLayer()) return "Internal Plane " + (ID - (uint)TV6_Layer.eBottomSolder);
            if (IsMechanicalLayer()) return "Mechanical " + (ID - (uint)TV6_Layer.eKeepOutLayer);
            switch ((TV6_Layer)ID)
            {
                case TV6_Layer.eNoLayer: return "No Layer";
                case TV6_Layer.eTopLayer: return "Top Layer";
                case TV6_Layer.eBottomLayer: return "Bottom Layer";
                case TV6_Layer.eTopOverlay: return "Top Overlay";
                case TV6_Layer.eBottomOverlay: return "Bottom Overlay";
                case TV6_Layer.eTopPaste: return "Top Paste";
                case TV6_Layer.eBottomPaste: return "Bottom Paste";
                case TV6_Layer.eTopSolder: return "Top Solder";
                case TV6_Layer.eBottomSolder: return "Bottom Solder";
                case TV6_Layer.eDrillGuide: return "Drill Guide";
                case TV6_Layer.eKeepOutLayer: return "Keep-Out Layer";
                case TV6_Layer.eDrillDrawing: return "Drill Drawing";
                case TV6_Layer.eMultiLayer: return "Multi-Layer";
                default: return "Layer " + ID;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as IV7_Layer;
            return other != null && other.GetID() == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }

    /// <summary>
    /// A set of legacy layers.
    /// </summary>
    public class TV6_LayerSet
    {
        private readonly HashSet<uint> ids;

        internal TV6_LayerSet(IEnumerable<TV6_Layer> layers)
        {
            ids = new HashSet<uint>(layers.Select(layer => (uint)layer));
        }

        internal HashSet<uint> IDs
        {
            get { return new HashSet<uint>(ids); }
        }
    }

    public static class PCBConstant
    {
        /// <summary>
        /// Every legacy layer, "no layer" included.
        /// </summary>
        public static TV6_LayerSet V6AllLayersSet
        {
            get { return new TV6_LayerSet((TV6_Layer[])Enum.GetValues(typeof(TV6_Layer))); }
        }
    }

    public interface IPCB_LayerSet
    {
        void Internal_Include(IV7_Layer layer);
        bool Internal_Contains(IV7_Layer layer);
    }

    public static class IPCB_LayerSetHelper
    {
        public static void Include(IPCB_LayerSet set, IV7_Layer layer)
        {
            set.Internal_Include(layer);
        }

        public static bool Contains(IPCB_LayerSet set, IV7_Layer layer)
        {
            return set.Internal_Contains(layer);
        }
    }

    public interface IPCB_LayerSetUtils
    {
        IPCB_LayerSet EmptySet();
    }

    public static class IPCB_LayerSetUtilsHelper
    {
        public static IPCB_LayerSet EmptySet(IPCB_LayerSetUtils utils)
        {
            return utils.EmptySet();
        }
    }

    public interface IPCB_LayerIterator
    {
        bool Next();
        IV7_Layer Layer();
    }

    public interface IPCB_LayerUtils
    {
        IPCB_LayerIterator LayerIterator_PossibleSummer09Layers();
    }

    public static class IPCB_LayerUtilsHelper
    {
        public static IPCB_LayerIterator LayerIterator_PossibleSummer09Layers(IPCB_LayerUtils utils)
        {
            return utils.LayerIterator_PossibleSummer09Layers();
        }
    }

    internal class PcbLayerSetObject : IPCB_LayerSet
    {
        public PcbLayerSetObject()
        {
            IDs = new HashSet<uint>();
        }

        public HashSet<uint> IDs { get; private set; }

        public void Internal_Include(IV7_Layer layer)
        {
            IDs.Add(layer.GetID());
        }

        public bool Internal_Contains(IV7_Layer layer)
        {
            return IDs.Contains(layer.GetID());
        }
    }

    internal class PcbLayerUtilsObject : IPCB_LayerSetUtils, IPCB_LayerUtils
    {
        public IPCB_LayerSet EmptySet()
        {
            return new PcbLayerSetObject();
        }

        public IPCB_LayerIterator LayerIterator_PossibleSummer09Layers()
        {
            return new PcbLayerIteratorObject(((TV6_Layer[])Enum.GetValues(typeof(TV6_Layer))).Select(layer => new V7_Layer(layer)));
        }
    }

    /// <summary>
    /// Walks a list of layers: Next moves to the following layer, Layer gives the current one.
    /// </summary>
    internal class PcbLayerIteratorObject : IPCB_LayerIterator
    {
        private readonly List<V7_Layer> layers;
        private int index = -1;

        public PcbLayerIteratorObject(IEnumerable<V7_Layer> layers)
        {
            this.layers = layers.ToList();
        }

        public bool Next()
        {
            index++;
            return index < layers.Count;
        }

        public IV7_Layer Layer()
        {
            return layers[index];
        }
    }

    public interface ILayerMap
    {
        int Get_MappingCount();
        object Internal_Get_Mapping(int argIndex);
        object Internal_AddMapping();
        object Internal_FindMappingByName(string argLayerName);
        void ImportFromFile(string argIniFilePath);
        void ExportToFile(string argIniFilePath);
        void Clear();
    }

    public interface ILayerMapping
    {
        string Get_LayerName();
        void Set_LayerName(string argValue);
        int Internal_Get_MappedPCBLayer();
        void Set_MappedPCBLayer(int argValue);
        IV7_Layer Internal_Get_MappedPCBLayer_V7();
        void Set_MappedPCBLayer_V7(IV7_Layer argValue);
        void CopyTo(object argLayerMapping);
    }

    public static class ILayerMappingHelper
    {
        public static IV7_Layer Get_MappedPCBLayer_V7(this ILayerMapping mapping)
        {
            return mapping.Internal_Get_MappedPCBLayer_V7();
        }
    }
}
