using System.Collections.Generic;

namespace SDKImporter
{
    /// <summary>
    /// The steps of a wizard in their order, with the events of a change of step.
    /// </summary>
    public class StepList : List<WizardStep>
    {
        /// <summary>
        /// Raised before the current step changes; a handler may replace the new step.
        /// </summary>
        public event StepChangingDelegate OnStepChanging;

        /// <summary>
        /// Raised after the current step has changed.
        /// </summary>
        public event StepChangedDelegate OnStepChanged;
    }
}
