/*
 * Lists the fixed keyword sets that the PCB source files use for units, arc direction, text
 * placement, drills, fillets, layer kinds, nets, pins, padstacks, dimensions and design rules. The
 * model classes keep these values as properties. Layers hold their layer type, library padstacks
 * their type and through mode, and nets their type and lock mode. Clearances hold their rule
 * elements and rule type, and group clearances their placement layer.
 */
namespace CRLib.PCB
{
    // Keyword enums of the source files. DocumentBuilder.EnumValueByName matches the file text
    // with the member identifier, ignoring case, and falls back to UNKNOWN, which is always the
    // first member so that it is also the default value.

    internal enum CRUnit
    {
        UNKNOWN,
        MM,
        INCH,
        MIL,
        UM
    }

    internal enum ArcDirection
    {
        UNKNOWN,
        /// <summary>
        /// ArcCalculator treats only CW as clockwise. For CW it swaps the end angles, and without a
        /// Center point it takes the right-hand centre, so UNKNOWN behaves like CCW.
        /// </summary>
        CW,
        CCW
    }

    internal enum LineType
    {
        UNKNOWN,
        SOLID,
        DASH
    }

    internal enum TextDir
    {
        UNKNOWN,
        HORIZONTAL,
        VERTICAL
    }

    internal enum TextJustify
    {
        UNKNOWN,
        LOWERLEFT,
        LOWERCENTER,
        LOWERRIGHT,
        CENTERLEFT,
        CENTERCENTER,
        CENTERRIGHT,
        UPPERLEFT,
        UPPERCENTER,
        UPPERRIGHT
    }

    internal enum TextFlip
    {
        UNKNOWN,
        NOFLIP,
        X,
        Y,
        XY
    }

    internal enum DrillType
    {
        UNKNOWN,
        PTH,
        NPTH
    }

    internal enum FilletType
    {
        UNKNOWN,
        LINE,
        ARC
    }

    internal enum FilletDir
    {
        UNKNOWN,
        BEGIN,
        END,
        BOTH
    }

    internal enum SystemLayerType
    {
        UNKNOWN,
        /// <summary>
        /// PCBSystemLayer takes its name from this member, which gives full names such as
        /// "System:FPADSTACK". Those names key the layer maps and the saved layer preferences, so
        /// renaming a member changes those keys.
        /// </summary>
        FPADSTACK,
        PADSTACK
    }

    internal enum FootprintLayerType
    {
        UNKNOWN,
        CONDUCTIVE,
        NONCONDUCTIVE
    }

    internal enum ConductiveLayerType
    {
        UNKNOWN,
        /// <summary>
        /// Held by PCBConductiveLayer, whose name is the layer number as text.
        /// </summary>
        SIGNAL,
        PLANE
    }

    internal enum NonConductiveLayerType
    {
        UNKNOWN,
        ONLYWIRE_PROHIBIT,
        WIRE_PROHIBIT,
        VIA_PROHIBIT,
        PLACEMENT_PROHIBIT,
        DRILL_PROHIBIT,
        SILK_PROHIBIT,
        SUBCONDUCTIVE
    }

    internal enum PropertyType
    {
        UNKNOWN,
        PROPERTYS,
        PROPERTYI,
        PROPERTYR
    }

    internal enum NetType
    {
        UNKNOWN,
        SIGNAL,
        POWER
    }

    internal enum NetLockMode
    {
        UNKNOWN,
        LOCK,
        UNLOCK
    }

    internal enum PinLockMode
    {
        UNKNOWN,
        LOCK,
        UNLOCK
    }

    internal enum PadstackLayerConnectStatus
    {
        UNKNOWN,
        /// <summary>
        /// Used for each pad of a library padstack on a footprint layer, and for each conductive
        /// layer of a board padstack.
        /// </summary>
        CONNECT,
        NOCONNECT,
        THERMAL,
        CLEARANCE
    }

    internal enum FootprintPadstackType
    {
        UNKNOWN,
        PIN,
        VIA
    }

    internal enum FootprintPadstackThroughMode
    {
        UNKNOWN,
        THROUGH,
        NONTHROUGH
    }

    internal enum SymbolTextType
    {
        UNKNOWN,
        REFERENCE,
        PARTNAME
    }

    internal enum DimArrowDir
    {
        UNKNOWN,
        INSIDE,
        OUTSIDE
    }

    internal enum DimArrowShape
    {
        UNKNOWN,
        OPEN,
        CLOSED,
        FILLED
    }

    internal enum DimMeasureType
    {
        UNKNOWN,
        HORIZONTAL,
        VERTICAL,
        PARALLEL
    }

    internal enum DimTextDir
    {
        UNKNOWN,
        HORIZONTAL,
        VERTICAL,
        PARALLEL
    }

    internal enum DimToleAlign
    {
        UNKNOWN,
        TOP,
        CENTER,
        BOTTOM
    }

    internal enum PatterWidthShape
    {
        UNKNOWN,
        ROUND,
        SQUARE
    }

    internal enum PlacementLayer
    {
        UNKNOWN,
        /// <summary>
        /// Kept by PCBCompDRCGroupClearance. A component's own placement side is stored as text
        /// instead, and there only "B", in any case, mirrors it.
        /// </summary>
        A,
        B,
        BOTH
    }

    internal enum RuleElement
    {
        UNKNOWN,
        WIRE,
        VIA,
        BUILDUPVIA,
        THROUGHHOLEVIA,
        INTERSTITIALVIA,
        THROUGHHOLEPIN,
        SMDPIN,
        NOPAD,
        TURN,
        HOLE,
        LAYOUTAREA,
        SURFACE,
        BUILDUPSKIPSTACKVIA,
        BUILDUPLANDLESSVIA,
        INTERSTITIALNOLANDVIA,
        INTERSTITIALNOPLATINGVIA,
        VIAINCORE,
        VIAPASSINGCORE,
        NOLANDVIAPASSINGCORE,
        NOPLATINGVIAPASSINGCORE,
        NOPLATINGVIAINCORE,
        NOLANDVIAINCORE,
        NOPLATINGVIA,
        WIREPROHIBIT,
        VIAPROHIBIT,
        VIAHOLE,
        VIAHOLEPROHIBIT,
        SOLDERRESIST,
        CONDUCTOR
    }

    /// <summary>
    /// Not parsed from a keyword: DesignRulesBuilder maps the clearance node names to it.
    /// </summary>
    internal enum RuleType
    {
        UNKNOWN,
        /// <summary>
        /// Stored in PCBRuleClearance.Type, next to the elements and padstack names of the two
        /// sides.
        /// </summary>
        CLEARANCE,
        SAME_NET_CLEARANCE,
        HEIGHT_CLEARANCE,
        INNER_COMP_CLEARANCE,
        INNER_NET_CLEARANCE,
        PADSTACK_CLEARANCE,
        PADSTACK_SAME_NAME_CLEARANCE
    }
}
