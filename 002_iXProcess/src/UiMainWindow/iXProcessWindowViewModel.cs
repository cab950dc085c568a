/*
 * Holds the state of the main window's view model, a UiWindow that also receives data events and
 * keyboard input through the IDataEventHandler and IKeyboardHandler interfaces it implements. The
 * readonly fields can be set only at construction: the window manager, event groups, dispatchers,
 * storage, project and import managers, and the fixed set of tab items. The other fields can
 * change while the window runs: current selections, the chosen common and workflow tabs, taskbar
 * progress, test flags and several dialog view models. Selections are kept both as typed items
 * (capture point pass, line pass, mission) and as lists, with separate lists for expanded lines
 * and missions.
 */
namespace iXProcess.UiMainWindow
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Shell;
    using Caliburn.Micro;
    using iXProcess.Calibrations;
    using iXProcess.EventGroups;
    using iXProcess.EventHandlers;
    using iXProcess.FlightPlanUtils;
    using iXProcess.ImageAdjustment;
    using iXProcess.ImportFormats;
    using iXProcess.PreviewsManagement;
    using iXProcess.Project;
    using iXProcess.ThumbnailBatchEngine;
    using iXProcess.UiAbout;
    using iXProcess.UiDiskManagement;
    using iXProcess.UiGainMapGenerator;
    using iXProcess.UiHelp;
    using iXProcess.UiImageTree;
    using iXProcess.UiInfo.UiLineInfo;
    using iXProcess.UiLicense;
    using iXProcess.UiMoveFiles;
    using iXProcess.UiProject;
    using iXProcess.UiProject.ImageProject;
    using iXProcess.UiSettings.GlobalSettings;
    using DalveRix.DataEvents;
    using DalveRix.Utils;
    using P1WindowsFoundation;
    using P1WindowsFoundation.KeyboardManager;
    using P1WindowsFoundation.UiCommon;
    using DataEventStorage = DalveRix.DataEventStorage.DataEventStorage;

    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        private bool _forceNewPreviews;
        private bool _isTestRunning;
        private int _testState;
        private ConvertConfigProvider _convertConfigProvider;
        private readonly AdjustmentTemplateManager _adjustmentTemplateManager;
        private string _mousePositionText;

        /// <summary>
        /// Being const, this text is fixed at compile time, so changing it needs a rebuild of every
        /// assembly that reads it.
        /// </summary>
        private const string _focusedImageTooltip =
           "Click the focused image name to zoom. Use the spacebar to toggle focused image visibility.";

        /// <summary>
        /// TaskbarItemProgressState sets how the window's taskbar button shows progress: None,
        /// Indeterminate, Normal, Error or Paused.
        /// </summary>
        private TaskbarItemProgressState _showProgress;
        private CapturePointPass _selectedImageItem;
        private LinePass _selectedLineItem;
        private Mission _selectedMission;
        /// <summary>
        /// A public delegate field rather than an event, so any holder can invoke it, and a plain
        /// assignment replaces handlers attached before it.
        /// </summary>
        public Action ProjectCreated;
        /// <summary>
        /// Readonly, so the delegate can be set only in the constructor or an initializer.
        /// </summary>
        private readonly Action _terminate;
        private readonly IWindowManager _windowManager;
        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly OverlapEventGroup _overlapEventGroup;
        private readonly PositionEventGroup _positionEventGroup;
        private readonly DataEventDispatcher _dataEventDispatcher;
        private MainMenuViewModel _menu;
        private readonly ApplicationVersion _version;
        private readonly bool _licenseToProcess;
        private readonly ImageSelection _imageSelection;
        private AboutViewModel _aboutView;
        private UiHelpViewModel _helpView;
        private readonly ObservableCollection<settingItem> settingview;
        private readonly GeneralSettingsViewModel _generalview;
        private readonly ProjectSettingsViewModel _projectSettingsViewModel;
        private readonly TagSettingsViewModel _tagSettingsViewModel;
        private readonly RecentProjectsViewModel _recentProjectsViewModel;
        private GlobalSettingsViewModel _globalView;
        private MoveFilesWindowViewModel _moveFilesViewModel;
        private UiGainMapWindowViewModel _gainMapWindowViewModel;
        private readonly EditImageProjectViewModel _editImageProjectViewModel;
        private readonly CreateProjectWindowViewModel _createProjectWindowViewModel;
        private readonly UiDiskManagementViewModel _diskManagementViewModel;
        private readonly EditProjectDialogViewModel _editProjectViewModel;
        private readonly CheckImagesViewModel _checkImagesViewModel;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private readonly MapEventGroup _mapEventGroup;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;
        private readonly ProjectManager _projectManager;
        private readonly DataEventDispatcher _dispatcher;
        /// <summary>
        /// A WPF Dispatcher queues work to run on the thread that owns it.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _uiDispatcher;
        private readonly DataEventStorage _storage;
        private readonly ImportFormatManager _importFormatManager;
        private readonly string _mapCacheDirectory;
        private bool _projectLoaded;

        private FlightPlanAnalyzer _flightPlanAnalyzer;
        private FlightItem.OkModeType _okMode;
        private bool _showAllCamerasOnMapForSelectedItem;
        /// <summary>
        /// A public, non-readonly field, so code outside this class can read or replace the line
        /// info window.
        /// </summary>
        public UiLineInfoWindowViewModel _lineInfoWindow;
        private LicenseViewModel _licenseView;

        private readonly GeometricCalibrationManager _geometricCalibrationManager;
        /// <summary>
        /// The tab items are readonly, so the set of tabs is fixed once the view model is built;
        /// only the two selected-tab fields below can change.
        /// </summary>
        private readonly TabItem _reportTab;
        private readonly TabItem _projectTab;
        private readonly TabItem _roiTab;
        private readonly TabItem _duplicateTab;
        private readonly TabItem _positionTab;
        private readonly TabItem _checkImageTab;
        private readonly TabItem _colorBalanceTab;
        private readonly TabItem _processImageTab;
        private readonly TabItem _mapTab;
        private readonly TabItem _imageTab;
        private readonly TabItem _lineTab;
        private readonly TabItem _overlapsTab;
        private readonly TabItem _commentTab;
        private readonly TabItem _reflyTab;
        private readonly TabItem _adjustmentsTab;
        private readonly TabItem _previewsTab;
        /// <summary>
        /// Not readonly, so the selected common and workflow tabs can be switched while the window
        /// runs.
        /// </summary>
        private TabItem _selectedCommonTab;
        private TabItem _selectedWorkflowTab;
        private TabGroup _tabGroup;
        /// <summary>
        /// Readonly, so these startup arguments are fixed at construction.
        /// </summary>
        private readonly StartupEventArgs _args;
        private PathAnalyzer _processedImagePathAnalyzer;
        private readonly ThumbnailGenerator _thumbnailGenerator;
        private WorkflowStepType _oldStep;
        private List<string> _selectedImage;
        private List<string> _selectedLine;
        private List<string> _selectedMissions;
        /// <summary>
        /// Expanded lines are tracked as integers, while selected images, lines and missions and
        /// expanded missions are tracked as strings.
        /// </summary>
        private List<int> _expandedLine;
        private List<string> _expandedMission;

        /// <summary>
        /// Not readonly, so a new source can be assigned. A CancellationTokenSource cannot be reset
        /// once cancelled, so cancelling again after that needs a new instance.
        /// </summary>
        private CancellationTokenSource _cancelWorkingSetImages;
        private readonly RestoreWindowsPlacesEventHandler _restoreWindowsPlacesEventHandler;
        private readonly PreviewsManager _previewsManager;
    }
}
