/*
 * Holds one shared set of named observable values (DataEvent<T>) and signal-only events
 * (TriggerEvent) for a project. They cover load and analysis state, image and line focus,
 * acceptance thresholds, overlap requirements, display settings and commands such as report
 * output, plan creation and adding missing images. The constructor creates every event with a name
 * string, and each DataEvent with a starting value. Most names come from nameof, but a few use
 * literals that differ from their property names. The group also holds a plain queue of activity
 * messages and a lookup from each built-in-terrain option to its display label.
 */
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;

namespace iXProcess.EventGroups;

/// <summary>
/// Every event property has a public setter, so code outside the class can replace an instance
/// after construction. Code that keeps a reference to the old instance would then hold a different
/// object from the one stored here.
/// </summary>
internal class ProjectEventGroup
{
    public DataEvent<bool> IsProjectLoaded { get; set; }
    public DataEvent<bool> IsProjectStoredInFile { get; set; }
    public DataEvent<bool> IsProcessingInProgress { get; set; }
    /// <summary>
    /// Each instance gets its own empty list from the constructor, so two groups never share one
    /// list. Changing the list's contents does not assign a new value to the event.
    /// </summary>
    public DataEvent<List<string>> RecentProjects { get; set; }
    public DataEvent<string> FlightPlanPath { get; set; }
    /// <summary>
    /// This is the only event built with Force set to true in its initializer. The constructor
    /// passes 1 as its starting value.
    /// </summary>
    public DataEvent<int> SelectedCamera { get; set; }
    public DataEvent<CameraSystems> RequiredCameraSystem { get; set; }
    /// <summary>
    /// This trigger is paired with ActivityMonitorQueue below. Enqueuing to a Queue&lt;T&gt; raises
    /// nothing by itself, so the trigger is the only signal in this group that the queue has
    /// changed.
    /// </summary>
    public TriggerEvent ActivityMonitorQueueUpdated { get; set; }
    /// <summary>
    /// This is a plain Queue&lt;T&gt;, not a DataEvent. It has no locking of its own, and it starts
    /// empty.
    /// </summary>
    public Queue<ActivityMessage> ActivityMonitorQueue { get; set; }
    public DataEvent<string> StatusTextEvent { get; set; }
    public DataEvent<string> ImagesOnMapSourceEvent { get; set; }
    public DataEvent<bool> IsImagesLoadedOnMap { get; set; }
    public DataEvent<ShowImageOnMap> ShowImagesOnMap { get; set; }
    public DataEvent<bool> IsMapsLoaded { get; set; }
    public DataEvent<bool> IsProjectAnalyzed { get; set; }
    public DataEvent<bool> IsDuplicatesAnalyzed { get; set; }
    public DataEvent<bool> IsPathsAnalyzed { get; set; }
    public DataEvent<bool> IsPathsAnalysisInProgress { get; set; }
    public DataEvent<bool> StartPathAnalysisOnProjectLoad { get; set; }
    public DataEvent<bool> IsOverlapsLoaded { get; set; }
    public DataEvent<bool> IsColorBalancingInProgress { get; set; }
    public DataEvent<int> ThumbnailProcessingState { get; set; }
    /// <summary>
    /// The range starts as (0, 0). Both tuple parts are unnamed ints, so code reads them as Item1
    /// and Item2.
    /// </summary>
    public DataEvent<(int, int)> LineChartPointRangeFilter { get; set; }
    public TriggerEvent PositionLimitsUpdated { get; set; }
    public TriggerEvent FullsetPositionLimitsUpdated { get; set; }
    public TriggerEvent OverlapRequirementUpdated { get; set; }
    public TriggerEvent WorkingSetUpdated { get; set; }
    public TriggerEvent WorkingSetImagesUpdated { get; set; }
    public TriggerEvent DuplicatesUpdated { get; set; }
    public TriggerEvent DuplicateImagesChanged { get; set; }
    public TriggerEvent FootPrintsUpdated { get; set; }
    /// <summary>
    /// The workflow starts at WorkflowStepType.ProjectRequirements.
    /// </summary>
    public DataEvent<WorkflowStepType> WorkflowStep { get; set; }
    public DataEvent<bool> EnableShowFocusedImageFrame { get; set; }
    public DataEvent<string> FocusedImageId { get; set; }
    /// <summary>
    /// The line id starts at -1, and the image id starts as an empty string. Neither holds a real
    /// line or image until something is assigned.
    /// </summary>
    public DataEvent<int> FocusedLineId { get; set; }
    public TriggerEvent ShowFocusedImageInTreeview { get; set; }
    public TriggerEvent ImageSelectionChanged { get; set; }

