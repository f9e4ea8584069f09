/*
 * Walks the "pcf" node of a board file once, in file order, and fills the PCBBoard: the technology
 * part fills Document.Layers and the per-side footprint layer maps, and the board container part
 * fills Board.Nets and then adds components, pins and layout primitives to the document container.
 * Layer, net, footprint and padstack references are resolved while each node is built, against
 * whatever has already been built. Problems with single nodes are logged as errors or warnings and
 * the node is skipped. Only an ImporterException stops the build, and Build then reports false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EDIF;
using CRLib.PCB;
using SDKImporter.Common;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// Fills a PCBBoard from the "pcf" node: the layers of the technology, the nets, the placed
    /// components with their pins, and the free primitives of the layout. Names are resolved at
    /// build time in file order, so the technology must come before the board container, and the
    /// nets before the components and the layout that refer to them.
    /// </summary>
    class BoardBuilder : PCBDocumentBuilder
    {
        /// <summary>
        /// Footprint layer to board layer, per placement side ("A", "B"), read from layerAssign.
        /// </summary>
        private readonly Dictionary<string, PCBComponentLayerMap> sideLayerMaps =
            new Dictionary<string, PCBComponentLayerMap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The builder adds no state at construction; sideLayerMaps stays empty until a layerAssign
        /// node is read, and components built before that get no layer map entries.
        /// </summary>
        public BoardBuilder(PCBBoard board, EDIFNode rootNode)
            : base(board, rootNode)
        { }

        /// <summary>
        /// The cast throws if the document passed to the constructor is not a PCBBoard.
        /// </summary>
        private PCBBoard Board
        {
            // Used wherever nets or the board itself are needed, for Board.Nets and as the board
            // passed to footprint, pad and padstack lookups through the project.
            get { return (PCBBoard)Document; }
        }

        /// <summary>
        /// Returns true once the walk ends, even when single nodes were logged and skipped. An
        /// ImporterException from any step ends the build early, is logged with the source file
        /// name and gives false. Other exception types are not caught here.
        /// </summary>
        public override bool Build()
        {
            try
            {
                // Without the pcf node nothing can be built, so the build stops with an exception
                // that the catch below turns into a false result.
                EDIFNode pcfNode = GetNodeChildByName(RootNode, "pcf", -1);
                if (pcfNode == null)
                {
                    throw new ZukenException("'pcf' node not found in document.");
                }
                // Children are handled one at a time in file order. An unknown top-level child is
                // logged as an error rather than a warning, and the loop goes on with the next
                // child.
                pcfNode.IterateChilds((node, child) =>
                {
                    if (child.NameIs("header"))
                    {
                        BuildHeader(child);
                    }
                    else if (child.NameIs("technologyContainer"))
                    {
                        BuildTechnologyContainer(child);
                    }
                    else if (child.NameIs("boardContainer"))
                    {
                        BuildBoardContainer(child);
                    }
                    else
                    {
                        LogError(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                    }
                });
                return true;
            }
            catch (ImporterException e)
            {
                // The message carries the source file name, so a failed import can be traced to
                // its file in the log.
                string message = string.Format("Document building critical error\n File : {0}\n {1}", Document.SrcFileName, e.Message);
                LogError(message);
                return false;
            }
        }

        #region technology

        protected override void BuildTechnologyContainer(EDIFNode technologyContainerNode)
        {
            // The base handling runs first; then each child that is not a technology is tried as a
            // property of the document container and is only warned about when that fails.
            base.BuildTechnologyContainer(technologyContainerNode);
            technologyContainerNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("technology"))
                {
                    BuildTechnology(child);
                }
                else if (!TryProcessNodeAsObjectProperty(child, Document.Container))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
        }

        /// <summary>
        /// The pools must come before layerAssign, which looks their layers up by name.
        /// </summary>
        private void BuildTechnology(EDIFNode technologyNode)
        {
            // Each pool adds its layers to Document.Layers as it is read. A layerAssign placed
            // before the footprintLayer pool finds no footprint layers and maps nothing.
            technologyNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("footprintLayer"))
                {
                    BuildFootprintLayerPool(child);
                }
                else if (child.NameIs("conductiveLayer"))
                {
                    BuildConductiveLayerPool(child);
                }
                else if (child.NameIs("nonConductiveLayer"))
                {
                    BuildNonConductiveLayerPool(child);
                }
                else if (child.NameIs("layerAssign"))
                {
                    BuildLayerAssign(child);
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
        }

        /// <summary>
        /// A conductive layer is named by its number, written back as an integer, so "01" and "1"
        /// name the same layer.
        /// </summary>
        private void BuildConductiveLayerPool(EDIFNode poolNode)
        {
            poolNode.CheckName("conductiveLayer");
            poolNode.IterateChilds((node, child) =>
            {
                if (!child.NameIs("layer"))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                    return;
                }

                // The first value is the layer number. A value that is no integer gives null, and
                // the layer is skipped with an error, so later references to it also fail.
                int? number = GetNodeValueAsInt(child, 1);
                if (!number.HasValue)
                {
                    LogError(string.Format("Cannot read the number of conductive layer from node '{0}'.", child));
                    return;
                }

                // A type that maps to UNKNOWN only gives a warning; the layer is still added and
                // can still be referred to by number.
                var type = StrToConductiveLayerType(GetNodeChildValue(child, "type", 1));
                if (type == ConductiveLayerType.UNKNOWN)
                {
                    LogWarning("Unknown type of conductive layer.");
                }
                // The name is the number written back as an integer, the same form that
                // FindConductiveLayer looks up, so (layer 02) is found by (conductive 2).
                Document.Layers.Add(new PCBConductiveLayer(number.Value.ToString(), type));
            });
        }

        /// <summary>
        /// The type is optional: ordinary layers (silk, resist) have none and stay UNKNOWN. Each
        /// "conductive" child names a conductive layer that the layer refers to.
        /// </summary>
        private void BuildNonConductiveLayerPool(EDIFNode poolNode)
        {
            poolNode.CheckName("nonConductiveLayer");
            poolNode.IterateChilds((node, child) =>
            {
                if (!child.NameIs("layer"))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                    return;
                }

                // The layer starts as UNKNOWN and keeps that type when it has no type child; a
                // later type child overwrites an earlier one.
                var layer = new PCBNonConductiveLayer(GetNodeValue(child, 1), NonConductiveLayerType.UNKNOWN);
                child.IterateChilds((layerNode, layerChild) =>
                {
                    if (layerChild.NameIs("type"))
                    {
                        layer.LayerType = StrToNonConductiveLayerType(GetNodeValue(layerChild, 1));
                        if (layer.LayerType == NonConductiveLayerType.UNKNOWN)
                        {
                            LogWarning("Unknown type of non-conductive layer.");
                        }
                    }
                    else if (layerChild.NameIs("conductive"))
                    {
                        // References are resolved against conductive layers already read, so the
                        // conductive pool must come first. A missing layer is skipped here, after
                        // FindConductiveLayer has logged it.
                        var conductiveLayer = FindConductiveLayer(layerChild, 1);
                        if (conductiveLayer != null)
                        {
                            // The references are kept in file order, and FindNonConductiveLayer
                            // compares this order exactly when a reference lists numbers.
                            layer.ReferredConductiveLayers.Add(conductiveLayer);
                        }
                    }
                    else
                    {
                        LogWarning(string.Format("Unknown child '{0}' of '{1}'.", layerChild, layerNode));
                    }
                });
                // The layer is added only after all its children are read, with the same name
                // possibly repeated for layers that refer to other conductive layers.
                Document.Layers.Add(layer);
            });
        }

        /// <summary>
        /// Each footLayer entry names, per placement side, the board layer that the footprint layer
        /// is placed on; components copy the map of their side.
        /// </summary>
        private void BuildLayerAssign(EDIFNode layerAssignNode)
        {
            layerAssignNode.CheckName("layerAssign");
            layerAssignNode.IterateChilds((node, child) =>
            {
                if (!child.NameIs("footLayer"))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                    return;
                }

                // The footprint layer is looked up by the first value among layers already in
                // Document.Layers; an unknown name skips the whole footLayer entry with its sides.
                var footLayer = Document.Layers.GetByName(LayerClass.Footprint, GetNodeValue(child, 1)) as PCBFootprintLayer;
                if (footLayer == null)
                {
                    LogWarning(string.Format("Footprint layer '{0}' not found.", GetNodeValue(child, 1)));
                    return;
                }

                // Each child is expected to look like (side A (conductive 1)): one value naming
                // the side and one layer reference.
                child.IterateChilds((footLayerNode, sideNode) =>
                {
                    PCBLayer boardLayer = null;
                    string side = GetNodeValue(sideNode, 1);
                    // The check stops at the first failing test, so TryResolveLayer runs only for
                    // a named side node with one child. A child that is no layer reference is
                    // rejected here with a warning.
                    if (!sideNode.NameIs("side") || side == null || sideNode.ChildCount != 1 ||
                        !TryResolveLayer(sideNode.Childs.First(), out boardLayer))
                    {
                        LogWarning(string.Format("Unknown child '{0}' of '{1}'.", sideNode, footLayerNode));
                        return;
                    }

                    // A reference that resolves to no layer passes the check above, with its own
                    // warning, but adds nothing to the map.
                    if (boardLayer != null)
                    {
                        PCBComponentLayerMap map;
                        // A side's map is created the first time the side is met. Keys ignore
                        // case, so sides "a" and "A" fill the same map.
                        if (!sideLayerMaps.TryGetValue(side, out map))
                        {
                            map = new PCBComponentLayerMap();
                            sideLayerMaps.Add(side, map);
                        }
                        map.Add(footLayer, boardLayer);
                    }
                });
            });
        }

        #endregion technology

        #region layers

        /// <summary>
        /// Returns false when the node is no layer reference. A reference whose layer is not found
        /// returns true with a null layer and a warning. The forms are (conductive number),
        /// (nonConductive name [number...]), (footLayer name) and a system layer name such as
        /// (PADSTACK).
        /// </summary>
        private bool TryResolveLayer(EDIFNode node, out PCBLayer layer)
        {
            // The out value is set first so that every false return leaves it null.
            layer = null;
            if (node.NameIs("conductive"))
            {
                // Returns at once because FindConductiveLayer already warns when the layer is
                // missing, which keeps the shared warning below from being logged twice.
                layer = FindConductiveLayer(node, 1);
                return true;
            }

            if (node.NameIs("nonConductive"))
            {
                layer = FindNonConductiveLayer(node);
                return true;
            }

            // Footprint layers are looked up by name only; the shared null check below logs a
            // missing one.
            if (node.NameIs("footLayer"))
            {
                layer = Document.Layers.GetByName(LayerClass.Footprint, GetNodeValue(node, 1));
            }
            else
            {
                // A name that is no system layer type makes the node no layer reference at all, so
                // BuildLayoutLayer and BuildLayerAssign treat it as an unknown child.
                var type = StrToSystemLayerType(node.Name, false);
                if (type == SystemLayerType.UNKNOWN)
                {
                    return false;
                }
                // The first system layer of that type already in Document.Layers is taken; when
                // there is none the node still counts as a layer reference with a null layer.
                layer = Document.Layers.OfType<PCBSystemLayer>().FirstOrDefault(item => item.Type == type);
            }

            if (layer == null)
            {
                LogWarning(string.Format("Layer not found for node '{0}'.", node));
            }
            return true;
        }

        private PCBConductiveLayer FindConductiveLayer(EDIFNode node, int valueIndex)
        {
            // The value is parsed to an integer and written back, as when the pool was built. For
            // example (from 03) looks for the layer named "3". A non-integer value finds nothing,
            // and the warning quotes the raw value.
            int? number = GetNodeValueAsInt(node, valueIndex);
            var layer = number.HasValue ?
                Document.Layers.GetByName(LayerClass.Conductive, number.Value.ToString()) as PCBConductiveLayer : null;
            if (layer == null)
            {
                LogWarning(string.Format("Conductive layer '{0}' not found.", GetNodeValue(node, valueIndex)));
            }
            return layer;
        }

        /// <summary>
        /// Several non-conductive layers may share a name and differ in the conductive layers they
        /// refer to. Without numbers after the name the first layer of that name is taken.
        /// </summary>
        private PCBNonConductiveLayer FindNonConductiveLayer(EDIFNode node)
        {
            // The first value is the name; each value from the third on is one referred conductive
            // layer. Integers are written back as in the pool and other values are kept as they
            // are, so (nonConductive SR 01 4) gives name "SR" and numbers "1", "4".
            string name = GetNodeValue(node, 1);
            var numbers = new List<string>();
            for (int i = 2; i < node.ValueCount; i++)
            {
                int? number = GetNodeValueAsInt(node, i);
                numbers.Add(number.HasValue ? number.Value.ToString() : GetNodeValue(node, i));
            }

            // With numbers, the referred layers must match in count and in order, so "1", "4" does
            // not find a layer that refers to "4", "1". Without numbers the name alone decides.
            var layer = Document.Layers.OfType<PCBNonConductiveLayer>().FirstOrDefault(item => item.Name == name &&
                (!numbers.Any() || item.ReferredConductiveLayers.Select(referred => referred.Name).SequenceEqual(numbers)));
            if (layer == null)
            {
                LogWarning(string.Format("Non-conductive layer '{0}' not found.", name));
            }
            return layer;
        }

        #endregion layers

        #region board

        private void BuildBoardContainer(EDIFNode boardContainerNode)
        {
            // Children are handled in file order, so the nets must come before the components and
            // the layout that look nets up by name.
            boardContainerNode.CheckName("boardContainer");
            boardContainerNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("nets"))
                {
                    BuildNets(child);
                }
                else if (child.NameIs("components"))
                {
                    BuildComponents(child);
                }
                else if (child.NameIs("layout"))
                {
                    // The free layout goes straight into the document container with no component,
                    // so its symbol texts also stay in that container.
                    BuildLayout(child, Document.Container, null);
                }
                else if (!TryProcessNodeAsObjectProperty(child, Document.Container))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
                // Called after every child, whether it was known, taken as a property or only
                // warned about.
                NodeProcessed(child);
            });
        }

        private void BuildNets(EDIFNode netsNode)
        {
            netsNode.CheckName("nets");
            netsNode.IterateChilds((node, child) =>
            {
                if (!child.NameIs("net"))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                    return;
                }

                // The net is named by its first value. Its type and lock mode are filled from the
                // children before the net is added to the board.
                var net = new PCBNet(GetNodeValue(child, 1));
                child.IterateChilds((netNode, netChild) =>
                {
                    if (netChild.NameIs("type"))
                    {
                        net.Type = StrToNetType(GetNodeValue(netChild, 1));
                    }
                    else if (netChild.NameIs("lockMode"))
                    {
                        net.LockMode = StrToNetLockMode(GetNodeValue(netChild, 1));
                    }
                    else
                    {
                        LogWarning(string.Format("Unknown child '{0}' of '{1}'.", netChild, netNode));
                    }
                });

                // Nets are unique by name: an unnamed net or a repeated name keeps the first one.
                if (!Board.Nets.Add(net))
                {
                    LogWarning(string.Format("Net '{0}' is unnamed or repeated and was skipped.", net.Name));
                }
            });
        }

        /// <summary>
        /// A primitive that names a net not declared in "nets" keeps no net.
        /// </summary>
        private PCBNet FindNet(EDIFNode netNode)
        {
            // Looks only among nets already added to Board.Nets; a repeated net that was skipped
            // there resolves to the first net of that name.
            string name = GetNodeValue(netNode, 1);
            var net = Board.Nets.FindByName(name);
            if (net == null)
            {
                LogWarning(string.Format("Net '{0}' not found.", name));
            }
            return net;
        }

        private void BuildComponents(EDIFNode componentsNode)
        {
            componentsNode.CheckName("components");
            componentsNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("component"))
                {
                    BuildComponent(child);
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
                NodeProcessed(child);
            });
        }

        /// <summary>
        /// The primitives and pins of a component are given relative to its placement point, in
        /// footprint layers; its symbol texts (the designator) are given in board coordinates and
        /// go to AbsoluteCoordinateContainer. A component without a placement point is dropped.
        /// </summary>
        private void BuildComponent(EDIFNode componentNode)
        {
            componentNode.CheckName("component");
            // The component keeps the tag of its node; its reference is the first value of the
            // node.
            var component = new PCBComponent(componentNode.Tag);
            component.Reference = GetNodeValue(componentNode, 1);
            componentNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    // Each child sets its own field, so a repeated child overwrites the earlier
                    // value.
                    component.Pt = ConstructPtFromNode(child);
                }
                else if (child.NameIs("angle"))
                {
                    component.Angle = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("placementSide"))
                {
                    component.PlacementSide = GetNodeValue(child, 1);
                }
                else if (child.NameIs("part"))
                {
                    component.Part = GetNodeValue(child, 1);
                }
                else if (child.NameIs("originalReference"))
                {
                    component.OriginalReference = GetNodeValue(child, 1);
                }
                else if (child.NameIs("footprintSpec"))
                {
                    component.FootprintSpec = GetNodeValue(child, 1);
                }
                else if (child.NameIs("footprint"))
                {
                    component.Footprint = GetNodeValue(child, 1);
                }
                else if (child.NameIs("reverseFootprint"))
                {
                    component.ReverseFootprint = GetNodeValue(child, 1);
                }
                else if (child.NameIs("layout"))
                {
                    // The component is both the container and the component, so lines and pads go
                    // into it while symbol texts go to its AbsoluteCoordinateContainer.
                    BuildLayout(child, component, component);
                }
                else if (child.NameIs("pin"))
                {
                    // Each pin adds itself to the component as it is built, so pins and layout
                    // primitives stay in file order among the component's primitives.
                    BuildPin(child, component);
                }
                else if (!TryProcessNodeAsObjectProperty(child, component))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });

            // The check comes after the children, so pins and primitives already built are dropped
            // with the component, and their own warnings have already been logged.
            if (component.Pt == null)
            {
                LogError(string.Format("Cannot import {0} because placement point is undefined.", component));
                return;
            }

            if (component.Footprint != null)
            {
                // The footprint is looked up by name through the project for this board. A missing
                // footprint is a warning only and the component is still added.
                component.FootprintReference = Document.Project.FindFootprint(component.Footprint, Board);
                if (component.FootprintReference == null)
                {
                    LogWarning(string.Format("Footprint '{0}' of {1} not found in libraries.", component.Footprint, component));
                }
            }

            if (component.ReverseFootprint != null)
            {
                component.ReverseFootprintReference = Document.Project.FindFootprint(component.ReverseFootprint, Board);
                if (component.ReverseFootprintReference == null)
                {
                    LogWarning(string.Format("Footprint '{0}' of {1} not found in libraries.", component.ReverseFootprint, component));
                }
            }

            // A component without a side is placed on side A.
            PCBComponentLayerMap sideMap;
            // The map of the side is copied entry by entry into the component's own map. A
            // component on side "B" with no side B entries in layerAssign keeps an empty map.
            if (sideLayerMaps.TryGetValue(component.PlacementSide ?? "A", out sideMap))
            {
                foreach (var item in sideMap)
                {
                    component.LayerMap[item.Key] = item.Value;
                }
            }

            Document.Container.AddPrimitive(component);
        }

        /// <summary>
        /// The net of the pin is given to every pad and padstack in it that names none. A pin whose
        /// layout produced nothing is logged and dropped, as in the footprint library.
        /// </summary>
        private void BuildPin(EDIFNode pinNode, PCBComponent component)
        {
            pinNode.CheckName("pin");
            // The pin keeps the tag of its node and is linked to its component before its layout
            // is built.
            var pin = new PCBBoardPin(pinNode.Tag);
            pin.Name = GetNodeValue(pinNode, 1);
            pin.Component = component;
            pinNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    pin.Pt = ConstructPtFromNode(child);
                }
                else if (child.NameIs("minRect"))
                {
                    // Only the box inside minRect is read; without a box the pin keeps no minimum
                    // rect.
                    var boxNode = GetNodeChildByName(child, "box", -1);
                    if (boxNode != null)
                    {
                        pin.MinRect = ConstructBoxFromNode(boxNode);
                    }
                }
                else if (child.NameIs("net"))
                {
                    pin.Net = FindNet(child);
                }
                else if (child.NameIs("lockMode"))
                {
                    pin.LockMode = StrToPinLockMode(GetNodeValue(child, 1));
                }
                else if (child.NameIs("layout"))
                {
                    // The pin is the container of its layout, but the component is passed on, so
                    // symbol texts inside the pin go to the component's
                    // AbsoluteCoordinateContainer.
                    BuildLayout(child, pin, component);
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });

            // Only the pin's own primitives are counted. A layout whose primitives were all
            // rejected leaves the pin empty, and it is not added to the component.
            if (!pin.Primitives.Any())
            {
                LogError(string.Format("Cannot import {0} because it is not contains any elements.", pin));
                return;
            }

            // Every direct primitive of the pin with no net gets the pin's net, of any kind. With
            // pin net GND, a pad that named VCC keeps VCC and a pad with no net gets GND. A pin
            // without a net child changes nothing.
            foreach (var primitive in pin.Primitives.Where(item => item.Net == null))
            {
                primitive.Net = pin.Net;
            }
            component.AddPrimitive(pin);
        }

        #endregion board

        #region layout

        /// <summary>
        /// component is null for the free layout of the board.
        /// </summary>
        private void BuildLayout(EDIFNode layoutNode, PCBContainer container, PCBComponent component)
        {
            // Only layer children are built; each layer node brings its own layer reference and
            // primitives.
            layoutNode.CheckName("layout");
            layoutNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("layer"))
                {
                    BuildLayoutLayer(child, container, component);
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
                NodeProcessed(child);
            });
        }

        /// <summary>
        /// The first layer reference of a layer node applies to the primitives after it; a
        /// primitive before it gets a null layer and is rejected by its builder. Primitive names
        /// are tested before system layer names, which match without regard to case, so that
        /// "padstack" is a primitive and "PADSTACK" a layer.
        /// </summary>
        private void BuildLayoutLayer(EDIFNode layerNode, PCBContainer container, PCBComponent component)
        {
            layerNode.CheckName("layer");
            // Both values are captured by the loop below and last across its children. layerRead
            // is kept apart from layer because a first reference whose layer is not found leaves
            // layer null but still counts as read.
            PCBLayer layer = null;
            bool layerRead = false;
            layerNode.IterateChilds((node, child) =>
            {
                // Primitive names are tried first, with the layer read so far; a primitive built
                // this way never reaches the layer resolution below.
                if (TryBuildPrimitive(child, container, layer, component))
                {
                    return;
                }

                PCBLayer childLayer;
                if (!TryResolveLayer(child, out childLayer))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
                else if (layerRead)
                {
                    // A later layer reference is ignored, so the first one stays in force for
                    // every primitive after it.
                    LogWarning(string.Format("More than one layer in '{0}'.", node));
                }
                else
                {
                    layer = childLayer;
                    layerRead = true;
                }
            });
        }

        /// <summary>
        /// Returns false only for names that are no primitive. Inside a component, symbol texts go
        /// to its AbsoluteCoordinateContainer.
        /// </summary>
        private bool TryBuildPrimitive(EDIFNode primitiveNode, PCBContainer container, PCBLayer layer, PCBComponent component)
        {
            if (primitiveNode.NameIs("line"))
            {
                BuildLine(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("shieldLine"))
            {
                BuildShieldLine(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("surface"))
            {
                BuildSurface(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("shieldSurface"))
            {
                BuildShieldSurface(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("text"))
            {
                BuildText(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("symbolText"))
            {
                // Inside a component, or a pin of it, symbol texts go to the component's
                // AbsoluteCoordinateContainer; on the free layout, where component is null, they
                // go to the given container.
                BuildSymbolText(primitiveNode, component != null ? component.AbsoluteCoordinateContainer : container, layer);
            }
            else if (primitiveNode.NameIs("area"))
            {
                BuildArea(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("dimension"))
            {
                BuildDimension(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("hole"))
            {
                BuildHole(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("padstack"))
            {
                BuildBoardPadstack(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("pad"))
            {
                BuildBoardPad(primitiveNode, container, layer);
            }
            else
            {
                // False lets BuildLayoutLayer try the node as a layer reference instead.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Net and lock children are handled here; every other child is handed to the base line
        /// handling.
        /// </summary>
        protected override bool ProcessLineChildNode(EDIFNode lineChildNode, PCBLine line)
        {
            if (lineChildNode.NameIs("net"))
            {
                // A net name that is not among the declared nets leaves the line without a net,
                // after a warning.
                line.Net = FindNet(lineChildNode);
                return true;
            }

            if (lineChildNode.NameIs("deleteLock"))
            {
                line.DeleteLock = GetNodeValueAsBool(lineChildNode, 1);
                return true;
            }

            if (lineChildNode.NameIs("moveLock"))
            {
                line.MoveLock = GetNodeValueAsBool(lineChildNode, 1);
                return true;
            }

            return base.ProcessLineChildNode(lineChildNode, line);
        }

        protected override bool ProcessSurfaceChildNode(EDIFNode surfaceChildNode, PCBSurface surface)
        {
            if (surfaceChildNode.NameIs("net"))
            {
                // Like lines, a surface naming an undeclared net keeps no net.
                surface.Net = FindNet(surfaceChildNode);
                return true;
            }

            return base.ProcessSurfaceChildNode(surfaceChildNode, surface);
        }

        /// <summary>
        /// A via when it belongs to no pin. from/to give the layer pair it spans; each
        /// connect/noconnect/thermal/clearance child gives how it meets one conductive layer. The
        /// library padstack is found by name through the project; without a position the padstack
        /// is dropped.
        /// </summary>
        private PCBBoardPadstack BuildBoardPadstack(EDIFNode padstackNode, PCBContainer container, PCBLayer layer)
        {
            padstackNode.CheckName("padstack");
            // A padstack met before the layer reference of its layer node is rejected here.
            if (layer == null)
            {
                LogError(string.Format("Cannot build padstack from node '{0}' because layer is undefined.", padstackNode));
                return null;
            }

            var padstack = new PCBBoardPadstack(layer, padstackNode.Tag);
            // The cast gives null on the free layout and in a component, so only a padstack inside
            // a pin is linked to a pin.
            padstack.Pin = container as PCBPin;
            PCBConductiveLayer fromLayer = null;
            PCBConductiveLayer toLayer = null;
            padstackNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("padstackGroup"))
                {
                    // The group is the first value; the name inside its padstack child is the one
                    // used for the library lookup below.
                    padstack.PadstackGroup = GetNodeValue(child, 1);
                    var nameNode = GetNodeChildByName(child, "padstack", -1);
                    if (nameNode != null)
                    {
                        padstack.FootprintPadstackName = GetNodeValue(nameNode, 1);
                    }
                }
                else if (child.NameIs("pt"))
                {
                    padstack.Pt = ConstructPtFromNode(child);
                }
                else if (child.NameIs("angle"))
                {
                    padstack.Angle = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("net"))
                {
                    padstack.Net = FindNet(child);
                }
                else if (child.NameIs("from"))
                {
                    fromLayer = FindConductiveLayer(child, 1);
                }
                else if (child.NameIs("to"))
                {
                    toLayer = FindConductiveLayer(child, 1);
                }
                else if (child.NameIn("connect", "noconnect", "thermal", "clearance"))
                {
                    var conductiveLayer = FindConductiveLayer(child, 1);
                    if (conductiveLayer != null)
                    {
                        // Each entry pairs the conductive layer with a status read from the
                        // child's own name, one entry per child in file order. A child whose layer
                        // is not found adds no entry.
                        padstack.ConductiveLayers.Add(Tuple.Create(conductiveLayer, StrToPadstackLayerConnectStatus(child.Name)));
                    }
                }
                else if (!TryProcessNodeAsObjectProperty(child, padstack))
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
            // The pair is built even when from or to is missing, with a null on that end.
            padstack.FromTo = new ConductiveLayerPair(fromLayer, toLayer);

            // The position check comes after the children, so a padstack without pt is dropped
            // with everything read for it.
            if (padstack.Pt == null)
            {
                LogError(string.Format("Cannot import {0} because position is undefined.", padstack));
                return null;
            }

            PCBFootprintLibrary library;
            // A padstack name missing from the libraries only gives a warning; the padstack is
            // still added without a library reference.
            padstack.FootprintPadstack = Document.Project.FindFootprintPadstack(padstack.FootprintPadstackName, Board, out library);
            if (padstack.FootprintPadstack == null)
            {
                LogWarning(string.Format("Reference not found in libraries for {0}.", padstack));
            }
            container.AddPrimitive(padstack);
            return padstack;
        }

        /// <summary>
        /// The pad is named by its first value and found through the project. Like fPad in a
        /// library, it needs a position and a pad definition with geometry.
        /// </summary>
        private PCBBoardPad BuildBoardPad(EDIFNode padNode, PCBContainer container, PCBLayer layer)
        {
            padNode.CheckName("pad");
            if (layer == null)
            {
                LogError(string.Format("Cannot build pad from node '{0}' because layer is undefined.", padNode));
                return null;
            }

            var pad = new PCBBoardPad(layer, padNode.Tag);
            // The pad definition is looked up before the children are read; a pad node with no
            // value keeps no definition and is rejected below.
            string padName = GetNodeValue(padNode, 1);
            if (padName != null)
            {
                pad.FootprintPad = Document.Project.FindFootprintPad(padName, Board);
            }
            padNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    pad.Pt = ConstructPtFromNode(child);
                }
                else if (child.NameIs("angle"))
                {
                    pad.Angle = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("net"))
                {
                    pad.Net = FindNet(child);
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });

            // All three are needed: a position, a pad definition, and at least one non-null
            // geometry in it. Failing any one logs an error and the pad is not added.
            if (pad.Pt == null || pad.FootprintPad == null || !pad.FootprintPad.GeometryList.Any(geometry => geometry != null))
            {
                LogError(string.Format("Cannot import pad '{0}' from node '{1}'.", padName, padNode));
                return null;
            }
            container.AddPrimitive(pad);
            return pad;
        }

        /// <summary>
        /// The hole needs a circle geometry; from/to give the layer pair it is drilled through.
        /// </summary>
        private PCBHole BuildHole(EDIFNode holeNode, PCBContainer container, PCBLayer layer)
        {
            holeNode.CheckName("hole");
            if (layer == null)
            {
                LogError(string.Format("Cannot build hole from node '{0}' because layer is undefined.", holeNode));
                return null;
            }

            var hole = new PCBHole(layer, holeNode.Tag);
            PCBConductiveLayer fromLayer = null;
            PCBConductiveLayer toLayer = null;
            holeNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("drillType"))
                {
                    // The drill type is read from the first value of its child; a repeated child
                    // overwrites it.
                    hole.DrillType = StrToDrillType(GetNodeValue(child, 1));
                }
                else if (child.NameIs("from"))
                {
                    fromLayer = FindConductiveLayer(child, 1);
                }
                else if (child.NameIs("to"))
                {
                    toLayer = FindConductiveLayer(child, 1);
                }
                else if (child.NameIs("deleteLock"))
                {
                    hole.DeleteLock = GetNodeValueAsBool(child, 1);
                }
                else if (child.NameIs("moveLock"))
                {
                    hole.MoveLock = GetNodeValueAsBool(child, 1);
                }
                else if (child.NameIs("geometry"))
                {
                    // The single child of the geometry node is built and cast to a circle. Any
                    // other geometry kind gives null and the hole is then dropped below.
                    var geomNode = GetNodeSingleChild(child);
                    if (geomNode != null)
                    {
                        hole.Geometry = ConstructGeometryFromNode(geomNode) as Circle;
                    }
                }
                else
                {
                    LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
            // The layer pair is set before the geometry check, with a null end for a missing from
            // or to.
            hole.FromTo = new ConductiveLayerPair(fromLayer, toLayer);

            if (hole.Geometry == null)
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", hole));
                return null;
            }
            // Only a hole with a circle geometry reaches its container.
            container.AddPrimitive(hole);
            return hole;
        }

        #endregion layout
    }
}
