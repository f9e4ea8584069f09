// Stand-in for the host program: the schematic server, its documents and recording objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DXP;
using PCB;

namespace SCH
{
    internal abstract class SchObject : StateRecord, ISch_BasicContainer
    {
        protected SchObject(TObjectId objectId, string kind) : base(kind)
        {
            ObjectId = objectId;
        }

        public TObjectId ObjectId { get; private set; }

        public TObjectId GetState_ObjectId() => ObjectId;

        public void AddSchObject(ISch_BasicContainer obj) => Add((StateRecord)obj);

        public ISch_Iterator SchIterator_Create() => new SchIteratorObject(this);

        /// <summary>
        /// In this stub, destroying an iterator only sets the caller's variable to null, unlike the
        /// host program, whose destroy call frees the iterator.
        /// </summary>
        public void SchIterator_Destroy(ref ISch_Iterator iterator) => iterator = null;
    }

    /// <summary>
    /// Walks the objects a container holds as they are when FirstSchObject is called, filtered by
    /// the object set when one is given.
    /// </summary>
    internal class SchIteratorObject : ISch_Iterator
    {
        private readonly SchObject container;
        private TObjectSet objectSet;
        private List<SchObject> objects = new List<SchObject>();
        private int index;

        public SchIteratorObject(SchObject container)
        {
            this.container = container;
        }

        public void AddFilter_ObjectSet(TObjectSet set) => objectSet = new TObjectSet(set);

        public ISch_BasicContainer FirstSchObject()
        {
            objects = container.Children.OfType<SchObject>().Where(o => objectSet == null || objectSet.Contains(o.ObjectId)).ToList();
            index = 0;
            return NextSchObject();
        }

        public ISch_BasicContainer NextSchObject() => index < objects.Count ? objects[index++] : null;
    }

    /// <summary>
    /// Base of the schematic objects. Its points are the Point values set (Location, Corner) and
    /// the vertex list; moving, rotating and mirroring change them, and those of the owned objects.
    /// Objects with an orientation also turn it; mirroring flips their IsMirrored state, or, for
    /// pins, their orientation.
    /// </summary>
    internal abstract class SchGraphicalObject : SchObject, ISch_GraphicalObject
    {
        protected SchGraphicalObject(TObjectId objectId, string kind) : base(objectId, kind)
        {
        }

        protected virtual bool HasOrientation => false;

        protected virtual bool HasMirrorState => HasOrientation;

        public void SetState_Location(Point location) => Set("Location", location);

        public void SetState_Color(int color) => Set("Color", color);

        public void SetState_AreaColor(int color) => Set("AreaColor", color);

        public void SetState_OwnerPartId(int partId) => Set("OwnerPartId", partId);

        public void SetState_Text(string text) => Set("Text", text);

        public void SetState_UniqueId(string id) => Set("UniqueId", id);

        public void SetState_Name(string name) => Set("Name", name);

        public void SetState_IsHidden(bool value) => Set("IsHidden", value);

        public void SetState_IsMirrored(bool value) => Set("IsMirrored", value);

        public void SetState_FontId(int fontId) => Set("FontId", fontId);

        public void SetState_Justification(TTextJustification justification) => Set("Justification", justification);

        public void SetState_Corner(Point corner) => Set("Corner", corner);

        public void SetState_LineWidth(TSize width) => Set("LineWidth", width);

        public void SetState_IOType(TPortIO ioType) => Set("IOType", ioType);

        public void SetState_VerticesCount(int count)
        {
            var vertices = (Get<Point[]>("Vertices") ?? new Point[0]).ToArray();
            Array.Resize(ref vertices, count);
            Set("Vertices", vertices);
        }

        /// <summary>
        /// Vertex indices start at 1.
        /// </summary>
        public void SetState_Vertex(int index, Point vertex)
        {
            var vertices = (Get<Point[]>("Vertices") ?? new Point[0]).ToArray();
            if (index > vertices.Length)
            {
                Array.Resize(ref vertices, index);
            }
            vertices[index - 1] = vertex;
            Set("Vertices", vertices);
        }

        /// <summary>
        /// Moves the object so that its location is (x, y).
        /// </summary>
        public void MoveToXY(int x, int y)
        {
            var location = Get<Point>("Location");
            MoveByXY(x - location.X, y - location.Y);
            Set("Location", new Point(x, y));
        }

