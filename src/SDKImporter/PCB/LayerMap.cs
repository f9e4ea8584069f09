/*
 * Keeps a list of named mappings from an imported layer name to a PCB layer, exposed through COM
 * dispatch IDs. Each LayerMapping stores its target as a V7_Layer, which starts as the no-layer
 * value and can be set from a TV6_Layer integer or from another IV7_Layer. LayerMap adds mappings
 * in order and looks them up by name without regard to case. It remembers successful lookups in a
 * cache, which Clear empties together with the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PCB;
using DXP;

namespace SDKImporter.PCB
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class LayerMapping : ILayerMapping
    {
        /// <summary>
        /// Until a layer is assigned, the integer getter returns the ID of eNoLayer.
        /// </summary>
        private V7_Layer mappedPCBLayerV7 = new V7_Layer(TV6_Layer.eNoLayer);
        private string layerName;
        
        [DispId(507027)]
        public string Get_LayerName()
        {
            return this.layerName;
        }
        
        [DispId(507028)]
        public void Set_LayerName(string argValue)
        {
            this.layerName = argValue;
        }
        
        [DispId(507029)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Internal_Get_MappedPCBLayer()
        {
            return (int) mappedPCBLayerV7.GetID();
        }
        
        
        [DispId(507030)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Set_MappedPCBLayer(int argValue)
        {
            // The integer is cast to TV6_Layer without a range check.
            mappedPCBLayerV7 = new V7_Layer((TV6_Layer)argValue);
        }
        
        [DispId(507031)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IV7_Layer Internal_Get_MappedPCBLayer_V7()
        {
            return mappedPCBLayerV7;
        }
        
        [DispId(507032)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Set_MappedPCBLayer_V7(IV7_Layer argValue)
        {
            mappedPCBLayerV7 = new V7_Layer(argValue);
        }
        
        [DispId(507033)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyTo(Object argLayerMapping)
        {
            (argLayerMapping as ILayerMapping).Set_LayerName(this.Get_LayerName());
            (argLayerMapping as ILayerMapping).Set_MappedPCBLayer_V7(this.Get_MappedPCBLayer_V7());
        }
    }
    
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class LayerMap : ILayerMap
    {
        private List<LayerMapping> mappings = new List<LayerMapping>();
        private Dictionary<string, LayerMapping> mappingCache = new Dictionary<string, LayerMapping>();

        [DispId(507034)]
        public int Get_MappingCount()
        {
            return this.mappings.Count;
        }
        
        [DispId(507035)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Object Internal_Get_Mapping(int argIndex)
        {
            // The index is zero-based in the order mappings were added; an index out of range
            // throws ArgumentOutOfRangeException from the list.
            return this.mappings[argIndex];
        }
        
        [DispId(507036)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public object Internal_AddMapping()
        {
            var result = new LayerMapping();
            this.mappings.Add(result);
            return result;
        }

        [DispId(507037)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public object Internal_FindMappingByName(string argLayerName)
        {
            LayerMapping layerMapping = null;
            // The cache uses the dictionary's default case-sensitive comparer on the exact query
            // string, so "TOP" and "top" each get their own entry pointing at the same mapping; a
            // null name throws ArgumentNullException here.
            if (this.mappingCache.TryGetValue(argLayerName, out layerMapping))
            {
                return layerMapping;
            }
            // When names repeat, the first mapping in add order wins; a miss is not cached and
            // returns null.
            foreach (var lm in this.mappings)
            {
                if (string.Equals(lm.Get_LayerName(), argLayerName, StringComparison.OrdinalIgnoreCase))
                {
                    this.mappingCache.Add(argLayerName, lm);
                    return lm;
                }
            }
            return null;
        }

        [DispId(507038)]
        public void ImportFromFile(string argIniFilePath)
        {
        }

        [DispId(507039)]
        public void ExportToFile(string argIniFilePath)
        {
        }

        [DispId(507040)]
        public void Clear()
        {
            // Cache entries are removed only here, together with the list.
            this.mappingCache.Clear();
            this.mappings.Clear();
        }
    }
}
