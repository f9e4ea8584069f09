/*
 * Holds the Zuken CR5000 importer settings and stores them through a preferences manager created
 * with the name "Importer_Zuken". The constructor builds the report option, the manager and two
 * empty layer maps, then calls LoadPreferences, which reads every value with a default and fills
 * the layer maps. SavePreferences writes the same keys back to the same sections, so a save
 * followed by a load gives back the same values. The test point, probe and power port names are
 * kept as lists, exposed as semicolon-joined strings, and matched by name with SameText.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SDKImporter.Zuken.CR5000.PCB;

namespace SDKImporter.Zuken.CR5000
{
    public class ImporterOptions
    {
        public global::PCB.ILogReportOption ReportOption { get; set; }
        public bool ForcePassivePinTypes { get; set; }
        public bool RecognizePowerPorts { get; set; }
        public bool RecognizeProbes { get; set; }
        /// <summary>
        /// Keys are the parameter names found in the BoardLayerMap section and values are the
        /// layers parsed from them; only the constructor assigns the dictionary, but its contents
        /// can be changed freely and are written back by SaveLayersMapping.
        /// </summary>
        public Dictionary<string, global::PCB.V7_Layer> BoardLayerMap { get; private set; }
        public Dictionary<string, global::PCB.V7_Layer> FootprintLayerMap { get; private set; }
        public string FontName { get; set; }

        private List<String> testPointsNames;
        /// <summary>
        /// The setter splits on ';', so "A;B" gives ["A", "B"], "" gives one empty entry and "A;;A"
        /// keeps both copies of A. The getter joins the list again and needs it to be assigned,
        /// which LoadPreferences does during construction.
        /// </summary>
        public string TestPointNames
        {
            get { return String.Join(";", testPointsNames); }
            set { testPointsNames = value.Split(';').ToList(); }
        }
        private List<String> probesNames;
        public string ProbesNames
        {
            get { return String.Join(";", probesNames); }
            set { probesNames = value.Split(';').ToList(); }
        }
        private List<String> powerPortsNames;
        public string PowerPortsNames
        {
            get { return String.Join(";", powerPortsNames); }
            set { powerPortsNames = value.Split(';').ToList(); }
        }

        #region Registry Section, Params
        /// <summary>
        /// These section and parameter names are the keys into the preference store, so
        /// LoadPreferences and SavePreferences have to use the same pairs for values to round-trip.
        /// </summary>
        private string sectionNameLog = "Log";
        private string sectionNamePCB = "PCB";
        private string sectionNameSCH = "SCH";

        private string paramNameLogAllErrors = "LogAllErrors";
        private string paramNameLogAllWarning = "LogAllWarnings";
        private string paramNameLogAllEvents = "LogAllEvents";
        private string paramNameTestpointsNames = "TestpointsNames";
        private string paramNameProbesNames = "ProbesNames";
        private string paramNamePowerPortsNames = "PowerPortsNames";
        private string paramNameForcePassivePinTypes = "ForcePassivePinTypes";
        private string paramNameRecognizePowerPorts = "RecognizePowerPorts";
        private string paramNameRecognizeProbes = "RecognizeProbes";
        private string paramNameDontShowWarningTooManyMechanicalLayers = "DontShowWarningTooManyMechanicalLayers";
        private string sectionNameBoardLayerMap = "BoardLayerMap";
        private string sectionNameFootprintLayerMap = "FootprintLayerMap";
        private string paramNameFont = "Font";
        #endregion

        /// <summary>
        /// A null or empty name, or a list that was never assigned, returns false before the list
        /// is scanned. With the default list "ICT--POINT;C_TESTPOINT;C_PA", a name matches when
        /// SameText accepts it against one of these three entries.
        /// </summary>
        public bool IsTestpoint(string name)
        {
            return !String.IsNullOrEmpty(name) &&
                   testPointsNames != null &&
                   testPointsNames.Any(str => str.SameText(name));
        }
        public bool IsProbe(string name)
        {
            return !String.IsNullOrEmpty(name) &&
                   probesNames != null &&
                   probesNames.Any(str => str.SameText(name));
        }

        /// <summary>
        /// The name is added only when SameText matches no existing entry, so repeated calls add it
        /// once. The list must already be assigned, which the constructor ensures. The change
        /// reaches the store only when SavePreferences writes ProbesNames.
        /// </summary>
        public void AddProbe(string name)
        {
            if (!probesNames.Any(str => str.SameText(name)))
                probesNames.Add(name);     
        }

        /// <summary>
        /// Works the same way as AddProbe, on the power port list, and is stored under
        /// PowerPortsNames in the SCH section.
        /// </summary>
        public void AddVccPowerPort(string name)
        {
            if (!powerPortsNames.Any(str => str.SameText(name)))
                powerPortsNames.Add(name);
        }

        public bool IsPowerPort(string name)
        {
            return !String.IsNullOrEmpty(name) &&
                   powerPortsNames != null &&
                   powerPortsNames.Any(str => str.SameText(name));
        }

        /// <summary>
        /// Order matters here: the manager and both maps have to exist before LoadPreferences runs,
        /// because it reads through the manager and LoadLayersMapping writes into the maps.
        /// </summary>
        public ImporterOptions()
        {
            ReportOption = new SDKImporter.LogReport.LogReportOption();
            PreferencesManager = new Preferences.PreferencesManager("", "Importer_Zuken");
            BoardLayerMap = new Dictionary<string, global::PCB.V7_Layer>();
            FootprintLayerMap = new Dictionary<string, global::PCB.V7_Layer>();
            LoadPreferences();
        }

        private Preferences.PreferencesManager PreferencesManager { get; set; }
        public bool DontShowWarningTooManyMechanicalLayers { get; set; }

        /// <summary>
        /// Each read passes a default as its third argument. Calling this again replaces the flags
        /// and name lists. The layer maps are not cleared first, so entries whose keys are missing
        /// from the store are kept.
        /// </summary>
        public void LoadPreferences()
        {
            ReportOption.Set_LogAllErrors(PreferencesManager.ReadBool(sectionNameLog, paramNameLogAllErrors, true));
            ReportOption.Set_LogAllWarnings(PreferencesManager.ReadBool(sectionNameLog, paramNameLogAllWarning, true));
            ReportOption.Set_LogAllEvents(PreferencesManager.ReadBool(sectionNameLog, paramNameLogAllEvents, false));
            ForcePassivePinTypes = PreferencesManager.ReadBool(sectionNameSCH, paramNameForcePassivePinTypes, true);
            RecognizePowerPorts = PreferencesManager.ReadBool(sectionNameSCH, paramNameRecognizePowerPorts, true);
            RecognizeProbes = PreferencesManager.ReadBool(sectionNameSCH, paramNameRecognizeProbes, true);
            // Probe and power port names are read from the SCH section, test point names from the
            // PCB section, where SavePreferences writes them.
            ProbesNames = PreferencesManager.ReadString(sectionNameSCH, paramNameProbesNames, "TestSym");
            PowerPortsNames = PreferencesManager.ReadString(sectionNameSCH, paramNamePowerPortsNames, "VCC;VDD;ANPOL;POT3;ground2;GND");
            TestPointNames =  PreferencesManager.ReadString(sectionNamePCB, paramNameTestpointsNames, "ICT--POINT;C_TESTPOINT;C_PA");
            DontShowWarningTooManyMechanicalLayers = PreferencesManager.ReadBool(sectionNamePCB, paramNameDontShowWarningTooManyMechanicalLayers, false);
            FontName = PreferencesManager.ReadString(sectionNamePCB, paramNameFont, "Gill Sans MT Condensed");
            LoadLayersMapping();
        }

        /// <summary>
        /// The name lists are stored as their joined strings, and the layer maps are written last
        /// through SaveLayersMapping.
        /// </summary>
        public void SavePreferences() 
        {
            PreferencesManager.WriteBool(sectionNameLog, paramNameLogAllErrors, ReportOption.Get_LogAllErrors());
            PreferencesManager.WriteBool(sectionNameLog, paramNameLogAllWarning, ReportOption.Get_LogAllWarnings());
            PreferencesManager.WriteBool(sectionNameLog, paramNameLogAllEvents, ReportOption.Get_LogAllEvents());
            PreferencesManager.WriteBool(sectionNameSCH, paramNameForcePassivePinTypes, ForcePassivePinTypes);
            PreferencesManager.WriteBool(sectionNameSCH, paramNameRecognizePowerPorts, RecognizePowerPorts);
            PreferencesManager.WriteBool(sectionNameSCH, paramNameRecognizeProbes, RecognizeProbes);
            PreferencesManager.WriteString(sectionNameSCH, paramNameProbesNames, ProbesNames);
            PreferencesManager.WriteString(sectionNameSCH, paramNamePowerPortsNames, PowerPortsNames);
            PreferencesManager.WriteString(sectionNamePCB, paramNameTestpointsNames, TestPointNames);
            PreferencesManager.WriteBool(sectionNamePCB, paramNameDontShowWarningTooManyMechanicalLayers, DontShowWarningTooManyMechanicalLayers);
            PreferencesManager.WriteString(sectionNamePCB, paramNameFont, FontName);
            SaveLayersMapping();
        }

        /// <summary>
        /// Every parameter name in each section becomes a map key. A stored value that
        /// StringToLayer turns into null adds no entry and leaves any existing entry for that key
        /// unchanged, while a parsed layer replaces it.
        /// </summary>
        private void LoadLayersMapping()
        {
            foreach (var name in PreferencesManager.GetParamNames(sectionNameBoardLayerMap))
            {
                var layer = LayerUtilites.StringToLayer(PreferencesManager.ReadString(sectionNameBoardLayerMap, name, null));
                if (layer != null)
                    BoardLayerMap[name] = layer;
            }

            foreach (var name in PreferencesManager.GetParamNames(sectionNameFootprintLayerMap))
            {
                var layer = LayerUtilites.StringToLayer(PreferencesManager.ReadString(sectionNameFootprintLayerMap, name, null));
                if (layer != null)
                    FootprintLayerMap[name] = layer;
            }
        }

        /// <summary>
        /// Each entry is written as a string from LayerToString. No stored key is ever removed
        /// here, so a mapping deleted from the dictionary stays in the store and comes back on the
        /// next load.
        /// </summary>
        private void SaveLayersMapping()
        {
            foreach (var map in BoardLayerMap)
            {
                var name = map.Key;
                var value = LayerUtilites.LayerToString(map.Value);
                PreferencesManager.WriteString(sectionNameBoardLayerMap, name, value);
            }

            foreach (var map in FootprintLayerMap)
            {
                var name = map.Key;
                var value = LayerUtilites.LayerToString(map.Value);
                PreferencesManager.WriteString(sectionNameFootprintLayerMap, name, value);
            }
        }
    }
}
