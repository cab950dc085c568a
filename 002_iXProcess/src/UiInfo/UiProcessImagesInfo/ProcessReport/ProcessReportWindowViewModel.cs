/*
 * Builds a plain-text report for a finished ProcessJob, shows it and lets the user save it as a
 * .log file. Open checks that the job has ended, stores it and sets Info from CreateReport.
 * CreateReport picks the processing or the export layout depending on whether the recipe processed
 * IIQ files. Either layout also sets Headline, which CreateReport then appends at the end. Once
 * the view is attached, a hook on the window's message loop swallows non-client double-clicks.
 * OnSave writes the current Info text to a file the user chooses, starting in the project folder
 * when that folder can be created.
 */
namespace iXProcess.UiInfo.UiProcessImagesInfo.ProcessReport
{
    using iXProcess.Project;
    using iXProcess.Utils;
    using DalveRix.Logging;
    using P1WindowsFoundation.KeyboardManager;
    using P1WindowsFoundation.UiCommon;
    using P1WindowsFoundation.UiMessageBox;
    using P1WindowsFoundation.UiTitleBar;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;

    internal class ProcessReportWindowViewModel : UiWindow
    {
        /// <summary>
        /// Holds the job last passed to Open; every report builder reads it, so they must not run
        /// before Open has succeeded.
        /// </summary>
        private ProcessJob _job;
        private IWindowManager _windowManager;
        private ProjectManager _projectManager;
        private string _info = "";
        /// <summary>
        /// Set by the report builders through Headline and appended by CreateReport, so it has to
        /// be updated before that append.
        /// </summary>
        private string _headline = "";
        private bool _isReportEnabled = true;
        private bool _reportIncludeInfo;

        public ProcessReportWindowViewModel(Window owner, IPreviewKeyboardHandler previewKeyboardHandler, IWindowManager windowManager, ProjectManager projectManager) : base("ProcessReportWindow", "Processing Report", previewKeyboardHandler)
        {
            // The base class may not have created a window yet; the owner is assigned only when it
            // has.
            if (_window != null) _window.Owner = owner;
            _projectManager = projectManager;
            _windowManager = windowManager;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            ProcessReportWindowView vw = view as ProcessReportWindowView;
            if (vw != null)
            {
                // The native window handle doesn't exist until SourceInitialized fires, so the
                // message hook is installed then rather than here.
                vw.SourceInitialized += SourceInitialized;
            }
        }

        private void SourceInitialized(object sender, EventArgs e)
        {
            // HwndSource.FromHwnd returns null when the handle has no HwndSource, hence the
            // null-conditional AddHook.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(base.Window).Handle);
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// Win32 message for a left double-click in the window's non-client area, such as the title
        /// bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK { get { return 0xA3; } }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking the message handled stops WPF and the default window procedure from acting
            // on it, so a caption double-click doesn't maximize or restore the window. Every other
            // message passes through, and the return value is then ignored.
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            // TitleBar has a private setter that raises no notification, so the change is raised
            // by hand. The close callback goes through TryCloseAsync so that normal deactivation
            // runs.
            this.TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false);
            this.NotifyOfPropertyChange(nameof(this.TitleBar));
            base.OnViewLoaded(view);
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {

            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public void Open(ProcessJob job)
        {
            // A null job, or one without an end time, shows an error and leaves the previous job
            // and report in place.
            if ((job == null) || (job.Ended == null))
            {
                PopupMessage.Show(FormMessageIcon.Error, "Processing Log", "Job has not run yet");
                return;
            }

            _job = job;
            WindowTitle = "Log for: " + job.Name;

            // Raises the change, so a report window that is already open shows the new job.
            Info = CreateReport();
        }

        private string CreateReport()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{_job.Name}:");
            sb.AppendLine();
            // The recipe's ProcessIIQ flag picks the layout. Either builder sets Headline as a
            // side effect, and that must happen before _headline is appended below.
            if (_job.Recipe.ProcessIIQ)
            {
                sb.Append(CreateProcessingReport());
            }
            else
            {
                sb.Append(CreateExportReport());
            }

            sb.Append(_headline);
            return sb.ToString();
        }

