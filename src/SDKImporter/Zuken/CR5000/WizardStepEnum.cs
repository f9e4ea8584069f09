/*
 * Lists the steps of an import wizard as numbered values from 0 to 13, each tagged with a Name
 * attribute whose text matches the member's identifier.
 */
namespace SDKImporter.Zuken.CR5000
{
    using Common;

    /// <summary>
    /// Enumerates all the possible import wizard steps.
    /// </summary>
    enum WizardStepEnum
    {
        /// <summary>
        /// Zero makes Unassigned the default value of an uninitialized WizardStepEnum field.
        /// </summary>
        [Name("Unassigned")]
        Unassigned = 0,
        [Name("Intro")]
        Intro = 1,
        [Name("DesignFiles")]
        DesignFiles = 2,
        [Name("LibraryFiles")]
        LibraryFiles = 3,
        [Name("OptionsGeneral")]
        OptionsGeneral = 4,
        [Name("LoadProgress")]
        LoadProgress = 5,
        [Name("Log")]
        Log = 6,
        [Name("Project")]
        Project = 7,
        [Name("OptionsSchematic")]
        OptionsSchematic = 8,
        [Name("OptionsPCB")]
        OptionsPCB = 9,
        [Name("BoardLayerMap")]
        BoardLayerMap = 10,
        [Name("FootprintLayerMap")]
        FootprintLayerMap = 11,
        [Name("ImportProgress")]
        ImportProgress = 12,
        /// <summary>
        /// Finish is the highest value.
        /// </summary>
        [Name("Finish")]
        Finish = 13,
    }
}
