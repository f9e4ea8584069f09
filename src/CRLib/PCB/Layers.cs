using System;
using System.Collections.Generic;
using System.Linq;
using SDKImporter.Common;

namespace CRLib.PCB
{
    /// <summary>
    /// Kind of a layer; PCBLayerList looks layers up by kind and name.
    /// </summary>
    internal enum LayerClass
    {
        System,
        Footprint,
        Conductive,
        NonConductive
    }

    internal abstract class PCBLayer
    {
        public string Name { get; set; }

        public abstract LayerClass LayerClass { get; }

        /// <summary>
        /// "&lt;class&gt;:&lt;name&gt;", for example "Footprint:SILK-A" or "Conductive:1". It is unique
        /// across kinds, and it keys the layer maps and the saved layer preferences, so its format
        /// must stay the same.
        /// </summary>
        public virtual string FullName
        {
            get { return String.Format("{0}:{1}", LayerClass, Name); }
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    internal class PCBSystemLayer : PCBLayer
    {
        public SystemLayerType Type { get; private set; }

        public override LayerClass LayerClass
        {
            get { return LayerClass.System; }
        }

        /// <summary>
        /// The layer is named after its type, for example "FPADSTACK".
        /// </summary>
        public PCBSystemLayer(SystemLayerType type)
        {
            Type = type;
            Name = type.Name();
        }
    }

    internal class PCBFootprintLayer : PCBLayer
    {
        public FootprintLayerType Type { get; set; }

        public override LayerClass LayerClass
        {
            get { return LayerClass.Footprint; }
        }

        public PCBFootprintLayer(string name, FootprintLayerType type)
        {
            Name = name;
            Type = type;
        }
    }

    /// <summary>
    /// Its Name is the layer number as text ("1", "2", ...); rules and trace units look the layer
    /// up by that number.
    /// </summary>
    internal class PCBConductiveLayer : PCBLayer
    {
        public ConductiveLayerType LayerType { get; set; }

        public override LayerClass LayerClass
        {
            get { return LayerClass.Conductive; }
        }

        public PCBConductiveLayer(string name, ConductiveLayerType layerType)
        {
            Name = name;
            LayerType = layerType;
        }
    }

    internal class PCBNonConductiveLayer : PCBLayer
    {
        public NonConductiveLayerType LayerType { get; set; }

        public List<PCBConductiveLayer> ReferredConductiveLayers { get; private set; }

        public override LayerClass LayerClass
        {
            get { return LayerClass.NonConductive; }
        }

        /// <summary>
        /// The names of the referred conductive layers are appended, for example
        /// "NonConductive:SUBCONDUCTIVE[1,2]", because one name may serve several conductive layers.
        /// </summary>
        public override string FullName
        {
            get
            {
                if (!ReferredConductiveLayers.Any())
                {
                    return base.FullName;
                }

                return String.Format("{0}[{1}]", base.FullName, String.Join(",", ReferredConductiveLayers.Select(layer => layer.Name)));
            }
        }

        public PCBNonConductiveLayer(string name, NonConductiveLayerType layerType)
        {
            Name = name;
            LayerType = layerType;
            ReferredConductiveLayers = new List<PCBConductiveLayer>();
        }
    }

    /// <summary>
    /// The two conductive layers a hole or padstack spans. A struct, so a pair that was never set
    /// reads as two null layers instead of a null pair.
    /// </summary>
    internal struct ConductiveLayerPair
    {
        public PCBConductiveLayer FromLayer { get; set; }
        public PCBConductiveLayer ToLayer { get; set; }

        public ConductiveLayerPair(PCBConductiveLayer fromLayer, PCBConductiveLayer toLayer)
            : this()
        {
            FromLayer = fromLayer;
            ToLayer = toLayer;
        }
    }

    internal class PCBLayerList : List<PCBLayer>
    {
        /// <summary>
        /// The name must match exactly, including case. Returns null when there is no such layer.
        /// </summary>
        public PCBLayer GetByName(LayerClass layerClass, string name)
        {
            return this.FirstOrDefault(layer => layer.LayerClass == layerClass && layer.Name == name);
        }

        public PCBLayer GetByFullName(string fullName)
        {
            return this.FirstOrDefault(layer => layer.FullName == fullName);
        }

        public int GetCount(LayerClass layerClass)
        {
            return this.Count(layer => layer.LayerClass == layerClass);
        }
    }
}
