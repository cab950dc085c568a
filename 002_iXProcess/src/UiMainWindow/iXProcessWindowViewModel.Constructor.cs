/*
 * Builds the main window's view model. It stores the injected services and subscribes to project
 * manager events. It creates two DataEventDispatcher objects on the calling thread's dispatcher
 * and subscribes event-group events to them under integer EventId values, with this class as the
 * IDataEventHandler. It creates the child view models, most of which share one ImageSelection and
 * one set of event groups. It builds the workflow step list and the workflow and common tab
 * collections, where the licensed steps and tabs depend on licenseToProcess. The order of creation
 * matters in several places: MapViewModel must exist before the line info view models take its
 * zoom methods, ImageTreeViewModel must exist before the selection is initialized, and all tab
 * contents must exist before the tabs are built.
 */
using iXProcess.Calibrations;
using iXProcess.EventGroups;
using iXProcess.EventHandlers;
using iXProcess.ImageAdjustment;
using iXProcess.ImportFormats;
using iXProcess.OrganizeImages;
using iXProcess.PreviewsManagement;
using iXProcess.ProcessingEngine;
using iXProcess.Project;
using iXProcess.SummaryExport;
using iXProcess.ThumbnailBatchEngine;
using iXProcess.UiActivityMonitor;
using iXProcess.UiCameraSelector;
using iXProcess.UiDiskManagement;
using iXProcess.UiImageTree;
using iXProcess.UiInfo.UiCheckImagesInfo;
using iXProcess.UiInfo.UiCommentsInfo;
using iXProcess.UiInfo.UiDuplicates;
using iXProcess.UiInfo.UiGlobalColorBalancing;
using iXProcess.UiInfo.UiImageAdjustments;
using iXProcess.UiInfo.UiImageInfo;
using iXProcess.UiInfo.UiLineInfo;
using iXProcess.UiInfo.UiMapInfo;
using iXProcess.UiInfo.UiMissionInfo;
using iXProcess.UiInfo.UiOverlapsInfo;
using iXProcess.UiInfo.UiPositionInfo;
using iXProcess.UiInfo.UiPreviewsInfo;
using iXProcess.UiInfo.UiProcessImagesInfo;
using iXProcess.UiInfo.UiProcessImagesInfo.CalibrationEditor;
using iXProcess.UiInfo.UiProcessImagesInfo.ProcessReport;
using iXProcess.UiInfo.UiProjectInfo;
using iXProcess.UiInfo.UiReflyInfo;
using iXProcess.UiInfo.UiRegionOfInterest;
using iXProcess.UiInfo.UiWorkflow;
using iXProcess.UiMap;
using iXProcess.UiProject;
using iXProcess.UiProject.ImageProject;
using iXProcess.UiProject.IxFlightProject;
using iXProcess.UiProject.ProjectLog;
using iXProcess.UiSettings;
using iXProcess.UiSettings.GlobalSettings;
using iXProcess.UiSettings.ImportExport;
using iXProcess.UiWizard;
using SolviZa;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using DalveRix.DataObjects;
using DalveRix.Utils;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Caliburn.Micro;
using Emgu.CV;
using VelvaTo;
using Microsoft.EntityFrameworkCore;

namespace iXProcess.UiMainWindow
{
    partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        /// <summary>
        /// Observable collections, so a bound tab control sees every Add. They are get-only, so
        /// bindings keep the same instance for the window's lifetime. Both are filled near the end
        /// of the constructor.
        /// </summary>
        public ObservableCollection<TabItem> WorkflowTabs { get; } = new ObservableCollection<TabItem>();
        /// <summary>
        /// Holds the tabs that are not tied to a workflow step: map, previews, image, line,
        /// comments and refly.
        /// </summary>
        public ObservableCollection<TabItem> CommonTabs { get; } = new ObservableCollection<TabItem>();

        private string _statusText = "Status";
        private string _focusedImageName = "";

        bool _updateMap = true;
        private bool _startMapUpdate = true;
        private bool _showMap = true;
        private int _regionTolerance = 4;
        private bool _showFullSet = true;
        private bool _showFrame = true;
        private string _imageIdInFocus = "";

        /// <summary>
        /// Start widths for the three layout panes. Where these are used as star-sized grid
        /// lengths, the split is 2:1:1. The map pane gets 2/(2+1+1) = one half of the shared width
        /// and the other two panes a quarter each. The split events applied in the constructor hand
        /// their stored values to HandleDataEvent straight after.
        /// </summary>
        private GridLength _mapViewWidth = new GridLength(2, GridUnitType.Star);
        private GridLength _workflowViewWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _imageTreeViewWidth = new GridLength(1, GridUnitType.Star);