        public void MoveByXY(int dx, int dy) => Place(p => new Point(p.X + dx, p.Y + dy), TRotationBy90.e0Degrees, false);

        /// <summary>
        /// Turns the object counter-clockwise about the origin.
        /// </summary>
        public void RotateBy90(Point origin, TRotationBy90 rotation)
        {
            Func<Point, Point> turn = p => new Point(origin.X - (p.Y - origin.Y), origin.Y + (p.X - origin.X));
            Place(p =>
            {
                for (int i = 0; i < (int)rotation; i++)
                {
                    p = turn(p);
                }
                return p;
            }, rotation, false);
        }

        /// <summary>
        /// Mirrors the object in X about the origin.
        /// </summary>
        public void Mirror(Point origin) => Place(p => new Point(2 * origin.X - p.X, p.Y), TRotationBy90.e0Degrees, true);

        private void Place(Func<Point, Point> map, TRotationBy90 rotation, bool mirror)
        {
            MapValues(map);
            MapValues<Point[]>(vertices => vertices.Select(map).ToArray());
            if (HasOrientation && rotation != TRotationBy90.e0Degrees)
            {
                Set("Orientation", (TRotationBy90)(((int)Get<TRotationBy90>("Orientation") + (int)rotation) % 4));
            }
            if (Has("StartAngle") || Has("EndAngle"))
            {
                var start = Get<double>("StartAngle");
                var end = Get<double>("EndAngle");
                Set("StartAngle", Normalize(mirror ? 180 - end : start + 90 * (int)rotation));
                Set("EndAngle", Normalize(mirror ? 180 - start : end + 90 * (int)rotation));
            }
            if (mirror && HasMirrorState)
            {
                Set("IsMirrored", !Get<bool>("IsMirrored"));
            }
            else if (mirror && HasOrientation)
            {
                Set("Orientation", (TRotationBy90)((6 - (int)Get<TRotationBy90>("Orientation")) % 4));
            }
            foreach (var child in Children.OfType<SchGraphicalObject>())
            {
                child.Place(map, rotation, mirror);
            }
        }

        private static double Normalize(double angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        // The stand-in has no view to redraw and keeps no cached sizes.
        public void GraphicallyInvalidate()
        {
        }

        public void SetState_xSizeySize()
        {
        }
    }

    /// <summary>
    /// A component: created with its "Designator" and "Comment" parameters.
    /// </summary>
    internal class SchComponentObject : SchGraphicalObject, ISch_Component
    {
        public SchComponentObject() : base(TObjectId.eSchComponent, "Component")
        {
            foreach (var name in new[] { "Designator", "Comment" })
            {
                var parameter = new SchParameterObject();
                parameter.SetState_Name(name);
                Add(parameter);
            }
        }

        protected override bool HasOrientation => true;

        public override string DisplayName => Get<string>("DesignItemId") ?? Kind;

        public Point GetState_Location() => Get<Point>("Location");

        public ISch_Parameter GetState_SchDesignator() => Parameter("Designator");

        public ISch_Parameter GetState_SchComment() => Parameter("Comment");

        public ISch_GraphicalObject Replicate() => (ISch_GraphicalObject)Copy();

        public void SetState_CurrentPartID(int id) => Set("CurrentPartID", id);

        public void SetState_DesignItemId(string id) => Set("DesignItemId", id);

        public void SetState_PartCountNoPart0(int count) => Set("PartCount", count);

        public void SetState_SymbolReference(string reference) => Set("SymbolReference", reference);

        /// <summary>
        /// The stand-in keeps no per-part visibility to update.
        /// </summary>
        public void UpdatePrimitivesAccessibility()
        {
        }

        private ISch_Parameter Parameter(string name) => Children.OfType<SchParameterObject>().First(p => p.GetState_Name() == name);
    }

    internal class SchPinObject : SchGraphicalObject, ISch_Pin
    {
        public SchPinObject() : base(TObjectId.ePin, "Pin")
        {
        }

        protected override bool HasOrientation => true;

        protected override bool HasMirrorState => false;

        public void SetState_Designator(string designator) => Set("Designator", designator);

        public void SetState_Electrical(EDP.TPinElectrical electrical) => Set("Electrical", electrical);

        public void SetState_Orientation(TRotationBy90 orientation) => Set("Orientation", orientation);

        public void SetState_PinLength(int length) => Set("PinLength", length);