        private StringBuilder CreateProcessingReport()
        {
            StringBuilder sb = new StringBuilder();
            string depth = "";
            int errors;
            // ForceRGB24 and ForceARGB32 both report 8-bit; Default and any unlisted value report
            // Unknown.
            switch (_job.Recipe.OutputColorDepth)
            {
                case ProcessRecipe.ColorDepth.Default:
                    depth = "Unknown";
                    break;
                case ProcessRecipe.ColorDepth.ForceRGB24:
                    depth = "8-bit";
                    break;
                case ProcessRecipe.ColorDepth.ForceRGB48:
                    depth = "16-bit";
                    break;
                case ProcessRecipe.ColorDepth.ForceARGB32:
                    depth = "8-bit";
                    break;
                default:
                    depth = "Unknown";
                    break;
            }
            sb.Append($"Color depth: {depth}, started at: {_job.Started}");
            sb.AppendLine();
            sb.Append($"Process details: Stitched RGB: {_job.Recipe.DualHeadConfig.StitchedRGB}, Corrected RGB: {_job.Recipe.SingleHeadConfig.CorrectedRGB}, Four band: {_job.Recipe.TripleHeadConfig.FourBand}, Three band: {_job.Recipe.TripleHeadConfig.ThreeBand}");
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine();
            errors = 0;
            // Only non-NIR image jobs get a row; each row holds the name, state and time padded to
            // fixed widths, followed by the job's output files.
            foreach (ImageJob job in _job.StoredImages)
            {
                if (!job.IsNirImage)
                {
                    // Both labels are padded to the same width, so the column doesn't shift with
                    // the count; zero paths also use "Files: ".
                    string files = job.Paths.Count == 1 ? "File:  " : "Files: ";
                    // The fixed widths add up to 66 characters (16 + 8 + 14 + 7 + 10 + 1 + 10),
                    // which is why continuation lines below are indented by CreateSpaces(66). A
                    // value longer than its width shifts only the first file line.
                    string name = $"{job.ImageData.NiceName,-16} State: {job.State,-14} Time: {job.Duration,-10} {files,-10}";
                    sb.Append(name);
                    int count = 0;
                    int total = job.Paths.Count;
                    foreach (var path in job.Paths)
                    {
                        string file = "";
                        // NDVI keys get one space after the colon; all other keys get two.
                        if (path.Key == "NDVI")
                        {
                            file = path.Key + ": " + path.Value;
                        }
                        else
                        {
                            file = path.Key + ":  " + path.Value;
                        }
                        count++;
                        // Trace for three paths: the first goes on the header line and ends it,
                        // the second is indented and ends its line, and the third is indented
                        // without a line end, which the AppendLine after the state checks
                        // supplies. A single path stays on the header line.
                        if (total == 1)
                        {
                            sb.Append(file);
                        }
                        else if ((count == 1) && (total > 1))
                        {
                            sb.Append(file);
                            sb.AppendLine();
                        }
                        else if ((count > 1) && (count < total))
                        {
                            string spaces = CreateSpaces(66);
                            sb.Append($"{spaces}{file}");
                            sb.AppendLine();
                        }
                        else
                        {
                            string spaces = CreateSpaces(66);
                            sb.Append($"{spaces}{file}");
                        }
                    }

                    // Warnings increment the same counter as errors, so the headline's Error count
                    // includes both, and a job in both states counts twice.
                    if (job.HasErrorState)
                    {
                        sb.AppendLine();
                        errors++;
                        sb.Append($" **ERROR** {job.ErrorStateMessageLong}");
                    }
                    if (job.HasWarningState)
                    {
                        sb.AppendLine();
                        errors++;
                        sb.Append($" **WARNING** {job.ErrorStateMessageLong}");
                    }
                    sb.AppendLine();
                }
            }
            sb.AppendLine();

            // The image count uses the same NIR filter as the loop, so it matches the number of
            // rows.
            Headline = $"{_job.StoredImages.Count(i => !i.IsNirImage)} image{_job.StoredImages.Count(i => !i.IsNirImage).PluEnd()} processed, {errors} Error{errors.PluEnd()}. Total {_job.Duration}";
            return sb;
        }