    public DataEvent<bool> UsePhysicalCameraOrientation { get; set; }

    //Terrain
    public TriggerEvent RegionsOfInterestListUpdated { get; set; }

    //Required Min Values
    public DataEvent<bool> IsRequiredMinAltitude { get; set; }
    /// <summary>
    /// Each limit below is paired with a bool of the same name prefixed "Is". The pair keeps the
    /// toggle and its threshold as separate events, so turning a check off does not lose the
    /// threshold value.
    /// </summary>
    public DataEvent<double> RequiredMinAltitude { get; set; }
    public DataEvent<bool> IsRequiredMinSunAngle { get; set; }
    public DataEvent<double> RequiredMinSunAngle { get; set; }
    public DataEvent<bool> IsRequiredMaxSpeed { get; set; }
    public DataEvent<double> RequiredMaxSpeed { get; set; }
    public DataEvent<bool> IsRequiredMinGsd { get; set; }
    public DataEvent<double> RequiredMinGsd { get; set; }

    //Required Max Values
    public DataEvent<bool> IsRequiredMaxAltitude { get; set; }
    /// <summary>
    /// The altitude limits start at 0.0 for the minimum and 10000 for the maximum. The GSD limits
    /// start at 0.00 and 0.200.
    /// </summary>
    public DataEvent<double> RequiredMaxAltitude { get; set; }
    public DataEvent<bool> IsRequiredMaxGsd { get; set; }
    public DataEvent<double> RequiredMaxGsd { get; set; }
    public DataEvent<bool> IsRequiredMaxPitchDeviation { get; set; }
    public DataEvent<double> RequiredMaxPitchDeviation { get; set; }
    public DataEvent<bool> IsRequiredMaxRollDeviation { get; set; }
    public DataEvent<double> RequiredMaxRollDeviation { get; set; }
    public DataEvent<bool> IsRequiredMaxYawDeviation { get; set; }
    public DataEvent<double> RequiredMaxYawDeviation { get; set; }

    //Image Overlaps
    public DataEvent<bool> IsRequiredNadirOverlap { get; set; }
    /// <summary>
    /// Every overlap and sidelap threshold is an int and starts at 60. Every matching "Is" toggle
    /// starts false.
    /// </summary>
    public DataEvent<int> RequiredNadirOverlap { get; set; }
    public DataEvent<bool> IsRequiredNadirSidelap { get; set; }
    public DataEvent<int> RequiredNadirSidelap { get; set; }
    public DataEvent<bool> IsRequiredObliqueOverlap { get; set; }
    public DataEvent<int> RequiredObliqueOverlap { get; set; }
    public DataEvent<bool> IsRequiredObliqueSidelap { get; set; }
    public DataEvent<int> RequiredObliqueSidelap { get; set; }

    //FlipCameras
    public DataEvent<Dictionary<string, CameraOrientation>> FlipCameras { get; set; }

    //Settings
    public DataEvent<bool> ShowAllImagesOfSameColorTypeOnMap { get; set; }
    /// <summary>
    /// These settings are built with starting values from the constructor. FastStitchingPreviews,
    /// WorkflowToolbarVisibility, ResourceMonitorVisibility and ShowButtonsTitle start true, and
    /// the other two start false.
    /// </summary>
    public DataEvent<bool> ToggleThumbnails { get; set; }
    public DataEvent<bool> FastStitchingPreviews { get; set; }
    public DataEvent<bool> WorkflowToolbarVisibility { get; set; }
    public DataEvent<bool> ResourceMonitorVisibility { get; set; }
    public DataEvent<bool> ShowButtonsTitle { get; set; }

