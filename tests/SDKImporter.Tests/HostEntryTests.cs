/*
 * Drives the importer's host entry points end to end: which files an import covers, how the log
 * follows the report options, and how the options page moves preferences between its controls and
 * ImporterOptions. Fixtures are copied into a fresh folder under the names the importer matches
 * on. The options test writes to the shared preferences, so it puts the defaults back when it
 * ends.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DXP;
using InterfaceTables;
using SDKImporter.Zuken.CR5000;
using Xunit;

namespace SDKImporter.Tests
{
    public class HostEntryTests
    {
        [Fact]
        public void BoardFileTakesItsLibraryAndRulesFilesAlong()
        {
            var folder = TestHost.NewFolder();
            // The board, library and rules copies share the base name board, but the schematic and
            // the .TXT copy do not; the board's output list is expected to hold the board, then
            // the .FTF, then the .RUF.
            var board = TestHost.Copy(folder, "board.pcf", "board.PCF");
            var library = TestHost.Copy(folder, "lib.ftf", "board.FTF");
            var rules = TestHost.Copy(folder, "rules.ruf", "board.RUF");
            var schematic = TestHost.Copy(folder, "design.eds", "design.EDS");
            var other = TestHost.Copy(folder, "design.eds", "design.TXT");
            var controller = (IImporterController)new ImporterEntry().CreateImporter(new Client());

            var boardFile = (IImporterFile)controller.Internal_CreateImporterFile(board);
            Assert.Equal(new[] { board, library, rules }, Enumerable.Range(0, boardFile.Get_OutputFileCount()).Select(boardFile.Get_OutputFileNames));
            // A sibling chosen beside its board stays in the board's list once.
            controller.Internal_CreateImporterFile(library);
            Assert.Equal(3, boardFile.Get_OutputFileCount());
            // A lone .EDS file covers only itself, while a .TXT file gets no importer file at all.
            Assert.Equal(1, ((IImporterFile)controller.Internal_CreateImporterFile(schematic)).Get_OutputFileCount());
            Assert.Null(controller.Internal_CreateImporterFile(other));
            Assert.True(controller.CanImportFile(rules));
            Assert.False(controller.CanImportFile(other));
            // A known extension is not enough: a .PCF name with no file behind it cannot be
            // imported.
            Assert.False(controller.CanImportFile(Path.Combine(folder, "missing.PCF")));
        }

        [Fact]
        public void LogHoldsTheKindsTheOptionsAskFor()
        {
            var folder = TestHost.NewFolder();
            var options = new ImporterOptions();
            options.ReportOption.Set_LogAllWarnings(false);
            options.ReportOption.Set_LogAllEvents(true);
            // The copy has the pad stack's type changed from PIN to ODD; with warnings off,
            // whatever that change leads to must stay out of the log, while events such as the
            // pin's import are written.
            var output = TestHost.Import(TestHost.Copy(folder, "lib.ftf", "lib.FTF", "\"PS_SMD\" (type PIN)", "\"PS_SMD\" (type ODD)"), options);
            var log = TestHost.Output(output, "lib", "lib.PrjPcb.LOG");

            Assert.Contains("Event: Pin '1' was successfully imported.", log);
            Assert.DoesNotContain("Warning: ", log);
        }

        [Fact]
        public void OptionsPageLoadsChangesAndSavesThePreferences()
        {
            var module = new Importer_Zuken_CR5000(new Client());
            var form = ((OptionsPage)module.CreateOptionsPage("ZukenCR5000")).Form;
            var events = (CheckBox)form.Controls.Find("checkBoxLogEvents", true).Single();
            var powerPorts = (TextEdit)form.Controls.Find("textBoxPowerPortsNames", true).Single();
            var fonts = (ComboBox)form.Controls.Find("comboBoxFonts", true).Single();
            try
            {
                // Load, reset, pick the first font, save and reload gives a known saved state, so
                // the page must report no change and the events box starts unchecked.
                form.LoadSettings();
                form.SetDefaultState();
                fonts.SelectedIndex = 0;
                form.SaveSettings();
                form.LoadSettings();
                Assert.False(form.GetModified());
                Assert.False(events.Checked);

                fonts.SelectedIndex = 1;
                Assert.True(form.GetModified());
                form.SaveSettings();
                // A new ImporterOptions reads the saved preferences, so its FontName shows what
                // SaveSettings stored.
                Assert.Equal(fonts.SelectedItem, new ImporterOptions().FontName);

                events.Checked = true;
                powerPorts.Text = "VCC;VBAT";
                Assert.True(form.GetModified());
                form.SaveSettings();

                var saved = new ImporterOptions();
                Assert.True(saved.ReportOption.Get_LogAllEvents());
                // The names are entered as semicolon-separated text: VBAT is in it and counts as a
                // power port, VDD is not.
                Assert.True(saved.IsPowerPort("VBAT"));
                Assert.False(saved.IsPowerPort("VDD"));
            }
            finally
            {
                // Resets the defaults and clears the font choice before saving, so the preferences
                // changed here do not carry into other tests.
                form.SetDefaultState();
                fonts.SelectedIndex = -1;
                form.SaveSettings();
            }
        }
    }
}
