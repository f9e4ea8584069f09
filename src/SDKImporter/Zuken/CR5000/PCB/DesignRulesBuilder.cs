/*
 * Turns an EDIF node tree into a PCBDesignRulesDocument of pattern widths, clearances, rule
 * stacks, net groups and padstack settings. Build finds the design node, and BuildDesign hands its
 * header, boardSpec and rule children to builders that walk child nodes by name, warn on unknown
 * names and pass each walked child to NodeProcessed. Builders that return an object give null
 * after a warning when a required part is missing, and callers store only non-null results. Most
 * names are resolved against the collections as they fill, so a referenced unit, stack or net
 * group must come before the node that names it.
 */
using CRLib.PCB;
using EDIF;
using SDKImporter.Common;
using SDKImporter.Zuken.CR5000.PCB;
using System;
using System.Linq;
using CR = CRLib.PCB;

namespace SDKImporter.Zuken.CR5000.PCB {
    class DesignRulesBuilder : PCBDocumentBuilder {
        #region initialization
        /// <summary>
        /// Casts the base Document on each access, so a constructor given a PCBDocument of another
        /// kind fails only at the first access, with InvalidCastException.
        /// </summary>
        private PCBDesignRulesDocument DesignRulesDocument {
            get {
                return (PCBDesignRulesDocument)Document;
            }
        }

        public DesignRulesBuilder(CR.PCBDocument document, EDIFNode rootNode)
            : base(document, rootNode) {

            // Opens a log section naming the source file at construction, ahead of anything Build
            // logs.
            this.Document.AddLogSection(String.Format("Analyze rules for board {0}", this.Document.SrcFileName));
        }
        #endregion initialization

        #region main
        /// <summary>
        /// Returns true once the design node has been walked. When an ImporterException escapes,
        /// Build logs it with the file name and returns false; exceptions of other types are not
        /// caught here and reach the caller.
        /// </summary>
        public override bool Build() {
            try {
                // Only the design child of the root is read; other root children are neither
                // walked nor passed to NodeProcessed here.
                EDIFNode designNode = GetNodeChildByName(RootNode, "design", -1);
                if (designNode == null) {
                    throw new ZukenException("'design' node not found in document.");
                }
                BuildDesign(designNode);
                return true;
            }
            catch (ImporterException ex) {
                string msg = String.Format("Document building critical error\n File : {0}\n {1}",
                    this.Document.SrcFileName, ex.Message);
                this.LogError(msg);
                return false;
            }
        }
        #endregion main

