/*
 * Dispatches main-menu commands for the main window view model to project, selection, ordering,
 * window and test actions, and holds helpers that open or refocus tool windows and finish creating
 * and editing projects. OnMenu switches on the menu id and passes its optional string parameter
 * on, parsing it into an int or bool for the ordering commands. Exit and close first refuse to run
 * while a processing job is active, and they pause thumbnail generation while a save prompt is
 * open, resuming it on cancel. Tool windows are created on first use and then reused through
 * OpenWindowWithModel, which either shows a window or activates and restores the one already open.
 * After an image project is edited, OnImageProjectUpdated renames the old image log, rewrites it
 * from the updated camera configurations and then refreshes the dependent views, footprints and
 * previews in a fixed order.
 */
using ImageEngine;
using iXProcess.EventGroups;
using iXProcess.OrganizeImages;
using iXProcess.Project;
using iXProcess.UiAbout;
using iXProcess.UiGainMapGenerator;
using iXProcess.UiHelp;
using iXProcess.UiImageTree;
using iXProcess.UiLicense;
using iXProcess.UiMap;
using iXProcess.UiMoveFiles;
using iXProcess.UiProject;
using iXProcess.UiProject.ImageProject;
using iXProcess.UiSettings.GlobalSettings;
using Microsoft.EntityFrameworkCore;
using VelvaTo;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Logger = DalveRix.Logging.Logger;
using P1License;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;
using RestoreWindowPlace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TerraLensUserControlLibrary;

