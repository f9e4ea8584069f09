/*
 * Converts a source board model (CRBoard) into a new destination PCB document. Run creates and
 * saves the document, then in one modify pass sets up layers, offsets, nets, primitives, board
 * cutouts, outline, sheet size and design rules. Primitives go through ImportPrimitive by type. As
 * each is added, AddPrimitiveToContainer joins it to the net of the same name, and keep-out
 * surfaces are redirected into the boardOutline and boardCutouts fields for later steps. Pad and
 * component classes cached during primitive import are read later by the rule importers, so
 * ImportRules has to follow ImportPrimitives. Two more passes then flag teardrop regions and
 * repour polygons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CRLib.PCB;
using PCB;
using SDKImporter.Common;
using SDKImporter.Common.Geometry;
using SDKImporter.LogReport;
using SDKImporter.PCB;
using IPolySegment = PCB.IPolySegment;
using PolySegment = PCB.PolySegment;
using Utils = SDKImporter.Common.Utils;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// The instance holds per-import state shared across the steps of Run: the net map, class
    /// caches, added drill pairs, the outline, cutouts and the room counter. Some of it is cleared
    /// midway through Run once it has been consumed.
    /// </summary>
    internal class BoardImporter : PCBDocumentImporter
    {
        /// <summary>
        /// Each (low, high) drill pair already added by AddLayerPair, so that AddBoard.AddLayerPair
        /// runs once per pair. Run clears it after the outline step and before ImportRules, so
        /// hole-size rules start with an empty record.
        /// </summary>
        private readonly List<IDPair> addedLayerPairs = new List<IDPair>();
        /// <summary>
        /// Destination nets keyed by source net name. ImportNets fills it and AltiumNetByZukenNet
        /// reads it. Dictionary.Add throws ArgumentException if two source nets share a name.
        /// </summary>
        private readonly Dictionary<string, IPCB_Net> nets = new Dictionary<string, IPCB_Net>();
        /// <summary>
        /// Contours taken from the open shapes of keep-out surfaces during primitive import.
        /// BuildBoardCutouts turns each one into a board-cutout region, and Run then clears the
        /// list.
        /// </summary>
        private readonly List<IPCB_Contour> boardCutouts = new List<IPCB_Contour>();
        /// <summary>
        /// One pad class per footprint padstack object. An entry is made only for padstacks that
        /// have a hole and produced a pad. The keys are exposed through GetUsedFootprintPadstacks
        /// and drive the power-plane clearance rules.
        /// </summary>
        private readonly Dictionary<PCBFootprintPadstack, IPCB_ObjectClass> padClassesCache = new Dictionary<PCBFootprintPadstack, IPCB_ObjectClass>();
        /// <summary>
        /// Component classes by compDRCGroup name, created while components are imported.
        /// ImportComponentClearanceRules only looks names up here, so a clearance rule is built
        /// only for groups that appeared on an imported component.
        /// </summary>
        private readonly Dictionary<string, IPCB_ObjectClass> compClassesCache = new Dictionary<string, IPCB_ObjectClass>();
        /// <summary>
        /// Names of net classes already added to the board, so that each net group name creates its
        /// class once.
        /// </summary>
        private readonly HashSet<string> netClassesCache = new HashSet<string>();

        /// <summary>
        /// Null until Run looks up the saved document by its destination path. Every board
        /// operation in this class goes through the AltiumBoard property that returns it.
        /// </summary>
        private IPCB_Board altiumBoard;
        /// <summary>
        /// Vertices of the first keep-out surface met during primitive import. BuildBoardOutline
        /// reads it, and Run then sets it back to null.
        /// </summary>
        private VertexList boardOutline;
        /// <summary>
        /// Running suffix for confinement rule names (Restrict_0, Restrict_1, ...). It is never
        /// reset, so names stay distinct across all restrict regions of one import.
        /// </summary>
        private int restrictRoomCount;

        public BoardImporter(Project project, PCBBoard board, ImporterOptions options) : base(project, board, options)
        {
        }

        protected override string FileFormat
        {
            get { return "PCB Binary Files"; }
        }

        protected override IPCB_Board AltiumBoard
        {
            get { return altiumBoard; }
        }

        /// <summary>
        /// Casts Document to PCBBoard. If Document is some other type the cast throws
        /// InvalidCastException.
        /// </summary>
        private PCBBoard CRBoard
        {
            get { return (PCBBoard) Document; }
        }

        protected override string DocKind
        {
            get { return "PWPCB"; }
        }

        /// <summary>
        /// Runs the whole import as three modify passes, each bracketed by PreProcess/BeginModify
        /// and EndModify/PostProcess and followed by a save. An ImporterException thrown anywhere
        /// is logged as a critical error in the log section instead of propagating. Other
        /// exceptions propagate. If CreateDocument returns null, nothing is imported and nothing is
        /// logged.
        /// </summary>
        public override void Run(IHandler_Status importStatus)
        {
            base.Run(importStatus);

            // Reset for this run. Regions collected here during primitive import are only flagged
            // as teardrops in the second pass, after the first EndModify.
            Teardrops = new List<IPCB_Region>();

            ILogSection logSection = Document.AddLogSection(string.Format("Import Document - {0}", GetDestFileName()));
            DXP.IServerDocument altiumDoc = CreateDocument();
            try
            {
                if (altiumDoc != null)
                {
                    SaveDocument(altiumDoc);
                    // Without a workspace project, the document is created and filled but not
                    // registered as a project source.
                    if (Project.WSMProject != null)
                    {
                        Project.WSMProject.DM_AddSourceDocument(altiumDoc.GetFileName());
                    }

                    altiumBoard = IPCB_ServerInterfaceHelper.GetPCBBoardByPath(GlobalVars.PCBServer, GetDestFileName());
                    altiumDoc.Focus();
                    // Each pass calls PreProcess before BeginModify and, in its finally block,
                    // PostProcess and SaveDocument, so the board is saved after every pass even
                    // when that pass throws.
                    GlobalVars.PCBServer.PreProcess();
                    StartProgress(string.Format("Importing data {0} ...", Document.SrcFileName));
                    AltiumBoard.BeginModify();
                    try
                    {
                        // Order matters. Layers come first because every later layer lookup needs
                        // them. Offsets come before primitives so that coordinates are shifted as
                        // they are converted. Nets come before primitives so
                        // AddPrimitiveToContainer can find them. Cutouts and the outline come
                        // after primitives because primitive import collects them. Rules come last
                        // because they read the pad and component class caches filled during
                        // primitive import.
                        SetupLayers();
                        SetBoardDisplayUnits();
                        SetBoardOffsets();
                        ImportNets(logSection);
                        ImportPrimitives(AltiumBoard, Document.Container.Primitives, logSection);
                        BuildBoardCutouts();
                        // The cutout contours are consumed by BuildBoardCutouts and dropped here.
                        // The outline vertices below are handled the same way.
                        boardCutouts.Clear();
                        BuildBoardOutline();
                        boardOutline = null;
                        SetSheetOptions();
                        // Drill pairs added during primitive import are forgotten here, so
                        // AddLayerPair calls made from ImportHoleSizeConstraints consult an empty
                        // record.
                        addedLayerPairs.Clear();
                        ImportRules();
                        AltiumBoard.RebuildPadCaches();
                    }
                    finally
                    {
                        // When the first pass throws, this finally still closes the modify block
                        // and saves. The exception then skips the teardrop and repour passes, and
                        // a non-ImporterException leaves the document open.
                        AltiumBoard.EndModify();
                        GlobalVars.Client.ShowDocument(altiumDoc);
                        altiumDoc.Focus();
                        GlobalVars.PCBServer.PostProcess();
                        SaveDocument(altiumDoc);
                        StopProgress(string.Format("Imported {0}", Document.SrcFileName));
                    }

                    // The teardrop flag is set in a separate modify pass, after the regions have
                    // been committed by the first pass.
                    if (Teardrops.Count > 0)
                    {
                        StartProgress(string.Format("Setup teardrops for {0} ...", Document.SrcFileName));
                        GlobalVars.PCBServer.PreProcess();
                        AltiumBoard.BeginModify();
                        try
                        {
                            foreach (IPCB_Region teardrop in Teardrops)
                            {
                                teardrop.SetState_TearDrop(true);
                            }
                        }
                        finally
                        {
                            AltiumBoard.EndModify();
                            GlobalVars.Client.ShowDocument(altiumDoc);
                            altiumDoc.Focus();
                            GlobalVars.PCBServer.PostProcess();
                            SaveDocument(altiumDoc);
                            StopProgress(string.Format("Teardrops finished for {0}", Document.SrcFileName));
                        }
                    }

                    // The last pass repours every polygon. Its finally is the only place that
                    // closes the document.
                    StartProgress(string.Format("Rebuild polygons for {0} ...", Document.SrcFileName));
                    GlobalVars.PCBServer.PreProcess();
                    AltiumBoard.BeginModify();
                    try
                    {

                        RebuildPolygons();
                    }
                    finally
                    {
                        AltiumBoard.EndModify();
                        GlobalVars.Client.ShowDocument(altiumDoc);
                        altiumDoc.Focus();

                        GlobalVars.PCBServer.PostProcess();
                        SaveDocument(altiumDoc);
                        GlobalVars.Client.CloseDocument(altiumDoc);
                        StopProgress(string.Format("Finished {0} ...", Document.SrcFileName));
                    }
                }
            }
            catch (ImporterException e)
            {
                // The message puts the file name and the exception message on separate lines.
                string message = string.Format("Document importing critical error\n File : {0}\n {1}", Document.SrcFileName, e.Message);
                (logSection as IZukenLogSection).AddError(message);
            }
        }

        /// <summary>
        /// Shifts all later primitives so that a negative source origin maps to zero. Only negative
        /// minimums shift anything. For example, Left = -12.5 and Bottom = 3 give offsetX 12.5 and
        /// offsetY 0, while a rectangle fully in positive space gives no shift.
        /// </summary>
        private void SetBoardOffsets()
        {
            CRLib.CoordRect coordRect = CRBoard.Container.Rect();
            double offsetX = Math.Abs(Math.Min(0, coordRect.Left));
            double offsetY = Math.Abs(Math.Min(0, coordRect.Bottom));
            SetAltiumPrimitivesOffset(AltiumCoordX(offsetX),AltiumCoordY(offsetY));
        }

        /// <summary>
        /// Moves the board so that the lower-left corner of all primitives meets the lower-left
        /// corner of the board outline. Dimension objects are then moved by the same amount, and
        /// the offset is recorded. For example, a primitives rectangle with Left -500 and an
        /// outline Left of 0 gives offsetX = 500.
        /// </summary>
        private void FitBoardAndDimensions()
        {
            global::PCB.CoordRect outlineRect = IPCB_BoardHelper.GetState_BoardOutline(AltiumBoard).BoundingRectangle();
            global::PCB.CoordRect rect = GetAllPrimitivesBoundingRectangle();
            int offsetX = -rect.Left + outlineRect.Left;
            int offsetY = -rect.Bottom + outlineRect.Bottom;
            AltiumBoard.MoveByXY(offsetX, offsetY);
            IPCB_BoardIterator iterator = AltiumBoard.BoardIterator_Create();
            try
            {
                // eProcessAll with every layer and only Dimension objects selects all dimensions,
                // which are then moved one by one.
                iterator.AddFilter_Method(TIterationMethod.eProcessAll);
                iterator.AddFilter_LayerSet(PCBConstant.V6AllLayersSet);
                iterator.AddFilter_ObjectSet(new TObjectSet {TObjectId.Dimension});
                IPCB_Primitive primitive = (IPCB_Primitive) iterator.FirstPCBObject();
                while (primitive != null)
                {
                    primitive.MoveByXY(offsetX, offsetY);
                    primitive = (IPCB_Primitive) iterator.NextPCBObject();
                }
            }
            finally
            {
                // The iterator is destroyed in finally, so it is released even if a move throws.
                AltiumBoard.BoardIterator_Destroy(ref iterator);
            }
            SetAltiumPrimitivesOffset(offsetX, offsetY);
        }

        /// <summary>
        /// Sizes the sheet to the source container rectangle and locks it. For example, a rectangle
        /// from -10 to 90 in X gives a sheet width of AltiumCoord(100). The sheet size is computed
        /// from width and height, not from the rectangle's position.
        /// </summary>
        private void SetSheetOptions()
        {
            CRLib.CoordRect coordRect = CRBoard.Container.Rect();
            double sheetWidthD = coordRect.Right - coordRect.Left;
            double sheetHeightD = coordRect.Top - coordRect.Bottom;
            IPCB_Sheet sheet = IPCB_BoardHelper.GetState_PCBSheet(AltiumBoard);
            sheet.SetState_SheetWidth(AltiumCoord(sheetWidthD));
            sheet.SetState_SheetHeight(AltiumCoord(sheetHeightD));
            sheet.SetState_LockSheet(true);
            sheet.UpdateSheetPosition();
        }

        /// <summary>
        /// Returns the union of the bounding rectangles of all board objects. The union starts from
        /// an all-zero rectangle, so the origin is always inside it. For example, one primitive
        /// spanning 100..200 in X yields Left 0 and Right 200.
        /// </summary>
        private global::PCB.CoordRect GetAllPrimitivesBoundingRectangle()
        {
            global::PCB.CoordRect rect = new global::PCB.CoordRect();
            rect.Left = 0;
            rect.Right = 0;
            rect.Bottom = 0;
            rect.Top = 0;

            IPCB_BoardIterator iterator = IPCB_BoardHelper.BoardIterator_Create(AltiumBoard);
            try
            {
                // SetState_FilterAll makes the iterator visit every object, not one layer or
                // object kind.
                iterator.SetState_FilterAll();
                IPCB_Primitive primitive = (IPCB_Primitive) iterator.FirstPCBObject();

                while (primitive != null)
                {
                    global::PCB.CoordRect primitiveRect = primitive.BoundingRectangle();
                    rect.Left = Math.Min(rect.Left, primitiveRect.Left);
                    rect.Right = Math.Max(rect.Right, primitiveRect.Right);
                    rect.Bottom = Math.Min(rect.Bottom, primitiveRect.Bottom);
                    rect.Top = Math.Max(rect.Top, primitiveRect.Top);
                    primitive = (IPCB_Primitive) iterator.NextPCBObject();
                }
            }
            finally
            {
                AltiumBoard.BoardIterator_Destroy(ref iterator);
            }
            return rect;
        }

        /// <summary>
        /// Writes the outline collected from the first keep-out surface into the board outline. It
        /// does nothing if no keep-out surface was seen or the vertices give no segments. An
        /// existing outline is reused, and one is created only when the board has none.
        /// </summary>
        private void BuildBoardOutline()
        {
            if (boardOutline == null)
            {
                return;
            }
            List<IPolySegment> polySegments = new List<IPolySegment>();
            GetPolySegments(boardOutline, polySegments);
            if (polySegments.Count == 0)
            {
                return;
            }
            IPCB_BoardOutline outline = IPCB_BoardHelper.GetState_BoardOutline(AltiumBoard) ?? IPCB_BoardHelper.CreateBoardOutline(AltiumBoard);
            // The count is first set to n+1, and slot n receives a copy of segment 0 to close the
            // ring. The count is then cut back to n. For example, 4 segments give 5 slots during
            // the writes and a final count of 4.
            outline.SetState_PointCount(polySegments.Count + 1);
            outline.SetState_Segments(polySegments.Count, polySegments[0]);
            for (int i = 0; i < polySegments.Count; i++)
            {
                outline.SetState_Segments(i, polySegments[i]);
            }
            outline.SetState_PointCount(polySegments.Count);
            // The size is recalculated from the new segments, and the board is told to refresh its
            // outline.
            outline.SetState_XSizeYSize();

            AltiumBoard.UpdateBoardOutline();
        }

        /// <summary>
        /// Each collected contour becomes a hole in its own geometric polygon. That polygon is set
        /// on a new region of the BoardCutout kind on the top layer, and the region is added to the
        /// board.
        /// </summary>
        private void BuildBoardCutouts()
        {
            foreach (IPCB_Contour contour in boardCutouts)
            {
                IPCB_GeometricPolygon geometricPolygon = GlobalVars.PCBServer.PCBGeometricPolygonFactory() ;
                geometricPolygon.AddContourIsHole(contour, true);

                IPCB_Region cutout = (IPCB_Region) CreatePCBObject(TObjectId.Region);
                cutout.SetState_Kind(TRegionKind.eRegionKind_BoardCutout);
                cutout.SetState_Layer(TV6_Layer.eTopLayer);
                cutout.SetGeometricPolygon(geometricPolygon);
                AltiumBoard.AddPCBObject(cutout);
            }
        }

        /// <summary>
        /// Creates one destination net per source net, named the same, and records it in the nets
        /// map. All nets exist before any primitive is imported, so a primitive's net can be
        /// resolved when the primitive is added.
        /// </summary>
        private void ImportNets(ILogSection logSection)
        {
            foreach (PCBNet net in CRBoard.Nets.Values)
            {
                IPCB_Net altiumNet = (IPCB_Net) CreatePCBObject(TObjectId.Net);
                altiumNet.SetState_Name(net.Name);
                AltiumBoard.AddPCBObject(altiumNet);
                nets.Add(net.Name, altiumNet);
            }
            (logSection as IZukenLogSection).AddEvent("Nets was imported.");
        }

        /// <summary>
        /// Resolves a source net to its destination net by name only. It returns null when no net
        /// of that name was imported. A null source net fails the Condition check.
        /// </summary>
        private IPCB_Net AltiumNetByZukenNet(PCBNet net)
        {
            Condition.Check(net != null, "Net not assigned.");
            IPCB_Net altiumNet;
            if (nets.TryGetValue(net.Name, out altiumNet))
            {
                return altiumNet;
            }
            return null;
        }

        /// <summary>
        /// Both the net's member list and the primitive's own InNet and Net state are set, so the
        /// link is recorded on both objects.
        /// </summary>
        private void SetNetToPrimitive(IPCB_Primitive primitive, IPCB_Net altiumNet)
        {
            Condition.Check(altiumNet != null, "Net not assigned.");
            Condition.Check(primitive != null, "Primitive not assigned.");
            altiumNet.AddPCBObject(primitive);
            primitive.SetState_InNet(true);
            primitive.SetState_Net(altiumNet);
        }

        /// <summary>
        /// Copper of a source net joins the imported net of the same name as it is added.
        /// </summary>
        protected override void AddPrimitiveToContainer(IPCB_Primitive altiumContainer, IPCB_Primitive altiumPrimitive, PCBPrimitive zukenPrimitive)
        {
            // The base adds the primitive first. The net is then attached only when the source
            // primitive has a net that was imported by name, so objects with no source primitive,
            // such as components, stay netless here.
            base.AddPrimitiveToContainer(altiumContainer, altiumPrimitive, zukenPrimitive);
            if (zukenPrimitive != null && zukenPrimitive.Net != null)
            {
                IPCB_Net altiumNet = AltiumNetByZukenNet(zukenPrimitive.Net);
                if (altiumNet != null)
                {
                    SetNetToPrimitive(altiumPrimitive, altiumNet);
                }
            }
        }

        /// <summary>
        /// Inside a placed component, footprint layers are first converted to board layers through
        /// that component's layer map, which is why ImportComponent sets CurrentComponent before
        /// importing its children.
        /// </summary>
        protected override bool AltiumLayerByZukenLayer(PCBLayer zukenLayer, out IV7_Layer altiumLayer)
        {
            PCBLayer layer = zukenLayer;
            if (CurrentComponent != null && zukenLayer is PCBFootprintLayer)
            {
                // It's an placed footprint layer
                layer = CurrentComponent.LayerMap.BoardLayerByFootLayer((PCBFootprintLayer) zukenLayer);
            }

            return base.AltiumLayerByZukenLayer(layer, out altiumLayer);
        }

        /// <summary>
        /// Dispatches a source primitive to the importer for its type. The first matching type in
        /// this chain wins, so if one listed type derives from another, its place in the chain
        /// decides which importer runs. Unknown types are logged as errors and reported as not
        /// imported.
        /// </summary>
        protected override bool ImportPrimitive(IPCB_Primitive pcbContainer, PCBPrimitive primitive,
            ILogSection logSection)
        {
            bool imported = false;

            if (primitive is PCBComponent)
            {
                imported = ImportComponent(pcbContainer, (PCBComponent) primitive, logSection);
            }
            else if (primitive is PCBLine)
            {
                imported = ImportLine(pcbContainer, (PCBLine) primitive);
            }
            else if (primitive is PCBText)
            {
                imported = ImportText(pcbContainer, (PCBText) primitive);
            }
            else if (primitive is PCBSurface)
            {
                imported = ImportSurface(pcbContainer, (PCBSurface) primitive);
            }
            else if (primitive is PCBHole)
            {
                imported = ImportHole(pcbContainer, (PCBHole) primitive);
            }
            else if (primitive is PCBArea)
            {
                imported = ImportArea(pcbContainer, (PCBArea) primitive);
            }
            else if (primitive is PCBBoardPin)
            {
                imported = ImportPin(pcbContainer, (PCBBoardPin) primitive, logSection);
            }
            else if (primitive is PCBBoardPadstack)
            {
                imported = ImportPadstack(pcbContainer, (PCBBoardPadstack) primitive, logSection);
            }
            else if (primitive is PCBBoardPad)
            {
                imported = ImportPad(pcbContainer, (PCBBoardPad) primitive, logSection);
            }
            else if (primitive is PCBAbstractDimension)
            {
                // Board-level dimensions have no owning component, so null is passed where
                // ImportDimensions passes the component.
                imported = ImportDimension(pcbContainer, (PCBAbstractDimension) primitive, null);
            }
            else
            {
                (logSection as IZukenLogSection).AddError("Import is not implemented for: " + primitive.GetType());
            }

            // Every primitive gets one log event, either imported or not imported, besides any
            // error logged above.
            if (imported)
            {
                (logSection as IZukenLogSection).AddEvent("{0} was successfully imported.", primitive);
            }
            else
            {
                (logSection as IZukenLogSection).AddEvent("{0} was not imported.", primitive);
            }

            return imported;
        }

        /// <summary>
        /// Returns the pad class for a padstack, creating it on first use. The class is named after
        /// the padstack and added to the board. The cache key is the padstack object, so two
        /// distinct padstack objects with the same name produce two classes with that name.
        /// </summary>
        private IPCB_ObjectClass GetOrCreatePadClass(PCBFootprintPadstack padstack)
        {
            Condition.Check(padstack != null, "Padstack is undefined.");

            IPCB_ObjectClass padClass;

            if (padClassesCache.TryGetValue(padstack, out padClass))
            {
                return padClass;
            }
            padClass = GlobalVars.PCBServer.PCBClassFactoryByClassMember(TClassMemberKind.eClassMember_Pad);
            padClass.SetState_Name(padstack.Name);
            AltiumBoard.AddPCBObject(padClass);
            padClassesCache.Add(padstack, padClass);
            return padClass;
        }

        /// <summary>
        /// Lists only the padstacks that reached GetOrCreatePadClass: those with a hole whose pad
        /// was actually created.
        /// </summary>
        protected IEnumerable<PCBFootprintPadstack> GetUsedFootprintPadstacks()
        {
            return padClassesCache.Keys;
        }

        /// <summary>
        /// After the base builds the pad, a padstack that has a hole also gets the pad registered
        /// by its board-wide name in the padstack's pad class. InPadClass queries in the
        /// power-plane rules depend on this class.
        /// </summary>
        protected override IPCB_Pad CreatePadstackPCBPrimitive(IPCB_Primitive pcbContainer, PCBPadstack padstack, ILogSection logSection)
        {
            IPCB_Pad pcbPad = base.CreatePadstackPCBPrimitive(pcbContainer, padstack, logSection);

            if (padstack.FootprintPadstack != null && padstack.FootprintPadstack.Hole != null && pcbPad != null)
            {
                IPCB_ObjectClass padClass = GetOrCreatePadClass(padstack.FootprintPadstack);

                string globalPadName = GetGlobalPadName(pcbContainer, pcbPad, padstack);
                padClass.AddMemberByName(globalPadName);
            }

            return pcbPad;
        }

        /// <summary>
        /// Builds the name under which a pad joins its pad class. A pad named 3 in component U1
        /// gives U1-3. A free board pad whose padstack belongs to a pin of component J2 gives
        /// Free-J2. Any other free pad gives Free-3. Containers other than a component or the board
        /// throw ZukenException.
        /// </summary>
        private string GetGlobalPadName(IPCB_Primitive pcbContainer, IPCB_Pad pcbPad, PCBPadstack padstack)
        {
            string globalPadName = pcbPad.GetState_Name();

            TObjectId tObjectId = pcbContainer.GetState_ObjectID();
            if (tObjectId == TObjectId.Component)
            {
                IPCB_Text text = IPCB_ComponentHelper.GetState_Name((IPCB_Component)pcbContainer);
                globalPadName = string.Format( "{0}-{1}", text.GetState_Text(), globalPadName);
            }
            else if (tObjectId == TObjectId.Board)
            {
                PCBBoardPin pin = padstack.Pin as PCBBoardPin;
                if (pin != null)
                {
                    // Here the pad name is replaced by the component reference rather than
                    // combined with it.
                    globalPadName = pin.Component.Reference;
                }
                globalPadName = string.Format("Free-{0}", globalPadName);
            }
            else
            {
                throw new ZukenException("Unknown container type: " + pcbContainer.GetState_ObjectIDString());
            }
            return globalPadName;
        }

        /// <summary>
        /// Decides whether a board padstack becomes a via. A buildup via or a through padstack is
        /// always a via. Otherwise it is a via only when it connects more than one conductive layer
        /// but not all of them. For example, on a 6-layer board, connecting layers 1 and 2 gives a
        /// via, while one layer or all 6 does not. The cast throws InvalidCastException if the
        /// padstack is not a PCBBoardPadstack.
        /// </summary>
        protected override bool IsPadstackIsVia(PCBPadstack padstack)
        {
            PCBBoardPadstack boardPadstack = (PCBBoardPadstack) padstack;
            if (boardPadstack.FootprintPadstack != null)
            {
                if (boardPadstack.FootprintPadstack.IsBuildupVia != null)
                {
                    if (padstack.FootprintPadstack.IsBuildupVia.Value)
                    {
                        return true;
                    }
                }

                if (boardPadstack.FootprintPadstack.ThroughMode == FootprintPadstackThroughMode.THROUGH)
                {
                    return true;
                }
            }

            // Counts only layer entries whose status is CONNECT. Entries with any other status do
            // not count toward the span.
            int layerClassesCount = boardPadstack.ConductiveLayers.Count(status => status.Item2 == PadstackLayerConnectStatus.CONNECT);
            int boardLayerCount = CRBoard.Layers.GetCount(LayerClass.Conductive);
            if (layerClassesCount > 1 && layerClassesCount < boardLayerCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes sure a drill pair exists for two layers and returns the board's pair object for
        /// them. Only the pair from the top layer to the bottom layer is never added here. Every
        /// other pair is added at most once per record in addedLayerPairs.
        /// </summary>
        private IPCB_DrillLayerPair AddLayerPair(IV7_Layer lowLayer, IV7_Layer highLayer)
        {
            uint lowLayerID = lowLayer.GetID();
            uint highLayerID = highLayer.GetID();
            if (lowLayerID!=(uint) TV6_Layer.eTopLayer || highLayerID!=(uint) TV6_Layer.eBottomLayer )
            {
                IDPair idPair = new IDPair(lowLayerID, highLayerID);
                if (!addedLayerPairs.Contains(idPair))
                {
                    AltiumBoard.AddLayerPair(lowLayer, highLayer);
                    addedLayerPairs.Add(idPair);
                }
            }
            
            // The lookup casts the V7 IDs to V6 layers and runs even when nothing was added, so an
            // existing pair is returned as well.
            return AltiumBoard.GetState_LayerPairByPair((TV6_Layer) lowLayerID, (TV6_Layer) highLayerID);
        }

        /// <summary>
        /// A hole is imported only if its own layer maps. A null via, returned when the span layers
        /// do not map, makes the hole count as not imported.
        /// </summary>
        private bool ImportHole(IPCB_Primitive pcbContainer, PCBHole hole)
        {
            IV7_Layer altiumLayer;
            if (!AltiumLayerByZukenLayer(hole.Layer, out altiumLayer))
            {
                return false;
            }

            IPCB_Via via = CreateHolePCBPrimitive(hole, altiumLayer);
            if (via != null)
            {
                AddPrimitiveToContainer(pcbContainer, via, hole);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a multilayer via from a circular hole. It spans the hole's from and to layers and
        /// takes its location from the circle centre. Pad size and hole size are both the diameter,
        /// so R = 0.5 gives 1.0 in source units before AltiumCoord. If either span layer does not
        /// map, the created via is dropped and null is returned.
        /// </summary>
        private IPCB_Via CreateHolePCBPrimitive(PCBHole hole, IV7_Layer altiumLayer)
        {
            Condition.Check(hole != null, "hole not assigned.");

            Circle circle = hole.Geometry as Circle;
            Condition.Check(circle != null, "circle not assigned.");
            Condition.Check(circle.Pt != null, "Center of circle is undefined.");
            Condition.Check(circle.R != null, "Radius of circle is undefined.");

            IPCB_Via via = (IPCB_Via) CreatePCBObject(TObjectId.Via);
            SetLayer(via, TV6_Layer.eMultiLayer);

            IV7_Layer lowAltiumLayer;
            AltiumLayerByZukenLayer(hole.FromTo.FromLayer, out lowAltiumLayer);
            IV7_Layer highAltiumLayer;
            AltiumLayerByZukenLayer(hole.FromTo.ToLayer, out highAltiumLayer);
            if (lowAltiumLayer == null || highAltiumLayer == null)
            {
                return null;
            }
            IPCB_DrillLayerPair drillLayerPair = AddLayerPair(lowAltiumLayer, highAltiumLayer);
            // Drill guides and drill drawings are switched on for every pair that a hole uses.
            drillLayerPair.SetState_PlotDrillGuide(true);
            drillLayerPair.SetState_PlotDrillDrawing(true);

            via.SetState_LowLayer(lowAltiumLayer);
            via.SetState_HighLayer(highAltiumLayer);

            via.SetState_Mode(TPadMode.ePadMode_Simple);
            via.SetState_XLocation(AltiumCoordX(circle.Pt.X));
            via.SetState_YLocation(AltiumCoordY(circle.Pt.Y));
            via.SetState_Size(AltiumCoord(circle.R.Value*2));
            via.SetState_HoleSize(AltiumCoord(circle.R.Value*2));
           
            return via;
        }

        /// <summary>
        /// Intercepts surfaces on the keep-out layer; all other surfaces go to the base. The first
        /// keep-out surface defines the board outline and is also drawn as contour primitives. The
        /// open shapes of keep-out surfaces become board cutouts. Keep-out surfaces never reach the
        /// base, so they are not imported as regions.
        /// </summary>
        protected override void CreateSurfacePCBPrimitives(Surface surface, IV7_Layer altiumLayer,
            List<IPCB_Primitive> primitives,
            TSurfaceImportType importType = TSurfaceImportType.IMPORT_AS_REGION)
        {
            // V7_Layer wraps the layer only to read its numeric ID for comparison with the
            // keep-out layer.
            if (new V7_Layer(altiumLayer).ID == (uint) TV6_Layer.eKeepOutLayer)
            {
                // Later keep-out surfaces leave the outline unchanged. Their open shapes are still
                // collected as cutouts below.
                if (boardOutline == null)
                {
                    boardOutline = new VertexList();
                    LineUtils.PrepareVerticesForDrawing(surface.Shape, boardOutline);
                    CreateContourPCBPrimitives(boardOutline, altiumLayer, primitives);
                }

                foreach (OpenShape openShape in surface.OpenShapes)
                {
                    // A null contour means the open shape gave no usable contour, so that shape
                    // adds no cutout and no primitives.
                    IPCB_Contour boardCutout = CreatePCBContourFromVertices(openShape.Vertices);
                    if (boardCutout != null)
                    {
                        boardCutouts.Add(boardCutout);
                        CreateContourPCBPrimitives(surface.Shape.Vertices, altiumLayer, primitives);
                    }
                }

                return;
            }

            base.CreateSurfacePCBPrimitives(surface, altiumLayer, primitives, importType);
        }

        /// <summary>
        /// Turns each area on a layer whose name starts with COMPAREA (any case) into a 3D body of
        /// the component. Standoff and overall heights come from the area's lower and upper
        /// heights, projection follows the placement side, and the outline is placed at the
        /// component position. Areas with both heights zero are skipped.
        /// </summary>
        protected void Create3DBody(IPCB_Component pcbComponent, PCBComponent component, ILogSection logSection)
        {
            // maxHeight holds the highest upper height among the created bodies. Starting at
            // int.MinValue and clamping with Math.Max below gives a component height of 0 when no
            // body qualifies.
            int maxHeight = int.MinValue;
            foreach (PCBPrimitive primitive in component.Primitives)
            {
              
                if (primitive is PCBArea
                    && primitive.Layer.Name.StartsWith("COMPAREA", StringComparison.InvariantCultureIgnoreCase))
                {
                    PCBArea compArea = (PCBArea) primitive;
                    if(compArea.LowerHeight == 0.0 && compArea.UpperHeight == 0.0)
                    {
                           continue;
                    }
                    // The upper height counts toward maxHeight before the body is known to be valid,
                    // so a body that is dropped later still affects the component height.
                    int lowerHeight = AltiumCoord(compArea.LowerHeight.Value);
                    int upperHeight = AltiumCoord(compArea.UpperHeight.Value);
                    if (upperHeight > maxHeight)
                    {
                        maxHeight = upperHeight;
                    }

                    // The body is configured only if it also exposes the region-shape interface.
                    // Otherwise the area adds nothing beyond its height.
                    IPCB_ComponentBody body = (IPCB_ComponentBody)GlobalVars.PCBServer.PCBObjectFactory(TObjectId.ComponentBody, TDimensionKind.eNoDimension, TObjectCreationMode.eCreate_Default);
                    IPCB_RegionShape shapedBody = body as IPCB_RegionShape;
                    if (shapedBody != null)
                    {
                        body.SetStandoffHeight(lowerHeight);
                        body.SetOverallHeight(upperHeight);


                        IV7_Layer altiumLayer;
                        if (!AltiumLayerByZukenLayer(compArea.Layer, out altiumLayer))
                        {
                            (logSection as IZukenLogSection).AddWarning("Cannot create 3D body for {0} because layer is undefined.",
                                component);
                            return;
                        }

                        // Utils.SameText compares the side with B, so B gives a bottom projection
                        // and any other value, including empty, gives top.
                        if (Utils.SameText(component.PlacementSide, "B"))
                        {
                            IPCB_ComponentBodyHelper.SetBodyProjection(body, TBoardSide.eBoardSide_Bottom);
                        }
                        else
                        {
                            IPCB_ComponentBodyHelper.SetBodyProjection(body, TBoardSide.eBoardSide_Top);
                        }
                        body.SetState_V7Layer(altiumLayer);


                        if (compArea.Geometry is Surface)
                        {
                            Surface compAreaShape = (Surface) compArea.Geometry;
                           
                            List<IPolySegment> polySegments = new List<IPolySegment>();
                            // The component position is pushed as a temporary offset so that the
                            // area outline, given relative to the component, is converted to board
                            // coordinates. The offset is revoked at once so later conversions are
                            // not affected, and the push and revoke must stay paired.
                            SetAltiumPrimitivesOffset(AltiumCoordX(component.Pt.X), AltiumCoordY(component.Pt.Y));
                            GetPolySegments(compAreaShape.Shape.Vertices, polySegments);
                            RevokeLastAltiumPrimitivesOffset();
                            if (polySegments.Count > 0)
                            {
                                // The count is n, and slot n is written with a copy of segment 0
                                // to close the shape. For 4 segments, slots 0 to 3 hold the
                                // outline and slot 4 repeats slot 0.
                                shapedBody.SetState_ShapeSegmentCount(polySegments.Count);
                                for (int i = 0; i < polySegments.Count; i++)
                                {
                                    shapedBody.SetState_ShapeSegment(i, polySegments.ElementAt(i));
                                }
                                shapedBody.SetState_ShapeSegment(polySegments.Count, polySegments.ElementAt(0));
                                shapedBody.UpdateContourFromShape(true);
                            }
                           
                            


                            // The body is added even when the outline gave no segments, in which
                            // case it keeps the heights and layer but no shape.
                            pcbComponent.AddPCBObject(body);
                        }
                    }
                   
                }
            }
            pcbComponent.SetState_Height(Math.Max(0, maxHeight));
        }

        /// <summary>
        /// Returns the component class for a compDRCGroup name, creating it, adding it to the board
        /// and caching it on first use. Null or empty names give null, and no class is created.
        /// </summary>
        private IPCB_ObjectClass GetOrCreateComponentClass(string compClassName)
        {
            if (string.IsNullOrEmpty(compClassName))
            {
                return null;
            }

            IPCB_ObjectClass oclass = GetComponentClass(compClassName);
            if (oclass != null)
            {
                return oclass;
            }

            oclass = GlobalVars.PCBServer.PCBClassFactoryByClassMember(TClassMemberKind.eClassMember_Component);
            oclass.SetState_SuperClass(false);
            oclass.SetState_Name(compClassName);
            AltiumBoard.AddPCBObject(oclass);
            compClassesCache.Add(compClassName,oclass);
            return oclass;
        }

        /// <summary>
        /// Looks only in the cache, so a class that exists on the board but was not created here is
        /// not found.
        /// </summary>
        private IPCB_ObjectClass GetComponentClass(string compClassName)
        {
            if (string.IsNullOrEmpty(compClassName))
            {
                return null;
            }

            IPCB_ObjectClass oclass;
            if (compClassesCache.TryGetValue(compClassName,out oclass))
            {
                return oclass;
            }

            return null;
        }


        /// <summary>
        /// Imports one placed component. CurrentComponent is set for the whole call so that layer
        /// mapping uses the component's footprint-to-board layer map, and it is reset in finally.
        /// The designator text, bottom-side flip, primitives, 3D body, rotation, dimensions and
        /// component class are set in the fixed order below, and it returns whether all child
        /// primitives and dimensions were imported.
        /// </summary>
        private bool ImportComponent(IPCB_Primitive pcbContainer, PCBComponent component, ILogSection logSection)
        {
            Condition.Check(component != null, "Component not assigned.");
            Condition.Check(component.Pt != null, "Pt not assigned.");

            CurrentComponent = component;
            try
            {
                IPCB_Component pcbComponent = (IPCB_Component) CreatePCBObject(TObjectId.Component);
                pcbComponent.SetState_Board(AltiumBoard);
                SetLayer(pcbComponent, TV6_Layer.eTopLayer);
                pcbComponent.SetState_XLocation(AltiumCoordX(component.Pt.X));
                pcbComponent.SetState_YLocation(AltiumCoordY(component.Pt.Y));
                pcbComponent.SetState_XSizeYSize();

                IPCB_Text nameText = IPCB_ComponentHelper.GetState_Name(pcbComponent);

                // The first PCBSymbolText among the absolute-coordinate primitives is taken as the
                // designator text. The others stay and are imported as ordinary primitives.
                PCBSymbolText symbolDesignator = component.AbsoluteCoordinateContainer.Primitives.OfType<PCBSymbolText>().FirstOrDefault();

                if (symbolDesignator != null)
                {
                    SetText(symbolDesignator.Text, nameText);
                    nameText.SetState_XSizeYSize();
                    pcbComponent.SetState_NameOn(true);
                    IPCB_ComponentHelper.SetState_NameAutoPos(pcbComponent, TTextAutoposition.eTextCenterCenter);
                    component.AbsoluteCoordinateContainer.Primitives.Remove(symbolDesignator);
                }
                else
                {
                    // Without a designator text, the reference still becomes the name but is
                    // hidden.
                    nameText.SetState_Text(component.Reference);
                    pcbComponent.SetState_NameOn(false);
                }

                IPCB_Text commentText = IPCB_ComponentHelper.GetState_Comment(pcbComponent);
                commentText.SetState_Text(component.Part);
                pcbComponent.SetState_CommentOn(false);
                pcbComponent.SetState_SourceLibReference(component.OriginalReference);
                pcbComponent.SetState_FootprintDescription(component.FootprintSpec);
                pcbComponent.SetState_Pattern(component.Footprint);
                if (component.FootprintReference != null)
                {
                    // The library path is the destination file name of the footprint library plus
                    // the PCB library extension.
                    String fileName = component.FootprintReference.Library.DstFileName;
                    fileName += "." + GlobalVars.DocumentKindExtension("PCBLIB");
                    pcbComponent.SetState_SourceFootprintLibrary(fileName);
                }
                ILogSection compLogSection =
                    (logSection as IZukenLogSection).AddSubSection("{0} importing.", new object[] { component });
                if (Utils.SameText(component.PlacementSide, "B"))
                {
                    // The component is mirrored horizontally about its own X location. Name and
                    // comment are mirrored and moved to the bottom overlay, and the reverse
                    // footprint name and library replace the front ones when present.
                    pcbComponent.FlipXY(pcbComponent.GetState_XLocation(), TMirrorOperation.eMirror_Horizontally);
                    nameText.SetState_Mirror(true);
                    nameText.SetState_Layer(TV6_Layer.eBottomOverlay);
                    commentText.SetState_Mirror(true);
                    commentText.SetState_Layer(TV6_Layer.eBottomOverlay);
                    if (component.ReverseFootprint != null)
                    {
                        pcbComponent.SetState_Pattern(component.ReverseFootprint);
                    }
                    if (component.ReverseFootprintReference != null)
                    {
                        String fileName = component.ReverseFootprintReference.Library.DstFileName;
                        fileName += "." + GlobalVars.DocumentKindExtension("PCBLIB");
                        pcbComponent.SetState_SourceFootprintLibrary(fileName);
                    }
                }

                if (symbolDesignator != null)
                {
                    // A nonzero text angle rotates the name about the component origin, not about
                    // the text's own position.
                    if (symbolDesignator.Text.TextAngle != null && symbolDesignator.Text.TextAngle != 0.0)
                    {
                        nameText.RotateAroundXY(AltiumCoordX(component.Pt.X), AltiumCoordY(component.Pt.Y),
                            symbolDesignator.Text.TextAngle.Value);
                    }
                }
                

                bool imported = ImportPrimitives(pcbComponent, component.Primitives, AltiumCoordX(component.Pt.X),
                    AltiumCoordY(component.Pt.Y), compLogSection);
                // The 3D body is also built before rotating, so it turns with the component.
                Create3DBody(pcbComponent, component, compLogSection);
                if (component.Angle != null && component.Angle != 0.0)
                {
                    pcbComponent.RotateAroundXY(pcbComponent.GetState_XLocation(), pcbComponent.GetState_YLocation(),
                        component.Angle.Value);
                }
                // Absolute-coordinate primitives are imported after the rotation, so they keep
                // their given board positions. The result is combined with &=, so any failure
                // makes the component report false.
                imported &= ImportPrimitives(pcbComponent, component.AbsoluteCoordinateContainer.Primitives,
                    compLogSection);

                IEnumerable<PCBAbstractDimension> dimensions = component.Primitives.OfType<PCBAbstractDimension>();
                // Dimensions found among the component primitives are imported into the board
                // rather than the component, with the component passed along.
                imported &= ImportDimensions(AltiumBoard, dimensions, component, compLogSection);

                // The component is added to its container only after all its children, body and
                // rotation are in place. It is passed with no source primitive, so it gets no net.
                AddPrimitiveToContainer(pcbContainer, pcbComponent, null);

                String compDRCGroup = null;
                if (component.FootprintReference != null)
                {
                    // The footprint property compDRCGroup names the component class. Components
                    // are added to it by designator text, and a missing or empty property only
                    // logs a warning.
                    compDRCGroup = component.FootprintReference.TryGetPropertyValueS("compDRCGroup");
                }

                if (!string.IsNullOrEmpty(compDRCGroup))
                {
                    IPCB_ObjectClass compClass =
                        GetOrCreateComponentClass(compDRCGroup);
                    // Add this component to the component class
                    if (compClass != null)
                    {
                        compClass.AddMemberByName(nameText.GetState_Text());
                    }
                }
                else
                {
                    (compLogSection as IZukenLogSection).AddWarning("Cannot find property 'compDRCGroup' of footprint for {0}.", new object[] { component });
                }
                return imported;
            }
            finally
            {
                CurrentComponent = null;
            }
        }

        /// <summary>
        /// Imports each dimension into the container and returns true only if all succeed, or if
        /// there are none. ImportDimension is called before the &amp;&amp;, so a failure does not
        /// stop later dimensions from being tried. The log line reads imported whatever the result.
        /// </summary>
        private bool ImportDimensions(IPCB_Primitive pcbContainer, IEnumerable<PCBAbstractDimension> dimensions, PCBComponent component, ILogSection logSection)
        {
            bool imported = true;
            foreach (PCBAbstractDimension dimension in dimensions)
            {
                imported = ImportDimension(pcbContainer, dimension, component) && imported;
                (logSection as IZukenLogSection).AddEvent("'{0}' was imported.", dimension);
            }
            return imported;
        }

        /// <summary>
        /// After the base builds the via, a board padstack gets its low and high layers and a drill
        /// pair from its FromTo span. If either end does not map, the via keeps the layers the base
        /// gave it.
        /// </summary>
        protected override IPCB_Via CreatePadstackPCBPrimitiveAsVia(PCBPadstack padstack, ILogSection logSection)
        {
            IPCB_Via via = base.CreatePadstackPCBPrimitiveAsVia(padstack, logSection);
            PCBBoardPadstack boardPadstack = padstack as PCBBoardPadstack;
            if (via != null && boardPadstack != null)
            {
                IV7_Layer lowAltiumLayer;
                AltiumLayerByZukenLayer(boardPadstack.FromTo.FromLayer, out lowAltiumLayer);
                IV7_Layer highAltiumLayer;
                AltiumLayerByZukenLayer(boardPadstack.FromTo.ToLayer, out highAltiumLayer);
                if (lowAltiumLayer == null || highAltiumLayer == null)
                {
                    return via;
                }
                IPCB_DrillLayerPair drillLayerPair = AddLayerPair(lowAltiumLayer, highAltiumLayer);
                drillLayerPair.SetState_PlotDrillGuide(true);
                drillLayerPair.SetState_PlotDrillDrawing(true);
                via.SetState_LowLayer(lowAltiumLayer);
                via.SetState_HighLayer(highAltiumLayer);
            }
            return via;
        }

        /// <summary>
        /// Turns prohibit areas on free board space into confinement rooms. The prohibit type picks
        /// the object query, and a _B in the layer name picks bottom, else top. Each hole contour
        /// of each created region becomes a Restrict_n room plus a matching clearance rule. Areas
        /// inside components, unsupported prohibit types and missing boards are skipped, and the
        /// method always returns true.
        /// </summary>
        protected override bool CreatePolygonRoom(IPCB_Primitive pcbContainer, PCBPrimitive primitive)
        {
            if (pcbContainer.GetState_ObjectID() != TObjectId.Board)
            // Restrict regions can be imported only between free pads
            {
                return true;
            }

            IV7_Layer layer;
            // The check is Contains, so _B anywhere in the layer name selects the bottom side.
            if (primitive.Layer.Name.Contains("_B"))
            {
                layer = new V7_Layer(TV6_Layer.eBottomLayer);
            }
            else
            {
                layer = new V7_Layer(TV6_Layer.eTopLayer);
            }

            CRLib.PCB.Geometry geometry = null;
            if (primitive is PCBArea)
            {
                geometry = ((PCBArea) primitive).Geometry;
            }
            if (primitive is PCBSurface)
            {
                geometry = ((PCBSurface) primitive).Surface;
            }

            if (geometry != null)
            {
                // Rules go to the board the server reports as current, which Run has focused
                // before this point.
                IPCB_Board board = GlobalVars.PCBServer.GetCurrentPCBBoard();
                if (board == null)
                {
                    return true;
                }

                string queryPattern = "All";
                // The casts assume a non-conductive layer and throw InvalidCastException
                // otherwise. For example, WIRE_PROHIBIT on a layer named X_B ends up as (IsTrack
                // or IsArc) and OnBottomLayer.
                if (((PCBNonConductiveLayer) primitive.Layer).LayerType ==
                    NonConductiveLayerType.ONLYWIRE_PROHIBIT
                    || ((PCBNonConductiveLayer) primitive.Layer).LayerType == NonConductiveLayerType.WIRE_PROHIBIT)
                {
                    // One or another
                    queryPattern = "(IsTrack or IsArc)";
                }
                else if (((PCBNonConductiveLayer) primitive.Layer).LayerType == NonConductiveLayerType.VIA_PROHIBIT)
                {
                    queryPattern = "(IsVia or IsThruPin)";
                }
                else if (((PCBNonConductiveLayer) primitive.Layer).LayerType ==
                         NonConductiveLayerType.PLACEMENT_PROHIBIT)
                {
                    queryPattern = "IsPad";
                }
                else
                {
                    // In altium there are only these 4 prohibit types.
                    //Silk-prohibit, max-room, drill-prohibit and others

                    return true;
                }


                TV6_Layer altiumV6Layer;
                if (primitive.Layer.Name.Contains("_B"))
                {
                    altiumV6Layer = TV6_Layer.eBottomLayer;
                    queryPattern += " and OnBottomLayer";
                }
                else
                {
                    altiumV6Layer = TV6_Layer.eTopLayer;
                    queryPattern += " and OnTopLayer";
                }
                
                List<IPCB_Primitive> primitives = new List<IPCB_Primitive>();
                // The geometry is converted to primitives on the chosen top or bottom layer, and
                // only these temporary primitives are read for their contours. They are not added
                // to the board here.
                bool imported = CreateGeometryPCBPrimitives(geometry, layer, primitives);

                if (imported)
                {
                    foreach (IPCB_Primitive p in primitives)
                    {
                        IPCB_ConfinementConstraint cs = null;
                        if (p is IPCB_Region)
                        {
                            IPCB_GeometricPolygon gp = ((IPCB_Region) p).GetGeometricPolygon();
                            // Regions of zero area are skipped.
                            if (gp.GetState_Area() > 0)
                            {
                                for (int i = 0; i < gp.GetState_Count(); i++)
                                {
                                    // A rule object is created for every contour, but only hole
                                    // contours are filled and added to the board.
                                    cs = (IPCB_ConfinementConstraint) GlobalVars.PCBServer.PCBRuleFactory(
                                        TRuleKind.eRule_ConfinementConstraint);
                                    if (gp.GetState_IsHole(i))
                                    {
                                        // it is cut-out
                                        cs.SetState_Kind(TConfinementStyle.eConfine_Inside);
                                        cs.SetState_Name("Restrict_" + restrictRoomCount);
                                        cs.SetState_Layer(altiumV6Layer);
                                        cs.SetState_Scope1Expression(queryPattern); 


                                        IPCB_Contour contour = gp.GetState_Contour(i);

                                        // Point count is the contour's point count n, and slot n
                                        // repeats point 0 to close the room. Four points fill
                                        // slots 0 to 3, and slot 4 repeats point 0.
                                        cs.SetState_PointCount(contour.GetState_Count());
                                        for (int j = 0; j < contour.GetState_Count(); j++)
                                        {
                                            PolySegment polySegment = new PolySegment();
                                            polySegment.Vx = contour.GetState_PointX(j);
                                            polySegment.Vy = contour.GetState_PointY(j);
                                            cs.SetState_Segments(j, polySegment);
                                        }
                                        PolySegment polySegmentEnd = new PolySegment();
                                        polySegmentEnd.Vx = contour.GetState_PointX(0);
                                        polySegmentEnd.Vy = contour.GetState_PointY(0);
                                        cs.SetState_Segments(contour.GetState_Count(), polySegmentEnd);

                                        board.AddPCBObject(cs);
                                        // The counter advances only for rooms actually added, so
                                        // names stay consecutive.
                                        restrictRoomCount++;

                                        // Keeps the same object kinds out of the room. Scope 1 is
                                        // objects within the room and scope 2 is the room's own
                                        // query, so for Restrict_3 the rule is named Clearance for
                                        // Restrict_3 with scope WithinRoom(Restrict_3).
                                        IPCB_ClearanceConstraint clear =
                                            (IPCB_ClearanceConstraint) GlobalVars.PCBServer.PCBRuleFactory(
                                                TRuleKind.eRule_Clearance);
                                        clear.SetState_Name("Clearance for " + cs.GetState_Name());
                                        clear.SetState_Scope1Expression("WithinRoom(" + cs.GetState_Name() + ")");
                                        clear.SetState_Scope2Expression(cs.GetState_Scope1Expression());
                                        board.AddPCBObject(clear);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds clearance rules in three phases. The default rule stack gives layer-only rules
        /// suffixed DEFAULT. Each unit used by other stacks gives rules scoped by layers and net
        /// classes, unless the default stack also uses that unit. Each pair of net groups gives
        /// rules between the two groups on each layer. The board's default clearance rule is
        /// removed first, but only when design rules exist.
        /// </summary>
        private void ImportClearanceConstraints()
        {
            if (CRBoard.DesignRules == null)
            {
                return;
            }

            RemoveDefaultRule(TRuleKind.eRule_Clearance);
            PCBDesignRuleStack defaultClearanceStack = CRBoard.DesignRules.DefaultDesignRuleStack;
            
            // Imports clearance rules for the default DesignRuleStack
            if (defaultClearanceStack != null)
            {
                // Groups the default stack's layers by unit. For example, pairs (1,U1), (2,U1) and
                // (3,U2) give U1 → {1,2} and U2 → {3}.
                Dictionary<PCBDesignRuleUnit, HashSet<int>> designRuleUnitWithLayers
                    = new Dictionary<PCBDesignRuleUnit, HashSet<int>>();
                foreach (PCBLayerUnitPair pair in defaultClearanceStack.Layers)
                {
                    HashSet<int> layers;
                    if (!designRuleUnitWithLayers.TryGetValue(pair.DesignRuleUnit, out layers))
                    {
                        layers = new HashSet<int>();
                        designRuleUnitWithLayers.Add(pair.DesignRuleUnit, layers);
                    }
                    layers.Add((int) pair.LayerNumber);
                }

                foreach (KeyValuePair<PCBDesignRuleUnit, HashSet<int>> pair in designRuleUnitWithLayers)
                {
                    PCBDesignRuleUnit designRuleUnit = pair.Key;

                    // A null net-class set per layer makes the scope layer-only. Passing null for
                    // scope 2 gives an empty scope 2 expression.
                    Dictionary<int, HashSet<string>> layersWithNetClasses =
                        pair.Value.ToDictionary(layer => layer, layer => (HashSet<string>) null);
        
                    CreateClearanceRulesFromUnit(designRuleUnit, layersWithNetClasses, null, "DEFAULT");
                }
            }

            // Unit → layer → stacks for every stack. Separately, net classes per stack, whose
            // building also creates those classes on the board.
            Dictionary<PCBDesignRuleUnit, Dictionary<int, HashSet<PCBDesignRuleStack>>> layersWithStacksByUnits =
                GetLayersWithStacksByUnits();
            Dictionary<PCBDesignRuleStack, HashSet<string>> netClassesByStacks = GetNetClassesByStacks();

            foreach (KeyValuePair<PCBDesignRuleUnit, Dictionary<int, HashSet<PCBDesignRuleStack>>> pair in layersWithStacksByUnits)
            {
                PCBDesignRuleUnit designRuleUnit = pair.Key;
                Dictionary<int, HashSet<PCBDesignRuleStack>> layersWithStacks = pair.Value;

                Dictionary<int, HashSet<string>> layerWithNetClasses = new Dictionary<int, HashSet<string>>();

                foreach (KeyValuePair<int, HashSet<PCBDesignRuleStack>> pair2 in layersWithStacks)
                {
                    int layer = pair2.Key;
                    foreach (PCBDesignRuleStack stack in pair2.Value)
                    {
                        HashSet<string> netClassesHash;
                        if (!layerWithNetClasses.TryGetValue(layer, out netClassesHash))
                        {
                            netClassesHash = new HashSet<string>();
                            layerWithNetClasses.Add(layer, netClassesHash);
                        }

                        HashSet<string> stackNetClasses;

                        if (netClassesByStacks.TryGetValue(stack, out stackNetClasses))
                        {
                            netClassesHash.UnionWith(stackNetClasses);
                        }
                    }
                }

                // A unit already imported through the default stack is skipped here, so its values
                // are not written twice with different scopes.
                bool unitUsedInDefaultStack = defaultClearanceStack != null
                                              && defaultClearanceStack.Layers.Any(
                                                  item => item.DesignRuleUnit == designRuleUnit);

                // Rules are made only if some layer has at least one net class. Both scopes are
                // the same expression, so the rule applies between nets of those classes on those
                // layers.
                if (layerWithNetClasses.Values.Any(netClasses => netClasses.Any()) && !unitUsedInDefaultStack)
                {
                    //import clearances only if they were not imported with DEFAULT clearance
                    CreateClearanceRulesFromUnit(designRuleUnit, layerWithNetClasses, layerWithNetClasses);
                }
            }

            //import clearances between different net groups
            Dictionary<PCBDesignRuleStack, HashSet<PCBNetGroupGroup>> netGroupsByStacks = GetNetGroupsByStacks();
            //calculate progress bar values
            int progressMaximum = layersWithStacksByUnits.Values.Count();
            // Progress advances once per rule unit used by a stack.
            int progress = 0;
            foreach (var unitWithstacks in layersWithStacksByUnits)
            {
                var designRuleUnit = unitWithstacks.Key;
                var layersWithStacks = unitWithstacks.Value;
                var ng1LayerWithNetGroups = new Dictionary<int, HashSet<PCBNetGroupGroup>>(); //first set of Queries
                //for current DesignRuleUnit we have LayersWithStacks. Covert stacks to NetGroups
                foreach (var layerWithStacksKVP in layersWithStacks)
                {
                    var layer = layerWithStacksKVP.Key;
                    foreach (PCBDesignRuleStack stack in layerWithStacksKVP.Value)
                    {
                        HashSet<PCBNetGroupGroup> netGroupsOfStack;
                        if (!ng1LayerWithNetGroups.TryGetValue(layer, out netGroupsOfStack))
                        {
                            netGroupsOfStack = new HashSet<PCBNetGroupGroup>();
                            ng1LayerWithNetGroups.Add(layer, netGroupsOfStack);
                        }
                        HashSet<PCBNetGroupGroup> stackNetGroupGroups;
                        if (netGroupsByStacks.TryGetValue(stack, out stackNetGroupGroups))
                        {
                            netGroupsOfStack.UnionWith(stackNetGroupGroups);
                        }
                    }
                }
                //every NetGroupGroup have criteria to make. Create rule for every NetGroup, as it listed in NetGroupGroup
                foreach (var layerNGs in ng1LayerWithNetGroups)
                {
                    int layer = layerNGs.Key;
                    foreach (PCBNetGroupGroup ngGroup in layerNGs.Value)
                    {
                        // One rule set is made per layer and net-group pair. Scope 1 is
                        // NetGroup1's name and scope 2 is NetGroup2's name, both used as net class
                        // names in InNetClass. The pair's name becomes the rule suffix.
                        var ng1 = new Dictionary<int, HashSet<string>>();
                        ng1.Add(layer, new HashSet<string>{ngGroup.NetGroup1.Name});
                        var ng2 = new Dictionary<int, HashSet<string>>();
                        ng2.Add(layer, new HashSet<string> { ngGroup.NetGroup2.Name });
                        CreateClearanceRulesFromUnit(designRuleUnit, ng1, ng2, ngGroup.Name);
                    }
                }
                progress++;
                DoProgress(progress, progressMaximum);
            }
        }

        /// <summary>
        /// Groups pairs of net groups by the rule stack they reference. Pairs without a stack are
        /// ignored.
        /// </summary>
        private Dictionary<PCBDesignRuleStack, HashSet<PCBNetGroupGroup>> GetNetGroupsByStacks()
        {
            var netGroupsByStacks = new Dictionary<PCBDesignRuleStack, HashSet<PCBNetGroupGroup>>();
            foreach (var ngGroup in CRBoard.DesignRules.NetGroupGroups.Values)
            {
                PCBDesignRuleStack ruleStack = ngGroup.DesignRuleStack;
                if (ruleStack != null)
                {
                    HashSet<PCBNetGroupGroup> targetNetNgs;
                    if (!netGroupsByStacks.TryGetValue(ruleStack, out targetNetNgs))
                    {
                        targetNetNgs = new HashSet<PCBNetGroupGroup>();
                        netGroupsByStacks.Add(ruleStack, targetNetNgs);
                    }
                    targetNetNgs.Add(ngGroup);
                }
            }

            return netGroupsByStacks;
        }

        /// <summary>
        /// Indexes every stack's layer entries as unit → layer number → stacks. For example, stack
        /// S1 with (2,U1) and S2 with (2,U1) and (3,U1) give U1 → {2:{S1,S2}, 3:{S2}}.
        /// </summary>
        private Dictionary<PCBDesignRuleUnit, Dictionary<int, HashSet<PCBDesignRuleStack>>> GetLayersWithStacksByUnits()
        {
            var layerWithDesignRuleStacksByUnits = new Dictionary<PCBDesignRuleUnit, Dictionary<int, HashSet<PCBDesignRuleStack>>>();
            foreach (PCBDesignRuleStack stack in CRBoard.DesignRules.DesignRuleStacks.Values)
            {
                foreach (PCBLayerUnitPair item in stack.Layers)
                {
                    Dictionary<int, HashSet<PCBDesignRuleStack>> layerWithDesignRuleStacks;
                    if (!layerWithDesignRuleStacksByUnits.TryGetValue(item.DesignRuleUnit, out layerWithDesignRuleStacks))
                    {
                        layerWithDesignRuleStacks = new Dictionary<int, HashSet<PCBDesignRuleStack>>();
                        layerWithDesignRuleStacksByUnits.Add(item.DesignRuleUnit, layerWithDesignRuleStacks);
                    }
                    HashSet<PCBDesignRuleStack> designRuleStacks;
                    if (!layerWithDesignRuleStacks.TryGetValue((int) item.LayerNumber, out designRuleStacks))
                    {
                        designRuleStacks = new HashSet<PCBDesignRuleStack>();
                        layerWithDesignRuleStacks.Add((int) item.LayerNumber, designRuleStacks);
                    }
                    designRuleStacks.Add(stack);
                }
            }
            return layerWithDesignRuleStacksByUnits;
        }

        /// <summary>
        /// Maps each rule stack to the names of the net classes of its net groups, creating those
        /// classes on the board as a side effect. A stack whose groups are all empty still gets an
        /// entry, with an empty set.
        /// </summary>
        private Dictionary<PCBDesignRuleStack, HashSet<string>> GetNetClassesByStacks()
        {
            var stackWithNetClasses = new Dictionary<PCBDesignRuleStack, HashSet<string>>();
            foreach (PCBNetGroup netGroup in CRBoard.DesignRules.NetGroups.Values)
            {
                PCBDesignRuleStack stack = netGroup.DesignRuleStack;
                if (stack != null)
                {
                    HashSet<string> netClasses;
                    if (!stackWithNetClasses.TryGetValue(stack, out netClasses))
                    {
                        netClasses = new HashSet<string>();
                        stackWithNetClasses.Add(stack, netClasses);
                    }

                    string altiumClassName = GetOrCreateNetClass(netGroup);
                    if (altiumClassName != null)
                    {
                        netClasses.Add(altiumClassName);
                    }
                }
            }
            return stackWithNetClasses;
        }

        /// <summary>
        /// Returns the net class name for a net group and creates the class on first use. An empty
        /// group gives null and no class. The cache is by name, so a second group with an already
        /// used name returns that name without adding its nets.
        /// </summary>
        private String GetOrCreateNetClass(PCBNetGroup netGroup)
        {
            if (!netGroup.List.Any())
            {
                return null;
            }

            if (netClassesCache.Contains(netGroup.Name))
            {
                return netGroup.Name;
            }

            var altiumClass = GlobalVars.PCBServer.PCBClassFactoryByClassMember(TClassMemberKind.eClassMember_Net);
            altiumClass.SetState_SuperClass(false);
            //Should be before setting members
            altiumClass.SetState_Name(netGroup.Name);
            foreach (string netname in netGroup.List)
            {
                altiumClass.AddMemberByName(netname);
            }

            AltiumBoard.AddPCBObject(altiumClass);
            netClassesCache.Add(netGroup.Name);
            return netGroup.Name;
        }

        /// <summary>
        /// Builds two clearance rules for one unit: same-net and different-net, each starting with
        /// gap -1 and the given scopes. Each item with exactly two elements and a positive value
        /// sets that clearance for every object-kind pair its elements map to. A rule is added to
        /// the board only if at least one pair was set.
        /// </summary>
        private void CreateClearanceRulesFromUnit(PCBDesignRuleUnit designRuleUnit,
            Dictionary<int, HashSet<string>> scope1, Dictionary<int, HashSet<string>> scope2, string nameSuffix = "")
        {
            var scope1Expression = GetQueryExpressionByLayersWithNetClasses(scope1);
            var scope2Expression = GetQueryExpressionByLayersWithNetClasses(scope2);

            bool emptySame = true;
            bool emptyDifferent = true;

            IPCB_ClearanceConstraint rule1 = (IPCB_ClearanceConstraint)CreatePCBRule(TRuleKind.eRule_Clearance); 
            rule1.SetState_NetScope(TNetScope.eNetScope_Same);
            rule1.SetState_Name("Clearance " + designRuleUnit.Name + " (Same Net) "+ nameSuffix);
            rule1.SetState_Gap(-1);
            rule1.SetState_Scope1Expression(scope1Expression);
            rule1.SetState_Scope2Expression(scope2Expression);

            //FYI: In Zuken rule "Permit Same Net Veiolations" is not checked by default.
            //and Clearance rule checks only Different net.
            IPCB_ClearanceConstraint rule2 = (IPCB_ClearanceConstraint)CreatePCBRule(TRuleKind.eRule_Clearance); 
            rule2.SetState_NetScope(TNetScope.eNetScope_Different);
            rule2.SetState_Name("Clearance " + designRuleUnit.Name + " (Different Net) " + nameSuffix);
            rule2.SetState_Gap(-1);
            rule2.SetState_Scope1Expression(scope1Expression);
            rule2.SetState_Scope2Expression(scope2Expression);


            foreach (PCBRuleClearance clearance in designRuleUnit.Items.Where(clearance => clearance.Value != 0))
            {
                if (clearance.Elements.Count == 2)
                {
                    if (clearance.Value > 0)
                    {
                        RuleElement firstObject = clearance.Elements.First();
                        RuleElement lastObject = clearance.Elements.Last();
                        // For example, WIRE against VIA with type CLEARANCE and value 0.2 sets
                        // AltiumCoord(0.2) on the different-net rule for (arc, via) and (track,
                        // via).
                        int altiumValue = AltiumValueByRuleValue((double)clearance.Value);

                        var altiumFirstObjects = FindObjectByRuleElement(firstObject);
                        var altiumLastObjects = FindObjectByRuleElement(lastObject);

                        foreach (var altiumObject1 in altiumFirstObjects)
                        {
                            foreach (var altiumObject2 in altiumLastObjects)
                            {
                                switch (clearance.Type)
                                {
                                    case RuleType.CLEARANCE:
                                        rule2.SetClearance_1(altiumObject1, altiumObject2, altiumValue);
                                        emptyDifferent = false;
                                        break;
                                    case RuleType.SAME_NET_CLEARANCE:
                                        rule1.SetClearance_1(altiumObject1, altiumObject2, altiumValue);
                                        emptySame = false;
                                        break;
                                    case RuleType.UNKNOWN:
                                    case RuleType.HEIGHT_CLEARANCE:
                                    case RuleType.INNER_COMP_CLEARANCE:
                                    case RuleType.INNER_NET_CLEARANCE:
                                    case RuleType.PADSTACK_CLEARANCE:
                                    case RuleType.PADSTACK_SAME_NAME_CLEARANCE:
                                        break;
                                    default:
                                        // Any RuleType not listed throws
                                        // ArgumentOutOfRangeException, so a new enum value needs
                                        // its own case here.
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                    }
                }
            }

            if (!emptySame)
            {
                AltiumBoard.AddPCBObject(rule1);
            }
            if (!emptyDifferent)
            {
                AltiumBoard.AddPCBObject(rule2);
            }
        }

        /// <summary>
        /// Maps a source rule element to the object kinds it covers. WIRE covers both arcs and
        /// tracks. The listed unmapped elements give an empty list, which makes the nested loops in
        /// CreateClearanceRulesFromUnit do nothing. Values not listed at all throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private List<TObjectClearanceId> FindObjectByRuleElement(RuleElement ruleElement)
        {
            List<TObjectClearanceId> objects = new List<TObjectClearanceId>();
            switch (ruleElement)
            {
                case RuleElement.WIRE:
                    objects.Add(TObjectClearanceId.eArcObjectClearance);
                    objects.Add(TObjectClearanceId.eTrackObjectClearance);
                    break;
                case RuleElement.BUILDUPVIA:
                case RuleElement.THROUGHHOLEVIA:
                case RuleElement.VIA:
                    objects.Add(TObjectClearanceId.eViaObjectClearance);
                       break;
                case RuleElement.THROUGHHOLEPIN:
                    objects.Add(TObjectClearanceId.eThroughHolePad);
                    break;
                case RuleElement.SMDPIN:
                    objects.Add(TObjectClearanceId.eSMDPad);
                    break;
                case RuleElement.LAYOUTAREA:
                    objects.Add(TObjectClearanceId.eComponentClearance);
                    break;
                case RuleElement.SURFACE:
                    objects.Add(TObjectClearanceId.eRegionObjectClearance);
                    break;
                case RuleElement.UNKNOWN:
                case RuleElement.INTERSTITIALVIA:
                case RuleElement.NOPAD:
                case RuleElement.TURN:
                case RuleElement.HOLE:
                case RuleElement.BUILDUPSKIPSTACKVIA:
                case RuleElement.BUILDUPLANDLESSVIA:
                case RuleElement.INTERSTITIALNOLANDVIA:
                case RuleElement.INTERSTITIALNOPLATINGVIA:
                case RuleElement.VIAINCORE:
                case RuleElement.VIAPASSINGCORE:
                case RuleElement.NOLANDVIAPASSINGCORE:
                case RuleElement.NOPLATINGVIAPASSINGCORE:
                case RuleElement.NOPLATINGVIAINCORE:
                case RuleElement.NOLANDVIAINCORE:
                case RuleElement.NOPLATINGVIA:
                case RuleElement.WIREPROHIBIT:
                case RuleElement.VIAPROHIBIT:
                case RuleElement.VIAHOLE:
                case RuleElement.VIAHOLEPROHIBIT:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ruleElement", ruleElement, null);
            }
            return objects;
        }

        /// <summary>
        /// Derives power-plane clearance from padstacks used on the board. For each holed padstack,
        /// every pad layer whose pad is a single circle gives a clearance of pad radius minus hole
        /// radius. Results are grouped by value into one rule each. The board's default rule is
        /// removed only when such padstacks exist.
        /// </summary>
        private void ImportPowerPlaneClearanceRules()
        {
            if (!GetUsedFootprintPadstacks().Any())
            {
                return;
            }


            RemoveDefaultRule(TRuleKind.eRule_MaxMinPowerPlaneClearance);

            var clearanceWithPadstacksWithLayers = new Dictionary<double, Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>>>();


            foreach (PCBFootprintPadstack padstack in GetUsedFootprintPadstacks().Where(padstack => padstack.Hole!=null)) //power plane connect
            {
                foreach (var connectStatus in padstack.PadSet)
                {
                    PCBFootprintPad pad = connectStatus.Pad;
                    PCBFootprintLayer layer = connectStatus.Layer;

                    if (pad.GeometryList.Count == 1)
                    {
                        Circle circleHole = padstack.Hole.Circle;
                        Circle circle = pad.GeometryList.Single() as Circle;
                        if (circle != null)
                        {
                            // For example, pad R 0.6 and hole R 0.4 give about 0.2. The double key
                            // compares exactly, so values that differ only by rounding form
                            // separate rules.
                            double clearance = circle.R.Value - circleHole.R.Value;
                            // A pad no larger than its hole gives zero or a negative value and is
                            // skipped.
                            if (clearance <= 0) // negative clearance is not allowed
                            {
                                continue;
                            }
                           
                            Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>> padWithLayers;
                            if (!clearanceWithPadstacksWithLayers.TryGetValue(clearance, out padWithLayers))
                            {
                                padWithLayers = new Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>>();
                                clearanceWithPadstacksWithLayers.Add(clearance, padWithLayers);
                            }
                            HashSet<PCBFootprintLayer> layers;
                            if (!padWithLayers.TryGetValue(padstack, out layers))
                            {
                                layers = new HashSet<PCBFootprintLayer>();
                                padWithLayers.Add(padstack, layers);
                            }
                            layers.Add(layer);

                        }
                    }
                }
            }


            foreach (KeyValuePair<double, Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>>> pair in clearanceWithPadstacksWithLayers)
            {
                var clearance = pair.Key;
                var padstackWithLayers = pair.Value;
                ImportPowerPlaneClearanceRule(clearance, padstackWithLayers);
            }
        }

        /// <summary>
        /// Adds one power-plane clearance rule for a value, scoped to the listed pad classes and
        /// layers. With no map it has no scope. The name formats the double with the current
        /// culture, so 0.2 may appear as 0,2.
        /// </summary>
        private void ImportPowerPlaneClearanceRule(double clearance, Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>> padstackWithLayers = null)
        {
            IPCB_PowerPlaneClearanceRule rule = (IPCB_PowerPlaneClearanceRule)CreatePCBRule(TRuleKind.eRule_MaxMinPowerPlaneClearance); 
            rule.SetState_Clearance(AltiumValueByRuleValue(clearance));
            
            string ruleName = string.Format("PlaneClearance_{0}", clearance);

            rule.SetState_Name(ruleName);

            if (padstackWithLayers != null)
            {
                String query = GetQueryExpressionByPadstacksWithLayers(padstackWithLayers);
                rule.SetState_Scope1Expression(query);
            }

            AltiumBoard.AddPCBObject(rule);
        }

        /// <summary>
        /// Turns layers with optional net classes into a query. Null gives an empty string. If no
        /// net class is given and every mapped layer is a mid layer, the result is just OnMid,
        /// which also happens when no layer maps, since both counts stay zero. Otherwise per-layer
        /// terms are joined with OR.
        /// </summary>
        private string GetQueryExpressionByLayersWithNetClasses(Dictionary<int, HashSet<string>> layerWithNetClasses)
        {
            string query = "";
            if (layerWithNetClasses == null)
            {
                return "";
            }
            int conductionLayerCount = 0;
            int conductionMidLayerCount = 0;


            bool emptyAll = true;
            foreach (var layerWithNetClassesKVP in layerWithNetClasses)
            {
                //Midlayer check
                var layerNumber = layerWithNetClassesKVP.Key;
                var netClasses = layerWithNetClassesKVP.Value;

                // The layer number is looked up as a conductive layer name, so layer 3 is found
                // under the name 3.
                var layer = (PCBConductiveLayer)CRBoard.Layers.GetByName(LayerClass.Conductive, layerNumber.ToString());
                IV7_Layer altLayer;
                if (AltiumLayerByZukenLayer(layer, out altLayer))
                {
                    conductionLayerCount++;
                    
                    var v7Layer = new V7_Layer(altLayer);
                    if (v7Layer.IsMidLayer())
                    {
                        conductionMidLayerCount++;
                    }
                }


                if (netClasses != null && netClasses.Count > 0) //There is netclass query exist
                {

                    emptyAll = false;
                }
            }

            if (conductionLayerCount == conductionMidLayerCount && emptyAll)
            {
                //All layers are mid-layers, if no netclasses are given
                return "OnMid";
            }

            // For example, with layer 1 mapped to top carrying classes A and B, and layer 4 mapped
            // to bottom with none, the result is (OnTop AND (InNetClass('A') OR InNetClass('B')))
            // OR OnBottom.
            foreach (var layerWithNetClassesKVP in layerWithNetClasses)
            {
                var layerNumber = layerWithNetClassesKVP.Key;
                var netClasses = layerWithNetClassesKVP.Value;
                String netClassQuery = GetExpressionByNetClasses(netClasses);


                var layer = (PCBConductiveLayer) CRBoard.Layers.GetByName(LayerClass.Conductive, layerNumber.ToString());
                String layerQuery = GetExpressionByLayer(layer);
                if (!String.IsNullOrEmpty(query))
                {
                    query += " OR ";
                }
                
                if (!String.IsNullOrEmpty(layerQuery) && !String.IsNullOrEmpty(netClassQuery))
                {
                    query += string.Format("({0} AND ({1}))", layerQuery, netClassQuery);
                }
                else if (!String.IsNullOrEmpty(layerQuery))
                {
                    query += layerQuery;
                }
                else
                {
                    query += netClassQuery;
                }

            }
            return query;
        }

        /// <summary>
        /// Joins net classes with OR, as in InNetClass('A') OR InNetClass('B'). Null gives null and
        /// an empty set gives an empty string, which callers treat as no net-class part.
        /// </summary>
        private string GetExpressionByNetClasses(IEnumerable<string> netClasses)
        {
            string query = null;
            if (netClasses != null)
            {
                query = "";
                foreach (var netClass in netClasses)
                {
                    if (!String.IsNullOrEmpty(query))
                        query += " OR ";
                    query += string.Format("InNetClass('{0}')", netClass);
                }
            }
            return query;
        }
        /// <summary>
        /// Joins net names with OR in the same way. For example, {GND, VCC} gives InNet('GND') OR
        /// InNet('VCC'). Null gives null.
        /// </summary>
        private string GetExpressionByNets(IEnumerable<string> netNames)
        {
            string query = null;
            if (netNames != null)
            {
                query = "";
                foreach (var netName in netNames)
                {
                    if (!String.IsNullOrEmpty(query))
                        query += " OR ";
                    query += string.Format("InNet('{0}')", netName);
                }
            }
            return query;
        }

        /// <summary>
        /// Builds an OR of InPadClass terms, each narrowed to its layers when a layer query exists.
        /// Pad classes carry the padstack name from GetOrCreatePadClass, so the names match. Null
        /// gives an empty string.
        /// </summary>
        private string GetQueryExpressionByPadstacksWithLayers(Dictionary<PCBFootprintPadstack, HashSet<PCBFootprintLayer>> padstacksWithLayers)
        {
            string query = "";
            if (padstacksWithLayers == null)
            {
                return "";
            }
            foreach (KeyValuePair<PCBFootprintPadstack, HashSet<PCBFootprintLayer>> pair in padstacksWithLayers)
            {

                var padstack = pair.Key;
                var layers = pair.Value;

                
                string padQuery = string.Format("InPadClass('{0}')", padstack.Name);
                string layersQuery = GetExpressionByLayers(layers);
                if (!string.IsNullOrEmpty(query))
                {
                    query += " OR ";
                }

                if (!string.IsNullOrEmpty(layersQuery))
                {
                    query += string.Format("({0} AND ({1}))", padQuery, layersQuery);
                }
                else
                {
                    query += padQuery;
                }
            }
            return query;
        }

        /// <summary>
        /// Returns null when the source layer does not map, so callers drop the layer term.
        /// </summary>
        private string GetExpressionByLayer(PCBLayer zukenLayer)
        {
            IV7_Layer altLayer;
            if (AltiumLayerByZukenLayer(zukenLayer, out altLayer))
            {
                var v7Layer = new V7_Layer(altLayer);
                return GetExpressionByLayer(v7Layer);
            }
            return null;
        }
        /// <summary>
        /// Top and bottom use the short OnTop and OnBottom keywords. Any other layer is named by
        /// GetLayerName inside OnLayer('...').
        /// </summary>
        private string GetExpressionByLayer(V7_Layer layer)
        {
            if (layer==null)
            {
                return null;
            }

            string query;
            
            
            if (layer.IsTopLayer()) //top
            {
                query = "OnTop";
            }
            else if (layer.IsBottomLayer())
            {
                query = "OnBottom";
            }
            else
            {
                var layerName = GetLayerName(layer);
                query = string.Format("OnLayer('{0}')", layerName);
            }

            return query;
        }

        /// <summary>
        /// Builds a layer query with two shortcuts. If every conductive layer is listed and all are
        /// signal layers, the result is OnSignal. If the listed layers are exactly the board's
        /// inner signal layers, the result is OnMid. Otherwise the result is an OR of per-layer
        /// terms. On 6 conductive layers, all 6 give OnSignal and the 4 inner ones give OnMid. An
        /// empty list gives null, except on a board with exactly two conductive layers, where all
        /// zero counts pass the OnMid test.
        /// </summary>
        private string GetExpressionByLayers(IEnumerable<PCBLayer> layers) 
        {
            string query = null;

            var allConductiveLayerCount = CRBoard.Layers.GetCount(LayerClass.Conductive);

            int signalLayerCount = 0;
            int midLayerCount = 0;
            int nonsignalLayerCount = 0;

            foreach (var layer in layers) 
            {
                IV7_Layer v7_layer;
                if (AltiumLayerByZukenLayer(layer, out v7_layer))
                {
                    var v7Layer = new V7_Layer(v7_layer);
                    if (v7Layer.IsMidLayer())
                    {
                        midLayerCount++;
                    }
                    if (v7Layer.IsSignalLayer())
                    {
                        signalLayerCount++;
                    }
                    else
                    {
                        nonsignalLayerCount++;
                    }
                    string layerQuery = GetExpressionByLayer(v7Layer);

                    if (!string.IsNullOrEmpty(layerQuery))
                    {
                        if (!string.IsNullOrEmpty(query))
                        {
                            query += " OR " + layerQuery;
                        }
                        else
                        {
                            query = layerQuery;
                        }
                    }
                }

            }

            if (signalLayerCount == allConductiveLayerCount && nonsignalLayerCount == 0)
            {
                return "OnSignal";
            }
            if (signalLayerCount == midLayerCount && midLayerCount == allConductiveLayerCount-2 && nonsignalLayerCount == 0)
            {
                return "OnMid";
            }

            return query;
        }

        /// <summary>
        /// Adds a component clearance rule for each pair of compDRCGroup names when both classes
        /// were created during component import. The placement layer A or B narrows both scopes to
        /// top or bottom. Unknown or both sides leave them unrestricted, and any other value
        /// throws.
        /// </summary>
        private void ImportComponentClearanceRules()
        {
            if (CRBoard.DesignRules == null)
            {
                return;
            }

            foreach (var item in CRBoard.DesignRules.CompDRCGroupClearanceRules)
            {
                IPCB_ObjectClass class1 = GetComponentClass(item.CompDRCGroup1);
                IPCB_ObjectClass class2 = GetComponentClass(item.CompDRCGroup2);

                if (class1!=null && class2 != null)
                {
                    IPCB_ComponentClearanceConstraint rule = (IPCB_ComponentClearanceConstraint)CreatePCBRule(TRuleKind.eRule_ComponentClearance);
                    rule.SetState_Gap(AltiumValueByRuleValue(item.Value.Value));

                    // The nullable value is formatted with the current culture, so the decimal
                    // separator in the name follows the machine settings.
                    string ruleName = string.Format("ComponentClearance_{0}", item.Value);
                    rule.SetState_Name(ruleName);



                    String scopeExp1 = string.Format("InComponentClass('{0}')", item.CompDRCGroup1);
                    String scopeExp2 = string.Format("InComponentClass('{0}')", item.CompDRCGroup2);

                    switch (item.PlacementLayer)
                    {
                            case PlacementLayer.A:
                            scopeExp1 += " AND OnTop";
                            scopeExp2 += " AND OnTop";
                            break;
                            case PlacementLayer.B:
                            scopeExp1 += " AND OnBottom";
                            scopeExp2 += " AND OnBottom";
                            break;
                            case PlacementLayer.UNKNOWN:
                            break;
                            case PlacementLayer.BOTH:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    rule.SetState_Scope1Expression(scopeExp1);
                    rule.SetState_Scope2Expression(scopeExp2);

                    AltiumBoard.AddPCBObject(rule);
                }

         
            }
        }

        /// <summary>
        /// Runs the rule importers in a fixed order. Hole-size rules add drill pairs that their
        /// InDrillLayerPair scopes name. Clearance rules create the net classes they query.
        /// Power-plane clearance and component clearance read the pad and component class caches
        /// filled during primitive import. Short-circuit rules read the nets already set on pads.
        /// </summary>
        private void ImportRules()
        {
            StartProgress(string.Format("Importing {0} ...", Document.SrcFileName));

            ImportHoleSizeConstraints();
            ImportClearanceConstraints();
            ImportRoutingWidthConstraints();
            ImportDiffPairRoutingRules();
        
            ImportPowerPlaneClearanceRules();
            ImportPowerPlaneConnectStyleRule();
            ImportPolygonConnectStyleRule();

            ImportManufacturingRules();

            ImportShortCircuitRules();

            ImportComponentClearanceRules();

            ImportRoutingViaStyleRules();

            StopProgress(string.Format("Imported {0}", Document.SrcFileName));
        }

        /// <summary>
        /// Adds routing via style rules for through padstacks with a hole. Pads in such a padstack
        /// are grouped by pad name, and each name gives a rule scoped to the layers that carry it.
        /// All rules of one padstack share the name RoutingVias_ plus the padstack name. The
        /// padstacks come from the board, not from the pad class cache.
        /// </summary>
        private void ImportRoutingViaStyleRules()
        {
            IEnumerable<PCBFootprintPadstack> footprintPadstacks = CRBoard.GetUsedFootprintPadstacks();

            //import this setting only if we have through-hole vias
            if (!footprintPadstacks.Any())
            {
                return;
            }

            RemoveDefaultRule(TRuleKind.eRule_RoutingViaStyle);

            //Asumption: In altium routing via has the same hole and diameter on all layers.
            //But in Zuken, there can be a different pad geometries on each layer.
            //That's why we will be assuming, that all pads are circles.
            foreach (PCBFootprintPadstack padstack in footprintPadstacks)
            {
                // A padstack without a hole, or one that is not through, gets no via style rule.
                if (padstack.Hole == null || padstack.ThroughMode != FootprintPadstackThroughMode.THROUGH)
                {
                    continue;
                }

                //we should select just same named pads. Because Altium does not understand non-concentric padstacks. Zuken does.
                //Padstack should be through from *SIGNAL to *SIGNAL layer
                var padNameToLayers =
                    new Dictionary<string, HashSet<PCBLayer>>();
                var padNameToPads = new Dictionary<string, PCBFootprintPad>();
                // For each pad name, the first pad seen supplies the geometry, and later pads with
                // that name only add their layers.
                foreach (FootprintPadstackPadConnectStatus connectStatus in padstack.PadSet)
                {
                    HashSet<PCBLayer> layers;
                    if (!padNameToLayers.TryGetValue(connectStatus.Pad.Name, out layers))
                    {
                        layers = new HashSet<PCBLayer>();
                        padNameToLayers.Add(connectStatus.Pad.Name, layers);
                    }

                    layers.Add(connectStatus.Layer);
                    if (!padNameToPads.ContainsKey(connectStatus.Pad.Name))
                    {
                        padNameToPads.Add(connectStatus.Pad.Name, connectStatus.Pad);
                    }
                }
                //create a rule for every different pad name
                foreach (var padLayerPair in padNameToLayers)
                {
                    var pad = padNameToPads[padLayerPair.Key];
                    var layers = padLayerPair.Value;

                    IPCB_RoutingViaStyleRule rule = CreateRoutingViaStyleRule(pad, padstack.Hole, layers, string.Format("RoutingVias_{0}", padstack.Name));
                    if (rule != null)
                    {
                        AltiumBoard.AddPCBObject(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a via style rule only when the pad is a single circle, otherwise it returns null.
        /// Width and hole width each use the same value for min, preferred and max. For example,
        /// pad R 0.3 gives diameter AltiumCoord(0.6). The rule is returned without being added to
        /// the board.
        /// </summary>
        private IPCB_RoutingViaStyleRule CreateRoutingViaStyleRule(PCBFootprintPad pad, PCBFootprintHole hole,  IEnumerable<PCBLayer> layers, string name)
        {
            if (pad.GeometryList.Count != 1)
            {
                return null;
            }
            Circle padCircle = pad.GeometryList.Single() as Circle;

            if (padCircle == null)
            {
                return null;
            }

            IPCB_RoutingViaStyleRule rule = (IPCB_RoutingViaStyleRule)CreatePCBRule(TRuleKind.eRule_RoutingViaStyle);
            
            rule.SetState_Name(name);

            int diameter = AltiumCoord( padCircle.R.Value*2);
            rule.SetState_MinWidth(diameter);
            rule.SetState_PreferedWidth(diameter);
            rule.SetState_MaxWidth(diameter);

            int holeDiameter = AltiumCoord(hole.Circle.R.Value * 2);
            rule.SetState_MinHoleWidth(holeDiameter);
            rule.SetState_PreferedHoleWidth(holeDiameter);
            rule.SetState_MaxHoleWidth(holeDiameter);

            string query = GetExpressionByLayers(layers);
            rule.SetState_Scope1Expression(query);
            return rule;
        }

        /// <summary>
        /// Lets sub-conductive shapes act as shorts. Each sub-conductive layer in use is paired
        /// with its first referred conductive layer. Each region on those layers is copied onto the
        /// conductive layer and given the net of the first pad whose centre lies inside it. When
        /// any pads with nets fall inside, a rule allowing shorts among all their nets is added.
        /// </summary>
        private void ImportShortCircuitRules()
        {
            Func<PCBLayer, bool> isSubCond = 
                layer => layer is PCBNonConductiveLayer && ((PCBNonConductiveLayer)layer).LayerType == NonConductiveLayerType.SUBCONDUCTIVE;


            //the sub-conductive layers are considered as non conductive (strange, huh?) in zuken.
            //we need to extract used ones (with non-zero polygones on such layers).
            HashSet<PCBLayer> layers = new HashSet<PCBLayer>();
            // Fills the set with every layer the document uses, from which only the sub-conductive
            // ones are kept.
            Document.GetUsedLayers(layers);

            // Now we need to determine us which shapes should act like short-circuits.
            // To do that we need to determine conductive layer for each non-conductive used layer.
            Dictionary<uint, IV7_Layer> subCondToConductiveLayers = new Dictionary<uint, IV7_Layer>();
            IPCB_LayerSet layerSet = GlobalVars.PCBServer.LayerSet().EmptySet();
            foreach (var subCond in layers.Where(isSubCond).Cast<PCBNonConductiveLayer>())
            {
                // Only the first referred conductive layer is used. A sub-conductive layer with
                // none logs a warning and is skipped.
                PCBConductiveLayer conductiveLayer = subCond.ReferredConductiveLayers.FirstOrDefault();
                if (conductiveLayer == null)
                {
                    Document.LogWarning("Cannot find refered conductive layer for subConductive: " + subCond.Name);
                    continue;
                }
                IV7_Layer subCondAltLayer;
                IV7_Layer condAltLayer;
                if (AltiumLayerByZukenLayer(subCond, out subCondAltLayer)
                    && AltiumLayerByZukenLayer(conductiveLayer, out condAltLayer))
                {
                    layerSet.Internal_Include(subCondAltLayer);
                    // When two source layers map to the same destination layer, the first pairing
                    // is kept.
                    if (!subCondToConductiveLayers.ContainsKey(subCondAltLayer.GetID()))
                    {
                        subCondToConductiveLayers.Add(subCondAltLayer.GetID(),condAltLayer);
                    }
                }
            }

          
            var regions = new List<IPCB_Region>();

            //Now, we have all the required layers and the map sub-conductive-layer-> conductive-layer.
            //Go through all the polygons on the found layers.

            {
                // Regions are gathered into a list first and processed only after the iterator is
                // destroyed.
                IPCB_BoardIterator iterator = AltiumBoard.BoardIterator_Create();
                try
                {
                    iterator.AddFilter_Method(TIterationMethod.eProcessAll);
                    iterator.AddFilter_LayerSet_1(layerSet);
                    iterator.AddFilter_ObjectSet(new TObjectSet() { TObjectId.Region });
                    var foundRegion = (IPCB_Region)iterator.FirstPCBObject();
                    while (foundRegion != null)
                    {
                        regions.Add(foundRegion);
                        foundRegion = (IPCB_Region)iterator.NextPCBObject();
                    }
                }
                finally
                {
                    AltiumBoard.BoardIterator_Destroy(ref iterator);
                }


                foreach (IPCB_Region region in regions)
                {
                    HashSet<String> netNames = new HashSet<string>();
                    string cName;
               
                    V7_Layer subCondAltLayer = new V7_Layer(region.Internal_GetState_V7Layer());

                    IV7_Layer condAltLayer;
                    // Every region came from a layer in layerSet, and each such layer was given an
                    // entry above. This exception only fires if a region reports a layer outside
                    // that map.
                    if (!subCondToConductiveLayers.TryGetValue(subCondAltLayer.GetID(), out condAltLayer))
                    {
                        throw new ZukenException(string.Format("Cannot find conductive layer by subconductive: {0}.", subCondAltLayer));
                    }
             

                    IPCB_Net net = null;

                    // The copy is the object moved to the conductive layer and added to the board,
                    // so the original region stays on its sub-conductive layer.
                    IPCB_Region clonedRegion = (IPCB_Region)IPCB_PrimitiveHelper.Replicate(region);

                    // A region inside a component is matched only against that component's pads on
                    // the conductive layer. A free region is matched against free board pads only,
                    // because of eProcessFree.
                    if (region.GetState_InComponent())
                    {
                        IPCB_Component component = region.GetState_Component();
                        cName = component.GetState_Name().GetState_Text();

                        IPCB_GroupIterator iter = component.GroupIterator_Create();
                        try
                        {
                            IPCB_LayerSet cLayerSet = GlobalVars.PCBServer.LayerSet().EmptySet();
                            cLayerSet.Internal_Include(condAltLayer);
                            iter.AddFilter_LayerSet_1(cLayerSet);
                            iter.AddFilter_ObjectSet(new TObjectSet() { TObjectId.ExtendedPad });

                            IPCB_Pad pad = (IPCB_Pad)iter.FirstPCBObject();
                            while (pad != null)
                            {
                                IPCB_GeometricPolygon polygon = region.GetGeometricPolygon();
                                // Only the pad centre is tested, so a pad that overlaps the region
                                // but has its centre outside does not count.
                                if (PointInContour(pad.GetState_XLocation(), pad.GetState_YLocation(), polygon))
                                {
                                    IPCB_Net padNet = pad.GetState_Net();
                                    if (padNet != null)
                                    {
                                        // The first pad net found becomes the copy's net, and
                                        // every pad net found is collected for the rule.
                                        if (net == null)
                                        {
                                            net = padNet;
                                        }
                                        netNames.Add(padNet.GetState_Name());
                                    }
                                }
                                pad = (IPCB_Pad)iter.NextPCBObject();
                            }
                        }
                        finally
                        {
                            component.GroupIterator_Destroy(ref iter);
                        }
                    }
                    else
                    {
                        cName = "Board";
                        IPCB_BoardIterator boardIter = AltiumBoard.BoardIterator_Create();
                        try
                        {
                            IPCB_LayerSet cLayerSet = GlobalVars.PCBServer.LayerSet().EmptySet();
                            cLayerSet.Internal_Include(condAltLayer);
                            boardIter.AddFilter_LayerSet_1(cLayerSet);
                            boardIter.AddFilter_Method(TIterationMethod.eProcessFree);
                            boardIter.AddFilter_ObjectSet(new TObjectSet() { TObjectId.ExtendedPad });
                            IPCB_Pad pad = (IPCB_Pad)boardIter.FirstPCBObject();
                            while (pad != null)
                            {
                                IPCB_GeometricPolygon polygon = region.GetGeometricPolygon();
                                if (PointInContour(pad.GetState_XLocation(), pad.GetState_YLocation(), polygon))
                                {
                                    IPCB_Net padNet = pad.GetState_Net();
                                    if (padNet != null)
                                    {
                                        if (net == null)
                                        {
                                            net = padNet;
                                        }
                                        netNames.Add(padNet.GetState_Name());
                                    }
                                }
                                pad = (IPCB_Pad)boardIter.NextPCBObject();
                            }
                        }
                        finally
                        {
                            AltiumBoard.BoardIterator_Destroy(ref boardIter);
                        }
                    }

                    if (net != null)
                    {
                        SetNetToPrimitive(clonedRegion, net);
                    }

                    SetLayer(clonedRegion, condAltLayer);
                    AddPrimitiveToContainer(AltiumBoard, clonedRegion, null);
                    if (netNames.Any())
                    {
                        // The rule is named after the component designator, or Board for free
                        // regions, for example ShortCircuitComponent_U3.
                        CreateShortCircuitRuleFromNets(netNames, string.Format("ShortCircuitComponent_{0}", cName));
                    }

                }
            }
            
        }

        /// <summary>
        /// Adds a rule that allows shorts among the given nets, with both scopes set to the same
        /// InNet OR list. An empty set adds nothing, and a null or empty name keeps the factory's
        /// name.
        /// </summary>
        private void CreateShortCircuitRuleFromNets(HashSet<string> shortCircuitNets, string name=null)
        {
            if (shortCircuitNets.Any()==false)
            {
                return;
            }
            string query = GetExpressionByNets(shortCircuitNets);
            IPCB_ShortCircuitConstraint shortRule = (IPCB_ShortCircuitConstraint)CreatePCBRule(TRuleKind.eRule_ShortCircuit); 
            shortRule.SetState_Allowed(true);
            shortRule.SetState_Scope1Expression(query);
            shortRule.SetState_Scope2Expression(query);
            if (!string.IsNullOrEmpty(name))
            {
                shortRule.SetState_Name(name);
            }
            AltiumBoard.AddPCBObject(shortRule);
        }

        /// <summary>
        /// Repours every polygon on the board. Each polygon is first hidden, its pour marked
        /// invalid and pour-over set to same net. The polygons are then sorted by layer and by the
        /// nesting of their bounding rectangles, rebuilt in that order and shown again.
        /// </summary>
        private void RebuildPolygons()
        {
            StartProgress(string.Format("Repour polygons for {0} ...", Document.SrcFileName));

            IPCB_BoardIterator iterator = AltiumBoard.BoardIterator_Create();
            List<IPCB_Polygon> polygons = new List<IPCB_Polygon>();
            try
            {
                iterator.AddFilter_Method(TIterationMethod.eProcessAll);
                iterator.AddFilter_LayerSet(PCBConstant.V6AllLayersSet);
                iterator.AddFilter_ObjectSet(new TObjectSet {TObjectId.Polygon});
                IPCB_Polygon polygon = (IPCB_Polygon) iterator.FirstPCBObject();
                while (polygon != null)
                {
                    polygon.SetState_EnableDraw(false);
                    AltiumBoard.ViewManager_GraphicallyInvalidatePrimitive(polygon);
                    // A full view update runs once per polygon while it is hidden.
                    AltiumBoard.ViewManager_FullUpdate();
                    polygon.SetState_CopperPourInvalid();
                    polygon.SetState_PourOver(TPolygonPourOver.ePolygonPourOver_SameNet);

                    polygons.Add(polygon);
                    polygon = (IPCB_Polygon) iterator.NextPCBObject();
                }

                // Polygons sort by layer ascending. Within one layer, CompareRect orders them by
                // containment of their rectangles and otherwise by area, smaller first.
                polygons.Sort((polygon1, polygon2) =>
                {
                    TV6_Layer layer1 = polygon1.GetState_Layer();
                    TV6_Layer layer2 = polygon2.GetState_Layer();
                    if (layer1 > layer2)
                    {
                        return 1;
                    }
                    if (layer1 < layer2)
                    {
                        return -1;
                    }

                    global::PCB.CoordRect rect1 = polygon1.BoundingRectangle();
                    global::PCB.CoordRect rect2 = polygon2.BoundingRectangle();


                    return CompareRect(rect1, rect2);
                });

                int progressMaximum = polygons.Count();
                int progressPosition = 0;
                foreach (IPCB_Polygon item in polygons)
                {
                    item.Rebuild();
                    item.SetState_EnableDraw(true);
                    progressPosition++;
                    DoProgress(progressPosition, progressMaximum,
                        string.Format("Repour polygons ({0} from {1}) ...", progressPosition, progressMaximum));
                }


                StopProgress(string.Format("Polygons was repoured {0}", Document.SrcFileName));
            }
            finally
            {
                AltiumBoard.BoardIterator_Destroy(ref iterator);
            }           
             
           AltiumBoard.GraphicallyInvalidate();
        }

        /// <summary>
        /// Returns 0 when each rectangle is on or in the other. When the test holds only for rect1
        /// against rect2 it returns 1, and only the other way round it returns -1. Otherwise the
        /// smaller area sorts first. For example, 100×50 (5000) against 80×80 (6400) gives -1.
        /// </summary>
        private int CompareRect(global::PCB.CoordRect polygonRect1, global::PCB.CoordRect polygonRect2)
        {
            //two rectangles are equals if they are on each in.
            if (CoordRectHelper.IsRectOnOrIn(polygonRect1, polygonRect2) &&
                CoordRectHelper.IsRectOnOrIn(polygonRect2, polygonRect1))
            {
                return 0;
            }
            if (CoordRectHelper.IsRectOnOrIn(polygonRect1, polygonRect2))
            {
                return 1;
            }
            if (CoordRectHelper.IsRectOnOrIn(polygonRect2, polygonRect1))
            {
                return -1;
            }


            // Multiplying by 1.0 first makes the product a double, so large widths such as
            // 100000×100000 (1e10) do not overflow int.
            double polygon1Area = 1.0 * CoordRectHelper.Width(polygonRect1) * CoordRectHelper.Height(polygonRect1);
            double polygon2Area = 1.0 * CoordRectHelper.Width(polygonRect2) * CoordRectHelper.Height(polygonRect2);

            if (polygon1Area < polygon2Area)
            {
                return -1;
            }
            if (polygon1Area > polygon2Area)
            {
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// Turns off DRC on any existing silk-to-solder-mask and silk-to-silk rules, even when
        /// there are no design rules. Solder-resist to solder-resist items then become silk-to-silk
        /// rules, added with DRC off. Solder-resist to conductor items become minimum solder-mask
        /// sliver rules.
        /// </summary>
        private void ImportManufacturingRules()
        {
            // Disable default rules.
            IPCB_Rule existingSilkToMaskRule = FindExistingRuleByKind(TRuleKind.eRule_SilkToSolderMaskClearance);
            if (existingSilkToMaskRule != null)
            {
                existingSilkToMaskRule.SetState_DRCEnabled(false);
            }

            IPCB_Rule existingSilkRule = FindExistingRuleByKind(TRuleKind.eRule_SilkToSilkClearance);
            if (existingSilkRule != null)
            {
                existingSilkRule.SetState_DRCEnabled(false);
            }


            if (CRBoard.DesignRules == null)
            {
                return;
            }

            foreach (PCBRuleClearance item in CRBoard.DesignRules.SolderResistRules)
            {
                // Only the first and last elements are compared. An empty list gives default
                // values, which match neither test.
                RuleElement firstElement = item.Elements.FirstOrDefault();
                RuleElement lastElement = item.Elements.LastOrDefault();
                if (item.Value != null && firstElement == RuleElement.SOLDERRESIST &&
                    lastElement == RuleElement.SOLDERRESIST)
                {
                    RemoveDefaultRule(TRuleKind.eRule_SilkToSilkClearance);

                    IPCB_SilkToSilkClearanceRule rule = (IPCB_SilkToSilkClearanceRule)CreatePCBRule(TRuleKind.eRule_SilkToSilkClearance);
                    rule.SetState_SilkToSilkClearance(AltiumValueByRuleValue(item.Value.Value));
                    rule.SetState_DRCEnabled(false);
                    AltiumBoard.AddPCBObject(rule);
                }
                if (item.Value != null && firstElement == RuleElement.SOLDERRESIST &&
                    lastElement == RuleElement.CONDUCTOR)
                {
                    RemoveDefaultRule(TRuleKind.eRule_MinimumSolderMaskSliver);

                    IPCB_MinimumSolderMaskSliverRule rule =(IPCB_MinimumSolderMaskSliverRule)CreatePCBRule(TRuleKind.eRule_MinimumSolderMaskSliver);
                    rule.SetState_MinSolderMaskSliver(AltiumValueByRuleValue(item.Value.Value));

                    AltiumBoard.AddPCBObject(rule);
                }
            }
        }

        /// <summary>
        /// Adds hole-size rules with min and max set to the hole diameter. The default padstack
        /// gives an unscoped rule. Each qualified padstack gives a rule scoped to the drill pair
        /// between its from and to layers. Sizes are converted with the padstack library's unit, so
        /// R 0.4 becomes the diameter 0.8 in that unit.
        /// </summary>
        private void ImportHoleSizeConstraints()
        {
            if (CRBoard.DesignRules == null)
            {
                return;
            }

            RemoveDefaultRule(TRuleKind.eRule_HoleSize);


            string defaultPadstackName = CRBoard.DesignRules.DefaultPadstack;
            if (!string.IsNullOrEmpty(defaultPadstackName))
            {
                PCBFootprintLibrary library;
                PCBFootprintPadstack padstack = Project.FindFootprintPadstack(defaultPadstackName, CRBoard, out library);
                if (padstack.Hole != null)
                {
                    // Holes with zero or negative radius give no rule.
                    if (padstack.Hole.Circle.R.Value > 0)
                    {
                        int value = ZukenCoordToAltiumCoord(padstack.Hole.Circle.R.Value * 2, library.Unit);
                        IPCB_MaxMinHoleSizeConstraint rule =
                            (IPCB_MaxMinHoleSizeConstraint)
                                CreatePCBRule(TRuleKind.eRule_HoleSize);
                        rule.SetState_AbsoluteValues(true);
                        rule.SetState_MinLimit(value);
                        rule.SetState_MaxLimit(value);
                        rule.SetState_Name("Hole Size (Default)");
                        AltiumBoard.AddPCBObject(rule);
                    }
                }
            }

            foreach (PCBQualifiedPadstack padstack in CRBoard.DesignRules.QualifiedPadstacks)
            {
                PCBFootprintLibrary library;
                PCBFootprintPadstack footPadstack = Project.FindFootprintPadstack(padstack.Name, CRBoard, out library);


                if ( footPadstack.Hole!=null)
                {

                    if (footPadstack.Hole.Circle.R.Value > 0)
                    {
                        PCBConductiveLayer from =
                            (PCBConductiveLayer) CRBoard.Layers.GetByName(LayerClass.Conductive, padstack.From.ToString());
                        PCBConductiveLayer to =
                            (PCBConductiveLayer) CRBoard.Layers.GetByName(LayerClass.Conductive, padstack.To.ToString());
                        IV7_Layer fromAltium;
                        AltiumLayerByZukenLayer(from, out fromAltium);
                        IV7_Layer toAltium;
                        AltiumLayerByZukenLayer(to, out toAltium);
                        // A span whose end layers do not map is skipped without a rule.
                        if (fromAltium == null || toAltium == null)
                        {
                            continue;
                        }

                        // The drill pair's description names both the rule and its scope, so a
                        // pair described X gives Hole Size (X) and InDrillLayerPair('X').
                        String dpPairName = AddLayerPair(fromAltium, toAltium).GetState_Description();
                        int value = ZukenCoordToAltiumCoord(footPadstack.Hole.Circle.R.Value * 2, library.Unit);

                        IPCB_MaxMinHoleSizeConstraint rule =
                            (IPCB_MaxMinHoleSizeConstraint)
                                CreatePCBRule(TRuleKind.eRule_HoleSize);
                        rule.SetState_AbsoluteValues(true);
                        rule.SetState_MinLimit(value);
                        rule.SetState_MaxLimit(value);
                        rule.SetState_Name(string.Format("Hole Size ({0})", dpPairName));
                        rule.SetState_Scope1Expression(string.Format("InDrillLayerPair('{0}')",dpPairName));
                        AltiumBoard.AddPCBObject(rule);

                    }
                }

            }
        }

        /// <summary>
        /// Removes the first rule of the given kind found on the board, at most one per call, and
        /// reports whether one was removed.
        /// </summary>
        private bool RemoveDefaultRule(TRuleKind ruleKind)
        {
            IPCB_Rule existingRule = FindExistingRuleByKind(ruleKind);
            if (existingRule != null)
            {
                AltiumBoard.RemovePCBObject(existingRule);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only creates the rule object. Callers must add it to the board themselves, and the rule
        /// importers add a rule only when it was filled.
        /// </summary>
        private IPCB_Rule CreatePCBRule(TRuleKind ruleKind)
        {
            return GlobalVars.PCBServer.PCBRuleFactory(ruleKind);
        }

        /// <summary>
        /// Rule values are lengths in the board's unit, like coordinates.
        /// </summary>
        private int AltiumValueByRuleValue(double value)
        {
            return AltiumCoord(value);
        }

        /// <summary>
        /// Returns the first rule of the given kind in iteration order, or null. The finally
        /// destroys the iterator on the early return too.
        /// </summary>
        private IPCB_Rule FindExistingRuleByKind(TRuleKind ruleKind)
        {
            IPCB_BoardIterator iterator = AltiumBoard.BoardIterator_Create();
            try
            {
                iterator.AddFilter_Method(TIterationMethod.eProcessAll);
                iterator.AddFilter_LayerSet(PCBConstant.V6AllLayersSet);
                iterator.AddFilter_ObjectSet(new TObjectSet {TObjectId.Rule});

                IPCB_Rule rule = (IPCB_Rule) iterator.FirstPCBObject();
                while ( rule!=null)
                {
                    if (rule.GetState_RuleKind() == ruleKind)
                    {
                        return rule;
                    }
                    rule = (IPCB_Rule) iterator.NextPCBObject();
                }
            }
            finally
            {
                AltiumBoard.BoardIterator_Destroy(ref iterator);
            }
            return null;
        }

        private void ImportPowerPlaneConnectStyleRule()
        {
            // The existing default is replaced by a new rule that sets only the relief connect
            // style, leaving other settings as the factory creates them.
            RemoveDefaultRule(TRuleKind.eRule_PowerPlaneConnectStyle);

            //It's in mm in pcb file; GetState_PowerPlaneConnectRelief is invalid
            IPCB_PowerPlaneConnectStyleRule rule = (IPCB_PowerPlaneConnectStyleRule)CreatePCBRule(TRuleKind.eRule_PowerPlaneConnectStyle); 
            //Because Default Zuken type is THERMAL-
            rule.SetState_PlaneConnectStyle(TPlaneConnectStyle.ePlaneConnectStyle_Relief);
          
            AltiumBoard.AddPCBObject(rule);
        }

        private void ImportPolygonConnectStyleRule()
        {
            // The polygon connect rule is handled the same way, with only the relief style set.
            RemoveDefaultRule(TRuleKind.eRule_PolygonConnectStyle);

            IPCB_PolygonConnectStyleRule rule = (IPCB_PolygonConnectStyleRule)CreatePCBRule(TRuleKind.eRule_PolygonConnectStyle);
            //Because Default Zuken type is THERMAL-
            rule.SetState_ConnectStyle(TPlaneConnectStyle.ePlaneConnectStyle_Relief);

            AltiumBoard.AddPCBObject(rule);
        }

        /// <summary>
        /// Replaces the default differential-pair rule with one that holds the fixed width, gap and
        /// uncoupled-length values below on every used conductive layer that maps. Each value is
        /// converted with AltiumValueByRuleValue, like any other rule length.
        /// </summary>
        private void ImportDiffPairRoutingRules()
        {
            RemoveDefaultRule(TRuleKind.eRule_DifferentialPairsRouting);

            double minWidth = 0.381;
            double preferedWidth = 0.381;
            double maxWidth = 0.381;

            double minGap = 0.254;
            double preferedGap = 0.254;
            double maxGap = 0.254;

            double maxUncoupledLength = 12.7;

            IPCB_DifferentialPairsRoutingRule rule = (IPCB_DifferentialPairsRoutingRule)CreatePCBRule(TRuleKind.eRule_DifferentialPairsRouting); 
            foreach (var layer in LayerUtilites.GetUsedLayersFromDocument(Document).OfType<PCBConductiveLayer>())
            {
                IV7_Layer altLayer;
                if (AltiumLayerByZukenLayer(layer, out altLayer))
                {
                    rule.SetState_MinWidth(altLayer, AltiumValueByRuleValue(minWidth));
                    rule.SetState_PreferedWidth(altLayer, AltiumValueByRuleValue(preferedWidth));
                    rule.SetState_MaxWidth(altLayer, AltiumValueByRuleValue(maxWidth));

                    rule.SetState_MinGap(altLayer, AltiumValueByRuleValue(minGap));
                    rule.SetState_PreferedGap(altLayer, AltiumValueByRuleValue(preferedGap));
                    rule.SetState_MaxGap(altLayer, AltiumValueByRuleValue(maxGap));
                }
            }

            //In mm in layout file
            rule.SetState_MaxUncoupledLength(AltiumValueByRuleValue(maxUncoupledLength));
            AltiumBoard.AddPCBObject(rule);
        }

        /// <summary>
        /// Replaces the default width rule with one that has per-layer widths. With a default trace
        /// stack, each unit's layer gets its min, preferred and max widths, clamped so that min ≤
        /// preferred ≤ max. For example, min 0.2, width 0.15 and max 0.1 become 0.2, 0.2 and 0.2.
        /// Without a stack, fixed values go on every used conductive layer that maps. The rule is
        /// added even if no layer maps.
        /// </summary>
        private void ImportRoutingWidthConstraints()
        {
            if (CRBoard.DesignRules == null)
            {
                return;
            }

            RemoveDefaultRule(TRuleKind.eRule_MaxMinWidth);

            IPCB_MaxMinWidthConstraint rule = (IPCB_MaxMinWidthConstraint)CreatePCBRule(TRuleKind.eRule_MaxMinWidth); //In mm in pcb file

            PCBTraceRuleStack defaultTraceRuleStack = CRBoard.DesignRules.DefaultTraceRuleStack;
            if (defaultTraceRuleStack != null)
            {
                foreach (PCBTraceRuleUnit traceRuleUnit in defaultTraceRuleStack.Items.Values)
                {
                    // The unit's layer number is looked up as a conductive layer name and cast to
                    // PCBConductiveLayer.
                    PCBConductiveLayer layer =
                        (PCBConductiveLayer) Document.Layers.GetByName(LayerClass.Conductive,
                            traceRuleUnit.Layer.ToString());
                    double minWireWidth = traceRuleUnit.MinWireWidth.Value;
                    double width = traceRuleUnit.Width.Value;
                    double maxWireWidth = traceRuleUnit.MaxWireWidth.Value;
                    if (width < minWireWidth)
                    {
                        width = minWireWidth;
                    }
                    if (maxWireWidth < width)
                    {
                        maxWireWidth = width;
                    }
                    IV7_Layer altLayer;
                    if (AltiumLayerByZukenLayer(layer, out altLayer))
                    {
                        rule.SetState_MinWidth(altLayer, AltiumValueByRuleValue(minWireWidth));
                        rule.SetState_FavoredWidth(altLayer, AltiumValueByRuleValue(width));
                        rule.SetState_MaxWidth(altLayer, AltiumValueByRuleValue(maxWireWidth));
                    }
                }
            }
            else
            {
                double minWireWidth = 0.254; //In mm in layout file
                double width = 0.254;
                double maxWireWidth = 0.254;

                foreach (PCBConductiveLayer layer in LayerUtilites.GetUsedLayersFromDocument(Document).OfType<PCBConductiveLayer>())
                {
                    IV7_Layer altLayer;
                    if (AltiumLayerByZukenLayer(layer, out altLayer))
                    {
                        rule.SetState_MinWidth(altLayer, AltiumValueByRuleValue(minWireWidth));
                        rule.SetState_FavoredWidth(altLayer, AltiumValueByRuleValue(width));
                        rule.SetState_MaxWidth(altLayer, AltiumValueByRuleValue(maxWireWidth));
                    }
                }
            }


            AltiumBoard.AddPCBObject(rule);
        }
    }
}
