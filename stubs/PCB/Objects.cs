// Stand-in for the host program: the PCB objects, which record every value the plug-in sets.
using System;
using System.Collections.Generic;
using System.Linq;
using DXP;

namespace PCB
{
    /// <summary>
    /// Base of the PCB objects. Coordinates are kept as the X/Y pairs set (XLocation/YLocation,
    /// X1/Y1, X2/Y2, XCenter/YCenter, X1Location/Y1Location, X2Location/Y2Location), outlines as
    /// segment lists; moving, rotating and flipping change them, and those of the owned objects.
    /// </summary>
    internal abstract class PcbObject : StateRecord, IPCB_Primitive
    {
        private static readonly string[,] coordinatePairs =
        {
            { "XLocation", "YLocation" }, { "X1", "Y1" }, { "X2", "Y2" }, { "XCenter", "YCenter" },
            { "X1Location", "Y1Location" }, { "X2Location", "Y2Location" }
        };

        private static readonly string[] segmentLists = { "Segments", "ShapeSegments" };

        protected PcbObject(TObjectId objectId, string kind) : base(kind)
        {
            ObjectId = objectId;
        }

        public TObjectId ObjectId { get; private set; }

        /// <summary>
        /// Whether the object has a rotation of its own, which RotateAroundXY turns.
        /// </summary>
        protected virtual bool HasRotation
        {
            get { return false; }
        }

        public virtual TViewableObjectID GetState_ViewableObjectID()
        {
            return TViewableObjectID.ePCBViewableNoObject;
        }

        /// <summary>
        /// The rectangle round the points set on the object and its owned objects; an empty
        /// rectangle at the origin when there are none.
        /// </summary>
        public CoordRect BoundingRectangle()
        {
            var points = Points().ToList();
            var rect = new CoordRect();
            if (points.Count > 0)
            {
                rect.Left = points.Min(p => p.X);
                rect.Right = points.Max(p => p.X);
                rect.Bottom = points.Min(p => p.Y);
                rect.Top = points.Max(p => p.Y);
            }
            return rect;
        }

        private IEnumerable<(int X, int Y)> Points()
        {
            for (int i = 0; i < coordinatePairs.GetLength(0); i++)
            {
                if (Has(coordinatePairs[i, 0]) && Has(coordinatePairs[i, 1]))
                {
                    int x = Get<int>(coordinatePairs[i, 0]);
                    int y = Get<int>(coordinatePairs[i, 1]);
                    int halfX = 0;
                    int halfY = 0;
                    if (i == 0)
                    {
                        halfX = Math.Max(Get<int>("Size"), Get<int>("TopXSize")) / 2;
                        halfY = Math.Max(Get<int>("Size"), Get<int>("TopYSize")) / 2;
                    }
                    else if (i == 3)
                    {
                        halfX = halfY = Get<int>("Radius");
                    }
                    yield return (x - halfX, y - halfY);
                    yield return (x + halfX, y + halfY);
                }
            }
            foreach (var list in segmentLists)
            {
                foreach (var segment in (Get<PolySegment[]>(list) ?? new PolySegment[0]).Where(s => s != null))
                {
                    yield return (segment.Vx, segment.Vy);
                }
            }
            var polygon = Get<PcbGeometricPolygonObject>("GeometricPolygon");
            if (polygon != null)
            {
                foreach (var point in polygon.Contours.SelectMany(c => c.Contour.Points))
                {
                    yield return point;
                }
            }
            foreach (var child in Children.OfType<PcbObject>())
            {
                foreach (var point in child.Points())
                {
                    yield return point;
                }
            }
        }

        public TObjectId GetState_ObjectID()
        {
            return ObjectId;
        }

        public string GetState_ObjectIDString()
        {
            return ObjectId.ToString();
        }

        public IPCB_Net GetState_Net()
        {
            return Get<IPCB_Net>("Net");
        }

        public void SetState_Net(IPCB_Net net)
        {
            Set("Net", net);
        }

        public void SetState_InNet(bool value)
        {
            Set("InNet", value);
        }

        public TV6_Layer GetState_Layer()
        {
            return (TV6_Layer)Internal_GetState_V7Layer().GetID();
        }

        public void SetState_Layer(TV6_Layer layer)
        {
            Set("Layer", new V7_Layer(layer));
        }

