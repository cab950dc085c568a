/*
 * View model for a color-balancing tab that keeps two image lists, IncludedImages and
 * ExcludedImages. Adds, removes and manual moves go through the preview analysis manager, which
 * returns the new included list, and every change ends in UpdateImageList. That method refreshes
 * the counts, pushes both lists to the project manager and rebuilds the displayed rows.
 * Excluded-area polygons move an image into ExcludedImages when any area holds it over that area's
 * threshold, and move it back when none does, but images the user moved by hand (keys of
 * _manuallyMovedImages) are left alone. Events from three event groups arrive through one
 * DataEventDispatcher and are routed by an EventId switch in HandleDataEvent. The class also
 * builds settings panels, queues analysis jobs and runs a scripted multi-step balancing test
 * driven by the in-progress events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using EngineUtils;
using iXProcess.ColorBalancing;
using iXProcess.UiImageTree;
using iXProcess.PreviewsManagement;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.ThumbnailBatchEngine;
using iXProcess.Utils;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using ImageAnalysisWindowViewModel = iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers.ImageAnalysisWindowViewModel;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.ExcludedAreas;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using iXProcess.ImageAdjustment;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.Window;
using Action = System.Action;
using Filter = iXProcess.UiInfo.UiGlobalColorBalancing.UiGlobalColorBalancingViewModel.Filter;

namespace iXProcess.UiInfo.UiGlobalColorBalancing
{
    /// <summary>
    /// PropertyChangedBase provides Set and NotifyOfPropertyChange for the WPF bindings, and
    /// IDataEventHandler is what lets the dispatcher created in the constructor call
    /// HandleDataEvent.
    /// </summary>
    internal class UiGlobalColorBalancingViewModel : PropertyChangedBase,  IDataEventHandler,ITabViewModel
    {
        /// <summary>
        /// Chooses which of the two image lists the row list shows; UpdateList switches on it and
        /// ShowImageList uses it to pick the move button text.
        /// </summary>
        public enum ImageListItems { Excluded, Included}
        /// <summary>
        /// These values are passed as client ids when subscribing and cast back in HandleDataEvent.
        /// Several subscriptions share one id (both filters use kUpdateLines, and many de-haze
        /// options use kUpdateDeHazeOptions), so a new event needs both a Subscribe call and a
        /// matching case.
        /// </summary>
        enum EventId { kIsProjectLoaded, kOverlaps, kThumbnailProcessing, kToggleThumbnails, kColorBalancingInProgress, kColorBalancingDone, kUpdateLines, kTagListChanged, kUpdateDeHazeOptions, kUpdateMidToneOptions, kEnableDeHaze, kEnableSunAngle, kEnableUpdateOnMap, kEnableMidTones, kAdvancedExpanded, kDeveloperExpanded, kExcludedAreasExpanded, kIsPathsAnalysisInProgress, kIsPathsAnalyzed,kUpdateHiLightClipped,kClipPrevention, kMinimizeExposureDeviation,kAnalyzeExposureDeviation, kRestoreToDefault,kEditTemplate,TemplateListChanged}

        bool _useLightFalloff;
        bool _useDeHaze;
        bool _useSmoothing;
        bool _useLineGainSmoothing = true;
        /// <summary>
        /// -1 means no row is selected; OnSwitchGroup, OnResetManuallyMovedImage and OnEditTemplate
        /// return early on it.
        /// </summary>
        int _selectedIndex = -1;
        bool _developerMode = false;
        /// <summary>
        /// Key is an image UniqueID, value is true when the user moved the image into
        /// IncludedImages and false when moved into ExcludedImages. A key here exempts the image
        /// from every automatic move by excluded areas and from being re-added by AddImages.
        /// </summary>
        Dictionary<string, bool> _manuallyMovedImages = new Dictionary<string, bool>();

        /// <summary>
        /// Names of the adjustment templates, refilled by InitializeTemplates.
        /// </summary>
        public List<string> TemplatesList { get; set; } = new List<string>();
        /// <summary>
        /// Several methods replace this list with the one returned by the analysis manager, so a
        /// reference kept from an earlier call can go stale; the same holds for ExcludedImages in
        /// OnExcludedAreaThresholdChanged.
        /// </summary>
        public List<ImageData> IncludedImages { get; set; } = new List<ImageData>();
        public List<ImageData> ExcludedImages { get; set; } = new List<ImageData>();
        string _imageListItemsContext = "Icons";
        ImageListItems _showInList = ImageListItems.Included;
        string _infoList = "";
        /// <summary>
        /// The full, unfiltered set of row view models for the shown list; AddedImages holds the
        /// subset that passes the line and tag filters.
        /// </summary>
        List<ColorBalancingViewModel> _addedViewModels;
        bool _useDebug;        
        bool _ignoreBrightPixels;
        bool _useLeftCameraForCompoundImages = true;       
        bool _useFullBitDepth;
        readonly ColorBalancingEventGroup _colorBalancingEventGroup;
        DataEventDispatcher _dataEventDispatcher;
        ProjectManager _projectManager;
        ProjectEventGroup _projectEventGroup;
        int _progress;
        int _maxProgress = 100;
        public event Action OnUpdateWorkingset;
        string _progressText = "";
        /// <summary>
        /// Starts true so EnableSave stays false until the thumbnail-processing event reports a
        /// state other than Running.
        /// </summary>
        bool _creatingThumbnails = true;
        string _oldJobsString;
        string _analysisInfo = "Status";
        ColorBalanceJob _currentColorBalanceJob;
        IWindowManager _windowManager;
        UiConfigurationEventGroup _uiConfigurationEventGroup;
        MapEventGroup _mapEventGroup;
        ImageSelection _imageSelection;
        private readonly PreviewsManager _previewsManager;
        private readonly ColorBalancingToolViewModel _colorBalancingToolViewModel;
        /// <summary>
        /// Injected tool used by the thumbnail analysis commands (OnAnalyzeImages, OnOrder,
        /// OnReverse and others).
        /// </summary>
        readonly ImageAnalysisWindowViewModel _thumbnailAnalysisTool;
        readonly PreviewAnalysisManager _previewAnalysisManager;
        readonly ColorBalanceJobManager _jobManager;
        /// <summary>
        /// Static, so the Job1, Job2... numbering continues across every instance of this view
        /// model.
        /// </summary>
        private static int jobNo = 1;
        bool _overwrite;
        StringDataObject _lineFilterDataObject;
        StringDataObject _tagFilterDataObject;
        string _includedImagesCount;
        string _excludedImagesCount;
        /// <summary>
        /// The camera id and the three image sets below are filled by TestColorBalancing and reused
        /// by ChoseTestCase across test steps.
        /// </summary>
        int _camera;
        List<ImageData> _water;
        List<ImageData> _clouds;
        List<ImageData> _undisturbed;
        bool _defaultConvertConfig = true;
        /// <summary>
        /// True from test case 1 until case 13; while set, HandleDataEvent advances the test when
        /// balancing stops being in progress.
        /// </summary>
        bool _colorBalancingTestIsRunning;
        int _testCase;
        /// <summary>
        /// Guards the list rebuild in OnExcludedAreaThresholdChanged.
        /// </summary>
        readonly object _lockObject = new object();
        StringDataObject _templateListDataObject;
        Settings2Item _templateListViewModel;

        /// <summary>
        /// Stores the shared services, subscribes to all events, creates the preview analysis and
        /// job managers, and builds three settings panels (template, advanced, filters) whose
        /// controls are bound to event data objects, so a UI change raises an event that comes back
        /// through HandleDataEvent.
        /// </summary>
        public UiGlobalColorBalancingViewModel(
            Window owner,
            P1WindowsFoundation.KeyboardManager.IPreviewKeyboardHandler previewKeyboardHandler,
            IWindowManager windowManager,
            ProjectManager projectManager,
            PreviewsManager previewManager,
            ProjectEventGroup projectEventGroup,
            ColorBalancingEventGroup colorBalancingEventGroup,
            OverlapEventGroup overlapEventGroup,
            MapEventGroup mapEventGroup,
            ImageSelection imageSelection,
            ThumbnailGenerator thumbnailGenerator,
            ImageAnalysisWindowViewModel thumbnailAnalysisTool,
            UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            _projectManager = projectManager;
            _previewsManager = previewManager;
            _projectEventGroup = projectEventGroup;
            _colorBalancingEventGroup = colorBalancingEventGroup;
            _windowManager = windowManager;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _mapEventGroup = mapEventGroup;
            _imageSelection = imageSelection;

            // The collection must exist before the project manager handlers are attached, because
            // OnNewExcludedAreaColorBalancing adds to it.
            ExcludedAreas = new ObservableCollection<ExcludedAreaPolygonViewModel>();
            _projectManager.OnNewExcludedAreaColorBalancing += OnNewExcludedAreaColorBalancing;
            _projectManager.OnRemovedExcludedAreaColorBalancing += OnRemovedExcludedAreaColorBalancing;

            // The dispatcher is bound to the dispatcher of the constructing thread, so event
            // callbacks run on that thread at Normal priority rather than on the thread that
            // raised the event.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
            _projectEventGroup.IsOverlapsLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kOverlaps);
            _projectEventGroup.ThumbnailProcessingState.Subscribe(_dataEventDispatcher, (int)EventId.kThumbnailProcessing);
            _projectEventGroup.ToggleThumbnails.Subscribe(_dataEventDispatcher, (int)EventId.kToggleThumbnails);
            _projectEventGroup.IsPathsAnalysisInProgress.Subscribe(_dataEventDispatcher, (int)EventId.kIsPathsAnalysisInProgress);
            _projectEventGroup.IsPathsAnalyzed.Subscribe(_dataEventDispatcher, (int)EventId.kIsPathsAnalyzed);
            _projectEventGroup.IsColorBalancingInProgress.Subscribe(_dataEventDispatcher, (int)EventId.kColorBalancingInProgress);
            _uiConfigurationEventGroup.TagList.Subscribe(_dataEventDispatcher, (int) EventId.kTagListChanged);
            _uiConfigurationEventGroup.AdjustmentTemplateListChanged.Subscribe(_dataEventDispatcher, (int)EventId.TemplateListChanged);
            _uiConfigurationEventGroup.EditTemplate.Subscribe(_dataEventDispatcher, (int) EventId.kEditTemplate);
            // Line and tag filter changes share kUpdateLines, so a change to either refilters the
            // row list and rebuilds the line choices.
            _colorBalancingEventGroup.LineFilter.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateLines);
            _colorBalancingEventGroup.TagFilter.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateLines);
            _colorBalancingEventGroup.ColorBalancingDone.Subscribe(_dataEventDispatcher, (int)EventId.kColorBalancingDone);
            _colorBalancingEventGroup.IsAdvancedExpandedDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kAdvancedExpanded);
            _colorBalancingEventGroup.IsDevelopmentExpandedDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kDeveloperExpanded);
            _colorBalancingEventGroup.IsExcludedAreasExpandedDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kExcludedAreasExpanded);
            _colorBalancingEventGroup.EnableDeHazeDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kEnableDeHaze);
            _colorBalancingEventGroup.EnableSunAngleDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kEnableSunAngle);
            _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kEnableUpdateOnMap);
            _colorBalancingEventGroup.EnableMidTonesDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kEnableMidTones);
            // All of the mid-tone and de-haze option events below only make the analysis manager
            // re-read its options; none of them changes the image lists.
            _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateMidToneOptions);
            _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateMidToneOptions);
            _colorBalancingEventGroup.DeHazeRedAmountDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.DeHazeGreenAmountDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.DeHazeBlueAmountDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.EnableBlackPointDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.EnableWhitePointDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.BlackPointThresholdDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.WhitePointThresholdDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.BackOffDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateDeHazeOptions);
            _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUpdateHiLightClipped);
            _colorBalancingEventGroup.ClipPreventionAmountDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kClipPrevention);
            _colorBalancingEventGroup.MinimizeExposureDeviationDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMinimizeExposureDeviation);
            _colorBalancingEventGroup.AnalyzeExposureDeviationDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kAnalyzeExposureDeviation);
            _colorBalancingEventGroup.RestoreToDefaultEvent.Subscribe(_dataEventDispatcher, (int)EventId.kRestoreToDefault);

            // Helper window model shown or brought to front by OnShowHelperWindow.
            _colorBalancingToolViewModel = new ColorBalancingToolViewModel(previewKeyboardHandler, projectManager, _imageSelection);

            _thumbnailAnalysisTool = thumbnailAnalysisTool;
            // RemoveImages is passed as a callback so the analysis manager can remove images
            // through this class's bookkeeping of areas and manual moves, not only its own list.
            _previewAnalysisManager = new PreviewAnalysisManager(
                projectManager,
                windowManager,
                previewKeyboardHandler,
                projectEventGroup,
                overlapEventGroup,
                _colorBalancingEventGroup,
                _imageSelection,
                RemoveImages);
            // The job manager receives the same RemoveImages callback.
            _jobManager = new ColorBalanceJobManager(previewKeyboardHandler, windowManager, imageSelection, RemoveImages);

            SettingsViewModel templateSettingsViewModel = new SettingsViewModel("Template");
            SettingsSectionViewModel section = new SettingsSectionViewModel("Template");
            templateSettingsViewModel.AddSection(section);
            SettingsGroupViewModel group = new SettingsGroupViewModel("");
            section.AddGroup(group);

            // Created before InitializeTemplates so that method can fill its choice list;
            // InitializeTemplates checks for null because the project-loaded event also calls it.
            _templateListDataObject = new StringDataObject("Adjustment Template", _uiConfigurationEventGroup.SelectedAdjustmentTemplate);
            InitializeTemplates();
            // The drop-down is built after the list is filled, and UpdateTemplateList later calls
            // Refresh on it.
            _templateListViewModel = new SettingsDropDownViewModel(_templateListDataObject);
            group.AddSetting(_templateListViewModel);
            // The Edit button raises EditTemplate, which arrives as kEditTemplate and calls
            // OnEditTemplate with the selected row.
            group.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Edit Template", _uiConfigurationEventGroup.EditTemplate), false)
            {
                ButtonContent = "Edit",
                ToolTip = "Use selected image as base for editing the adjustment template"
            });
            
            this.TemplateSettings = templateSettingsViewModel;


            SettingsViewModel basicSettingsViewModel = new SettingsViewModel("Settings");
            SettingsSectionViewModel advanced = new SettingsSectionViewModel("Advanced");
            basicSettingsViewModel.AddSection(advanced);
            SettingsGroupViewModel restoreGroup = new SettingsGroupViewModel("Restore");
            advanced.AddGroup(restoreGroup);
            // The Restore button raises RestoreToDefaultEvent, handled as kRestoreToDefault by
            // OnRestoreToDefault.
            restoreGroup.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Restore To Default", _colorBalancingEventGroup.RestoreToDefaultEvent), false) { ButtonContent = "Restore", ToolTip = "Reset Color Balancing parameters to their default values"});
          
            SettingsGroupViewModel midTone = new SettingsGroupViewModel("Mid-tone Luminosity Parameters");
            advanced.AddGroup(midTone);
            midTone.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Use Mid-Tones", _colorBalancingEventGroup.EnableMidTonesDataEvent)) { ToolTip = "When balancing luminosity it can sometimes help to ignore the darkest and brightest pixels, e.g. reflections" });
            // Slider range 0 to 245 for the dark threshold and 10 to 255 for the bright one, in
            // steps of 1.
            midTone.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Dark Threshold", _colorBalancingEventGroup.MidToneLowerLimitDataEvent) { MinValue = 0, MaxValue = 245,StepValue = 1}){ShowSlider = true});
            midTone.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Bright Threshold", _colorBalancingEventGroup.MidToneUpperLimitDataEvent) { MinValue = 10, MaxValue = 255 ,StepValue = 1}) { ShowSlider = true });

            SettingsGroupViewModel clipping = new SettingsGroupViewModel("Clipping");
            advanced.AddGroup(clipping);
            // Stored as a fraction from 0 to 1 and displayed with format P0, so 0.2 shows as 20%.
            clipping.AddSetting(new SettingsNumericViewModel<double>(new NumericDataObject<double>("Amount of Clip Prevention", _colorBalancingEventGroup.ClipPreventionAmountDataEvent) { MinValue = 0, MaxValue = 1, StepValue = 0.01 }) { ShowSlider = true, Format = "{0:P0}", ToolTip="100%: try to gain images, so there is no clipping"});
            clipping.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Show Clip Mask", _colorBalancingEventGroup.HiLightClippedPixelsDataEvent)) { ToolTip = "Clipped pixels will be magenta - processed files will not have this mask" });
            clipping.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Auto Exposure", _colorBalancingEventGroup.MinimizeExposureDeviationDataEvent)) { ToolTip = "Make images well exposed over the area" });

            SettingsGroupViewModel deHaze = new SettingsGroupViewModel("De-haze Parameters");
            advanced.AddGroup(deHaze);
            deHaze.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Maximize Dynamic Range", _colorBalancingEventGroup.EnableWhitePointDataEvent)) { ToolTip = "If there is no pixels in the upper range (brighter), white point will be moved" });
            // Slider from 0 to 100 between the Cold and Warm labels, bound to the black-point
            // individual balance event.
            deHaze.AddSetting(new SettingsNumericViewModel<double>(new NumericDataObject<double>("Color Tone", _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent) { MinValue = 0, MaxValue = 100, StepValue = 1 })
            {
                ShowSlider = true,
                Description = "Cold",
                DescriptionRight = "Warm",
                DescriptionRowIsVisible = true,
                ToolTip = "Haze is usually most in the blue channel, but under some circumstances to much de-hazing can lead to unwanted color cast"
            });
            BasicSettingsViewModel = basicSettingsViewModel;

            // Both row collections are created before UpdateLineFilter runs, because
            // AvailableLines enumerates _addedViewModels.
            AddedImages = new BindableCollection<ColorBalancingViewModel>();
            _addedViewModels = new List<ColorBalancingViewModel>();

            SettingsViewModel filterSettingsViewModel = new SettingsViewModel("Filters");
            SettingsSectionViewModel filters = new SettingsSectionViewModel("Filters");
            filterSettingsViewModel.AddSection(filters);
            SettingsGroupViewModel linesGroup = new SettingsGroupViewModel("Lines and Camera");
            filters.AddGroup(linesGroup);
            // The data objects exist before UpdateLineFilter and UpdateTagFilter fill their
            // choices, and before the drop-downs that show them are built.
            _lineFilterDataObject = new StringDataObject("Line", _colorBalancingEventGroup.LineFilter);
            _tagFilterDataObject = new StringDataObject("Tag", _colorBalancingEventGroup.TagFilter);
            UpdateLineFilter();
            UpdateTagFilter();
            linesGroup.AddSetting(new SettingsDropDownViewModel(_lineFilterDataObject));
            linesGroup.AddSetting(new SettingsDropDownViewModel(_tagFilterDataObject));
            SettingsViewModel = filterSettingsViewModel;
        }

        /// <summary>
        /// Runs on the dispatcher's thread for every subscribed event; clientId is the EventId
        /// given at subscription.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {

            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    // On unload all images are cleared; on load the info and count texts are reset
                    // to zero and the templates are reloaded.
                    if(!_projectEventGroup.IsProjectLoaded.Data)
                        OnClearImagesForAnalysis();
                    else
                    {
                        _previewAnalysisManager.ImageForAnalysisInfo = "No Images Selected";
                        IncludedImagesCount = $"0 included images";
                        ExcludedImagesCount = $"0 excluded images";

                        InitializeTemplates();
                    }                   
                    NotifyOfPropertyChange(() => ShowContent);
                    // Runs on both load and unload, rebuilding the area rows from the project
                    // manager's current excluded areas.
                    InitExcludedAreas();
                    break;
                case EventId.kOverlaps:
                    NotifyOfPropertyChange(() => IsColorBalancingEnabled);
                    break;
                case EventId.kThumbnailProcessing:
                    // True only while the generator state is Running; progress goes back to 0 once
                    // it stops.
                    CreatingThumbnails = _projectEventGroup.ThumbnailProcessingState.Data == ThumbnailBatchEngine.ThumbnailGeneratorState.Running;
                    if (!CreatingThumbnails)
                        Progress = 0;
                    NotifyOfPropertyChange(() => EnableSave);                    
                    break;
                case EventId.kToggleThumbnails:
                    NotifyOfPropertyChange(() => ShowOriginal);
                    NotifyOfPropertyChange(() => ButtonText);
                    break;
                case EventId.kColorBalancingDone:
                    NotifyOfPropertyChange(() => EnableSave);
                    break;
                // Refilters the rows for the new line or tag, then rebuilds the line choices from
                // the rows.
                case EventId.kUpdateLines:
                    UpdateListWithFilters();
                    UpdateLineFilter();
                    break;
                case EventId.kTagListChanged:
                    UpdateTagFilter();
                    break;
                case EventId.kUpdateDeHazeOptions:
                    _previewAnalysisManager.NotifyDeHazeOptions();
                    break;
                case EventId.kUpdateMidToneOptions:
                    _previewAnalysisManager.NotifyMidToneOptions();
                    break;
                case EventId.kEnableDeHaze:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.UseDeHaze);
                    break;
                case EventId.kEnableSunAngle:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.UseSunAngle);
                    break;
                case EventId.kEnableUpdateOnMap:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.SavePreviews);
                    break;
                case EventId.kEnableMidTones:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.UseMidToneLuminosity);
                    break;
                case EventId.kAdvancedExpanded:
                    NotifyOfPropertyChange("IsAdvancedExpanded");
                    break;
                case EventId.kDeveloperExpanded:
                    NotifyOfPropertyChange("IsDevelopmentExpanded");
                    break;
                case EventId.kExcludedAreasExpanded:
                    NotifyOfPropertyChange("IsExcludedAreaExpanded");
                    break;
                // Any of these three events re-evaluates whether balancing can run. While the
                // scripted test is active, an event that arrives when balancing is not in progress
                // starts the next test case, so the test steps forward on these notifications
                // rather than in a loop.
                case EventId.kColorBalancingInProgress:
                case EventId.kIsPathsAnalysisInProgress:
                case EventId.kIsPathsAnalyzed:
                    _previewAnalysisManager.NotifyOfPropertyChange(()=>_previewAnalysisManager.CanRun);
                    NotifyOfPropertyChange("IsColorBalancingEnabled");

                    if (_colorBalancingTestIsRunning && !_projectEventGroup.IsColorBalancingInProgress.Data)
                    {
                        _testCase += 1;
                        ChoseTestCase(_testCase);
                    }
                    break;
                case EventId.kMinimizeExposureDeviation:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.MinimizeExposureDeviation);
                    break;
                case EventId.kAnalyzeExposureDeviation:
                    _previewAnalysisManager.NotifyOfPropertyChange(() => _previewAnalysisManager.AnalyzeExposureDeviation);
                    break;
                case EventId.TemplateListChanged:
                    UpdateTemplateList();
                    break;
                case EventId.kEditTemplate:
                    OnEditTemplate();
                    break;
                // These two events have subscriptions but need no action here.
                case EventId.kUpdateHiLightClipped:
                case EventId.kClipPrevention:
                    break;
                case EventId.kRestoreToDefault:
                    OnRestoreToDefault();
                    break;
            }
        }

        /// <summary>
        /// Raises OnUpdateWorkingset for its subscribers when the tab is hidden.
        /// </summary>
        public void OnInvisible()
        {
            this.OnUpdateWorkingset?.Invoke();
        }

        /// <summary>
        /// Setting the filter raises LineFilter, which comes back as kUpdateLines and refilters the
        /// rows to all lines.
        /// </summary>
        public void OnVisible()
        {
            _colorBalancingEventGroup.LineFilter.Data = "All lines";
        }

        List<string> AvailableLines()
        {
            int cameraId = _projectEventGroup.SelectedCamera.Data;
            List<string> lines = new List<string>();
            lines.Add("All lines");
            foreach (var image in _addedViewModels)
            {
                if (image.Image.LoggedImage.CameraConfiguration.Id == cameraId)
                {
                    lines.Add($"{image.Image.LineNumber}");
                }
            }
            return lines.Distinct().ToList();
        }

        /// <summary>
        /// "All" and "No Tags" always come first, followed by the configured tags in their stored
        /// order.
        /// </summary>
        List<string> AvailableTags()
        {
            List<string> tags = new List<string>(new string[] { "All","No Tags"});
            tags.AddRange(_uiConfigurationEventGroup.TagList.Data);
            return tags;
        }

        private void UpdateLineFilter()
        {
            _lineFilterDataObject.ValueAsStringList = AvailableLines();
        }
        private void UpdateTagFilter()
        {
            _tagFilterDataObject.ValueAsStringList = AvailableTags();
        }
        /// <summary>
        /// Holds a line number and a tag; Equals compares both fields, with a null other returning
        /// false.
        /// </summary>
        internal class Filter : IEquatable<Filter>
        {
            public Filter(int? visibleLine, string tag)
            {
                VisibleLine = visibleLine;
                Tag = tag;
            }

            internal int? VisibleLine { get; }
            internal string Tag { get; }

            public bool Equals(Filter other)
            {
                return (other != null
                        && VisibleLine == other.VisibleLine
                        && Tag == other.Tag);
            }
        }

        /// <summary>
        /// Rebuilds AddedImages from _addedViewModels using the current line and tag filters. The
        /// line filter is parsed as an int; "All lines" fails to parse and yields 0, which turns
        /// the line check off.
        /// </summary>
        private void UpdateListWithFilters()
        {
            int.TryParse(_colorBalancingEventGroup.LineFilter.Data, out int visibleLine);
            var filter = new Filter(visibleLine, _colorBalancingEventGroup.TagFilter.Data);

            bool IsWithinFilters(ColorBalancingViewModel imageVm)
            {
                if (visibleLine > 0 && imageVm.Image.LineNumber != visibleLine)
                    return false;
            
                if (filter.Tag == "No Tags" && imageVm.Image.Tags.Any())
                    return false;
            
                if (!imageVm.Image.Tags.Contains(filter.Tag) && filter.Tag != "No Tags" && filter.Tag != "All")
                    return false;
            
                return true;
            }

            // Clearing and refilling keeps the excluded rows in _addedViewModels, so changing the
            // filter again can bring them back.
            AddedImages.Clear();
            foreach (ColorBalancingViewModel image in _addedViewModels)
            {
                if (IsWithinFilters(image))
                {
                    AddedImages.Add(image);
                }
            }
        }
        /// <summary>
        /// The index refers to AddedImages, the filtered list, not to _addedViewModels.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Set returns true only when the value changed, so re-selecting the same row does
                // not re-select the image; a valid index makes it the only selected and the
                // focused image.
                if (Set(ref _selectedIndex, value) && _selectedIndex != -1)
                {
                    var uniqueId = AddedImages[_selectedIndex].Image.UniqueID;
                    _imageSelection.SelectImages(new List<string> { uniqueId });
                    _imageSelection.SetFocusedImage(uniqueId);
                }
            }
        }
        /// <summary>
        /// This is triggered by the move button. Switches between Included and Excluded (Manually). 
        /// </summary>
        public void OnSwitchGroup()
        {
            // Local helper that flips one image between the lists and records in
            // _manuallyMovedImages which list it now sits in. A second move flips the flag back
            // but keeps the key, so the image stays marked as manual until it is reset.
            if (SelectedIndex == -1) return;

            void MoveImage(ImageData image)
            {
                if (IncludedImages.Contains(image))
                {
                    IncludedImages.Remove(image);
                    ExcludedImages.Add(image);
                    UpdateManuallyMovedImages(image.UniqueID, false);
                }
                else
                {
                    ExcludedImages.Remove(image);
                    IncludedImages.Add(image);
                    UpdateManuallyMovedImages(image.UniqueID, true);
                }
            }

            ImageData image = AddedImages[SelectedIndex].Image;
            // In PasPana projects the selected image's parent is a capture point, and every image
            // there with the same color type moves together.
            if (_projectManager.IsPasPana)
            {
                var pasPanaPoint = image.Parent as PasPanaCapturePointPass;

                foreach (ImageData panaImage in pasPanaPoint.Images.Values)
                {
                    if (panaImage.Configuration.ColorType == image.Configuration.ColorType)
                    {
                        MoveImage(panaImage);
                    }
                }
            }
            else
            {
                MoveImage(image);
            }
            // Re-sends both lists to the analysis manager and refreshes the rows.
            UpdateColorBalancingData();
        }

        /// <summary>
        /// This is triggered by the reset button. Resets the moved images back to it's original state. 
        /// </summary>
        public void OnResetManuallyMovedImage()
        {
            // Drops the manual mark, then puts the image where the excluded areas would place it.
            // If some area holds it over threshold and it had been moved into IncludedImages, it
            // returns to ExcludedImages. If no area holds it and it had been moved into
            // ExcludedImages, it returns to IncludedImages. Otherwise it stays where it is.
            void ResetMovedImage(ImageData image)
            {
                if (_manuallyMovedImages.ContainsKey(image.UniqueID))
                {
                    // ContainsKey was checked just above, so this lookup always finds the stored
                    // flag.
                    _manuallyMovedImages.TryGetValue(image.UniqueID, out bool includedBeforeChange);
                    _manuallyMovedImages.Remove(image.UniqueID);

                    if (GetExcludedImagesList().Contains(image.UniqueID))
                    {
                        if (includedBeforeChange)
                        {
                            ExcludedImages.Add(image);
                            IncludedImages.Remove(image);
                        }
                    }
                    else
                    {
                        if (!includedBeforeChange)
                        {
                            IncludedImages.Add(image);
                            ExcludedImages.Remove(image);
                        }
                    }
                }
            }

            if (SelectedIndex == -1) return;

            ImageData image = AddedImages[SelectedIndex].Image;
            // As in OnSwitchGroup, PasPana projects reset every image of the same color type at
            // the selected capture point.
            if (_projectManager.IsPasPana)
            {
                var pasPanaPoint = image.Parent as PasPanaCapturePointPass;

                foreach (ImageData panaImage in pasPanaPoint.Images.Values)
                {
                    if (panaImage.Configuration.ColorType == image.Configuration.ColorType)
                    {
                        ResetMovedImage(panaImage);
                    }
                }
            }
            else
            {
                ResetMovedImage(image);
            }

            UpdateColorBalancingData();
        }

        /// <summary>
        /// Manages images that have been moved manually. Moved images are neglected from AddImages, RemoveImages, OnRemoveImagesForAnalysis and OnAddExcludedArea. 
        /// ImageData uniqueID is stored in _manuallyMovedImages with a boolean value of what state the image was before manually moving, true being included. 
        /// </summary>
        /// <param name="uniqueId">ImageData UniqueID referencing the target image.</param>
        /// <param name="included">Used to specify if an image was included or excluded. True equals value as "Included".</param>
        private void UpdateManuallyMovedImages(string uniqueId, bool included)
        {
            // Overwrites the flag for a known key; TryAdd only ever runs for new keys.
            if (_manuallyMovedImages.ContainsKey(uniqueId))
            {
                 _manuallyMovedImages[uniqueId] = included;
            }
            else
            {
                _manuallyMovedImages.TryAdd(uniqueId, included);
            }
        }

        /// <summary>
        /// Updates ColorBalancing data. IncludedImages and ExcludedImages are updated with the result and then projectManager is updated. 
        /// Updating ExcludedAreas happens in projectManager. IncludedImages and ExcludedImages are then updated with the colorbalancing result, overlaps and any moved images. 
        /// </summary>
        /// <param name="isThresholdUpdate">Used to determine if an update is done via manual changes in images or thresholds.</param>
        private void UpdateColorBalancingData(bool isThresholdUpdate = false)
        {
            // The return value of this first call is discarded; only the list returned after
            // removing the excluded images becomes the new IncludedImages.
            _previewAnalysisManager.OnAddImagesForAnalysis(IncludedImages);     // ColorBalancing
            IncludedImages = _previewAnalysisManager.OnRemoveImagesForAnalysis(ExcludedImages); // Overlaps

            // isThresholdUpdate is passed through to the project manager's polygon update.
            UpdateImageList(isThresholdUpdate);
        }
        public void OnShowImagesInExcludedArea()
        {

            // Selects every excluded image and clears the focused image; OnShowImagesForAnalysis
            // does the same for the included list.
            _imageSelection.SelectImages(ExcludedImages.Select(i => i.UniqueID).ToList());
            _imageSelection.SetFocusedImage("");

        }

        public void OnShowImagesForAnalysis()
        {
           
            _imageSelection.SelectImages(IncludedImages.Select(i => i.UniqueID).ToList());
            _imageSelection.SetFocusedImage("");

        }

        /// <summary>
        /// Rebuilds the rows for one list: each row gets the move and reset handlers, a move text
        /// that depends on which list is shown, and its manual flag. Rows are sorted by line and
        /// then by position in line. A null list yields no rows.
        /// </summary>
        private void ShowImageList(List<ImageData> images)
        {
            _addedViewModels?.Clear();

            List<ColorBalancingViewModel> imageViewModels = new List<ColorBalancingViewModel>();
            if (images != null)            
            {                             
                foreach (ImageData image in images)
                {
                    var imageViewModel = new ColorBalancingViewModel(image);
                    imageViewModel.OnMove += OnSwitchGroup;
                    imageViewModel.OnResetManuallyMoved += OnResetManuallyMovedImage;
                    imageViewModel.MoveText = _showInList == ImageListItems.Excluded ? "Move to Included" : "Move to Excluded";
                    imageViewModel.IsManuallyMoved = _manuallyMovedImages.ContainsKey(image.UniqueID);
                    imageViewModels.Add(imageViewModel);
                }
            }

            // The rows are put into AddedImages without the line and tag filters; those filters
            // are applied again only when UpdateListWithFilters runs.
            if (imageViewModels.Count > 0)
            {
                _addedViewModels.AddRange(
                    imageViewModels
                    .OrderBy(i => i.Image.LineNo)
                    .ThenBy(l => l.Image.NoInLine)
                );
            }

            this.AddedImages.Clear();
            this.AddedImages.AddRange(_addedViewModels);
            // AnyImages is computed from the lists, so it is re-notified here after every rebuild.
            NotifyOfPropertyChange(() => AnyImages);
        }
        /// <summary>
        /// Outside PasPana, takes the selected camera's images at the center position. In PasPana,
        /// takes every image whose color type matches that of the selected camera.
        /// </summary>
        public void OnAddAllImagesForAnalysis()
        {
            var selectedCamera = _projectEventGroup.SelectedCamera.Data;
            List<ImageData> images = new List<ImageData>();
            if (!_projectManager.IsPasPana)
            {
                images = _projectManager.WorkingSet.Images.Values.Where(i => i.Configuration.Id == selectedCamera && i.Configuration.Position == CameraPosition.Center).ToList();
            }
            else
            {
                var selectedColor = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(i => i.Id == selectedCamera).ColorType;
                images = _projectManager.WorkingSet.Images.Values.Where(i => i.Configuration.ColorType == selectedColor).ToList();
            }
            AddImages(images);
        }
        public void OnAddImagesForAnalysis(List<ImageData> images)
        {
            AddImages(images);
        }

        /// <summary>
        /// PasPana projects work on highlighted capture points instead of highlighted images;
        /// OnRemoveImagesForAnalysis chooses in the same way.
        /// </summary>
        public void OnAddSelectedImagesForAnalysis()
        {
            List<ImageData> selectedImages = new List<ImageData>();
            if (!_projectManager.IsPasPana)
            {
                selectedImages = _imageSelection.GetHighlightedImages();
            }
            else
            {
                selectedImages = _imageSelection.GetHighlightedCapturePoints();
            }
            AddImages(selectedImages);
        }
        public void OnRemoveImagesForAnalysis()
        {
            List<ImageData> selectedImages = new List<ImageData>();
            if (!_projectManager.IsPasPana)
            {
                selectedImages = _imageSelection.GetHighlightedImages();
            }
            else
            {
                selectedImages = _imageSelection.GetHighlightedCapturePoints();
            }
            RemoveImages(selectedImages);
        }
        public void OnGeneratePreviews()
        {
            _previewAnalysisManager.OnGeneratePreviews();
        }
        /// <summary>
        /// Adds a batch after three checks, in order: all images share one camera (or one color
        /// type in PasPana), manually moved images are dropped, and images claimed by an excluded
        /// area go to ExcludedImages. The rest go to the analysis manager, whose result becomes
        /// IncludedImages. Example: 10 included-state images, 2 marked manual and 3 claimed by an
        /// area leaves 5 for analysis.
        /// </summary>
        void AddImages(List<ImageData> images)
        {
            // Only images whose IncludedState is Included are candidates; the camera and area
            // checks below still look at the whole input batch.
            var availableImages = new List<ImageData>(images.Where(i => i.IncludedState == FlightItem.IncludedType.Included).ToList());

            // Ensure same camera for all added images.
            if (!_projectManager.IsPasPana)
            {
                int cameraId = _previewAnalysisManager.CurrentCameraConfigurationId;
                // With no camera set in the analysis manager, the first excluded image gives the
                // reference camera. When neither gives one, the camera check is skipped.
                if (cameraId == -1)
                {
                    if (ExcludedImages.Count > 0)
                    {
                        string uniqueId = ExcludedImages[0].UniqueID;
                        ImageData refImage = _projectManager.WorkingSet.Images[uniqueId];
                        cameraId = refImage.Configuration.Id;
                    }
                }
                // A single mismatched image rejects the whole batch with a warning, and nothing is
                // added.
                if (cameraId != -1 && images.FirstOrDefault(i => i.Configuration.Id != cameraId) != null)
                {
                    PopupMessage.Show(UiMessageBoxIcon.Warning, "Color Balancing", "Images must be nadir and have same position", null, true);
                    return;
                }
            }
            else //Ensure camera is the same color
            {
                var colorType = _previewAnalysisManager.CurrentCameraColor;
                // In PasPana an existing excluded image decides the reference color type,
                // overriding the one from the analysis manager.
                if (ExcludedImages.Count > 0)
                {
                    string uniqueId = ExcludedImages[0].UniqueID;
                    ImageData refImage = _projectManager.WorkingSet.Images[uniqueId];
                    colorType = refImage.Configuration.ColorType;
                }
                if (images.FirstOrDefault(i => i.Configuration.ColorType != colorType) != null)
                {
                    PopupMessage.Show(UiMessageBoxIcon.Warning, "Color Balancing", "NIR and RGB images cannot be mixed", null, true);
                    return;
                }
            }
            
            // Manually moved images keep the list the user put them in, so they are not passed to
            // the analysis manager again.
            if (_manuallyMovedImages.Count > 0)
            {
                foreach (string key in _manuallyMovedImages.Keys)
                {
                    if (availableImages.Exists(i => i.UniqueID == key))
                    {
                        var image = availableImages.FirstOrDefault(i => i.UniqueID == key);

                        availableImages.Remove(image);
                    }
                 }
            }

            // Exclude added images already intersecting with excluded areas already.
            foreach (var excludedArea in ExcludedAreas)
            {
                foreach (var image in images)
                {
                    if (!_manuallyMovedImages.ContainsKey(image.UniqueID))
                    {
                        // When an area's AddImageIfNeeded returns true the image counts as
                        // excluded; it is added to ExcludedImages once, even if several areas
                        // claim it.
                        if (excludedArea.ExcludedArea.AddImageIfNeeded(image, _projectManager.IsPasPana))
                        {
                            if (!ExcludedImages.Contains(image))
                            {
                                ExcludedImages.Add(image);
                            }
                            availableImages.Remove(image);
                        }
                    }
                }
            }

            IncludedImages = _previewAnalysisManager.OnAddImagesForAnalysis(availableImages);
            UpdateImageList();

        }

        /// <summary>
        /// For each image, drops it from ExcludedImages, from every excluded area's records and
        /// from the manual marks, then lets the analysis manager remove it from the included list.
        /// The manager also receives this method as its callback.
        /// </summary>
        void RemoveImages(List<ImageData> images)
        {
            foreach (ImageData image in images)
            {
                if (ExcludedImages.Contains(image))
                {
                    ExcludedImages.Remove(image);
                }
                foreach (var excludedArea in ExcludedAreas)
                {
                    excludedArea.ExcludedArea.TryRemoveImage(image.UniqueID);
                }
                if (_manuallyMovedImages.ContainsKey(image.UniqueID))
                {
                    _manuallyMovedImages.Remove(image.UniqueID);
                }
            }

            IncludedImages = _previewAnalysisManager.OnRemoveImagesForAnalysis(images);
            UpdateImageList();

        }
        /// <summary>
        /// Updates ImageLists from adding images to ColorBalancing and to ExcludedAreas. 
        /// </summary>
        /// <param name="adding">Used to determine if update is made after images are added or removed.</param>
        private void UpdateImageLists(bool adding)
        {
            // Id snapshots are taken first so the loops below can move images between the live
            // lists while iterating.
            var includedImagesIds = (from i in IncludedImages select i.UniqueID).ToList();
            var excludedImagesIds = (from i in ExcludedImages select i.UniqueID).ToList();
            // With both lists empty this returns before UpdateColorBalancingData, so nothing is
            // sent to the analysis manager.
            if (includedImagesIds.Count == 0 && excludedImagesIds.Count == 0) return;

            if (ExcludedAreas.Count > 0)
            {
                // After adding (a new area, or new images), an included image goes to
                // ExcludedImages when any area holds it over its threshold. Manually moved images
                // are skipped.
                if (adding)
                {
                    // Move included into exclude areas, if above threshold.
                    for (int i = 0; i < includedImagesIds.Count; ++i)
                    {
                        bool isOneOfThem = false;
                        string image = includedImagesIds[i];
                        if (!_manuallyMovedImages.ContainsKey(image))
                        {
                            foreach (var excludedArea in ExcludedAreas)
                            {
                                if (!isOneOfThem) isOneOfThem = excludedArea.ExcludedArea.IsImageOverThreshold(image);
                            }
                            if (isOneOfThem)
                            {
                                var imageToMove = IncludedImages.FirstOrDefault(i=>i.UniqueID== image);
                                IncludedImages.Remove(imageToMove);
                                ExcludedImages.Add(imageToMove);
                            }
                        }
                    }
                }
                else
                {
                    // After removing an area, an excluded image returns to IncludedImages when no
                    // remaining area holds it over its threshold.
                    for (int i = 0; i < excludedImagesIds.Count; ++i)
                    {
                        bool isOneOfThem = false;
                        string image = excludedImagesIds[i];
                        if (!_manuallyMovedImages.ContainsKey(image))
                        {
                            foreach (var excludedArea in ExcludedAreas)
                            {
                                if (!isOneOfThem) isOneOfThem = excludedArea.ExcludedArea.IsImageOverThreshold(image);
                            }
                            if (!isOneOfThem)
                            {
                                var imageToMove = ExcludedImages.FirstOrDefault(i=>i.UniqueID==image);
                                IncludedImages.Add(imageToMove);
                                ExcludedImages.Remove(imageToMove);
                            }
                        }
                    }
                }
            }
            else
            {
                // With no areas left, every excluded image that was not moved by hand returns to
                // IncludedImages.
                for (int i = 0; i < excludedImagesIds.Count; ++i)
                {
                    string image = excludedImagesIds[i];
                    if (!_manuallyMovedImages.ContainsKey(image))
                    {
                        var imageToMove = ExcludedImages.FirstOrDefault(i => i.UniqueID == image);
                        IncludedImages.Add(imageToMove);
                        ExcludedImages.Remove(imageToMove);
                    }
                }
            }

            UpdateColorBalancingData();
        }

        /// <summary>
        /// Called to update ImageListView and ProjectManager for updating view in Preview. 
        /// </summary>
        /// <param name="isThresholdUpdate">Used to determine if an update is done via manual changes in images or thresholds.</param>
        private void UpdateImageList(bool isThresholdUpdate = false)
        {
            // Example texts: "3 included images" and "0 excluded images".
            IncludedImagesCount = $"{IncludedImages.Count} included images";
            ExcludedImagesCount = $"{ExcludedImages.Count} excluded images";

            // The project manager gets both lists so it can update its polygons for the preview.
            _projectManager.UpdateColorBalancingPolygons(IncludedImages, ExcludedImages, isThresholdUpdate);

            UpdateList();
        }

        /// <summary>
        /// Before clearing the lists, every listed image is removed from every area's records and
        /// all manual marks are dropped, so a later add starts from scratch.
        /// </summary>
        public void OnClearImagesForAnalysis()
        {
            var allImages = new List<ImageData>();
            allImages.AddRange(IncludedImages);
            allImages.AddRange(ExcludedImages);

            foreach (var excludedArea in ExcludedAreas)
            {
                foreach (var image in allImages)
                {
                    excludedArea.ExcludedArea.TryRemoveImage(image.UniqueID);
                }
            }

            _manuallyMovedImages.Clear();
            IncludedImages.Clear();
            ExcludedImages.Clear();
            _previewAnalysisManager.OnClearImagesForAnalysis();
            UpdateImageList();
        }

        /// <summary>
        /// Resets every balancing option to its default. Each reset raises its own event, so the
        /// analysis manager is notified once per option; the expanded-panel flags and the filters
        /// are not reset.
        /// </summary>
        public void OnRestoreToDefault()
        {
            _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.SetToDefault();
            _colorBalancingEventGroup.EnableMidTonesDataEvent.SetToDefault();
            _colorBalancingEventGroup.MidToneLowerLimitDataEvent.SetToDefault();
            _colorBalancingEventGroup.MidToneUpperLimitDataEvent.SetToDefault();
            _colorBalancingEventGroup.EnableDeHazeDataEvent.SetToDefault();
            _colorBalancingEventGroup.EnableSunAngleDataEvent.SetToDefault();
            _colorBalancingEventGroup.DeHazeRedAmountDataEvent.SetToDefault();
            _colorBalancingEventGroup.DeHazeGreenAmountDataEvent.SetToDefault();
            _colorBalancingEventGroup.DeHazeBlueAmountDataEvent.SetToDefault();
            _colorBalancingEventGroup.EnableBlackPointDataEvent.SetToDefault();
            _colorBalancingEventGroup.EnableWhitePointDataEvent.SetToDefault();
            _colorBalancingEventGroup.BlackPointThresholdDataEvent.SetToDefault();
            _colorBalancingEventGroup.WhitePointThresholdDataEvent.SetToDefault();
            _colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.SetToDefault();
            _colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.SetToDefault();
            _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.SetToDefault();
            _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.SetToDefault();
            _colorBalancingEventGroup.BackOffDataEvent.SetToDefault();
            _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.SetToDefault();
            _colorBalancingEventGroup.ClipPreventionAmountDataEvent.SetToDefault();
            _colorBalancingEventGroup.MinimizeExposureDeviationDataEvent.SetToDefault();
        }
        /// <summary>
        /// Queues three test jobs on a background task; names come from the static jobNo counter.
        /// </summary>
        public void OnTestJob()
        {
            Task.Run(() =>
            {
                for (var i = 0; i < 3; ++i)
                {
                    var job = new TestJob($"Job{jobNo++}");
                    _jobManager.AddJob(job);
                }
            });
        }

        public void OnGenerateProofReadPreviews()
        {
            IColorBalanceJob job = _previewAnalysisManager.GetProofReadPreviewJob();
            // Null after the manager's popup (nothing to proofread); AddJob would dereference it.
            if (job == null) return;
            _jobManager.AddJob(job);
        }

        public void OnRunProofReadJobs()
        {
            _previewAnalysisManager.OnStartProofReadAnalysis(_jobManager);
        }

        /// <summary>
        /// The completion callback writes the per-image results into the rows.
        /// </summary>
        public void OnCalculateResult()
        {
            IColorBalanceJob job  = _previewAnalysisManager.GetAnalyzeResultJob(true);
            // Null after the manager's popup (no topologies or previews yet).
            if (job == null) return;
            job.OnCompletion = OnCalculateResultJobDone;
            _jobManager.AddJob(job);
        }

        /// <summary>
        /// Handles only ResultAnalysisJob results. On success each visible row in AddedImages gets
        /// its image's info text, or "??" when the result has no entry for that image; rows hidden
        /// by the filters are not updated.
        /// </summary>
        private void OnCalculateResultJobDone(IColorBalanceJob job, bool success)
        {
            if (job is not ResultAnalysisJob resultAnalysisJob)
            {
                return;
            }

            if (success)
            {
                foreach (var addedImage in AddedImages)
                {
                    if (resultAnalysisJob.ImageLuminosityDifferenceDictionary
                        .TryGetValue(addedImage.Image.UniqueID, out var imageLuminosityDifference))
                    {
                        addedImage.Info = imageLuminosityDifference.Info;
                    }
                    else
                    {
                        addedImage.Info = "??";
                    }
                }
            }
            else
            {
                PopupMessage.Show(UiMessageBoxIcon.Warning, "Color Balancing", job.Name + " done with failure", null, true);
            }
        }
        public void OnCancelJobs()
        {
            _jobManager.CancelAllJobs();
        }

        public void OnShowAreaHistogram()
        {
            _previewAnalysisManager.OnShowAreaHistogram();
        }

        public void OnShowInspectorWindow()
        {
            _previewAnalysisManager.OnShowInspectorWindow();
        }

        public void OnShowInspector()
        {
            _previewAnalysisManager.OnShowInspector();
        }

        public void OnShowCompareWindow()
        {
            _previewAnalysisManager.OnShowCompareWindow();
        }

        /// <summary>
        /// Removes the IIQ preview set with a busy cursor and a progress dialog shown for the
        /// duration; the next two methods do the same for the analysis and proofread preview sets.
        /// </summary>
        public void OnClearIIQPreviews()
        {
            var busyCursor = new UiBusyCursor();       
            var multiProgressBar = MultiProgressBar.Create("Deleting IIQ previews");
            var progressBar = multiProgressBar.AddJob("Deleting");

            _projectManager.PreviewsManager.RemoveSet(_projectManager.NewIIQPreviewSetId,false,progressBar);
            progressBar.Close();
            multiProgressBar.Done();
            busyCursor.Dispose();
        }

        public void OnClearAnalysisPreviews()
        {
            var busyCursor = new UiBusyCursor();       
            var multiProgressBar = MultiProgressBar.Create("Deleting previews");
            var progressBar = multiProgressBar.AddJob("Deleting");

            _projectManager.PreviewsManager.RemoveSet(_projectManager.PreviewAnalysisPreviewSetId,false,progressBar);
            progressBar.Close();
            multiProgressBar.Done();
            busyCursor.Dispose();
        }

        public void OnClearProofReadPreviews()
        {
            var busyCursor = new UiBusyCursor();       
            var multiProgressBar = MultiProgressBar.Create("Deleting previews");
            var progressBar = multiProgressBar.AddJob("Deleting");

            _projectManager.PreviewsManager.RemoveSet(_projectManager.ProofReadPreviewSetId,false,progressBar);
            progressBar.Close();
            multiProgressBar.Done();
            
            progressBar.Close();
            busyCursor.Dispose();
        }

        public void OnSetColorBalancedFlag()
        {
            var busyCursor = new UiBusyCursor();
            PopupMessage.Show(UiMessageBoxIcon.Warning, "Warning", "You need to use the PreviewManager to set/clear this flag", null, true);
            busyCursor.Dispose();
        }

        /// <summary>
        /// Sets up the scripted test: restores defaults, turns update-on-map on and de-haze off,
        /// and collects three fixed image sets of the selected camera at the center position,
        /// chosen by line number and position in line. It then starts case 1; later cases are
        /// started from HandleDataEvent.
        /// </summary>
        public void TestColorBalancing()
        {
            Logger.LogDebug("Start automatic Color Balance test");

            //Initialize
            var activityIdTestMenu = ActivityMonitor.Start("Initializing automated color balancing test");
            OnRestoreToDefault();
            _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data = true;
            _colorBalancingEventGroup.EnableDeHazeDataEvent.Data = false;
            _camera = _projectEventGroup.SelectedCamera.Data;
            _water = _projectManager.WorkingSet.Images.Values.Where(i => i.Configuration.Id == _camera && i.Configuration.Position == CameraPosition.Center
                && 
                ((i.LineNo == 26 && (i.NumberInLine > 1 && i.NumberInLine < 5)) ||
                (i.LineNo == 25 && i.NumberInLine < 4) || 
                (i.LineNo == 24 && i.NumberInLine < 4))).ToList();
            _clouds = _projectManager.WorkingSet.Images.Values.Where(i => i.Configuration.Id == _camera && i.Configuration.Position == CameraPosition.Center
                &&                 
                ((i.LineNo == 4 && i.NumberInLine < 4) || 
                (i.LineNo == 5 && i.NumberInLine < 4))).ToList();  
            _undisturbed = _projectManager.WorkingSet.Images.Values.Where(i => i.Configuration.Id == _camera && i.Configuration.Position == CameraPosition.Center
                &&
                ((i.LineNo == 10 && (i.NumberInLine > 19 && i.NumberInLine < 30)) ||
                (i.LineNo == 11 && (i.NumberInLine > 19 && i.NumberInLine < 30)) ||
                (i.LineNo == 12 && (i.NumberInLine > 19 && i.NumberInLine < 30)) ||
                (i.LineNo == 13 && (i.NumberInLine > 20 && i.NumberInLine < 31)))).ToList();
            _testCase = 1;
            ChoseTestCase(_testCase);
        }

        /// <summary>
        /// Cases 1 to 3 clear the lists and load a different image set. Cases 4 to 11 change one or
        /// two options and rerun the same set without clearing. Case 12 restores defaults and case
        /// 13 sets a final option mix and ends the test by clearing the running flag. Any other
        /// number does nothing. Exceptions are shown in a popup, not thrown.
        /// </summary>
        private void ChoseTestCase(int testCase)
        {
            try
            {
                switch (testCase)
                {
                    case 1:
                        OnClearImagesForAnalysis();
                        // The flag is set only here, so HandleDataEvent starts advancing cases
                        // only after case 1 has started.
                        _colorBalancingTestIsRunning = true; 
                        RunJob(_water);                        
                        break;
                    case 2:
                        OnClearImagesForAnalysis();                       
                        RunJob(_clouds);
                        break;
                    case 3:
                        OnClearImagesForAnalysis();
                        _colorBalancingEventGroup.EnableDeHazeDataEvent.Data = true;
                        RunJob(_undisturbed);
                        break;
                    case 4:
                        _colorBalancingEventGroup.EnableBlackPointDataEvent.Data = false;
                        _colorBalancingEventGroup.EnableWhitePointDataEvent.Data = false;
                        RunJob(_undisturbed);
                        break;
                    case 5:
                        _colorBalancingEventGroup.EnableMidTonesDataEvent.Data = true;
                        RunJob(_undisturbed);
                        break;
                    case 6:
                        _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data = 0;                       
                        RunJob(_undisturbed);
                        break;
                    case 7:
                        _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data = 255; ;
                        RunJob(_undisturbed);
                        break;
                    case 8:
                        _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.Data = true;
                        RunJob(_undisturbed);
                        break;
                    case 9:
                        _colorBalancingEventGroup.ClipPreventionAmountDataEvent.Data = 0.2;
                        RunJob(_undisturbed);
                        break;
                    case 10:
                        _colorBalancingEventGroup.EnableBlackPointDataEvent.Data = true;
                        _colorBalancingEventGroup.EnableWhitePointDataEvent.Data = true;
                        RunJob(_undisturbed);
                        break;
                    case 11:
                        _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Data = 20d;
                        _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Data = 20d;
                        RunJob(_undisturbed);
                        break;
                    case 12:  
                        OnRestoreToDefault();
                        RunJob(_undisturbed);
                        break;
                    case 13:
                        _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data = false;
                        _colorBalancingEventGroup.EnableMidTonesDataEvent.Data = true;
                        _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data = 20;
                        _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data = 188;
                        RunJob(_undisturbed);
                        _colorBalancingTestIsRunning = false;
                        break;
                        
                }
            }
            catch (Exception ex)
            {
                PopupMessage.Show(UiMessageBoxIcon.Warning, ex.Message ?? "", "Exception thrown. Caught at ChoseTestCase.", null, true);
            }
        }

        /// <summary>
        /// Adds the set through the normal AddImages checks, shows it, then runs all jobs inside an
        /// activity record that is closed in finally even when the run throws.
        /// </summary>
        private void RunJob(List<ImageData> images)
        {
            AddImages(images);
            _previewAnalysisManager.OnShowImagesForAnalysis();

            var id = ActivityMonitor.Start("Setting up color balance test. Images found: "+ images.Count.ToString() + " Making sure all images are added to the analysis manager" 
                + _previewAnalysisManager.ImageForAnalysisInfo); ;
            try
            {
                _previewAnalysisManager.OnRunAllJobs();                
            }
            catch (Exception ex)
            {
                PopupMessage.Show(UiMessageBoxIcon.Warning, "Exception caught in color balancing test. Ref => ", ex.Message ?? "", null, true);
            }
            finally
            {
               ActivityMonitor.Done(id); ;
            }
        }

        #region ExcludedArea
        
        /// <summary>
        /// Rebuilds the area rows through the same handler used for new areas, so each area gets
        /// its images registered and runs an UpdateImageLists(true) pass.
        /// </summary>
        private void InitExcludedAreas()
        {
            ExcludedAreas.Clear();
            foreach (var excludedArea in _projectManager.ExcludedAreaColorBalancing.Values)
            {
                OnNewExcludedAreaColorBalancing(excludedArea);
            }
        }
        
        /// <summary>
        /// Wraps a new area in a row, wires its Delete, ShowOnMap and Highlight actions, and
        /// registers every current image with the area. It then moves included images that are now
        /// over a threshold into ExcludedImages.
        /// </summary>
        private void OnNewExcludedAreaColorBalancing(ExcludedAreaColorBalancing excludedArea)
        {
            var viewModel = new ExcludedAreaPolygonViewModel(excludedArea);
            viewModel.Delete += OnExcludedAreaDelete;
            viewModel.ShowOnMap += OnExcludedAreaShowOnMap;
            viewModel.Highlight += OnExcludedAreaHighlight;
            ExcludedAreas.Add(viewModel);
            foreach (var image in IncludedImages)
            {
                excludedArea.AddImageIfNeeded(image,_projectManager.IsPasPana);
            }

            foreach (var image in ExcludedImages)
            {
                excludedArea.AddImageIfNeeded(image,_projectManager.IsPasPana);
            }

            // The weak subscription receives the owner as a parameter instead of capturing this,
            // and reacts only to Threshold changes.
            WeakEventHandler.PropertyChanged<ExcludedAreaColorBalancing, UiGlobalColorBalancingViewModel>(excludedArea, this, (area, owner, args) =>
            {
                if (args.PropertyName == nameof(area.Threshold))
                {
                    owner.OnExcludedAreaThresholdChanged(area);
                }
            });
            
            UpdateImageLists(true);
        }
        /// <summary>
        /// Re-sorts the images this one area intersects after its threshold changed, working on
        /// copies of both lists under the lock and swapping them in at the end. Included images
        /// over this area's threshold move out. Excluded images it intersects move back only when
        /// no area at all holds them over threshold. Example: if the threshold is raised so an
        /// image is no longer over it, that image returns unless another area still holds it.
        /// </summary>
        private void OnExcludedAreaThresholdChanged(ExcludedAreaColorBalancing area)
        {
            lock (_lockObject)
            {
                var includedImagesList = new List<ImageData>(IncludedImages);
                var excludedImagesList = new List<ImageData>(ExcludedImages);
                var includedImagesIds = (from i in includedImagesList select i.UniqueID).ToList();
                var excludedImagesIds = (from i in excludedImagesList select i.UniqueID).ToList();
                
                // Returning here leaves the lock and skips the update below.
                if (includedImagesIds.Count == 0 && excludedImagesIds.Count == 0) return;

                for (int i = 0; i < includedImagesIds.Count; ++i)
                {
                    
                    var id = includedImagesIds[i];
                    if (area.IntersectedImages.ContainsKey(id) && !_manuallyMovedImages.ContainsKey(id))
                    {
                        if (area.IsImageOverThreshold(id))
                        {
                            var image = includedImagesList.FirstOrDefault(i => i.UniqueID == id);
                            excludedImagesList.Add(image);
                            includedImagesList.Remove(image);
                        }
                    }
                }

                for (int i = 0; i < excludedImagesIds.Count; ++i)
                {
                    var id = excludedImagesIds[i];

                    
                    if (area.IntersectedImages.ContainsKey(id) && !_manuallyMovedImages.ContainsKey(id))
                    {
                        bool isOneOfTheRemainingAreas = false;
                        foreach (var excludedArea in ExcludedAreas)
                        {
                            if (!isOneOfTheRemainingAreas) isOneOfTheRemainingAreas = excludedArea.ExcludedArea.IsImageOverThreshold(id);
                        }

                        if (!isOneOfTheRemainingAreas)
                        {
                            var image = excludedImagesList.FirstOrDefault(i => i.UniqueID == id);
                            excludedImagesList.Remove(image);
                            includedImagesList.Add(image);
                        }
                    }
                }
                IncludedImages = includedImagesList;
                ExcludedImages = excludedImagesList;
            }
            // Runs outside the lock, and passes true so the project manager treats this as a
            // threshold update.
            UpdateColorBalancingData(true);
        }

        private void OnExcludedAreaHighlight(ExcludedAreaPolygonViewModel area)
        {
            _projectManager.HighlightExcludedAreaColorBalancingOnMap(area.ExcludedArea);
        }

        /// <summary>
        /// Removes the row for the area if one exists, then unregisters every listed image from the
        /// removed area. After that, excluded images held by no remaining area return to
        /// IncludedImages.
        /// </summary>
        private void OnRemovedExcludedAreaColorBalancing(ExcludedAreaColorBalancing obj)
        {
            var test = ExcludedAreas.FirstOrDefault(area => area.ExcludedArea == obj);
            if (test != null)
            {
                OnExcludedAreaDelete(test);
            }

            // Take over images from the deleted excluded area that are not in any other excluded area.
            var allImages = new List<ImageData>();
            allImages.AddRange(IncludedImages);
            allImages.AddRange(ExcludedImages);
            foreach (var image in allImages)
            {
                obj.TryRemoveImage(image.UniqueID);
            }

            UpdateImageLists(false);
        }
        /// <summary>
        /// Unhooks the row's events before removing it so the row no longer calls back into this
        /// view model, then asks the project manager to remove the area from the map.
        /// </summary>
        private void OnExcludedAreaDelete(ExcludedAreaPolygonViewModel excludedArea)
        {
            excludedArea.Delete -= OnExcludedAreaDelete;
            excludedArea.ShowOnMap -= OnExcludedAreaShowOnMap;
            excludedArea.Highlight -= OnExcludedAreaHighlight;
            ExcludedAreas.Remove(excludedArea);
            _projectManager.RemoveExcludedAreaColorBalancingFromMap(excludedArea.ExcludedArea);
        }

        private void OnExcludedAreaShowOnMap(ExcludedAreaPolygonViewModel excludedArea)
        {
            _projectManager.ShowExcludedAreaColorBalancingOnMap(excludedArea.ExcludedArea);
        }

        #endregion

        /// <summary>
        /// Ids over threshold in any area; an id held by several areas appears more than once,
        /// which is harmless for the Contains check in OnResetManuallyMovedImage.
        /// </summary>
        private List<string> GetExcludedImagesList()
        {
            return ExcludedAreas
                .SelectMany(i => i.ExcludedArea.GetImagesOverThreshold())
                .ToList();
        }
        
        /// <summary>
        /// Opens the selected row's image for template editing. The rotation is the image's yaw
        /// plus the map rotation angle, added to Rotate0; no owner window is passed.
        /// </summary>
        public void OnEditTemplate()
        {
            if (SelectedIndex == -1)
            {
                PopupMessage.Show(UiMessageBoxIcon.Warning, "Edit Template", "Please select an image from the Image List below to use for the template", null, true);
                return;
            }

            var image = AddedImages[SelectedIndex].Image;
            // The path is taken from the path analyzer for the image's left raw file.
            var path = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
            var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapEventGroup.MapRotationAngle.Data);
            OnOpenImageWindow(image, path, rotation, null);
        }

        /// <summary>
        /// Reloads the template names and, when none is selected, selects the first one. That gives
        /// null when the list is empty. The result is always written back to
        /// SelectedAdjustmentTemplate.
        /// </summary>
        void InitializeTemplates()
        {
            string template = _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data;
            TemplatesList.Clear();
            foreach (var t in _uiConfigurationEventGroup.AdjustmentTemplateList)
            {
                TemplatesList.Add(t.Name);
            }
            if (string.IsNullOrEmpty(template))
            {
                template = TemplatesList.FirstOrDefault();
            }

            if (_templateListDataObject != null)
            {
                _templateListDataObject.ValueAsStringList = TemplatesList.ToList();
            }

            _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Data = template;
        }

        /// <summary>
        /// Reloads the choice names from the current template list and refreshes the drop-down so
        /// it shows them.
        /// </summary>
        void UpdateTemplateList()
        {
            _templateListDataObject.ValueAsStringList = _uiConfigurationEventGroup.AdjustmentTemplateList.Select(l=>l.Name).ToList();
            _templateListViewModel.Refresh();
        }

        /// <summary>
        /// Set by the owner; OnEditTemplate invokes it to open the image window.
        /// </summary>
        public Action<ImageData, string, Rotation, Window> OnOpenImageWindow { get; internal set; }

        public bool UseLightFalloff
        {
            get { return _useLightFalloff; }
            set { Set(ref _useLightFalloff, value); }
        }

        public bool UseDeHaze
        {
            get { return _useDeHaze; }
            set { Set(ref _useDeHaze, value); }
        }

        public bool UseSmoothing
        {
            get { return _useSmoothing; }
            set { Set(ref _useSmoothing, value); }
        }

        public bool UseLineGainSmoothing
        {
            get { return _useLineGainSmoothing; }
            set { Set(ref _useLineGainSmoothing, value); }
        }        
        
        /// <summary>
        /// Runs the thumbnail analysis on a background task after checking that images are
        /// selected. Each step is awaited with Wait, so they run strictly one after another. The
        /// light fall-off, smoothing and de-haze steps run only when their flags are set at the
        /// time they are reached. AnalysisInfo is set from the background thread as each step
        /// starts.
        /// </summary>
        public void OnAnalyzeImages()
        {
            var images = _thumbnailAnalysisTool.GetSelectedImages();
            if (!images.Any())
            {
                PopupMessage.Show(UiMessageBoxIcon.Warning, "Preview Analysis", "No images selected", null, true);
                return;
            }
            Task.Run(() =>
            {
                // A new persistent preview set is created and stored in the static
                // Thumbnail.PreviewSetId before any step runs.
                Thumbnail.PreviewSetId = _previewsManager.CreateNewPersistentSet("Color Balance");
                AnalysisInfo = "Load images...";
                _thumbnailAnalysisTool.OnRemoveColorBalanceFlags().Wait();
                _thumbnailAnalysisTool.ExposureBalanceReset(Thumbnail.Source.SourcePreviewAuto).Wait();
                _thumbnailAnalysisTool.ExposureBalance1().Wait();
                if (_useLightFalloff)
                {
                    AnalysisInfo = "Light Fall-off...";
                    _thumbnailAnalysisTool.ExposureBalance2().Wait();
                }
                AnalysisInfo = "Exposure...";
                _thumbnailAnalysisTool.ExposureBalance12().Wait();
                _thumbnailAnalysisTool.UseLineGainSmoothing = _useLineGainSmoothing;
                AnalysisInfo = "Lines...";
                _thumbnailAnalysisTool.ExposureBalance4().Wait();
                if (_useSmoothing)
                {
                    AnalysisInfo = "Smoothing...";
                    _thumbnailAnalysisTool.ExposureBalance7().Wait();
                }
                if (_useDeHaze)
                {
                    AnalysisInfo = "De-Haze...";
                    _thumbnailAnalysisTool.ExposureBalance11().Wait();
                }
                _thumbnailAnalysisTool.OnCalculateFinalAdjustments();
                AnalysisInfo = "Analysis completed";
            });
        }

        /// <summary>
        /// A shorter variant of OnAnalyzeImages: no preview set, flag removal, reset or final
        /// adjustments, and it runs the overlap and gradient steps instead of the exposure and
        /// smoothing ones.
        /// </summary>
        public void OnAnalyzeImages0()
        {
            Task.Run(() =>
            {
                AnalysisInfo = "Load images...";
                _thumbnailAnalysisTool.ExposureBalance1().Wait();
                if (_useLightFalloff)
                {
                    AnalysisInfo = "Light fall off...";
                    _thumbnailAnalysisTool.ExposureBalance2().Wait();
                }
                AnalysisInfo = "Overlaps...";
                _thumbnailAnalysisTool.ExposureBalance6().Wait();
                AnalysisInfo = "Lines...";
                _thumbnailAnalysisTool.ExposureBalance4().Wait();
                AnalysisInfo = "Gradient Y...";
                _thumbnailAnalysisTool.ExposureBalance9().Wait();
                if (_useDeHaze)
                {
                    AnalysisInfo = "De-Haze...";
                    _thumbnailAnalysisTool.ExposureBalance11().Wait();
                }
                AnalysisInfo = "Analysis completed";
            });
        }

        public void OnRemoveColorBalanceFlags()
        {
            PopupMessage.Show(UiMessageBoxIcon.Warning, "Warning", "You need to use the PreviewManager to change this flag", null, true);
        }

        public void OnSetColorBalanceFlags()
        {
            _thumbnailAnalysisTool.OnShowColorBalancedPreviews();
        }

        public void OnShowOriginalPreviews()
        {
            var images = _imageSelection.GetHighlightedImages();
            _thumbnailAnalysisTool.OnShowOriginalPreviews(images);
        }
        /// <summary>
        /// OnOrder and OnReverse pass true and false to the same line-ordering call for the
        /// selected images.
        /// </summary>
        public void OnOrder()
        {
            List<ImageData> images = _thumbnailAnalysisTool.GetSelectedImages();
            _thumbnailAnalysisTool.OnOrderAllLines(true, images);
        }

        public void OnReverse()
        {
            List<ImageData> images = _thumbnailAnalysisTool.GetSelectedImages();
            _thumbnailAnalysisTool.OnOrderAllLines(false, images);
        }
        
        public void OnResetThumbnailAnalysis()
        {
            _thumbnailAnalysisTool.ExposureBalanceReset(Thumbnail.Source.SourcePreviewAuto);
        }
        
        /// <summary>
        /// Replaces the current job with a fresh one, which also re-notifies EnableDelete through
        /// the setter.
        /// </summary>
        public void OnDelete()
        {
            CurrentColorBalanceJob = new ColorBalanceJob();
            NotifyOfPropertyChange(() => OldJobs);
        }
        /// <summary>
        /// On Enter, pushes the text box value to its bound source, clears keyboard focus, then
        /// moves focus to the nearest focusable ancestor by walking up the visual tree.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            KeyEventArgs args = context.EventArgs as KeyEventArgs;
            if (context.Source is not TextBox textBox) return;
            if (args.Key == Key.Enter)
            {
                DependencyProperty prop = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(textBox, prop);
                if (binding != null) { binding.UpdateSource(); Keyboard.ClearFocus(); }

                for (DependencyObject parent = textBox.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent is not UIElement element) continue;
                    if (element.Focusable)
                    {
                        element.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the input as handled, which blocks it, when the typed text contains any non-digit.
        /// Example: "12" passes, "1a" is blocked.
        /// </summary>
        public void CheckText(object sender, EventArgs e)
        {
            if (e is not TextCompositionEventArgs te) return;
            te.Handled = Regex.IsMatch(te.Text, @"[^0-9]+");
        }
        /// <summary>
        /// Loads a deep copy of the job whose name matches OldJobsString and copies its four flags
        /// into the bound properties; an unknown name leaves everything unchanged.
        /// </summary>
        private void UpdateCurrentJob()
        {
            var job = _projectManager.ColorBalanceJobs.FirstOrDefault(i => i.Name == OldJobsString);
            if (job == null) return;
            CurrentColorBalanceJob = job.DeepCopy();
            UseDebug = CurrentColorBalanceJob.UseDebug;
            IgnoreBrightPixels = CurrentColorBalanceJob.IgnoreBrightPixels;
            UseLeftCameraForCompoundImages = CurrentColorBalanceJob.UseLeftCameraForCompoundImages;
            UseFullBitDepth = CurrentColorBalanceJob.UseFullBitDepth;
        }

        private void SwitchThumbnails()
        {
        }

        public string AnalysisInfo
        {
            get { return _analysisInfo; }
            set { Set(ref _analysisInfo, value); }
        }

        /// <summary>
        /// The tab content shows only while a project is loaded; it is re-notified on the
        /// project-loaded event.
        /// </summary>
        public bool ShowContent => _projectEventGroup.IsProjectLoaded.Data;


        /// <summary>
        /// False while color balancing is in progress; re-notified by the overlap and progress
        /// events.
        /// </summary>
        public bool IsColorBalancingEnabled
        {
            get
            {
                return !_projectEventGroup.IsColorBalancingInProgress.Data;
            }
        }

        public bool ShowOriginal
        {
            get
            {
                return _projectEventGroup.ToggleThumbnails.Data;
            }
            // Writing the property raises ToggleThumbnails, whose event also re-notifies
            // ShowOriginal and ButtonText.
            set
            {
                _projectEventGroup.ToggleThumbnails.Data = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        public string ButtonText => ShowOriginal ? "Show Color Balanced Thumbnails" : "Show Original Thumbnails";

        public string ProgressText
        {
            get { return _progressText; }
            set { Set(ref _progressText, value); }
        }

        public int Progress
        {
            get { return _progress; }
            set { Set(ref _progress, value); }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
            set { Set(ref _maxProgress, value); }
        }

        public bool CreatingThumbnails
        {
            get { return _creatingThumbnails; }
            set { Set(ref _creatingThumbnails, value); }
        }

        /// <summary>
        /// The private setter also re-notifies EnableDelete, which depends on this value.
        /// </summary>
        public ColorBalanceJob CurrentColorBalanceJob
        {
            get { return _currentColorBalanceJob; }
            private set
            {
                Set(ref _currentColorBalanceJob, value);
                NotifyOfPropertyChange(() => EnableDelete);
            }
        }

        /// <summary>
        /// Recomputed from the project's stored jobs on every read.
        /// </summary>
        public List<string> OldJobs
        {
            get
            {
                return _projectManager.ColorBalanceJobs.Select(c => c.Name).ToList();
            }
        }

        public string OldJobsString
        {
            get { return _oldJobsString; }
            // Accepts only names present in OldJobs; null selects the first job name, and any
            // other unknown name keeps the previous value.
            set
            {
                foreach (var temp in OldJobs)
                {
                    if (temp == value) _oldJobsString = temp;
                }
                if (value == null) _oldJobsString = OldJobs.FirstOrDefault();
                UpdateCurrentJob();
                SwitchThumbnails();
                NotifyOfPropertyChange(() => OldJobsString);
            }
        }

        /// <summary>
        /// Re-notified on the thumbnail-processing and balancing-done events.
        /// </summary>
        public bool EnableSave => !CreatingThumbnails;

        public bool EnableDelete => CurrentColorBalanceJob != null;

        public bool UseDebug
        {
            get { return _useDebug; }
            set { Set(ref _useDebug, value); }
        }
        public bool IgnoreBrightPixels
        {
            get { return _ignoreBrightPixels; }
            set { Set(ref _ignoreBrightPixels, value); }
        }
        public bool UseFullBitDepth
        {
            get { return _useFullBitDepth; }
            set { Set(ref _useFullBitDepth, value); }
        }

        /// <summary>
        /// Opens the helper window when it is not active; otherwise activates it and restores it if
        /// minimized.
        /// </summary>
        public void OnShowHelperWindow()
        {
            if (!_colorBalancingToolViewModel.IsActive)
            {
                _windowManager.ShowWindowAsync(_colorBalancingToolViewModel);
            }
            else
            {
                var window = _colorBalancingToolViewModel.GetView() as System.Windows.Window;
                window?.Activate();
                if (window is { WindowState: WindowState.Minimized })
                {
                    window.WindowState = WindowState.Normal;
                }
            }
        }

        public bool UseLeftCameraForCompoundImages
        {
            get { return _useLeftCameraForCompoundImages; }
            set { Set(ref _useLeftCameraForCompoundImages, value); }
        }

        public ImageAnalysisWindowViewModel ImageAnalysisWindowViewModel => _thumbnailAnalysisTool;

        public bool Overwrite
        {
            get { return _overwrite; }
            set { Set(ref _overwrite, value); }
        }

        public bool DefaultConvertConfig
        {
            get { return _defaultConvertConfig; }
            set { Set(ref _defaultConvertConfig, value); }
        }

        /// <summary>
        /// Stored in the event group rather than here, so a change from anywhere comes back as
        /// kAdvancedExpanded and is re-notified; the next two properties work the same way.
        /// </summary>
        public bool IsAdvancedExpanded
        {
            get { return _colorBalancingEventGroup.IsAdvancedExpandedDataEvent.Data; }
            set { _colorBalancingEventGroup.IsAdvancedExpandedDataEvent.Data = value; }
        }

        public bool IsDevelopmentExpanded
        {
            get { return _colorBalancingEventGroup.IsDevelopmentExpandedDataEvent.Data; }
            set { _colorBalancingEventGroup.IsDevelopmentExpandedDataEvent.Data = value; }
        }

        public bool IsExcludedAreaExpanded
        {
            get { return _colorBalancingEventGroup.IsExcludedAreasExpandedDataEvent.Data; }
            set { _colorBalancingEventGroup.IsExcludedAreasExpandedDataEvent.Data = value; }
        }

        public bool DebugMode => false;

        public bool DeveloperMode
        {
            get { return _developerMode; }
            set { Set(ref _developerMode, value); }
        }
        /// <summary>
        /// List of user added Excluded Areas as colorbalance polygons.
        /// </summary>
        public ObservableCollection<ExcludedAreaPolygonViewModel> ExcludedAreas { get; set; }

        public SettingsViewModel BasicSettingsViewModel { get; private set; }

        public BindableCollection<ColorBalancingViewModel> AddedImages { get; set; }

        public PreviewAnalysisManager AnalysisManager => _previewAnalysisManager;

        public SettingsViewModel SettingsViewModel { get; }
       public string IncludedImagesCount
        {
            get { return _includedImagesCount; }
            set { Set(ref _includedImagesCount, value); }
        }
        public string ExcludedImagesCount
        {
            get { return _excludedImagesCount; }
            set { Set(ref _excludedImagesCount, value); }
        }

        /// <summary>
        /// Re-notified by ShowImageList after each row rebuild.
        /// </summary>
        public bool AnyImages => IncludedImages.Any() || ExcludedImages.Any();

        public string InfoList
        {
            get { return _infoList; }
            set { Set(ref _infoList, value); }
        }

        /// <summary>
        /// Works as one of a radio pair: setting true switches to the included list and rebuilds
        /// the rows, while setting false only re-notifies, because the other property's setter
        /// makes the switch.
        /// </summary>
        public bool ShowIncludedInList
        {
            get { return _showInList == ImageListItems.Included; }
            set
            {
                if (value)
                {
                    _showInList = ImageListItems.Included;
                    UpdateList();
                }
                NotifyOfPropertyChange(() => ShowIncludedInList);
                NotifyOfPropertyChange(() => ShowExcludedInList);
            }
        }

        public bool ShowExcludedInList
        {
            get { return _showInList == ImageListItems.Excluded; }
            set
            {
                if (value)
                {
                    _showInList = ImageListItems.Excluded;
                    UpdateList();
                }
                NotifyOfPropertyChange(() => ShowIncludedInList);
                NotifyOfPropertyChange(() => ShowExcludedInList);
            }
        }

        /// <summary>
        /// Sets the list header and rebuilds the rows from the chosen list; any value other than
        /// Excluded shows the included list.
        /// </summary>
        private void UpdateList()
        {
            switch (_showInList)
            {
                case ImageListItems.Excluded:
                    InfoList = "Excluded Images";
                    ShowImageList(ExcludedImages);
                    break;
                default:
                    InfoList = "Included Images";
                    ShowImageList(IncludedImages);
                    break;
            }
        }
        
        public string ImageListItemsContext
        {
            get { return _imageListItemsContext; }
            set { Set(ref _imageListItemsContext, value); }
        }

        public SettingsViewModel TemplateSettings { get; }
    }
}
