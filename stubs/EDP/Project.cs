// Stand-in for the host program: projects, pin types and unit helpers (namespace EDP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DXP;

namespace EDP
{
    public interface IProject
    {
        string DM_ProjectFullPath();
        void DM_SetAsCurrentProject();
        void DM_AddSourceDocument(string path);
    }

    public enum TPinElectrical
    {
        eElectricalInput,
        eElectricalIO,
        eElectricalOutput,
        eElectricalPassive
    }

    /// <summary>
    /// A project open in the client. Saved (through the client's "WorkspaceManager:SaveObject"
    /// with ObjectKind=Project) it writes "Project" and one "Document" line per source document.
    /// </summary>
    public class Project : IProject, IDocumentContent
    {
        private readonly Client client;
        private readonly List<string> sourceDocuments = new List<string>();

        /// <summary>
        /// Opens the project in the client, so that the client finds it by its path.
        /// </summary>
        public Project(Client client, string fullPath)
        {
            this.client = client;
            FullPath = fullPath;
            client.AddProject(this);
        }

        public string FullPath { get; private set; }

        /// <summary>
        /// Set once the client has compiled the project.
        /// </summary>
        public bool IsCompiled { get; private set; }

        public string DM_ProjectFullPath()
        {
            return FullPath;
        }

        public void DM_SetAsCurrentProject()
        {
            client.CurrentProject = this;
        }

        /// <summary>
        /// A path already in the project (ignoring case) is not added again.
        /// </summary>
        public void DM_AddSourceDocument(string path)
        {
            if (!sourceDocuments.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                sourceDocuments.Add(path);
            }
        }

        internal void Compile()
        {
            IsCompiled = true;
        }

        void IDocumentContent.WriteTo(TextWriter writer)
        {
            writer.WriteLine("Project");
            foreach (var path in sourceDocuments)
            {
                writer.WriteLine("  Document " + StateRecord.Format(path));
            }
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Coordinate units per millimetre: 10000 per mil.
        /// </summary>
        private const double CoordsPerMM = 10000 / 0.0254;

        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        public static double Round(double value)
        {
            return Math.Round(value);
        }

        public static int MMsToCoord(double mm)
        {
            return (int)Math.Round(mm * CoordsPerMM);
        }
    }
}