#nullable enable
namespace iXProcess.UiMainWindow
{
    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        /// <summary>
        /// Runs as an async void handler, so awaited dialogs give control back to the UI while they
        /// wait, and the caller gets no task to await. The parameter carries submenu data as text,
        /// such as the recent project entry, a tag, a window title, an order value or a direction,
        /// and the plain commands ignore it.
        /// </summary>
        private async void OnMenu(MainMenuViewModel.MenuId menuId, string? parameter)
        {
            switch (menuId)
            {
                case MainMenuViewModel.MenuId.kMenuExit:
                    // With no project loaded there is nothing to save or stop, so exit goes
                    // straight to _terminate.
                    if (_projectLoaded)
                    {
                        // A running processing job blocks exit completely. The user is told to
                        // stop it, and the menu action ends after the message.
                        if (ProcessImagesViewModel.IsJobRunning)
                        {
                            await PopupMessage.Show(UiMessageImages.Error, "Processing in Progress", "Processing is currently running.\nPlease stop it before closing the program.");
                        }
                        else
                        {
                            // Thumbnail generation is paused while the save prompt is open. Only
                            // the Cancel branch resumes it, because Yes and No both end in
                            // _terminate.
                            if (_thumbnailGenerator.IsTaskRunning)
                            {
                                _thumbnailGenerator.Pause();
                            }

                            // The user is asked to save only when CheckFlag returns true. Yes
                            // saves and terminates through SaveAndExit, No terminates without
                            // saving, and Cancel resumes thumbnails and keeps the program running.
                            if (_projectManager.CheckFlag())
                            {
                                await PopupMessage.ShowYesNoCancel(UiMessageImages.None, "Exit", "Do you want to save before exiting?", SaveAndExit, () =>
                                {
                                    _terminate();
                                }, () =>
                                {
                                    _thumbnailGenerator.Resume();
                                });
                            }
                            else
                            {
                                _terminate();
                            }
                        }
                    }
                    else
                    {
                        _terminate();
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuCreateProject:
                    // The create-project dialog is awaited, so this handler does not go on until
                    // the dialog closes.
                    await _windowManager.ShowDialogAsync(_createProjectWindowViewModel);
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenProject:
                    // Open is called with no preset project, while the recent-project case below
                    // passes the menu parameter.
                    OnOpenProjectAsync();
                    break;
                case MainMenuViewModel.MenuId.kMenuRecentProject:
                    OnOpenProjectAsync(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuCloseProject:
                    // Close uses the same job guard and save prompt as exit but ends in
                    // SaveAndClose, so the application stays running with no project open.
                    if (ProcessImagesViewModel.IsJobRunning)
                    {
                        await PopupMessage.Show(UiMessageImages.Error, "Processing in Progress", "Processing is currently running.\nPlease stop it before closing the program.");
                    }
                    else
                    {
                        if (_thumbnailGenerator.IsTaskRunning)
                        {
                            _thumbnailGenerator.Pause();
                        }

                        if (_projectManager.CheckFlag())
                        {
                            // Yes saves before closing and No closes without saving. Cancel only
                            // resumes thumbnail generation and leaves the project open.
                            await PopupMessage.ShowYesNoCancel(UiMessageImages.None, "Close", "Do you want to save before closing?", () =>
                            {
                                SaveAndClose(true);
                            }, () =>
                            {
                                SaveAndClose(false);
                            }, () =>
                            {
                                _thumbnailGenerator.Resume();
                            });
                        }
                        else
                        {
                            SaveAndClose(false);
                        }
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuSaveProject:
                    // Both save commands copy OpenProjectFile into the title bar afterwards and
                    // raise a property change for TitleBar as a whole, so bindings to it read the
                    // value again.
                    _projectManager.SaveProject();
                    TitleBar.OpenProject = _projectManager.OpenProjectFile;
                    NotifyOfPropertyChange(nameof(TitleBar));
                    break;
                case MainMenuViewModel.MenuId.kMenuSaveAsProject:
                    _projectManager.SaveProjectAs();
                    TitleBar.OpenProject = _projectManager.OpenProjectFile;
                    NotifyOfPropertyChange(nameof(TitleBar));
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenSelectedImage:
                    {
                        // An empty focused id means no image is focused, so the user is asked to
                        // select one instead.
                        var focusedId = _projectEventGroup.FocusedImageId.Data;

                        if (focusedId != "")
                        {
                            // The image is looked up in the full set, not the working set. Its
                            // unique id is then used to resolve the left raw file path through the
                            // path analyzer.
                            var selectedImage = _projectManager.FullSet.Images.Values.FirstOrDefault(i => i.UniqueID == focusedId);
                            var path = _projectManager.PathAnalyzer.PathToLeftRawFile(selectedImage.UniqueID);
                            // The view rotation starts from Rotate0 and adds the image's logged
                            // yaw plus the current map rotation angle. For example, a yaw of 90
                            // with a map angle of 45 passes 135 to AddAngleToRotation.
                            var viewRotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, selectedImage.LoggedImage.Position.Yaw + _mapEventGroup.MapRotationAngle.Data);
                            OnOpenImage(selectedImage, path, viewRotation, null);
                        }
                        else
                        {
                            await PopupMessage.Show(UiMessageImages.None, "Adjust image", "Please select an image");
                        }
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuClearDuplicates:
                    OnClearDuplicate();
                    break;
                case MainMenuViewModel.MenuId.kMenuClearPositionApprovals:
                    OnClearPositionApprovals();
                    break;
                case MainMenuViewModel.MenuId.kMenuClearTagsFromAll:
                    OnClearTagsFromAll();
                    break;
                case MainMenuViewModel.MenuId.kMenuClearTags:
                    OnClearTags();
                    break;
                case MainMenuViewModel.MenuId.kMenuSetTag:
                    OnSetTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuClearTag:
                    OnClearTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuSelectTag:
                    OnSelectTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuSelectNotTag:
                    OnSelectNotTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuIncludeAll:
                    OnSetSelectionState();
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeAll:
                    OnClearSelectionState();
                    break;
                case MainMenuViewModel.MenuId.kMenuIncludeSelected:
                    // The bool is false for the plain include and exclude entries and true for the
                    // Point entries below.
                    ImageTreeViewModel.IncludeSelected(false);
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeSelected:
                    ImageTreeViewModel.ExcludeSelected(false);
                    break;
                case MainMenuViewModel.MenuId.kMenuIncludeSelectedPoint:
                    ImageTreeViewModel.IncludeSelected(true);
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeSelectedPoint:
                    ImageTreeViewModel.ExcludeSelected(true);
                    break;
                case MainMenuViewModel.MenuId.kMenuIncludeInsideROI:
                    OnIncludeInsideRoi();
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeOutsideROI:
                    OnExcludeOutsideRoi();
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeBad:
                    OnExcludeBad();
                    break;
                case MainMenuViewModel.MenuId.kMenuSelectAll:
                    ImageTreeViewModel.SelectAll(true);
                    break;
                case MainMenuViewModel.MenuId.kMenuSelectNone:
                    ImageTreeViewModel.SelectNone(true);
                    break;
                case MainMenuViewModel.MenuId.kMenuSelectBad:
                    OnSelectBad();
                    break;
                case MainMenuViewModel.MenuId.kMenuAnalyzeFlightPlan:

                    // Flight-plan analysis starts in the background, and the view switches to the
                    // duplicate tab at once without waiting for the analysis to finish.
                    if (_projectLoaded)
                    {
                        AnalyzeFlightPlanInBackground();
                        GoToDuplicateTab();
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuRefreshWorkingSet:
                    // Refresh applies only while the working set is shown. When the full set is
                    // displayed, the command does nothing.
                    if (_projectLoaded && _showFullSet == false)
                    {
                        OnWorkingSet();
                        GoToDuplicateTab();
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuCalculateOverlap:
                    if (_projectLoaded)
                    {
                        // Outside the CheckingOverlap step the command clears the old overlaps and
                        // moves to the overlap tab. When the workflow is already at
                        // CheckingOverlap, it creates the overlaps instead.
                        if (_projectEventGroup.WorkflowStep.Data != WorkflowStepType.CheckingOverlap)
                        {
                            _projectManager.ClearOverlaps();
                            GoToOverlapTab();
                        }
                        else
                        {
                            _projectManager.CreateOverlaps();
                        }
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuDiskManagement:
                    // Disk management is opened and then passed to HideFloatingWindow, which
                    // registers its view with the application through AddTopWindow.
                    OpenWindowWithModel(_diskManagementViewModel);
                    HideFloatingWindow(_diskManagementViewModel);
                    break;
                case MainMenuViewModel.MenuId.kMenuProperties:
                    // Properties opens the editor that matches the project type. With no project
                    // loaded, or with any other type, nothing opens.
                    if (_projectLoaded && _projectManager.ProjectType == ProjectType.StandardProject)
                    {
                        OpenWindowWithModel(_editProjectViewModel);
                    }
                    else if (_projectLoaded && _projectManager.ProjectType == ProjectType.ImageProject)
                    {
                        OpenWindowWithModel(_editImageProjectViewModel);
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuProjectLog:
                    OpenWindowWithModel(ProjectLogWindow);
                    break;
                case MainMenuViewModel.MenuId.kMenuCheckImages:
                    if (_projectLoaded)
                    {
                        OpenWindowWithModel(_checkImagesViewModel);
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuFindIIQFilesStart:
                    _projectManager.PathAnalyzer.StartAnalysis();
                    break;
                case MainMenuViewModel.MenuId.kMenuFindIIQFilesStop:
                    _projectManager.PathAnalyzer.StopAnalysis();
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenGainMapWindow:
                    // The gain map model is built once, from the application's gain map folder,
                    // and the same instance is reopened afterwards. The move-files, settings,
                    // help, about and license windows use the same create-on-first-use pattern.
                    if (_gainMapWindowViewModel == null)
                    {
                        var gainMapFolder = ((App)Application.Current).GainMapFolder;

                        _gainMapWindowViewModel = new UiGainMapWindowViewModel(_keyboardHandler, "GainMap Manager", gainMapFolder, _convertConfigProvider, _projectManager,
                            _imageSelection, _projectEventGroup);
                    }

                    OpenWindowWithModel(_gainMapWindowViewModel);
                    break;
                case MainMenuViewModel.MenuId.kMenuMoveUnusedIIQFilesStart:
                    if (_moveFilesViewModel == null)
                    {
                        _moveFilesViewModel = new MoveFilesWindowViewModel(_window, _keyboardHandler, _windowManager, _projectManager.MoveIIQFiles, _projectManager,
                            _uiConfigurationEventGroup);
                    }
                    OpenWindowWithModel(_moveFilesViewModel);
                    HideFloatingWindow(_moveFilesViewModel);
                    break;
                case MainMenuViewModel.MenuId.kMenuCreateImageIdLogs:
                    _projectManager.MoveIIQFiles.CreateNewImageIdLogFile();
                    break;
                case MainMenuViewModel.MenuId.kMenuCreateListOfSelecteImages2:
                    CreateListOfSelectedImages2();
                    break;
                case MainMenuViewModel.MenuId.kMenuSettings:
                    if (_globalView == null)
                    {
                        _globalView = new GlobalSettingsViewModel(_keyboardHandler, settingview);
                    }
                    OpenWindowWithModel(_globalView);
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeTag:
                    OnExcludeTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuExcludeNotTag:
                    OnExcludeNotTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kMenuHelp:
                    if (_helpView == null)
                    {
                        _helpView = new UiHelpViewModel(_keyboardHandler);
                    }
                    OpenWindowWithModel(_helpView);
                    break;
                case MainMenuViewModel.MenuId.kMenuAbout:
                    if (_aboutView == null)
                    {
                        _aboutView = new AboutViewModel(_keyboardHandler, _version);
                    }
                    OpenWindowWithModel(_aboutView);
                    break;
                case MainMenuViewModel.MenuId.kMenuLicense:
                    if (_licenseView == null)
                    {
                        _licenseView = new LicenseViewModel(_keyboardHandler);
                    }

                    // The license dialog is told whether a project is open before it shows. It is
                    // awaited, so the feature checks below see any license change made in the
                    // dialog.
                    _licenseView.IsProjectOpen = _projectLoaded;

                    await _windowManager.ShowDialogAsync(_licenseView);

                    var sampleFeatureOK = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.kFeatureSample);
                    var beyondNadirOK = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.kFeatureBeyondNadir);
                    // If either the sample feature or the beyond-nadir feature is unavailable once
                    // the dialog closes, the program terminates.
                    if (!sampleFeatureOK || !beyondNadirOK)
                    {
                        _terminate();
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuOpenLineInfoWindow:
                    OpenLineInfoWindow();
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenImageWindow:
                    OpenImageInfoWindow();
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenWizardWindow:
                    OpenWizardWindow();
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenActivityWindow:
                    OpenActivityMonitorWindow();
                    break;
                case MainMenuViewModel.MenuId.kMenuOpenImageAnalysisWindow:
                    OpenImageAnalysisWindow();
                    break;
                case MainMenuViewModel.MenuId.kMenuGoToTabReflyTab:
                    GoToReflyTab();
                    break;
                case MainMenuViewModel.MenuId.kMenuCloseWindows:
                    {
                        // Every application window is closed except those whose title matches this
                        // window's title. Titles are compared as strings.
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window.Title.ToString() != WindowTitle.ToString())
                            {
                                window.Close();
                            }
                        }
                    }
                    break;
                case MainMenuViewModel.MenuId.kGoToWindow:

                    // The parameter is used as a window title. Each unfocused window with that
                    // title gets focus and is restored if it is minimized.
                    if (parameter != null)
                    {
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (!window.IsFocused && window.Title.ToString() == parameter.ToString())
                            {
                                window.Focus();
                                if (window.WindowState == WindowState.Minimized)
                                {
                                    window.WindowState = WindowState.Normal;
                                }
                            }
                        }
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuDebug1:
                    UpdateImageTreeItems();
                    break;
                case MainMenuViewModel.MenuId.kMenuDebug2:
                    // ExecuteForAll walks each flight item's subtree and calls ChildChanged on
                    // every node it reaches.
                    foreach (var flightItem in ImageTreeViewModel.FlightItems)
                    {
                        flightItem.ExecuteForAll(flightItem => flightItem.ChildChanged());
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuCreateListOfSelecteImages:
                    CreateListOfSelectedImages();
                    break;
                case MainMenuViewModel.MenuId.kMenuRecalculateFootprints:
                    if (_projectLoaded)
                    {
                        RecalculateFootprints();
                    }
                    break;
                case MainMenuViewModel.MenuId.kCreateNewThumbnails:
                    if (_projectLoaded)
                    {
                        CreatePreviewsAgain();
                    }
                    break;
                case MainMenuViewModel.MenuId.kStopNewThumbnails:
                    if (_projectLoaded)
                    {
                        StopCreatingNewPreviews();
                    }
                    break;
                case MainMenuViewModel.MenuId.kResetZoom:
                    _mapEventGroup.ResetZoomEvent.Signal();
                    break;
                case MainMenuViewModel.MenuId.kResetRotation:
                    _mapEventGroup.ResetRotationEvent.Signal();
                    break;
                case MainMenuViewModel.MenuId.kEditMaps:
                    OpenEditMapsWindow();
                    break;
                case MainMenuViewModel.MenuId.kOrderImage:
                    {
                        // The parameter holds the numeric value of a ThumbnailOrder.Order member
                        // as text. For example, "2" is cast to the member whose value is 2.
                        var value = int.Parse(parameter);

                        OrderImage((ThumbnailOrder.Order)value);
                    }

                    break;
                case MainMenuViewModel.MenuId.kOrderLineFront:
                    {
                        // Convert.ToBoolean turns the text into the direction: "True" or "true"
                        // gives ascending, and "False" or a null parameter gives descending.
                        var ascending = Convert.ToBoolean(parameter);

                        OrderLine(ascending, ThumbnailOrder.Order.Front);
                    }

                    break;
                case MainMenuViewModel.MenuId.kOrderLineBack:
                    {
                        var ascending = Convert.ToBoolean(parameter);

                        OrderLine(ascending, ThumbnailOrder.Order.Back);
                    }

                    break;
                case MainMenuViewModel.MenuId.kOrderAllLines:
                    {
                        var ascending = Convert.ToBoolean(parameter);

                        OrderAllLines(ascending);
                    }

                    break;
                case MainMenuViewModel.MenuId.kMenuAddWithTag:
                    OnAddImagesWithTag(parameter);
                    break;
                case MainMenuViewModel.MenuId.kAutoTestProcessing:
                    ProcessImagesViewModel.AutoTest();
                    break;
                case MainMenuViewModel.MenuId.kTestPerformance:
                    ProcessImagesViewModel.TestPerformance(true);
                    break;

                case MainMenuViewModel.MenuId.kTestPerformance1Percent:
                    ProcessImagesViewModel.TestPerformance(false);
                    break;

                case MainMenuViewModel.MenuId.kTestColorBalancing:
                    GlobalColorBalancingViewModel.TestColorBalancing();
                    break;

                case MainMenuViewModel.MenuId.kCreateMapScreenShotAndOpenExplorer:
                    SaveMapSnapshot(true);
                    break;

                case MainMenuViewModel.MenuId.kCreateMapScreenShot:
                    SaveMapSnapshot(false);
                    break;

                case MainMenuViewModel.MenuId.kMenuTest1:
                    // Test1 works as a toggle: one use starts the test and the next stops it. The
                    // flag is set before StartTest and cleared after StopTest.
                    if (_isTestRunning)
                    {
                        StopTest();
                        _isTestRunning = false;
                    }
                    else
                    {
                        _isTestRunning = true;
                        StartTest();
                    }
                    break;
                case MainMenuViewModel.MenuId.kMenuTest2:
                    ProgressBarTest.Run(parameter);
                    break;
                default:
                    // Menu ids with no case here are only logged as a warning, so they do nothing.
                    Logger.LogWarning("Unhandled menu");
                    break;
            }
        }

        /// <summary>
        /// Saves the current map image as a JPEG in a Snapshots folder inside the project folder.
        /// The file name carries the current time down to milliseconds, so snapshots taken in quick
        /// succession get separate files. If the map view model or its snapshot is null, nothing is
        /// saved.
        /// </summary>
        private void SaveMapSnapshot(bool openInExplorer)
        {
            var bitmap = MapViewModel?.GetMapSnapshot();

            if (bitmap != null)
            {
                try
                {
                    var folder = Path.Combine(_projectManager.ProjectFolder, "Snapshots");

                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    var path = Path.Combine(folder, $"Map Snapshot {DateTime.Now:dd-MM-yyy_HH-mm-ss_fff}.jpeg");

                    bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);

                    if (openInExplorer)
                    {
                        // Explorer's /select switch opens the folder with the new file
                        // highlighted. The quotes keep the path whole, because the file name
                        // itself contains spaces.
                        var args = "/select, \"" + path + "\"";

                        Process.Start("explorer.exe", args);
                    }

                }
                catch (Exception e)
                {
                    // Failures while creating the folder, saving the file or starting Explorer all
                    // end here and are only logged, so the menu action does not throw.
                    Logger.LogError("failed saving map snapshot. " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reorders thumbnails through ThumbnailOrder, either for the focused image alone or, in
        /// same-color-type mode, for every image of the same color type at the focused capture
        /// point. Nothing happens until images are loaded on the map, and Forward and Backward are
        /// ignored in same-color-type mode. A null or empty focusedId falls back to the globally
        /// focused image, and if that is empty too, no ordering call is made.
        /// </summary>
        public void OrderImage(ThumbnailOrder.Order order, string? focusedId = null)
        {
            if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
            {
                return;
            }

            if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data && (order == ThumbnailOrder.Order.Forward || (order == ThumbnailOrder.Order.Backward)))
            {
                return;
            }

            if (string.IsNullOrEmpty(focusedId))
            {
                focusedId = _projectEventGroup.FocusedImageId.Data;
            }

            var focusedImages = new List<ImageData>();

            if (focusedId != "")
            {
                // The focused image is searched in the working set. In same-color-type mode its
                // color type decides which images are collected.
                var focusedImage = _projectManager.WorkingSet.Images.Values.FirstOrDefault(i => i.UniqueID == focusedId);
                if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
                {
                    if (ImageTreeViewModel.FlightItemList != null)
                    {
                        foreach (var flightLine in ImageTreeViewModel.FlightItemList)
                        {
                            // Only highlighted, visible items that are CapturePointPass and
                            // contain the focused image contribute. From such a line, every image
                            // sharing the focused image's color type is added, including the
                            // focused image itself.
                            if (flightLine.IsHighLighted && flightLine.IsVisible)
                            {
                                var captureLine = flightLine as CapturePointPass;

                                if (captureLine != null)
                                {
                                    if (captureLine.Images.Any(i => i.Value.UniqueID == focusedId))
                                    {
                                        foreach (var uiImage in captureLine.Images)
                                        {
                                            if (uiImage.Value.Configuration.ColorType == focusedImage.Configuration.ColorType)
                                            {
                                                focusedImages.Add(uiImage.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    focusedImages.Add(focusedImage);
                }

                // If no line matched, the list stays empty and is still handed to ThumbnailOrder.
                ThumbnailOrder.OnOrderImage(focusedImages, order);
            }
        }

        /// <summary>
        /// Orders the thumbnails of a whole line. It needs images loaded on the map and a selected
        /// line item. The images come from the highlighted capture points in same-color-type mode
        /// and from the highlighted images otherwise. A lineNo of 0 means the selected line's
        /// number is used, so callers can either pass a line or rely on the selection.
        /// </summary>
        public void OrderLine(bool ascending, ThumbnailOrder.Order order, int lineNo = 0)
        {
            if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
            {
                return;
            }

            if (SelectedLineItem != null)
            {
                var images = new List<ImageData>();
                if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
                {
                    images = _imageSelection.GetHighlightedCapturePoints(false);
                }
                else
                {
                    images = _imageSelection.GetHighlightedImages(false);
                }

                if (lineNo == 0)
                {
                    lineNo = SelectedLineItem.LineNo;
                }

                ThumbnailOrder.OnOrderLine(images, lineNo, order, ascending);
            }
        }

        /// <summary>
        /// Gathers images the same way as OrderLine but needs no selected line item. It passes only
        /// the direction to OnOrderAllLines.
        /// </summary>
        public void OrderAllLines(bool ascending)
        {
            if (!_projectEventGroup.IsImagesLoadedOnMap.Data)
            {
                return;
            }

            var images = new List<ImageData>();
            if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
            {
                images = _imageSelection.GetHighlightedCapturePoints(false);
            }
            else
            {
                images = _imageSelection.GetHighlightedImages(false);
            }

            ThumbnailOrder.OnOrderAllLines(images, ascending);
        }

        /// <summary>
        /// Saves if asked, then closes the project, its log and the image info view, and clears the
        /// title bar. Saving comes first, while the project is still open.
        /// </summary>
        private void SaveAndClose(bool save)
        {
            if (save)
            {
                _projectManager.SaveProject();
            }

            _projectManager.CloseProject();
            _projectManager.ProjectLog.Close();

            ImageInfoViewModel.OnClose();

            TitleBar.OpenProject = "";
            NotifyOfPropertyChange(nameof(TitleBar));
        }

        /// <summary>
        /// Serves as the Yes action of the exit prompt: it saves, then terminates.
        /// </summary>
        private void SaveAndExit()
        {
            _projectManager.SaveProject();
            _terminate();
        }

        /// <summary>
        /// Shows a tool window or brings an open one to the front. A null model is ignored. An
        /// inactive model is shown through the window manager without awaiting, and an active one
        /// has its view activated and restored if minimized. If an active model has no Window view,
        /// nothing happens.
        /// </summary>
        private void OpenWindowWithModel(UiWindow? viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            System.Windows.Window? window = null;

            if (!(viewModel).IsActive)
            {
                _windowManager.ShowWindowAsync(viewModel);
            }
            else
            {
                window = (viewModel).GetView(null) as System.Windows.Window;

                if (window != null)
                {
                    window.Activate();

                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the model's view with the application through AddTopWindow. It does nothing
        /// when the view is not a Window.
        /// </summary>
        private void HideFloatingWindow(UiWindow viewModel)
        {
            if (((viewModel).GetView(null) is Window window) && (App)Application.Current != null)
            {
                ((App)Application.Current)?.AddTopWindow(window);
            }
        }

        private void OpenLineInfoWindow()
        {
            OpenWindowWithModel(_lineInfoWindow);
        }

        private void OpenImageInfoWindow()
        {
            OpenWindowWithModel(ImageInfoWindow);
            HideFloatingWindow(ImageInfoWindow);
        }

        private void OpenWizardWindow()
        {
            OpenWindowWithModel(WizardWindowModel);
        }

        public void OpenActivityMonitorWindow()
        {
            OpenWindowWithModel(ActivityMonitorViewModel);
        }

        private void OnOpenFilters(UiInfo.UiImageAdjustments.Filters.FiltersWindowViewModel viewModel)
        {
            OpenWindowWithModel(viewModel);
        }

        public void OpenRestore()
        {
            OpenWindowWithModel(RestoreViewModel);
            HideFloatingWindow(RestoreViewModel);
        }

        public void OpenImport()
        {
            OpenWindowWithModel(ImportViewModel);
            HideFloatingWindow(ImportViewModel);
        }

        public void OpenExport()
        {
            OpenWindowWithModel(ExportViewModel);
            HideFloatingWindow(ExportViewModel);
        }

        public void OpenImageAnalysisWindow()
        {
            OpenWindowWithModel(ImageAnalysisWindow);
        }

        public void OpenEditMapsWindow()
        {
            OpenWindowWithModel(EditMapsWindow);
        }

        /// <summary>
        /// Zooms the map only when the tree item for the focused image id is a CapturePointPass.
        /// Any other item type, or no item, leaves the map unchanged.
        /// </summary>
        public void ZoomToFocusedImage()
        {
            var id = _projectEventGroup.FocusedImageId.Data;

            if (ImageTreeViewModel.GetFlightItem(id) is CapturePointPass line)
            {
                MapViewModel.ZoomToActiveImageOfPoint(line);
            }
        }

        /// <summary>
        /// Creates an image project from the input with the format currently selected in the import
        /// format manager, then checks the result. ProjectCreated is raised first, and only while
        /// this window is not yet active, which the code treats as the new-project case.
        /// </summary>
        private void OnCreateImageProject(ImageProjectInput projectInput)
        {
            if (!IsActive)//new project
            {
                ProjectCreated?.Invoke();
            }

            var result = _projectManager.CreateNewImageProject(projectInput, _importFormatManager.SelectedEoFormat);

            // If creation fails, CheckCreateProjectState removes the partly created project file
            // and folder.
            CheckCreateProjectState(result, projectInput.ProjectFile);
        }

        /// <summary>
        /// Applies edits made in the image project dialog. Changed paths are pushed to the project
        /// manager and the image info view. A changed camera system is applied, and then the image
        /// log is rebuilt so every stored image carries its new camera configuration.
        /// </summary>
        private void OnImageProjectUpdated(EditImageProjectViewModel model)
        {
            if (model.PathsUpdated)
            {
                // Only the path strings are passed on, and the project is updated with the
                // dialog's whole path list.
                var imagePaths = new List<string>();
                foreach (var uiImagePath in model.Paths)
                {
                    imagePaths.Add(uiImagePath.Path);
                }

                _projectManager.UpdateProject(imagePaths);
                ImageInfoViewModel.OnUpdatePaths();
                ImageInfoViewModel.NotifyPropertyChanges();
            }

            if (model.CameraSystemSetupWindowViewModel.CameraSystemConfigUpdated)
            {
                _projectManager.UpdateCameraSystemAfterEdit(model.CameraSystemSetupWindowViewModel.CameraSystemViewModel.CameraSystem);

                //Move old image log file and create new
                try
                {
                    // The existing ImageLog.txt is renamed with a timestamp so the rebuilt log
                    // starts empty. If the move fails, for example because there is no old log,
                    // the failure is logged and the rebuild still runs.
                    var oldPath = Path.Combine(_projectManager.FlightPlanFolder, "ImageLog.txt");
                    var newPath = Path.Combine(_projectManager.FlightPlanFolder, $"OldImageLog_{DateTime.Now:dd-MM-yy_HH-mm-ss}.txt");
                    File.Move(oldPath, newPath);
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.LogWarning("Could not move file. " + e.Message);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not move file. " + e.Message);
                }

                //Create new image log
                try
                {
                    // A fresh ImageLog.txt is written with one JSON line for each image in the
                    // full set.
                    var imageLog = new ApplicationLog("ImageLog", _projectManager.FlightPlanFolder, "ImageLog.txt", false, false, true);
                    foreach (var image in _projectManager.FullSet.Images.Values)
                    {
                        // Each image takes the camera in the active configuration whose hardware
                        // serial matches its own, or else keeps the camera it was logged with. A
                        // missing hardware configuration is filled in from the logged one before
                        // this camera replaces the logged configuration.
                        var cameraConfiguration = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(c => c.HwCameraSerial == image.CameraSerialNo)
                            ?? image.LoggedImage.CameraConfiguration;
                        cameraConfiguration.HwCameraConfiguration ??= image.LoggedImage.CameraConfiguration.HwCameraConfiguration;
                        image.LoggedImage.CameraConfiguration = cameraConfiguration;
                        // The preview path is updated against the flight plan folder before
                        // serialization, so the line written holds the current path.
                        image.LoggedImage.UpdatePreviewPath(_projectManager.FlightPlanFolder);
                        imageLog.LogInformation(JsonSerializer.Serialize<BasicLogLineParser.LoggedImage>(image.LoggedImage) ?? "");
                        // The image's parent gets the same camera configuration that was written
                        // to the log.
                        image.Parent.UpdateCameraConfiguration(cameraConfiguration);
                    }
                }
                catch (Exception e)
                {
                    // A failure here stops writing the rest of the log, but the refresh steps
                    // below still run.
                    Logger.LogWarning("Could not serialize ImageData. " + e.Message);
                }

                // After the log is rebuilt, dependent state is refreshed in this order: settings
                // view, geographic names of every tree node, working set, duplicate info,
                // orientation, background flight-plan analysis and footprints.
                _projectSettingsViewModel.Update();

                foreach (var flightItem in ImageTreeViewModel.FlightItems)
                {
                    flightItem.ExecuteForAll(flightItem => flightItem.UpdateGeographicalName());
                }

                OnWorkingSetChanged();

                DuplicateInfoViewModel.OnUsingPhysicalCameraUpdated();

                UpdateGeographicalOrientation();

                AnalyzeFlightPlanInBackground();

                RecalculateFootprints();

                // _forceNewPreviews is true only while CreatePreviewsAgain runs, so later calls
                // see the flag cleared again.
                _forceNewPreviews = true;
                CreatePreviewsAgain();
                _forceNewPreviews = false;
            }
        }

        /// <summary>
        /// Cleans up after a failed creation. For Failed or SameUniqueIdsExist, it deletes the
        /// project file and the folder beside it named like the file without its extension, then
        /// opens the project log window. Other results leave everything in place.
        /// </summary>
        private void CheckCreateProjectState(ProjectManager.OpenProjectState result, string path)
        {
            if (result == ProjectManager.OpenProjectState.Failed || result == ProjectManager.OpenProjectState.SameUniqueIdsExist)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Could not delete old project file " + e.Message);
                    }
                }
                // For example, for Projects\Survey.prj the folder Projects\Survey is removed
                // together with everything in it. Failures to delete are logged and do not stop
                // the steps that follow.
                var directory = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));

                if (Directory.Exists(directory))
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Could not delete old project folder " + e.Message);
                    }
                }

                // The project log window is opened so the user can read what was logged during the
                // failed creation.
                OpenWindowWithModel(ProjectLogWindow);
            }
        }
    }
}
