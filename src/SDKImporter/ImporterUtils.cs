/*
 * Static helpers for the import flow: creating an empty file, saving a project or document by
 * sending WorkspaceManager commands through the host client, and arithmetic on quarter-turn
 * rotation values.
 */
using System;
using System.IO;
using DXP;
using EDP;
using SCH;
using SDKImporter.Common;

namespace SDKImporter
{
    internal static class ImporterUtils
    {
        public static void CreateDocumentFile(string fileName)
        {
            // File.Create creates the file or truncates it to zero length, and the using block
            // closes the handle at once.
            using (File.Create(fileName))
            { // Do nothing here.
            };
        }

        /// <summary>
        /// Commands go through the client viewed as IProcessLauncher; if the client doesn't
        /// implement it, the as-cast yields null and the call throws NullReferenceException.
        /// </summary>
        private static void SendCommandToModule(string process, ref string parameters, IServerDocumentView view = null)
        {
            (GlobalVars.Client as IProcessLauncher).SendMessage(process, ref parameters, view);
        }

        public static void SaveProject(IProject project, bool modified, bool forceCompile)
        {
            if (project == null)
            {
                throw new ImporterException("Project is null");
            }

            // A project with no open document at its path is left unsaved, and no error is raised.
            var doc = GlobalVars.Client.GetDocumentByPath(project.DM_ProjectFullPath());
            if (doc == null)
            {
                return;
            }

            doc.SetModified(modified);

            // The project is made current before the commands run, since the compile targets the
            // focused project.
            project.DM_SetAsCurrentProject();
            var args = "SaveMode=Standard" + "|" + "ObjectKind=Project" + "|" + "FileFormat=BINARY";
            SendCommandToModule("WorkspaceManager:SaveObject", ref args);

            if (forceCompile)
            {
                // Compile it so that design hierarchy will be ready.
                args = "Action=Compile" + "|" + "ObjectKind=FocusedProject";
                SendCommandToModule("WorkspaceManager:Compile", ref args);
            }
        }

        public static void SaveDocument(IServerDocument document, bool modified, string fileFormat)
        {
            if (document == null)
            {
                throw new ImporterException("Document is null");
            }

            // The save arguments name no document, so the document is shown and focused first to
            // be the one saved.
            document.SetModified(modified);
            GlobalVars.Client.ShowDocument(document);
            document.Focus();

            var args = "SaveMode=Standard" + "|" + "ObjectKind=Document" + "|" + "FileFormat=" + fileFormat;
            SendCommandToModule("WorkspaceManager:SaveObject", ref args);
        }

        public static int Rotation2Angle(TRotationBy90 rot)
        {
            var angles = new int[4] { 0, 90, 180, 270 };
            return angles[(int)rot];
        }

        public static TRotationBy90 CombineRotations(TRotationBy90 rotation1, TRotationBy90 rotation2)
        {
            // Adds the ordinals and wraps once by the enum's member count; with four members, 3 +
            // 2 = 5 wraps to 1, which is 270 + 180 = 90 degrees.
            var index = (int)rotation1 + (int)rotation2;
            var count = Enum.GetNames(typeof(TRotationBy90)).Length;
            if (index >= count)
            {
                index -= count;
            }
            return (TRotationBy90)index;
        }

        public static TRotationBy90 SubtractRotation(TRotationBy90 rotation1, TRotationBy90 rotation2)
        {
            // A negative difference is raised by 4 before wrapping; for example, 90 minus 270
            // gives 1 - 3 = -2, which becomes 2, that is 180 degrees.
            var index = ((int)rotation1 - (int)rotation2);
            if (index < 0)
            {
                index += 4;
            }

            var count = Enum.GetNames(typeof(TRotationBy90)).Length;
            if (index >= count)
            {
                index -= count;
            }
            return (TRotationBy90)index;
        }
    }
}
