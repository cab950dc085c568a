/*
 * Drives a window that moves image files and then lets the user save a report of file paths.
 * Activation creates a progress job and starts the move. The mover's UpdateProgress and
 * MoveCompleted events feed OnProgress and OnCompleted, which update the progress bar and build
 * the Info summary text. The four report options live in a shared configuration event group rather
 * than in fields, and their changes come back through the dispatcher into HandleDataEvent, which
 * re-raises the matching property notifications. OnReport builds the report text with CreateReport
 * and writes it to a file the user picks.
 */
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Path = System.IO.Path;
using Caliburn.Micro;
using System.Windows.Interop;
using DalveRix.Logging;
using System.Windows.Threading;
using System.Text.Json;
namespace iXProcess.UiMoveFiles
{
    internal class MoveFilesWindowViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// Both are created in OnActivateAsync and are null before it. ClearProgress, MaxProgress,
        /// OnProgress and OnCompleted dereference _progressBar, so they depend on activation having
        /// run.
        /// </summary>
        private IProgressBarJobGroup _jobGroup;
        private IProgressBar _progressBar;
        private IWindowManager _windowManager;

        /// <summary>
        /// The values double as client ids for the four flag subscriptions, so HandleDataEvent can
        /// map an incoming clientId back to the flag that changed.
        /// </summary>
        private enum EventId
        {
            kFileMoveReportUseIncludedEvent,
            kFileMoveReportUseExcludedEvent,
            kFileMoveReportUseUnusedEvent,
            kFileMoveReportShowImageInfoEvent
        };


        public MoveFilesWindowViewModel(Window owner, IPreviewKeyboardHandler previewKeyboardHandler, IWindowManager windowManager, MoveIIQFiles moveIIQFiles, ProjectManager projectManager, UiConfigurationEventGroup uiConfigurationEventGroup) : base("MoveFilesWindow", "Move IIQ Files", previewKeyboardHandler)
        {
            // _window comes from the base UiWindow, and the owner is set only when the base
            // already holds a window.
            if (_window != null)
            {
                _window!.Owner = owner;
            }

            _projectManager = projectManager;

            _windowManager = windowManager;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;

            _keyboardHandler = previewKeyboardHandler;

            _moveIIQFiles = moveIIQFiles;
            // The mover is subscribed to here, before activation starts the move, so progress and
            // completion events raised during the move reach this view model.
            _moveIIQFiles.UpdateProgress += OnProgress;
            _moveIIQFiles.MoveCompleted += OnCompleted;

            // The dispatcher is given the constructing thread's Dispatcher, and each flag
            // subscription registers its EventId as the client id.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            _uiConfigurationEventGroup.FileMoveReportUseIncluded.Subscribe(_dispatcher, (int)EventId.kFileMoveReportUseIncludedEvent);
            _uiConfigurationEventGroup.FileMoveReportUseExcluded.Subscribe(_dispatcher, (int)EventId.kFileMoveReportUseExcludedEvent);
            _uiConfigurationEventGroup.FileMoveReportUseUnused.Subscribe(_dispatcher, (int)EventId.kFileMoveReportUseUnusedEvent);
            _uiConfigurationEventGroup.FileMoveReportShowImageInfo.Subscribe(_dispatcher, (int)EventId.kFileMoveReportShowImageInfoEvent);


        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            if (view is MoveFilesWindowView window)
            {
                // The hook can only be installed after SourceInitialized, once the window has a
                // native handle.
                window.SourceInitialized += SourceInitialized;
            }
        }

