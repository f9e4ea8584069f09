// Stand-in for the host program's log interfaces (namespace PCB), written from the plug-in's calls.
namespace PCB
{
    public enum TLogTextType
    {
        eLogError,
        eLogWarning,
        eLogEvent
    }

    public interface ILogReportOption
    {
        bool Get_LogAllErrors();
        bool Get_LogAllWarnings();
        bool Get_LogAllEvents();
        void Set_LogAllErrors(bool argValue);
        void Set_LogAllWarnings(bool argValue);
        void Set_LogAllEvents(bool argValue);
        void SetState_Default();
    }

    public interface ILogReport
    {
        object Internal_Get_Options();
        string Get_ProjectName();
        void Set_ProjectName(string argValue);
        object Internal_AddSection(string argSectionName);
        void AddMessage(string argMessage);
        bool WriteToFile(string argOutputFilePath);
        void Clear();
        void GetReportStatus(ref int argErrorCount, ref int argWarningCount, ref int argEventCount);
    }

    public interface ILogSection
    {
        object Internal_Get_OwnerReport();
        object Internal_AddSubSection(string argSectionName);
        void AddLogText(int argTextType, string argText);
        void AddLogMessage(string argMessage);
    }

    /// <summary>
    /// Typed wrappers over the COM-style members of ILogSection.
    /// </summary>
    public static class ILogSectionHelper
    {
        public static ILogSection AddSubSection(this ILogSection section, string sectionName)
        {
            return (ILogSection)section.Internal_AddSubSection(sectionName);
        }

        public static void AddLogText(ILogSection section, TLogTextType textType, string text)
        {
            section.AddLogText((int)textType, text);
        }

        public static ILogReport Get_OwnerReport(ILogSection section)
        {
            return (ILogReport)section.Internal_Get_OwnerReport();
        }
    }
}
