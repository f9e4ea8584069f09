using DXP;

namespace SDKImporter
{
    /// <summary>
    /// The host client of this session, and the servers and document kinds reached through it.
    /// </summary>
    internal static class GlobalVars
    {
        public static IClient Client { get; set; }

        public static global::PCB.IPCB_ServerInterface PCBServer
        {
            get { return Client.GetServerModuleByName("PCB") as global::PCB.IPCB_ServerInterface; }
        }

        public static global::SCH.ISch_ServerInterface SCHServer
        {
            get { return Client.GetServerModuleByName("SCH") as global::SCH.ISch_ServerInterface; }
        }

        /// <summary>
        /// The default file extension, without the dot, of a host document kind such as "PCB".
        /// </summary>
        public static string DocumentKindExtension(string documentKind)
        {
            return Client.GetDefaultExtensionForDocumentKind(documentKind);
        }
    }
}
