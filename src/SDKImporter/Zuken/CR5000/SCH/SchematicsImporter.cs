/*
 * Converts a CR-5000 schematic model into Altium schematic documents and one schematic library.
 * Run imports every page of every cell view as its own schematic document. On each page, instances
 * are turned into components, sheet symbols, power objects, ports, probes or bus entries; nets
 * with labels, comment graphics, the sheet size and a template built as a separate .SCHDOT
 * document are then added. Components are collected one per name in libraryComponents while pages
 * are imported, and ImportLibrary writes them to a library afterwards, so that call must come
 * last. The docKind field, read through DocKind, switches from "SCH" to "SCHLIB" between these
 * phases, and Zuken coordinates are divided by 1000 and treated as millimetres everywhere.
 */
namespace SDKImporter.Zuken.CR5000.SCH
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    using CRLib;
    using CRLib.SCH;

    using DXP;

    using LogReport;

    using global::PCB;

    using global::SCH;

    using SDKImporter.Common;
    using SDKImporter.Common.Geometry;

    /// <summary>
    ///     Represense CR-5000 Schematics file importer.
    /// </summary>
    internal partial class SchematicsImporter : DocumentImporter
    {
        #region Private Fields

        /// <summary>
        ///     The document KIND
        /// </summary>
        private string docKind;

        /// <summary>
        ///     Dictionary of the library components loaded from document.
        /// </summary>
        private Dictionary<string, ISch_Component> libraryComponents = new Dictionary<string, ISch_Component>();        

        /// <summary>
        ///     The owner part identifier of the created objects.
        /// </summary>
        private const int OwnerId = 1;

        #endregion

        #region Private Properties

        /// <summary>
        ///     Gets the Zuken document.
        /// </summary>
        private new SCHDocument Document
        {
            get
            {
                // The base importer keeps the document untyped. This explicit cast assumes the
                // importer was constructed with an SCHDocument and throws InvalidCastException
                // otherwise.
                return (SCHDocument)base.Document;
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SchematicsImporter" /> class.
        /// </summary>
        /// <param name="project">
        ///     Related Altium project.
        /// </param>
        /// <param name="document">
        ///     Zuken document to import.
        /// </param>
        /// <param name="options">
        ///     Importing options.
        /// </param>
        public SchematicsImporter(Project project, CRLib.Document document, ImporterOptions options)
            : base(project, document, options)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the file format.
        /// </summary>
        protected override string FileFormat
        {
            get
            {
                return "SCH Binary Files";
            }
        }

        /// <summary>
        ///     Gets the document KIND.
        /// </summary>
        protected override string DocKind
        {
            get
            {
                // DocKind is not constant. ImportPage sets the backing field to "SCH" and
                // ImportLibrary sets it to "SCHLIB", so anything that reads DocKind, including the
                // error text in ImportTemplate, sees the kind of document currently being built.
                return this.docKind;
            }
        }

        /// <summary>
        /// Gets or sets the library.
        /// </summary>
        private ISch_Lib Library { get; set; }

        /// <summary>
        /// Gets or sets the library file name.
        /// </summary>
        public string LibraryFileName { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Importing by visiting each object related with the object.
        ///     Property Object in Document objects.
        /// </summary>
        /// <param name="importStatus">
        ///     The import status handler.
        /// </param>
        public override void Run(IHandler_Status importStatus)
        {
            // The base Run receives the status handler before any progress call below.
            base.Run(importStatus);
            this.StartProgress(string.Format("Importing {0} ...", this.Document.SrcFileName));
            // Pages go first because CreateComponent fills libraryComponents while pages are
            // imported. ImportLibrary then writes that collection, so swapping these two calls
            // would produce an empty library.
            this.ImportScheme();
            this.ImportLibrary();
            this.StopProgress(string.Format("Imported {0}", this.Document.SrcFileName));
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Imports schema.
        /// </summary>
        private void ImportScheme()
        {
            // Walks every library, every cell in it and every page of each cell's view, so each
            // page becomes its own schematic document. A cell whose view has no pages contributes
            // nothing here.
            foreach (SCHLibrary library in this.Document.Libraries.Values)
            {
                foreach (SCHCell cell in library.Cells.Values)
                {
                    foreach (SCHPage page in cell.View.Pages)
                    {
                        this.ImportPage(page);
                    }
                }
            }
        }

        /// <summary>
        ///     Creates document object.
        /// </summary>
        /// <param name="page">
        ///     The page to import.
        /// </param>
        private void ImportPage(SCHPage page)
        {
            // Set before CreateDocument and the log section so that DocKind reports a schematic
            // document while this page is built; ImportLibrary switches it later.
            this.docKind = "SCH";
            ILogSection pageLS = this.Document.AddLogSection(string.Format("Import Document - {0}", this.GetDestFileName(page.UniqueName)));
            try
            {
                // The template is imported before the page document is created, so its .SCHDOT
                // file exists by the time SetTemplate points the page at it. The result is null
                // when the page has no template instance or the template document cannot be
                // created.
                DXP.IServerDocument template = this.ImportTemplate(page, pageLS);
                DXP.IServerDocument document = this.CreateDocument(page.UniqueName);
                // Saved once before the schematic interface is looked up below by the same
                // destination path, and saved again after filling.
                this.SaveDocument(document);

                // Registration with the workspace project is optional. Without a WSM project the
                // file is still written but is not added as a source document.
                if (this.Project.WSMProject != null)
                {
                    this.Project.WSMProject.DM_AddSourceDocument(document.GetFileName());
                }

                document.Focus();

                ISch_Document schDocument = ISch_ServerInterfaceHelper.GetSchDocumentByPath(GlobalVars.SCHServer, this.GetDestFileName(page.UniqueName));

                // Redraws are suspended while objects are added. The finally block always
                // refreshes document properties and unlocks, even when an ImporterException aborts
                // the page midway.
                schDocument.LockViewUpdate();

                try
                {
                    // Order inside the lock: instances first, then the instances of port
                    // implementations, then nets with their labels, then free comment graphics,
                    // then the sheet size. The template is applied last, after the size is set.
                    this.ImportInstances(schDocument, page.Instances, pageLS);
                    this.ImportPortImplementations(schDocument, page.PortImplementations, pageLS);
                    this.ImportNets(schDocument, page.Nets);
                    this.ImportCommentGraphics(schDocument, page.CommentGraphics, OwnerId);
                    this.SetDocumentSize(schDocument, page.PageSize);

                    if (template != null)
                    {
                        this.SetTemplate(document, template);
                    }
                }
                finally
                {
                    schDocument.UpdateDocumentProperties();
                    schDocument.UnLockViewUpdate();
                }

                this.SaveDocument(document);
                GlobalVars.Client.CloseDocument(document);
            }
            catch (ImporterException exception)
            {
                // Only ImporterException is caught here, for example the one
                // CreateGeometryPrimitives throws on an unknown geometry. The rest of the page is
                // skipped, the error goes to this page's log section and the next page still runs.
                // Any other exception type leaves Run.
                string message = string.Format("Document importing critical error\n File : {0}\n {1}", this.Document.SrcFileName, exception.Message);
                (pageLS as IZukenLogSection).AddError(message);
            }
        }

        /// <summary>
        /// Sets the specified template in the specified document.
        /// </summary>
        /// <param name="document">
        /// The specified document.
        /// </param>
        /// <param name="template">
        /// The specified template.
        /// </param>
        private void SetTemplate(DXP.IServerDocument document, DXP.IServerDocument template)
        {
            // The template change is sent as a command to the page's "SchGraphicalEditor" view.
            // Parameters are a pipe-joined list of Key=Value pairs, for example
            // "FileName=<OutputDir>\A3_FRAME.SCHDOT|Silent=True".
            DXP.IServerDocumentView view = DXP.IServerDocumentHelper.GetViewByName(document, "SchGraphicalEditor");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary["FileName"] = template.GetFileName();
            dictionary["Silent"] = "True";

            string parameters = string.Join("|", dictionary.Select(x => x.Key + "=" + x.Value).ToArray());

            DXP.Utils.MessageRouterSendCommandToModule("SCH:ChangeCurrentTemplate", parameters, view);
        }

        /// <summary>
        /// Imports the template.
        /// </summary>
        /// <param name="page">
        /// The page.
        /// </param>
        /// <param name="logSection">
        /// The log section.
        /// </param>
        /// <returns>
        /// The imported <see cref="IServerDocument"/>.
        /// </returns>
        private IServerDocument ImportTemplate(SCHPage page, ILogSection logSection)
        {           
            // A page without a template instance only logs a warning and returns null, so
            // ImportPage skips SetTemplate.
            SCHInstance templateInstance = page.TemplateInstance;
            if (templateInstance == null)
            {
                ((IZukenLogSection)logSection).AddWarning(string.Format("Cannot find template for {0}.", page));
                return null;
            }

            // The template file is named after the template cell. For example, a cell "A3_FRAME"
            // gives "<OutputDir>\A3_FRAME.SCHDOT", so pages that use the same cell point at the
            // same file.
            var templatefileName = templateInstance.View.Cell.Name;
            var destTemplateFile = Path.Combine(Project.OutputDir, templatefileName) + ".SCHDOT";
            var templateName = Path.GetFileName(destTemplateFile);

            // If the client already holds a document at that path, it is returned unchanged and
            // nothing is imported into it again.
            var templateDoc = IClientHelper.GetDocumentByPath(GlobalVars.Client, destTemplateFile);
            if (templateDoc != null)
            {
                return templateDoc;
            }

            // Otherwise a new SCH document is opened under the template name, given the
            // destination path and an empty file, then saved before it is looked up by path as a
            // schematic document.
            templateDoc = IClientHelper.OpenNewDocument(GlobalVars.Client, "SCH", templateName, templateName, false);
            if (templateDoc == null)
            {
                ((IZukenLogSection)logSection).AddError(string.Format("Cannot create document of kind {0} from '{1}'.", DocKind, templateName));
                return null;
            }

            templateDoc.SetFileName(destTemplateFile);
            ImporterUtils.CreateDocumentFile(destTemplateFile);
            this.SaveDocument(templateDoc);

            var templateSchDocument = ISch_ServerInterfaceHelper.GetSchDocumentByPath(GlobalVars.SCHServer, destTemplateFile);
            templateSchDocument.LockViewUpdate();

            try
            {
                // The template content is just the template instance itself, placed through the
                // normal instance dispatch, plus the page's size. The lock is released in finally
                // even if that import throws.
                ImportInstance(templateSchDocument, templateInstance, logSection);
                SetDocumentSize(templateSchDocument, page.PageSize);
            }
            finally
            {
                templateSchDocument.UnLockViewUpdate();
            }

            // Saved and closed before returning. SetTemplate uses the returned object only for its
            // file name.
            this.SaveDocument(templateDoc);
            GlobalVars.Client.CloseDocument(templateDoc);
            return templateDoc;
        }

        /// <summary>
        ///     Imports the nets.
        /// </summary>
        /// <param name="document">
        ///     The target document.
        /// </param>
        /// <param name="nets">
        ///     The nets to import.
        /// </param>
        private void ImportNets(ISch_Document document, SCHNetList nets)
        {
            // Each net yields its wires, then at most one label. Every net is reported to progress
            // whether or not it had a label.
            Condition.Check(nets != null, "Nets is undefined.");

            foreach (SCHNet net in nets)
            {
                List<ISch_Wire> wires = new List<ISch_Wire>();
                // CreateWires fills the list from the net's figure, with the net's bus flag passed
                // along. Wires are added to the document only after the whole list is built.
                CreateWires(net.Figure, wires, net.IsBus());
                foreach (ISch_Wire wire in wires)
                {
                    document.AddSchObject(wire);
                }

                // A net label is optional. CreateNetLabel returns null when the net has no rename
                // text or no display for it.
                ISch_NetLabel netLabel = CreateNetLabel(net);
                if (netLabel != null)
                {
                    document.AddSchObject(netLabel);
                }

                this.PrimitiveProcessed(net);
            }
        }

        /// <summary>
        /// Creates the net label.
        /// </summary>
        /// <param name="net">
        /// The net.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_NetLabel"/>.
        /// </returns>
        private ISch_NetLabel CreateNetLabel(SCHNet net)
        {
            // Both the rename display and a non-empty Rename are needed; otherwise the net gets
            // wires but no label.
            if (net.RenameDisplay == null || string.IsNullOrEmpty(net.Rename))
            {
                return null;
            }

            var schNetLabel = (ISch_NetLabel)CreateSCHObject(TObjectId.eNetLabel);
            // Negation markers are converted first, then the name is normalised. A bus name
            // becomes "NAME[start..end]" using the net's array width, and a plain net name like
            // "D(3)" becomes "D3".
            var netName = NegateString(net.Rename);
            if (net.IsBus())
            {
                netName = NormalizeBusName(netName, net.Array.Value);
            }
            else
            {
                netName = NormalizeNetName(netName);
            }
            schNetLabel.SetState_Text(netName);
            // The display is deep-copied so that snapping the label origin to the net's nearest
            // join point does not move the net's own rename display. As a result, the label sits
            // on the net geometry rather than where the text was drawn.
            var netDisplay = net.RenameDisplay.DeepCopy();
            netDisplay.Origin = net.FindNearestJoinPoint(net.RenameDisplay.Origin);
            SetDisplayOfLabel(schNetLabel, netDisplay);
            return schNetLabel;
        }

        /// <summary>
        /// Optimizes the net points.
        /// </summary>
        /// <param name="pointList">
        /// The specified point list.
        /// </param>
        /// <returns>
        /// The optimized <see cref="PtList"/>.
        /// </returns>
        private PtList OptimizeNetPoints(PtList pointList)
        {
            PtList optPointList = new PtList();
            if (pointList.Count > 0)
            {
                optPointList.Add(pointList[0]);
                for (int i = 1; i < pointList.Count - 1; i++)
                {
                    if (pointList[i].X != pointList[i - 1].X || pointList[i].X != pointList[i + 1].X)
                    {
                        if (pointList[i].Y != pointList[i - 1].Y || pointList[i].Y != pointList[i + 1].Y)
                        {
                            optPointList.Add(pointList[i]);
                        }
                    }
                }

                optPointList.Add(pointList.Last());
            }

            return optPointList;
        }

        /// <summary>
        ///     Imports the port implementations.
        /// </summary>
        /// <param name="document">
        ///     The target document.
        /// </param>
        /// <param name="portImplementations">
        ///     The port implementations to import.
        /// </param>
        /// <param name="logSection">
        /// The log section.
        /// </param>
        private void ImportPortImplementations(ISch_Document document, SCHPortImplementationList portImplementations, ILogSection logSection)
        {
            // Port implementations without an instance are skipped. Those with one are placed
            // through ImportInstance exactly like ordinary instances, so they can become ports,
            // power objects and so on.
            Condition.Check(portImplementations != null, "Port implementations is undefined.");

            foreach (SCHPortImplementation portImpl in portImplementations)
            {
                if (portImpl.Instance != null)
                {
                    this.ImportInstance(document, portImpl.Instance, logSection);
                }
            }
        }

        /// <summary>
        ///     Imports the instances.
        /// </summary>
        /// <param name="document">
        ///     The target document.
        /// </param>
        /// <param name="instances">
        ///     The instances to import.
        /// </param>
        /// <param name="logSection">
        /// The log Section.
        /// </param>
        private void ImportInstances(ISch_Document document, SCHInstanceList instances, ILogSection logSection)
        {
            // Both arguments are checked before iterating. Each instance is placed independently,
            // and one that cannot be converted only logs a warning in ImportInstance.
            Condition.Check(document != null, "Document is undefined.");
            Condition.Check(instances != null, "Instances is undefined.");

            foreach (SCHInstance instance in instances)
            {
                this.ImportInstance(document, instance, logSection);
            }
        }

        /// <summary>
        /// Imports the instance.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <param name="logSection">
        /// The log section.
        /// </param>
        private void ImportInstance(ISch_Document document, SCHInstance instance, ILogSection logSection)
        {
            // Create sch object
            Condition.Check(instance != null, "Instance is undefined.");
            // The view, its cell and the transform are all dereferenced by the creators below, so
            // they are checked here first.
            Condition.Check(instance.View != null, "Instance view is undefined.");
            Condition.Check(instance.View.Cell != null, "Instance cell is undefined.");
            Condition.Check(instance.Transform != null, "Instance transform is undefined.");
            Condition.Check(document != null, "Document is undefined.");

            ISch_GraphicalObject schInstance = null;
            // A view with a symbol and exactly one page becomes a sheet symbol pointing at that
            // page. A symbol with several pages becomes a sheet symbol pointing at a generated
            // page that holds one sheet symbol per child page. Anything else, including a symbol
            // view with no pages, goes through CreateGraphicalObject.
            if (instance.View.Symbol != null && instance.View.Pages.Count == 1)
            {
                schInstance = CreateSheetSymbol(instance, instance.View.Pages.Single());
            }
            else if (instance.View.Symbol != null && instance.View.Pages.Count > 1)
            {
                schInstance = CreateSheetSymbolsOnNewPage(instance, instance.View.Pages, logSection);
            }
            else
            {
                schInstance = this.CreateGraphicalObject(instance, logSection);
            }

            // Null means the instance could not be converted, so a warning is logged and nothing
            // is added. Known objects whose position failed have already logged their own warning
            // in CreateKnownObject, so such instances get two log entries.
            if (schInstance == null)
            {
                ((IZukenLogSection)logSection).AddWarning("Cannot import instance: {0}", instance);
                return;
            }

            // Each placed object gets a fresh unique id from the target document before it is
            // added.
            var uniqueId = document.GenerateUniqueID();
            schInstance.SetState_UniqueId(uniqueId);
            document.AddSchObject(schInstance);
        }

        /// <summary>
        /// Creates the sheet symbols on new page.
        /// </summary>
        /// <param name="instance">
        /// The schematic instance.
        /// </param>
        /// <param name="contents">
        /// The pages of child document.
        /// </param>
        /// <param name="logSection">
        /// The log Section.
        /// </param>
        /// <returns>
        /// Created sheet symbol.
        /// </returns>
        private ISch_SheetSymbol CreateSheetSymbolsOnNewPage(SCHInstance instance, SCHPageList contents, ILogSection logSection)
        {
            // The first child page supplies the sheet size and template for the generated page.
            // First() needs a non-empty list, which ImportInstance guarantees by calling this only
            // with more than one page.
            SCHPage sourcePage = contents.First();
            int countByX, countByY;
            double minWidth, minHeight, margin;

            // create ne page
            SCHPage bigPage = new SCHPage(0, instance.View);
            // The generated page is named after the instance designator. Its UniqueName then
            // decides the destination file looked up below.
            bigPage.Name = this.GetDesignatorOfInstance(instance);

            var childDocument = IClientHelper.GetDocumentByPath(GlobalVars.Client, this.GetDestFileName(bigPage.UniqueName));

            // The child document is filled only when the client does not already hold it. In both
            // cases a sheet symbol pointing at bigPage is returned at the end.
            var isDocNew = childDocument == null;
            if (isDocNew)
            {
                childDocument = this.CreateDocument(bigPage.UniqueName);
                this.SaveDocument(childDocument);

                if (this.Project.WSMProject != null)
                {
                    this.Project.WSMProject.DM_AddSourceDocument(childDocument.GetFileName());
                }

                childDocument.Focus();

                ISch_Document schDocument = ISch_ServerInterfaceHelper.GetSchDocumentByPath(GlobalVars.SCHServer, this.GetDestFileName(bigPage.UniqueName));
                schDocument.LockViewUpdate();

                try
                {
                    int instanceCount = contents.Count;

                    // calculate page grid dimension
                    CalculateGridDimension(sourcePage.PageSize, instanceCount, out countByX, out countByY, out minWidth, out minHeight, out margin);

                    // Grid cells are assigned in order: page n, counted from 1, goes to row
                    // ((n-1)/countByX)+1 and column ((n-1)%countByX)+1. With countByX 3, the fifth
                    // page lands in row 2, column 2.
                    var positionInLine = 0;
                    foreach (SCHPage page in contents)
                    {
                        positionInLine++;

                        // position of the page in the grid
                        int row = ((positionInLine - 1) / countByX) + 1;
                        int column = ((positionInLine - 1) % countByX) + 1;

                        // Each cell is shrunk by the margin on all four sides. For a 420 x 297
                        // page with a 3 x 2 grid, cells are 140 x 148.5 and the margin is 28. Row
                        // 2, column 2 then spans (168, 176.5) to (252, 269), giving a symbol 84
                        // wide and 92.5 high.
                        var pageSize = new PageSize();
                        pageSize.Pt1 = new Pt(((column - 1) * minWidth) + margin, ((row - 1) * minHeight) + margin);
                        pageSize.Pt2 = new Pt(column * minWidth - margin, row * minHeight - margin);

                        // The symbol is moved to the cell corner with the smaller X and the larger
                        // Y, which is (168, 269) in that example.
                        var posInst = new Pt(((column - 1) * minWidth) + margin, row * minHeight - margin);
                        ISch_SheetSymbol block = (ISch_SheetSymbol)CreateSCHObject(TObjectId.eSheetSymbol);
                        block.SetState_OwnerPartId(OwnerId);
                        // Same setup as CreateSheetSymbol: the file name points at the child
                        // page's ".SchDoc" and is hidden. Here, though, the visible sheet name is
                        // the child page's UniqueName rather than the designator.
                        string text = page.UniqueName + ".SchDoc";
                        ISch_SheetSymbolHelper.SetState_SymbolType(block, TSheetSymbolType.eSheetSymbol);
                        block.SetState_SourceLibraryName(text);
                        ISch_SheetFileName sheetFileName = ISch_SheetSymbolHelper.GetState_SchSheetFileName(block);
                        sheetFileName.SetState_Text(text);
                        sheetFileName.SetState_IsHidden(true);

                        block.SetState_XSize(this.AltiumCoord(pageSize.GetWidth()));
                        block.SetState_YSize(this.AltiumCoord(pageSize.GetHeight()));
                        Point point = new Point();
                        point.X = this.AltiumCoord(posInst.X);
                        point.Y = this.AltiumCoord(posInst.Y);
                        block.MoveToXY(point.X, point.Y);

                        var name = ISch_SheetSymbolHelper.GetState_SchSheetName(block);
                        name.SetState_Text(page.UniqueName);

                        // A port implementation of this child page becomes a sheet entry only if
                        // the outer instance has a port instance with the same name. The query is
                        // lazy and is enumerated twice, once by Count and once by the loop.
                        var portInstances = page.PortImplementations.Select(portImpl => instance.PortInstances.FindByName(portImpl.Name)).Where(portInt => portInt != null);

                        var portIndex = 1;
                        // Entries are spread evenly down the symbol. With height 92.5 and three
                        // ports, the step is 23.125, so entries sit 23.125, 46.25 and 69.375 from
                        // the top.
                        var portOffset = (pageSize.GetHeight() / (portInstances.Count() + 1));
                        foreach (var portInstance in portInstances)
                        {
                            var schSheetEntry = this.CreateSheetEntry(portInstance);
                            if (schSheetEntry != null)
                            {
                                block.AddSchObject(schSheetEntry);
                                // This overrides the DistanceFromTop that CreateSheetEntry set
                                // from the original symbol geometry.
                                schSheetEntry.SetState_DistanceFromTop(this.AltiumCoord(portOffset * portIndex));
                            }

                            portIndex++;
                        }

                        schDocument.AddSchObject(block);
                    }

                    // The generated sheet uses the first child page's size. A template is applied
                    // only when the client already holds its .SCHDOT document at the expected
                    // path; no template is created here.
                    SetDocumentSize(schDocument, sourcePage.PageSize);

                    if (sourcePage.TemplateInstance != null)
                    {
                        var templatefileName = sourcePage.TemplateInstance.View.Cell.Name;
                        var destTemplateFile = Path.Combine(Project.OutputDir, templatefileName) + ".SCHDOT";

                        var templateDoc = IClientHelper.GetDocumentByPath(GlobalVars.Client, destTemplateFile);
                        if (templateDoc != null)
                        {
                           SetTemplate(childDocument, templateDoc);
                        }
                    }
                }
                finally
                {
                    schDocument.UpdateDocumentProperties();
                    schDocument.UnLockViewUpdate();
                }

                this.SaveDocument(childDocument);
            }

            // Returned even when the child document already existed, so each such instance gets
            // its own sheet symbol on the parent page.
            return this.CreateSheetSymbol(instance, bigPage);
        }

        /// <summary>
        /// Calculates grid dimension by the specified number of childs pages.
        /// </summary>
        /// <param name="pageSize">
        /// The parent page size.
        /// </param>
        /// <param name="pagesCount">
        /// The number of child pages.
        /// </param>
        /// <param name="countByX">
        /// The count by X.
        /// </param>
        /// <param name="countByY">
        /// The count by Y.
        /// </param>
        /// <param name="minWidth">
        /// The min width.
        /// </param>
        /// <param name="minHeight">
        /// The min height.
        /// </param>
        /// <param name="margin">
        /// The margin.
        /// </param>
        private void CalculateGridDimension(PageSize pageSize, int pagesCount, out int countByX, out int countByY, out double minWidth, out double minHeight, out double margin)
        {
            // Grid thresholds are 3 x 2 up to 6 pages, 4 x 3 up to 12, 5 x 4 up to 20 and 8 x 6 up
            // to 48, so each grid has at least as many cells as pages. Zero or negative counts
            // fall in the first bucket.
            if (pagesCount <= 6)
            {
                countByX = 3;
                countByY = 2;
            }
            else if (pagesCount <= 12)
            {
                countByX = 4;
                countByY = 3;
            }
            else if (pagesCount <= 20)
            {
                countByX = 5;
                countByY = 4;
            }
            else if (pagesCount <= 48)
            {
                countByX = 8;
                countByY = 6;
            }
            else
            {
                // The multiplier is rounded up so that the grid holds every page. For example, 60
                // pages gives 10, then sqrt ≈ 3.16, then 4, which makes a 12 x 8 grid of 96 cells.
                var multiplier = Convert.ToInt32(Math.Ceiling(Math.Sqrt(pagesCount / 6.0)));
                countByX = 3 * multiplier;
                countByY = 2 * multiplier;
            }

            // Cell size is the page size divided by the grid counts. The margin is a fifth of the
            // cell width and is used on both axes, so for 420 x 297 with 4 x 3 the cells are 105 x
            // 99 and the margin is 21.
            minWidth = pageSize.GetWidth() / countByX;
            minHeight = pageSize.GetHeight() / countByY;
            margin = minWidth / 5;
        }

        /// <summary>
        /// Creates the SCH object by the specified instance.
        /// </summary>
        /// <param name="instance">
        /// Instance of device.
        /// </param>
        /// <param name="logSection">
        /// The log Section.
        /// </param>
        /// <returns>
        /// Created SCH object.
        /// </returns>
        private ISch_GraphicalObject CreateGraphicalObject(SCHInstance instance, ILogSection logSection)
        {
            // There are three outcomes. A known object is returned directly. Handled false with no
            // object means the instance is not a known kind and becomes a component. Handled true
            // with no object means a known kind that could not be positioned, which yields null
            // and no component.
            bool handled;
            ISch_GraphicalObject schObject = this.CreateKnownObject(instance, logSection, out handled);
            if (schObject != null)
            {
                return schObject;
            }

            if (!handled)
            {
                return this.CreateComponent(instance);
            }

            return null;
        }

        /// <summary>
        /// Creates the sheet symbol.
        /// </summary>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <param name="page">
        /// The page.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_SheetSymbol"/>.
        /// </returns>
        private ISch_SheetSymbol CreateSheetSymbol(SCHInstance instance, SCHPage page)
        {
            // Builds the sheet symbol for an instance whose view has one page. It gets a hidden
            // file name "<UniqueName>.SchDoc", a visible sheet name from the instance designator
            // and one sheet entry per port instance; size and position then come from the view's
            // symbol.
            ISch_SheetSymbol symbol = (ISch_SheetSymbol)this.CreateSCHObject(TObjectId.eSheetSymbol);
            symbol.SetState_OwnerPartId(OwnerId);

            string text = page.UniqueName + ".SchDoc";
            ISch_SheetSymbolHelper.SetState_SymbolType(symbol, TSheetSymbolType.eSheetSymbol);
            symbol.SetState_SourceLibraryName(text);
            ISch_SheetFileName sheetFileName = ISch_SheetSymbolHelper.GetState_SchSheetFileName(symbol);
            sheetFileName.SetState_Text(text);
            sheetFileName.SetState_IsHidden(true);

            ISch_SheetName sheetName = ISch_SheetSymbolHelper.GetState_SchSheetName(symbol);
            sheetName.SetState_Text(this.GetDesignatorOfInstance(instance));

            // CreateSheetEntry places each port instance on the symbol edge that its connect
            // location lies on.
            foreach (SCHPortInstance portInstance in instance.PortInstances.Values)
            {
                ISch_SheetEntry schSheetEntry = this.CreateSheetEntry(portInstance);
                if (schSheetEntry != null)
                {
                    symbol.AddSchObject(schSheetEntry);
                }
            }

            this.SetSizeAndPositionOfSheetSymbol(symbol, instance);

            return symbol;
        }

        /// <summary>
        /// Creates the sheet entry.
        /// </summary>
        /// <param name="portInstance">
        /// The port instance.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_SheetEntry"/>.
        /// </returns>
        private ISch_SheetEntry CreateSheetEntry(SCHPortInstance portInstance)
        {
            // Every entry belongs to part 1. Side and distance come from the port implementation's
            // connect location; without a port implementation, the entry keeps its defaults.
            ISch_SheetEntry sheetEntry = (ISch_SheetEntry)this.CreateSCHObject(TObjectId.eSheetEntry);
            sheetEntry.SetState_OwnerPartId(OwnerId);

            SCHPortImplementation portImpl = portInstance.PortImplementation;

            if (portImpl != null)
            {
                SetPositionOfSheetEntry(sheetEntry, portImpl);

                SCHPort port = portImpl.Port;
                if (port != null)
                {
                    // Port directions map one to one onto entry IO types, and a direction outside
                    // the four known values throws ArgumentOutOfRangeException. A missing Port
                    // leaves the IO type unchanged.
                    switch (port.Direction)
                    {
                        case SchPortDirection.UNKNOWN:
                            sheetEntry.SetState_IOType(TPortIO.ePortUnspecified);
                            break;
                        case SchPortDirection.INOUT:
                            sheetEntry.SetState_IOType(TPortIO.ePortBidirectional);
                            break;
                        case SchPortDirection.INPUT:
                            sheetEntry.SetState_IOType(TPortIO.ePortInput);
                            break;
                        case SchPortDirection.OUTPUT:
                            sheetEntry.SetState_IOType(TPortIO.ePortOutput);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // The name comes only from the "pinLabel" property; without it the name stays null,
            // which both NegateString and NormalizeBusName pass through. Bus ports get the
            // "NAME[start..end]" form before negation markers are converted, the opposite order
            // from CreateNetLabel.
            string portName = null;
            var label = portInstance.Properties.FindByName("pinLabel");
            if (label != null)
            {
                portName = label.Value;
            }

            if (portImpl != null && portImpl.Port != null && portImpl.Port.IsBusPort())
            {
                portName = NormalizeBusName(portName, portInstance.PortImplementation.Port.Array.Value);
            }

            portName = this.NegateString(portName);
            sheetEntry.SetState_Name(portName);

            return sheetEntry;
        }

        /// <summary>
        /// Sets the position of sheet entry.
        /// </summary>
        /// <param name="schSheetEntry">
        /// The SCH sheet entry.
        /// </param>
        /// <param name="portImpl">
        /// The port impl.
        /// </param>
        private void SetPositionOfSheetEntry(ISch_SheetEntry schSheetEntry, SCHPortImplementation portImpl)
        {
            // The border is found by exact coordinate equality: a connection on Pt1.X is the left
            // side, on Pt2.X the right, on Pt1.Y the bottom and on Pt2.Y the top. A connection on
            // none of these borders keeps the left side with distance 0.
            PageSize pageSize = portImpl.View.Symbol.PageSize;
            Pt leftTop = pageSize.Pt1;
            Pt rightBottom = pageSize.Pt2;
            // Only the Y of rightTop is read, and it equals Pt2.Y, so distances along the vertical
            // borders are measured from Pt2.Y. For example, with Pt1 (0,0), Pt2 (10000,20000) and
            // a connection at (0,15000), the entry goes on the left side at distance 5000, which
            // AltiumCoord turns into 5 mm.
            Pt rightTop = new Pt(leftTop.X, rightBottom.Y);
            Pt conLoc = portImpl.ConnectLocation;

            TLeftRightSide side = TLeftRightSide.eLeftSide;
            double distance = 0;
            if (conLoc.X == leftTop.X)
            {
                side = TLeftRightSide.eLeftSide;
                distance = rightTop.Y - conLoc.Y;
            }
            else if (conLoc.X == rightBottom.X)
            {
                side = TLeftRightSide.eRightSide;
                distance = rightTop.Y - conLoc.Y;
            }
            else if (conLoc.Y == leftTop.Y)
            {
                side = TLeftRightSide.eBottomSide;
                distance = rightBottom.X - conLoc.X;
            }
            else if (conLoc.Y == rightBottom.Y)
            {
                side = TLeftRightSide.eTopSide;
                distance = rightBottom.X - conLoc.X;
            }

            schSheetEntry.SetState_Side(side);
            schSheetEntry.SetState_DistanceFromTop(this.AltiumCoord(distance));
        }

        /// <summary>
        /// Sets size of sheet symbol.
        /// </summary>
        /// <param name="schSheetSymbol">
        /// Sheet symbol.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        private void SetSizeAndPositionOfSheetSymbol(ISch_SheetSymbol schSheetSymbol, SCHInstance instance)
        {
            // Size is the symbol page's width and height, regardless of the instance orientation;
            // the rotation below turns the placed symbol.
            SCHSymbol symbol = instance.View.Symbol;

            // Size
            schSheetSymbol.SetState_XSize(this.AltiumCoord(symbol.PageSize.GetWidth()));
            schSheetSymbol.SetState_YSize(this.AltiumCoord(symbol.PageSize.GetHeight()));

            // Location
            double locX = instance.Transform.Origin.X;

            double locY = instance.Transform.Origin.Y;

            // The move point is shifted from the instance origin to the symbol's upper-left
            // corner. With a symbol page from (-5000,-3000) to (5000,3000) and origin
            // (100000,50000), leftUpperX -5000 gives X 95000 and leftUpperY 3000 gives Y 53000.
            // Only a negative left edge or a positive top edge shifts anything.
            double leftUpperX = Math.Min(symbol.PageSize.Pt1.X, symbol.PageSize.Pt2.X);
            double leftUpperY = Math.Max(symbol.PageSize.Pt1.Y, symbol.PageSize.Pt2.Y);

            // The rotation pivot is captured from the unshifted origin, so the symbol turns about
            // the instance origin rather than its corner.
            Point point = new Point();
            point.X = this.AltiumCoord(locX);
            point.Y = this.AltiumCoord(locY);

            if (leftUpperX < 0)
            {
                locX += leftUpperX;
            }

            if (leftUpperY > 0)
            {
                locY += leftUpperY;
            }

            schSheetSymbol.MoveToXY(this.AltiumCoord(locX), this.AltiumCoord(locY));

            // Mirrored orientations are built as a rotation followed by a mirror about the origin:
            // MX is 180 plus mirror, MY is mirror only, MXR90 is 90 plus mirror and MYR90 is 270
            // plus mirror. UNKNOWN leaves the symbol unrotated, and any other value throws.
            switch (instance.Transform.Orientation)
            {
                case SchOrientation.R0:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e0Degrees);
                    break;

                case SchOrientation.R90:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e90Degrees);
                    break;

                case SchOrientation.R180:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e180Degrees);
                    break;

                case SchOrientation.R270:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e270Degrees);
                    break;

                case SchOrientation.MX:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e180Degrees);
                    schSheetSymbol.Mirror(point);
                    break;

                case SchOrientation.MY:
                    schSheetSymbol.Mirror(point);
                    break;

                case SchOrientation.MXR90:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e90Degrees);
                    schSheetSymbol.Mirror(point);
                    break;

                case SchOrientation.MYR90:
                    schSheetSymbol.RotateBy90(point, TRotationBy90.e270Degrees);
                    schSheetSymbol.Mirror(point);
                    break;

                case SchOrientation.UNKNOWN:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Creates the component.
        /// </summary>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_Component"/>.
        /// </returns>
        private ISch_Component CreateComponent(SCHInstance instance)
        {
            // The document's component table decides multi-part handling: only a component found
            // by ComponentName with more than one part is treated as multi-part. Without a match,
            // the design item and symbol reference fall back to the view's cell name.
            var schComponent = Document.Components.FindByName(instance.ComponentName);
            var isMultiPart = schComponent != null && schComponent.PartsCount > 1;

            var schComp = (ISch_Component)CreateSCHObject(TObjectId.eSchComponent);
            schComp.SetState_OwnerPartId(OwnerId);

            string name = schComponent != null ? schComponent.Name : instance.View.Cell.Name;
            schComp.SetState_DesignItemId(name);
            schComp.SetState_SymbolReference(name);

            // Create schematic primitives
            if (isMultiPart)
            {
                // For a multi-part component, the symbol of each part is taken from the instance
                // registered for that part id and imported under owner id 1 to PartsCount. The
                // current part becomes the one this instance represents. For example, with 4 parts
                // and this instance as part 3, all four symbols are present and part 3 is shown.
                var partCount = schComponent.PartsCount;
                schComp.SetState_PartCountNoPart0(partCount);

                for (int partIndex = 1; partIndex <= schComponent.PartsCount; partIndex++)
                {
                    var partInst = schComponent.GetInstanceByPartId(partIndex);
                    this.ImportSymbolAndPorts(schComp, partInst, partIndex);
                }

                var currentId = schComponent.GetPartId(instance);
                schComp.SetState_CurrentPartID(currentId);
            }
            else
            {
                // A single-part component gets one part whose primitives use owner id 1, taken
                // from this instance's own symbol.
                schComp.SetState_PartCountNoPart0(1);
                this.ImportSymbolAndPorts(schComp, instance, OwnerId);
            }

            // The library entry is registered before the instance transform, properties and
            // designator are applied, and only for the first component with this name. Later
            // instances with the same name do not change the library.
            this.AddComponentToLibrary(schComp, name);
            // Primitives were created in symbol coordinates, and only now are the move and
            // orientation applied to the whole component.
            this.SetDisplayOfGraphicalObject(schComp, instance.Transform);

            // Every instance property becomes a string parameter of the component, shown only when
            // its display marks it as visible.
            foreach (var property in instance.Properties.Values)
            {
                this.ImportProperty(schComp, property);
            }

            this.UpdateDesignatorAndComment(schComp, instance);

            // Size, invalidation and primitive accessibility are refreshed last, after all
            // children and parameters exist.
            schComp.SetState_xSizeySize();

            schComp.GraphicallyInvalidate();

            schComp.UpdatePrimitivesAccessibility();

            return schComp;
        }

        /// <summary>
        /// Sets the display of graphical object.
        /// </summary>
        /// <param name="obj">The <see cref="ISch_GraphicalObject"/>.</param>
        /// <param name="display">The display.</param>
        /// <param name="additionalRotation">An optional additional rotation.</param>
        private void SetDisplayOfGraphicalObject(ISch_GraphicalObject obj, Display display, TRotationBy90? additionalRotation = null)
        {
            // The object is moved to the display origin in Altium units, and that same point is
            // the pivot for the orientation. A missing additional rotation means 0 degrees.
            var point = new Point();
            point.X = this.AltiumCoord(display.Origin.X);
            point.Y = this.AltiumCoord(display.Origin.Y);

            obj.MoveToXY(point.X, point.Y);

            if (!additionalRotation.HasValue)
            {
                additionalRotation = TRotationBy90.e0Degrees;
            }

            SetOrientationOfGraphicalObject(obj, display.Orientation, point, additionalRotation.Value);
        }

        /// <summary>
        /// Sets the orientation of graphical object.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <param name="orientation">
        /// The orientation.
        /// </param>
        /// <param name="origin">
        /// The origin.
        /// </param>
        /// <param name="additionalRotation">
        /// The optional additional rotation.
        /// </param>
        private void SetOrientationOfGraphicalObject(ISch_GraphicalObject obj, SchOrientation orientation, Point origin, TRotationBy90 additionalRotation = TRotationBy90.e0Degrees)
        {
            // Power objects are never mirrored here. Their orientation becomes a single rotation,
            // combined with the additional rotation that GetOffsetFromOrigin found for the
            // symbol's direction. Other objects do not use additionalRotation.
            var objId = ISch_BasicContainerHelper.GetState_ObjectId(obj);
            if (objId == TObjectId.ePowerObject)
            {
                switch (orientation)
                {
                    case SchOrientation.UNKNOWN:
                        break;
                    case SchOrientation.R0:
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e0Degrees, additionalRotation));
                        break;
                    case SchOrientation.R90:
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e90Degrees, additionalRotation));
                        break;
                    case SchOrientation.R180:
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e180Degrees, additionalRotation));
                        break;
                    case SchOrientation.R270:
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e270Degrees, additionalRotation));
                        break;
                    // Power objects are never mirrored here; a mirror is expressed as the rotation
                    // reflected by 180 degrees instead, then turned by the opposite of the turn that
                    // other objects get before their mirror (180 for MX, 270 for MXR90).
                    case SchOrientation.MX:
                        additionalRotation = ImporterUtils.SubtractRotation(TRotationBy90.e180Degrees, additionalRotation);
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e180Degrees, additionalRotation));
                        break;
                    case SchOrientation.MY:
                        // For mirroring we need to invert the rotation
                        additionalRotation = ImporterUtils.SubtractRotation(TRotationBy90.e180Degrees, additionalRotation);
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e0Degrees, additionalRotation));
                        break;
                    case SchOrientation.MXR90:
                        additionalRotation = ImporterUtils.SubtractRotation(TRotationBy90.e180Degrees, additionalRotation);
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e270Degrees, additionalRotation));
                        break;
                    case SchOrientation.MYR90:
                        // For mirroring we need to invert the rotation
                        additionalRotation = ImporterUtils.SubtractRotation(TRotationBy90.e180Degrees, additionalRotation);
                        ISch_GraphicalObjectHelper.RotateBy90(obj, origin, ImporterUtils.CombineRotations(TRotationBy90.e90Degrees, additionalRotation));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return;
            }

            // Other objects are rotated about the origin, and for mirrored orientations they are
            // then mirrored about the same point. This is the same mapping
            // SetSizeAndPositionOfSheetSymbol uses, and UNKNOWN leaves the object as it is.
            switch (orientation)
            {
                case SchOrientation.R0:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e0Degrees);
                    break;
                case SchOrientation.R90:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e90Degrees);
                    break;
                case SchOrientation.R180:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e180Degrees);
                    break;
                case SchOrientation.R270:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e270Degrees);
                    break;
                case SchOrientation.MX:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e180Degrees);
                    obj.Mirror(origin);
                    break;
                case SchOrientation.MY:
                    obj.Mirror(origin);
                    break;
                case SchOrientation.MXR90:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e90Degrees);
                    obj.Mirror(origin);
                    break;
                case SchOrientation.MYR90:
                    ISch_GraphicalObjectHelper.RotateBy90(obj, origin, TRotationBy90.e270Degrees);
                    obj.Mirror(origin);
                    break;
                case SchOrientation.UNKNOWN:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts SchOrientation to TRotationBy90.
        /// </summary>
        /// <param name="orientation">
        /// The SchOrientation value.
        /// </param>
        /// <returns>
        /// The converted <see cref="TRotationBy90"/>.
        /// </returns>
        public TRotationBy90 SchOrientation2Rotation(SchOrientation orientation)
        {
            // Mirror information is dropped here: MX and MY map to 0 degrees and both mirrored 90
            // forms map to 90, so callers get only the turn. UNKNOWN counts as 0 degrees.
            switch (orientation)
            {
                case SchOrientation.UNKNOWN:
                case SchOrientation.R0:
                case SchOrientation.MX:
                case SchOrientation.MY:
                    return TRotationBy90.e0Degrees;

                case SchOrientation.R90:
                case SchOrientation.MXR90:
                case SchOrientation.MYR90:
                    return TRotationBy90.e90Degrees;

                case SchOrientation.R180:
                    return TRotationBy90.e180Degrees;

                case SchOrientation.R270:
                    return TRotationBy90.e270Degrees;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Set display of the label.
        /// </summary>
        /// <param name="schLabel">
        /// The SCH label.
        /// </param>
        /// <param name="display">
        /// The display.
        /// </param>
        private void SetDisplayOfLabel(ISch_Label schLabel, StringDisplay display)
        {
            // The label is rotated about a newly constructed point before any location is set; its
            // final position is set afterwards by SetState_Location in the justification switch.
            // Mirrored orientations set the IsMirrored flag instead of mirroring geometry.
            var point = new Point();

            switch (display.Orientation)
            {
                case SchOrientation.UNKNOWN:
                    schLabel.RotateBy90(point, TRotationBy90.e0Degrees);
                    break;
                case SchOrientation.R0:
                    schLabel.RotateBy90(point, TRotationBy90.e0Degrees);
                    break;
                case SchOrientation.R90:
                    schLabel.RotateBy90(point, TRotationBy90.e90Degrees);
                    break;
                case SchOrientation.R180:
                    schLabel.RotateBy90(point, TRotationBy90.e180Degrees);
                    break;
                case SchOrientation.R270:
                    schLabel.RotateBy90(point, TRotationBy90.e270Degrees);
                    break;
                case SchOrientation.MX:
                    schLabel.RotateBy90(point, TRotationBy90.e180Degrees);
                    schLabel.SetState_IsMirrored(true);
                    break;
                case SchOrientation.MY:
                    schLabel.SetState_IsMirrored(true);                    
                    break;
                case SchOrientation.MXR90:
                    schLabel.RotateBy90(point, TRotationBy90.e90Degrees);
                    schLabel.SetState_IsMirrored(true);
                    break;
                case SchOrientation.MYR90:
                    schLabel.RotateBy90(point, TRotationBy90.e270Degrees);
                    schLabel.SetState_IsMirrored(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Each justification case sets its alignment and then jumps to UNKNOWN, which holds
            // the shared tail: location, optional colour and font. UNKNOWN on its own keeps the
            // label's current justification.
            switch (display.Justify)
            {
                case SchTextJustify.LOWERCENTER:
                    schLabel.SetState_Justification(TTextJustification.eJustify_BottomCenter);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.LOWERRIGHT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_BottomRight);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.LOWERLEFT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_BottomLeft);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.CENTERLEFT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_CenterLeft);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.CENTERRIGHT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_CenterRight);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.CENTERCENTER:
                    schLabel.SetState_Justification(TTextJustification.eJustify_Center);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.UPPERLEFT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_TopLeft);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.UPPERRIGHT:
                    schLabel.SetState_Justification(TTextJustification.eJustify_TopRight);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.UPPERCENTER:
                    schLabel.SetState_Justification(TTextJustification.eJustify_TopCenter);
                    goto case SchTextJustify.UNKNOWN;

                case SchTextJustify.UNKNOWN:
                    point.X = this.AltiumCoord(display.Origin.X);
                    point.Y = this.AltiumCoord(display.Origin.Y);
                    schLabel.SetState_Location(point);

                    if (display.FigureGroup.Color.HasValue)
                    {
                        schLabel.SetState_Color(display.FigureGroup.Color.Value);
                    }

                    // Font size comes from the display's text height through CalcFontSize, always
                    // in Courier New with no style flags. CalcFontSize needs TextHeight to hold a
                    // value.
                    var fontSize = CalcFontSize(display.FigureGroup.TextHeight);
                    var font = GlobalVars.SCHServer.GetState_FontManager().GetFontID(fontSize, 0, false, false, false, false, "Courier New");
                    schLabel.SetState_FontId(font);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Gets or creates a parameter.
        /// </summary>
        /// <param name="container">
        ///     The container.
        /// </param>
        /// <param name="paramName">
        ///     Name of the parameter.
        /// </param>
        /// <returns>
        ///     The parameter.
        /// </returns>
        private ISch_Parameter GetOrCreateParameter(ISch_BasicContainer container, string paramName)
        {
            // Searches the container's parameter children for an exact, case-sensitive name match
            // and returns the first one. The iterator is destroyed in finally, including on the
            // early return.
            var iterator = ISch_BasicContainerHelper.SchIterator_Create(container);
            try
            {
                TObjectSet set = new TObjectSet();
                set.Add(TObjectId.eParameter);
                ISch_IteratorHelper.AddFilter_ObjectSet(iterator, set);
                var currObj = iterator.FirstSchObject();
                while (currObj != null)
                {
                    var param = currObj as ISch_Parameter;
                    if (param.GetState_Name() == paramName)
                    {
                        return param;
                    }

                    currObj = iterator.NextSchObject();
                }
            }
            finally
            {
                ISch_BasicContainerHelper.SchIterator_Destroy(container, ref iterator);
            }

            // If not found
            var newParam = CreateParameter(paramName, "");
            // A missing parameter is created with an empty value and added to the container, so
            // the caller always gets a parameter whose text it can set.
            container.AddSchObject(newParam);
            return newParam;
        }

        /// <summary>
        ///     Creates a parameter.
        /// </summary>
        /// <param name="paramName">
        ///     Name of the parameter.
        /// </param>
        /// <param name="paramValue">
        ///     Value of the parameter.
        /// </param>
        /// <returns>
        ///     The newly created parameter.
        /// </returns>
        private ISch_Parameter CreateParameter(string paramName, string paramValue)
        {
            // Parameters are always string-typed and belong to part 1; the caller decides
            // visibility and placement.
            ISch_Parameter schParam = (ISch_Parameter)CreateSCHObject(TObjectId.eParameter);
            schParam.SetState_ParamType(TParameterType.eParamString);
            schParam.SetState_Name(paramName);
            schParam.SetState_Text(paramValue);
            schParam.SetState_OwnerPartId(OwnerId);
            return schParam;
        }

        /// <summary>
        ///     Creates graphical object of known type.
        /// </summary>
        /// <param name="instance">
        ///     The instance.
        /// </param>
        /// <param name="logSection">
        /// The log Section.
        /// </param>
        /// <param name="handled">
        ///     The Importer shouldn't create an SchComponent.  This is indicated when the known object 
        ///     could not be placed.
        /// </param>
        /// <returns>
        ///     Graphical Object of known type.
        /// </returns>
        private ISch_GraphicalObject CreateKnownObject(SCHInstance instance, ILogSection logSection, out bool handled)
        {
            // Checks run in a fixed order, and the first kind that matches decides: power port,
            // port, probe, then bus entry. When a matched kind cannot be positioned, handled
            // becomes true and null is returned, so no component is created in its place.
            handled = false;

            if (this.Options.RecognizePowerPorts)
            {
                if (this.Options.IsPowerPort(instance.View.Cell.Name) || this.Options.IsPowerPort(instance.ComponentName))
                {
                    var schPower = (ISch_PowerObject)CreateSCHObject(TObjectId.ePowerObject);
                    // The ground style is chosen when "gnd" or "ground" appears anywhere in the
                    // cell or component name, compared in lower case. So "AGND" or "GROUND_ISO"
                    // get the ground symbol, and every other power port gets the circle style.
                    if (instance.View.Cell.Name.ToLower().Contains("gnd")
                        || instance.View.Cell.Name.ToLower().Contains("ground")
                        || instance.ComponentName.ToLower().Contains("gnd")
                        || instance.ComponentName.ToLower().Contains("ground"))
                    {
                        schPower.SetState_Style(TPowerObjectStyle.ePowerGndPower);
                    }
                    else
                    {
                        schPower.SetState_Style(TPowerObjectStyle.ePowerCircle);
                    }

                    schPower.SetState_ShowNetName(true);

                    if (!this.SetDisplayOfKnownObject(schPower, instance))
                    {
                        (logSection as SDKImporter.LogReport.IZukenLogSection).AddWarning("Cannot create VCC Power Object because correct position of {0} cannot be calculated.", instance);
                        handled = true;
                        return null;
                    }

                    return schPower;
                }
            }

            // Ports share the RecognizePowerPorts switch and need a parent port. They are
            // recognised when the parent view has an off-page connector with the parent port's
            // name, or when the instance has a componentType property whose text is "256".
            if (this.Options.RecognizePowerPorts && instance.ParentPort != null)
            {
                string parentPortName = instance.ParentPort.Name;
                var offPageConnector = instance.ParentPort.ParentPage.ParentView.OffPageConnectors.FindByName(parentPortName);
                var prop = instance.Properties.FindByName("componentType");
                if (offPageConnector != null || (prop != null && prop.Value == "256"))
                {
                    var port = (ISch_Port)CreateSCHObject(TObjectId.ePort);
                    if (!this.SetDisplayOfPort(port, instance))
                    {
                        (logSection as SDKImporter.LogReport.IZukenLogSection).AddWarning("Cannot create Port because correct position of {0} cannot be calculated.", instance);
                        handled = true;
                        return null;
                    }

                    // Without a Port on the parent port, the IO type keeps its default; direction
                    // values outside the four cases throw.
                    if (instance.ParentPort.Port != null)
                    {
                        switch (instance.ParentPort.Port.Direction)
                        {
                            case SchPortDirection.UNKNOWN:
                                port.SetState_IOType(TPortIO.ePortUnspecified);
                                break;
                            case SchPortDirection.INOUT:
                                port.SetState_IOType(TPortIO.ePortBidirectional);
                                break;
                            case SchPortDirection.INPUT:
                                port.SetState_IOType(TPortIO.ePortInput);
                                break;
                            case SchPortDirection.OUTPUT:
                                port.SetState_IOType(TPortIO.ePortOutput);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    return port;
                }
            }

            if (this.Options.RecognizeProbes)
            {
                if (this.Options.IsProbe(instance.View.Cell.Name) || this.Options.IsProbe(instance.ComponentName))
                {
                    // A probe is named after the instance and gets a "ProbeValueDisplay" parameter
                    // whose text is the instance designator, placed using the designator display.
                    var probe = (ISch_Probe)CreateSCHObject(TObjectId.eProbe);
                    probe.SetState_Name(instance.Name);
                    
                    if (!this.SetDisplayOfKnownObject(probe, instance))
                    {
                        (logSection as SDKImporter.LogReport.IZukenLogSection).AddWarning("Cannot create Probe Object because correct position of {0} cannot be calculated.", instance);
                        handled = true;
                        return null;
                    }

                    var paramDisp = this.GetOrCreateParameter(probe, "ProbeValueDisplay");
                    paramDisp.SetState_Text(this.GetDesignatorOfInstance(instance));
                    this.SetDisplayOfParameter(paramDisp, instance.DesignatorDisplay);

                    return probe;
                }
            }

            // Ripper cells become bus entries; unlike the other kinds, this needs no option
            // switch.
            if (instance.View.Cell.CellType == SchCellType.RIPPER)
            {
                var schBusEntry = (ISch_BusEntry)CreateSCHObject(TObjectId.eBusEntry);
                if (!this.SetDisplayOfBusEntry(schBusEntry, instance))
                {
                    (logSection as SDKImporter.LogReport.IZukenLogSection).AddWarning("Cannot create Bus Entry because correct position of {0} cannot be calculated.", instance);
                    handled = true;
                    return null;
                }

                return schBusEntry;
            }

            // Not a known kind: handled is still false, so CreateGraphicalObject makes a
            // component.
            return null;
        }

        /// <summary>
        /// Sets the display of bus entry.
        /// </summary>
        /// <param name="schBusEntry">
        /// THe <see cref="ISch_BusEntry"/>.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        private bool SetDisplayOfBusEntry(ISch_BusEntry schBusEntry, SCHInstance instance)
        {
            // Line style is solid, and the colour comes from the symbol's first figure when that
            // figure has one.
            schBusEntry.SetState_OwnerPartId(OwnerId);
            schBusEntry.SetState_LineStyle(TLineStyle.eSolid);

            var displaySample = instance.View.Symbol.Figures.FirstOrDefault();
            if (displaySample.FigureGroup.Color.HasValue)
            {
                schBusEntry.SetState_Color(displaySample.FigureGroup.Color.Value);
            }

            TRotationBy90 additionalR90;
            Pt initialOffset;
            Pt cornerOffset;

            // The bus entry runs from the origin plus the WIRE_END offset to the origin plus the
            // BUNDLE offset. With origin (10000,20000), WIRE_END at (0,0) and BUNDLE at
            // (2540,2540), it goes from (10000,20000) to (12540,22540) before conversion.
            if (this.GetOffsetFromOriginForBusEntry(instance, out additionalR90, out initialOffset, out cornerOffset))
            {
                Point initialLocation = new Point();
                initialLocation.X = this.AltiumCoord(instance.Transform.Origin.X + initialOffset.X);
                initialLocation.Y = this.AltiumCoord(instance.Transform.Origin.Y + initialOffset.Y);
                schBusEntry.SetState_Location(initialLocation);

                Point cornerPosition = new Point();
                cornerPosition.X = this.AltiumCoord(instance.Transform.Origin.X + cornerOffset.X);
                cornerPosition.Y = this.AltiumCoord(instance.Transform.Origin.Y + cornerOffset.Y);
                schBusEntry.SetState_Corner(cornerPosition);

                Point rotationPoint = new Point();
                rotationPoint.X = this.AltiumCoord(instance.Transform.Origin.X);
                rotationPoint.Y = this.AltiumCoord(instance.Transform.Origin.Y);

                // Only MX and MY are accepted, and they are mirrored about the instance origin.
                // Every other orientation, R0 included, returns false, so CreateKnownObject logs a
                // warning and places nothing.
                if (instance.Transform.Orientation == SchOrientation.MX || instance.Transform.Orientation == SchOrientation.MY)
                {
                    this.SetOrientationOfGraphicalObject(schBusEntry, instance.Transform.Orientation, rotationPoint);
                }
                else
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates x and y offset of bus entry.
        /// </summary>
        /// <param name="instance">
        /// The <see cref="SCHInstance"/>
        /// </param>
        /// <param name="initialRotation">
        /// The rotation.
        /// </param>
        /// <param name="start">
        /// Initial offset
        /// </param>
        /// <param name="end">
        /// Corner offset
        /// </param>
        /// <returns>
        /// True - if position was calculated; false - in another case.
        /// </returns>
        private bool GetOffsetFromOriginForBusEntry(SCHInstance instance, out TRotationBy90 initialRotation, out Pt start, out Pt end)
        {
            // Needs both "WIRE_END" and "BUNDLE" port implementations on the symbol; without
            // either, both offsets are zero and false is returned.
            initialRotation = TRotationBy90.e0Degrees;
            Pt offset = null;

            var wireEnd = instance.View.Symbol.PortImplementations.FindByName("WIRE_END");
            var bundle = instance.View.Symbol.PortImplementations.FindByName("BUNDLE");
            if (wireEnd == null || bundle == null)
            {
                start = new Pt(0, 0);
                end = new Pt(0, 0);
                return false;
            }

            start = new Pt(wireEnd.ConnectLocation.X, wireEnd.ConnectLocation.Y);
            end = new Pt(bundle.ConnectLocation.X, bundle.ConnectLocation.Y);
            offset = start;

            var directionX1 = false;
            var directionX2 = false;
            var directionY1 = false;
            var directionY2 = false;

            // check that figure located on right, left, up or down
            foreach (SCHFigure figure in instance.View.Symbol.Figures)
            {
                // Only figures wholly inside the symbol page count, or all figures when the page
                // size is missing. A flag turns true as soon as any figure reaches past the
                // WIRE_END point on that side, so one wide figure can set both X flags.
                var points = figure.Geometries.Rect();
                if (instance.View.Symbol.PageSize == null || instance.View.Symbol.PageSize.IsFullyInclude(points))
                {
                    directionX1 = directionX1 || points.Right > offset.X;
                    directionX2 = directionX2 || points.Left < offset.X;
                    directionY1 = directionY1 || points.Top > offset.Y;
                    directionY2 = directionY2 || points.Bottom < offset.Y;
                }
            }

            // 0 deg if figure to the right and above, 90 if above - to the left, 180 if left - down, 270 if down - to the right
            if (directionX1 && directionY1)
            {
                initialRotation = TRotationBy90.e0Degrees;
            }

            // These checks are not exclusive, and a later match overwrites an earlier one, so with
            // all four flags set the result is 270 degrees.
            if (directionY1 && directionX2)
            {
                initialRotation = TRotationBy90.e90Degrees;
            }

            if (directionX2 && directionY2)
            {
                initialRotation = TRotationBy90.e180Degrees;
            }

            if (directionY2 && directionX1)
            {
                initialRotation = TRotationBy90.e270Degrees;
            }

            return true;
        }

        /// <summary>
        /// Sets the display of port.
        /// </summary>
        /// <param name="schPort">
        /// The <see cref="ISch_Port"/>.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        private bool SetDisplayOfPort(ISch_Port schPort, SCHInstance instance)
        {
            // The port text is the instance designator, widened to "NAME[start..end]" when the net
            // found at the parent port's connection point is a bus.
            var designator = this.GetDesignatorOfInstance(instance);
            var net = instance.ParentPort.ParentPage.Nets.FindNetByPoint(instance.ParentPort.ConnectLocation);
            if (net != null && net.IsBus())
            {
                designator = NormalizeBusName(designator, net.Array.Value);
            }

            schPort.SetState_OwnerPartId(OwnerId);
            schPort.SetState_Text(designator);
            schPort.SetState_BorderWidth(TSize.eSmall);
            schPort.SetState_xSizeySize();

            var displaySample = instance.View.Symbol.Figures.FirstOrDefault();
            if (displaySample.FigureGroup.Color.HasValue)
            {
                schPort.SetState_Color(displaySample.FigureGroup.Color.Value);
            }

            TRotationBy90 rotation;
            Pt offset;
            // Placement needs an offset from GetOffsetFromOrigin; without one, false is returned
            // and CreateKnownObject logs a warning.
            var offsetFound = this.GetOffsetFromOrigin(instance, out rotation, out offset);
            if (!offsetFound)
            {
                return false;
            }

            var transform = instance.Transform;

            Point loc = new Point();
            loc.X = this.AltiumCoord(transform.Origin.X + offset.X);
            loc.Y = this.AltiumCoord(transform.Origin.Y + offset.Y);

            // Text uses a fixed size 7 Courier New font, centred. The port width comes from
            // CalcStringWidth of the designator, so longer names give wider ports.
            int font = GlobalVars.SCHServer.GetState_FontManager().GetFontID(7, 0, false, false, false, false, "Courier New");
            schPort.SetState_FontId(font);
            schPort.SetState_Alignment(THorizontalAlign.eHorizontalCentreAlign);

            var portLength = this.CalcStringWidth(designator);
            schPort.SetState_Width(portLength);

            // The direction from GetOffsetFromOrigin is combined with the instance rotation.
            // Mirrored orientations then swap one opposite pair: MX and MXR90 swap 0 and 180,
            // while MY and MYR90 swap 90 and 270, leaving the other pair unchanged. All cases
            // finish in UNKNOWN.
            switch (transform.Orientation)
            {
                case SchOrientation.R0:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e0Degrees);
                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.R90:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e90Degrees);
                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.R180:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e180Degrees);
                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.R270:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e270Degrees);
                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.MX:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e180Degrees);
                    if (rotation == TRotationBy90.e0Degrees)
                    {
                        rotation = TRotationBy90.e180Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    if (rotation == TRotationBy90.e180Degrees)
                    {
                        rotation = TRotationBy90.e0Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.MY:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e180Degrees);
                    if (rotation == TRotationBy90.e90Degrees)
                    {
                        rotation = TRotationBy90.e270Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }
                    
                    if (rotation == TRotationBy90.e270Degrees)
                    {
                        rotation = TRotationBy90.e90Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.MXR90:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e90Degrees);
                    if (rotation == TRotationBy90.e0Degrees)
                    {
                        rotation = TRotationBy90.e180Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    if (rotation == TRotationBy90.e180Degrees)
                    {
                        rotation = TRotationBy90.e0Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.MYR90:
                    rotation = ImporterUtils.CombineRotations(rotation, TRotationBy90.e90Degrees);
                    if (rotation == TRotationBy90.e90Degrees)
                    {
                        rotation = TRotationBy90.e270Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    if (rotation == TRotationBy90.e270Degrees)
                    {
                        rotation = TRotationBy90.e90Degrees;
                        goto case SchOrientation.UNKNOWN;
                    }

                    goto case SchOrientation.UNKNOWN;
                case SchOrientation.UNKNOWN:
                    // The port is rotated about its location, and its arrow style is set from the
                    // final rotation. For 180 and 270 the location is moved back by the port width
                    // along X or Y; for example, a 180-degree port of width 1400000 at X 5000000
                    // ends up at X 3600000.
                    schPort.RotateBy90(loc, rotation);
                    switch (rotation)
                    {
                        case TRotationBy90.e0Degrees:
                            schPort.SetState_Style(TPortArrowStyle.ePortLeft);
                            break;
                        case TRotationBy90.e90Degrees:
                            schPort.SetState_Style(TPortArrowStyle.ePortBottom);
                            break;
                        case TRotationBy90.e180Degrees:
                            schPort.SetState_Style(TPortArrowStyle.ePortRight);
                            loc.X = loc.X - portLength;
                            break;
                        case TRotationBy90.e270Degrees:
                            schPort.SetState_Style(TPortArrowStyle.ePortTop);
                            loc.Y = loc.Y - portLength;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    schPort.SetState_Location(loc);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Normalize bus name according to ALWO requirements.
        /// </summary>
        /// <param name="busName">
        /// The bus name.
        /// </param>
        /// <param name="wiresCountInBus">
        /// The count of wires in bus.
        /// </param>
        /// <returns>
        /// Normalized name.
        /// </returns>
        private string NormalizeBusName(string busName, int wiresCountInBus)
        {
            // Null or empty names are returned unchanged.
            if (string.IsNullOrEmpty(busName))
            {
                return busName;
            }
            
            string name = null;
            int start = 0, end = 0;
            // Three forms are handled. A comma list with exactly one element per wire keeps the
            // part of its first element before any ":", so "A,B,C" with 3 wires gives "A[0..2]".
            // Otherwise a "NAME(start:end)" form is read by regex, so "DATA(0:7)" gives
            // "DATA[0..7]". A plain name gets the full width, so "BUS" with 4 wires gives
            // "BUS[0..3]".
            var grp = busName.Split(',');
            if (wiresCountInBus > 0 && grp.Length == wiresCountInBus)
            {
                var first = grp.ElementAtOrDefault(0);
                if (!string.IsNullOrEmpty(first))
                {
                    name = first.Split(':').FirstOrDefault();
                    start = 0;
                    end = wiresCountInBus - 1;
                }
            }
            else
            {
                // The regex is not anchored and its groups are greedy, so any text after the
                // closing parenthesis is dropped. Bounds that fail to parse become 0, so "D(x:3)"
                // gives "D[0..3]".
                Regex regex = new Regex("(.*)" + @"\(" + "(.*):(.*)" + @"\)");
                if (regex.IsMatch(busName))
                {
                    var matchCoord = regex.Match(busName);
                    name = matchCoord.Groups[1].Value;
                    int.TryParse(matchCoord.Groups[2].Value, out start);
                    int.TryParse(matchCoord.Groups[3].Value, out end);
                }
                else
                {
                    name = busName;
                    start = 0;
                    end = wiresCountInBus - 1;
                }
            }

            
            return string.Format("{0}[{1}..{2}]", name, start, end);
        }

        /// <summary>
        /// Normalize name according to ALWO requirements.
        /// </summary>
        /// <param name="netName">
        /// The bus name.
        /// </param>
        /// <returns>
        /// Normalized name.
        /// </returns>
        private string NormalizeNetName(string netName)
        {
            // Null or empty names pass through. A name with a parenthesised suffix loses the
            // parentheses, so "CLK(2)" gives "CLK2", and a non-numeric suffix parses as 0, so
            // "A(x)" gives "A0". Names without parentheses are returned unchanged.
            if (string.IsNullOrEmpty(netName))
            {
                return netName;
            }

            string name = null;
            int number = 0;

            Regex regex = new Regex("(.*)" + @"\(" + "(.*)" + @"\)");
            if (regex.IsMatch(netName))
            {
                var matchCoord = regex.Match(netName);
                name = matchCoord.Groups[1].Value;
                int.TryParse(matchCoord.Groups[2].Value, out number);
                return string.Format("{0}{1}", name, number);
            }

            return netName;
        }

        /// <summary>
        /// The get designator of instance.
        /// </summary>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <returns>
        /// The designator.
        /// </returns>
        private string GetDesignatorOfInstance(SCHInstance instance)
        {
            // An explicit designator wins. Otherwise Rename is the starting value, replaced by the
            // "DEVICE" property and then by the "COMP" property when present, so COMP has the last
            // word. The result always goes through NegateString.
            var designator = instance.Designator;
            if (string.IsNullOrEmpty(designator))
            {
                designator = instance.Rename;
                var devProp = instance.Properties.FindByName("DEVICE");
                if (devProp != null)
                {
                    designator = devProp.Value;
                }

                var compProp = instance.Properties.FindByName("COMP");
                if (compProp != null)
                {
                    designator = compProp.Value;
                }
            }

            return this.NegateString(designator);
        }

        /// <summary>
        /// The CalcStringWidth.
        /// </summary>
        /// <param name="name">
        /// The string name
        /// </param>
        /// <param name="extraChars">
        /// The extraChars.
        /// </param>
        /// <param name="defaultHeight">
        /// The default Height.
        /// </param>
        /// <returns>
        /// Size of string.
        /// </returns>
        public int CalcStringWidth(string name, int extraChars = 2, int defaultHeight = 7)
        {
            // Estimates text width in Altium coordinates. Backslashes, which NegateString inserts,
            // are not counted. The character count plus extraChars is scaled by a factor derived
            // from defaultHeight, rounded, increased by one and multiplied by 200000, so the
            // result is always a whole multiple of 200000.
            return ((int)Math.Round((name.Replace("\\", "").Length + extraChars) * Math.Round(defaultHeight / 0.00001488002976005952) * 200000D / 200000D / 200000D) + 1) * 200000;
        }

        /// <summary>
        /// Sets the display of known object.
        /// </summary>
        /// <param name="schGraphicalObject">
        /// The graphical object.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <returns>
        /// True - if calculation is correct; false - in another case.
        /// </returns>
        private bool SetDisplayOfKnownObject(ISch_GraphicalObject schGraphicalObject, SCHInstance instance)
        {
            // Shared by power objects and probes: text and part id are set first, then the colour
            // from the first symbol figure, then placement.
            var designator = this.GetDesignatorOfInstance(instance);
            schGraphicalObject.SetState_OwnerPartId(OwnerId);
            schGraphicalObject.SetState_Text(this.NegateString(designator));

            var displaySample = instance.View.Symbol.Figures.FirstOrDefault();
            if (displaySample.FigureGroup.Color.HasValue)
            {
                schGraphicalObject.SetState_Color(displaySample.FigureGroup.Color.Value);
            }

            TRotationBy90 rotation;
            Pt offset;
            var offsetFound = this.GetOffsetFromOrigin(instance, out rotation, out offset);
            if (offsetFound)
            {
                // The object is moved to the instance origin and turned by the instance
                // orientation combined with the direction rotation, then shifted by the connection
                // offset. The shift comes after the rotation, so the offset itself is not rotated.
                this.SetDisplayOfGraphicalObject(schGraphicalObject, instance.Transform, rotation);
                schGraphicalObject.MoveByXY(this.AltiumCoord(offset.X), this.AltiumCoord(offset.Y));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets instances offset.
        /// </summary>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <param name="initialRotation">
        /// The initial rotation.
        /// </param>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <returns>
        /// True - if found; false - in another case.
        /// </returns>
        private bool GetOffsetFromOrigin(SCHInstance instance, out TRotationBy90 initialRotation, out Pt offset)
        {
            // The reference point is the first port implementation's connect location in symbol
            // coordinates. Without ports, it is the nearest net join point to the parent port's
            // connection, or that connection itself, minus the instance origin.
            initialRotation = TRotationBy90.e0Degrees;
            Pt initialOffset = null;

            var portImpl = instance.View.Symbol.PortImplementations.FirstOrDefault();
            if (portImpl != null)
            {
                initialOffset = portImpl.ConnectLocation;
            }
            else if (instance.ParentPort != null)
            {
                var page = instance.ParentPort.ParentPage;
                PathGeometry pathGeometry;
                Pt conLoc = instance.ParentPort.ConnectLocation;
                var nearest = page.Nets.FindNearestJoinPoint(conLoc, out pathGeometry);
                double initialX;
                double initialY;
                if (nearest != null)
                {
                    initialX = nearest.X - instance.Transform.Origin.X;
                    initialY = nearest.Y - instance.Transform.Origin.Y;
                }
                else
                {
                    initialX = conLoc.X - instance.Transform.Origin.X;
                    initialY = conLoc.Y - instance.Transform.Origin.Y;
                }

                initialOffset = new Pt(initialX, initialY);
            }

            if (initialOffset == null)
            {
                offset = new Pt(0, 0);
                return false;
            }

            bool directionX1 = false;
            bool directionX2 = false;
            bool directionY1 = false;
            bool directionY2 = false;

            // The bounding box joins all figures that lie wholly inside the symbol page, or all
            // figures when there is no page size. With no such figure, false is returned.
            CRLib.CoordRect bound = null;
            // check that figure located on right, left, up or down
            foreach (SCHFigure figure in instance.View.Symbol.Figures)
            {
                if(instance.View.Symbol.PageSize == null || instance.View.Symbol.PageSize.IsFullyInclude(figure.Geometries.Rect()))
                {
                    if (bound == null)
                    {
                        bound = figure.Geometries.Rect();
                    }
                    else
                    {
                        bound.Extend(figure.Geometries.Rect());
                    }
                }
            }

            if (bound == null)
            {
                offset = new Pt(0, 0);
                return false;
            }

            // The symbol centre is the middle of that box; comparing it with the reference point
            // shows in which direction the symbol extends from its connection.
            var symbLocX = (bound.Left + bound.Right) / 2D;
            var symbLocY = (bound.Top + bound.Bottom) / 2D;

            // When the symbol centre sits exactly on the connection offset, no direction can be
            // read, so for a port symbol the centre is shifted by the gap between the instance
            // origin and the midpoint of the nearest net segment; any other symbol, such as a power
            // symbol centred on its pin, keeps rotation 0 at its origin, and so does a port symbol
            // on a page without nets.
            var isInvalidInstanceLocation = symbLocX == initialOffset.X && symbLocY == initialOffset.Y;

            if (isInvalidInstanceLocation && instance.ParentPort != null)
            {
                var page = instance.ParentPort.ParentPage;
                Pt conLoc = instance.ParentPort.ConnectLocation;
                PathGeometry pathGeometry;
                page.Nets.FindNearestJoinPoint(conLoc, out pathGeometry);
                if (pathGeometry != null)
                {
                    symbLocX += instance.Transform.Origin.X - ((pathGeometry.StartPoint().X + pathGeometry.FinishPoint().X) / 2);
                    symbLocY += instance.Transform.Origin.Y - ((pathGeometry.StartPoint().Y + pathGeometry.FinishPoint().Y) / 2);
                }
            }

            // Later checks override earlier ones. A centre to the right gives 0, above 90, left
            // 180 and below 270, so up-right gives 90, up-left gives 180 and any centre below
            // gives 270. For example, with reference (0,0) and box (-1000,2000)-(1000,6000), the
            // centre is (0,4000), giving 90. A centre equal to the reference gives 0.
            directionX1 = symbLocX > initialOffset.X;
            directionX2 = symbLocX < initialOffset.X;
            directionY1 = symbLocY > initialOffset.Y;
            directionY2 = symbLocY < initialOffset.Y;

            if (directionX1 && !directionX2)
            {
                initialRotation = TRotationBy90.e0Degrees;
            }

            if (directionY1 && !directionY2)
            {
                initialRotation = TRotationBy90.e90Degrees;
            }

            if (directionX2 && !directionX1)
            {
                initialRotation = TRotationBy90.e180Degrees;
            }

            if (directionY2 && !directionY1)
            {
                initialRotation = TRotationBy90.e270Degrees;
            }

            // The offset is returned as a new Pt, separate from the port's connect location
            // object.
            offset = new Pt(initialOffset.X, initialOffset.Y);
            return true;
        }

        /// <summary>
        ///     Rotates the vector relative to point.
        /// </summary>
        /// <param name="point">
        ///     The point.
        /// </param>
        /// <param name="center">
        ///     The precess vector begin.
        /// </param>
        /// <param name="angleInDegrees">
        ///     The angle In Degrees.
        /// </param>
        public void RotatePointAboutPoint(Pt point, Pt center, double angleInDegrees)
        {
            // Rotates in place: the given Pt's coordinates are overwritten with the result, so
            // pass a copy to keep the original.
            double x = point.X;
            double y = point.Y;
            GeometryUtils.RotatePoint(center.X, center.Y, angleInDegrees, ref x, ref y);
            point.X = x;
            point.Y = y;
        }

        /// <summary>
        /// Sets document size.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="pageSize">
        /// The page size.
        /// </param>
        private void SetDocumentSize(ISch_Document document, PageSize pageSize)
        {
            // Units are metric millimetres on a custom sheet, with reference zones, border and
            // title block switched off.
            document.Setstate_Default(TUnitSystem.eMetric);
            document.SetState_Unit(TUnit.eMM);
            document.SetState_UseCustomSheet(true);

            // CustomX always gets the longer side. A 297 x 420 page is portrait and a 420 x 297
            // page is landscape, but both get CustomX 420 and CustomY 297 before conversion. Equal
            // sides count as landscape.
            if (pageSize.GetHeight() > pageSize.GetWidth())
            {
                document.SetState_WorkspaceOrientation(TSheetOrientation.ePortrait);
                document.SetState_CustomX(AltiumCoord(pageSize.GetHeight()));
                document.SetState_CustomY(AltiumCoord(pageSize.GetWidth()));
            }
            else
            {
                document.SetState_WorkspaceOrientation(TSheetOrientation.eLandscape);
                document.SetState_CustomX(AltiumCoord(pageSize.GetWidth()));
                document.SetState_CustomY(AltiumCoord(pageSize.GetHeight()));
            }

            document.SetState_ReferenceZonesOn(false);
            document.SetState_BorderOn(false);
            document.SetState_TitleBlockOn(false);

            document.SetState_xSizeySize();
            document.UpdateDocumentProperties();
            document.GraphicallyInvalidate();
        }

        /// <summary>
        ///     Convenient function to create a Sch Object from its ID.
        /// </summary>
        /// <param name="objectId">
        ///     The object identifier.
        /// </param>
        /// <returns>
        ///     Sch Object From its ID.
        /// </returns>
        protected ISch_BasicContainer CreateSCHObject(TObjectId objectId)
        {
            // Every object is created through the schematic server's factory with the default
            // creation mode, and callers cast the result to the interface they need.
            return ISch_ServerInterfaceHelper.SchObjectFactory(GlobalVars.SCHServer, objectId, TObjectCreationMode.eCreate_Default);
        }

        /// <summary>
        ///     Converts the coordinate inherent to the Zuken unit system to the Altium coordinates
        /// </summary>
        /// <param name="coord">
        ///     The real coordinate
        /// </param>
        /// <returns>
        ///     The coordinate in Altium System
        /// </returns>
        private int AltiumCoord(double coord)
        {
            // Zuken coordinates are divided by 1000 and taken as millimetres, so 25400 becomes
            // 25.4 mm before MMsToCoord converts it to Altium internal units.
            return EDP.Utils.MMsToCoord(coord / 1000.0);
        }
        
        /// <summary>
        /// Generates temporary libary from scheme.
        /// </summary>
        /// <returns>
        /// True - if library is generated; false - in another case.
        /// </returns>
        private bool GenerateLibraryFromScheme()
        {
            var libFileName = Path.ChangeExtension(this.Project.ProjectFileName, ".SchLib");

            var currentView = IClientHelper.GetCurrentView(GlobalVars.Client);
            if (currentView == null)
            {
                return false;
            }

            var dictionary = new Dictionary<string, string>();
            dictionary["FileName"] = libFileName;
            dictionary["RunHidden"] = "True";
            dictionary["RunQuiet"] = "True";
            dictionary["AddLibraryToProject"] = "True";
            
            string parameters = string.Join("|", dictionary.Select(x => x.Key + "=" + x.Value).ToArray());

            DXP.Utils.MessageRouterSendCommandToModule("SCH:CreateLibraryFromProject", parameters, currentView);

            var sourceDoc = ISch_ServerInterfaceHelper.GetSchDocumentByPath(GlobalVars.SCHServer, libFileName);
            if (sourceDoc == null)
            {
                return false;
            }

            var type = ISch_BasicContainerHelper.GetState_ObjectId(sourceDoc);
            if (type != TObjectId.eSchLib)
            {
                return false;
            }

            var libDoc = IClientHelper.OpenDocument(GlobalVars.Client, "SCHLIB", libFileName);

            if (libDoc == null)
            {
                return false;
            }

            libDoc.SetFileName(libFileName);
            libDoc.DoFileSave("SCHLIB");

            return true;
        }

        /// <summary>
        /// Stores the collected library components to a SCHLIB document.
        /// </summary>
        private void ImportLibrary()
        {
            // Switched before the library file name and document are created, so DocKind reports a
            // library while they are.
            this.docKind = "SCHLIB";
            LibraryFileName = GetDestFileName();
            ILogSection pageLS = this.Document.AddLogSection(string.Format("Import Document - {0}", LibraryFileName));

            try
            {
                var libDocument = this.CreateDocument();
                
                this.SaveDocument(libDocument);
                
                if (this.Project.WSMProject != null)
                {
                    this.Project.WSMProject.DM_AddSourceDocument(libDocument.GetFileName());
                }

                libDocument.Focus();

                // The library interface is looked up by the destination path right after the first
                // save.
                this.Library = (ISch_Lib)ISch_ServerInterfaceHelper.GetSchDocumentByPath(GlobalVars.SCHServer, LibraryFileName);

                this.Library.LockViewUpdate();

                try
                {
                    // Any current component in the new library is removed first. Each collected
                    // component is then added in the dictionary's enumeration order.
                    var defComponent = this.Library.GetState_Current_SchComponent();
                    if (defComponent != null)
                    {
                        this.Library.RemoveSchComponent(defComponent);
                    }

                    foreach (var item in libraryComponents.Values)
                    {
                        this.Library.AddSchComponent(item);
                    }
                }
                finally
                {
                    this.Library.UnLockViewUpdate();
                }

                // Shown and focused before the final save, then closed. An ImporterException
                // anywhere in this block is logged in the library's log section.
                GlobalVars.Client.ShowDocument(libDocument);
                libDocument.Focus();
                this.SaveDocument(libDocument);
                GlobalVars.Client.CloseDocument(libDocument);
            }
            catch (ImporterException exception)
            {
                var msg = string.Format("Document importing critical error\n File : {0}\n {1}", this.Document.SrcFileName, exception.Message);
                (pageLS as IZukenLogSection).AddError(msg);
            }
        }

        /// <summary>
        /// Adds a copy of the component to the library components, once per component reference.
        /// </summary>
        /// <param name="schComponent">
        /// The SCH Component.
        /// </param>
        /// <param name="componentReference">The component Reference.</param>
        private void AddComponentToLibrary(ISch_Component schComponent, string componentReference)
        {
            // Entries are keyed by the design item name: the first component with a name provides
            // the library entry, and later ones are ignored. On the replica, every pin is set to
            // show its designator.
            if (!libraryComponents.ContainsKey(componentReference))
            {
                var comp = (ISch_Component)schComponent.Replicate();
                var iterator = comp.SchIterator_Create();
                try
                {
                    // pinIterator and iterator are the same object, so the pin filter applies to
                    // the loop below and the cast to ISch_Pin sees only pins.
                    var pinIterator = iterator;
                    TObjectSet set = new TObjectSet();
                    set.Add(TObjectId.ePin);
                    ISch_IteratorHelper.AddFilter_ObjectSet(pinIterator, set);
                    var currObj = iterator.FirstSchObject();
                    while (currObj != null)
                    {
                        var item = currObj as ISch_Pin;
                        item.SetState_ShowDesignator(true);
                        currObj = iterator.NextSchObject();
                    }
                }
                finally
                {
                    comp.SchIterator_Destroy(ref iterator);
                }

                libraryComponents.Add(componentReference, comp);
            }
        }

        /// <summary>
        /// Updates designator and comment.
        /// </summary>
        /// <param name="schComp">
        /// The SCH component.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        private void UpdateDesignatorAndComment(ISch_Component schComp, SCHInstance instance)
        {
            // With no designator, the Rename text is stored but hidden. With one, it is shown
            // unless its display says it is invisible; an existing display also switches off
            // autopositioning and places the label where the display says.
            var designator = schComp.GetState_SchDesignator();
            if (string.IsNullOrEmpty(instance.Designator))
            {
                designator.SetState_Text(instance.Rename);
                designator.SetState_IsHidden(true);
            }
            else
            {
                designator.SetState_Text(instance.Designator);
                designator.SetState_IsHidden(false);
                var displayDes = instance.DesignatorDisplay;
                if (displayDes != null)
                {
                    if (displayDes.FigureGroup.Visible.HasValue)
                    {
                        designator.SetState_IsHidden(!displayDes.FigureGroup.Visible.Value);
                    }

                    designator.SetState_Autoposition(false);
                    this.SetDisplayOfLabel(designator, instance.DesignatorDisplay);
                }
            }

            var comment = schComp.GetState_SchComment();
            // The comment carries the instance name and tag, so name "U1" and tag 42 give "U1
            // (line: 42)". It is always hidden.
            comment.SetState_Text(string.Format("{0} (line: {1})", instance.Name, instance.Tag));
            comment.SetState_IsHidden(true);
        }

        /// <summary>
        /// Imports symbol of instance.
        /// </summary>
        /// <param name="comp">
        /// The SCH Component.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <param name="ownerId">
        /// The Owner ID.
        /// </param>
        private void ImportSymbolAndPorts(ISch_Component comp, SCHInstance instance, int ownerId)
        {
            var symbol = instance.View.Symbol;
            // rotBack turns a display origin about (0,0) by SubtractRotation of 0 degrees and the
            // instance rotation, with mirror flags ignored. Callers subtract the instance origin
            // first, so the text is expressed in the symbol's own frame, where the pins are built.
            Action<SCHInstance, StringDisplay> rotBack = new Action<SCHInstance, StringDisplay>((c, s) =>
            {
                double x = s.Origin.X;
                double y = s.Origin.Y;
                GeometryUtils.RotatePoint(0, 0, ImporterUtils.Rotation2Angle(ImporterUtils.SubtractRotation(TRotationBy90.e0Degrees, SchOrientation2Rotation(c.Transform.Orientation))), ref x, ref y);
                s.Origin.X = x;
                s.Origin.Y = y;
            });

            // A view without a symbol gets no primitives, so the component part stays empty.
            if (symbol != null)
            {
                // Figures come first, then one pin per port implementation, then the symbol's
                // comment graphics, all under ownerId, which is the part number for multi-part
                // components.
                foreach (var figure in symbol.Figures)
                {
                    this.ImportFigure(comp, figure, ownerId);
                }

                foreach (var portImpl in symbol.PortImplementations)
                {
                    SCHPortInstance portInstance = instance.PortInstances.FindByName(portImpl.Name);
                    string pinDesignator = null;
                    string pinName = null;
                    StringDisplay designatorDisplay = null;
                    StringDisplay nameDisplay = null;

                    // Text sources in priority order are the port instance designator, then
                    // "pinLabel", then "PIN_TEXT". The first non-empty one becomes the pin
                    // designator, keeping its display as drawn, and the next becomes the pin name,
                    // with its display moved into symbol coordinates. A PIN_TEXT left over after
                    // both are taken is added as a free label, shifted but not turned back.
                    if (portInstance != null)
                    {
                        pinDesignator = portInstance.Designator;
                        designatorDisplay = portInstance.DesignatorDisplay;
                        var label = portInstance.Properties.FindByName("pinLabel");
                        if (label != null)
                        {
                            if (string.IsNullOrEmpty(pinDesignator))
                            {
                                pinDesignator = label.Value;
                                designatorDisplay = label.StringDisplay;
                            }
                            else if (label.StringDisplay != null && label.Value != null)
                            {
                                pinName = label.Value;
                                nameDisplay = label.StringDisplay.DeepCopy();
                                nameDisplay.Origin.MoveBy(-instance.Transform.Origin.X, -instance.Transform.Origin.Y);
                                rotBack(instance, nameDisplay);
                            }
                        }

                        var pinText = portInstance.Properties.FindByName("PIN_TEXT");
                        if (pinText != null)
                        {
                            if (string.IsNullOrEmpty(pinDesignator))
                            {
                                pinDesignator = pinText.Value;
                                designatorDisplay = pinText.StringDisplay;
                            }
                            else if (string.IsNullOrEmpty(pinName) && pinText.StringDisplay != null)
                            {
                                pinName = pinText.Value;
                                nameDisplay = pinText.StringDisplay.DeepCopy();
                                nameDisplay.Origin.MoveBy(-instance.Transform.Origin.X, -instance.Transform.Origin.Y);
                                rotBack(instance, nameDisplay);
                            }
                            else if (pinText.StringDisplay != null && pinText.Value != null)
                            {
                                StringDisplay clone = pinText.StringDisplay.DeepCopy();
                                clone.Origin.MoveBy(-instance.Transform.Origin.X, -instance.Transform.Origin.Y);
                                this.ImportText(comp, pinText.Value, clone, ownerId);
                            }
                        }
                    }

                    // A port implementation without a matching port instance still gets a pin,
                    // named after the port implementation, with designator and name hidden.
                    this.ImportPin(comp, portImpl, ownerId, pinDesignator, designatorDisplay, pinName, nameDisplay);
                }

                this.ImportCommentGraphics(comp, symbol.CommentGraphics, ownerId);
            }
        }
        
        /// <summary>
        /// Imports comment graphics.
        /// </summary>
        /// <param name="container">
        /// The SCH container.
        /// </param>
        /// <param name="commentGraphics">
        /// The comment graphics list.
        /// </param>
        /// <param name="ownerId">
        /// The owner Id.
        /// </param>
        private void ImportCommentGraphics(ISch_BasicContainer container, SCHCommentGraphicsList commentGraphics, int ownerId)
        {
            // A null list adds nothing. For each comment, annotation texts, figures and properties
            // are added to the same container; properties become parameters, which always belong
            // to part 1.
            if (commentGraphics == null)
            {
                return;
            }

            foreach (var comment in commentGraphics)
            {
                foreach (var annotate in comment.Annotates)
                {
                    this.ImportText(container, annotate.Value, annotate.StringDisplay, ownerId);
                }

                foreach (var figure in comment.Figures)
                {
                    this.ImportFigure(container, figure, ownerId);
                }

                foreach (var property in comment.Properties.Values)
                {
                    this.ImportProperty(container, property);
                }
            }
        }

        /// <summary>
        /// Calculates font size.
        /// </summary>
        /// <param name="value">
        /// The Text Height.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private int CalcFontSize(int? value)
        {
            // Converts a Zuken text height to a font size: divided by 0.3527777778, then by 1000,
            // and rounded. A height of 2500 gives 7.09, so 7. TextHeight must hold a value.
            return (int)Math.Round(value.Value / 0.3527777778 / 1000);
        }
        
        /// <summary>
        ///     Imports a <see cref="StringDisplay" /> object.
        /// </summary>
        /// <param name="container">
        ///     The container.
        /// </param>
        /// <param name="text">
        ///     The text.
        /// </param>
        /// <param name="display">
        ///     The display.
        /// </param>
        /// <param name="ownerId">
        ///     The OwnerID.
        /// </param>
        /// <param name="rotation">
        ///     The rotation.
        /// </param>
        private void ImportText(ISch_BasicContainer container, string text, StringDisplay display, int ownerId, TRotationBy90 rotation = TRotationBy90.e0Degrees)
        {
            Condition.Check(container != null, "Container is undefined.");
            Condition.Check(text != null, "Text is undefined.");
            Condition.Check(display != null, "Display is undefined.");

            // The display is deep-copied before its origin and orientation are changed, so the
            // caller's display is left as it was. Invisible text is dropped, while an unset
            // Visible counts as shown.
            display = display.DeepCopy();
            if (display.FigureGroup.Visible.HasValue && !display.FigureGroup.Visible.Value)
            {
                return;
            }

            var label = (ISch_Label)CreateSCHObject(TObjectId.eLabel);
            label.SetState_Text(text);
            label.SetState_OwnerPartId(ownerId);

            // With a rotation, the origin is first turned about the component's location; with the
            // default 0 degrees it stays put.
            var compLocation = container is ISch_Component ? ((ISch_Component)container).GetState_Location() : new Point();

            var x = display.Origin.X;
            var y = display.Origin.Y;
            GeometryUtils.RotatePoint(compLocation.X, compLocation.Y, ImporterUtils.Rotation2Angle(rotation), ref x, ref y);
            display.Origin.X = x;
            display.Origin.Y = y;

            // The display's own orientation minus the requested rotation is kept as r90, and the
            // display is reset to R0 so SetDisplayOfLabel places the text unrotated. Inside a
            // component, the label is then turned by r90 about the component location; labels in
            // other containers stay at R0.
            var r90 = ImporterUtils.SubtractRotation(SchOrientation2Rotation(display.Orientation), rotation);
            display.Orientation = SchOrientation.R0;
            this.SetDisplayOfLabel(label, display);

            if (container is ISch_Component)
            {
                var location = ((ISch_Component)container).GetState_Location();
                label.RotateBy90(location, r90);
            }

            container.AddSchObject(label);
        }

        /// <summary>
        ///     Imports pin defined by the port implementation.
        /// </summary>
        /// <param name="comp">
        ///     Component for port.
        /// </param>
        /// <param name="portImpl">
        ///     Instance of port implementation.
        /// </param>
        /// <param name="ownerId">
        ///     The Owner ID.
        /// </param>
        /// <param name="designator">
        ///     The value of the Designator parameter.
        /// </param>
        /// <param name="designatorDisplay">
        ///     The string display of Designator.
        /// </param>
        /// <param name="name">
        ///     The value of the Name parameter.
        /// </param>
        /// <param name="nameDisplay">
        ///     The string display of Name.
        /// </param>
        private void ImportPin(ISch_Component comp, SCHPortImplementation portImpl, int ownerId, string designator = null, StringDisplay designatorDisplay = null, string name = null, StringDisplay nameDisplay = null)
        {
            // Pins are created with length 0; the drawn body comes from the symbol's figures,
            // imported separately.
            var pinLength = 0;
            // strLen gives the share of the text width to subtract from the text distance: half
            // for centred text, the full width for right-justified text and UNKNOWN, and nothing
            // for left-justified text.
            Func<string, int, SchTextJustify, int> strLen = new Func<string, int, SchTextJustify, int>((str, height, justify) =>
            {
                var width = CalcStringWidth(str, 0, height);
                switch (justify)
                {
                    case SchTextJustify.LOWERCENTER:
                    case SchTextJustify.CENTERCENTER:
                    case SchTextJustify.UPPERCENTER:
                        width = width / 2;
                        break;
                    case SchTextJustify.LOWERRIGHT:
                    case SchTextJustify.CENTERRIGHT:
                    case SchTextJustify.UPPERRIGHT:
                        break;
                    case SchTextJustify.LOWERLEFT:
                    case SchTextJustify.CENTERLEFT:
                    case SchTextJustify.UPPERLEFT:
                        width = 0;
                        break;
                    case SchTextJustify.UNKNOWN:
                        break;
                }

                return width;
            });

            var schPin = (ISch_Pin)CreateSCHObject(TObjectId.ePin);
            schPin.SetState_PinLength(pinLength);
            schPin.SetState_IsHidden(false);

            // The pin is placed at the port's connect location in symbol coordinates, and its
            // orientation comes from where the symbol figures lie relative to that point.
            Point location = new Point();
            location.X = this.AltiumCoord(portImpl.ConnectLocation.X);
            location.Y = this.AltiumCoord(portImpl.ConnectLocation.Y);
            schPin.SetState_Location(location);

            TRotationBy90 rotation = this.CalculatePinRotation(portImpl);
            schPin.SetState_Orientation(rotation);

            // Designator & Name
            if (string.IsNullOrEmpty(designator))
            {
                // Without a designator, the port implementation's name is used and hidden.
                schPin.SetState_Designator(this.NegateString(portImpl.Name));
                schPin.SetState_ShowDesignator(false);
            }
            else
            {
                schPin.SetState_Designator(this.NegateString(designator));

                if (designatorDisplay != null)
                {
                    // With a display, the designator gets a custom font and margin. The margin is
                    // the distance from the connection point to the text origin minus the
                    // justification share of the text width, taken as an absolute value. Visible
                    // must be set on that display.
                    schPin.SetState_ShowDesignator(designatorDisplay.FigureGroup.Visible.Value);
                    schPin.SetState_Name_PositionMode(1);
                    var distance = GeometryUtils.GetDistanceBetweenPoints(portImpl.ConnectLocation.X, portImpl.ConnectLocation.Y, designatorDisplay.Origin.X, designatorDisplay.Origin.Y);
                    var fontSize = CalcFontSize(designatorDisplay.FigureGroup.TextHeight);
                    var font = GlobalVars.SCHServer.GetState_FontManager().GetFontID(fontSize, 0, false, false, false, false, "Courier New");
                    schPin.SetState_Designator_FontMode(1);
                    schPin.SetState_Designator_CustomFontID(font);
                    schPin.SetState_Designator_CustomPosition_Margin(System.Math.Abs(AltiumCoord(distance) - strLen(designator, fontSize, designatorDisplay.Justify)));
                }
            }

            // The name follows the same rules as the designator; a missing name falls back to the
            // port implementation's name and is hidden.
            if (string.IsNullOrEmpty(name))
            {
                schPin.SetState_Name(this.NegateString(portImpl.Name));
                schPin.SetState_ShowName(false);
            }
            else
            {
                schPin.SetState_Name(this.NegateString(name));

                if (nameDisplay != null)
                {
                    schPin.SetState_ShowName(nameDisplay.FigureGroup.Visible.Value);
                    schPin.SetState_Name_PositionMode(1);
                    var distance = GeometryUtils.GetDistanceBetweenPoints(portImpl.ConnectLocation.X, portImpl.ConnectLocation.Y, nameDisplay.Origin.X, nameDisplay.Origin.Y);
                    var fontSize = CalcFontSize(nameDisplay.FigureGroup.TextHeight);
                    var font = GlobalVars.SCHServer.GetState_FontManager().GetFontID(fontSize, 0, false, false, false, false, "Courier New");
                    schPin.SetState_Name_FontMode(1);
                    schPin.SetState_Name_CustomFontID(font);
                    schPin.SetState_Name_CustomPosition_Margin(System.Math.Abs(AltiumCoord(distance) - strLen(name, fontSize, nameDisplay.Justify)));
                }
            }

            // Electric
            if (this.Options.ForcePassivePinTypes)
            {
                // The ForcePassivePinTypes option overrides port directions. Otherwise directions
                // map to electrical types: UNKNOWN leaves the default, and an out-of-range value
                // throws.
                schPin.SetState_Electrical(EDP.TPinElectrical.eElectricalPassive);
            }
            else if (portImpl.Port != null)
            {
                switch (portImpl.Port.Direction)
                {
                    case SchPortDirection.UNKNOWN:
                        break;
                    case SchPortDirection.INOUT:
                        schPin.SetState_Electrical(EDP.TPinElectrical.eElectricalIO);
                        break;
                    case SchPortDirection.INPUT:
                        schPin.SetState_Electrical(EDP.TPinElectrical.eElectricalInput);
                        break;
                    case SchPortDirection.OUTPUT:
                        schPin.SetState_Electrical(EDP.TPinElectrical.eElectricalOutput);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            schPin.SetState_OwnerPartId(ownerId);

            comp.AddSchObject(schPin);
        }

        /// <summary>
        ///     Calculates the orientation.
        /// </summary>
        /// <param name="portImpl">
        ///     The port implementation.
        /// </param>
        /// <returns>
        ///     The orientation.
        /// </returns>
        private TRotationBy90 CalculatePinRotation(SCHPortImplementation portImpl)
        {
            // Each direction flag starts true and stays true only while every figure's box lies
            // wholly on that side of the connection point: right (Left >= X), left (Right <= X),
            // above (Bottom >= Y) or below (Top <= Y).
            Condition.Check(portImpl != null, "Port not ussigned.");
            Condition.Check(portImpl.View != null, "Port view not ussigned.");
            Condition.Check(portImpl.View.Symbol != null, "Port symbol not ussigned.");

            TRotationBy90 rot = TRotationBy90.e0Degrees;

            Pt conLoc = portImpl.ConnectLocation;
            var directionX1 = true;
            var directionX2 = true;
            var directionY1 = true;
            var directionY2 = true;
            
            // check that symbol located on right, left, up or down
            foreach (var figure in portImpl.View.Symbol.Figures)
            {
                var points = figure.Geometries.Rect();
                directionX1 = directionX1 && points.Left >= conLoc.X;
                directionX2 = directionX2 && points.Right <= conLoc.X;
                directionY1 = directionY1 && points.Bottom >= conLoc.Y;
                directionY2 = directionY2 && points.Top <= conLoc.Y;
            }
            
            // A body to the right gives 180, above 270, left 0 and below 90, with later checks
            // overriding earlier ones. For example, a connection at (0,0) and a body box
            // (2000,-1000)-(6000,1000) set only the right flag, giving 180. With no figures all
            // flags stay true and the result is 0, as it is when figures sit on several sides.
            if (directionX1 && !directionX2)
            {
                rot = TRotationBy90.e180Degrees;
            }

            if (directionY1 && !directionY2)
            {
                rot = TRotationBy90.e270Degrees;
            }

            if (directionX2 && !directionX1)
            {
                rot = TRotationBy90.e0Degrees;
            }

            if (directionY2 && !directionY1)
            {
                rot = TRotationBy90.e90Degrees;
            }

            return rot;
        }

        /// <summary>
        ///     Imports figure.
        /// </summary>
        /// <param name="schContainer">
        ///     The scheme container.
        /// </param>
        /// <param name="figure">
        ///     Zuken figure.
        /// </param>
        /// <param name="ownerId">
        ///     The OwnerID.
        /// </param>
        private void ImportFigure(ISch_BasicContainer schContainer, SCHFigure figure, int ownerId)
        {
            // All primitives of the figure are collected first. When the figure colour is set, it
            // is applied as both line and fill colour, overriding the fixed colour that arcs and
            // lines get on creation. Each primitive takes the given part id.
            List<ISch_GraphicalObject> primitives = new List<ISch_GraphicalObject>();
            foreach (var geometry in figure.Geometries)
            {
                this.CreateGeometryPrimitives(geometry, primitives);
            }

            foreach (ISch_GraphicalObject primitive in primitives)
            {
                if (figure.FigureGroup.Color.HasValue)
                {
                    primitive.SetState_Color(figure.FigureGroup.Color.Value);
                    primitive.SetState_AreaColor(figure.FigureGroup.Color.Value);
                }

                primitive.SetState_OwnerPartId(ownerId);
                schContainer.AddSchObject(primitive);
            }
        }

        /// <summary>
        ///     Creates the geometry primitives.
        /// </summary>
        /// <param name="geometry">
        ///     Geometry of primitive.
        /// </param>
        /// <param name="primitives">
        ///     Primitive of the geometry to create.
        /// </param>
        private void CreateGeometryPrimitives(Geometry geometry, List<ISch_GraphicalObject> primitives)
        {
            // Geometry types are tried in the order path, polygon, arc, circle. Any other type
            // throws ImporterException, which ImportPage catches, ending the import of that page.
            PathGeometry path = geometry as PathGeometry;
            if (path != null)
            {
                this.CreatePathPrimitives(path, primitives);
                return;
            }

            Polygon polygon = geometry as Polygon;
            if (polygon != null)
            {
                this.CreatePolygonPrimitive(polygon, primitives);
                return;
            }

            Arc arc = geometry as Arc;
            if (arc != null)
            {
                this.CreateArcPrimitives(arc, primitives);
                return;
            }

            Circle circle = geometry as Circle;
            if (circle != null)
            {
                this.CreateCirclePrimitives(circle, primitives);
                return;
            }
            
            throw new ImporterException(string.Format("Cannot create primitives of unknown geometry '{0}'.", geometry));
        }

        /// <summary>
        /// Creates the circle primitives.
        /// </summary>
        /// <param name="circle">
        /// The circle.
        /// </param>
        /// <param name="primitives">
        /// The primitives.
        /// </param>
        private void CreateCirclePrimitives(Circle circle, List<ISch_GraphicalObject> primitives)
        {
            // Circles and arcs both go through ArcCalculator, producing one schematic arc each.
            var arc = new ArcCalculator(circle);
            var circleObj = this.CreateArcFromArcCalculator(arc);
            primitives.Add(circleObj);
        }
        
        /// <summary>
        /// Creates the arc primitives.
        /// </summary>
        /// <param name="arc">
        /// The arc.
        /// </param>
        /// <param name="primitives">
        /// The primitives.
        /// </param>
        private void CreateArcPrimitives(Arc arc, List<ISch_GraphicalObject> primitives)
        {
            var zarc = new ArcCalculator(arc);
            var arcObj = this.CreateArcFromArcCalculator(zarc);
            primitives.Add(arcObj);
        }

        /// <summary>
        /// Creates arc from ArcCalculator object.
        /// </summary>
        /// <param name="arc">
        /// The arc.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_Arc"/>.
        /// </returns>
        private ISch_Arc CreateArcFromArcCalculator(ArcCalculator arc)
        {
            // Centre and radius are converted to Altium units, and angles are taken as the
            // calculator gives them. Line width is small and colour is 16 until ImportFigure
            // applies the figure colour.
            ISch_Arc schArc = (ISch_Arc)this.CreateSCHObject(TObjectId.eSchArc);

            Point point = new Point();
            point.X = this.AltiumCoord(arc.Center.X);
            point.Y = this.AltiumCoord(arc.Center.Y);
            var radius = this.AltiumCoord(arc.Radius);

            schArc.SetState_Location(point);
            schArc.SetState_Radius(radius);
            schArc.SetState_StartAngle(arc.AngleBegin);
            schArc.SetState_EndAngle(arc.AngleEnd);
            schArc.SetState_LineWidth(TSize.eSmall);
            schArc.SetState_Color(16);

            return schArc;
        }

        /// <summary>
        ///     Creates the Primitive of Polygon.
        /// </summary>
        /// <param name="polygon">
        ///     Zuken polygon.
        /// </param>
        /// <param name="primitives">
        ///     Primitive of the embedded polygon.
        /// </param>
        private void CreatePolygonPrimitive(Polygon polygon, List<ISch_GraphicalObject> primitives)
        {
            // The vertex count is set before the vertices, which are numbered from 1. The polygon
            // is always solid with a small line width.
            ISch_Polygon schPolygon = (ISch_Polygon)CreateSCHObject(TObjectId.ePolygon);
            schPolygon.SetState_VerticesCount(polygon.PointList.Count);

            for (int i = 0; i < polygon.PointList.Count; i++)
            {
                Pt zpt = polygon.PointList.ElementAt(i);
                Point point = new Point();
                point.X = this.AltiumCoord(zpt.X);
                point.Y = this.AltiumCoord(zpt.Y);
                schPolygon.SetState_Vertex(i + 1, point);
            }

            schPolygon.SetState_LineWidth(TSize.eSmall);
            schPolygon.SetState_IsSolid(true);
            primitives.Add(schPolygon);
        }

        /// <summary>
        ///     Creates the Primitives of Path.
        /// </summary>
        /// <param name="path">
        ///     Zuken path.
        /// </param>
        /// <param name="primitives">
        ///     Primitives of the embedded path.
        /// </param>
        private void CreatePathPrimitives(PathGeometry path, List<ISch_GraphicalObject> primitives)
        {
            // A path with n points becomes n-1 separate lines between consecutive points, so a
            // single-point path yields nothing.
            Pt previous = null;
            foreach (Pt point in path.PointList)
            {
                if (previous != null)
                {
                    ISch_Line line = this.CreateLineSCHPrimitive(previous, point);
                    primitives.Add(line);
                }

                previous = point;
            }
        }

        /// <summary>
        /// Creates line SCH primitive.
        /// </summary>
        /// <param name="beginPoint">
        /// Begin point of line.
        /// </param>
        /// <param name="endPoint">
        /// End point of line.
        /// </param>
        /// <returns>
        /// The created <see cref="ISch_Line"/>.
        /// </returns>
        private ISch_Line CreateLineSCHPrimitive(Pt beginPoint, Pt endPoint)
        {
            // The line runs from Location to Corner. Colour and width are fixed here and may be
            // replaced by ImportFigure.
            ISch_Line schLine = (ISch_Line)this.CreateSCHObject(TObjectId.eSchLine);

            Point begin = new Point();
            begin.X = this.AltiumCoord(beginPoint.X);
            begin.Y = this.AltiumCoord(beginPoint.Y);
            schLine.SetState_Location(begin);

            Point end = new Point();
            end.X = this.AltiumCoord(endPoint.X);
            end.Y = this.AltiumCoord(endPoint.Y);
            schLine.SetState_Corner(end);
            schLine.SetState_Color(16);
            schLine.SetState_LineWidth(TSize.eSmall);

            return schLine;
        }

        /// <summary>
        ///     Imports prperty of the Zuken primitive.
        /// </summary>
        /// <param name="schContainer">
        ///     The scheme container.
        /// </param>
        /// <param name="property">
        ///     Property of the Zuken primitive.
        /// </param>
        private void ImportProperty(ISch_BasicContainer schContainer, SCHProperty property)
        {
            // The property's name and value become a string parameter for part 1, placed and shown
            // according to its display.
            ISch_Parameter parameter = CreateParameter(property.Name, property.Value);
            this.SetDisplayOfParameter(parameter, property.StringDisplay);
            schContainer.AddSchObject(parameter);
        }

        /// <summary>
        /// Sets the display of parameter.
        /// </summary>
        /// <param name="param">
        /// The parameter.
        /// </param>
        /// <param name="display">
        /// The display.
        /// </param>
        private void SetDisplayOfParameter(ISch_Parameter param, StringDisplay display)
        {
            // Hidden by default. A display makes the parameter visible only when its Visible flag
            // is set to true, and it turns off autopositioning so the label keeps the display's
            // position.
            param.SetState_IsHidden(true);
            if (display != null)
            {
                if (display.FigureGroup.Visible.HasValue)
                {
                    param.SetState_IsHidden(!display.FigureGroup.Visible.Value);
                }

                param.SetState_Autoposition(false);
                this.SetDisplayOfLabel(param, display);
            }
        }

        /// <summary>
        /// Negates the string.
        /// </summary>
        /// <param name="value">
        /// The string value.
        /// </param>
        /// <returns>
        /// The negated string.
        /// </returns>
        private string NegateString(string value)
        {
            // Null or empty values pass through. If the text holds a pair of % signs, every % is
            // removed and a backslash follows each remaining character, so "%RESET%" becomes
            // "R\E\S\E\T\". The whole string is treated this way, so "%A%B" gives "A\B\".
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            string newValue = value;
            var negRegex = new Regex("(%.*?%)");
            if (negRegex.IsMatch(newValue))
            {
                newValue = newValue.Replace("%", string.Empty);
                newValue = string.Join<char>("\\", newValue);
                newValue = newValue + "\\";
            }
            
            return newValue;
        }

        /// <summary>
        /// Mark the Zuken primitive as processed, updates importer status.
        /// </summary>
        /// <param name="primitive">
        /// The Zuken primitive.
        /// </param>
        protected void PrimitiveProcessed(CRLib.SCH.SCHPrimitive primitive)
        {
            // Progress is reported using the primitive's tag relative to the document's design
            // root tag.
            this.DoProgress(primitive.Tag, this.Document.DesignRootTag);
        }
        #endregion
    }
}
