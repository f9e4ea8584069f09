/*
 * Holds what is read from one schematic source: header data such as the time stamp, author and
 * producing program, plus the library list, the design root cell and its tag, and the components
 * built from instances. The collections are created in the constructor, and CanImport accepts
 * every source.
 */
using System;
using PCB;
using SDKImporter.Zuken.CR5000;

namespace CRLib.SCH
{
    internal class SCHDocument : Document
    {
        public DateTime TimeStamp { get; set; }

        public String Author { get; set; }

        public String ProgramName { get; set; }

        public String ProgramVersion { get; set; }

        public SCHLibaryList Libraries { get; private set; }

        public SCHCell DesignRoot { get; set; }

        public int DesignRootTag { get; set; }

        public SCHComponentList Components { get; private set; }

        public SCHDocument(Project project, String srcFileName, ILogReportOption reportOptions)
            : base(project, srcFileName, reportOptions)
        {
            Libraries = new SCHLibaryList();
            Components = new SCHComponentList();
        }

        public override bool CanImport()
        {
            return true;
        }
    }
}