        public void SetState_ShowName(bool value) => Set("ShowName", value);

        public void SetState_ShowDesignator(bool value) => Set("ShowDesignator", value);

        public void SetState_Name_PositionMode(int mode) => Set("Name_PositionMode", mode);

        public void SetState_Name_FontMode(int mode) => Set("Name_FontMode", mode);

        public void SetState_Name_CustomFontID(int fontId) => Set("Name_CustomFontID", fontId);

        public void SetState_Name_CustomPosition_Margin(int margin) => Set("Name_CustomPosition_Margin", margin);

        public void SetState_Designator_FontMode(int mode) => Set("Designator_FontMode", mode);

        public void SetState_Designator_CustomFontID(int fontId) => Set("Designator_CustomFontID", fontId);

        public void SetState_Designator_CustomPosition_Margin(int margin) => Set("Designator_CustomPosition_Margin", margin);
    }

    internal class SchLabelObject : SchGraphicalObject, ISch_Label
    {
        public SchLabelObject() : this(TObjectId.eLabel, "Label")
        {
        }

        protected SchLabelObject(TObjectId objectId, string kind) : base(objectId, kind)
        {
        }

        protected override bool HasOrientation => true;
    }

    internal class SchNetLabelObject : SchLabelObject, ISch_NetLabel
    {
        public SchNetLabelObject() : base(TObjectId.eNetLabel, "NetLabel")
        {
        }
    }

    internal class SchParameterObject : SchLabelObject, ISch_Parameter
    {
        public SchParameterObject() : base(TObjectId.eParameter, "Parameter")
        {
        }

        public string GetState_Name() => Get<string>("Name");

        public void SetState_ParamType(TParameterType type) => Set("ParamType", type);

        public void SetState_Autoposition(bool value) => Set("Autoposition", value);
    }

    internal class SchParameterSetObject : SchGraphicalObject, ISch_ParameterSet
    {
        public SchParameterSetObject() : this(TObjectId.eParameterSet, "ParameterSet")
        {
        }

        protected SchParameterSetObject(TObjectId objectId, string kind) : base(objectId, kind)
        {
        }

        protected override bool HasOrientation => true;
    }

    internal class SchProbeObject : SchParameterSetObject, ISch_Probe
    {
        public SchProbeObject() : base(TObjectId.eProbe, "Probe")
        {
        }
    }

    internal class SchWireObject : SchGraphicalObject, ISch_Bus
    {
        public SchWireObject(TObjectId objectId, string kind) : base(objectId, kind)
        {
        }
    }

    internal class SchBusEntryObject : SchGraphicalObject, ISch_BusEntry
    {
        public SchBusEntryObject() : base(TObjectId.eBusEntry, "BusEntry")
        {
        }

        public void SetState_LineStyle(TLineStyle style) => Set("LineStyle", style);
    }

    internal class SchLineObject : SchGraphicalObject, ISch_Line
    {
        public SchLineObject() : base(TObjectId.eSchLine, "Line")
        {
        }
    }

    internal class SchArcObject : SchGraphicalObject, ISch_Arc
    {
        public SchArcObject() : base(TObjectId.eSchArc, "Arc")
        {
        }

        public void SetState_Radius(int radius) => Set("Radius", radius);

        public void SetState_StartAngle(double angle) => Set("StartAngle", angle);

        public void SetState_EndAngle(double angle) => Set("EndAngle", angle);
    }

    internal class SchPolygonObject : SchGraphicalObject, ISch_Polygon
    {
        public SchPolygonObject() : base(TObjectId.ePolygon, "Polygon")
        {
        }

        public void SetState_IsSolid(bool value) => Set("IsSolid", value);
    }

    internal class SchPortObject : SchGraphicalObject, ISch_Port
    {
        public SchPortObject() : base(TObjectId.ePort, "Port")
        {
        }

        public void SetState_Alignment(THorizontalAlign alignment) => Set("Alignment", alignment);

        public void SetState_BorderWidth(TSize width) => Set("BorderWidth", width);

        public void SetState_Style(TPortArrowStyle style) => Set("Style", style);

        public void SetState_Width(int width) => Set("Width", width);
    }

    internal class SchPowerObject : SchGraphicalObject, ISch_PowerObject
    {
        public SchPowerObject() : base(TObjectId.ePowerObject, "PowerObject")
        {
        }

