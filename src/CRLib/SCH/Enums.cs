namespace CRLib.SCH
{
    /// <summary>
    /// Orientation keywords of transforms and displays. UNKNOWN (the default) means no rotation.
    /// </summary>
    internal enum SchOrientation
    {
        UNKNOWN,
        R0,
        R90,
        R180,
        R270,
        MX,
        MY,
        MXR90,
        MYR90
    }

    /// <summary>
    /// Justify keywords of text displays.
    /// </summary>
    internal enum SchTextJustify
    {
        UNKNOWN,
        UPPERLEFT,
        UPPERCENTER,
        UPPERRIGHT,
        CENTERLEFT,
        CENTERCENTER,
        CENTERRIGHT,
        LOWERLEFT,
        LOWERCENTER,
        LOWERRIGHT
    }

    /// <summary>
    /// Direction keywords of view ports.
    /// </summary>
    internal enum SchPortDirection
    {
        UNKNOWN,
        INPUT,
        OUTPUT,
        INOUT
    }

    /// <summary>
    /// Cell type keywords; a RIPPER cell is imported as a bus entry.
    /// </summary>
    internal enum SchCellType
    {
        UNKNOWN,
        GENERIC,
        TIE,
        RIPPER
    }

    /// <summary>
    /// View type keywords.
    /// </summary>
    internal enum SchViewType
    {
        UNKNOWN,
        BEHAVIOR,
        DOCUMENT,
        GRAPHIC,
        LOGICMODEL,
        MASKLAYOUT,
        NETLIST,
        PCBLAYOUT,
        SCHEMATIC,
        STRANGER,
        SYMBOLIC
    }

    /// <summary>
    /// Figure group names of the library technology. A group, display or figure whose name is not
    /// listed here is not imported.
    /// </summary>
    internal enum SchFigureGroupType
    {
        UNKNOWN,
        WIRE,
        BUS,
        GRAPHIC,
        TEXT
    }
}
