/*
 * Drives a tab that runs image checks on the project's working set and lists every image that
 * carries problem tags. The constructor builds the settings panel: check options bound to
 * CheckImagesEventGroup values, plus Run, Cancel, Exclude and Export actions. At construction it
 * subscribes only to IsProjectLoaded; the remaining events are subscribed when a project loads and
 * unsubscribed when it unloads. All events arrive through one DataEventDispatcher and are routed
 * by EventId in HandleDataEvent. A run hands the working-set images to CheckImage, which reports
 * each image through UpdateUi and the end of the run through ChecksDone. Rebuilds of the list on
 * working-set changes are deferred while the tab is hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VelvaTo;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.ImageChecks;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.Window;
using P1WindowsFoundation.UiMessageBox;
using System.Windows;

namespace iXProcess.UiInfo.UiCheckImagesInfo
{
    internal class UiCheckImagesInfoViewModel : ClosableViewModel, IDataEventHandler, ITabViewModel
    {
        /// <summary>
        /// These values are the client ids used when subscribing and when switching in
        /// HandleDataEvent, so each one must stay distinct.
        /// </summary>
        private enum EventId
        {
            kIsProjectLoaded = 0,
            kWorkingSetChanged,
            kRunChecks,
            kCancelChecks,
            kExcludeAll,
            kChecksDone,
            kExportList,
            kAnalysisInProgress
        };

        private ProjectEventGroup _projectEventGroup;
        private CheckImagesEventGroup _checkImagesEventGroup;
        private DataEventDispatcher _dataEventDispatcher;

        private Project.ProjectManager _projectManager;

        private CheckImage _imageCheck;

        /// <summary>
        /// Holds one row for each image that has at least one problem tag.
        /// </summary>
        public BindableCollection<CheckImageItem> IssueList { get; set; } = new BindableCollection<CheckImageItem>();

        private int _maxProgress = 100;
        private int _progress;
        private string _progressText = "";
        private bool _checkInProgress;
        private SettingsButtonViewModel _runButton;
        /// <summary>
        /// Set when the working set changes while the tab is hidden, so that OnVisible can rebuild
        /// the list later.
        /// </summary>
        private bool _workingSetUpdated = false;
        private readonly SettingsButtonViewModel _cancelButton;
        private readonly EventGroups.UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly ImageSelection _imagesSelection;

        public UiCheckImagesInfoViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, CheckImagesEventGroup checkImagesEventGroup, EventGroups.UiConfigurationEventGroup uiConfigurationEventGroup, ImageSelection imageSelection) : base("Close")
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _checkImagesEventGroup = checkImagesEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _imagesSelection = imageSelection;
            _dataEventDispatcher = new DataEventDispatcher(this);

            // Only the project-load event is subscribed here; the events in Subscribe are attached
            // and detached as a project loads and unloads.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
            _imageCheck = new CheckImage(projectManager, checkImagesEventGroup, projectEventGroup);

            SettingsViewModel settingsViewModel = new SettingsViewModel("Settings");
            SettingsSectionViewModel settingsCheckImagesSection = new SettingsSectionViewModel("Checks", _uiConfigurationEventGroup.ExpandCheckImageOptions);
            settingsViewModel.AddSection(settingsCheckImagesSection);

            var checksGroup = new SettingsGroupViewModel("Options");
            settingsCheckImagesSection.AddGroup(checksGroup);

            // Each option is bound to a bool in the event group, and its tooltip is taken from the
            // description of the matching check.
            checksGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Find IIQ File", checkImagesEventGroup.FindIIQFile)) { ToolTip = _imageCheck.FindIIQImageCheck.Description });
            checksGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Check Access to Metadata", checkImagesEventGroup.CheckSize)) { ToolTip = _imageCheck.MetadataImageCheck.Description });
            checksGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Verify 280 Images", checkImagesEventGroup.VerifyCompound)) { ToolTip = _imageCheck.VerifyCompoundCheck.Description });

            SettingsSectionViewModel settingsActionSection = new SettingsSectionViewModel("Actions", _uiConfigurationEventGroup.ExpandCheckImageAction);
            settingsViewModel.AddSection(settingsActionSection);

           SettingsGroupViewModel settingsActionGroup = new SettingsGroupViewModel("Actions");
            settingsActionSection.AddGroup(settingsActionGroup);

            //Add actions
            _runButton = new SettingsButtonViewModel(new EmptyDataObject("Run Checks", checkImagesEventGroup.RunChecks));
            // Run starts enabled and Cancel starts disabled; OnRun and ChecksDone swap these
            // states.
            _runButton.ButtonContent = "Run";
            _runButton.ToolTip = "Run all checks";
            _runButton.IsEnabled = true;
            settingsActionGroup.AddSetting(_runButton);

            _cancelButton = new SettingsButtonViewModel(new EmptyDataObject("Cancel Checks", checkImagesEventGroup.CancelChecks));
            _cancelButton.ButtonContent = "Cancel";
            _cancelButton.ToolTip = "Cancel all running checks";
            _cancelButton.IsEnabled = false;
            settingsActionGroup.AddSetting(_cancelButton);

            // Toggling this bool raises ExcludeCheckedImages, which HandleDataEvent routes to
            // SetExclude.
            settingsActionGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Exclude List", checkImagesEventGroup.ExcludeCheckedImages)) { ToolTip = "Exclude all images with problems" });

            settingsActionGroup.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Export List", _checkImagesEventGroup.ExportList)) { ButtonContent = "Export", ToolTip = "Export list with images with problems" });

            SettingsViewModel = settingsViewModel;
        }

        /// <summary>
        /// Subscribe to Events
        /// </summary>
        private void Subscribe()
        {
            // Subscribe and Unsubscribe must use the same event and id pairs, or a dispatcher
            // registration would remain after unloading.
            _checkImagesEventGroup.RunChecks.Subscribe(_dataEventDispatcher, (int)EventId.kRunChecks);
            _checkImagesEventGroup.CancelChecks.Subscribe(_dataEventDispatcher, (int)EventId.kCancelChecks);
            _checkImagesEventGroup.ExcludeCheckedImages.Subscribe(_dataEventDispatcher, (int)EventId.kExcludeAll);
            _checkImagesEventGroup.ChecksDone.Subscribe(_dataEventDispatcher, (int)EventId.kChecksDone);
            _checkImagesEventGroup.ExportList.Subscribe(_dataEventDispatcher, (int)EventId.kExportList);

            _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int)EventId.kWorkingSetChanged);
            _projectEventGroup.IsPathsAnalysisInProgress.Subscribe(_dataEventDispatcher, (int)EventId.kAnalysisInProgress);
        }

        /// <summary>
        /// Unsubscribe to Events
        /// </summary>
        private void Unsubscribe()
        {
            _checkImagesEventGroup.RunChecks.Unsubscribe(_dataEventDispatcher, (int)EventId.kRunChecks);
            _checkImagesEventGroup.CancelChecks.Unsubscribe(_dataEventDispatcher, (int)EventId.kCancelChecks);
            _checkImagesEventGroup.ExcludeCheckedImages.Unsubscribe(_dataEventDispatcher, (int)EventId.kExcludeAll);
            _checkImagesEventGroup.ChecksDone.Unsubscribe(_dataEventDispatcher, (int)EventId.kChecksDone);
            _checkImagesEventGroup.ExportList.Unsubscribe(_dataEventDispatcher, (int)EventId.kExportList);

            _projectEventGroup.WorkingSetImagesUpdated.Unsubscribe(_dataEventDispatcher, (int)EventId.kWorkingSetChanged);
            _projectEventGroup.IsPathsAnalysisInProgress.Unsubscribe(_dataEventDispatcher, (int)EventId.kAnalysisInProgress);
        }

        public event Action? OnUpdateWorkingset;

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    // On load, the list is filled from images that already carry ProblemTags, so
                    // earlier findings appear without a new run.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        Subscribe();

                        IssueList.Clear();
                        IEnumerable<ImageData> results = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any());
                        foreach (var image in results)
                        {
                            CheckImageItem r = new CheckImageItem(image, image.ProblemTagsAsText, _checkImagesEventGroup);
                            IssueList.Add(r);
                        }
                    } 
                    else
                    {
                        // On unload the tab is reset and stops listening to check and working-set
                        // events.
                        Unsubscribe();
                        IssueList.Clear();
                        ProgressText = "";
                    }
                    // ShowContent has no backing field and reads IsProjectLoaded directly, so it
                    // must be notified on each load change.
                    NotifyOfPropertyChange(nameof(ShowContent));
                    break;
                case EventId.kRunChecks:
                    // The Exclude List setting is reset before OnRun clears and refills the list.
                    _checkImagesEventGroup.ExcludeCheckedImages.SetToDefault();
                    OnRun();
                    break;
                case EventId.kCancelChecks:
                    OnCancel();
                    break;
                case EventId.kChecksDone:
                    UpdateUiAfterChecks();
                    break;
                case EventId.kWorkingSetChanged:
                    // The list is rebuilt at once only when the tab is visible; otherwise the flag
                    // defers the rebuild to OnVisible.
                    if (IsVisible)
                    {
                        UpdateUiAfterChecks();
                        _workingSetUpdated = false;
                    }
                    else
                        _workingSetUpdated = true;
                    break;
                case EventId.kExcludeAll:
                    bool exclude = _checkImagesEventGroup.ExcludeCheckedImages.Data;
                    SetExclude(exclude);
                    break;
                case EventId.kExportList:
                    ExportList();
                    break;
                case EventId.kAnalysisInProgress:
                    // Nothing to do here, because OnRun reads IsPathsAnalysisInProgress.Data
                    // directly when it starts.
                    break;
            }
        }

        /// <summary>
        /// Runs checks
        /// </summary>
        public void OnRun()
        {
            Logger.LogInformation("Run checks");
            // The run needs at least one search path that is not the empty string. For example,
            // ["", ""] shows the message and returns.
            if (!_projectManager.ImageSearchPathPC.Any(p => p != ""))
            {
                PopupMessage.Show(-1, "Run check", "Please specify a path to the IIQ files before running the checks");
                return;
            }
            if (_projectEventGroup.IsPathsAnalysisInProgress.Data)
            {
                PopupMessage.Show(-1, "Run check", "Please wait until the path analysis is done");
                return;
            }

            IssueList.Clear();
            _cancelButton.IsEnabled = true;
            _runButton.IsEnabled = false;
            CheckInProgress = true;

            // The callbacks are attached before CheckImage.OnRun starts, so reports raised during
            // the run reach this view model.
            _imageCheck.OnImageChecked += UpdateUi;
            _imageCheck.OnCheckDone += ChecksDone;

            _imageCheck.OnRun(_projectManager.WorkingSet.Images);
        }

        /// <summary>
        ///  Cancel checks
        /// </summary>
        public void OnCancel()
        {
            _imageCheck.Cancel();
        }

        /// <summary>
        /// Mirrors each progress report, and for an image with problems adds a row, first removing
        /// any existing row with the same name.
        /// </summary>
        private void UpdateUi(int progress, int maxProgress, string text, ImageData image)
        {
            Progress = progress;
            MaxProgress = maxProgress;
            ProgressText = text ?? "";

            if (image != null && image.ProblemTags.Any())
            {
                CheckImageItem result = new CheckImageItem(image, image.ProblemTagsAsText, _checkImagesEventGroup);
                // Rows are matched by "GeographicNiceName Pass LinePass", for example "North Pass
                // 3". The old row is removed and the new one is appended at the end.
                if(IssueList.Any(i => i.ImageName == image.GeographicNiceName + " Pass " + image.LinePass))
                {
                    var el = IssueList.FirstOrDefault(i => i.ImageName == image.GeographicNiceName + " Pass " + image.LinePass);
                    IssueList.Remove(el);
                }
                IssueList.Add(result);
            }
        }

        /// <summary>
        /// The result flag is used as "still running": true keeps Cancel enabled and Run disabled,
        /// while false restores Run. The per-check dictionary is stored on the ProjectManager.
        /// </summary>
        private void ChecksDone(bool result, string info, Dictionary<string, bool> numOfChecks)
        {
            ProgressText = info;
            CheckInProgress = result;
            _cancelButton.IsEnabled = result;
            _runButton.IsEnabled = !result;
            _projectManager.NumberOfRunTests = numOfChecks;
        }

        /// <summary>
        /// Rebuilds the list from scratch, using the ProblemTags currently held in the working set.
        /// </summary>
        private void UpdateUiAfterChecks()
        {
            IssueList.Clear();
            IEnumerable<ImageData> results = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any());
            foreach (var image in results)
            {
                CheckImageItem r = new CheckImageItem(image, image.ProblemTagsAsText, _checkImagesEventGroup);
                IssueList.Add(r);
            }
        }

        /// <summary>
        /// Changes only rows whose ShowExcluded is true and counts them. For example, with 5 rows
        /// of which 2 qualify, passing true reports "2 out of 5 images excluded"; if none qualify,
        /// it reports "No images to exclude".
        /// </summary>
        private void SetExclude(bool excluded)
        {
            int cnt = 0;
            foreach (var item in IssueList)
            {
                CheckImageItem issueTableRow = item;
                if (issueTableRow.ShowExcluded)
                {
                    issueTableRow.Excluded = excluded;
                    cnt++;
                }
            }

            string action = excluded ? "exclude" : "clear";
            string text;
            if (cnt == 0)
                text = "No images to " + action;
            else
            {
                text = excluded ? cnt + " out of " + IssueList.Count + " images excluded" : cnt + " out of " + IssueList.Count + " images cleared";
            }

            PopupMessage.Show(-1, "Check Images", text);
        }

        /// <summary>
        /// Save output of checked images to a file.
        /// </summary>
        private void ExportList()
        {
            // The folder is obtained before the try block, so a failure here is not handled by the
            // catch below.
            string folder = _projectManager.CreateProjectFolder();
            try
            {
                // The name has second resolution; two exports in the same second produce the same
                // file name, and WriteAllLines overwrites the file.
                string time = DateTime.Now.ToString("dd-MM_HH-mm-ss");
                string filename = folder + @"\ImageProblems_" + time + ".txt";

                List<string> textList = new List<string>();
                textList.Add("Image: \t\tProblem:");
                foreach (CheckImageItem item in IssueList)
                {
                    // Each line holds the raw file path and the problem text, separated by a tab.
                    textList.Add(item.Image.RawFilePath + " \t" + item.Problem);
                }

                File.WriteAllLines(filename, textList);
                // The /select argument opens Explorer with the new file highlighted.
                var args = "/select, \"" + filename + "\"";
                System.Diagnostics.Process.Start("explorer.exe", args);
            }
            catch (Exception ex)
            {
                // A failure while writing the file or starting Explorer shows a popup and logs the
                // exception message.
                PopupMessage.Show(-1, "Export List", "Could not export the file");
                Logger.LogWarning("Could not write file with image problems. " + ex.Message);
            }
        }

        /// <summary>
        /// Get SetingsViewModel
        /// </summary>
        public SettingsViewModel SettingsViewModel { get; }

        /// <summary>
        /// Progress text
        /// </summary>
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                Set(ref _progressText, value);
            }
        }

        /// <summary>
        /// Progress bar value
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                Set(ref _progress, value);
            }
        }

        /// <summary>
        /// Progress bar max
        /// </summary>
        public int MaxProgress
        {
            get
            {
                return _maxProgress;
            }
            set
            {
                Set(ref _maxProgress, value);
            }
        }

        /// <summary>
        /// Show List when project is loaded. Otherwise hide
        /// </summary>
        public bool ShowContent
        {
            get
            {
                return _projectEventGroup.IsProjectLoaded.Data;
            }
        }

        /// <summary>
        /// True if check is in progress
        /// </summary>
        public bool CheckInProgress
        {
            get
            {
                return _checkInProgress;
            }
            set
            {
                Set(ref _checkInProgress, value);
            }
        }

        /// <summary>
        /// Set by OnVisible and OnInvisible, and read when a working-set change arrives.
        /// </summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Run if check tab is opend
        /// </summary>
        public void OnVisible()
        {
            IsVisible = true;
            // Applies a working-set change that arrived while the tab was hidden.
            if (_workingSetUpdated)
                UpdateUiAfterChecks();
        }

        /// <summary>
        /// Run if check tab is closed
        /// </summary>
        public void OnInvisible()
        {
            // OnUpdateWorkingset is raised before the tab is marked hidden.
            OnUpdateWorkingset?.Invoke();
            IsVisible = false;
        }

        /// <summary>
        /// Show/(Hide) selected images on the map
        /// </summary>
        /// <param name="checkImages"></param>
        private void OnShowImagesOnMap(IEnumerable<CheckImageItem> checkImages)
        {
            var imagesToSelect = new List<string>();

            foreach (var checkImage in checkImages)
            {
                imagesToSelect.Add(checkImage.Image.UniqueID);
            }
            _imagesSelection.SelectImages(imagesToSelect);
            // The last selected row becomes the focused image. Last throws on an empty list, so
            // callers must pass at least one item.
            _imagesSelection.SetFocusedImage(imagesToSelect.Last());            
        }

        /// <summary>
        /// Check the event onced on an image
        /// </summary>
        public void OnChangedEvent()
        {
            // Where is lazy, so the selection is evaluated both by Any and again inside
            // OnShowImagesOnMap.
            var temp = IssueList.Where(x => x.IsSelected);
            if (temp is not null && temp.Any())
                OnShowImagesOnMap(temp);
        }
    }
}
