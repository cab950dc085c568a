/*
 * Backs a toolbar's bindable state: which workflow step is active, whether the toolbar is visible,
 * and four multi-state toggle buttons (overlap type, camera scope, hide/show overlaps, image
 * footprints). Button clicks become menu-delegate calls, event-group writes or signals, or calls
 * into the color-balancing view model and ProjectManager. Incoming changes reach HandleDataEvent
 * through a DataEventDispatcher, tagged with the EventId given at subscription. Each case rereads
 * the current value from its event group and raises the matching notifications. Each toggle keeps
 * a private enum whose setter notifies every dependent title, tooltip, icon and brush property, so
 * the visible button follows the state.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiImageTree;
using iXProcess.UiInfo.UiGlobalColorBalancing;
using DalveRix.DataEvents;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.UiMainWindow;

/// <summary>
/// Reads its state from three event groups and sends commands through the menu delegate, the event
/// groups, the color-balancing view model and ProjectManager. PropertyChangedBase supplies Set and
/// NotifyOfPropertyChange for bindings. IDataEventHandler lets subscribed events arrive in
/// HandleDataEvent.
/// </summary>
class WorkflowToolbarViewModel : PropertyChangedBase, IDataEventHandler
{
    /// <summary>
    /// Client ids passed at subscription and switched on in HandleDataEvent, so they only need to
    /// be distinct within this handler. kShowOverlaps is registered for two different events, so
    /// both end up in the same case.
    /// </summary>
    private enum EventId
    {
        kOverlapTypeFilter = 0,
        kOverlapAllCamerasFilter = 1,
        kWorkflowToolbarVisibility = 2,
        kWorkflowStep = 3,
        kShowButtonsTitle = 4,
        kIsPathAvailable = 5,
        kIsAdjustmentsAvailable = 6,
        kIsColorBalancingInProgress = 7,
        kIsProjectLoaded = 8,
        kShowOverlaps = 9,
        kHideOverlaps = 10
    }

    /// <summary>
    /// One flag per workflow step. OnWorkflowStepChanged chooses which one to raise, and each step
    /// property's setter clears the others when set true, so at most one is true at a time.
    /// </summary>
    bool _isRequirementsWorkflowStep;
    bool _isAreaWorkflowStep;
    bool _isDuplicatesWorkflowStep;
    bool _isOverlapsWorkflowStep;
    bool _isAttitudeWorkflowStep;
    bool _isCheckImagesWorkflowStep;
    bool _isColorBalancingWorkflowStep;
    bool _isAdjustmentWorkFlowStep;
    bool _isProcessImagesWorkFlowStep;
    bool _isExportWorkflowStep;
    /// <summary>
    /// Backing field of ToolbarVisibility. In this class it is written only by
    /// SetToolbarVisibilityByWorkflowStep.
    /// </summary>
    bool _toolbarVisibility;

    /// <summary>
    /// Three-way overlap filter state. OnOverlapToggle cycles Overlap, Sidelap, Both and back.
    /// UpdateOverlapToggle maps the OverlapTypeFilter strings "Overlap", "Side-lap" and "Both" onto
    /// these members.
    /// </summary>
    public enum OverlapToggle
    {
        Overlap,
        Sidelap,
        Both
    };

    /// <summary>
    /// Holds the action the button offers next, not what is currently shown. Hide is set after
    /// overlaps are shown and Show after they are hidden, both in HandleDataEvent and in
    /// OnHideShowAllOverlapsToggle.
    /// </summary>
    public enum HideShowToggle
    {
        Hide,
        Show
    }

    /// <summary>
    /// Mirrors the boolean OverlapAllCamerasFilter: AllCameras stands for true, SelectedCamera for
    /// false.
    /// </summary>
    public enum CameraToggle
    {
        SelectedCamera,
        AllCameras
    }

    /// <summary>
    /// Footprint filter state, written to ColorBalancingEventGroup.SwitchPolygons as the strings
    /// "Both", "Included" and "Excluded". No subscribed event feeds it back, so after construction
    /// only the two footprint toggle methods change it.
    /// </summary>
    public enum ImageFootprintsToggle
    {
        Both,
        Included,
        Excluded
    }

    /// <summary>
    /// Backing fields of the four toggles. _hideShowToggleState is not assigned in the constructor,
    /// so it starts at its default Hide until an overlap event or a click changes it.
    /// </summary>
    private OverlapToggle _overlapToggleState;
    private HideShowToggle _hideShowToggleState;
    private CameraToggle _selectedCameraToggleState;
    private ImageFootprintsToggle _imageFootprintsToggleState;

    /// <summary>
    /// Shared event groups. Reads use their Data values; writes set Data or call Signal so that
    /// other subscribers react.
    /// </summary>
    private readonly ProjectEventGroup _projectEventGroup;
    private readonly OverlapEventGroup _overlapEventGroup;
    private readonly ProjectManager _projectManager;
    /// <summary>
    /// The include/exclude handlers invoke this with a menu id and a null argument. Because of the
    /// ?. call, a null delegate turns those handlers into no-ops.
    /// </summary>
    private readonly Action<MainMenuViewModel.MenuId, string> _menuDelegate;
    /// <summary>
    /// Starts true and changes only through the IsROIEnabled setter.
    /// </summary>
    private bool _isROIEnabled = true;
    private readonly Func<FlightItem> _getSelectedFlightItem;
    private readonly UiGlobalColorBalancingViewModel _globalColorBalancingViewModel;
    private readonly iXProcess.EventGroups.ColorBalancingEventGroup _colorBalancingEventGroup;
    private readonly ImageSelection _imageSelection;
    /// <summary>
    /// Turns highlighted image ids into flight items. The overlap show and approve handlers use it
    /// and then filter the result by item type.
    /// </summary>
    private readonly Func<List<string>, List<FlightItem>> _getSelectedFlightItems;
    /// <summary>
    /// Created once in the constructor and used as the subscriber for every event-group
    /// subscription, so it lives as long as this object.
    /// </summary>
    private readonly DataEventDispatcher _dataEventDispatcher;
    private readonly iXProcess.EventGroups.ImageAdjustmentsListEventGroup _imageAdjustmentsListEventGroup;

    /// <summary>
    /// Icons and brushes are loaded once in the constructor from application resources and chosen
    /// by the toggle getters. The as casts leave a field null when a resource exists but has
    /// another type.
    /// </summary>
    private readonly ImageSource _overlapToggleIcon;
    private readonly ImageSource _sidelapToggleIcon;
    private readonly ImageSource _bothToggleIcon;
    private readonly DrawingImage _includedImageFootprintsToggleIcon;
    private readonly DrawingImage _excludedImageFootprintsToggleIcon;

    private readonly ImageSource _allCamerasToggleIcon;
    private readonly DrawingImage _bothImageFootprintsToggleIcon;
    private readonly ImageSource _selectedCameraToggleIcon;

    /// <summary>
    /// The on brush marks the segment of a multi-state toggle that matches the current state; every
    /// other segment gets the off brush.
    /// </summary>
    private readonly SolidColorBrush _toggleOnBrush;
    private readonly SolidColorBrush _toggleOffBrush;

    private ImageSource _hideToggleIcon;
    private ImageSource _showToggleIcon;

    /// <summary>
    /// Order matters here: store dependencies, subscribe, sync with the current step, set the
    /// initial toggle states, then load resources.
    /// </summary>
    public WorkflowToolbarViewModel(ProjectEventGroup projectEventGroup,
                                    OverlapEventGroup overlapEventGroup,
                                    ProjectManager projectManager,
                                    iXProcess.EventGroups.ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup,
                                    Action<MainMenuViewModel.MenuId, string> menuDelegate,
                                    Func<FlightItem> getSelectedFlightItem,
                                    UiGlobalColorBalancingViewModel globalColorBalancingViewModel,
                                    iXProcess.EventGroups.ColorBalancingEventGroup colorBalancingEventGroup,
                                    ImageSelection imageSelection,
                                    Func<List<string>, List<FlightItem>> getSelectedFlightItems)
    {
        _projectEventGroup = projectEventGroup;
        _overlapEventGroup = overlapEventGroup;
        _projectManager = projectManager;
        _imageAdjustmentsListEventGroup = imageAdjustmentsListEventGroup;
        _menuDelegate = menuDelegate;
        _getSelectedFlightItem = getSelectedFlightItem;
        _globalColorBalancingViewModel = globalColorBalancingViewModel;
        _colorBalancingEventGroup = colorBalancingEventGroup;
        _imageSelection = imageSelection;
        _getSelectedFlightItems = getSelectedFlightItems;

        // Takes the dispatcher of the thread running the constructor. The DataEventDispatcher is
        // given it with Normal priority, so event handling is tied to that thread's dispatcher,
        // which should be the thread that owns the bound view.
        System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        _dataEventDispatcher = new DataEventDispatcher(this, dispatcher, DispatcherPriority.Normal);

        // Each subscription pairs one event with one EventId, and HandleDataEvent switches on that
        // id. ApplySelection and ShowAllOverlapsFromList share kShowOverlaps, so either one sets
        // the hide/show toggle to Hide.
        _overlapEventGroup.OverlapTypeFilter.Subscribe(_dataEventDispatcher, (int)EventId.kOverlapTypeFilter);
        _overlapEventGroup.OverlapAllCamerasFilter.Subscribe(_dataEventDispatcher, (int)EventId.kOverlapAllCamerasFilter);
        _overlapEventGroup.HideAllOverlaps.Subscribe(_dataEventDispatcher, (int)EventId.kHideOverlaps);
        _overlapEventGroup.ShowAllOverlapsFromList.Subscribe(_dataEventDispatcher, (int)EventId.kShowOverlaps);
        _overlapEventGroup.ApplySelection.Subscribe(_dataEventDispatcher, (int)EventId.kShowOverlaps);
        _projectEventGroup.WorkflowToolbarVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowToolbarVisibility);
        _projectEventGroup.WorkflowStep.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowStep);
        _projectEventGroup.ShowButtonsTitle.Subscribe(_dataEventDispatcher, (int)EventId.kShowButtonsTitle);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
        _imageAdjustmentsListEventGroup.IsPathAvailable.Subscribe(_dataEventDispatcher, (int)EventId.kIsPathAvailable);
        _imageAdjustmentsListEventGroup.IsAdjustmentsAvailable.Subscribe(_dataEventDispatcher, (int)EventId.kIsAdjustmentsAvailable);
        _projectEventGroup.IsColorBalancingInProgress.Subscribe(_dataEventDispatcher, (int)EventId.kIsColorBalancingInProgress);

        // No kWorkflowStep event has arrived yet, so this runs the step handler once. That aligns
        // the step flags and ToolbarVisibility with the step already stored in the event group.
        OnWorkflowStepChanged();

        // These setters only raise notifications; they do not write the filters back to the event
        // groups. The group values stay as they are until the first click or incoming event.
        OverlapToggleState = OverlapToggle.Overlap;
        SelectedCameraToggleState = CameraToggle.SelectedCamera;
        ImageFootprintsToggleState = ImageFootprintsToggle.Both;

        // FindResource throws when a key is not found in the application resources, so every key
        // below must exist. Application.Current must also be non-null when this constructor runs.
        _overlapToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0401_OverlapDrawingImage") as DrawingImage;
        _sidelapToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0401_SidelapDrawingImage") as DrawingImage;
        _bothToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0401_OverlapSidelapDrawingImage") as DrawingImage;
        _includedImageFootprintsToggleIcon = System.Windows.Application.Current.FindResource("ShowIncludedDrawingImage") as DrawingImage;
        _excludedImageFootprintsToggleIcon = System.Windows.Application.Current.FindResource("ShowExcludedDrawingImage") as DrawingImage;
        _bothImageFootprintsToggleIcon = System.Windows.Application.Current.FindResource("ShowIncludedAndExcludedDrawingImage") as DrawingImage;

        _selectedCameraToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0301_ToggleAllCamerasDrawingImage") as DrawingImage;
        _allCamerasToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0402_Camera07DrawingImage") as DrawingImage;

        _hideToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0301_HideAllDrawingImage") as DrawingImage;
        _showToggleIcon = System.Windows.Application.Current.FindResource("iXProcess_Icons_0301_ShowAllDrawingImage") as DrawingImage;

        // Shared by every toggle getter: the on brush for the active segment, the off brush for
        // the rest.
        _toggleOnBrush = System.Windows.Application.Current.FindResource("SliderThumbBrush") as SolidColorBrush;
        _toggleOffBrush = System.Windows.Application.Current.FindResource("ButtonPressedBackgroundBrush") as SolidColorBrush;
    }

    #region IDataEventHandler

    /// <summary>
    /// The dataEvent argument is not read. Each case rereads the current value from its event group
    /// instead. Ids that match no case fall through the switch and do nothing.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch (clientId)
        {
            // Another subscriber changed the overlap filter string, so the local enum is brought
            // back in line with it.
            case (int)EventId.kOverlapTypeFilter:
                UpdateOverlapToggle();
                break;

            case (int)EventId.kOverlapAllCamerasFilter:
                UpdateCameraSelectorToggle();
                break;

            // A visibility change reruns the step-based rule rather than copying the flag. The
            // flag can only hide the toolbar; it never shows it for a step that hides it.
            case (int)EventId.kWorkflowToolbarVisibility:
                SetToolbarVisibilityByWorkflowStep();
                break;

            case (int)EventId.kWorkflowStep:
                OnWorkflowStepChanged();
                break;

            // ToggleIndicatorPosition is computed from the same flag and has no notification of
            // its own, so both names are raised together.
            case (int)EventId.kShowButtonsTitle:
                NotifyOfPropertyChange(nameof(ShowButtonsTitle));
                NotifyOfPropertyChange(nameof(ToggleIndicatorPosition));
                break;

            // Either availability event refreshes both buttons, because
            // UpdateImageAdjustmentButtons notifies IsPathAvailable and IsAdjustmentsAvailable
            // together.
            case (int)EventId.kIsPathAvailable:
                UpdateImageAdjustmentButtons();
                break;

            case (int)EventId.kIsAdjustmentsAvailable:
                UpdateImageAdjustmentButtons();
                break;

            // IsColorBalancingButtonsEnabled reads the in-progress flag live, so a notification is
            // all it needs.
            case (int)EventId.kIsColorBalancingInProgress:
                NotifyOfPropertyChange(nameof(IsColorBalancingButtonsEnabled));
                break;

            // ShowSelectedCameraToggle also depends on ProjectManager.IsPasPana, which raises no
            // event here. It is therefore reevaluated only when the project-loaded flag changes.
            case (int)EventId.kIsProjectLoaded:
                NotifyOfPropertyChange(() => ShowSelectedCameraToggle);
                break;

            // Overlaps were hidden, so the button now offers Show. The setter refreshes the title,
            // icon and both brushes.
            case (int)EventId.kHideOverlaps:
                HideShowToggleState = HideShowToggle.Show;
                break;

            // Overlaps were shown, either from the list or through an applied selection, so the
            // button now offers Hide.
            case (int)EventId.kShowOverlaps:
                HideShowToggleState = HideShowToggle.Hide;
                break;
        }
    }

    #endregion

    /// <summary>
    /// Combines the global visibility flag with the current step. When the flag is false the
    /// toolbar is hidden whatever the step. Otherwise ROI, duplicates, overlap, color balancing,
    /// adjustments and report steps show it, and requirements, exposure, roll/pitch, checking
    /// images and process images hide it. A step value with no case leaves visibility unchanged.
    /// </summary>
    private void SetToolbarVisibilityByWorkflowStep()
    {
        if (!_projectEventGroup.WorkflowToolbarVisibility.Data)
        {
            // Returns without consulting the step, so a step change while the flag is false keeps
            // the toolbar hidden. The next flag or step event reevaluates it.
            if (ToolbarVisibility)
            {
                ToolbarVisibility = false;
            }
            return;
        }

        switch (_projectEventGroup.WorkflowStep.Data)
        {
            case WorkflowStepType.ProjectRequirements:
                {
                    ToolbarVisibility = false;
                    break;
                }

            case WorkflowStepType.EliminatingOutsideROI:
                {
                    ToolbarVisibility = true;
                    break;
                }

            case WorkflowStepType.EliminatingDuplicates:
                {
                    ToolbarVisibility = true;
                    break;
                }

            case WorkflowStepType.CheckingOverlap:
                {
                    ToolbarVisibility = true;
                    break;
                }

            case WorkflowStepType.CheckingExposure:
                {
                    ToolbarVisibility = false;
                    break;
                }

            case WorkflowStepType.CheckingRollPitch:
                {
                    ToolbarVisibility = false;
                    break;
                }

            case WorkflowStepType.CheckingImages:
                {
                    ToolbarVisibility = false;
                    break;
                }

            case WorkflowStepType.ColorBalancing:
                {
                    ToolbarVisibility = true;
                    break;
                }

            case WorkflowStepType.Adjustments:
                {
                    ToolbarVisibility = true;
                    break;
                }

            case WorkflowStepType.ProcessImages:
                {
                    ToolbarVisibility = false;
                    break;
                }

            case WorkflowStepType.ReportAndExport:
                {
                    ToolbarVisibility = true;
                    break;
                }
        }
    }

    /// <summary>
    /// Raises the flag for the current step, and that setter clears the other nine.
    /// CheckingExposure has no case here, so the previous step flag stays as it was while
    /// visibility is still recomputed. Example: moving from CheckingOverlap to Adjustments sets
    /// IsAdjustmentWorkFlowStep true, whose setter then sets IsOverlapsWorkflowStep false.
    /// </summary>
    private void OnWorkflowStepChanged()
    {
        switch (_projectEventGroup.WorkflowStep.Data)
        {
            case WorkflowStepType.ProjectRequirements:
                {
                    IsRequirementsWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.EliminatingOutsideROI:
                {
                    IsAreaWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.EliminatingDuplicates:
                {
                    IsDuplicatesWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.CheckingOverlap:
                {
                    IsOverlapsWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.CheckingRollPitch:
                {
                    IsAttitudeWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.CheckingImages:
                {
                    IsCheckImagesWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.ColorBalancing:
                {
                    IsColorBalancingWorkflowStep = true;
                    break;
                }

            case WorkflowStepType.Adjustments:
                {
                    IsAdjustmentWorkFlowStep = true;
                    break;
                }

            case WorkflowStepType.ProcessImages:
                {
                    IsProcessImagesWorkFlowStep = true;
                    break;
                }

            case WorkflowStepType.ReportAndExport:
                {
                    IsExportWorkflowStep = true;
                    break;
                }
        }

        // Visibility depends on the step, so it is recomputed after every step change. This call
        // is also how the constructor first sets ToolbarVisibility.
        SetToolbarVisibilityByWorkflowStep();
    }

    /// <summary>
    /// The include/exclude handlers pass a menu id with a null argument to the delegate. They route
    /// to whatever handles that id in the owner and keep no state here.
    /// </summary>
    public void OnIncludeAllImages()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuIncludeAll, null);
    }
    public void OnExcludeAllImages()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuExcludeAll, null);
    }

    public void OnIncludeSelectedImages()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuIncludeSelected, null);
    }
    public void OnExcludeSelectedImages()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuExcludeSelected, null);
    }
    public void OnIncludeSelectedPoints()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuIncludeSelectedPoint, null);
    }
    public void OnExcludeSelectedPoints()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuExcludeSelectedPoint, null);
    }

    public void OnIncludeInsideRoi()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuIncludeInsideROI, null);
    }
    public void OnExcludeOutsideRoi()
    {
        _menuDelegate?.Invoke(MainMenuViewModel.MenuId.kMenuExcludeOutsideROI, null);
    }
    /// <summary>
    /// Set raises a change notification only when the value actually differs.
    /// </summary>
    public bool IsROIEnabled
    {
        get
        {
            return _isROIEnabled;
        }
        set
        {
            Set(ref _isROIEnabled, value);
        }
    }

    public void OnShowDuplicates() { }
    /// <summary>
    /// Flips the shared ShowOnlyOverlapPolygon flag. The value lives in the event group, so this
    /// toggle agrees with every other reader of that flag.
    /// </summary>
    public void OnShowOnlyOverlapPolygon()
    {
        _overlapEventGroup.ShowOnlyOverlapPolygon.Data = !_overlapEventGroup.ShowOnlyOverlapPolygon.Data;
    }

    /// <summary>
    /// Collects overlap ids from every highlighted capture point and shows them on the map. Items
    /// that are not CapturePointPass are skipped. When nothing is collected ShowOverlapsOnMap is
    /// not called, so an empty selection leaves the map unchanged. Example: two highlighted capture
    /// points, not PasPanaCapturePointPass, with three images each, each image having a forward
    /// overlap and a right side-lap, yield 2 * 3 * 2 = 12 ids.
    /// </summary>
    public void OnShowOverlapOfSelectedImage()
    {
        List<int> overlapIds = new();
        List<string> selectedImages = _imageSelection.GetHighlightedImageIds();
        List<FlightItem> items = _getSelectedFlightItems(selectedImages);
        foreach (var item in items)
        {
            if (item is CapturePointPass c)
            {
                AddCapturePointOverlapIds(c, ref overlapIds);
            }
        }

        if (overlapIds.Count > 0)
        {
            _projectManager.ShowOverlapsOnMap(overlapIds);
        }
    }

    /// <summary>
    /// Changes the local state first so the button updates at once, then signals the event group.
    /// If that signal comes back through HandleDataEvent, it assigns the same value again, so the
    /// state stays consistent.
    /// </summary>
    public void OnHideShowAllOverlapsToggle()
    {
        if (HideShowToggleState == HideShowToggle.Hide)
        {
            HideShowToggleState = HideShowToggle.Show;
            _overlapEventGroup.HideAllOverlaps.Signal();
        }
        else
        {
            HideShowToggleState = HideShowToggle.Hide;
            _overlapEventGroup.ShowAllOverlapsFromList.Signal();
        }
    }
    public void OnApproveOverlapsOfSelectedImages()
    {
        ApproveOrUnapproveOverlaps(true);
    }
    public void OnUnapproveOverlapsOfSelectedImages()
    {
        ApproveOrUnapproveOverlaps(false);
    }

    /// <summary>
    /// Approves or unapproves the overlaps of every highlighted capture point and reports how many
    /// flags actually changed. IsPasPana decides, per item, which type is accepted and which helper
    /// runs; items of the other type are skipped. The popup appears even when the count is 0.
    /// Example: approving one image whose forward overlap is already approved and whose right
    /// side-lap is not gives count 1 and "Approved 1 overlaps".
    /// </summary>
    private void ApproveOrUnapproveOverlaps(bool approve)
    {
        int count = 0;
        List<string> selectedImages = _imageSelection.GetHighlightedImageIds();
        List<FlightItem> items = _getSelectedFlightItems(selectedImages);
        foreach (var item in items)
        {
            if (_projectManager.IsPasPana)
            {
                if (item is PasPanaCapturePointPass cp)
                {
                    count += ApprovePanaOverlaps(cp, approve);
                }
            }
            else
            {
                if (item is CapturePointPass cp)
                {
                    count += ApproveOverlaps(cp, approve);
                }
            }
        }

        // -1 is passed as the message number.
        int messageNo = -1;
        string title = "Overlaps";
        string message = $"{(approve ? "Approved" : "Unapproved")} {count} overlaps";
        PopupMessage.ShowOK(messageNo, title, message, null);

        // Checks the four overlap slots of every image. Null slots are skipped, and an overlap
        // already at the target value is not counted, so a repeated call reports 0. An overlap
        // object reachable from two images is counted once, because the second visit finds it
        // already changed.
        int ApproveOverlaps(CapturePointPass capturePoint, bool approve)
        {
            int count = 0;
            foreach(var image in capturePoint.Images.Values)
            {
                if (image.ForwardOverlap != null && image.ForwardOverlap.Approved != approve)
                {
                    image.ForwardOverlap.Approved = approve;
                    count++;
                }
                if (image.BackwardOverlap != null && image.BackwardOverlap.Approved != approve)
                {
                    image.BackwardOverlap.Approved = approve;
                    count++;
                }
                if (image.RightSidelap != null && image.RightSidelap.Approved != approve)
                {
                    image.RightSidelap.Approved = approve;
                    count++;
                }
                if (image.LeftSidelap != null && image.LeftSidelap.Approved != approve)
                {
                    image.LeftSidelap.Approved = approve;
                    count++;
                }
            }

            return count;
        }

        // Works on the capture point's own overlaps instead of per image. Forward and backward
        // overlaps are touched only when IsPanaOverlap is set. Inside each side-lap, only inner
        // overlaps with IsPanaOverlap are changed and counted.
        int ApprovePanaOverlaps(PasPanaCapturePointPass capturePoint, bool approve)
        {
            int count = 0;

            if (capturePoint.ForwardOverlap != null && capturePoint.ForwardOverlap.IsPanaOverlap)
            { 
                if (capturePoint.ForwardOverlap.Approved != approve)
                {
                    capturePoint.ForwardOverlap.Approved = approve;
                    count++;
                }
            }

            if (capturePoint.BackwardOverlap != null && capturePoint.BackwardOverlap.IsPanaOverlap)
            { 
                if (capturePoint.BackwardOverlap.Approved != approve)
                {
                    capturePoint.BackwardOverlap.Approved = approve;
                    count++;
                }
            }

            // The side-lap container is set to the target value whether or not any inner overlap
            // qualifies, and that change never adds to the count. Only inner overlaps whose value
            // changes are counted.
            if (capturePoint.RightSidelap != null)
            {
                capturePoint.RightSidelap.Approved = approve;
                foreach (Overlap overlap in capturePoint.RightSidelap.Overlaps)
                {
                    if (overlap.IsPanaOverlap)
                    { 
                        if (overlap.Approved != approve)
                        {
                            overlap.Approved = approve;
                            count++;
                        }
                    }
                }
            }

            if (capturePoint.LeftSidelap != null)
            {
                capturePoint.LeftSidelap.Approved = approve;
                foreach (Overlap overlap in capturePoint.LeftSidelap.Overlaps)
                {
                    if (overlap.IsPanaOverlap)
                    { 
                        if (overlap.Approved != approve)
                        {
                            overlap.Approved = approve;
                            count++;
                        }
                    }
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Advances Overlap to Sidelap to Both to Overlap, updating the local state and writing the
    /// matching filter string. Each string must match a case in UpdateOverlapToggle. Otherwise the
    /// echoed event would leave the state unchanged while the filter holds text no case recognizes.
    /// </summary>
    public void OnOverlapToggle()
    {
        if (OverlapToggleState == OverlapToggle.Overlap)
        {
            OverlapToggleState = OverlapToggle.Sidelap;
            _overlapEventGroup.OverlapTypeFilter.Data = "Side-lap";
        }
        else if (OverlapToggleState == OverlapToggle.Sidelap)
        {
            OverlapToggleState = OverlapToggle.Both;
            _overlapEventGroup.OverlapTypeFilter.Data = "Both";
        }
        else if (OverlapToggleState == OverlapToggle.Both)
        {
            OverlapToggleState = OverlapToggle.Overlap;
            _overlapEventGroup.OverlapTypeFilter.Data = "Overlap";
        }
    }

    /// <summary>
    /// Flips between selected and all cameras and writes the boolean filter, keeping the enum and
    /// the filter as mirrors of each other.
    /// </summary>
    public void OnSelectedCameraToggle()
    {
        if (SelectedCameraToggleState == CameraToggle.SelectedCamera)
        {
            SelectedCameraToggleState = CameraToggle.AllCameras;
            _overlapEventGroup.OverlapAllCamerasFilter.Data = true;
        }
        else if (SelectedCameraToggleState == CameraToggle.AllCameras)
        {
            SelectedCameraToggleState = CameraToggle.SelectedCamera;
            _overlapEventGroup.OverlapAllCamerasFilter.Data = false;
        }
    }

    /// <summary>
    /// Maps the filter string back to the enum when another component changes it. Any other string
    /// leaves the current state as it is, so the text must match exactly, including the hyphen in
    /// "Side-lap".
    /// </summary>
    private void UpdateOverlapToggle()
    {
        var selectedOption = _overlapEventGroup.OverlapTypeFilter.Data;
        switch (selectedOption)
        {
            case "Overlap":
                OverlapToggleState = OverlapToggle.Overlap;
                break;
            case "Side-lap":
                OverlapToggleState = OverlapToggle.Sidelap;
                break;
            case "Both":
                OverlapToggleState = OverlapToggle.Both;
                break;
        }
    }

    /// <summary>
    /// The boolean filter fully determines the state, so no case can leave it stale.
    /// </summary>
    private void UpdateCameraSelectorToggle()
    {
        SelectedCameraToggleState = _overlapEventGroup.OverlapAllCamerasFilter.Data ? CameraToggle.AllCameras : CameraToggle.SelectedCamera;
    }

    /// <summary>
    /// Color-balancing buttons call the global color-balancing view model directly and keep no
    /// state here.
    /// </summary>
    public void OnAddAllImagesCB()
    {
        _globalColorBalancingViewModel.OnAddAllImagesForAnalysis();
    }
    public void OnClearAllImagesCB()
    {
        _globalColorBalancingViewModel.OnClearImagesForAnalysis();
    }
    public void OnAddSelectedImagesCB()
    {
        _globalColorBalancingViewModel.OnAddSelectedImagesForAnalysis();
    }
    public void OnRemoveSelectedImagesCB()
    {
        _globalColorBalancingViewModel.OnRemoveImagesForAnalysis();
    }

    /// <summary>
    /// Forward order is Included, Excluded, Both, Included, and each step writes the matching
    /// string to SwitchPolygons. Example: from the initial Both, one click gives Included and
    /// writes "Included".
    /// </summary>
    public void OnImageFootprintsToggle()
    {
        if (ImageFootprintsToggleState == ImageFootprintsToggle.Included)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Excluded;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Excluded";
        }
        else if (ImageFootprintsToggleState == ImageFootprintsToggle.Excluded)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Both;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Both";

        }
        else if (ImageFootprintsToggleState == ImageFootprintsToggle.Both)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Included;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Included";
        }
    }

    /// <summary>
    /// Walks the same cycle backwards: Included to Both, Both to Excluded, Excluded to Included.
    /// One forward click followed by one reverse click returns to the start state.
    /// </summary>
    public void OnImageFootprintsToggleReverse()
    {
        if (ImageFootprintsToggleState == ImageFootprintsToggle.Included)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Both;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Both";
        }
        else if (ImageFootprintsToggleState == ImageFootprintsToggle.Excluded)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Included;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Included";

        }
        else if (ImageFootprintsToggleState == ImageFootprintsToggle.Both)
        {
            ImageFootprintsToggleState = ImageFootprintsToggle.Excluded;
            _colorBalancingEventGroup.SwitchPolygons.Data = "Excluded";
        }
    }

    /// <summary>
    /// The adjustment buttons only raise signals on the event group and pass no data. Subscribers
    /// to those signals carry out the action.
    /// </summary>
    public void OnCopyAdjustments()
    {
        _imageAdjustmentsListEventGroup.CopyAdjustments.Signal();
    }

    public void OnApplyAdjustments()
    {
        _imageAdjustmentsListEventGroup.ApplyAdjustments.Signal();
    }

    public void OnApplyAdjustmentsToAll()
    {
        _imageAdjustmentsListEventGroup.ApplyToAllAdjustments.Signal();
    }

    public void OnRemoveAdjustmentsFromAll()
    {
        _imageAdjustmentsListEventGroup.RemoveFromAllAdjustments.Signal();
    }

    public void OnShowAdjustments()
    {
        _imageAdjustmentsListEventGroup.ShowAdjustments.Signal();
    }

    public void OnOpenImageAdjustments()
    {
        _imageAdjustmentsListEventGroup.OpenImageAdjustments.Signal();
    }

    public void OnOpenImageViewer()
    {
        _imageAdjustmentsListEventGroup.OpenImageViewer.Signal();
    }

    /// <summary>
    /// Raises both notifications. The getters read the event group on every access, so nothing is
    /// cached here.
    /// </summary>
    public void UpdateImageAdjustmentButtons()
    {
        NotifyOfPropertyChange(() => IsPathAvailable);
        NotifyOfPropertyChange(() => IsAdjustmentsAvailable);
    }

    /// <summary>
    /// Read through from the event group on each get. Bindings see changes only through the
    /// notifications in UpdateImageAdjustmentButtons.
    /// </summary>
    public bool IsPathAvailable
    {
        get
        {
            return _imageAdjustmentsListEventGroup.IsPathAvailable.Data;
        }
    }

    public bool IsAdjustmentsAvailable
    {
        get
        {
            return _imageAdjustmentsListEventGroup.IsAdjustmentsAvailable.Data;
        }
    }

    /// <summary>
    /// Report buttons only signal the project event group and wait for no result.
    /// </summary>
    public void OnCreateJson()
    {
        _projectEventGroup.CreateJsonOutput.Signal();
    }

    public void OnCreatePDF()
    {
        _projectEventGroup.CreatePDFReport.Signal();
    }

    public void OnOpenTool()
    {

    }

    #region Properties
    /// <summary>
    /// Setting true clears the other nine step flags. Set returns true only when the value changed,
    /// and the &amp;&amp; value test stops the clearing from cascading, so the nested setters go
    /// only one level deep. Example: with IsAreaWorkflowStep true, setting this true changes it;
    /// then IsAreaWorkflowStep = false changes that flag but, being false, clears nothing further.
    /// </summary>
    public bool IsRequirementsWorkflowStep
    {
        get
        {
            return _isRequirementsWorkflowStep;
        }
        set
        {
            if (Set(ref _isRequirementsWorkflowStep, value) && value)
            {
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    /// <summary>
    /// Same exclusion pattern as IsRequirementsWorkflowStep. A new step needs its own field and
    /// property, a clearing line in every other step setter, and cases in both step switch methods.
    /// </summary>
    public bool IsAreaWorkflowStep
    {
        get
        {
            return _isAreaWorkflowStep;
        }
        set
        {
            if (Set(ref _isAreaWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsDuplicatesWorkflowStep
    {
        get
        {
            return _isDuplicatesWorkflowStep;
        }
        set
        {
            if (Set(ref _isDuplicatesWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsOverlapsWorkflowStep
    {
        get
        {
            return _isOverlapsWorkflowStep;
        }
        set
        {
            if (Set(ref _isOverlapsWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsAttitudeWorkflowStep
    {
        get
        {
            return _isAttitudeWorkflowStep;
        }
        set
        {
            if (Set(ref _isAttitudeWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsCheckImagesWorkflowStep
    {
        get
        {
            return _isCheckImagesWorkflowStep;
        }
        set
        {
            if (Set(ref _isCheckImagesWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsColorBalancingWorkflowStep
    {
        get
        {
            return _isColorBalancingWorkflowStep;
        }
        set
        {
            if (Set(ref _isColorBalancingWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsAdjustmentWorkFlowStep
    {
        get
        {
            return _isAdjustmentWorkFlowStep;
        }
        set
        {
            if (Set(ref _isAdjustmentWorkFlowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsProcessImagesWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsProcessImagesWorkFlowStep
    {
        get
        {
            return _isProcessImagesWorkFlowStep;
        }
        set
        {
            if (Set(ref _isProcessImagesWorkFlowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsExportWorkflowStep = false;
            }
        }
    }

    public bool IsExportWorkflowStep
    {
        get
        {
            return _isExportWorkflowStep;
        }
        set
        {
            if (Set(ref _isExportWorkflowStep, value) && value)
            {
                IsRequirementsWorkflowStep = false;
                IsAreaWorkflowStep = false;
                IsDuplicatesWorkflowStep = false;
                IsOverlapsWorkflowStep = false;
                IsAttitudeWorkflowStep = false;
                IsCheckImagesWorkflowStep = false;
                IsColorBalancingWorkflowStep = false;
                IsAdjustmentWorkFlowStep = false;
                IsProcessImagesWorkFlowStep = false;
            }
        }
    }

    /// <summary>
    /// Set skips unchanged values, so repeated step or flag events raise no extra notifications.
    /// </summary>
    public bool ToolbarVisibility
    {
        get
        {
            return _toolbarVisibility;
        }
        set
        {
            Set(ref _toolbarVisibility, value);
        }
    }

    /// <summary>
    /// Read through from the event group. Its notification comes from the kShowButtonsTitle case.
    /// </summary>
    public bool ShowButtonsTitle
    {
        get
        {
            return _projectEventGroup.ShowButtonsTitle.Data;
        }
    }

    /// <summary>
    /// Top when button titles are shown, Bottom otherwise. It has no field and relies on the
    /// kShowButtonsTitle case for its notification.
    /// </summary>
    public VerticalAlignment ToggleIndicatorPosition
    {
        get
        {
            return _projectEventGroup.ShowButtonsTitle.Data ? VerticalAlignment.Top : VerticalAlignment.Bottom;
        }
    }

    /// <summary>
    /// Each of the three overlap brushes lights one segment: State1 for Overlap, State2 for
    /// Sidelap, State3 for Both. For any defined state exactly one returns the on brush. The
    /// trailing return applies only to values outside the enum.
    /// </summary>
    public SolidColorBrush OverlapToggleState1
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return _toggleOnBrush;
                case OverlapToggle.Sidelap:
                    return _toggleOffBrush;
                case OverlapToggle.Both:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush OverlapToggleState2
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return _toggleOffBrush;
                case OverlapToggle.Sidelap:
                    return _toggleOnBrush;
                case OverlapToggle.Both:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush OverlapToggleState3
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return _toggleOffBrush;
                case OverlapToggle.Sidelap:
                    return _toggleOffBrush;
                case OverlapToggle.Both:
                    return _toggleOnBrush;
            }

            return _toggleOffBrush;
        }
    }
    /// <summary>
    /// Tooltip text follows the state. An empty string is returned only for values outside the
    /// enum.
    /// </summary>
    public string OverlapToggleToolTip
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return "Showing Overlap";
                case OverlapToggle.Sidelap:
                    return "Showing Side-lap";
                case OverlapToggle.Both:
                    return "Showing Both Overlap and Side-lap";
            }
            return "";
        }
    }

    public string OverlapToggleTitle
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return "Overlap";
                case OverlapToggle.Sidelap:
                    return "Side-lap";
                case OverlapToggle.Both:
                    return "Both";
            }
            return "";
        }
    }

    /// <summary>
    /// Falls back to the both icon for values outside the enum.
    /// </summary>
    public ImageSource OverlapToggleIcon
    {
        get
        {
            switch (OverlapToggleState)
            {
                case OverlapToggle.Overlap:
                    return _overlapToggleIcon;
                case OverlapToggle.Sidelap:
                    return _sidelapToggleIcon;
                case OverlapToggle.Both:
                    return _bothToggleIcon;
            }
            return _bothToggleIcon;
        }
    }

    /// <summary>
    /// Assigns without an equality check and notifies all seven dependent properties, so every
    /// binding refreshes even when the state is unchanged. A new derived property has to be added
    /// to this list.
    /// </summary>
    public OverlapToggle OverlapToggleState
    {
        get
        {
            return _overlapToggleState;
        }
        set
        {
            _overlapToggleState = value;
            NotifyOfPropertyChange(nameof(OverlapToggleState));
            NotifyOfPropertyChange(nameof(OverlapToggleToolTip));
            NotifyOfPropertyChange(nameof(OverlapToggleIcon));
            NotifyOfPropertyChange(nameof(OverlapToggleTitle));
            NotifyOfPropertyChange(nameof(OverlapToggleState1));
            NotifyOfPropertyChange(nameof(OverlapToggleState2));
            NotifyOfPropertyChange(nameof(OverlapToggleState3));
        }
    }

    /// <summary>
    /// True when no project is loaded or the project is not IsPasPana. So with a loaded project the
    /// camera toggle is hidden only when IsPasPana is true.
    /// </summary>
    public bool ShowSelectedCameraToggle
    {
        get
        {
            return !_projectEventGroup.IsProjectLoaded.Data || !_projectManager.IsPasPana;
        }
    }

    /// <summary>
    /// State1 is on while the button offers Hide, meaning overlaps are shown. State2 is on while it
    /// offers Show.
    /// </summary>
    public SolidColorBrush HideShowToggleState1
    {
        get
        {
            switch (HideShowToggleState)
            {
                case HideShowToggle.Hide:
                    return _toggleOnBrush;
                case HideShowToggle.Show:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush HideShowToggleState2
    {
        get
        {
            switch (HideShowToggleState)
            {
                case HideShowToggle.Hide:
                    return _toggleOffBrush;
                case HideShowToggle.Show:
                    return _toggleOnBrush;
            }

            return _toggleOffBrush;
        }
    }

    public string HideShowToggleTitle
    {
        get
        {
            switch (HideShowToggleState)
            {
                case HideShowToggle.Hide:
                    return "Hide";
                case HideShowToggle.Show:
                    return "Show";
            }
            return "";
        }
    }

    /// <summary>
    /// Falls back to the hide icon for values outside the enum.
    /// </summary>
    public ImageSource HideShowToggleIcon
    {
        get
        {
            switch (HideShowToggleState)
            {
                case HideShowToggle.Hide:
                    return _hideToggleIcon;
                case HideShowToggle.Show:
                    return _showToggleIcon;
            }
            return _hideToggleIcon;
        }
    }

    /// <summary>
    /// Notifies the title, both brushes and the icon on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public HideShowToggle HideShowToggleState
    {
        get
        {
            return _hideShowToggleState;
        }
        set
        {
            _hideShowToggleState = value;
            NotifyOfPropertyChange(nameof(HideShowToggleState));
            NotifyOfPropertyChange(nameof(HideShowToggleTitle));
            NotifyOfPropertyChange(nameof(HideShowToggleState1));
            NotifyOfPropertyChange(nameof(HideShowToggleState2));
            NotifyOfPropertyChange(nameof(HideShowToggleIcon));
        }
    }

    /// <summary>
    /// State1 lights for SelectedCamera and State2 for AllCameras, matching the boolean filter
    /// false and true.
    /// </summary>
    public SolidColorBrush CameraToggleState1
    {
        get
        {
            switch (SelectedCameraToggleState)
            {
                case CameraToggle.SelectedCamera:
                    return _toggleOnBrush;
                case CameraToggle.AllCameras:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush CameraToggleState2
    {
        get
        {
            switch (SelectedCameraToggleState)
            {
                case CameraToggle.SelectedCamera:
                    return _toggleOffBrush;
                case CameraToggle.AllCameras:
                    return _toggleOnBrush;
            }

            return _toggleOffBrush;
        }
    }

    /// <summary>
    /// Title and tooltip switch wording only; both derive from SelectedCameraToggleState and are
    /// refreshed by its setter.
    /// </summary>
    public string SelectedCameraToggleTitle
    {
        get
        {
            switch (SelectedCameraToggleState)
            {
                case CameraToggle.SelectedCamera:
                    return "Camera";
                case CameraToggle.AllCameras:
                    return "Cameras";
            }
            return "";
        }
    }

    public string SelectedCameraToggleToolTip
    {
        get
        {
            switch (SelectedCameraToggleState)
            {
                case CameraToggle.SelectedCamera:
                    return "Showing Selected Camera Overlaps";
                case CameraToggle.AllCameras:
                    return "Showing All Cameras Overlaps";
            }
            return "";
        }
    }
    /// <summary>
    /// Falls back to the all-cameras icon for values outside the enum.
    /// </summary>
    public ImageSource SelectedCameraToggleIcon
    {
        get
        {
            switch (SelectedCameraToggleState)
            {
                case CameraToggle.SelectedCamera:
                    return _selectedCameraToggleIcon;
                case CameraToggle.AllCameras:
                    return _allCamerasToggleIcon;
            }
            return _allCamerasToggleIcon;
        }
    }

    /// <summary>
    /// Notifies five dependent properties on every assignment, including when
    /// UpdateCameraSelectorToggle writes the same value back.
    /// </summary>
    public CameraToggle SelectedCameraToggleState
    {
        get
        {
            return _selectedCameraToggleState;
        }
        set
        {
            _selectedCameraToggleState = value;
            NotifyOfPropertyChange(nameof(SelectedCameraToggleState));
            NotifyOfPropertyChange(nameof(SelectedCameraToggleToolTip));
            NotifyOfPropertyChange(nameof(SelectedCameraToggleTitle));
            NotifyOfPropertyChange(nameof(SelectedCameraToggleIcon));
            NotifyOfPropertyChange(nameof(CameraToggleState1));
            NotifyOfPropertyChange(nameof(CameraToggleState2));
        }
    }

    /// <summary>
    /// Segment order differs from the enum order: State1 is Both, State2 Included, State3 Excluded.
    /// This matches the forward cycle starting at Both.
    /// </summary>
    public SolidColorBrush ImageFootprintsToggleState1
    {
        get
        {

            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return _toggleOffBrush;
                case ImageFootprintsToggle.Excluded:
                    return _toggleOffBrush;
                case ImageFootprintsToggle.Both:
                    return _toggleOnBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush ImageFootprintsToggleState2
    {
        get
        {

            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return _toggleOnBrush;
                case ImageFootprintsToggle.Excluded:
                    return _toggleOffBrush;
                case ImageFootprintsToggle.Both:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    public SolidColorBrush ImageFootprintsToggleState3
    {
        get
        {

            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return _toggleOffBrush;
                case ImageFootprintsToggle.Excluded:
                    return _toggleOnBrush;
                case ImageFootprintsToggle.Both:
                    return _toggleOffBrush;
            }

            return _toggleOffBrush;
        }
    }
    /// <summary>
    /// Tooltip and title are pure functions of ImageFootprintsToggleState and are refreshed only by
    /// its setter.
    /// </summary>
    public string ImageFootprintsToggleToolTip
    {
        get
        {
            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return "Showing Included Images";
                case ImageFootprintsToggle.Excluded:
                    return "Showing Excluded Images";
                case ImageFootprintsToggle.Both:
                    return "Showing Both Included and Excluded Images";
            }
            return "";
        }
    }

    public string ImageFootprintsToggleTitle
    {
        get
        {
            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return "Included";
                case ImageFootprintsToggle.Excluded:
                    return "Excluded";
                case ImageFootprintsToggle.Both:
                    return "Both";
            }
            return "";
        }
    }

    /// <summary>
    /// Falls back to the both icon for values outside the enum.
    /// </summary>
    public ImageSource ImageFootprintsToggleIcon
    {
        get
        {
            switch (ImageFootprintsToggleState)
            {
                case ImageFootprintsToggle.Included:
                    return _includedImageFootprintsToggleIcon;
                case ImageFootprintsToggle.Excluded:
                    return _excludedImageFootprintsToggleIcon;
                case ImageFootprintsToggle.Both:
                    return _bothImageFootprintsToggleIcon;
            }
            return _bothImageFootprintsToggleIcon;
        }
    }

    /// <summary>
    /// Notifies all six dependent properties on every assignment. A new derived footprint property
    /// has to be added here.
    /// </summary>
    public ImageFootprintsToggle ImageFootprintsToggleState
    {
        get
        {
            return _imageFootprintsToggleState;
        }
        set
        {
            _imageFootprintsToggleState = value;
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleState));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleToolTip));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleIcon));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleTitle));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleState1));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleState2));
            NotifyOfPropertyChange(nameof(ImageFootprintsToggleState3));
        }
    }

    /// <summary>
    /// Disabled while color balancing runs. It is refreshed only by the kIsColorBalancingInProgress
    /// case.
    /// </summary>
    public bool IsColorBalancingButtonsEnabled
    {
        get
        {
            return !_projectEventGroup.IsColorBalancingInProgress.Data;
        }
    }

    #endregion
    /// <summary>
    /// Appends to the caller's list without clearing it or removing duplicates.
    /// PasPanaCapturePointPass items contribute their footprint overlap ids. Other capture points
    /// contribute the UniqueId of each non-null forward, backward, right and left overlap of every
    /// image, in that order. Being internal static, it can be called without a toolbar instance.
    /// </summary>
    internal static void AddCapturePointOverlapIds(CapturePointPass capturePoint, ref List<int> overlapIds)
    {
        if (capturePoint is PasPanaCapturePointPass pasPanaCapturePoint)
        {
            overlapIds.AddRange(pasPanaCapturePoint.GetFootprintOverlapIds());
        }
        else
        { 
            foreach (var image in capturePoint.Images.Values)
            {
                if (image.ForwardOverlap != null)
                    overlapIds.Add(image.ForwardOverlap.UniqueId);
                if (image.BackwardOverlap != null)
                    overlapIds.Add(image.BackwardOverlap.UniqueId);
                if (image.RightSidelap != null)
                    overlapIds.Add(image.RightSidelap.UniqueId);
                if (image.LeftSidelap != null)
                    overlapIds.Add(image.LeftSidelap.UniqueId);
            }
        }
    }
}
