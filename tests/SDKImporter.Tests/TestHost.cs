using System;
using System.IO;
using System.Linq;
using DXP;
using InterfaceTables;
using PCB;
using SDKImporter.Zuken.CR5000;
using Xunit;

// The importer keeps its client in a static and the options in the user's preferences, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SDKImporter.Tests
{
    /// <summary>
    /// Drives the plug-in the way the host does: sample files copied to a new folder, the stand-in
    /// client, the controller and a log section.
    /// </summary>
    internal static class TestHost
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "SDKImporter.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies Data/<paramref name="dataName"/> into the folder as <paramref name="fileName"/>,
        /// after applying the text replacements given as (old, new) pairs.
        /// </summary>
        public static string Copy(string folder, string dataName, string fileName, params string[] replacements)
        {
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", dataName));
            for (int i = 0; i < replacements.Length; i += 2)
            {
                Assert.Contains(replacements[i], text);
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            var path = Path.Combine(folder, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        public static ILogSection NewLogSection(out ILogReport report)
        {
            report = new LogReport.LogReport(null);
            return (ILogSection)report.Internal_AddSection("test");
        }

        /// <summary>
        /// Loads and builds the files through the controller and returns the project that holds
        /// their documents.
        /// </summary>
        public static Project Load(out ILogReport report, params string[] fileNames)
        {
            GlobalVars.Client = new Client();
            var controller = new ImporterController_Zuken_CR5000(new ImporterOptions());
            controller.LoadDocuments(fileNames.ToList(), NewLogSection(out report), null, null, null);
            return ((ProjectManager)controller.ProjectManager).Project;
        }

        public static int[] Status(ILogReport report)
        {
            int errors = 0, warnings = 0, events = 0;
            report.GetReportStatus(ref errors, ref warnings, ref events);
            return new[] { errors, warnings, events };
        }

        /// <summary>
        /// Imports the file as the host's import command does and returns the output folder. The
        /// folder that the importer makes for the project is "Imported &lt;name&gt;" in it.
        /// </summary>
        public static string Import(string fileName, ImporterOptions options = null)
        {
            var outputDir = Path.Combine(Path.GetDirectoryName(fileName), "out");
            var client = new Client();
            var controller = options == null
                ? (IImporterController)new ImporterEntry().CreateImporter(client)
                : new ImporterController_Zuken_CR5000(options);
            GlobalVars.Client = client;
            var importerFile = (IImporterFile)controller.Internal_CreateImporterFile(fileName);
            var project = new EDP.Project(client, Path.Combine(outputDir, "host.PrjPcb"));
            var report = (ILogReport)controller.Internal_CreateLogReport(project.DM_ProjectFullPath());
            importerFile.Import(null, report.Internal_AddSection("import"), outputDir, project);
            return outputDir;
        }

        public static string Output(string outputDir, string name, string fileName)
        {
            return File.ReadAllText(Path.Combine(outputDir, "Imported " + name, fileName));
        }
    }
}
