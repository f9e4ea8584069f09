// Stand-in for the host program: the interfaces of the PCB server and its objects.
namespace PCB
{
    public interface IPCB_Primitive
    {
        CoordRect BoundingRectangle();
        TObjectId GetState_ObjectID();
        string GetState_ObjectIDString();
        TViewableObjectID GetState_ViewableObjectID();
        IPCB_Net GetState_Net();
        void SetState_Net(IPCB_Net net);
        void SetState_InNet(bool value);
        TV6_Layer GetState_Layer();
        void SetState_Layer(TV6_Layer layer);
        IV7_Layer Internal_GetState_V7Layer();
        void SetState_V7Layer(IV7_Layer layer);
        bool GetState_InComponent();
        IPCB_Component GetState_Component();
        void MoveByXY(int dx, int dy);
        void RotateAroundXY(int x, int y, double angle);
        void FlipXY(int x, TMirrorOperation operation);
        IPCB_Primitive Replicate();
    }

    public static class IPCB_PrimitiveHelper
    {
        public static IPCB_Primitive Replicate(IPCB_Primitive primitive)
        {
            return primitive.Replicate();
        }

        public static TObjectId GetState_ObjectID(IPCB_Primitive primitive)
        {
            return primitive.GetState_ObjectID();
        }

        public static TViewableObjectID GetState_ViewableObjectID(IPCB_Primitive primitive)
        {
            return primitive.GetState_ViewableObjectID();
        }
    }

    public interface IPCB_Group : IPCB_Primitive
    {
        void AddPCBObject(IPCB_Primitive primitive);
        IPCB_GroupIterator GroupIterator_Create();
        void GroupIterator_Destroy(ref IPCB_GroupIterator iterator);
    }

    public interface IPCB_GroupIterator
    {
        void AddFilter_LayerSet_1(IPCB_LayerSet layerSet);
        void AddFilter_ObjectSet(TObjectSet objectSet);
        object FirstPCBObject();
        object NextPCBObject();
    }

    public interface IPCB_BoardIterator
    {
        void AddFilter_Method(TIterationMethod method);
        void AddFilter_LayerSet(TV6_LayerSet layerSet);
        void AddFilter_LayerSet_1(IPCB_LayerSet layerSet);
        void AddFilter_ObjectSet(TObjectSet objectSet);
        void SetState_FilterAll();
        object FirstPCBObject();
        object NextPCBObject();
    }

    public interface IPCB_Board : IPCB_Primitive
    {
        void AddPCBObject(IPCB_Primitive primitive);
        void RemovePCBObject(IPCB_Primitive primitive);
        void AddLayerPair(IV7_Layer lowLayer, IV7_Layer highLayer);
        IPCB_DrillLayerPair GetState_LayerPairByPair(TV6_Layer low, TV6_Layer high);
        IPCB_BoardOutline GetState_BoardOutline();
        IPCB_BoardOutline CreateBoardOutline();
        IPCB_Sheet GetState_PCBSheet();
        void SetState_LayerEnabled(IV7_Layer layer, bool enabled);
        string GetState_LayerName(IV7_Layer layer);
        void SetState_LayerName(IV7_Layer layer, string name);
        void SetState_DisplayUnit(TDisplayUnit unit);
        void BeginModify();
        void EndModify();
        void GraphicallyInvalidate();
        void RebuildPadCaches();
        void UpdateBoardOutline();
        void ViewManager_FullUpdate();
        void ViewManager_GraphicallyInvalidatePrimitive(IPCB_Primitive primitive);
        IPCB_BoardIterator BoardIterator_Create();
        void BoardIterator_Destroy(ref IPCB_BoardIterator iterator);
    }

    public static class IPCB_BoardHelper
    {
        public static IPCB_BoardOutline GetState_BoardOutline(IPCB_Board board)
        {
            return board.GetState_BoardOutline();
        }

        public static IPCB_BoardOutline CreateBoardOutline(IPCB_Board board)
        {
            return board.CreateBoardOutline();
        }

        public static IPCB_Sheet GetState_PCBSheet(IPCB_Board board)
        {
            return board.GetState_PCBSheet();
        }

        public static IPCB_BoardIterator BoardIterator_Create(IPCB_Board board)
        {
            return board.BoardIterator_Create();
        }
    }

