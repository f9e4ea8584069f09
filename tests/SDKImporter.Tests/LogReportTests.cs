/*
 * Checks the importer's log report: how sections nest and indent when written out, and how the
 * report options decide which errors, warnings and events are both written and counted. Each test
 * builds the same report, one error in the board.pcf section and one warning plus two events in
 * its Analyze subsection, and reads back what WriteToFile produced.
 */
using System.IO;
using PCB;
using SDKImporter.LogReport;
using Xunit;

namespace SDKImporter.Tests
{
    public class LogReportTests
    {
        private static ILogReport FilledReport(ILogReportOption options)
        {
            var report = new LogReport.LogReport(options);
            report.Set_ProjectName("Board1");
            report.AddMessage("Importer Log Report");
            var file = (ILogSection)report.Internal_AddSection("board.pcf");
            ILogSectionHelper.AddLogText(file, TLogTextType.eLogError, "bad pad");
            var analyze = file.AddSubSection("Analyze");
            ILogSectionHelper.AddLogText(analyze, TLogTextType.eLogWarning, "odd layer");
            ILogSectionHelper.AddLogText(analyze, TLogTextType.eLogEvent, "line was imported");
            ILogSectionHelper.AddLogText(analyze, TLogTextType.eLogEvent, "text was imported");
            // A subsection with no entries; it is absent from the expected text, so it is expected
            // to be left out when written.
            file.AddSubSection("Empty");
            return report;
        }

        private static string Written(ILogReport report)
        {
            var fileName = Path.GetTempFileName();
            report.WriteToFile(fileName);
            var text = File.ReadAllText(fileName);
            File.Delete(fileName);
            return text;
        }

        [Fact]
        public void DefaultOptionsLeaveEventsOut()
        {
            var report = FilledReport(null);

            var expected = string.Join("\n",
                "Project : Board1",
                "Importer Log Report",
                "    Section : board.pcf",
                "        Error: bad pad",
                "        Section : Analyze",
                "            Warning: odd layer",
                "        EndSection",
                "    EndSection",
                "");
            // Line endings are normalised so the comparison holds whichever newline the writer
            // uses.
            Assert.Equal(expected, Written(report).Replace("\r\n", "\n"));

            // Starting at -1 shows GetReportStatus sets the counts rather than adding to them: 1
            // error, 1 warning and 0 events, since events are left out by default.
            int errors = -1, warnings = -1, events = -1;
            report.GetReportStatus(ref errors, ref warnings, ref events);
            Assert.Equal(new[] { 1, 1, 0 }, new[] { errors, warnings, events });
        }

        [Fact]
        public void OptionsChooseWhatIsWrittenAndCounted()
        {
            var options = new LogReportOption();
            options.Set_LogAllErrors(false);
            options.Set_LogAllEvents(true);
            var report = FilledReport(options);

            var text = Written(report);
            Assert.DoesNotContain("Error: bad pad", text);
            Assert.Contains("Event: line was imported", text);

            int errors = 0, warnings = 0, events = 0;
            report.GetReportStatus(ref errors, ref warnings, ref events);
            // Counting follows the options too: the error is not counted, while both events are.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { errors, warnings, events });

            report.Clear();
            // The variables still hold 0, 1 and 2 here, so getting zeros shows Clear emptied the
            // report.
            report.GetReportStatus(ref errors, ref warnings, ref events);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { errors, warnings, events });
        }
    }
}
