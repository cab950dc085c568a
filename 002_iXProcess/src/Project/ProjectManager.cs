/*
 * Holds the state of one open project and runs its lifecycle: creating a project from parsed
 * missions or from processed image metadata, opening a stored project file, saving it and closing
 * it. Two ProjectData copies are kept. One mirrors what is written to disk, with paths stored
 * relative; the other collects live edits, and the dirty check compares the hashes of the two.
 * Assigning MissionExecutions is the hub: it merges the missions' camera systems, builds FullSet's
 * missions, lines, capture points and images, derives WorkingSet and position limits, and starts
 * path analysis. Overlap calculation, camera-system changes and preview invalidation all run
 * through the same instance, and views follow it through its events and event-group values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using SolviZa;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.ImageAdjustment;
using iXProcess.MapManagement.Overlaps;
using iXProcess.OrganizeImages;
using iXProcess.PreviewsManagement;
using iXProcess.UiImageTree;
using iXProcess.UiInfo.UiGlobalColorBalancing.AI;
using iXProcess.UiSettings.GlobalSettings;
using iXProcess.UiWizard.WizardSteps;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.DataEvents;
using DalveRix.Logging;
using ObvoNo.Model;
using P1WindowsFoundation.Window;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.ProjectLog;
using SemanticVersion = DalveRix.Utils.SemanticVersion;
using FileUtil = DalveRix.Utils.FileUtil;

namespace iXProcess.Project;

/// <summary>
/// Receives value changes from the project and UI configuration event groups through the
/// DataEventDispatcher made in the constructor. HandleDataEvent is the one entry point for all of
/// these subscriptions.
/// </summary>
internal class ProjectManager : IDataEventHandler
{
    /// <summary>
    /// Result of creating or opening a project. SameUniqueIdsExist is returned when
    /// CreateFlightStructure found images sharing a UniqueID and rejected the load. PathIsWrong is
    /// returned when the project file does not exist, or when a stored project found no mission
    /// folders at all for its flight plan.
    /// </summary>
    public enum OpenProjectState
    {
        Success,
        Failed,
        PathIsWrong,
        SameUniqueIdsExist
    }

    // Used when making thumbnails
    public List<CameraItem> FlipCameras { get; set; } = new List<CameraItem>();

    /// <summary>
    /// UniqueIDs of images whose IncludedState changed since the last reset. ImageDataChanged
    /// toggles entries in and out, and CreateOverlaps and CloseProject clear the list.
    /// </summary>
    public List<string> ChangesToWorkingSet { get; set; } = new List<string>();

    /// <summary>
    /// Assigned from outside after construction. InitKnownPreviewSets calls it without a null
    /// check, and every ImageData built in CreateFlightStructure receives it, so it has to be set
    /// before a project is opened or saved.
    /// </summary>
    public PreviewsManager PreviewsManager { get; set; }
    public Duplicates Duplicates;
    public MoveIIQFiles MoveIIQFiles;
    /// <summary>
    /// Position bounds over every mission in FullSet, recomputed after each successful
    /// flight-structure build. WorkingSetPositionLimits covers the filtered WorkingSet instead.
    /// Each one notifies through the event-group value handed to it in the constructor.
    /// </summary>
    public PositionLimits FullSetPositionLimits;
    public PositionLimits WorkingSetPositionLimits;

    /// <summary>
    /// Maps each camera serial number seen in the logged images to the camera configuration name it
    /// was first seen with. CreateFlightStructure clears it and rebuilds it from empty.
    /// </summary>
    public Dictionary<string, string> CameraSerialNumbers = new Dictionary<string, string>();


    #region Public Properties

    /// <summary>
    /// Assigning missions rebuilds everything derived from them, in a fixed order. The camera
    /// system comes first, because CreateFlightStructure reads ActiveCameraSystemConfiguration;
    /// then the flight structure, then the full-set limits, then a new PathAnalyzer over
    /// FullSet.Images. On any failure the backing field is reset to null, and that is how the
    /// create and open methods detect failure after making the assignment.
    /// </summary>
    public List<MissionExecution> MissionExecutions
    {
        get => _missionExecutions;
        private set
        {
            _missionExecutions = value;
            // Cleared before each rebuild so that a rejection left by an earlier load cannot leak
            // into this result. CreateFlightStructure sets it again when duplicate unique IDs
            // abort the load.
            _projectRejectedAsBad = false;
            var activityId = ActivityStart("Analyzing images...");
            InitializeCameraSystem();
            // With no missions, or a merged system without cameras, nothing can be built. When the
            // configuration is null, the first operand evaluates to a null count, which does not
            // equal 0, so the second operand is what catches that case.
            if (ActiveCameraSystemConfiguration?.Cameras.Count == 0 || ActiveCameraSystemConfiguration == null)
            {
                _missionExecutions = null;
                ActivityDone(activityId);
                return;
            }

            // On success, CreateFlightStructure has also built WorkingSet and raised
            // OnProjectLoaded before control returns here.
            var state = CreateFlightStructure();
            if (state == OpenProjectState.Success)
            {
                ActivityDone(activityId);
                activityId = ActivityStart("Finding project limits...");
                FullSetPositionLimits.FindProjectLimits(FullSet.Missions);
                ActivityDone(activityId);
                activityId = ActivityStart("Finding IIQ files...");
                // The PathAnalyzer is created only after FullSet.Images has been filled, because
                // it is handed that collection. Its flags come from the project event group, so it
                // can report whether path analysis is done or still running.
                _pathAnalyzer = new PathAnalyzer(this, FullSet.Images, ImageSearchPathPC,
                    _projectEventGroup.IsPathsAnalyzed, _projectEventGroup.IsPathsAnalysisInProgress,
                    _projectEventGroup.StartPathAnalysisOnProjectLoad.Data, PathAnalyzer.Mode.LookingForIIQFiles);
                ActivityDone(activityId);
            }
            else
            {
                _missionExecutions = null;
                ActivityDone(activityId);
            }
        }
    }

    /// <summary>
    /// Mission folders found under the flight plan but not used by this standard project.
    /// CreateSavedProject fills this list.
    /// </summary>
    public List<MissionExecution> UnusedMissionExecutions { get; set; }

    /// <summary>
    /// Holds every mission, line, capture point and image built from the missions. WorkingSet is
    /// the filtered subset that views show and processing uses; it is rebuilt by the Filter setter
    /// and by CreateFlightStructure.
    /// </summary>
    public FlightItemSet FullSet { get; private set; }

    public FlightItemSet WorkingSet { get; private set; }

    /// <summary>
    /// Highest project file format this code reads and writes. OpenProjectTask refuses files whose
    /// format parses to a larger integer.
    /// </summary>
    public string ProgramProjectFormat { get; }

    /// <summary>
    /// Setting a non-null analyzer recalculates the active camera system without resetting image
    /// inclusion. Setting null, as CloseProject does, only drops the reference.
    /// </summary>
    public FlightPlanAnalyzer FlightPlanAnalyzer
    {
        get => _flightPlanAnalyzer;
        set
        {
            _flightPlanAnalyzer = value;
            if (_flightPlanAnalyzer != null)
            {
                UpdateCameraSystem(false);
            }
        }
    }

    /// <summary>
    /// Changing the filter rebuilds WorkingSet from FullSet for the currently selected camera.
    /// Working-set position limits are only recomputed when FilterExported is set; other filter
    /// changes keep the previous limits. ActiveCameraSystemConfiguration is dereferenced, so this
    /// is only usable while a project is loaded.
    /// </summary>
    public FlightItemSet.FilterType Filter
    {
        get => _workingSetFilter;
        set
        {
            _workingSetFilter = value;
            var activeOrientation = _projectEventGroup.SelectedCamera.Data;
            var activeCameraConfig = ActiveCameraSystemConfiguration.Cameras
                .FirstOrDefault(cam => cam.Id == activeOrientation);
            WorkingSet.UpdateSet(FullSet, _workingSetFilter, activeCameraConfig, _keyboardHandler, _windowManager,
                _dispatcher);

            if (_workingSetFilter.FilterExported)
            {
                WorkingSetPositionLimits.FindProjectLimits(WorkingSet.Missions);
            }
        }
    }

    public PathAnalyzer PathAnalyzer => _pathAnalyzer;

    public ProjectLog ProjectLog { get; set; }

    /// <summary>
    /// Keyed by comment Id. OpenProjectTask refills it and raises OnNewGeoComment for each entry so
    /// the map can draw it. SaveProject and CheckFlag read its values back into project data.
    /// </summary>
    public Dictionary<int, GeoComment> GeoComments { get; private set; }

    /// <summary>
    /// Lives inside the edited copy of the project data, so adding or removing areas is seen by the
    /// dirty check and by SaveProject without extra copying.
    /// </summary>
    public Dictionary<int, ExcludedAreaColorBalancing> ExcludedAreaColorBalancing =>
        _changedProjectData.ExcludedAreaColorBalancing;

    /// <summary>
    /// In-memory result of the last overlap calculation. OverlapsList is the list kept in the
    /// edited project data for saving. FinishedOverlapsCreation fills both with the same items.
    /// </summary>
    public List<Overlap> Overlaps { get; private set; }

    public List<Overlap> OverlapsList
    {
        get => _changedProjectData.OverlapsList;
        set => _changedProjectData.OverlapsList = value;
    }

    /// <summary>
    /// Raised only at the end of a successful CreateFlightStructure, so subscribers see complete
    /// FullSet and WorkingSet collections.
    /// </summary>
    public event Action OnProjectLoaded;
    /// <summary>
    /// Raised by CloseProject after the loaded flags have been cleared and the filter reset.
    /// </summary>
    public event Action OnUnloadingProject;
    public event Action OnRecalculateFootprints;


    public event Action<GeoComment> OnNewGeoComment;
    public event Action<int> OnRemovedGeoComment;
    public event Action<int> OnShowCommentOnMap;

    public event Action<ExcludedAreaColorBalancing> OnNewExcludedAreaColorBalancing;
    public event Action<ExcludedAreaColorBalancing> OnRemovedExcludedAreaColorBalancing;
    public event Action<ExcludedAreaColorBalancing> OnShowExcludedAreaColorBalancingOnMap;
    public event Action<ExcludedAreaColorBalancing> OnHighlightExcludedAreaColorBalancingOnMap;
    /// <summary>
    /// Carries the included images, the excluded images, and whether the call came from a threshold
    /// change. It is raised only by UpdateColorBalancingPolygons.
    /// </summary>
    public event Action<List<ImageData>, List<ImageData>, bool> OnUpdateColorBalancingPolygons;

    public event Action<GeoPolygon> OnRemovedRoi;
    public event Action<GeoPolygon> OnShowRoiOnMap;
    public event Action<GeoPolygon, bool> OnHighlightRoiOnMap;

    public event Action<int> OnShowOverlapOnMap;
    public event Action<int> OnHighlightOverlapOnMap;
    public event Action<List<int>> OnShowOverlapsOnMap;
    public event Action OnHideOverlapsOnMap;

    public event Action<List<string>, string> OnShowImageThumbnails;

    /// <summary>
    /// Raised after InitializeCameraSystem and after UpdateCameraSystemAfterEdit on the calling
    /// thread. It is also raised from a thread-pool thread at the end of UpdateCameraSystem's
    /// background work, so handlers that touch the UI must marshal themselves.
    /// </summary>
    public event Action OnCameraSystemChanged;

    public event Action OnCreateMissingPreviews;

    /// <summary>
    /// Carries the number of FullSet images whose InvalidatePreview flag is set, as counted by
    /// GetNoOfInvalidatedPreviews.
    /// </summary>
    public event Action<int> OnNoOfInvalidPreviewsChanged;

    /// <summary>
    /// Camera system merged from all loaded missions, as read. The active configuration is either
    /// this same object, a filtered copy built by UpdateCameraSystem from RequiredCameraSystem, or
    /// the system passed to UpdateCameraSystemAfterEdit.
    /// </summary>
    public CameraSystemConfiguration ParsedCameraSystemConfiguration { get; private set; }

    public CameraSystemConfiguration ActiveCameraSystemConfiguration { get; private set; }

    /// <summary>
    /// The flight block whose own camera system gives the highlighted images' camera; null while no
    /// block is chosen (a scan selection), when this project's active camera system is used.
    /// </summary>
    public ProjectManager CurrentBlock { get; set; }

    #endregion Public Properties

    #region Private Fields

    private CancellationToken _cancellationToken;

    /// <summary>
    /// Replaced by CreateOverlaps on each run. The progress dialog's cancel callback cancels it
    /// through CancelOverlaps.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    private List<MissionExecution> _missionExecutions;

    private FlightPlanAnalyzer _flightPlanAnalyzer;
    private PathAnalyzer _pathAnalyzer;
    /// <summary>
    /// _projectData mirrors what is, or will be, written to the project file, with folders stored
    /// relative. _changedProjectData holds the live edits that most public properties read and
    /// write. SaveProject copies edits into _projectData, OpenProjectTask copies loaded data the
    /// other way, and CheckFlag compares the hashes of the two.
    /// </summary>
    private ProjectData _projectData;
    private ProjectData _changedProjectData;

    /// <summary>
    /// Full path of the project file; empty until a project is created, opened or saved. The
    /// project folder and the cached data folder are both derived from this path.
    /// </summary>
    private string _projectFullFileName = "";

    /// <summary>
    /// Per-image data read from the project file, keyed by stored key. CreateFlightStructure
    /// attaches an entry to each rebuilt image whose UniqueKey matches.
    /// </summary>
    private Dictionary<string, StoredImageData> _persistentImageData = new Dictionary<string, StoredImageData>();

    /// <summary>
    /// Dispatcher of the thread that constructed the manager. Worker tasks use it to change lists
    /// and image state that the UI observes.
    /// </summary>
    private Dispatcher _dispatcher;

    private DataEventDispatcher _dataEventDispatcher;

    /// <summary>
    /// Progress group created in OpenProjectTask. CreateSavedProject adds its mission-reading job
    /// to it, so a standard project load relies on OpenProjectTask having run first.
    /// </summary>
    private IProgressBarJobGroup _jobGroup;

    private readonly MapEventGroup _mapEventGroup;

    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;

    private readonly ProjectEventGroup _projectEventGroup;

    private readonly OverlapEventGroup _overlapEventGroup;

    private FlightItemSet.FilterType _workingSetFilter = new FlightItemSet.FilterType();

    /// <summary>
    /// Set when CreateFlightStructure aborts because of duplicate unique IDs. Callers read it after
    /// MissionExecutions comes back null, to tell SameUniqueIdsExist apart from a plain failure.
    /// </summary>
    private bool _projectRejectedAsBad;

    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Both ProjectData copies start empty, stamped with the running program version. The
    /// DataEventDispatcher delivers subscribed changes on the constructing thread's dispatcher at
    /// Normal priority. All eight overlap requirement values share one client ID, so a change to
    /// any of them triggers the same re-approval.
    /// </summary>
    public ProjectManager(
        IWindowManager windowManager,
        P1WindowsFoundation.KeyboardManager.IPreviewKeyboardHandler keyboardHandler,
        ProjectEventGroup projectEventGroup,
        OverlapEventGroup overlapEventGroup,
        MapEventGroup mapEventGroup,
        UiConfigurationEventGroup uiConfigurationEventGroup,
        ConvertConfigProvider convertConfigProvider,
        bool verboseLogging)
    {
        _projectEventGroup = projectEventGroup;
        _overlapEventGroup = overlapEventGroup;
        _mapEventGroup = mapEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _convertConfigProvider = convertConfigProvider;


        _windowManager = windowManager;
        _keyboardHandler = keyboardHandler;
        _timeAndPlaceViewModel = new TimeAndPlaceViewModel { EnableLogging = verboseLogging };
        // Format "2" marks the current layout. CreateFlightStructure handles files marked "1"
        // through its own mission-matching path.
        ProgramProjectFormat = "2";

        _projectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        _changedProjectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        // Captured from the constructing thread. Later Invoke calls from worker tasks marshal back
        // to that same thread.
        _dispatcher = Dispatcher.CurrentDispatcher;
        FullSet = new FlightItemSet();
        WorkingSet = new FlightItemSet();

        GeoComments = new Dictionary<int, GeoComment>();
        Overlaps = new List<Overlap>();

        Duplicates = new Duplicates(this, _projectEventGroup, windowManager, keyboardHandler, _dispatcher);
        MoveIIQFiles = new MoveIIQFiles(this, _projectEventGroup, windowManager, keyboardHandler, _dispatcher);

        ProjectLog = new ProjectLog { EnableLogging = verboseLogging };

        // A freshly constructed manager has nothing on disk yet.
        _projectEventGroup.IsProjectStoredInFile.Data = false;

        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher,
            DispatcherPriority.Normal);
        _projectEventGroup.RequiredCameraSystem.Subscribe(_dataEventDispatcher, (int)EventId.kRequiredCameraSystem);
        _projectEventGroup.RequiredNadirOverlap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.IsRequiredNadirOverlap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.RequiredObliqueOverlap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.IsRequiredObliqueOverlap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.RequiredNadirSidelap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.IsRequiredNadirSidelap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.RequiredObliqueSidelap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
        _projectEventGroup.IsRequiredObliqueSidelap.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);

        _uiConfigurationEventGroup.UseGainMapAsDefault.Subscribe(_dataEventDispatcher,
            (int)EventId.kUseGainMapAsDefault);
        _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Subscribe(_dataEventDispatcher,
            (int)EventId.kSelectedAdjustmentTemplate);

        FullSetPositionLimits = new PositionLimits(_projectEventGroup.FullsetPositionLimitsUpdated);
        WorkingSetPositionLimits = new PositionLimits(_projectEventGroup.PositionLimitsUpdated);
    }

    /// <summary>
    /// Dispatches on the client ID given at subscription. Overlap requirement changes re-run
    /// approval on the existing overlaps. A new required camera system rebuilds the active system
    /// and resets inclusion. A gain-map default change always invalidates previews, while a
    /// template change does so only once a project is loaded.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch (clientId)
        {
            case (int)EventId.kOverlaps:
                ApproveOverlapsAboveRequirements();
                break;
            case (int)EventId.kRequiredCameraSystem:
                UpdateCameraSystem(true);
                break;
            case (int)EventId.kUseGainMapAsDefault:
                InvalidatePreviews();
                break;
            case (int)EventId.kSelectedAdjustmentTemplate:
                if (_projectEventGroup.IsProjectLoaded.Data)
                {
                    InvalidatePreviews();
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Copies map sources into FlightPlanFolder, overwriting existing files. A path with any of the
    /// four shapefile extensions pulls in all four sibling files that share its base name. A .tif
    /// file is copied alone. Other extensions and paths that do not exist are skipped. Each copy
    /// failure is logged, and the loop moves on.
    /// </summary>
    public void CopyMapFiles(List<string> paths)
    {
        if (paths.Any())
        {
            foreach (var path in paths)
            {
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        // Example: picking roads.dbf copies roads.shx, roads.dbf, roads.prj and
                        // roads.shp from the same folder. The extension match uses the list's
                        // default comparer, so it is case-sensitive.
                        List<string> shapeFileExtensions = new() { ".shx", ".dbf", ".prj", ".shp" };
                        if (shapeFileExtensions.Contains(System.IO.Path.GetExtension(path)))
                        {
                            foreach (var ext in shapeFileExtensions)
                            {
                                try
                                {
                                    var fileName = System.IO.Path.GetFileNameWithoutExtension(path) + ext;
                                    var destinationFilePath = System.IO.Path.Combine(FlightPlanFolder, fileName);
                                    var originalFilePath = System.IO.Path.Combine(
                                        System.IO.Path.GetDirectoryName(path), fileName);
                                    System.IO.File.Copy(originalFilePath, destinationFilePath, true);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning("ProjectManager could not copy map files. " + e.Message);
                                }
                            }
                        }

                        if (System.IO.Path.GetExtension(path) == ".tif")
                        {
                            try
                            {
                                var fileName = System.IO.Path.GetFileName(path);
                                var destinationFilePath = System.IO.Path.Combine(FlightPlanFolder, fileName);
                                System.IO.File.Copy(path, destinationFilePath, true);
                            }
                            catch (Exception e)
                            {
                                Logger.LogWarning("ProjectManager could not copy map files. " + e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("ProjectManager could not copy map files. " + e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes from disk every current map source whose file name does not appear in paths. Only
    /// file names are compared, not folders, so a kept file with the same name in another folder
    /// protects it. A shapefile source removes all four sibling parts. Each failure is logged, and
    /// the loop continues.
    /// </summary>
    public void DeleteMapFiles(List<string> paths)
    {
        foreach (var mapSource in MapSourceFiles)
        {
            try
            {
                if (!paths.Any(m => System.IO.Path.GetFileName(m) == System.IO.Path.GetFileName(mapSource)))
                {
                    List<string> shapeFileExtensions = new() { ".shx", ".dbf", ".prj", ".shp" };
                    if (shapeFileExtensions.Contains(System.IO.Path.GetExtension(mapSource)))
                    {
                        foreach (var ext in shapeFileExtensions)
                        {
                            try
                            {
                                // GetFullPath resolves a relative stored entry against the
                                // process's current directory before the sibling name is built.
                                var fullSource = System.IO.Path.GetFullPath(mapSource);
                                var filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullSource),
                                    System.IO.Path.GetFileNameWithoutExtension(fullSource)) + ext;
                                System.IO.File.Delete(filePath);
                            }
                            catch (Exception e)
                            {
                                Logger.LogWarning("ProjectManager could not delete map files. " + e.Message);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Delete(System.IO.Path.GetFullPath(mapSource));
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning("ProjectManager could not delete map files. " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Updating maps could not delete file. " + e.Message);
            }
        }
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Builds an image project from raw image folders and projectInput.EOFiles rather than from
    /// mission folders. The steps depend on their order. The empty project file is created first so
    /// CreateProjectFolder can derive the folder from its path. The FlightData folder must exist
    /// before metadata processing writes into it. The resulting log file then becomes the only
    /// mission.
    /// </summary>
    public OpenProjectState CreateNewImageProject(ImageProjectInput projectInput, ImportFormats.EoFormat format)
    {
        var jobs = MultiProgressBar.Create("Create Image Project");
        CloseProject();
        ProjectLog.Close();
        _projectFullFileName = projectInput.ProjectFile;
        // Deletes any cached data folder left beside an earlier project file at the same path, so
        // nothing from it carries over.
        ClearCachedDataIfNeeded(_projectFullFileName);
        _projectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        _changedProjectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        _projectData.ProjectFormat = ProgramProjectFormat;
        _projectData.ProjectType = ProjectType.ImageProject;
        // Creates or truncates the project file and closes the handle immediately. Only its path
        // matters until SaveProject writes the contents.
        File.Create(_projectFullFileName).Dispose();

        // The fresh edited copy has no project folder yet, so this derives a new folder from the
        // project file path and creates it.
        var productFolderDirectory = CreateProjectFolder();
        _changedProjectData.ImageProjectProperties = projectInput;


        _projectData.FlightPlanFolder = Path.Combine(productFolderDirectory, "FlightData");
        _changedProjectData.FlightPlanFolder = _projectData.FlightPlanFolder;
        Directory.CreateDirectory(_projectData.FlightPlanFolder);
        _projectEventGroup.IsProjectStoredInFile.Data = false;

        var folder = "";
        try
        {
            folder = Path.GetFileName(_projectData.FlightPlanFolder);
        }
        catch (Exception e)
        {
            jobs.Done(false);
            Logger.LogWarning("CreateNewProject could not get filename: " + e.Message);
            return OpenProjectState.Failed;
        }

        _projectData.FlightPlanName = folder;
        _changedProjectData.FlightPlanName = folder;
        var include = new ImageLogFormat(format.Columns, format.ReadFromHeadLine);
        // Processes the image metadata into the flight data folder. An empty returned path signals
        // failure, and the warning text returned alongside it is shown to the user.
        var (warning, folderPath) = _timeAndPlaceViewModel.AutoProcessIIQsMetadata(projectInput.ImageFolders,
            _projectData.FlightPlanFolder, projectInput.CameraSystemConfigurations, projectInput.EOFiles, include, jobs,
            ProjectLog);
        if (folderPath == "")
        {
            jobs.Done(false);
            ProjectLog.Add(LogEntry.Error("ProjectManager", "Failed to create project from IIQ files"));
            PopupMessage.Show(-1, "Create Project", "Failed to create project.\n" + warning);
            return OpenProjectState.Failed;
        }

        if (!string.IsNullOrEmpty(projectInput.FlightPlanFile) && File.Exists(projectInput.FlightPlanFile))
        {
            var destinationFile = Path.Combine(_projectData.FlightPlanFolder,
                Path.GetFileName(projectInput.FlightPlanFile));
            // File.Copy is called without overwrite, so it throws if a file of that name is
            // already in the flight data folder.
            File.Copy(projectInput.FlightPlanFile, destinationFile);
        }

        // Map files go to FlightPlanFolder, which the edited copy now points at the new FlightData
        // folder.
        CopyMapFiles(projectInput.MapFiles);


        _persistentImageData.Clear();
        GeoComments.Clear();
        // ExcludedAreaColorBalancing reads the fresh edited copy, so this clears the new project's
        // dictionary.
        ExcludedAreaColorBalancing.Clear();
        _projectData.ImageSearchPath.Clear();
        _changedProjectData.ImageSearchPath.Clear();
        foreach (var folderPathItem in projectInput.ImageFolders)
        {
            _projectData.ImageSearchPath.Add(folderPathItem);
            _changedProjectData.ImageSearchPath.Add(folderPathItem);
        }

        var eoFullFileName = folderPath;

        var missions = new List<MissionExecution>();
        try
        {
            // The image log written above becomes a single MissionExecution using the input's
            // camera systems. Its parse log is copied into the project log, with type E mapped to
            // error, W to warning and anything else to information. A parse failure leaves the
            // list empty, which makes the assignment below fail.
            var mission = new MissionExecution(eoFullFileName, projectInput.CameraSystemConfigurations);
            missions.Add(mission);
            foreach (var logEntry in mission.LogList)
            {
                LogEntry.SeverityType severityType = LogEntry.SeverityType.Information;
                switch (logEntry.Type)
                {
                    case "E":
                        severityType = LogEntry.SeverityType.Error;
                        break;
                    case "W":
                        severityType = LogEntry.SeverityType.Warning;
                        break;
                    default:
                        severityType = LogEntry.SeverityType.Information;
                        break;
                }

                ProjectLog.Add(new LogEntry
                {
                    Title = logEntry.Message,
                    Severity = severityType,
                    Src = "EO file",
                    Notes = eoFullFileName
                });
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not find missions: " + e.Message);
        }

        // Triggers the full rebuild. A null value afterwards means the camera system was empty or
        // CreateFlightStructure failed.
        MissionExecutions = missions;
        if (MissionExecutions == null)
        {
            jobs.Done(false);
            if (_projectRejectedAsBad)
            {
                return OpenProjectState.SameUniqueIdsExist;
            }

            return OpenProjectState.Failed;
        }

        // MissionFolders is set only after a successful build and is then mirrored into the edited
        // copy, so the two copies agree on it.
        _projectData.MissionFolders = new List<string> { Path.GetDirectoryName(eoFullFileName) };
        _projectEventGroup.FlightPlanPath.Data = _projectData.FlightPlanFolder;
        _projectEventGroup.IsProjectLoaded.Data = true;
        _projectEventGroup.RequiredCameraSystem.Data = _projectData.RequiredCameraSystem;
        _changedProjectData.FlightPlanFolder = _projectData.FlightPlanFolder;
        _changedProjectData.MissionFolders.Clear();
        foreach (var folderPathItem in _projectData.MissionFolders)
        {
            _changedProjectData.MissionFolders.Add(folderPathItem);
        }

        // Camera systems named PAS PANA or WFC default to showing all images of the same color
        // type on the map; every other system turns this off.
        if (IsPasPana)
        {
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data = true;
        }
        else
        {
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data = false;
        }

        jobs.Done(false);


        return OpenProjectState.Success;
    }

    /// <summary>
    /// Creates a standard project over missions that have already been parsed. Unlike
    /// CreateNewImageProject, it writes no file and copies nothing. The flight plan folder and
    /// mission folders are taken as given, and after success it checks every image for a missing
    /// original preview.
    /// </summary>
    public OpenProjectState CreateNewProject(string folder, string projectPath,
        List<MissionExecution> missionExecutions, List<string> missionFolders, List<string> imageSearchPathList)
    {
        CloseProject();
        ProjectLog.Close();
        _projectFullFileName = projectPath;
        ClearCachedDataIfNeeded(projectPath);
        _projectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        _changedProjectData = new ProjectData(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
            SemanticVersion.Version.Build);
        _projectData.ProjectFormat = ProgramProjectFormat;
        _projectData.ProjectType = ProjectType.StandardProject;
        _projectEventGroup.IsProjectStoredInFile.Data = false;


        _projectData.FlightPlanFolder = folder;

        var folderName = "";
        try
        {
            // The last folder segment becomes the flight plan name; for example, D:\Plans\BlockA
            // gives BlockA.
            folderName = Path.GetFileName(_projectData.FlightPlanFolder);
        }
        catch (Exception e)
        {
            Logger.LogWarning("CreateNewProject could not get filename: " + e.Message);
            return OpenProjectState.Failed;
        }

        _projectData.FlightPlanName = folderName;
        _changedProjectData.FlightPlanName = folderName;

        _persistentImageData.Clear();
        GeoComments.Clear();
        ExcludedAreaColorBalancing.Clear();
        _projectData.ImageSearchPath.Clear();
        _changedProjectData.ImageSearchPath.Clear();
        foreach (var folderPathItem in imageSearchPathList)
        {
            _projectData.ImageSearchPath.Add(folderPathItem);
            _changedProjectData.ImageSearchPath.Add(folderPathItem);
        }

        MissionExecutions = missionExecutions;
        if (MissionExecutions == null)
        {
            if (_projectRejectedAsBad)
            {
                return OpenProjectState.SameUniqueIdsExist;
            }

            return OpenProjectState.Failed;
        }

        _projectData.MissionFolders = missionFolders;
        _projectEventGroup.FlightPlanPath.Data = _projectData.FlightPlanFolder;
        _projectEventGroup.IsProjectLoaded.Data = true;
        _projectEventGroup.RequiredCameraSystem.Data = _projectData.RequiredCameraSystem;

        _changedProjectData.FlightPlanFolder = _projectData.FlightPlanFolder;
        _changedProjectData.MissionFolders.Clear();
        foreach (var folderPathItem in _projectData.MissionFolders)
        {
            _changedProjectData.MissionFolders.Add(folderPathItem);
        }

        if (IsPasPana)
        {
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data = true;
        }
        else
        {
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data = false;
        }

        CheckForMissingThumbnails();

        return OpenProjectState.Success;
    }

    /// <summary>
    /// Replaces only the edited copy's image search paths, so the change counts as unsaved until
    /// SaveProject copies it over. Always returns true.
    /// </summary>
    public bool UpdateProject(List<string> imageSearchPathList)
    {
        _changedProjectData.ImageSearchPath.Clear();
        foreach (var folderPathItem in imageSearchPathList)
        {
            _changedProjectData.ImageSearchPath.Add(folderPathItem);
        }

        //Without this, selecting a new raw folder for a standard project
        //would cause a lot of Unhappy Type 2 Errors
        _pathAnalyzer.UpdatePathsToRawFiles(imageSearchPathList);

        return true;
    }

    /// <summary>
    /// Second half of opening a stored project. It expects _projectData to be already read with
    /// absolute paths, and _jobGroup to exist, both set up by OpenProjectTask. Standard projects
    /// read each listed mission folder on a worker task. Image projects rebuild their single
    /// mission from ImageLog.txt in the first mission folder and CameraSystem.json in the flight
    /// plan folder. Assigning MissionExecutions then builds the flight structure.
    /// </summary>
    public async Task<OpenProjectState> CreateSavedProject(string folder, List<string> missionFolders)
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        CloseProject();

        var activityId = ActivityStart("Loading missions...");

        _projectData.FlightPlanFolder = folder;

        var missionExecutions = new List<MissionExecution>();
        var unusedMissionExecutions = new List<MissionExecution>();

        var tasks = new List<Task>();

        var allMissionFolders = new List<string>();

        if (_projectData.ProjectType == ProjectType.StandardProject)
        {
            // The progress maximum is the number of listed folders. Folders that no longer exist
            // never report progress.
            var missionReadingProgress = _jobGroup.AddJob("Reading mission files");
            await missionReadingProgress.SetMax(missionFolders.Count);

            // Every mission folder belonging to the flight plan. It is used after loading to list
            // the folders not in this project, and on failure to tell a wrong path apart from
            // other errors.
            allMissionFolders = FlightPlanReader.FindMissionFoldersForFlightPlan(folder);

            try
            {
                foreach (var directory in missionFolders)
                {
                    // Each folder is parsed on the thread pool, and the folder name becomes the
                    // mission name. The append is marshalled to the dispatcher thread, which can
                    // service it because this method is awaiting Task.WhenAll rather than
                    // blocking.
                    var task = Task.Run(() =>
                    {
                        if (Directory.Exists(directory))
                        {
                            var mission = new MissionExecution(Directory.CreateDirectory(directory).Name,
                                new List<string> { directory });
                            missionReadingProgress.UpdateProgress(1, "Reading " + mission.PlanName);
                            //Adding a mission must happen on the main thread
                            _dispatcher.Invoke(() =>
                            {
                                missionExecutions.Add(mission); //List is not thread safe
                            });
                        }
                    });
                    tasks.Add(task);
                }

                // Missions are appended as their tasks finish, so the list order is not the folder
                // order. For format 2 projects, CreateFlightStructure sorts by execution start
                // later.
                await Task.WhenAll(tasks.ToArray());
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not find missions: " + e.Message);
            }

            missionReadingProgress.Close();

            // A flight plan folder counts as unused when no loaded mission has a PlanName equal to
            // its folder name. For example, folders M1, M2 and M3 with M1 and M3 loaded leave only
            // M2 unused.
            foreach (var item in allMissionFolders)
            {
                try
                {
                    if (!missionExecutions.Any(m => m.PlanName == Path.GetFileName(item)) && Directory.Exists(item))
                    {
                        var mission = new MissionExecution(Directory.CreateDirectory(item).Name, new List<string> { item });
                        unusedMissionExecutions.Add(mission);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not get unused mission executions: " + e.Message);
                }
            }
        }
        else
        {
            try
            {
                var eoFile = Path.Combine(_projectData.MissionFolders.First(), "ImageLog.txt");
                allMissionFolders.AddRange(_projectData.MissionFolders);

                //CameraSystem.json should now always exist for new projects
                var pathToCameraSystem = Path.Combine(_projectData.FlightPlanFolder, "CameraSystem.json");
                var cameraSystemConfiguration = new CameraSystemConfiguration();
                if (File.Exists(pathToCameraSystem))
                {
                    cameraSystemConfiguration =
                        System.Text.Json.JsonSerializer.Deserialize<CameraSystemConfiguration>(File.ReadAllText(pathToCameraSystem));
                }

                var mission = new MissionExecution(eoFile, cameraSystemConfiguration);
                missionExecutions.Add(mission);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not find missions: " + e.Message);
            }
        }

        MissionExecutions = missionExecutions;
        UnusedMissionExecutions = unusedMissionExecutions;

        // Stored process jobs keep image IDs only. Each is relinked to the WorkingSet image with
        // the same UniqueID, or to null when that image is not in the working set.
        if (ProcessJobs != null)
        {
            foreach (var job in ProcessJobs)
            {
                foreach (var image in job.StoredImages)
                {
                    image.ImageData = WorkingSet.Images.Values.FirstOrDefault(i => i.UniqueID == image.ImageUniqueId);
                }
            }
        }

        ActivityDone(activityId);

        // The checks run in order: no mission folders at all means a wrong path, then a
        // duplicate-ID rejection, and otherwise a generic failure.
        if (MissionExecutions == null)
        {
            stopwatch.Stop();
            ActivityStatus($"Loading project took {stopwatch.ElapsedMilliseconds}ms");
            if (allMissionFolders.Count == 0)
            {
                return OpenProjectState.PathIsWrong;
            }

            if (_projectRejectedAsBad)
            {
                return OpenProjectState.SameUniqueIdsExist;
            }

            return OpenProjectState.Failed;
        }

        _projectEventGroup.FlightPlanPath.Data = _projectData.FlightPlanFolder;
        _projectEventGroup.IsProjectLoaded.Data = true;
    
        // The project was loaded from a file, so it counts as stored.
        _projectEventGroup.IsProjectStoredInFile.Data = true;

        stopwatch.Stop();
        ActivityStatus($"Loading project took {stopwatch.ElapsedMilliseconds}ms");
        return OpenProjectState.Success;
    }

    /// <summary>
    /// Returns true when there are unsaved changes. Unless DirtyFlag already says so, it copies the
    /// current event-group values, comments, log entries and folders into the edited copy. It then
    /// compares that copy's hash string with the saved copy's. Because of the copying, every check
    /// also refreshes the edited copy as a side effect.
    /// </summary>
    public bool CheckFlag()
    {
        if (DirtyFlag)
        {
            return true;
        }

        _changedProjectData.SelectedCamera = _projectEventGroup.SelectedCamera.Data;
        _changedProjectData.RequiredCameraSystem = _projectEventGroup.RequiredCameraSystem.Data;
        _changedProjectData.IsRequiredMinAltitude = _projectEventGroup.IsRequiredMinAltitude.Data;
        _changedProjectData.RequiredMinAltitude = _projectEventGroup.RequiredMinAltitude.Data;
        _changedProjectData.IsRequiredMaxAltitude = _projectEventGroup.IsRequiredMaxAltitude.Data;
        _changedProjectData.RequiredMaxAltitude = _projectEventGroup.RequiredMaxAltitude.Data;
        _changedProjectData.IsRequiredMinSunAngle = _projectEventGroup.IsRequiredMinSunAngle.Data;
        _changedProjectData.RequiredMinSunAngle = _projectEventGroup.RequiredMinSunAngle.Data;
        _changedProjectData.IsRequiredMaxSpeed = _projectEventGroup.IsRequiredMaxSpeed.Data;
        _changedProjectData.RequiredMaxSpeed = _projectEventGroup.RequiredMaxSpeed.Data;
        _changedProjectData.IsRequiredMinGsd = _projectEventGroup.IsRequiredMinGsd.Data;
        _changedProjectData.RequiredMinGsd = _projectEventGroup.RequiredMinGsd.Data;
        _changedProjectData.IsRequiredMaxGsd = _projectEventGroup.IsRequiredMaxGsd.Data;
        _changedProjectData.RequiredMaxGsd = _projectEventGroup.RequiredMaxGsd.Data;
        _changedProjectData.IsRequiredMaxPitchDeviation = _projectEventGroup.IsRequiredMaxPitchDeviation.Data;
        _changedProjectData.RequiredMaxPitchDeviation = _projectEventGroup.RequiredMaxPitchDeviation.Data;
        _changedProjectData.IsRequiredMaxRollDeviation = _projectEventGroup.IsRequiredMaxRollDeviation.Data;
        _changedProjectData.RequiredMaxRollDeviation = _projectEventGroup.RequiredMaxRollDeviation.Data;
        _changedProjectData.IsRequiredMaxYawDeviation = _projectEventGroup.IsRequiredMaxYawDeviation.Data;
        _changedProjectData.RequiredMaxYawDeviation = _projectEventGroup.RequiredMaxYawDeviation.Data;
        _changedProjectData.IsRequiredNadirOverlap = _projectEventGroup.IsRequiredNadirOverlap.Data;
        _changedProjectData.RequiredNadirOverlap = _projectEventGroup.RequiredNadirOverlap.Data;
        _changedProjectData.IsRequiredNadirSidelap = _projectEventGroup.IsRequiredNadirSidelap.Data;
        _changedProjectData.RequiredNadirSidelap = _projectEventGroup.RequiredNadirSidelap.Data;
        _changedProjectData.IsRequiredObliqueOverlap = _projectEventGroup.IsRequiredObliqueOverlap.Data;
        _changedProjectData.RequiredObliqueOverlap = _projectEventGroup.RequiredObliqueOverlap.Data;
        _changedProjectData.IsRequiredObliqueSidelap = _projectEventGroup.IsRequiredObliqueSidelap.Data;
        _changedProjectData.RequiredObliqueSidelap = _projectEventGroup.RequiredObliqueSidelap.Data;
        _changedProjectData.ShouldFlipCameraImages = _projectEventGroup.FlipCameras.Data;
        _changedProjectData.ShowAllImagesOfSameColorTypeOnMap = _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data;
        _changedProjectData.ExtraPoints = _projectEventGroup.ExtraPoints.Data;
        _changedProjectData.SelectedAdjustmentTemplate = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;
        _changedProjectData.GeoComments = GeoComments.Values.ToList();
        _changedProjectData.ProjectLogList = ProjectLog.LogEntries.ToList();
        _changedProjectData.FlightPlanFolder = _projectData.FlightPlanFolder;
        _changedProjectData.ProjectFolder = _projectData.ProjectFolder;
        _changedProjectData.ProjectType = _projectData.ProjectType;
        _changedProjectData.MissionFolders.Clear();
        // Mission folders and map sources are overwritten with the saved copy's lists, so these
        // two lists never differ between the hashes compared below.
        foreach (var folderPathItem in _projectData.MissionFolders)
        {
            _changedProjectData.MissionFolders.Add(folderPathItem);
        }

        _changedProjectData.MapSourceFiles.Clear();
        foreach (var path in _projectData.MapSourceFiles)
        {
            _changedProjectData.MapSourceFiles.Add(path);
        }

        _changedProjectData.ProjectFormat = _projectData.ProjectFormat;

        var changedHash = _changedProjectData.GetHashString();
        var savedHash = _projectData.GetHashString();
        if (changedHash != savedHash || DirtyFlag)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Writes the project to path, or to the current project file, asking for a location when that
    /// file does not exist yet. It refuses until the project and its images on the map are loaded.
    /// Before writing, folders are stored relative to the project file, requirements and edited
    /// fields are copied into the saved copy, and a project folder is created if there is none. On
    /// success DirtyFlag is cleared and the path moves to the end of the recent list.
    /// </summary>
    public bool SaveProject(string path = null, bool saveAs = false)
    {
        // The busy cursor is disposed on each early return and again after the write.
        var waitingObj = new UiBusyCursor();
        if (_projectEventGroup.IsProjectLoaded.Data == false || _projectEventGroup.IsImagesLoadedOnMap.Data == false)
        {
            PopupMessage.Show(-1, "Wait", "Please wait for all the images to be loaded before saving the project");
            waitingObj.Dispose();
            return false;
        }

        if (path == null || path == "")
        {
            path = _projectFullFileName;
            if (!System.IO.File.Exists(path))
            {
                // A cancelled dialog yields null, which fails the directory check below, so the
                // method returns false.
                path = SaveFileFromBrowser(null, _projectFullFileName);
            }
        }

        try
        {
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(path)))
            {
                Logger.LogError("Directory does not exist: " + path);
                waitingObj.Dispose();
                return false;
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Cannot get directory name " + path + ". " + e.Message);
            waitingObj.Dispose();
            return false;
        }

        _projectFullFileName = path;
        try
        {
            OpenProjectFile = System.IO.Path.GetFileName(path);
        }
        catch (Exception e)
        {
            OpenProjectFile = path;
            Logger.LogWarning("Could not get project file name. " + e.Message);
        }
        
        // FullFlightPlanPath becomes the folder that holds the project file.
        FullFlightPlanPath = Path.GetDirectoryName(_projectFullFileName);


        // Paths are made relative to the project file path itself, not to its folder. Example:
        // with project C:\Jobs\a.ixproject, mission C:\Jobs\M1 is stored as ..\M1. OpenProjectTask
        // appends that to the file path, giving C:\Jobs\a.ixproject\..\M1, which normalizes back
        // to C:\Jobs\M1. Entries that are already relative are kept, and an entry that throws is
        // logged and left out.
        var relativeRepos = new List<string>();
        foreach (var mission in _changedProjectData.MissionFolders)
        {
            try
            {
                if (IsFullyQualifiedAndRooted(mission))
                {
                    relativeRepos.Add(Path.GetRelativePath(_projectFullFileName, mission));
                }
                else
                {
                    relativeRepos.Add(mission);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not add " + mission + " to missions. " + e.Message);
            }
        }

        _projectData.MissionFolders.Clear();
        foreach (var repo in relativeRepos)
        {
            _projectData.MissionFolders.Add(repo);
        }

        var relativeMaps = new List<string>();
        foreach (var map in _changedProjectData.MapSourceFiles)
        {
            try
            {
                if (IsFullyQualifiedAndRooted(map))
                {
                    relativeMaps.Add(Path.GetRelativePath(_projectFullFileName, map));
                }
                else
                {
                    relativeMaps.Add(map);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not add " + map + " to maps. " + e.Message);
            }
        }

        _projectData.MapSourceFiles.Clear();
        foreach (var map in relativeMaps)
        {
            _projectData.MapSourceFiles.Add(map);
        }

        try
        {
            // Only a rooted flight plan folder is rewritten here. A relative or null one keeps
            // whatever _projectData already holds.
            if (_changedProjectData.FlightPlanFolder != null &&
                IsFullyQualifiedAndRooted(_changedProjectData.FlightPlanFolder))
            {
                _projectData.FlightPlanFolder =
                    Path.GetRelativePath(_projectFullFileName, _changedProjectData.FlightPlanFolder);
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not get relative path to flight plan folder. " + e.Message);
            _projectData.FlightPlanFolder = _changedProjectData.FlightPlanFolder;
        }

        // Requirement values are taken from the event group, where the UI edits them, not from the
        // edited copy.
        _projectData.SelectedCamera = _projectEventGroup.SelectedCamera.Data;
        _projectData.RequiredCameraSystem = _projectEventGroup.RequiredCameraSystem.Data;
        _projectData.IsRequiredMinAltitude = _projectEventGroup.IsRequiredMinAltitude.Data;
        _projectData.RequiredMinAltitude = _projectEventGroup.RequiredMinAltitude.Data;
        _projectData.IsRequiredMaxAltitude = _projectEventGroup.IsRequiredMaxAltitude.Data;
        _projectData.RequiredMaxAltitude = _projectEventGroup.RequiredMaxAltitude.Data;
        _projectData.IsRequiredMinSunAngle = _projectEventGroup.IsRequiredMinSunAngle.Data;
        _projectData.RequiredMinSunAngle = _projectEventGroup.RequiredMinSunAngle.Data;
        _projectData.IsRequiredMaxSpeed = _projectEventGroup.IsRequiredMaxSpeed.Data;
        _projectData.RequiredMaxSpeed = _projectEventGroup.RequiredMaxSpeed.Data;
        _projectData.IsRequiredMinGsd = _projectEventGroup.IsRequiredMinGsd.Data;
        _projectData.RequiredMinGsd = _projectEventGroup.RequiredMinGsd.Data;
        _projectData.IsRequiredMaxGsd = _projectEventGroup.IsRequiredMaxGsd.Data;
        _projectData.RequiredMaxGsd = _projectEventGroup.RequiredMaxGsd.Data;
        _projectData.IsRequiredMaxPitchDeviation = _projectEventGroup.IsRequiredMaxPitchDeviation.Data;
        _projectData.RequiredMaxPitchDeviation = _projectEventGroup.RequiredMaxPitchDeviation.Data;
        _projectData.IsRequiredMaxRollDeviation = _projectEventGroup.IsRequiredMaxRollDeviation.Data;
        _projectData.RequiredMaxRollDeviation = _projectEventGroup.RequiredMaxRollDeviation.Data;
        _projectData.IsRequiredMaxYawDeviation = _projectEventGroup.IsRequiredMaxYawDeviation.Data;
        _projectData.RequiredMaxYawDeviation = _projectEventGroup.RequiredMaxYawDeviation.Data;
        _projectData.IsRequiredNadirOverlap = _projectEventGroup.IsRequiredNadirOverlap.Data;
        _projectData.RequiredNadirOverlap = _projectEventGroup.RequiredNadirOverlap.Data;
        _projectData.IsRequiredNadirSidelap = _projectEventGroup.IsRequiredNadirSidelap.Data;
        _projectData.RequiredNadirSidelap = _projectEventGroup.RequiredNadirSidelap.Data;
        _projectData.IsRequiredObliqueOverlap = _projectEventGroup.IsRequiredObliqueOverlap.Data;
        _projectData.RequiredObliqueOverlap = _projectEventGroup.RequiredObliqueOverlap.Data;
        _projectData.IsRequiredObliqueSidelap = _projectEventGroup.IsRequiredObliqueSidelap.Data;
        _projectData.RequiredObliqueSidelap = _projectEventGroup.RequiredObliqueSidelap.Data;
        _projectData.ShouldFlipCameraImages = _projectEventGroup.FlipCameras.Data;
        _projectData.ShowAllImagesOfSameColorTypeOnMap = _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data;
        _projectData.ExtraPoints = _projectEventGroup.ExtraPoints.Data;
        _projectData.SelectedAdjustmentTemplate = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;

        _projectData.DefaultMapIndex.Clear();
        foreach (var item in _changedProjectData.DefaultMapIndex)
        {
            _projectData.DefaultMapIndex.Add(item.Key, item.Value);
        }

        _projectData.MapIndex.Clear();
        foreach (var item in _changedProjectData.MapIndex)
        {
            _projectData.MapIndex.Add(item.Key, item.Value);
        }

        _projectData.DefaultVisibleMapLayers.Clear();
        foreach (var layer in _changedProjectData.DefaultVisibleMapLayers)
        {
            _projectData.DefaultVisibleMapLayers.Add(layer);
        }

        _projectData.VisibleMapLayers.Clear();
        foreach (var layer in _changedProjectData.VisibleMapLayers)
        {
            _projectData.VisibleMapLayers.Add(layer);
        }

        _projectData.FlightPlanOverlapRequirement = _changedProjectData.FlightPlanOverlapRequirement;
        _projectData.FlightPlanSidelapRequirement = _changedProjectData.FlightPlanSidelapRequirement;
        _projectData.NumberOfRunTests = _changedProjectData.NumberOfRunTests;
        _projectData.ImageSearchPath.Clear();
        foreach (var img in _changedProjectData.ImageSearchPath)
        {
            _projectData.ImageSearchPath.Add(img);
        }

        _projectData.Aircraft = _changedProjectData.Aircraft;
        _projectData.Approved = _changedProjectData.Approved;
        _projectData.CompanyName = _changedProjectData.CompanyName;
        _projectData.Customer = _changedProjectData.Customer;
        _projectData.Date = _changedProjectData.Date;
        _projectData.Location = _changedProjectData.Location;
        _projectData.LogoPath = _changedProjectData.LogoPath;
        _projectData.Notes = _changedProjectData.Notes;
        _projectData.Operator = _changedProjectData.Operator;
        _projectData.Reviewer = _changedProjectData.Reviewer;

        // Save As clears the project folder so that a new one is created beside the new file.
        // SaveProjectAs copies the old folder's contents into it afterwards.
        if (saveAs)
        {
            _changedProjectData.ProjectFolder = null;
        }

        if (_changedProjectData.ProjectFolder == null)
        {
            _changedProjectData.ProjectFolder = CreateProjectFolder();

            // A newly created project folder gets its five known preview sets registered, with
            // their IDs written into both copies.
            InitKnownPreviewSets();
        }

        try
        {
            if (IsFullyQualifiedAndRooted(_changedProjectData.ProjectFolder))
            {
                _projectData.ProjectFolder =
                    Path.GetRelativePath(_projectFullFileName, _changedProjectData.ProjectFolder);
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not get relative path to project folder. " + e.Message);
            _projectData.ProjectFolder = _changedProjectData.ProjectFolder;
        }

        // The containers are copied, so later edits to the edited copy do not change what was just
        // saved; the items inside them are shared.
        _projectData.ProcessJobs = new List<ProcessJob>(_changedProjectData.ProcessJobs);
        _projectData.ColorBalanceJobs = new List<ColorBalanceJob>(_changedProjectData.ColorBalanceJobs);
        _projectData.RegionsOfInterest = new List<GeoPolygon>(_changedProjectData.RegionsOfInterest);
        _projectData.DuplicateList = new Dictionary<string, List<string>>(_changedProjectData.DuplicateList);
        _projectData.ImageProjectProperties = _changedProjectData.ImageProjectProperties;

        // Each image's persistent data is gathered from FullSet, so images outside the working set
        // are saved too.
        _projectData.ImageData = FullSet.Images.Values.Select(img => img.Data).ToList();
        _projectData.GeoComments = GeoComments.Values.ToList();
        _projectData.ExcludedAreaColorBalancing = new Dictionary<int, ExcludedAreaColorBalancing>(ExcludedAreaColorBalancing);
        _projectData.OverlapsList = new List<Overlap>(_changedProjectData.OverlapsList);
        _projectData.ProjectLogList = new List<LogEntry>(ProjectLog.LogEntries);

        // A failed write leaves DirtyFlag and the stored-in-file flag unchanged.
        var result = ProjectDataSerializer.Write(path, _projectData);
        if (result)
        {
            DirtyFlag = false;
            AddToRecentProjects(path);
            _projectEventGroup.IsProjectStoredInFile.Data = true;
        }

        waitingObj.Dispose();

        return result;
    }

    /// <summary>
    /// Each GetOrCreateSet call receives the stored ID and a display name. The SetId of the
    /// returned set is written back, and the five IDs are then mirrored into the edited copy so
    /// both copies name the same sets. PreviewsManager must already be assigned.
    /// </summary>
    private void InitKnownPreviewSets()
    {
        var adjPreviewSet = PreviewsManager.GetOrCreateSet(_projectData.NewIIQPreviewSetId, "Generated Previews");
        _projectData.NewIIQPreviewSetId = adjPreviewSet.SetId;

        adjPreviewSet = PreviewsManager.GetOrCreateSet(_projectData.PreviewAnalysisPreviewSetId, "Color Balanced");
        _projectData.PreviewAnalysisPreviewSetId = adjPreviewSet.SetId;

        adjPreviewSet = PreviewsManager.GetOrCreateSet(_projectData.AdjustmentsPreviewSetId, "Manually Adjusted");
        _projectData.AdjustmentsPreviewSetId = adjPreviewSet.SetId;

        adjPreviewSet = PreviewsManager.GetOrCreateSet(_projectData.ProofReadPreviewSetId, "Proofread Previews");
        _projectData.ProofReadPreviewSetId = adjPreviewSet.SetId;

        adjPreviewSet = PreviewsManager.GetOrCreateSet(_projectData.ProcessedPreviewSetId, "Processed");
        _projectData.ProcessedPreviewSetId = adjPreviewSet.SetId;

        _changedProjectData.NewIIQPreviewSetId = _projectData.NewIIQPreviewSetId;
        _changedProjectData.PreviewAnalysisPreviewSetId = _projectData.PreviewAnalysisPreviewSetId;
        _changedProjectData.AdjustmentsPreviewSetId = _projectData.AdjustmentsPreviewSetId;
        _changedProjectData.ProofReadPreviewSetId = _projectData.ProofReadPreviewSetId;
        _changedProjectData.ProcessedPreviewSetId = _projectData.ProcessedPreviewSetId;
    }

    /// <summary>
    /// Always asks for a new path; the path argument is replaced by the dialog result. After a
    /// successful save to a different path, the cached data folder beside the old file is copied
    /// into the matching folder beside the new one. For example, saving C:\A\p.ixproject as
    /// D:\B\q.ixproject copies C:\A\p into D:\B\q.
    /// </summary>
    public bool SaveProjectAs(string path = null)
    {
        if (_projectEventGroup.IsProjectLoaded.Data == false || _projectEventGroup.IsImagesLoadedOnMap.Data == false)
        {
            PopupMessage.Show(-1, "Wait", "Please wait for all the images to be loaded before saving the project");
            return false;
        }

        path = SaveFileFromBrowser(null, _projectFullFileName);
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        var oldProjectPath = _projectFullFileName;
        var success = SaveProject(path, true);
        try
        {
            // Nothing is copied when the save failed or the chosen path equals the old one.
            if (success == true && path != oldProjectPath)
            {
                string sourceFolder = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(oldProjectPath),
                    System.IO.Path.GetFileNameWithoutExtension(oldProjectPath));
                string destFolder = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(path),
                    System.IO.Path.GetFileNameWithoutExtension(path));
                if (Directory.Exists(sourceFolder))
                {
                    FileUtil.CopyDirectoryContent(sourceFolder, destFolder);
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("ProjectManager could not copy directories during 'Save As'. " + e.Message);
        }

        return success;
    }

    /// <summary>
    /// Refuses while a project is loaded, so callers must close first. A null or empty path opens a
    /// file dialog. A cancelled dialog leaves the path empty, which fails the existence check and
    /// returns PathIsWrong. Successful standard projects are then checked for missing previews.
    /// </summary>
    public async Task<OpenProjectState> OpenProject(string path = null)
    {
        if (_projectEventGroup.IsProjectLoaded.Data)
        {
            return OpenProjectState.Failed;
        }

        if (string.IsNullOrEmpty(path))
        {
            path = GetFilePathFromBrowser(null, null);
        }

        //If the user pressed the cancel button in the dialog box
        if (string.IsNullOrEmpty(path))
        {
            _projectFullFileName = "";
        }

        if (!System.IO.File.Exists(path))
        {
            Logger.LogError("File does not exist: " + path);
            return OpenProjectState.PathIsWrong;
        }

        var waitingObj = new UiBusyCursor();
        Logger.LogInformation("Open project: " + path);
        OpenProjectState result = OpenProjectState.Failed;
        result = await OpenProjectTask(path);
        // Only the special failure states are reported to the activity monitor; a plain Failed has
        // already shown its own popup in OpenProjectTask.
        if (result != OpenProjectState.Success && result != OpenProjectState.Failed)
        {
            var s = $"Opening Project failed because '{result}'";
            Utils.ActivityMonitor.Status(s);
        }

        if (result == OpenProjectState.Success)
        {
            ProjectLog.Add(LogEntry.Information("ProjectManager", $"Opening project with result: '{result}'"));
        }
        else
        {
            ProjectLog.Add(LogEntry.Warning("ProjectManager", $"Opening project with result: '{result}'"));
        }


        if (result == OpenProjectState.Success && ProjectType == ProjectType.StandardProject)
        {
            CheckForMissingThumbnails();
        }

        // Opening counts as having no unsaved changes, whatever the result was.
        DirtyFlag = false;
        waitingObj.Dispose();
        return result;
    }

    private async Task Yield()
    {
        await Dispatcher.Yield(DispatcherPriority
            .Background); //We have to wait a little in order for the UI to have time to respond to the data event
        await Task.Delay(50);
    }

    /// <summary>
    /// Reads the project file into a new ProjectData and rejects newer formats. It turns stored
    /// relative paths into absolute ones, pushes stored requirement values into the event groups,
    /// and restores per-image data and comments. It then adopts the data as the saved copy and
    /// mirrors it into the edited copy before handing over to CreateSavedProject. Any exception
    /// before the hand-over shows a failure popup and returns Failed; the log, image and comment
    /// sections only log their own errors.
    /// </summary>
    public async Task<OpenProjectState> OpenProjectTask(string path = null)
    {
        var openProjectActivityId = ActivityStart("Opening Project...");
        var errorMessage = "";

        // Kept in a field so that CreateSavedProject can add its mission-reading job to the same
        // dialog.
        _jobGroup = MultiProgressBar.Create("Open Project");
        var progress = _jobGroup.AddJob("Opening project");
        await progress.SetMax(5);
        await Yield();

        _persistentImageData.Clear();
        _projectFullFileName = path;
        try
        {
            OpenProjectFile = System.IO.Path.GetFileName(path);
        }
        catch (Exception e)
        {
            OpenProjectFile = path;
            Logger.LogWarning("Could not get project file name. " + e.Message);
        }
        await progress.UpdateProgress(1, "Open " + OpenProjectFile);
        await Yield();

        OpenProjectState result;
        try
        {
            var projectData = ProjectDataSerializer.Read(_projectFullFileName);
            
            // Example: a file with format 3, checked against program format 2, is rejected with
            // the newer-version message. A non-numeric format makes int.Parse throw, which also
            // ends in Failed.
            if (int.Parse(projectData.ProjectFormat) > int.Parse(ProgramProjectFormat))
            {
                errorMessage = "\nThe project have been created in a newer version of iXProcess and cannot be opened.\nPlease use the newer version.";
                throw new Exception("Wrong ProjectFormat");
            }
            
            try
            {
                await progress.UpdateProgress(1, "Reading Project Log");
                await Yield();

                ProjectLog.AddRange(projectData.ProjectLogList);
            }
            catch (Exception)
            {
                Logger.LogWarning("Unable to read ProjectLog from stored project");
            }

            

            // Relative entries are resolved by appending them to the project file path. This is
            // the inverse of SaveProject, which calls GetRelativePath against that same file path.
            var missionFolders = new List<string>(projectData.MissionFolders);
            projectData.MissionFolders.Clear();
            foreach (var folder in missionFolders)
            {
                if (IsFullyQualifiedAndRooted(folder))
                {
                    projectData.MissionFolders.Add(folder);
                }
                else
                {
                    projectData.MissionFolders.Add(_projectFullFileName + "\\" + folder);
                }
            }

            var mapSourceFiles = new List<string>(projectData.MapSourceFiles);
            projectData.MapSourceFiles.Clear();
            foreach (var file in mapSourceFiles)
            {
                if (IsFullyQualifiedAndRooted(file))
                {
                    projectData.MapSourceFiles.Add(file);
                }
                else
                {
                    projectData.MapSourceFiles.Add(_projectFullFileName + "\\" + file);
                }
            }

            // A relative flight plan folder is resolved the same way; an empty one stays empty.
            if (!string.IsNullOrEmpty(projectData.FlightPlanFolder) &&
                !IsFullyQualifiedAndRooted(projectData.FlightPlanFolder))
            {
                projectData.FlightPlanFolder = _projectFullFileName + "\\" + projectData.FlightPlanFolder;
            }

            // A project saved without a project folder gets one beside its file. The folder is
            // stored relative and then resolved by the next block, matching how saved paths are
            // handled.
            if (string.IsNullOrEmpty(projectData.ProjectFolder))
            {
                var folder = CreateProjectFolder();
                try
                {
                    if (IsFullyQualifiedAndRooted(folder))
                    {
                        folder = Path.GetRelativePath(_projectFullFileName, folder);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not get relative path to project folder. " + e.Message);
                }

                projectData.ProjectFolder = folder;
            }

            if (!IsFullyQualifiedAndRooted(projectData.ProjectFolder))
            {
                projectData.ProjectFolder = _projectFullFileName + "\\" + projectData.ProjectFolder;
                // A relative project folder that no longer exists is recreated in its default
                // place beside the project file.
                if (!Directory.Exists(projectData.ProjectFolder))
                {
                    projectData.ProjectFolder = CreateProjectFolder();
                }
            }

            // These assignments publish the stored values through the event groups before the
            // missions are loaded, so subscribers may react while opening is still in progress.
            _projectEventGroup.SelectedCamera.Data = projectData.SelectedCamera;
            _projectEventGroup.RequiredCameraSystem.Data = projectData.RequiredCameraSystem;
            _projectEventGroup.IsRequiredMinAltitude.Data = projectData.IsRequiredMinAltitude;
            _projectEventGroup.RequiredMinAltitude.Data = projectData.RequiredMinAltitude;
            _projectEventGroup.IsRequiredMaxAltitude.Data = projectData.IsRequiredMaxAltitude;
            _projectEventGroup.RequiredMaxAltitude.Data = projectData.RequiredMaxAltitude;
            _projectEventGroup.IsRequiredMinSunAngle.Data = projectData.IsRequiredMinSunAngle;
            _projectEventGroup.RequiredMinSunAngle.Data = projectData.RequiredMinSunAngle;
            _projectEventGroup.IsRequiredMaxSpeed.Data = projectData.IsRequiredMaxSpeed;
            _projectEventGroup.RequiredMaxSpeed.Data = projectData.RequiredMaxSpeed;
            _projectEventGroup.IsRequiredMinGsd.Data = projectData.IsRequiredMinGsd;
            _projectEventGroup.RequiredMinGsd.Data = projectData.RequiredMinGsd;
            _projectEventGroup.IsRequiredMaxGsd.Data = projectData.IsRequiredMaxGsd;
            _projectEventGroup.RequiredMaxGsd.Data = projectData.RequiredMaxGsd;
            _projectEventGroup.IsRequiredMaxPitchDeviation.Data = projectData.IsRequiredMaxPitchDeviation;
            _projectEventGroup.RequiredMaxPitchDeviation.Data = projectData.RequiredMaxPitchDeviation;
            _projectEventGroup.IsRequiredMaxRollDeviation.Data = projectData.IsRequiredMaxRollDeviation;
            _projectEventGroup.RequiredMaxRollDeviation.Data = projectData.RequiredMaxRollDeviation;
            _projectEventGroup.IsRequiredMaxYawDeviation.Data = projectData.IsRequiredMaxYawDeviation;
            _projectEventGroup.RequiredMaxYawDeviation.Data = projectData.RequiredMaxYawDeviation;
            _projectEventGroup.IsRequiredNadirOverlap.Data = projectData.IsRequiredNadirOverlap;
            _projectEventGroup.RequiredNadirOverlap.Data = projectData.RequiredNadirOverlap;
            _projectEventGroup.IsRequiredNadirSidelap.Data = projectData.IsRequiredNadirSidelap;
            _projectEventGroup.RequiredNadirSidelap.Data = projectData.RequiredNadirSidelap;
            _projectEventGroup.IsRequiredObliqueOverlap.Data = projectData.IsRequiredObliqueOverlap;
            _projectEventGroup.RequiredObliqueOverlap.Data = projectData.RequiredObliqueOverlap;
            _projectEventGroup.IsRequiredObliqueSidelap.Data = projectData.IsRequiredObliqueSidelap;
            _projectEventGroup.RequiredObliqueSidelap.Data = projectData.RequiredObliqueSidelap;
            _projectEventGroup.FlipCameras.Data = projectData.ShouldFlipCameraImages;
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data = projectData.ShowAllImagesOfSameColorTypeOnMap;
            _projectEventGroup.ExtraPoints.Data = projectData.ExtraPoints;
            _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = projectData.SelectedAdjustmentTemplate;

            try
            {
                var activityId = ActivityStart("Reading images...");
                await progress.UpdateProgress(1, "Reading Images");
                await Yield();

                _persistentImageData.Clear();
                // The first entry for a key wins. Later duplicates and entries with null keys are
                // only logged.
                foreach (var img in projectData.ImageData)
                {
                    if (img.Key != null)
                    {
                        if (!_persistentImageData.ContainsKey(img.Key))
                        {
                            _persistentImageData.Add(img.Key, img);
                        }
                        else
                        {
                            Logger.LogWarning("Two images with same imageID (" + img.Key +
                                              ") stored in project");
                        }
                    }
                    else
                    {
                        Logger.LogWarning("Images with imageID=null stored in project");
                    }
                }

                ActivityDone(activityId);
            }
            catch (Exception)
            {
                Logger.LogWarning("Unable to pass ImageData stored in project");
            }

            try
            {
                await progress.UpdateProgress(1, "Reading Comments");
                await Yield();

                GeoComments.Clear();
                // Comments without geo points are dropped without a log entry. Each comment that
                // is added is announced so the map can draw it.
                foreach (var comment in projectData.GeoComments)
                {
                    if (comment.GeoPoints != null)
                    {
                        if (GeoComments.TryAdd(comment.Id, comment))
                        {
                            OnNewGeoComment?.Invoke(comment);
                        }
                        else
                        {
                            Logger.LogWarning($"Two GeoComments with same ID ({comment.Id}) stored in project");
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.LogWarning("Unable to read GeoComments from stored project");
            }

            try
            {
                await progress.UpdateProgress(1, "Reading Excluded Area");
                await Yield();

                ExcludedAreaColorBalancing.Clear();
                foreach (var kvp in projectData.ExcludedAreaColorBalancing)
                {
                    if (kvp.Value.Polygon != null)
                    {
                        ExcludedAreaColorBalancing.TryAdd(kvp.Key, kvp.Value);
                    }
                }
            }
            catch (Exception)
            {
                Logger.LogWarning("Unable to read ExcludedAreaColorBalancing from stored project");
            }

            // The read data becomes the saved copy only after the sections above have run.
            // InitTempProjectData then gives the edited copy the same values, and the known
            // preview sets are ensured.
            _projectData = projectData;
            InitTempProjectData(projectData);
            InitKnownPreviewSets();
        }
        catch (Exception e)
        {
            Logger.LogWarning("Unable to parse project data. " + e.Message);
            ActivityDone(openProjectActivityId);
            var activityId = ActivityStart("Unable to open project");
            result = OpenProjectState.Failed;
            ActivityDone(activityId);
            await PopupMessage.Show(-1, "Fail", "Unable to open project." + errorMessage);
            progress.Close();
            _jobGroup.Done(false);
            result = OpenProjectState.Failed;
            return result;
        }

        await progress.UpdateProgress(1, "Open Flight Plan");
        await Yield();

        // CreateSavedProject closes the project state again and builds the missions. On success
        // the path is added to the recent list.
        result = await CreateSavedProject(_projectData.FlightPlanFolder, _projectData.MissionFolders);

        if (result == OpenProjectState.Success)
        {
            AddToRecentProjects(path);
        }
        else if (result == OpenProjectState.Failed)
        {
            await PopupMessage.Show(-1, "Fail", "Unable to open project");
            Logger.LogError("Unable to open project");
        }

        progress.Close();
        _jobGroup.Done(false);
        ActivityDone(openProjectActivityId);

        return result;
    }

    /// <summary>
    /// True only for absolute paths that have a drive or UNC root. C:\Data is true, while ..\Data
    /// and the drive-relative C:Data are false.
    /// </summary>
    public bool IsFullyQualifiedAndRooted(string path)
    {
        return Path.IsPathFullyQualified(path) && Path.IsPathRooted(path);
    }

    /// <summary>
    /// Copies every stored field the edited copy tracks, mostly into new containers, though
    /// GeoComments and ImageProjectProperties are shared by reference. Requirement values are not
    /// copied here; they live in the event groups and reach the edited copy through CheckFlag.
    /// </summary>
    private void InitTempProjectData(ProjectData projectData)
    {
        _changedProjectData.AdjustmentsPreviewSetId = projectData.AdjustmentsPreviewSetId;
        _changedProjectData.PreviewAnalysisPreviewSetId = projectData.PreviewAnalysisPreviewSetId;
        _changedProjectData.NewIIQPreviewSetId = projectData.NewIIQPreviewSetId;
        _changedProjectData.ProofReadPreviewSetId = projectData.ProofReadPreviewSetId;
        _changedProjectData.ProcessedPreviewSetId = projectData.ProcessedPreviewSetId;

        _changedProjectData.DefaultMapIndex.Clear();
        foreach (var item in projectData.DefaultMapIndex)
        {
            _changedProjectData.DefaultMapIndex.Add(item.Key, item.Value);
        }

        _changedProjectData.MapIndex.Clear();
        foreach (var item in projectData.MapIndex)
        {
            _changedProjectData.MapIndex.Add(item.Key, item.Value);
        }

        _changedProjectData.DefaultVisibleMapLayers.Clear();
        foreach (var layer in projectData.DefaultVisibleMapLayers)
        {
            _changedProjectData.DefaultVisibleMapLayers.Add(layer);
        }

        _changedProjectData.VisibleMapLayers.Clear();
        foreach (var layer in projectData.VisibleMapLayers)
        {
            _changedProjectData.VisibleMapLayers.Add(layer);
        }

        _changedProjectData.FlightPlanOverlapRequirement = projectData.FlightPlanOverlapRequirement;
        _changedProjectData.FlightPlanSidelapRequirement = projectData.FlightPlanSidelapRequirement;
        _changedProjectData.NumberOfRunTests = projectData.NumberOfRunTests;

        _changedProjectData.ImageSearchPath.Clear();
        foreach (var img in projectData.ImageSearchPath)
        {
            _changedProjectData.ImageSearchPath.Add(img);
        }

        _changedProjectData.FlightPlanFolder = projectData.FlightPlanFolder;
        _changedProjectData.FlightPlanName = projectData.FlightPlanName;
        _changedProjectData.MissionFolders.Clear();
        foreach (var folder in projectData.MissionFolders)
        {
            _changedProjectData.MissionFolders.Add(folder);
        }

        _changedProjectData.MapSourceFiles.Clear();
        foreach (var folder in projectData.MapSourceFiles)
        {
            _changedProjectData.MapSourceFiles.Add(folder);
        }

        _changedProjectData.Aircraft = projectData.Aircraft;
        _changedProjectData.Approved = projectData.Approved;
        _changedProjectData.CompanyName = projectData.CompanyName;
        _changedProjectData.Customer = projectData.Customer;
        _changedProjectData.Date = projectData.Date;
        _changedProjectData.Location = projectData.Location;
        _changedProjectData.LogoPath = projectData.LogoPath;
        _changedProjectData.Notes = projectData.Notes;
        _changedProjectData.Operator = projectData.Operator;
        _changedProjectData.Reviewer = projectData.Reviewer;
        _changedProjectData.ProjectFolder = projectData.ProjectFolder;

        _changedProjectData.GeoComments = projectData.GeoComments;
        _changedProjectData.ExcludedAreaColorBalancing = new Dictionary<int, ExcludedAreaColorBalancing>(projectData.ExcludedAreaColorBalancing);
        _changedProjectData.ProcessJobs = new List<ProcessJob>(projectData.ProcessJobs);
        _changedProjectData.RegionsOfInterest = new List<GeoPolygon>(projectData.RegionsOfInterest);
        _changedProjectData.DuplicateList = new Dictionary<string, List<string>>(projectData.DuplicateList);
        _changedProjectData.ColorBalanceJobs = new List<ColorBalanceJob>(projectData.ColorBalanceJobs);
        _changedProjectData.OverlapsList = new List<Overlap>(projectData.OverlapsList);
        _changedProjectData.ProjectLogList = new List<LogEntry>(projectData.ProjectLogList);
        _changedProjectData.ImageProjectProperties = projectData.ImageProjectProperties;
    }

    /// <summary>
    /// Resets load state without discarding project data. The flags that the UI watches go false,
    /// the analyzer is dropped, the filter is reset and pending working-set changes are cleared
    /// before OnUnloadingProject fires. FullSet, both ProjectData copies and the file path stay
    /// until the next create or open replaces them. Always returns true.
    /// </summary>
    public bool CloseProject()
    {
        FlightPlanAnalyzer = null;
        _projectEventGroup.IsProjectLoaded.Data = false;
        _projectEventGroup.IsImagesLoadedOnMap.Data = false;
        _projectEventGroup.IsProjectAnalyzed.Data = false;
        _projectEventGroup.IsOverlapsLoaded.Data = false;
        _projectEventGroup.IsPathsAnalyzed.Data = false;
        _projectEventGroup.IsDuplicatesAnalyzed.Data = false;
        _workingSetFilter = new FlightItemSet.FilterType();
        ChangesToWorkingSet.Clear();
        OnUnloadingProject?.Invoke();
        return true;
    }

    /// <summary>
    /// Deletes, with all its contents, the folder beside the project file that is named after it.
    /// For example, C:\Jobs\a.ixproject clears C:\Jobs\a, the same folder that CreateProjectFolder
    /// uses. Failures are only logged.
    /// </summary>
    private void ClearCachedDataIfNeeded(string projectPath)
    {
        try
        {
            var parent = Path.GetDirectoryName(projectPath);
            var fileName = Path.GetFileNameWithoutExtension(projectPath);
            var cachedDataFolder = Path.Combine(parent, fileName);
            if (Directory.Exists(cachedDataFolder))
            {
                Directory.Delete(cachedDataFolder, true);
            }
        }
        catch (Exception e)
        {
            Logger.LogError("ProjectManager: failed deleting old project cached data. " + e.Message);
        }
    }
    
    /// <summary>
    /// An existing entry is removed and appended again, so the newest path is always last and no
    /// path appears twice.
    /// </summary>
    private void AddToRecentProjects(string path)
    {
        var projectPaths = _projectEventGroup.RecentProjects.Data;
        if (projectPaths.Contains(path))
        {
            projectPaths.Remove(path);
        }

        projectPaths.Add(path);
        _projectEventGroup.RecentProjects.Data = projectPaths;
    }

    /// <summary>
    /// Returns the chosen file, or null on cancel or error. A start file takes precedence over a
    /// start folder.
    /// </summary>
    public string GetFilePathFromBrowser(string startFilePath = null, string startFolderPath = null)
    {
        try
        {
            using OpenFileDialog openFileDialog = new OpenFileDialog();
            if (startFilePath != null)
                openFileDialog.FileName = startFilePath;
            else if (startFolderPath != null)
                openFileDialog.InitialDirectory = startFolderPath;

            openFileDialog.Filter = "iX Process Project (*.ixproject)|*.ixproject|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.DefaultExt = "ixprocess";
            openFileDialog.CheckPathExists = true;
            openFileDialog.CheckFileExists = false;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                return openFileDialog.FileName;
        }
        catch (Exception e)
        {
            Logger.LogDebug("Exception while browsing for files: ", e);
        }

        return null;
    }

    /// <summary>
    /// Works like GetFilePathFromBrowser but uses a save dialog shown through ShowFileDialog.
    /// Returns null on cancel or error.
    /// </summary>
    private string SaveFileFromBrowser(string startFilePath = null, string startFolderPath = null)
    {
        try
        {
            using SaveFileDialog openFileDialog = new SaveFileDialog();
            if (startFilePath != null)
                openFileDialog.FileName = startFilePath;
            else if (startFolderPath != null)
                openFileDialog.InitialDirectory = startFolderPath;

            openFileDialog.Filter = "iX Process Project (*.ixproject)|*.ixproject|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.DefaultExt = "ixprocess";
            openFileDialog.CheckPathExists = true;
            openFileDialog.CheckFileExists = false;
            if (openFileDialog.ShowFileDialog() == DialogResult.OK)
                return openFileDialog.FileName;
        }
        catch (Exception e)
        {
            Logger.LogDebug("Exception while browsing for files: ", e);
        }

        return null;
    }

    /// <summary>
    /// Creates LowResPreviews inside the project folder. Returns false when no project folder could
    /// be made, for example for an unsaved project, or when the directory could not be created.
    /// </summary>
    public bool CreateAdjustedPreviewFolders()
    {
        var path = "";
        path = CreateProjectFolder();

        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        try
        {
            Directory.CreateDirectory(System.IO.Path.Combine(path, "LowResPreviews"));
            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not create adjusted previews folders. " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns the project folder when it exists. Otherwise it walks up from the project file path
    /// to the first segment with an extension and creates a folder beside it with the same base
    /// name; for example, C:\Jobs\a.ixproject gives C:\Jobs\a. With no usable path the user is
    /// asked to save first, and empty is returned; errors also return empty. The created path is
    /// returned but not stored, so callers assign it.
    /// </summary>
    public string CreateProjectFolder()
    {
        try
        {
            if (!Directory.Exists(ProjectFolder) || ProjectFolder == null)
            {
                var pathToProject = _projectFullFileName;
                for (;
                     !System.IO.Path.HasExtension(pathToProject) && pathToProject != null;
                     pathToProject = System.IO.Path.GetDirectoryName(pathToProject))
                {
                }

                if (string.IsNullOrEmpty(pathToProject))
                {
                    PopupMessage.ShowOK(-1, "Save project", "Please save the project and try again", () =>
                    {
                        SaveProjectAs();
                    });
                    return "";
                }

                var file = Path.GetFileNameWithoutExtension(pathToProject);
                pathToProject = Path.GetDirectoryName(pathToProject);
                var path = Path.Combine(pathToProject, file);

                Directory.CreateDirectory(path);
                return path;
            }

            return ProjectFolder;
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not create project folder " + e.Message);
            return "";
        }
    }

    /// <summary>
    /// True when the project path, or one of its parent segments, has an extension. It does not
    /// check that the file exists.
    /// </summary>
    public bool IsProjectSaved
    {
        get
        {
            try
            {
                var pathToProject = _projectFullFileName;
                for (;
                     !System.IO.Path.HasExtension(pathToProject) && pathToProject != null;
                     pathToProject = System.IO.Path.GetDirectoryName(pathToProject))
                {
                }

                if (string.IsNullOrEmpty(pathToProject))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not get project folder " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Rebuilds FullSet from MissionExecutions for the active camera system. Each mission becomes a
    /// Mission and each logged line a LinePass. Images at the same position and collection index
    /// share a capture point, and each logged image becomes an ImageData that reattaches stored
    /// data by key. WorkingSet, its limits and the flip settings follow. Images sharing a UniqueID
    /// with the same state abort the load; otherwise OnProjectLoaded is raised.
    /// </summary>
    private OpenProjectState CreateFlightStructure()
    {
        // Everything is cleared first, because a rebuild replaces the previous structure rather
        // than merging into it.
        FullSet.Missions.Clear();
        FullSet.Images.Clear();
        Overlaps.Clear();
        CameraSerialNumbers.Clear();

        var activeOrientation = _projectEventGroup.SelectedCamera.Data;
        var activeCameraConfig = new CameraConfiguration(null);
        var missionNo = 0;
        var includeCount = 0;
        var excludeCount = 0;

        /*
         * This is a problem. Checked and it actually has occurred in real life!
         * This happens when we have changed the camera for example
         * from left to nadir and the program opened the same mission folder
         */
        List<ImageData> sameUniqueId = new();

        // When the stored selected camera is not in the active system, the centre RGB (PAN) camera is
        // preferred, and otherwise the first camera. The choice is written back so the UI follows
        // it.
        if (!ActiveCameraSystemConfiguration.Cameras.Any(c => c.Id == activeOrientation))
        {
            var nadirCamera =
                ActiveCameraSystemConfiguration.Cameras.Where(c =>
                    c.ColorType == CameraColor.RGB && c.Position == CameraPosition.Center).FirstOrDefault();
            if (nadirCamera != null)
            {
                activeOrientation = nadirCamera.Id;
            }
            else
            {
                activeOrientation = ActiveCameraSystemConfiguration.Cameras.FirstOrDefault().Id;
            }

            _projectEventGroup.SelectedCamera.Data = activeOrientation;
        }

        // Every Mission, LinePass and capture point below is built for this camera; without it
        // nothing can be built, so the method fails.
        activeCameraConfig =
            ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);

        if (activeCameraConfig == null)
        {
            return OpenProjectState.Failed;
        }

        List<MissionExecution> missionLists = new();

        //Projects from before 2023-07-20 do not have a ProjectFormat in ProjectData
        //These projects only have one mission and they do have a valid ImageData list
        if (_projectData.ProjectFormat == "1")
        {
            // For format 1 files, stored image keys begin with a 1-based mission number, and each
            // number is matched to a loaded MissionExecution by image count. Without stored image
            // data, all missions are taken as they are.
            if (_projectData.ImageData == null)
            {
                //Keeps only missions with complete images set
                //There should only be one mission in this list
                missionLists = MissionExecutions;
            }
            else
            {
                //Sort numbers to match with numbers in ImageUniqueId
                int number = MissionExecutions.Count;
                // imageCount[i] counts the stored image keys that begin with mission number i + 1.
                int[] imageCount = new int[number];
                for (int i = 0; i < number; i++)
                {
                    imageCount[i] = _projectData.ImageData
                        .Count(img => img.Key.StartsWith($"{i + 1}"));
                }

                //i is missionNo
                for (int i = 0; i < number; i++)
                {
                    // A mission matches when its logged image count equals the stored count plus
                    // one image per camera for each logged line without info. Example: 300 stored
                    // keys, 5 lines without info and 3 cameras require 315 logged images. A single
                    // match is taken directly. With several matches, the one whose line numbers
                    // include those of the first and last stored keys wins. Any failure is logged,
                    // and that number is skipped.
                    try
                    {
                        if (MissionExecutions.Count(m => m.LoggedImages.Count == imageCount[i] +
                                m.LoggedLinesWithoutInfo.Count() * m.CameraSystemConfiguration.Cameras.Count) ==
                            1)
                        {
                            missionLists.Add(MissionExecutions.First(m => m.LoggedImages.Count == imageCount[i] +
                                m.LoggedLinesWithoutInfo.Count() * m.CameraSystemConfiguration.Cameras.Count));
                        }
                        else
                        {
                            //Check for ImageData which is formatted "atoi(pass) + "-" + imageNo + "-" + orientation"
                            var MissionsCountMatchingWithImages = MissionExecutions.Where(m =>
                                m.LoggedImages.Count == imageCount[i] +
                                m.LoggedLinesWithoutInfo.Count() * m.CameraSystemConfiguration.Cameras.Count);
                            //If this list is empty, then there is no mission with number of images matching data file
                            //or they just were not found.
                            //In both instances there will be a warning for not having images with corresponding keys
                            //which should give enough information

                            var imgFirst = _projectData.ImageData
                                .Where(img => img.Key.StartsWith($"{i + 1}")).First();
                            // Keys are split on '-', and the second part is compared with the
                            // logged images' line numbers.
                            var imgLast = _projectData.ImageData
                                .Where(img => img.Key.StartsWith($"{i + 1}")).Last();
                            var dataFirst = imgFirst.Key.Split('-');
                            var dataLast = imgLast.Key.Split('-');

                            MissionExecution firstMission2 = MissionsCountMatchingWithImages
                                .First(m => m.LoggedImages.Values
                                                .Any(j => j.LineNum.ToString() == dataFirst[1]) &&
                                            m.LoggedImages.Values.Any(j =>
                                                j.LineNum.ToString() == dataLast[1]));

                            missionLists.Add(firstMission2);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Could not add mission. " + e.Message);
                    }
                }
            }
        }
        else
        {
            // Later formats take all missions, ordered by execution start converted to UTC.
            missionLists = MissionExecutions.OrderBy(i => i.ExecutionStart.ToDateTime(DateTimeKind.Utc)).ToList();
        }

        //Exit early if nothing was found
        if (missionLists.Count == 0)
        {
            return OpenProjectState.Failed;
        }

        foreach (var missionExecution in missionLists)
        {
            // usedMissionNo is the 0-based index this mission gets in FullSet.Missions, and its
            // line passes receive it. missionNo is post-incremented when the Mission is made, so
            // the images built below get the 1-based number: 0 and 1 for the first mission.
            var usedMissionNo = FullSet.Missions.Count;
            var mission = new Mission(missionExecution.PlanName, missionNo++, activeCameraConfig);
            FullSet.Missions.Add(mission);
            foreach (var loggedImageData in missionExecution.LoggedImages.Values)
            {
                // Only the first sighting of each serial is recorded. That sighting also fills the
                // matching active camera's HwCameraSerial if it was empty.
                if (loggedImageData.CameraSerialNo != null &&
                    !CameraSerialNumbers.ContainsKey(loggedImageData.CameraSerialNo))
                {
                    CameraSerialNumbers.Add(loggedImageData.CameraSerialNo, loggedImageData.CameraConfiguration.Name);
                    var camera = ActiveCameraSystemConfiguration.Cameras
                        .FirstOrDefault(c => c.Id == loggedImageData.CameraConfiguration.Id);
                    if (camera != null && string.IsNullOrEmpty(camera.HwCameraSerial))
                    {
                        camera.HwCameraSerial = loggedImageData.CameraSerialNo;
                    }
                }
            }
            foreach (var loggedLine in missionExecution.LoggedLines)
            {
                var compensationLinePass = loggedLine.LinePass;

                var linePass = new LinePass(usedMissionNo, loggedLine.LineNumber, compensationLinePass, loggedLine, activeCameraConfig);
                var loggedImages = loggedLine.Images.Values.ToList();
                // Capture points on this line are built with the line number returned here.
                var newLineNo = mission.Add(linePass);
                var isReverseOrder = false;
                // A line counts as reversed when its first image has a higher NumInLine than its
                // last, for example 40 down to 1. Single-image lines count as forward.
                if (loggedImages.Count > 1)
                {
                    isReverseOrder = loggedImages[0].NumInLine > loggedImages[^1].NumInLine;
                }

                //Images from each camera for a single position is grouped together using a capture point
                //Will work with multiple captures per planned point too, since the index is used for multiple captures
                var capturePoints = new Dictionary<ulong, CapturePointPass>();
                // Catches repeats of a UniqueID within this line. A repeat only passes its state
                // to the FullSet image with that ID when the states differ; otherwise it is
                // logged.
                var tempExcludedImageData = new Dictionary<string, ImageData>();
                foreach (var loggedImage in loggedImages)
                {
                    //Temporary for debugging to catch rare exceptions
                    if (loggedImage == null)
                    {
                        Logger.LogDebug("");
                    }

                    // The logged camera's name is shortened the same way as the parsed system's
                    // cameras.
                    VerifyCameraName(ParsedCameraSystemConfiguration, loggedImage.CameraConfiguration);
                    var imageIndex = loggedImage.ImageCollectionIndex;

                    // The key combines position and collection index: NumInLine 12 with index 3
                    // gives 1200003. Keys stay distinct while the index is below 100000.
                    var capturePointIndex = (ulong)loggedImage.NumInLine * 100000 + (ulong)imageIndex;

                    if (!capturePoints.TryGetValue(capturePointIndex, out var capturePoint))
                    {
                        // Camera systems named PAS PANA or WFC use a capture point type that also
                        // takes the overlap event group.
                        if (IsPasPana == false)
                        {
                            capturePoint = new CapturePointPass(newLineNo, loggedImage.NumInLine, imageIndex, activeCameraConfig, isReverseOrder);
                        }
                        else
                        {
                            capturePoint = new PasPanaCapturePointPass(newLineNo, loggedImage.NumInLine, imageIndex, activeCameraConfig, isReverseOrder, _overlapEventGroup);
                        }
                        
                        capturePoint.CreatedIn = "ProjectManager.CreateFlightStructure";
                        capturePoints.Add(capturePointIndex, capturePoint);
                        linePass.Add(capturePoint);
                    }

                    var imageData = new ImageData(missionNo, loggedImage, loggedImage.CameraConfiguration,
                        capturePoint, _overlapEventGroup, _mapEventGroup.ShowHighResolutionThumbnails,
                        _convertConfigProvider, this, PreviewsManager, compensationLinePass);

                    imageData.FlightPlanName = _projectData?.FlightPlanName;
                    if (!tempExcludedImageData.TryAdd(imageData.UniqueID, imageData))
                    {
                        var dupImg = FullSet.Images.Values.FirstOrDefault(i => i.UniqueID == imageData.UniqueID);
                        if (dupImg != null && dupImg.LoggedImage.State != imageData.LoggedImage.State)
                        {
                            dupImg.LoggedImage.State = imageData.LoggedImage.State;
                        }
                        else
                        {
                            Logger.LogWarning("Exception: Images with same UniqueKey: " + imageData.UniqueKey);
                        }
                    }

                    // Images logged as missed start out excluded; all others keep their default
                    // state.
                    if (imageData.LoggedImage.State == VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImageState.Missed)
                    {
                        excludeCount++;
                        imageData.IncludedState = FlightItem.IncludedType.Excluded;
                    }
                    else
                    {
                        includeCount++;
                    }

                    // Stored data from the project file, matched on UniqueKey, replaces the new
                    // image's defaults. This is how saved per-image state survives a reload.
                    if (_persistentImageData.TryGetValue(imageData.UniqueKey, out var imageDataToAssign))
                    {
                        imageData.Data = imageDataToAssign;
                    }

                    capturePoint.Add(loggedImage.CameraConfiguration, imageData);
                    // Only the first image with a given UniqueID enters FullSet and gets the
                    // change handler. A later one with a different logged state only passes that
                    // state to the first. One with the same state is recorded, together with the
                    // first, as a pair in sameUniqueId.
                    if (FullSet.Images.TryAdd(imageData.UniqueID, imageData))
                    {
                        imageData.OnImageDataChanged += ImageDataChanged;
                    }
                    else
                    {
                        var dupImg = FullSet.Images.Values.FirstOrDefault(i => i.UniqueID == imageData.UniqueID);
                        if (dupImg != null && dupImg.LoggedImage.State != imageData.LoggedImage.State)
                        {
                            dupImg.LoggedImage.State = imageData.LoggedImage.State;
                        }
                        else
                        {
                            Logger.LogError("ProjectManager: " + imageData.UniqueKey + " has the same UniqueId as " +
                                            dupImg.UniqueKey);
                            sameUniqueId.Add(dupImg);
                            sameUniqueId.Add(imageData);
                        }
                    }
                }
            }
        }

        // The first working set is built with ROI and duplicate filtering off, whatever the
        // previous filter held.
        _workingSetFilter.FilterROI = false;
        _workingSetFilter.FilterDuplicates = false;
        WorkingSet.UpdateSet(FullSet, _workingSetFilter, activeCameraConfig, _keyboardHandler, _windowManager,
            _dispatcher);
        WorkingSetPositionLimits.FindProjectLimits(WorkingSet.Missions);
        FlipCameras = GetFlipCameras();
        // Entries come in pairs, so three clashes report 6 images. The popup is not awaited; it
        // offers to save a list of the affected images. FullSet stays filled, but the flag makes
        // the MissionExecutions setter null the missions, and callers return SameUniqueIdsExist.
        if (sameUniqueId.Count > 0)
        {
            PopupMessage.ShowYesNo(-1, "Opening Project", $"There were {sameUniqueId.Count} images which share the same unique ID!\n" +
                $"iX Process requires unique image IDs to be truly unique and for this reason the project was aborted.\n\n" +
                $"A possible solution is to split the images between separate projects.\n\n" +
                $"Do you want to create a list of affected images?\n\n" +
                $"Please contact Northwind Imaging support if you require assistance.",
                () =>
                {
                    CreateListOfNonUniqueIds(sameUniqueId);
                }, null);
            var message = $"Aborting project because '{OpenProjectState.SameUniqueIdsExist}'";
            Logger.LogWarning(message);
            Utils.ActivityMonitor.Status(message);
            _projectRejectedAsBad = true;
            return OpenProjectState.SameUniqueIdsExist;
        }
        OnProjectLoaded?.Invoke();

        return OpenProjectState.Success;
    }

    /// <summary>
    /// Starts from the first mission's camera system. Whenever a mission's system has a different
    /// name, it is replaced by a Generic system holding the current cameras plus that mission's
    /// cameras not already present with the same Id and Name. Example: X with cameras 1 C and 2 L,
    /// then Y with 1 C and 3 R, gives Generic with 1 C, 2 L and 3 R. Names and angles are then
    /// normalized.
    /// </summary>
    private void InitializeCameraSystem()
    {
        ParsedCameraSystemConfiguration = null;

        foreach (var mission in MissionExecutions)
        {
            if (ParsedCameraSystemConfiguration == null)
            {
                ParsedCameraSystemConfiguration = mission.CameraSystemConfiguration;
            }
            else
            {
                if (ParsedCameraSystemConfiguration.Name != mission.CameraSystemConfiguration.Name)
                {
                    CameraSystemConfiguration cameraSystemConfiguration = new()
                    {
                        Name = "Generic"
                    };
                    cameraSystemConfiguration.AddCameras(ParsedCameraSystemConfiguration.Cameras.ToList());
                    List<CameraConfiguration> camerasToAdd = new();
                    foreach (var cameraConfiguration in mission.CameraSystemConfiguration.Cameras)
                    {
                        if (!ParsedCameraSystemConfiguration.Cameras.Any(cam =>
                                cam.Id == cameraConfiguration.Id && cam.Name == cameraConfiguration.Name))
                        {
                            camerasToAdd.Add(cameraConfiguration);
                        }
                    }

                    cameraSystemConfiguration.AddCameras(camerasToAdd);

                    ParsedCameraSystemConfiguration = cameraSystemConfiguration;
                }
            }
        }

        // With no missions the parsed system stays null, and the MissionExecutions setter treats
        // that as a failure.
        if (ParsedCameraSystemConfiguration != null)
        {
            VerifyCameraNames(ParsedCameraSystemConfiguration);
            VerifyNonDefaultCameraAngles(ParsedCameraSystemConfiguration);
        }

        // The parsed system also becomes the active one, including the static configuration shared
        // through FlightItem. UpdateCameraSystem may later swap in a filtered copy.
        ActiveCameraSystemConfiguration = ParsedCameraSystemConfiguration;
        FlightItem.CameraSystemConfiguration = ActiveCameraSystemConfiguration;
        OnCameraSystemChanged?.Invoke();
    }

    private void VerifyCameraNames(CameraSystemConfiguration cameraSystemConfiguration)
    {
        foreach (var cameraConfiguration in cameraSystemConfiguration.Cameras)
        {
            VerifyCameraName(cameraSystemConfiguration, cameraConfiguration);
        }
    }

    /// <summary>
    /// Names shorter than three characters count as already shortened and are left alone, so
    /// repeated calls do not stack suffixes. Other non-NIR cameras are renamed to their position
    /// letter, while NIR cameras keep their name. When several cameras share position and color
    /// type, a 1-based suffix in Id order is appended unless the name already ends with it.
    /// Example: left RGB cameras with Ids 4 and 7 become L1 and L2.
    /// </summary>
    private void VerifyCameraName(CameraSystemConfiguration cameraSystemConfiguration, CameraConfiguration cameraConfiguration)
    {
        if (cameraConfiguration.Name.Length < 3)
        {
            return;
        }

        var camerasWithSameName = cameraSystemConfiguration.Cameras.Where(cam =>
                cam.Position == cameraConfiguration.Position && cam.ColorType == cameraConfiguration.ColorType)
            .OrderBy(cam => cam.Id).ToList();

        if (cameraConfiguration.ColorType == CameraColor.NIR)
        {
            cameraConfiguration.Name = cameraConfiguration.Name;
        }
        else
        {
            cameraConfiguration.Name = cameraConfiguration.Position switch
            {
                CameraPosition.Front => "F",
                CameraPosition.Left => "L",
                CameraPosition.Center => "C",
                CameraPosition.Right => "R",
                CameraPosition.Back => "B",
                _ => "?"
            };
        }

        if (camerasWithSameName.Count() > 1)
        {
            var camNo = camerasWithSameName.IndexOf(cameraConfiguration);
            if (!cameraConfiguration.Name.EndsWith($"{camNo + 1}"))
            {
                cameraConfiguration.Name += $"{camNo + 1}";
            }
        }
    }

    /// <summary>
    /// A camera whose pitch, yaw and roll are all zero is treated as unset and given pitch 90,
    /// which the warning calls nadir.
    /// </summary>
    private void VerifyNonDefaultCameraAngles(CameraSystemConfiguration cameraSystemConfiguration)
    {
        foreach (CameraConfiguration cameraConfiguration in cameraSystemConfiguration.Cameras)
        {
            if (cameraConfiguration.Pitch == 0 &&
            cameraConfiguration.Yaw == 0 &&
            cameraConfiguration.Roll == 0)
            {
                cameraConfiguration.Pitch = 90;
                Logger.LogWarning("ProjectManager: found CameraConfiguration with default values: " + cameraConfiguration.Name + ". we will correct it to be nadir");
            }
        }
    }

    /// <summary>
    /// Writes one line per affected image to a text file the user picks. The default name is
    /// SameUniqueId_ followed by day-month_hour-minute-second. Explorer then opens with the file
    /// selected. A write failure is reported in a popup.
    /// </summary>
    private void CreateListOfNonUniqueIds(List<ImageData> sameId)
    {
        var linesForTxtFile = new List<string>();
        foreach (var image in sameId)
        {
            var iinfo =
                $"Point {image.NumberInLine}, line {image.LineNo}, pass {image.LinePass}, mission {image.MissionNo}, orientation {image.LoggedImage.CameraConfiguration.Name}, unique id (ImageID_CameraSerialNo): {image.UniqueID}";
            linesForTxtFile.Add(iinfo);
        }

        var timestamp = DateTime.Now.ToString("dd-MM_HH-mm-ss");
        var name = "SameUniqueId_" + timestamp + ".txt";

        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.FileName = name;
            dialog.DefaultExt = "txt";
            dialog.Filter = "txt file (.txt)|*.txt";
            try
            {
                if (Directory.Exists(_projectFullFileName))
                {
                    dialog.InitialDirectory = _projectFullFileName;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not set initial directory " + e.Message);
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = dialog.FileName;
                if (filePath != null && filePath != "")
                {
                    try
                    {
                        File.WriteAllLines(filePath, linesForTxtFile);
                    }
                    catch (Exception e)
                    {
                        PopupMessage.Show(-1, "Same Unique Ids", "Save to " + filePath + " failed.\n" + e.Message);
                    }

                    var argument = "/select, \"" + filePath + "\"";
                    Process.Start("explorer.exe", argument);
                }
            }
        }
    }

    /// <summary>
    /// Forwards every property change of an image that entered FullSet; only those images are
    /// subscribed.
    /// </summary>
    public event Action<ImageData, PropertyChangedEventArgs> OnImageDataChanged;

    /// <summary>
    /// Toggles the image's ID in ChangesToWorkingSet on each IncludedState change, so an exclusion
    /// followed by re-inclusion leaves no entry behind.
    /// </summary>
    private void ImageDataChanged(ImageData imageData, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == "IncludedState")
        {
            if (ChangesToWorkingSet.Contains(imageData.UniqueID))
            {
                ChangesToWorkingSet.Remove(imageData.UniqueID);
            }
            else
            {
                ChangesToWorkingSet.Add(imageData.UniqueID);
            }
        }

        OnImageDataChanged?.Invoke(imageData, args);
    }

    /// <summary>
    /// Builds one rotation menu item per active camera. With no saved flip settings, each camera's
    /// own Orientation is used. Once any are saved, each camera takes the value saved under its
    /// name, and a camera missing from the map gets the enum's default value. The items are also
    /// pushed to the event group through SetFlippedCameras.
    /// </summary>
    public List<CameraItem> GetFlipCameras()
    {
        var cameraItems = new List<CameraItem>();
        for (int index = 0; index < ActiveCameraSystemConfiguration.Cameras.Count; index++)
        {
            var item = ActiveCameraSystemConfiguration.Cameras.ElementAt(index);
            var orientation = item.Orientation;
            if (ShouldFlipCameraImages.Count > 0)
            {
                orientation = ShouldFlipCameraImages.FirstOrDefault(i => i.Key == item.Name).Value;
            }

            cameraItems.Add(new CameraItem
            {
                Text = "Rotate " + item.Name + " Camera Thumbnails",
                Name = item.Name,
                OnRotationDrop = orientation.ToString()
            });
        }

        SetFlippedCameras(cameraItems);
        return cameraItems;
    }

    /// <summary>
    /// Parses each item's OnRotationDrop back into a CameraOrientation. Text that does not parse
    /// throws, and a repeated name keeps its first value.
    /// </summary>
    public void SetFlippedCameras(List<CameraItem> cameras)
    {
        var flipCameras = new Dictionary<string, CameraOrientation>();
        foreach (var camera in cameras)
        {
            flipCameras.TryAdd(camera.Name, Enum.Parse<CameraOrientation>(camera.OnRotationDrop));
        }

        _projectEventGroup.FlipCameras.Data = flipCameras;
    }

    /// <summary>
    /// Dictionary.Add throws when the Id is already used, before any event is raised.
    /// </summary>
    public GeoComment AddGeoComment(int Id, List<GeoPoint> points)
    {
        var newGeoComment = new GeoComment(Id, points);
        GeoComments.Add(Id, newGeoComment);
        OnNewGeoComment?.Invoke(newGeoComment);

        return newGeoComment;
    }

    public void RemoveGeoComment(int Id)
    {
        GeoComments.Remove(Id);
        OnRemovedGeoComment?.Invoke(Id);
    }

    public void ShowGeoCommentOnMap(int id)
    {
        OnShowCommentOnMap?.Invoke(id);
    }

    /// <summary>
    /// Picks the first free Id at or above the current count. With keys 0 and 2, the count is 2,
    /// which is taken, so 3 is used.
    /// </summary>
    public ExcludedAreaColorBalancing AddExcludedAreaColorBalancing(GeoPolygon polygon)
    {
        int newId = ExcludedAreaColorBalancing.Count;
        while (ExcludedAreaColorBalancing.ContainsKey(newId))
        {
            newId++;
        }

        ExcludedAreaColorBalancing newExcludedArea = new(newId, polygon);
        if (ExcludedAreaColorBalancing.TryAdd(newId, newExcludedArea))
        {
            OnNewExcludedAreaColorBalancing?.Invoke(newExcludedArea);
            return newExcludedArea;
        }
        
        Logger.LogError($"ProjectManager: failed adding new excluded area with id {newId}");
        return null;
    }

    public void RemoveExcludedAreaColorBalancingFromMap(ExcludedAreaColorBalancing area)
    {
        ExcludedAreaColorBalancing.Remove(area.Id);
        OnRemovedExcludedAreaColorBalancing?.Invoke(area);
    }

    public void ShowExcludedAreaColorBalancingOnMap(ExcludedAreaColorBalancing area)
    {
        OnShowExcludedAreaColorBalancingOnMap?.Invoke(area);
    }

    public void HighlightExcludedAreaColorBalancingOnMap(ExcludedAreaColorBalancing area)
    {
        OnHighlightExcludedAreaColorBalancingOnMap?.Invoke(area);
    }

    public void UpdateColorBalancingPolygons(List<ImageData> includedImages, List<ImageData> excludedImages, bool isThresholdUpdate = false)
    {
        OnUpdateColorBalancingPolygons?.Invoke(includedImages, excludedImages, isThresholdUpdate);
    }


    public void RemoveRoiFromMap(GeoPolygon polygon)
    {
        OnRemovedRoi?.Invoke(polygon);
    }

    public void ShowRoiOnMap(GeoPolygon polygon)
    {
        OnShowRoiOnMap?.Invoke(polygon);
    }

    public void HighlightRoiOnMap(GeoPolygon polygon, bool isHighlighted)
    {
        OnHighlightRoiOnMap?.Invoke(polygon, isHighlighted);
    }

    /// <summary>
    /// Clears both the in-memory overlaps and the list kept for saving.
    /// </summary>
    public void ClearOverlaps()
    {
        Overlaps?.Clear();
        OverlapsList?.Clear();
    }

    /// <summary>
    /// Starts one background overlap calculation over WorkingSet.Missions; a call made while one is
    /// running is ignored. The continuation runs whether the work finished, failed or was
    /// cancelled. A null result clears all overlaps; otherwise FinishedOverlapsCreation stores and
    /// approves them. The continuation runs on a pool thread, not the UI thread.
    /// </summary>
    public void CreateOverlaps()
    {
        if (_isOverlapCalculationInProgress)
        {
            return;
        }

        _isOverlapCalculationInProgress = true;
        _cancellationTokenSource = new CancellationTokenSource();
        _cancellationToken = _cancellationTokenSource.Token;

        ChangesToWorkingSet.Clear();
        _projectEventGroup.IsOverlapsLoaded.Data = false;
        List<Overlap> overlaps = null;
        // The dialog's cancel action cancels the token passed to the calculator.
        var jobGroup = MultiProgressBar.Create("Calculate Overlaps", false, CancelOverlaps);
        var progress = jobGroup.AddJob("Calculating overlaps");

        Task.Run(() =>
            {
                OverlapCalculator.Instance.ProjectManager = this;
                OverlapCalculator.Instance.OverlapEventGroup = _overlapEventGroup;
                
                
                if (IsPasPana)
                {
                    overlaps = OverlapCalculator.Instance.CalculatePasPanaOverlaps(WorkingSet.Missions,
                        _projectEventGroup.UsePhysicalCameraOrientation.Data, progress, null,
                        _cancellationToken);
                }
                else
                {

                    overlaps = OverlapCalculator.Instance.CalculateOverlaps(WorkingSet.Missions,
                        _projectEventGroup.UsePhysicalCameraOrientation.Data, progress, null,
                        _cancellationToken);
                }
            })
            .ContinueWith(t =>
            {
                if (overlaps != null)
                {
                    FinishedOverlapsCreation(overlaps);
                }
                else
                {
                    ClearOverlaps();
                }

                jobGroup.Done(false);
                _isOverlapCalculationInProgress = false;
            });
    }

    /// <summary>
    /// Valid only after CreateOverlaps has created the token source.
    /// </summary>
    private void CancelOverlaps()
    {
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Replaces the in-memory overlaps and marks the project dirty when the number of overlaps
    /// changed. It then stores the list for saving, approves what is above requirements, and
    /// signals that overlaps are loaded. Overlaps becomes a copy, while OverlapsList holds the list
    /// passed in.
    /// </summary>
    public void FinishedOverlapsCreation(List<Overlap> overlaps)
    {
        if (Overlaps != null && Overlaps.Count > 0)
        {
            Overlaps.Clear();
        }

        Overlaps = new List<Overlap>(overlaps);
        if (OverlapsList.Count != overlaps.Count)
            DirtyFlag = true;
        OverlapsList = overlaps;
        ApproveOverlapsAboveRequirements();
        _projectEventGroup.IsOverlapsLoaded.Data = true;
    }

    /// <summary>
    /// Prepares the calculator with the stored OverlapsList instead of recalculating, using the
    /// working-set missions filtered for the selected camera. IsOverlapsLoaded is set to false here
    /// and is not set back within this method.
    /// </summary>
    public void SetupOverlaps()
    {
        _projectEventGroup.IsOverlapsLoaded.Data = false;
        OverlapCalculator.Instance.ProjectManager = this;
        OverlapCalculator.Instance.OverlapEventGroup = _overlapEventGroup;
        var activeOrientation = _projectEventGroup.SelectedCamera.Data;
        var activeCameraConfig =
            ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);
        var missions = OverlapCalculator.Instance.FilterMissions(WorkingSet.Missions, WorkingSet.Images,
            activeCameraConfig);
        if (IsPasPana)
        {
            OverlapCalculator.Instance.SetupPasPana(missions, OverlapsList);
        }
        else
        {
            OverlapCalculator.Instance.Setup(missions, OverlapsList);
        }
    }

    public void ShowOverlapOnMap(int id)
    {
        OnShowOverlapOnMap?.Invoke(id);
    }

    public void ShowOverlapsOnMap(List<int> ids)
    {
        OnShowOverlapsOnMap?.Invoke(ids);
    }

    public void HighlightOverlapOnMap(int id)
    {
        OnHighlightOverlapOnMap?.Invoke(id);
    }

    public void HideAllOverlaps()
    {
        OnHideOverlapsOnMap?.Invoke();
    }

    /// <summary>
    /// Does nothing until a flight plan analyzer exists and a camera system is chosen.
    /// Found_In_Mission uses the parsed system as it is, Nadir_Nir and Nadir build filtered copies,
    /// and other values keep the current system. Example: Nadir on a system with left, centre and
    /// right RGB cameras keeps only the centre one. The rest runs on a pool thread.
    /// </summary>
    private void UpdateCameraSystem(bool resetIncludeState)
    {
        if (_flightPlanAnalyzer == null || _projectEventGroup.RequiredCameraSystem.Data ==
            CameraSystems.Unknown)
        {
            return;
        }

        _projectEventGroup.IsProjectAnalyzed.Data = false;

        switch (_projectEventGroup.RequiredCameraSystem.Data)
        {
            case CameraSystems.Found_In_Mission:
                ActiveCameraSystemConfiguration = ParsedCameraSystemConfiguration;
                break;
            case CameraSystems.Nadir_Nir:
                ActiveCameraSystemConfiguration = new CameraSystemConfiguration
                {
                    Name = "Nadir Nir"
                };
                // "Nadir Nir" keeps every centre camera plus any NIR camera. "Nadir" keeps only
                // centre RGB (PAN) cameras.
                ActiveCameraSystemConfiguration.AddCameras(ParsedCameraSystemConfiguration.Cameras.Where(cam =>
                        cam.Position == CameraPosition.Center || cam.ColorType == CameraColor.NIR)
                    .ToList());
                break;
            case CameraSystems.Nadir:
                ActiveCameraSystemConfiguration = new CameraSystemConfiguration
                {
                    Name = "Nadir"
                };
                ActiveCameraSystemConfiguration.AddCameras(ParsedCameraSystemConfiguration.Cameras.Where(cam =>
                        cam.Position == CameraPosition.Center && cam.ColorType == CameraColor.RGB)
                    .ToList());
                break;
            default:
                break;
        }

        FlightItem.CameraSystemConfiguration = ActiveCameraSystemConfiguration;

        Task.Run(() =>
        {
            //This avoids a situation where the camera currently selected in the UI has been removed
            if (ActiveCameraSystemConfiguration.Cameras.Count > 0)
            {
                if (!ActiveCameraSystemConfiguration.Cameras.Any(cam => cam.Id == _projectEventGroup.SelectedCamera.Data))
                {
                    _projectEventGroup.SelectedCamera.Data = ActiveCameraSystemConfiguration.Cameras[0].Id;
                }
            }
            // Runs before inclusion is updated, still on the pool thread, using the active system
            // just chosen.
            _flightPlanAnalyzer.FindMissingImages(this, ActiveCameraSystemConfiguration);

            var cameraIdChoice = ActiveCameraSystemConfiguration.Cameras.Select(cam => cam.Id);
            foreach (var image in FullSet.Images.Values)
            {
                var cameraId = image.LoggedImage.CameraConfiguration.Id;
                if (!cameraIdChoice.Contains(cameraId))
                {
                    // Images from cameras outside the active system are excluded. With
                    // resetIncludeState, all other images are included again. Each change goes
                    // through the dispatcher because it raises property changes that the UI
                    // watches.
                    _dispatcher.Invoke(() => image.IncludedState = FlightItem.IncludedType.Excluded);
                }
                else if (resetIncludeState)
                {
                    _dispatcher.Invoke(() => image.IncludedState = FlightItem.IncludedType.Included);
                }
            }

            // Set back to true from the pool thread once inclusion has been updated; it was set to
            // false before the switch.
            _projectEventGroup.IsProjectAnalyzed.Data = true;
            OnCameraSystemChanged?.Invoke();
        });
    }

    /// <summary>
    /// Uses the edited system directly. It then keeps the old CameraSystem.json under a timestamped
    /// name and writes the new one. Both file steps share one try block, so if the move throws, the
    /// new file is not written, but the in-memory change stays.
    /// </summary>
    public void UpdateCameraSystemAfterEdit(CameraSystemConfiguration cameraSystemConfiguration)
    {
        ActiveCameraSystemConfiguration = cameraSystemConfiguration;
        FlightItem.CameraSystemConfiguration = ActiveCameraSystemConfiguration;
        try
        {
            var pathToCameraSystem = Path.Combine(FlightPlanFolder, "CameraSystem.json");
            var originalFile = Path.Combine(FlightPlanFolder, $"OldCameraSystem_{DateTime.Now.ToString("dd-MM-yy_HH-mm-ss")}.json");
            File.Move(pathToCameraSystem, originalFile);
            string json = System.Text.Json.JsonSerializer.Serialize(ActiveCameraSystemConfiguration);
            File.WriteAllText(pathToCameraSystem, json);
        }
        catch (Exception e)
        {
            Logger.LogWarning("Could not move CameraSystem.json. " + e.Message);
        }

        OnCameraSystemChanged?.Invoke();
    }

    /// <summary>
    /// Re-approves all overlaps from their status. Requirement values are first copied into the
    /// overlap tolerances. Then, on each merged line, overlaps above tolerance are approved, a
    /// camera's first image gets its backward overlap approved and its last image its forward
    /// overlap, and directions not required for the position are approved by the static overload.
    /// Does nothing before any overlaps exist.
    /// </summary>
    private void ApproveOverlapsAboveRequirements()
    {
        if (Overlaps.Count == 0)
        {
            return;
        }

        var activityId = ActivityStart("Approving overlaps...");

        _overlapEventGroup.OverlapNadirTolerance.Data = _projectEventGroup.RequiredNadirOverlap.Data;
        _overlapEventGroup.OverlapObliqueTolerance.Data = _projectEventGroup.RequiredObliqueOverlap.Data;
        _overlapEventGroup.SidelapNadirTolerance.Data = _projectEventGroup.RequiredNadirSidelap.Data;
        _overlapEventGroup.SidelapObliqueTolerance.Data = _projectEventGroup.RequiredObliqueSidelap.Data;
        var isRequiredNadirOverlap = _projectEventGroup.IsRequiredNadirOverlap.Data;
        var isRequiredObliqueOverlap = _projectEventGroup.IsRequiredObliqueOverlap.Data;
        var isRequiredNadirSidelap = _projectEventGroup.IsRequiredNadirSidelap.Data;
        var isRequiredObliqueSidelap = _projectEventGroup.IsRequiredObliqueSidelap.Data;
        foreach (var line in OverlapCalculator.Instance.MergedLines)
        {
            // Lowest and highest capture point ImageNo per camera Id on this line. Example: a
            // camera with images at 3 through 17 marks 3 as first and 17 as last.
            var minImageNoForCameraItemNo = new Dictionary<int, int>();
            var maxImageNoForCameraItemNo = new Dictionary<int, int>();
            
            //This can be optimised so it only runs once per camera
            foreach (var cameraConfiguration in ActiveCameraSystemConfiguration.Cameras)
            {
                var imagesInCamera = line.CapturePoints.Values
                    .Where(c => c.GetImage(cameraConfiguration) != null);
                if (imagesInCamera.Count() > 0)
                {
                    minImageNoForCameraItemNo.Add(cameraConfiguration.Id, imagesInCamera.Min(c => c.ImageNo));
                    maxImageNoForCameraItemNo.Add(cameraConfiguration.Id, imagesInCamera.Max(c => c.ImageNo));
                }
            }

            // The in-progress flag is raised and lowered once for each line.
            _overlapEventGroup.ApproveOverlapsInProgress.Data = true;
            if (IsPasPana == false)
            {
                foreach (var capturePoint in line.CapturePoints.Values)
                {
                    foreach (var imageData in capturePoint.Images.Values)
                    {
                        try
                        {
                            var isFirstInLine = false;
                            var isLastInLine = false;
                            // Looked up by GetCorrectedCameraOrientation, so an image counts as
                            // first or last only when that value matches a camera Id that has
                            // images on the line.
                            if (minImageNoForCameraItemNo.TryGetValue(
                                    imageData.GetCorrectedCameraOrientation(), out var imageNoForCameraItem))
                            {
                                isFirstInLine = capturePoint.ImageNo == imageNoForCameraItem;
                            }

                            if (maxImageNoForCameraItemNo.TryGetValue(imageData.GetCorrectedCameraOrientation(),
                                    out var value))
                            {
                                isLastInLine = capturePoint.ImageNo == value;
                            }

                            imageData.ForwardOverlap.Approved =
                                imageData.ForwardOverlap.Status == OverlapStatus.AboveTolerance ||
                                isLastInLine;
                            imageData.BackwardOverlap.Approved =
                                imageData.BackwardOverlap.Status == OverlapStatus.AboveTolerance ||
                                isFirstInLine;
                            imageData.RightSidelap.Approved =
                                imageData.RightSidelap.Status == OverlapStatus.AboveTolerance;
                            imageData.LeftSidelap.Approved =
                                imageData.LeftSidelap.Status == OverlapStatus.AboveTolerance;
                            ApproveOverlapsAboveRequirements(imageData, imageData.LoggedImage.CameraConfiguration.Position, ref isRequiredNadirOverlap, ref isRequiredObliqueOverlap, ref isRequiredNadirSidelap, ref isRequiredObliqueSidelap);
                        }
                        catch (Exception e)
                        {
                            Logger.LogDebug("ProjectManager: Failed checking default overlaps approval for " +
                                            imageData.NiceName + ". " + e.Message);
                        }
                    }
                }

                _overlapEventGroup.ApproveOverlapsInProgress.Data = false;
                continue;
            }
            else
            {
                // For PAS PANA and WFC systems, the capture point carries its own overlaps,
                // approved as if from a centre camera. Null overlaps are skipped both there and on
                // the images.
                foreach (var capturePoint in line.CapturePoints.Values)
                {
                    var pasPana = (PasPanaCapturePointPass)capturePoint;
                    if (pasPana.ForwardOverlap != null)
                    {
                        pasPana.ForwardOverlap.Approved = pasPana.ForwardOverlap.Status == OverlapStatus.AboveTolerance;
                    }
                    if (pasPana.BackwardOverlap != null)
                    {
                        pasPana.BackwardOverlap.Approved = pasPana.BackwardOverlap.Status == OverlapStatus.AboveTolerance;
                    }
                    if (pasPana.RightSidelap != null)
                    {
                        pasPana.RightSidelap.Approved = pasPana.RightSidelap.Status == OverlapStatus.AboveTolerance;
                    }
                    if (pasPana.LeftSidelap != null)
                    {
                        pasPana.LeftSidelap.Approved = pasPana.LeftSidelap.Status == OverlapStatus.AboveTolerance;
                    }

                    ApproveOverlapsAboveRequirements(pasPana, CameraPosition.Center, ref isRequiredNadirOverlap, ref isRequiredObliqueOverlap, ref isRequiredNadirSidelap, ref isRequiredObliqueSidelap);


                    foreach (var imageData in capturePoint.Images.Values)
                    {
                        try
                        {
                            var isFirstInLine = false;
                            var isLastInLine = false;
                            if (minImageNoForCameraItemNo.TryGetValue(
                                    imageData.GetCorrectedCameraOrientation(), out var imageNoForCameraItem))
                            {
                                isFirstInLine = capturePoint.ImageNo == imageNoForCameraItem;
                            }

                            if (maxImageNoForCameraItemNo.TryGetValue(imageData.GetCorrectedCameraOrientation(),
                                    out var value))
                            {
                                isLastInLine = capturePoint.ImageNo == value;
                            }

                            if (imageData.ForwardOverlap != null)
                                imageData.ForwardOverlap.Approved =
                                imageData.ForwardOverlap.Status == OverlapStatus.AboveTolerance ||
                                isLastInLine;
                            if (imageData.BackwardOverlap != null)
                                imageData.BackwardOverlap.Approved =
                                imageData.BackwardOverlap.Status == OverlapStatus.AboveTolerance ||
                                isFirstInLine;
                            if (imageData.RightSidelap != null)
                                imageData.RightSidelap.Approved =
                                imageData.RightSidelap.Status == OverlapStatus.AboveTolerance;
                            if (imageData.LeftSidelap != null)
                                imageData.LeftSidelap.Approved =
                                imageData.LeftSidelap.Status == OverlapStatus.AboveTolerance;

                            ApproveOverlapsAboveRequirements(imageData, imageData.LoggedImage.CameraConfiguration.Position, ref isRequiredNadirOverlap, ref isRequiredObliqueOverlap, ref isRequiredNadirSidelap, ref isRequiredObliqueSidelap);
                        }
                        catch (Exception e)
                        {
                            Logger.LogDebug("ProjectManager: Failed checking default overlaps approval for " +
                                            imageData.NiceName + ". " + e.Message);
                        }
                    }
                }
            }

            _overlapEventGroup.ApproveOverlapsInProgress.Data = false;
        }

        ActivityDone(activityId);
    }

    public void RecalculateFootprints()
    {
        OnRecalculateFootprints?.Invoke();
    }

    public void ShowImagesOnMap(List<string> ids, string reason)
    {
        OnShowImageThumbnails?.Invoke(ids, reason);
    }


    /// <summary>
    /// Counts images, excluding excluded ones, that have no original preview file, and offers to
    /// create the missing previews. The progress dialog is closed before the prompt appears.
    /// Because the method is async void, exceptions are caught here and only logged.
    /// </summary>
    public async void CheckForMissingThumbnails()
    {
        var jobGroup = MultiProgressBar.Create("Check For Missing Previews");
        var progress = jobGroup.AddJob("Checking");

        int totalImageCount = FullSet.Images.Values.Count;
        await progress.SetMax(totalImageCount);
        var count = 0;
        var imageCount = 0;
        try
        {
            // Integer division by 400, then division by 10 rounded to even, then times 10. For
            // 20000 images: 50, then 5, giving an update every 50 images. Any count below 2400
            // gives 0, and the branch below then updates on every image.
            int modulus = (int)Math.Round(totalImageCount / 400 / 10d) * 10;

            foreach (var image in FullSet.Images.Values)
            {
                Interlocked.Increment(ref imageCount);

                if (!File.Exists(image.OriginalPreviewFilePath) && image.IncludedState != FlightItem.IncludedType.Excluded)
                {
                    Interlocked.Increment(ref count);
                }

                if (modulus == 0)
                {
                    await progress.UpdateProgress(imageCount, $"Checked {imageCount} of {totalImageCount} images.");
                }
                else
                {
                    if (imageCount % modulus == 0)
                    {
                        await progress.UpdateProgress(modulus, $"Checked {imageCount} of {totalImageCount} images.");
                    }
                }

            }
            await progress.UpdateProgress(modulus, $"Checked {totalImageCount} of {totalImageCount} images.");
            progress.Close();
            jobGroup.Done(false);

            if (count > 0)
            {
                string message = count > 1 ? $"{count} images are missing their original previews." : $"{count} image is missing its original preview.";
                message += "\n\nThey can be created from the 'Project -> Create missing previews' menu later or iX Process can do it now.\n\nDo you want to create them now?\n\n";
                await PopupMessage.ShowYesNo(-1, "Missing Previews", message, CreatePreviewsAgain, null);
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Unable to create missing thumbnails upon open. Exception: " + e.Message);
        }
    }

    /// <summary>
    /// Raised from the missing-previews prompt; subscribers do the actual creation.
    /// </summary>
    public void CreatePreviewsAgain()
    {
        OnCreateMissingPreviews?.Invoke();
    }

    /// <summary>
    /// Adds the angle rounded to the nearest quarter turn, as floor((angle + 45) / 90) steps, so 44
    /// adds 0 and 46 adds 1. Sums of -1 to -3 wrap to 3, 2 and 1, and % 4 folds sums of 4 and
    /// above. Example: rotation 3 plus 100 degrees gives 3 + 1 = 4, which becomes 0.
    /// </summary>
    public Rotation AddAngleToRotation(Rotation rotation, double angle)
    {
        int val = (int)rotation + (int)Math.Floor((angle + 45) / 90);
        switch (val)
        {
            case -1:
                val = 3;
                break;
            case -2:
                val = 2;
                break;
            case -3:
                val = 1;
                break;
            default:
                break;
        }

        return (Rotation)(val % 4);
    }

    /// <summary>
    /// Flags every image's preview as invalid on a pool thread, then reports the new count from the
    /// UI thread.
    /// </summary>
    public void InvalidatePreviews()
    {
        Execute.OnUIThreadAsync(async () =>
        {
            await Task.Run(() =>
            {
                foreach (var img in FullSet.Images.Values)
                {
                    img.InvalidatePreview = true;
                }
            });

            OnNoOfInvalidPreviewsChanged?.Invoke(GetNoOfInvalidatedPreviews());
        });
    }

    public void PreviewCreated()
    {
        OnNoOfInvalidPreviewsChanged?.Invoke(GetNoOfInvalidatedPreviews());
    }

    public int GetNoOfInvalidatedPreviews()
    {
        return FullSet.Images.Values.Count(i => i.InvalidatePreview);
    }

    /// <summary>
    /// Looks for a file with the same name in each immediate subfolder of the image search paths,
    /// not in the search paths themselves. It then looks in an Images folder two levels above the
    /// project file's folder; for example, project C:\J\A\B\p.ixproject checks C:\J\Images. Returns
    /// empty when nothing is found or on any exception.
    /// </summary>
    public string FindRawImagePath(string imageFullPath)
    {
        if (imageFullPath == null)
        {
            return "";
        }

        try
        {
            var parentPath = Directory.GetParent(Path.GetDirectoryName(_projectFullFileName));

            var filename = Path.GetFileName(imageFullPath);
            var fullname = "";
            foreach (var rawSearchPath in _changedProjectData.ImageSearchPath)
            {
                if (Directory.Exists(rawSearchPath))
                {
                    var folders = Directory.GetDirectories(rawSearchPath);
                    foreach (var folder in folders)
                    {
                        fullname = System.IO.Path.Combine(folder, filename);
                        if (File.Exists(fullname)) //check if you already know the paths
                        {
                            return fullname;
                        }
                    }
                }
            }

            var raw = System.IO.Path.Combine(parentPath.FullName, "..\\Images");
            raw = System.IO.Path.GetFullPath(raw);

            if (!Directory.Exists(raw))
            {
                return "";
            }

            fullname = System.IO.Path.Combine(raw, filename);
            if (File.Exists(fullname))
            {
                return fullname;
            }

            return "";
        }
        catch (Exception)
        {
            //Do nothing. This happens when attempting to access files redistributed after a camera calibration update
            return "";
        }
    }

    /// <summary>
    /// Builds the status lines for the working set. TheColour 0 marks a settled line and -1 one
    /// that needs attention; a category is 0 only when all its cases are approved or resolved.
    /// Example: 12 overlaps below tolerance with 12 approved reads "All of them approved" in colour
    /// 0, while 9 approved reads "9 of them approved" in -1. Overlap counts come from Overlaps, the
    /// last calculation, not from the current filter.
    /// </summary>
    public ObservableCollection<TextLine> GetProjectStatusSummary()
    {
        //images
        int numSelected = WorkingSet.Images.Count();

        //Overlaps
        int numOverlaps = Overlaps.Where(ovl => ovl.IsSidelap == false).Count();
        var belowOverlaps = Overlaps.Where(ovl => ovl.IsSidelap == false && ovl.Status == OverlapStatus.BelowTolerance).ToList();
        int numBelowOverlap = belowOverlaps.Count();
        int numBelowOverlapResolved = belowOverlaps.Count(ovl => ovl.Approved);
        var noOverlaps = Overlaps.Where(ovl => ovl.IsSidelap == false && ovl.Status == OverlapStatus.NoOverlap).ToList();
        int noOverlap = noOverlaps.Count();
        int noOverlapResolved = noOverlaps.Count(ovl => ovl.Approved);

        //Sidelaps
        int numSidelaps = Overlaps.Where(ovl => ovl.IsSidelap).Count();
        var belowSidelaps = Overlaps.Where(ovl => ovl.IsSidelap && ovl.Status == OverlapStatus.BelowTolerance).ToList();
        int numBelowSidelap = belowSidelaps.Count();
        int numBelowSidelapResolved = belowSidelaps.Count(ovl => ovl.Approved);
        var noSidelaps = Overlaps.Where(ovl => ovl.IsSidelap && ovl.Status == OverlapStatus.NoOverlap).ToList();
        int noSidelap = noSidelaps.Count();
        int noSidelapResolved = noSidelaps.Count(ovl => ovl.Approved);

        //Dupes
        var duplicates = WorkingSet.Images.Values.Where(img => img.IsDuplicate).ToList();
        int numDupes = duplicates.Count();
        // A duplicate counts as resolved when its DuplicateState is anything other than 0.
        int numDupesResolved = duplicates.Count(img => img.DuplicateState != 0);

        //Position
        var outsideBoundary = WorkingSet.Images.Values.Where(img => !img.IsRequiredPositionOK);
        int rejected = outsideBoundary.Count();
        int approved = outsideBoundary.Count(img => img.IsPositionApproved);

        //Problem tags
        var imagesWithProblems = WorkingSet.Images.Values.Where(i => i.ProblemTagsAsText.Any());
        // An image with problem tags counts as resolved when IsCheckImageExcluded is set.
        int numProblemTags = imagesWithProblems.Count(i => i.IsCheckImageExcluded);
        int numImagesWithProblemTags = imagesWithProblems.Count();

        //More
        int colorAdjusted = WorkingSet.Images.Values.Count(i => i.IsColorAdjusted);

        ObservableCollection<TextLine> overallStatus = new ObservableCollection<TextLine>();

        overallStatus.Add(new TextLine() { TheColour = 0, TheText = $"{numSelected} images selected for further processing" });

        if (numOverlaps > 0)
        {
            if (numBelowOverlap > 0)
            {
                overallStatus.Add(new TextLine() { TheColour = numBelowOverlapResolved == numBelowOverlap ? 0 : -1, TheText = $"{numBelowOverlap} overlaps below tolerance. {(numBelowOverlapResolved == numBelowOverlap ? "All" : $"{numBelowOverlapResolved}")} of them approved" });
            }
            else
            {
                overallStatus.Add(new TextLine()
                {
                    TheColour = 0,
                    TheText = $"{numOverlaps} overlaps. All above the tolerance"
                });
            }
            if (noOverlap > 0)             
            {
                overallStatus.Add(new TextLine() { TheColour = noOverlapResolved == noOverlap ? 0 : -1, TheText = $"{noOverlap} images without overlap. {(noOverlapResolved == noOverlap ? "All" : $"{noOverlapResolved}")} of them approved" });
            }
            else
            {
                overallStatus.Add(new TextLine() { TheColour = 0, TheText = $"No images without overlap" });
            }
        }
        else
        {
            overallStatus.Add(new TextLine() { TheColour = -1, TheText = $"No overlaps found. {(numSelected > 0 ? "Are you sure you checked your overlaps?" : "")}" });
        }

        if (numSidelaps > 0)
        {
            if (numBelowSidelap > 0)
            {
                overallStatus.Add(new TextLine() { TheColour = numBelowSidelapResolved == numBelowSidelap ? 0 : -1, TheText = $"{numBelowSidelap} side-laps below tolerance. {(numBelowSidelapResolved == numBelowSidelap ? "All" : $"{numBelowSidelapResolved}")} of them approved" });
            }
            else
            {
                overallStatus.Add(new TextLine()
                {
                    TheColour = 0,
                    TheText = $"{numSidelaps} side-laps. All above the tolerance"
                });
            }
            if (noSidelap > 0)             
            {
                overallStatus.Add(new TextLine() { TheColour = noSidelapResolved == noSidelap ? 0 : -1, TheText = $"{noSidelap} images without sidelaps. {(noSidelapResolved == noSidelap ? "All" : $"{noSidelapResolved}")} of them approved" });
            }
            else
            {
                overallStatus.Add(new TextLine() { TheColour = 0, TheText = $"No images without side-laps." });
            }
        }
        else
        {
            overallStatus.Add(new TextLine() { TheColour = -1, TheText = $"No side-laps found. {(numSelected > 0 ? $"Are you sure you checked your side-laps? " : "")}" });
        }


        if (numDupes > 0)
        {
            overallStatus.Add(new TextLine() { TheColour = numDupesResolved == duplicates.Count() ? 0 : -1, TheText = $"{numDupes} duplicate images. {(numDupesResolved == duplicates.Count() ? "All" : $"{numDupesResolved}")} of them resolved" });
        }
        else
        {
            overallStatus.Add(new TextLine() { TheColour = -1, TheText = $"No duplicate images found. {(numSelected > 0 ? $"Are you sure you checked for duplicates?" : "")}" });
        }

        if (rejected > 0)
        {
            overallStatus.Add(new TextLine() { TheColour = approved == rejected ? 0 : -1, TheText = $"{rejected} images outside position limits. {(approved == rejected ? "All" : $"{approved}")} of them resolved" });
        }
        if (numImagesWithProblemTags > 0)
        {
            overallStatus.Add(new TextLine() { TheColour = numProblemTags == numImagesWithProblemTags ? 0 : -1, TheText = $"{numImagesWithProblemTags} images with problems. {(numProblemTags == numImagesWithProblemTags ? "All" : $"{numProblemTags}")} of them resolved" });            
        }

        if (colorAdjusted > 0)
        {
            // The adjustments line is colour 0 only when every selected image is adjusted.
            overallStatus.Add(new TextLine() { TheColour = colorAdjusted == numSelected ? 0 : -1, TheText = $"{colorAdjusted} of {numSelected} images have adjustments" });
        }

        return overallStatus;
    }

    /// <summary>
    /// Returns a new empty dictionary; the image is not read.
    /// </summary>
    public Dictionary<string, string> SettingsForImageData(ImageData image)
    {
        Dictionary<string, string> settings = new();
        return settings;
    }

    /// <summary>
    /// Thin wrappers over Utils.ActivityMonitor. Start returns an ID that must be passed to
    /// ActivityDone to end that activity.
    /// </summary>
    private int ActivityStart(string message)
    {
        return Utils.ActivityMonitor.Start(message);
    }

    private int ActivityStatus(string message)
    {
        return Utils.ActivityMonitor.Status(message);
    }

    private void ActivityDone(int id)
    {
        Utils.ActivityMonitor.Done(id);
    }

    /// <summary>
    /// File-name part of the project path, or the whole path when that cannot be taken. Set on open
    /// and on save.
    /// </summary>
    public string OpenProjectFile
    {
        get;
        private set;
    }
    public Dictionary<string, string> ImageSearchMap { get; set; }

    /// <summary>
    /// Image search paths and map sources come from the edited copy. MissionFolders comes from the
    /// saved copy, which holds relative entries after SaveProject.
    /// </summary>
    public List<string> ImageSearchPathPC => _changedProjectData.ImageSearchPath;
    public List<string> MissionFolders => _projectData.MissionFolders;

    public List<string> MapSourceFiles => _changedProjectData.MapSourceFiles;

    public List<GeoPolygon> RegionsOfInterest => _changedProjectData.RegionsOfInterest;

    public string Reviewer
    {
        get => _changedProjectData.Reviewer;
        set => _changedProjectData.Reviewer = value;
    }

    public bool Approved
    {
        get => _changedProjectData.Approved;
        set => _changedProjectData.Approved = value;
    }

    public string Notes
    {
        get => _changedProjectData.Notes;
        set => _changedProjectData.Notes = value;
    }

    public string LogoPath
    {
        get => _changedProjectData.LogoPath;
        set => _changedProjectData.LogoPath = value;
    }

    public string CompanyName
    {
        get => _changedProjectData.CompanyName;
        set => _changedProjectData.CompanyName = value;
    }

    public string Location
    {
        get => _changedProjectData.Location;
        set => _changedProjectData.Location = value;
    }

    public string Aircraft
    {
        get => _changedProjectData.Aircraft;
        set => _changedProjectData.Aircraft = value;
    }

    public string Customer
    {
        get => _changedProjectData.Customer;
        set => _changedProjectData.Customer = value;
    }

    public string Date
    {
        get => _changedProjectData.Date;
        set => _changedProjectData.Date = value;
    }

    public string Operator
    {
        get => _changedProjectData.Operator;
        set => _changedProjectData.Operator = value;
    }

    public string FlightPlanFolder => _changedProjectData.FlightPlanFolder;
    public string ProjectFolder => _changedProjectData.ProjectFolder;

    /// <summary>
    /// Last segment of FlightPlanFolder. It is UNKNOWN only when GetFileName throws, and null when
    /// the folder is null.
    /// </summary>
    public string FlightPlanName
    {
        get
        {
            var name = "UNKNOWN";
            try
            {
                name = Path.GetFileName(FlightPlanFolder);
            }
            catch (Exception e)
            {
                Logger.LogError("ProjectManager: failed getting flight plan name. " + e.Message);
            }

            return name;
        }
    }

    /// <summary>
    /// Set by SaveProject to the folder that holds the project file.
    /// </summary>
    public string FullFlightPlanPath { get; set; }

    public List<string> VisibleMapLayers
    {
        get => _changedProjectData.VisibleMapLayers;
        set => _changedProjectData.VisibleMapLayers = value;
    }

    public List<string> DefaultVisibleMapLayers
    {
        get => _changedProjectData.DefaultVisibleMapLayers;
        set => _changedProjectData.DefaultVisibleMapLayers = value;
    }

    public Dictionary<string, int> MapIndex => _changedProjectData.MapIndex;

    public Dictionary<string, int> DefaultMapIndex => _changedProjectData.DefaultMapIndex;

    /// <summary>
    /// Changing either requirement stores it in the edited copy and signals
    /// OverlapRequirementUpdated.
    /// </summary>
    public int FlightPlanOverlapRequirement
    {
        get => _changedProjectData.FlightPlanOverlapRequirement;
        set
        {
            _changedProjectData.FlightPlanOverlapRequirement = value;
            _projectEventGroup.OverlapRequirementUpdated.Signal();
        }
    }

    public int FlightPlanSidelapRequirement
    {
        get => _changedProjectData.FlightPlanSidelapRequirement;
        set
        {
            _changedProjectData.FlightPlanSidelapRequirement = value;
            _projectEventGroup.OverlapRequirementUpdated.Signal();
        }
    }

    public Dictionary<string, bool> NumberOfRunTests
    {
        get => _changedProjectData.NumberOfRunTests;
        set => _changedProjectData.NumberOfRunTests = value;
    }

    public List<ProcessJob> ProcessJobs
    {
        get => _changedProjectData.ProcessJobs;
        set => _changedProjectData.ProcessJobs = value;
    }

    public List<ColorBalanceJob> ColorBalanceJobs => _changedProjectData.ColorBalanceJobs;

    /// <summary>
    /// Set by FinishedOverlapsCreation and by callers. Cleared by a successful save and at the end
    /// of OpenProject.
    /// </summary>
    public bool DirtyFlag { get; set; }

    /// <summary>
    /// Read from the saved copy, so changes made through the event group reach it only when the
    /// project is saved.
    /// </summary>
    public Dictionary<string, CameraOrientation> ShouldFlipCameraImages => _projectData.ShouldFlipCameraImages;

    public string ProjectPath => _projectFullFileName;


    public Dictionary<string, List<string>> DuplicateList
    {
        get => _changedProjectData.DuplicateList;
        set => _changedProjectData.DuplicateList = value;
    }


    /// <summary>
    /// Preview set IDs are read from the saved copy; InitKnownPreviewSets writes them to both
    /// copies.
    /// </summary>
    public string AdjustmentsPreviewSetId { get => _projectData.AdjustmentsPreviewSetId; private set => _projectData.AdjustmentsPreviewSetId = value; }
    public string PreviewAnalysisPreviewSetId { get => _projectData.PreviewAnalysisPreviewSetId; private set => _projectData.PreviewAnalysisPreviewSetId = value; }
    public string NewIIQPreviewSetId { get => _projectData.NewIIQPreviewSetId; private set => _projectData.NewIIQPreviewSetId = value; }
    public string ProofReadPreviewSetId { get => _projectData.ProofReadPreviewSetId; private set => _projectData.ProofReadPreviewSetId = value; }
    public string ProcessedPreviewSetId { get => _projectData.ProcessedPreviewSetId; private set => _projectData.ProcessedPreviewSetId = value; }

    /// <summary>
    /// True for camera systems named PAS PANA or WFC. Needs an active camera system, since its Name
    /// is read without a null check.
    /// </summary>
    public bool IsPasPana 
    { 
        get {
            string cameraName = (ActiveCameraSystemConfiguration.Name);
            if (cameraName == "PAS PANA" || cameraName == "WFC")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Assumes obliques exist until the project is analyzed and a camera system is set. After that
    /// it is true only when a system other than PAS PANA or WFC has a front, back, left or right
    /// camera.
    /// </summary>
    public bool AnyOblique
    {
        get
        {
            bool NonNadir(CameraConfiguration cam)
            {
                return cam.Position == CameraPosition.Back || cam.Position == CameraPosition.Front ||
                       cam.Position == CameraPosition.Left || cam.Position == CameraPosition.Right;
            }

            bool hasOblique = true;
            if (FlightItem.CameraSystemConfiguration != null && _projectEventGroup.IsProjectAnalyzed.Data)
            {
                if (!IsPasPana)
                {
                    hasOblique = FlightItem.CameraSystemConfiguration.Cameras.Any(NonNadir);
                }
                else
                {
                    hasOblique = false;
                }
            }
            return hasOblique;
        }
    }

    private readonly ConvertConfigProvider _convertConfigProvider;
    public ConvertConfigProvider ConvertConfigProvider { get => _convertConfigProvider; }

    /// <summary>
    /// Read from the saved copy, which create and open set directly.
    /// </summary>
    public ProjectType ProjectType => _projectData.ProjectType;

    public ImageProjectInput ImageProjectProperties 
    { 
        get => _changedProjectData.ImageProjectProperties;
        set => _changedProjectData.ImageProjectProperties = value; 
    }

    /// <summary>
    /// The view model that processes image metadata for new image projects also serves as the
    /// project file validator.
    /// </summary>
    public ObvoNo.Model.IProjectFileValidator ProjectFileValidator => _timeAndPlaceViewModel;

    private AIDataSet _aiDataSet = null;
    /// <summary>
    /// Setting the value always raises OnAIDataSetChanged with the new value, even when it has not
    /// changed.
    /// </summary>
    public AIDataSet AIDataSet
    {
        get => _aiDataSet;
        set
        {
            _aiDataSet = value;
            OnAIDataSetChanged?.Invoke(value);
        }
    }
    public event Action<AIDataSet> OnAIDataSetChanged;

    #endregion Public Properties

    #region Private Fields

    /// <summary>
    /// These values are the client IDs passed at subscription in the constructor and switched on in
    /// HandleDataEvent.
    /// </summary>
    private enum EventId
    {
        kOverlaps = 0,
        kRequiredCameraSystem,
        kUseGainMapAsDefault,
        kSelectedAdjustmentTemplate
    }

    #endregion Private Fields

    #region Utility Methods

    /// <summary>
    /// Guards CreateOverlaps against a second concurrent run; it is cleared in that method's
    /// continuation.
    /// </summary>
    private bool _isOverlapCalculationInProgress;
    private Caliburn.Micro.IWindowManager _windowManager;
    private P1WindowsFoundation.KeyboardManager.IPreviewKeyboardHandler _keyboardHandler;
    private TimeAndPlaceViewModel _timeAndPlaceViewModel;

    // Approves overlaps and sidelaps that are not required for the camera position
    private static void ApproveOverlapsAboveRequirements(IOverlapInfo overlapInfo, CameraPosition cameraPosition,
        ref bool isRequiredNadirOverlap, ref bool isRequiredObliqueOverlap, ref bool isRequiredNadirSidelap,
        ref bool isRequiredObliqueSidelap)
    {
        // Centre cameras follow the nadir switches, and every other position follows the oblique
        // ones. A requirement that is switched off approves both directions regardless of status.
        // Example: a left camera with oblique sidelap not required gets both sidelaps approved
        // even when below tolerance. The flags are passed by ref but are only read.
        if (cameraPosition == CameraPosition.Center)
        {
            if (!isRequiredNadirOverlap)
            {
                overlapInfo.ForwardOverlap.Approved = true;
                overlapInfo.BackwardOverlap.Approved = true;
            }

            if (!isRequiredNadirSidelap)
            {
                overlapInfo.RightSidelap.Approved = true;
                overlapInfo.LeftSidelap.Approved = true;
            }
        }
        else
        {
            if (!isRequiredObliqueOverlap)
            {
                overlapInfo.ForwardOverlap.Approved = true;
                overlapInfo.BackwardOverlap.Approved = true;
            }

            if (!isRequiredObliqueSidelap)
            {
                overlapInfo.RightSidelap.Approved = true;
                overlapInfo.LeftSidelap.Approved = true;
            }
        }
    }

    #endregion Utility Methods
}