        public IV7_Layer Internal_GetState_V7Layer()
        {
            return Get<V7_Layer>("Layer") ?? new V7_Layer(TV6_Layer.eNoLayer);
        }

        public void SetState_V7Layer(IV7_Layer layer)
        {
            Set("Layer", new V7_Layer(layer));
        }

        public bool GetState_InComponent()
        {
            return Owner is PcbComponentObject;
        }

        public IPCB_Component GetState_Component()
        {
            return Owner as PcbComponentObject;
        }

        /// <summary>
        /// Whether the object lies on one of the layers; a multi-layer object lies on every signal
        /// layer too.
        /// </summary>
        public bool IsOnLayer(HashSet<uint> layerIds)
        {
            var layer = (V7_Layer)Internal_GetState_V7Layer();
            return layerIds.Contains(layer.ID)
                || (layer.ID == (uint)TV6_Layer.eMultiLayer && layerIds.Any(id => new V7_Layer((TV6_Layer)id).IsSignalLayer()));
        }

        public virtual void MoveByXY(int dx, int dy)
        {
            Place((x, y) => (x + dx, y + dy), null, false);
        }

        public void RotateAroundXY(int x, int y, double angle)
        {
            double radians = angle * Math.PI / 180;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            Place(
                (px, py) => ((int)Math.Round(x + (px - x) * cos - (py - y) * sin), (int)Math.Round(y + (px - x) * sin + (py - y) * cos)),
                a => a + angle,
                false);
        }

        /// <summary>
        /// Mirrors the object in X about x and moves it to the other side of the board (top and
        /// bottom layers swap).
        /// </summary>
        public void FlipXY(int x, TMirrorOperation operation)
        {
            Place((px, py) => (2 * x - px, py), null, true);
        }

        public IPCB_Primitive Replicate()
        {
            return (IPCB_Primitive)Copy();
        }

        private void Place(Func<int, int, (int X, int Y)> map, Func<double, double> turn, bool mirror)
        {
            for (int i = 0; i < coordinatePairs.GetLength(0); i++)
            {
                if (Has(coordinatePairs[i, 0]) && Has(coordinatePairs[i, 1]))
                {
                    var point = map(Get<int>(coordinatePairs[i, 0]), Get<int>(coordinatePairs[i, 1]));
                    Set(coordinatePairs[i, 0], point.X);
                    Set(coordinatePairs[i, 1], point.Y);
                }
            }
            if (turn != null && HasRotation)
            {
                Set("Rotation", Normalize(turn(Get<double>("Rotation"))));
            }
            if (Has("StartAngle") || Has("EndAngle"))
            {
                var angles = PlaceArc(Get<double>("StartAngle"), Get<double>("EndAngle"), turn, mirror);
                Set("StartAngle", angles.Item1);
                Set("EndAngle", angles.Item2);
            }
            foreach (var list in segmentLists.Where(Has))
            {
                Set(list, Get<PolySegment[]>(list).Select(s => s == null ? null : PlaceSegment(s, map, turn, mirror)).ToArray());
            }
            if (Has("GeometricPolygon"))
            {
                Set("GeometricPolygon", Get<PcbGeometricPolygonObject>("GeometricPolygon").Map(map));
            }
            if (mirror && Has("Layer"))
            {
                Set("Layer", Get<V7_Layer>("Layer").FlippedSide());
            }
            foreach (var child in Children.OfType<PcbObject>())
            {
                child.Place(map, turn, mirror);
            }
        }

        private static PolySegment PlaceSegment(PolySegment segment, Func<int, int, (int X, int Y)> map, Func<double, double> turn, bool mirror)
        {
            var vertex = map(segment.Vx, segment.Vy);
            var centre = map(segment.Cx, segment.Cy);
            var angles = PlaceArc(segment.Angle1, segment.Angle2, turn, mirror);
            return new PolySegment
            {
                Kind = segment.Kind, Vx = vertex.X, Vy = vertex.Y, Cx = centre.X, Cy = centre.Y,
                Radius = segment.Radius, Angle1 = angles.Item1, Angle2 = angles.Item2
            };
        }

        private static Tuple<double, double> PlaceArc(double start, double end, Func<double, double> turn, bool mirror)
        {
            if (mirror)
            {
                return Tuple.Create(Normalize(180 - end), Normalize(180 - start));
            }
            return turn == null ? Tuple.Create(start, end) : Tuple.Create(Normalize(turn(start)), Normalize(turn(end)));
        }

