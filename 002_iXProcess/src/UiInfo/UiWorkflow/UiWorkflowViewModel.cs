/*
 * Backs the report and export tab. It shows guide text for the current state, edits report fields
 * that live in the project manager, loads a logo image and starts PDF or JSON summary generation.
 * Project-loaded, workflow-step and export-request events arrive through a data event dispatcher:
 * load events refresh every project-backed property and pick the guide, and export requests call
 * the same methods as the view's buttons. An export checks that a project is loaded, that no
 * export is running and that the project is saved. It then sets up a busy cursor, a progress
 * dialog and a new cancellation source and runs the creator on a worker task, whose progress,
 * maximum and finished events drive the bar and end the export; the cancel button of either dialog
 * ends it early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.SummaryExport;
using iXProcess.UiWizard.WizardSteps;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using UiMessageBox = P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.Window;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text;
using System.Windows.Threading;

namespace iXProcess.UiInfo.UiWorkflow
{
    internal class UiWorkflowViewModel : ClosableViewModel, IDataEventHandler, IReportDataHolder, ITabViewModel
    {
        /// <summary>
        /// Set while an export runs, and blocks a second export until the creator finishes or the
        /// dialog is cancelled.
        /// </summary>
        private bool _exportInProgress;
        /// <summary>
        /// Cached logo bitmap; while it is null, the next read loads it again from LogoPath.
        /// </summary>
        private BitmapSource _logoImageSource;

        private readonly ProjectManager _projectManager;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly DataEventDispatcher _dataEventDispatcher;
        private bool _isProjectLoaded;
        private readonly IWindowManager _windowManager;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private readonly Dispatcher _dispatcher;
        private readonly PDFSummaryCreator _pdfSummaryCreator;
        private readonly JsonSummaryCreator _jsonSummaryCreator;
        /// <summary>
        /// Cancellation for the running export. It is replaced on each export and set to null after
        /// a cancel.
        /// </summary>
        private CancellationTokenSource _cancelReportCreation;
        private UiBusyCursor _busyCursor;
        private IProgressBarJobGroup _jobGroup;
        private IProgressBar _progress;
        /// <summary>
        /// Progress units per reported step. The bar's maximum is the step count times this value,
        /// and each progress update advances the bar by this amount.
        /// </summary>
        private readonly int _progressStep;
        /// <summary>
        /// Guide texts by index: 0 is empty and used with no project, 1 is the approval hint, and
        /// 2, when present, is the project status summary.
        /// </summary>
        private readonly List<string> _guides = new();
        private int _guideNo;
        private bool _useFullSet;

        private enum EventId
        {
            kIsProjectLoadedEvent,
            kWorkflowStepEvent,
            KCreatePDF,
            kCreateJson
        }

        public UiWorkflowViewModel(ProjectManager projectManager,
                                   PDFSummaryCreator pdfSummaryCreator,
                                   JsonSummaryCreator jsonSummaryCreator,
                                   ProjectEventGroup projectEventGroup,
                                   IWindowManager windowManager,
                                   IPreviewKeyboardHandler keyboardHandler) :
                                   base("Close")
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);

            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoadedEvent);
            _projectEventGroup.WorkflowStep.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowStepEvent);
            _projectEventGroup.CreatePDFReport.Subscribe(_dataEventDispatcher, (int)EventId.KCreatePDF);
            _projectEventGroup.CreateJsonOutput.Subscribe(_dataEventDispatcher, (int)EventId.kCreateJson);

            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _progressStep = 5;

            _pdfSummaryCreator = pdfSummaryCreator;
            _jsonSummaryCreator = jsonSummaryCreator;

            // Both creators report to the same handlers, which act on whichever progress bar and
            // job group the latest export set up.
            _pdfSummaryCreator.ProgressUpdate += OnProgressUpdate;
            _jsonSummaryCreator.ProgressUpdate += OnProgressUpdate;
            _pdfSummaryCreator.ProgressMax += OnUpdateMax;
            _jsonSummaryCreator.ProgressMax += OnUpdateMax;
            _pdfSummaryCreator.FinishedCreation += OnFinishedReportCreation;
            _jsonSummaryCreator.FinishedCreation += OnFinishedReportCreation;

            SetupGuideLines();
        }

        public void OnVisible()
        {
            SetupSummaryGuide();
            // Showing the tab rebuilds the status summary so guide 2 reflects the project as it is
            // now.
            GuideNo = 2;
        }

        public void OnInvisible() { }

        private void SetupGuideLines()
        {
            StringBuilder stringBuilder = new();
            // The empty builder text becomes guide 0, shown when no project is loaded.
            _guides.Add(stringBuilder.ToString());

            stringBuilder.Clear();
            stringBuilder.AppendLine("Approve the project");
            _guides.Add(stringBuilder.ToString());
        }

        private void SetupSummaryGuide()
        {
            // Only the summary entry is replaced; guides 0 and 1 are kept. The insert at index 2
            // relies on the two fixed guides added in the constructor.
            if (_guides.Count > 2)
            {
                _guides.RemoveAt(2);
            }

            ObservableCollection<TextLine> summary = _projectManager.GetProjectStatusSummary();
            StringBuilder stringBuilder = new();

            foreach (TextLine item in summary)
            {
                // Each status line becomes its own text line prefixed with a dash.
                stringBuilder.AppendLine($"- {item.TheText}");
            }

            _guides.Insert(2, stringBuilder.ToString());
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoadedEvent:
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        IsProjectLoaded = true;
                        // The cached logo belongs to the previous project.
                        _logoImageSource = null;

                        // These getters read straight from the project manager, so each is raised
                        // again to show the newly loaded project's values.
                        NotifyOfPropertyChange(() => CompanyName);
                        NotifyOfPropertyChange(() => Location);
                        NotifyOfPropertyChange(() => Aircraft);
                        NotifyOfPropertyChange(() => Customer);
                        NotifyOfPropertyChange(() => Date);
                        NotifyOfPropertyChange(() => ReviewdBy);
                        NotifyOfPropertyChange(() => Operator);
                        NotifyOfPropertyChange(() => Approved);
                        NotifyOfPropertyChange(() => Notes);
                        NotifyOfPropertyChange(() => IsProjectLoaded);
                        NotifyOfPropertyChange(() => LogoImageSource);
                        GuideNo = 1;
                    }
                    else
                    {
                        IsProjectLoaded = false;
                        GuideNo = 0;
                    }
                    // ShowContent reads the event group directly and has no backing field, so it
                    // must be raised on both load and unload.
                    NotifyOfPropertyChange(() => ShowContent);
                    break;
                case EventId.kWorkflowStepEvent:
                    // Only the report and export step shows the summary guide; every other step
                    // returns to the approval guide.
                    if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.ReportAndExport)
                    {
                        SetupSummaryGuide();
                        GuideNo = 2;
                    }
                    else
                    {
                        GuideNo = 1;
                    }
                    break;
                case EventId.KCreatePDF:
                    // Export requests from the event group go through the same checks as the
                    // buttons.
                    OnExportPDF();
                    break;
                case EventId.kCreateJson:
                    OnExportJson();
                    break;
            }
        }

        public void OnAddLogo()
        {
            using var openFileDialog = new System.Windows.Forms.OpenFileDialog();

            openFileDialog.Filter = "Image Files|*.jpg;*.jpeg;*.png"; // Set filter for image files
            if (openFileDialog.ShowFileDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Assigning the path resets the cached logo and refreshes LogoImageSource, but
                // only when the new path differs from the stored one.
                LogoPath = openFileDialog.FileName;
            }
        }

        public void OnExportPDF()
        {
            // The checks run in this order, and each one stops the export. With no project a
            // message is shown, a running export is only logged, and an unsaved project gets an OK
            // prompt that calls SaveProjectAs, after which the user must start the export again.
            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
                UiMessageBox.PopupMessage.Show(-1, "Wait", "Please open a project before exporting");
                return;
            }

            if (_exportInProgress)
            {
                Logger.LogDebug("ReportViewModel: cannot export while exporting..");
                return;
            }

            if (!_projectManager.IsProjectSaved)
            {
                UiMessageBox.PopupMessage.ShowOK(-1, "Save project", "Please save the project and try again", () => _projectManager.SaveProjectAs(null));
                return;
            }

            // Any earlier busy cursor is disposed before a new one is made, so only one is kept.
            _busyCursor?.Dispose();
            _busyCursor = null;
            _busyCursor = new UiBusyCursor();

            // The dialog's cancel button calls CancelPDFExportAndExit, which ends this export.
            _jobGroup = MultiProgressBar.Create("PDF Report", false, CancelPDFExportAndExit);
            _progress = _jobGroup.AddJob("Exporting PDF");
            // Example: a creator with 12 steps gives a maximum of 60, and twelve progress updates
            // of 5 fill the bar.
            _progress.SetMax(_pdfSummaryCreator.ProgressSteps * _progressStep);
            ExportInProgress = true;

            // A leftover source is cancelled and disposed before a fresh one is created for this
            // run.
            _cancelReportCreation?.Cancel();
            _cancelReportCreation?.Dispose();
            _cancelReportCreation = new CancellationTokenSource();

            // Generation runs on a thread pool task; the third argument is fixed to false for the
            // PDF export.
            Task.Run(() => _pdfSummaryCreator.GenerateSummary(this, _cancelReportCreation.Token, false));
        }

        public void OnExportJson()
        {
            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
                UiMessageBox.PopupMessage.Show(-1, "Wait", "Please open a project before exporting");
                return;
            }

            if (_exportInProgress)
            {
                Logger.LogDebug("ReportViewModel: cannot export while exporting..");
                return;
            }

            if (!_projectManager.IsProjectSaved)
            {


                UiMessageBox.PopupMessage.ShowOK(-1, "Save project", "Please save the project and try again", () => _projectManager.SaveProjectAs(null));
                return;
            }

            _busyCursor?.Dispose();
            _busyCursor = null;
            _busyCursor = new UiBusyCursor();

            _jobGroup = MultiProgressBar.Create("Json Report", false, CancelPDFExportAndExit);
            _progress = _jobGroup.AddJob("Exporting Json");
            // Uses the same progress scaling as the PDF export, based on the JSON creator's step
            // count.
            _progress.SetMax(_jsonSummaryCreator.ProgressSteps * _progressStep);
            ExportInProgress = true;

            _cancelReportCreation?.Cancel();
            _cancelReportCreation?.Dispose();
            _cancelReportCreation = new CancellationTokenSource();

            // Unlike the PDF export, this passes UseFullSet as the third argument.
            Task.Run(() => _jsonSummaryCreator.GenerateSummary(this, _cancelReportCreation.Token, _useFullSet));
        }

        /// <summary>
        /// Serves as the cancel callback for both export dialogs. It writes a final progress
        /// message, cancels and drops the token source, then runs the normal finish steps itself.
        /// </summary>
        private void CancelPDFExportAndExit()
        {
            Logger.LogDebug("ReportViewModel: canceled pdf creation");
            _progress.UpdateProgress(1, "Stopping pdf creation");
            _cancelReportCreation?.Cancel();
            _cancelReportCreation?.Dispose();
            _cancelReportCreation = null;
            OnFinishedReportCreation();
        }

        private void OnProgressUpdate(string text)
        {
            Logger.LogDebug("ReportViewModel: ProgressUpdate - " + text);
            // Each reported step advances the bar by the fixed step size.
            _progress.UpdateProgress(_progressStep, text);
        }

        private void OnUpdateMax(int max)
        {
            // Rescales the maximum from a creator's new step count, using the same factor as at
            // the start.
            _progress.SetMax(max * _progressStep);
        }

        /// <summary>
        /// Clears the in-progress flag, closes the progress job and its group, then disposes the
        /// busy cursor.
        /// </summary>
        private void OnFinishedReportCreation()
        {
            ExportInProgress = false;
            _progress.Close();
            _jobGroup.Done(false);
            // The cursor is disposed through the application dispatcher, so this runs on the UI
            // thread whatever thread reports completion.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _busyCursor?.Dispose();
                _busyCursor = null;
            });
        }

        /// <summary>
        /// Handles a key event from a text box. Pressing Enter pushes the text binding to its
        /// source at once and moves focus away from the box.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            var keyEventArgs = context.EventArgs as KeyEventArgs;
            var textBox = context.Source as TextBox;

            if (textBox == null) return;

            if (keyEventArgs.Key == Key.Enter)
            {
                var dp = TextBox.TextProperty;
                var expression = BindingOperations.GetBindingExpression(textBox, dp);
                if (expression != null)
                {
                    expression.UpdateSource();
                    Keyboard.ClearFocus();
                }

                // find first focusable parent and focus it
                for (DependencyObject parent = textBox.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    // The walk starts at the logical parent, then follows visual parents, and
                    // stops at the first focusable element.
                    if (parent is UIElement element && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }
                }
            }
        }
        public bool ShowContent => _projectEventGroup.IsProjectLoaded.Data;

        public bool IsProjectLoaded
        {
            get => _isProjectLoaded;
            set => Set(ref _isProjectLoaded, value, nameof(IsProjectLoaded));
        }

        /// <summary>
        /// Falls back to "No guide available" when the index is past the end of the list.
        /// </summary>
        public string Guide => _guideNo < _guides.Count ? _guides[_guideNo] : "No guide available";
        public int GuideNo
        {
            get => _guideNo;
            // The setter always raises Guide, even for the same number, because the summary text
            // at index 2 can change while GuideNo stays 2.
            set { _guideNo = value; NotifyOfPropertyChange(() => Guide); }
        }

        public bool UseFullSet
        {
            get => _useFullSet;
            set => Set(ref _useFullSet, value, nameof(UseFullSet));
        }

        public string CompanyName
        {
            // Report fields are stored in the project manager, not here; each setter writes
            // through and raises its own change.
            get => _projectManager.CompanyName;
            set
            {
                _projectManager.CompanyName = value;
                NotifyOfPropertyChange(() => CompanyName);
            }
        }

        public string Location
        {
            get => _projectManager.Location;
            set
            {
                _projectManager.Location = value;
                NotifyOfPropertyChange(() => Location);
            }
        }

        public string Aircraft
        {
            get => _projectManager.Aircraft;
            set
            {
                _projectManager.Aircraft = value;
                NotifyOfPropertyChange(() => Aircraft);
            }
        }

        public string Customer
        {
            get => _projectManager.Customer;
            set
            {
                _projectManager.Customer = value;
                NotifyOfPropertyChange(() => Customer);
            }
        }

        public string Date
        {
            get => _projectManager.Date;
            set
            {
                _projectManager.Date = value;
                NotifyOfPropertyChange(() => Date);
            }
        }

        public string Operator
        {
            get => _projectManager.Operator;
            set
            {
                _projectManager.Operator = value;
                NotifyOfPropertyChange(() => Operator);
            }
        }

        public bool Approved
        {
            get => _projectManager.Approved;
            set
            {
                _projectManager.Approved = value;
                NotifyOfPropertyChange(() => Approved);
            }
        }

        public string Notes
        {
            get => _projectManager.Notes;
            set
            {
                _projectManager.Notes = value;
                NotifyOfPropertyChange(() => Notes);
            }
        }

        public string ReviewdBy
        {
            get => _projectManager.Reviewer;
            set
            {
                _projectManager.Reviewer = value;
                NotifyOfPropertyChange(() => ReviewdBy);
            }
        }

        public bool ExportInProgress
        {
            get => _exportInProgress;
            set => Set(ref _exportInProgress, value, nameof(ExportInProgress));
        }

        public BitmapSource LogoImageSource
        {
            get
            {
                // Loads lazily on the first read after the cache is cleared, and skips a null or
                // empty path.
                if (_logoImageSource == null && LogoPath != null && LogoPath != "")
                {
                    try
                    {
                        _logoImageSource = new BitmapImage(new Uri(LogoPath));
                    }
                    catch (Exception)
                    {
                        // On failure the cache stays null, so the next read tries the file again
                        // and shows this message again.
                        UiMessageBox.PopupMessage.Show(-1, "Error", "Couldn't load the image, please try another image");
                    }
                }
                return _logoImageSource;
            }
        }

        private string LogoPath
        {
            get => _projectManager.LogoPath;
            set
            {
                // Only a real path change clears the cache and refreshes the bound image.
                if (_projectManager.LogoPath != value)
                {
                    _projectManager.LogoPath = value;
                    _logoImageSource = null;
                    NotifyOfPropertyChange(() => LogoImageSource);
                }
            }
        }
    }
}