        private DispatcherTimer _testTimer = new DispatcherTimer();

        /// <summary>
        /// Takes every service and event group from the caller and creates no service of its own.
        /// The base call passes a window key, the window title and the keyboard handler, so the
        /// base class is set up before any field here is assigned.
        /// </summary>
        public iXProcessWindowViewModel(
            IPreviewKeyboardHandler keyboardHandler,
            Action terminate,
            IWindowManager windowManager,
            ApplicationVersion version, 
            ProgramOptions programOptions,
            UiConfigurationEventGroup uiConfigurationEventGroup,
            ProjectEventGroup projectEventGroup,
            OverlapEventGroup overlapEventGroup,
            PositionEventGroup positionEventGroup,
            CheckImagesEventGroup checkImagesEventGroup,
            ImagesOfPointEventGroup imagesOfPointEventGroup,
            DiskManagementEventGroup diskManagementEventGroup,
            ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup,
            ColorBalancingEventGroup colorBalancingEventGroup,
            UiImageInspectorEventGroup uiImageInspectorEventGroup,
            ProjectManager projectManager,
            PreviewsManager previewsManager,
            ThumbnailGenerator thumbnailGenerator,
            ProcessJobManager processJobManager,
            PDFSummaryCreator pdfSummaryCreator,
            JsonSummaryCreator jsonSummaryCreator,
            ImportFormatManager importFormatManager,
            MapEventGroup mapEventGroup,
            string mapCacheDirectory,
            DataEventStorage storage,
            bool licenseToProcess,
            GeometricCalibrationManager geometricCalibrationManager,
            ConvertConfigProvider convertConfigProvider,
            AdjustmentTemplateManager adjustmentTemplateManager,
            StartupEventArgs args) : base("MainWindow", "iX Process", keyboardHandler)
        {
            // Kept for later use by this class. The constructor only stores it.
            _terminate = terminate;
            _mapEventGroup = mapEventGroup;
            _projectEventGroup = projectEventGroup;
            _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

            _importFormatManager = importFormatManager;

            _projectManager = projectManager;
            // Each += makes the project manager hold a reference to this view model. The handlers
            // stay attached while the project manager lives, because nothing in the constructor
            // removes them.
            _projectManager.OnUnloadingProject += OnUnloadingProject;
            // Subscribes to the WorkingSet object returned at this moment. The set-changed and
            // images-changed notifications arrive on two separate handlers.
            _projectManager.WorkingSet.OnSetChanged += OnWorkingSetChanged;
            _projectManager.WorkingSet.OnImagesSetChanged += OnWorkingSetImagesChanged;
            _projectManager.OnCameraSystemChanged += OnCameraSystemChanged;
            _projectManager.OnCreateMissingPreviews += CreatePreviewsAgain;

            _geometricCalibrationManager = geometricCalibrationManager;

            _windowManager = windowManager;

            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _overlapEventGroup = overlapEventGroup;
            _positionEventGroup = positionEventGroup;

            _convertConfigProvider = convertConfigProvider;
            _adjustmentTemplateManager = adjustmentTemplateManager;

            // Dispatcher.CurrentDispatcher returns the dispatcher of the thread running this code.
            // The constructor must therefore run on the UI thread, or work marshalled through
            // _uiDispatcher and both DataEventDispatchers would go to the wrong thread.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            // The dispatcher is given this object as the handler and Normal priority. Each
            // Subscribe call pairs an event with an int cast from EventId, so one handler can tell
            // the sources apart.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            // This is a static event, so it is not tied to any one ThumbnailOrder instance.
            ThumbnailOrder.OnOrderImageOnMap += OnSomeoneWantsToOrderImagesOnMap;
            // The tree view display options, guide, legend and pane split events all go through
            // _dataEventDispatcher. Each one has its own EventId.
            _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowLineInfoInTreeViewEvent);
            _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowNotesInfoInTreeViewEvent);
            _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowTagInfoInTreeViewEvent);
            _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowMoreCameraInfoInTreeViewEvent);
            _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowMarkedBadInTreeViewEvent);
            _uiConfigurationEventGroup.ShowTreeViewLegendEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowTreeViewLegendEvent);
            _uiConfigurationEventGroup.ShowGuideEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowGuideEvent);
            _uiConfigurationEventGroup.MapSplit.Subscribe(_dataEventDispatcher, (int)EventId.kMapSplitEvent);
            _uiConfigurationEventGroup.WorkflowSplit.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowSplitEvent);
            _uiConfigurationEventGroup.ImageTreeSplit.Subscribe(_dataEventDispatcher, (int)EventId.kImageTreeSplitEvent);

            // Calls the handler directly with the current split objects, so the stored pane widths
            // are applied at once instead of only on the next change. This must come after the
            // field defaults and after the subscriptions above.
            HandleDataEvent((int)EventId.kMapSplitEvent, _uiConfigurationEventGroup.MapSplit);
            HandleDataEvent((int)EventId.kWorkflowSplitEvent, _uiConfigurationEventGroup.WorkflowSplit);
            HandleDataEvent((int)EventId.kImageTreeSplitEvent, _uiConfigurationEventGroup.ImageTreeSplit);

            _keyboardHandler = keyboardHandler;
            _mapCacheDirectory = mapCacheDirectory;
            _version = version;
            _licenseToProcess = licenseToProcess;

            // A single selection object is handed to many of the child view models below, so they
            // all see the same selected images. It is initialized only later, once
            // ImageTreeViewModel exists.
            _imageSelection = new ImageSelection(projectManager, projectEventGroup);

            // The menu gets OnMenu as its command callback. It also gets the license flag, which
            // it can use to shape the licensed entries.
            _menu = new MainMenuViewModel(
                OnMenu,
                programOptions,
                projectEventGroup,
                mapEventGroup,
                uiConfigurationEventGroup,
                WindowTitle,
                _licenseToProcess);

            // Reads the current Data once to set the starting state. Later changes come in through
            // the kPathAnalysisInProgressEvent subscription made further down. For example, if an
            // analysis is already running, the menu entry starts disabled.
            _menu.EnableSearchForIIQFilesStartMenu = !_projectEventGroup.IsPathsAnalysisInProgress.Data;

            StatusViewModel = new UiStatusViewModel(_projectEventGroup);

            // Must be created before LineInfoViewModel, LineInfoViewModel2 and
            // ImageAdjustmentsViewModel, because they take its zoom methods or the view model
            // itself. It gets the selection object before _imageSelection.Initialize is called.
            MapViewModel = new UiMapViewModel(_windowManager, _keyboardHandler,
                _projectManager,
                pdfSummaryCreator,
                mapEventGroup,
                _projectEventGroup,
                imagesOfPointEventGroup,
                _overlapEventGroup,
                _mapCacheDirectory,
                uiConfigurationEventGroup,
                colorBalancingEventGroup, _imageSelection);
            // The map, image tree, image info, global color balancing and adjustments view models
            // all route their open-image requests to the same OnOpenImage handler.
            MapViewModel.OnOpenImageWindow += OnOpenImage;

            // The PDF summary creator calls back into this class to capture a screenshot when it
            // saves the camera selector.
            pdfSummaryCreator.OnSaveCameraSelector += TakeScreenShot;
            _storage = storage;

            CameraSelectorViewModel = new CameraConfigLayoutViewModel(_projectEventGroup);
            // Gets OnMenu as a callback, so tree actions can start the same commands as the main
            // menu.
            ImageTreeViewModel = new UiImageTreeViewModel(_projectManager, projectEventGroup, uiConfigurationEventGroup, mapEventGroup, OnMenu, _imageSelection);
            ImageTreeViewModel.OnFlightItemsSelectedDoneEvent += OnFlightItemsSelectedDone;
            ImageTreeViewModel.OnFlightItemDoubleClickEvent += OnFlightItemDoubleClicked;
            ImageTreeViewModel.OnSelectedFlightItemChangedEvent += OnSelectedFlightItemChanged;
            // The ordering handlers are method groups of this class, so ordering requests from the
            // tree run here.
            ImageTreeViewModel.OnOrderAllLinesEvent += this.OrderAllLines;
            ImageTreeViewModel.OnOrderLineEvent += this.OrderLine;
            ImageTreeViewModel.OnOrderImageEvent += this.OrderImage;
            ImageTreeViewModel.OnOpenImageWindow += OnOpenImage;
            // Initialization needs the tree view model, so it cannot move above the tree's
            // construction.
            _imageSelection.Initialize(ImageTreeViewModel);

            ShowTagsViewModel = new ShowTagsViewModel(_uiConfigurationEventGroup);
            FilterModel = new FilterViewModel(_uiConfigurationEventGroup);
            // Tag filter requests from the filter view model go to OnSetTagFilter.
            FilterModel.OnApplyTagFilter += OnSetTagFilter;

            // OpenImageInfoWindow is passed as a callback, so the docked image info can open the
            // pop-out window itself.
            ImageInfoViewModel = new UiImageInfoViewModel(_projectManager, mapEventGroup, uiConfigurationEventGroup, projectEventGroup, _licenseToProcess, OpenImageInfoWindow);
            ImageInfoViewModel.OnOpenImageWindow += OnOpenImage;
            // The same handler also receives PropertyChanged from ImageInfoWindow further down, so
            // docked and pop-out image info changes take one path.
            ImageInfoViewModel.PropertyChanged += OnImageInfoViewChanged;

            ROIFilterInfoViewModel = new UiRoiInfoViewModel(_projectManager, _projectEventGroup);
            ROIFilterInfoViewModel.OnRoiAction += UpdateIsROIEnabled;

            // The "Main" instance gets OpenLineInfoWindow as its open-window callback. The pop-out
            // instance created later passes null in that place instead.
            LineInfoViewModel = new UiLineInfoViewModel("Main", _projectEventGroup, _uiConfigurationEventGroup, _projectManager, _imageSelection, OnFlightItemsSelectedDone, MapViewModel.ZoomToActiveImageOfPoint, MapViewModel.ZoomToGeoPolygon, OpenLineInfoWindow);

            MapInfoViewModel = new UiMapInfoViewModel(mapEventGroup, projectManager, projectEventGroup);

            MissionInfoViewModel = new UiMissionInfoViewModel();

            ProjectInfoViewModel = new UiProjectInfoViewModel(projectManager, projectEventGroup, _uiConfigurationEventGroup);

            DuplicateInfoViewModel = new UiDuplicateInfoViewModel(keyboardHandler, _windowManager, projectManager, projectEventGroup,_uiConfigurationEventGroup, _imageSelection);
            DuplicateInfoViewModel.OnShowImageOnMap += OnSomeoneWantsToDisplayImagesOnMap;
            DuplicateInfoViewModel.OnDuplicateStateChanged += DuplicateStateDataUpdated;
            // ForceUpdateWorkingSet is also the target of the working set update events from the
            // check images and global color balancing view models.
            DuplicateInfoViewModel.OnIncludeStateUpdated += ForceUpdateWorkingSet;

            WorkflowViewModel = new UiWorkflowViewModel(projectManager, pdfSummaryCreator, jsonSummaryCreator, projectEventGroup, windowManager, keyboardHandler);

            OverlapsInfoViewModel = new UiOverlapsInfoViewModel(projectManager, projectEventGroup, overlapEventGroup, uiConfigurationEventGroup, _imageSelection);

            CommentsInfoViewModel = new UiCommentsInfoViewModel(projectManager, projectEventGroup, uiConfigurationEventGroup);
            CommentsInfoViewModel.OnShowComments += GoToCommentsTab;

            PositionInfoViewModel = new UiPositionInfoViewModel(projectManager, projectEventGroup, positionEventGroup, uiConfigurationEventGroup, _imageSelection);

            CheckImagesInfoViewModel = new UiCheckImagesInfoViewModel(projectManager, projectEventGroup, checkImagesEventGroup, uiConfigurationEventGroup, _imageSelection);
            CheckImagesInfoViewModel.OnUpdateWorkingset += ForceUpdateWorkingSet;

            PreviewsInfoViewModel = new UiPreviewsInfoViewModel(previewsManager, projectManager, projectEventGroup, _imageSelection);

            // Both editor view models are locals that only reach ProcessImagesViewModel. They are
            // still created when processing is not licensed.
            var processReportWindowViewModel = new ProcessReportWindowViewModel(_window, keyboardHandler, _windowManager, _projectManager);
            // IsDebugMode is read once here, so the editor gets the debug flag as it stands at
            // construction time.
            var calibrationEditorWindowViewModel = new CalibrationEditorWindowViewModel(_window, keyboardHandler, _windowManager, _projectManager, _geometricCalibrationManager, _uiConfigurationEventGroup.IsDebugMode.Data);
            // Must be assigned before the process images and global color balancing view models,
            // which take the field.
            _thumbnailGenerator = thumbnailGenerator;
            _previewsManager = previewsManager;

            
            // Every thumbnail the generator creates calls UpdateProgress.
            _thumbnailGenerator.OnThumbnailCreated += UpdateProgress;

            ProcessImagesViewModel = new UiProcessImagesInfoViewModel( keyboardHandler, _windowManager, programOptions, projectManager, uiConfigurationEventGroup, projectEventGroup, processJobManager, processReportWindowViewModel, calibrationEditorWindowViewModel, _imageSelection, _thumbnailGenerator);

            ReflyInfoViewModel = new UiReflyInfoViewModel(projectManager, _projectEventGroup);


            // Created before GlobalColorBalancingViewModel, because that view model takes this
            // window view model as an argument.
            ImageAnalysisWindow = new UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers.ImageAnalysisWindowViewModel(_windowManager, _keyboardHandler, projectManager, previewsManager, _imageSelection);
            ImageAnalysisWindow.OnShowImagePolygonsOnMap += OnSomeoneWantsImagePolygonsOnMap;
            GlobalColorBalancingViewModel = new UiGlobalColorBalancingViewModel(_window, keyboardHandler, windowManager, projectManager, previewsManager, projectEventGroup, colorBalancingEventGroup, overlapEventGroup, mapEventGroup, _imageSelection, _thumbnailGenerator, ImageAnalysisWindow, _uiConfigurationEventGroup);
            GlobalColorBalancingViewModel.OnUpdateWorkingset += ForceUpdateWorkingSet;
            
            GlobalColorBalancingViewModel.OnOpenImageWindow += OnOpenImage;
            ImageAdjustmentsViewModel = new UiAdjustmentInfoViewModel(keyboardHandler, projectManager, MapViewModel, _projectEventGroup, imageAdjustmentsListEventGroup, uiConfigurationEventGroup, mapEventGroup, _uiImageInspectorEventGroup, _previewsManager, _convertConfigProvider, _imageSelection);
            ImageAdjustmentsViewModel.OnOpenImageWindow += OnOpenImage;
            ImageAdjustmentsViewModel.OnShowMap += OnShowMap;
            ImageAdjustmentsViewModel.OnOpenFiltersWindow += OnOpenFilters;
            // Tree selection now reaches two handlers. OnFlightItemsSelectedDone runs first, then
            // the adjustments filter, because a multicast event calls handlers in the order they
            // were added.
            ImageTreeViewModel.OnFlightItemsSelectedDoneEvent += ImageAdjustmentsViewModel.FilterViewModel.OnTreeViewSelectionChanged;
            // GetSelectedItem and GetFlightItems are passed as delegates, so the toolbar reads the
            // tree's current state each time it needs it.
            WorkflowToolbarViewModel =
                new WorkflowToolbarViewModel(projectEventGroup, 
                    overlapEventGroup, 
                    projectManager, 
                    imageAdjustmentsListEventGroup, 
                    OnMenu, 
                    ImageTreeViewModel.GetSelectedItem,
                    GlobalColorBalancingViewModel,
                    colorBalancingEventGroup, 
                    _imageSelection,
                     ImageTreeViewModel.GetFlightItems);

            // Maps each workflow step to the label shown in the step selector. Dictionary.Add
            // throws on a repeated key, and each key is added once. With a license there are 10
            // entries; without one, Adjustments and Process Images are left out, which leaves 8.
            Dictionary<WorkflowStepType, string> workflowSteps = new Dictionary<WorkflowStepType, string>();
            workflowSteps.Add(WorkflowStepType.ProjectRequirements, "Project Requirements");
            workflowSteps.Add(WorkflowStepType.EliminatingOutsideROI, "Area Of Interest");
            workflowSteps.Add(WorkflowStepType.CheckingImages, "Check Images");
            workflowSteps.Add(WorkflowStepType.EliminatingDuplicates, "Eliminate Duplicates");
            workflowSteps.Add(WorkflowStepType.CheckingOverlap, "Check Overlaps");
            workflowSteps.Add(WorkflowStepType.CheckingRollPitch, "Check Attitude");
            workflowSteps.Add(WorkflowStepType.ColorBalancing, "Color Balancing");
            if (_licenseToProcess)
            {
                workflowSteps.Add(WorkflowStepType.Adjustments, "Adjustments");
                workflowSteps.Add(WorkflowStepType.ProcessImages, "Process Images");
            }
            workflowSteps.Add(WorkflowStepType.ReportAndExport, "Report");
            // The step list is bound to the WorkflowStep event, so choosing a step in the selector
            // changes that shared value. IsImagesLoadedOnMap is passed alongside it.
            WorkflowStepModel = new WorkflowStepViewModel(new EnumListDataObject<WorkflowStepType>("Workflow Step:", _projectEventGroup.WorkflowStep, workflowSteps), _projectEventGroup.IsImagesLoadedOnMap);

            _editImageProjectViewModel = new EditImageProjectViewModel(_keyboardHandler, _windowManager, _projectEventGroup ,projectManager);
            // Edits to an image project and to map settings each report back through their own
            // update handler.
            _editImageProjectViewModel.ProjectUpdated += OnImageProjectUpdated;

            EditMapsWindow = new EditMapsWindowViewModel(_keyboardHandler, _projectEventGroup, projectManager);
            EditMapsWindow.MapsUpdated += OnMapsUpdated;

            // Gets _uiDispatcher so that project creation can marshal work back to the UI thread.
            // It also gets the stored create-tab number from the UI configuration.
            _createProjectWindowViewModel = new CreateProjectWindowViewModel(_keyboardHandler, _windowManager, _projectManager.ProjectFileValidator, _uiDispatcher, importFormatManager, _projectEventGroup, _uiConfigurationEventGroup, _uiConfigurationEventGroup.SelectedProjectCreateTabNo);
            // Flight projects and image projects are reported through separate events and
            // handlers.
            _createProjectWindowViewModel.OnIxFlightProjectCreated += OnProjectCreated;
            _createProjectWindowViewModel.CreateImageProjectViewModel.CreateProjectEvent += OnCreateImageProject;

            _editProjectViewModel = new EditProjectDialogViewModel(_keyboardHandler, _projectEventGroup, projectManager);
            _editProjectViewModel.ProjectUpdated += OnProjectUpdated;


            _checkImagesViewModel = new CheckImagesViewModel(_keyboardHandler, _projectManager, checkImagesEventGroup, projectEventGroup);

            _diskManagementViewModel = new UiDiskManagementViewModel(_window, _windowManager, _keyboardHandler, diskManagementEventGroup);

            // The pop-out line view works on the same selection and zoom callbacks as the main
            // one. It gets null as its open-window callback, and it is placed straight into
            // _lineInfoWindow.
            LineInfoViewModel2 = new UiLineInfoViewModel("PopOut", _projectEventGroup, _uiConfigurationEventGroup, _projectManager, _imageSelection, OnFlightItemsSelectedDone, MapViewModel.ZoomToActiveImageOfPoint, MapViewModel.ZoomToGeoPolygon, null);
            _lineInfoWindow = new UiLineInfoWindowViewModel(_keyboardHandler, LineInfoViewModel2);


            ImageInfoWindow = new UiImageInfoWindowViewModel(_keyboardHandler, projectEventGroup, uiConfigurationEventGroup, mapEventGroup, uiImageInspectorEventGroup, projectManager);
            ImageInfoWindow.PropertyChanged += OnImageInfoViewChanged;
            // Tag changes made in the pop-out image window go to AssignTag.
            ImageInfoWindow.OnUpdateTag += AssignTag;

            // OnAction is the callback through which the wizard asks this view model to act. The
            // wizard also gets the process job manager's event group rather than the manager
            // itself.
            WizardWindowModel = new UiWizardWindowViewModel(_keyboardHandler, projectManager, projectEventGroup, overlapEventGroup, positionEventGroup, uiConfigurationEventGroup,
                checkImagesEventGroup, imageAdjustmentsListEventGroup, processJobManager.EventGroup, colorBalancingEventGroup, _licenseToProcess,
                OnAction);

            ActivityMonitorViewModel = new UiActivityMonitorViewModel(_keyboardHandler, projectEventGroup);

            ProjectLogWindow = new ProjectLogWindowViewModel(_keyboardHandler, projectManager, projectEventGroup);

            // A second dispatcher on the same thread and priority, with this object as the handler
            // again. Project events are subscribed here, while UI configuration and map events use
            // _dataEventDispatcher.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // Each project event gets its own EventId. Project load, map images, camera choice,
            // status text, workflow step, focus and analysis state changes all reach the handler
            // through _dispatcher.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kIsProjectLoadedEvent);
            _projectEventGroup.IsImagesLoadedOnMap.Subscribe(_dispatcher, (int)EventId.kIsImagesLoadedOnMapEvent);
            _projectEventGroup.SelectedCamera.Subscribe(_dispatcher, (int)EventId.kCameraSelectorEvent);
            _projectEventGroup.StatusTextEvent.Subscribe(_dispatcher, (int)EventId.kProjectStatusUpdateEvent);
            _projectEventGroup.ShowImagesOnMap.Subscribe(_dispatcher, (int)EventId.kShowImagesOnMapEvent);
            _projectEventGroup.WorkflowStep.Subscribe(_dispatcher, (int)EventId.kWorkflowStepEvent);
            _projectEventGroup.UsePhysicalCameraOrientation.Subscribe(_dispatcher, (int)EventId.kUsePhysicalCameraOrientationEvent);
            _projectEventGroup.FocusedImageId.Subscribe(_dispatcher, (int)EventId.kImageInFocusEvent);
            _projectEventGroup.EnableShowFocusedImageFrame.Subscribe(_dispatcher, (int)EventId.kEnableShowFocusedImageFrame);
            _projectEventGroup.IsPathsAnalysisInProgress.Subscribe(_dispatcher, (int)EventId.kPathAnalysisInProgressEvent);
            _projectEventGroup.ToggleThumbnails.Subscribe(_dispatcher, (int)EventId.kToggleThumbnails);
            _projectEventGroup.IsProjectAnalyzed.Subscribe(_dispatcher, (int)EventId.kIsProjectAnalysed);
            _projectEventGroup.IsDuplicatesAnalyzed.Subscribe(_dispatcher, (int)EventId.kDuplicatesAnalyzedEvent);
            _projectEventGroup.FootPrintsUpdated.Subscribe(_dispatcher, (int)EventId.kFootPrintsUpdatedEvent);
            
            // Highlighted point changes and export mark changes both map to
            // kHiglightedPointsChanged, so one handler rebuilds the marker list for either source.
            _mapEventGroup.HiglightedPointsChanged.Subscribe(_dataEventDispatcher, (int)EventId.kHiglightedPointsChanged);
            _mapEventGroup.MarkExportPointsChanged.Subscribe(_dataEventDispatcher, (int)EventId.kHiglightedPointsChanged);
            _mapEventGroup.MarkExportPointsChanged.Subscribe(_dataEventDispatcher, (int)EventId.kHiglightedPointsChanged);
            // Changes to the map image set and to the position analysis images share the
            // kImagesChanged id and are handled the same way.
            _mapEventGroup.ImagesChanged.Subscribe(_dataEventDispatcher, (int)EventId.kImagesChanged);
            _positionEventGroup.ImagesChanged.Subscribe(_dataEventDispatcher, (int)EventId.kImagesChanged);

            // The Add order below sets the order of the settings pages: General, Project, Tags,
            // Recent Projects.
            settingview = new ObservableCollection<settingItem>();

            // Created before RestoreViewModel. Both work with the RestoreWindowsPlaces setting of
            // the UI configuration group.
            _restoreWindowsPlacesEventHandler = new RestoreWindowsPlacesEventHandler(_uiConfigurationEventGroup);

            // The restore, export and import view models share the same DataEventStorage. Restore
            // also gets the RestoreWindowsPlaces setting.
            RestoreViewModel = new ImportExportViewModel(storage, ImportExportViewModel.DialogType.Restore, keyboardHandler, _uiConfigurationEventGroup.RestoreWindowsPlaces);
            ExportViewModel = new ExportSettingsViewModel(storage, keyboardHandler);
            ImportViewModel = new ImportSettingsViewModel(storage, keyboardHandler);
            // Gets ShowTagsViewModel, which was created earlier in the constructor. Its restore,
            // import and export requests are wired to this class's open methods just below.
            _generalview = new GeneralSettingsViewModel(programOptions, _uiConfigurationEventGroup, _projectEventGroup, ShowTagsViewModel);

            _generalview.OpenRestore += OpenRestore;
            _generalview.OpenImport += OpenImport;
            _generalview.OpenExport += OpenExport;

            _projectSettingsViewModel = new ProjectSettingsViewModel(_projectEventGroup, _projectManager);
            _tagSettingsViewModel = new TagSettingsViewModel(_uiConfigurationEventGroup);
            // Gets the main menu view model, so the recent projects page can use it.
            _recentProjectsViewModel = new RecentProjectsViewModel(_menu, _projectEventGroup);

            
            settingview.Add(new settingItem() { Content = _generalview, Header = "General" });
            settingview.Add(new settingItem() { Content = _projectSettingsViewModel, Header = "Project" });
            settingview.Add(new settingItem() { Content = _tagSettingsViewModel, Header = "Tags" });
            settingview.Add(new settingItem() { Content = _recentProjectsViewModel, Header = "Recent Projects"});
            

            NewProjectPathViewModel = new NewProjectPathViewModel(_keyboardHandler, _projectManager);
            // Opening a project from the new project path view goes to the async open handler.
            NewProjectPathViewModel.OnOpenProject += OnOpenProjectAsync;

            // Sets the shared step to Project Requirements before any tab is selected. _oldStep
            // starts out equal to that value.
            _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ProjectRequirements;
            _oldStep = _projectEventGroup.WorkflowStep.Data;
            // Each tab is tagged with a tab group number: workflow tabs with WorkflowTabNo and
            // common tabs with CommonTabNo. The letter in parentheses in each tooltip is shown to
            // the user as that tab's key.
            _reportTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Generate Report", ToolTip = "Report Setup (R)", Content= WorkflowViewModel };
            _projectTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Project Requirements", ToolTip = "Project Requirements (Q)", Content = ProjectInfoViewModel };
            _roiTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Area of Interest", ToolTip = "Area of Interest (Y)", Content = ROIFilterInfoViewModel };
            _duplicateTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Eliminating Duplicates", ToolTip = "Duplicate Analysis (D)", Content = DuplicateInfoViewModel };
            _positionTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Checking Attitude", ToolTip = "Capture Attitude Analysis (T)", Content = PositionInfoViewModel };
            _overlapsTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Checking Overlaps", ToolTip = "Overlap Analysis (O)", Content = OverlapsInfoViewModel };
            _checkImageTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Checking Images", ToolTip = "Check Images (B)", Content = CheckImagesInfoViewModel };
            _colorBalanceTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Color Balancing", ToolTip = "Color Balancing (G)", Content = GlobalColorBalancingViewModel };
            // Without a license, _processImageTab and _adjustmentsTab keep their default null. Any
            // later code that uses them must allow for that.
            if (_licenseToProcess)
            {
                _processImageTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Process Images", ToolTip = "How to process export images (P)", Content = ProcessImagesViewModel };
                _adjustmentsTab = new TabItem(TabGroup.WorkflowTabNo) { Header = "Adjustments", ToolTip = "Image Adjustments (A)", Content = ImageAdjustmentsViewModel };
            }
            _mapTab = new TabItem(TabGroup.CommonTabNo) { Header = "Map", ToolTip = "Map Layers (M)", Content = MapInfoViewModel };
            _previewsTab = new TabItem(TabGroup.CommonTabNo) { Header = "Previews", ToolTip = "Preview Image Set (V)", Content = PreviewsInfoViewModel };
            _imageTab = new TabItem(TabGroup.CommonTabNo) { Header = "Image", ToolTip = "Image Information (I)", Content = ImageInfoViewModel };
            _lineTab = new TabItem(TabGroup.CommonTabNo) { Header = "Line", ToolTip = "Line Information (L)", Content = LineInfoViewModel };
            _commentTab = new TabItem(TabGroup.CommonTabNo) { Header = "Comments", ToolTip = "Geo Comments (C)", Content = CommentsInfoViewModel };
            _reflyTab = new TabItem(TabGroup.CommonTabNo) { Header = "Refly", ToolTip = "Re-fly Planning (F)", Content = ReflyInfoViewModel };

            // The order of the Add calls is the order in which the bound control lists the tabs.
            // It places Generate Report before Checking Images and Color Balancing, and puts the
            // licensed tabs last.
            WorkflowTabs.Add(_projectTab);
            WorkflowTabs.Add(_roiTab);
            WorkflowTabs.Add(_duplicateTab);
            WorkflowTabs.Add(_positionTab);
            WorkflowTabs.Add(_overlapsTab);
            WorkflowTabs.Add(_reportTab);
            WorkflowTabs.Add(_checkImageTab);
            WorkflowTabs.Add(_colorBalanceTab);
            if (_licenseToProcess)
            {
                WorkflowTabs.Add(_processImageTab);
                WorkflowTabs.Add(_adjustmentsTab);
            }
            
            CommonTabs.Add(_mapTab);
            CommonTabs.Add(_previewsTab);
            CommonTabs.Add(_imageTab);
            CommonTabs.Add(_lineTab);
            CommonTabs.Add(_commentTab);
            CommonTabs.Add(_reflyTab);

            // Starts on the project requirements tab and the map tab, which matches the step set
            // above.
            SelectedWorkflowTab=_projectTab;
            SelectedCommonTab = _mapTab;
            // Static activity monitor events report when an activity starts and when it is done.
            Utils.ActivityMonitor.OnActivityStart += OnActivityMonitorStart;
            Utils.ActivityMonitor.OnActivityDone += OnActivityMonitorDone;

            // The check is skipped in remote or remotely controlled sessions. Outside those, a
            // message is shown when IsHardwareAccelerationEnabled returns false.
            if (!(SystemParameters.IsRemoteSession || SystemParameters.IsRemotelyControlled) && !IsHardwareAccelerationEnabled())
            {
                string message = "Hardware acceleration is not enabled!\n" +
                    "Graphics performance in iX Process will improve significantly with hardware acceleration enabled.\n\n" +
                    "In Graphics/Display settings, turn on Hardware-accelerated GPU scheduling then reboot.";
                PopupMessage.ShowOK(-1, "Hardware Acceleration", message, null, null, true);
            }

            // Runs after all tabs and collections are filled, so the tab it goes to already
            // exists.
            GoToProjectTab();

            // The startup arguments are only stored here. Nothing in the constructor reads them.
            _args = args;
        }
    }
}
