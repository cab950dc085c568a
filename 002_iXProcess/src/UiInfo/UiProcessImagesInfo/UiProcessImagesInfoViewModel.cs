/*
 * Runs the image-processing tab. It keeps an editable list of processing recipes in step with a
 * shared configuration event, builds processing and export jobs from the chosen image set, runs
 * those jobs one after another and mirrors the job manager's progress values to the view. Progress
 * values arrive as data events from the job manager's event group. A DataEventDispatcher bound to
 * the creating thread's dispatcher routes each one to HandleDataEvent, which mostly raises
 * property-change notifications, because the bound getters read the event data directly. Recipe
 * edits are written back to the configuration event with the recipe subscription suspended, so
 * this object does not rebuild its own list in reaction to its own write. Job creation is
 * asynchronous, and its continuations post list changes to the UI dispatcher. Debug routines queue
 * fixed sets of test jobs, and when the chain ends they compare the outputs byte by byte with
 * reference files or export the measured processing time.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.ProcessingEngine;
using iXProcess.Project;
using iXProcess.ThumbnailBatchEngine;
using iXProcess.UiInfo.UiProcessImagesInfo.CalibrationEditor;
using iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;
using iXProcess.UiInfo.UiProcessImagesInfo.JobHistory;
using iXProcess.UiInfo.UiProcessImagesInfo.ProcessReport;
using iXProcess.Utils;
using P1.ImageSdk;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation;
using UiMessageBox = P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    /// <summary>
    /// Serves as the data-event handler behind its own DataEventDispatcher and as a tab whose
    /// OnVisible/OnInvisible hooks track visibility and reload recipes.
    /// </summary>
    internal class UiProcessImagesInfoViewModel : ClosableViewModel, IDataEventHandler, ITabViewModel
    {
        private readonly UiConfigurationEventGroup uiConfigurationEventGroup;
        private readonly ProcessJobManager processJobManager;
        private readonly DataEventDispatcher dataEventDispatcher;
        /// <summary>
        /// One-second timer that refreshes ProcessingTime while a job is running. OnTimeout stops
        /// it once no running job with a start stamp remains, and UpdateServerInfo restarts it
        /// whenever the running job changes.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;
        private ProgramOptions _programOptions;
        private readonly ProjectManager _projectManager;
        /// <summary>
        /// The job seen running at the last UpdateServerInfo call. When it is non-null and the
        /// current job id no longer resolves to a job, a job has just ended and its summary is
        /// shown.
        /// </summary>
        private ProcessJob _currentRunningJob;
        /// <summary>
        /// Counter appended to job names. It is incremented before use, so the first job of a
        /// session gets 1, and process and export jobs share it.
        /// </summary>
        private int _jobNo;
        /// <summary>
        /// Local copy of the job-creation mode that GetSelectedImages switches on. It is kept equal
        /// to the job manager's JobCreationTable event by the JobCreationChanged case and by the
        /// JobCreateOption setter.
        /// </summary>
        private JobCreationType _jobCreationOption;
        private readonly ProcessReportWindowViewModel _reportWindow;
        private readonly CalibrationEditorWindowViewModel _calibrationWindow;
        private readonly UiConfigurationEventGroup _uiConfigEventGroup;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly IWindowManager _windowManager;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private readonly ThumbnailGenerator _thumbnailGenerator;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Number of UnsubscribeRecipe calls not yet matched by SubscribeRecipe. The dispatcher's
        /// recipe subscription is only changed when this count moves between 0 and 1, so nested
        /// suspend/resume pairs touch the subscription once.
        /// </summary>
        private int _recipeUnsubscribeCount;
        /// <summary>
        /// True while InitializeRecipes rebuilds RecipeList. OnRecipeUpdated returns early while it
        /// is set, so a half-built list is never written back to the configuration.
        /// </summary>
        private bool _isCreatingRecipes;

        /// <summary>
        /// Ids handed over with each subscription and returned as ints to HandleDataEvent, which
        /// casts them back to pick the case; they are the enum's ordinal values.
        /// </summary>
        public enum EventId
        {
            ProcessingIsRunning,
            CurrentProcessJobChanged,
            CurrentStatusChanged,
            RemainingImagesChanged,
            TotalImagesChanged,
            ElapsedTimeChanged,
            EtaChanged,
            ProcessSpeedChanged,
            JobCreationChanged,
            IsProjectLoaded,
            ProcessRecipesChanged,
        }

        /// <summary>
        /// Wires the view model to the job manager, project and configuration events, creates the
        /// dialog view models, starts the elapsed-time timer and registers for thumbnail callbacks.
        /// It must run on the UI thread, because the dispatcher captured here delivers every event
        /// and the posted StartNext work.
        /// </summary>
        public UiProcessImagesInfoViewModel(IPreviewKeyboardHandler previewKeyboardHandler, IWindowManager windowManager, ProgramOptions programOptions, ProjectManager projectManager,
                UiConfigurationEventGroup uiConfigEventGroup, ProjectEventGroup projectEventGroup, ProcessJobManager processJobManager,
                ProcessReportWindowViewModel reportWindow, CalibrationEditorWindowViewModel calibrationWindow, Project.ImageSelection imageSelection, ThumbnailGenerator thumbnailGenerator)
            : base("Close")
        {
            _programOptions = programOptions;
            _projectManager = projectManager;
            uiConfigurationEventGroup = uiConfigEventGroup;
            this.processJobManager = processJobManager;
            _imageSelection = imageSelection;

            _uiConfigEventGroup = uiConfigEventGroup;
            _projectEventGroup = projectEventGroup;
            _windowManager = windowManager;
            _keyboardHandler = previewKeyboardHandler;
            _thumbnailGenerator = thumbnailGenerator;

            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, so the
            // thread that constructs this object is the one on which HandleDataEvent and the
            // BeginInvoke calls in StartNext run.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Every subscription below goes through this dispatcher, so data events raised on
            // worker threads reach HandleDataEvent on _dispatcher at Normal priority.
            dataEventDispatcher = new DataEventDispatcher(this, _dispatcher, DispatcherPriority.Normal);

            processJobManager.EventGroup.IsJobRunning.Subscribe(dataEventDispatcher, (int)EventId.ProcessingIsRunning);
            processJobManager.EventGroup.CurrentJobId.Subscribe(dataEventDispatcher, (int)EventId.CurrentProcessJobChanged);
            processJobManager.EventGroup.CurrentProcessStatus.Subscribe(dataEventDispatcher, (int)EventId.CurrentStatusChanged);
            processJobManager.EventGroup.RemainingImagesToProcess.Subscribe(dataEventDispatcher, (int)EventId.RemainingImagesChanged);
            processJobManager.EventGroup.TotalImagesToProcess.Subscribe(dataEventDispatcher, (int)EventId.TotalImagesChanged);
            processJobManager.EventGroup.ElapsedExportTime.Subscribe(dataEventDispatcher, (int)EventId.ElapsedTimeChanged);
            processJobManager.EventGroup.HumanReadableCalculatedEta.Subscribe(dataEventDispatcher, (int)EventId.EtaChanged);
            processJobManager.EventGroup.ProcessSpeedMBPerSec.Subscribe(dataEventDispatcher, (int)EventId.ProcessSpeedChanged);
            processJobManager.EventGroup.JobCreationTable.Subscribe(dataEventDispatcher, (int)EventId.JobCreationChanged);
            _projectEventGroup.IsProjectLoaded.Subscribe(dataEventDispatcher, (int)EventId.IsProjectLoaded);
            // _recipeUnsubscribeCount is still 0 here, so this call returns without subscribing.
            // The recipe subscription is first made when InitializeRecipes or OnRecipeUpdated
            // completes an unsubscribe/subscribe pair.
            SubscribeRecipe();

            // RecipeList is still empty. The setter turns 0 into -1 and clamps it back to 0,
            // clears SelectedRecipeItem and hides the recipe details.
            SelectedRecipeIndex = 0;
            // The starting mode is read directly, because the JobCreationChanged event only
            // reports later changes.
            _jobCreationOption = processJobManager.EventGroup.JobCreationTable.Data;

            OutputFilePathDialogViewModel = new OutputFilePathDialogViewModel(previewKeyboardHandler, windowManager, projectManager);
            ProcessJobHistoryViewModel = new ProcessJobHistoryViewModel(previewKeyboardHandler, windowManager, projectManager);
            // Adds RescheduleJob to the history view's reschedule delegate and keeps any handlers
            // already attached.
            ProcessJobHistoryViewModel.OnRescheduleJob = ProcessJobHistoryViewModel.OnRescheduleJob + RescheduleJob;
            _reportWindow = reportWindow;
            _calibrationWindow = calibrationWindow;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += OnTimeout;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            // The timer starts at once. If no job is running, the first tick clears ProcessingTime
            // and stops it.
            _dispatcherTimer.Start();

            // The job manager passes an image id and a processed bitmap, and CreateNewThumbnail
            // turns them into a preview JPEG.
            processJobManager.OnCreateThumbnail += CreateNewThumbnail;
        }

        /// <summary>
        /// Maps the text shown in the job-creation selector to its mode. Its keys are what
        /// JobCreateOptions lists and what the JobCreateOption setter looks up, so a string that is
        /// not a key throws KeyNotFoundException in that setter.
        /// </summary>
        private readonly Dictionary<string, JobCreationType> _jobCreationTable = new Dictionary<string, JobCreationType> {
            {"Working Set", JobCreationType.kCreateFromWorkingSet },
            {"Selected Images", JobCreationType.kCreateFromSelectedImages },
            {"Selected Capture Points", JobCreationType.kCreateFromSelectedCapturePoints }
        };

        public string CurrentStatus
        {
            get => processJobManager.EventGroup.CurrentProcessStatus.Data;
        }

        public int RemainingImages
        {
            get => processJobManager.EventGroup.RemainingImagesToProcess.Data;
        }

        public int TotalImages
        {
            get => processJobManager.EventGroup.TotalImagesToProcess.Data;
        }

        /// <summary>
        /// Completed count over total. For example, TotalImages 120 with RemainingImages 45 gives
        /// "75 / 120". It is re-notified when either value changes.
        /// </summary>
        public string ProgressText
        {
            get => $"{TotalImages - RemainingImages} / {TotalImages}";
        }

        public string ElapsedProcessTime
        {
            get => FormatTimeSpan(processJobManager.EventGroup.ElapsedExportTime.Data);
        }

        public string CalculatedEta
        {
            get => processJobManager.EventGroup.HumanReadableCalculatedEta.Data;
        }

        public string ProcessSpeed
        {
            // The format "0.0" rounds to one decimal, so 12.345 shows as "12.3 MB/s"; the decimal
            // separator follows the current culture.
            get => $"{processJobManager.EventGroup.ProcessSpeedMBPerSec.Data:0.0} MB/s";
        }

        public BindableCollection<RecipeItem> RecipeList { get; } = new BindableCollection<RecipeItem>();

        public ObservableCollection<JobItem> JobList { get; } = new ObservableCollection<JobItem>();

        /// <summary>
        /// Wall-clock time of the running job, written by OnTimeout. CompareTestResults also
        /// exports it as the result of a performance test.
        /// </summary>
        private string _processingTime = "";

        private string _jobInfo = "No processing done";

        public string ToolTipJobCreateOption { get; } = "Select the images to use when creating job";

        /// <summary>
        /// Folder holding the reference images for AutoTest. It stays empty until the folder dialog
        /// in AutoTest returns OK, and once set it is reused on later runs.
        /// </summary>
        private string _pathToReferences = "";

        /// <summary>
        /// Computes elapsed time on each tick from the running job's Started stamp against the
        /// local clock. A start 1 h 2 min 5 s ago gives "01:02:05" through FormatTimeSpan.
        /// </summary>
        private void OnTimeout(object sender, EventArgs e)
        {
            var started = _currentRunningJob?.Started;
            // No running job, or a job that has not started yet: the text is cleared and the timer
            // stops until UpdateServerInfo starts it again.
            if (!started.HasValue)
            {
                ProcessingTime = "";
                _dispatcherTimer.Stop();
                return;
            }

            ProcessingTime = FormatTimeSpan(DateTime.Now - started.Value);
        }

        /// <summary>
        /// Called on _dispatcher's thread with the EventId given at subscription. Most cases only
        /// raise notifications, because the bound properties read the event group's current data on
        /// every get.
        /// </summary>
        public void HandleDataEvent(int eventId, DataEventBase dataEvent)
        {
            switch ((EventId)eventId)
            {
                case EventId.IsProjectLoaded:
                    // A loaded project rebuilds the recipe list. On unload, the job list, status
                    // text, last-run job and summary are reset to their empty state.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        InitializeRecipes();
                    }
                    else
                    {
                        JobList.Clear();
                        processJobManager.EventGroup.CurrentProcessStatus.SetToDefault();
                        LastRunJob = null;
                        JobInfo = "No processing done";
                    }
                    break;

                case EventId.ProcessingIsRunning:
                    // Copies the running flag into the project event group, so other parts of the
                    // program can see that processing is in progress. UpdateServerInfo runs before
                    // the notifications, so JobInfo and LastRunJob are already current when the
                    // view refreshes.
                    _projectEventGroup.IsProcessingInProgress.Data = processJobManager.EventGroup.IsJobRunning.Data;
                    UpdateServerInfo();
                    NotifyOfPropertyChange(() => CanStartSelectedJob);
                    NotifyOfPropertyChange(() => CanStopCurrentJob);
                    NotifyOfPropertyChange(() => IsJobRunning);
                    // When processing stops, the history is reloaded so it includes the job that
                    // just ended.
                    if (!processJobManager.EventGroup.IsJobRunning.Data)
                    {
                        ProcessJobHistoryViewModel.Initialize();
                    }
                    break;

                case EventId.ProcessRecipesChanged:
                    // Reaches here only for changes written by others, because OnRecipeUpdated and
                    // InitializeRecipes suspend this subscription around their own writes.
                    InitializeRecipes();
                    break;

                case EventId.CurrentStatusChanged:
                    NotifyOfPropertyChange(() => CurrentStatus);
                    break;

                case EventId.RemainingImagesChanged:
                    NotifyOfPropertyChange(() => RemainingImages);
                    NotifyOfPropertyChange(() => ProgressText);
                    break;

                case EventId.TotalImagesChanged:
                    NotifyOfPropertyChange(() => TotalImages);
                    NotifyOfPropertyChange(() => ProgressText);
                    break;

                case EventId.ElapsedTimeChanged:
                    NotifyOfPropertyChange(() => ElapsedProcessTime);
                    break;

                case EventId.EtaChanged:
                    NotifyOfPropertyChange(() => CalculatedEta);
                    break;

                case EventId.ProcessSpeedChanged:
                    NotifyOfPropertyChange(() => ProcessSpeed);
                    break;

                case EventId.JobCreationChanged:
                    // A mode restored or imported in the settings is the one jobs are made from.
                    _jobCreationOption = processJobManager.EventGroup.JobCreationTable.Data;
                    // JobCreateOption's getter reads the event's data, so this notification alone
                    // is enough to move the selector.
                    NotifyOfPropertyChange(() => JobCreateOption);
                    break;
            }
        }

        public void OnInvisible()
        {
            // Only clears the flag. The recipe list and the subscriptions are left as they are
            // while the tab is hidden.
            IsVisible = false;
        }

        /// <summary>
        /// Counts a suspension. Only the first outstanding one removes the dispatcher from the
        /// Recipes event, so a nested call from OnRecipeUpdated does not unsubscribe twice.
        /// </summary>
        private void UnsubscribeRecipe()
        {
            if (++_recipeUnsubscribeCount == 1)
            {
                uiConfigurationEventGroup.Recipes.Unsubscribe(dataEventDispatcher, (int)EventId.ProcessRecipesChanged);
            }
        }

        /// <summary>
        /// Ends one suspension. With the count already at zero there is nothing to end and the call
        /// returns, and only the call that brings the count back to zero subscribes again.
        /// </summary>
        private void SubscribeRecipe()
        {
            if (_recipeUnsubscribeCount == 0)
            {
                return;
            }

            if (--_recipeUnsubscribeCount == 0)
            {
                uiConfigurationEventGroup.Recipes.Subscribe(dataEventDispatcher, (int)EventId.ProcessRecipesChanged);
            }
        }

        /// <summary>
        /// Rebuilds the recipe list every time the tab is shown, so it reflects configuration
        /// changes made while it was hidden.
        /// </summary>
        public void OnVisible()
        {
            IsVisible = true;
            InitializeRecipes();
        }

        /// <summary>
        /// Rebuilds RecipeList from the configuration. The order matters: suspend the recipe
        /// subscription, set the rebuild flag, refill, clear the flag, resume, then restore the
        /// selection. Each stored recipe is passed through FixRecipe before it is wrapped, and
        /// those fixes change the shared ProcessRecipe objects in place.
        /// </summary>
        private void InitializeRecipes()
        {
            UnsubscribeRecipe();
            _isCreatingRecipes = true;

            var recipes = uiConfigurationEventGroup.Recipes.Data;
            RecipeList.Clear();
            foreach (var recipe in recipes)
            {
                FixRecipe(recipe);
                RecipeList.Add(CreateRecipeItem(recipe));
            }

            _isCreatingRecipes = false;
            SubscribeRecipe();

            // An empty configuration is reset to its defaults rather than leaving the tab with no
            // recipe to select.
            if (RecipeList.Count == 0)
            {
                uiConfigurationEventGroup.Recipes.SetToDefault();
            }
            else
            {
                // Reapplies the stored index to the new items. The setter clamps it, so index 4
                // with 3 recipes becomes 2, and SelectedRecipeItem then points at the new
                // RecipeItem object instead of one from the old list.
                SelectedRecipeIndex = _selectedRecipeIndex;
            }
        }

        /// <summary>
        /// Adjusts a recipe in place before it is shown: file-name blocks, output rotation and, for
        /// IsPasPana projects, the execution option.
        /// </summary>
        private void FixRecipe(ProcessRecipe recipe)
        {
            // An example string equal to the bare extension means no name blocks produce text, so
            // the "[Img Name]" block is marked in use and added to the pattern.
            if (recipe.FileNameService.ExampleString == recipe.FileNameService.ExampleFileNameExtension)
            {
                // Old recipe. Add image name block
                var imgNameBlock = recipe.FileNameService.GetAllBlocks().FirstOrDefault(i => i.DisplayName == "[Img Name]");
                recipe.FileNameService.GetAllBlocks().FirstOrDefault(i => i.DisplayName == "[Img Name]").IsInUse = true;
                recipe.FileNameService.AddBlock(imgNameBlock);
            }

            // A stored OutputRotation of -2 is replaced by Horizontal.
            if (recipe.OutputRotation == (OrientationMode)(-2))
            {
                recipe.OutputRotation = OrientationMode.Horizontal;
            }
            // For projects where IsPasPana is true, every recipe runs as LocalSequential.
            if (IsPasPana)
            {
                recipe.ExecutionOption = ProcessRecipe.ProcessExecutionOption.LocalSequential;
            }
        }

        /// <summary>
        /// Wraps a recipe with OnRecipeUpdated as its change callback, fills in the example
        /// destination and resets pressure compensation and the execution option on the item.
        /// </summary>
        private RecipeItem CreateRecipeItem(ProcessRecipe recipe)
        {
            var recipeItem = new RecipeItem(recipe, OnRecipeUpdated);
            recipeItem.UpdateExampleDestination();
            recipeItem.PressureCompensation = false;
            // Reads the display value for LocalSequential from the item's execution table; First
            // throws InvalidOperationException if that key is absent.
            recipeItem.ProcessExecutionOption = recipeItem.ProcessExecutionTable.First(x => x.Key.Equals(ProcessRecipe.ProcessExecutionOption.LocalSequential)).Value;

            return recipeItem;
        }

        /// <summary>
        /// Resolves the job manager's CurrentJobId to a ProcessJob among JobList's process items.
        /// It returns null when there is no id or when no listed item has it, for example after
        /// JobList was cleared on project unload, and SingleOrDefault throws if two process items
        /// share the id.
        /// </summary>
        private ProcessJob GetCurrentRunningJob()
        {
            var jobId = processJobManager.EventGroup.CurrentJobId.Data;
            if (jobId.HasValue)
            {
                var jobItem = JobList.SingleOrDefault(jobItem => jobItem.IsProcessJob && jobItem.Job.Id == jobId);
                return jobItem?.Job;
            }

            return null;
        }

        /// <summary>
        /// Collects the UniqueID of each working-set image whose parent capture point is
        /// highlighted, in the dictionary's enumeration order; it returns an empty list when none
        /// match.
        /// </summary>
        private List<string> GetImagesFromSelectedCapturePoints()
        {
            var imageList = new List<string>();

            foreach (var image in _projectManager.WorkingSet.Images)
            {
                if (image.Value.ParentIsHighlighted)
                {
                    imageList.Add(image.Value.UniqueID);
                }
            }

            return imageList;
        }

        /// <summary>
        /// Handles three transitions. Running to nothing shows the ended job's summary, a new
        /// running job is recorded and clears the summary, and nothing to nothing changes nothing.
        /// Each change restarts the timer so ProcessingTime follows.
        /// </summary>
        private void UpdateServerInfo()
        {
            var currentRunning = GetCurrentRunningJob();
            try
            {
                if (currentRunning == null)
                {
                    if (_currentRunningJob != null)
                    {
                        // A job just finished
                        var preJob = _currentRunningJob;
                        var preImages = preJob.StoredImages.ToList();
                        // Summary of duration, error count and the number of stored images whose
                        // IsNirImage is false, with three spaces between the fields.
                        JobInfo = $"{preJob.Duration}   Errors: {preJob.ErrorCount()}   Images: {preImages.Count(i => !i.IsNirImage)}";

                        LastRunJob = preJob;
                        // Resetting to null makes the next call with no running job skip the
                        // summary. The restarted timer then clears ProcessingTime on its next
                        // tick.
                        _currentRunningJob = currentRunning;
                        _dispatcherTimer.Start();
                    }
                }
                else
                {
                    _currentRunningJob = currentRunning;
                    JobInfo = "";
                    _dispatcherTimer.Start();
                }
            }
            catch (Exception e)
            {
                // On any exception, the message becomes the summary and both job references are
                // dropped, so the next running job is treated as new.
                JobInfo = "An error happened " + e.Message;
                LastRunJob = null;
                _currentRunningJob = null;
                _dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Picks the format by size. 1 day 2 h 3 min 4 s gives "01.02:03:04", 2 h 5 min 9 s gives
        /// "02:05:09" and 4 min 7 s gives "04:07". Under a second but positive gives "00:00", and
        /// zero or negative spans give "".
        /// </summary>
        private string FormatTimeSpan(TimeSpan time)
        {
            if (time.Days > 0)
            {
                return time.ToString(@"dd\.hh\:mm\:ss");
            }

            if (time.Hours > 0)
            {
                return time.ToString(@"hh\:mm\:ss");
            }

            if (time.TotalMilliseconds > 0)
            {
                return time.ToString(@"mm\:ss");
            }

            return "";
        }

        /// <summary>
        /// Passed as a delegate to each JobItem, so items read the current AutoScroll value
        /// whenever they ask rather than the value at creation.
        /// </summary>
        private bool IsAutoscrollEnabled()
        {
            return _autoScroll;
        }

        /// <summary>
        /// Creates a job named "Rescheduled &lt;name&gt;" from a history entry, reusing its recipe
        /// and its stored image ids. The recipe object is changed in place first: it is set to
        /// LocalSequential and its triple-head NDVI is turned off. The LocalSequential key is read
        /// through SelectedRecipeItem's table, so a recipe must be selected.
        /// </summary>
        private void RescheduleJob(HistoryItem historyItem)
        {
            var jobName = "Rescheduled " + historyItem.Name;
            var act = Utils.ActivityMonitor.Start("Creating processing job...");
            historyItem.ProcessJob.Recipe.ExecutionOption = SelectedRecipeItem.ProcessExecutionTable.First(x => x.Key.Equals(ProcessRecipe.ProcessExecutionOption.LocalSequential)).Key;
            historyItem.ProcessJob.Recipe.TripleHeadConfig.NDVI = false;

            var processJobTask = processJobManager.CreateRestartedJob(jobName, historyItem.ProcessJob.Recipe,
                historyItem.ProcessJob.StoredImages.Select(s => s.ImageUniqueId), historyItem.ProcessJob);

            // The continuation may run off the UI thread, so the popup and the JobList insertion
            // are posted to the application dispatcher.
            processJobTask.ContinueWith(
                     t =>
                     {
                         // On failure or cancellation the activity is ended, the base exception is
                         // logged, a warning is shown and no job item is created.
                         if (t.IsFaulted || t.IsCanceled)
                         {
                             Utils.ActivityMonitor.Done(act);
                             Logger.LogWarning("Could not create processing job. " + t.Exception?.GetBaseException().Message);
                             Application.Current.Dispatcher.BeginInvoke(new Action(() => UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Could not create processing job")));
                             return;
                         }
                         var job = new JobItem(_projectManager, processJobTask.Result, IsAutoscrollEnabled)
                         {
                             Name = jobName
                         };
                         Application.Current.Dispatcher.BeginInvoke(new Action(() => JobList.Add(job)));

                         SelectedJobItem = job;

                         Utils.ActivityMonitor.Done(act);
                     });
        }

        /// <summary>
        /// Writes the whole RecipeList back to the configuration as a new list whenever an item
        /// changes. The subscription is suspended around the write, so the resulting event does not
        /// make InitializeRecipes rebuild the items being edited, and the call is skipped during a
        /// rebuild.
        /// </summary>
        public void OnRecipeUpdated()
        {
            if (_isCreatingRecipes)
            {
                return;
            }
            UnsubscribeRecipe();

            var recipes = new List<ProcessRecipe>();
            foreach (var item in RecipeList)
            {
                recipes.Add(item.Recipe);
            }
            uiConfigurationEventGroup.Recipes.Data = recipes;
            SubscribeRecipe();
        }

        /// <summary>
        /// On Enter, commits the text box binding, clears keyboard focus and then focuses the
        /// nearest focusable ancestor, so bindings tied to focus also update.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            if (context.EventArgs is KeyEventArgs keyArgs)
            {
                if (context.Source is TextBox tb)
                {
                    if (keyArgs.Key == Key.Enter)
                    {
                        // Make sure text is ok
                        var be = tb.GetBindingExpression(TextBox.TextProperty);
                        if (be != null)
                        {
                            // UpdateSource pushes the text now, whatever the binding's
                            // UpdateSourceTrigger.
                            be.UpdateSource();
                            Keyboard.ClearFocus();
                        }

                        // Find focusable item and focus to update bindings;
                        var parent = tb.Parent;
                        while (parent != null)
                        {
                            if (parent is UIElement element && element.Focusable)
                            {
                                element.Focus();
                                break;
                            }
                            parent = VisualTreeHelper.GetParent(parent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a text composition containing any character other than digits or '.', so "12.5"
        /// passes and "1e3" is blocked. Each typed piece is checked on its own rather than the
        /// resulting text, so a second dot is not rejected.
        /// </summary>
        public void CheckText(object sender, EventArgs e)
        {
            if (e is TextCompositionEventArgs tc)
            {
                tc.Handled = Regex.IsMatch(tc.Text, "[^0-9.]+");
            }
        }

        public void GotFocusEvent(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box)
            {
                // Puts the caret after the last character when the box gets focus, so typing
                // appends.
                box.CaretIndex = box.Text.Length;
            }
        }

        /// <summary>
        /// Opens the report only for a selected job that has ended. The report is loaded with the
        /// job before the window is shown or brought forward.
        /// </summary>
        public void OnOpenReport()
        {
            if (SelectedJobItem != null)
            {
                if (SelectedJobItem.Job.Ended != null)
                {
                    _reportWindow?.Open(SelectedJobItem.Job);
                    OpenWindowWithModel(_reportWindow);
                    // Registering as a top window needs the view to exist as a Window; if it does
                    // not yet, HideFloatingWindow does nothing.
                    HideFloatingWindow(_reportWindow);
                }
            }
        }

        /// <summary>
        /// Shows the calibration editor, or brings it forward and restores it if it is already
        /// open.
        /// </summary>
        public void OnOpenCalibrationEditor()
        {
            OpenWindowWithModel(_calibrationWindow);
        }

        /// <summary>
        /// Adds a recipe with fixed default destination and export paths, runs it through FixRecipe
        /// and CreateRecipeItem like stored recipes, selects it and writes the list back to the
        /// configuration.
        /// </summary>
        public void OnAddNewRecipe()
        {
            var recipe = new ProcessRecipe {Name = "New Process",
                                                DestinationRootDirectory = @"D:\ixp-output",
                                                ExportDestinationFile = @"C:\Documents\IIQList.zip"};
            FixRecipe(recipe);
            RecipeList.Add(CreateRecipeItem(recipe));
            SelectedRecipeIndex = RecipeList.Count - 1;

            OnRecipeUpdated();
        }

        /// <summary>
        /// Copies the selected recipe with DeepCopy, so editing the clone leaves the source
        /// unchanged. The clone is wrapped directly rather than through CreateRecipeItem, so it
        /// keeps the source's pressure compensation and execution option, except that IsPasPana
        /// projects force LocalSequential.
        /// </summary>
        public void OnCloneRecipe()
        {
            if (SelectedRecipeItem == null)
            {
                return;
            }

            var clone = SelectedRecipeItem.Recipe.DeepCopy();
            if (IsPasPana)
            {
                clone.ExecutionOption = ProcessRecipe.ProcessExecutionOption.LocalSequential;
            }
            
            RecipeList.Add(new RecipeItem(clone, OnRecipeUpdated));
            SelectedRecipeIndex = RecipeList.Count - 1;

            OnRecipeUpdated();
        }

        /// <summary>
        /// Removes the recipe at the stored index and selects the last remaining one. RemoveAt
        /// throws ArgumentOutOfRangeException if the index is outside the list.
        /// </summary>
        public void OnDeleteRecipe()
        {
            RecipeList.RemoveAt(_selectedRecipeIndex);
            SelectedRecipeIndex = RecipeList.Count - 1;

            OnRecipeUpdated();
            // After the now-empty list has been written back, the configuration is reset to its
            // default recipes.
            if (RecipeList.Count == 0)
            {
                uiConfigurationEventGroup.Recipes.SetToDefault();
            }
        }

        /// <summary>
        /// Creates a processing job from the selected recipe and the images chosen by the current
        /// creation mode. It stops with a warning when no channel is chosen or the destination
        /// folder is missing, and otherwise forces several recipe settings before queuing the job.
        /// </summary>
        public void OnJobFromRecipe()
        {
            var imageList = GetSelectedImages();
            if (imageList != null)
            {
                // At least one of three-band, four-band or RGB output must be on.
                if (!SelectedRecipeItem.Recipe.TripleHeadConfig.ThreeBand && !SelectedRecipeItem.Recipe.TripleHeadConfig.FourBand && !SelectedRecipeItem.OutputRGB)
                {
                    UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Please select one or more channels to output");
                }
                else
                {
                    if (!Directory.Exists(SelectedRecipeItem.DestinationRootDirectory))
                    {
                        UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Destination folder does not exist");
                        return;
                    }

                    // RGB output always turns on dual-head stitched RGB before the job is built.
                    if (SelectedRecipeItem.OutputRGB && !SelectedRecipeItem.DualHeadStitchedRGB)
                    {
                        SelectedRecipeItem.DualHeadStitchedRGB = true;
                    }

                    // The recipe "Ortho" with the counter at 2 gives "Ortho (P) 3".
                    var jobName = $"{SelectedRecipeItem.Name} (P) {++_jobNo}";

                    SelectedRecipeItem.Recipe.OnlyJpegs = false;
                    SelectedRecipeItem.Recipe.IsPanaSystem = IsPasPana;
                    SelectedRecipeItem.ProcessExecutionOption = SelectedRecipeItem.ProcessExecutionTable.First(x => x.Key.Equals(ProcessRecipe.ProcessExecutionOption.LocalSequential)).Value;
                    SelectedRecipeItem.TripleHeadNdvi = false;
                    SelectedRecipeItem.ProcessIIQ = true;

                    //Use corrected calibration for Pana, when F7 or F8 key is pressed
                    var useExternalCal = Keyboard.IsKeyDown(Key.F7) || Keyboard.IsKeyDown(Key.F8);
                    Logger.LogInformation("Using external calibration!");

                    var act = Utils.ActivityMonitor.Start("Creating processing job...");
                    // CreateJob returns a task. The continuation wraps its ProcessJob in a JobItem
                    // named like the job, or reports the failure.
                    var processJobTask = processJobManager.CreateJob(jobName, SelectedRecipeItem.Recipe, imageList, useExternalCal);

                    processJobTask.ContinueWith(
                        t =>
                        {
                            if (t.IsFaulted || t.IsCanceled)
                            {
                                Utils.ActivityMonitor.Done(act);
                                Logger.LogWarning("Could not create processing job. " + t.Exception?.GetBaseException().Message);
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Could not create processing job")));
                                return;
                            }
                            var job = new JobItem(_projectManager, processJobTask.Result, IsAutoscrollEnabled)
                            {
                                Name = jobName
                            };
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => JobList.Add(job)));

                            SelectedJobItem = job;

                            Utils.ActivityMonitor.Done(act);
                        });
                }
            }
        }

        /// <summary>
        /// Export jobs need a non-empty image list. If the target zip exists, the user is asked
        /// first, and the export is created only through the confirm callback.
        /// </summary>
        public void OnJobFromExportRecipe()
        {
            var imageList = GetSelectedImages();
            if (imageList != null && imageList.Count > 0)
            {
                if (File.Exists(SelectedRecipeItem.Recipe.ExportDestinationFile))
                {
                    UiMessageBox.PopupMessage.ShowYesNoCancel(UiMessageBox.PopupMessageLevel.Warning,
                                                         "File already exists",
                                                         "The export file already exists.\nDo you want to overwrite it?",
                                                         () => ExportJob(imageList));
                }
                else
                {
                    ExportJob(imageList);
                }
            }
        }

        /// <summary>
        /// Builds an export job named "&lt;recipe&gt; (E) &lt;n&gt;", sharing the counter with
        /// process jobs. Setting ProcessIIQ to false also flips the process/export radio properties
        /// for this recipe.
        /// </summary>
        private void ExportJob(List<string> imageList)
        {
            var jobName = $"{SelectedRecipeItem.Name} (E) {++_jobNo}";

            SelectedRecipeItem.Recipe.IsPanaSystem = IsPasPana;

            if (SelectedRecipeItem.OutputRGB && !SelectedRecipeItem.DualHeadStitchedRGB)
            {
                SelectedRecipeItem.DualHeadStitchedRGB = true;
            }

            SelectedRecipeItem.ProcessIIQ = false;

            var act = Utils.ActivityMonitor.Start("Creating export job...");
            var processJobTask = processJobManager.CreateExportJob(jobName, SelectedRecipeItem.Recipe, imageList);

            processJobTask.ContinueWith(
                t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Utils.ActivityMonitor.Done(act);
                        Logger.LogWarning("Could not create export job. " + t.Exception?.GetBaseException().Message);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Could not create export job")));
                        return;
                    }
                    var job = new JobItem(_projectManager, processJobTask.Result, IsAutoscrollEnabled)
                    {
                        Name = jobName
                    };
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => JobList.Add(job)));

                    SelectedJobItem = job;

                    Utils.ActivityMonitor.Done(act);
                });
        }

        /// <summary>
        /// Returns the image ids for the current creation mode, or null after a popup when no
        /// recipe is selected or no images result; it never returns an empty list. An unsupported
        /// mode shows "Option is currently not supported" and then "No images selected".
        /// </summary>
        private List<string> GetSelectedImages()
        {
            List<string> imageList = null;
            if (SelectedRecipeItem == null)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "No process selected", null, false);
                return null;
            }
            switch (_jobCreationOption)
            {
                case JobCreationType.kCreateFromSelectedImages:
                    imageList = _imageSelection.GetHighlightedImageIds();
                    break;

                case JobCreationType.kCreateFromWorkingSet:
                    imageList = _projectManager.WorkingSet.Images.Keys.ToList();
                    break;

                case JobCreationType.kCreateFromSelectedCapturePoints:
                    imageList = GetImagesFromSelectedCapturePoints();
                    break;

                default:
                    UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "Option is currently not supported");
                    break;
            }

            if (imageList == null || imageList.Count == 0)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Create Job", "No images selected", null, false);
                return null;
            }

            return imageList;
        }

        /// <summary>
        /// Starts the selected job if nothing is running. When StartAsync's task finishes, whatever
        /// its outcome, StartNext picks the next runnable job, so queued jobs run one after
        /// another.
        /// </summary>
        public void OnStartJob()
        {
            if (IsJobRunning)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Start Job", "A job is already running");
            }
            else
            {
                if (JobList.Count == 0)
                {
                    UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Start Job", "No job selected");
                    return;
                }

                if (SelectedJobItem == null)
                {
                    UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Start Job", "Please select a job");
                }
                else
                {
                    var job = SelectedJobItem.Job;

                    // ContinueWith without options runs on completion, fault or cancellation
                    // alike.
                    processJobManager.StartAsync(job).ContinueWith(t => StartNext(job));
                }
            }
        }

        /// <summary>
        /// Continues the job chain after a job finishes. OnlyJpegs jobs and an empty list end it, a
        /// cancelled job ends it with CompareTestResults, and otherwise the first runnable job
        /// after the finished one is selected and started.
        /// </summary>
        private void StartNext(ProcessJob job)
        {
            if (job.Recipe.OnlyJpegs)
            {
                return;
            }

            if (JobList.Count == 0)
            {
                return;
            }

            if (job.State == ProcessJob.JobState.Cancelling || job.State == ProcessJob.JobState.Cancelled)
            {
                // This runs in a task continuation, so the comparison, which shows dialogs, is
                // posted to the UI dispatcher captured in the constructor.
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    CompareTestResults();
                }));
                return;
            }

            try
            {
                var currentJob = JobList.FirstOrDefault(j => j.Job.Id == job.Id);

                // If the finished job is no longer listed, IndexOf gives -1 and the scan starts at
                // the first item.
                var index = JobList.IndexOf(currentJob);
                for (var i = index; i < JobList.Count - 1; i++)
                {
                    var nextJob = JobList[i + 1];
                    if (nextJob.Job.IsRunnable())
                    {
                        SelectedJobItem = nextJob;
                        OnStartJob();
                        break;
                    }
                }

                // The comparison runs only when the finished job is the last item. If later items
                // exist but none is runnable, the chain simply stops.
                if (index == JobList.Count - 1)
                {
                    // Nothing to do start next job
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        CompareTestResults();
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Could not start next processing job. " + ex.Message);
            }
        }

        public void OnStopJob()
        {
            // Asks the job manager to stop the current job; whether the chain continues is decided
            // in StartNext from the job's state.
            processJobManager.Stop();
        }

        /// <summary>
        /// Deletes the selected job unless it is running. Selection moves to the item that took its
        /// place, else the new last item, else nothing. Deleting index 1 of 3 selects the new index
        /// 1, and deleting index 2 of 3 selects index 1.
        /// </summary>
        public void OnDeleteJob()
        {
            if (JobList.Count == 0)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Delete Job", "No job selected");
                return;
            }
            if (SelectedJobItem == null)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Delete Job", "Please select a job");
                return;
            }

            if (SelectedJobItem.Job.IsRunning)
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Delete Job", "Cannot delete a running job");
                return;
            }

            var index = JobList.IndexOf(SelectedJobItem);
            JobList.Remove(SelectedJobItem);

            if (index < JobList.Count)
            {
                SelectedJobItem = JobList[index];
            }
            else if (JobList.Count > 0)
            {
                SelectedJobItem = JobList[JobList.Count - 1];
            }
            else
            {
                SelectedJobItem = null;
            }
        }

        public void OnBrowse()
        {
            // The dialog is given the selected recipe before it opens, so its edits apply to that
            // recipe.
            OutputFilePathDialogViewModel.SetRecipeItem(SelectedRecipeItem);
            OpenWindowWithModel(OutputFilePathDialogViewModel);
            HideFloatingWindow(OutputFilePathDialogViewModel);
        }

        /// <summary>
        /// Uses the Windows Forms save dialog. Only an OK result changes ExportDestinationFile.
        /// CheckFileExists is false so a new file name is accepted, and the overwrite question is
        /// left to OnJobFromExportRecipe.
        /// </summary>
        public void OnBrowseExport()
        {
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = "IIQList.zip";
                saveFileDialog.InitialDirectory = "C:\\Documents";
                saveFileDialog.Filter = "(*.zip)|*.zip";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultExt = "zip";
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.CheckFileExists = false;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedRecipeItem.ExportDestinationFile = saveFileDialog.FileName;
                }
            }
        }

        public void OnShowHistory()
        {
            // The history is reloaded each time it is opened, so it includes the latest finished
            // jobs.
            ProcessJobHistoryViewModel.Initialize();
            OpenWindowWithModel(ProcessJobHistoryViewModel);
            HideFloatingWindow(ProcessJobHistoryViewModel);
        }

        public void OnJobClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Passes the tree's new selection to SelectedJobItem. A non-process item is not stored, so
        /// the previous job stays selected but loses its highlight.
        /// </summary>
        public void OnSelectedJobItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is TreeView)
            {
                var item = e.NewValue as JobItem;
                SelectedJobItem = item;
            }
        }

        /// <summary>
        /// Opens the "JobItemPopup" context menu at the mouse pointer, only for mouse events raised
        /// on a TextBlock and only when the view is a FrameworkElement.
        /// </summary>
        public void OnPopup(object sender, RoutedEventArgs e)
        {
            if (!(e is MouseButtonEventArgs msEvent))
            {
                return;
            }
            if (!(msEvent.OriginalSource is TextBlock))
            {
                return;
            }

            if (!(GetView() is FrameworkElement viewElem))
            {
                return;
            }

            // FindResource throws if the key is missing; the as-cast gives null only when the
            // resource is not a ContextMenu.
            var popup = viewElem.FindResource("JobItemPopup") as ContextMenu;
            if (popup != null)
            {
                popup.PlacementTarget = sender as UIElement;
                popup.Placement = PlacementMode.MousePoint;
                popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Shows the window through the window manager when its view model is inactive, without
        /// awaiting it. An active one is brought forward and restored if minimized, and a null view
        /// model is ignored.
        /// </summary>
        private void OpenWindowWithModel(UiWindow viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            Window window = null;
            if (!viewModel.IsActive)
            {
                _windowManager.ShowWindowAsync(viewModel);
            }
            else
            {
                window = viewModel.GetView() as Window;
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
        /// Registers the view model's window with the application through App.AddTopWindow. Nothing
        /// happens if the view is not a Window yet or the application object is not App.
        /// </summary>
        private void HideFloatingWindow(UiWindow viewModel)
        {
            if (viewModel.GetView() is Window theWindow)
            {
                if (Application.Current is App myApp)
                {
                    myApp.AddTopWindow(theWindow);
                }
            }
        }

        /// <summary>
        /// Scrolls the list so the newly selected item is visible; clearing the selection leaves
        /// the scroll position as it is.
        /// </summary>
        public void OnChangedEvent(object sender, SelectionChangedEventArgs args)
        {
            if (sender is ListBox listBox)
            {
                var selectedItem = listBox.SelectedItem;
                if (selectedItem != null)
                {
                    listBox.ScrollIntoView(selectedItem);
                }
            }
        }

        /// <summary>
        /// Finds the working-set image with the given UniqueID by a linear search. It builds a
        /// descriptor for the processed preview set and has the thumbnail generator write a JPEG
        /// from the supplied bitmap.
        /// </summary>
        public void CreateNewThumbnail(string uniqueId, BitmapSource bitmapSource)
        {
            var image = _projectManager.WorkingSet.Images.Values.FirstOrDefault(i => i.UniqueID == uniqueId);
            var descriptor = new PreviewJobDescriptor(image, _projectManager.ProcessedPreviewSetId, null, false);
            _thumbnailGenerator.CreateJpegFromProcessed(descriptor, bitmapSource);
        }

        public OutputFilePathDialogViewModel OutputFilePathDialogViewModel { get; }

        public ProcessJobHistoryViewModel ProcessJobHistoryViewModel { get; }

        private int _selectedRecipeIndex;

        /// <summary>
        /// Stores the value, then clamps it into [0, Count-1] and uses 0 for an empty list. With 3
        /// recipes, 5 becomes 2 and -1 becomes 0. It then updates SelectedRecipeItem and the
        /// details' visibility and notifies again, because the clamp can change the value after Set
        /// has already notified.
        /// </summary>
        public int SelectedRecipeIndex
        {
            get => _selectedRecipeIndex;
            set
            {
                Set(ref _selectedRecipeIndex, value);
                if (value >= RecipeList.Count)
                {
                    _selectedRecipeIndex = RecipeList.Count - 1;
                }
                if (_selectedRecipeIndex < 0)
                {
                    _selectedRecipeIndex = 0;
                }

                if (RecipeList.Count > 0)
                {
                    SelectedRecipeItem = RecipeList[_selectedRecipeIndex];
                    IsSelectedRecipeVisible = true;
                }
                else
                {
                    SelectedRecipeItem = null;
                    IsSelectedRecipeVisible = false;
                }
                NotifyOfPropertyChange(() => SelectedRecipeIndex);
            }
        }

        private RecipeItem _selectedRecipeItem;

        /// <summary>
        /// Stores the item and refreshes the RGB output and the process/export radio properties. A
        /// null value returns after storing, so those properties are not notified.
        /// </summary>
        public RecipeItem SelectedRecipeItem
        {
            get => _selectedRecipeItem;
            set
            {
                Set(ref _selectedRecipeItem, value);
                if (value == null)
                {
                    return;
                }

                if (SelectedRecipeItem.ApplyCalibration && SelectedRecipeItem.OutputRGB && !SelectedRecipeItem.SingleHeadCorrectedRGB)
                {
                    SelectedRecipeItem.OutputRGB = true;
                }
                NotifyOfPropertyChange("OutputRGB");

                NotifyOfPropertyChange(() => IsProcessRecipeSelected);
                NotifyOfPropertyChange(() => IsExportRecipeSelected);
            }
        }

        private bool _isSelectedRecipeVisible;

        public bool IsSelectedRecipeVisible
        {
            get => _isSelectedRecipeVisible;
            set => Set(ref _isSelectedRecipeVisible, value);
        }

        private JobItem _selectedJobItem;

        /// <summary>
        /// Unhighlights the previous job, then accepts null or a process-job item and highlights
        /// the latter. Any other item leaves the old reference in place, and the dependent command
        /// states are always re-notified.
        /// </summary>
        public JobItem SelectedJobItem
        {
            get => _selectedJobItem;
            set
            {
                if (_selectedJobItem != null)
                {
                    _selectedJobItem.IsHighLighted = false;
                }
                if (value == null)
                {
                    _selectedJobItem = value;
                }
                else
                {
                    if (value.IsProcessJob)
                    {
                        _selectedJobItem = value;
                        _selectedJobItem.IsHighLighted = true;
                    }
                }

                NotifyOfPropertyChange("IsJobSelected");
                NotifyOfPropertyChange("CanStartSelectedJob");
                NotifyOfPropertyChange("CanStopCurrentJob");
            }
        }

        public bool IsJobSelected
        {
            get => _selectedJobItem != null;
        }

        public bool IsJobRunning
        {
            get => processJobManager.EventGroup.IsJobRunning.Data;
        }

        /// <summary>
        /// Resolved from CurrentJobId on every read. It is empty when nothing is running or when
        /// the running job is not in JobList.
        /// </summary>
        public string RunningJobName
        {
            get
            {
                var job = GetCurrentRunningJob();
                return job == null ? "" : job.Name;
            }
        }

        public string ProcessingTime
        {
            get => _processingTime;
            set => Set(ref _processingTime, value);
        }

        private ProcessJob _lastRunJob;

        /// <summary>
        /// Besides its own notification, asks the job to raise a change for its Name, so views
        /// bound to the job's name refresh too.
        /// </summary>
        public ProcessJob LastRunJob
        {
            get => _lastRunJob;

            set
            {
                Set(ref _lastRunJob, value);
                _lastRunJob?.NotifyOfPropertyChange("Name");
            }
        }

        private bool _autoScroll;

        public bool AutoScroll
        {
            get => _autoScroll;
            set => Set(ref _autoScroll, value);
        }

        public string JobInfo
        {
            get => _jobInfo;
            set => Set(ref _jobInfo, value);
        }

        /// <summary>
        /// True only when a job is selected, that job is runnable and nothing is running. It is
        /// re-notified from the SelectedJobItem setter and the ProcessingIsRunning case.
        /// </summary>
        public bool CanStartSelectedJob
        {
            get
            {
                if (_selectedJobItem == null)
                {
                    return false;
                }
                return _selectedJobItem.Job.IsRunnable() && IsJobRunning == false;
            }
        }

        public bool IsPasPana
        {
            get => _projectManager.IsPasPana;
        }

        /// <summary>
        /// True while a job is running and the manager reports its id.
        /// </summary>
        public bool CanStopCurrentJob
        {
            get
            {
                if (IsJobRunning)
                {
                    return processJobManager.EventGroup.CurrentJobId.Data.HasValue;
                }

                return false;
            }
        }

        /// <summary>
        /// Set by AutoTest and TestPerformance, and read and cleared by CompareTestResults when the
        /// job chain ends. At most one branch runs per end, with the auto test checked first.
        /// </summary>
        private bool _runningAutoTest;
        private bool _runningPerformanceTest;

        private readonly Project.ImageSelection _imageSelection;

        /// <summary>
        /// Builds a new list of the selector's texts on every read, taken from the keys of the mode
        /// table.
        /// </summary>
        public List<string> JobCreateOptions
        {
            get => _jobCreationTable.Keys.Select(v => v.ToString()).ToList();
        }

        /// <summary>
        /// The getter maps the event's current mode back to its text, and gives null if no entry
        /// matches. The setter writes the mode to the event first, then updates the local copy used
        /// by GetSelectedImages.
        /// </summary>
        public string JobCreateOption
        {
            get
            {
                return _jobCreationTable.FirstOrDefault(x => x.Value == processJobManager.EventGroup.JobCreationTable.Data).Key;
            }
            set
            {
                processJobManager.EventGroup.JobCreationTable.Data = _jobCreationTable[value];
                foreach (var option in _jobCreationTable)
                {
                    if (option.Key == value)
                    {
                        _jobCreationOption = option.Value;
                    }
                }

                NotifyOfPropertyChange("JobCreateOption");
            }
        }

        /// <summary>
        /// The expander states live in the UI configuration group, so they are shared and persisted
        /// outside this view model.
        /// </summary>
        public bool IsExpandedRecipe
        {
            get => _uiConfigEventGroup.ExpandRecipeDetails.Data;
            set => _uiConfigEventGroup.ExpandRecipeDetails.Data = value;
        }

        public bool IsExpandedProcessStatus
        {
            get => _uiConfigEventGroup.ExpandProcessStatus.Data;
            set => _uiConfigEventGroup.ExpandProcessStatus.Data = value;
        }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Two views of SelectedRecipeItem.ProcessIIQ for a pair of radio buttons; each setter
        /// notifies both. Both read SelectedRecipeItem, so a recipe must be selected.
        /// </summary>
        public bool IsProcessRecipeSelected
        {
            get => SelectedRecipeItem.ProcessIIQ;
            set
            {
                SelectedRecipeItem.ProcessIIQ = value;
                NotifyOfPropertyChange(() => IsProcessRecipeSelected);
                NotifyOfPropertyChange(() => IsExportRecipeSelected);
            }
        }

        public bool IsExportRecipeSelected
        {
            get => !SelectedRecipeItem.ProcessIIQ;
            set
            {
                SelectedRecipeItem.ProcessIIQ = !value;
                NotifyOfPropertyChange(() => IsProcessRecipeSelected);
                NotifyOfPropertyChange(() => IsExportRecipeSelected);
            }
        }

        public bool IsExportFormatVisible
        {
            get => _programOptions.EnableExportFormat;
        }

        public bool DebugMode
        {
            get => _uiConfigEventGroup.IsDebugMode.Data;
        }

        /// <summary>
        /// Regression test for processing. On the first call without a reference folder it only
        /// asks for one and returns, and the test runs on the next call. It then clears the jobs,
        /// forces a base recipe configuration and queues a series of jobs with different output
        /// settings in the background. It starts the first job, and StartNext runs the rest and
        /// finally CompareTestResults.
        /// </summary>
        public void AutoTest()
        {
            if (string.IsNullOrEmpty(_pathToReferences))
            {
                // The folder is chosen inside the OK callback. Cancelling the folder dialog leaves
                // the path empty, so the next call asks again.
                UiMessageBox.PopupMessage.ShowOK(UiMessageBox.PopupMessageLevel.Warning, "Automatic test", "Please select the directory with the reference images and start the test again", () =>
                {
                    using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        var result = folderBrowserDialog.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            _pathToReferences = folderBrowserDialog.SelectedPath;
                        }
                    }
                });
                return;
            }

            Logger.LogDebug("Start automatic test of processing");

            JobList.Clear();
            _runningAutoTest = true;

            var imageList = _projectManager.WorkingSet.Images.Values.ToList();

            SelectedRecipeItem.Recipe.OnlyJpegs = false;
            SelectedRecipeItem.Recipe.IsPanaSystem = IsPasPana;
            SelectedRecipeItem.OverwriteExistingOutputFiles = true;
            SelectedRecipeItem.TileSize = SelectedRecipeItem.TileSizeTable.First(x => x.Key.Equals(Utils.ProcessRecipe.TileSize.NoTiling)).Value;
            SelectedRecipeItem.ProcessExecutionOption = SelectedRecipeItem.ProcessExecutionTable.First(x => x.Key.Equals(Utils.ProcessRecipe.ProcessExecutionOption.LocalSequential)).Value;
            SelectedRecipeItem.ColorDepth = SelectedRecipeItem.ColorDepthTable.First(x => x.Key.Equals(Utils.ProcessRecipe.ColorDepth.ForceRGB24)).Value;
            SelectedRecipeItem.ApplyCalibration = true;
            SelectedRecipeItem.OutputRGB = true;
            SelectedRecipeItem.TripleHeadFourBand = true;
            SelectedRecipeItem.TripleHeadThreeBand = true;
            SelectedRecipeItem.TripleHeadNdvi = true;

            Task.Run(async () =>
                {
                    var act = Utils.ActivityMonitor.Start("Creating automatic processing job...");

                    var jobName = "Auto job sequential 8-bit";
                    var images = imageList.Where(i => i.LineNo == 1 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine < 3).Select(i => i.UniqueID).ToList();
                    var job = await CreateJob(jobName, images);

                    jobName = "Auto job sequential 16-bit";
                    var images2 = imageList.Where(i => i.LineNo == 1 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 3 && i.NumberInLine < 5).Select(i => i.UniqueID).ToList();
                    // Recipe changes are made on the UI thread and awaited, so each takes effect
                    // before the next CreateJob reads SelectedRecipeItem.Recipe.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() => SelectedRecipeItem.ColorDepth = SelectedRecipeItem.ColorDepthTable.First(x => x.Key.Equals(iXProcess.Utils.ProcessRecipe.ColorDepth.ForceRGB48)).Value));
                    await CreateJob(jobName, images2);

                    
                    jobName = "Auto job sequential 8-bit RGB";
                    var images4 = imageList.Where(i => i.LineNo == 1 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 7 && i.NumberInLine < 9).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedRecipeItem.TripleHeadFourBand = false;
                        SelectedRecipeItem.TripleHeadThreeBand = false;
                        SelectedRecipeItem.TripleHeadNdvi = false;
                    }));
                    await CreateJob(jobName, images4);

                    
                    jobName = "Auto job sequential 8-bit RGBi";
                    var images5 = imageList.Where(i => i.LineNo == 2 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine < 3 && i.LoggedImage.CameraConfiguration.Position == CameraPosition.Right).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedRecipeItem.TripleHeadFourBand = true;
                        SelectedRecipeItem.OutputRGB = false;
                    }));
                    await CreateJob(jobName, images5);

                    jobName = "Auto job sequential 8-bit iRG";
                    var images6 = imageList.Where(i => i.LineNo == 2 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 3 && i.NumberInLine < 5 && i.LoggedImage.CameraConfiguration.Position == CameraPosition.Right).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedRecipeItem.TripleHeadFourBand = false; 
                        SelectedRecipeItem.TripleHeadThreeBand = true;
                    }));
                    await CreateJob(jobName, images6);

                    jobName = "Auto job sequential 8-bit NDVI";
                    var images7 = imageList.Where(i => i.LineNo == 2 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 5 && i.NumberInLine < 7 && i.LoggedImage.CameraConfiguration.Position == CameraPosition.Right).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedRecipeItem.TripleHeadThreeBand = false;
                        SelectedRecipeItem.TripleHeadNdvi = true;
                    }));
                    await CreateJob(jobName, images7);

                    jobName = "Auto job sequential 8-bit RGB no correction";
                    var images8 = imageList.Where(i => i.LineNo == 2 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 7 && i.NumberInLine < 9).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SelectedRecipeItem.TripleHeadNdvi = false;
                            SelectedRecipeItem.OutputRGB = true;
                            SelectedRecipeItem.ApplyCalibration = false;     
                    }));
                    await CreateJob(jobName, images8);



                    jobName = "Auto job sequential 16-bit RGBi tilesize 2048";
                    var images9 = imageList.Where(i => i.LineNo == 3 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine < 3 && i.LoggedImage.CameraConfiguration.Position == CameraPosition.Right).Select(i => i.UniqueID).ToList();
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedRecipeItem.TripleHeadFourBand = true;
                        SelectedRecipeItem.OutputRGB = false;
                        SelectedRecipeItem.TileSize = SelectedRecipeItem.TileSizeTable.First(x => x.Key.Equals(iXProcess.Utils.ProcessRecipe.TileSize.Tile2048)).Value;
                        SelectedRecipeItem.ColorDepth = SelectedRecipeItem.ColorDepthTable.First(x => x.Key.Equals(iXProcess.Utils.ProcessRecipe.ColorDepth.ForceRGB48)).Value;
                    }));
                    await CreateJob(jobName, images9);

                    Utils.ActivityMonitor.Done(act);

                    // Selects the first job created on the UI thread. The continuation then calls
                    // OnStartJob even if the background work failed, and the job chain runs the
                    // remaining jobs in list order.
                    return Application.Current.Dispatcher.Invoke(() => SelectedJobItem = job);
                }).ContinueWith(t =>
                {
                    OnStartJob();
                });

        }

        public void TestPerformance(bool Is10Percent)
        {
            _runningPerformanceTest = true;
            Logger.LogDebug("Start automatic performance test of image processing");

            JobList.Clear();

            var imageList = _projectManager.WorkingSet.Images.Values.ToList();

            SelectedRecipeItem.Recipe.OnlyJpegs = false;
            SelectedRecipeItem.Recipe.IsPanaSystem = false;
            SelectedRecipeItem.OverwriteExistingOutputFiles = true;
            SelectedRecipeItem.TileSize = SelectedRecipeItem.TileSizeTable.First(x => x.Key.Equals(Utils.ProcessRecipe.TileSize.NoTiling)).Value;
            SelectedRecipeItem.ProcessExecutionOption = SelectedRecipeItem.ProcessExecutionTable.First(x => x.Key.Equals(Utils.ProcessRecipe.ProcessExecutionOption.LocalSequential)).Value;
            SelectedRecipeItem.ColorDepth = SelectedRecipeItem.ColorDepthTable.First(x => x.Key.Equals(Utils.ProcessRecipe.ColorDepth.ForceRGB24)).Value;
            SelectedRecipeItem.ApplyCalibration = true;
            SelectedRecipeItem.OutputRGB = true;
            SelectedRecipeItem.TripleHeadFourBand = true;
            SelectedRecipeItem.TripleHeadNdvi = true;
            SelectedRecipeItem.TripleHeadThreeBand = true;

            if (Is10Percent)
            {
                Task.Run(async () =>
                {
                    var act = Utils.ActivityMonitor.Start("Creating the job to be used as performance test with 10% of cottbus");

                    var jobName = "Performance test 10% cottbus";
                    var images = imageList.Where(i => i.LineNo == 11 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine <= 165).Select(i => i.UniqueID).ToList();
                    images.AddRange(imageList.Where(i => i.LineNo == 12 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine <= 166).Select(i => i.UniqueID).ToList());
                    images.AddRange(imageList.Where(i => i.LineNo == 13 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine <= 167).Select(i => i.UniqueID).ToList());
                    images.AddRange(imageList.Where(i => i.LineNo == 14 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine <= 168).Select(i => i.UniqueID).ToList());
                    var job = await CreateJob(jobName, images);

                    Utils.ActivityMonitor.Done(act);

                    return Application.Current.Dispatcher.Invoke(() => SelectedJobItem = job);
                }).ContinueWith(t =>
                {
                    OnStartJob();
                });
            }
            else
            {
                Task.Run(async () =>
                {
                    var act = Utils.ActivityMonitor.Start("Creating the job to be used as performance test with 1% of cottbus");

                    var jobName = "Performance test 10% cottbus";
                    var images = imageList.Where(i =>  i.LineNo == 13 && i.LinePass == 1 && i.MissionNo == 1 && i.NumberInLine >= 40 && i.NumberInLine <= 105).Select(i => i.UniqueID).ToList();
                    
                    var job = await CreateJob(jobName, images);

                    Utils.ActivityMonitor.Done(act);

                    return Application.Current.Dispatcher.Invoke(() => SelectedJobItem = job);
                }).ContinueWith(t =>
                {
                    OnStartJob();
                });
            }
        }


        /// <summary>
        /// Creates a process job without external calibration and wraps it in a named JobItem. A
        /// failed creation makes t.Result throw, so the awaiting caller sees the exception. The
        /// item is added to JobList through a posted call, so it may be returned before it appears
        /// in the list.
        /// </summary>
        private async Task<JobItem> CreateJob(string jobName, List<string> images)
        {
            JobItem job = null;
            var useExternalCal = false;
            return await processJobManager.CreateJob(jobName, SelectedRecipeItem.Recipe, images, useExternalCal).
                ContinueWith((t) =>
                {
                    job = new JobItem(_projectManager, t.Result, IsAutoscrollEnabled)
                    {
                        Name = jobName
                    };
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => JobList.Add(job)));
                    return job;
                });
        }

        /// <summary>
        /// Runs when the job chain ends. After an auto test, it matches every output file of every
        /// listed job to a reference file and compares their bytes, then reports how many differ.
        /// After a performance test, it exports the processing time text. Each flag is cleared
        /// first, so a later chain end does not repeat the work.
        /// </summary>
        private void CompareTestResults()
        {
            //Compare the result images with the reference images
            if (_runningAutoTest)
            {
                _runningAutoTest = false;

                var resultImages = JobList.SelectMany(p => p.Job.StoredImages).ToList();
                var resultPaths = resultImages.SelectMany(i => i.Paths.Values).ToList();
                var fileCount = resultPaths.Count;

                var multiProgress = P1WindowsFoundation.UiProgressBarDialog.MultiProgressBar.Create("Automatic Processing Test");
                var progress = multiProgress.AddJob("Comparing test results");
                // The progress maximum counts all output paths, including those with no matching
                // reference, so the bar still reaches its end.
                progress.SetMax(fileCount);

                // With no reference folder or no outputs, no comparison or result message appears,
                // and the progress dialog is just closed.
                if (!string.IsNullOrEmpty(_pathToReferences) && resultPaths.Count > 0)
                {
                    var referenceFiles = System.IO.Directory.GetFiles(_pathToReferences);
                    var results = new List<string>();
                    var index = 0;
                    foreach (var image in resultPaths)
                    {
                        index += 1;
                        progress.UpdateProgress(1, $"Comparing image {index} of {fileCount}");
                        // References are matched by file name alone, so directories are ignored
                        // and the first reference with that name is used. Outputs without a
                        // same-named reference are skipped without counting as problems.
                        var reference = referenceFiles.FirstOrDefault(r => System.IO.Path.GetFileName(r) == System.IO.Path.GetFileName(image));
                        if (reference != null)
                        {
                            if (!CheckFilesBytes(reference, image, out string error))
                            {
                                results.Add(System.IO.Path.GetFileName(image) + " was not equal to its reference. " + error);
                            }
                        }
                    }

                    if (results.Count == 0)
                    {
                        UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Automatic test results", "There were no problems");
                    }
                    else
                    {
                        // The problem list is exported only if the user confirms the OK/Cancel
                        // prompt.
                        UiMessageBox.PopupMessage.ShowOKCancel(UiMessageBox.PopupMessageLevel.Warning, "Automatic test results", $"There were {results.Count} problems.\nDo you want to export a list with the affected images?", () =>
                        {
                            ExportListOfProblems(results);
                        });
                    }
                }
                progress.Close();
                multiProgress.Done(false);
            }
            else if (_runningPerformanceTest)
            {
                _runningPerformanceTest = false;
                var timing = new List<string>
                {
                    ProcessingTime
                };

                ExportListOfProblems(timing);

            }
        }

        /// <summary>
        /// Compares two files in 10 KiB blocks and returns false on the first pair of buffers that
        /// differ. The loop ends when either read returns 0. Any exception returns false with its
        /// message in error.
        /// </summary>
        private bool CheckFilesBytes(string file1, string file2, out string error)
        {
            error = "";
            try
            {
                // File.Open with only a mode opens for read and write with no sharing, so a
                // read-only file or one open elsewhere ends in the catch.
                using (var fs1 = System.IO.File.Open(file1, System.IO.FileMode.Open))
                {
                    using (var fs2 = System.IO.File.Open(file2, System.IO.FileMode.Open))
                    {
                        var b1 = new byte[10 * 1024];
                        var b2 = new byte[10 * 1024];
                        int r1;
                        int r2;
                        do
                        {
                            r1 = fs1.Read(b1, 0, 10 * 1024); //Read 10Kb block
                            r2 = fs2.Read(b2, 0, 10 * 1024); //Read 10Kb block
                            var equal = b1.SequenceEqual(b2);
                            if (!equal)
                            {
                                return false;
                            }
                        }
                        while (r1 > 0 && r2 > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Logger.LogDebug("Auto test: check file hash failed " + error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes each string as one line of a text file chosen in a save dialog. It is used both
        /// for the list of differing images and for the performance timing. A write failure shows a
        /// warning and is logged, and cancelling the dialog writes nothing.
        /// </summary>
        private void ExportListOfProblems(List<string> results)
        {
            // Export a file list with affected files
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = "Automatic test results.txt";
                saveFileDialog.Title = "Save results";
                saveFileDialog.Filter = @"Text file (*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog.DefaultExt = "txt";

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        System.IO.File.WriteAllLines(saveFileDialog.FileName, results);
                    }
                    catch (Exception ex)
                    {
                        UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessageLevel.Warning, "Save automatic test resilts", "Could not save file");
                        Logger.LogWarning("Could not save test results: " + ex.Message);
                    }
                }
            }
        }
    }
}
