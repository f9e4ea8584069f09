/*
 * Provides the COM-exposed base for an importer controller. Each public method marked with DispId
 * forwards to a protected _Impl method, which is either abstract for subclasses or implemented
 * here from the docKinds list and the dialog made by CreateDialog. Subclasses fill DocKinds, and
 * that list drives the supported-kind count, names, descriptions and the file dialog filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using DXP;
using PCB;
using SDKImporter.Common;
using System.Windows.Forms;

namespace SDKImporter
{
    /// <summary>
    /// Describes one supported document kind: its name, the description shown in file filters, and
    /// an extension given without the leading dot, since the filter prepends "*.".
    /// </summary>
    public class DocKindData
    {
        public string Name { get; private set; }
        public string Desc { get; private set; }
        public string Ext { get; private set; }

        public DocKindData(string name, string desc, string ext)
        {
            this.Name = name;
            this.Desc = desc;
            this.Ext = ext;
        }
    }

    /// <summary>
    /// AutoDispatch exposes the public methods through a late-bound dispatch interface, and the
    /// DispId attributes fix the dispatch number of each method.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public abstract class ImporterController : SupportService, IImporterController
    {
        private List<DocKindData> docKinds = new List<DocKindData>();
        protected List<DocKindData> DocKinds
        {
            get { return docKinds; }
        }

        public abstract void ClearLoaded();

        /// <summary>
        /// Builds a Windows Forms style filter of description|pattern pairs, led by a combined
        /// entry. With kinds ("X files", "x") and ("Y files", "y") the result is "All Supported
        /// Files (*.x;*.y)|*.x;*.y|X files|*.x|Y files|*.y"; with no kinds it is empty.
        /// </summary>
        protected virtual string Get_FileFilter()
        {
            var ext = string.Empty; ;
            var filter = string.Empty;
            foreach (var docKind in docKinds)
            {
                string strExt = "*." + docKind.Ext;
                // Separators go only between entries, so neither string starts with one.
                if (ext != string.Empty)
                {
                    ext += "|";
                }
                ext += (docKind.Desc + "|" + strExt);

                if (filter != string.Empty)
                {
                    filter += ";";
                }
                filter += strExt;
            }

            // The combined entry is added only when at least one kind exists.
            if (ext != string.Empty)
            {
                ext = "All Supported Files (" + filter + ")|" + filter + "|" + ext;
            }

            return ext;
        }

        /// <summary>
        /// Returning null means there is no dialog: the size query then reports 0 by 0 and
        /// DisplayDialog does nothing.
        /// </summary>
        protected virtual ServerDialog CreateDialog(bool showIntro)
        {
            return null;
        }

        //=========================================================================================================================
        // IImporterFile
        [DispId(507004)]
        public string Get_Name()
        {
            // The name and the description come from the subclass through the abstract _Impl
            // methods.
            return Get_Name_Impl();
        }
        protected abstract string Get_Name_Impl();

        [DispId(507005)]
        public string Get_Description()
        {
            return Get_Description_Impl();
        }
        protected abstract string Get_Description_Impl();

        //
        // IImporterController
        //

        [DispId(507009)]
        public string GetDocKindForDocument(string argFilePath)
        {
            // Deciding the document kind, and whether a file can be imported, is left to the
            // subclass.
            return GetDocKindForDocument_Impl(argFilePath);
        }
        protected abstract string GetDocKindForDocument_Impl(string argFilePath);

        [DispId(507010)]
        public bool CanImportFile(string argFilePath)
        {
            return CanImportFile_Impl(argFilePath);
        }
        protected abstract bool CanImportFile_Impl(string argFilePath);

        [DispId(507011)]
        public void ImportFile(string argFilePath)
        {
            // Not be used.
        }

        [DispId(507006)]
        public int Get_SupportedDocKindCount()
        {
            return Get_SupportedDocKindCount_Impl();
        }

        [DispId(507007)]
        public string Get_SupportedDocKindName(int argIndex)
        {
            return Get_SupportedDocKindName_Impl(argIndex);
        }

        [DispId(507008)]
        public string Get_SupportedDocKindDesc(int argIndex)
        {
            return Get_SupportedDocKindDesc_Impl(argIndex);
        }

        [DispId(507012)]
        public void GetMinimumSizeForDialog(out int argWidth, out int argHeight)
        {
            GetMinimumSizeForDialog_Impl(out argWidth, out argHeight);
        }

        [DispId(507013)]
        public void DisplayDialog(bool argShowIntro, int argX, int argY, int argWidth, int argHeight)
        {
            DisplayDialog_Impl(argShowIntro, argX, argY, argWidth, argHeight);
        }

        [DispId(507014)]
        public object Internal_CreateImporterFile(string argFilePath)
        {
            // The subclass creates the importer-file object; its type is opaque here, and it is
            // returned as object.
            return Internal_CreateImporterFile_Impl(argFilePath);
        }
        protected abstract object Internal_CreateImporterFile_Impl(string argFilePath);

        [DispId(507015)]
        public bool IsEnabled()
        {
            return IsEnabled_Impl();
        }

        [DispId(507094)]
        public void DestroyObject(ref object argObject)
        {
            DestroyObject_Impl(ref argObject);
        }

        protected void ImportFile_Impl(string argFilePath)
        {
            // Not be used.
        }

        protected int Get_SupportedDocKindCount_Impl()
        {
            return docKinds.Count;
        }

        /// <summary>
        /// These read docKinds directly; an index outside the list throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        protected string Get_SupportedDocKindName_Impl(int argIndex)
        {
            return docKinds[argIndex].Name;
        }

        protected string Get_SupportedDocKindDesc_Impl(int argIndex)
        {
            return docKinds[argIndex].Desc;
        }

        protected void GetMinimumSizeForDialog_Impl(out int argWidth, out int argHeight)
        {
            // The dialog is created only to read its size and is disposed right after.
            var dialog = this.CreateDialog(true);
            if (dialog != null)
            {
                argWidth = dialog.Width;
                argHeight = dialog.Height;
                dialog.Dispose();
            }
            else
            {
                argWidth = 0;
                argHeight = 0;
            }
        }

        protected void DisplayDialog_Impl(bool argShowIntro, int argX, int argY, int argWidth, int argHeight)
        {
            var dialog = this.CreateDialog(argShowIntro);
            if (dialog == null)
            {
                return;
            }

            // The given size becomes both the size and the minimum size, so the dialog can't be
            // shrunk below the size it opens at.
            dialog.Size = new Size(argWidth, argHeight);
            dialog.MinimumSize = new System.Drawing.Size(argWidth, argHeight);
            dialog.Location = new System.Drawing.Point(argX, argY);

            // ShowDialog blocks until the dialog closes, and the dialog is disposed afterwards.
            dialog.ShowDialog();
            dialog.Dispose();
        }

        protected bool IsEnabled_Impl()
        {
            // The importer always reports itself as enabled.
            return true;
        }

        protected void DestroyObject_Impl(ref object argObject)
        {
            // Only the caller's reference is cleared; the object isn't disposed or released here.
            if (argObject != null)
            {
                argObject = null;
            }
        }

        //=========================================================================================================================
        // IImporterController2
        [DispId(510434)]
        public void PreImport(object argProject)
        {
            // Not be used.
        }

        [DispId(510435)]
        public void PostImport(object argProject)
        {
            // Not be used.
        }

        [DispId(510442)]
        public object Internal_GetLogReportOptions()
        {
            // Both log-report entry points forward to abstract methods that subclasses supply.
            return GetLogReportOptions();
        }

        [DispId(510565)]
        public object Internal_CreateLogReport(string argProjectPath)
        {
            return CreateLogReport(argProjectPath);
        }

        public abstract object GetLogReportOptions();
        public abstract object CreateLogReport(String argProjectPath);
    }
}
