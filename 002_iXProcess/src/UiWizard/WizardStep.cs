namespace iXProcess.UiWizard
{
    /// <summary>Wizard steps in their order; OnSelectStep takes the number of a step.</summary>
    public enum WizardStep
    {
        ProjectRequirements,
        EliminatingOutsideROI,
        EliminatingDuplicates,
        CheckingOverlap,
        CheckingRollPitch,
        CheckingImages,
        ColorBalancing,
        Adjustments,
        ProcessImages,
        ReportAndExport,
    }
}
