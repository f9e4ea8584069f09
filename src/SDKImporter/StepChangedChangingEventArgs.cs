using System;

namespace SDKImporter
{
    /// <summary>
    /// Step changed event argument
    /// </summary>
    public class StepChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current step.
        /// </summary>
        public WizardStep CurrentStep { get; private set; }

        public StepChangedEventArgs(WizardStep currentStep)
        {
            CurrentStep = currentStep;
        }
    }

    /// <summary>
    /// Step changing event argument.
    /// </summary>
    public class StepChangingEventArgs : StepChangedEventArgs
    {
        /// <summary>
        /// Gets or sets the new step.
        /// </summary>
        public WizardStep NewStep { get; set; }

        /// <summary>
        /// The new step has a setter so a handler can redirect the change to a different step.
        /// </summary>
        public StepChangingEventArgs(WizardStep currStep, WizardStep newStep)
            : base(currStep)
        {
            NewStep = newStep;
        }
    }

    /// <summary>
    /// Represents the method that will handle a step changed event.
    /// </summary>
    public delegate void StepChangedDelegate(object sender, StepChangedEventArgs e);

    /// <summary>
    /// Represents the method that will handle a step changing event.
    /// </summary>
    public delegate void StepChangingDelegate(object sender, StepChangingEventArgs e);
}
