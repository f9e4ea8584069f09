using System;
using System.Collections.Generic;
using System.Linq;
using CRLib.PCB;
using PCB;
using SDKImporter.PCB;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// One source layer and the target layer it is imported to. The layer name is the source
    /// layer's FullName, the key of the saved layer preferences.
    /// </summary>
    internal class LayerMappingRecord : LayerMapping
    {
        public PCBLayer ZukenLayer { get; set; }

        /// <summary>
        /// True once a target was decided for the record, also when that target is "not imported".
        /// </summary>
        public bool IsMapped { get; set; }

        public V7_Layer AltiumLayer
        {
            get { return new V7_Layer(Internal_Get_MappedPCBLayer_V7()); }
            set { Set_MappedPCBLayer_V7(value); }
        }

        public LayerMappingRecord(PCBLayer zukenLayer)
        {
            ZukenLayer = zukenLayer;
            Set_LayerName(zukenLayer.FullName);
        }
    }

    /// <summary>
    /// The source layers of a kind of document (boards or footprint libraries) of a project, one
    /// record per distinct FullName, with their target layers.
    /// </summary>
    internal class LayerMappingDataSource : List<LayerMappingRecord>
    {
        public LayerMappingRecord FindByName(string fullName)
        {
            return this.FirstOrDefault(record => record.Get_LayerName() == fullName);
        }

        /// <summary>
        /// The used layers of every board, and all of its conductive layers, in the order the
        /// boards declare them. The used system layers carry the holes of the board.
        /// </summary>
        public void GetBoardZukenLayersFromProject(Project project)
        {
            foreach (PCBBoard board in project.Documents.OfType<PCBBoard>())
            {
                AddLayers(board, layer => layer.LayerClass == LayerClass.Conductive, true);
            }
        }

        /// <summary>
        /// The layers that the footprints of every library use. A system layer of a library only
        /// carries padstacks, whose pads have layers of their own, so it gets no record.
        /// </summary>
        public void GetFootprintZukenLayersFromProject(Project project)
        {
            foreach (PCBFootprintLibrary library in project.Documents.OfType<PCBFootprintLibrary>())
            {
                AddLayers(library, layer => false, false);
            }
        }

        private void AddLayers(PCBDocument document, Func<PCBLayer, bool> alwaysAdd, bool withSystemLayers)
        {
            List<PCBLayer> usedLayers = LayerUtilites.GetUsedLayersFromDocument(document).ToList();
            IEnumerable<PCBLayer> layers = document.Layers.Where(layer => alwaysAdd(layer) || usedLayers.Contains(layer))
                .Concat(usedLayers.Where(layer => !document.Layers.Contains(layer)));

            foreach (PCBLayer layer in layers)
            {
                if ((withSystemLayers || layer.LayerClass != LayerClass.System) && FindByName(layer.FullName) == null)
                {
                    Add(new LayerMappingRecord(layer));
                }
            }
        }

        /// <summary>
        /// True when every record of every board received a target layer.
        /// </summary>
        public bool AdjustBoardAltiumLayers(Project project, IPCB_LayerSet availableLayers)
        {
            IPCB_LayerSet usedLayers = IPCB_LayerSetUtilsHelper.EmptySet(IPCB_ServerInterfaceHelper.LayerSet(GlobalVars.PCBServer));
            bool adjusted = true;
            foreach (PCBBoard board in project.Documents.OfType<PCBBoard>())
            {
                adjusted &= new BoardLayerMapAdjustor(this, board, availableLayers, usedLayers).Adjust();
            }
            return adjusted;
        }

        public bool AdjustFootprintAltiumLayers(Project project, IPCB_LayerSet availableLayers)
        {
            IPCB_LayerSet usedLayers = IPCB_LayerSetUtilsHelper.EmptySet(IPCB_ServerInterfaceHelper.LayerSet(GlobalVars.PCBServer));
            bool adjusted = true;
            foreach (PCBFootprintLibrary library in project.Documents.OfType<PCBFootprintLibrary>())
            {
                adjusted &= new FootprintLibraryLayerMapAdjustor(this, library, availableLayers, usedLayers).Adjust();
            }
            return adjusted;
        }
    }

    /// <summary>
    /// Gives the unmapped records of a layer map the default target layers for one document. A
    /// target must be among the available layers; a mechanical layer is given to one source layer
    /// only.
    /// </summary>
    internal abstract class LayerMapAdjustor
    {
        private const int MechanicalLayerCount = 16;

        private readonly IPCB_LayerSet availableLayers;
        private readonly IPCB_LayerSet usedLayers;

        protected LayerMappingDataSource LayerMap { get; private set; }

        protected PCBDocument Document { get; private set; }

        protected LayerMapAdjustor(LayerMappingDataSource layerMap, PCBDocument document, IPCB_LayerSet availableLayers, IPCB_LayerSet usedLayers)
        {
            LayerMap = layerMap;
            Document = document;
            this.availableLayers = availableLayers;
            this.usedLayers = usedLayers;
        }

        /// <summary>
        /// False when some record of the document is left without a target layer.
        /// </summary>
        public abstract bool Adjust();

        /// <summary>
        /// Conductive footprint layers go to the top or the bottom layer, by the side their name
        /// ends with ("SIGNAL-A", "SIGNAL-B"); the others are placed by their name.
        /// </summary>
        protected V7_Layer AltiumLayerByFootprintLayer(PCBFootprintLayer layer)
        {
            if (layer.Type == FootprintLayerType.CONDUCTIVE)
            {
                return AvailableOrEmptyLayer(IsBottomSide(layer.Name) ? TV6_Layer.eBottomLayer : TV6_Layer.eTopLayer);
            }
            return AltiumLayerByName(layer.Name);
        }

        /// <summary>
        /// Silk and symbol marks go to the overlays, resist to the solder masks, metal mask and
        /// paste to the pastes, holes and drills to the drill drawing, each on the side of the
        /// name; any other layer, or a layer whose target is not available, takes the next free
        /// mechanical layer.
        /// </summary>
        protected V7_Layer AltiumLayerByName(string name)
        {
            string upperName = (name ?? string.Empty).ToUpperInvariant();
            bool bottom = IsBottomSide(upperName);

            if (upperName.Contains("SILK") || upperName.Contains("SYMBOL"))
            {
                return AvailableLayer(bottom ? TV6_Layer.eBottomOverlay : TV6_Layer.eTopOverlay);
            }
            if (upperName.Contains("RESIST"))
            {
                return AvailableLayer(bottom ? TV6_Layer.eBottomSolder : TV6_Layer.eTopSolder);
            }
            if (upperName.Contains("METAL") || upperName.Contains("PASTE"))
            {
                return AvailableLayer(bottom ? TV6_Layer.eBottomPaste : TV6_Layer.eTopPaste);
            }
            if (upperName.Contains("HOLE") || upperName.Contains("DRILL"))
            {
                return AvailableLayer(TV6_Layer.eDrillDrawing);
            }
            return FreeMechanicalLayer();
        }

        /// <summary>
        /// The layer, or the next free mechanical layer when the layer is not available.
        /// </summary>
        protected V7_Layer AvailableLayer(TV6_Layer layer)
        {
            V7_Layer v7Layer = new V7_Layer(layer);
            return IsAvailable(v7Layer) ? v7Layer : FreeMechanicalLayer();
        }

        protected bool IsAvailable(V7_Layer layer)
        {
            return IPCB_LayerSetHelper.Contains(availableLayers, layer);
        }

        /// <summary>
        /// Copper and holes cannot go to a mechanical layer, so when their layer is not available
        /// they are not imported.
        /// </summary>
        protected V7_Layer AvailableOrEmptyLayer(TV6_Layer layer)
        {
            V7_Layer layerV7 = new V7_Layer(layer);
            return IsAvailable(layerV7) ? layerV7 : new V7_Layer(TV6_Layer.eNoLayer);
        }

        /// <summary>
        /// The first available mechanical layer that no record has taken yet, or the empty layer.
        /// </summary>
        protected V7_Layer FreeMechanicalLayer()
        {
            for (int i = 0; i < MechanicalLayerCount; i++)
            {
                V7_Layer layer = new V7_Layer((TV6_Layer)((int)TV6_Layer.eMechanical1 + i));
                if (IsAvailable(layer) && !IPCB_LayerSetHelper.Contains(usedLayers, layer))
                {
                    return layer;
                }
            }
            return new V7_Layer(TV6_Layer.eNoLayer);
        }

        /// <summary>
        /// A name ending in "-B" or "_B" is on the B (bottom) side, for example "SILK-B".
        /// </summary>
        protected static bool IsBottomSide(string name)
        {
            return name != null && (name.EndsWith("-B", StringComparison.OrdinalIgnoreCase) || name.EndsWith("_B", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// No layer, or the layer with ID 0, which stands for "not imported".
        /// </summary>
        protected bool IsEmptyLayer(V7_Layer layer)
        {
            return layer == null || layer.ID == 0;
        }

        protected void SetLayerMapping(LayerMappingRecord record, V7_Layer layer)
        {
            record.AltiumLayer = layer ?? new V7_Layer(TV6_Layer.eNoLayer);
            record.IsMapped = true;
            if (!IsEmptyLayer(layer))
            {
                IPCB_LayerSetHelper.Include(usedLayers, layer);
            }
        }
    }

    /// <summary>
    /// Conductive layers 1..n go to the top layer, the mid layers in order and the bottom layer;
    /// a non-conductive layer named for the board outline goes to the keep-out layer, prohibit and
    /// sub-conductive layers to mechanical layers, the others by their name like footprint layers;
    /// system layers (holes, padstacks) go to the multi-layer.
    /// </summary>
    internal class BoardLayerMapAdjustor : LayerMapAdjustor
    {
        private const int MidLayerCount = 30;

        public BoardLayerMapAdjustor(LayerMappingDataSource layerMap, PCBBoard board, IPCB_LayerSet availableLayers, IPCB_LayerSet usedLayers)
            : base(layerMap, board, availableLayers, usedLayers)
        {
        }

        public override bool Adjust()
        {
            List<PCBLayer> boardLayers = Document.Layers.Union(LayerUtilites.GetUsedLayersFromDocument(Document)).ToList();
            bool allMapped = true;
            foreach (LayerMappingRecord record in LayerMap)
            {
                if (record.IsMapped || record.ZukenLayer == null)
                {
                    continue;
                }

                PCBLayer layer = boardLayers.FirstOrDefault(item => item.FullName == record.ZukenLayer.FullName);
                if (layer != null)
                {
                    V7_Layer layerV7 = AltiumLayerByBoardLayer(layer);
                    allMapped = allMapped && !IsEmptyLayer(layerV7);
                    SetLayerMapping(record, layerV7);
                }
            }
            return allMapped;
        }

        private V7_Layer AltiumLayerByBoardLayer(PCBLayer layer)
        {
            if (layer is PCBConductiveLayer)
            {
                return AltiumLayerByConductiveLayer((PCBConductiveLayer)layer);
            }

            PCBNonConductiveLayer nonConductiveLayer = layer as PCBNonConductiveLayer;
            if (nonConductiveLayer != null)
            {
                string upperName = (layer.Name ?? string.Empty).ToUpperInvariant();
                if (nonConductiveLayer.LayerType != NonConductiveLayerType.UNKNOWN)
                {
                    return FreeMechanicalLayer();
                }
                if (upperName.Contains("BOARD") || upperName.Contains("OUTLINE"))
                {
                    return AvailableLayer(TV6_Layer.eKeepOutLayer);
                }
                return AltiumLayerByName(layer.Name);
            }

            if (layer is PCBFootprintLayer)
            {
                return AltiumLayerByFootprintLayer((PCBFootprintLayer)layer);
            }

            return AvailableOrEmptyLayer(TV6_Layer.eMultiLayer);
        }

        /// <summary>
        /// Layer 1 is the top layer and the last layer the bottom layer; layer k between them is mid
        /// layer k - 1. For example, on four layers "3" becomes mid layer 2.
        /// </summary>
        private V7_Layer AltiumLayerByConductiveLayer(PCBConductiveLayer layer)
        {
            int number;
            int count = Document.Layers.GetCount(LayerClass.Conductive);
            if (!int.TryParse(layer.Name, out number) || number < 1)
            {
                return new V7_Layer(TV6_Layer.eNoLayer);
            }
            if (number == 1)
            {
                return AvailableOrEmptyLayer(TV6_Layer.eTopLayer);
            }
            if (number >= count)
            {
                return AvailableOrEmptyLayer(TV6_Layer.eBottomLayer);
            }
            if (number - 1 > MidLayerCount)
            {
                return new V7_Layer(TV6_Layer.eNoLayer);
            }
            return AvailableOrEmptyLayer((TV6_Layer)((int)TV6_Layer.eMidLayer1 + number - 2));
        }

    }

    /// <summary>
    /// Layer helpers of the source files: the text form of target layers in the preferences and the
    /// layers a document uses.
    /// </summary>
    internal static class LayerUtilites
    {
        /// <summary>
        /// The available target layer with that display text, or null.
        /// </summary>
        public static V7_Layer StringToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return null;
            }

            AltiumLayerList layers = new AltiumLayerList();
            LayerUtils.GetAvailableAltiumLayers(layers);
            AltiumLayerRecord record = layers.FirstOrDefault(item => item.AltiumLayer.DisplayText() == layerName);
            return record != null ? record.LayerV7 : null;
        }

        public static string LayerToString(V7_Layer layer)
        {
            return layer.DisplayText();
        }

        /// <summary>
        /// Saved preferences override the targets of the records with the same source layer.
        /// </summary>
        public static void ConvertOptionsToLayerMappingDataSource(Dictionary<string, V7_Layer> options, LayerMappingDataSource dataSource)
        {
            foreach (LayerMappingRecord record in dataSource)
            {
                V7_Layer layer;
                if (options.TryGetValue(record.Get_LayerName(), out layer))
                {
                    record.AltiumLayer = layer;
                    record.IsMapped = true;
                }
            }
        }

        public static IEnumerable<PCBLayer> GetUsedLayersFromDocument(PCBDocument document)
        {
            HashSet<PCBLayer> layers = new HashSet<PCBLayer>();
            document.GetUsedLayers(layers);
            return layers;
        }
    }
}
