// Stand-in for the host program: PCB primitives, nets, classes and design rules.
using System.Linq;
using DXP;

namespace PCB
{
    internal class PcbTextObject : PcbObject, IPCB_Text
    {
        public PcbTextObject(string kind) : base(TObjectId.Text, kind)
        {
        }

        protected override bool HasRotation
        {
            get { return true; }
        }

        public string GetState_Text()
        {
            return Get<string>("Text");
        }

        public void SetState_Text(string text)
        {
            Set("Text", text);
        }

        public void SetState_XLocation(int value)
        {
            Set("XLocation", value);
        }

        public void SetState_YLocation(int value)
        {
            Set("YLocation", value);
        }

        public void SetState_Size(int value)
        {
            Set("Size", value);
        }

        public void SetState_Width(int value)
        {
            Set("Width", value);
        }

        public void SetState_Rotation(double value)
        {
            Set("Rotation", value);
        }

        public void SetState_Mirror(bool value)
        {
            Set("Mirror", value);
        }

        public void SetState_UseTTFonts(bool value)
        {
            Set("UseTTFonts", value);
        }

        public void SetState_FontName(string name)
        {
            Set("FontName", name);
        }

        /// <summary>
        /// The stand-in keeps no cached size: the bounding rectangle is computed on request.
        /// </summary>
        public void SetState_XSizeYSize()
        {
        }
    }

    internal class PcbTrackObject : PcbObject, IPCB_Track
    {
        public PcbTrackObject() : base(TObjectId.Track, "Track")
        {
        }

        public void SetState_X1(int value)
        {
            Set("X1", value);
        }

        public void SetState_Y1(int value)
        {
            Set("Y1", value);
        }

        public void SetState_X2(int value)
        {
            Set("X2", value);
        }

        public void SetState_Y2(int value)
        {
            Set("Y2", value);
        }

        public void SetState_Width(int value)
        {
            Set("Width", value);
        }
    }

    internal class PcbArcObject : PcbObject, IPCB_Arc
    {
        public PcbArcObject() : base(TObjectId.Arc, "Arc")
        {
        }

        public void SetState_XCenter(int value)
        {
            Set("XCenter", value);
        }

        public void SetState_YCenter(int value)
        {
            Set("YCenter", value);
        }

        public void SetState_Radius(int value)
        {
            Set("Radius", value);
        }

        public void SetState_LineWidth(int value)
        {
            Set("LineWidth", value);
        }

        public void SetState_StartAngle(double value)
        {
            Set("StartAngle", value);
        }

        public void SetState_EndAngle(double value)
        {
            Set("EndAngle", value);
        }
    }

    internal class PcbFillObject : PcbObject, IPCB_Fill
    {
        public PcbFillObject() : base(TObjectId.Fill, "Fill")
        {
        }

        protected override bool HasRotation
        {
            get { return true; }
        }

        public void SetState_X1Location(int value)
        {
            Set("X1Location", value);
        }

        public void SetState_Y1Location(int value)
        {
            Set("Y1Location", value);
        }

        public void SetState_X2Location(int value)
        {
            Set("X2Location", value);
        }

        public void SetState_Y2Location(int value)
        {
            Set("Y2Location", value);
        }

        public void SetState_Rotation(double value)
        {
            Set("Rotation", value);
        }
    }

    internal class PcbPadObject : PcbObject, IPCB_Pad
    {
        public PcbPadObject() : base(TObjectId.ExtendedPad, "Pad")
        {
        }

        protected override bool HasRotation
        {
            get { return true; }
        }

        public string GetState_Name()
        {
            return Get<string>("Name");
        }

        public void SetState_Name(string name)
        {
            Set("Name", name);
        }

        public int GetState_XLocation()
        {
            return Get<int>("XLocation");
        }

        public int GetState_YLocation()
        {
            return Get<int>("YLocation");
        }

        public void SetState_XLocation(int value)
        {
            Set("XLocation", value);
        }

        public void SetState_YLocation(int value)
        {
            Set("YLocation", value);
        }

        public void SetState_TopXSize(int value)
        {
            Set("TopXSize", value);
        }

        public void SetState_TopYSize(int value)
        {
            Set("TopYSize", value);
        }

        public void SetState_TopShape(TShape shape)
        {
            Set("TopShape", shape);
        }