    public interface IPCB_BoardOutline : IPCB_Primitive
    {
        void SetState_PointCount(int count);
        void SetState_Segments(int index, IPolySegment segment);
        void SetState_XSizeYSize();
    }

    public interface IPCB_Sheet
    {
        void SetState_SheetWidth(int value);
        void SetState_SheetHeight(int value);
        void SetState_LockSheet(bool value);
        void UpdateSheetPosition();
    }

    public interface IPCB_DrillLayerPair
    {
        string GetState_Description();
        void SetState_PlotDrillDrawing(bool value);
        void SetState_PlotDrillGuide(bool value);
    }

    public interface IPCB_Component : IPCB_Group
    {
        int GetState_XLocation();
        int GetState_YLocation();
        void SetState_XLocation(int value);
        void SetState_YLocation(int value);
        IPCB_Text GetState_Name();
        IPCB_Text GetState_Comment();
        void SetState_Board(IPCB_Board board);
        void SetState_NameOn(bool value);
        void SetState_CommentOn(bool value);
        void SetState_NameAutoPos(TTextAutoposition value);
        void SetState_FootprintDescription(string value);
        void SetState_Height(int value);
        void SetState_Pattern(string value);
        void SetState_SourceFootprintLibrary(string value);
        void SetState_SourceLibReference(string value);
        void SetState_XSizeYSize();
    }

    public static class IPCB_ComponentHelper
    {
        public static IPCB_Text GetState_Name(IPCB_Component component)
        {
            return component.GetState_Name();
        }

        public static IPCB_Text GetState_Comment(IPCB_Component component)
        {
            return component.GetState_Comment();
        }

        public static void SetState_NameAutoPos(IPCB_Component component, TTextAutoposition value)
        {
            component.SetState_NameAutoPos(value);
        }
    }

    public interface IPCB_ComponentBody : IPCB_Primitive
    {
        void SetStandoffHeight(int value);
        void SetOverallHeight(int value);
        void SetBodyProjection(TBoardSide side);
    }

    public static class IPCB_ComponentBodyHelper
    {
        public static void SetBodyProjection(IPCB_ComponentBody body, TBoardSide side)
        {
            body.SetBodyProjection(side);
        }
    }

    public interface IPCB_RegionShape
    {
        void SetState_ShapeSegmentCount(int count);
        void SetState_ShapeSegment(int index, IPolySegment segment);
        void UpdateContourFromShape(bool value);
    }

    public interface IPCB_Contour
    {
        void AddPoint(int x, int y);
        int GetState_Count();
        int GetState_PointX(int index);
        int GetState_PointY(int index);
    }

    public interface IPCB_GeometricPolygon
    {
        void AddContourIsHole(IPCB_Contour contour, bool isHole);
        double GetState_Area();
        int GetState_Count();
        bool GetState_IsHole(int index);
        IPCB_Contour GetState_Contour(int index);
    }

    public interface IPCB_LibComponent : IPCB_Group
    {
        void SetState_Pattern(string pattern);
    }

    public interface IPCB_Library
    {
        string GetUniqueCompName(string name);
        void RefreshView();
        IPCB_Board GetState_Board();
        IPCB_LibComponent GetState_CurrentComponent();
        IPCB_LibComponent CreateNewComponent();
        void RemoveComponent(IPCB_LibComponent component);
    }

    public static class IPCB_LibraryHelper
    {
        public static IPCB_Board GetState_Board(IPCB_Library library)
        {
            return library.GetState_Board();
        }

        public static IPCB_LibComponent GetState_CurrentComponent(IPCB_Library library)
        {
            return library.GetState_CurrentComponent();
        }

        public static IPCB_LibComponent CreateNewComponent(IPCB_Library library)
        {
            return library.CreateNewComponent();
        }

        /// <summary>
        /// Removes the component from the library and clears the reference.
        /// </summary>
        public static void RemoveComponent(IPCB_Library library, ref IPCB_LibComponent component)
        {
            library.RemoveComponent(component);
            component = null;
        }
    }

    public interface IPCB_Net : IPCB_Primitive
    {
        void AddPCBObject(IPCB_Primitive primitive);
        string GetState_Name();
        void SetState_Name(string name);
    }

