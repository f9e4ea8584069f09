/*
 * Serves as the base for writers that turn a built Document into a host application document.
 * Subclasses supply FileFormat and DocKind, create the target with CreateDocument, fill it and
 * store it with SaveDocument. The base Run only stores the status handler, so an override must
 * call it before reporting progress, or every progress call silently does nothing. StartProgress,
 * DoProgress and StopProgress drive the handler's 100-unit bar and are skipped when no handler is
 * set.
 */
using System;
using System.Linq;
using System.IO;
using CRLib;
using DXP;
using PCB;

namespace SDKImporter.Zuken.CR5000
{
	/// <summary>
	/// Description of DocumentImporter.
	/// </summary>
	abstract class DocumentImporter
	{
		protected abstract string FileFormat { get; }
		
		protected abstract string DocKind { get; }

        protected Project Project { get; private set; }

        protected Document Document { get; private set; }
        
        private int lastPercent;

        /// <summary>
        /// Takes the given name, or Document.DstFileName when none is given, adds the DocKind's
        /// extension and places the result in the project's output directory. For example, board(1)
        /// becomes OutputDir\board(1).&lt;ext&gt;.
        /// </summary>
        public virtual string GetDestFileName(string fileName = null)
        {
            string destFileName = (fileName ?? Document.DstFileName);
            destFileName += "." + GlobalVars.DocumentKindExtension(DocKind);
            return Path.Combine(Project.OutputDir, destFileName);
        }

        protected ImporterOptions Options { get; set; }

        protected DocumentImporter(Project project, Document document, ImporterOptions options)
		{
			Project = project;
            Document = document;
            Options = options;
		}

		protected IHandler_Status ImportStatus { get; set; }

        public virtual void Run(IHandler_Status importStatus)
        {
            ImportStatus = importStatus;
        }

        /// <summary>
        /// A document already open at the target path is closed first, so a fresh one replaces it,
        /// and a failed creation throws ZukenException. The document is shown and given its full
        /// path before ImporterUtils.CreateDocumentFile is called on that path.
        /// </summary>
        protected IServerDocument CreateDocument(string fileName = null)
        {
			string destFileName = GetDestFileName(fileName);         
            string baseDestFileName = Path.GetFileName(destFileName);
        
            IServerDocument resDocument = GlobalVars.Client.GetDocumentByPath(destFileName);

            if (resDocument != null)
                GlobalVars.Client.CloseDocument(resDocument);
            
            resDocument = GlobalVars.Client.OpenNewDocument(DocKind, baseDestFileName, baseDestFileName, false);
            
            if (resDocument == null)
                throw new ZukenException(String.Format("Cannot create document of kind {0} from '{1}'.", DocKind, baseDestFileName));
            
            GlobalVars.Client.ShowDocument(resDocument);
            resDocument.SetFileName(destFileName);
            
            ImporterUtils.CreateDocumentFile(destFileName);
        
            return resDocument;
        }
        
        protected void SaveDocument(IServerDocument document)
        {
            ImporterUtils.SaveDocument(document, true, FileFormat);
        }
        
        /// <summary>
        /// PercentInc is additive, so only the gain since the last call is added. With maxProgress
        /// 8, step 3 gives 37 percent, and if 25 was already reported this adds 12. A percent that
        /// does not grow adds nothing.
        /// </summary>
        protected void DoProgress(int currentProgress, int maxProgress, string message = null)
        {
            if (ImportStatus != null)
            {
                int percent = (int)((float)currentProgress/maxProgress*100);
                int stepPercent = percent - lastPercent;
                if (stepPercent > 0)
                {
                    ImportStatus.PercentInc(stepPercent);
                    lastPercent = percent; 
                }
                if (!String.IsNullOrEmpty(message))
                {
                    ImportStatus.Set_StatusText1(message);
                }
            }
        }
        
        /// <summary>
        /// Resets the counter and restarts the bar, so the next DoProgress measures from zero.
        /// </summary>
        protected void StartProgress(string message)
        {
            lastPercent = 0;
            if (ImportStatus != null)
            {
                ImportStatus.Set_StatusText1(message);
               	ImportStatus.PercentEnd();
            	ImportStatus.PercentBegin(100);
            }
        }
        
        protected void StopProgress(string message)
        {
            if (ImportStatus != null)
            {
                ImportStatus.PercentEnd();
                ImportStatus.Set_StatusText1(message);
            }
        }
	}
}
