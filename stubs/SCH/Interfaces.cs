// Stand-in for the host program: the interfaces of the schematic server and its objects.
using PCB;

namespace SCH
{
    public interface ISch_BasicContainer
    {
        TObjectId GetState_ObjectId();
        void AddSchObject(ISch_BasicContainer obj);
        ISch_Iterator SchIterator_Create();
        void SchIterator_Destroy(ref ISch_Iterator iterator);
    }

    public static class ISch_BasicContainerHelper
    {
        public static TObjectId GetState_ObjectId(ISch_BasicContainer obj)
        {
            return obj.GetState_ObjectId();
        }

        public static ISch_Iterator SchIterator_Create(ISch_BasicContainer container)
        {
            return container.SchIterator_Create();
        }

        public static void SchIterator_Destroy(ISch_BasicContainer container, ref ISch_Iterator iterator)
        {
            container.SchIterator_Destroy(ref iterator);
        }
    }

    public interface ISch_Iterator
    {
        void AddFilter_ObjectSet(TObjectSet set);
        ISch_BasicContainer FirstSchObject();
        ISch_BasicContainer NextSchObject();
    }

    public static class ISch_IteratorHelper
    {
        public static void AddFilter_ObjectSet(ISch_Iterator iterator, TObjectSet set)
        {
            iterator.AddFilter_ObjectSet(set);
        }
    }

    public interface ISch_GraphicalObject : ISch_BasicContainer
    {
        void SetState_Location(Point location);
        void MoveToXY(int x, int y);
        void MoveByXY(int dx, int dy);
        void RotateBy90(Point origin, TRotationBy90 rotation);
        void Mirror(Point origin);
        void SetState_Color(int color);
        void SetState_AreaColor(int color);
        void SetState_OwnerPartId(int partId);
        void SetState_Text(string text);
        void SetState_UniqueId(string id);
        void GraphicallyInvalidate();
    }

    public static class ISch_GraphicalObjectHelper
    {
        public static void RotateBy90(ISch_GraphicalObject obj, Point origin, TRotationBy90 rotation)
        {
            obj.RotateBy90(origin, rotation);
        }
    }

    public interface ISch_Component : ISch_GraphicalObject
    {
        Point GetState_Location();
        ISch_Parameter GetState_SchDesignator();
        ISch_Parameter GetState_SchComment();
        ISch_GraphicalObject Replicate();
        void SetState_CurrentPartID(int id);
        void SetState_DesignItemId(string id);
        void SetState_PartCountNoPart0(int count);
        void SetState_SymbolReference(string reference);
        void SetState_xSizeySize();
        void UpdatePrimitivesAccessibility();
    }

    public interface ISch_Pin : ISch_GraphicalObject
    {
        void SetState_Name(string name);
        void SetState_Designator(string designator);
        void SetState_Electrical(EDP.TPinElectrical electrical);
        void SetState_IsHidden(bool value);
        void SetState_Orientation(TRotationBy90 orientation);
        void SetState_PinLength(int length);
        void SetState_ShowName(bool value);
        void SetState_ShowDesignator(bool value);
        void SetState_Name_PositionMode(int mode);
        void SetState_Name_FontMode(int mode);
        void SetState_Name_CustomFontID(int fontId);
        void SetState_Name_CustomPosition_Margin(int margin);
        void SetState_Designator_FontMode(int mode);
        void SetState_Designator_CustomFontID(int fontId);
        void SetState_Designator_CustomPosition_Margin(int margin);
    }

    public interface ISch_Label : ISch_GraphicalObject
    {
        void SetState_IsMirrored(bool value);
        void SetState_FontId(int fontId);
        void SetState_Justification(TTextJustification justification);
    }

    public interface ISch_NetLabel : ISch_Label
    {
    }

    public interface ISch_Parameter : ISch_Label
    {
        string GetState_Name();
        void SetState_Name(string name);
        void SetState_ParamType(TParameterType type);
        void SetState_IsHidden(bool value);
        void SetState_Autoposition(bool value);
    }

    public interface ISch_ParameterSet : ISch_GraphicalObject
    {
        void SetState_Name(string name);
    }

    public interface ISch_Probe : ISch_ParameterSet
    {
    }

    public interface ISch_Wire : ISch_GraphicalObject
    {
        void SetState_VerticesCount(int count);
        void SetState_Vertex(int index, Point vertex);
        void SetState_LineWidth(TSize width);
    }

    public interface ISch_Bus : ISch_Wire
    {
    }

