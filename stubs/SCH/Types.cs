// Stand-in for the host program: schematic value types and enumerations.
using System.Globalization;

namespace SCH
{
    /// <summary>
    /// A schematic location in coordinate units.
    /// </summary>
    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

    /// <summary>
    /// Quarter turns counter-clockwise, in order.
    /// </summary>
    public enum TRotationBy90
    {
        e0Degrees,
        e90Degrees,
        e180Degrees,
        e270Degrees
    }

    public enum THorizontalAlign
    {
        eHorizontalCentreAlign
    }

    public enum TLeftRightSide
    {
        eLeftSide,
        eRightSide,
        eTopSide,
        eBottomSide
    }

    public enum TLineStyle
    {
        eSolid
    }

    public enum TParameterType
    {
        eParamString
    }

    public enum TPortArrowStyle
    {
        ePortLeft,
        ePortRight,
        ePortTop,
        ePortBottom
    }

    public enum TPortIO
    {
        ePortUnspecified,
        ePortOutput,
        ePortInput,
        ePortBidirectional
    }

    public enum TPowerObjectStyle
    {
        ePowerCircle,
        ePowerGndPower
    }

    public enum TSheetOrientation
    {
        eLandscape,
        ePortrait
    }

    public enum TSheetSymbolType
    {
        eSheetSymbol
    }

    public enum TSize
    {
        eSmall
    }

    public enum TTextJustification
    {
        eJustify_BottomLeft,
        eJustify_BottomCenter,
        eJustify_BottomRight,
        eJustify_CenterLeft,
        eJustify_Center,
        eJustify_CenterRight,
        eJustify_TopLeft,
        eJustify_TopCenter,
        eJustify_TopRight
    }

    public enum TUnit
    {
        eMM
    }

    public enum TUnitSystem
    {
        eMetric
    }
}
