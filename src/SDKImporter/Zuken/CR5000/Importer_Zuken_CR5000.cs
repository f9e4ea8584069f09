/*
 * A DXP server module exposed to COM through an automatic dispatch interface. It stores the client
 * in the shared GlobalVars at construction, creates no documents and registers no commands. It
 * registers one options page under the key "ZukenCR5000", and each call of that page's creator
 * builds an OptionsPage around a new AdOptionsForm.
 */
using System.Runtime.InteropServices;
using DXP;


namespace SDKImporter.Zuken.CR5000
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Importer_Zuken_CR5000 : ServerModule
    {
        public Importer_Zuken_CR5000(IClient argClient)
            : base(argClient, "Importer_Zuken_CR5000")
        {
            GlobalVars.Client = argClient;
        }

        #region ServerModule overrides
        protected override IServerDocument NewDocumentInstance(string kind, string fileName)
        {
            return null;
        }

        protected override void InitializeCommands()
        {
        }

        protected override void RegisterOptionsPages()
        {
            base.RegisterOptionsPageCreator("ZukenCR5000", new DelegateCreateOptionsPage(CreateOptionsPage));
        }
        #endregion

        #region Custom page creator
        private IOptionsPage CreateOptionsPage()
        {
            return new OptionsPage(new AdOptionsForm());
        }
        #endregion
    }
}
