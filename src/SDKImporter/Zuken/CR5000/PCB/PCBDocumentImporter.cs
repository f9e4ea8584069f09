using System;
using System.Collections.Generic;
using System.Linq;
using CRLib.PCB;
using PCB;
using SDKImporter.Common.Geometry;
using SDKImporter.LogReport;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// How a surface becomes host objects.
    /// </summary>
    internal enum TSurfaceImportType
    {
        IMPORT_AS_REGION
    }

    /// <summary>
    /// The part shared by the board and the footprint library importers: source coordinates and
    /// layers turned into host ones, and the source primitives turned into host objects that are
    /// added to the board or to their container.
    /// </summary>
    internal abstract class PCBDocumentImporter : DocumentImporter
    {
        private const double MMsPerInch = 25.4;

        /// <summary>
        /// Arcs of contours are drawn as chords of at most this many degrees.
        /// </summary>
        private const double ContourArcStep = 5;

        /// <summary>
        /// Text stroke width as a part of the height, when the source gives none.
        /// </summary>
        private const double TextStrokeRatio = 0.1;

        /// <summary>
        /// The offsets in host units; only the last one set applies.
        /// </summary>
        private readonly Stack<PrimitivesOffset> offsets = new Stack<PrimitivesOffset>();

        /// <summary>
        /// The pin whose primitives are being imported; its name is the name of their pads.
        /// </summary>
        private PCBPin currentPin;

        protected PCBDocumentImporter(Project project, PCBDocument document, ImporterOptions options)
            : base(project, document, options)
        {
        }

        protected new PCBDocument Document
        {
            get { return (PCBDocument)base.Document; }
        }

        /// <summary>
        /// The host board that the objects are added to.
        /// </summary>
        protected abstract IPCB_Board AltiumBoard { get; }

        /// <summary>
        /// The component being imported; footprint layers are placed through its layer map.
        /// </summary>
        protected PCBComponent CurrentComponent { get; set; }

        /// <summary>
        /// The teardrop regions made while importing; null when the importer does not collect them.
        /// </summary>
        protected List<IPCB_Region> Teardrops { get; set; }

        protected abstract bool ImportPrimitive(IPCB_Primitive pcbContainer, PCBPrimitive primitive, ILogSection logSection);

        protected abstract bool IsPadstackIsVia(PCBPadstack padstack);

        #region Layers
        /// <summary>
        /// The target of the source layer in the project's board or footprint layer map. False, with
        /// a null layer, when the layer has no record or its target is "not imported".
        /// </summary>
        protected virtual bool AltiumLayerByZukenLayer(PCBLayer zukenLayer, out IV7_Layer altiumLayer)
        {
            altiumLayer = null;
            if (zukenLayer == null)
            {
                return false;
            }

            LayerMappingDataSource layerMap = Document is PCBBoard ? Project.BoardLayerMap : Project.FootprintLayerMap;
            LayerMappingRecord record = layerMap.FindByName(zukenLayer.FullName);
            if (record == null || !record.IsMapped)
            {
                return false;
            }

            V7_Layer layer = record.AltiumLayer;
            if (layer.ID == 0)
            {
                return false;
            }

            altiumLayer = layer;
            return true;
        }

        /// <summary>
        /// Turns on the mid and mechanical layers that the document's layers are mapped to, and names
        /// each mechanical layer after its source layer.
        /// </summary>
        protected void SetupLayers()
        {
            foreach (PCBLayer layer in LayerUtilites.GetUsedLayersFromDocument(Document))
            {
                IV7_Layer altiumLayer;
                if (!AltiumLayerByZukenLayer(layer, out altiumLayer))
                {
                    continue;
                }

                V7_Layer layerV7 = new V7_Layer(altiumLayer);
                if (layerV7.IsMidLayer() || layerV7.IsMechanicalLayer())
                {
                    AltiumBoard.SetState_LayerEnabled(layerV7, true);
                }
                if (layerV7.IsMechanicalLayer())
                {
                    AltiumBoard.SetState_LayerName(layerV7, layer.Name);
                }
            }
        }

        /// <summary>
        /// Metric display for documents in millimetres or micrometres, imperial for the others.
        /// </summary>
        protected void SetBoardDisplayUnits()
        {
            bool metric = Document.Unit == CRUnit.MM || Document.Unit == CRUnit.UM;
            AltiumBoard.SetState_DisplayUnit(metric ? TDisplayUnit.eMetric : TDisplayUnit.eImperial);
        }

        protected string GetLayerName(V7_Layer layer)
        {
            return AltiumBoard.GetState_LayerName(layer);
        }

        protected void SetLayer(IPCB_Primitive primitive, IV7_Layer layer)
        {
            primitive.SetState_V7Layer(layer);
        }

        protected void SetLayer(IPCB_Primitive primitive, TV6_Layer layer)
        {
            SetLayer(primitive, new V7_Layer(layer));
        }
        #endregion

        #region Coordinates
        /// <summary>
        /// A length in the given source unit in host units. For example, 1 MIL is 0.0254 mm.
        /// </summary>
        protected int ZukenCoordToAltiumCoord(double value, CRUnit unit)
        {
            switch (unit)
            {
                case CRUnit.MM:
                    return EDP.Utils.MMsToCoord(value);
                case CRUnit.UM:
                    return EDP.Utils.MMsToCoord(value / 1000);
                case CRUnit.INCH:
                    return EDP.Utils.MMsToCoord(value * MMsPerInch);
                case CRUnit.MIL:
                    return EDP.Utils.MMsToCoord(value * MMsPerInch / 1000);
                default:
                    throw new ZukenException(string.Format("Unknown unit: {0}.", unit));
            }
        }

        /// <summary>
        /// A length in the document's unit in host units, without offset.
        /// </summary>
        protected int AltiumCoord(double value)
        {
            return ZukenCoordToAltiumCoord(value, Document.Unit);
        }

        protected int AltiumCoordX(double x)
        {
            if (offsets.Count == 0)
            {
                return AltiumCoord(x);
            }
            return (Mirrored ? -AltiumCoord(x) : AltiumCoord(x)) + offsets.Peek().X;
        }

        protected int AltiumCoordY(double y)
        {
            return AltiumCoord(y) + (offsets.Count > 0 ? offsets.Peek().Y : 0);
        }

        /// <summary>
        /// The offset (host units) that AltiumCoordX and AltiumCoordY add from now on, until it is
        /// revoked. It replaces the offset set before, which applies again once this one is revoked.
        /// An offset set while a component of the "B" side is imported is the origin of the
        /// component's own primitives, which are mirrored in X: the host flips the component before
        /// they are added, so it does not flip them.
        /// </summary>
        protected void SetAltiumPrimitivesOffset(int offsetX, int offsetY)
        {
            bool mirrored = CurrentComponent != null && string.Equals(CurrentComponent.PlacementSide, "B", StringComparison.OrdinalIgnoreCase);
            offsets.Push(new PrimitivesOffset { X = offsetX, Y = offsetY, Mirrored = mirrored });
        }

        protected void RevokeLastAltiumPrimitivesOffset()
        {
            offsets.Pop();
        }

        private bool Mirrored
        {
            get { return offsets.Count > 0 && offsets.Peek().Mirrored; }
        }

        /// <summary>
        /// The host angle of a source rotation: mirroring turns the other way.
        /// </summary>
        private double AltiumRotation(double angle)
        {
            return Mirrored ? NormalizedAngle(-angle) : angle;
        }

        /// <summary>
        /// The host angles of a counter-clockwise sweep; mirrored, the sweep runs from the mirror of
        /// its end to the mirror of its start, for example 0..90 becomes 90..180.
        /// </summary>
        private void AltiumArcAngles(double startAngle, double endAngle, out double altiumStartAngle, out double altiumEndAngle)
        {
            altiumStartAngle = Mirrored ? NormalizedAngle(180 - endAngle) : startAngle;
            altiumEndAngle = Mirrored ? NormalizedAngle(180 - startAngle) : endAngle;
        }

        private static double NormalizedAngle(double angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        private class PrimitivesOffset
        {
            public int X { get; set; }
            public int Y { get; set; }
            public bool Mirrored { get; set; }
        }
        #endregion

        #region Host objects
        protected IPCB_Primitive CreatePCBObject(TObjectId objectId)
        {
            return GlobalVars.PCBServer.PCBObjectFactory(objectId, TDimensionKind.eNoDimension, TObjectCreationMode.eCreate_Default);
        }

        /// <summary>
        /// Adds the object to the board, or to the component that is the container.
        /// </summary>
        protected virtual void AddPrimitiveToContainer(IPCB_Primitive altiumContainer, IPCB_Primitive altiumPrimitive, PCBPrimitive zukenPrimitive)
        {
            TObjectId containerId = altiumContainer.GetState_ObjectID();
            if (containerId == TObjectId.Board)
            {
                ((IPCB_Board)altiumContainer).AddPCBObject(altiumPrimitive);
                return;
            }
            if (containerId == TObjectId.Component)
            {
                ((IPCB_Group)altiumContainer).AddPCBObject(altiumPrimitive);
                return;
            }

            throw new ZukenException("Unknown container type: " + altiumContainer.GetState_ObjectIDString());
        }

        private void AddPrimitivesToContainer(IPCB_Primitive altiumContainer, IEnumerable<IPCB_Primitive> altiumPrimitives, PCBPrimitive zukenPrimitive)
        {
            foreach (IPCB_Primitive altiumPrimitive in altiumPrimitives)
            {
                AddPrimitiveToContainer(altiumContainer, altiumPrimitive, zukenPrimitive);
            }
        }
        #endregion

        #region Primitives
        /// <summary>
        /// True when every primitive was imported. The dimensions of the current component are left
        /// out: they are imported onto the board after the component.
        /// </summary>
        protected bool ImportPrimitives(IPCB_Primitive container, IEnumerable<PCBPrimitive> primitives, ILogSection logSection)
        {
            bool imported = true;
            List<PCBPrimitive> primitiveList = primitives.ToList();
            for (int i = 0; i < primitiveList.Count; i++)
            {
                PCBPrimitive primitive = primitiveList[i];
                if (primitive is PCBAbstractDimension && CurrentComponent != null && CurrentComponent.Primitives.Contains(primitive))
                {
                    continue;
                }

                imported &= ImportPrimitive(container, primitive, logSection);
                if (container == AltiumBoard)
                {
                    DoProgress(i + 1, primitiveList.Count);
                }
            }
            return imported;
        }

        /// <summary>
        /// Imports primitives given relative to a point: the offset is the point in host units.
        /// </summary>
        protected bool ImportPrimitives(IPCB_Primitive container, IEnumerable<PCBPrimitive> primitives, int offsetX, int offsetY, ILogSection logSection)
        {
            SetAltiumPrimitivesOffset(offsetX, offsetY);
            try
            {
                return ImportPrimitives(container, primitives, logSection);
            }
            finally
            {
                RevokeLastAltiumPrimitivesOffset();
            }
        }

        protected bool ImportLine(IPCB_Primitive pcbContainer, PCBLine line)
        {
            IV7_Layer altiumLayer;
            if (line.Line == null || !AltiumLayerByZukenLayer(line.Layer, out altiumLayer))
            {
                return false;
            }

            List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
            CreateLinePCBPrimitives(line.Line, altiumLayer, primitives);
            AddPrimitivesToContainer(pcbContainer, primitives, line);
            return primitives.Any();
        }

        protected bool ImportText(IPCB_Primitive pcbContainer, PCBText text)
        {
            IV7_Layer altiumLayer;
            if (text.Text == null || !AltiumLayerByZukenLayer(text.Layer, out altiumLayer))
            {
                return false;
            }

            List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
            if (!CreateGeometryPCBPrimitives(text.Text, altiumLayer, primitives))
            {
                return false;
            }
            AddPrimitivesToContainer(pcbContainer, primitives, text);
            return true;
        }

        /// <summary>
        /// A surface on a non-conductive layer may first need a room (boards only).
        /// </summary>
        protected bool ImportSurface(IPCB_Primitive pcbContainer, PCBSurface surface)
        {
            if (surface.Surface == null)
            {
                return false;
            }
            if (surface.Layer is PCBNonConductiveLayer && !CreatePolygonRoom(pcbContainer, surface))
            {
                return false;
            }

            IV7_Layer altiumLayer;
            if (!AltiumLayerByZukenLayer(surface.Layer, out altiumLayer))
            {
                return false;
            }

            List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
            CreateSurfacePCBPrimitives(surface.Surface, altiumLayer, primitives);
            AddPrimitivesToContainer(pcbContainer, primitives, surface);
            return true;
        }

        protected bool ImportArea(IPCB_Primitive pcbContainer, PCBArea area)
        {
            if (area.Geometry == null)
            {
                return false;
            }
            if (area.Layer is PCBNonConductiveLayer && !CreatePolygonRoom(pcbContainer, area))
            {
                return false;
            }

            IV7_Layer altiumLayer;
            if (!AltiumLayerByZukenLayer(area.Layer, out altiumLayer))
            {
                return false;
            }

            List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
            if (!CreateGeometryPCBPrimitives(area.Geometry, altiumLayer, primitives))
            {
                return false;
            }
            AddPrimitivesToContainer(pcbContainer, primitives, area);
            return true;
        }

        /// <summary>
        /// The pads, padstacks and drawings of the pin go into the pin's container; the pads are
        /// named after the pin.
        /// </summary>
        protected bool ImportPin(IPCB_Primitive pcbContainer, PCBPin pin, ILogSection logSection)
        {
            PCBPin previousPin = currentPin;
            currentPin = pin;
            try
            {
                return ImportPrimitives(pcbContainer, pin.Primitives, logSection);
            }
            finally
            {
                currentPin = previousPin;
            }
        }

        /// <summary>
        /// A pad on a signal layer becomes a host pad; on any other layer its shapes are drawn.
        /// </summary>
        protected bool ImportPad(IPCB_Primitive pcbContainer, PCBPad pad, ILogSection logSection)
        {
            IV7_Layer altiumLayer;
            if (pad.Pt == null || pad.FootprintPad == null || !AltiumLayerByZukenLayer(pad.Layer, out altiumLayer))
            {
                return false;
            }

            List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
            if (new V7_Layer(altiumLayer).IsSignalLayer())
            {
                IPCB_Pad pcbPad = CreateSinglePad(PadName(null), pad.FootprintPad, pad.Pt, pad.Angle ?? 0, altiumLayer, logSection);
                if (pcbPad != null)
                {
                    primitives.Add(pcbPad);
                }
            }
            else
            {
                CreatePadShapePrimitives(pad.FootprintPad, pad.Pt, pad.Angle ?? 0, altiumLayer, primitives);
            }

            AddPrimitivesToContainer(pcbContainer, primitives, pad);
            return primitives.Any();
        }

        /// <summary>
        /// A padstack of no pin becomes a via when the importer takes it for one; any other becomes
        /// a pad. The pads of the padstack on mapped layers that are not signal layers (resist,
        /// metal mask, ...) are drawn as shapes.
        /// </summary>
        protected bool ImportPadstack(IPCB_Primitive pcbContainer, PCBPadstack padstack, ILogSection logSection)
        {
            IPCB_Primitive primitive;
            if (padstack.Pin == null && IsPadstackIsVia(padstack))
            {
                primitive = CreatePadstackPCBPrimitiveAsVia(padstack, logSection);
            }
            else
            {
                primitive = CreatePadstackPCBPrimitive(pcbContainer, padstack, logSection);
            }

            if (primitive == null)
            {
                return false;
            }
            AddPrimitiveToContainer(pcbContainer, primitive, padstack);

            List<IPCB_Primitive> shapes = new List<IPCB_Primitive>();
            foreach (FootprintPadstackPadConnectStatus status in padstack.FootprintPadstack.PadSet.Where(IsPadPresent))
            {
                IV7_Layer altiumLayer;
                if (AltiumLayerByZukenLayer(status.Layer, out altiumLayer) && !new V7_Layer(altiumLayer).IsSignalLayer())
                {
                    CreatePadShapePrimitives(status.Pad, padstack.Pt, padstack.Angle ?? 0, altiumLayer, shapes);
                }
            }
            AddPrimitivesToContainer(pcbContainer, shapes, padstack);
            return true;
        }

        /// <summary>
        /// A dimension between its two arrow points: linear, or angular about the point where its
        /// two assist lines meet. The dimension of a component is given relative to the component, and is placed on the
        /// board with it.
        /// </summary>
        protected bool ImportDimension(IPCB_Primitive pcbContainer, PCBAbstractDimension dimension, PCBComponent component)
        {
            Dimension geometry = dimension.Geometry;
            if (geometry == null || geometry.BeginPoint == null || geometry.EndPoint == null
                || geometry.BeginPoint.ArrowPoint == null || geometry.EndPoint.ArrowPoint == null
                || geometry.BeginPoint.AssistPoint == null || geometry.EndPoint.AssistPoint == null)
            {
                return false;
            }

            IV7_Layer altiumLayer;
            if (!AltiumLayerByZukenLayer(dimension.Layer, out altiumLayer))
            {
                return false;
            }

            AngleDimension angleDimension = geometry as AngleDimension;
            Pt basePoint = angleDimension != null ? angleDimension.GetBasePoint() : null;
            if (angleDimension != null && basePoint == null)
            {
                return false;
            }

            IPCB_Dimension pcbDimension = (IPCB_Dimension)GlobalVars.PCBServer.PCBObjectFactory(TObjectId.Dimension,
                angleDimension != null ? TDimensionKind.eAngularDimension : TDimensionKind.eLinearDimension,
                TObjectCreationMode.eCreate_Default);

            int[] beginArrow = PlacePoint(geometry.BeginPoint.ArrowPoint, component);
            int[] endArrow = PlacePoint(geometry.EndPoint.ArrowPoint, component);
            pcbDimension.SetState_X1Location(beginArrow[0]);
            pcbDimension.SetState_Y1Location(beginArrow[1]);
            pcbDimension.SetState_X2Location(endArrow[0]);
            pcbDimension.SetState_Y2Location(endArrow[1]);
            if (angleDimension != null)
            {
                int[] center = PlacePoint(basePoint, component);
                pcbDimension.SetState_XCenter(center[0]);
                pcbDimension.SetState_YCenter(center[1]);
            }

            if (geometry.Text != null)
            {
                pcbDimension.SetState_TextPrecision(geometry.Text.GetPrecision());
                if (geometry.Text.Str != null && geometry.Text.Str.Height.HasValue)
                {
                    pcbDimension.SetState_TextHeight(AltiumCoord(geometry.Text.Str.Height.Value));
                }
            }

            SetLayer(pcbDimension, altiumLayer);
            AddPrimitiveToContainer(pcbContainer, pcbDimension, dimension);
            return true;
        }

        /// <summary>
        /// The point in host units; a point of a component is mirrored for the "B" side, turned by
        /// the component angle and moved to the component position first.
        /// </summary>
        private int[] PlacePoint(Pt pt, PCBComponent component)
        {
            double x = pt.X;
            double y = pt.Y;
            if (component != null && component.Pt != null)
            {
                if (string.Equals(component.PlacementSide, "B", StringComparison.OrdinalIgnoreCase))
                {
                    x = -x;
                }
                Rotate(component.Angle ?? 0, ref x, ref y);
                x += component.Pt.X;
                y += component.Pt.Y;
            }
            return new[] { AltiumCoordX(x), AltiumCoordY(y) };
        }

        /// <summary>
        /// Rooms that confine objects exist only on boards; by default an area of a non-conductive
        /// layer needs none.
        /// </summary>
        protected virtual bool CreatePolygonRoom(IPCB_Primitive pcbContainer, PCBPrimitive primitive)
        {
            return true;
        }
        #endregion

        #region Geometry
        /// <summary>
        /// Lines become tracks and arcs, surfaces regions, texts texts. False for a text without a
        /// position and for the other kinds of geometry.
        /// </summary>
        protected bool CreateGeometryPCBPrimitives(CRLib.PCB.Geometry geometry, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives)
        {
            Surface surface = geometry as Surface;
            if (surface != null)
            {
                CreateSurfacePCBPrimitives(surface, altiumLayer, primitives);
                return true;
            }

            CRLib.PCB.Line line = geometry as CRLib.PCB.Line;
            if (line != null)
            {
                CreateLinePCBPrimitives(line, altiumLayer, primitives);
                return true;
            }

            CRLib.PCB.Text text = geometry as CRLib.PCB.Text;
            if (text != null && text.Pt != null)
            {
                IPCB_Text pcbText = (IPCB_Text)CreatePCBObject(TObjectId.Text);
                SetText(text, pcbText);
                SetLayer(pcbText, altiumLayer);
                primitives.Add(pcbText);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rounded corners and dashes are drawn out first; the teardrops of the line's points become
        /// regions.
        /// </summary>
        private void CreateLinePCBPrimitives(CRLib.PCB.Line line, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives)
        {
            VertexList vertices = new VertexList();
            LineUtils.PrepareVerticesForDrawing(line, vertices);
            CreatePathPCBPrimitives(vertices, altiumLayer, primitives, false, 0);
            CreateTeardropPCBPrimitives(line.Vertices, altiumLayer, primitives);
        }

        /// <summary>
        /// The surface becomes a region whose holes are the open shapes. An outline width is drawn
        /// as tracks along the outline.
        /// </summary>
        protected virtual void CreateSurfacePCBPrimitives(Surface surface, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives,
            TSurfaceImportType importType = TSurfaceImportType.IMPORT_AS_REGION)
        {
            VertexList outline = new VertexList();
            LineUtils.PrepareVerticesForDrawing(surface.Shape, outline);
            IPCB_Contour contour = CreatePCBContourFromVertices(outline);
            if (contour == null)
            {
                return;
            }

            IPCB_GeometricPolygon polygon = GlobalVars.PCBServer.PCBGeometricPolygonFactory();
            polygon.AddContourIsHole(contour, false);
            foreach (OpenShape openShape in surface.OpenShapes)
            {
                VertexList holeVertices = new VertexList();
                LineUtils.PrepareVerticesForDrawing(openShape, holeVertices);
                IPCB_Contour hole = CreatePCBContourFromVertices(holeVertices);
                if (hole != null)
                {
                    polygon.AddContourIsHole(hole, true);
                }
            }

            IPCB_Region region = (IPCB_Region)CreatePCBObject(TObjectId.Region);
            region.SetGeometricPolygon(polygon);
            SetLayer(region, altiumLayer);
            primitives.Add(region);

            if (surface.Shape.OutlineWidth.HasValue && surface.Shape.OutlineWidth.Value > 0)
            {
                CreatePathPCBPrimitives(outline, altiumLayer, primitives, true, surface.Shape.OutlineWidth.Value);
            }
        }

        /// <summary>
        /// Tracks and arcs along the closed outline given by the vertices.
        /// </summary>
        protected void CreateContourPCBPrimitives(VertexList vertices, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives)
        {
            CreatePathPCBPrimitives(vertices, altiumLayer, primitives, true, 0);
        }

        /// <summary>
        /// A track between each two points and an arc for each arc. The width of a point applies
        /// from that point on; before any point gives one, the default width applies. A null entry
        /// lifts the pen (a gap of a dashed line).
        /// </summary>
        private void CreatePathPCBPrimitives(VertexList vertices, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives, bool closed, double width)
        {
            Pt first = null;
            Pt previous = null;
            foreach (Vertex vertex in vertices)
            {
                if (vertex == null)
                {
                    previous = null;
                    continue;
                }

                Pt pt = vertex as Pt;
                if (pt != null)
                {
                    if (previous != null && !previous.ShapeEquals(pt))
                    {
                        primitives.Add(CreateTrack(previous, pt, width, altiumLayer));
                    }
                    width = pt.Width ?? width;
                    first = first ?? pt;
                    previous = pt;
                    continue;
                }

                CRLib.PCB.Arc arc = vertex as CRLib.PCB.Arc;
                if (arc != null)
                {
                    if (previous != null && !previous.ShapeEquals(arc.Begin))
                    {
                        primitives.Add(CreateTrack(previous, arc.Begin, width, altiumLayer));
                    }
                    width = arc.Begin.Width ?? width;
                    primitives.Add(CreateArc(arc, width, altiumLayer));
                    width = arc.End.Width ?? width;
                    first = first ?? arc.Begin;
                    previous = arc.End;
                }
            }

            if (closed && first != null && previous != null && !previous.ShapeEquals(first))
            {
                primitives.Add(CreateTrack(previous, first, width, altiumLayer));
            }
        }

        private IPCB_Track CreateTrack(Pt begin, Pt end, double width, IV7_Layer altiumLayer)
        {
            IPCB_Track track = (IPCB_Track)CreatePCBObject(TObjectId.Track);
            track.SetState_X1(AltiumCoordX(begin.X));
            track.SetState_Y1(AltiumCoordY(begin.Y));
            track.SetState_X2(AltiumCoordX(end.X));
            track.SetState_Y2(AltiumCoordY(end.Y));
            track.SetState_Width(AltiumCoord(width));
            SetLayer(track, altiumLayer);
            return track;
        }

        /// <summary>
        /// The host arc runs counter-clockwise from its start angle to its end angle; an arc whose
        /// ends meet is a full circle.
        /// </summary>
        private IPCB_Arc CreateArc(CRLib.PCB.Arc arc, double width, IV7_Layer altiumLayer)
        {
            ArcCalculator calculator = new ArcCalculator(arc);
            IPCB_Arc pcbArc = (IPCB_Arc)CreatePCBObject(TObjectId.Arc);
            pcbArc.SetState_XCenter(AltiumCoordX(calculator.Center.X));
            pcbArc.SetState_YCenter(AltiumCoordY(calculator.Center.Y));
            pcbArc.SetState_Radius(AltiumCoord(calculator.Radius));
            if (arc.Begin.ShapeEquals(arc.End))
            {
                pcbArc.SetState_StartAngle(0);
                pcbArc.SetState_EndAngle(360);
            }
            else
            {
                double startAngle, endAngle;
                AltiumArcAngles(calculator.AngleBegin, calculator.AngleEnd, out startAngle, out endAngle);
                pcbArc.SetState_StartAngle(startAngle);
                pcbArc.SetState_EndAngle(endAngle);
            }
            pcbArc.SetState_LineWidth(AltiumCoord(width));
            SetLayer(pcbArc, altiumLayer);
            return pcbArc;
        }

        /// <summary>
        /// A point with a fillet gets a teardrop along the segment that leaves it (BEGIN), the one
        /// that reaches it (END) or both: a region from the fillet width at the point narrowing to
        /// the width of the line over the fillet length. Its sides are straight for either kind of
        /// fillet.
        /// </summary>
        private void CreateTeardropPCBPrimitives(VertexList vertices, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives)
        {
            double lineWidth = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                Pt pt = vertices[i] as Pt;
                if (pt == null)
                {
                    continue;
                }
                lineWidth = pt.Width ?? lineWidth;

                Fillet fillet = pt.Fillet;
                double? filletWidth = fillet != null ? (fillet.Width ?? fillet.FilletWidth) : null;
                if (fillet == null || !fillet.Length.HasValue || fillet.Length.Value <= 0 || !filletWidth.HasValue)
                {
                    continue;
                }

                List<Pt> neighbours = new List<Pt>();
                Pt next = vertices.GetPoint(i + 1, 1);
                Pt previous = vertices.GetPoint(i - 1, -1);
                if (fillet.Dir != FilletDir.END && next != null)
                {
                    neighbours.Add(next);
                }
                if (fillet.Dir != FilletDir.BEGIN && previous != null)
                {
                    neighbours.Add(previous);
                }

                foreach (Pt neighbour in neighbours.Where(item => !item.ShapeEquals(pt)))
                {
                    double length = Math.Min(fillet.Length.Value, GeometryUtils.GetDistanceBetweenPoints(pt, neighbour));
                    Pt narrowEnd = GeometryUtils.GetPointOnSegment(pt, neighbour, length);
                    Pt wideRight, wideLeft, narrowRight, narrowLeft;
                    GeometryUtils.GetPerpendicularInPoint(neighbour, pt, filletWidth.Value, out wideRight, out wideLeft);
                    GeometryUtils.GetPerpendicularInPoint(pt, narrowEnd, lineWidth, out narrowRight, out narrowLeft);

                    IPCB_Contour contour = CreatePCBContourFromVertices(new VertexList { wideRight, wideLeft, narrowRight, narrowLeft });
                    if (contour == null)
                    {
                        continue;
                    }
                    IPCB_GeometricPolygon polygon = GlobalVars.PCBServer.PCBGeometricPolygonFactory();
                    polygon.AddContourIsHole(contour, false);
                    IPCB_Region teardrop = (IPCB_Region)CreatePCBObject(TObjectId.Region);
                    teardrop.SetGeometricPolygon(polygon);
                    SetLayer(teardrop, altiumLayer);
                    primitives.Add(teardrop);
                    if (Teardrops != null)
                    {
                        Teardrops.Add(teardrop);
                    }
                }
            }
        }

        /// <summary>
        /// The outline as host segments: one per point, and one per arc that starts at the arc's
        /// begin point.
        /// </summary>
        protected void GetPolySegments(VertexList vertices, List<IPolySegment> polySegments)
        {
            foreach (Vertex vertex in vertices.Where(item => item != null))
            {
                PolySegment segment = new PolySegment();
                CRLib.PCB.Arc arc = vertex as CRLib.PCB.Arc;
                if (arc != null)
                {
                    ArcCalculator calculator = new ArcCalculator(arc);
                    segment.Kind = TPolySegmentType.ePolySegmentArc;
                    segment.Vx = AltiumCoordX(arc.Begin.X);
                    segment.Vy = AltiumCoordY(arc.Begin.Y);
                    segment.Cx = AltiumCoordX(calculator.Center.X);
                    segment.Cy = AltiumCoordY(calculator.Center.Y);
                    segment.Radius = AltiumCoord(calculator.Radius);
                    double startAngle, endAngle;
                    AltiumArcAngles(calculator.AngleBegin, calculator.AngleEnd, out startAngle, out endAngle);
                    segment.Angle1 = startAngle;
                    segment.Angle2 = endAngle;
                }
                else
                {
                    Pt pt = (Pt)vertex;
                    segment.Kind = TPolySegmentType.ePolySegmentLine;
                    segment.Vx = AltiumCoordX(pt.X);
                    segment.Vy = AltiumCoordY(pt.Y);
                }
                polySegments.Add(segment);
            }
        }

        /// <summary>
        /// The closed outline through the vertices, arcs drawn as chords; repeated points are left
        /// out. Null when fewer than three points remain.
        /// </summary>
        protected IPCB_Contour CreatePCBContourFromVertices(VertexList vertices)
        {
            List<int[]> points = new List<int[]>();
            foreach (Vertex vertex in vertices.Where(item => item != null))
            {
                foreach (Pt pt in ContourPoints(vertex))
                {
                    int[] point = { AltiumCoordX(pt.X), AltiumCoordY(pt.Y) };
                    if (!points.Any() || points.Last()[0] != point[0] || points.Last()[1] != point[1])
                    {
                        points.Add(point);
                    }
                }
            }
            if (points.Count > 1 && points.First()[0] == points.Last()[0] && points.First()[1] == points.Last()[1])
            {
                points.RemoveAt(points.Count - 1);
            }
            if (points.Count < 3)
            {
                return null;
            }

            IPCB_Contour contour = GlobalVars.PCBServer.PCBContourFactory();
            foreach (int[] point in points)
            {
                contour.AddPoint(point[0], point[1]);
            }
            return contour;
        }

        /// <summary>
        /// A point itself; for an arc its begin point, the chord points and its end point, in the
        /// arc's direction.
        /// </summary>
        private static IEnumerable<Pt> ContourPoints(Vertex vertex)
        {
            CRLib.PCB.Arc arc = vertex as CRLib.PCB.Arc;
            if (arc == null)
            {
                return new[] { (Pt)vertex };
            }

            ArcCalculator calculator = new ArcCalculator(arc);
            double sweep = calculator.AngleEnd - calculator.AngleBegin;
            if (sweep <= 0)
            {
                sweep += 360;
            }
            bool clockwise = arc.Direction == ArcDirection.CW;
            double startAngle = clockwise ? calculator.AngleEnd : calculator.AngleBegin;
            int steps = (int)Math.Ceiling(sweep / ContourArcStep);

            List<Pt> points = new List<Pt> { arc.Begin };
            for (int i = 1; i < steps; i++)
            {
                double angle = (startAngle + (clockwise ? -1 : 1) * sweep * i / steps) * Math.PI / 180;
                points.Add(new Pt(calculator.Center.X + calculator.Radius * Math.Cos(angle), calculator.Center.Y + calculator.Radius * Math.Sin(angle)));
            }
            points.Add(arc.End);
            return points;
        }

        /// <summary>
        /// True when the point lies inside an odd number of the polygon's contours, that is inside
        /// an outline and not in one of its holes.
        /// </summary>
        protected bool PointInContour(int x, int y, IPCB_GeometricPolygon polygon)
        {
            bool inside = false;
            for (int i = 0; i < polygon.GetState_Count(); i++)
            {
                if (PointInContour(x, y, polygon.GetState_Contour(i)))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Counts the crossings of a ray from the point to the right with the contour's edges.
        /// </summary>
        private static bool PointInContour(int x, int y, IPCB_Contour contour)
        {
            bool inside = false;
            int count = contour.GetState_Count();
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double xi = contour.GetState_PointX(i);
                double yi = contour.GetState_PointY(i);
                double xj = contour.GetState_PointX(j);
                double yj = contour.GetState_PointY(j);
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Turns (x, y) about the origin, counter-clockwise, without rounding.
        /// </summary>
        private static void Rotate(double angle, ref double x, ref double y)
        {
            double radians = angle * Math.PI / 180;
            double rotatedX = x * Math.Cos(radians) - y * Math.Sin(radians);
            y = x * Math.Sin(radians) + y * Math.Cos(radians);
            x = rotatedX;
        }
        #endregion

        #region Text
        /// <summary>
        /// The text's string, height, stroke, angle and mirroring. The source point is the point of
        /// the justification, so the host position (lower left) is moved from it by the justified
        /// part of the text's width and height, turned with the text.
        /// </summary>
        protected void SetText(CRLib.PCB.Text text, IPCB_Text pcbText)
        {
            double height = text.Height ?? 0;
            double angle = text.TextAngle ?? 0;
            bool mirror = text.Flip != TextFlip.UNKNOWN && text.Flip != TextFlip.NOFLIP;

            pcbText.SetState_Text(text.String ?? string.Empty);
            pcbText.SetState_Size(AltiumCoord(height));
            pcbText.SetState_Width(AltiumCoord(text.StrokeWidth ?? height * TextStrokeRatio));
            pcbText.SetState_Rotation(AltiumRotation(angle));
            pcbText.SetState_Mirror(mirror != Mirrored);
            if (!string.IsNullOrEmpty(Options.FontName))
            {
                pcbText.SetState_UseTTFonts(true);
                pcbText.SetState_FontName(Options.FontName);
            }

            if (text.Pt != null)
            {
                double offsetX = -JustifiedPart(text.Justify, true) * (text.Width ?? 0);
                double offsetY = -JustifiedPart(text.Justify, false) * height;
                if (mirror)
                {
                    offsetX = -offsetX;
                }
                Rotate(angle, ref offsetX, ref offsetY);
                pcbText.SetState_XLocation(AltiumCoordX(text.Pt.X + offsetX));
                pcbText.SetState_YLocation(AltiumCoordY(text.Pt.Y + offsetY));
            }
        }

        /// <summary>
        /// The part of the width (horizontal) or height that lies before the justification point:
        /// 0 for left and lower, 0.5 for centre, 1 for right and upper.
        /// </summary>
        private static double JustifiedPart(TextJustify justify, bool horizontal)
        {
            switch (justify)
            {
                case TextJustify.LOWERCENTER:
                    return horizontal ? 0.5 : 0;
                case TextJustify.LOWERRIGHT:
                    return horizontal ? 1 : 0;
                case TextJustify.CENTERLEFT:
                    return horizontal ? 0 : 0.5;
                case TextJustify.CENTERCENTER:
                    return 0.5;
                case TextJustify.CENTERRIGHT:
                    return horizontal ? 1 : 0.5;
                case TextJustify.UPPERLEFT:
                    return horizontal ? 0 : 1;
                case TextJustify.UPPERCENTER:
                    return horizontal ? 0.5 : 1;
                case TextJustify.UPPERRIGHT:
                    return 1;
                default:
                    return 0;
            }
        }
        #endregion

        #region Pads
        /// <summary>
        /// The shape of a pad geometry: kind, sizes and own angle, and its centre relative to the pad
        /// point, in source units.
        /// </summary>
        private class PadShape
        {
            public TShape Shape { get; set; }
            public double XSize { get; set; }
            public double YSize { get; set; }
            public double Rotation { get; set; }
            public double OffsetX { get; set; }
            public double OffsetY { get; set; }

            public bool SameSize(PadShape other)
            {
                return Shape == other.Shape && XSize == other.XSize && YSize == other.YSize && Rotation == other.Rotation;
            }
        }

        /// <summary>
        /// Circles and donuts are round, rectangles rectangular, oblongs rounded along their two
        /// ends; any other geometry takes the rectangle that bounds it. Null when the geometry lacks
        /// its sizes.
        /// </summary>
        private static PadShape GetPadShape(CRLib.PCB.Geometry geometry)
        {
            double offsetX = geometry.Pt != null ? geometry.Pt.X : 0;
            double offsetY = geometry.Pt != null ? geometry.Pt.Y : 0;

            Circle circle = geometry as Circle;
            if (circle != null)
            {
                return circle.R.HasValue
                    ? new PadShape { Shape = TShape.eRounded, XSize = circle.R.Value * 2, YSize = circle.R.Value * 2, OffsetX = offsetX, OffsetY = offsetY }
                    : null;
            }

            Donut donut = geometry as Donut;
            if (donut != null)
            {
                return donut.Out.HasValue
                    ? new PadShape { Shape = TShape.eRounded, XSize = donut.Out.Value * 2, YSize = donut.Out.Value * 2, OffsetX = offsetX, OffsetY = offsetY }
                    : null;
            }

            CRLib.PCB.Rectangle rectangle = geometry as CRLib.PCB.Rectangle;
            if (rectangle != null)
            {
                return rectangle.Width.HasValue && rectangle.Height.HasValue
                    ? new PadShape { Shape = TShape.eRectangular, XSize = rectangle.Width.Value, YSize = rectangle.Height.Value, Rotation = rectangle.RAngle ?? 0, OffsetX = offsetX, OffsetY = offsetY }
                    : null;
            }

            Oblong oblong = geometry as Oblong;
            if (oblong != null)
            {
                if (!oblong.Width.HasValue || oblong.Pt1 == null || oblong.Pt2 == null)
                {
                    return null;
                }
                return new PadShape
                {
                    Shape = TShape.eRounded,
                    XSize = GeometryUtils.GetDistanceBetweenPoints(oblong.Pt1, oblong.Pt2) + oblong.Width.Value,
                    YSize = oblong.Width.Value,
                    Rotation = GeometryUtils.CartesianAngle(oblong.Pt2.X - oblong.Pt1.X, oblong.Pt2.Y - oblong.Pt1.Y),
                    OffsetX = (oblong.Pt1.X + oblong.Pt2.X) / 2,
                    OffsetY = (oblong.Pt1.Y + oblong.Pt2.Y) / 2
                };
            }

            CRLib.CoordRect rect = geometry.Rect();
            if (rect == null || rect.IsUndefined())
            {
                return null;
            }
            return new PadShape
            {
                Shape = TShape.eRectangular,
                XSize = rect.Right - rect.Left,
                YSize = rect.Top - rect.Bottom,
                OffsetX = (rect.Left + rect.Right) / 2,
                OffsetY = (rect.Top + rect.Bottom) / 2
            };
        }

        /// <summary>
        /// The first geometry of a pad definition that has a shape.
        /// </summary>
        private static PadShape GetPadShape(PCBFootprintPad pad)
        {
            return pad.GeometryList.Where(item => item != null).Select(GetPadShape).FirstOrDefault(shape => shape != null);
        }

        /// <summary>
        /// The pad of a pin is named after the pin; a free pad has no name.
        /// </summary>
        private string PadName(PCBPin pin)
        {
            PCBPin namingPin = pin ?? currentPin;
            return namingPin != null && namingPin.Name != null ? namingPin.Name : string.Empty;
        }

        /// <summary>
        /// A pad of a padstack is present on a layer where it connects (or connects by a thermal);
        /// "noconnect" and "clearance" pads describe the gap around it.
        /// </summary>
        private static bool IsPadPresent(FootprintPadstackPadConnectStatus status)
        {
            return status.Pad != null && (status.Status == PadstackLayerConnectStatus.CONNECT || status.Status == PadstackLayerConnectStatus.THERMAL);
        }

        /// <summary>
        /// The present pads of the padstack on layers mapped to signal layers, ordered from the top
        /// layer down.
        /// </summary>
        private List<KeyValuePair<V7_Layer, PadShape>> GetCopperPadShapes(PCBFootprintPadstack footprintPadstack)
        {
            List<KeyValuePair<V7_Layer, PadShape>> shapes = new List<KeyValuePair<V7_Layer, PadShape>>();
            foreach (FootprintPadstackPadConnectStatus status in footprintPadstack.PadSet.Where(IsPadPresent))
            {
                IV7_Layer altiumLayer;
                PadShape shape = GetPadShape(status.Pad);
                if (shape != null && AltiumLayerByZukenLayer(status.Layer, out altiumLayer) && new V7_Layer(altiumLayer).IsSignalLayer())
                {
                    shapes.Add(new KeyValuePair<V7_Layer, PadShape>(new V7_Layer(altiumLayer), shape));
                }
            }
            return shapes.OrderBy(item => item.Key.ID).ToList();
        }

        /// <summary>
        /// A padstack with a hole becomes a multi-layer pad with a top, mid and bottom size (one size
        /// when they are the same); one without a hole becomes a pad on the layer of its first
        /// copper pad. Null, with a warning, when no pad is on a mapped signal layer.
        /// </summary>
        protected virtual IPCB_Pad CreatePadstackPCBPrimitive(IPCB_Primitive pcbContainer, PCBPadstack padstack, ILogSection logSection)
        {
            PCBFootprintPadstack footprintPadstack = padstack.FootprintPadstack;
            if (footprintPadstack == null || padstack.Pt == null)
            {
                (logSection as IZukenLogSection).AddWarning("{0} has no padstack definition or position.", padstack);
                return null;
            }

            List<KeyValuePair<V7_Layer, PadShape>> copper = GetCopperPadShapes(footprintPadstack);
            if (!copper.Any())
            {
                (logSection as IZukenLogSection).AddWarning("{0} has no pad on a mapped signal layer.", padstack);
                return null;
            }

            double angle = padstack.Angle ?? 0;
            Circle hole = footprintPadstack.Hole != null ? footprintPadstack.Hole.Circle : null;
            if (hole == null || !hole.R.HasValue)
            {
                if (copper.Count > 1)
                {
                    (logSection as IZukenLogSection).AddWarning("{0} has pads on several signal layers but no hole; only the pad on {1} is imported.", padstack, copper[0].Key);
                }
                return CreateSinglePad(PadName(padstack.Pin), copper[0].Value, padstack.Pt, angle, copper[0].Key);
            }

            PadShape top = copper.Where(item => item.Key.IsTopLayer()).Select(item => item.Value).FirstOrDefault() ?? copper[0].Value;
            PadShape bottom = copper.Where(item => item.Key.IsBottomLayer()).Select(item => item.Value).FirstOrDefault() ?? top;
            PadShape mid = copper.Where(item => item.Key.IsMidLayer()).Select(item => item.Value).FirstOrDefault() ?? top;

            IPCB_Pad pad = (IPCB_Pad)CreatePCBObject(TObjectId.ExtendedPad);
            pad.SetState_Name(PadName(padstack.Pin));
            SetLayer(pad, TV6_Layer.eMultiLayer);
            pad.SetState_XLocation(AltiumCoordX(padstack.Pt.X));
            pad.SetState_YLocation(AltiumCoordY(padstack.Pt.Y));
            pad.SetState_Rotation(AltiumRotation(angle + top.Rotation));
            pad.SetState_HoleSize(AltiumCoord(hole.R.Value * 2));
            pad.SetState_Mode(top.SameSize(mid) && top.SameSize(bottom) ? TPadMode.ePadMode_Simple : TPadMode.ePadMode_LocalStack);
            pad.SetState_TopShape(top.Shape);
            pad.SetState_TopXSize(AltiumCoord(top.XSize));
            pad.SetState_TopYSize(AltiumCoord(top.YSize));
            pad.SetState_MidShape(mid.Shape);
            pad.SetState_MidXSize(AltiumCoord(mid.XSize));
            pad.SetState_MidYSize(AltiumCoord(mid.YSize));
            pad.SetState_BotShape(bottom.Shape);
            pad.SetState_BotXSize(AltiumCoord(bottom.XSize));
            pad.SetState_BotYSize(AltiumCoord(bottom.YSize));
            return pad;
        }

        /// <summary>
        /// A pad on one signal layer from the first shaped geometry of the pad definition. Null, with
        /// a warning, when none has a shape.
        /// </summary>
        private IPCB_Pad CreateSinglePad(string name, PCBFootprintPad footprintPad, Pt pt, double angle, IV7_Layer altiumLayer, ILogSection logSection)
        {
            PadShape shape = GetPadShape(footprintPad);
            if (shape == null)
            {
                (logSection as IZukenLogSection).AddWarning("Pad '{0}' has no geometry with a size.", footprintPad.Name);
                return null;
            }
            return CreateSinglePad(name, shape, pt, angle, altiumLayer);
        }

        /// <summary>
        /// The pad sits at the centre of the shape, turned with the pad about the pad point.
        /// </summary>
        private IPCB_Pad CreateSinglePad(string name, PadShape shape, Pt pt, double angle, IV7_Layer altiumLayer)
        {
            double offsetX = shape.OffsetX;
            double offsetY = shape.OffsetY;
            Rotate(angle, ref offsetX, ref offsetY);

            IPCB_Pad pad = (IPCB_Pad)CreatePCBObject(TObjectId.ExtendedPad);
            pad.SetState_Name(name);
            SetLayer(pad, altiumLayer);
            pad.SetState_XLocation(AltiumCoordX(pt.X + offsetX));
            pad.SetState_YLocation(AltiumCoordY(pt.Y + offsetY));
            pad.SetState_Rotation(AltiumRotation(angle + shape.Rotation));
            pad.SetState_Mode(TPadMode.ePadMode_Simple);
            pad.SetState_TopShape(shape.Shape);
            pad.SetState_TopXSize(AltiumCoord(shape.XSize));
            pad.SetState_TopYSize(AltiumCoord(shape.YSize));
            return pad;
        }

        /// <summary>
        /// The geometries of a pad drawn on a layer that takes no pads: a round shape as a filled
        /// circle, an oblong as a track, the others as a fill.
        /// </summary>
        private void CreatePadShapePrimitives(PCBFootprintPad footprintPad, Pt pt, double angle, IV7_Layer altiumLayer, List<IPCB_Primitive> primitives)
        {
            foreach (PadShape shape in footprintPad.GeometryList.Where(item => item != null).Select(GetPadShape).Where(item => item != null))
            {
                double centerX = shape.OffsetX;
                double centerY = shape.OffsetY;
                Rotate(angle, ref centerX, ref centerY);
                centerX += pt.X;
                centerY += pt.Y;
                double rotation = angle + shape.Rotation;

                if (shape.Shape == TShape.eRounded && shape.XSize == shape.YSize)
                {
                    IPCB_Arc circle = (IPCB_Arc)CreatePCBObject(TObjectId.Arc);
                    circle.SetState_XCenter(AltiumCoordX(centerX));
                    circle.SetState_YCenter(AltiumCoordY(centerY));
                    circle.SetState_Radius(AltiumCoord(shape.XSize / 4));
                    circle.SetState_LineWidth(AltiumCoord(shape.XSize / 2));
                    circle.SetState_StartAngle(0);
                    circle.SetState_EndAngle(360);
                    SetLayer(circle, altiumLayer);
                    primitives.Add(circle);
                }
                else if (shape.Shape == TShape.eRounded)
                {
                    double halfX = (shape.XSize - shape.YSize) / 2;
                    double halfY = 0;
                    Rotate(rotation, ref halfX, ref halfY);
                    primitives.Add(CreateTrack(new Pt(centerX - halfX, centerY - halfY), new Pt(centerX + halfX, centerY + halfY), shape.YSize, altiumLayer));
                }
                else
                {
                    IPCB_Fill fill = (IPCB_Fill)CreatePCBObject(TObjectId.Fill);
                    fill.SetState_X1Location(AltiumCoordX(centerX - shape.XSize / 2));
                    fill.SetState_Y1Location(AltiumCoordY(centerY - shape.YSize / 2));
                    fill.SetState_X2Location(AltiumCoordX(centerX + shape.XSize / 2));
                    fill.SetState_Y2Location(AltiumCoordY(centerY + shape.YSize / 2));
                    fill.SetState_Rotation(AltiumRotation(rotation));
                    SetLayer(fill, altiumLayer);
                    primitives.Add(fill);
                }
            }
        }

        /// <summary>
        /// A round via as large as the largest pad on a conductive footprint layer (a free padstack
        /// of a board is of no component, so its pad layers are not placed), with the hole of the
        /// padstack, from the first to the last signal layer it has pads on (top to bottom when it
        /// has fewer than two). Null,
        /// with a warning, for a padstack without a hole.
        /// </summary>
        protected virtual IPCB_Via CreatePadstackPCBPrimitiveAsVia(PCBPadstack padstack, ILogSection logSection)
        {
            PCBFootprintPadstack footprintPadstack = padstack.FootprintPadstack;
            Circle hole = footprintPadstack != null && footprintPadstack.Hole != null ? footprintPadstack.Hole.Circle : null;
            if (padstack.Pt == null || hole == null || !hole.R.HasValue)
            {
                (logSection as IZukenLogSection).AddWarning("{0} cannot be a via without a hole and a position.", padstack);
                return null;
            }

            List<PadShape> conductivePads = footprintPadstack.PadSet
                .Where(status => IsPadPresent(status) && status.Layer != null && status.Layer.Type == FootprintLayerType.CONDUCTIVE)
                .Select(status => GetPadShape(status.Pad)).Where(shape => shape != null).ToList();
            double size = conductivePads.Any() ? conductivePads.Max(shape => Math.Max(shape.XSize, shape.YSize)) : hole.R.Value * 2;
            List<KeyValuePair<V7_Layer, PadShape>> copper = GetCopperPadShapes(footprintPadstack);

            IPCB_Via via = (IPCB_Via)CreatePCBObject(TObjectId.Via);
            SetLayer(via, TV6_Layer.eMultiLayer);
            via.SetState_Mode(TPadMode.ePadMode_Simple);
            via.SetState_XLocation(AltiumCoordX(padstack.Pt.X));
            via.SetState_YLocation(AltiumCoordY(padstack.Pt.Y));
            via.SetState_Size(AltiumCoord(size));
            via.SetState_HoleSize(AltiumCoord(hole.R.Value * 2));
            if (copper.Count > 1)
            {
                via.SetState_LowLayer(copper.First().Key);
                via.SetState_HighLayer(copper.Last().Key);
            }
            else
            {
                via.SetState_LowLayer(new V7_Layer(TV6_Layer.eTopLayer));
                via.SetState_HighLayer(new V7_Layer(TV6_Layer.eBottomLayer));
            }
            return via;
        }
        #endregion
    }
}
