/*
 * Routes selection, workflow and tab navigation in the main window view model to the tree, map,
 * info panels and menus. Selection handlers turn the selected tree item into one of three typed
 * selections, and UpdateImagesOnMap turns the highlight state plus the chosen camera and map mode
 * into a list of image ids for the map. The GoTo methods either change the shared workflow step
 * or, when the step already matches, select its tab. UpdateWorkflow reads that step, sets OkMode
 * and the full-set mode, and picks the tab. Highlight commands change IsHighLighted through the
 * tree's selection filter, and the tag commands merge matching images into the current highlight.
 */
using Caliburn.Micro;
using ImageEngine;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiCameraSelector;
using iXProcess.UiImageTree;
using iXProcess.UiMap;
using iXProcess.UiProject;
using VelvaTo;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Logger = DalveRix.Logging.Logger;
using P1License;
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace iXProcess.UiMainWindow
{
    /// <summary>
    /// Handle events related to changes in selected flightItem
    /// </summary>
    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        /// <summary>
        /// Sets each of the three typed selections from the runtime type of newItem. A property
        /// whose type does not match is set to null, so a selection from an earlier item does not
        /// linger.
        /// </summary>
        private void OnSelectedFlightItemChanged(FlightItem oldItem, FlightItem newItem, int flags)
        {
            if (newItem is Mission mission)
            {
                SelectedMission = mission;
            }
            else
            {
                SelectedMission = null;
            }

            if (newItem is LinePass lineItem)
            {
                SelectedLineItem = lineItem;
            }
            else
            {
                SelectedLineItem = null;
            }

            if (newItem is CapturePointPass imageItem)
            {
                // flags only matters for image points, and only the exact FlagShowAllCameras value
                // turns the mode on. The flag is stored before SelectedImageItem is assigned, so
                // it is already in place once the selection changes; UpdateImagesOnMap reads it.
                if (flags == UiImageTreeViewModel.FlagShowAllCameras)
                {
                    _showAllCamerasOnMapForSelectedItem = true;
                }
                else
                {
                    _showAllCamerasOnMapForSelectedItem = false;
                }

                SelectedImageItem = imageItem;
            }
            else
            {
                SelectedImageItem = null;
            }
        }

        /// <summary>
        /// Redraws the map only on request and logs the time UpdateImagesOnMap took in
        /// milliseconds, so slow redraws on large projects show up in the debug log.
        /// </summary>
        private void OnFlightItemsSelectedDone(bool updateOnMap)
        {
            if (updateOnMap)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                UpdateImagesOnMap();
                stopwatch.Stop();
                Logger.LogDebug($"OnFlightItemsSelectedDone took {stopwatch.ElapsedMilliseconds}ms");
            }
        }

        /// <summary>
        /// Zooms by the clicked item's type: an image point zooms to its active image, a line to
        /// the line, and a mission to the whole project. Any other item type matches no case and
        /// does nothing.
        /// </summary>
        private void OnFlightItemDoubleClicked(FlightItem flightItem)
        {
            switch (flightItem)
            {
                case CapturePointPass imageItem:
                    MapViewModel.ZoomToActiveImageOfPoint(imageItem);
                    break;

                case LinePass lineItem:
                    MapViewModel.ZoomToLine(lineItem);
                    break;

                case Mission _:
                    MapViewModel.ZoomToProject();
                    break;
            }
        }

        /// <summary>
        /// Zooms according to whichever typed selection is set, checked in the order mission, line,
        /// image. When none is set, the double click does nothing.
        /// </summary>
        private void OnCameraSelectorDoubleClick(int id)
        {
            if (SelectedMission != null)
            {
                MapViewModel.ZoomToProject();
            }
            else if (SelectedLineItem != null)
            {
                MapViewModel.ZoomToLine(SelectedLineItem);
            }
            else if (SelectedImageItem != null)
            {
                MapViewModel.ZoomToActiveImageOfPoint(SelectedImageItem);
            }
        }

        private void UpdateFlightItemsUsePhysicalCameraOrientation()
        {
            // The flag is read once and then pushed to every node under every mission, so the
            // whole tree uses the same orientation mode.
            bool usePhysicalOrientation = _projectEventGroup.UsePhysicalCameraOrientation.Data;
            foreach (FlightItem missionItem in ImageTreeViewModel.FlightItems)
            {
                missionItem.ExecuteForAll(flightItem => { flightItem.UsePhysicalCameraOrientation = usePhysicalOrientation; });
            }

            // After the items change, the dependent views are refreshed in turn: active
            // orientation and state in the tree, then the duplicate titles, then the overlap
            // descriptions when the project is not PasPana.
            ImageTreeViewModel.UpdateFlightItemsActiveOrientationAndState();
            DuplicateInfoViewModel.UpdateTitles();
            if (!_projectManager.IsPasPana)
            {
                OverlapsInfoViewModel.UpdateDescriptions(_projectManager.IsPasPana, _projectManager.WorkingSet.Missions.Count > 1, _projectEventGroup.UsePhysicalCameraOrientation.Data);
            }

            // Passing true forces a map redraw, because the image each point shows for the
            // selected camera can depend on the orientation mode.
            OnFlightItemsSelectedDone(true);
        }

        /// <summary>
        /// Sets the same OkMode on every node of every mission tree and calls ChildChanged on each
        /// one, so the tree shows its ok state for the current workflow step.
        /// </summary>
        private void UpdateFlightItemsOkMode(FlightItem.OkModeType okMode)
        {
            foreach (FlightItem missionItem in ImageTreeViewModel.FlightItems)
            {
                missionItem.ExecuteForAll(flightItem =>
                {
                    flightItem.OkMode = okMode;
                    flightItem.ChildChanged();
                });
            }
        }

        /// <summary>
        /// Refreshes the tree first and then redraws the map, so the map works from the refreshed
        /// items. refreshAll is passed on to the tree unchanged.
        /// </summary>
        private void RefreshFlightItems(bool refreshAll = false)
        {
            ImageTreeViewModel.RefreshFlightItems(refreshAll);
            UpdateImagesOnMap();
        }

        private void OnCameraSystemChanged()
        {
            // Called when user changes the camera system in preferences
            if (_projectManager.ActiveCameraSystemConfiguration != null)
            {
                // Builds a new camera selector configuration from the active camera system and the
                // orientation event. All items are then refreshed, because images are looked up
                // per camera.
                CameraSystemConfigViewModel camOrientationConfig = new CameraSystemConfigViewModel(_projectManager.ActiveCameraSystemConfiguration, _projectEventGroup.UsePhysicalCameraOrientation);
                CameraSelectorViewModel.SetCameraSystem(camOrientationConfig);
                RefreshFlightItems(true);
            }
        }

        /// <summary>
        /// Reads the five tree display options once, then copies them onto every node. ChildChanged
        /// is called on each node so the tree redraws it with the new details.
        /// </summary>
        private void UpdateFlightItemsShowMoreInfo()
        {
            bool showLineInfo = _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Data;
            bool showNotesInfo = _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Data;
            bool showTagInfo = _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Data;
            bool showCameraInfo = _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Data;
            bool showMarkedAsBadInfo = _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Data;

            foreach (FlightItem missionItem in ImageTreeViewModel.FlightItems)
            {
                missionItem.ExecuteForAll(flightItem =>
                {
                    flightItem.ShowLineInfo = showLineInfo;
                    flightItem.ShowNotesInfo = showNotesInfo;
                    flightItem.ShowTagInfo = showTagInfo;
                    flightItem.ShowCameraInfo = showCameraInfo;
                    flightItem.ShowMarkedAsBadInfo = showMarkedAsBadInfo;
                    flightItem.ChildChanged();
                });
            }
        }

        private void UpdateImageOnInfoView(FlightItem flightItem)
        {
            // Does nothing until a project is loaded or when no item is given.
            if (!_projectLoaded || flightItem == null)
            {
                return;
            }

            // A line selection is only logged here. Because the image update below applies only to
            // image points, selecting a line or mission leaves the info view as it was.
            if (flightItem.Type == "Line")
            {
                Logger.LogDebug("Line selected");
            }

            int cameraOrientation = _projectEventGroup.SelectedCamera.Data;
            // If no camera matches the selected id, camera is null and no image is found.
            CameraConfiguration camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraOrientation);

            // Example: if camera 3 is selected and the point has no image for it, the image is
            // cleared and the text reads "No image available in position 3". When an image is
            // found, it goes to both the info panel and the info window, and the text is emptied.
            if (flightItem is CapturePointPass pointPass)
            {
                ImageData img = camera != null ? pointPass.GetImage(camera) : null;
                if (img != null)
                {
                    ImageInfoViewModel.Image = img;
                    ImageInfoWindow.Image = img;
                    ImageInfoViewModel.InformationText = "";
                }
                else
                {
                    ImageInfoViewModel.Image = null;
                    ImageInfoViewModel.InformationText = "No image available in position " + cameraOrientation;
                }
            }
        }

        /// <summary>
        /// The ids are first made the current image selection and then drawn as map thumbnails
        /// under the caller's reason. The same 10u value is passed as in UpdateImagesOnMap.
        /// </summary>
        private void OnSomeoneWantsToDisplayImagesOnMap(List<string> imageList, string reason)
        {
            if (!_projectLoaded)
            {
                return;
            }

            _imageSelection.SelectImages(imageList);
            MapViewModel.ShowImageThumbnails(imageList, reason, 10u);
        }

        private void OnSomeoneWantsToDisplayImageFrameOnMap(string imageId)
        {
            if (!_projectLoaded)
            {
                return;
            }

            // A non-empty id turns frame display on; an empty id leaves _showFrame as it is.
            // Either way the id is stored as the focused image and passed to the map and the
            // status bar.
            if (imageId != "")
            {
                _showFrame = true;
            }

            _imageIdInFocus = imageId;

            MapViewModel.ShowImageFocusFramePolygon(imageId);
            UpdateFocusImageNameStatusBarText(imageId);
        }

        /// <summary>
        /// An empty id clears the status bar name. For an id that is not in the working set,
        /// TryGetValue leaves image at null, so the name is cleared as well.
        /// </summary>
        private void UpdateFocusImageNameStatusBarText(string imageId)
        {
            if (imageId == "")
            {
                FocusedImageName = "";
                return;
            }

            // Only the working set is searched, so an image that exists only in the full set shows
            // no name.
            _projectManager.WorkingSet.Images.TryGetValue(imageId, out ImageData image);
            if (image != null)
            {
                FocusedImageName = image.NiceName;
            }
            else
            {
                FocusedImageName = "";
            }
        }

        private void OnSomeoneWantsToOrderImagesOnMap(List<string> imageIdList, string order)
        {
            MapViewModel.OrderImages(imageIdList, order);
        }

        private void OnSomeoneWantsImagePolygonsOnMap(List<string> imageIdList)
        {
            MapViewModel.ShowImagePolygons(imageIdList);
        }

        /// <summary>
        /// Ids with no item in the tree are ignored. For a known item, the item redraws itself, and
        /// its parent is told a child changed so the parent's summary state can update.
        /// </summary>
        private void DuplicateStateDataUpdated(string id)
        {
            FlightItem flightItem = ImageTreeViewModel.GetFlightItem(id);

            if (flightItem != null)
            {
                flightItem.UpdateUi();
                flightItem.Parent?.ChildChanged();
            }
        }

        /// <summary>
        /// Forces Map update from drawn images settings etc...
        /// </summary>
        private void UpdateImagesOnMap()
        {
            // The map is left as it is until a project is loaded.
            if (!_projectLoaded)
            {
                return;
            }

            // The reason is shown with the thumbnails. It stays "Selected" except in export mode,
            // which replaces it with "Working Set".
            string reason = "Selected";
            List<string> list = new List<string>();

            // The selected camera id is resolved once for all points. An id that no configured
            // camera has gives null, and then only the show-all-cameras branch can add images.
            int cameraId = _projectEventGroup.SelectedCamera.Data;
            CameraConfiguration camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraId);

            bool colorBalanceSelection = _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data;

            switch (_projectEventGroup.ShowImagesOnMap.Data)
            {
                case ShowImageOnMap.ShowHilightedImages:
                    // Only items that are both highlighted and visible count, and only image
                    // points add ids. Lines and missions are skipped even when highlighted.
                    if (ImageTreeViewModel.FlightItemList != null)
                    {
                        foreach (FlightItem flightItem in ImageTreeViewModel.FlightItemList)
                        {
                            if (flightItem.IsHighLighted && flightItem.IsVisible)
                            {
                                if (flightItem is CapturePointPass pointPass)
                                {
                                    // The selected point in show-all mode adds the id of every one
                                    // of its images. Camera and included state are not checked
                                    // here.
                                    if (pointPass == SelectedImageItem && _showAllCamerasOnMapForSelectedItem)
                                    {
                                        foreach (KeyValuePair<int, ImageData> img in pointPass.Images)
                                        {
                                            list.Add(img.Value.UniqueID);
                                        }
                                    }
                                    else
                                    {
                                        // In colour-balance mode, every included image of the
                                        // point is shown when its colour type matches the selected
                                        // camera. A selected camera id missing from the
                                        // configuration matches no image here.
                                        if (colorBalanceSelection)
                                        {
                                            foreach (ImageData img in pointPass.Images.Values)
                                            {
                                                if (camera != null && img.Configuration.ColorType == camera.ColorType &&
                                                    img.IncludedState == FlightItem.IncludedType.Included)
                                                {
                                                    list.Add(img.UniqueID);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Default case: one image per point, the one for the
                                            // selected camera. A point with no image for that
                                            // camera adds nothing.
                                            ImageData img = camera != null ? pointPass.GetImage(camera) : null;
                                            if (img != null)
                                            {
                                                list.Add(img.UniqueID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;

                case ShowImageOnMap.ShowImagesMarkedForExport:
                    // Export mode ignores highlighting and visibility. It adds the selected
                    // camera's image for every point whose own included state is Included.
                    if (ImageTreeViewModel.FlightItemList != null)
                    {
                        foreach (FlightItem flightItem in ImageTreeViewModel.FlightItemList)
                        {
                            if (flightItem is CapturePointPass pointPass)
                            {
                                ImageData img = camera != null ? pointPass.GetImage(camera) : null;
                                if (img != null && flightItem.IncludedState == FlightItem.IncludedType.Included)
                                {
                                    list.Add(img.UniqueID);
                                }
                            }
                        }
                    }

                    reason = "Working Set";
                    break;

                // An unknown mode is logged and falls through with an empty list, which is still
                // sent to the map below.
                default:
                    Logger.LogWarning("Unhandled ShowImagesOnMap mode");
                    break;
            }

            // The list is always passed on, even when empty. Example: three highlighted visible
            // points, each with an image for camera 2, and camera 2 selected give three ids with
            // reason "Selected".
            MapViewModel.ShowImageThumbnails(list, reason, 10u);
        }

        private void UpdateWorkflow()
        {
            // The using declaration keeps the busy cursor until the method returns, covering the
            // overlap creation below.
            using var busyCursor = new UiBusyCursor();

            Logger.LogInformation("Workflow changed to " + _projectEventGroup.WorkflowStep.Data);

            // Hide overlap results, when leaving overlap workflow
            if (OkMode == FlightItem.OkModeType.Overlap &&
                _projectEventGroup.WorkflowStep.Data != WorkflowStepType.CheckingOverlap)
            {
                MapViewModel.HideAllOverlaps();
            }

            // Each step sets OkMode and picks its tab. The first two steps enable the full set and
            // the later steps disable it; full-set mode is only changed once a project is loaded.
            switch (_projectEventGroup.WorkflowStep.Data)
            {
                case WorkflowStepType.ProjectRequirements:
                    if (_projectLoaded)
                    {
                        EnableFullSet(true);
                    }

                    OkMode = FlightItem.OkModeType.Present;
                    SetSelectedTab(_projectTab);
                    break;

                case WorkflowStepType.EliminatingOutsideROI:
                    if (_projectLoaded)
                    {
                        EnableFullSet(true);
                    }

                    OkMode = FlightItem.OkModeType.Present;
                    // The GoTo helpers used by some steps find the workflow step already equal to
                    // their own, so they only select the tab. Unlike the direct SetSelectedTab
                    // cases, they select nothing while no images are loaded on the map.
                    GoToRoiTab();
                    break;

                case WorkflowStepType.EliminatingDuplicates:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.Duplicate;
                    SetSelectedTab(_duplicateTab);
                    break;

                case WorkflowStepType.CheckingOverlap:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.Overlap;
                    SetSelectedTab(_overlapsTab);
                    // Overlaps are recalculated when the working set has pending changes or no
                    // overlaps exist yet. Otherwise the overlaps from the previous visit are
                    // reused.
                    if (_projectManager.ChangesToWorkingSet.Count > 0 || _projectManager.Overlaps.Count == 0)
                    {
                        _projectManager.CreateOverlaps();
                    }

                    break;

                case WorkflowStepType.CheckingRollPitch:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.Position;
                    GoToPositionTab();
                    break;

                case WorkflowStepType.CheckingImages:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.CheckImages;
                    GoToCheckImageTab();
                    break;

                case WorkflowStepType.ColorBalancing:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.ColorBalancing;
                    GoToColorBalancingTab();
                    break;

                case WorkflowStepType.Adjustments:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.Adjustments;
                    GoToAdjustmentsTab();
                    break;

                case WorkflowStepType.ReportAndExport:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.Present;
                    SetSelectedTab(_reportTab);
                    break;

                case WorkflowStepType.ProcessImages:
                    if (_projectLoaded)
                    {
                        EnableFullSet(false);
                    }

                    OkMode = FlightItem.OkModeType.ProcessImages;
                    SetSelectedTab(_processImageTab);
                    break;

                default:
                    // An unknown step sets the filter so that duplicates and exported images are
                    // filtered out while ROI and deselected images are not, and the tree shows
                    // present/missing state.
                    SetWorkingSetFilter(false, true, false, true);
                    OkMode = FlightItem.OkModeType.Present;
                    break;
            }
        }

        private void SetWorkingSetFilter(bool roi, bool duplicate, bool deselected, bool exported)
        {
            // The filter is read, its four flags changed, and then assigned back through the
            // Filter property, so the project manager's setter receives the new settings.
            FlightItemSet.FilterType filter = _projectManager.Filter;
            filter.FilterROI = roi;
            filter.FilterDuplicates = duplicate;
            filter.FilterDeselected = deselected;
            filter.FilterExported = exported;
            _projectManager.Filter = filter;
            // Notify computed values, need to update checkbox in UI
            NotifyOfPropertyChange("UseDuplicateFilter");
            NotifyOfPropertyChange("UseROIFilter");
            NotifyOfPropertyChange("UseDeselectedFilter");
            NotifyOfPropertyChange("UseExportFilter");
        }

        /// <summary>
        /// Update status of exclude Outside ROI menu item.
        /// </summary>
        /// <param name="value">New value of ROI enabled</param>
        private void UpdateIsROIEnabled(bool value)
        {
            // Also update the ROI menu item in the main menu
            WorkflowToolbarViewModel.IsROIEnabled = value;
            // Sets the toolbar and the main menu from the same value, so the two ROI controls
            // never disagree.
            _menu.IsROIEnabled = value;
        }

        private void UpdateImageAndLineInfo()
        {
            // Camera names and GSD text are refreshed only once a project is loaded, but the
            // selection is rebuilt in either case.
            if (_projectLoaded)
            {
                LineInfoViewModel.UpdateCameraName();
                LineInfoViewModel2.UpdateCameraName();
                ImageInfoViewModel.NotifyGSDPropertyChanges();
            }

            try
            {
                List<ImageData> imagesNow = new List<ImageData>();
                if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
                {
                    // In this mode we don't got the selected position, thus we must get all of the CapturePointPass
                    imagesNow = _imageSelection.GetHighlightedCapturePoints(false);
                }
                else
                {
                    imagesNow = _imageSelection.GetHighlightedImages(false, false);
                }

                // The tree's selection is cleared and then rebuilt from the ids of the images
                // found above. If either step throws, the error is logged as a warning and the
                // tree keeps whatever state it was left in.
                ImageTreeViewModel.SelectNone(true);
                ImageTreeViewModel.SelectImages(imagesNow.Select(i => i.UniqueID).ToList());
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not refresh map after recalculating footprints. " + e.Message);
            }
        }

        /// <summary>
        /// Select process at top level
        /// </summary>
        private void GoToProcessTab()
        {
            // Every workflow GoTo method follows this pattern: nothing happens while no images are
            // on the map. A different current step is changed to the target step, and when the
            // step already matches, only its tab is selected.
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.ProcessImages)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ProcessImages;
            }
            else
            {
                SetSelectedTab(_processImageTab);
            }
        }

        /// <summary>
        /// Select reports at top level
        /// </summary>
        public void GoToReportTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.ReportAndExport)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ReportAndExport;
            }
            else
            {
                SetSelectedTab(_reportTab);
            }
        }

        /// <summary>
        /// Select duplicates info under overlaps
        /// </summary>
        public void GoToDuplicateTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.EliminatingDuplicates)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.EliminatingDuplicates;
            }
            else
            {
                SetSelectedTab(_duplicateTab);
            }
        }

        /// <summary>
        /// Select project/project requirements at top level
        /// </summary>
        public void GoToProjectTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.ProjectRequirements)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ProjectRequirements;
            }
            else
            {
                SetSelectedTab(_projectTab);
            }
        }

        /// <summary>
        ///  Select ROI info under overlaps
        /// </summary>
        public void GoToRoiTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.EliminatingOutsideROI)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.EliminatingOutsideROI;
            }
            else
            {
                SetSelectedTab(_roiTab);
            }
        }

        /// <summary>
        /// Select position under overlaps
        /// </summary>
        public void GoToPositionTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.CheckingRollPitch)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.CheckingRollPitch;
            }
            else
            {
                SetSelectedTab(_positionTab);
            }
        }

        /// <summary>
        /// Select previews under overlaps
        /// </summary>
        public void GoToPreviewsTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            SetSelectedTab(_previewsTab);
        }

        /// <summary>
        /// Select check images under overlaps
        /// </summary>
        public void GoToCheckImageTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.CheckingImages)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.CheckingImages;
            }
            else
            {
                SetSelectedTab(_checkImageTab);
            }
        }

        /// <summary>
        /// Select mission color balancing under overlaps
        /// </summary>
        public void GoToColorBalancingTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.ColorBalancing)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ColorBalancing;
            }
            else
            {
                SetSelectedTab(_colorBalanceTab);
            }
        }

        /// <summary>
        /// Select adjustments under overlaps
        /// </summary>
        public void GoToAdjustmentsTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.Adjustments)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.Adjustments;
            }
            else
            {
                SetSelectedTab(_adjustmentsTab);
            }
        }

        /// <summary>
        /// Select map tab at top level
        /// </summary>
        public void GoToMapTab()
        {
            SetSelectedTab(_mapTab);
        }

        /// <summary>
        /// Select image/lineInfo tab at top level
        /// </summary>
        public void GoToFlightItemTab()
        {
            if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.EliminatingOutsideROI)
            {
                if (SelectedLineItem != null)
                {
                    GoToLineInfoTab();
                }
                else
                {
                    GoToImageInfoTab();
                }
            }
        }

        /// <summary>
        /// Select line info tab at top level
        /// </summary>
        public void GoToLineInfoTab()
        {
            SetSelectedTab(_lineTab);
        }

        /// <summary>
        /// Select image info tab at top level
        /// </summary>
        public void GoToImageInfoTab()
        {
            SetSelectedTab(_imageTab);
        }

        /// <summary>
        /// Select overlap steps at top level
        /// </summary>
        public void GoToOverlapTab()
        {
            if (!IsWorkflowNavigationEnabled)
            {
                return;
            }

            if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.CheckingOverlap)
            {
                _projectEventGroup.WorkflowStep.Data = WorkflowStepType.CheckingOverlap;
            }
            else
            {
                SetSelectedTab(_overlapsTab);
            }
        }

        /// <summary>
        /// Select comment tab at top level
        /// </summary>
        public void GoToCommentsTab()
        {
            SetSelectedTab(_commentTab);
        }

        /// <summary>
        /// Select refly tab at top level
        /// </summary>
        public void GoToReflyTab()
        {
            SetSelectedTab(_reflyTab);
        }

        /// <summary>
        /// Show the common project tabs, that will be similar at all workflow steps
        /// </summary>
        public bool ShowCommonTabs
        {
            get => TabGroupNo == TabGroup.CommonTabNo;
            set { TabGroupNo = TabGroup.CommonTabNo; }
        }

        /// <summary>
        /// Show tabs for requested step of workflow
        /// </summary>
        public bool ShowWorkflowTabs
        {
            get => TabGroupNo == TabGroup.WorkflowTabNo;
            set { TabGroupNo = TabGroup.WorkflowTabNo; }
        }

        /// <summary>
        /// Only possible to navigate workflow, when images are loaded on the map
        /// </summary>
        private bool IsWorkflowNavigationEnabled
        {
            // Read on every call from the shared event, so navigation is enabled as soon as images
            // are reported as loaded on the map.
            get { return _projectEventGroup.IsImagesLoadedOnMap.Data; }
        }

        /// <summary>
        /// Show and hide the sets of tabs belonging to the two chains
        /// </summary>
        private TabGroup TabGroupNo
        {
            get { return _tabGroup; }
            // Both Show properties are computed from this one field, so both are notified on every
            // change, which keeps exactly one group visible.
            set
            {
                _tabGroup = value;
                NotifyOfPropertyChange("ShowCommonTabs");
                NotifyOfPropertyChange("ShowWorkflowTabs");
            }
        }

        /// <summary>
        /// With either Shift key held, the current highlight is kept and the next command adds to
        /// it. Without Shift, all highlighting is cleared first.
        /// </summary>
        private void ClearIfNotShift()
        {
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                ImageTreeViewModel.ApplySelectionFilter(item => { item.IsHighLighted = false; });
            }
        }

        /// <summary>
        /// Highlights items whose name contains "Center". string.Contains compares
        /// case-sensitively, so "center" does not match. The Front, Back, Left and Right commands
        /// below work the same way with their own words.
        /// </summary>
        public void OnNadir()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.Name.Contains("Center"))
                {
                    item.IsHighLighted = true;
                }
            });
        }

        public void OnFront()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.Name.Contains("Front"))
                {
                    item.IsHighLighted = true;
                }
            });
        }

        public void OnBack()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.Name.Contains("Back"))
                {
                    item.IsHighLighted = true;
                }
            });
        }

        public void OnLeft()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.Name.Contains("Left"))
                {
                    item.IsHighLighted = true;
                }
            });
        }

        public void OnRight()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.Name.Contains("Right"))
                {
                    item.IsHighLighted = true;
                }
            });
        }

        /// <summary>
        /// Highlights items whose included state is Included. The next command does the same for
        /// Excluded; items in any other state are highlighted by neither.
        /// </summary>
        public void OnSelected()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.IncludedState == FlightItem.IncludedType.Included)
                {
                    item.IsHighLighted = true;
                }
            });
        }

        public void OnUnSelected()
        {
            ClearIfNotShift();
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                if (item.IncludedState == FlightItem.IncludedType.Excluded)
                {
                    item.IsHighLighted = true;
                }
            });
        }

        /// <summary>
        /// The clear-all and select-all commands ignore Shift and set the highlight of every item
        /// the filter visits.
        /// </summary>
        public void OnClearAll()
        {
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                item.IsHighLighted = false;
            });
        }

        public void OnSelectedAll()
        {
            ImageTreeViewModel.ApplySelectionFilter(item =>
            {
                item.IsHighLighted = true;
            });
        }

        /// <summary>
        /// The inside-region and outside-region commands only clear the highlight when Shift is not
        /// held; they select no items.
        /// </summary>
        public void OnInsideRegion()
        {
            ClearIfNotShift();
        }

        public void OnOutsideRegion()
        {
            ClearIfNotShift();
        }

        public string RegionTolerance
        {
            get => _regionTolerance.ToString();
            set
            {
                // int.TryParse sets _regionTolerance to 0 when the text is not a whole number.
                // Example: typing "abc" stores 0, and after the notification the box shows "0".
                int.TryParse(value, out _regionTolerance);
                NotifyOfPropertyChange("RegionTolerance");
            }
        }

        /// <summary>
        /// These two commands only set the shared map mode, which UpdateImagesOnMap reads when it
        /// picks between the highlighted images and the images marked for export.
        /// </summary>
        public void OnShowHilightedOnMap()
        {
            _projectEventGroup.ShowImagesOnMap.Data = ShowImageOnMap.ShowHilightedImages;
        }

        public void OnShowMarkedForExportOnMap()
        {
            _projectEventGroup.ShowImagesOnMap.Data = ShowImageOnMap.ShowImagesMarkedForExport;
        }

        /// <summary>
        /// Finds working-set images whose tags contain tag and adds them to the current highlight,
        /// keeping what was highlighted before. The not-tag and bad-image commands below build
        /// their lists the same way.
        /// </summary>
        public void OnSelectTag(string tag)
        {
            List<string> ids = _projectManager.WorkingSet.Images.Values.Where(i => i.Tags.Contains(tag)).Select(i => i.UniqueID).ToList();
            AddImagesToSelection(ids);
        }

        public void OnSelectNotTag(string tag)
        {
            List<string> ids = _projectManager.WorkingSet.Images.Values.Where(i => !i.Tags.Contains(tag)).Select(i => i.UniqueID).ToList();
            AddImagesToSelection(ids);
        }

        public void OnSelectBad()
        {
            // An image counts as bad when its logged state is Bad.
            List<string> ids = _projectManager.WorkingSet.Images.Values.Where(i => i.LoggedImage.State == BasicLogLineParser.LoggedImageState.Bad).Select(i => i.UniqueID).ToList();
            AddImagesToSelection(ids);
        }

        /// <summary>
        /// The passed list is extended in place with the ids highlighted now, so callers pass a
        /// list built only for this call. Example: ids [a, b] with [b, c] already highlighted
        /// become [a, b, b, c], and Distinct reduces them to a, b and c before they are selected.
        /// </summary>
        private void AddImagesToSelection(List<string> list)
        {
            List<string> selected = _imageSelection.GetHighlightedImageIds();
            list.AddRange(selected);
            List<string> newSelection = new List<string>(list.Distinct());
            _imageSelection.SelectImages(newSelection);
        }

        public void OnExcludeNotTag(string tag)
        {
            // Runs over the full set rather than the working set, so images currently filtered out
            // are excluded as well. Images that carry the tag keep their current state and are
            // never re-included here.
            foreach (KeyValuePair<string, ImageData> pair in _projectManager.FullSet.Images)
            {
                if (!pair.Value.Tags.Contains(tag))
                {
                    pair.Value.IncludedState = FlightItem.IncludedType.Excluded;
                }
            }

            // The working set is rebuilt from the changed states first, and then every tree item
            // is refreshed and the map redrawn from that new set.
            UpdateWorkingSet(false);
            RefreshFlightItems(true);
        }
    }
}