        /// <summary>
        /// Uses the same row format as the processing report, but without any file paths.
        /// </summary>
        private StringBuilder CreateExportReport()
        {
            StringBuilder sb = new StringBuilder();
            int errors;
            errors = 0;
            foreach (ImageJob job in _job.StoredImages)
            {
                if (!job.IsNirImage)
                {
                    string name = $"{job.ImageData.NiceName,-16} State: {job.State,-14} Time: {job.Duration,-10} ";
                    sb.Append(name);
                    if (job.HasErrorState)
                    {
                        sb.AppendLine();
                        errors++;
                        sb.Append($" **ERROR** {job.ErrorStateMessageLong}");
                    }
                    if (job.HasWarningState)
                    {
                        sb.AppendLine();
                        errors++;
                        sb.Append($" **WARNING** {job.ErrorStateMessageLong}");
                    }
                    sb.AppendLine();
                }
            }
            sb.AppendLine();

            Headline = $"{_job.StoredImages.Count(i => !i.IsNirImage)} image{_job.StoredImages.Count(i => !i.IsNirImage).PluEnd()} processed, {errors} Error{errors.PluEnd()}. Total {_job.Duration}";

            return sb;
        }

        /// <summary>
        /// Builds a run of the given number of spaces; zero or a negative count gives an empty
        /// string.
        /// </summary>
        private string CreateSpaces(int spaces)
        {
            string value = "";
            for (int i = 0; i < spaces; i++)
            {
                value += " ";
            }
            return value;
        }

        public TitleBarViewModel TitleBar { get; private set; }

        public void OnClose()
        {
            TryCloseAsync(null);
        }

        public string Info
        {
            get { return _info; }
            // Caliburn's Set raises PropertyChanged only when the new value differs from the old
            // one.
            set => this.Set(ref _info, value);
        }

        public string Headline
        {
            get { return _headline; }
            set => this.Set(ref _headline, value);
        }


        public bool IsReportEnabled
        {
            get { return _isReportEnabled; }
            set => this.Set(ref _isReportEnabled, value);
        }

        public bool ReportIncludeInfo
        {
            get { return _reportIncludeInfo; }
            set => this.Set(ref _reportIncludeInfo, value);
        }

        public void OnSave()
        {
            // The text is captured before the dialog opens, so the file matches the report as it
            // was when Save was pressed.
            string info = _info;

            try
            {
                using (SaveFileDialog saveDialog = new SaveFileDialog())
                {
                    saveDialog.FileName = "iXProcessLog";
                    saveDialog.DefaultExt = "log";
                    saveDialog.Filter = "Log file (.log)|*.log";

                    try
                    {
                        // If the project folder can't be created or resolved, only a warning is
                        // logged and the dialog opens in its default location. An empty path makes
                        // GetFullPath throw, which lands in the same catch.
                        string temp = _projectManager.CreateProjectFolder();
                        string folder = Path.GetFullPath(temp);
                        if (folder != "")
                        {
                            saveDialog.InitialDirectory = $"{folder}";
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning($"Could not set initial directory {ex.Message}");
                    }

                    // Nothing is written if the user cancels.
                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        // OpenFile creates or overwrites the chosen file, and closing the writer
                        // also closes that stream.
                        StreamWriter writer = new StreamWriter(saveDialog.OpenFile());
                        writer.Write(info);
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog or the write is shown to the user rather than
                // thrown.
                PopupMessage.Show(FormMessageIcon.Error, "Save Logfile", "Failed to save log file." + ex.Message, Window);
            }
        }
    }
}
