/*
 * Runs the image-check window: it subscribes to the project and check event groups through one
 * DataEventDispatcher, starts a CheckImage run over the working set's images, and mirrors progress
 * and per-image problems into bindable properties and the Issues list. Event-group signals arrive
 * in HandleDataEvent keyed by EventId, so the ids used at subscribe time and the switch cases must
 * stay in step. OnRun attaches the checker's progress and completion callbacks before starting it.
 * During a run, UpdateUi streams issues one image at a time; the ChecksDone signal then rebuilds
 * the list from the working set. A native message hook, installed once the window handle exists,
 * filters title-bar double-clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using iXProcess.EventGroups;
using iXProcess.ImageChecks;
using iXProcess.Project;
using iXProcess.UiInfo.UiCheckImagesInfo;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using DalveRix.Logging;
using Caliburn.Micro;


namespace iXProcess.UiProject
{
    internal class CheckImagesViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// Client ids passed to Subscribe and cast back in HandleDataEvent; their values only need
        /// to be distinct within this view model.
        /// </summary>
        private enum EventId
        {
            kCheckIIQFile,
            kCheckSize,
            kRunChecks,
            kChecksDone,
            kIsProjectLoaded,
            kAnalysisInProgress,
            kVerifyCompound
        }

        /// <summary>
        /// One row per image that has problem tags; rebuilt on project load and after checks
        /// finish, cleared at the start of each run, and updated row by row by UpdateUi during a
        /// run.
        /// </summary>
        public BindableCollection<CheckImageItem> Issues { get; set; } = new BindableCollection<CheckImageItem>();

        private int _progress;
        private int _maxProgress = 100;
        private string _progressText = "Ready";
        private string _statusText = "";

        private bool _checkInProgress;
        /// <summary>
        /// Starts true, so OnRun refuses to run until a kAnalysisInProgress event copies the event
        /// group's value in.
        /// </summary>
        private bool _analysisInProgress = true;

        private ProjectManager      _projectManager;          // Data management class for the currently opned project
        private Dispatcher          _uiDispatcher;
        private CheckImage          _imageCheck;
        private DataEventDispatcher _dataEventDispatcher;

        private CheckImagesEventGroup _checkImagesEventGroup;
        private ProjectEventGroup _projectEventGroup;

        public CheckImagesViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectManager projectManager, CheckImagesEventGroup checkImagesEventGroup, ProjectEventGroup projectEventGroup)
            : base("Check Images", "Check Images", keyboardHandler)
        {
            _projectManager = projectManager;
            _checkImagesEventGroup = checkImagesEventGroup;
            _projectEventGroup = projectEventGroup;

            // Captured here so UpdateUi can marshal changes to Issues onto the thread that created
            // this view model.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            // Every subscription below goes to this single dispatcher, which calls HandleDataEvent
            // with the int id given at subscribe time.
            _dataEventDispatcher = new DataEventDispatcher(this);

            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
            _projectEventGroup.IsPathsAnalysisInProgress.Subscribe(_dataEventDispatcher, (int)EventId.kAnalysisInProgress);
            _checkImagesEventGroup.FindIIQFile.Subscribe(_dataEventDispatcher, (int)EventId.kCheckIIQFile);
            _checkImagesEventGroup.CheckSize.Subscribe(_dataEventDispatcher, (int)EventId.kCheckSize);
            _checkImagesEventGroup.VerifyCompound.Subscribe(_dataEventDispatcher, (int)EventId.kVerifyCompound);
            _checkImagesEventGroup.RunChecks.Subscribe(_dataEventDispatcher, (int)EventId.kRunChecks);
            _checkImagesEventGroup.ChecksDone.Subscribe(_dataEventDispatcher, (int)EventId.kChecksDone);

            StatusText = ""; // Reset the statusbar

            Issues.Clear();

            // The checker gets the same project manager and event groups, so its results land on
            // the working-set images that HandleDataEvent and UpdateUiAfterChecks read back.
            _imageCheck = new CheckImage(_projectManager, _checkImagesEventGroup, _projectEventGroup);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            var window = view as CheckImagesView;
            if (window != null)
            {
                // The native window handle only exists after SourceInitialized, so the message
                // hook is installed from that event rather than here.
                window.SourceInitialized += myClass_SourceInitialized;
            }
        }

        void myClass_SourceInitialized(object sender, EventArgs e)
        {
            // Wraps the window's handle so WndProc sees its Win32 messages before WPF handles
            // them.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle);
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Win32 message for a left-button double-click in the non-client area, such as the title
        /// bar.
        /// </summary>
        private const int WM_NCLBUTTONDBLCLK = 0xA3;

        IntPtr WndProc(IntPtr hwnd,      int msg,
                       IntPtr wParam,
                       IntPtr lParam, ref bool handled)
        {
            // Marking it handled suppresses the default action, so double-clicking the title bar
            // does not maximize or restore the window; all other messages pass through untouched.
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }

            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar's close action uses TryCloseAsync, the same path as OnClose.
            TitleBar = new TitleBarViewModel(this, ()=> TryCloseAsync(),false);
            // Bindable control for the window's title
            NotifyOfPropertyChange(() => TitleBar);
            base.OnViewLoaded(view);
        }

        // Handling IDataEventHandler events
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Cases read the event groups' current Data rather than the dataEvent argument;
            // kRunChecks and kVerifyCompound are received and ignored.
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    // On load, Issues is seeded from images that already carry problem tags; on
                    // unload, the list and the status bar are reset.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        Issues.Clear();

                        var result = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any());
                        foreach (ImageData image in result)
                        {
                            CheckImageItem issueItem = new CheckImageItem(image, image.ProblemTagsAsText,_checkImagesEventGroup);
                            Issues.Add(issueItem);
                        }
                    }
                    else
                    {
                        Issues.Clear();
                        StatusText = "";
                    }
                    break;

                case EventId.kCheckIIQFile:
                    // CheckIIQFile reads straight from the event group, so only a change
                    // notification is needed to refresh the bound control.
                    NotifyOfPropertyChange(() => CheckIIQFile);
                    break;

                case EventId.kCheckSize:
                    NotifyOfPropertyChange(() => CheckSize);
                    break;

                case EventId.kChecksDone:
                    UpdateUiAfterChecks();
                    break;

                case EventId.kAnalysisInProgress:
                    AnalysisInProgress = _projectEventGroup.IsPathsAnalysisInProgress.Data;
                    break;

                case EventId.kRunChecks:
                    break;

                case EventId.kVerifyCompound:
                    break;
            }
        }

        public void OnRun()
        {
            // Validates the inputs, then starts the checker over every image in the working set;
            // results come back through the UpdateUi and ChecksDone callbacks, not a return value.
            Logger.LogInformation("Run checks");

            // Can't have uninitialized path
            if (!_projectManager.ImageSearchPathPC.Any(p => p != ""))
            {
                PopupMessage.Show(-1, "Run check", "Please specify a path to the IIQ files before running the checks", Window);
                return;
            }

            if (AnalysisInProgress)
            {
                PopupMessage.Show(-1, "Run check", "Please wait until the path analysis is done", Window);
                return;
            }

            // Cleared first so the rows shown come only from this run.
            Issues.Clear();

            CheckInProgress = true;
            // Callbacks are attached before OnRun starts the checker, so no progress or completion
            // report is missed.
            _imageCheck.OnCheckDone += ChecksDone;            // Attach the method that will be called when the checks
                                                              // are done and we need to update the UX.
            _imageCheck.OnImageChecked += UpdateUi;           // Attach the method that will be called when we need
                                                              // to update the progress bar.
            _imageCheck.OnRun(_projectManager.WorkingSet.Images);
        }

        private void ChecksDone(bool result, string info, Dictionary<string, bool> numOfChecks)
        {
            // Completion callback from the checker: its info text goes to the status bar, and its
            // per-check map is stored on the project manager.
            StatusText = info;
            CheckInProgress = result;
            _projectManager.NumberOfRunTests = numOfChecks;
        }

        // Update the progress ui and the issues ui
        private void UpdateUi(int progress, int maxProgress, string text, ImageData image)
        {
            // Progress values are assigned directly, while changes to Issues go through the UI
            // dispatcher.
            Progress = progress;
            MaxProgress = maxProgress;
            ProgressText = text ?? "";

            if (image != null && image.ProblemTags.Any())
            {
                CheckImageItem issueItem = new CheckImageItem(image,image.ProblemTagsAsText,_checkImagesEventGroup);
                
                _uiDispatcher.Invoke(() =>
                {
                    // 1. Remove previous entries, and
                    if(Issues.Any(i=> i.ImageName == image.GeographicNiceName+ " Pass "+ image.LinePass.ToString()))
                    {
                        // Only the first matching row is removed.
                        var itemToRemove = Issues.FirstOrDefault(i => i.ImageName == image.GeographicNiceName + " Pass " + image.LinePass.ToString());
                        Issues.Remove(itemToRemove);
                    }

                    // 2. add the item to the list
                    Issues.Add(issueItem);
                });
            }
        }

        private void UpdateUiAfterChecks()
        {
            // Rebuilds Issues from the whole working set, so the final list reflects every image's
            // problem tags and not only those streamed during the run.
            Issues.Clear();
            var result = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any());
            foreach (ImageData image in result)
            {
                CheckImageItem issueItem = new CheckImageItem(image, image.ProblemTagsAsText, _checkImagesEventGroup);
                Issues.Add(issueItem);
            }
        }

        public void OnExport()
        {
            // Only signals the event group; whatever subscribes to ExportList does the export.
            _checkImagesEventGroup.ExportList.Signal();
        }

        public void OnCancel()
        {
            // Only asks the checker to cancel; CheckInProgress is not changed here.
            _imageCheck.Cancel();
        }

        public void OnClose()
        {
            TryCloseAsync();
        }

        public string StatusText
        {
            get { return _statusText; }
            set { Set(ref _statusText, value, nameof(StatusText)); }
        }

        public bool CheckInProgress
        {
            get { return _checkInProgress; }
            set
            {
                Set(ref _checkInProgress, value);
                // DisableRun is derived from CheckInProgress, so it must be re-notified whenever
                // this changes.
                NotifyOfPropertyChange(() => DisableRun);
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set { Set(ref _progressText, value, nameof(ProgressText)); }
        }

        public int Progress
        {
            get { return _progress; }
            set { Set(ref _progress, value, nameof(Progress)); }
        }

        public int MaxProgress
        {
            get { return _maxProgress; }
            set { Set(ref _maxProgress, value, nameof(MaxProgress)); }
        }


        // Note: These three propereties are pass-throughs to the state in the event group
        public bool CheckIIQFile
        {
            get { return _checkImagesEventGroup.FindIIQFile.Data; }
            set { _checkImagesEventGroup.FindIIQFile.Data = value; }
        }

        public bool CheckSize
        {
            get { return _checkImagesEventGroup.CheckSize.Data; }
            set { _checkImagesEventGroup.CheckSize.Data = value; }
        }

        public bool VerifyCompound
        {
            get { return _checkImagesEventGroup.VerifyCompound.Data; }
            set { _checkImagesEventGroup.VerifyCompound.Data = value; }
        }

        // User interface elements
        public TitleBarViewModel TitleBar { get; private set; }

        /// <summary>
        /// Fed from the project event group; OnRun refuses to start while it is true.
        /// </summary>
        public bool AnalysisInProgress
        {
            get { return _analysisInProgress; }
            set
            {
                Set(ref _analysisInProgress, value);
                NotifyOfPropertyChange(() => DisableRun);
            }
        }

        /// <summary>
        /// Bound state that is true while a check is in progress.
        /// </summary>
        public bool DisableRun { get { return CheckInProgress; } }
    }
}