        public void SetState_MidXSize(int value)
        {
            Set("MidXSize", value);
        }

        public void SetState_MidYSize(int value)
        {
            Set("MidYSize", value);
        }

        public void SetState_MidShape(TShape shape)
        {
            Set("MidShape", shape);
        }

        public void SetState_BotXSize(int value)
        {
            Set("BotXSize", value);
        }

        public void SetState_BotYSize(int value)
        {
            Set("BotYSize", value);
        }

        public void SetState_BotShape(TShape shape)
        {
            Set("BotShape", shape);
        }

        public void SetState_HoleSize(int value)
        {
            Set("HoleSize", value);
        }

        public void SetState_Mode(TPadMode mode)
        {
            Set("Mode", mode);
        }

        public void SetState_Rotation(double value)
        {
            Set("Rotation", value);
        }
    }

    internal class PcbViaObject : PcbObject, IPCB_Via
    {
        public PcbViaObject() : base(TObjectId.Via, "Via")
        {
        }

        public void SetState_XLocation(int value)
        {
            Set("XLocation", value);
        }

        public void SetState_YLocation(int value)
        {
            Set("YLocation", value);
        }

        public void SetState_Size(int value)
        {
            Set("Size", value);
        }

        public void SetState_HoleSize(int value)
        {
            Set("HoleSize", value);
        }

        public void SetState_Mode(TPadMode mode)
        {
            Set("Mode", mode);
        }

        public void SetState_LowLayer(IV7_Layer layer)
        {
            Set("LowLayer", new V7_Layer(layer));
        }

        public void SetState_HighLayer(IV7_Layer layer)
        {
            Set("HighLayer", new V7_Layer(layer));
        }
    }

    internal class PcbDimensionObject : PcbObject, IPCB_Dimension
    {
        public PcbDimensionObject(TDimensionKind dimensionKind) : base(TObjectId.Dimension, "Dimension")
        {
            Set("DimensionKind", dimensionKind);
        }

        public void SetState_X1Location(int value)
        {
            Set("X1Location", value);
        }

        public void SetState_Y1Location(int value)
        {
            Set("Y1Location", value);
        }

        public void SetState_X2Location(int value)
        {
            Set("X2Location", value);
        }

        public void SetState_Y2Location(int value)
        {
            Set("Y2Location", value);
        }

        public void SetState_XCenter(int value)
        {
            Set("XCenter", value);
        }

        public void SetState_YCenter(int value)
        {
            Set("YCenter", value);
        }

        public void SetState_LineWidth(int value)
        {
            Set("LineWidth", value);
        }

        public void SetState_TextHeight(int value)
        {
            Set("TextHeight", value);
        }

        public void SetState_TextPrecision(int value)
        {
            Set("TextPrecision", value);
        }
    }

    internal class PcbNetObject : PcbObject, IPCB_Net
    {
        public PcbNetObject() : base(TObjectId.Net, "Net")
        {
        }

        /// <summary>
        /// Makes the object a member of this net.
        /// </summary>
        public void AddPCBObject(IPCB_Primitive primitive)
        {
            primitive.SetState_Net(this);
        }

        public string GetState_Name()
        {
            return Get<string>("Name");
        }

        public void SetState_Name(string name)
        {
            Set("Name", name);
        }
    }

    internal class PcbObjectClassObject : PcbObject, IPCB_ObjectClass
    {
        public PcbObjectClassObject(TClassMemberKind memberKind) : base(TObjectId.ObjectClass, "Class")
        {
            Set("MemberKind", memberKind);
            Set("Members", new string[0]);
        }

        /// <summary>
        /// A name already in the class is not added again.
        /// </summary>
        public void AddMemberByName(string name)
        {
            var members = Get<string[]>("Members");
            if (!members.Contains(name))
            {
                Set("Members", members.Concat(new[] { name }).ToArray());
            }
        }

        public void SetState_Name(string name)
        {
            Set("Name", name);
        }

        public void SetState_SuperClass(bool value)
        {
            Set("SuperClass", value);
        }
    }

    internal class PcbPolygonObject : PcbObject, IPCB_Polygon
    {
        public PcbPolygonObject() : base(TObjectId.Polygon, "Polygon")
        {
        }

        public void SetState_PointCount(int count)
        {
            SetPointCount("Segments", count);
        }