        protected override bool HasOrientation => true;

        public void SetState_ShowNetName(bool value) => Set("ShowNetName", value);

        public void SetState_Style(TPowerObjectStyle style) => Set("Style", style);
    }

    /// <summary>
    /// A sheet symbol: created with its sheet name and sheet file name.
    /// </summary>
    internal class SchSheetSymbolObject : SchGraphicalObject, ISch_SheetSymbol
    {
        public SchSheetSymbolObject() : base(TObjectId.eSheetSymbol, "SheetSymbol")
        {
            Add(new SchSheetNameObject());
            Add(new SchSheetFileNameObject());
        }

        public void SetState_SymbolType(TSheetSymbolType type) => Set("SymbolType", type);

        public void SetState_SourceLibraryName(string name) => Set("SourceLibraryName", name);

        public void SetState_XSize(int value) => Set("XSize", value);

        public void SetState_YSize(int value) => Set("YSize", value);

        public ISch_SheetName GetState_SchSheetName() => Children.OfType<SchSheetNameObject>().First();

        public ISch_SheetFileName GetState_SchSheetFileName() => Children.OfType<SchSheetFileNameObject>().First();
    }

    internal class SchSheetNameObject : SchGraphicalObject, ISch_SheetName
    {
        public SchSheetNameObject() : base(TObjectId.eSheetName, "SheetName")
        {
        }
    }

    internal class SchSheetFileNameObject : SchGraphicalObject, ISch_SheetFileName
    {
        public SchSheetFileNameObject() : base(TObjectId.eSheetFileName, "SheetFileName")
        {
        }
    }

    internal class SchSheetEntryObject : SchGraphicalObject, ISch_SheetEntry
    {
        public SchSheetEntryObject() : base(TObjectId.eSheetEntry, "SheetEntry")
        {
        }

        public void SetState_Side(TLeftRightSide side) => Set("Side", side);

        public void SetState_DistanceFromTop(int value) => Set("DistanceFromTop", value);
    }

    /// <summary>
    /// A schematic sheet or library. Saved, it prints its objects, then the server's font table.
    /// </summary>
    internal abstract class SchDocumentObject : SchObject, ISch_Document
    {
        private readonly SchFontManagerObject fontManager;
        private int lastUniqueId;

        protected SchDocumentObject(TObjectId objectId, string kind, SchFontManagerObject fontManager) : base(objectId, kind)
        {
            this.fontManager = fontManager;
        }

        public void SetTemplate(string fileName) => Set("Template", fileName);

        /// <summary>
        /// A new id of eight capital letters, unique within the document.
        /// </summary>
        public string GenerateUniqueID()
        {
            var id = ++lastUniqueId;
            var letters = new char[8];
            for (int i = letters.Length - 1; i >= 0; i--)
            {
                letters[i] = (char)('A' + id % 26);
                id /= 26;
            }
            return new string(letters);
        }

        public void Setstate_Default(TUnitSystem unitSystem) => Set("UnitSystem", unitSystem);

        public void SetState_Unit(TUnit unit) => Set("Unit", unit);

        public void SetState_UseCustomSheet(bool value) => Set("UseCustomSheet", value);

        public void SetState_CustomX(int value) => Set("CustomX", value);

        public void SetState_CustomY(int value) => Set("CustomY", value);

        public void SetState_WorkspaceOrientation(TSheetOrientation orientation) => Set("WorkspaceOrientation", orientation);

        public void SetState_BorderOn(bool value) => Set("BorderOn", value);

        public void SetState_TitleBlockOn(bool value) => Set("TitleBlockOn", value);

        public void SetState_ReferenceZonesOn(bool value) => Set("ReferenceZonesOn", value);

        // The stand-in has no view to lock or redraw and keeps no cached sizes or properties.
        public void SetState_xSizeySize()
        {
        }

        public void LockViewUpdate()
        {
        }

        public void UnLockViewUpdate()
        {
        }

        public void UpdateDocumentProperties()
        {
        }

        public void GraphicallyInvalidate()
        {
        }

        protected override void Write(TextWriter writer, int depth)
        {
            base.Write(writer, depth);
            fontManager.Write(writer, depth + 1);
        }
    }

    internal class SchSheetObject : SchDocumentObject
    {
        public SchSheetObject(SchFontManagerObject fontManager) : base(TObjectId.eSheet, "Sheet", fontManager)
        {
        }
    }

