/*
 * Connects the options form to stored preferences: each instance owns one ImporterOptions and
 * either loads preferences into it and fills the form, or copies the form's values into it and
 * saves them.
 */
using System.Windows.Forms;

namespace SDKImporter.Zuken.CR5000
{
    public class DataManager : DXP.OptionsFormDataManager
    {
        private ImporterOptions options;
        private AdOptionsForm form;

        public DataManager( AdOptionsForm form )
        {
            this.options = new ImporterOptions();
            this.form = form;
        }

        protected override void LoadSettingsFromFilesImpl( DXP.IStrings argSettingsFiles, string argDocumentsInstallPath )
        {
            options.LoadPreferences();

            form.UpdateStoredOptions( options );
            form.ReadGeneralOptions( options );
            form.ReadPCBAndSchematicOptions( options );
        }

        protected override void SaveSettingsToFilesImpl( DXP.IStrings settingsFiles )
        {
            form.SaveGeneralOptions( options );
            form.SavePCBAndSchematicOptions( options );
            // Passed after saving, so GetModifiedImpl then compares against the values just
            // written.
            form.UpdateStoredOptions( options );
            options.SavePreferences();
        }
    }
}