    public interface ISch_BusEntry : ISch_GraphicalObject
    {
        void SetState_Corner(Point corner);
        void SetState_LineStyle(TLineStyle style);
    }

    public interface ISch_Line : ISch_GraphicalObject
    {
        void SetState_Corner(Point corner);
        void SetState_LineWidth(TSize width);
    }

    public interface ISch_Arc : ISch_GraphicalObject
    {
        void SetState_Radius(int radius);
        void SetState_StartAngle(double angle);
        void SetState_EndAngle(double angle);
        void SetState_LineWidth(TSize width);
    }

    public interface ISch_Polygon : ISch_GraphicalObject
    {
        void SetState_VerticesCount(int count);
        void SetState_Vertex(int index, Point vertex);
        void SetState_LineWidth(TSize width);
        void SetState_IsSolid(bool value);
    }

    public interface ISch_Port : ISch_GraphicalObject
    {
        void SetState_Alignment(THorizontalAlign alignment);
        void SetState_BorderWidth(TSize width);
        void SetState_IOType(TPortIO ioType);
        void SetState_Style(TPortArrowStyle style);
        void SetState_FontId(int fontId);
        void SetState_Width(int width);
        void SetState_xSizeySize();
    }

    public interface ISch_PowerObject : ISch_GraphicalObject
    {
        void SetState_ShowNetName(bool value);
        void SetState_Style(TPowerObjectStyle style);
    }

    public interface ISch_SheetSymbol : ISch_GraphicalObject
    {
        void SetState_SymbolType(TSheetSymbolType type);
        void SetState_SourceLibraryName(string name);
        void SetState_XSize(int value);
        void SetState_YSize(int value);
        ISch_SheetName GetState_SchSheetName();
        ISch_SheetFileName GetState_SchSheetFileName();
    }

    public static class ISch_SheetSymbolHelper
    {
        public static void SetState_SymbolType(ISch_SheetSymbol symbol, TSheetSymbolType type)
        {
            symbol.SetState_SymbolType(type);
        }

        public static ISch_SheetName GetState_SchSheetName(ISch_SheetSymbol symbol)
        {
            return symbol.GetState_SchSheetName();
        }

        public static ISch_SheetFileName GetState_SchSheetFileName(ISch_SheetSymbol symbol)
        {
            return symbol.GetState_SchSheetFileName();
        }
    }

    public interface ISch_SheetEntry : ISch_GraphicalObject
    {
        void SetState_Name(string name);
        void SetState_IOType(TPortIO ioType);
        void SetState_Side(TLeftRightSide side);
        void SetState_DistanceFromTop(int value);
    }

    public interface ISch_SheetName : ISch_GraphicalObject
    {
    }

    public interface ISch_SheetFileName : ISch_GraphicalObject
    {
        void SetState_IsHidden(bool value);
    }

    public interface ISch_Document : ISch_BasicContainer
    {
        string GenerateUniqueID();
        void Setstate_Default(TUnitSystem unitSystem);
        void SetState_Unit(TUnit unit);
        void SetState_UseCustomSheet(bool value);
        void SetState_CustomX(int value);
        void SetState_CustomY(int value);
        void SetState_WorkspaceOrientation(TSheetOrientation orientation);
        void SetState_BorderOn(bool value);
        void SetState_TitleBlockOn(bool value);
        void SetState_ReferenceZonesOn(bool value);
        void SetState_xSizeySize();
        void LockViewUpdate();
        void UnLockViewUpdate();
        void UpdateDocumentProperties();
        void GraphicallyInvalidate();
    }

    public interface ISch_Lib : ISch_Document
    {
        void AddSchComponent(ISch_Component component);
        void RemoveSchComponent(ISch_Component component);
        ISch_Component GetState_Current_SchComponent();
    }

    public interface ISch_FontManager
    {
        int GetFontID(int size, int rotation, bool underline, bool italic, bool bold, bool strikeOut, string fontName);
    }

    public interface ISch_ServerInterface
    {
        ISch_FontManager GetState_FontManager();
        ISch_Document GetSchDocumentByPath(string path);
        ISch_BasicContainer SchObjectFactory(TObjectId objectId, TObjectCreationMode mode);
    }

    public static class ISch_ServerInterfaceHelper
    {
        public static ISch_Document GetSchDocumentByPath(ISch_ServerInterface server, string path)
        {
            return server.GetSchDocumentByPath(path);
        }

        public static ISch_BasicContainer SchObjectFactory(ISch_ServerInterface server, TObjectId objectId, TObjectCreationMode mode)
        {
            return server.SchObjectFactory(objectId, mode);
        }
    }
}
