/*
 * Registers the Zuken CR5000 importer with the host and runs its import.
 * Internal_CreateImporterFile_Impl groups a chosen board (.PCF) with its same-named footprint
 * (.FTF) and rules (.RUF) files, or keeps a schematic (.EDS) alone, in an
 * ImporterFile_Zuken_CR5000. That object's Import clears earlier results, then LoadDocuments
 * parses each file into an EDIF tree and creates a Document and a builder for it. The builders run
 * by kind: footprint libraries, then rules, which are linked to boards, then boards, then
 * schematics. The shared ProjectManager then builds layer maps and writes the project to the
 * output directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EDIF;
using InterfaceTables;
using PCB;
using SDKImporter.Common;
using SDKImporter.Zuken.CR5000.PCB;
using SDKImporter.Zuken.CR5000.SCH;
using SDKImporter.LogReport;
using CRLib;
using CRLib.PCB;
using CRLib.SCH;
using StrUtils = SDKImporter.Common.Utils;

namespace SDKImporter.Zuken.CR5000
{
	/// <summary>
	/// One import job: the file list the host passes to Import, held by reference in the controller
	/// so that .FTF and .RUF files chosen later can be appended to it.
	/// </summary>
	public class ImporterFile_Zuken_CR5000 : IImporterFile
	{
	    ImporterController_Zuken_CR5000 controller;
	    public List<String> FileNames { get; set; }
	    
	    public ImporterFile_Zuken_CR5000(ImporterController_Zuken_CR5000 controller)
	    {
	        this.controller = controller;
	        this.FileNames = new List<String>();
	    }
	
	    [DispId(507061)]
	    public string Get_FilePath()
	    {
	        return "";
	    }
	
	    [DispId(507062)]
	    public int Get_OutputFileCount()
	    {
	        return FileNames.Count;
	    }
	
	    /// <summary>
	    /// Indexes FileNames directly, so an index outside 0 to count-1 throws
	    /// ArgumentOutOfRangeException.
	    /// </summary>
	    [DispId(507063)]
	    public string Get_OutputFileNames(int argIndex)
	    {
	        return FileNames[argIndex];
	    }
	
	    [DispId(507064)]
	    public bool EditOptions()
	    {
	        return false;
	    }
	
	    [DispId(507065)]
	    [EditorBrowsable(EditorBrowsableState.Never)]
	    public void Analyze(object argHandler)
	    {
	    }
	
	    /// <summary>
	    /// The order matters: documents are loaded and built before layer maps are built and
	    /// projects imported. argHandler serves as the overall progress handler, while per-file
	    /// load and build progress stays null.
	    /// </summary>
	    [DispId(507066)]
	    [EditorBrowsable(EditorBrowsableState.Never)]
	    public void Import(object argHandler, object argLogSection, string argOutputDirPath, object argProject)
	    {
	        controller.ClearLoaded();
	        controller.LoadDocuments(FileNames, argLogSection as ILogSection, argHandler as IHandler_Status, null, null);
	        (controller.ProjectManager as ProjectManager).BuildLayerMaps();
	        (controller.ProjectManager as ProjectManager).WSMProject = argProject as EDP.IProject;
	        (controller.ProjectManager as ProjectManager).ImportProjects(argOutputDirPath, argHandler as IHandler_Status, null);           
	    }
	}

	
	
	
	public class ImporterController_Zuken_CR5000 : ImporterController
	{
	    /// <summary>
	    /// Imports registered by Internal_CreateImporterFile_Impl that own a board or schematic;
	    /// .FTF or .RUF files chosen later are appended to the ones holding a board.
	    /// </summary>
	    private readonly ProjectManager projectManager;
	    private List<ImporterFile_Zuken_CR5000> importFiles;

	    public string SourceFileExtBoard
	    {
	        get { return "PCF"; }
	    }
	
	    public string SourceFileExtFootprintsLibrary
	    {
	        get { return "FTF"; }
	    }
	
	    public string SourceFileExtDesignRules
	    {
	        get { return "RUF"; }
	    }
	
	    public string SourceFileExtSchematics
	    {
	        get { return "EDS"; }
	    }
	    
	    /// <summary>
	    /// Typed as object, so callers cast it to ProjectManager, as Import does.
	    /// </summary>
	    public object ProjectManager
	    {
	        get { return this.projectManager; }
	    }

	    /// <summary>
	    /// Registers file-dialog kinds for .PCF, .FTF and .EDS. .RUF has no entry of its own here,
	    /// although CanImportFile_Impl accepts it.
	    /// </summary>
	    public ImporterController_Zuken_CR5000(ImporterOptions importerOptions)
	    {
	        DocKinds.Add(new DocKindData("Zuken_CR5000_PCF", String.Format("Zuken CR5000 {0} Files (*.{0})", SourceFileExtBoard), SourceFileExtBoard));
	        DocKinds.Add(new DocKindData("Zuken_CR5000_FTF", String.Format("Zuken CR5000 {0} Files (*.{0})", SourceFileExtFootprintsLibrary), SourceFileExtFootprintsLibrary));
            DocKinds.Add(new DocKindData("Zuken_CR5000_EDS", String.Format("Zuken CR5000 {0} Files (*.{0})", SourceFileExtSchematics), SourceFileExtSchematics));
            this.importFiles = new List<ImporterFile_Zuken_CR5000>();
            this.projectManager = new ProjectManager(importerOptions);
	    }

        /// <summary>
        /// Parses the file into a fresh EDIF tree rooted at a node with tag 0. The StatusHolder
        /// only opens a 100-unit bar on loadStatus; nothing advances it during loading, and finally
        /// ends it whether loading succeeded or not. An ImporterException is shown in a message box
        /// and gives false with a null tree, while other exceptions propagate.
        /// </summary>
        private bool LoadFile(string fileName, IHandler_Status loadStatus, out EDIFNode designTree)
        {
            if (loadStatus != null)
            {
                loadStatus.Set_StatusText1(string.Format("Loading {0} ...", fileName));
                new StatusHolder(loadStatus);
            }

            EDIFLoader loader = new EDIFLoader();

            try
            {
                designTree = new EDIFNode(0);
                loader.LoadFromFile(fileName, designTree);

                if (loadStatus != null)
                {
                    loadStatus.Set_StatusText1(string.Format("Loaded {0}", fileName));
                }

                return true;
            }
            catch (SDKImporter.Common.ImporterException e)
            {
                MessageBox.Show("Document loading error.\nFile : " + fileName + "\n" + e.Message);
                designTree = null;
                return false;
            }
            finally
            {
                if (loadStatus != null)
                {
                    loadStatus.PercentEnd();
                }
            }
        }

        /// <summary>
        /// Chooses the document class by extension, compared through SameText; any other extension
        /// throws ZukenException.
        /// </summary>
        private Document CreateDocument(Project project, string fileName)
        {
            string ext = Path.GetExtension(fileName);

            Document document;

            if (StrUtils.SameText(ext, String.Format(".{0}", SourceFileExtBoard)))
            {
                document = new PCBBoard(project, fileName, projectManager.Options.ReportOption);
            }
            else
            if (StrUtils.SameText(ext, String.Format(".{0}", SourceFileExtFootprintsLibrary)))
            {
                document = new PCBFootprintLibrary(project, fileName, projectManager.Options.ReportOption);
            }
            else
            if (StrUtils.SameText(ext, String.Format(".{0}", SourceFileExtDesignRules)))
            {
                document = new PCBDesignRulesDocument(project, fileName, projectManager.Options.ReportOption);
            }
            else
            if (StrUtils.SameText(ext, String.Format(".{0}", SourceFileExtSchematics)))
            {
                document = new SCHDocument(project, fileName, projectManager.Options.ReportOption);
            }
            else
            {
                throw new ZukenException(String.Format("Unknown document extension: '{0}'.", ext));
            }

            return document;
        }

        /// <summary>
        /// Maps each document class to its builder; an unmatched type throws ZukenException.
        /// </summary>
        private DocumentBuilder CreateDocumentBuilder(Document document, EDIFNode designTree)
        {
            if (document is PCBBoard)
            {
                return new BoardBuilder(document as PCBBoard, designTree);
            }

            if (document is PCBFootprintLibrary)
            {
                return new FootprintsLibraryBuilder(document as PCBFootprintLibrary, designTree);
            }

            if (document is PCBDesignRulesDocument)
            {
                return new DesignRulesBuilder(document as PCBDesignRulesDocument, designTree);
            }

            if (document is SCHDocument)
            {
                return new SchematicsBuilder(document as SCHDocument, designTree);
            }            

            throw new ZukenException(String.Format("Unknown document type: {0}.", document.GetType()));
        }
        
        /// <summary>
        /// Subscribes a StatusHolder to the builder's OnProgress, so NodeProcessed calls move this
        /// bar. finally ends the bar even when Build throws, and Build's result is returned
        /// unchanged.
        /// </summary>
        private bool BuildDocument(DocumentBuilder builder, IHandler_Status buildStatus)
        {
            if (buildStatus != null)
            {
                buildStatus.Set_StatusText1(string.Format("Analysis {0} ...", builder.Document.SrcFileName));
                var buildStatusHolder = new StatusHolder(buildStatus);
                builder.OnProgress += buildStatusHolder.ProgressHandler;
            }

            try
            {
                bool res = builder.Build();
                if (buildStatus != null)
                {
                    buildStatus.Set_StatusText1(string.Format("Analyzed {0}", builder.Document.SrcFileName));
                }
                return res;
            }
            finally
            {
                if (buildStatus != null)
                {
                    buildStatus.PercentEnd();
                }
            }
        }

		/// <summary>
		/// Works in two passes: first every file is loaded and given a document and a builder, then
		/// the builders run grouped by kind. The overall bar is sized at two steps per file, one
		/// for loading and one for building. A file that fails to load gets only its first step, so
		/// the bar then stops short of full.
		/// </summary>
		public void LoadDocuments(List<string> fileNames, ILogSection logSection, 
                                  IHandler_Status fullLoadStatus, IHandler_Status loadStatus, IHandler_Status buildStatus)
        {
            if (fullLoadStatus != null)
            {
                fullLoadStatus.PercentEnd();
                fullLoadStatus.Set_StatusText1("Full loading progress :");
                fullLoadStatus.PercentBegin(fileNames.Count*2);
            }

            List<DocumentBuilder> builders = new List<DocumentBuilder>();

            foreach (string fileName in fileNames)
            {
                EDIFNode designTree;

                if (LoadFile(fileName, loadStatus, out designTree))
                {
                    // Every document joins the single project held by ProjectManager; while the
                    // project's name is unset, it takes the name of the first file that loads.
                    Project project = projectManager.Project;

                    if (project.Name == null)
                    {
                        project.Name = Path.GetFileNameWithoutExtension(fileName);
                    }

                    project.LogSection = logSection;
                    
					Document document = CreateDocument(project, fileName);
                    document.LogSection = logSection.AddSubSection(fileName);
					
					// Убеждаемся в уникальности имени документа в проекте
					string docFileName = document.DstFileName;
					int docIndex = 0;
	            	// FindDocument checks names within one document type, so a board and a library
	            	// may share a name. A second board named board becomes board(1), and a third
	            	// becomes board(2).
	            	while (project.FindDocument(docFileName, document.GetType()) != null)
	            	{
	            		docIndex++;
	            		docFileName = String.Format("{0}({1})", document.DstFileName, docIndex);
	            	}
	            	document.DstFileName = docFileName;
                                        
                    project.AddDocument(document);

                    DocumentBuilder builder = CreateDocumentBuilder(document, designTree);
                    builders.Add(builder);
                }
                if (fullLoadStatus != null)
                {
                    fullLoadStatus.PercentInc(1);
                }
            }

            // Footprint libraries are built first, before any rules or boards.
            foreach (FootprintsLibraryBuilder fpBuilder in builders.OfType<FootprintsLibraryBuilder>())
            {
                BuildDocument(fpBuilder, buildStatus);
                if (fullLoadStatus != null)
                {
                    fullLoadStatus.PercentInc(1);
                }
            }

            // Rules are built and linked before boards, so each board already has its DesignRules
            // set when its own builder runs.
            foreach (DesignRulesBuilder drBuilder in builders.OfType<DesignRulesBuilder>())
            {
                bool res = BuildDocument(drBuilder, buildStatus);
                if (fullLoadStatus != null)
                {
                    fullLoadStatus.PercentInc(1);
                }
                // A rules document is linked to the board with the same output name, so foo.RUF
                // pairs with foo.PCF; a rules file of another name, joined to a board's import, is
                // linked to that board when it has no rules yet. A failed rules build links nothing.
                if (res) {
                    var drDoc = drBuilder.Document as PCBDesignRulesDocument;
                    var boardDoc = (projectManager.Project.FindDocument(drDoc.DstFileName, typeof(PCBBoard)) ??
                                    projectManager.Project.Documents.OfType<PCBBoard>().FirstOrDefault(board => board.DesignRules == null)) as PCBBoard;
                    if (boardDoc != null) {
                        boardDoc.DesignRules = drDoc;
                    }
                }
            }

            foreach (BoardBuilder boardBuilder in builders.OfType<BoardBuilder>())
            {
                BuildDocument(boardBuilder, buildStatus);
                if (fullLoadStatus != null)
                {
                    fullLoadStatus.PercentInc(1);
                }                
            }

            // Schematics are built last; this method gives them no link to the PCB documents.
            foreach (SchematicsBuilder schBuilder in builders.OfType<SchematicsBuilder>())
            {
                BuildDocument(schBuilder, buildStatus);
                if (fullLoadStatus != null)
                {
                    fullLoadStatus.PercentInc(1);
                }                
            }

            if (fullLoadStatus != null)
            {
                fullLoadStatus.PercentEnd();
            }
        }
        

        /// <summary>
        /// Clears the ProjectManager, so a new Import starts from an empty project.
        /// </summary>
        public override void ClearLoaded()
        {
            projectManager.Clear();
        }

        protected override string Get_Name_Impl()
        {
            return "Zuken CR5000";
        }

        protected override string Get_Description_Impl()
        {
            return "Zuken CR5000 Design Files";
        }

        /// <summary>
        /// Reports the single kind Zuken_CR5000_File for any file CanImportFile accepts, and an
        /// empty string otherwise.
        /// </summary>
        protected override string GetDocKindForDocument_Impl(string argFilePath)
        {
            return this.CanImportFile(argFilePath) ? "Zuken_CR5000_File" : string.Empty;
        }

        /// <summary>
        /// The file must exist and carry one of the four extensions, so a .RUF on its own passes
        /// even without a dialog kind.
        /// </summary>
        protected override bool CanImportFile_Impl(string argFilePath)
        {
            return File.Exists(argFilePath) &&
                   (StrUtils.SameText(Path.GetExtension(argFilePath), String.Format(".{0}", SourceFileExtBoard)) ||
                    StrUtils.SameText(Path.GetExtension(argFilePath), String.Format(".{0}", SourceFileExtFootprintsLibrary)) ||
                    StrUtils.SameText(Path.GetExtension(argFilePath), String.Format(".{0}", SourceFileExtDesignRules)) ||
                    StrUtils.SameText(Path.GetExtension(argFilePath), String.Format(".{0}", SourceFileExtSchematics)));
        }

        public override object GetLogReportOptions()
        {
            return null;
        }

        /// <summary>
        /// Builds a report with the importer's report options, titled with the given project path.
        /// </summary>
        public override object CreateLogReport(string argProjectPath)
        {
            ILogReport logReport = new LogReport.LogReport(projectManager.Options.ReportOption);
            logReport.Set_ProjectName(argProjectPath);
            logReport.AddMessage("Importer Log Report");
            
            return logReport;
        }

        /// <summary>
        /// A .PCF starts a new import that also takes same-named .FTF and .RUF files beside it; for
        /// example, C:\work\main.pcf pulls in main.FTF and main.RUF, and Path.ChangeExtension adds
        /// the missing dot. A .FTF or .RUF is appended to every registered import that holds a
        /// board, and the new import made for it is returned without being registered. A .EDS
        /// starts its own import, and any other extension returns null.
        /// </summary>
        protected override object Internal_CreateImporterFile_Impl(string argFilePath)
        {
            ImporterFile_Zuken_CR5000 importerFile = new ImporterFile_Zuken_CR5000(this);
            importerFile.FileNames.Add(argFilePath);

            if (Path.GetExtension(argFilePath).Equals("." + SourceFileExtBoard,
                                                      StringComparison.OrdinalIgnoreCase))
            {
                string fpFileName = Path.ChangeExtension(argFilePath, SourceFileExtFootprintsLibrary);
                if (File.Exists(fpFileName))
                {
                    importerFile.FileNames.Add(fpFileName);
                }

                string drFileName = Path.ChangeExtension(argFilePath, SourceFileExtDesignRules);
                if (File.Exists(drFileName))
                {
                    importerFile.FileNames.Add(drFileName);
                }

                // Only registered imports receive .FTF and .RUF files chosen later.
                this.importFiles.Add(importerFile);

            }
            else
            if (Path.GetExtension(argFilePath).Equals("." + SourceFileExtFootprintsLibrary, 
                                                      StringComparison.OrdinalIgnoreCase) ||
            	Path.GetExtension(argFilePath).Equals("." + SourceFileExtDesignRules,
                                                      StringComparison.OrdinalIgnoreCase)) {
                // Убеждаемся, что добавили к чему-то
                foreach (ImporterFile_Zuken_CR5000 fullFile in importFiles)
                {
                    foreach (String fullFileName in fullFile.FileNames)
                    {
                        // The break stops the inner loop after the first board in that import. The
                        // file list being looped over is changed only just before the break, so
                        // the loop ends before the changed list is read again. A file the board
                        // already took along as its sibling is not added again.
                        if (Path.GetExtension(fullFileName).Equals("." + SourceFileExtBoard,
                                                                   StringComparison.OrdinalIgnoreCase))
                        {
                            if (!fullFile.FileNames.Contains(argFilePath))
                                fullFile.FileNames.Add(argFilePath);
                            break;
                        }
                    }
                }

            }
            else               
            if (Path.GetExtension(argFilePath).Equals("." + SourceFileExtSchematics, 
                                                      StringComparison.OrdinalIgnoreCase))
            {
                this.importFiles.Add(importerFile); 
            }
            else 
            {
                importerFile = null;            	
            }
            return importerFile;
        }
    }
}
