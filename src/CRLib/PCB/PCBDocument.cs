/*
 * Holds the three kinds of imported document: a board, a footprint library and a design rules
 * file. The base constructor creates the layer list and the root primitive container once, and
 * every later lookup and layer scan starts from them. The board adds its nets and an optional
 * rules document, and finds via padstacks by walking the container tree recursively. The library
 * finds footprints among the root container's primitives, and pads and padstacks in its own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCB;
using SDKImporter.Zuken.CR5000;

namespace CRLib.PCB
{
    /// <summary>
    /// Base of the imported board, footprint library and design rules files: header data, the
    /// layers, and the root container of the primitives.
    /// </summary>
    internal abstract class PCBDocument : Document
    {
        public string Version { get; set; }

        public CRUnit Unit { get; set; }

        public string Technology { get; set; }

        public PCBLayerList Layers { get; private set; }

        public PCBContainer Container { get; private set; }

        protected PCBDocument(Project project, String srcFileName, ILogReportOption reportOptions)
            : base(project, srcFileName, reportOptions)
        {
            // Never replaced, since the setter is private, so lookups can rely on it being
            // non-null.
            Layers = new PCBLayerList();
            // Created here with tag 0 and never replaced, so GetUsedLayers and FindFootprintByName
            // need no null check.
            Container = new PCBContainer(0);
        }

        /// <summary>
        /// Adds the layers of every primitive, nested ones included.
        /// </summary>
        public void GetUsedLayers(HashSet<PCBLayer> layers)
        {
            // The set is filled in place, so one set can gather layers from several documents.
            // PCBLayer does not override Equals, so layers compare by reference and a layer used
            // many times is added once.
            Container.GetUsedLayers(layers);
        }

        public PCBLayer FindLayerByFullName(string fullName)
        {
            // Returns the first match in list order, or null. A non-conductive layer's full name
            // includes its referred layers, so "NonConductive:SUBCONDUCTIVE[1,2]" matches only a
            // layer that refers to layers 1 and 2 in that order.
            return Layers.GetByFullName(fullName);
        }
    }

    internal class PCBBoard : PCBDocument
    {
        /// <summary>
        /// Null when no rules file was built for this board.
        /// </summary>
        public PCBDesignRulesDocument DesignRules { get; set; }

        public PCBNetList Nets { get; private set; }

        public PCBBoard(Project project, String srcFileName, ILogReportOption reportOptions)
            : base(project, srcFileName, reportOptions)
        {
            // Starts empty; PCBNetList.Add keeps the first net with a given name and rejects
            // unnamed nets.
            Nets = new PCBNetList();
        }

        /// <summary>
        /// The distinct library padstacks of the vias, that is of the board padstacks that belong
        /// to no pin, searched through all containers.
        /// </summary>
        public IEnumerable<PCBFootprintPadstack> GetUsedFootprintPadstacks()
        {
            var padstacks = new List<PCBFootprintPadstack>();
            CollectViaPadstacks(Container, padstacks);
            // The list can hold one library padstack several times, once per via that uses it;
            // Distinct, using the padstack type's default equality, reports each only once.
            return padstacks.Distinct();
        }

        private static void CollectViaPadstacks(PCBContainer container, List<PCBFootprintPadstack> padstacks)
        {
            foreach (var primitive in container.Primitives)
            {
                var padstack = primitive as PCBBoardPadstack;
                // Padstacks with a Pin belong to a pin, not a via. An unresolved library padstack
                // is skipped so that null never enters the list.
                if (padstack != null && padstack.Pin == null && padstack.FootprintPadstack != null)
                    padstacks.Add(padstack.FootprintPadstack);

                // Components, footprints and pins are containers, so padstacks nested at any depth
                // are searched too.
                var child = primitive as PCBContainer;
                if (child != null)
                    CollectViaPadstacks(child, padstacks);
            }
        }

        public override bool CanImport()
        {
            return true;
        }
    }

    internal class PCBFootprintLibrary : PCBDocument
    {
        public List<string> PadstackGroups { get; private set; }

        public PCBFootprintPadList Pads { get; private set; }

        public PCBFootprintPadstackList Padstacks { get; private set; }

        public PCBFootprintLibrary(Project project, String srcFileName, ILogReportOption reportOptions)
            : base(project, srcFileName, reportOptions)
        {
            PadstackGroups = new List<string>();
            Pads = new PCBFootprintPadList();
            Padstacks = new PCBFootprintPadstackList();
        }

        /// <summary>
        /// The Find methods return false, with a null result, when nothing has exactly that name.
        /// </summary>
        public bool FindFootprintByName(string name, out PCBFootprint footprint)
        {
            // Only the root container's direct primitives are searched, and == matches
            // case-sensitively. A null name returns null without searching.
            footprint = name == null ? null : Container.Primitives.OfType<PCBFootprint>().FirstOrDefault(item => item.Name == name);
            return footprint != null;
        }

        public bool FindPadByName(string name, out PCBFootprintPad pad)
        {
            // GetByName already returns null for a null name, so the result alone decides the
            // return value.
            pad = Pads.GetByName(name);
            return pad != null;
        }

        public bool FindPadstackByName(string name, out PCBFootprintPadstack padstack)
        {
            padstack = Padstacks.GetByName(name);
            return padstack != null;
        }

        public override bool CanImport()
        {
            return true;
        }
    }

    /// <summary>
    /// Rules read from a rules file; they reach the import only through the board they belong to
    /// (PCBBoard.DesignRules).
    /// </summary>
    internal class PCBDesignRulesDocument : PCBDocument
    {
        public string Comment { get; set; }
        public int? NumberOfConductorLayer { get; set; }
        public string DesignRuleName { get; set; }
        public List<PCBPatternWidth> PatternWidth { get; private set; }
        public PCBNamedList<PCBDesignRuleUnit> DesignRuleUnits { get; private set; }
        public PCBNamedList<PCBDesignRuleStack> DesignRuleStacks { get; private set; }
        public PCBNamedList<PCBTraceRuleStack> TraceRuleStacks { get; private set; }
        public PCBNamedList<PCBNetGroup> NetGroups { get; private set; }
        public PCBNamedList<PCBNetGroupGroup> NetGroupGroups { get; private set; }
        public string DefaultPadstack { get; set; }
        public List<PCBQualifiedPadstack> QualifiedPadstacks { get; private set; }
        public List<PCBRuleClearance> SolderResistRules { get; private set; }
        public List<PCBCompDRCGroupClearance> CompDRCGroupClearanceRules { get; private set; }
        public PCBDesignRuleStack DefaultDesignRuleStack { get; set; }
        public PCBTraceRuleStack DefaultTraceRuleStack { get; set; }

        public PCBDesignRulesDocument(Project project, String srcFileName, ILogReportOption reportOptions)
            : base(project, srcFileName, reportOptions)
        {
            // Every collection starts empty so the builder can add to it without null checks.
            // DefaultDesignRuleStack and DefaultTraceRuleStack stay null until they are set.
            PatternWidth = new List<PCBPatternWidth>();
            // The named lists keep the first item with a name and reject unnamed items, so
            // FindByName returns the first definition given.
            DesignRuleUnits = new PCBNamedList<PCBDesignRuleUnit>();
            DesignRuleStacks = new PCBNamedList<PCBDesignRuleStack>();
            TraceRuleStacks = new PCBNamedList<PCBTraceRuleStack>();
            NetGroups = new PCBNamedList<PCBNetGroup>();
            NetGroupGroups = new PCBNamedList<PCBNetGroupGroup>();
            QualifiedPadstacks = new List<PCBQualifiedPadstack>();
            SolderResistRules = new List<PCBRuleClearance>();
            CompDRCGroupClearanceRules = new List<PCBCompDRCGroupClearance>();
        }

        /// <summary>
        /// False: Project.Import has no importer for a rules document.
        /// </summary>
        public override bool CanImport()
        {
            return false;
        }
    }
}
