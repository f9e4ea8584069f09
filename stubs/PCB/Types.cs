// Stand-in for the host program: PCB value types and enumerations, and the shared object ids.
using System.Collections.Generic;
using System.Globalization;

namespace PCB
{
    /// <summary>
    /// Object kinds of both editors: the PCB kinds carry bare names, the schematic kinds an "e".
    /// </summary>
    public enum TObjectId
    {
        eNoObject,
        Arc,
        ExtendedPad,
        Via,
        Track,
        Text,
        Fill,
        Net,
        Component,
        Polygon,
        Region,
        ComponentBody,
        Dimension,
        Rule,
        ObjectClass,
        BoardOutline,
        Board,
        eSchComponent,
        ePin,
        eWire,
        eBus,
        eBusEntry,
        ePort,
        ePowerObject,
        eNetLabel,
        eLabel,
        eParameter,
        eParameterSet,
        eProbe,
        eSheetSymbol,
        eSheetEntry,
        eSheetName,
        eSheetFileName,
        eSchLine,
        eSchArc,
        ePolygon,
        eSheet,
        eSchLib
    }

    public class TObjectSet : List<TObjectId>
    {
        public TObjectSet()
        {
        }

        public TObjectSet(IEnumerable<TObjectId> objectIds) : base(objectIds)
        {
        }
    }

    public enum TObjectCreationMode
    {
        eCreate_Default
    }

    public enum TViewableObjectID
    {
        ePCBViewableNoObject,
        ePCBViewableComponent
    }

    public enum TDimensionKind
    {
        eNoDimension,
        eLinearDimension,
        eAngularDimension
    }

    public enum TIterationMethod
    {
        eProcessAll,
        eProcessFree
    }

    public enum TBoardSide
    {
        eBoardSide_Top,
        eBoardSide_Bottom
    }

    public enum TClassMemberKind
    {
        eClassMember_Net,
        eClassMember_Component,
        eClassMember_Pad
    }

    public enum TConfinementStyle
    {
        eConfine_Inside
    }

    public enum TMirrorOperation
    {
        eMirror_Horizontally
    }

    public enum TNetScope
    {
        eNetScope_Same,
        eNetScope_Different
    }

    public enum TObjectClearanceId
    {
        eArcObjectClearance,
        eTrackObjectClearance,
        eViaObjectClearance,
        eThroughHolePad,
        eSMDPad,
        eComponentClearance,
        eRegionObjectClearance
    }

    public enum TPadMode
    {
        ePadMode_Simple,
        ePadMode_LocalStack
    }

    public enum TDisplayUnit
    {
        eImperial,
        eMetric
    }

    public enum TShape
    {
        eNoShape,
        eRounded,
        eRectangular,
        eOctagonal,
        eRoundedRectangular
    }

    public enum TPlaneConnectStyle
    {
        ePlaneConnectStyle_Relief
    }

    public enum TPolygonPourOver
    {
        ePolygonPourOver_SameNet
    }

    public enum TRegionKind
    {
        eRegionKind_BoardCutout
    }

    public enum TRuleKind
    {
        eRule_Clearance,
        eRule_ComponentClearance,
        eRule_ConfinementConstraint,
        eRule_DifferentialPairsRouting,
        eRule_HoleSize,
        eRule_MaxMinPowerPlaneClearance,
        eRule_MaxMinWidth,
        eRule_MinimumSolderMaskSliver,
        eRule_PolygonConnectStyle,
        eRule_PowerPlaneConnectStyle,
        eRule_RoutingViaStyle,
        eRule_ShortCircuit,
        eRule_SilkToSilkClearance,
        eRule_SilkToSolderMaskClearance
    }

    public enum TTextAutoposition
    {
        eTextCenterCenter
    }

    public enum TPolySegmentType
    {
        ePolySegmentLine,
        ePolySegmentArc
    }

    /// <summary>
    /// A board-coordinate rectangle.
    /// </summary>
    public class CoordRect
    {
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }

    /// <summary>
    /// One vertex of an outline: a line to (Vx, Vy), or an arc about (Cx, Cy) from Angle1 to
    /// Angle2 degrees.
    /// </summary>
    public interface IPolySegment
    {
        TPolySegmentType Kind { get; set; }
        int Vx { get; set; }
        int Vy { get; set; }
        int Cx { get; set; }
        int Cy { get; set; }
        int Radius { get; set; }
        double Angle1 { get; set; }
        double Angle2 { get; set; }
    }

    public class PolySegment : IPolySegment
    {
        public TPolySegmentType Kind { get; set; }
        public int Vx { get; set; }
        public int Vy { get; set; }
        public int Cx { get; set; }
        public int Cy { get; set; }
        public int Radius { get; set; }
        public double Angle1 { get; set; }
        public double Angle2 { get; set; }

        public override string ToString()
        {
            var vertex = string.Format(CultureInfo.InvariantCulture, "({0},{1})", Vx, Vy);
            return Kind == TPolySegmentType.ePolySegmentLine
                ? vertex
                : string.Format(CultureInfo.InvariantCulture, "{0}arc({1},{2};{3};{4}..{5})", vertex, Cx, Cy, Radius, Angle1, Angle2);
        }
    }

    /// <summary>
    /// Progress and status sink the host passes to an import.
    /// </summary>
    public interface IHandler_Status
    {
        void PercentBegin(int max);
        void PercentEnd();
        void PercentInc(int step);
        void Set_StatusText1(string text);
    }
}
