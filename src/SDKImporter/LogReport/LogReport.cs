/*
 * Builds a log tree exposed through COM dispatch IDs and writes it out as indented text. All
 * content hangs off one top section: AddMessage and Internal_AddSection feed it, and LogSection
 * objects grow the tree beneath it. The options object, which gets a default when none is
 * supplied, decides which error, warning and event entries WriteToFile writes and GetReportStatus
 * counts. Both methods walk the tree recursively using the same switch on entry type.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PCB;

namespace SDKImporter.LogReport
{
    internal class LogReport : ILogReport
    {
        /// <summary>
        /// Set from the caller or a default in the constructor, so it is never null afterwards.
        /// </summary>
        private readonly ILogReportOption options;
        private readonly LogSection topSection;
        private string projectName;

        public LogReport(ILogReportOption options)
        {
            if (options != null)
            {
                this.options = options;
            }
            else
            {
                // The defaults log errors and warnings but not events.
                this.options = new LogReportOption();
            }

            // The top section never gets a header of its own: its messages go out at level zero
            // and its subsections start at level one.
            this.topSection = new LogSection(this, "Top");
        }

        [DispId(507048)]
        public object Internal_Get_Options()
        {
            return options;
        }

        [DispId(507049)]
        public string Get_ProjectName()
        {
            return projectName;
        }

        [DispId(507050)]
        public void Set_ProjectName(string argValue)
        {
            projectName = argValue;
        }

        [DispId(507051)]
        public object Internal_AddSection(string argSectionName)
        {
            return topSection.Internal_AddSubSection(argSectionName);
        }

        [DispId(507052)]
        public void AddMessage(string argMessage)
        {
            topSection.AddLogMessage(argMessage);
        }

        [DispId(507053)]
        public bool WriteToFile(string argOutputFilePath)
        {
            // File.Create replaces any existing file at the path, and a failure to open or write
            // surfaces as an exception rather than as a false result.
            using (FileStream fs = File.Create(argOutputFilePath))
            {
                using (var streamWriter = new StreamWriter(fs))
                {
                    if (!string.IsNullOrEmpty(projectName))
                    {
                        this.WriteText(streamWriter, "Project : " + projectName, 0);
                    }

                    foreach (var logMessage in this.topSection.LogMessages)
                    {
                        this.WriteText(streamWriter, logMessage, 0);
                    }

                    foreach (var logSection in this.topSection.SubSections)
                    {
                        this.WriteSection(streamWriter, logSection, 1);
                    }
                }
            }
            return true;
        }

        [DispId(507054)]
        public void Clear()
        {
            // Empties the section tree but keeps the project name and the options.
            this.topSection.Clear();
        }

        [DispId(507055)]
        public void GetReportStatus(ref int argErrorCount, ref int argWarningCount, ref int argEventCount)
        {
            // The ref counters are reset before counting, so any values the caller passes in are
            // discarded.
            argErrorCount = 0;
            argWarningCount = 0;
            argEventCount = 0;

            this.ProcessSectionStatus(this.topSection, ref argErrorCount, ref argWarningCount, ref argEventCount);
        }

        private void WriteText(StreamWriter streamWriter, string logText, int level)
        {
            // Each level adds four spaces, so level 2 puts eight spaces before the text.
            var padding = string.Concat(Enumerable.Repeat("    ", level));
            streamWriter.WriteLine(padding + logText);
        }

        private void WriteSection(StreamWriter streamWriter, LogSection section, int currentLevel)
        {
            // A section with no messages, texts or subsections prints nothing, not even its
            // header; a section whose texts are all filtered out, or whose subsections are all
            // empty, still prints its header and EndSection.
            if (section.SubSections.Any() == false && section.LogTexts.Any() == false && section.LogMessages.Any() == false)
            {
                return;
            }

            var nextLevel = currentLevel + 1;

            // begin section
            this.WriteText(streamWriter, string.Format("Section : {0}", section.SectionName), currentLevel);

            // log messages
            foreach (var logMessage in section.LogMessages)
            {
                this.WriteText(streamWriter, logMessage, nextLevel);
            }

            // log texts
            foreach (var logText in section.LogTexts)
            {
                // An entry is written only when the options enable its type, so with the defaults,
                // event entries are dropped.
                bool skipped = true;
                string textTypeString;
                switch (logText.TextType)
                {
                    case TLogTextType.eLogError:
                        if (this.options.Get_LogAllErrors())
                        {
                            skipped = false;
                        }
                        textTypeString = "Error";
                        break;
                    case TLogTextType.eLogWarning:
                        if (this.options.Get_LogAllWarnings())
                        {
                            skipped = false;
                        }
                        textTypeString = "Warning";
                        break;
                    case TLogTextType.eLogEvent:
                        if (this.options.Get_LogAllEvents())
                        {
                            skipped = false;
                        }
                        textTypeString = "Event";
                        break;
                    // AddLogText accepts any integer, so an unknown type value is first rejected
                    // here, and the write stops with ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (skipped == false)
                {
                    // Example: an error "Pad missing" in a level-1 section is written as eight
                    // spaces followed by "Error: Pad missing".
                    this.WriteText(streamWriter, string.Format("{0}: {1}", textTypeString, logText.Text), nextLevel);
                }
            }

            // sub sections
            foreach (var subSection in section.SubSections)
            {
                this.WriteSection(streamWriter, subSection, nextLevel);
            }

            // end section
            this.WriteText(streamWriter, "EndSection", currentLevel);
        }

        /// <summary>
        /// Applies the same option filter and type check as WriteSection, recursing depth-first
        /// through every subsection.
        /// </summary>
        private void ProcessSectionStatus(LogSection section, ref int argErrorCount, ref int argWarningCount, ref int argEventCount)
        {
            foreach (var logText in section.LogTexts)
            {
                switch (logText.TextType)
                {
                    case TLogTextType.eLogError:
                        if (this.options.Get_LogAllErrors())
                        {
                            argErrorCount += 1;
                        }
                        break;
                    case TLogTextType.eLogWarning:
                        if (this.options.Get_LogAllWarnings())
                        {
                            argWarningCount += 1;
                        }
                        break;
                    case TLogTextType.eLogEvent:
                        if (this.options.Get_LogAllEvents())
                        {
                            argEventCount += 1;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            foreach (var subSection in section.SubSections)
            {
                this.ProcessSectionStatus(subSection, ref argErrorCount, ref argWarningCount, ref argEventCount);
            }
        }
    }
}