        private static double Normalize(double angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        protected void SetPointCount(string list, int count)
        {
            var segments = (Get<PolySegment[]>(list) ?? new PolySegment[0]).ToArray();
            Array.Resize(ref segments, count);
            Set(list, segments);
        }

        protected void SetSegment(string list, int index, IPolySegment segment)
        {
            var segments = (Get<PolySegment[]>(list) ?? new PolySegment[0]).ToArray();
            if (index >= segments.Length)
            {
                Array.Resize(ref segments, index + 1);
            }
            segments[index] = new PolySegment
            {
                Kind = segment.Kind, Vx = segment.Vx, Vy = segment.Vy, Cx = segment.Cx, Cy = segment.Cy,
                Radius = segment.Radius, Angle1 = segment.Angle1, Angle2 = segment.Angle2
            };
            Set(list, segments);
        }

        protected static string PerLayer(string name, IV7_Layer layer)
        {
            return name + "[" + new V7_Layer(layer) + "]";
        }
    }

    /// <summary>
    /// A group of objects (component, library footprint). Iterating it walks its own objects.
    /// </summary>
    internal abstract class PcbGroupObject : PcbObject, IPCB_Group
    {
        protected PcbGroupObject(TObjectId objectId, string kind) : base(objectId, kind)
        {
        }

        public void AddPCBObject(IPCB_Primitive primitive)
        {
            Add((StateRecord)primitive);
        }

        public IPCB_GroupIterator GroupIterator_Create()
        {
            return new PcbIteratorObject(this, false);
        }

        public void GroupIterator_Destroy(ref IPCB_GroupIterator iterator)
        {
            iterator = null;
        }
    }

    /// <summary>
    /// A board: its objects, its sheet, its outline (once created) and its drill layer pairs, of
    /// which a new board has one, top to bottom layer.
    /// </summary>
    internal class PcbBoardObject : PcbObject, IPCB_Board
    {
        private readonly PcbSheetObject sheet = new PcbSheetObject();
        private readonly List<PcbDrillLayerPairObject> layerPairs = new List<PcbDrillLayerPairObject>();
        private PcbBoardOutlineObject outline;

        public PcbBoardObject() : base(TObjectId.Board, "Board")
        {
            layerPairs.Add(new PcbDrillLayerPairObject(new V7_Layer(TV6_Layer.eTopLayer), new V7_Layer(TV6_Layer.eBottomLayer)));
        }

        public void AddPCBObject(IPCB_Primitive primitive)
        {
            Add((StateRecord)primitive);
        }

        public void RemovePCBObject(IPCB_Primitive primitive)
        {
            var record = (StateRecord)primitive;
            if (record.Owner != null)
            {
                record.Owner.Remove(record);
            }
        }

        public void AddLayerPair(IV7_Layer lowLayer, IV7_Layer highLayer)
        {
            if (GetState_LayerPairByPair((TV6_Layer)lowLayer.GetID(), (TV6_Layer)highLayer.GetID()) == null)
            {
                layerPairs.Add(new PcbDrillLayerPairObject(new V7_Layer(lowLayer), new V7_Layer(highLayer)));
            }
        }

        /// <summary>
        /// The pair with these low and high layers, or null.
        /// </summary>
        public IPCB_DrillLayerPair GetState_LayerPairByPair(TV6_Layer low, TV6_Layer high)
        {
            return layerPairs.FirstOrDefault(pair => pair.Low.ID == (uint)low && pair.High.ID == (uint)high);
        }

        public IPCB_BoardOutline GetState_BoardOutline()
        {
            return outline;
        }

        public IPCB_BoardOutline CreateBoardOutline()
        {
            outline = new PcbBoardOutlineObject();
            return outline;
        }

        public IPCB_Sheet GetState_PCBSheet()
        {
            return sheet;
        }

        public void SetState_LayerEnabled(IV7_Layer layer, bool enabled)
        {
            Set(PerLayer("LayerEnabled", layer), enabled);
        }

        /// <summary>
        /// The name given to the layer on this board, else its display name.
        /// </summary>
        public string GetState_LayerName(IV7_Layer layer)
        {
            return Get<string>(PerLayer("LayerName", layer)) ?? new V7_Layer(layer).ToString();
        }