    /// <summary>
    /// These triggers carry no value and only announce that an action is requested or that
    /// adjustments have changed.
    /// </summary>
    public TriggerEvent CreatePDFReport { get; set; }
    public TriggerEvent CreateJsonOutput { get; set; }
    public TriggerEvent AdjustmentsUpdated { get; set; }
    public DataEvent<bool> AdjustmentsOpen { get; set; }

    public DataEvent<bool> ImageViewerOpen { get; set; }

    /// <summary>
    /// Built with two more arguments, 0 and 10, after its name and starting value of 3.
    /// </summary>
    public DataEvent<int> ExtraPoints { get; set; }
    public TriggerEvent AddMissingImages { get; set; }

    public TriggerEvent CreatePlan { get; set; }

    public DataEvent<bool> AddBadImages { get; set; }
    public DataEvent<bool> AddExcludedImages { get; set; }
    /// <summary>
    /// This event's name string is "DistanceMarquee", not the property name. It is built with a
    /// starting value of 50 and two more arguments, 0 and 100.
    /// </summary>
    public DataEvent<double> DistanceThreshold { get; set; }

    public DataEvent<UseBuiltInTerrain> UseBuiltInTerrain { get; set; }

    /// <summary>
    /// This property has only a getter, so it must be assigned in the constructor. Callers cannot
    /// swap the dictionary, but they can still add or remove entries.
    /// </summary>
    public Dictionary<UseBuiltInTerrain, string> UseBuiltInTerrainList { get; }
    