    public interface IPCB_ObjectClass : IPCB_Primitive
    {
        void AddMemberByName(string name);
        void SetState_Name(string name);
        void SetState_SuperClass(bool value);
    }

    public interface IPCB_Track : IPCB_Primitive
    {
        void SetState_X1(int value);
        void SetState_Y1(int value);
        void SetState_X2(int value);
        void SetState_Y2(int value);
        void SetState_Width(int value);
    }

    public interface IPCB_Arc : IPCB_Primitive
    {
        void SetState_XCenter(int value);
        void SetState_YCenter(int value);
        void SetState_Radius(int value);
        void SetState_LineWidth(int value);
        void SetState_StartAngle(double value);
        void SetState_EndAngle(double value);
    }

    public interface IPCB_Fill : IPCB_Primitive
    {
        void SetState_X1Location(int value);
        void SetState_Y1Location(int value);
        void SetState_X2Location(int value);
        void SetState_Y2Location(int value);
        void SetState_Rotation(double value);
    }

    public interface IPCB_Pad : IPCB_Primitive
    {
        string GetState_Name();
        void SetState_Name(string name);
        int GetState_XLocation();
        int GetState_YLocation();
        void SetState_XLocation(int value);
        void SetState_YLocation(int value);
        void SetState_TopXSize(int value);
        void SetState_TopYSize(int value);
        void SetState_TopShape(TShape shape);
        void SetState_MidXSize(int value);
        void SetState_MidYSize(int value);
        void SetState_MidShape(TShape shape);
        void SetState_BotXSize(int value);
        void SetState_BotYSize(int value);
        void SetState_BotShape(TShape shape);
        void SetState_HoleSize(int value);
        void SetState_Mode(TPadMode mode);
        void SetState_Rotation(double value);
    }

    public interface IPCB_Via : IPCB_Primitive
    {
        void SetState_XLocation(int value);
        void SetState_YLocation(int value);
        void SetState_Size(int value);
        void SetState_HoleSize(int value);
        void SetState_Mode(TPadMode mode);
        void SetState_LowLayer(IV7_Layer layer);
        void SetState_HighLayer(IV7_Layer layer);
    }

    public interface IPCB_Text : IPCB_Primitive
    {
        string GetState_Text();
        void SetState_Text(string text);
        void SetState_XLocation(int value);
        void SetState_YLocation(int value);
        void SetState_Size(int value);
        void SetState_Width(int value);
        void SetState_Rotation(double value);
        void SetState_Mirror(bool value);
        void SetState_UseTTFonts(bool value);
        void SetState_FontName(string name);
        void SetState_XSizeYSize();
    }

    public interface IPCB_Dimension : IPCB_Primitive
    {
        void SetState_X1Location(int value);
        void SetState_Y1Location(int value);
        void SetState_X2Location(int value);
        void SetState_Y2Location(int value);
        void SetState_XCenter(int value);
        void SetState_YCenter(int value);
        void SetState_LineWidth(int value);
        void SetState_TextHeight(int value);
        void SetState_TextPrecision(int value);
    }

    public interface IPCB_Polygon : IPCB_Primitive
    {
        void SetState_PointCount(int count);
        void SetState_Segments(int index, IPolySegment segment);
        void SetState_EnableDraw(bool value);
        void SetState_PourOver(TPolygonPourOver value);
        void SetState_CopperPourInvalid();
        void Rebuild();
    }

    public interface IPCB_Region : IPCB_Primitive
    {
        void SetState_Kind(TRegionKind kind);
        void SetGeometricPolygon(IPCB_GeometricPolygon polygon);
        IPCB_GeometricPolygon GetGeometricPolygon();
        void SetState_TearDrop(bool value);
    }

    public interface IPCB_Rule : IPCB_Primitive
    {
        TRuleKind GetState_RuleKind();
        void SetState_DRCEnabled(bool value);
        string GetState_Name();
        void SetState_Name(string name);
        string GetState_Scope1Expression();
        void SetState_Scope1Expression(string expression);
        void SetState_Scope2Expression(string expression);
    }

    public interface IPCB_ClearanceConstraint : IPCB_Rule
    {
        void SetState_NetScope(TNetScope scope);
        void SetState_Gap(int gap);
        void SetClearance_1(TObjectClearanceId object1, TObjectClearanceId object2, int value);
    }

