// Stand-in for the host program: a console host that loads the plug-in and imports the design
// files named on its command line into the output folder, as the host's import command does.
using System;
using System.IO;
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
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Run.exe <output folder> <design file>...");
                return 2;
            }

            var outputDir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(outputDir);
            var client = new Client();
            var importer = (IImporterController)new SDKImporter.ImporterEntry().CreateImporter(client);

            for (int i = 1; i < args.Length; i++)
            {
                var fileName = Path.GetFullPath(args[i]);
                if (!importer.CanImportFile(fileName))
                {
                    Console.WriteLine("cannot import {0}", fileName);
                    return 1;
                }

                var importerFile = (IImporterFile)importer.Internal_CreateImporterFile(fileName);
                var name = Path.GetFileNameWithoutExtension(fileName);
                var project = new EDP.Project(client, Path.Combine(outputDir, name + "." + client.GetDefaultExtensionForDocumentKind("PCBPROJECT")));
                var report = (ILogReport)importer.Internal_CreateLogReport(project.DM_ProjectFullPath());
                Console.WriteLine("importing {0}", fileName);
                importerFile.Import(new ConsoleStatus(), report.Internal_AddSection(name), outputDir, project);
            }

            foreach (var file in Directory.GetFiles(outputDir, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("{0,8} {1}", new FileInfo(file).Length, file.Substring(outputDir.Length + 1));
            }
            return 0;
        }
    }
}
