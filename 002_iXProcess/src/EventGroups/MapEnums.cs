namespace iXProcess.EventGroups
{
    /// <summary>Map tool chosen in the map toolbar (MapEventGroup.ActiveToolbarTool).</summary>
    public enum ToolbarTools
    {
        ZoomAndPan,
        Marquee,
        Pen,
    }

    /// <summary>Which images the map shows (ProjectEventGroup.ShowImagesOnMap).</summary>
    public enum ShowImageOnMap
    {
        ShowHilightedImages,
        ShowImagesMarkedForExport,
    }

    /// <summary>When the map uses its built-in terrain (ProjectEventGroup.UseBuiltInTerrain).</summary>
    public enum UseBuiltInTerrain
    {
        Never,
        WhenNoOtherTerrain,
        Always,
    }

    /// <summary>Camera system a project requires (ProjectEventGroup.RequiredCameraSystem).</summary>
    public enum CameraSystems
    {
        Unknown,
        Nadir,
        Nadir_Nir,
        Found_In_Mission,
    }

    /// <summary>Which images a new process job is created from.</summary>
    public enum JobCreationType
    {
        kCreateFromWorkingSet,
        kCreateFromSelectedImages,
        kCreateFromSelectedCapturePoints,
    }
}
