// Stand-in for the host program: server modules, their options pages and the options forms.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DXP
{
    public delegate IOptionsPage DelegateCreateOptionsPage();

    public interface IOptionsPage
    {
        OptionsForm Form { get; }
    }

    /// <summary>
    /// Opaque list of settings files.
    /// </summary>
    public interface IStrings
    {
    }

    public interface IOptionsFormDataManager
    {
        void LoadSettingsFromFiles(string argSettingsFiles, string argDocumentsInstallPath);
        void SaveSettingsToFiles(IStrings argSettingsFiles);
    }

    /// <summary>
    /// A server module registers its options pages; the host asks for a page by name.
    /// </summary>
    public abstract class ServerModule
    {
        private readonly Dictionary<string, DelegateCreateOptionsPage> pageCreators = new Dictionary<string, DelegateCreateOptionsPage>();
        private bool pagesRegistered;

        protected ServerModule(IClient argClient, string argModuleName)
        {
            Client = argClient;
            ModuleName = argModuleName;
        }

        public IClient Client { get; private set; }

        public string ModuleName { get; private set; }

        protected abstract IServerDocument NewDocumentInstance(string kind, string fileName);

        protected abstract void InitializeCommands();

        protected virtual void RegisterOptionsPages()
        {
        }

        protected void RegisterOptionsPageCreator(string pageName, DelegateCreateOptionsPage creator)
        {
            pageCreators[pageName] = creator;
        }

        /// <summary>
        /// Registers the module's pages on first use, then builds the page registered under the
        /// name; null when no page has that name.
        /// </summary>
        public IOptionsPage CreateOptionsPage(string pageName)
        {
            if (!pagesRegistered)
            {
                RegisterOptionsPages();
                pagesRegistered = true;
            }
            DelegateCreateOptionsPage creator;
            return pageCreators.TryGetValue(pageName, out creator) ? creator() : null;
        }
    }

    public class OptionsPage : IOptionsPage
    {
        public OptionsPage(OptionsForm form)
        {
            Form = form;
        }

        public OptionsForm Form { get; private set; }
    }

    /// <summary>
    /// The form of an options page. The host drives it through the public methods, which call the
    /// hooks the page overrides.
    /// </summary>
    public abstract class OptionsForm : Form
    {
        protected abstract IOptionsFormDataManager CreateDataManager();

        protected abstract void GetStateControlsImpl();

        protected abstract void ClearModified();

        protected abstract void SetStateControlsImpl();

        protected abstract void SetDefaultStateImpl();

        protected abstract bool GetModifiedImpl();

        protected abstract int GetNotificationCodeImpl();

        /// <summary>
        /// Fills the controls from the stored settings.
        /// </summary>
        public void LoadSettings()
        {
            SetStateControlsImpl();
        }

        /// <summary>
        /// Stores the settings shown in the controls.
        /// </summary>
        public void SaveSettings()
        {
            GetStateControlsImpl();
        }

        public void SetDefaultState()
        {
            SetDefaultStateImpl();
        }

        public bool GetModified()
        {
            return GetModifiedImpl();
        }
    }

    public abstract class OptionsFormDataManager : IOptionsFormDataManager
    {
        /// <summary>
        /// The list of settings files is not passed on: the hook gets null for it.
        /// </summary>
        public void LoadSettingsFromFiles(string argSettingsFiles, string argDocumentsInstallPath)
        {
            LoadSettingsFromFilesImpl(null, argDocumentsInstallPath);
        }

        public void SaveSettingsToFiles(IStrings argSettingsFiles)
        {
            SaveSettingsToFilesImpl(argSettingsFiles);
        }

        protected abstract void LoadSettingsFromFilesImpl(IStrings argSettingsFiles, string argDocumentsInstallPath);

        protected abstract void SaveSettingsToFilesImpl(IStrings argSettingsFiles);
    }
}
