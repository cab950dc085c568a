namespace iXProcess.EventGroups
{
    /// <summary>
    /// The workflow step the user is on (ProjectEventGroup.WorkflowStep), chosen in the wizard and the
    /// workflow toolbar.
    /// </summary>
    public enum WorkflowStepType
    {
        ProjectRequirements,
        EliminatingOutsideROI,
        EliminatingDuplicates,
        CheckingRollPitch,
        CheckingOverlap,
        CheckingExposure,
        CheckingImages,
        ColorBalancing,
        Adjustments,
        ProcessImages,
        ReportAndExport,
        FlightPlanning,
        Rgb,
        ColorTransfer,
        // The step the map view opens working set changes in.
        WorkingSet,
    }
}
