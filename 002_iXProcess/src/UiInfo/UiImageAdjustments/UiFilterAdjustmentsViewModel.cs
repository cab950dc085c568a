/*
 * Drives the adjustments panel, which keeps one item view model per project image, shows the
 * highlighted subset in sorted order, and copies, pastes or removes color adjustments between
 * images. Data events from the project, map, configuration and list event groups arrive through
 * one dispatcher, and HandleDataEvent routes each one to a method by client id. Item view models
 * are built on a background task when a project loads. UpdateSelectedAdjustments then picks the
 * highlighted ones, and a short timer restores focus once that rebuild settles. A separate filters
 * window edits the criteria that UpdateSelectionToolList turns into the id list, which
 * ApplySelectionFilter then hands to the shared image selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using P1.ImageSdk;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.Window;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using iXProcess.PreviewsManagement;
using iXProcess.UiInfo.UiImageAdjustments.Filters;
using iXProcess.UiMap;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.Utils;

namespace iXProcess.UiInfo.UiImageAdjustments;

/// <summary>
/// View model for the image adjustments list
/// </summary>
internal class UiFilterAdjustmentsViewModel : PropertyChangedBase, IDataEventHandler
{
    /// <summary>
    /// Raised by OnOpenImageViewer and OnOpenRightImageViewer with the image, the left or right raw
    /// file path, and a rotation that combines the image yaw with the map rotation.
    /// </summary>
    public event Action<ImageData, string, Rotation>? OnOpenImageWindow;
    /// <summary>
    /// Raised by OnOpenImageAdjustments and OnOpenRightImageAdjustments only after the raw file was
    /// found on disk; it carries the same arguments as OnOpenImageWindow.
    /// </summary>
    public event Action<ImageData, string, Rotation>? OnGoToAdjustments;
    /// <summary>
    /// Raised by OnOpenFilters, and so also by OnSetTime after it rewrites the time window, passing
    /// the single filters window built in the constructor.
    /// </summary>
    public event Action<FiltersWindowViewModel>? OnOpenFiltersWindow;

    #region Private Fields

    private readonly ProjectManager _projectManager;
    private readonly ProjectEventGroup _projectEventGroup;
    /// <summary>
    /// Cancels a running view model build when a new build starts or the project unloads; it is
    /// null before the first load and after an unload.
    /// </summary>
    private CancellationTokenSource _cancelViewModelsCreation;

    private readonly ImageAdjustmentsListEventGroup _imageAdjustmentsListEventGroup;
    private readonly ImageSelection _imageSelection;
    private readonly DataEventDispatcher _dataEventDispatcher;
    private readonly StringDataObject _linePassFilterDataObject;
    private readonly StringDataObject _tagFilterDataObject;

    /// <summary>
    /// Snapshot of the criteria last used by UpdateSelectionToolList; it is null until that method
    /// has run once, and IsWithinTolerances reads it for every image.
    /// </summary>
    private Filter _lastFilter;
    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
    private readonly GetAdjustments _getAdjustments;
    /// <summary>
    /// Map rotation angle that is added to each image's yaw when building the rotation passed to
    /// the image window or the adjustments view.
    /// </summary>
    private readonly DataEvent<double> _mapRotationEvent;

    /// <summary>
    /// True from the start of UpdateSelectedAdjustments until the delayed focus timer fires. While
    /// it is set, SelectedIndex turns any incoming value into -1 and UpdateImageInFocus does
    /// nothing, so the list cannot select an item from a half-built collection.
    /// </summary>
    private bool _buildingSelectedAdjustmentCollection;
    /// <summary>
    /// Backing field of Visible; while it is false, a rebuild of the displayed list leaves it empty
    /// and focus updates are ignored.
    /// </summary>
    private bool _isVisible;

    private readonly PreviewsManager _previewsManager;
    private readonly ConvertConfigProvider _convertConfigProvider;
    private readonly UiMapViewModel _uiMapViewModel;

    /// <summary>
    /// Unique ids of the images that passed the last filter run; ApplySelectionFilter selects
    /// exactly these, and Info reports their count.
    /// </summary>
    private readonly List<string> _selectionToolImageList = new();
    /// <summary>
    /// The focused item of the displayed list, or null; most commands start from it and show a
    /// message when it is null.
    /// </summary>
    private ImageAdjustmentViewModel? _selectedAdjustment;

    private readonly FiltersWindowViewModel _filtersWindow;

    /// <summary>
    /// One-shot timer at Background dispatcher priority, so its tick runs after pending
    /// higher-priority dispatcher work such as binding and layout; OnTimeout stops it on the first
    /// tick.
    /// </summary>
    private readonly DispatcherTimer _delayedFocusTimer = new(DispatcherPriority.Background);
    /// <summary>
    /// Sort key chosen from SortedList; the value "Time" sorts by item time, and any other value
    /// sorts by line number and then by position in the line.
    /// </summary>
    private string _orderByItem;

    /// <summary>
    /// Time filter row; its StringSetBy shows the name of the image that OnSetTime centred the
    /// window on, and UpdateName refreshes that name only while it is not empty.
    /// </summary>
    private readonly SettingsTimeViewModel _timeFilterDataObject;

    #endregion

    #region Constructors and destructors
    /// -------------------------------------------------------------------------------------------
    /// <summary>
    /// Constructor
    /// </summary>
    /// -------------------------------------------------------------------------------------------
    public UiFilterAdjustmentsViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectManager projectManager, UiMapViewModel uiMapViewModel, ProjectEventGroup projectEventGroup, ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup, MapEventGroup mapEventGroup, PreviewsManager previewsManager, ConvertConfigProvider convertConfigProvider, ImageSelection imageSelection)
    {
        _projectManager = projectManager;
        _uiMapViewModel = uiMapViewModel;
        _projectEventGroup = projectEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _imageAdjustmentsListEventGroup = imageAdjustmentsListEventGroup;
        _imageSelection = imageSelection;
        _previewsManager = previewsManager;
        _convertConfigProvider = convertConfigProvider;

        ImageAdjustmentsViewModels = new BindableCollection<ImageAdjustmentViewModel>();
        _mapRotationEvent = mapEventGroup.MapRotationAngle;

        _getAdjustments = new GetAdjustments(projectManager);
        // Every data event reaches HandleDataEvent through this dispatcher, which is given the
        // dispatcher of the constructing thread. The EventId passed at each subscription comes
        // back as the client id, so one handler can tell all sources apart.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

        // These subscriptions stay for the whole lifetime of the view model; the filter, sort and
        // command events are attached in Subscribe only once a project has loaded.
        _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int) EventId.kOnProjectLoaded);
        _projectEventGroup.SelectedCamera.Subscribe(_dataEventDispatcher, (int) EventId.kCameraChanged);
        _projectEventGroup.ThumbnailProcessingState.Subscribe(_dataEventDispatcher, (int) EventId.kThumbnailProcessing);
        _projectEventGroup.IsPathsAnalysisInProgress.Subscribe(_dataEventDispatcher, (int) EventId.kPathAnalysis);
        _projectEventGroup.AdjustmentsUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kAdjustmentsUpdated);

        _uiConfigurationEventGroup.TagList.Subscribe(_dataEventDispatcher, (int) EventId.kTagListChanged);
        _uiConfigurationEventGroup.SelectedAdjustmentTemplate.Subscribe(_dataEventDispatcher, (int) EventId.kAdjustmentsDefault);

        // A change of highlighted map points uses kUpdateSelection, the same id as sort changes,
        // so both rebuild the displayed list.
        mapEventGroup.HiglightedPointsChanged.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateSelection);

        // Created here before any data object binds to them. The defaults "All" and "All lines"
        // match the first entries returned by AvailableTags and AvailableLines, so the drop-downs
        // start on an existing choice.
        _imageAdjustmentsListEventGroup.TagFilter = new DataEvent<string>("TagFilterAdjustment", "All");
        _imageAdjustmentsListEventGroup.LinePassFilter = new DataEvent<string>("LinePassFilter", "All lines");

        var filterSettings = new SettingsGroupViewModel("Selection");
        // The line choices are computed from the full image set here, and HandleDataEvent computes
        // them again on every project load or unload.
        _linePassFilterDataObject = new StringDataObject("Line Pass", _imageAdjustmentsListEventGroup.LinePassFilter)
        {
            ValueAsStringList = AvailableLines()
        };
        filterSettings.AddSetting(new SettingsDropDownViewModel(_linePassFilterDataObject));
        // Both sun angle rows accept 0 to 90 in steps of 1. Each is paired with a check box event
        // that decides in IsWithinTolerances whether its bound is tested at all.
        filterSettings.AddSetting(new SettingsNumericWithCheckBoxViewModel<double>(new NumericDataObject<double>("Min. Sun Angle", _imageAdjustmentsListEventGroup.MinSunAngleFilter)
        {
            MinValue = 0,
            MaxValue = 90,
            StepValue = 1
        }, _imageAdjustmentsListEventGroup.UseMinSunAngle)
        {
            ShowSlider = true,
            Unit = "°"
        });
        filterSettings.AddSetting(new SettingsNumericWithCheckBoxViewModel<double>(new NumericDataObject<double>("Max. Sun Angle", _imageAdjustmentsListEventGroup.MaxSunAngleFilter)
        {
            MinValue = 0,
            MaxValue = 90,
            StepValue = 1
        }, _imageAdjustmentsListEventGroup.UseMaxSunAngle)
        {
            ShowSlider = true,
            Unit = "°"
        });

        // The time row combines the min and max time strings in dd/MM HH:mm form, the UseDays box
        // that switches the test to time of day only, and the UseTime switch for the whole time
        // test.
        _timeFilterDataObject = new SettingsTimeViewModel("Time", new StringDataObject("Min Time", _imageAdjustmentsListEventGroup.MinTimeFilter), new StringDataObject("Max Time", _imageAdjustmentsListEventGroup.MaxTimeFilter), new BoolDataObject("Ignore Date in Time", _imageAdjustmentsListEventGroup.UseDays), _imageAdjustmentsListEventGroup.UseTime)
        {
            Description = "Filter time as dd/MM HH:mm",
            StringUnit = "dd/MM HH:mm",
            NumUnit = "min",
            BoolToolTip = "Include images with the same time on different days",
            StringSetBy = ""
        };
        filterSettings.AddSetting(_timeFilterDataObject);

        _tagFilterDataObject = new StringDataObject("Tags", _imageAdjustmentsListEventGroup.TagFilter);
        // Tag choices are rebuilt from the configured tag list whenever kTagListChanged arrives.
        _tagFilterDataObject.ValueAsStringList = AvailableTags();
        filterSettings.AddSetting(new SettingsDropDownViewModel(_tagFilterDataObject));
        filterSettings.AddSetting(new SettingsDropDownViewModel(new StringDataObject("Has Adjustment", _imageAdjustmentsListEventGroup.HasAdjustmentFilter)));
        filterSettings.AddSetting(new SettingsDropDownViewModel(new StringDataObject("Is Color Balanced", _imageAdjustmentsListEventGroup.IsColorBalancedFilter)));
            
        var actionSettings = new SettingsGroupViewModel("Action");
        // The Apply and Clear buttons raise ApplySelectionFilter and ClearFilters; once Subscribe
        // has run, these events reach the methods of the same names below.
        actionSettings.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Apply", _imageAdjustmentsListEventGroup.ApplySelectionFilter), false)
        {
            ButtonContent = "Apply",
            ToolTip = "Select images according to filters"
        });
        actionSettings.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Clear Filters", _imageAdjustmentsListEventGroup.ClearFilters), false)
        {
            ButtonContent = "Clear"
        });

        // One filters window instance is reused for the whole lifetime; OnOpenFilters raises it,
        // and CloseFilters closes it only while it is active.
        _filtersWindow = new FiltersWindowViewModel(keyboardHandler, filterSettings, actionSettings);

        OrderBy = _imageAdjustmentsListEventGroup.SortedList.Data;
        // ElementAt(0) needs SortedList to hold at least one entry; the setter accepts this value
        // because it comes from that same list.
        OrderByItem = _imageAdjustmentsListEventGroup.SortedList.Data.ElementAt(0);
        _delayedFocusTimer.Tick += OnTimeout;
        // Two milliseconds, so focus returns almost at once after a rebuild; the timer field
        // explains why the tick is delayed at all.
        _delayedFocusTimer.Interval = new TimeSpan(0, 0, 0, 0, 2);
        Adjustments = new Adjustments();
    }

    /// <summary>
    /// Attaches the focus, thumbnail toggle, filter, sort and command events; HandleDataEvent calls
    /// it on each project load. Every filter input shares kUpdateList, so a change to any one of
    /// them recomputes the whole selection tool list.
    /// </summary>
    private void Subscribe()
    {
        _projectEventGroup.FocusedImageId.Subscribe(_dataEventDispatcher, (int) EventId.kImageInFocusEvent);
        _projectEventGroup.ToggleThumbnails.Subscribe(_dataEventDispatcher, (int) EventId.kToggleThumbnails);

        _imageAdjustmentsListEventGroup.FollowCameraSelector.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.LinePassFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MinSunAngleFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseMinSunAngle.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MaxSunAngleFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseMaxSunAngle.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MinTimeFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MaxTimeFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseTime.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseDays.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.TagFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.HasAdjustmentFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.IsColorBalancedFilter.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateList);

        // The sort key and the reverse flag map to kUpdateSelection and only reorder the displayed
        // list; they do not change which images the selection tool would pick.
        _imageAdjustmentsListEventGroup.SortedList.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateSelection);
        _imageAdjustmentsListEventGroup.ReverseList.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateSelection);

        _imageAdjustmentsListEventGroup.CopyAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kCopyEvent);
        _imageAdjustmentsListEventGroup.ApplyAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kApplyEvent);
        _imageAdjustmentsListEventGroup.ApplyToAllAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kApplyToAllEvent);
        _imageAdjustmentsListEventGroup.RemoveFromAllAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kRemoveFromAllEvent);
        _imageAdjustmentsListEventGroup.ShowAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kShowEvent);
        _imageAdjustmentsListEventGroup.OpenImageViewer.Subscribe(_dataEventDispatcher, (int) EventId.kOpenImageViewer);
        _imageAdjustmentsListEventGroup.OpenImageAdjustments.Subscribe(_dataEventDispatcher, (int) EventId.kOpenImageAdjustments);

        _imageAdjustmentsListEventGroup.ClearFilters.Subscribe(_dataEventDispatcher, (int) EventId.kClearFilters);
        _imageAdjustmentsListEventGroup.ApplySelectionFilter.Subscribe(_dataEventDispatcher, (int) EventId.kApplySelectionFilter);
    }

    /// <summary>
    /// Detaches the list group's filter, sort and command events on project unload, so edits to
    /// those events made with no project loaded do not run UpdateSelectionToolList.
    /// </summary>
    private void Unsubscribe()
    {
        _imageAdjustmentsListEventGroup.FollowCameraSelector.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.LinePassFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MinSunAngleFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseMinSunAngle.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MaxSunAngleFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseMaxSunAngle.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MinTimeFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.MaxTimeFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseTime.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.UseDays.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.TagFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.HasAdjustmentFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);
        _imageAdjustmentsListEventGroup.IsColorBalancedFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateList);

        _imageAdjustmentsListEventGroup.SortedList.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateSelection);
        _imageAdjustmentsListEventGroup.ReverseList.Unsubscribe(_dataEventDispatcher, (int) EventId.kUpdateSelection);

        _imageAdjustmentsListEventGroup.CopyAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kCopyEvent);
        _imageAdjustmentsListEventGroup.ApplyAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kApplyEvent);
        _imageAdjustmentsListEventGroup.ApplyToAllAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kApplyToAllEvent);
        _imageAdjustmentsListEventGroup.RemoveFromAllAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kRemoveFromAllEvent);
        _imageAdjustmentsListEventGroup.ShowAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kShowEvent);
        _imageAdjustmentsListEventGroup.OpenImageViewer.Unsubscribe(_dataEventDispatcher, (int) EventId.kOpenImageViewer);
        _imageAdjustmentsListEventGroup.OpenImageAdjustments.Unsubscribe(_dataEventDispatcher, (int) EventId.kOpenImageAdjustments);
            
        _imageAdjustmentsListEventGroup.ClearFilters.Unsubscribe(_dataEventDispatcher, (int) EventId.kClearFilters);
        _imageAdjustmentsListEventGroup.ApplySelectionFilter.Unsubscribe(_dataEventDispatcher, (int) EventId.kApplySelectionFilter);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Client ids passed with each subscription and cast back in HandleDataEvent. Several sources
    /// share one id because they need the same reaction: every filter uses kUpdateList, while sort,
    /// reverse and map highlights use kUpdateSelection.
    /// </summary>
    private enum EventId
    {
        kOnProjectLoaded, //Project Load / Unload
        kImageInFocusEvent, //Highlighted image
        kUpdateList, //Filters have changed
        kUpdateSelection,
        kCopyEvent, //Copy from imagelist Object
        kApplyEvent,
        kApplyToAllEvent,
        kRemoveFromAllEvent,
        kShowEvent,
        kOpenImageViewer,
        kOpenImageAdjustments,
        kClearFilters,
        kCameraChanged,
        kApplySelectionFilter,
        kTagListChanged,
        kThumbnailProcessing,
        kAdjustmentsDefault,
        kPathAnalysis,
        kToggleThumbnails,
        kAdjustmentsUpdated,
    }
    #endregion

    #region Properties


    /// <summary>
    /// All item view models of the loaded project, filled once per load by
    /// CreateImageAdjustmentsViewModels in line order; SelectedAdjustments is the highlighted
    /// subset taken from it.
    /// </summary>
    public BindableCollection<ImageAdjustmentViewModel> ImageAdjustmentsViewModels { get; }

    /// <summary>
    /// True only when an item is focused and reports itself enabled; the SelectedIndex setter
    /// publishes this value to the list event group.
    /// </summary>
    public bool IsPathAvailable => _selectedAdjustment != null && _selectedAdjustment.IsEnabled;

    /// <summary>
    /// Stored in the list event group rather than here, so other readers of that event see the same
    /// flag; CopyAdjustments sets it to true.
    /// </summary>
    public bool IsAdjustmentsAvailable
    {
        get => _imageAdjustmentsListEventGroup.IsAdjustmentsAvailable.Data;
        set => _imageAdjustmentsListEventGroup.IsAdjustmentsAvailable.Data = value;
    }

    private string _imageListItemsContext = "Icons";
    public string ImageListItemsContext
    {
        get => _imageListItemsContext;
        set
        {
            Set(ref _imageListItemsContext, value);
        }
    }

    /// <summary>
    /// Writes the reverse flag to the shared event and rebuilds the displayed list at once in the
    /// new order.
    /// </summary>
    public bool IsReversed
    {
        get => _imageAdjustmentsListEventGroup.ReverseList.Data;
        set
        {
            _imageAdjustmentsListEventGroup.ReverseList.Data = value;
            UpdateSelectedAdjustments();
        }
    }

    public List<string> OrderBy { get; set; }

    /// <summary>
    /// Stores only a value that appears in SortedList; any other value keeps the previous key, but
    /// the list is still rebuilt and the change is still notified.
    /// </summary>
    public string OrderByItem
    {
        get => _orderByItem;
        set
        {
            foreach (var item in _imageAdjustmentsListEventGroup.SortedList.Data)
            {
                if (item == value)
                {
                    _orderByItem = item;
                }
            }
            UpdateSelectedAdjustments();
            NotifyOfPropertyChange("OrderByItem");
        }
    }

    /// <summary>
    /// The master fields describe the item whose adjustments were last copied; CopyAdjustments
    /// fills them and notifies, and a project unload empties them.
    /// </summary>
    public string MasterInfo { get; set; } = "";
    public string MasterTags { get; set; } = "";
    public string MasterTime { get; set; } = "";
    public string MasterSunAngle { get; set; } = "";
    public string MasterToolTip { get; set; } = "";

    /// <summary>
    /// Index into SelectedAdjustments bound to the list, where -1 means nothing is selected.
    /// </summary>
    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            // Reads the index held before this assignment, so the path flag is cleared when the
            // list had no selection as the new value arrives.
            if (_selectedIndex == -1) {
                _imageAdjustmentsListEventGroup.IsPathAvailable.Data = false;
            }

            // During a rebuild the incoming value is dropped and -1 is stored instead, because any
            // index would refer to a collection that is being cleared and refilled; OnTimeout
            // restores focus afterwards.
            if (_buildingSelectedAdjustmentCollection)
            {
                _selectedIndex = -1;
                if (_selectedAdjustment != null)
                {
                    _selectedAdjustment.IsInFocus = false;
                    _selectedAdjustment.SetBorder = false;
                }

                _selectedAdjustment = null;
                return;
            }

            // Returning on an unchanged index skips clearing and resetting the focus styling and
            // avoids another SetFocusedImage call, for example when UpdateImageInFocus maps the
            // focused id back to the index already held.
            if (_selectedIndex == value)
            {
                return;
            }

            if (_selectedAdjustment != null)
            {
                _selectedAdjustment.IsInFocus = false;
                _selectedAdjustment.SetBorder = false;
            }

            Set(ref _selectedIndex, value);
            // With three listed items, values 0 to 2 select an item, a value of 3 only logs, and
            // -1 clears the focused image in the shared selection.
            if (_selectedIndex >= 0 && _selectedIndex < SelectedAdjustments.Count)
            {
                _selectedAdjustment = SelectedAdjustments[_selectedIndex];
                _selectedAdjustment.IsInFocus = true;
                _selectedAdjustment.SetBorder = true;

                Logger.LogDebug("Selected Image " + _selectedAdjustment.Image.GeographicNiceName + " " + _selectedAdjustment.Image.UniqueID);
                var newFocusId = _selectedAdjustment.Image.UniqueID;
                // Publishes the focus to the shared image selection so that other views follow
                // this list.
                _imageSelection.SetFocusedImage(newFocusId);

                NotifyOfPropertyChange(() => IsCompound);
                NotifyOfPropertyChange(() => IsPathAvailable);

                _imageAdjustmentsListEventGroup.IsPathAvailable.Data = IsPathAvailable;
            }
            else if (_selectedIndex != -1)
            {
                Logger.LogDebug($"Selected Image could not be found {_selectedIndex}");
            }
            else
            {
                // An empty id is the value for no focused image; UpdateImageInFocus reads it back
                // the same way and clears the selection.
                _imageSelection.SetFocusedImage("");
            }
        }
    }

    /// <summary>
    /// Stored in the shared ToggleThumbnails event; when another view changes it, kToggleThumbnails
    /// re-notifies this property and ButtonText.
    /// </summary>
    public bool ShowOriginal
    {
        get => _projectEventGroup.ToggleThumbnails.Data;
        set
        {
            _projectEventGroup.ToggleThumbnails.Data = value;
            NotifyOfPropertyChange(() => ButtonText);
        }
    }

    /// <summary>
    /// The text names the action a click would take, so it states the opposite of the current mode.
    /// </summary>
    public string ButtonText => (ShowOriginal ? "Show Adjusted Thumbnails" : "Show Original Thumbnails");

    /// <summary>
    /// Asks the path analyzer each time it is read and returns false when nothing is focused; the
    /// SelectedIndex setter re-notifies it.
    /// </summary>
    public bool IsCompound
    {
        get
        {
            if (_selectedAdjustment == null)
            {
                return false;
            }

            return _projectManager.PathAnalyzer.IsCompoundImage(_selectedAdjustment.Image.UniqueID);
        }
    }

    /// <summary>
    /// Holds the copied serialized config and the three flags that PasteChangedAdjustments reads;
    /// CopyAdjustments sets all four.
    /// </summary>
    public Adjustments Adjustments { get; set; }

    /// <summary>
    /// Builds the config to paste: it starts from the copied config and puts back parts of the
    /// target's current config. Levels are kept unless OverwriteLevels is set, light falloff unless
    /// OverwriteLightFalloff is set, and gain plus the three polynomial transform fields unless
    /// RestoreToDefault is set. Example: a copy from an image whose levels alone moved pastes new
    /// levels but keeps the target's own falloff and gain.
    /// </summary>
    private ConvertConfig PasteChangedAdjustments(ConvertConfig currentConfig, Adjustments newAdjustments)
    {
        var newConfig = ConvertConfig.Deserialize(newAdjustments.CopiedAdjustments);
            
        if (!newAdjustments.OverwriteLevels)
        {
            newConfig.BlackLevel = currentConfig.BlackLevel;
            newConfig.MidtoneLevel = currentConfig.MidtoneLevel;
            newConfig.WhiteLevel = currentConfig.WhiteLevel;
        }

        if (!newAdjustments.OverwriteLightFalloff)
        {
            newConfig.LightFalloffCorrectionEnabled = currentConfig.LightFalloffCorrectionEnabled;
        }

        if (!newAdjustments.RestoreToDefault)
        {
            if (newConfig.Gain != currentConfig.Gain)
            {
                newConfig.Gain = currentConfig.Gain;
            }

            newConfig.PolynomialTransform = currentConfig.PolynomialTransform;
            newConfig.PolynomialTransformNormalized = currentConfig.PolynomialTransformNormalized;
            newConfig.PolynomialTransformStage = currentConfig.PolynomialTransformStage;
        }

        return newConfig;
    }

    public bool MasterIsColorBalanced { get; set; }
    public bool MasterIsAdjusted { get; set; }
    public bool MasterIsProcessed { get; set; }

    public ImageSource MasterPreview { get; set; }
    /// <summary>
    /// Starts at -1 so the list opens with nothing selected.
    /// </summary>
    private int _selectedIndex = -1;

    /// <summary>
    /// Highlighted items in display order; only UpdateSelectedAdjustments rebuilds it, and it sets
    /// the range for apply-to-all and remove-from-all.
    /// </summary>
    public BindableCollection<ImageAdjustmentViewModel> SelectedAdjustments { get; set; } = new();

    /// <summary>
    /// Hiding the panel drops the preview of every item, and showing it rebuilds the displayed list
    /// from the current highlight. While hidden, OnTreeViewSelectionChanged and UpdateImageInFocus
    /// return at once.
    /// </summary>
    public bool Visible
    {
        get => _isVisible;
        set
        {
            Set(ref _isVisible, value);
            if (!_isVisible)
            {
                // The count serves only the debug log line, which is skipped when there are no
                // items.
                var count = 0;
                foreach (var vm in ImageAdjustmentsViewModels)
                {
                    vm.Preview = null;
                    count++;
                }

                if (count > 0)
                {
                    Logger.LogDebug($"{count} previews deleted from AdjustmentTool");
                }                    
            }
            else
            {
                UpdateSelectedAdjustments();
            }
        }
    }

    private string _progressText = "";

    public string ProgressText
    {
        get => _progressText;
        set
        {
            Set(ref _progressText, value);
        }
    }

    private int _progress;

    /// <summary>
    /// HandleDataEvent resets this to 0 when thumbnail processing leaves the running state.
    /// </summary>
    public int Progress
    {
        get => _progress;
        set
        {
            Set(ref _progress, value);
        }
    }

    private int _maxProgress = 100;
    public int MaxProgress
    {
        get => _maxProgress;
        set
        {
            Set(ref _maxProgress, value);
        }
    }
        
    private bool _creatingThumbnails;
    /// <summary>
    /// True only while the thumbnail generator reports Running, as set from kThumbnailProcessing.
    /// </summary>
    public bool CreatingThumbnails
    {
        get => _creatingThumbnails;
        set
        {
            Set(ref _creatingThumbnails, value);
        }
    }
    #endregion

    #region Event Handlers

    private List<string> AvailableLines()
    {
        var availableLines = _projectManager.FullSet.Images.Select(i => i.Value.LineNumber).Distinct().ToList();
        availableLines.Sort();
        var availableLinesAsString = new List<string> { "All lines" };
        availableLinesAsString.AddRange(availableLines.Select(i => i.ToString()));

        return availableLinesAsString;
    }

    /// <summary>
    /// The two fixed entries come first: "All" turns the tag test off, and "No Tags" keeps only
    /// untagged images in IsWithinTolerances.
    /// </summary>
    private List<string> AvailableTags()
    {
        var availableTags = new List<string> { "All", "No Tags" };

        availableTags.AddRange(_uiConfigurationEventGroup.TagList.Data);
        return availableTags;
    }

    /// <summary>
    /// The argument is ignored. The list is rebuilt inside a scoped activity and thumbnails switch
    /// back to adjusted; while the panel is hidden nothing happens, so ShowOriginal is left as it
    /// is.
    /// </summary>
    public void OnTreeViewSelectionChanged(bool notUsedHere)
    {
        if (!_isVisible)
        {
            return;
        }
        var activity = new ScopedActivity("Updating AdjustmentList...");
        UpdateSelectedAdjustments();
        activity.Dispose();

        ShowOriginal = false;
    }

    /// <summary>
    /// Maps the shared focused image id onto an index in the displayed list. An empty id clears the
    /// selection, and an id missing from the list is logged while the current index is kept.
    /// </summary>
    private void UpdateImageInFocus()
    {
        if (!Visible)
        {
            return;
        }

        // While a rebuild is pending, OnTimeout calls this method again once the flag drops, so an
        // early call can be skipped.
        if (_buildingSelectedAdjustmentCollection)
        {
            return;
        }

        var imageId = _projectEventGroup.FocusedImageId.Data;
        if (imageId == "")
        {
            SelectedIndex = -1;
            _selectedAdjustment = null;
            return;
        }

        // Matching is by UniqueID, and the first item with that id wins.
        var selectedAdjustment = SelectedAdjustments.FirstOrDefault(i => i.Image.UniqueID == imageId);
        if (selectedAdjustment == null)
        {
            Logger.LogWarning("Image in focus " + imageId + " is not in selected list, this is not right");
            return;
        }

        SelectedIndex = SelectedAdjustments.IndexOf(selectedAdjustment);
    }

    /// <summary>
    /// Rebuilds the displayed list from the highlighted ids. The flag is set first, so the
    /// SelectedIndex = -1 below and any index the list sends while the collection changes all
    /// become -1. The timer then clears the flag and restores focus from the shared focused id.
    /// When the panel is hidden or nothing is highlighted the list stays empty, but the timer still
    /// runs.
    /// </summary>
    private void UpdateSelectedAdjustments()
    {
        _buildingSelectedAdjustmentCollection = true;
        SelectedIndex = -1;
        SelectedAdjustments.Clear();

        if (Visible)
        {
            var imageList = _imageSelection.GetHighlightedImageIds();

            if (imageList.Count > 0)
            {
                var adjustmentViewModels = ImageAdjustmentsViewModels.ToList();
                if (!_imageAdjustmentsListEventGroup.ReverseList.Data)
                {
                    // Time is a string, since it is copied into MasterTime, so this sorts by its
                    // text.
                    if (_orderByItem == "Time")
                    {
                        SelectedAdjustments.AddRange(adjustmentViewModels.Where(i => imageList.Contains(i.Image.UniqueID)).OrderBy(i => i.Time));
                    }
                    else
                    {
                        SelectedAdjustments.AddRange(adjustmentViewModels.Where(i => imageList.Contains(i.Image.UniqueID)).OrderBy(i => i.Image.LineNo).ThenBy(l => l.Image.NoInLine));
                    }
                }
                else
                {
                    if (_orderByItem == "Time")
                    {
                        SelectedAdjustments.AddRange(adjustmentViewModels.Where(i => imageList.Contains(i.Image.UniqueID)).OrderByDescending(i => i.Time));
                    }
                    else
                    {
                        SelectedAdjustments.AddRange(adjustmentViewModels.Where(i => imageList.Contains(i.Image.UniqueID)).OrderByDescending(i => i.Image.LineNo).ThenByDescending(l => l.Image.NoInLine));
                    }
                }
            }
        }
        _delayedFocusTimer.Start();
    }

    /// <summary>
    /// Stops the one-shot timer, ends the rebuild window and selects the focused image in the new
    /// list.
    /// </summary>
    private void OnTimeout(object sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        _buildingSelectedAdjustmentCollection = false;
        UpdateImageInFocus();
    }

    /// <summary>
    /// Builds one item view model per image of the full set on a thread pool task, after cancelling
    /// any build still running, so a quick unload and reload keeps only the latest run. An image
    /// that throws is logged and skipped, while a cancel or any other error drops the whole batch.
    /// The scoped activity is disposed in finally on every path, and on success the items are added
    /// in one call, sorted by line and position in the line.
    /// </summary>
    private void CreateImageAdjustmentsViewModels()
    {
        var activity = new ScopedActivity("Creating image adjustments list objects...");
            
        _cancelViewModelsCreation?.Cancel();
        _cancelViewModelsCreation?.Dispose();
        _cancelViewModelsCreation = new CancellationTokenSource();

        // The options capture this run's token, so the task keeps checking its own token even
        // after a later call replaces the field.
        var options = new ParallelOptions { CancellationToken = _cancelViewModelsCreation.Token, MaxDegreeOfParallelism = Environment.ProcessorCount };
        // The token is passed to Task.Run, so a cancel before the task starts prevents it from
        // running at all. The loop checks the token for each image, and results are added only
        // when the creation was not cancelled.
        Task.Run(() =>
        {
            bool success;
            var createdVms = new List<ImageAdjustmentViewModel>();
            try
            {
                foreach (var imageData in _projectManager.FullSet.Images.Values)
                {
                    options.CancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        var vm = new ImageAdjustmentViewModel(_projectManager, imageData, _convertConfigProvider);
                        vm.OpenAdjustments += OnOpenImageAdjustments;

                        createdVms.Add(vm);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("ImageAdjustmentsViewModel exception: " + ex.Message);
                    }
                }

                success = true;
            }
            catch (OperationCanceledException)
            {
                Logger.LogDebug("ImagePresentation cancelled");
                success = false;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Creating ImageAdjustment view models failed. " + e.Message);
                success = false;
            }
            finally
            {
                activity.Dispose();
            }

            // Checked again after the loop, because a cancel that arrives after the last image
            // would otherwise still add the batch.
            if (success && !options.CancellationToken.IsCancellationRequested)
            {
                // The line-then-position order set here is the order in which
                // UpdateSelectionToolList walks the items.
                ImageAdjustmentsViewModels.AddRange(createdVms.OrderBy(i => i.Image.LineNo).ThenBy(l => l.Image.NoInLine));
            }
        }, _cancelViewModelsCreation.Token);
    }

    /// <summary>
    /// Recomputes the ids the selection tool would select from the current filter values. A filter
    /// snapshot is taken first, then each item is tested with IsWithinTolerances and must also
    /// belong to the working set; Info then shows the count in the filters window.
    /// </summary>
    public void UpdateSelectionToolList()
    {
        // Each test rejects the image on a failed criterion and falls through otherwise; values
        // other than "Yes" or "No" for the adjustment and color balance filters accept any image.
        bool IsWithinTolerances(ImageAdjustmentViewModel image)
        {
            if (_lastFilter.HasAdjustment == "Yes" && !image.IsAdjusted)
            {
                return false;
            }

            if (_lastFilter.HasAdjustment == "No" && image.IsAdjusted)
            {
                return false;
            }

            if (_lastFilter.IsColorBalanced == "Yes" && !image.IsColorBalanced)
            {
                return false;
            }

            if (_lastFilter.IsColorBalanced == "No" && image.IsColorBalanced)
            {
                return false;
            }

            // Tag rules: "All" accepts every image, "No Tags" accepts only images without tags,
            // and any other value requires that tag on the image.
            if (_lastFilter.Tag == "No Tags" && image.Image.Tags.Any())
            {
                return false;
            }

            if (!image.Image.Tags.Contains(_lastFilter.Tag) && _lastFilter.Tag != "No Tags" && _lastFilter.Tag != "All")
            {
                return false;
            }

            // Sun angle bounds are inclusive: with min 20 and max 60 enabled, an image at 20
            // passes and one at 61 fails. The enable flags are read live from the event group, not
            // from the snapshot.
            if (_imageAdjustmentsListEventGroup.UseMinSunAngle.Data && _lastFilter.MinSunAngle > image.Image.SunAngleData)
            {
                return false;
            }

            if (_imageAdjustmentsListEventGroup.UseMaxSunAngle.Data && _lastFilter.MaxSunAngle < image.Image.SunAngleData)
            {
                return false;
            }

            // VisibleCamera comes from FollowCameraSelector; when it is on, only images whose
            // corrected orientation equals the selected camera pass.
            if (_lastFilter.VisibleCamera && _projectEventGroup.SelectedCamera.Data != image.Image.GetCorrectedCameraOrientation())
            {
                return false;
            }

            // A line value of 0 means no line filter; "All lines" fails int.TryParse below and so
            // becomes 0.
            if (_lastFilter.VisibleLine != image.Image.LineNo && _lastFilter.VisibleLine != 0)
            {
                return false;
            }

            // Any parse failure in this block lands in the empty catch, and the image then passes
            // as if the time test were off.
            if (_imageAdjustmentsListEventGroup.UseTime.Data)
            {
                try
                {
                    var culture = new CultureInfo("en-GB");
                    var time = image.Image.LoggedImage.Time;
                    // With UseDays off, date and time are compared together. The format has no
                    // year, so ParseExact uses the current year for all three values and only day,
                    // month, hour and minute matter. Example: with min 12/07 09:00 and max 12/07
                    // 10:00, an image at 12/07 09:15 passes and one at 13/07 09:15 fails.
                    if (!_imageAdjustmentsListEventGroup.UseDays.Data)
                    {
                        var imageTime = DateTime.ParseExact(time.ShortDateAndTime() ?? "", "dd/MM HH:mm", culture);
                        var maxTime = DateTime.ParseExact(_lastFilter.MaxTime ?? "", "dd/MM HH:mm", culture);
                        var minTime = DateTime.ParseExact(_lastFilter.MinTime ?? "", "dd/MM HH:mm", culture);
                        if (imageTime > maxTime || imageTime < minTime)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // With UseDays on, only the time of day counts: the image uses its GPS
                        // hour and minute, and each bound loses its date through a round trip to
                        // HH:mm. Example: bounds 12/07 09:00 to 12/07 10:00 accept an image taken
                        // at 09:30 on any day.
                        var imageTime = DateTime.ParseExact($"{time.GPSHours:D2}:{time.GPSMinutes:D2}", "HH:mm", culture);
                        var maxTime = DateTime.ParseExact(DateTime.ParseExact(_lastFilter.MaxTime ?? "", "dd/MM HH:mm", culture).ToString("HH:mm", culture), "HH:mm", culture);
                        var minTime = DateTime.ParseExact(DateTime.ParseExact(_lastFilter.MinTime ?? "", "dd/MM HH:mm", culture).ToString("HH:mm", culture), "HH:mm", culture);
                        if (imageTime.TimeOfDay > maxTime.TimeOfDay || imageTime.TimeOfDay < minTime.TimeOfDay)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return true;
        }

        // Cleared first so that a filter run never keeps ids from the previous run.
        _selectionToolImageList.Clear();
        // TryParse leaves 0 for text that is not a number, such as "All lines".
        int.TryParse(_imageAdjustmentsListEventGroup.LinePassFilter.Data, out var visibleLine);
        var filter = new Filter(visibleLine,
            _imageAdjustmentsListEventGroup.FollowCameraSelector.Data,
            _imageAdjustmentsListEventGroup.TagFilter.Data,
            _imageAdjustmentsListEventGroup.HasAdjustmentFilter.Data,
            _imageAdjustmentsListEventGroup.IsColorBalancedFilter.Data,
            _imageAdjustmentsListEventGroup.MinSunAngleFilter.Data,
            _imageAdjustmentsListEventGroup.MaxSunAngleFilter.Data,
            _orderByItem,
            _imageAdjustmentsListEventGroup.ReverseList.Data,
            _imageAdjustmentsListEventGroup.MinTimeFilter.Data,
            _imageAdjustmentsListEventGroup.MaxTimeFilter.Data);

        // Either way _lastFilter ends up holding the current criteria; the assignment is skipped
        // only when an equal snapshot is already held.
        if (!filter.Equals(_lastFilter))
        {
            _lastFilter = filter;
        }

        foreach (var vm in ImageAdjustmentsViewModels)
        {
            // An item must pass the criteria and its image must be in the working set, so the tool
            // never selects images outside that set.
            if (IsWithinTolerances(vm) && _projectManager.WorkingSet.Images.Values.Contains(vm.Image))
            {
                _selectionToolImageList.Add(vm.Image.UniqueID);
            }
        }

        Info();
    }

    /// <summary>
    /// Stores the serialized config of the focused image as the copy source and decides which parts
    /// later pastes overwrite; the focused image must be color adjusted. The reference config for
    /// the level and falloff comparisons is that of the proof read preview, else that of the
    /// preview analysis preview, else the image default.
    /// </summary>
    public void CopyAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Copy Adjustments", "Please select an image", null, true);
            return;
        }

        if (!_selectedAdjustment.Image.IsColorAdjusted)
        {
            PopupMessage.Show(18, "Copy Adjustments", "Please select an image with adjustments", null, true);
            return;
        }

        Adjustments.CopiedAdjustments = _selectedAdjustment.Image.GetSerializedConvertConfig();
        var hasProofReadPreview = _selectedAdjustment.Image.HasSetId(_projectManager.ProofReadPreviewSetId);
        var hasPreviewAnalysisPreview = _selectedAdjustment.Image.HasSetId(_projectManager.PreviewAnalysisPreviewSetId);

        var copiedConfig = ConvertConfig.Deserialize(Adjustments.CopiedAdjustments);
        var referenceConfig = _selectedAdjustment.Image.DefaultConfig;
        // Compared against the default config, before referenceConfig may be replaced below; it is
        // true only when the gains match and the image has one of the two preview sets.
        Adjustments.RestoreToDefault = copiedConfig.Gain == referenceConfig.Gain && (hasPreviewAnalysisPreview || hasProofReadPreview);

        var currentConfig = _selectedAdjustment.Image.GetConvertConfig();
        if (hasProofReadPreview)
        {
            referenceConfig = _previewsManager.GetConvertConfig(_selectedAdjustment.Image.UniqueID, _projectManager.ProofReadPreviewSetId);
        }
        else if (hasPreviewAnalysisPreview)
        {
            referenceConfig = _previewsManager.GetConvertConfig(_selectedAdjustment.Image.UniqueID, _projectManager.PreviewAnalysisPreviewSetId);
        }

        // Falls back to the image default when the previews manager returns no config for the
        // chosen set.
        if (referenceConfig == null)
        {
            Logger.LogDebug("Copy adjustments: Using default adjustments");
            referenceConfig = _selectedAdjustment.Image.DefaultConfig;
        }

        // A difference in any of the nine channel levels turns level overwriting on. Example: if
        // only the red white level differs from the reference, OverwriteLevels is true and a paste
        // replaces all levels on the target.
        Adjustments.OverwriteLevels =
            currentConfig.BlackLevel.Red != referenceConfig.BlackLevel.Red ||
            currentConfig.WhiteLevel.Red != referenceConfig.WhiteLevel.Red ||
            currentConfig.MidtoneLevel.Red != referenceConfig.MidtoneLevel.Red ||
            currentConfig.BlackLevel.Green != referenceConfig.BlackLevel.Green ||
            currentConfig.WhiteLevel.Green != referenceConfig.WhiteLevel.Green ||
            currentConfig.MidtoneLevel.Green != referenceConfig.MidtoneLevel.Green ||
            currentConfig.BlackLevel.Blue != referenceConfig.BlackLevel.Blue ||
            currentConfig.WhiteLevel.Blue != referenceConfig.WhiteLevel.Blue ||
            currentConfig.MidtoneLevel.Blue != referenceConfig.MidtoneLevel.Blue;

        Adjustments.OverwriteLightFalloff = currentConfig.LightFalloffCorrectionEnabled != referenceConfig.LightFalloffCorrectionEnabled;

        // The master fields take a snapshot of the copied item, so the panel keeps showing it
        // after focus moves on.
        MasterPreview = _selectedAdjustment.Preview;
        MasterInfo = _selectedAdjustment.Name;
        MasterTags = _selectedAdjustment.Tags;
        MasterTime = _selectedAdjustment.Time;
        MasterSunAngle = _selectedAdjustment.SunAngle;
        // ShowAdjustments removes this appended last line again.
        MasterToolTip = _selectedAdjustment.ToolTip + "\nClick to highlight image";
        MasterIsAdjusted = _selectedAdjustment.IsAdjusted;
        MasterIsColorBalanced = _selectedAdjustment.IsColorBalanced;
        MasterIsProcessed = _selectedAdjustment.IsProcessed;

        NotifyOfPropertyChange(() => MasterPreview);
        NotifyOfPropertyChange(() => MasterInfo);
        NotifyOfPropertyChange(() => MasterTags);
        NotifyOfPropertyChange(() => MasterTime);
        NotifyOfPropertyChange(() => MasterSunAngle);
        NotifyOfPropertyChange(() => MasterToolTip);
        NotifyOfPropertyChange(() => MasterIsAdjusted);
        NotifyOfPropertyChange(() => MasterIsColorBalanced);
        NotifyOfPropertyChange(() => MasterIsProcessed);

        IsAdjustmentsAvailable = true;
        NotifyOfPropertyChange(() => IsAdjustmentsAvailable);
    }

    /// <summary>
    /// Pastes onto the focused image: the merged config from PasteChangedAdjustments is sent as a
    /// preview request for the adjustments set rather than written to the image here.
    /// </summary>
    public void ApplyAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Apply Adjustments", "Please select an image", null, true);
            return;
        }

        if (Adjustments.CopiedAdjustments == "")
        {
            PopupMessage.Show(18, "Apply Adjustments", "Please copy a set of adjustments before applying", null, true);
            return;
        }

        var currentConfig = _selectedAdjustment.Image.GetConvertConfig();
        var newConfig = PasteChangedAdjustments(currentConfig, Adjustments);
        _previewsManager.RequestNewPreview(_selectedAdjustment.Image, newConfig, _projectManager.AdjustmentsPreviewSetId);
    }

    /// <summary>
    /// Unlike ApplyAdjustments, sends the copied config without merging, and only when it differs
    /// from the image's serialized config.
    /// </summary>
    public void ApplyAllAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Apply All Adjustments", "Please select an image", null, true);
            return;
        }

        if (Adjustments.CopiedAdjustments == "")
        {
            PopupMessage.Show(18, "Apply All Adjustments", "Please copy a set of adjustments before applying", null, true);
            return;
        }

        if (_selectedAdjustment.Image.GetSerializedConvertConfig() != Adjustments.CopiedAdjustments)
        {
            var newConfig = ConvertConfig.Deserialize(Adjustments.CopiedAdjustments);
            _previewsManager.RequestNewPreview(_selectedAdjustment.Image, newConfig, _projectManager.AdjustmentsPreviewSetId);
        }
    }

    /// <summary>
    /// Pastes the merged config onto every item in the displayed list and skips items whose
    /// serialized config already equals the copied text; no focused image is needed.
    /// </summary>
    private void ApplyAdjustmentsToAll()
    {
        if (Adjustments.CopiedAdjustments == "")
        {
            PopupMessage.Show(18, "Apply Adjustments", "Please copy a set of adjustments before applying", null, true);
            return;
        }

        foreach (var adjustment in SelectedAdjustments)
        {
            if (adjustment.Image.GetSerializedConvertConfig() != Adjustments.CopiedAdjustments)
            {
                var currentConfig = adjustment.Image.GetConvertConfig();
                var newConfig = PasteChangedAdjustments(currentConfig, Adjustments);
                _previewsManager.RequestNewPreview(adjustment.Image, newConfig, _projectManager.AdjustmentsPreviewSetId);
            }
        }
    }

    /// <summary>
    /// Sets both corrected gains of the focused image to zero and asks the previews manager to
    /// remove its adjustments preview.
    /// </summary>
    public void OnRemoveAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Remove Adjustments", "Please select an image", null, true);
            return;
        }

        var image = _selectedAdjustment.Image;
        image.CorrectedGainLeft = 0f;
        image.CorrectedGainRight = 0f;
        _previewsManager.RemoveImagePreview(image, _projectManager.AdjustmentsPreviewSetId);
    }

    /// <summary>
    /// Applies the same reset as OnRemoveAdjustments to every item in the displayed list.
    /// </summary>
    private void RemoveAdjustmentsFromAll()
    {
        foreach (var adjustment in SelectedAdjustments)
        {
            adjustment.Image.CorrectedGainLeft = 0f;
            adjustment.Image.CorrectedGainRight = 0f;
            _previewsManager.RemoveImagePreview(adjustment.Image, _projectManager.AdjustmentsPreviewSetId);
        }
    }

    /// <summary>
    /// Always uses the left raw file; the rotation starts from Rotate0 and adds the image yaw plus
    /// the current map rotation.
    /// </summary>
    public void OnOpenImageViewer()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Open Image Viewer", "Please select an image", null, true);
            return;
        }

        var image = _selectedAdjustment.Image;
        var path = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
        var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapRotationEvent.Data);
        OnOpenImageWindow?.Invoke(image, path, rotation);
    }

    /// <summary>
    /// Only compound images have a right raw file, so for other images nothing happens and no
    /// message is shown.
    /// </summary>
    public void OnOpenRightImageViewer()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Open Image Viewer", "Please select an image", null, true);
            return;
        }

        var image = _selectedAdjustment.Image;
        if (_projectManager.PathAnalyzer.IsCompoundImage(image.UniqueID))
        {
            var path = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);
            var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapRotationEvent.Data);
            OnOpenImageWindow?.Invoke(image, path, rotation);
        }
    }

    /// <summary>
    /// Unlike the viewer command, checks that the file exists on disk and moves the shared focus to
    /// the image before raising OnGoToAdjustments.
    /// </summary>
    public void OnOpenImageAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Open Image Adjustments", "Please select an image", null, true);
            return;
        }

        var image = _selectedAdjustment.Image;
        var path = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
        if (!File.Exists(path))
        {
            PopupMessage.Show(18, "Open Image Adjustments", "File does not exist " + path, null, true);
            return;
        }

        _imageSelection.SetFocusedImage(image.UniqueID);
        var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapRotationEvent.Data);
        OnGoToAdjustments?.Invoke(image, path, rotation);
    }

    /// <summary>
    /// Like OnOpenRightImageViewer, returns without a message for images that are not compound, and
    /// leaves the shared focus unchanged.
    /// </summary>
    public void OnOpenRightImageAdjustments()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Open Image Adjustments", "Please select an image", null, true);
            return;
        }

        var image = _selectedAdjustment.Image;
        if (_projectManager.PathAnalyzer.IsCompoundImage(image.UniqueID))
        {
            var path = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);
            if (!File.Exists(path))
            {
                PopupMessage.Show(18, "Open Image Adjustments", "File does not exist " + path, null, true);
                return;
            }

            var rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapRotationEvent.Data);
            OnGoToAdjustments?.Invoke(image, path, rotation);
        }
    }

    /// <summary>
    /// Shows the master tool tip without its final line; for example, "A\nB\nClick to highlight
    /// image" gives "A\nB". When nothing was copied, the message lists nothing.
    /// </summary>
    private void ShowAdjustments()
    {
        var adjustmentsText = "";
        if (Adjustments.CopiedAdjustments != "" && MasterToolTip.Contains('\n'))
        {
            adjustmentsText = MasterToolTip.Remove(MasterToolTip.LastIndexOf('\n'));
        }

        PopupMessage.Show(18, "Show Adjustments", "The current copied adjustments are:\n" + adjustmentsText, null, true);
    }

    public void OnOpenFilters()
    {
        OnOpenFiltersWindow?.Invoke(_filtersWindow);
    }

    /// <summary>
    /// TryCloseAsync is not awaited, so this method returns before the window has finished closing.
    /// </summary>
    public void CloseFilters()
    {
        if (_filtersWindow.IsActive)
        {
            _filtersWindow.TryCloseAsync();
        }
    }

    /// <summary>
    /// Counts capture points over every line of every mission in the working set, and reports how
    /// many of them the tool list would select.
    /// </summary>
    public void Info()
    {
        var capturePoints = _projectManager.WorkingSet.Missions.SelectMany(m => m.Lines.Values).ToList().SelectMany(l => l.CapturePoints.Values).ToList();
        var info = $"Selection tool will select {_selectionToolImageList.Count} of {capturePoints.Count} capture points";
        _filtersWindow.Info = info;
    }

    /// <summary>
    /// Replaces StringSetBy and MasterInfo only when they already hold text, so empty fields stay
    /// empty; both take their new value from the focused item.
    /// </summary>
    public void UpdateName()
    {
        if (_selectedAdjustment == null)
        {
            return;
        }

        if (_timeFilterDataObject.StringSetBy != "")
        {
            _timeFilterDataObject.StringSetBy = _selectedAdjustment.Image.GeographicNiceName;
        }

        if (MasterInfo != "")
        {
            MasterInfo = _selectedAdjustment.Name;
            NotifyOfPropertyChange(() => MasterInfo);
        }
    }

    /// <summary>
    /// Forwards to each item; kPathAnalysis triggers it so that items re-check their enabled state
    /// when path analysis changes.
    /// </summary>
    public void UpdateIsEnabled()
    {
        foreach (var vm in ImageAdjustmentsViewModels)
        {
            vm.UpdateIsEnabled();
        }
    }

    /// <summary>
    /// Selects the ids from the last UpdateSelectionToolList run and clears the shared focus.
    /// </summary>
    private void ApplySelectionFilter()
    {
        Logger.LogDebug("Select images from Adjustment Tool");
        _imageSelection.SelectImages(_selectionToolImageList);
        _imageSelection.SetFocusedImage("");
    }

    /// <summary>
    /// Selects every item whose camera orientation equals the selected camera and whose serialized
    /// config equals that of the focused image, the focused image included; Info is refreshed
    /// afterwards with the tool list count.
    /// </summary>
    public void FindIdentical()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Find Identical Adjustments", "Please select an image with adjustments", null, true);
            return;
        }

        if (!_selectedAdjustment.Image.IsColorAdjusted)
        {
            PopupMessage.Show(18, "Find Identical Adjustments", "Please select an image with adjustments", null, true);
            return;
        }

        var serializedConfig = _selectedAdjustment.Image.GetSerializedConvertConfig();
        var identicalImages = new List<string>();
        var selectedCamera = _projectEventGroup.SelectedCamera.Data;
        foreach (var vm in ImageAdjustmentsViewModels)
        {
            if (vm.Image != null && vm.Image.GetCorrectedCameraOrientation() == selectedCamera && vm.Image.GetSerializedConvertConfig() == serializedConfig)
            {
                identicalImages.Add(vm.Image.UniqueID);
            }
        }

        _imageSelection.SelectImages(identicalImages);
        Info();
    }

    /// <summary>
    /// Returns each listed filter event to its default, then recomputes and applies the tool list
    /// at once, so clearing the filters also changes the image selection.
    /// </summary>
    private void ClearFilters()
    {
        _imageAdjustmentsListEventGroup.FollowCameraSelector.SetToDefault();
        _imageAdjustmentsListEventGroup.LinePassFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.MinSunAngleFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.MaxSunAngleFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.MinTimeFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.MaxTimeFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.TagFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.HasAdjustmentFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.IsColorBalancedFilter.SetToDefault();
        _imageAdjustmentsListEventGroup.UseTime.SetToDefault();
        _imageAdjustmentsListEventGroup.UseMinSunAngle.SetToDefault();
        _imageAdjustmentsListEventGroup.UseMaxSunAngle.SetToDefault();
        UpdateSelectionToolList();
        ApplySelectionFilter();
    }

    /// <summary>
    /// Centres the time window on the focused image while keeping its width. Example: min 10/06
    /// 10:00 and max 10/06 11:00 give 60 minutes, so half is 30, and an image at 10/06 14:20 gives
    /// 10/06 13:50 to 10/06 14:50. A parse error is logged and leaves the filters unchanged.
    /// </summary>
    public void OnSetTime()
    {
        try
        {
            if (_selectedAdjustment == null)
            {
                return;
            }

            var culture = new CultureInfo("en-GB");
            var minTime = DateTime.ParseExact(_imageAdjustmentsListEventGroup.MinTimeFilter.Data ?? "", "dd/MM HH:mm", culture);
            var maxTime = DateTime.ParseExact(_imageAdjustmentsListEventGroup.MaxTimeFilter.Data ?? "", "dd/MM HH:mm", culture);
            var range = maxTime.Subtract(minTime);
            var halfRange = range.TotalMinutes / 2;
            // For a window that crosses midnight, min 10/06 23:30 and max 10/06 00:30 give -1380
            // minutes; adding 1440 gives 60, so half is 30.
            if (minTime > maxTime)
            {
                halfRange = (range.TotalMinutes + 1440) / 2;
            }

            var time = _selectedAdjustment.Image.LoggedImage.Time;
            var imageTime = DateTime.ParseExact(time.ShortDateAndTime() ?? "", "dd/MM HH:mm", culture);
            _imageAdjustmentsListEventGroup.MinTimeFilter.Data = imageTime.Subtract(TimeSpan.FromMinutes(halfRange)).ToString("dd/MM HH:mm", culture);
            _imageAdjustmentsListEventGroup.MaxTimeFilter.Data = imageTime.Add(TimeSpan.FromMinutes(halfRange)).ToString("dd/MM HH:mm", culture);
            // Records which image set the window, then raises the filters window so the new bounds
            // can be seen.
            _timeFilterDataObject.StringSetBy = _selectedAdjustment.Image.GeographicNiceName;
            OnOpenFilters();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("OnSetTime " + ex.Message);
        }
    }

    /// <summary>
    /// Selects the images the map reports around the focused image's footprint centre, limited to
    /// the selected camera orientation; the busy cursor is disposed at the end.
    /// </summary>
    public void OnShowSurroundingImages()
    {
        if (_selectedAdjustment == null)
        {
            PopupMessage.Show(18, "Show images", "Please select an image", null, true);
            return;
        }

        var busyCursor = new UiBusyCursor();
        var image = _selectedAdjustment.Image;
        var surroundingImages = _uiMapViewModel.GetImagesAroundImage(image?.FootprintCenter);
        var selectedCamera = _projectEventGroup.SelectedCamera.Data;
        var imageIds = new List<string>();
        foreach (var surroundingImage in surroundingImages)
        {
            if (surroundingImage.GetCorrectedCameraOrientation() == selectedCamera)
            {
                imageIds.Add(surroundingImage.UniqueID);
            }
        }

        _imageSelection.SelectImages(imageIds);
        busyCursor.Dispose();
    }

    /// <summary>
    /// Scrolls only when the selection lies outside the visible range. It compares the index
    /// directly with the viewer's offset and viewport height, so both are taken as item counts:
    /// with offset 10 and height 8, index 15 is left alone and index 25 scrolls.
    /// </summary>
    public void OnChangedEvent(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            var scrollViewer = GetChildOfType<ScrollViewer>(listBox);
            if (SelectedIndex > scrollViewer.ContentVerticalOffset + scrollViewer.ViewportHeight || SelectedIndex < scrollViewer.ContentVerticalOffset)
            {
                scrollViewer.UpdateLayout();
                scrollViewer.ScrollToVerticalOffset(SelectedIndex);
            }
        }
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first descendant of type T, testing
    /// each child before searching that child's own subtree; it returns null for a null root or
    /// when nothing matches, and never tests the root itself.
    /// </summary>
    public static T? GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj == null)
        {
            return null;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);
            var result = (child as T) ?? GetChildOfType<T>(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Routed handler that ignores arguments that are not key events and events another handler
    /// already marked as handled, then forwards to the typed overload.
    /// </summary>
    public void OnKeyDown(object sender, RoutedEventArgs e)
    {
        var keyArgs = e as KeyEventArgs;
        if (keyArgs == null)
        {
            return;
        }

        Logger.LogDebug("UiFilterAdjustmentsViewModel: OnKeyDown with RoutedEventArgs key = " + keyArgs.Key);
        if (keyArgs.Handled)
        {
            return;
        }

        OnKeyDown(keyArgs);
    }

    /// <summary>
    /// Only Ctrl without Shift or Alt counts: Ctrl+C copies, Ctrl+V pastes onto the focused image,
    /// and Ctrl+O opens its adjustments. Auto-repeat is ignored, so holding Ctrl+V sends a single
    /// paste, and Handled is set only for these three keys.
    /// </summary>
    public void OnKeyDown(KeyEventArgs args)
    {
        Logger.LogDebug("UiFilterAdjustmentsViewModel: OnKeyDown with KeyEventArgs key = " + args.Key);
        if (args.IsRepeat)
        {
            return;
        }

        var ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        var shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        var alt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

        switch (args.Key)
        {
            case Key.C:
                if (ctrl && !alt && !shift)
                {
                    CopyAdjustments();
                    args.Handled = true;
                }
                break;
            case Key.V:
                if (ctrl && !alt && !shift)
                {
                    ApplyAdjustments();
                    args.Handled = true;
                }
                break;
            case Key.O:
                if (ctrl && !alt && !shift)
                {
                    OnOpenImageAdjustments();
                    args.Handled = true;
                }
                break;
        }
    }

    /// <summary>
    /// A double click opens the adjustments of the focused image, and every press captures the
    /// mouse to the sender until OnMouseUp releases it.
    /// </summary>
    public void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var element = sender as UIElement;
        if (e.ClickCount == 2)
        {
            OnOpenImageAdjustments();
        }

        element?.CaptureMouse();
    }

    public void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        (sender as UIElement)?.ReleaseMouseCapture();
    }

    /// <summary>
    /// Selects the master in the displayed list by matching item Name against MasterInfo; nothing
    /// happens while nothing has been copied.
    /// </summary>
    public void OnMasterClicked()
    {
        if (MasterInfo != "")
        {
            var master = SelectedAdjustments.FirstOrDefault(i => i.Name == MasterInfo);
            if (master == null)
            {
                // When the master is not listed, filters are cleared and the whole selection
                // re-applied, and the master is focused so the rebuilt list selects it.
                ClearFilters();
                var listed = ImageAdjustmentsViewModels.FirstOrDefault(i => i.Name == MasterInfo);
                if (listed != null)
                {
                    _imageSelection.SetFocusedImage(listed.Image.UniqueID);
                }
                Logger.LogWarning("Master image is not in selected list");
                return;
            }

            SelectedIndex = SelectedAdjustments.IndexOf(master);
        }
    }

    #endregion

    /// -------------------------------------------------------------------------------------------
    /// <summary>
    /// Data events from ProjectEventGroup, ImageAdjustmentsListEventGroup, UiConfigurationEventGroup and MapEventGroup
    /// </summary>
    /// -------------------------------------------------------------------------------------------
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Casts the client id back to EventId; an id without a case is ignored.
        switch ((EventId)clientId)
        {
            // A load builds the items and attaches the list events; an unload cancels a running
            // build, empties the items and master fields, and detaches those events. In both cases
            // the line choices are recomputed.
            case EventId.kOnProjectLoaded:
                if (_projectEventGroup.IsProjectLoaded.Data)
                {
                    CreateImageAdjustmentsViewModels();
                    Subscribe();
                }
                else
                {
                    _cancelViewModelsCreation?.Cancel();
                    _cancelViewModelsCreation?.Dispose();
                    _cancelViewModelsCreation = null;
                        
                    ImageAdjustmentsViewModels.Clear();
                    MasterInfo = "";
                    MasterTags = "";
                    MasterTime = "";
                    MasterSunAngle = "";
                    MasterToolTip = "";
                    MasterIsAdjusted = false;
                    MasterIsColorBalanced = false;
                    MasterIsProcessed = false;
                    MasterPreview = null;
                    Unsubscribe();
                }

                _linePassFilterDataObject.ValueAsStringList = AvailableLines();
                break;
            case EventId.kImageInFocusEvent:
                UpdateImageInFocus();
                break;
            case EventId.kUpdateList:
                UpdateSelectionToolList();
                break;
            case EventId.kUpdateSelection:
                UpdateSelectedAdjustments();
                break;
            case EventId.kCopyEvent:
                CopyAdjustments();
                break;
            case EventId.kApplyEvent:
                ApplyAdjustments();
                break;
            case EventId.kApplyToAllEvent:
                ApplyAdjustmentsToAll();
                break;
            case EventId.kRemoveFromAllEvent:
                RemoveAdjustmentsFromAll();
                break;
            case EventId.kShowEvent:
                ShowAdjustments();
                break;
            case EventId.kOpenImageViewer:
                OnOpenImageViewer();
                break;
            case EventId.kOpenImageAdjustments:
                OnOpenImageAdjustments();
                break;
            case EventId.kClearFilters:
                ClearFilters();
                break;
            case EventId.kCameraChanged:
                UpdateSelectionToolList();
                break;
            case EventId.kApplySelectionFilter:
                ApplySelectionFilter();
                break;
            case EventId.kTagListChanged:
                _tagFilterDataObject.ValueAsStringList = AvailableTags();
                break;
            case EventId.kThumbnailProcessing:
                // Progress goes back to 0 once the generator leaves Running.
                CreatingThumbnails = _projectEventGroup.ThumbnailProcessingState.Data == ThumbnailBatchEngine.ThumbnailGeneratorState.Running;
                if (!CreatingThumbnails)
                {
                    Progress = 0;
                }
                break;
            // When the adjustment template changes, the tool tips of the displayed items are
            // refreshed, but only while the panel is visible.
            case EventId.kAdjustmentsDefault:
                if (_isVisible)
                {
                    foreach (var selectedAdjustment in SelectedAdjustments)
                    {
                        selectedAdjustment.UpdateTooltip();
                    }
                }
                break;
            case EventId.kPathAnalysis:
                UpdateIsEnabled();
                break;
            case EventId.kToggleThumbnails:
                NotifyOfPropertyChange(() => ShowOriginal);
                NotifyOfPropertyChange(() => ButtonText);
                break;
            case EventId.kAdjustmentsUpdated:
                // Only the items in the displayed list refresh their adjusted flag here.
                foreach (var selectedAdjustment in SelectedAdjustments)
                {
                    selectedAdjustment.UpdateIsAdjusted();
                }
                break;
        }
    }


    /// <summary>
    /// Immutable snapshot of the filter and sort values for one UpdateSelectionToolList run;
    /// OrderBy and ReverseOrder are stored and compared, but IsWithinTolerances does not read them.
    /// </summary>
    internal class Filter : IEquatable<Filter>
    {
        public Filter(int? visibleLine, bool visibleCamera, string tag, string hasAdjustment, string isColorBalanced, double minSunAngle, double maxSunAngle, string orderBy, bool reverse, string minTime, string maxTime)
        {
            VisibleLine = visibleLine;
            VisibleCamera = visibleCamera;
            Tag = tag;
            HasAdjustment = hasAdjustment;
            IsColorBalanced = isColorBalanced;
            MinSunAngle = minSunAngle;
            MaxSunAngle = maxSunAngle;
            OrderBy = orderBy;
            ReverseOrder = reverse;
            MinTime = minTime;
            MaxTime = maxTime;
        }

        internal int? VisibleLine { get; }

        internal bool VisibleCamera { get; }

        internal string Tag { get; }

        internal string HasAdjustment { get; }

        internal string IsColorBalanced { get; }

        internal double MinSunAngle { get; }

        internal double MaxSunAngle { get; }

        internal string OrderBy { get; }

        internal bool ReverseOrder { get; }

        internal string MinTime { get; }

        internal string MaxTime { get; }

        /// <summary>
        /// Value equality over all eleven fields, with the sun angles compared by double.Equals; a
        /// null argument gives false.
        /// </summary>
        public bool Equals([AllowNull] Filter other)
        {
            if (other == null)
            {
                return false;
            }

            return VisibleLine == other.VisibleLine && 
                   VisibleCamera == other.VisibleCamera && 
                   Tag == other.Tag &&
                   HasAdjustment == other.HasAdjustment &&
                   IsColorBalanced == other.IsColorBalanced &&
                   MinSunAngle.Equals(other.MinSunAngle) &&
                   MaxSunAngle.Equals(other.MaxSunAngle) &&
                   OrderBy == other.OrderBy &&
                   ReverseOrder == other.ReverseOrder &&
                   MinTime == other.MinTime &&
                   MaxTime == other.MaxTime;
        }
    }

        
}