        public void SetState_LayerName(IV7_Layer layer, string name)
        {
            Set(PerLayer("LayerName", layer), name);
        }

        public void SetState_DisplayUnit(TDisplayUnit unit)
        {
            Set("DisplayUnit", unit);
        }

        // The stand-in keeps no undo history, pad caches or views: the following calls, which
        // bracket changes or refresh what is shown, have nothing to do.
        public void BeginModify()
        {
        }

        public void EndModify()
        {
        }

        public void GraphicallyInvalidate()
        {
        }

        public void RebuildPadCaches()
        {
        }

        public void UpdateBoardOutline()
        {
        }

        public void ViewManager_FullUpdate()
        {
        }

        public void ViewManager_GraphicallyInvalidatePrimitive(IPCB_Primitive primitive)
        {
        }

        public IPCB_BoardIterator BoardIterator_Create()
        {
            return new PcbIteratorObject(this, true);
        }

        public void BoardIterator_Destroy(ref IPCB_BoardIterator iterator)
        {
            iterator = null;
        }

        /// <summary>
        /// Moving the board moves its outline; the objects on it stay.
        /// </summary>
        public override void MoveByXY(int dx, int dy)
        {
            if (outline != null)
            {
                outline.MoveByXY(dx, dy);
            }
        }

        protected override void Write(System.IO.TextWriter writer, int depth)
        {
            WriteLine(writer, depth);
            WriteChild(sheet, writer, depth + 1);
            if (outline != null)
            {
                WriteChild(outline, writer, depth + 1);
            }
            foreach (var pair in layerPairs)
            {
                WriteChild(pair, writer, depth + 1);
            }
            WriteChildren(writer, depth + 1);
        }
    }

    internal class PcbSheetObject : StateRecord, IPCB_Sheet
    {
        public PcbSheetObject() : base("Sheet")
        {
        }

        public void SetState_SheetWidth(int value)
        {
            Set("SheetWidth", value);
        }

        public void SetState_SheetHeight(int value)
        {
            Set("SheetHeight", value);
        }

        public void SetState_LockSheet(bool value)
        {
            Set("LockSheet", value);
        }

        /// <summary>
        /// The stand-in has no view to place the sheet in.
        /// </summary>
        public void UpdateSheetPosition()
        {
        }
    }

    internal class PcbDrillLayerPairObject : StateRecord, IPCB_DrillLayerPair
    {
        public PcbDrillLayerPairObject(V7_Layer low, V7_Layer high) : base("DrillPair")
        {
            Low = low;
            High = high;
            Set("LowLayer", low);
            Set("HighLayer", high);
        }

        public V7_Layer Low { get; private set; }

        public V7_Layer High { get; private set; }

        public string GetState_Description()
        {
            return Low + " - " + High;
        }

        public void SetState_PlotDrillDrawing(bool value)
        {
            Set("PlotDrillDrawing", value);
        }

        public void SetState_PlotDrillGuide(bool value)
        {
            Set("PlotDrillGuide", value);
        }
    }

    internal class PcbBoardOutlineObject : PcbObject, IPCB_BoardOutline
    {
        public PcbBoardOutlineObject() : base(TObjectId.BoardOutline, "BoardOutline")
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

        /// <summary>
        /// The stand-in keeps no cached size: the bounding rectangle is computed on request.
        /// </summary>
        public void SetState_XSizeYSize()
        {
        }
    }

    /// <summary>
    /// A placed component. It is created with its designator and comment texts on the top overlay.
    /// </summary>
    internal class PcbComponentObject : PcbGroupObject, IPCB_Component
    {
        public PcbComponentObject() : base(TObjectId.Component, "Component")
        {
            Add(new PcbTextObject("Designator"));
            Add(new PcbTextObject("Comment"));
            foreach (PcbTextObject text in Children)
            {
                text.SetState_Layer(TV6_Layer.eTopOverlay);
            }
        }

        protected override bool HasRotation
        {
            get { return true; }
        }

        public override string DisplayName
        {
            get { return GetState_Name().GetState_Text() ?? Kind; }
        }

