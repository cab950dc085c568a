/*
 * Drives the main window's view lifecycle, its keyboard hotkeys, action dispatch and project
 * opening. When the view loads, it builds the title bar with a close callback. That callback
 * refuses to close while processing runs, pauses thumbnail generation and may offer to save before
 * it terminates. OnKeyDown turns a key plus the Ctrl, Shift and Alt state into tab changes, tag
 * assignment or selection, thumbnail ordering or tool windows, and marks each key it consumes as
 * handled. Activity monitor callbacks enqueue messages into the project event group's shared queue
 * under a lock, signal the queue, then post the message to the status text. Opening a project goes
 * through the project manager: success refreshes the title bar, and a wrong path opens the
 * new-path dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.ThumbnailBatchEngine;
using iXProcess.UiAbout;
using iXProcess.UiActivityMonitor;
using iXProcess.UiCommon;
using iXProcess.UiDiskManagement;
using iXProcess.UiMap;
using iXProcess.UiProject;
using iXProcess.UiWizard;
using VelvaTo.FlightManagement.TerralensExtension;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiResourceMonitor;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiMainWindow
{
    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        #region Functions

        private void OpenProjectOnDoubleClick(string path)
        {
            // OnOpenProjectAsync is async void, so this returns as soon as the first await is
            // reached, and the project finishes opening later.
            OnOpenProjectAsync(path);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
        }

        protected override void OnViewLoaded(object view)
        {
            // The lambda runs when the title bar asks to close the window. It ends in one of three
            // ways: it refuses to close, it shows a save prompt and lets the prompt's buttons
            // decide, or it calls _terminate directly.
            TitleBar = new TitleBarViewModel(this, () =>
                {
                    if (_projectLoaded)
                    {
                        // A running processing job blocks closing outright. This check comes
                        // first, so nothing is paused and _terminate is not reached.
                        if (ProcessImagesViewModel.IsJobRunning)
                        {
                            PopupMessage.Show(16, "Processing in Progress",
                                "Processing is currently running.\nPlease stop it before closing the program.", null);
                            return;
                        }

                        // Thumbnail generation is paused before the save prompt opens. Only the
                        // prompt's third callback resumes it.
                        if (_thumbnailGenerator.IsTaskRunning)
                        {
                            _thumbnailGenerator.Pause();
                        }

                        // When the project manager's flag check is true, the prompt's three
                        // callbacks do the rest: the first saves and exits, the second terminates,
                        // the third resumes thumbnails and keeps the window open. The early return
                        // stops the fall-through to _terminate below.
                        if (_projectManager.CheckFlag())
                        {
                            // ignore 'return' value
                            PopupMessage.ShowYesNoCancel(-1, "Exit", "Do you want to save before exiting?",
                                SaveAndExit, () => _terminate(), () => _thumbnailGenerator.Resume());
                            return;
                        }
                    }

                    // Reached when no project is loaded, or when a loaded project's flag check is
                    // false. In the second case thumbnails paused above stay paused, because the
                    // program is terminating.
                    _terminate();
                }
            ) {OpenProject = ""};

            // TitleBar is replaced after the view exists, so bindings must be told to pick up the
            // new instance.
            NotifyOfPropertyChange(nameof(TitleBar));

            //exe called by clicking .ivc file
            if (_args.Args.Length != 0)
            {
                // Only the first argument is used, and a path that does not exist is silently
                // ignored. The project opening starts before the resource monitor below is
                // created.
                if (File.Exists(_args.Args[0]))
                    OpenProjectOnDoubleClick(_args.Args[0]);
            }

            // Setting up resource monitor also sets up the initial Default category for the monitors.
            ResourceMonitorViewModel = new ResourceMonitorViewModel(_projectEventGroup.ResourceMonitorVisibility, _uiConfigurationEventGroup.IsDebugMode.Data);
            NotifyOfPropertyChange(nameof(ResourceMonitorViewModel));
            // The failure popup appears only when the monitor is configured to be visible. A
            // failed start with the monitor hidden raises no message.
            if (ResourceMonitorViewModel.FailedToStart && _projectEventGroup.ResourceMonitorVisibility.Data)
            {
                PopupMessage.Show(-1, "Resource Monitor",
                    "Unable to start resource monitor.\nWindows performance counters are most likely corrupted or misconfigured", null);
            }

            // The cast yields null when the view is not a Window, and the progress bar gets a null
            // fallback window.
            MultiProgressBar.SetFallbackFocusedWindow(view as Window);
            // Requests to show the multi-progress bar are routed to UpdateShowProgress from here
            // on.
            MultiProgressBar.ShowProgressBar += UpdateShowProgress;
            
            base.OnViewLoaded(view);
        }

        private bool IsHardwareAccelerationEnabled()
        {
            // WPF stores the rendering tier in the high word of Tier, so tier 1 reads as
            // 0x00010000, which is 65536. Any tier above 0 gives a positive value, and tier 0
            // means no hardware acceleration.
            return RenderCapability.Tier > 0;
        }
        private void ExitApplication()
        {
            System.Windows.Application.Current.Shutdown();
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Deactivation always terminates, whatever the close flag says, and _terminate runs
            // before the base handler.
            Logger.LogInformation("Terminating application");
            _terminate();
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Called when an activity starts. The message is queued with a duration of 0 and whatever
        /// isComplete the caller passes.
        /// </summary>
        private void OnActivityMonitorStart(int id, long startMs, bool isComplete, string message)
        {
            // The queue object itself is the lock, so other code that locks the same queue sees
            // each enqueue whole. The signal is raised after the lock is released.
            lock (_projectEventGroup.ActivityMonitorQueue)
            {
                _projectEventGroup.ActivityMonitorQueue.Enqueue(new ActivityMessage(id, startMs, message, isComplete, 0));
            }
            _projectEventGroup.ActivityMonitorQueueUpdated.Signal();
            // StatusText is set through the UI dispatcher without waiting, so this callback never
            // blocks on the UI thread.
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                StatusText = message;
            }));
        }

        private void OnActivityMonitorDone(int id, long startMs, string message, long durationMs)
        {
            // The timestamp is the end time and the message is always marked complete. For
            // example, start 1000 ms plus duration 250 ms is queued as 1250 ms.
            var activityMessage = new ActivityMessage(id, startMs + durationMs, message, true, durationMs);
            lock (_projectEventGroup.ActivityMonitorQueue)
            {
                _projectEventGroup.ActivityMonitorQueue.Enqueue(activityMessage);
            }
            _projectEventGroup.ActivityMonitorQueueUpdated.Signal();
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                StatusText = message;
            }));
        }

        /// <summary>
        /// The static footprint calculator is disposed first, then the focus-image status text is
        /// cleared. The loaded flag is reset before switching to the project tab.
        /// </summary>
        private void OnUnloadingProject()
        {
            // Dispose the static instance
            FootPrintCalculator.DisposeInstance();

            UpdateFocusImageNameStatusBarText("");

            _projectLoaded = false;
            GoToProjectTab();
        }

        /// <summary>
        /// A key already handled upstream is ignored. Each branch sets Handled only when it
        /// consumes the key, so unhandled combinations pass on to other handlers.
        /// </summary>
        public void OnKeyDown(KeyEventArgs args)
        {
            // Hotkeys for both development team use under all circumstances and normal users
            if (args.Handled)
                return;

            // WorkflowStepView has associated individual hotkeys for all steps
            // in Workflow
            var noMetaKeys = !(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ||
                             Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                             Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt));

            var altDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            var ctrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            var shftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            switch (args.Key)
            {
                case Key.Space:
                    if (noMetaKeys)
                    {
                        // An empty _imageIdInFocus means there is nothing to frame. Space is still
                        // consumed, so it does not reach other handlers.
                        if (_imageIdInFocus != "")
                        {
                            _showFrame = !_showFrame;
                            MapViewModel.ShowFocusImageOnFocusLayer(_imageIdInFocus, _showFrame);
                        }

                        args.Handled = true;
                    }
                    break;
                case Key.A:
                    if (noMetaKeys)
                    {
                        // A is consumed even without a processing license, in which case the key
                        // does nothing.
                        if (_licenseToProcess)
                            GoToAdjustmentsTab();

                        args.Handled = true;
                    }
                    break;
                case Key.F:
                    if (noMetaKeys)
                    {
                        // Plain F with no project loaded is left unhandled. Ctrl+F hides all
                        // overlaps whether or not a project is loaded.
                        if (_projectLoaded)
                        {
                            GoToReflyTab();
                            args.Handled = true;
                        }
                    }
                    else
                    {
                        if (ctrlDown)
                        {
                            _overlapEventGroup.HideAllOverlaps.Signal();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.B:
                    if (noMetaKeys)
                    {
                        GoToCheckImageTab();
                        args.Handled = true;
                    }
                    break;
                case Key.C:
                    if (noMetaKeys)
                    {
                        GoToCommentsTab();
                        args.Handled = true;
                    }
                    break;
                case Key.D:
                    if (noMetaKeys)
                    {
                        GoToDuplicateTab();
                        args.Handled = true;
                    }
                    break;

                case Key.G:
                    if (noMetaKeys && _projectLoaded)
                    {
                        GoToColorBalancingTab();
                        args.Handled = true;
                    }
                    break;
                case Key.I:
                    if (noMetaKeys)
                    {
                        SetSelectedTab(_imageTab);
                        args.Handled = true;
                    }
                    else
                    {
                        if (ctrlDown)
                        {
                            OpenImageInfoWindow();
                            args.Handled = true;
                        }
                        else if (shftDown)
                        {
                            OpenImageAnalysisWindow();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.L:
                    if (noMetaKeys)
                    {
                        SetSelectedTab(_lineTab);
                        args.Handled = true;
                    }
                    break;
                case Key.M:
                    if (noMetaKeys)
                    {
                        GoToMapTab();
                        args.Handled = true;
                    }
                    else
                    {
                        if (ctrlDown)
                        {
                            // Ctrl+M toggles the activity monitor. The close task is discarded
                            // rather than awaited.
                            if (ActivityMonitorViewModel.IsActive)
                            {
                                _ = ActivityMonitorViewModel.TryCloseAsync();
                                args.Handled = true;
                            }
                            else
                            {
                                OpenActivityMonitorWindow();
                                args.Handled = true;
                            }
                        }
                    }
                    break;
                case Key.N:
                    // Modifiers other than Shift are not checked, so Ctrl+Shift+N also moves to
                    // the next workflow step when that is enabled.
                    if (shftDown && WorkflowStepModel.IsNextEnabled)
                    {
                        WorkflowStepModel.OnNext();
                        args.Handled = true;
                    }
                    break;
                case Key.O:
                    if (noMetaKeys)
                    {
                        GoToOverlapTab();
                        args.Handled = true;
                    }
                    break;
                case Key.P:
                    // Ctrl is checked before Shift. Ctrl+P with a project already loaded is left
                    // unhandled. Plain P, and also Alt+P, fall into the last branch, which goes to
                    // the process tab only when licensed but always consumes the key.
                    if (ctrlDown)
                    {
                        if (!_projectLoaded)
                        {
                            OnOpenProjectAsync();
                            args.Handled = true;
                        }
                    }
                    else if (shftDown)
                    {
                        if (WorkflowStepModel.IsPreviousEnabled)
                        {
                            WorkflowStepModel.OnPrev();
                            args.Handled = true;
                        }
                    }
                    else
                    {
                        if (_licenseToProcess)
                            GoToProcessTab();

                        args.Handled = true;
                    }
                    break;
                case Key.Q:
                    if (noMetaKeys)
                    {
                        GoToProjectTab();
                        args.Handled = true;
                    }
                    break;
                case Key.R:
                    if (noMetaKeys)
                    {
                        GoToReportTab();
                        args.Handled = true;
                    }
                    break;
                case Key.S:
                    if (ctrlDown)
                    {
                        // Ctrl+S saves the adjustment settings instead of the project while the
                        // adjustments view is showing. After a project save the title bar is
                        // refreshed with the current project file.
                        if (_projectLoaded && !ImageAdjustmentsViewModel.ShowAdjustments)
                        {
                            _projectManager.SaveProject();
                            TitleBar.OpenProject = _projectManager.OpenProjectFile;
                            NotifyOfPropertyChange(nameof(TitleBar));
                            args.Handled = true;
                        }
                        else if (_projectLoaded && ImageAdjustmentsViewModel.ShowAdjustments)
                        {
                            ImageAdjustmentsViewModel.AdjustmentViewerViewModel?.OnSaveSettings();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.T:
                    // T ignores modifiers and only needs a loaded project.
                    if (_projectLoaded)
                    {
                        GoToPositionTab();
                        args.Handled = true;
                    }
                    break;
                case Key.V:
                    if (noMetaKeys)
                    {
                        if (_projectLoaded)
                        {
                            GoToPreviewsTab();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.Y:
                    if (noMetaKeys)
                    {
                        if (_projectLoaded)
                        {
                            GoToRoiTab();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.Z:
                    if (noMetaKeys)
                    {
                        _mapEventGroup.ActiveToolbarTool.Data = ToolbarTools.ZoomAndPan;
                        args.Handled = true;
                    }
                    break;
                case Key.W:
                    // W toggles the wizard with any modifiers held. The close task is discarded
                    // rather than awaited.
                    if (WizardWindowModel.IsActive)
                    {
                        _ = WizardWindowModel.TryCloseAsync();
                        args.Handled = true;
                    }
                    else
                    {
                        OpenWizardWindow();
                        args.Handled = true;
                    }
                    break;
                case Key.D0:
                    if (_projectLoaded)
                    {
                        // Shift+0 clears all tags. Plain 0 is left unhandled.
                        if (shftDown)
                        {
                            OnClearTags();
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D1:
                    // Keys 1 to 6 map to tag indices 0 to 5. Without Ctrl, and while the image
                    // viewer is inactive, the key assigns the tag, and Shift clears it instead.
                    // With Ctrl the key selects by the tag, and Ctrl+Shift selects by its
                    // negation. A plain digit while the image viewer is active is left unhandled.
                    if (_projectLoaded)
                    {
                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(0, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(0, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D2:
                    if (_projectLoaded)
                    {

                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(1, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(1, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D3:
                    if (_projectLoaded)
                    {
                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(2, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(2, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D4:
                    if (_projectLoaded)
                    {
                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(3, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(3, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D5:
                    if (_projectLoaded)
                    {
                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(4, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(4, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                case Key.D6:
                    if (_projectLoaded)
                    {
                        if (!ctrlDown && !IsImageViewerActive)
                        {
                            AssignTag(5, shftDown);
                            args.Handled = true;
                        }
                        else if (ctrlDown)
                        {
                            SelectTag(5, shftDown);
                            args.Handled = true;
                        }
                    }
                    break;
                // The numpad ordering keys need no loaded project and ignore Shift and Alt. Ctrl
                // only inverts the flag passed to the ordering call.
                case Key.NumPad9:
                    OrderAllLines(!ctrlDown);
                    args.Handled = true;
                    break;
                case Key.NumPad8:
                    OrderLine(!ctrlDown, ThumbnailOrder.Order.Front);
                    args.Handled = true;
                    break;
                case Key.NumPad5:
                    OrderLine(!ctrlDown, ThumbnailOrder.Order.Back);
                    args.Handled = true;
                    break;
                case Key.NumPad7:
                    // NumPad7 moves the image one step forward with Ctrl and all the way to the
                    // front without it. NumPad4 below mirrors this with backward and back.
                    if (ctrlDown)
                        OrderImage(ThumbnailOrder.Order.Forward);
                    else
                        OrderImage(ThumbnailOrder.Order.Front);
                    args.Handled = true;
                    break;
                case Key.NumPad4:
                    if (ctrlDown)
                        OrderImage(ThumbnailOrder.Order.Backward);
                    else
                        OrderImage(ThumbnailOrder.Order.Back);
                    args.Handled = true;
                    break;
            }
        }

        public void OnKeyUp(KeyEventArgs args)
        {
        }

        /// <summary>
        /// Indices past the configured tag list are ignored. For example, with 4 tags, key 6 gives
        /// index 5, which fails the check and does nothing. Callers only pass 0 to 5, so no
        /// negative check is needed.
        /// </summary>
        private void AssignTag(int tagNo, bool clear)
        {
            if (tagNo < _uiConfigurationEventGroup.TagList.Data.Count)
            {
                if (clear)
                    OnClearTag(_uiConfigurationEventGroup.TagList.Data[tagNo]);
                else
                    OnSetTag(_uiConfigurationEventGroup.TagList.Data[tagNo]);
            }
        }

        /// <summary>
        /// Same bounds rule as AssignTag. The not flag chooses the negated selection.
        /// </summary>
        private void SelectTag(int tagNo, bool not)
        {
            if (tagNo < _uiConfigurationEventGroup.TagList.Data.Count)
            {
                if (not)
                    OnSelectNotTag(_uiConfigurationEventGroup.TagList.Data[tagNo]);
                else
                    OnSelectTag(_uiConfigurationEventGroup.TagList.Data[tagNo]);
            }
        }

        private void SelectNotTag(int tagNo)
        {
            // Same bounds rule: an index at or past the tag count does nothing.
            if (tagNo < _uiConfigurationEventGroup.TagList.Data.Count)
                OnSelectNotTag(_uiConfigurationEventGroup.TagList.Data[tagNo]);
        }

        /// <summary>
        /// Maps action ids to navigation or windows, and ids without a case are ignored. The
        /// requirements action opens the project tab. The report action sets the workflow step
        /// directly rather than calling GoToReportTab.
        /// </summary>
        private void OnAction(ActionId actionId)
        {
            switch (actionId)
            {
                case ActionId.kActionOpenReflyTab:
                    GoToReflyTab();
                    break;
                case ActionId.kActionExcludeOutsideROI:
                    OnExcludeOutsideRoi();
                    break;
                case ActionId.kActionOpenRoiTab:
                    GoToRoiTab();
                    break;
                case ActionId.kActionOpenOverlapTool:
                    GoToOverlapTab();
                    break;
                case ActionId.kActionOpenRequirementsTool:
                    GoToProjectTab();
                    break;
                case ActionId.kActionOpenPositionTool:
                    GoToPositionTab();
                    break;
                case ActionId.kActionOpenDuplicateTool:
                    GoToDuplicateTab();
                    break;
                case ActionId.kActionOpenDiskManagementWindow:
                    // The disk management model is first opened as a window and then passed to
                    // HideFloatingWindow, in that order.
                    OpenWindowWithModel(_diskManagementViewModel);
                    HideFloatingWindow(_diskManagementViewModel);
                    break;
                case ActionId.kActionOpenReportTool:
                    _projectEventGroup.WorkflowStep.Data = WorkflowStepType.ReportAndExport;
                    break;
                case ActionId.kActionOpenFlightItemTool:
                    GoToFlightItemTab();
                    break;
                case ActionId.kActionOpenLineInfoTool:
                    GoToLineInfoTab();
                    break;
                case ActionId.kActionOpenImageInfoTool:
                    GoToImageInfoTab();
                    break;
                case ActionId.kActionOpenCheckImagesTool:
                    GoToCheckImageTab();
                    break;
                case ActionId.kActionOpenColorBalancingTool:
                    GoToColorBalancingTab();
                    break;
                case ActionId.kActionOpenAdjustmentsTool:
                    GoToAdjustmentsTab();
                    break;
                case ActionId.kActionOpenProcessingTool:
                    GoToProcessTab();
                    break;
            }
        }

        public void UpdateProjectPath()
        {
            // An empty project path means there is no earlier location to replace, so no dialog
            // opens.
            var target = _projectManager.ProjectPath;
            if (target == "")
                return;

            // The old path is set before the window opens so the dialog can show it from the
            // start.
            NewProjectPathViewModel.OldPath = target;
            OpenWindowWithModel(NewProjectPathViewModel);
        }

        private void UpdateTitlebar()
        {
            // ProjectCreated runs before the title bar takes the open project file name.
            ProjectCreated();
            TitleBar.OpenProject = _projectManager.OpenProjectFile;
            NotifyOfPropertyChange(() => TitleBar);
        }

        private async void OnOpenProjectAsync(string path = null)
        {
            // A null path is passed straight to the project manager; Ctrl+P calls this without
            // arguments.
            var res = await _projectManager.OpenProject(path);
            // Only Success and PathIsWrong are acted on. Any other result leaves the title bar
            // unchanged.
            switch (res)
            {
                case ProjectManager.OpenProjectState.Success:
                    // The title bar is updated only after a successful open, then its binding is
                    // refreshed.
                    TitleBar.OpenProject = _projectManager.OpenProjectFile;
                    NotifyOfPropertyChange(nameof(TitleBar));
                    break;
                case ProjectManager.OpenProjectState.PathIsWrong:
                    // A wrong path leads to the new-path dialog, which uses the project manager's
                    // current ProjectPath as the old path.
                    UpdateProjectPath();
                    break;

            }
        }

        #endregion
    }
}
