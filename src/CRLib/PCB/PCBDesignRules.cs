using System;
using System.Collections.Generic;

namespace CRLib.PCB
{
    /// <summary>
    /// An item that PCBNamedList keys by its name.
    /// </summary>
    internal interface IPCBNamed
    {
        string Name { get; }
    }

    /// <summary>
    /// Items keyed by their exact name, case included.
    /// </summary>
    internal class PCBNamedList<T> : Dictionary<string, T>
        where T : class, IPCBNamed
    {
        /// <summary>
        /// Unnamed items and repeated names are rejected; the first item with a name is kept.
        /// </summary>
        public bool Add(T item)
        {
            if (item == null || String.IsNullOrEmpty(item.Name) || ContainsKey(item.Name))
                return false;

            Add(item.Name, item);
            return true;
        }

        /// <summary>
        /// Returns null when nothing has that name, also for a null name.
        /// </summary>
        public T FindByName(string name)
        {
            T item;
            return name != null && TryGetValue(name, out item) ? item : null;
        }
    }

    internal class PCBPatternWidth
    {
        public double? Width { get; private set; }
        public PatterWidthShape Shape { get; set; }

        public PCBPatternWidth(double? width)
        {
            Width = width;
        }

        public override string ToString()
        {
            return String.Format("Pattern width {0} ({1})", Width, Shape);
        }
    }

    /// <summary>
    /// A clearance between two sides, each a rule element or a padstack name.
    /// </summary>
    internal class PCBRuleClearance
    {
        public double? Value { get; private set; }
        public RuleType Type { get; set; }
        public List<RuleElement> Elements { get; private set; }
        public List<string> Padstacks { get; private set; }

        public PCBRuleClearance(double? value)
        {
            Value = value;
            Elements = new List<RuleElement>();
            Padstacks = new List<string>();
        }
    }

    internal class PCBCompDRCGroupClearance
    {
        public double? Value { get; private set; }
        public string CompDRCGroup1 { get; private set; }
        public string CompDRCGroup2 { get; private set; }
        public PlacementLayer PlacementLayer { get; private set; }

        public PCBCompDRCGroupClearance(double? value, string compDRCGroup1, string compDRCGroup2, PlacementLayer placementLayer)
        {
            Value = value;
            CompDRCGroup1 = compDRCGroup1;
            CompDRCGroup2 = compDRCGroup2;
            PlacementLayer = placementLayer;
        }
    }

    /// <summary>
    /// A padstack allowed between two conductive layers, given by their numbers.
    /// </summary>
    internal class PCBQualifiedPadstack
    {
        public string Name { get; set; }
        public int? From { get; set; }
        public int? To { get; set; }
    }

    internal class PCBDesignRuleUnit : IPCBNamed
    {
        public string Name { get; set; }
        public List<PCBRuleClearance> Items { get; private set; }

        public PCBDesignRuleUnit()
        {
            Items = new List<PCBRuleClearance>();
        }
    }

    internal class PCBLayerUnitPair
    {
        public int? LayerNumber { get; set; }
        public PCBDesignRuleUnit DesignRuleUnit { get; set; }
    }

    /// <summary>
    /// The design rule unit that applies on each conductive layer.
    /// </summary>
    internal class PCBDesignRuleStack : IPCBNamed
    {
        public string Name { get; set; }
        public List<PCBLayerUnitPair> Layers { get; private set; }

        public PCBDesignRuleStack()
        {
            Layers = new List<PCBLayerUnitPair>();
        }
    }

    internal class PCBTraceRuleUnit
    {
        public int? Layer { get; set; }
        public double? Width { get; set; }
        public double? MinWidth { get; set; }
        public double? MinLandOverlap { get; set; }
        public double? MaxWireWidth { get; set; }
        public double? MinWireWidth { get; set; }
    }

    /// <summary>
    /// Trace rule units keyed by their layer number.
    /// </summary>
    internal class PCBTraceRuleUnitList : Dictionary<int, PCBTraceRuleUnit>
    {
        /// <summary>
        /// A unit without a layer or for a layer already present is rejected; the first is kept.
        /// </summary>
        public bool Add(PCBTraceRuleUnit unit)
        {
            if (unit == null || !unit.Layer.HasValue || ContainsKey(unit.Layer.Value))
                return false;

            Add(unit.Layer.Value, unit);
            return true;
        }
    }

    internal class PCBTraceRuleStack : IPCBNamed
    {
        public string Name { get; set; }
        public PCBTraceRuleUnitList Items { get; private set; }

        public PCBTraceRuleStack()
        {
            Items = new PCBTraceRuleUnitList();
        }
    }

    /// <summary>
    /// A named group of nets (List holds the net names) with its design rule stack.
    /// </summary>
    internal class PCBNetGroup : PCBObject, IPCBNamed
    {
        public string Name { get; set; }
        public List<string> List { get; private set; }
        public PCBDesignRuleStack DesignRuleStack { get; set; }

        public PCBNetGroup()
        {
            List = new List<string>();
        }
    }

    /// <summary>
    /// A pair of net groups with the design rule stack that applies between them.
    /// </summary>
    internal class PCBNetGroupGroup : PCBObject, IPCBNamed
    {
        public string Name { get; set; }
        public PCBNetGroup NetGroup1 { get; set; }
        public PCBNetGroup NetGroup2 { get; set; }
        public PCBDesignRuleStack DesignRuleStack { get; set; }
    }
}
