// Stand-in for the host program: the interface of one file an importer imports.
namespace InterfaceTables
{
    public interface IImporterFile
    {
        string Get_FilePath();
        int Get_OutputFileCount();
        string Get_OutputFileNames(int argIndex);
        bool EditOptions();
        void Analyze(object argHandler);
        void Import(object argHandler, object argLogSection, string argOutputDirPath, object argProject);
    }
}