    public ProjectEventGroup()
    {
        // The dictionary is created before anything else, and it must exist before the three Add
        // calls at the end of the constructor.
        UseBuiltInTerrainList = new Dictionary<UseBuiltInTerrain, string>();
        
        IsProjectLoaded = new DataEvent<bool>(nameof(IsProjectLoaded), false);
        IsProjectStoredInFile = new DataEvent<bool>(nameof(IsProjectStoredInFile), false);
        IsProcessingInProgress = new DataEvent<bool>(nameof(IsProcessingInProgress), false);
        IsMapsLoaded = new DataEvent<bool>(nameof(IsMapsLoaded), false);
        IsProjectAnalyzed = new DataEvent<bool>(nameof(IsProjectAnalyzed), false);
        // The literal "IsPathAnalyzed" is this event's name, not the property name
        // IsPathsAnalyzed. Code that looks the event up by name must use the literal, and renaming
        // the property leaves the event's name unchanged.
        IsPathsAnalyzed = new DataEvent<bool>("IsPathAnalyzed", false);
        IsPathsAnalysisInProgress = new DataEvent<bool>(nameof(IsPathsAnalysisInProgress), false);
        // This is the only status flag in this block built with true, unlike the false used for
        // every other load and analysis flag.
        StartPathAnalysisOnProjectLoad = new DataEvent<bool>(nameof(StartPathAnalysisOnProjectLoad), true);
        IsDuplicatesAnalyzed = new DataEvent<bool>(nameof(IsDuplicatesAnalyzed), false);
        IsColorBalancingInProgress = new DataEvent<bool>(nameof(IsColorBalancingInProgress), false);
        IsImagesLoadedOnMap = new DataEvent<bool>(nameof(IsImagesLoadedOnMap), false);

        ActivityMonitorQueueUpdated = new TriggerEvent(nameof(ActivityMonitorQueueUpdated));
        ActivityMonitorQueue = new Queue<ActivityMessage>();

        StatusTextEvent = new DataEvent<string>(nameof(StatusTextEvent), "");
        ImagesOnMapSourceEvent = new DataEvent<string>(nameof(ImagesOnMapSourceEvent), "");
        // Built with ShowImageOnMap.ShowHilightedImages as its starting value.
        ShowImagesOnMap = new DataEvent<ShowImageOnMap>(nameof(ShowImagesOnMap), ShowImageOnMap.ShowHilightedImages);

        RecentProjects = new DataEvent<List<string>>(nameof(RecentProjects), new());

        LineChartPointRangeFilter = new DataEvent<(int, int)>(nameof(LineChartPointRangeFilter), (0, 0));
        FlightPlanPath = new DataEvent<string>(nameof(FlightPlanPath), "");
        // The camera number starts at 1.
        SelectedCamera = new DataEvent<int>(nameof(SelectedCamera), 1) { Force = true };
        RequiredCameraSystem = new DataEvent<CameraSystems>(nameof(RequiredCameraSystem), CameraSystems.Unknown);
        IsOverlapsLoaded = new DataEvent<bool>(nameof(IsOverlapsLoaded), false);
        ThumbnailProcessingState = new DataEvent<int>(nameof(ThumbnailProcessingState), 0);

        PositionLimitsUpdated = new TriggerEvent(nameof(PositionLimitsUpdated));
        FullsetPositionLimitsUpdated = new TriggerEvent(nameof(FullsetPositionLimitsUpdated));
        OverlapRequirementUpdated = new TriggerEvent(nameof(OverlapRequirementUpdated));
        WorkingSetUpdated = new TriggerEvent(nameof(WorkingSetUpdated));
        WorkingSetImagesUpdated = new TriggerEvent(nameof(WorkingSetImagesUpdated));
        DuplicatesUpdated = new TriggerEvent(nameof(DuplicatesUpdated));
        DuplicateImagesChanged = new TriggerEvent(nameof(DuplicateImagesChanged));
        FootPrintsUpdated = new TriggerEvent(nameof(FootPrintsUpdated));
        // The EnableShowFocusedImageFrame event starts false.
        WorkflowStep = new DataEvent<WorkflowStepType>(nameof(WorkflowStep), WorkflowStepType.ProjectRequirements);

        EnableShowFocusedImageFrame = new DataEvent<bool>(nameof(EnableShowFocusedImageFrame), false);
        FocusedImageId = new DataEvent<string>(nameof(FocusedImageId), "");
        FocusedLineId = new DataEvent<int>(nameof(FocusedLineId), -1);
        ShowFocusedImageInTreeview = new TriggerEvent(nameof(ShowFocusedImageInTreeview));
        // Built with the literal "ImageSelectinChanged" as its name instead of nameof, so the
        // event name differs from the property name.
        ImageSelectionChanged = new TriggerEvent("ImageSelectinChanged");
        UsePhysicalCameraOrientation = new DataEvent<bool>(nameof(UsePhysicalCameraOrientation), false);

        RegionsOfInterestListUpdated = new TriggerEvent(nameof(RegionsOfInterestListUpdated));

        IsRequiredMinAltitude = new DataEvent<bool>(nameof(IsRequiredMinAltitude), false);
        RequiredMinAltitude = new DataEvent<double>(nameof(RequiredMinAltitude), 0.0);
        IsRequiredMaxAltitude = new DataEvent<bool>(nameof(IsRequiredMaxAltitude), false);
        // Both sun-angle and speed limits start with their toggles off, at values of 30 and 120.
        RequiredMaxAltitude = new DataEvent<double>(nameof(RequiredMaxAltitude), 10000);
        IsRequiredMinSunAngle = new DataEvent<bool>(nameof(IsRequiredMinSunAngle), false);
        RequiredMinSunAngle = new DataEvent<double>(nameof(RequiredMinSunAngle), 30);
        IsRequiredMaxSpeed = new DataEvent<bool>(nameof(IsRequiredMaxSpeed), false);
        RequiredMaxSpeed = new DataEvent<double>(nameof(RequiredMaxSpeed), 120);
        IsRequiredMinGsd = new DataEvent<bool>(nameof(IsRequiredMinGsd), false);
        RequiredMinGsd = new DataEvent<double>(nameof(RequiredMinGsd), 0.00);
        IsRequiredMaxGsd = new DataEvent<bool>(nameof(IsRequiredMaxGsd), false);
        RequiredMaxGsd = new DataEvent<double>(nameof(RequiredMaxGsd), 0.200);
        // Only the pitch, roll and yaw deviation checks start enabled. Each is built with true and
        // a limit of 5.0.
        IsRequiredMaxPitchDeviation = new DataEvent<bool>(nameof(IsRequiredMaxPitchDeviation), true);
        RequiredMaxPitchDeviation = new DataEvent<double>(nameof(RequiredMaxPitchDeviation), 5.0);
        IsRequiredMaxRollDeviation = new DataEvent<bool>(nameof(IsRequiredMaxRollDeviation), true);
        RequiredMaxRollDeviation = new DataEvent<double>(nameof(RequiredMaxRollDeviation), 5.0);
        // The yaw pair is built with the literals "IsRequiredYawRollDeviation" and
        // "RequiredYawRollDeviation" as names. These do not match the property names, so code that
        // resolves either event by name must use these strings.
        IsRequiredMaxYawDeviation = new DataEvent<bool>("IsRequiredYawRollDeviation", true);
        RequiredMaxYawDeviation = new DataEvent<double>("RequiredYawRollDeviation", 5.0);

        IsRequiredNadirOverlap = new DataEvent<bool>(nameof(IsRequiredNadirOverlap), false);
        RequiredNadirOverlap = new DataEvent<int>(nameof(RequiredNadirOverlap), 60);
        IsRequiredNadirSidelap = new DataEvent<bool>(nameof(IsRequiredNadirSidelap), false);
        RequiredNadirSidelap = new DataEvent<int>(nameof(RequiredNadirSidelap), 60);
        IsRequiredObliqueOverlap = new DataEvent<bool>(nameof(IsRequiredObliqueOverlap), false);
        RequiredObliqueOverlap = new DataEvent<int>(nameof(RequiredObliqueOverlap), 60);
        IsRequiredObliqueSidelap = new DataEvent<bool>(nameof(IsRequiredObliqueSidelap), false);
        RequiredObliqueSidelap = new DataEvent<int>(nameof(RequiredObliqueSidelap), 60);

        // Each group gets its own empty dictionary keyed by string. Editing entries in place does
        // not assign a new value to the event.
        FlipCameras = new DataEvent<Dictionary<string, CameraOrientation>>(nameof(FlipCameras), new());

        ShowAllImagesOfSameColorTypeOnMap = new DataEvent<bool>(nameof(ShowAllImagesOfSameColorTypeOnMap), false);
        ToggleThumbnails = new DataEvent<bool>(nameof(ToggleThumbnails), false);
        FastStitchingPreviews = new DataEvent<bool>(nameof(FastStitchingPreviews), true);
        WorkflowToolbarVisibility = new DataEvent<bool>(nameof(WorkflowToolbarVisibility), true);
        ResourceMonitorVisibility = new DataEvent<bool>(nameof(ResourceMonitorVisibility), true);
        ShowButtonsTitle = new DataEvent<bool>(nameof(ShowButtonsTitle), true);

        CreatePDFReport = new TriggerEvent(nameof(CreatePDFReport));
        CreateJsonOutput = new TriggerEvent(nameof(CreateJsonOutput));
        AdjustmentsUpdated = new TriggerEvent(nameof(AdjustmentsUpdated));
        AdjustmentsOpen = new DataEvent<bool>(nameof(AdjustmentsOpen), false);
        ImageViewerOpen = new DataEvent<bool>(nameof(ImageViewerOpen), false);

        // The starting value 3 lies between the 0 and 10 passed after it.
        ExtraPoints = new DataEvent<int>(nameof(ExtraPoints), 3, 0, 10);
        AddMissingImages = new TriggerEvent(nameof(AddMissingImages));
        CreatePlan = new TriggerEvent(nameof(CreatePlan));

        AddBadImages = new DataEvent<bool>(nameof(AddBadImages), false);
        AddExcludedImages = new DataEvent<bool>(nameof(AddExcludedImages), false);

        DistanceThreshold = new DataEvent<double>("DistanceMarquee", 50, 0, 100);
        // The namespace-qualified EventGroups.UseBuiltInTerrain picks out the enum type rather
        // than this class's property of the same name. WhenNoOtherTerrain is the starting choice.
        UseBuiltInTerrain = new DataEvent<UseBuiltInTerrain>(nameof(UseBuiltInTerrain), EventGroups.UseBuiltInTerrain.WhenNoOtherTerrain);
        // Dictionary.Add throws on a duplicate key, so each enum member can appear only once. The
        // three entries map Never, WhenNoOtherTerrain and Always to their display labels.
        UseBuiltInTerrainList.Add(EventGroups.UseBuiltInTerrain.Never, "Never");
        UseBuiltInTerrainList.Add(EventGroups.UseBuiltInTerrain.WhenNoOtherTerrain, "When no Other DTM");
        UseBuiltInTerrainList.Add(EventGroups.UseBuiltInTerrain.Always, "Always");
    }
}
