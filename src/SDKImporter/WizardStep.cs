namespace SDKImporter
{
    /// <summary>
    /// Represents a step in a wizard.
    /// </summary>
    public class WizardStep
    {
        private StepList owner;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        public object Page { get; set; }

        /// <summary>
        /// Gets the step index.
        /// </summary>
        public int StepIndex { get { return owner.IndexOf(this); } }

        public WizardStep(StepList owner, string name)
        {
            this.owner = owner;
            this.Name = name;
        }
    }

    static class WizardStepHelper
    {
        public static bool NameIs(this WizardStep step, string name)
        {
            if (step == null)
                return false;

            // The comparison is ordinal and case-sensitive, and a step with a null name throws
            // here.
            return step.Name.Equals(name);
        }
    }
}