        private void SourceInitialized(object? sender, EventArgs e)
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle);
            // Registers WndProc so that native messages reach it before WPF's default handling.
            source?.AddHook(new HwndSourceHook(WndProc));
        }
        /// <summary>
        /// 0xA3 is the non-client left-button double-click message, which is sent for double clicks
        /// on the title bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK => 0xA3; // WM_NCLBUTTONDBLCLK

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                // Prevent double-click title bar action
                handled = true;
            }
            // For every other message, handled stays false, so WPF processes the message normally.
            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar is created after the view loads, and its close action calls
            // TryCloseAsync. The notification makes the view bind to the new instance.
            TitleBar = new TitleBarViewModel(this, () => { TryCloseAsync(); }, false);
            NotifyOfPropertyChange(nameof(TitleBar));
            base.OnViewLoaded(view);
        }

        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            // Only a popup is shown here, and initialization continues either way.
            if (_isRunning)
            {
                PopupMessage.Show(-1, "Moving IIQ files", "Only one move operation can be running, please wait until the one in progress is completed", Window);
            }
            return base.OnInitializeAsync(cancellationToken);

        }

        #region UiEvents
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId is the EventId that was cast to int at subscription. Ids outside the enum
            // fall through without any action.
            switch ((EventId)clientId)
            {
                case EventId.kFileMoveReportUseIncludedEvent:
                    NotifyOfPropertyChange(nameof(ReportUseIncludedFiles));
                    break;

                case EventId.kFileMoveReportUseExcludedEvent:
                    NotifyOfPropertyChange(nameof(ReportUseExcludedFiles));
                    break;

                case EventId.kFileMoveReportUseUnusedEvent:
                    NotifyOfPropertyChange(nameof(ReportUseUnusedFiles));
                    break;

                case EventId.kFileMoveReportShowImageInfoEvent:
                    NotifyOfPropertyChange(nameof(ReportIncludeInfo));
                    break;


            }
        }

        public void OnClose()
        {
            _ = TryCloseAsync();
        }

        public void OnReport()
        {
            // CreateReport shows its own popups and returns an empty string when the selected
            // options or the project state do not allow a report.
            var report = CreateReport();

            try
            {
                using var dlg = new System.Windows.Forms.SaveFileDialog();

                // This inner try keeps a failure to resolve the project folder from aborting the
                // save. The failure is only logged as a warning, and the dialog opens at its
                // default location.
                try
                {
                    var projectFolder = Path.GetFullPath(_projectManager.CreateProjectFolder());
                    if (projectFolder != "")
                    {
                        dlg.InitialDirectory = projectFolder;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not set initial directory " + e.Message);
                }

                // Together with DefaultExt, this suggests the name ImageFiles.log.
                dlg.FileName = "ImageFiles";
                dlg.DefaultExt = "log";
                dlg.Filter = "Log file (.log)|*.log";

                var result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The stream comes from the dialog's OpenFile, and closing the writer also
                    // closes that stream.
                    var stream = new System.IO.StreamWriter(dlg.OpenFile());
                    stream.Write(report);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                // Any exception from the dialog or from writing is shown to the user instead of
                // propagating.
                PopupMessage.Show(-1, "Save Logfile", "Failed to save log file." + e.Message, Window);
            }
        }


        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The job group and the bar must exist before ClearProgress and MaxProgress run,
            // because both call into _progressBar.
            _jobGroup = MultiProgressBar.Create("Move Image Files");
            _progressBar = _jobGroup.AddJob("Moving IIQ files");
            ClearProgress();
            // 30 is only an initial maximum. The first OnProgress call replaces it with the
            // mover's own maximum.
            MaxProgress = 30;

            // The report stays disabled until OnCompleted has a summary to build it from.
            IsReportEnabled = false;

            _isRunning = true;

            _moveIIQFiles.StartSynchronization(_window);
            return base.OnActivateAsync(cancellationToken);
        }

        private void OnCancel()
        {
            PopupMessage.Show(-1, "Move IIQ Files", "Moving IIQ Files is cancelled", Window);
        }

        private void OnProgress(string message, int progress, int maxProgress)
        {
            // The maximum is set first, so the new progress value is measured against the mover's
            // current maximum.
            MaxProgress = maxProgress;
            _progressBar!.UpdateProgress(progress, message);
        }

        private void OnCompleted(bool result)
        {
            _isRunning = false;

            string msg = "";
            if (!result)
            {
                msg = "Failed moving files:\n";
            }
            else
            {
                msg = "Successfully moved IIQ files:\n";
            }


            // With no summary, the method returns early. The report stays disabled, and the
            // progress bar and job group remain open.
            var summary = _moveIIQFiles.Summary;
            if (summary == null)
            {
                msg += "No summary available";
                Info = msg;
                return;
            }

            msg += "\n";
            msg += $" {summary.NoOfImagesMoved} images moved (excluded/included images)\n";
            msg += $" {summary.NoOfImagesAlreadyMoved} images already in right location\n";
            msg += $" {summary.NoOfImagesFailedToMove} images failed to be moved\n";
            msg += $" {summary.NoOfUnregisteredImagesMoved} unregistered images moved (manual captures, black. ref., etc,)\n";
            msg += $" {summary.NoOfUnregisteredImagesFailedToMove} unregistered images failed to be moved\n";
            msg += "\n";

            if (summary.FolderList.Count > 0)
            {
                msg += "Folders:\n";
                foreach (var folder in summary.FolderList)
                {
                    // The ",4" alignment right-aligns the count in four characters, so a count of
                    // 12 prints as "  12".
                    msg += $"   {folder.Value,4} images moved to {folder.Key}\n";
                }
            }

            if (summary.FolderWithErrorsList.Count > 0)
            {
                msg += "Folders:\n";
                foreach (var folder in summary.FolderWithErrorsList)
                {
                    msg += $"   {folder.Value} images failed to be moved to {folder.Key}\n";
                }
            }

            if (summary.Errors.Count > 0)
            {
                msg += "Errors:\n";
                foreach (var error in summary.Errors)
                {
                    msg += "  " + error + "\n";
                }
            }

            if (summary.IdLogs.Count > 0)
            {
                msg += "New Image Id Logs:\n";
                foreach (var idLog in summary.IdLogs)
                {
                    msg += "  " + idLog + "\n";
                }
            }

            Info = msg;
            IsReportEnabled = true;

            _progressBar!.Close();
            _jobGroup!.Done();

        }

        private string CreateReport()
        {
            string stringToStore = "";

            var summary = _moveIIQFiles.Summary;

            // A null summary means the move produced none. Only the unused-files group depends on
            // the summary, so the included and excluded groups can still be reported.
            if (summary == null)
            {
                if (ReportUseUnusedFiles)
                {
                    PopupMessage.Show(-1, "IIQ File Log", "Files have not been moved, so report cannot contain unused files", Window);
                    return stringToStore;
                }
            }

            if (!ReportUseIncludedFiles && !ReportUseExcludedFiles && !ReportUseUnusedFiles)
            {
                PopupMessage.Show(-1, "IIQ File Log", "Please select at least one group of files", Window);
                return stringToStore;
            }

            string includedFiles = "";
            string excludedFiles = "";

            var pathAnalyzer = _projectManager.PathAnalyzer;
            // This check applies whatever groups are selected, because the included and excluded
            // groups resolve raw file paths through the analyzer.
            if (pathAnalyzer == null || !pathAnalyzer.IsAnalyzed)
            {
                PopupMessage.Show(-1, "IIQ File Log", "Project has not been analyzed for paths to images", Window);
                return stringToStore;
            }
            if (ReportUseIncludedFiles || ReportUseExcludedFiles)
            {
                // A single pass over the full image set fills both strings. Any IncludedState
                // other than Excluded counts as included.
                foreach (var image in _projectManager.FullSet.Images)
                {
                    string imageInfo = "";
                    if (ReportIncludeInfo)
                    {
                        // With info enabled, dots in the key become commas, so key "4.17" gives
                        // the prefix "4,17,".
                        imageInfo = image.Value.FlightPlanKey + ",";
                        imageInfo = imageInfo.Replace(".", ",");
                    }

                    if (image.Value.Data.IncludedState == UiImageTree.FlightItem.IncludedType.Excluded)
                    {
                        excludedFiles += imageInfo + "\"" + pathAnalyzer.PathToLeftRawFile(image.Key) + "\"\n";
                        // A compound image has a second raw file, which is written as its own line
                        // directly after the left one.
                        if (pathAnalyzer.IsCompoundImage(image.Key))
                        {
                            excludedFiles += imageInfo + "\"" + pathAnalyzer.PathToRightRawFile(image.Key) + "\"\n";
                        }
                    }
                    else
                    {
                        includedFiles += imageInfo + "\"" + pathAnalyzer.PathToLeftRawFile(image.Key) + "\"\n";
                        if (pathAnalyzer.IsCompoundImage(image.Key))
                        {
                            includedFiles += imageInfo + "\"" + pathAnalyzer.PathToRightRawFile(image.Key) + "\"\n";
                        }
                    }
                }
            }

            // The output order is fixed: included lines first, then excluded, then unused.
            if (ReportUseIncludedFiles)
            {
                stringToStore += includedFiles;
            }

            if (ReportUseExcludedFiles)
            {
                stringToStore += excludedFiles;
            }

            if (ReportUseUnusedFiles)
            {
                string imageInfo = "";

                if (ReportIncludeInfo)
                {
                    // This fixed prefix stands in for a flight plan key, because unused files have
                    // no image entry.
                    imageInfo = "Unused,,,";
                }

                var unusedFiles = "";

                // summary is non-null here: a null summary with the unused group selected has
                // already returned above.
                foreach (var unusedFile in summary!.UnusedFiles)
                {
                    unusedFiles += imageInfo + "\"" + unusedFile + "\"\n";
                }

                stringToStore += unusedFiles;
            }

            return stringToStore;

        }

        private void ClearProgress()
        {
            _progressBar!.UpdateProgress(0);
        }

        #endregion


        #region implementation
        private int _maxProgress;
        public int MaxProgress
        {
            get => _maxProgress;
            set
            {
                // The bar's maximum is updated before the stored value changes. Setting this
                // before OnActivateAsync creates the bar throws, because _progressBar is still
                // null.
                _progressBar!.SetMax(value);
                Set(ref _maxProgress, value);
            }
        }

        private ProjectManager _projectManager;
        private MoveIIQFiles _moveIIQFiles;

        private UiConfigurationEventGroup _uiConfigurationEventGroup = null!;
        private DataEventDispatcher _dispatcher = null!;
        private IPreviewKeyboardHandler _keyboardHandler;
        private bool _isRunning = false;

        private string _info;

        private string _logFileGuideText = "Log file will have a line for every IIQ file with the location of the file.\n\nIf \"Show Info\" is selected, then the line, number in line and camera orientation will be added in the log file for each image.";
        public string Info
        {
            get => _info;
            set => Set(ref _info, value);
        }

        public TitleBarViewModel TitleBar { get; private set; }

        private bool _isReportEnabled;
        public bool IsReportEnabled
        {
            get => _isReportEnabled;
            set => Set(ref _isReportEnabled, value);
        }

        /// <summary>
        /// These four properties store nothing locally. They read and write the shared
        /// configuration entries, and their change notifications are raised in HandleDataEvent
        /// rather than by Set.
        /// </summary>
        public bool ReportUseIncludedFiles
        {
            get => _uiConfigurationEventGroup.FileMoveReportUseIncluded.Data;
            set => _uiConfigurationEventGroup.FileMoveReportUseIncluded.Data = value;
        }

        public bool ReportUseExcludedFiles
        {
            get => _uiConfigurationEventGroup.FileMoveReportUseExcluded.Data;
            set => _uiConfigurationEventGroup.FileMoveReportUseExcluded.Data = value;
        }

        public bool ReportUseUnusedFiles
        {
            get => _uiConfigurationEventGroup.FileMoveReportUseUnused.Data;
            set => _uiConfigurationEventGroup.FileMoveReportUseUnused.Data = value;
        }

        public bool ReportIncludeInfo
        {
            get => _uiConfigurationEventGroup.FileMoveReportShowImageInfo.Data;
            set => _uiConfigurationEventGroup.FileMoveReportShowImageInfo.Data = value;
        }

        public string LogFileGuideText
        {
            get => _logFileGuideText;
            set => Set(ref _logFileGuideText, value);
        }
        #endregion
    }
}
