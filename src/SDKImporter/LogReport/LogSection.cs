/*
 * Implements one node of the log tree: each section keeps plain messages, typed log texts and
 * child sections in the order they were added, and every child shares its parent's owner report.
 * The typed convenience methods and the formatting subsection method all go through AddLogText and
 * Internal_AddSubSection. Entries added through COM or from managed code therefore end up in the
 * same lists that LogReport later walks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PCB;


namespace SDKImporter.LogReport
{
    /// <summary>
    /// Logging methods for managed callers; the format overloads build their text with
    /// string.Format.
    /// </summary>
    interface IZukenLogSection
    {
        void Clear();
        void AddError(string message);
        void AddError(string format, params Object[] args);
        void AddWarning(string message);
        void AddWarning(string format, params Object[] args);
        void AddEvent(string message);
        void AddEvent(string format, params Object[] args);

        ILogSection AddSubSection(string sectionName, params Object[] args);
    }

    class LogSection : ILogSection, IZukenLogSection
    {
        private readonly List<string> logMessages;
        private readonly List<LogText> logTexts;
        private readonly ILogReport ownerReport;
        private readonly string sectionName;
        private readonly List<LogSection> subSections;

        public LogSection(ILogReport ownerReport, string sectionName)
        {
            this.ownerReport = ownerReport;
            this.sectionName = sectionName;
            this.subSections = new List<LogSection>();
            this.logTexts = new List<LogText>();
            this.logMessages = new List<string>();
        }

        public IEnumerable<LogSection> SubSections
        {
            get { return this.subSections; }
        }

        public void AddSubSection(ILogSection section)
        {
            // The as cast keeps only LogSection instances; any other ILogSection implementation is
            // stored as a null entry.
            this.subSections.Add(section as LogSection);
        }

        public IEnumerable<LogText> LogTexts
        {
            get { return this.logTexts; }
        }

        public IEnumerable<string> LogMessages
        {
            get { return this.logMessages; }
        }

        public string SectionName
        {
            get { return this.sectionName; }
        }


        [DispId(507056)]
        public object Internal_Get_OwnerReport()
        {
            return this.ownerReport;
        }

        [DispId(507057)]
        public object Internal_AddSubSection(string argSectionName)
        {
            var section = new LogSection(this.ownerReport, argSectionName);
            this.subSections.Add(section);
            return section;
        }

        [DispId(507058)]
        public void AddLogText(int argTextType, string argText)
        {
            // The integer is cast without a range check; an unknown value is rejected only later,
            // when the report is written or counted.
            var logText = new LogText((TLogTextType)argTextType, argText);
            this.logTexts.Add(logText);
        }

        [DispId(507059)]
        public void AddLogMessage(string argMessage)
        {
            this.logMessages.Add(argMessage);
        }

        public void Clear()
        {
            // Removes the child sections from this node without clearing them, so other references
            // to a child still see its contents.
            this.subSections.Clear();
            this.logTexts.Clear();
            this.logMessages.Clear();
        }

        /// <summary>
        /// A one-argument call binds to this overload rather than the params one, so braces in the
        /// message are kept as written.
        /// </summary>
        public void AddError(string message)
        {
            this.AddLogText((int)TLogTextType.eLogError, message);
        }

        public void AddError(string format, params object[] args)
        {
            // string.Format throws FormatException when the placeholders and arguments do not
            // match.
            this.AddLogText((int)TLogTextType.eLogError, string.Format(format, args));
        }

        public void AddWarning(string message)
        {
            this.AddLogText((int)TLogTextType.eLogWarning, message);
        }

        public void AddWarning(string format, params object[] args)
        {
            this.AddLogText((int)TLogTextType.eLogWarning, string.Format(format, args));
        }

        public void AddEvent(string message)
        {
            this.AddLogText((int)TLogTextType.eLogEvent, message);
        }

        public void AddEvent(string format, params object[] args)
        {
            this.AddLogText((int)TLogTextType.eLogEvent, string.Format(format, args));
        }

        public ILogSection AddSubSection(string sectionName, params Object[] args)
        {
            // The name always goes through string.Format, even with no arguments; for example,
            // ("Net {0}", 5) creates a section named "Net 5".
            return this.Internal_AddSubSection(string.Format(sectionName, args)) as ILogSection;
        }
    }
}
