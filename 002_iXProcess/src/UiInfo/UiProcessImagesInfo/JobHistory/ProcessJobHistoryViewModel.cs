/*
 * Backs the process job history window. Initialize rebuilds one HistoryItem per job held by the
 * project manager, selects the first one and builds a text summary of all jobs. The selected item
 * feeds the restart action, which hands it to the OnRescheduleJob callback. The export action
 * writes every job as indented JSON to a file the user picks. A window hook swallows double-clicks
 * on the non-client area.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Caliburn.Micro;
using iXProcess.JsonConverters;
using iXProcess.Project;
using iXProcess.Utils;
using DalveRix.Logging;
using P1WindowsFoundation.JsonConverters;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using System.Windows.Interop;
using System.Windows.Forms;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;


namespace iXProcess.UiInfo.UiProcessImagesInfo.JobHistory
{

    internal class ProcessJobHistoryViewModel : UiWindow
    {
        private int _selectedJobIndex;
        private ProjectManager _projectManager;
        private bool _showSummary = false;
        public ObservableCollection<HistoryItem> JobHistory { get; } = new ObservableCollection<HistoryItem>();

        /// <summary>
        /// Indented output with a date converter, used by OnExport for every job.
        /// </summary>
        JsonSerializerOptions _options = new()
        {
            WriteIndented = true,
            Converters = { new DateTimeConverterUsingDateTimeParse() }
        };



        public ProcessJobHistoryViewModel(IPreviewKeyboardHandler keyboardHandler, IWindowManager windowManager,
            ProjectManager projectManager) : base("ProcessJobHistory", "Process Job History", keyboardHandler)
        {
            _projectManager = projectManager;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The hook can only be added once the window has a native handle, hence the wait for
            // SourceInitialized.
            if (view is ProcessJobHistoryView history)
            {
                history.SourceInitialized += SourceInitialized;
            }
        }

        #region DoubleClickOverWriteSolution
        protected override void OnViewLoaded(object view)
        {
            // The title bar's close action routes back to OnClose; its change is announced because
            // it is created only after the view loads.
            TitleBar = new TitleBarViewModel(this, () => OnClose());
            NotifyOfPropertyChange(nameof(TitleBar));
            base.OnViewLoaded(view);

        }
        private void SourceInitialized(object? sender, EventArgs e)
        {
            var window = Window;
            var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            // FromHwnd can return null, so the hook is added only when a source exists.
            source?.AddHook(WndProc);
        }
        private int WM_NCLBUTTONDBLCLK => 0x00A3;

        /// <summary>
        /// 0x00A3 is the Win32 non-client left-button double-click; marking it handled stops the
        /// default response to double-clicking the title bar, such as maximizing or restoring the
        /// window.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }
            return nint.Zero;
        }

        #endregion DoubleClickOverWriteSolution

        public void Initialize()
        {
            // Clearing first keeps repeat calls from duplicating jobs; setting index 0 afterwards
            // picks the first job or, with no jobs, clears the selection through the clamp in
            // SelectedJobIndex.
            JobHistory.Clear();
            foreach (var job in _projectManager.ProcessJobs)
            {
                JobHistory.Add(new HistoryItem(job, _projectManager));
            }

            SelectedJobIndex = 0;
            OnSummary();
        }

        public void OnExport()
        {
            var result = new StringBuilder();
            foreach (var processJobHistory in JobHistory)
            {
                // Each job becomes its own JSON document, appended with no separator between them.
                result.Append(JsonSerializer.Serialize(processJobHistory.ProcessJob, _options));
            }
            result.ToString();

            try
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.FileName = $"ProcessingData";
                    dialog.DefaultExt = "log";
                    dialog.Filter = "Log file (.log)|*.log";

                    try
                    {
                        // An empty path leaves the dialog's default folder, and a failure to
                        // resolve the project folder only logs a warning before the dialog opens
                        // anyway.
                        var path = Path.GetFullPath(_projectManager.CreateProjectFolder());
                        if (path != "")
                            dialog.InitialDirectory = path;
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Could not set initial directory " + e.Message);
                    }

                    // Nothing is written when the user cancels; errors from opening or writing the
                    // file reach the outer catch and show a popup.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var writer = new StreamWriter(dialog.OpenFile());
                        writer.Write(result);
                        writer.Close();
                    }
                };
            }
            catch (Exception e)
            {
                PopupMessage.Show(PopupMessage.PopupMessages.OK, "Save Logfile",
                    "Failed to save log file." + e.Message, Window, true);
            }
        }

        public void OnRestart()
        {
            // Logged even when nothing is selected and the method returns without rescheduling.
            Logger.LogInformation("Reschedule old process job");
            if (SelectedItem == null)
            {
                return;
            }

            OnRescheduleJob(SelectedItem);
        }

        public void OnSummary()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Processing summary:");
            builder.AppendLine();
            foreach (var historyItem in JobHistory)
            {
                // A job that has no start time shows an empty start time.
                builder.AppendLine(
                    $"Process job '{historyItem.Name}' ({historyItem.ProcessType}) started at {historyItem.ProcessJob.Started?.ToString("dd/MM/yyyy HH:mm:ss")} had {historyItem.ImageJobs.Count} image{historyItem.ImageJobs.Count.PluEnd("s")}");
                // IIQ jobs add color depth and tile size; export-list jobs show only counts and
                // duration.
                if (historyItem.ProcessIIQ)
                {
                    builder.AppendLine(
                    $"{historyItem.Summary}, {historyItem.Duration}, {historyItem.OutputColorDepth}, {historyItem.OutputTileSize}");
                }
                else
                {
                    builder.AppendLine(
                    $"{historyItem.Summary}, {historyItem.Duration}");
                }

                // Errors and then warnings are listed per image, and each job ends with a divider
                // line between blank lines.
                if (historyItem.ImageJobs.Any(i => i.HasError))
                {
                    foreach (var error in historyItem.ImageJobs.Where(i => i.HasError))
                    {
                        builder.AppendLine(
                            $"Image {error.ImageJob.ImageName} had an error: {error.ImageJob.ErrorStateMessageLong}");
                    }
                }

                if (historyItem.ImageJobs.Any(i => i.HasWarning))
                {
                    foreach (var warning in historyItem.ImageJobs.Where(i => i.HasWarning))
                    {
                        builder.AppendLine(
                            $"Image {warning.ImageJob.ImageName} had a warning: {warning.ImageJob.ErrorStateMessageLong}");
                    }
                }

                builder.AppendLine();
                builder.AppendLine(
                    "--------------------------------------------------------------------------");
                builder.AppendLine();
            }

            // Summary has no change notification of its own, so it is raised here explicitly.
            Summary = builder.ToString();
            NotifyOfPropertyChange(() => Summary);

        }

        public void OnClose()
        {
            this.TryCloseAsync();
        }

        public TitleBarViewModel TitleBar { get; private set; }
        public int SelectedJobIndex
        {
            get => _selectedJobIndex;
            set
            {
                // Set stores and announces the raw value first, and an out-of-range value is then
                // clamped without a second notification. For example, 5 with three jobs becomes 2
                // and selects the third job, while an empty list gives -1 and no selection.
                Set(ref _selectedJobIndex, value);
                if (value >= JobHistory.Count)
                {
                    _selectedJobIndex = JobHistory.Count - 1;
                }

                // Negative indices, such as -1 from an empty list, leave SelectedItem null, which
                // makes IsEnabled false.
                if (JobHistory.Count > 0 && _selectedJobIndex >= 0)
                {
                    SelectedItem = JobHistory[_selectedJobIndex];
                }
                else
                {
                    SelectedItem = null;
                }

                NotifyOfPropertyChange(() => IsEnabled);

            }
        }

        public bool IsEnabled => SelectedItem != null;

        public HistoryItem? SelectedItem { get; private set; }

        public Action<HistoryItem>? OnRescheduleJob { get; set; }

        public bool ShowSummary
        {
            get => _showSummary;
            set
            {
                // Turning the summary on rebuilds it from the current JobHistory; turning it off
                // only flips the button text.
                Set(ref _showSummary, value);
                if (_showSummary)
                {
                    OnSummary();
                }
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        public string ButtonText => ShowSummary ? "Show Overview" : "Show Summary";

        public string Summary { get; set; }
    }
}
