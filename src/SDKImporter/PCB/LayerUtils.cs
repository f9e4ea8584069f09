/*
 * Collects the PCB server's candidate layers that the importer may target and wraps them for data
 * binding. GetAvailableAltiumLayers walks the server's layer iterator and keeps a layer when
 * IsEditableSafe accepts it or its ID is 0, the value DisplayText shows as "Not Imported".
 * IsEditableSafe rejects family layers and certain combinations of flag and species before falling
 * back to the partition check in IsEditable. Each kept layer becomes a record whose LayerFamily
 * groups it by kind.
 */
using System.Linq;
using PCB;

namespace SDKImporter.PCB
{
    static class LayerUtils
    {
        /// <summary>
        /// Appends to the caller's list without clearing it first, so a second call adds the same
        /// layers again; each Add raises the binding list's change notification.
        /// </summary>
        public static void GetAvailableAltiumLayers(AltiumLayerList altiumLayers)
        {
            var iterator = IPCB_LayerUtilsHelper.LayerIterator_PossibleSummer09Layers(IPCB_ServerInterfaceHelper.LayerUtils(GlobalVars.PCBServer));
            while (iterator.Next())
            {
                var layer = new V7_Layer(iterator.Layer());

                if (layer.IsEditableSafe() || layer.ID == 0)
                {
                    altiumLayers.Add(new AltiumLayerRecord(layer));
                }
            }
        }
    }

    static class AltiumLayerHelper
    {
        public static bool IsEditableSafe(this V7_Layer layer)
        {
            if (layer.IsFamilyLayer())
            {
                return false;
            }

            // Only the low 16 bits of Flags are compared.
            if ((ushort)layer.Flags == 1)
            {
                switch (layer.Species)
                {
                    case 26:
                    case 24:
                    case 25:
                        return false;
                }
            }

            return layer.IsEditable();
        }

        /// <summary>
        /// Returns true for layers in any of the listed partitions and false for every other
        /// partition.
        /// </summary>
        public static bool IsEditable(this V7_Layer layer)
        {
            // The array is built again on each call and searched linearly.
            TLayerPartition[] editablePartitions =
            {
                    TLayerPartition.ePartitionTop,
                    TLayerPartition.ePartitionMiddle,
                    TLayerPartition.ePartitionBottom,
                    TLayerPartition.ePartitionAdditional,
                    TLayerPartition.ePartitionLC,
                    TLayerPartition.ePartitionMech0,
                    TLayerPartition.ePartitionMech1,
                    TLayerPartition.ePartitionMech2,
                    TLayerPartition.ePartitionMech3,
                    TLayerPartition.ePartitionMech4,
                    TLayerPartition.ePartitionMech5,
                    TLayerPartition.ePartitionMech6
             };

            var partition = layer.LayerPartition();
            if (editablePartitions.Contains(partition))
            {
                return true;
            }

            return false;
        }

        public static string DisplayText(this IV7_Layer layer)
        {
            // ID 0 gets a fixed label; every other layer uses V7_Layer's ToString.
            if (layer.GetID() == 0)
            {
                return "Not Imported";
            }

            return new V7_Layer(layer).ToString();
        }
    }

    class AltiumLayerRecord
    {
        public V7_Layer LayerV7 { get; set; }

        public IV7_Layer AltiumLayer { get { return LayerV7; } }

        public string LayerFamily
        {
            get
            {
                TLayerConstant layerConstant = TLayerConstant.eNoLayerConstant;
                // The checks run in the order mechanical, plane, signal, mid, and the first match
                // decides, so a layer that reports both signal and mid is grouped as signal.
                if (LayerV7.IsMechanicalLayer()) layerConstant = TLayerConstant.eMechanicalLayers;
                else if (LayerV7.IsInternalPlaneLayer()) layerConstant = TLayerConstant.ePlaneLayers;
                else if (LayerV7.IsSignalLayer()) layerConstant = TLayerConstant.eSignalLayers;
                else if (LayerV7.IsMidLayer()) layerConstant = TLayerConstant.ePCB3Dv6MidLayers;

                if (layerConstant != TLayerConstant.eNoLayerConstant)
                {
                    return LayerV7.LayerConstantToString(layerConstant);
                }
                else
                {
                    // Layers that match none of the four kinds share this single group label.
                    return "Other Layers";
                }
            }
        }

        public AltiumLayerRecord(V7_Layer layer)
        {
            LayerV7 = layer;
        }
    }

    /// <summary>
    /// BindingList lets bound controls refresh as records are added.
    /// </summary>
    class AltiumLayerList : System.ComponentModel.BindingList<AltiumLayerRecord>
    {
    }
}