        public override TViewableObjectID GetState_ViewableObjectID()
        {
            return TViewableObjectID.ePCBViewableComponent;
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

        public IPCB_Text GetState_Name()
        {
            return Children.OfType<PcbTextObject>().First(text => text.Kind == "Designator");
        }

        public IPCB_Text GetState_Comment()
        {
            return Children.OfType<PcbTextObject>().First(text => text.Kind == "Comment");
        }

        public void SetState_Board(IPCB_Board board)
        {
            Set("Board", board);
        }

        public void SetState_NameOn(bool value)
        {
            Set("NameOn", value);
        }

        public void SetState_CommentOn(bool value)
        {
            Set("CommentOn", value);
        }

        public void SetState_NameAutoPos(TTextAutoposition value)
        {
            Set("NameAutoPosition", value);
        }

        public void SetState_FootprintDescription(string value)
        {
            Set("FootprintDescription", value);
        }

        public void SetState_Height(int value)
        {
            Set("Height", value);
        }

        public void SetState_Pattern(string value)
        {
            Set("Pattern", value);
        }

        public void SetState_SourceFootprintLibrary(string value)
        {
            Set("SourceFootprintLibrary", value);
        }

        public void SetState_SourceLibReference(string value)
        {
            Set("SourceLibReference", value);
        }

        /// <summary>
        /// The stand-in keeps no cached size: the bounding rectangle is computed on request.
        /// </summary>
        public void SetState_XSizeYSize()
        {
        }
    }

    /// <summary>
    /// A footprint of a PCB library: a group with no board object id, seen as a component.
    /// </summary>
    internal class PcbLibComponentObject : PcbGroupObject, IPCB_LibComponent
    {
        public PcbLibComponentObject(string pattern) : base(TObjectId.eNoObject, "Footprint")
        {
            SetState_Pattern(pattern);
        }

        public string Pattern
        {
            get { return Get<string>("Pattern"); }
        }

        public override string DisplayName
        {
            get { return Pattern; }
        }

        public override TViewableObjectID GetState_ViewableObjectID()
        {
            return TViewableObjectID.ePCBViewableComponent;
        }

        public void SetState_Pattern(string pattern)
        {
            Set("Pattern", pattern);
        }
    }

    /// <summary>
    /// A PCB library: its board and its footprints, one of them current. A new library holds one
    /// empty footprint.
    /// </summary>
    internal class PcbLibraryObject : StateRecord, IPCB_Library
    {
        private readonly PcbBoardObject board = new PcbBoardObject();
        private PcbLibComponentObject current;

        public PcbLibraryObject() : base("Library")
        {
            CreateNewComponent();
        }

        private IEnumerable<PcbLibComponentObject> Components
        {
            get { return Children.OfType<PcbLibComponentObject>(); }
        }

        /// <summary>
        /// The name itself when no footprint has it (ignoring case), else the name with the first
        /// free "_n" suffix.
        /// </summary>
        public string GetUniqueCompName(string name)
        {
            var unique = name;
            for (int n = 1; Components.Any(c => string.Equals(c.Pattern, unique, StringComparison.OrdinalIgnoreCase)); n++)
            {
                unique = name + "_" + n;
            }
            return unique;
        }

        /// <summary>
        /// The stand-in has no view to refresh.
        /// </summary>
        public void RefreshView()
        {
        }

        public IPCB_Board GetState_Board()
        {
            return board;
        }

        public IPCB_LibComponent GetState_CurrentComponent()
        {
            return current;
        }

        /// <summary>
        /// Adds a new, empty footprint named "PCBCOMPONENT_n" and makes it current.
        /// </summary>
        public IPCB_LibComponent CreateNewComponent()
        {
            int n = 1;
            while (Components.Any(c => c.Pattern == "PCBCOMPONENT_" + n))
            {
                n++;
            }
            current = new PcbLibComponentObject("PCBCOMPONENT_" + n);
            Add(current);
            return current;
        }

        /// <summary>
        /// Removes the footprint; the last footprint left becomes current.
        /// </summary>
        public void RemoveComponent(IPCB_LibComponent component)
        {
            Remove((StateRecord)component);
            current = Components.LastOrDefault();
        }

        protected override void Write(System.IO.TextWriter writer, int depth)
        {
            WriteLine(writer, depth);
            WriteChild(board, writer, depth + 1);
            WriteChildren(writer, depth + 1);
        }
    }
}
