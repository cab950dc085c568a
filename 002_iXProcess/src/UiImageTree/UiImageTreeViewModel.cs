/*
 * Backs a WPF tree of flight items (missions, lines and capture point passes with their images)
 * and turns tree clicks, keys and context-menu commands into highlighting, focus, include/exclude,
 * overlap and footprint actions on project data. Project and UI configuration events are
 * subscribed through one data event dispatcher, and HandleDataEvent routes each change by client
 * id to property notifications or tree updates. Most selection changes end in
 * OnFlightItemsSelectedDone, which refreshes line info, raises OnFlightItemsSelectedDoneEvent and
 * signals ImageSelectionChanged. BuildFlightItemList must run after FlightItems is filled, because
 * shift-range selection and most lookups read the flat FlightItemList it builds and the Index
 * values it assigns.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMainWindow;
using iXProcess.Utils;
using VelvaTo.CameraSystem;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace iXProcess.UiImageTree
{
    /// <summary>
    /// As a Caliburn.Micro Screen it gets NotifyOfPropertyChange and the view-attach hook; it is
    /// also the dispatcher's data event handler, a keyboard handler and an ISelectImage.
    /// </summary>
    class UiImageTreeViewModel : Screen, IKeyboardHandler, IDataEventHandler, ISelectImage
    {
        /// <summary>
        /// Raised after each selection, include or highlight change; the bool tells listeners
        /// whether the map should be updated too.
        /// </summary>
        public event Action<bool>? OnFlightItemsSelectedDoneEvent;
        public event Action<FlightItem>? OnFlightItemDoubleClickEvent;
        /// <summary>
        /// Carries the old item, the new item and a flags value; the FlagShowAllCameras bit is set
        /// when all cameras are requested, otherwise the flags are 0.
        /// </summary>
        public event Action<FlightItem?, FlightItem?, int>? OnSelectedFlightItemChangedEvent;
        public event Action<bool>? OnOrderAllLinesEvent;
        /// <summary>
        /// Arguments are the ascending flag, the order cast from the menu's int, and the line
        /// number of the last clicked line.
        /// </summary>
        public event Action<bool, ThumbnailOrder.Order, int>? OnOrderLineEvent;
        public event Action<ThumbnailOrder.Order, string>? OnOrderImageEvent;

        /// <summary>
        /// One-shot debounce timer: each focused-image event restarts it, and its tick recomputes
        /// IsInFocus on every capture point pass.
        /// </summary>
        private DispatcherTimer _delayedInFocusTimer;
        /// <summary>
        /// Camera configuration last pushed to the items; it is compared by reference so a repeated
        /// camera event leaves the tree untouched.
        /// </summary>
        private CameraConfiguration? _currentCameraConfiguration;
        /// <summary>
        /// Set in OnViewAttached; while it is null, BuildFlightItemList only rebuilds the flat list
        /// and skips sorting and expansion.
        /// </summary>
        private UiImageTreeView? _imageView;

        private ProjectManager _projectManager;
        private ProjectEventGroup _projectEventGroup;
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        private MapEventGroup _mapEventGroup;
        private DataEventDispatcher _dispatcher;

        /// <summary>
        /// Root items of the tree; each root's descendants are reached through ExecuteForAll.
        /// </summary>
        public ObservableCollection<FlightItem> FlightItems { get; } = new ObservableCollection<FlightItem>();
        /// <summary>
        /// Unique id of the focused capture point's image for the selected camera; reset to an
        /// empty string before each recompute.
        /// </summary>
        private string _focusedImageId = "";
        /// <summary>
        /// Set by Alt selections and toggled by NumPad0; decides which flags the next NumPad0 press
        /// sends.
        /// </summary>
        private bool _showAllImages;
        /// <summary>
        /// Updated on each workflow step event; it gates whether the plus and minus keys include or
        /// exclude items.
        /// </summary>
        private bool _isPlusMinusKeysEnabled;
        /// <summary>
        /// Bit value added to the flags passed with OnSelectedFlightItemChangedEvent.
        /// </summary>
        public static int FlagShowAllCameras = 1;

        /// <summary>
        /// Menu item collections that SetupTagMenus clears and refills from the tag list.
        /// </summary>
        private ObservableCollection<TagObject> _setTags = new ObservableCollection<TagObject>();
        private ObservableCollection<TagObject> _clearTags = new ObservableCollection<TagObject>();

        /// <summary>
        /// Callback into the main menu; tag menu items call it with the menu id and the tag text.
        /// </summary>
        private Action<MainMenuViewModel.MenuId, string> _menuDelegate;
        /// <summary>
        /// Flat list of every item in the tree, null until BuildFlightItemList runs; each item's
        /// Index equals its position here, which the shift-range selection depends on.
        /// </summary>
        public List<FlightItem> FlightItemList { get; private set; }

        /// <summary>
        /// Receives the focused image id each time SetFocusedImageId runs.
        /// </summary>
        private ImageSelection _imageSelection;
        public ObservableCollection<TagObject> SetTags { get { return _setTags; } set { _setTags = value; } }
        public ObservableCollection<TagObject> ClearTags { get { return _clearTags; } set { _clearTags = value; } }

        /// <summary>
        /// Client ids handed to each subscription in the constructor; the dispatcher passes them
        /// back as clientId and HandleDataEvent switches on them.
        /// </summary>
        private enum EventId : int
        {
            kCameraSelectorEvent,
            kImageInFocusEvent,
            kLineInFocusEvent,
            kTagListEvent,
            kShowImageEvent,
            kShowMoreCameraInfoInTreeViewEvent,
            kShowNotesInfoInTreeViewEvent,
            kShowTagInfoInTreeViewEvent,
            kShowLineInfoInTreeViewEvent,
            kIsOverlapsLoadedEvent,
            kWorkflowStepEvent,
            kAdjustmentsOpen,
            kShowMarkedAsBadInTreeViewEvent,
            kShowInTreeView,
            kEnableMoveUpDownEvent
        }

        /// <summary>
        /// The Show* properties read and write the UI configuration events directly; the change
        /// notification for the binding comes back through HandleDataEvent, not from the setter.
        /// </summary>
        public bool ShowNotesInfo
        {
            get => _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Data;
            set => _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Data = value;
        }
        public bool ShowTagInfo
        {
            get => _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Data;
            set => _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Data = value;
        }
        public bool ShowCameraInfo
        {
            get => _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Data;
            set => _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Data = value;
        }
        public bool ShowLineInfo
        {
            get => _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Data;
            set => _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Data = value;
        }
        public bool ShowMarkedAsBad
        {
            get => _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Data;
            set => _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Data = value;
        }
        /// <summary>
        /// Read-only mirror of project event data; refreshed for bindings when
        /// kIsOverlapsLoadedEvent arrives.
        /// </summary>
        public bool IsOverlapsLoaded
        {
            get => _projectEventGroup.IsOverlapsLoaded.Data;
        }
        /// <summary>
        /// The tree is disabled while AdjustmentsOpen is true.
        /// </summary>
        public bool IsEnabled
        {
            get => !_projectEventGroup.AdjustmentsOpen.Data;
        }
        /// <summary>
        /// Move up/down is disabled while all images of the same color type are shown on the map.
        /// </summary>
        public bool IsMoveUpDownEnabled
        {
            get => !_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data;
        }

        /// <summary>
        /// Assigned from inside the assembly; OnEditTemplate calls it to open the image window.
        /// </summary>
        public Action<ImageData, string, Rotation, Window>? OnOpenImageWindow
        {
            get ;
            internal set;
        }

        /// <summary>
        /// Item most recently handled by OnSelectedItemChanged; BuildFlightItemList, SelectImages
        /// and SelectCapturePoint reset it to null.
        /// </summary>
        public FlightItem? SelectedItem { get; set; }

        public UiImageTreeViewModel(
            ProjectManager projectManager,
            ProjectEventGroup projectEventGroup,
            UiConfigurationEventGroup uiConfigurationEventGroup,
            MapEventGroup mapEventGroup,
            Action<MainMenuViewModel.MenuId, string> menuDelegate,
            ImageSelection imageSelection)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _mapEventGroup = mapEventGroup;
            _menuDelegate = menuDelegate;
            _imageSelection = imageSelection;
            // The dispatcher gets the constructing thread's WPF Dispatcher and Background
            // priority; each subscription below pairs an event with an EventId value that comes
            // back as clientId in HandleDataEvent.
            _dispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Background);
            projectEventGroup.SelectedCamera.Subscribe(_dispatcher, (int)EventId.kCameraSelectorEvent);
            projectEventGroup.FocusedImageId.Subscribe(_dispatcher, (int)EventId.kImageInFocusEvent);
            projectEventGroup.ShowFocusedImageInTreeview.Subscribe(_dispatcher, (int)EventId.kShowInTreeView);
            projectEventGroup.FocusedLineId.Subscribe(_dispatcher, (int)EventId.kLineInFocusEvent);
            projectEventGroup.ShowImagesOnMap.Subscribe(_dispatcher, (int)EventId.kShowImageEvent);
            projectEventGroup.IsOverlapsLoaded.Subscribe(_dispatcher, (int)EventId.kIsOverlapsLoadedEvent);
            projectEventGroup.WorkflowStep.Subscribe(_dispatcher, (int)EventId.kWorkflowStepEvent);
            projectEventGroup.AdjustmentsOpen.Subscribe(_dispatcher, (int)EventId.kAdjustmentsOpen);
            projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Subscribe(_dispatcher, (int)EventId.kEnableMoveUpDownEvent);

            uiConfigurationEventGroup.TagList.Subscribe(_dispatcher, (int)EventId.kTagListEvent);
            uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Subscribe(_dispatcher, (int)EventId.kShowMoreCameraInfoInTreeViewEvent);
            uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Subscribe(_dispatcher, (int)EventId.kShowNotesInfoInTreeViewEvent);
            uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Subscribe(_dispatcher, (int)EventId.kShowTagInfoInTreeViewEvent);
            uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Subscribe(_dispatcher, (int)EventId.kShowLineInfoInTreeViewEvent);
            uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Subscribe(_dispatcher, (int)EventId.kShowMarkedAsBadInTreeViewEvent);

            // Sets up a timer so that if we quickly flip through files, we don't do all the updates
            _delayedInFocusTimer = new DispatcherTimer(DispatcherPriority.Loaded);
            // With 1000 ms, focus highlighting only updates once the focused image id has stayed
            // unchanged for a second since the last focus event.
            _delayedInFocusTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _delayedInFocusTimer.Tick += OnDelayedFocusEvent;
        }

        /// <summary>
        /// Rebuilds the flat list and assigns each item its Index in the order ExecuteForAll visits
        /// them; for example, if the roots hold seven items in total, they get Index 0 to 6 and
        /// FlightItemList[i].Index equals i. With a view attached, lines are sorted first, and tree
        /// entries that are TreeViewItem instances are expanded afterwards.
        /// </summary>
        public void BuildFlightItemList()
        {
            // Build list of flight items with back references
            FlightItemList = new List<FlightItem>();

            // Lines are sorted before the indices are assigned, so Index follows the sorted
            // display order.
            if (_imageView != null)
                SortLines();

            // The counter is captured by the lambda and keeps running across roots, so indices are
            // unique over the whole tree, not per mission.
            int index = 0;
            foreach (FlightItem item in FlightItems)
            {
                item.ExecuteForAll((FlightItem flightItem) =>
                {
                    flightItem.Index = index++;
                    FlightItemList.Add(flightItem);
                });
            }

            // Without an attached view only the list and indices are rebuilt; focus and selection
            // are left as they are.
            if (_imageView == null)
                return;

            // Expand all items
            foreach (object item in _imageView.Tree.Items)
            {
                if (item is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsExpanded = true;
                }
            }

            // Focus id and selected item are cleared after each rebuild, so the next selection
            // does not start from an item of the previous list.
            _focusedImageId = "";
            SelectedItem = null;
        }

        /// <summary>
        /// Sorts the children of each Mission entry found in the tree's Items, skipping any other
        /// entry; it dereferences _imageView, which BuildFlightItemList checks for null before
        /// calling it.
        /// </summary>
        private void SortLines()
        {
            foreach (object item in _imageView.Tree.Items)
            {
                if (item is Mission mission)
                {
                    mission.SortChildren();
                }
            }
        }

        /// <summary>
        /// Keeps the view only when it is a UiImageTreeView; any other view is logged and leaves
        /// _imageView null, which disables sorting and expanding.
        /// </summary>
        protected override void OnViewAttached(object view, object? context)
        {
            _imageView = view as UiImageTreeView;
            if (_imageView == null)
            {
                Logger.LogError("Wrong view - we expect a UiImageTreeView here");
                return;
            }
        }

        /// <summary>
        /// Expands the tree view to the focused image from an external event
        /// </summary>
        private void ShowInTreeView()
        {
            // The focused id is read when the event is handled; every pass holding an image with
            // that id gets all its ancestors expanded, while the pass itself is left unchanged.
            var focusedImageId = _projectEventGroup.FocusedImageId.Data;
            foreach (FlightItem item in FlightItems)
            {
                item.ExecuteForAll((FlightItem flightItem) =>
                {
                    if (flightItem is CapturePointPass pass && pass.Images.Values.Any(i => i.UniqueID == focusedImageId))
                    {
                        // Expand all parents
                        FlightItem? parent = flightItem.Parent;
                        // Walks up to the root, so a pass under a line under a mission expands
                        // both the line and the mission.
                        while (parent != null)
                        {
                            parent.IsItemExpanded = true;
                            parent = parent.Parent;
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// We only update if no new image is is set for now in a bit since we quickly switch through the files.
        /// </summary>
        private void OnDelayedFocusEvent(object? sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per burst; the next focus event restarts
            // it.
            _delayedInFocusTimer.Stop();

            // Every capture point pass gets IsInFocus rewritten, true when any of its images has
            // the focused id and false otherwise, so the previously focused pass is cleared in the
            // same sweep.
            var focusedId = _projectEventGroup.FocusedImageId.Data;
            foreach (FlightItem item in FlightItems)
            {
                item.ExecuteForAll((FlightItem flightItem) =>
                {
                    if (flightItem is CapturePointPass pass)
                    {
                        bool inFocus = false;

                        foreach (var image in pass.Images)
                        {
                            if (image.Value.UniqueID == focusedId)
                            {
                                inFocus = true;
                            }
                        }

                        flightItem.IsInFocus = inFocus;
                    }
                }
                );
            }
        }

        /// <summary>
        /// Called with the client id given at subscription; ids without a case are ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kCameraSelectorEvent:
                    {
                        // Camera changes before a project is loaded do nothing; afterwards the
                        // current selection is re-focused on the new camera's image, the
                        // orientation is pushed to all items, and listeners are told.
                        if (_projectEventGroup.IsProjectLoaded.Data)
                        {
                            SetFocusedImageId(SelectedItem);
                            UpdateFlightItemsActiveOrientationAndState();
                            OnFlightItemsSelectedDoneEvent?.Invoke(true);

                            // Signalled directly here, so this path skips the line info refresh
                            // and the tree item deselection done in OnFlightItemsSelectedDone.
                            _projectEventGroup.ImageSelectionChanged.Signal();
                        }
                    }
                    break;
                case (int)EventId.kShowInTreeView:
                    {
                        ShowInTreeView();
                    }
                    break;
                case (int)EventId.kImageInFocusEvent:
                    {
                        // Stop then Start resets the countdown; focus events at 0, 400 and 700 ms
                        // give a single tick at about 1700 ms.
                        if (_delayedInFocusTimer.IsEnabled)
                            _delayedInFocusTimer.Stop();
                        _delayedInFocusTimer.Start();

                        // The orientation update is not debounced; it runs on every focus event
                        // and returns early when the camera is unchanged.
                        UpdateFlightItemsActiveOrientationAndState();
                    }
                    break;
                case (int)EventId.kTagListEvent:
                    {
                        SetupTagMenus();
                    }
                    break;
                case (int)EventId.kShowNotesInfoInTreeViewEvent:
                    {
                        // These cases only re-raise the property change so bindings re-read the
                        // value through the getter.
                        NotifyOfPropertyChange(() => ShowNotesInfo);
                    }
                    break;
                case (int)EventId.kShowTagInfoInTreeViewEvent:
                    {
                        NotifyOfPropertyChange(() => ShowTagInfo);
                    }
                    break;
                case (int)EventId.kShowMoreCameraInfoInTreeViewEvent:
                    {
                        NotifyOfPropertyChange(() => ShowCameraInfo);
                    }
                    break;
                case (int)EventId.kShowLineInfoInTreeViewEvent:
                    {
                        NotifyOfPropertyChange(() => ShowLineInfo);
                    }
                    break;
                case (int)EventId.kShowMarkedAsBadInTreeViewEvent:
                    {
                        NotifyOfPropertyChange(() => ShowMarkedAsBad);
                    }
                    break;
                case (int)EventId.kIsOverlapsLoadedEvent:
                    {
                        NotifyOfPropertyChange(() => IsOverlapsLoaded);
                    }
                    break;
                case (int)EventId.kWorkflowStepEvent:
                    {
                        // Only the Rgb and ColorTransfer steps enable the plus and minus keys; any
                        // other step disables them.
                        var step = _projectEventGroup.WorkflowStep.Data;
                        if (step == WorkflowStepType.Rgb || step == WorkflowStepType.ColorTransfer)
                            _isPlusMinusKeysEnabled = true;
                        else
                            _isPlusMinusKeysEnabled = false;
                    }
                    break;
                case (int)EventId.kAdjustmentsOpen:
                    {
                        NotifyOfPropertyChange(() => IsEnabled);
                    }
                    break;
                case (int)EventId.kEnableMoveUpDownEvent:
                    {
                        NotifyOfPropertyChange(() => IsMoveUpDownEnabled);
                    }
                    break;
            }
        }

        /// <summary>
        /// Public access to trigger highlighting of this list
        /// </summary>
        public void SelectImages(List<string> imageIdList)
        {
            if (FlightItemList == null)
                return;

            Logger.LogDebug($"Select {imageIdList.Count} images");
            SelectedItem = null;

            foreach (FlightItem item in FlightItems)
            {
                // All highlights are cleared first so that only passes matching the list end up
                // highlighted.
                item.SetIsHighLightedForAll(false);
            }

            var activeOrientation = _projectEventGroup.SelectedCamera.Data;
            // Passes are found by the IsCapturePoint flag and then the type test, so only
            // CapturePointPass images change IsSelected.
            var passItems = FlightItemList.Where(f => f.IsCapturePoint);
            foreach (FlightItem item in passItems)
            {
                if (item is CapturePointPass pass)
                {
                    foreach (var image in pass.Images)
                    {
                        var imageData = image.Value;
                        // Every image that does not match gets IsSelected false, so image
                        // selection mirrors the list exactly within the passes.
                        if (imageIdList.Contains(imageData.UniqueID) && image.Value.GetCorrectedCameraOrientation() == activeOrientation)
                        {
                            imageData.IsSelected = true;
                            pass.IsHighLighted = true;
                        }
                        else
                        {
                            imageData.IsSelected = false;
                        }
                    }
                }
            }

            // The done handler runs with a map update, then FocusedImageId is signalled without
            // changing its data so its subscribers re-read it.
            OnFlightItemsSelectedDone(true);

            _projectEventGroup.FocusedImageId.Signal();
        }

        /// <summary>
        /// Works like SelectImages but without the camera orientation test: a pass is highlighted
        /// when an image of any camera has a listed id.
        /// </summary>
        public void SelectCapturePoint(List<string> imageIdList)
        {
            Logger.LogDebug($"Select {imageIdList.Count} images");
            SelectedItem = null;

            foreach (FlightItem item in FlightItems)
            {
                item.SetIsHighLightedForAll(false);
            }

            var activeOrientation = _projectEventGroup.SelectedCamera.Data;
            var passItems = FlightItemList.Where(f => f.IsCapturePoint);
            foreach (FlightItem item in passItems)
            {
                if (item is CapturePointPass pass)
                {
                    foreach (var image in pass.Images)
                    {
                        var imageData = image.Value;
                        if (imageIdList.Contains(imageData.UniqueID))
                        {
                            imageData.IsSelected = true;
                            pass.IsHighLighted = true;
                        }
                        else
                        {
                            imageData.IsSelected = false;
                        }
                    }
                }
            }

            OnFlightItemsSelectedDone(true);

            _projectEventGroup.FocusedImageId.Signal();
        }


        /// <summary>
        /// With excludePoint true only highlighted capture point passes are excluded through
        /// SetIncludeStateForPoint; otherwise each root gets SetIncludedStateForAll with Excluded
        /// and true. The key handler passes the Alt state here, so Alt+minus takes the per-point
        /// path.
        /// </summary>
        public void ExcludeSelected(bool excludePoint)
        {
            if (excludePoint)
            {
                var passItems = FlightItemList.Where(f => f.IsCapturePoint);
                foreach (FlightItem item in passItems)
                {
                    if (item is CapturePointPass pass)
                    {
                        if (pass.IsHighLighted == true)
                        {
                            pass.SetIncludeStateForPoint(FlightItem.IncludedType.Excluded);
                        }
                    }
                }
            }
            else
            {
                foreach (FlightItem item in FlightItems)
                {
                    item.SetIncludedStateForAll(FlightItem.IncludedType.Excluded, true);
                }
            }

            OnFlightItemsSelectedDone(true);
        }

        /// <summary>
        /// Mirrors ExcludeSelected with Included: per highlighted pass when includePoint is true,
        /// otherwise through each root with true as the second argument.
        /// </summary>
        public void IncludeSelected(bool includePoint)
        {
            if (includePoint)
            {
                var passItems = FlightItemList.Where(f => f.IsCapturePoint);
                foreach (FlightItem item in passItems)
                {
                    if (item is CapturePointPass pass)
                    {
                        if (pass.IsHighLighted == true)
                        {
                            pass.SetIncludeStateForPoint(FlightItem.IncludedType.Included);
                        }
                    }
                }
            }
            else
            {
                foreach (FlightItem item in FlightItems)
                {
                    item.SetIncludedStateForAll(FlightItem.IncludedType.Included, true);
                }
            }

            OnFlightItemsSelectedDone(true);
        }

        /// <summary>
        /// We need to go through the entire list of images to tell them (and drawing code) which orientation we are in now.
        /// </summary>
        public void UpdateFlightItemsActiveOrientationAndState()
        {
            if (_projectManager.ActiveCameraSystemConfiguration == null)
                return;

            int cameraConfigId = _projectEventGroup.SelectedCamera.Data;
            var cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraConfigId);
            if (cameraConfiguration == null)
                return;
            if (cameraConfiguration == _currentCameraConfiguration)
                return;
            _currentCameraConfiguration = cameraConfiguration;

            foreach (FlightItem item in FlightItems)
            {
                item.ExecuteForAll((FlightItem flightItem) =>
                {
                    flightItem.ActiveOrientation = cameraConfiguration.Id;
                    flightItem.ChildChanged();
                }
                );
            }
        }

        /// <summary>
        /// Double click let user open up a bigger image view.
        /// </summary>
        public void OnDoubleClick(object? sender, RoutedEventArgs e)
        {
            if (sender is TreeView tree)
            {
                var item = tree.SelectedItem as FlightItem;
                if (item != null)
                {
                    OnFlightItemDoubleClickEvent?.Invoke(item);
                    OnFlightItemsSelectedDone(true);
                }
            }
        }

        /// <summary>
        /// TreeViewItem Selection Changed 
        /// </summary>
        public void OnSelectedItemChanged(object? sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Better or more sure way of obtaining only the item of newly selected item of the focus is 'lost'   
            if (sender is TreeView tree)
            {
                var oldItem = e.OldValue as FlightItem;
                var item = e.NewValue as FlightItem;

                // When the new item is a parent whose highlighted child or grandchild was the old
                // item and the last clicked container is collapsed, the change is dropped
                // entirely, before SelectedItem, events, orientation update and done handling.
                if (oldItem != null && item != null)
                {
                    bool collapsedParentOfNewSelected = ((item is LinePass && item.Children.Where(i => i.IsHighLighted).Contains(oldItem))
                        || (item is Mission && item.Children.Any(i => i.Children.Where(a => a.IsHighLighted).Contains(oldItem)))
                        || (item.Children.Where(i => i.IsHighLighted).Contains(oldItem)));

                    if (_treeViewItem != null && !_treeViewItem.IsExpanded && collapsedParentOfNewSelected)
                        return;
                }

                // Initial presetting
                bool pressedDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                // Despite the names, pressedDown reads Shift and pressedUp reads Ctrl.
                bool pressedUp = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                bool ctrlAlt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
                bool setFocusedImageId = false;

                if (!(pressedDown && pressedUp)) // Clears list when not adding to the list
                {
                    if (pressedDown)
                    {
                        if (oldItem != null && item != null)
                        {
                            // Both ends are included whichever way the user moved; old Index 12
                            // and new Index 5 are swapped to 5 and 12, highlighting items 5 to 12
                            // of the flat list.
                            int first = oldItem.Index;
                            int last = item.Index;
                            if (last < first)
                            {
                                last = oldItem.Index;
                                first = item.Index;
                            }

                            for (int i = first; i <= last; i++)
                            {
                                FlightItemList[i].IsHighLighted = true;
                            }
                        }
                    }
                    else if (!pressedUp)
                    {
                        foreach (FlightItem selectItem in FlightItems)
                        {
                            selectItem.SetIsHighLightedForAll(false);
                        }

                        // The toggle reads IsHighLighted after the clearing loop has run on every
                        // root; SetFocusedImageId then highlights the item's subtree as well.
                        item?.SetIsHighLightedForAll(!item.IsHighLighted);
                        setFocusedImageId = true;
                        SetFocusedImageId(item);
                    }
                }
                // With Shift or Ctrl alone, focus follows the new item only if it is null or
                // highlighted; setFocusedImageId stops a second call on the no-modifier path.
                if (!(pressedDown && pressedUp))
                {
                    if (item == null || item.IsHighLighted == true)
                    {
                        if (!setFocusedImageId)
                            SetFocusedImageId(item);
                    }
                }

                // Alt gives flags 1 and sets _showAllImages; without Alt flags stay 0 and the
                // toggle is reset.
                int flags = 0;
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    flags += FlagShowAllCameras;

                    _showAllImages = true;
                }
                else
                {
                    _showAllImages = false;
                }

                SelectedItem = item;

                OnSelectedFlightItemChangedEvent?.Invoke(oldItem, item, flags);
            }

            // Runs even when the sender is not a TreeView.
            UpdateFlightItemsActiveOrientationAndState();
            OnFlightItemsSelectedDone(true);
        }

        /// <summary>
        /// Ignores non-key arguments and key events already marked handled, and passes the rest to
        /// the KeyEventArgs overload.
        /// </summary>
        public void OnKeyDown(object? sender, RoutedEventArgs e)
        {
            var args = e as KeyEventArgs;
            if (args != null && args.Handled)
                return;

            if (args == null)
                return;
            OnKeyDown(args);
        }

        /// <summary>
        /// Resolves the clicked FlightItem from the element's DataContext and records the nearest
        /// TreeViewItem for later commands. Ctrl+Shift focuses the item and marks the event
        /// handled; Ctrl toggles its highlight and focus; Shift flips its children's expansion; a
        /// plain click on the selected item with Alt requests all cameras.
        /// </summary>
        public void OnMouseDown(object? sender, RoutedEventArgs e)
        {
            // Selecting one image or not
            var args = e as MouseButtonEventArgs;
            if (args == null)
                return;
            var element = args.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            var item = element.DataContext as FlightItem;
            if (item == null)
                return;

            var lctrl = Keyboard.IsKeyDown(Key.LeftCtrl);
            var rctrl = Keyboard.IsKeyDown(Key.RightCtrl);
            var ctrl = lctrl || rctrl;
            var lshft = Keyboard.IsKeyDown(Key.LeftShift);
            var rshft = Keyboard.IsKeyDown(Key.RightShift);
            var shft = lshft || rshft;

            // Recorded before the modifier branches, so every click on a tree item updates it,
            // including plain clicks.
            _treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (ctrl && shft)
            {
                SetFocusedImageId(item);
                args.Handled = true;
            }
            else if (ctrl)
            {
                // Needed since sometimes the event appears to arrive twice - not sure why...
                Logger.LogDebug($"OnMouseDown - with ctrl {args.GetHashCode()}");
                // A repeated delivery with the same args object gives the same hash, so the toggle
                // is applied once; a new click creates new args.
                if (_mouseDownHash != args.GetHashCode())
                {
                    _mouseDownHash = args.GetHashCode();
                    item.SetIsHighLighted(!item.IsHighLighted);

                    if (item.IsHighLighted)
                    {
                        SetFocusedImageId(item);
                    }
                    else
                    {
                        // Removing the highlight also clears the focused image.
                        SetFocusedImageId(null);
                    }

                    OnFlightItemsSelectedDone(true);
                }
            }
            else if (shft)
            {
                foreach (FlightItem child in item.Children)
                {
                    // Each child takes the opposite of the clicked item's expansion rather than
                    // its own: with the item expanded, all its children become collapsed.
                    child.IsItemExpanded = !item.IsItemExpanded;
                }
            }
            else
            {
                // Clicked directly
                if (item == SelectedItem)
                {
                    // Clicked on an already selected node, selecting everything for it
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        // Special case - we must tell that we don't want to use images per line stride
                        OnSelectedFlightItemChangedEvent?.Invoke(SelectedItem, SelectedItem, FlagShowAllCameras);

                        _showAllImages = true;
                        OnFlightItemsSelectedDone(true);
                    }
                }
            }
        }

        /// <summary>
        /// Hash of the last Ctrl-click args; 0 until the first one.
        /// </summary>
        private int _mouseDownHash;
        /// <summary>
        /// Container under the last left or right click; read by the selection guard, footprint
        /// recalculation, ordering commands and the done handler.
        /// </summary>
        private TreeViewItem? _treeViewItem;

        /// <summary>
        /// Only logs the item and element names; it changes no state.
        /// </summary>
        public void OnMouseRightDown(object? sender, RoutedEventArgs e)
        {
            // Selecting one image or not
            var args = e as MouseButtonEventArgs;
            if (args == null)
                return;
            var element = args.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            var item = element.DataContext as FlightItem;
            if (item == null)
                return;

            Logger.LogInformation(item.Name + " " + element.Name + " LeftMouseDown");
        }

        /// <summary>
        /// If the clicked item is not highlighted its container is focused, which in WPF selects it
        /// and runs OnSelectedItemChanged. The menu resource then depends on the number of
        /// highlighted items: more than one opens PopupMenu, otherwise PopupMenuImage, after the
        /// tag menus are rebuilt, at the mouse point.
        /// </summary>
        public void OnPopup(object? sender, RoutedEventArgs e)
        {
            // Selecting one image or not
            var args = e as MouseButtonEventArgs;
            if (args == null)
                return;
            var element = args.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            var item = element.DataContext as FlightItem;
            if (item == null)
                return;

            // Resources are looked up from this view model's own view; the popup is skipped when
            // that view is not a FrameworkElement.
            var mainWindow = this.GetView();
            if (mainWindow is not FrameworkElement mainWindowElement)
                return;

            _treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            // Select where right clicked if it wasn't in selected list
            var isSelected = FlightItemList.Where(i => i.IsHighLighted).Contains(item);
            if (!isSelected && _treeViewItem != null)
            {
                _treeViewItem.Focus();
                e.Handled = true;
            }

            ContextMenu? cm;
            // Counts highlighted items over the whole flat list; exactly one highlighted item, or
            // none, opens the single-image menu.
            if (FlightItemList.Where(i => i.IsHighLighted).Count() > 1)
            {
                if (mainWindowElement.FindResource("PopupMenu") is ContextMenu cm2)
                {
                    SetupTagMenus();
                    cm = cm2;

                    cm.PlacementTarget = sender as UIElement;
                    cm.Placement = PlacementMode.MousePoint;
                    cm.IsOpen = true;
                }
            }
            else
            {
                if (mainWindowElement.FindResource("PopupMenuImage") is ContextMenu cm2)
                {
                    SetupTagMenus();
                    cm = cm2;

                    cm.PlacementTarget = sender as UIElement;
                    cm.Placement = PlacementMode.MousePoint;
                    cm.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Climbs visual parents until a TreeViewItem is found; returns null when the walk reaches
        /// the top without one.
        /// </summary>
        private static TreeViewItem? VisualUpwardSearch(DependencyObject? source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        #region Popup menu commands

        /// <summary>
        /// The menu item's DataContext must be this view model type; the command acts on
        /// SelectedItem, raises the double-click event, runs the done handling and switches the map
        /// to show highlighted images.
        /// </summary>
        public void OnShowImage(object? sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            if (element.DataContext is not UiImageTreeViewModel me)
                return;

            if (me != null)
            {
                var flightItem = me.SelectedItem;
                if (flightItem != null)
                {
                    OnFlightItemDoubleClickEvent?.Invoke(flightItem);
                    OnFlightItemsSelectedDone(true);

                    _projectEventGroup.ShowImagesOnMap.Data = ShowImageOnMap.ShowHilightedImages;
                }
            }
        }

        /// <summary>
        /// Collects overlap ids at the level of SelectedItem: one pass, every pass of a line, or
        /// every pass of every line in a mission; an empty result sends nothing to the project
        /// manager.
        /// </summary>
        public void OnShowOverlaps(object? sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            if (element.DataContext is not UiImageTreeViewModel me)
                return;

            List<int> overlapIds = new();
            if (me.SelectedItem is CapturePointPass capturePointPass)
            {
                AddOverlapIds(capturePointPass, ref overlapIds);
            }
            else if (me.SelectedItem is LinePass linePass)
            {
                foreach (var capturePoint in linePass.CapturePoints.Values)
                {
                    AddOverlapIds(capturePoint, ref overlapIds);
                }
            }
            else if (me.SelectedItem is Mission mission)
            {
                foreach (var lines in mission.Lines.Values)
                {
                    foreach (var capturePoint in lines.CapturePoints.Values)
                    {
                        AddOverlapIds(capturePoint, ref overlapIds);
                    }
                }
            }

            if (overlapIds.Count > 0)
            {
                _projectManager.ShowOverlapsOnMap(overlapIds);
            }
        }

        /// <summary>
        /// Pano passes add their footprint overlap ids; other passes add four ids per image in
        /// forward, backward, right, left order. Ids are appended without removing repeats.
        /// </summary>
        internal static void AddOverlapIds(CapturePointPass capturePoint, ref List<int> overlapIds)
        {
            if (capturePoint is PasPanaCapturePointPass pano)
            {
                overlapIds.AddRange(pano.GetFootprintOverlapIds());
            }
            else
            {
                foreach (var image in capturePoint.Images.Values)
                {
                    overlapIds.Add(image.ForwardOverlap.UniqueId);
                    overlapIds.Add(image.BackwardOverlap.UniqueId);
                    overlapIds.Add(image.RightSidelap.UniqueId);
                    overlapIds.Add(image.LeftSidelap.UniqueId);
                }
            }
        }

        public void OnHideAllOverlaps()
        {
            _projectManager.HideAllOverlaps();
        }

        public void OnApproveOverlaps(object? sender, RoutedEventArgs e)
        {
            // Sets the four overlaps of each image and counts only those that changed; an image
            // whose forward overlap was already approved adds 3.
            int ApproveOverlaps(CapturePointPass capturePoint, bool approve)
            {
                int count = 0;
                foreach (var image in capturePoint.Images.Values)
                {
                    if (image.ForwardOverlap.Approved != approve)
                    {
                        image.ForwardOverlap.Approved = approve;
                        count++;
                    }

                    if (image.BackwardOverlap.Approved != approve)
                    {
                        image.BackwardOverlap.Approved = approve;
                        count++;
                    }

                    if (image.RightSidelap.Approved != approve)
                    {
                        image.RightSidelap.Approved = approve;
                        count++;
                    }

                    if (image.LeftSidelap.Approved != approve)
                    {
                        image.LeftSidelap.Approved = approve;
                        count++;
                    }
                }

                return count;
            }

            // Forward and backward are counted only when present, flagged as pano overlaps and
            // different. Each sidelap container's own Approved is set without counting, and only
            // its inner pano overlaps that change are counted; a right sidelap with three pano
            // overlaps, one already approved, adds 2.
            int ApprovePanaOverlaps(PasPanaCapturePointPass capturePoint, bool approve)
            {
                int count = 0;

                if (capturePoint.ForwardOverlap != null && capturePoint.ForwardOverlap.IsPanaOverlap && capturePoint.ForwardOverlap.Approved != approve)
                {
                    capturePoint.ForwardOverlap.Approved = approve;
                    count++;
                }

                if (capturePoint.BackwardOverlap != null && capturePoint.BackwardOverlap.IsPanaOverlap && capturePoint.BackwardOverlap.Approved != approve)
                {
                    capturePoint.BackwardOverlap.Approved = approve;
                    count++;
                }

                if (capturePoint.RightSidelap != null)
                {
                    capturePoint.RightSidelap.Approved = approve;
                    foreach (var overlap in capturePoint.RightSidelap.Overlaps)
                    {
                        if (overlap.IsPanaOverlap && overlap.Approved != approve)
                        {
                            overlap.Approved = approve;
                            count++;
                        }
                    }
                }

                if (capturePoint.LeftSidelap != null)
                {
                    capturePoint.LeftSidelap.Approved = approve;
                    foreach (var overlap in capturePoint.LeftSidelap.Overlaps)
                    {
                        if (overlap.IsPanaOverlap && overlap.Approved != approve)
                        {
                            overlap.Approved = approve;
                            count++;
                        }
                    }
                }

                return count;
            }

            var element = e.OriginalSource as FrameworkElement;
            if (element == null)
                return;
            if (element.DataContext is not UiImageTreeViewModel me)
                return;

            // Chooses the scope from SelectedItem like OnShowOverlaps, testing each pass for the
            // pano type; approval is always set to true.
            int overlapCount = 0;
            if (me.SelectedItem is CapturePointPass capturePointPass)
            {
                if (capturePointPass is PasPanaCapturePointPass panoPass)
                {
                    overlapCount += ApprovePanaOverlaps(panoPass, true);
                }
                else
                {
                    overlapCount += ApproveOverlaps(capturePointPass, true);
                }
            }
            else if (me.SelectedItem is LinePass linePass)
            {
                foreach (var capturePoint in linePass.CapturePoints.Values)
                {
                    if (capturePoint is PasPanaCapturePointPass panoPass)
                    {
                        overlapCount += ApprovePanaOverlaps(panoPass, true);
                    }
                    else
                    {
                        overlapCount += ApproveOverlaps(capturePoint, true);
                    }
                }
            }
            else if (me.SelectedItem is Mission mission)
            {
                foreach (var lines in mission.Lines.Values)
                {
                    foreach (var capturePoint in lines.CapturePoints.Values)
                    {
                        if (capturePoint is PasPanaCapturePointPass panoPass)
                        {
                            overlapCount += ApprovePanaOverlaps(panoPass, true);
                        }
                        else
                        {
                            overlapCount += ApproveOverlaps(capturePoint, true);
                        }
                    }
                }
            }

            // The message reports changed overlaps only, so it shows 0 when everything was already
            // approved or no pass was selected.
            PopupMessage.ShowOK(-1, "Overlaps", $"Approved {overlapCount} overlaps", () => { });
        }

        /// <summary>
        /// Acts on the DataContext of the last clicked container, not on SelectedItem. The work
        /// runs on the thread pool, and the continuation runs however the work finished, signalling
        /// FootPrintsUpdated and closing the progress bar and activity.
        /// </summary>
        public void OnRecalculateFootprints(object? sender, RoutedEventArgs e)
        {
            if (_treeViewItem != null)
            {
                int id = ActivityMonitor.Start("Recalculating image presentations...");

                var objCount = MultiProgressBar.Create("Calculate Footprints");
                var progress = objCount.AddJob("Calculating footprints");

                // DataContext is a dependency property, so it is read on the calling thread before
                // the work moves to the thread pool.
                object? context = _treeViewItem.DataContext;
                Task.Run(() =>
                {
                    if (context is CapturePointPass capture)
                    {
                        progress.SetMax(capture.Images.Values.Count);

                        foreach (var image in capture.Images.Values)
                        {
                            image.RequestRecalculateFootprint();
                            progress.UpdateProgress(1, "Calculated " + image.NiceName);
                        }
                    }
                    else if (context is LinePass line)
                    {
                        // Images are flattened first so SetMax matches the number of
                        // UpdateProgress(1) steps; a line with 3 capture points of 4 images each
                        // gets max 12 and twelve increments.
                        var images1 = line.CapturePoints.Values.ToList();
                        var images = images1.SelectMany(i => i.Images.Values).ToList();
                        progress.SetMax(images.Count);
                        foreach (var cap in line.CapturePoints.Values)
                        {
                            foreach (var image in cap.Images.Values)
                            {
                                image.RequestRecalculateFootprint();
                                progress.UpdateProgress(1, "Calculated " + image.NiceName);
                            }
                        }
                    }
                    else if (context is Mission mission)
                    {
                        var images1 = mission.Lines.Values.ToList();
                        var images2 = images1.SelectMany(l => l.CapturePoints.Values).ToList();
                        var images = images2.SelectMany(i => i.Images.Values).ToList();
                        progress.SetMax(images.Count);
                        foreach (var lines in mission.Lines.Values)
                        {
                            foreach (var cap in lines.CapturePoints.Values)
                            {
                                foreach (var image in cap.Images.Values)
                                {
                                    image.RequestRecalculateFootprint();
                                    progress.UpdateProgress(1, "Calculated " + image.NiceName);
                                }
                            }
                        }
                    }

                }).ContinueWith((task) =>
                {
                    _projectEventGroup.FootPrintsUpdated.Signal();
                    progress.Close();
                    objCount.Done(false);
                    ActivityMonitor.Done(id);
                });
            }
        }

        /// <summary>
        /// Tags menu
        /// </summary>
        public void OnSetTag(ActionExecutionContext context)
        {
            // The routed event is marked handled so the menu click is not processed again further
            // up.
            var source = context.EventArgs as RoutedEventArgs;
            if (source != null)
            {
                source.Handled = true;
            }

            if (context.Source is MenuItem item)
            {
                // The clicked MenuItem's DataContext is the TagObject built in SetupTagMenus; its
                // Type decides whether the set or the clear menu id goes to the delegate with the
                // tag text.
                var tag = item.DataContext as TagObject;
                if (tag != null)
                {
                    switch (tag.Type)
                    {
                        case TagObject.MenuType.SetTag:
                            _menuDelegate(MainMenuViewModel.MenuId.kMenuSetTag, tag.Tag);
                            break;

                        case TagObject.MenuType.ClearTag:
                            _menuDelegate(MainMenuViewModel.MenuId.kMenuClearTag, tag.Tag);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the image order event for the last clicked capture point, using its image for the
        /// selected camera; the int is cast to ThumbnailOrder.Order.
        /// </summary>
        public void OnOrderImage(int order)
        {
            if (_treeViewItem != null)
            {
                var activeOrientation = _projectEventGroup.SelectedCamera.Data;
                var cam = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);

                if (_treeViewItem.DataContext is CapturePointPass capturePoint)
                {
                    string imageId = capturePoint.GetImage(cam!).UniqueID;
                    OnOrderImageEvent?.Invoke((ThumbnailOrder.Order)order, imageId);
                }
            }
        }
        /// <summary>
        /// Raises the line order event with the line number of the last clicked LinePass; any other
        /// container is ignored.
        /// </summary>
        public void OnOrderLine(int order, bool ascending)
        {
            if (_treeViewItem != null)
            {
                if (_treeViewItem.DataContext is LinePass line)
                {
                    int lineNo = line.LineNo;

                    OnOrderLineEvent?.Invoke(ascending, (ThumbnailOrder.Order)order, lineNo);
                }
            }
        }
        public void OnOrderAllLines(bool ascending)
        {
            OnOrderAllLinesEvent?.Invoke(ascending);
        }

        public void OnClick(object? sender, RoutedEventArgs e)
        {
        }
        #endregion // Popup menu commands
        #region Tag menu

        /// <summary>
        /// Rebuilds both menus from TagList on each call, from the tag list event and before each
        /// popup. Numbering restarts at 1 for each list, so with two tags the set items get keys 1
        /// and 2 and the clear items Shift+1 and Shift+2; the keys are display text here.
        /// </summary>
        public void SetupTagMenus()
        {
            SetTags.Clear();
            ClearTags.Clear();

            var tags = _uiConfigurationEventGroup.TagList.Data;
            int num = 1;
            foreach (var tag in tags)
            {
                SetTags.Add(new TagObject
                {
                    Title = $"Set Tag '{tag}'",
                    ToolTip = $"Set tag '{tag}' on all selected images",
                    Tag = tag,
                    Type = TagObject.MenuType.SetTag,
                    Key = $"{num}"
                });
                num++;
            }

            num = 1;
            foreach (var tag in tags)
            {
                ClearTags.Add(new TagObject
                {
                    Title = $"Clear Tag '{tag}'",
                    ToolTip = $"Clear tag '{tag}' on all selected images",
                    Tag = tag,
                    Type = TagObject.MenuType.ClearTag,
                    Key = $"Shift+{num}"
                });
                num++;
            }

            NotifyOfPropertyChange(() => SetTags);
            NotifyOfPropertyChange(() => ClearTags);
        }

        #endregion // Tag menu

        #region Selection functions

        /// <summary>
        /// Selects all images to be part of calculations and highlighted
        /// </summary>
        public void SelectAll(bool updateOnMap)
        {
            foreach (FlightItem item in FlightItems)
            {
                item.SetIsHighLightedForAll(true);
            }

            OnFlightItemsSelectedDone(updateOnMap);
        }

        /// <summary>
        /// Removes selection of all images to be part of calculations and unhighlight them
        /// </summary>
        public void SelectNone(bool updateOnMap)
        {
            FlightItem.SelectNone();

            OnFlightItemsSelectedDone(updateOnMap);
        }

        /// <summary>
        /// Used only for debugging, counting highlighted items and number of included items
        /// </summary>
        private void OnHighlightChangeDone()
        {
            Logger.LogDebug($"OnHightlightChangeDone");

            int hCount = 0;
            int iCount = 0;
            foreach (var item in FlightItemList)
            {
                if (item.IsHighLighted == true)
                {
                    hCount++;
                }
                if (item.IncludedState == FlightItem.IncludedType.None)
                {
                    iCount++;
                }
            }

            Logger.LogInformation($"Items: {FlightItemList.Count} Selected: {iCount} Highlighted: {hCount}");
        }

        /// <summary>
        /// Visually efect when pointing on a specific image - usually when doing changes on the selected list of images
        /// that affects the underlying color on the map.
        /// </summary>
        private void SetFocusedImageId(FlightItem? selectedItem)
        {
            _focusedImageId = "";

            if (selectedItem != null)
            {
                // We depend on the selected item to determine which capture point to be the focused
                selectedItem.SetIsHighLightedForAll(true);

                if (selectedItem is CapturePointPass pass)
                {
                    var orientation = _projectEventGroup.SelectedCamera.Data;
                    var cameraConfig = FlightItem.CameraSystemConfiguration.Cameras.FirstOrDefault((cam) => cam.Id == orientation);

                    var image = pass.GetImage(cameraConfig!);
                    if (image != null)
                    {
                        _focusedImageId = image.UniqueID;
                    }
                }
            }

            _imageSelection.SetFocusedImage(_focusedImageId);
        }

        public FlightItem? GetSelectedItem()
        {
            return SelectedItem;
        }

        /// <summary>
        /// Linear scan of every capture point pass and its images; returns the first pass holding
        /// the id, or null when nothing matches or the list is not built.
        /// </summary>
        public FlightItem? GetFlightItem(string uniqueId)
        {
            if (FlightItemList == null)
                return null;

            foreach (var item in FlightItemList)
            {
                if (item is CapturePointPass capturePoint)
                {
                    foreach (var image in capturePoint.Images)
                    {
                        if (image.Value.UniqueID == uniqueId)
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// A pass is added once for each of its matching images, so a pass holding two listed ids
        /// appears twice; no match gives an empty list, an unbuilt list gives null.
        /// </summary>
        public List<FlightItem>? GetFlightItems(List<string> uniqueIds)
        {
            if (FlightItemList == null)
                return null;

            List<FlightItem> itemList = new List<FlightItem>();
            foreach (var item in FlightItemList)
            {
                if (item is CapturePointPass capturePoint)
                {
                    foreach (var image in capturePoint.Images)
                    {
                        var imgData = image.Value;
                        if (uniqueIds.Contains(imgData.UniqueID))
                        {
                            itemList.Add(item);
                        }
                    }
                }
            }

            return itemList;
        }
        /// <summary>
        /// Scans each LinePass in the flat list and the images of its direct capture point
        /// children; returns the first line holding the id.
        /// </summary>
        public LinePass? GetLineItem(string uniqueId)
        {
            if (FlightItemList == null)
                return null;

            foreach (var l in FlightItemList)
            {
                if (l is LinePass line)
                {
                    foreach (var capturePoint in line.Children)
                    {
                        if (capturePoint is CapturePointPass cp)
                        {
                            foreach (var image in cp.Images)
                            {
                                if (image.Value.UniqueID == uniqueId)
                                {
                                    return line;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Requesting to open the image editor for the first image in the capture point
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnEditTemplate(object? sender, RoutedEventArgs e)
        {
            // Uses SelectedItem or, when none, the pass holding the focused image, and opens the
            // image for that item's ActiveOrientation from its left raw file path. The rotation
            // adds the logged yaw and the map rotation angle to Rotate0; any exception is logged
            // as a warning and not rethrown.
            try
            {
                var element = e.OriginalSource as FrameworkElement;
                if (element == null)
                    return;
                if (element.DataContext is not UiImageTreeViewModel me)
                    return;

                if (me != null)
                {
                    FlightItem? flightItem = me.SelectedItem;
                    if (flightItem == null)
                    {
                        flightItem = GetFlightItem(_projectEventGroup.FocusedImageId.Data);
                    }

                    if (flightItem is CapturePointPass pass)
                    {
                        var orientation = flightItem.ActiveOrientation;
                        var image = pass.Images.Values.FirstOrDefault(i => i.Configuration.Id == orientation);
                        if (image == null)
                            return;

                        // Only want it to be left raw file
                        var path = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
                        Rotation rot = _projectManager.AddAngleToRotation(Rotation.Rotate0, image.LoggedImage.Position.Yaw + _mapEventGroup.MapRotationAngle.Data);

                        OnOpenImageWindow(image, path, rot, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("OnEditTemplate: Exception: " + ex.Message);
            }
        }

        #endregion // Selection functions

        #region Filter

        /// <summary>
        /// Removes the tag filter from every capture point item and then refreshes the line
        /// summaries.
        /// </summary>
        public void OnClearFilter()
        {
            if (FlightItemList == null)
                return;

            var passItems = FlightItemList.Where(f => f.IsCapturePoint);
            foreach (FlightItem item in passItems)
            {
                item.TagFilter = null;
            }

            UpdateLineInfo();
        }

        /// <summary>
        /// A null or empty list is treated as clearing the filter; otherwise every capture point
        /// item is given a reference to the same list instance.
        /// </summary>
        public void OnSetTagFilter(List<string>? tagList)
        {
            if (FlightItemList == null)
                return;

            if (tagList == null || tagList.Count == 0)
            {
                OnClearFilter();
                return;
            }

            var passItems = FlightItemList.Where(f => f.IsCapturePoint);
            foreach (FlightItem item in passItems)
            {
                item.TagFilter = tagList;
            }

            UpdateLineInfo();
        }

        #endregion // Filter

        #region Helpers

        /// <summary>
        /// Runs the given action on every item of every root through ExecuteForAll.
        /// </summary>
        public void ApplySelectionFilter(Action<FlightItem> func)
        {
            foreach (FlightItem item in FlightItems)
            {
                item.ExecuteForAll(func);
            }
        }

        /// <summary>
        /// All keys are handled by the parent, since it needs to work no matter the focus
        /// </summary>
        public void OnKeyDown(KeyEventArgs args)
        {
            // Held-key repeats are ignored, so one press gives one action.
            if (args.IsRepeat)
                return;

            // Adding keys here, and also doing a list per page
            var key = args.Key == Key.System ? args.SystemKey : args.Key;
            bool alt = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
            // 100 is the no-change value; plus sets 1 to include and minus sets -1 to exclude,
            // only in the Rgb and ColorTransfer steps. Example: Alt+minus during Rgb calls
            // ExcludeSelected(true), excluding each highlighted pass.
            int incl = 100;
            switch (key)
            {
                case Key.OemPlus:
                    if (_isPlusMinusKeysEnabled)
                    {
                        incl = 1;
                        args.Handled = true;
                    }
                    break;
                case Key.OemMinus:
                    if (_isPlusMinusKeysEnabled)
                    {
                        incl = -1;
                        args.Handled = true;
                    }
                    break;
                case Key.A:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        SelectAll(true);
                        args.Handled = true;
                    }
                    break;
                case Key.NumPad0:
                    // NumPad0 alternates between flags 1 and 0, passing the selected item as both
                    // old and new item.
                    if (!_showAllImages)
                    {
                        _showAllImages = true;
                        OnSelectedFlightItemChangedEvent?.Invoke(SelectedItem, SelectedItem, FlagShowAllCameras);
                    }
                    else
                    {
                        _showAllImages = false;
                        OnSelectedFlightItemChangedEvent?.Invoke(SelectedItem, SelectedItem, 0);
                    }
                    OnFlightItemsSelectedDone(true);
                    args.Handled = true;
                    break;
                case Key.D:
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        SelectNone(true);
                        args.Handled = true;
                        // After clearing the selection only items flagged dirty are refreshed.
                        RefreshFlightItems(false);
                    }
                    break;
                default:
                    break;
            }

            if (incl != 100)
            {
                if (incl == 1)
                {
                    IncludeSelected(alt);
                }
                else
                {
                    ExcludeSelected(alt);
                }
            }
        }

        public void OnKeyUp(KeyEventArgs args)
        {
        }

        #endregion // Helpers

        #region FlightItem updates

        /// <summary>
        /// Refreshes all flightItems (since they belong to us as a "view" of the project data) so that colors and better
        /// reflect the project data.
        /// 
        /// Has to be used for example when changing background color.
        /// </summary>
        public void RefreshFlightItems(bool refreshAll)
        {
            // False refreshes only the items in FlightItem.DirtyFlightItems and then clears that
            // set; true refreshes every item of the tree. Both end by updating line summaries.
            if (!refreshAll)
            {
                foreach (var item in FlightItem.DirtyFlightItems)
                {
                    item.UpdateUi();
                    item.ChildChanged();
                }
                // Clearing after the loop means each dirty item is refreshed once, and later
                // refreshes start from an empty set.
                FlightItem.DirtyFlightItems.Clear();
            }
            else
            {
                foreach (FlightItem item in FlightItems)
                {
                    item.ExecuteForAll((FlightItem flightItem) =>
                    {
                        flightItem.UpdateUi();
                        flightItem.ChildChanged();
                    }
                    );
                }
            }

            UpdateLineInfo();
        }

        /// <summary>
        /// Only LinePass entries among the direct children of the roots are updated.
        /// </summary>
        private void UpdateLineInfo()
        {
            foreach (var flightItem in FlightItems)
            {
                foreach (FlightItem child in flightItem.Children)
                {
                    if (child is LinePass line)
                    {
                        line.UpdateInfo();
                    }
                }
            }
        }

        #endregion // FlightItem updates

        #region Update and event handling

        /// <summary>
        /// After each selection change we want to update the view, send out info of what was selected, and also make a copy of the current
        /// flight (like filtering) that is selected.
        /// </summary>
        private void OnFlightItemsSelectedDone(bool updateOnMap)
        {
            // Line summaries are refreshed before listeners are told, so they read the new
            // highlight state. When no flight item is selected, the last clicked container is
            // deselected.
            UpdateLineInfo();
            OnFlightItemsSelectedDoneEvent?.Invoke(updateOnMap);

            _projectEventGroup.ImageSelectionChanged.Signal();

            if (FlightItem.SelectedFlightItems.Count == 0 && _treeViewItem != null)
            {
                _treeViewItem.IsSelected = false;
            }

        }

        #endregion // Update
    }
}
