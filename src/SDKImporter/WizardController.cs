namespace SDKImporter
{
    /// <summary>
    /// Provides a base framework for wizard controller.
    /// </summary>
    public class WizardController
    {
        /// <summary>
        /// Gets the list of steps involved in this wizard.
        /// </summary>
        public StepList Steps { get { return steps; } }
        /// <summary>
        /// The step list is created once and has no setter, so every reference taken from Steps
        /// stays valid for the controller's life.
        /// </summary>
        private StepList steps = new StepList();

        public WizardController()
        {
        }
    }
}
