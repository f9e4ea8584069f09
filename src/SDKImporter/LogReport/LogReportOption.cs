/*
 * Holds three switches that decide which kinds of log entry the report writes and counts, with a
 * getter and setter for each.
 */
using PCB;

namespace SDKImporter.LogReport
{
    class LogReportOption : ILogReportOption
    {
        private bool logAllErrors;
        private bool logAllEvents;
        private bool logAllWarnings;


        public LogReportOption()
        {
            SetState_Default();
        }

        public bool Get_LogAllErrors()
        {
            return logAllErrors;
        }

        public bool Get_LogAllWarnings()
        {
            return logAllWarnings;
        }

        public bool Get_LogAllEvents()
        {
            return logAllEvents;
        }

        public void Set_LogAllErrors(bool argValue)
        {
            logAllErrors = argValue;
        }

        public void Set_LogAllWarnings(bool argValue)
        {
            logAllWarnings = argValue;
        }

        public void Set_LogAllEvents(bool argValue)
        {
            logAllEvents = argValue;
        }

        /// <summary>
        /// The constructor calls this, and a later call restores the same state: errors and
        /// warnings on, events off.
        /// </summary>
        public void SetState_Default()
        {
            logAllErrors = true;
            logAllWarnings = true;
            logAllEvents = false;
        }
    }
}
