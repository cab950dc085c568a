/*
 * Holds the main window's user commands and the properties the view binds to. The commands make
 * bulk edits to the inclusion state, duplicate state, position approval and tags of images in the
 * project's full set, and edit tags on highlighted tree items for the selected camera. Most
 * commands change the ImageData records in _projectManager.FullSet.Images and then call
 * RefreshFlightItems so the tree shows the new state. Switching between full and working set runs
 * in a fixed order: GetSelectedItems records highlighted and expanded items by stable keys, the
 * tree or filter is rebuilt, then SetSelectedItems and SetFocusedImage restore them. Filter flags
 * are changed by reading _projectManager.Filter, editing one flag and assigning the whole value
 * back. A timer-driven state machine opens and closes two project files in a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiActivityMonitor;
using iXProcess.UiCameraSelector;
using iXProcess.UiImageInspector;
using iXProcess.UiImageTree;
using iXProcess.UiInfo.UiCheckImagesInfo;
using iXProcess.UiInfo.UiCommentsInfo;
using iXProcess.UiInfo.UiDuplicates;
using iXProcess.UiInfo.UiGlobalColorBalancing;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiImageAdjustments;
using iXProcess.UiInfo.UiImageInfo;
using iXProcess.UiInfo.UiLineInfo;
using iXProcess.UiInfo.UiMapInfo;
using iXProcess.UiInfo.UiMissionInfo;
using iXProcess.UiInfo.UiOverlapsInfo;
using iXProcess.UiInfo.UiPositionInfo;
using iXProcess.UiInfo.UiPreviewsInfo;
using iXProcess.UiInfo.UiProcessImagesInfo;
using iXProcess.UiInfo.UiProjectInfo;
using iXProcess.UiInfo.UiReflyInfo;
using iXProcess.UiInfo.UiRegionOfInterest;
using iXProcess.UiInfo.UiWorkflow;
using iXProcess.UiMap;
using iXProcess.UiProject;
using iXProcess.UiProject.ProjectLog;
using iXProcess.UiSettings;
using iXProcess.UiSettings.ImportExport;
using iXProcess.UiWizard;
using iXProcess.Utils;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiResourceMonitor;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;

namespace iXProcess.UiMainWindow
{
    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        /// <summary>
        /// Excludes every image in the full set that carries the tag, whatever its camera or ROI
        /// state. Images without the tag keep their current inclusion state, so this never includes
        /// anything.
        /// </summary>
        public void OnExcludeTag(string tag)
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                if (entry.Value.Tags.Contains(tag))
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Includes images inside the ROI, but first excludes any image whose logical camera is not
        /// in the active camera system, even if it lies inside the ROI. Images of active cameras
        /// that lie outside the ROI keep their previous state. For example, an image outside the
        /// ROI that was already included stays included.
        /// </summary>
        public void OnIncludeInsideRoi()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                if (!IsCameraInTheActiveCameraSystem(entry.Value))
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
                else if (entry.Value.IsInROI)
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Included;
                }
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Excludes images outside the ROI and images from cameras outside the active camera
        /// system. Images of active cameras inside the ROI are left as they were, so nothing is
        /// newly included.
        /// </summary>
        public void OnExcludeOutsideRoi()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                if (!IsCameraInTheActiveCameraSystem(entry.Value))
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
                else if (!entry.Value.IsInROI)
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Excludes only images whose logged state is Bad. Images with any other logged state keep
        /// their inclusion state. Unlike the other bulk commands, this one refreshes the tree with
        /// false.
        /// </summary>
        public void OnExcludeBad()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                if (entry.Value.LoggedImage.State == BasicLogLineParser.LoggedImageState.Bad)
                {
                    entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(false);
        }

        /// <summary>
        /// Marks every image in the full set excluded, across all missions and cameras, not only
        /// the highlighted ones.
        /// </summary>
        public void OnClearSelectionState()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                entry.Value.IncludedState = FlightItem.IncludedType.Excluded;
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Marks every image in the full set included, including images from cameras outside the
        /// active camera system.
        /// </summary>
        public void OnSetSelectionState()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                entry.Value.IncludedState = FlightItem.IncludedType.Included;
            }
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Resets each image's duplicate state to its enum default.
        /// </summary>
        public void OnClearDuplicate()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                entry.Value.DuplicateState = default;
            }
            UpdateWorkingSet(false);
            // Signalled after every image has been reset, so listeners that read duplicate state
            // see the cleared values.
            _projectEventGroup.DuplicateImagesChanged.Signal();
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Clears the position approval of every image. It does not touch the working set, only
        /// refreshes the tree.
        /// </summary>
        public void OnClearPositionApprovals()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                entry.Value.IsPositionApproved = false;
            }
            RefreshFlightItems(true);
        }

        /// <summary>
        /// Removes all tags from every image in the full set, not just from the highlighted or
        /// visible items.
        /// </summary>
        public void OnClearTagsFromAll()
        {
            foreach (var entry in _projectManager.FullSet.Images)
            {
                entry.Value.ClearTags();
            }
            RefreshFlightItems(false);
        }

        /// <summary>
        /// Matches the image's logical camera to the active camera system by Id alone. For example,
        /// a logical camera with Id 2 passes when any active camera has Id 2.
        /// </summary>
        private bool IsCameraInTheActiveCameraSystem(ImageData image)
        {
            CameraConfiguration camera = image.GetLogicalCameraConfiguration();
            return _projectManager.ActiveCameraSystemConfiguration.Cameras.Any(cam => cam.Id == camera.Id);
        }

        /// <summary>
        /// Clears the tags of the selected camera's image on each highlighted capture point. It has
        /// no project-loaded check, unlike OnSetTag and OnClearTag.
        /// </summary>
        public void OnClearTags()
        {
            int activeOrientation = _projectEventGroup.SelectedCamera.Data;
            // FirstOrDefault yields null when no active camera matches the selected camera id.
            // GetImage then receives that value as it is.
            CameraConfiguration cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);
            foreach (FlightItem item in ImageTreeViewModel.FlightItems)
            {
                // The callback runs for every item ExecuteForAll visits under each top-level
                // entry. Highlighted lines and missions still get UpdateUi, but only capture
                // points change tags.
                item.ExecuteForAll(flightItem =>
                {
                    if (flightItem.IsHighLighted)
                    {
                        if (flightItem is CapturePointPass capturePoint)
                        {
                            ImageData image = capturePoint.GetImage(cameraConfiguration);
                            // GetImage may return null when the capture point has no image for
                            // this camera, so the tag change is skipped for it.
                            image?.ClearTags();
                        }
                        flightItem.UpdateUi();
                    }
                });
            }
            RefreshFlightItems(false);
        }

        /// <summary>
        /// Adds the tag to the selected camera's image on each highlighted capture point. It
        /// returns at once when no project is loaded, before the camera lookup touches the active
        /// camera system.
        /// </summary>
        public void OnSetTag(string tag)
        {
            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
                return;
            }
            int activeOrientation = _projectEventGroup.SelectedCamera.Data;
            CameraConfiguration cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);
            foreach (FlightItem item in ImageTreeViewModel.FlightItems)
            {
                item.ExecuteForAll(flightItem =>
                {
                    if (flightItem.IsHighLighted)
                    {
                        if (flightItem is CapturePointPass capturePoint)
                        {
                            ImageData image = capturePoint.GetImage(cameraConfiguration);
                            image?.AddTag(tag);
                        }
                        flightItem.UpdateUi();
                    }
                });
            }
            RefreshFlightItems(false);
        }

        /// <summary>
        /// Removes the tag from the selected camera's image on each highlighted capture point. It
        /// calls UpdateUi and ChildChanged on each highlighted item and does not call
        /// RefreshFlightItems afterwards.
        /// </summary>
        public void OnClearTag(string tag)
        {
            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
                return;
            }
            int activeOrientation = _projectEventGroup.SelectedCamera.Data;
            CameraConfiguration cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);
            foreach (FlightItem item in ImageTreeViewModel.FlightItems)
            {
                item.ExecuteForAll(flightItem =>
                {
                    if (flightItem.IsHighLighted)
                    {
                        if (flightItem is CapturePointPass capturePoint)
                        {
                            ImageData image = capturePoint.GetImage(cameraConfiguration);
                            image?.RemoveTag(tag);
                        }
                        flightItem.UpdateUi();
                        flightItem.ChildChanged();
                    }
                });
            }
        }

        /// <summary>
        /// Re-applies the current filter while keeping what the user sees. Selection, expansion and
        /// the focused image id are captured before the filter runs again and restored afterwards.
        /// The activity is disposed only at the end, so it spans the whole rebuild.
        /// </summary>
        private void ForceUpdateWorkingSet()
        {
            var activity = new ScopedActivity("Update of working set after check images, duplicates and color balancing...");
            GetSelectedItems();
            // Read before the rebuild, because restoring highlights through SetSelectedItems can
            // change the focused image.
            string focusedImageId = _projectEventGroup.FocusedImageId.Data;
            UpdateWorkingSet(true);
            SetSelectedItems();
            _imageSelection.SetFocusedImage(focusedImageId);
            activity.Dispose();
        }

        /// <summary>
        /// Only a forced call does work: it reads the current filter and assigns it back unchanged,
        /// so whatever the Filter setter does runs again with the same flags. A call with false
        /// only logs a warning and returns.
        /// </summary>
        private void UpdateWorkingSet(bool forceUpdate = false)
        {
            if (forceUpdate)
            {
                FlightItemSet.FilterType filter = _projectManager.Filter;
                _projectManager.Filter = filter;
                return;
            }
            Logger.LogWarning("Refuse to update workingset while workingset is active");
        }

        /// <summary>
        /// Rebuilds the tree roots from every mission in the full set, then rebuilds the flat item
        /// list before the display options are applied. BuildFlightItemList must come first,
        /// because the later steps walk the items it produces.
        /// </summary>
        private void SwitchToFullSet()
        {
            ImageTreeViewModel.FlightItems.Clear();
            foreach (Mission mission in _projectManager.FullSet.Missions)
            {
                ImageTreeViewModel.FlightItems.Add(mission);
            }
            ImageTreeViewModel.BuildFlightItemList();
            UpdateFlightItemsUsePhysicalCameraOrientation();
            FilterModel.ApplyFilter();
            UpdateFlightItemsShowMoreInfo();
            UpdateFlightItemsOkMode(_okMode);
            RefreshFlightItems(false);
            // The ROI and duplicate checkboxes read their state from the project filter, so they
            // are re-notified after the tree is rebuilt.
            NotifyOfPropertyChange(nameof(UseROIFilter));
            NotifyOfPropertyChange(nameof(UseDuplicateFilter));
        }

        /// <summary>
        /// Records highlighted and expanded items by keys that survive a tree rebuild. These keys
        /// are image UniqueID, line UniqueKey, mission Name and line LineNo. The lists are created
        /// anew on each call, so earlier results are dropped. For a highlighted capture point, the
        /// ids of all its images are stored, not only those of the selected camera.
        /// </summary>
        private void GetSelectedItems()
        {
            _selectedImage = new List<string>();
            _selectedLine = new List<string>();
            _selectedMissions = new List<string>();
            _expandedLine = new List<int>();
            _expandedMission = new List<string>();
            foreach (FlightItem item in ImageTreeViewModel.FlightItemList)
            {
                if (item.IsHighLighted)
                {
                    switch (item)
                    {
                        case CapturePointPass capturePoint:
                            foreach (var image in capturePoint.Images)
                            {
                                _selectedImage.Add(image.Value.UniqueID);
                            }
                            break;
                        case LinePass line:
                            _selectedLine.Add(line.UniqueKey);
                            break;
                        case Mission mission:
                            _selectedMissions.Add(mission.Name);
                            break;
                    }
                }
                // Only lines and missions record their expanded state. Capture points are leaves
                // here, so their expansion is not kept.
                if (item.IsItemExpanded)
                {
                    switch (item)
                    {
                        case LinePass line:
                            _expandedLine.Add(line.LineNo);
                            break;
                        case Mission mission:
                            _expandedMission.Add(mission.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all highlights, then re-highlights from the lists filled by GetSelectedItems,
        /// which must run first. A higher selection takes priority: a capture point is restored
        /// only if its parent line was not itself selected, and a line only if no mission was
        /// selected. For example, with mission A and line L5 of mission B both selected, only
        /// mission A is highlighted again.
        /// </summary>
        private void SetSelectedItems()
        {
            FlightItem.SelectNone();
            foreach (FlightItem item in ImageTreeViewModel.FlightItemList)
            {
                switch (item)
                {
                    case CapturePointPass capturePoint:
                        var parentLine = capturePoint.Parent as LinePass;
                        // The match succeeds when any one of the capture point's images was
                        // recorded. A capture point sharing one image id with the old selection is
                        // highlighted in full.
                        if (!_selectedLine.Contains(parentLine.UniqueKey) && capturePoint.Images.Any(i => _selectedImage.Contains(i.Value.UniqueID)))
                        {
                            item.SetIsHighLightedForAll(true);
                        }
                        break;
                    case LinePass line:
                        // Expansion is matched by line number, while selection is matched by
                        // UniqueKey. Lines with the same LineNo in different missions are
                        // therefore all expanded.
                        if (_expandedLine.Contains(line.LineNo))
                        {
                            item.IsItemExpanded = true;
                        }
                        if (_selectedMissions.Count == 0 && _selectedLine.Contains(line.UniqueKey))
                        {
                            item.SetIsHighLightedForAll(true);
                        }
                        break;
                    case Mission mission:
                        if (_expandedMission.Contains(mission.Name))
                        {
                            item.IsItemExpanded = true;
                        }
                        if (_selectedMissions.Contains(mission.Name))
                        {
                            item.SetIsHighLightedForAll(true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Switches between full set and working set. It returns early when the requested mode is
        /// already active, so repeated clicks do not rebuild. The busy cursor and activity are
        /// disposed at the end, so they cover the whole rebuild.
        /// </summary>
        private void EnableFullSet(bool value)
        {
            if (_showFullSet == value)
            {
                Logger.LogDebug("EnableFullSet no change");
                return;
            }
            var busyCursor = new UiBusyCursor();
            var activity = new ScopedActivity(value ? "Build Full Set.." : "Build Working Set..");
            GetSelectedItems();
            string focusedImageId = _projectEventGroup.FocusedImageId.Data;
            // Only the switch to the full set rebuilds the tree roots here. The switch to the
            // working set relies on the filter assignment below.
            if (value)
            {
                SwitchToFullSet();
            }
            // The deselected, duplicate and ROI filters are all cleared on every switch. The
            // export filter is turned on only for the working set: full set gives FilterExported
            // false, working set gives true.
            FlightItemSet.FilterType filter = _projectManager.Filter;
            filter.FilterDeselected = false;
            filter.FilterDuplicates = false;
            filter.FilterROI = false;
            filter.FilterExported = !value;
            _projectManager.Filter = filter;
            // Set before the notifications, so bindings reading ShowFullSet and ShowWorkingSet see
            // the new mode. It is also set before SetSelectedItems, which runs only after the
            // filter has been applied.
            _showFullSet = value;
            NotifyOfPropertyChange(nameof(ShowFullSet));
            NotifyOfPropertyChange(nameof(ShowWorkingSet));
            SetSelectedItems();
            _imageSelection.SetFocusedImage(focusedImageId);
            activity.Dispose();
            busyCursor.Dispose();
        }

        public void OnFullSet()
        {
            EnableFullSet(true);
        }

        public void OnWorkingSet()
        {
            EnableFullSet(false);
        }

        /// <summary>
        /// Sets ShowMap to the opposite of the value passed in, so the caller passes the current
        /// state to toggle it. When the map is hidden, Image is re-notified so the image view binds
        /// to the current viewer image.
        /// </summary>
        public void OnShowMap(bool showMap)
        {
            ShowMap = !showMap;
            if (!ShowMap)
            {
                NotifyOfPropertyChange(() => Image);
            }
        }

        /// <summary>
        /// Collects, across the whole tree whether highlighted or not, the selected camera's image
        /// on each capture point that carries the tag. It hands the list to colour balancing
        /// analysis. The list can be empty when no image has the tag.
        /// </summary>
        public void OnAddImagesWithTag(string tag)
        {
            int activeOrientation = _projectEventGroup.SelectedCamera.Data;
            CameraConfiguration cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);
            var list = new List<ImageData>();
            foreach (FlightItem item in ImageTreeViewModel.FlightItems)
            {
                item.ExecuteForAll(flightItem =>
                {
                    if (flightItem is CapturePointPass capturePoint)
                    {
                        ImageData image = capturePoint.GetImage(cameraConfiguration);
                        if (image != null && image.Tags.Contains(tag))
                        {
                            list.Add(image);
                        }
                    }
                });
            }
            GlobalColorBalancingViewModel.OnAddImagesForAnalysis(list);
        }

        /// <summary>
        /// Ticks every 15 seconds and runs the first step at once instead of waiting for the first
        /// tick. The state starts at 1 so that first call opens the first project.
        /// </summary>
        private void StartTest()
        {
            _testTimer.Tick += OnTest;
            _testTimer.Interval = new TimeSpan(0, 0, 15);
            _testTimer.Start();
            _testState = 1;
            OnTest(this, null);
        }

        /// <summary>
        /// Each tick performs one step of a five-step cycle. The steps are open the first project,
        /// select all, save and close, open the second project, then save and close, after which
        /// the state returns to 1. State 0 stops the timer on the next tick. If either project file
        /// is missing, the timer stops and a message is shown before any step runs.
        /// </summary>
        private async void OnTest(object sender, EventArgs e)
        {
            string firstProject = "C:\\FlightPlans\\20231003_Fagradalsfjall_3000ft\\Projects\\Fagradalsfjall_all.ixproject";
            string secondProject = "C:\\FlightPlans\\Denver_Snow\\280 Camera Calibration\\Projects\\Denver_Snow.ixproject";
            if (!System.IO.File.Exists(firstProject) || !System.IO.File.Exists(secondProject))
            {
                _testTimer.Stop();
                await PopupMessage.Show(-1, "Automatic Test", "This test needs two hardcoded project paths\nPlease edit\niXProcessWindowViewModel.cs OnTest()", null, true);
                return;
            }
            switch (_testState)
            {
                case 0:
                    _testTimer.Stop();
                    break;
                case 1:
                    OnOpenProjectAsync(firstProject);
                    _testState++;
                    break;
                case 2:
                    ImageTreeViewModel.SelectAll(true);
                    _testState++;
                    break;
                case 3:
                    SaveAndClose(false);
                    _testState++;
                    break;
                case 4:
                    OnOpenProjectAsync(secondProject);
                    _testState++;
                    break;
                case 5:
                    SaveAndClose(false);
                    _testState = 1;
                    break;
            }
        }

        /// <summary>
        /// Stops only at the next tick, because OnTest checks for state 0 when the timer fires.
        /// </summary>
        private void StopTest()
        {
            _testState = 0;
        }

        /// <summary>
        /// Yields to the dispatcher at Background priority so queued work of higher priority, such
        /// as rendering and input, can run. It then waits another 50 ms.
        /// </summary>
        private async Task Yield()
        {
            await Dispatcher.Yield(DispatcherPriority.Background);
            await Task.Delay(50);
        }

        /// <summary>
        /// Null while the adjustments view has no viewer model.
        /// </summary>
        public ImageViewModel Image
        {
            get { return ImageAdjustmentsViewModel.AdjustmentViewerViewModel?.Image; }
        }

        public MainMenuViewModel MenuView
        {
            get { return _menu; }
            set
            {
                _menu = value;
                NotifyOfPropertyChange(nameof(MenuView));
            }
        }

        /// <summary>
        /// Settable from outside with no change notification, unlike MenuView.
        /// </summary>
        public UiImageViewerViewModel ImageAdjustmentViewer { get; set; }

        public UiStatusViewModel StatusViewModel { get; private set; }

        public UiMapViewModel MapViewModel { get; private set; }

        public CameraConfigLayoutViewModel CameraSelectorViewModel { get; private set; }

        public WorkflowToolbarViewModel WorkflowToolbarViewModel { get; private set; }

        public UiImageTreeViewModel ImageTreeViewModel { get; private set; }

        public ShowTagsViewModel ShowTagsViewModel { get; }

        public FilterViewModel FilterModel { get; }

        public UiImageInfoViewModel ImageInfoViewModel { get; private set; }

        public UiRoiInfoViewModel ROIFilterInfoViewModel { get; private set; }

        public UiLineInfoViewModel LineInfoViewModel { get; private set; }

        public UiLineInfoViewModel LineInfoViewModel2 { get; private set; }

        public UiImageInfoWindowViewModel ImageInfoWindow { get; private set; }

        public UiWizardWindowViewModel WizardWindowModel { get; private set; }

        public UiActivityMonitorViewModel ActivityMonitorViewModel { get; private set; }

        public ProjectLogWindowViewModel ProjectLogWindow { get; private set; }

        public UiMissionInfoViewModel MissionInfoViewModel { get; private set; }

        public UiProjectInfoViewModel ProjectInfoViewModel { get; private set; }

        public UiDuplicateInfoViewModel DuplicateInfoViewModel { get; private set; }

        public UiWorkflowViewModel WorkflowViewModel { get; private set; }

        public UiOverlapsInfoViewModel OverlapsInfoViewModel { get; private set; }

        public UiCheckImagesInfoViewModel CheckImagesInfoViewModel { get; private set; }

        public UiGlobalColorBalancingViewModel GlobalColorBalancingViewModel { get; private set; }

        public UiProcessImagesInfoViewModel ProcessImagesViewModel { get; private set; }

        public UiCommentsInfoViewModel CommentsInfoViewModel { get; private set; }

        public UiReflyInfoViewModel ReflyInfoViewModel { get; private set; }

        public UiPreviewsInfoViewModel PreviewsInfoViewModel { get; private set; }

        public UiAdjustmentInfoViewModel ImageAdjustmentsViewModel { get; private set; }

        public UiPositionInfoViewModel PositionInfoViewModel { get; private set; }

        public UiMapInfoViewModel MapInfoViewModel { get; private set; }

        public SettingsViewBase SettingsViewModel { get; }

        public ImageAnalysisWindowViewModel ImageAnalysisWindow { get; private set; }

        public TitleBarViewModel TitleBar { get; private set; }

        public WorkflowStepViewModel WorkflowStepModel { get; private set; }

        public ImportExportViewModel RestoreViewModel { get; set; }

        public ImportSettingsViewModel ImportViewModel { get; set; }

        public ExportSettingsViewModel ExportViewModel { get; set; }

        public NewProjectPathViewModel NewProjectPathViewModel { get; set; }

        public ResourceMonitorViewModel ResourceMonitorViewModel { get; set; }

        /// <summary>
        /// Set only raises change notification through the base class when the value changes.
        /// </summary>
        public string MousePositionText
        {
            get { return _mousePositionText; }
            set { Set(ref _mousePositionText, value, nameof(MousePositionText)); }
        }

        public string StatusText
        {
            get { return _statusText; }
            set { Set(ref _statusText, value, nameof(StatusText)); }
        }

        /// <summary>
        /// Read-only, with no notification here, so the view sees a new tooltip only when a change
        /// notification is raised for it.
        /// </summary>
        public string FocusedImageTooltip
        {
            get { return _focusedImageTooltip; }
        }

        public string FocusedImageName
        {
            get { return _focusedImageName; }
            set { Set(ref _focusedImageName, value, nameof(FocusedImageName)); }
        }

        /// <summary>
        /// Also forwards the value to the map view model, which happens even when Set reports no
        /// change.
        /// </summary>
        public bool UpdateMap
        {
            get { return _updateMap; }
            set
            {
                Set(ref _updateMap, value, nameof(UpdateMap));
                MapViewModel.EnableUpdate = value;
            }
        }

        /// <summary>
        /// Starts viewport updating with the arguments 3000 and 0 only when both this value and
        /// UpdateMap are true. In every other case, including true while UpdateMap is false,
        /// updating is stopped.
        /// </summary>
        public bool StartMapUpdate
        {
            get { return _startMapUpdate; }
            set
            {
                Set(ref _startMapUpdate, value, nameof(StartMapUpdate));
                if (value && _updateMap)
                {
                    MapViewModel.StartUpdatingViewport(3000, 0);
                    return;
                }
                MapViewModel.StopUpdatingViewport();
            }
        }

        /// <summary>
        /// The filter is read, one flag is changed and the whole value is assigned back through the
        /// project manager's setter rather than changed in place. The same pattern is used by the
        /// three filter properties below.
        /// </summary>
        public bool UseROIFilter
        {
            get { return _projectManager.Filter.FilterROI; }
            set
            {
                FlightItemSet.FilterType filter = _projectManager.Filter;
                filter.FilterROI = value;
                _projectManager.Filter = filter;
                NotifyOfPropertyChange(nameof(UseROIFilter));
            }
        }

        public bool UseDuplicateFilter
        {
            get { return _projectManager.Filter.FilterDuplicates; }
            set
            {
                FlightItemSet.FilterType filter = _projectManager.Filter;
                filter.FilterDuplicates = value;
                _projectManager.Filter = filter;
                NotifyOfPropertyChange(nameof(UseDuplicateFilter));
            }
        }

        public bool UseDeselectedFilter
        {
            get { return _projectManager.Filter.FilterDeselected; }
            set
            {
                FlightItemSet.FilterType filter = _projectManager.Filter;
                filter.FilterDeselected = value;
                _projectManager.Filter = filter;
                NotifyOfPropertyChange(nameof(UseDeselectedFilter));
            }
        }

        public bool UseExportFilter
        {
            get { return _projectManager.Filter.FilterExported; }
            set
            {
                FlightItemSet.FilterType filter = _projectManager.Filter;
                filter.FilterExported = value;
                _projectManager.Filter = filter;
                NotifyOfPropertyChange(nameof(UseExportFilter));
            }
        }

        /// <summary>
        /// ShowFullSet and ShowWorkingSet are always opposites of the same field. EnableFullSet
        /// raises notifications for both.
        /// </summary>
        public bool ShowFullSet
        {
            get { return _showFullSet; }
        }

        public bool ShowWorkingSet
        {
            get { return !_showFullSet; }
        }

        /// <summary>
        /// Besides storing the mode, it pushes it to the tree items and re-notifies the legend
        /// text, which is derived from _okMode.
        /// </summary>
        private FlightItem.OkModeType OkMode
        {
            get { return _okMode; }
            set
            {
                _okMode = value;
                UpdateFlightItemsOkMode(_okMode);
                NotifyOfPropertyChange(nameof(TreeIndicatorLegend));
            }
        }

        public bool ShowGuide
        {
            get { return _uiConfigurationEventGroup.ShowGuideEvent.Data; }
        }

        public bool ShowTreeIndicatorLegend
        {
            get { return _uiConfigurationEventGroup.ShowTreeViewLegendEvent.Data; }
        }

        /// <summary>
        /// Maps each OK mode to the legend caption shown with the tree indicators. Any mode without
        /// a case falls back to the enum member's name.
        /// </summary>
        public string TreeIndicatorLegend
        {
            get
            {
                switch (_okMode)
                {
                    case FlightItem.OkModeType.Present:
                        return "Missed Images";
                    case FlightItem.OkModeType.Duplicate:
                        return "Duplicates";
                    case FlightItem.OkModeType.Overlap:
                        return "Unresolved Overlaps";
                    case FlightItem.OkModeType.Position:
                        return "Unresolved Attitudes";
                    case FlightItem.OkModeType.CheckImages:
                        return "Problematic Images";
                    case FlightItem.OkModeType.Adjustments:
                        return "Unadjusted Images";
                    case FlightItem.OkModeType.ProcessImages:
                        return "Unprocessed Images";
                    case FlightItem.OkModeType.ColorBalancing:
                        return "Color balanced Images";
                    default:
                        return _okMode.ToString();
                }
            }
        }

        /// <summary>
        /// Only GridLength.Value is stored in the configuration, so the unit type of the length
        /// (pixel, star or auto) is not kept. No change notification is raised for this property.
        /// The same holds for the two widths below.
        /// </summary>
        public GridLength MapViewWidth
        {
            get { return _mapViewWidth; }
            set
            {
                _mapViewWidth = value;
                _uiConfigurationEventGroup.MapSplit.Data = _mapViewWidth.Value;
            }
        }

        public GridLength WorkflowViewWidth
        {
            get { return _workflowViewWidth; }
            set
            {
                _workflowViewWidth = value;
                _uiConfigurationEventGroup.WorkflowSplit.Data = _workflowViewWidth.Value;
            }
        }

        public GridLength ImageTreeViewWidth
        {
            get { return _imageTreeViewWidth; }
            set
            {
                _imageTreeViewWidth = value;
                _uiConfigurationEventGroup.ImageTreeSplit.Data = _imageTreeViewWidth.Value;
            }
        }

        public bool IsImageViewerActive
        {
            get { return ImageInfoWindow.IsActive; }
        }

        public TaskbarItemProgressState ShowProgress
        {
            get { return _showProgress; }
            set { Set(ref _showProgress, value, nameof(ShowProgress)); }
        }

        /// <summary>
        /// A new image item is accepted only while no mission and no line is selected. Otherwise
        /// the value is dropped and the field keeps its old item.
        /// </summary>
        private CapturePointPass SelectedImageItem
        {
            get { return _selectedImageItem; }
            set
            {
                if (SelectedMission == null && SelectedLineItem == null)
                {
                    _selectedImageItem = value;
                    ShowCorrectInfoView();
                }
            }
        }

        /// <summary>
        /// Setting null clears the field but leaves both line info views showing the previous line
        /// and does not switch the info view.
        /// </summary>
        private LinePass SelectedLineItem
        {
            get { return _selectedLineItem; }
            set
            {
                _selectedLineItem = value;
                if (_selectedLineItem != null)
                {
                    LineInfoViewModel.LinePass = _selectedLineItem;
                    LineInfoViewModel2.LinePass = _selectedLineItem;
                    ShowCorrectInfoView();
                }
            }
        }

        /// <summary>
        /// Setting null clears the field without changing the mission info view or the tab.
        /// </summary>
        private Mission SelectedMission
        {
            get { return _selectedMission; }
            set
            {
                _selectedMission = value;
                if (_selectedMission != null)
                {
                    MissionInfoViewModel.Mission = _selectedMission;
                    ShowCorrectInfoView();
                }
            }
        }

        /// <summary>
        /// Does nothing while a workflow step other than the default is active. With a mission
        /// selected it also leaves the tab unchanged. Otherwise it opens the flight item tab when a
        /// line is selected, or else the image info tab.
        /// </summary>
        private void ShowCorrectInfoView()
        {
            if (_projectEventGroup.WorkflowStep.Data != default)
            {
                return;
            }
            if (SelectedMission == null)
            {
                if (SelectedLineItem != null)
                {
                    GoToFlightItemTab();
                    return;
                }
                GoToImageInfoTab();
            }
        }

        /// <summary>
        /// True only when the map mode is to show highlighted images, not for any other display
        /// mode.
        /// </summary>
        public bool ShowHilightedOnMap
        {
            get { return _projectEventGroup.ShowImagesOnMap.Data == ShowImageOnMap.ShowHilightedImages; }
        }
    }
}
