/*
 * Stores the host client in GlobalVars before building the importer controller with new
 * ImporterOptions, so code run from the controller can reach the client.
 */
using System.Runtime.InteropServices;
using DXP;
using SDKImporter.Zuken.CR5000;
namespace SDKImporter
{
    [ClassInterface(ClassInterfaceType.None)]
    public class ImporterEntry : IImporterEntry
    {
        public object CreateImporter(IClient client)
        {
            GlobalVars.Client = client;
            return new ImporterController_Zuken_CR5000(new ImporterOptions());
        }
    }
}
