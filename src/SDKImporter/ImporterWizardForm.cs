/*
 * Base form for an importer wizard, which subclasses specialise through empty virtual hooks.
 * InitWizardController creates a WizardController and routes its step events back into the form.
 * Before a step change, the step being left can be committed through CompleteCurrentStep, and the
 * arriving step is prepared through InitNewStep. After the change, UpdateWizardControls refreshes
 * the form. InitWizardController must run before these handlers can fire or WizardController
 * returns anything but null.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DXP;

namespace SDKImporter
{
    public class ImporterWizardForm : ServerDialog
    {
        private IContainer components;

        /// <summary>
        /// Stays null until InitWizardController runs, and each call replaces it with a new
        /// controller.
        /// </summary>
        private WizardController wizardController;
        protected WizardController WizardController
        {
            get { return wizardController; }
        }


        private ImporterController importerController;
        protected ImporterController ImporterController
        {
            get { return importerController; }
        }

        public string FileFilter { get; set; }

        /// <summary>
        /// Leaves ImporterController null.
        /// </summary>
        public ImporterWizardForm()
        {
        }

        public ImporterWizardForm(ImporterController importerController)
        {
            this.importerController = importerController;
        }

        public virtual void InitWizardController(bool showIntro)
        {
            this.wizardController = new WizardController();

            wizardController.Steps.OnStepChanging += new StepChangingDelegate(StepChangingHandler);
            wizardController.Steps.OnStepChanged += new StepChangedDelegate(StepChangedHandler);
        }

        protected virtual void StepChangingHandler(object sender, StepChangingEventArgs e)
        {
            // if we are about to leave the step then commit its content
            if ((e.CurrentStep != null) &&
                ((e.NewStep == null) || (e.NewStep.StepIndex > e.CurrentStep.StepIndex)))
            {
                // Commits only when moving forward or finishing with no new step. Going from index
                // 1 to 2 commits step 1, while going back from 2 to 1 commits nothing.
                CompleteCurrentStep(e.CurrentStep);
            }

            // setup new step
            WizardStep tempStep = e.NewStep;
            // Passed by ref so a subclass can substitute a different step, and whatever it leaves
            // is written back into e.NewStep.
            InitNewStep(ref tempStep);

            e.NewStep = tempStep;
        }

        protected virtual void CompleteCurrentStep(WizardStep step)
        {
        }

        protected virtual void InitNewStep(ref WizardStep step)
        {
        }

        protected virtual void StepChangedHandler(object sender, StepChangedEventArgs e)
        {
            UpdateWizardControls();
        }

        protected virtual void UpdateWizardControls()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
