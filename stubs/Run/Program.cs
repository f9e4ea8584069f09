// Stand-in for the host program: a console host that loads the plug-in and imports the design
// files named on its command line into the output folder, as the host's import command does, or
// shows the plug-in's options page as the host's preferences dialog does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DXP;
using InterfaceTables;
using PCB;

namespace Run
{
    internal class ConsoleStatus : IHandler_Status
    {
        private int position;
        private int maximum;

        public void PercentBegin(int max)
        {
            maximum = max;
            position = 0;
        }

        public void PercentEnd()
        {
            position = maximum;
        }

        public void PercentInc(int step)
        {
            position += step;
        }

        public void Set_StatusText1(string text)
        {
            Console.WriteLine("  [{0}/{1}] {2}", position, maximum, text);
        }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var client = new Client();
            var importer = (IImporterController)new SDKImporter.ImporterEntry().CreateImporter(client);
            Console.WriteLine("{0}: {1}", importer.Get_Name(), importer.Get_Description());
            for (int i = 0; i < importer.Get_SupportedDocKindCount(); i++)
            {
                Console.WriteLine("  {0}: {1}", importer.Get_SupportedDocKindName(i), importer.Get_SupportedDocKindDesc(i));
            }

            if (args.Length == 1 && args[0] == "options")
            {
                return ShowOptions(client);
            }
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Run.exe <output folder> <design file>...");
                Console.WriteLine("       Run.exe options");
                return 2;
            }

            var outputDir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(outputDir);

            // As the host's import wizard does: the importer files of all the files chosen first,
            // so that a library or rules file joins the board chosen before it, then the imports.
            var importerFiles = new List<IImporterFile>();
            for (int i = 1; i < args.Length; i++)
            {
                var fileName = Path.GetFullPath(args[i]);
                if (!importer.CanImportFile(fileName))
                {
                    Console.WriteLine("cannot import {0}", fileName);
                    return 1;
                }
                importerFiles.Add((IImporterFile)importer.Internal_CreateImporterFile(fileName));
            }

            foreach (var importerFile in importerFiles)
            {
                var fileName = importerFile.Get_OutputFileNames(0);
                var name = Path.GetFileNameWithoutExtension(fileName);
                var extension = "." + client.GetDefaultExtensionForDocumentKind("PCBPROJECT");
                var projectPath = Path.Combine(outputDir, name + extension);
                for (int n = 1; File.Exists(projectPath) || client.GetDocumentByPath(projectPath) != null; n++)
                {
                    projectPath = Path.Combine(outputDir, string.Format("{0}({1}){2}", name, n, extension));
                }
                var project = new EDP.Project(client, projectPath);
                var report = (ILogReport)importer.Internal_CreateLogReport(project.DM_ProjectFullPath());
                var others = Enumerable.Range(1, importerFile.Get_OutputFileCount() - 1).Select(importerFile.Get_OutputFileNames);
                Console.WriteLine("importing {0} ({1}){2}", fileName, importer.GetDocKindForDocument(fileName),
                    others.Any() ? " with " + string.Join(", ", others) : string.Empty);
                importerFile.Import(new ConsoleStatus(), report.Internal_AddSection(name), outputDir, project);
            }

            foreach (var file in Directory.GetFiles(outputDir, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("{0,8} {1}", new FileInfo(file).Length, file.Substring(outputDir.Length + 1));
            }
            return 0;
        }

        /// <summary>
        /// As the host's preferences dialog does: the plug-in's server module gives the page, whose
        /// settings are loaded and shown; OK stores them when they were changed.
        /// </summary>
        private static int ShowOptions(Client client)
        {
            var module = new SDKImporter.Zuken.CR5000.Importer_Zuken_CR5000(client);
            var form = module.CreateOptionsPage("ZukenCR5000").Form;
            form.LoadSettings();
            bool saved = false;
            using (var dialog = new OptionsDialog(form))
            {
                if (dialog.ShowDialog() == DialogResult.OK && form.GetModified())
                {
                    form.SaveSettings();
                    saved = true;
                }
            }
            Console.WriteLine(saved ? "settings saved" : "settings not saved");
            return 0;
        }
    }
}
