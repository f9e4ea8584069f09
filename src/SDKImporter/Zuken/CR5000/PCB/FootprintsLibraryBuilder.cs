/*
 * Turns a parsed EDIF tree of a CR5000 footprint library into the PCBFootprintLibrary held by the
 * base builder. Build finds the 'ftf' node and hands its header, technology and footprint
 * container children to builder methods, which all fill the shared Library object. The footprint
 * container is read in stages: padstack group names, then pads, then padstacks, then footprints.
 * Later stages look up earlier results by name in Library.Pads, Library.Padstacks and
 * Library.Layers, so a reference resolves only if its target was built earlier in visiting order.
 * Footprints hold toeprint pins and heelprint layers, and each layer node first picks a current
 * layer and then attaches fpadstacks, fPads and other primitives to the pin or the footprint.
 * Malformed or unknown items are mostly logged and skipped instead of stopping the import.
 */
using CRLib.PCB;
using EDIF;
using SDKImporter.Common;
using System;
using System.Linq;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// Relies on the base builder for node access, value conversion, geometry construction and
    /// logging. Each child loop below logs child names it does not recognise and then goes on with
    /// the next child.
    /// </summary>
    class FootprintsLibraryBuilder : PCBDocumentBuilder
    {
        public FootprintsLibraryBuilder(CRLib.PCB.PCBDocument document, EDIF.EDIFNode rootNode) : base(document, rootNode) { }

        /// <summary>
        /// Typed view of the base Document. The explicit cast throws InvalidCastException on first
        /// use if the builder was given a document that is not a PCBFootprintLibrary; it does not
        /// fail at construction.
        /// </summary>
        private CRLib.PCB.PCBFootprintLibrary Library { get { return (CRLib.PCB.PCBFootprintLibrary)Document; } }

        /// <summary>
        /// Returns false only when an ImporterException escapes a builder step, after logging it
        /// with the source file name. Other exception types are not caught here, and problems that
        /// are only logged still give true.
        /// </summary>
        public override bool Build()
        {
            try
            {
                EDIF.EDIFNode ftfNode = this.GetNodeChildByName(RootNode, "ftf", -1);
                // Without an 'ftf' root there is nothing to import, so this goes through the
                // exception path instead of logging and continuing.
                if (ftfNode == null) { throw new ZukenException("'ftf' node not found in document."); }
                // Children are handled one at a time in visiting order, so anything a later child
                // looks up by name must already have been added by an earlier one.
                ftfNode.IterateChilds((node, child) =>
                {
                    if (child.NameIs("header"))
                    {
                        this.BuildHeader(child);
                    }
                    else if (child.NameIs("technologyContainer"))
                    {
                        this.BuildTechnologyContainer(child);
                    }
                    else if (child.NameIs("footprintContainer"))
                    {
                        this.BuildFootprintContainer(child);
                    }
                    else
                    {
                        // Unknown top-level children are logged as errors, not the warnings used
                        // deeper down, but they still do not stop the build.
                        this.LogError(String.Format("Unknown child '{0}' of '{1}'.", child, node));
                    }
                });
                return true;
            }
            catch (SDKImporter.Common.ImporterException e)
            {
                String message = String.Format("Document building critical error\n File : {0}\n {1}", this.Document.SrcFileName, e.Message);
                this.LogError(message);
                return false;
            }
        }

        /// <summary>
        /// Stage order matters here. BuildPads must run before BuildPadstacks, whose padSet entries
        /// resolve pads by name, and both must run before BuildFootprints, whose fPad and fpadstack
        /// nodes resolve pads and padstacks. A missing pad drops the padSet entry or the fPad with
        /// an error, while a missing padstack only gives a warning.
        /// </summary>
        private void BuildFootprintContainer(EDIF.EDIFNode footprintContainerNode)
        {
            footprintContainerNode.CheckName("footprintContainer");
            footprintContainerNode.IterateChilds((node, child) =>
            {
                // commonParameters is accepted and ignored, so it produces no warning.
                if (child.NameIs("commonParameters"))
                { }
                else if (child.NameIs("padstackGroups"))
                {
                    this.BuildPadstackGroups(child);
                }
                else if (child.NameIs("pads"))
                {
                    this.BuildPads(child);
                }
                else if (child.NameIs("padstacks"))
                {
                    this.BuildPadstacks(child);
                }
                else if (child.NameIs("footprints"))
                {
                    this.BuildFootprints(child);
                }
                else
                {
                    this.LogWarning(String.Format("Unknown child '{0}' of node '{1}'.", child, node));
                }
            });
        }

        private void BuildPadstackGroups(EDIF.EDIFNode padstackGroupsNode)
        {
            padstackGroupsNode.CheckName("padstackGroups");
            padstackGroupsNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("padstackGroup"))
                {
                    // Only the group name, the node's first value, is stored. fpadstack nodes
                    // later record their group as a plain string and do not check it against this
                    // list.
                    String name = this.GetNodeValue(child, 1);
                    this.Library.PadstackGroups.Add(name);
                }
                else
                {
                    this.LogWarning(String.Format("Unknown child '{0}' of node '{1}'.", child, node));
                }
            });
        }

        /// <summary>
        /// BuildPad returns null for a pad without geometry, and such a pad is logged here instead
        /// of added. So every pad this method stores has at least one geometry entry.
        /// </summary>
        private void BuildPads(EDIF.EDIFNode padsNode)
        {
            padsNode.CheckName("pads");
            padsNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pad"))
                {
                    PCBFootprintPad pad = this.BuildPad(child);
                    if (pad != null)
                    {
                        this.Library.Pads.Add(pad);
                    }
                    else { this.LogError("Cannot build footprint pad."); }
                }
                else { this.LogWarning(String.Format("Unknown child {0} of {1}.", child, node)); }
                // Marks the child as handled whether or not it was recognised or successfully
                // built.
                this.NodeProcessed(child);
            });
        }

        private void BuildPadstacks(EDIF.EDIFNode padstacksNode)
        {
            padstacksNode.CheckName("padstacks");
            padstacksNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("padstack"))
                {
                    // BuildPadstack returns null when the padstack's pad set ended up empty, for
                    // example when none of its pads or its footLayer could be resolved.
                    PCBFootprintPadstack padstack = this.BuildPadstack(child);
                    if (padstack != null)
                    {
                        this.Library.Padstacks.Add(padstack);
                    }
                    else { this.LogError("Cannot build footprint padstack."); }
                }
                else { this.LogWarning(String.Format("Unknown child {0} of {1}.", child, node)); }
                this.NodeProcessed(child);
            });
        }

        private void BuildFootprints(EDIF.EDIFNode footprintsNode)
        {
            footprintsNode.CheckName("footprints");
            footprintsNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("footprint"))
                {
                    PCBFootprint footprint = this.BuildFootprint(child);
                    if (footprint != null)
                    {
                        // Footprints go into the library's primitive container rather than into a
                        // dedicated list.
                        this.Library.Container.AddPrimitive(footprint);
                    }
                }
                else { this.LogWarning(String.Format("Unknown child {0} of {1}.", child, node)); }
                this.NodeProcessed(child);
            });
        }

        /// <summary>
        /// Returns a footprint even when the name is missing or some children are unknown. Pins and
        /// heelprint primitives are added to it while its children are visited, so it is already
        /// populated when returned.
        /// </summary>
        private PCBFootprint BuildFootprint(EDIF.EDIFNode footprintNode)
        {
            footprintNode.CheckName("footprint");
            PCBFootprint footprint = new PCBFootprint(this.Library, footprintNode.Tag);
            String name = this.GetNodeValue(footprintNode, 1);
            if (name != null) { footprint.Name = name; }
            else { base.LogWarning(String.Format("Cannot read the name of footprint from node: {0}.", footprintNode)); }
            footprintNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("uver"))
                {
                    footprint.Uver = base.GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("dimensionParameters"))
                { }
                else if (child.NameIs("area"))
                {
                    // If this lookup finds no 'box' child under 'area', Area is left unchanged.
                    // The same pattern is used for minRect below.
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    if (boxNode != null) { footprint.Area = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("grid"))
                { }
                else if (child.NameIs("minRect"))
                {
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    if (boxNode != null) { footprint.MinRect = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("polarity"))
                { }
                else if (child.NameIs("panelUse"))
                { }
                else if (child.NameIs("heelprint"))
                {
                    this.BuildHeelprint(child, footprint);
                }
                else if (child.NameIs("toeprint"))
                {
                    this.BuildToeprint(child, footprint);
                }
                else if (!this.TryProcessNodeAsObjectProperty(child, footprint))
                {
                    base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
            return footprint;
        }

        /// <summary>
        /// Each toeprint pin is built with the footprint as its container, so pins that survive
        /// BuildPin become primitives of the footprint.
        /// </summary>
        private void BuildToeprint(EDIF.EDIFNode toeprintNode, PCBFootprint footprint)
        {
            toeprintNode.CheckName("toeprint");
            toeprintNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pin"))
                {
                    this.BuildPin(child, footprint);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
        }

        private void BuildHeelprint(EDIF.EDIFNode heelprintNode, PCBFootprint footprint)
        {
            heelprintNode.CheckName("heelprint");
            heelprintNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("minRect"))
                {
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    // The heelprint's minRect is stored apart from the footprint's own MinRect.
                    if (boxNode != null) { footprint.HeelprintMinRect = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("layout"))
                {
                    this.BuildHeelprintLayout(child, footprint);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
        }

        /// <summary>
        /// Heelprint layers put their primitives straight on the footprint, while pin layers put
        /// theirs on the pin.
        /// </summary>
        private void BuildHeelprintLayout(EDIF.EDIFNode layoutNode, PCBFootprint footprint)
        {
            layoutNode.CheckName("layout");
            layoutNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("layer"))
                {
                    this.BuildLayoutLayer(child, footprint);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of node '{1}'.", child, node)); }
            });
        }

        /// <summary>
        /// A pin gets its primitives only from its layout. A pin whose layout produced none, for
        /// instance because every fPad and fpadstack in it failed, is logged and not added to the
        /// container.
        /// </summary>
        private void BuildPin(EDIF.EDIFNode pinNode, PCBContainer container)
        {
            pinNode.CheckName("pin");
            PCBFootprintPin pin = new PCBFootprintPin(pinNode.Tag);
            String name = this.GetNodeValue(pinNode, 1);
            if (name != null) { pin.Name = name; }
            else { base.LogWarning(String.Format("Cannot read the name of pin from node: {0}.", pinNode)); }
            pinNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    pin.Pt = this.ConstructPtFromNode(child);
                }
                else if (child.NameIs("minRect"))
                {
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    if (boxNode != null) { pin.MinRect = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("layout"))
                {
                    this.BuildPinLayout(child, pin);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of node '{1}'.", child, node)); }
            });
            // The check runs after all children are visited, so a pin with valid primitives spread
            // over several layers is still accepted.
            if (!pin.Primitives.Any()) { base.LogError(String.Format("Cannot import {0} because it is not contains any elements.", pin)); }
            else { container.AddPrimitive(pin); }
        }

        private void BuildPinLayout(EDIF.EDIFNode layoutNode, PCBFootprintPin pin)
        {
            layoutNode.CheckName("layout");
            layoutNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("layer"))
                {
                    this.BuildPinLayer(child, pin);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of node '{1}'.", child, node)); }
            });
        }

        /// <summary>
        /// Layer context is kept per 'layer' node and depends on child order. FPADSTACK and
        /// footLayer set the layers used by the fpadstack, fPad, line and surface children that
        /// follow them, so a primitive listed before its layer selector receives a null layer. Only
        /// the first selector of each kind counts; repeats are warned about and ignored.
        /// </summary>
        private void BuildPinLayer(EDIF.EDIFNode layerNode, PCBFootprintPin pin)
        {
            layerNode.CheckName("layer");
            PCBSystemLayer padstackLayer = null;
            PCBFootprintLayer footprintLayer = null;
            layerNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("FPADSTACK"))
                {
                    if (padstackLayer == null)
                    {
                        // The system layer is named by the node's own name, not by a value inside
                        // it. The as-cast turns a found layer of another type into null.
                        String layerDefinition = child.Name;
                        padstackLayer = this.Library.Layers.GetByName(LayerClass.System, layerDefinition) as PCBSystemLayer;
                    }
                    else { base.LogWarning(String.Format("More than one {0} node in {1}.", child, node)); }
                }
                else if (child.NameIs("fpadstack"))
                {
                    this.BuildFpadstack(child, pin, padstackLayer);
                }
                else if (child.NameIs("footLayer"))
                {
                    if (footprintLayer == null)
                    {
                        // footLayer carries the layer name as its first value and is looked up
                        // among footprint layers.
                        String layerName = this.GetNodeValue(child, 1);
                        footprintLayer = this.Library.Layers.GetByName(LayerClass.Footprint, layerName) as PCBFootprintLayer;
                    }
                    else { base.LogWarning(String.Format("More than one '{0}' in '{1}'.", child, node)); }
                }
                else if (child.NameIs("fPad"))
                {
                    this.BuildFpad(child, pin, footprintLayer);
                }
                else if (child.NameIs("line"))
                {
                    this.BuildLine(child, pin, footprintLayer);
                }
                else if (child.NameIs("surface"))
                {
                    this.BuildSurface(child, pin, footprintLayer);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
        }

        /// <summary>
        /// Returns null without adding anything when no padstack layer is known or no 'pt' child
        /// was read. A padstack name that is not in Library.Padstacks only gives a warning, and the
        /// fpadstack is still added with FootprintPadstack unset.
        /// </summary>
        private PCBFootprintFpadstack BuildFpadstack(EDIF.EDIFNode fpadstackNode, PCBContainer container, PCBLayer layer)
        {
            fpadstackNode.CheckName("fpadstack");
            if (layer == null) { base.LogError(String.Format("Cannot build fpadstack from node '{0}' because layer is undefined.", fpadstackNode)); return null; }
            PCBFootprintFpadstack fpadstack = new PCBFootprintFpadstack(layer, fpadstackNode.Tag);
            // The as-cast sets Pin only when the container is a PCBPin; for any other container it
            // is null.
            fpadstack.Pin = container as PCBPin;
            fpadstackNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("padstackGroup"))
                {
                    // The group name is the first value of padstackGroup, and the padstack name is
                    // the first value of its nested 'padstack' child. The name is kept even when
                    // the library lookup fails.
                    fpadstack.PadstackGroup = this.GetNodeValue(child, 1);
                    EDIF.EDIFNode padstackNode = this.GetNodeChildByName(child, "padstack", -1);
                    fpadstack.FootprintPadstackName = this.GetNodeValue(padstackNode, 1);
                    PCBFootprintPadstack padstack = this.Library.Padstacks.GetByName(fpadstack.FootprintPadstackName);
                    if (padstack != null) { fpadstack.FootprintPadstack = padstack; }
                }
                else if (child.NameIs("angle"))
                {
                    fpadstack.Angle = this.GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("pt"))
                {
                    fpadstack.Pt = this.ConstructPtFromNode(child);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
            // The position is required because the object would otherwise have no placement. The
            // padstack reference, checked next, is optional.
            if (fpadstack.Pt == null) { base.LogError(String.Format("Cannot import {0}.", fpadstack)); return null; }
            if (fpadstack.FootprintPadstack == null) { base.LogWarning(String.Format("Reference not found in library for {0}.", fpadstack)); }
            container.AddPrimitive(fpadstack);
            return fpadstack;
        }

        /// <summary>
        /// Uses the same layer-selection rules as BuildPinLayer, but every child it does not
        /// recognise goes to BuildPrimitive with the footprint as container.
        /// </summary>
        private void BuildLayoutLayer(EDIF.EDIFNode layerNode, PCBFootprint footprint)
        {
            layerNode.CheckName("layer");
            PCBFootprintLayer footprintLayer = null;
            PCBSystemLayer padstackLayer = null;
            layerNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("FPADSTACK"))
                {
                    if (padstackLayer == null)
                    {
                        String layerDefinition = child.Name;
                        padstackLayer = this.Library.Layers.GetByName(LayerClass.System, layerDefinition) as PCBSystemLayer;
                    }
                    else { base.LogWarning(String.Format("More than one {0} node in {1}.", child, node)); }
                }
                else if (child.NameIs("fpadstack"))
                {
                    this.BuildFpadstack(child, footprint, padstackLayer);
                }
                else if (child.NameIs("footLayer"))
                {
                    if (footprintLayer == null)
                    {
                        String layerName = this.GetNodeValue(child, 1);
                        footprintLayer = this.Library.Layers.GetByName(LayerClass.Footprint, layerName) as PCBFootprintLayer;
                    }
                    else { base.LogWarning(String.Format("More than one {0} node in {1}.", child, node)); }
                }
                else
                {
                    // The return value is discarded; failures are reported inside the individual
                    // builders.
                    this.BuildPrimitive(child, footprint, footprintLayer);
                }
                
            });
        }

        /// <summary>
        /// Dispatches on the node name to one builder per primitive kind and returns what that
        /// builder returns. Names not listed give a warning and null.
        /// </summary>
        private PCBPrimitive BuildPrimitive(EDIF.EDIFNode primitiveNode, PCBContainer container, PCBLayer layer)
        {
            if (primitiveNode.NameIs("line"))
            {
                return this.BuildLine(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("area"))
            {
                return this.BuildArea(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("text"))
            {
                return this.BuildText(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("fPad"))
            {
                return this.BuildFpad(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("surface"))
            {
                return this.BuildSurface(primitiveNode, container, layer);
            }
            else if (primitiveNode.NameIs("dimension"))
            {
                return this.BuildDimension(primitiveNode, container, layer);
            }
            this.LogWarning(String.Format("Cannot build unknown primitive: {0}.", primitiveNode));
            return null;
        }

        /// <summary>
        /// The pad is resolved from the fPad node's first value, and the layer is used as given
        /// without a null check. The fPad is dropped with an error when it has no position or its
        /// pad is not in the library. It is also dropped when the pad's geometry list is null or
        /// starts with null. Pads added by BuildPads always have at least one geometry, so First()
        /// finds an element for those.
        /// </summary>
        private PCBFootprintFpad BuildFpad(EDIF.EDIFNode fpadNode, PCBContainer container, PCBLayer layer)
        {
            fpadNode.CheckName("fPad");
            PCBFootprintFpad fpad = new PCBFootprintFpad(layer, fpadNode.Tag);
            fpad.FootprintPad = this.Library.Pads.GetByName(this.GetNodeValue(fpadNode, 1));
            fpadNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    fpad.Pt = this.ConstructPtFromNode(child);
                }
                else if (child.NameIs("angle"))
                {
                    fpad.Angle = this.GetNodeValueAsCoord(child, 1);
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
            if (fpad.Pt == null || 
                fpad.FootprintPad == null || 
                fpad.FootprintPad.GeometryList == null || 
                fpad.FootprintPad.GeometryList.First() == null)
            { base.LogError(String.Format("Cannot import {0}.", fpad)); return null; }
            container.AddPrimitive(fpad);
            // Only an fPad that was actually added is marked as processed.
            this.NodeProcessed(fpadNode);
            return fpad;
        }

        /// <summary>
        /// Returns null when no padSet entry was added, which includes a padstack with no padSet
        /// child at all; BuildPadstacks then logs the failure. Other missing fields, such as type
        /// or hole, do not reject the padstack.
        /// </summary>
        private PCBFootprintPadstack BuildPadstack(EDIF.EDIFNode padstackNode)
        {
            padstackNode.CheckName("padstack");
            PCBFootprintPadstack padstack = new PCBFootprintPadstack();
            String name = this.GetNodeValue(padstackNode, 1);
            if (name != null) { padstack.Name = name; }
            else { base.LogWarning("Cannot read the name of footpint padstack."); }
            padstackNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("uver"))
                {
                    padstack.Uver = base.GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("area"))
                {
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    if (boxNode != null) { padstack.Area = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("type"))
                {
                    padstack.PadstackType = this.StrToFootprintPadstackType(this.GetNodeValue(child, 1));
                    // An unknown type is kept as UNKNOWN and the padstack is still built.
                    if (padstack.PadstackType == FootprintPadstackType.UNKNOWN) { base.LogWarning("Padstack type is unknown."); }
                }
                else if (child.NameIs("throughMode"))
                {
                    padstack.ThroughMode = this.StrToFootprintThroughMode(this.GetNodeValue(child, 1));
                }
                else if (child.NameIs("panelUse"))
                {
                    padstack.PanelUse = this.GetNodeValueAsBool(child, 1);
                }
                else if (child.NameIs("padSet"))
                {
                    // Entries are appended to the padstack's existing PadSet, so several padSet
                    // children add up.
                    this.AddPadSetItems(child, padstack.PadSet);
                }
                else if (child.NameIs("hole"))
                {
                    // Hole becomes null when the hole's geometry is missing or is not a circle.
                    padstack.Hole = this.BuildPadstackHole(child);
                }
                else if (child.NameIs("isBuildupVia"))
                {
                    padstack.IsBuildupVia = this.GetNodeValueAsBool(child, 1);
                }
                else if (!this.TryProcessNodeAsObjectProperty(child, padstack))
                {
                    base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
            if (!padstack.PadSet.Any()) { return null; }
            return padstack;
        }

        /// <summary>
        /// A hole is kept only if its geometry child converts to a Circle. Otherwise Circle stays
        /// null, and the method logs a warning and returns null.
        /// </summary>
        private PCBFootprintHole BuildPadstackHole(EDIF.EDIFNode holeNode)
        {
            holeNode.CheckName("hole");
            PCBFootprintHole hole = new PCBFootprintHole();
            holeNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("footLayer"))
                {
                    String layerName = this.GetNodeValue(child, 1);
                    // The direct cast throws InvalidCastException if the found layer is not a
                    // PCBFootprintLayer, unlike the as-casts used for layers in the layout
                    // methods.
                    hole.FootLayer = (PCBFootprintLayer)this.Library.Layers.GetByName(LayerClass.Footprint, layerName);
                }
                else if (child.NameIs("holeType"))
                {
                    hole.HoleType = base.GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("geometry"))
                {
                    EDIF.EDIFNode geomNode = this.GetNodeSingleChild(child);
                    if (geomNode != null)
                    {
                        // A geometry of any other shape becomes null through the as-cast.
                        hole.Circle = this.ConstructGeometryFromNode(geomNode) as CRLib.PCB.Circle;
                    }
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
            if (hole.Circle == null) { base.LogWarning(String.Format("Cannot build padstack hole from {0}.", holeNode)); return null; }
            return hole;
        }

        /// <summary>
        /// Each entry pairs a pad with the footLayer read earlier in the same padSet node and with
        /// a connect status taken from the child's own name: connect, noconnect, thermal or
        /// clearance. The layer is taken from the first footLayer only. A status child that comes
        /// before footLayer, or whose pad name is unknown, goes to the error branch and adds
        /// nothing.
        /// </summary>
        private void AddPadSetItems(EDIF.EDIFNode padsetNode, PCBFootprintPadSet padSet)
        {
            padsetNode.CheckName("padSet");
            PCBFootprintLayer layer = null;
            padsetNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("footLayer"))
                {
                    if (layer == null)
                    {
                        String layerName = this.GetNodeValue(child, 1);
                        layer = (PCBFootprintLayer)this.Library.Layers.GetByName(LayerClass.Footprint, layerName);
                    }
                    else { base.LogWarning(String.Format("Layer found more than 1 times in node: {0}.", node)); }
                }
                else if (child.NameIn(new String[] { "connect", "noconnect", "thermal", "clearance" }))
                {
                    // The node name itself is the status; its values are not read.
                    PadstackLayerConnectStatus status = this.StrToPadstackLayerConnectStatus(child.Name);
                    EDIF.EDIFNode padNode = this.GetNodeChildByName(child, "pad", -1);
                    String padName = this.GetNodeValue(padNode, 1);
                    PCBFootprintPad fpPad = this.Library.Pads.GetByName(padName);
                    if (fpPad != null && layer != null) { padSet.Add(fpPad, layer, status); }
                    else { base.LogError("FootprintPad not found by name: " + padName); }
                }
                else { base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node)); }
            });
        }

        private PCBFootprintPad BuildPad(EDIF.EDIFNode padNode)
        {
            padNode.CheckName("pad");
            PCBFootprintPad pad = new PCBFootprintPad();
            // The name may be null, and the pad is still built after the warning.
            pad.Name = this.GetNodeValue(padNode, 1);
            if (pad.Name == null) { base.LogWarning("Cannot read pad name."); }
            padNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("uver"))
                {
                    pad.Uver = this.GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("area"))
                {
                    EDIF.EDIFNode boxNode = this.GetNodeChildByName(child, "box", -1);
                    if (boxNode != null) { pad.Area = this.ConstructBoxFromNode(boxNode); }
                }
                else if (child.NameIs("grid"))
                { }
                else if (child.NameIs("photo"))
                { }
                else if (child.NameIs("panelUse"))
                {
                    pad.PanelUse = this.GetNodeValueAsBool(child, 1);
                }
                else if (child.NameIs("geometry"))
                {
                    // Every child of 'geometry' becomes one list entry, in order. Whatever
                    // ConstructGeometryFromNode returns is appended without a check.
                    foreach (EDIF.EDIFNode geometryNode in child.Childs)
                    {
                        Geometry geom = this.ConstructGeometryFromNode(geometryNode);
                        pad.GeometryList.Add(geom);
                    }
                }
                else if (!this.TryProcessNodeAsObjectProperty(child, pad))
                {
                    base.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
            // A pad with no geometry is rejected here, and BuildPads logs the failure.
            if (!pad.GeometryList.Any()) { return null; }
            return pad;
        }

        /// <summary>
        /// Runs the base handling first, then walks the same children again. On this second pass it
        /// builds a footprint layer pool from each technology node's footprintLayer child.
        /// </summary>
        protected override void BuildTechnologyContainer(EDIF.EDIFNode technologyContainerNode)
        {
            base.BuildTechnologyContainer(technologyContainerNode);
            technologyContainerNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("technology"))
                {
                    EDIF.EDIFNode fpLayersNode = this.GetNodeChildByName(child, "footprintLayer", -1);
                    if (fpLayersNode != null) { this.BuildFootprintLayerPool(fpLayersNode); }
                    else { this.LogWarning("Cannot build footprint layers pool."); }
                }
                else if (!this.TryProcessNodeAsObjectProperty(child, this.Document.Container))
                {
                    this.LogWarning(String.Format("Unknown child '{0}' of '{1}'.", child, node));
                }
            });
        }
    }
}
