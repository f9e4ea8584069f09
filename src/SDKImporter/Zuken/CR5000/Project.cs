/*
 * Represents one import job. It collects the source documents, picks an importer for each document
 * type, imports them into an output folder, writes a log, and builds the Zuken-to-Altium layer
 * maps. ProjectManager creates it and supplies, through owner, the importer options and the
 * IProject that receives the output. Import creates the folder and project file, runs each
 * importable document, saves the project, and writes the log in a finally block. The footprint,
 * pad and padstack lookups search the project's footprint libraries, matching each library's
 * source path to the board's source path from the strictest test to the loosest.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using SDKImporter.Zuken.CR5000.PCB;
using CRLib;
using EDP;
using CRLib.PCB;
using CRLib.SCH;

namespace SDKImporter.Zuken.CR5000
{
    internal class Project
    {
        #region Properties
        /// <summary>
        /// Supplies Options to every importer and the IProject used for saving and logging;
        /// WSMProject asks owner each time it is read.
        /// </summary>
        ProjectManager owner;
        public String Name { get; set; }
        public global::PCB.ILogSection LogSection { get; set; }
        /// <summary>
        /// For example, Name "Board" gives "Board." followed by the extension that GlobalVars
        /// reports for "PCBPROJECT".
        /// </summary>
        public String NameWithExtension { get { return String.Format("{0}.{1}", Name, defaultExtension); } }
        public String OutputDir { get; set; }
        /// <summary>
        /// Needs OutputDir to be set, because Path.Combine throws on a null path.
        /// </summary>
        public String ProjectFileName { get { return Path.Combine(OutputDir, NameWithExtension); } }
        public List<Document> Documents { get { return documents; } }

        public LayerMappingDataSource BoardLayerMap { get { return boardLayerMap; } }
        public bool AllBoardLayersMapped { get; protected set; }
        /// <summary>
        /// BuildBoardLayerMap clears BoardLayerMap but never this list, so each build appends its
        /// entries to whatever is already here.
        /// </summary>
        public LayerMappingDataSource BoardLayerMapOriginal { get { return boardLayerMapOriginal; } }

        public LayerMappingDataSource FootprintLayerMap { get { return footprintLayerMap; } }
        public bool AllFootprintLayersMapped { get; protected set; }
        public LayerMappingDataSource FootprintLayerMapOriginal { get { return footprintLayerMapOriginal; } }

        public IProject WSMProject { get { return owner.WSMProject; } }
        #endregion

        /// <summary>
        /// Read once per instance from GlobalVars, and used only by NameWithExtension.
        /// </summary>
        private readonly String defaultExtension = GlobalVars.DocumentKindExtension("PCBPROJECT");

        private List<Document> documents = new List<Document>();
        private LayerMappingDataSource boardLayerMap = new LayerMappingDataSource();
        private LayerMappingDataSource boardLayerMapOriginal = new LayerMappingDataSource();

        private LayerMappingDataSource footprintLayerMap = new LayerMappingDataSource();
        private LayerMappingDataSource footprintLayerMapOriginal = new LayerMappingDataSource();

        public Project(ProjectManager owner)
        {
            this.owner = owner;
            OutputDir = null;
        }

        /// <summary>
        /// The first document's source folder becomes OutputDir and later documents leave it
        /// unchanged. ProjectManager.ImportProjects replaces it before Import runs.
        /// </summary>
        public void AddDocument(Document document)
        {
            Documents.Add(document);
            if (OutputDir == null)
                OutputDir = Path.GetDirectoryName(document.SrcFileName);
        }

        /// <summary>
        /// The runtime type must equal docType exactly, so an instance of a derived class does not
        /// match a base type. The file name is compared with SameText.
        /// </summary>
        public Document FindDocument(String destinationFileName, Type docType)
        {
            return Documents.FirstOrDefault(document => document.DstFileName.SameText(destinationFileName) &&
                                                        document.GetType() == docType);
        }

        /// <summary>
        /// Each importer gets this project, so it can look up shared footprints and layer maps,
        /// along with owner.Options. Any document that is not one of the three kinds throws
        /// ZukenException.
        /// </summary>
        public DocumentImporter CreateDocumentImporter(Document document)
        {
            PCBBoard dstBoard = document as PCBBoard;
            if (dstBoard != null) 
                return new BoardImporter(this, dstBoard, owner.Options);

            PCBFootprintLibrary dstLibrary = document as PCBFootprintLibrary;
            if (dstLibrary != null) 
                return new FootprintLibraryImporter(this, dstLibrary, owner.Options);

            SCHDocument schDocument = document as SCHDocument;
            if (schDocument != null)
                return new SDKImporter.Zuken.CR5000.SCH.SchematicsImporter(this, schDocument, owner.Options);

            throw new ZukenException("Unknown Document Type: " + document.GetType());
        }

        /// <summary>
        /// The progress counter begins at Documents.Count and advances once for each imported
        /// document. The finally block ends the counter and writes the log even when there are no
        /// documents or an importer throws.
        /// </summary>
        public void Import(global::PCB.IHandler_Status fullImportStatus, global::PCB.IHandler_Status importStatus)
        {
            if (fullImportStatus != null)
            {
                fullImportStatus.Set_StatusText1("Full importing progress:");
                fullImportStatus.PercentBegin(Documents.Count);
            }
            try
            {
                // Returning here skips creating the folder and the project file, but the finally
                // block still runs CreateLog.
                if (Documents.Count == 0)
                    return;
                if (!Directory.Exists(OutputDir))
                    Directory.CreateDirectory(OutputDir);
                ImporterUtils.CreateDocumentFile(ProjectFileName);
                // Documents whose CanImport returns false are skipped and do not advance the
                // counter; for example, with 3 documents and 1 skipped it reaches 2 of 3 before
                // PercentEnd.
                foreach (var document in Documents.Where(doc => doc.CanImport()))
                {
                    ImportDocument(document, importStatus);
                    if (fullImportStatus != null)
                        fullImportStatus.PercentInc(1);
                }
                ImporterUtils.SaveProject(WSMProject, true, true);
            }
            finally
            {
                if (fullImportStatus != null)
                    fullImportStatus.PercentEnd();
                CreateLog(ProjectFileName);
            }
        }

        private void ImportDocument(Document document, global::PCB.IHandler_Status importStatus)
        {
            DocumentImporter importer = CreateDocumentImporter(document);
            importer.Run(importStatus);
        }

        /// <summary>
        /// dstFileName is ProjectFileName, which already contains OutputDir. When OutputDir is
        /// absolute, Path.Combine returns it unchanged, giving for example
        /// "C:\Out\Board.&lt;ext&gt;.LOG". The report is cleared after writing so the next import
        /// starts with an empty log, and the log file is added to WSMProject as a source document.
        /// </summary>
        private void CreateLog(String dstFileName)
        {
            var logFileName = Path.Combine(OutputDir, dstFileName + ".LOG");

            global::PCB.ILogSectionHelper.Get_OwnerReport(LogSection).WriteToFile(logFileName);
            global::PCB.ILogSectionHelper.Get_OwnerReport(LogSection).Clear();
            WSMProject.DM_AddSourceDocument(logFileName);
        }

        /// <summary>
        /// First collects the Zuken layers used by the project, then maps them to the available
        /// Altium layers, then applies the saved mappings from the options, and finally appends the
        /// result to BoardLayerMapOriginal. AllBoardLayersMapped comes from the automatic mapping
        /// step, before the saved mappings are applied.
        /// </summary>
        public void BuildBoardLayerMap(global::PCB.IPCB_LayerSet availableLayers)
        {
            BoardLayerMap.Clear();
            BoardLayerMap.GetBoardZukenLayersFromProject(this);
            AllBoardLayersMapped = BoardLayerMap.AdjustBoardAltiumLayers(this, availableLayers);
            LayerUtilites.ConvertOptionsToLayerMappingDataSource(owner.Options.BoardLayerMap, BoardLayerMap);
            BoardLayerMapOriginal.AddRange(BoardLayerMap);
        }

        /// <summary>
        /// Follows the same steps as BuildBoardLayerMap, using the footprint versions of each call
        /// and the footprint map from the options.
        /// </summary>
        public void BuildFootprintLayerMap(global::PCB.IPCB_LayerSet availableLayers)
        {
            FootprintLayerMap.Clear();
            FootprintLayerMap.GetFootprintZukenLayersFromProject(this);
            AllFootprintLayersMapped = FootprintLayerMap.AdjustFootprintAltiumLayers(this, availableLayers);
            LayerUtilites.ConvertOptionsToLayerMappingDataSource(owner.Options.FootprintLayerMap, FootprintLayerMap);
            FootprintLayerMapOriginal.AddRange(FootprintLayerMap);
        }

        /// <summary>
        /// Turns a source path into a comparison key; a library matches the board when SameText
        /// finds the two keys equal.
        /// </summary>
        private delegate String PreferenceHandler(String preference);
        /// <summary>
        /// Libraries are checked in Documents order, and the first one whose key matches and which
        /// contains the padstack wins. associatedLibrary is set only on that success.
        /// </summary>
        private bool FindFootprintPadstack(String padstackName, PCBBoard dstBoard, PreferenceHandler preferenceHandler,
            out PCBFootprintPadstack padstack, out PCBFootprintLibrary associatedLibrary)
        {
            padstack = null;
            associatedLibrary = null;
            String dstFileName = preferenceHandler(dstBoard.SrcFileName);
            var libraries = Documents.OfType<PCBFootprintLibrary>();
            foreach (var library in libraries)
            {
                if (Common.Utils.SameText(dstFileName, preferenceHandler(library.SrcFileName)) &&
                    library.FindPadstackByName(padstackName, out padstack))
                {
                    associatedLibrary = library;                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs four passes, from the strictest to the loosest. First, same folder and same base
        /// name, so C:\p\a\x.pcb matches C:\p\a\x.ftf. Second, same folder. Third, same file name
        /// without extension in any folder. Fourth, empty keys for both paths, so every library
        /// qualifies. The last pass's result is returned without checking its flag.
        /// </summary>
        public PCBFootprintPadstack FindFootprintPadstack(String padstackName, PCBBoard dstBoard, out PCBFootprintLibrary associatedLibrary)
        {

            PCBFootprintPadstack padstack;
            PreferenceHandler preferenceHandler = delegate(String s) { return Path.ChangeExtension(s, String.Empty); };
            if (FindFootprintPadstack(padstackName, dstBoard, preferenceHandler, out padstack, out associatedLibrary))
                return padstack;

            preferenceHandler = delegate(String s) { return Path.GetDirectoryName(s); };
            if (FindFootprintPadstack(padstackName, dstBoard, preferenceHandler, out padstack, out associatedLibrary))
                return padstack;

            preferenceHandler = delegate(String s) { return Path.GetFileNameWithoutExtension(s); };
            if (FindFootprintPadstack(padstackName, dstBoard, preferenceHandler, out padstack, out associatedLibrary))
                return padstack;

            preferenceHandler = delegate(String s) { return String.Empty; };
            FindFootprintPadstack(padstackName, dstBoard, preferenceHandler, out padstack, out associatedLibrary);

            return padstack;
        }

        /// <summary>
        /// Same search as the padstack version, without reporting which library held the pad.
        /// </summary>
        private bool FindFootprintPad(String padName, PCBBoard dstBoard, PreferenceHandler preferenceHandler, out PCBFootprintPad pad)
        {
            pad = null;
            String dstFileName = preferenceHandler(dstBoard.SrcFileName);
            var libraries = Documents.OfType<PCBFootprintLibrary>();
            foreach (var library in libraries)
            {
                if (Common.Utils.SameText(dstFileName, preferenceHandler(library.SrcFileName)) &&
                    library.FindPadByName(padName, out pad))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same four passes as FindFootprintPadstack, from the same folder and base name
        /// down to any library in the project.
        /// </summary>
        public PCBFootprintPad FindFootprintPad(String padName, PCBBoard dstBoard)
        {
            PCBFootprintPad pad = null;
            PreferenceHandler preferenceHandler = delegate(String s) { return Path.ChangeExtension(s, String.Empty); };
            if (FindFootprintPad(padName, dstBoard, preferenceHandler, out pad))
                return pad;

            preferenceHandler = delegate(String s) { return Path.GetDirectoryName(s); };
            if (FindFootprintPad(padName, dstBoard, preferenceHandler, out pad))
                return pad;

            preferenceHandler = delegate(String s) { return Path.GetFileNameWithoutExtension(s); };
            if (FindFootprintPad(padName, dstBoard, preferenceHandler, out pad))
                return pad;

            preferenceHandler = delegate(String s) { return String.Empty; };
            FindFootprintPad(padName, dstBoard, preferenceHandler, out pad);

            return pad;
        }

        /// <summary>
        /// Returns the first library in Documents order whose key matches and which contains the
        /// footprint.
        /// </summary>
        private bool FindFootprint(String footprintName, PCBBoard dstBoard, PreferenceHandler preferenceHandler, out PCBFootprint footprint)
        {
            footprint = null;
            String dstFileName = preferenceHandler(dstBoard.SrcFileName);
            var libraries = Documents.OfType<PCBFootprintLibrary>();
            foreach (var library in libraries)
            {
                if (Common.Utils.SameText(dstFileName, preferenceHandler(library.SrcFileName)) &&
                    library.FindFootprintByName(footprintName, out footprint))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same pairing order.
        /// </summary>
        public PCBFootprint FindFootprint(String footprintName, PCBBoard dstBoard)
        {
            // The final pass with empty keys lets any footprint library in the project supply the
            // footprint.
            PCBFootprint footprint = null;
            PreferenceHandler preferenceHandler = delegate(String s) { return Path.ChangeExtension(s, String.Empty); };
            if (FindFootprint(footprintName, dstBoard, preferenceHandler, out footprint))
                return footprint;

            preferenceHandler = delegate(String s) { return Path.GetDirectoryName(s); };
            if (FindFootprint(footprintName, dstBoard, preferenceHandler, out footprint))
                return footprint;

            preferenceHandler = delegate(String s) { return Path.GetFileNameWithoutExtension(s); };
            if (FindFootprint(footprintName, dstBoard, preferenceHandler, out footprint))
                return footprint;

            preferenceHandler = delegate(String s) { return String.Empty; };
            FindFootprint(footprintName, dstBoard, preferenceHandler, out footprint);

            return footprint;
        }
    }
}
