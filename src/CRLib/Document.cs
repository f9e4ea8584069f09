/*
 * Abstract base for an imported document. It keeps the owning project, the source path and an
 * output name derived from that path. It sends error, warning and event messages to whichever log
 * section is currently assigned. Subclasses decide through CanImport whether the source can be
 * imported.
 */
using PCB;
using SDKImporter.Zuken.CR5000;
using System;

namespace CRLib
{
    internal abstract class Document
    {
        public Project Project { get; private set; }
        public ILogSection LogSection {
            get
            {
                return currentLogSection;
            }
            set
            {
                currentLogSection = value;
            }
        }
        public String SrcFileName { get; private set; }
        public String DstFileName { get; set; }

        protected Document(Project project, String srcFileName, ILogReportOption reportOptions)
        {
            Project = project;
            SrcFileName = srcFileName;
            // The output name starts as the bare source name, so board.sch gives board; callers
            // may overwrite it.
            DstFileName = System.IO.Path.GetFileNameWithoutExtension(srcFileName);
        }

        public abstract bool CanImport();

        private ILogSection currentLogSection;

        #region Log
        /// <summary>
        /// Creates a child of the current section and returns it without making it current; assign
        /// it to LogSection to send later messages there.
        /// </summary>
        public ILogSection AddLogSection(string logSection)
        {
            return ILogSectionHelper.AddSubSection(currentLogSection, logSection);
        }

        public void LogError(string message)
        {
            ILogSectionHelper.AddLogText(currentLogSection, TLogTextType.eLogError, message);
        }

        public void LogWarning(string message)
        {
            ILogSectionHelper.AddLogText(currentLogSection, TLogTextType.eLogWarning, message);
        }

        public void LogEvent(string message)
        {
            ILogSectionHelper.AddLogText(currentLogSection, TLogTextType.eLogEvent, message);
        }
        #endregion
    }
}
