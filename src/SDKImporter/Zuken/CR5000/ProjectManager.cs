/*
 * Owns at most one Project at a time, along with the importer options and the IProject that
 * receives the imported files. Project is created on first access and dropped by Clear.
 * ImportProjects and BuildLayerMaps use the project field directly, so Project has to be read
 * after construction or Clear before either is called, or they hit a null reference. The list of
 * available Altium layers is built once and cached for the manager's lifetime.
 */
using System;
using EDP;
using SDKImporter.PCB;
using SDKImporter.Zuken.CR5000.PCB;
using System.IO;

namespace SDKImporter.Zuken.CR5000
{
    internal class ProjectManager
    {
        private Project project;

        /// <summary>
        /// Clear sets the field to null, so the next read creates a new, empty Project.
        /// </summary>
        public Project Project 
        { 
            get 
            { 
                if (project == null) 
                    project = new Project(this);
                return project;
            } 
        }

        public IProject WSMProject { get; set; }

        public ImporterOptions Options { get; private set; }

        private AltiumLayerList availableAltiumLayers;

        /// <summary>
        /// Filled by LayerUtils on first read and never rebuilt; Clear does not reset it.
        /// </summary>
        public AltiumLayerList AvailableAltiumLayers
        {
            get
            {
                if (availableAltiumLayers == null)
                {
                    availableAltiumLayers = new AltiumLayerList();
                    LayerUtils.GetAvailableAltiumLayers(availableAltiumLayers);
                }
                return availableAltiumLayers;
            }
        }

        public ProjectManager(ImporterOptions options)
        {
            Options = options;
        }

        public void Clear()
        {
            project = null;
        }

        /// <summary>
        /// For example, outputDir "C:\Out" and "Board.ext" give "C:\Out\Imported Board". If that
        /// folder exists, it tries "Imported (1) Board", then "(2)", and so on. The folder is only
        /// checked here; Project.Import creates it.
        /// </summary>
        private String GetNextAvailableProjectOutputDir(String outputDir, String projectName)
        {            
            projectName = Path.GetFileNameWithoutExtension(projectName);
            String projectOutputDir = Path.Combine(outputDir, "Imported " + projectName);
            int dirCount = 0;
            while (Directory.Exists(projectOutputDir))
            {
                dirCount++;
                projectOutputDir = Path.Combine(outputDir, "Imported (" + dirCount + ") " + projectName);
            }
            return projectOutputDir;
        }

        /// <summary>
        /// Rejects a null, empty or whitespace folder before touching the project; the project then
        /// imports into a new folder under it.
        /// </summary>
        public void ImportProjects(String outputDir, global::PCB.IHandler_Status fullImportStatus, global::PCB.IHandler_Status importStatus)
        {
            if (String.IsNullOrWhiteSpace(outputDir))
                throw new ZukenException("Output Directory not specified.");
            project.OutputDir = GetNextAvailableProjectOutputDir(outputDir, project.NameWithExtension);            
            project.Import(fullImportStatus, importStatus);
        }

        /// <summary>
        /// Starts from an empty layer set built by the PCB server and adds the LayerV7 of each
        /// available layer. Board and footprint maps are then built from this same set.
        /// </summary>
        public void BuildLayerMaps()
        {
            var availableLayers = global::PCB.IPCB_LayerSetUtilsHelper.EmptySet(global::PCB.IPCB_ServerInterfaceHelper.LayerSet(GlobalVars.PCBServer));
            foreach (AltiumLayerRecord record in AvailableAltiumLayers)
                global::PCB.IPCB_LayerSetHelper.Include(availableLayers, record.LayerV7);

            project.BuildBoardLayerMap(availableLayers);
            project.BuildFootprintLayerMap(availableLayers);
        }
    }
}
