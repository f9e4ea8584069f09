// Stand-in for the host program: the client that holds the open documents and the servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DXP
{
    public interface IClient
    {
        IServerDocument GetDocumentByPath(string path);
        void ShowDocument(IServerDocument document);
        void CloseDocument(IServerDocument document);
        IServerDocument OpenNewDocument(string kind, string name, string fileName, bool readOnly);
        object GetServerModuleByName(string moduleName);
        string GetDefaultExtensionForDocumentKind(string documentKind);
    }

    public interface IProcessLauncher
    {
        void SendMessage(string process, ref string parameters, IServerDocumentView view);
    }

    public static class IClientHelper
    {
        public static IServerDocument GetDocumentByPath(IClient client, string path)
        {
            return client.GetDocumentByPath(path);
        }

        public static IServerDocument OpenNewDocument(IClient client, string kind, string name, string fileName, bool readOnly)
        {
            return client.OpenNewDocument(kind, name, fileName, readOnly);
        }

        public static IServerDocument OpenDocument(IClient client, string kind, string fileName)
        {
            return ((Client)client).OpenDocument(kind, fileName);
        }

        public static IServerDocumentView GetCurrentView(IClient client)
        {
            var focused = ((Client)client).FocusedDocument;
            return focused != null ? focused.View : null;
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Runs a command on the document behind the view. Only "SCH:ChangeCurrentTemplate" (with
        /// FileName=...) is known; any other command throws NotSupportedException.
        /// </summary>
        public static void MessageRouterSendCommandToModule(string command, string parameters, IServerDocumentView view)
        {
            var arguments = Client.ParseParameters(parameters);
            switch (command)
            {
                case "SCH:ChangeCurrentTemplate":
                    ((SCH.SchDocumentObject)((ServerDocumentView)view).Document.Content).SetTemplate(arguments["FileName"]);
                    break;
                default:
                    throw new NotSupportedException("Unknown command: " + command);
            }
        }
    }

    /// <summary>
    /// The stand-in client: it holds the open documents (projects included), the focused document,
    /// the current project, and the PCB and schematic servers.
    /// </summary>
    public class Client : IClient, IProcessLauncher
    {
        private readonly List<ServerDocument> documents = new List<ServerDocument>();
        private readonly PCB.PcbServerObject pcbServer;
        private readonly SCH.SchServerObject schServer;

        public Client()
        {
            pcbServer = new PCB.PcbServerObject(this);
            schServer = new SCH.SchServerObject(this);
        }

        internal SCH.SchServerObject SchServer
        {
            get { return schServer; }
        }

        internal ServerDocument FocusedDocument { get; private set; }

        internal EDP.Project CurrentProject { get; set; }

        public object GetServerModuleByName(string moduleName)
        {
            switch (moduleName)
            {
                case "PCB":
                    return pcbServer;
                case "SCH":
                    return schServer;
                default:
                    return null;
            }
        }

        public string GetDefaultExtensionForDocumentKind(string documentKind)
        {
            return DocumentKinds.Extension(documentKind);
        }

        /// <summary>
        /// The open document or project whose file is the path, ignoring case; null when none is.
        /// </summary>
        public IServerDocument GetDocumentByPath(string path)
        {
            return documents.FirstOrDefault(document => string.Equals(document.GetFileName(), path, StringComparison.OrdinalIgnoreCase));
        }

        public void ShowDocument(IServerDocument document)
        {
            Focus((ServerDocument)document);
        }

        /// <summary>
        /// Closing the focused document focuses the one opened last among those left.
        /// </summary>
        public void CloseDocument(IServerDocument document)
        {
            documents.Remove((ServerDocument)document);
            if (FocusedDocument == document)
            {
                FocusedDocument = documents.LastOrDefault();
            }
        }

        /// <summary>
        /// Opens and focuses a new, empty document of the kind (PCB, PCBLIB, SCH, SCHDOT, SCHLIB);
        /// returns null for any other kind. The name is the caption only.
        /// </summary>
        public IServerDocument OpenNewDocument(string kind, string name, string fileName, bool readOnly)
        {
            var content = DocumentKinds.CreateContent(kind, this);
            if (content == null)
            {
                return null;
            }
            var document = new ServerDocument(this, kind, fileName, content, readOnly);
            documents.Add(document);
            FocusedDocument = document;
            return document;
        }

        /// <summary>
        /// The document already open at the path; otherwise, when the file exists, a new document of
        /// the kind bound to it (the stand-in does not read its files back); otherwise null.
        /// </summary>
        internal IServerDocument OpenDocument(string kind, string fileName)
        {
            var document = GetDocumentByPath(fileName);
            if (document == null && File.Exists(fileName))
            {
                document = OpenNewDocument(kind, Path.GetFileName(fileName), fileName, false);
            }
            return document;
        }

        internal void Focus(ServerDocument document)
        {
            if (!documents.Contains(document))
            {
                throw new InvalidOperationException("Document is not open: " + document.GetFileName());
            }
            FocusedDocument = document;
        }

        internal void AddProject(EDP.Project project)
        {
            documents.Add(new ServerDocument(this, "PCBPROJECT", project.DM_ProjectFullPath(), project, false));
        }

        /// <summary>
        /// Knows "WorkspaceManager:SaveObject" (ObjectKind=Document saves the focused document,
        /// ObjectKind=Project the current project) and "WorkspaceManager:Compile" (compiles the
        /// current project). Any other process or object kind throws NotSupportedException.
        /// </summary>
        public void SendMessage(string process, ref string parameters, IServerDocumentView view)
        {
            var arguments = ParseParameters(parameters);
            switch (process)
            {
                case "WorkspaceManager:SaveObject":
                    string objectKind;
                    arguments.TryGetValue("ObjectKind", out objectKind);
                    string fileFormat;
                    arguments.TryGetValue("FileFormat", out fileFormat);
                    switch (objectKind)
                    {
                        case "Document":
                            RequireFocusedDocument().DoFileSave(fileFormat);
                            break;
                        case "Project":
                            ProjectDocument(RequireCurrentProject()).DoFileSave(fileFormat);
                            break;
                        default:
                            throw new NotSupportedException("Unknown object kind: " + objectKind);
                    }
                    break;
                case "WorkspaceManager:Compile":
                    RequireCurrentProject().Compile();
                    break;
                default:
                    throw new NotSupportedException("Unknown process: " + process);
            }
        }

        internal static Dictionary<string, string> ParseParameters(string parameters)
        {
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (parameters ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                arguments[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            return arguments;
        }

        private ServerDocument RequireFocusedDocument()
        {
            if (FocusedDocument == null)
            {
                throw new InvalidOperationException("No document is focused.");
            }
            return FocusedDocument;
        }

        private EDP.Project RequireCurrentProject()
        {
            if (CurrentProject == null)
            {
                throw new InvalidOperationException("No project is current.");
            }
            return CurrentProject;
        }

        private ServerDocument ProjectDocument(EDP.Project project)
        {
            var document = documents.FirstOrDefault(d => d.Content == project);
            if (document == null)
            {
                throw new InvalidOperationException("Project is not open: " + project.DM_ProjectFullPath());
            }
            return document;
        }
    }
}