        #region build design
        private void BuildDesign(EDIFNode designNode) {
            designNode.CheckName("design");
            // Duplicate child names only produce a warning; every child is still dispatched, so a
            // repeated header, for example, is applied twice.
            if (!designNode.IsUniqueChildNames()) LogWarning(String.Format("Children names not unique in '{0}'.", designNode));

            designNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("header")) {
                    BuildHeader(child);
                }
                else if (child.NameIs("boardSpec")) {
                    BuildBoardSpec(child);
                }
                else if (child.NameIs("rule")) {
                    BuildRules(child);
                }
                else if (child.NameIs("netlistAttribute") || child.NameIs("assign")) {
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                // Runs for every child, including the skipped netlistAttribute and assign nodes
                // and the ones just warned about.
                NodeProcessed(child);
            });
        }

        protected void BuildHeader(EDIFNode headerNode) {
            headerNode.CheckName("header");
            if (!headerNode.IsUniqueChildNames()) LogWarning(String.Format("Children names not unique in '{0}'.", headerNode));

            headerNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("comment")) {
                    // Header values are plain assignments, so when a child name repeats, the last
                    // occurrence wins.
                    DesignRulesDocument.Comment = GetNodeValue(child, 1);
                }
                else if (child.NameIs("technology")) {
                    DesignRulesDocument.Technology = GetNodeValue(child, 1);
                }
                else if (child.NameIs("numberOfConductorLayer")) {
                    DesignRulesDocument.NumberOfConductorLayer = GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("footprintSpecList")) {
                }
                else if (child.NameIs("DesignRuleName")) {
                    DesignRulesDocument.DesignRuleName = GetNodeValue(child, 1);
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });
        }

        private void BuildBoardSpec(EDIFNode boardSpecNode) {
            boardSpecNode.CheckName("boardSpec");
            // Unlike design and header, boardSpec gets no uniqueness check. basicParameter,
            // bareBoard, defaultGrid, drillingRule, meshCutoutFigure and gridDef are accepted
            // without being read; only patternWidth is built.
            boardSpecNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("basicParameter")) {
                }
                else if (child.NameIs("bareBoard")) {
                }
                else if (child.NameIs("defaultGrid")) {
                }
                else if (child.NameIs("drillingRule")) {
                }
                else if (child.NameIs("patternWidth")) {
                    BuildPatternWidth(child);
                }
                else if (child.NameIs("meshCutoutFigure")) {
                }
                else if (child.NameIs("gridDef")) {
                }
                else if (TryProcessNodeAsObjectProperty(child, DesignRulesDocument.Container)) { }
                else {
                    // A child that fits no named branch is first offered to
                    // TryProcessNodeAsObjectProperty against the document's Container, and is
                    // reported as unknown only when that returns false.
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }

                NodeProcessed(child);
            });
        }

        private void BuildPatternWidth(EDIFNode patternWidthNode) {
            patternWidthNode.CheckName("patternWidth");

            patternWidthNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("width")) {
                    // Each width child becomes one PCBPatternWidth; rejected ones are skipped and
                    // the rest are added in file order.
                    PCBPatternWidth pcbPatternWidth = BuildWidth(child);
                    if (pcbPatternWidth != null) {
                        DesignRulesDocument.PatternWidth.Add(pcbPatternWidth);
                    }
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });
        }

        private PCBPatternWidth BuildWidth(EDIFNode widthNode) {
            widthNode.CheckName("width");

            // The width comes from value index 1 of the width node itself, not from a child, and
            // may be empty; that case is rejected below.
            PCBPatternWidth patternWidth = new PCBPatternWidth(GetNodeValueAsCoord(widthNode, 1));

            widthNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("shape")) {
                    // A repeated shape child overwrites the previous one.
                    patternWidth.Shape = StrToPatterWidthShape(GetNodeValue(child, 1));
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // A shape that stays UNKNOWN, whether it was absent or not recognised, rejects the
            // entry just as a missing width does.
            if (!patternWidth.Width.HasValue || patternWidth.Shape == PatterWidthShape.UNKNOWN) {
                LogWarning(String.Format("Cannot import {0} because width is undefined.", patternWidth));
                return null;
            }
            return patternWidth;
        }


        private void BuildRules(EDIFNode ruleNode) {
            ruleNode.CheckName("rule");

            // Default stack names are collected during the walk and resolved only after it, so a
            // board child can name a designRuleStack or traceRuleStack that appears later in the
            // same rule node.
            string defaultDesignRuleStackName = null;
            string defaultTraceRuleStackName = null;

            ruleNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("application")) {
                }
                else if (child.NameIs("board")) {
                    // Only the designRuleStack and traceRuleStack children of board are read; with
                    // several board children, the last name found is kept.
                    EDIFNode designStackNode = GetNodeChildByName(child, "designRuleStack", -1);
                    if (designStackNode != null) {
                        defaultDesignRuleStackName = GetNodeValue(designStackNode, 1);
                    }
                    EDIFNode traceRuleStackNode = GetNodeChildByName(child, "traceRuleStack", -1);
                    if (traceRuleStackNode != null) {
                        defaultTraceRuleStackName = GetNodeValue(traceRuleStackNode, 1);
                    }
                }
                else if (child.NameIs("placementRule")) {
                    // Of the placement rules, only compDRCGroupClearance produces stored data.
                    BuildPlacementRules(child);
                }
                else if (child.NameIs("markingRule")) {
                }
                else if (child.NameIs("designRuleUnit")) {
                    // designRuleUnit nodes must come before any designRuleStack that names them,
                    // because BuildLayerUnitPair looks units up in DesignRuleUnits while it runs.
                    PCBDesignRuleUnit ruleUnit = BuildDesignRuleUnit(child);
                    if (ruleUnit != null) {
                        DesignRulesDocument.DesignRuleUnits.Add(ruleUnit);
                    }
                }
                else if (child.NameIs("designRuleStack")) {
                    // Stacks must likewise precede the netGroup and netGroupGroup nodes that name
                    // them, and netGroup nodes must precede the netGroupGroup nodes that pair
                    // them.
                    PCBDesignRuleStack ruleStack = BuildDesignRuleStack(child);
                    if (ruleStack != null) {
                        DesignRulesDocument.DesignRuleStacks.Add(ruleStack);
                    }
                }
                else if (child.NameIs("traceRuleStack")) {
                    PCBTraceRuleStack ruleStack = BuildTraceRuleStack(child);
                    if (ruleStack != null) {
                        DesignRulesDocument.TraceRuleStacks.Add(ruleStack);
                    }
                }
                else if (child.NameIs("net") || child.NameIs("electricalNet")) {
                }
                else if (child.NameIs("netGroup")) {
                    PCBNetGroup netGroup = BuildNetGroup(child);
                    if (netGroup != null) {
                        DesignRulesDocument.NetGroups.Add(netGroup);
                    }
                }
                else if (child.NameIs("netGroupGroup")) {
                    PCBNetGroupGroup netGroupNetGroup = BuildNetGroupGroup(child);
                    if (netGroupNetGroup != null) {
                        DesignRulesDocument.NetGroupGroups.Add(netGroupNetGroup);
                    }
                }
                else if (child.NameIs("layer")) {
                }
                else if (child.NameIs("defaultPadstack")) {
                    // The document keeps one default padstack: the first non-empty value wins and
                    // later ones are warned about. If an earlier value was empty, the next
                    // defaultPadstack can still set it.
                    if(String.IsNullOrEmpty(DesignRulesDocument.DefaultPadstack)) {
                        DesignRulesDocument.DefaultPadstack = GetNodeValue(child, 1);
                    }
                    else {
                        LogWarning(String.Format("Cannot import other defaultPadstacks except the first: {0}.", child));
                    }
                }
                else if (child.NameIs("qualifiedPadstack")) {
                    PCBQualifiedPadstack padstack = BuildQualifiedPadstack(child);
                    if (padstack != null) {
                        DesignRulesDocument.QualifiedPadstacks.Add(padstack);
                    }
                }
                else if (child.NameIs("padstack")) {
                }
                else if (child.NameIs("solderResistRule")) {
                    BuildSolderResistRule(child);
                }
                else if (child.NameIs("buildupViaRule")) {
                }
                else if (child.NameIs("holeRule")) {
                }
                else if (child.NameIs("testRule")) {
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });
            // Resolution happens only when a name was given. The warnings below fire whenever the
            // document's default is still null, whether no board child named a stack or the lookup
            // returned null.
            if (!String.IsNullOrEmpty(defaultDesignRuleStackName)) {
                DesignRulesDocument.DefaultDesignRuleStack = DesignRulesDocument.DesignRuleStacks.FindByName(defaultDesignRuleStackName);
            }
            if (!String.IsNullOrEmpty(defaultTraceRuleStackName)) {
                DesignRulesDocument.DefaultTraceRuleStack = DesignRulesDocument.TraceRuleStacks.FindByName(defaultTraceRuleStackName);
            }
            if (DesignRulesDocument.DefaultDesignRuleStack == null) {
                LogWarning(String.Format("Cannot find default designRuleStack for board: {0}.", ruleNode));
            }

            if (DesignRulesDocument.DefaultTraceRuleStack == null) {
                LogWarning(String.Format("Cannot find default traceRuleStack for board: {0}.", ruleNode));
            }
        }

        private void BuildPlacementRules(EDIFNode placementRuleNode) {
            placementRuleNode.CheckName("placementRule");

            // clearance and heightClearance children are accepted without being read.
            placementRuleNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("clearance")) {
                }
                else if (child.NameIs("compDRCGroupClearance")) {
                    PCBCompDRCGroupClearance rule = BuildCompDRCGroupClearance(child);
                    if (rule != null) {
                        DesignRulesDocument.CompDRCGroupClearanceRules.Add(rule);
                    }
                }
                else if (child.NameIs("heightClearance")) {
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });
        }

        private PCBCompDRCGroupClearance BuildCompDRCGroupClearance(EDIFNode compDRCGroupClearanceNode) {
            compDRCGroupClearanceNode.CheckName("compDRCGroupClearance");

            // The rule's distance is value index 1 of the clearance node itself.
            double? value = GetNodeValueAsCoord(compDRCGroupClearanceNode, 1);
            // The placementLayer child is read from the clearance node itself. A value that maps
            // to UNKNOWN rejects the rule below.
            string placementLayerStr = GetNodeChildValue(compDRCGroupClearanceNode, "placementLayer", 1);
            PlacementLayer placementLayer = StrToPlacementLayer(placementLayerStr);

            string compDRCGroup1 = null;
            // The two group names come from compDRCGroup children fetched with 0 and 1 as the last
            // argument; if either node is absent its name stays null and the rule is rejected
            // below.
            EDIFNode compDRCGroupNode1 = GetNodeChildByName(compDRCGroupClearanceNode, "compDRCGroup", 0);
            if (compDRCGroupNode1 != null) {
                compDRCGroup1 = GetNodeValue(compDRCGroupNode1, 1);
            }

            string compDRCGroup2 = null;
            EDIFNode compDRCGroupNode2 = GetNodeChildByName(compDRCGroupClearanceNode, "compDRCGroup", 1);
            if (compDRCGroupNode2 != null) {
                compDRCGroup2 = GetNodeValue(compDRCGroupNode2, 1);
            }

            if (!value.HasValue || compDRCGroup1 == null || compDRCGroup2 == null || placementLayer == PlacementLayer.UNKNOWN) {
                LogWarning(String.Format("compDRCGroupClearance node has incorrect format: {0}.", compDRCGroupClearanceNode));
                return null;
            }

            return new PCBCompDRCGroupClearance(value, compDRCGroup1, compDRCGroup2, placementLayer);
        }

        private void BuildSolderResistRule(EDIFNode solderResistRuleNode) {
            solderResistRuleNode.CheckName("solderResistRule");

            // Only clearance children inside flow are imported, into SolderResistRules; other
            // children of solderResistRule are never examined, and without flow the whole rule is
            // dropped with a warning.
            EDIFNode flowNode = GetNodeChildByName(solderResistRuleNode, "flow", -1);
            if (flowNode == null) {
                LogWarning(String.Format("Flow node not found in solderResistRule: {0}.", solderResistRuleNode));
                return;
            }

            flowNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("clearance")) {
                    PCBRuleClearance rule = BuildClearance(child);
                    if (rule != null) {
                        DesignRulesDocument.SolderResistRules.Add(rule);
                    }
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });
        }

        private PCBQualifiedPadstack BuildQualifiedPadstack(EDIFNode qualifiedPadstackNode) {
            qualifiedPadstackNode.CheckName("qualifiedPadstack");
            PCBQualifiedPadstack padstack = new PCBQualifiedPadstack();
            // The padstack name is value index 1 of the qualifiedPadstack node; From and To come
            // from child nodes, and a repeated child overwrites the earlier value.
            padstack.Name = GetNodeValue(qualifiedPadstackNode, 1);
            qualifiedPadstackNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("from")) {
                    padstack.From = GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("to")) {
                    padstack.To = GetNodeValueAsInt(child, 1);
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // Name, From and To are all required; their relative order is not compared here, so
            // from 4 to 2 passes as it is.
            if (String.IsNullOrEmpty(padstack.Name) || !padstack.From.HasValue || !padstack.To.HasValue) {
                LogWarning(String.Format("Cannot import qualified padstack because it has incorrect structure: {0}.", qualifiedPadstackNode));
                return null;
            }

            return padstack;
        }

        private PCBTraceRuleStack BuildTraceRuleStack(EDIFNode traceRuleStackNode) {
            traceRuleStackNode.CheckName("traceRuleStack");

            PCBTraceRuleStack traceRuleStack = new PCBTraceRuleStack();
            // The stack name is the node's own value; its layer children each go through
            // BuildTraceRuleLayer.
            traceRuleStack.Name = GetNodeValue(traceRuleStackNode, 1);

            traceRuleStackNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("layer")) {
                    PCBTraceRuleUnit layer = BuildTraceRuleLayer(child);
                    if (layer != null) {
                        traceRuleStack.Items.Add(layer);
                    }
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // A layer rejected by BuildTraceRuleLayer is dropped without rejecting the stack, so
            // one valid layer out of three is enough; only a nameless or empty stack returns null.
            if (String.IsNullOrEmpty(traceRuleStack.Name) || !traceRuleStack.Items.Any()) {
                LogWarning(String.Format("Cannot import trace rule stack because it has incorrect structure: {0}.", traceRuleStackNode));
                return null;
            }

            return traceRuleStack;
        }

        private PCBTraceRuleUnit BuildTraceRuleLayer(EDIFNode layerNode) {
            layerNode.CheckName("layer");

            PCBTraceRuleUnit layer = new PCBTraceRuleUnit();
            // The layer number comes from the layer node's own value, and the widths come from its
            // children; a repeated child overwrites the earlier value.
            layer.Layer = GetNodeValueAsInt(layerNode, 1);

            layerNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("width")) {
                    layer.Width = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("minWidth")) {
                    layer.MinWidth = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("minLandOverlap")) {
                    layer.MinLandOverlap = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("maxWireWidth")) {
                    layer.MaxWireWidth = GetNodeValueAsCoord(child, 1);
                }
                else if (child.NameIs("minWireWidth")) {
                    layer.MinWireWidth = GetNodeValueAsCoord(child, 1);
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // Layer, Width, MaxWireWidth and MinWireWidth are required, while MinWidth and
            // MinLandOverlap may stay unset. The widths are not compared, so a minimum above the
            // maximum passes.
            if (!layer.Layer.HasValue || !layer.Width.HasValue || !layer.MaxWireWidth.HasValue || !layer.MinWireWidth.HasValue) {
                LogWarning(String.Format("Cannot import trace rule layer because it has incorrect structure: {0}.", layerNode));
                return null;
            }

            return layer;
        }

        private PCBNetGroupGroup BuildNetGroupGroup(EDIFNode netGroupGroupNode) {
            netGroupGroupNode.CheckName("netGroupGroup");

            PCBNetGroupGroup netGroupGroup = new PCBNetGroupGroup();
            netGroupGroup.Name = GetNodeValue(netGroupGroupNode, 1);

            netGroupGroupNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("list")) {
                    // The list child names two net groups at value indices 1 and 2, and further
                    // values are ignored. Both are looked up in NetGroups, so they must already be
                    // built, and a repeated list overwrites the pair.
                    string netGroup1Name = GetNodeValue(child, 1);
                    netGroupGroup.NetGroup1 = DesignRulesDocument.NetGroups.FindByName(netGroup1Name);

                    string netGroup2Name = GetNodeValue(child, 2);
                    netGroupGroup.NetGroup2 = DesignRulesDocument.NetGroups.FindByName(netGroup2Name);
                }
                else if (child.NameIs("designRuleStack")) {
                    string name = GetNodeValue(child, 1);
                    // The stack reference is optional: a lookup that gives null still leaves the
                    // group acceptable, unlike the two net group references checked below.
                    netGroupGroup.DesignRuleStack = DesignRulesDocument.DesignRuleStacks.FindByName(name);
                }
                else if (TryProcessNodeAsObjectProperty(child, netGroupGroup)) { }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(netGroupGroup.Name) || netGroupGroup.NetGroup1 == null || netGroupGroup.NetGroup2 == null) {
                LogWarning(String.Format("Cannot import net group because it has incorrect structure: {0}.", netGroupGroupNode));
                return null;
            }
            return netGroupGroup;
        }

        private PCBNetGroup BuildNetGroup(EDIFNode netGroupNode) {
            netGroupNode.CheckName("netGroup");

            PCBNetGroup netGroup = new PCBNetGroup();
            netGroup.Name = GetNodeValue(netGroupNode, 1);

            netGroupNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("list")) {
                    // Every value from index 1 up to ValueCount - 1 is a net name. For a list with
                    // ValueCount 4, values 1, 2 and 3 are added, and several list children append
                    // to the same List.
                    for (int i = 1; i < child.ValueCount; ++i) {
                        string name = child.GetValue(i);
                        netGroup.List.Add(name);
                    }
                }
                else if (child.NameIs("designRuleStack")) {
                    string name = GetNodeValue(child, 1);
                    // As in BuildNetGroupGroup, a stack lookup that gives null does not reject the
                    // group.
                    netGroup.DesignRuleStack = DesignRulesDocument.DesignRuleStacks.FindByName(name);
                }
                else if (TryProcessNodeAsObjectProperty(child, netGroup)) { }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // A group with no net names is dropped even when it has a name.
            if (String.IsNullOrEmpty(netGroup.Name) || !netGroup.List.Any()) {
                LogWarning(String.Format("Cannot import net group because it has incorrect structure: {0}.", netGroupNode));
                return null;
            }
            return netGroup;
        }

        private PCBDesignRuleUnit BuildDesignRuleUnit(EDIFNode designRuleUnitNode) {
            designRuleUnitNode.CheckName("designRuleUnit");

            PCBDesignRuleUnit designRuleUnit = new PCBDesignRuleUnit();
            designRuleUnit.Name = GetNodeValue(designRuleUnitNode, 1);

            designRuleUnitNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                // All six clearance kinds share BuildClearance, which records the kind in the
                // rule's Type; rejected clearances are skipped.
                if (child.NameIn("clearance", "sameNetClearance",
                    "innerCompClearance", "innerNetClearance", "padstackClearance", "padstackSameNetClearance")) {
                    PCBRuleClearance rule = BuildClearance(child);
                    if (rule != null) {
                        designRuleUnit.Items.Add(rule);
                    }
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // A unit needs a name and at least one accepted clearance.
            if (String.IsNullOrEmpty(designRuleUnit.Name) || !designRuleUnit.Items.Any()) {
                LogWarning(String.Format("Cannot import design rule unit because it has incorrect structure: {0}.", designRuleUnitNode));
                return null;
            }
            return designRuleUnit;
        }

        private PCBDesignRuleStack BuildDesignRuleStack(EDIFNode designRuleStackNode) {
            designRuleStackNode.CheckName("designRuleStack");

            PCBDesignRuleStack designRuleStack = new PCBDesignRuleStack();
            designRuleStack.Name = GetNodeValue(designRuleStackNode, 1);

            designRuleStackNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("layer")) {
                    // A stack pairs layer numbers with design rule units. A layer whose unit
                    // cannot be resolved is dropped, and the stack is rejected only if no layer
                    // remains.
                    PCBLayerUnitPair layerUnitPair = BuildLayerUnitPair(child);
                    if (layerUnitPair != null) {
                        designRuleStack.Layers.Add(layerUnitPair);
                    }
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(designRuleStack.Name) || !designRuleStack.Layers.Any()) {
                LogWarning(String.Format("Cannot import design rule stack because it has incorrect structure: {0}.", designRuleStackNode));
                return null;
            }
            return designRuleStack;
        }

        private PCBLayerUnitPair BuildLayerUnitPair(EDIFNode layerNode) {
            layerNode.CheckName("layer");
            PCBLayerUnitPair layerUnitPair = new PCBLayerUnitPair();
            layerUnitPair.LayerNumber = GetNodeValueAsInt(layerNode, 1);
            layerNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if(child.NameIs("unit")) {
                    string unitName = GetNodeValue(child, 1);
                    // Looks the unit up among the units stored so far; with several unit children,
                    // the last one decides.
                    var designUnit = DesignRulesDocument.DesignRuleUnits.FindByName(unitName);
                    layerUnitPair.DesignRuleUnit = designUnit;
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            if (!layerUnitPair.LayerNumber.HasValue || layerUnitPair.DesignRuleUnit == null) {
                LogWarning(String.Format("Cannot import incorrect layer: {0}.", layerNode));
                return null;
            }

            return layerUnitPair;
        }

        private PCBRuleClearance BuildClearance(EDIFNode clearanceNode) {
            clearanceNode.CheckName("clearance", "sameNetClearance", "innerCompClearance", "innerNetClearance",
                "padstackClearance", "padstackSameNetClearance");
            // The clearance distance is the node's own value at index 1, and the kind is taken
            // from the node name, so the same code serves all six kinds.
            PCBRuleClearance clearanceRule = new PCBRuleClearance(GetNodeValueAsCoord(clearanceNode, 1));
            clearanceRule.Type = ParseClearanceRuleType(clearanceNode.Name);

            clearanceNode.IterateChilds((EDIFNode node, EDIFNode child) => {
                if (child.NameIs("element")) {
                    // Values are read from index 1 up, so ValueCount 2 means one element name and
                    // 3 means two, at indices 1 and 2. Other counts add nothing and only warn, and
                    // names that map to UNKNOWN are dropped without a warning.
                    switch (child.ValueCount) {
                        case 2: {
                                RuleElement element = StrToRuleElement(GetNodeValue(child, 1));
                                if (element != RuleElement.UNKNOWN) {
                                    clearanceRule.Elements.Add(element);
                                }
                            }
                            break;
                        case 3: {
                                RuleElement element = StrToRuleElement(GetNodeValue(child, 1));
                                if (element != RuleElement.UNKNOWN) {
                                    clearanceRule.Elements.Add(element);
                                }
                                element = StrToRuleElement(GetNodeValue(child, 2));
                                if (element != RuleElement.UNKNOWN) {
                                    clearanceRule.Elements.Add(element);
                                }
                            }
                            break;
                        default:
                            LogWarning(String.Format("Unknown values count of {0}: {1}.", child, child.ValueCount));
                            break;
                    }
                }
                else if (child.NameIs("padstack")) {
                    // Each padstack child contributes one name, and these names count toward the
                    // total checked below together with the elements.
                    clearanceRule.Padstacks.Add(GetNodeValue(child, 1));
                }
                else {
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                }
                NodeProcessed(child);
            });

            // A clearance must relate exactly two things, drawn from elements and padstacks
            // together. One element child with two known names gives 2 and passes, as does one
            // known element plus one padstack; two names of which one maps to UNKNOWN give 1, and
            // two names plus a padstack give 3, so both are rejected.
            if (!clearanceRule.Value.HasValue || clearanceRule.Type == RuleType.UNKNOWN || clearanceRule.Elements.Count + clearanceRule.Padstacks.Count != 2) {
                LogWarning(String.Format("Cannot import clearance rule from {0} because it has incorrect format.", clearanceNode));
                return null;
            }

            return clearanceRule;
        }

        /// <summary>
        /// Maps the six clearance node names to RuleType; any other name gives UNKNOWN, which makes
        /// BuildClearance reject the rule.
        /// </summary>
        private RuleType ParseClearanceRuleType(string name) {
            if (name.SameText("clearance")) {
                return RuleType.CLEARANCE;
            }
            else if (name.SameText("sameNetClearance")) {
                return RuleType.SAME_NET_CLEARANCE;
            }
            else if (name.SameText("innerCompClearance")) {
                return RuleType.INNER_COMP_CLEARANCE;
            }
            else if (name.SameText("innerNetClearance")) {
                return RuleType.INNER_NET_CLEARANCE;
            }
            else if (name.SameText("padstackClearance")) {
                return RuleType.PADSTACK_CLEARANCE;
            }
            else if (name.SameText("padstackSameNetClearance")) {
                return RuleType.PADSTACK_SAME_NAME_CLEARANCE;
            }
            return RuleType.UNKNOWN;
        }
        #endregion build design
    }
}