    /// <summary>
    /// A schematic library: its components, one of them current. A new library holds one empty
    /// component, "Component_1".
    /// </summary>
    internal class SchLibraryObject : SchDocumentObject, ISch_Lib
    {
        private ISch_Component current;

        public SchLibraryObject(SchFontManagerObject fontManager) : base(TObjectId.eSchLib, "Library", fontManager)
        {
            var component = new SchComponentObject();
            component.SetState_DesignItemId("Component_1");
            AddSchComponent(component);
        }

        public void AddSchComponent(ISch_Component component)
        {
            Add((StateRecord)component);
            current = component;
        }

        /// <summary>
        /// The last component left becomes current.
        /// </summary>
        public void RemoveSchComponent(ISch_Component component)
        {
            Remove((StateRecord)component);
            current = Children.OfType<SchComponentObject>().LastOrDefault();
        }

        public ISch_Component GetState_Current_SchComponent() => current;
    }

    /// <summary>
    /// The font table: one id, from 1, per distinct font description.
    /// </summary>
    internal class SchFontManagerObject : ISch_FontManager
    {
        private readonly List<string> fonts = new List<string>();

        public int GetFontID(int size, int rotation, bool underline, bool italic, bool bold, bool strikeOut, string fontName)
        {
            var font = string.Format("Size={0} Rotation={1} Underline={2} Italic={3} Bold={4} StrikeOut={5} Name={6}",
                size, rotation, underline, italic, bold, strikeOut, StateRecord.Format(fontName));
            if (!fonts.Contains(font))
            {
                fonts.Add(font);
            }
            return fonts.IndexOf(font) + 1;
        }

        public void Write(TextWriter writer, int depth)
        {
            for (int i = 0; i < fonts.Count; i++)
            {
                writer.WriteLine("{0}Font Id={1} {2}", new string(' ', depth * 2), i + 1, fonts[i]);
            }
        }
    }

    /// <summary>
    /// The schematic server: it creates schematic objects, keeps the font table and finds the
    /// sheets and libraries of the client's open documents.
    /// </summary>
    internal class SchServerObject : ISch_ServerInterface
    {
        private readonly Client client;

        public SchServerObject(Client client)
        {
            this.client = client;
            FontManager = new SchFontManagerObject();
        }

        public SchFontManagerObject FontManager { get; private set; }

        public ISch_FontManager GetState_FontManager() => FontManager;

        public ISch_Document GetSchDocumentByPath(string path)
        {
            var document = (ServerDocument)client.GetDocumentByPath(path);
            return document != null ? document.Content as ISch_Document : null;
        }

        /// <summary>
        /// A new object of the kind; kinds that are not schematic objects throw.
        /// </summary>
        public ISch_BasicContainer SchObjectFactory(TObjectId objectId, TObjectCreationMode mode)
        {
            switch (objectId)
            {
                case TObjectId.eSchComponent: return new SchComponentObject();
                case TObjectId.ePin: return new SchPinObject();
                case TObjectId.eWire: return new SchWireObject(TObjectId.eWire, "Wire");
                case TObjectId.eBus: return new SchWireObject(TObjectId.eBus, "Bus");
                case TObjectId.eBusEntry: return new SchBusEntryObject();
                case TObjectId.ePort: return new SchPortObject();
                case TObjectId.ePowerObject: return new SchPowerObject();
                case TObjectId.eNetLabel: return new SchNetLabelObject();
                case TObjectId.eLabel: return new SchLabelObject();
                case TObjectId.eParameter: return new SchParameterObject();
                case TObjectId.eParameterSet: return new SchParameterSetObject();
                case TObjectId.eProbe: return new SchProbeObject();
                case TObjectId.eSheetSymbol: return new SchSheetSymbolObject();
                case TObjectId.eSheetEntry: return new SchSheetEntryObject();
                case TObjectId.eSheetName: return new SchSheetNameObject();
                case TObjectId.eSheetFileName: return new SchSheetFileNameObject();
                case TObjectId.eSchLine: return new SchLineObject();
                case TObjectId.eSchArc: return new SchArcObject();
                case TObjectId.ePolygon: return new SchPolygonObject();
                default:
                    throw new ArgumentOutOfRangeException("objectId", objectId, "Not a schematic object kind the factory creates.");
            }
        }
    }
}