        public void SetState_Segments(int index, IPolySegment segment)
        {
            SetSegment("Segments", index, segment);
        }

        public void SetState_EnableDraw(bool value)
        {
            Set("EnableDraw", value);
        }

        public void SetState_PourOver(TPolygonPourOver value)
        {
            Set("PourOver", value);
        }

        public void SetState_CopperPourInvalid()
        {
            Set("PourValid", false);
        }

        /// <summary>
        /// Repours the polygon, which makes its pour valid again.
        /// </summary>
        public void Rebuild()
        {
            // Only the flag changes here. No copper is poured and no pour shapes are computed,
            // whereas the host program's rebuild actually repours the polygon.
            Set("PourValid", true);
        }
    }

    internal class PcbRegionObject : PcbObject, IPCB_Region
    {
        public PcbRegionObject() : base(TObjectId.Region, "Region")
        {
        }

        public void SetState_Kind(TRegionKind kind)
        {
            Set("Kind", kind);
        }

        public void SetGeometricPolygon(IPCB_GeometricPolygon polygon)
        {
            Set("GeometricPolygon", ((PcbGeometricPolygonObject)polygon).Map((x, y) => (x, y)));
        }

        public IPCB_GeometricPolygon GetGeometricPolygon()
        {
            return Get<PcbGeometricPolygonObject>("GeometricPolygon");
        }

        public void SetState_TearDrop(bool value)
        {
            Set("TearDrop", value);
        }
    }

    /// <summary>
    /// A 3D body: its outline is kept as shape segments.
    /// </summary>
    internal class PcbComponentBodyObject : PcbObject, IPCB_ComponentBody, IPCB_RegionShape
    {
        public PcbComponentBodyObject() : base(TObjectId.ComponentBody, "ComponentBody")
        {
        }

        public void SetStandoffHeight(int value)
        {
            Set("StandoffHeight", value);
        }

        public void SetOverallHeight(int value)
        {
            Set("OverallHeight", value);
        }

        public void SetBodyProjection(TBoardSide side)
        {
            Set("BodyProjection", side);
        }

        public void SetState_ShapeSegmentCount(int count)
        {
            SetPointCount("ShapeSegments", count);
        }

        public void SetState_ShapeSegment(int index, IPolySegment segment)
        {
            SetSegment("ShapeSegments", index, segment);
        }

        /// <summary>
        /// The stand-in keeps the body's outline only as its shape segments: there is no separate
        /// contour to update.
        /// </summary>
        public void UpdateContourFromShape(bool value)
        {
        }
    }

    internal class PcbRuleObject : PcbObject, IPCB_Rule
    {
        public PcbRuleObject(TRuleKind ruleKind) : base(TObjectId.Rule, "Rule")
        {
            Set("RuleKind", ruleKind);
        }

        public TRuleKind GetState_RuleKind()
        {
            return Get<TRuleKind>("RuleKind");
        }

        public void SetState_DRCEnabled(bool value)
        {
            Set("DRCEnabled", value);
        }

        public string GetState_Name()
        {
            return Get<string>("Name");
        }

        public void SetState_Name(string name)
        {
            Set("Name", name);
        }

        public string GetState_Scope1Expression()
        {
            return Get<string>("Scope1Expression");
        }

        public void SetState_Scope1Expression(string expression)
        {
            Set("Scope1Expression", expression);
        }

        public void SetState_Scope2Expression(string expression)
        {
            Set("Scope2Expression", expression);
        }

        public void SetState_Gap(int gap)
        {
            Set("Gap", gap);
        }

        protected void SetPerLayer(string name, IV7_Layer layer, int value)
        {
            Set(PerLayer(name, layer), value);
        }
    }

    internal class PcbClearanceRuleObject : PcbRuleObject, IPCB_ClearanceConstraint, IPCB_ComponentClearanceConstraint
    {
        public PcbClearanceRuleObject(TRuleKind ruleKind) : base(ruleKind)
        {
        }

        public void SetState_NetScope(TNetScope scope)
        {
            Set("NetScope", scope);
        }

        public void SetClearance_1(TObjectClearanceId object1, TObjectClearanceId object2, int value)
        {
            Set("Clearance[" + object1 + "," + object2 + "]", value);
        }
    }

