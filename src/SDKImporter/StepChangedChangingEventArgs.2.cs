namespace SDKImporter
{
    /// <summary>
    /// Represents the method that will handle a step changed event.
    /// </summary>
    public delegate void StepChangedDelegate(object sender, StepChangedEventArgs e);

    /// <summary>
    /// Represents the method that will handle a step changing event.
    /// </summary>
    public delegate void StepChangingDelegate(object sender, StepChangingEventArgs e);
}
