// Stand-in for the host program: the importer interfaces a plug-in implements and their bases.
using System.Windows.Forms;

namespace DXP
{
    public interface IImporterEntry
    {
        object CreateImporter(IClient client);
    }

    public interface IImporterController
    {
        string Get_Name();
        string Get_Description();
        string GetDocKindForDocument(string argFilePath);
        bool CanImportFile(string argFilePath);
        void ImportFile(string argFilePath);
        int Get_SupportedDocKindCount();
        string Get_SupportedDocKindName(int argIndex);
        string Get_SupportedDocKindDesc(int argIndex);
        void GetMinimumSizeForDialog(out int argWidth, out int argHeight);
        void DisplayDialog(bool argShowIntro, int argX, int argY, int argWidth, int argHeight);
        object Internal_CreateImporterFile(string argFilePath);
        bool IsEnabled();
        void DestroyObject(ref object argObject);
        void PreImport(object argProject);
        void PostImport(object argProject);
        object Internal_GetLogReportOptions();
        object Internal_CreateLogReport(string argProjectPath);
    }

    /// <summary>
    /// Base of the objects a plug-in hands to the host; it adds nothing of its own.
    /// </summary>
    public class SupportService
    {
    }

    /// <summary>
    /// Base of the plug-in's interface lists; it adds nothing of its own.
    /// </summary>
    public class InterfaceList
    {
    }

    /// <summary>
    /// A dialog the host shows for a server.
    /// </summary>
    public class ServerDialog : Form
    {
    }
}
