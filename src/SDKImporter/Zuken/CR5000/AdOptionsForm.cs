/*
 * An options page for the CR5000 importer that shows logging, schematic and PCB settings and moves
 * them to and from an ImporterOptions object. DataManager loads preferences into an
 * ImporterOptions, passes it here through UpdateStoredOptions and then calls the Read methods to
 * fill the controls. Saving runs the Save methods and hands the same object back. That stored
 * object is the baseline GetModifiedImpl compares against and ClearModified restores from.
 */
using DevExpress.XtraEditors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace SDKImporter.Zuken.CR5000
{
    public class AdOptionsForm : DXP.OptionsForm
    {
        private CheckBox checkBoxLogEvents;
        private CheckBox checkBoxLogWarnings;
        private CheckBox checkBoxLogErrors;
        private LabelControl labelControl2;
        private Label labelFont;
        private ComboBox comboBoxFonts;
        private TextEdit textBoxTestPointNames;
        private Label labelPCBTestpointNames;
        private LabelControl labelControl5;
        private CheckBox checkBoxRecognizePowerPorts;
        private CheckBox checkBoxForcePassivePinTypes;
        private LabelControl labelControl3;
        private CheckBox checkBoxRecognizeProbes;
        private TextEdit textBoxProbesNames;
        private Label labelSchematicProbeNames;
        private TextEdit textBoxPowerPortsNames;
        private Panel panel1;
        private Panel panel3;
        private Panel panel2;
        private Panel panel4;
        private Panel panel5;
        private Panel panel6;
        private Panel panel7;
        private Label labelPortNames;
        /// <summary>
        /// Baseline set only by UpdateStoredOptions; it stays null until a load or save has run,
        /// and GetModifiedImpl and ClearModified check for that.
        /// </summary>
        private ImporterOptions optionsStorage;

        /// <summary>
        /// Placeholder put first in the font list; selecting it stands for an empty FontName, which
        /// the Read and Save methods map in both directions.
        /// </summary>
        private string defaultFontName = "Default Altium Font";

        public AdOptionsForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each call builds a new DataManager with its own new ImporterOptions, so the load and
        /// save paths below do not share one options object.
        /// </summary>
        protected override DXP.IOptionsFormDataManager CreateDataManager()
        {
            return new DataManager(this);
        }

        /// <summary>
        /// Three undocked panels sit at fixed heights 0, 125 and 300. Inside each, Top-docked
        /// controls end up with the last one added at the top, so the Controls.Add calls run in
        /// reverse of the on-screen order.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBoxLogEvents = new System.Windows.Forms.CheckBox();
            this.checkBoxLogWarnings = new System.Windows.Forms.CheckBox();
            this.checkBoxLogErrors = new System.Windows.Forms.CheckBox();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.textBoxPowerPortsNames = new DevExpress.XtraEditors.TextEdit();
            this.labelPortNames = new System.Windows.Forms.Label();
            this.textBoxProbesNames = new DevExpress.XtraEditors.TextEdit();
            this.labelSchematicProbeNames = new System.Windows.Forms.Label();
            this.checkBoxRecognizeProbes = new System.Windows.Forms.CheckBox();
            this.checkBoxRecognizePowerPorts = new System.Windows.Forms.CheckBox();
            this.checkBoxForcePassivePinTypes = new System.Windows.Forms.CheckBox();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelFont = new System.Windows.Forms.Label();
            this.comboBoxFonts = new System.Windows.Forms.ComboBox();
            this.textBoxTestPointNames = new DevExpress.XtraEditors.TextEdit();
            this.labelPCBTestpointNames = new System.Windows.Forms.Label();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPowerPortsNames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProbesNames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTestPointNames.Properties)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxLogEvents
            // 
            this.checkBoxLogEvents.AutoSize = true;
            this.checkBoxLogEvents.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxLogEvents.Location = new System.Drawing.Point(0, 29);
            this.checkBoxLogEvents.Margin = new System.Windows.Forms.Padding(16);
            this.checkBoxLogEvents.Name = "checkBoxLogEvents";
            this.checkBoxLogEvents.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.checkBoxLogEvents.Size = new System.Drawing.Size(679, 25);
            this.checkBoxLogEvents.TabIndex = 14;
            this.checkBoxLogEvents.Text = "Log All Events";
            this.checkBoxLogEvents.UseVisualStyleBackColor = true;
            // 
            // checkBoxLogWarnings
            // 
            this.checkBoxLogWarnings.AutoSize = true;
            this.checkBoxLogWarnings.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxLogWarnings.Location = new System.Drawing.Point(0, 54);
            this.checkBoxLogWarnings.Name = "checkBoxLogWarnings";
            this.checkBoxLogWarnings.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.checkBoxLogWarnings.Size = new System.Drawing.Size(679, 25);
            this.checkBoxLogWarnings.TabIndex = 13;
            this.checkBoxLogWarnings.Text = "Log All Warnings";
            this.checkBoxLogWarnings.UseVisualStyleBackColor = true;
            // 
            // checkBoxLogErrors
            // 
            this.checkBoxLogErrors.AutoSize = true;
            this.checkBoxLogErrors.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxLogErrors.Location = new System.Drawing.Point(0, 79);
            this.checkBoxLogErrors.Name = "checkBoxLogErrors";
            this.checkBoxLogErrors.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.checkBoxLogErrors.Size = new System.Drawing.Size(679, 25);
            this.checkBoxLogErrors.TabIndex = 12;
            this.checkBoxLogErrors.Text = "Log All Errors";
            this.checkBoxLogErrors.UseVisualStyleBackColor = true;
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl2.Appearance.Options.UseBackColor = true;
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControl2.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.TopLeft;
            this.labelControl2.LineLocation = DevExpress.XtraEditors.LineLocation.Bottom;
            this.labelControl2.Location = new System.Drawing.Point(0, 0);
            this.labelControl2.Margin = new System.Windows.Forms.Padding(8);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Padding = new System.Windows.Forms.Padding(8);
            this.labelControl2.Size = new System.Drawing.Size(679, 29);
            this.labelControl2.TabIndex = 11;
            this.labelControl2.Text = "General Settings";
            // 
            // textBoxPowerPortsNames
            // 
            this.textBoxPowerPortsNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxPowerPortsNames.Location = new System.Drawing.Point(16, 4);
            this.textBoxPowerPortsNames.Name = "textBoxPowerPortsNames";
            this.textBoxPowerPortsNames.Size = new System.Drawing.Size(647, 20);
            this.textBoxPowerPortsNames.TabIndex = 34;
            // 
            // labelPortNames
            // 
            this.labelPortNames.AutoSize = true;
            this.labelPortNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelPortNames.Location = new System.Drawing.Point(0, 58);
            this.labelPortNames.Name = "labelPortNames";
            this.labelPortNames.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.labelPortNames.Size = new System.Drawing.Size(255, 21);
            this.labelPortNames.TabIndex = 33;
            this.labelPortNames.Text = "Power Ports names (separated by semicolons)";
            // 
            // textBoxProbesNames
            // 
            this.textBoxProbesNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxProbesNames.Location = new System.Drawing.Point(16, 4);
            this.textBoxProbesNames.Name = "textBoxProbesNames";
            this.textBoxProbesNames.Size = new System.Drawing.Size(647, 20);
            this.textBoxProbesNames.TabIndex = 32;
            // 
            // labelSchematicProbeNames
            // 
            this.labelSchematicProbeNames.AutoSize = true;
            this.labelSchematicProbeNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelSchematicProbeNames.Location = new System.Drawing.Point(0, 144);
            this.labelSchematicProbeNames.Name = "labelSchematicProbeNames";
            this.labelSchematicProbeNames.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.labelSchematicProbeNames.Size = new System.Drawing.Size(231, 21);
            this.labelSchematicProbeNames.TabIndex = 31;
            this.labelSchematicProbeNames.Text = "Probes names (separated by semicolons)";
            // 
            // checkBoxRecognizeProbes
            // 
            this.checkBoxRecognizeProbes.AutoSize = true;
            this.checkBoxRecognizeProbes.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxRecognizeProbes.Location = new System.Drawing.Point(0, 107);
            this.checkBoxRecognizeProbes.Name = "checkBoxRecognizeProbes";
            this.checkBoxRecognizeProbes.Padding = new System.Windows.Forms.Padding(16, 16, 16, 4);
            this.checkBoxRecognizeProbes.Size = new System.Drawing.Size(679, 37);
            this.checkBoxRecognizeProbes.TabIndex = 30;
            this.checkBoxRecognizeProbes.Text = "Recognize Probes";
            this.checkBoxRecognizeProbes.UseVisualStyleBackColor = true;
            this.checkBoxRecognizeProbes.CheckStateChanged += new System.EventHandler(this.CheckBox_RecognizeProbes_CheckStateChanged);
            // 
            // checkBoxRecognizePowerPorts
            // 
            this.checkBoxRecognizePowerPorts.AutoSize = true;
            this.checkBoxRecognizePowerPorts.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxRecognizePowerPorts.Location = new System.Drawing.Point(0, 29);
            this.checkBoxRecognizePowerPorts.Name = "checkBoxRecognizePowerPorts";
            this.checkBoxRecognizePowerPorts.Padding = new System.Windows.Forms.Padding(16, 8, 16, 4);
            this.checkBoxRecognizePowerPorts.Size = new System.Drawing.Size(679, 29);
            this.checkBoxRecognizePowerPorts.TabIndex = 29;
            this.checkBoxRecognizePowerPorts.Text = "Recognize Power Ports";
            this.checkBoxRecognizePowerPorts.UseVisualStyleBackColor = true;
            this.checkBoxRecognizePowerPorts.CheckStateChanged += new System.EventHandler(this.CheckBox_RecognizePowerPorts_CheckStateChanged);
            // 
            // checkBoxForcePassivePinTypes
            // 
            this.checkBoxForcePassivePinTypes.AutoSize = true;
            this.checkBoxForcePassivePinTypes.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxForcePassivePinTypes.Location = new System.Drawing.Point(0, 32);
            this.checkBoxForcePassivePinTypes.Name = "checkBoxForcePassivePinTypes";
            this.checkBoxForcePassivePinTypes.Padding = new System.Windows.Forms.Padding(16, 8, 16, 4);
            this.checkBoxForcePassivePinTypes.Size = new System.Drawing.Size(679, 29);
            this.checkBoxForcePassivePinTypes.TabIndex = 28;
            this.checkBoxForcePassivePinTypes.Text = "Force passive pin types";
            this.checkBoxForcePassivePinTypes.UseVisualStyleBackColor = true;
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl3.Appearance.Options.UseBackColor = true;
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
            this.labelControl3.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControl3.LineLocation = DevExpress.XtraEditors.LineLocation.Top;
            this.labelControl3.Location = new System.Drawing.Point(0, 0);
            this.labelControl3.Margin = new System.Windows.Forms.Padding(8);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Padding = new System.Windows.Forms.Padding(8);
            this.labelControl3.Size = new System.Drawing.Size(679, 32);
            this.labelControl3.TabIndex = 27;
            this.labelControl3.Text = "Schematic Import Options";
            // 
            // labelFont
            // 
            this.labelFont.AutoSize = true;
            this.labelFont.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelFont.Location = new System.Drawing.Point(0, 108);
            this.labelFont.Name = "labelFont";
            this.labelFont.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.labelFont.Size = new System.Drawing.Size(60, 21);
            this.labelFont.TabIndex = 29;
            this.labelFont.Text = "Font";
            // 
            // comboBoxFonts
            // 
            this.comboBoxFonts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxFonts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFonts.FormattingEnabled = true;
            this.comboBoxFonts.Location = new System.Drawing.Point(16, 4);
            this.comboBoxFonts.Name = "comboBoxFonts";
            this.comboBoxFonts.Size = new System.Drawing.Size(647, 21);
            this.comboBoxFonts.TabIndex = 28;
            // 
            // textBoxTestPointNames
            // 
            this.textBoxTestPointNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTestPointNames.Location = new System.Drawing.Point(16, 4);
            this.textBoxTestPointNames.Margin = new System.Windows.Forms.Padding(16);
            this.textBoxTestPointNames.Name = "textBoxTestPointNames";
            this.textBoxTestPointNames.Size = new System.Drawing.Size(647, 20);
            this.textBoxTestPointNames.TabIndex = 27;
            // 
            // labelPCBTestpointNames
            // 
            this.labelPCBTestpointNames.AutoSize = true;
            this.labelPCBTestpointNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelPCBTestpointNames.Location = new System.Drawing.Point(0, 61);
            this.labelPCBTestpointNames.Name = "labelPCBTestpointNames";
            this.labelPCBTestpointNames.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.labelPCBTestpointNames.Size = new System.Drawing.Size(242, 21);
            this.labelPCBTestpointNames.TabIndex = 26;
            this.labelPCBTestpointNames.Text = "Testpoint names (separated by semicolons)";
            this.labelPCBTestpointNames.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelControl5
            // 
            this.labelControl5.AllowHtmlTextInToolTip = DevExpress.Utils.DefaultBoolean.False;
            this.labelControl5.Appearance.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl5.Appearance.Options.UseBackColor = true;
            this.labelControl5.Appearance.Options.UseFont = true;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl5.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelControl5.LineLocation = DevExpress.XtraEditors.LineLocation.Top;
            this.labelControl5.Location = new System.Drawing.Point(0, 0);
            this.labelControl5.Margin = new System.Windows.Forms.Padding(8);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Padding = new System.Windows.Forms.Padding(8);
            this.labelControl5.Size = new System.Drawing.Size(679, 29);
            this.labelControl5.TabIndex = 25;
            this.labelControl5.Text = "PCB Import Options";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Controls.Add(this.labelSchematicProbeNames);
            this.panel1.Controls.Add(this.checkBoxRecognizeProbes);
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Controls.Add(this.labelPortNames);
            this.panel1.Controls.Add(this.checkBoxRecognizePowerPorts);
            this.panel1.Controls.Add(this.labelControl5);
            this.panel1.Location = new System.Drawing.Point(0, 300);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(679, 200);
            this.panel1.TabIndex = 35;
            // 
            // panel4
            // 
            this.panel4.AutoSize = true;
            this.panel4.Controls.Add(this.textBoxProbesNames);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 165);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.panel4.Size = new System.Drawing.Size(679, 28);
            this.panel4.TabIndex = 34;
            // 
            // panel5
            // 
            this.panel5.AutoSize = true;
            this.panel5.Controls.Add(this.textBoxPowerPortsNames);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 79);
            this.panel5.Name = "panel5";
            this.panel5.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.panel5.Size = new System.Drawing.Size(679, 28);
            this.panel5.TabIndex = 35;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panel6);
            this.panel3.Controls.Add(this.labelFont);
            this.panel3.Controls.Add(this.panel7);
            this.panel3.Controls.Add(this.labelPCBTestpointNames);
            this.panel3.Controls.Add(this.checkBoxForcePassivePinTypes);
            this.panel3.Controls.Add(this.labelControl3);
            this.panel3.Location = new System.Drawing.Point(0, 125);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(679, 175);
            this.panel3.TabIndex = 36;
            this.panel3.Text = "panel3";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.comboBoxFonts);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(0, 129);
            this.panel6.Name = "panel6";
            this.panel6.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.panel6.Size = new System.Drawing.Size(679, 26);
            this.panel6.TabIndex = 30;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.textBoxTestPointNames);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(0, 82);
            this.panel7.Name = "panel7";
            this.panel7.Padding = new System.Windows.Forms.Padding(16, 4, 16, 4);
            this.panel7.Size = new System.Drawing.Size(679, 26);
            this.panel7.TabIndex = 31;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.checkBoxLogErrors);
            this.panel2.Controls.Add(this.checkBoxLogWarnings);
            this.panel2.Controls.Add(this.checkBoxLogEvents);
            this.panel2.Controls.Add(this.labelControl2);
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(679, 125);
            this.panel2.TabIndex = 37;
            // 
            // AdOptionsForm
            // 
            this.ClientSize = new System.Drawing.Size(679, 562);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.KeyPreview = true;
            this.Name = "AdOptionsForm";
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPowerPortsNames.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProbesNames.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTestPointNames.Properties)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Pushes the control values out through a newly created DataManager, passing no file list.
        /// </summary>
        protected override void GetStateControlsImpl()
        {
            CreateDataManager().SaveSettingsToFiles( null );
        }

        /// <summary>
        /// Reloads every control from the stored baseline so the page matches it again; this also
        /// rebuilds the font list.
        /// </summary>
        protected override void ClearModified() 
        {
            if ( optionsStorage != null )
            {
                ReadGeneralOptions( optionsStorage );
                ReadPCBAndSchematicOptions( optionsStorage );
            }
        }

        /// <summary>
        /// Starts a load through a new DataManager, which replaces optionsStorage with the object
        /// it just loaded.
        /// </summary>
        protected override void SetStateControlsImpl()
        {
            CreateDataManager().LoadSettingsFromFiles( "", "" );
        }

        /// <summary>
        /// Changes controls only and leaves optionsStorage untouched, so GetModifiedImpl then
        /// reports a change wherever these values differ from the stored ones. The text boxes are
        /// enabled by hand to match the ticked boxes.
        /// </summary>
        protected override void SetDefaultStateImpl()
        {
            this.checkBoxLogErrors.Checked = true;
            this.checkBoxLogWarnings.Checked = true;
            this.checkBoxLogEvents.Checked = false;
            this.checkBoxForcePassivePinTypes.Checked = true;
            this.checkBoxRecognizePowerPorts.Checked = true;
            this.checkBoxRecognizeProbes.Checked = true;
            this.textBoxPowerPortsNames.Enabled = true;
            this.textBoxProbesNames.Enabled = true;
            this.textBoxPowerPortsNames.Text = "VCC;VDD;ANPOL;POT3;ground2;GND";
            this.textBoxTestPointNames.Text = "ICT--POINT;C_TESTPOINT;C_PA";
            this.textBoxProbesNames.Text = "TestSym";
            this.comboBoxFonts.SelectedItem = "Gill Sans MT Condensed";
        }

        /// <summary>
        /// Returns true when the selected font equals the stored font name, with an empty stored
        /// name read as the placeholder; e.g. stored "" with the placeholder selected gives true.
        /// It reads optionsStorage without a check, so it relies on the caller's null guard.
        /// </summary>
        private bool IsDefaultFontName()
        {
            string defaultFontNameString;

            if ( String.IsNullOrEmpty( this.optionsStorage.FontName ) )
            {
                defaultFontNameString = this.defaultFontName;
            }
            else
            {
                defaultFontNameString = this.optionsStorage.FontName;
            }

            return this.comboBoxFonts.SelectedItem as String == defaultFontNameString;
        }

        /// <summary>
        /// False while no baseline is stored; the &amp;&amp; stops evaluation before
        /// IsDefaultFontName can touch a null optionsStorage. The Enabled comparisons catch a text
        /// box whose state no longer mirrors its check box.
        /// </summary>
        protected override bool GetModifiedImpl()
        {
            return optionsStorage != null &&
                   (
                   checkBoxLogErrors.Checked != optionsStorage.ReportOption.Get_LogAllErrors() ||
                   checkBoxLogWarnings.Checked != optionsStorage.ReportOption.Get_LogAllWarnings() ||
                   checkBoxLogEvents.Checked != optionsStorage.ReportOption.Get_LogAllEvents() ||
                   checkBoxForcePassivePinTypes.Checked != optionsStorage.ForcePassivePinTypes ||
                   checkBoxRecognizePowerPorts.Checked != optionsStorage.RecognizePowerPorts ||
                   textBoxPowerPortsNames.Text != optionsStorage.PowerPortsNames ||
                   textBoxPowerPortsNames.Enabled != optionsStorage.RecognizePowerPorts ||
                   checkBoxRecognizeProbes.Checked != optionsStorage.RecognizeProbes ||
                   textBoxProbesNames.Text != optionsStorage.ProbesNames ||
                   textBoxProbesNames.Enabled != optionsStorage.RecognizeProbes ||
                   textBoxTestPointNames.Text != optionsStorage.TestPointNames ||
                   !IsDefaultFontName()
                   );
        }

        protected override int GetNotificationCodeImpl()
        {
            return (-1);
        }

        /// <summary>
        /// Keeps the names box usable only while its check box is ticked; GetModifiedImpl counts a
        /// mismatch between the two as a change.
        /// </summary>
        private void CheckBox_RecognizePowerPorts_CheckStateChanged( object sender, EventArgs e )
        {
            this.textBoxPowerPortsNames.Enabled = checkBoxRecognizePowerPorts.Checked;
        }

        private void CheckBox_RecognizeProbes_CheckStateChanged( object sender, EventArgs e )
        {
            this.textBoxProbesNames.Enabled = checkBoxRecognizeProbes.Checked;
        }

        public void ReadGeneralOptions( ImporterOptions options )
        {
            checkBoxLogErrors.Checked = options.ReportOption.Get_LogAllErrors();
            checkBoxLogWarnings.Checked = options.ReportOption.Get_LogAllWarnings();
            checkBoxLogEvents.Checked = options.ReportOption.Get_LogAllEvents();
        }

        /// <summary>
        /// The font selection is set last because the list is cleared and refilled first: the
        /// placeholder at index 0, then each installed family name.
        /// </summary>
        public void ReadPCBAndSchematicOptions( ImporterOptions options )
        {
            checkBoxForcePassivePinTypes.Checked = options.ForcePassivePinTypes;
            checkBoxRecognizePowerPorts.Checked = options.RecognizePowerPorts;
            textBoxPowerPortsNames.Text = options.PowerPortsNames;
            textBoxPowerPortsNames.Enabled = options.RecognizePowerPorts;
            checkBoxRecognizeProbes.Checked = options.RecognizeProbes;
            textBoxProbesNames.Text = options.ProbesNames;
            textBoxProbesNames.Enabled = options.RecognizeProbes;
            textBoxTestPointNames.Text = options.TestPointNames;

            comboBoxFonts.Items.Clear();

            comboBoxFonts.Items.Add( this.defaultFontName );

            InstalledFontCollection installedFonts = new InstalledFontCollection();

            foreach ( FontFamily fontFamily in installedFonts.Families )
            {
                comboBoxFonts.Items.Add( fontFamily.Name );
            }
            installedFonts.Dispose();

            if ( String.IsNullOrEmpty( options.FontName ) )
            {
                comboBoxFonts.SelectedItem = this.defaultFontName;
            }
            else
            {
                comboBoxFonts.SelectedItem = options.FontName;
            }
        }

        public void SaveGeneralOptions( ImporterOptions options )
        {
            options.ReportOption.Set_LogAllErrors( checkBoxLogErrors.Checked );
            options.ReportOption.Set_LogAllWarnings( checkBoxLogWarnings.Checked );
            options.ReportOption.Set_LogAllEvents( checkBoxLogEvents.Checked );
            options.SavePreferences();
        }

        public void SavePCBAndSchematicOptions( ImporterOptions options )
        {
            options.ForcePassivePinTypes = checkBoxForcePassivePinTypes.Checked;
            options.RecognizePowerPorts = checkBoxRecognizePowerPorts.Checked;
            options.PowerPortsNames = textBoxPowerPortsNames.Text;
            options.RecognizeProbes = checkBoxRecognizeProbes.Checked;
            options.ProbesNames = textBoxProbesNames.Text;
            options.TestPointNames = textBoxTestPointNames.Text;

            // The placeholder maps back to an empty FontName, mirroring the read path.
            if ( comboBoxFonts.SelectedItem as String == defaultFontName )
            {
                options.FontName = String.Empty;
            }
            else
            {
                options.FontName = comboBoxFonts.SelectedItem as String;
            }
            options.SavePreferences();
        }

        /// <summary>
        /// Sets the baseline that GetModifiedImpl and ClearModified read; DataManager calls it
        /// after both loading and saving.
        /// </summary>
        public void UpdateStoredOptions( ImporterOptions options )
        {
            optionsStorage = options;
        }
    }
}