    internal class PcbConfinementRuleObject : PcbRuleObject, IPCB_ConfinementConstraint
    {
        public PcbConfinementRuleObject() : base(TRuleKind.eRule_ConfinementConstraint)
        {
        }

        public void SetState_Kind(TConfinementStyle kind)
        {
            Set("Kind", kind);
        }

        public void SetState_PointCount(int count)
        {
            SetPointCount("Segments", count);
        }

        public void SetState_Segments(int index, IPolySegment segment)
        {
            SetSegment("Segments", index, segment);
        }
    }

    /// <summary>
    /// The width rules: per-layer widths (and gaps) of tracks and differential pairs.
    /// </summary>
    internal class PcbWidthRuleObject : PcbRuleObject, IPCB_DifferentialPairsRoutingRule, IPCB_MaxMinWidthConstraint
    {
        public PcbWidthRuleObject(TRuleKind ruleKind) : base(ruleKind)
        {
        }

        public void SetState_MinWidth(IV7_Layer layer, int value)
        {
            SetPerLayer("MinWidth", layer, value);
        }

        public void SetState_PreferedWidth(IV7_Layer layer, int value)
        {
            SetPerLayer("PreferedWidth", layer, value);
        }

        public void SetState_FavoredWidth(IV7_Layer layer, int value)
        {
            SetPerLayer("FavoredWidth", layer, value);
        }

        public void SetState_MaxWidth(IV7_Layer layer, int value)
        {
            SetPerLayer("MaxWidth", layer, value);
        }

        public void SetState_MinGap(IV7_Layer layer, int value)
        {
            SetPerLayer("MinGap", layer, value);
        }

        public void SetState_PreferedGap(IV7_Layer layer, int value)
        {
            SetPerLayer("PreferedGap", layer, value);
        }

        public void SetState_MaxGap(IV7_Layer layer, int value)
        {
            SetPerLayer("MaxGap", layer, value);
        }

        public void SetState_MaxUncoupledLength(int value)
        {
            Set("MaxUncoupledLength", value);
        }
    }

    /// <summary>
    /// The rules that hold single values: hole sizes, via style, clearances, connect styles.
    /// </summary>
    internal class PcbValueRuleObject : PcbRuleObject, IPCB_MaxMinHoleSizeConstraint, IPCB_MinimumSolderMaskSliverRule,
        IPCB_PolygonConnectStyleRule, IPCB_PowerPlaneClearanceRule, IPCB_PowerPlaneConnectStyleRule, IPCB_RoutingViaStyleRule,
        IPCB_ShortCircuitConstraint, IPCB_SilkToSilkClearanceRule
    {
        public PcbValueRuleObject(TRuleKind ruleKind) : base(ruleKind)
        {
        }

        public void SetState_AbsoluteValues(bool value)
        {
            Set("AbsoluteValues", value);
        }

        public void SetState_MinLimit(int value)
        {
            Set("MinLimit", value);
        }

        public void SetState_MaxLimit(int value)
        {
            Set("MaxLimit", value);
        }

        public void SetState_MinSolderMaskSliver(int value)
        {
            Set("MinSolderMaskSliver", value);
        }

        public void SetState_ConnectStyle(TPlaneConnectStyle style)
        {
            Set("ConnectStyle", style);
        }

        public void SetState_Clearance(int value)
        {
            Set("Clearance", value);
        }

        public void SetState_PlaneConnectStyle(TPlaneConnectStyle style)
        {
            Set("PlaneConnectStyle", style);
        }

        public void SetState_MinWidth(int value)
        {
            Set("MinWidth", value);
        }

        public void SetState_PreferedWidth(int value)
        {
            Set("PreferedWidth", value);
        }

        public void SetState_MaxWidth(int value)
        {
            Set("MaxWidth", value);
        }

        public void SetState_MinHoleWidth(int value)
        {
            Set("MinHoleWidth", value);
        }

        public void SetState_PreferedHoleWidth(int value)
        {
            Set("PreferedHoleWidth", value);
        }

        public void SetState_MaxHoleWidth(int value)
        {
            Set("MaxHoleWidth", value);
        }

        public void SetState_Allowed(bool value)
        {
            Set("Allowed", value);
        }

        public void SetState_SilkToSilkClearance(int value)
        {
            Set("SilkToSilkClearance", value);
        }
    }
}