    public interface IPCB_ComponentClearanceConstraint : IPCB_Rule
    {
        void SetState_Gap(int gap);
    }

    public interface IPCB_ConfinementConstraint : IPCB_Rule
    {
        void SetState_Kind(TConfinementStyle kind);
        void SetState_PointCount(int count);
        void SetState_Segments(int index, IPolySegment segment);
    }

    public interface IPCB_DifferentialPairsRoutingRule : IPCB_Rule
    {
        void SetState_MinWidth(IV7_Layer layer, int value);
        void SetState_PreferedWidth(IV7_Layer layer, int value);
        void SetState_MaxWidth(IV7_Layer layer, int value);
        void SetState_MinGap(IV7_Layer layer, int value);
        void SetState_PreferedGap(IV7_Layer layer, int value);
        void SetState_MaxGap(IV7_Layer layer, int value);
        void SetState_MaxUncoupledLength(int value);
    }

    public interface IPCB_MaxMinHoleSizeConstraint : IPCB_Rule
    {
        void SetState_AbsoluteValues(bool value);
        void SetState_MinLimit(int value);
        void SetState_MaxLimit(int value);
    }

    public interface IPCB_MaxMinWidthConstraint : IPCB_Rule
    {
        void SetState_MinWidth(IV7_Layer layer, int value);
        void SetState_FavoredWidth(IV7_Layer layer, int value);
        void SetState_MaxWidth(IV7_Layer layer, int value);
    }

    public interface IPCB_MinimumSolderMaskSliverRule : IPCB_Rule
    {
        void SetState_MinSolderMaskSliver(int value);
    }

    public interface IPCB_PolygonConnectStyleRule : IPCB_Rule
    {
        void SetState_ConnectStyle(TPlaneConnectStyle style);
    }

    public interface IPCB_PowerPlaneClearanceRule : IPCB_Rule
    {
        void SetState_Clearance(int value);
    }

    public interface IPCB_PowerPlaneConnectStyleRule : IPCB_Rule
    {
        void SetState_PlaneConnectStyle(TPlaneConnectStyle style);
    }

    public interface IPCB_RoutingViaStyleRule : IPCB_Rule
    {
        void SetState_MinWidth(int value);
        void SetState_PreferedWidth(int value);
        void SetState_MaxWidth(int value);
        void SetState_MinHoleWidth(int value);
        void SetState_PreferedHoleWidth(int value);
        void SetState_MaxHoleWidth(int value);
    }

    public interface IPCB_ShortCircuitConstraint : IPCB_Rule
    {
        void SetState_Allowed(bool value);
    }

    public interface IPCB_SilkToSilkClearanceRule : IPCB_Rule
    {
        void SetState_SilkToSilkClearance(int value);
    }

    public interface IPCB_ServerInterface
    {
        void PreProcess();
        void PostProcess();
        IPCB_Primitive PCBObjectFactory(TObjectId objectId, TDimensionKind dimensionKind, TObjectCreationMode mode);
        IPCB_Rule PCBRuleFactory(TRuleKind ruleKind);
        IPCB_ObjectClass PCBClassFactoryByClassMember(TClassMemberKind kind);
        IPCB_GeometricPolygon PCBGeometricPolygonFactory();
        IPCB_Contour PCBContourFactory();
        IPCB_Board GetCurrentPCBBoard();
        IPCB_Board GetPCBBoardByPath(string path);
        IPCB_Library GetPCBLibraryByPath(string path);
        IPCB_LayerSetUtils LayerSet();
        IPCB_LayerUtils LayerUtils();
    }

    public static class IPCB_ServerInterfaceHelper
    {
        public static IPCB_Board GetPCBBoardByPath(IPCB_ServerInterface server, string path)
        {
            return server.GetPCBBoardByPath(path);
        }

        public static IPCB_Library GetPCBLibraryByPath(IPCB_ServerInterface server, string path)
        {
            return server.GetPCBLibraryByPath(path);
        }

        public static IPCB_LayerUtils LayerUtils(IPCB_ServerInterface server)
        {
            return server.LayerUtils();
        }

        public static IPCB_LayerSetUtils LayerSet(IPCB_ServerInterface server)
        {
            return server.LayerSet();
        }
    }
}
