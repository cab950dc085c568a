/*
 * Runs color balancing jobs one at a time on a background task and queues any job that arrives
 * while another is running. AddJob attaches a progress entry and passes the job to RunJob, which
 * either enqueues it or starts it with the token of a shared CancellationTokenSource. When the
 * task ends, its finally block shows error or warning popups, runs OnCompletion on the UI thread,
 * marks the group done and calls OnJobCompletion. OnJobCompletion disposes the token source and
 * starts the next queued job. _jobQueue also serves as the lock that guards the current job, the
 * queue and the token source during these hand-offs.
 */
using System.Windows;
using Caliburn.Micro;
using iXProcess.Project;
using iXProcess.UiImageTree;
using iXProcess.Utils;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;

namespace iXProcess.ColorBalancing;

/// <summary>
/// Manages an iXProcess.ColorBalancing.ColorBalanceJob states and its cancellation process.
/// </summary>
internal class ColorBalanceJobManager {
    private static readonly string _jobGroupName = "Color Balancing";

    /// <summary>
    /// The removeImages delegate is later called with the images that a failed job lists in
    /// ImageProblemsList.
    /// </summary>
    public ColorBalanceJobManager(
        IPreviewKeyboardHandler previewKeyboardHandler,
        IWindowManager windowManager,
        ImageSelection imageSelection,
        Action<List<ImageData>> removeImages)
    {
        _windowManager = windowManager;
        _imageSelection = imageSelection;
        _removeImages = removeImages;
    }

    /// <summary>
    /// A non-null value means a job is running; RunJob checks it under the lock to decide whether a
    /// new job must wait in the queue.
    /// </summary>
    private IColorBalanceJob _currentJob;
    /// <summary>
    /// Holds jobs waiting for the running one to finish. OnJobCompletion dequeues them in arrival
    /// order.
    /// </summary>
    private readonly Queue<IColorBalanceJob> _jobQueue = new();
    private Task _currentTask;
    /// <summary>
    /// A single source serves the running job. RunJob creates it when it is null, and
    /// OnJobCompletion disposes it and sets it back to null, so a cancellation never carries over
    /// to the next job.
    /// </summary>
    private CancellationTokenSource _tokenSource;
    private readonly IWindowManager _windowManager;
    private readonly ImageSelection _imageSelection;
    private readonly Action<List<ImageData>> _removeImages;

    /// <summary>
    /// Adds the job's progress entry to a group the caller owns. It leaves job.JobGroup as the
    /// caller set it, so the Cancel and Done calls in RunJob act on whatever that property already
    /// holds.
    /// </summary>
    public void AddJob(IColorBalanceJob job, IProgressBarJobGroup jobGroup)
    {
        job.Progress = jobGroup.AddJob(job.Name);
        RunJob(job);
    }

    /// <summary>
    /// Creates a dedicated group named after the job, with no cancel delegate, and stores it on the
    /// job so RunJob can cancel it or mark it done.
    /// </summary>
    public void AddJob(IColorBalanceJob job)
    {
        job.JobGroup = AddJobGroup("Color Balancing " + job.Name, false);
        job.Progress = job.JobGroup.AddJob(job.Name);
        RunJob(job);
    }

    /// <summary>
    /// When useCancelDelegate is true, cancelling the group calls CancelAllJobs, which drops every
    /// queued job as well as the running one.
    /// </summary>
    public IProgressBarJobGroup AddJobGroup(string jobGroupName, bool useCancelDelegate, bool requireUserToClose = true)
    {
        Action cancelDelegate = null;
        if (useCancelDelegate)
            cancelDelegate = CancelAllJobs;
        return MultiProgressBar.Create(jobGroupName, requireUserToClose, cancelDelegate);
    }

    /// <summary>
    /// Cancels the current job and empties the job queue
    /// </summary>
    public void CancelAllJobs()
    {
        // Clearing and cancelling under the same lock keeps them from interleaving with RunJob's
        // enqueue or OnJobCompletion's dequeue.
        lock (_jobQueue)
        {
            // Dumping the entire queue
            _jobQueue.Clear();
            // The null check is needed because no token source exists between jobs.
            _tokenSource?.Cancel();
        }
    }

    private void RunJob(IColorBalanceJob job)
    {
        if (job == null)
        {
            Logger.LogDebug("Cannot start a null-job");
            return;
        }

        lock (_jobQueue)
        {
            // Another job is running, so this one waits; OnJobCompletion starts it later by
            // calling RunJob again.
            if (_currentJob != null)
            {
                _jobQueue.Enqueue(job);
                Logger.LogDebug("Job is queued");
                return;
            }

            _currentJob = job;
        }

        // Creates a new Token if there are no jobs in the Queue
        if (_tokenSource == null)
            _tokenSource = new CancellationTokenSource();
        
        // The same token is passed to Task.Run, so a job cancelled before it starts skips the
        // body; the continuation below then frees the busy flag for the next job.
        var token = _tokenSource.Token;
        // The job receives the token so that Run can stop early by throwing
        // OperationCanceledException, which the catch below turns into a failed result.
        job.CancellationToken = token;
        _currentTask = Task.Run(() =>
        {
            var returnCode = true;
            try
            {
                job.Run();

                Logger.LogInformation("Color balancing job done");
                returnCode = true;
            }
            catch (OperationCanceledException)
            {
                // That's ok..
                Logger.LogInformation("Color balancing job was cancelled");
                returnCode = false;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Color balancing job exception: " + ex.Message);
                // Waiting on the popup blocks this worker until the message closes, which also
                // holds back the next queued job.
                PopupMessage.Show(15, "Color Balancing", "Color balancing failed with exception: " + ex.Message)
                    .Wait();
                returnCode = false;
            }
            finally
            {
                // A job that sets ErrorMessage counts as failed even when Run returned normally.
                if (!string.IsNullOrEmpty(job.ErrorMessage))
                {
                    returnCode = false;
                    // For missing IIQ files the popup offers three actions on the problem images:
                    // remove them from the job, remove them and exclude them from the working set,
                    // or select them in the image tree.
                    if (job.ColorBalancingError == ColorBalancingError.MissingIIQ)
                    {
                        var btnList = new List<MessageBoxList>();
                        // ReSharper disable once MethodGroupInvokeInsteadOfDelegateInvocation
                        btnList.Add(new MessageBoxList
                        {
                            MessageText =
                                "Remove image" + job.ImageProblemsList.Count.PluEnd("s") +
                                " from Color Balancing",
                            ButtonText = "Remove",
                            ButtonAction = () => _removeImages(job.ImageProblemsList)
                        });
                        btnList.Add(new MessageBoxList
                        {
                            MessageText =
                                "Remove image" + job.ImageProblemsList.Count.PluEnd("s") +
                                " from Color Balancing and exclude from working set",
                            ButtonText = "Exclude",
                            ButtonAction = () => ExcludeFromWorkingset(job.ImageProblemsList)
                        });
                        btnList.Add(new MessageBoxList
                        {
                            MessageText =
                                "Select image" + job.ImageProblemsList.Count.PluEnd("s") + " without IIQ files",
                            ButtonText = "Select",
                            ButtonAction = () => Select(job.ImageProblemsList)
                        });

                        PopupMessage.ShowOkWithButton(15, "Color Balancing Error", job.ErrorMessage, btnList).Wait();
                    }
                    else
                    {
                        PopupMessage.Show(15, "Color Balancing Error", job.ErrorMessage).Wait();
                    }
                }
                else if (!string.IsNullOrEmpty(job.WarningMessage))
                {
                    // If the user rejects the warning, the result becomes a failure and the shared
                    // token is cancelled. This happens before OnJobCompletion disposes the source.
                    PopupMessage.ShowOKCancel(15, "Color Balancing Warning", job.WarningMessage, null, () =>
                    {
                        returnCode = false;
                        _tokenSource.Cancel();
                    }).Wait();
                }
               
                // Closing the progress bar or cancelling the group happens only for jobs with a
                // completion callback. Dispatcher.Invoke runs it on the UI thread and blocks until
                // it finishes.
                if (job.OnCompletion != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // If it's a new group, then complete or cancel the group depending on whether we had an error or not
                        // else just close the progress bar
                        if(!returnCode)
                            job.JobGroup?.Cancel();
                        else 
                            job.Progress?.Close();
                        
                        job.OnCompletion?.Invoke(job, returnCode);   
                    });
                }
                
                // Runs whether the job succeeded or failed.
                job.JobGroup?.Done();
                // Frees the busy flag and starts the next queued job from this worker. Because the
                // body catches OperationCanceledException, a task that ran its body does not end
                // in the Canceled state, so the continuation below does not call this a second
                // time.
                OnJobCompletion();
            }
        }, token);
        _currentTask.ContinueWith(_ => OnJobCompletion(), TaskContinuationOptions.OnlyOnCanceled);
    }

    /// <summary>
    /// Removes the images from the job, then marks each one Excluded in the working set.
    /// </summary>
    private void ExcludeFromWorkingset(List<ImageData> images)
    {
        _removeImages(images);

        foreach (var imageData in images)
        {
            imageData.IncludedState = FlightItem.IncludedType.Excluded;
        }
    }

    /// <summary>
    /// Selects the images in the tree by UniqueID and passes an empty id to SetFocusedImage.
    /// </summary>
    private void Select(List<ImageData> images)
    {
        var uniqueIds = images.Select(i => i.UniqueID).ToList();
        _imageSelection.SelectImages(uniqueIds);
        _imageSelection.SetFocusedImage("");
    }

    /// <summary>
    /// Registers the view's window with the application as a top window. It returns without doing
    /// anything when the view is not a Window or no App instance exists.
    /// </summary>
    private void HideFloatingWindow(UiWindow viewModel)
    {
        if (viewModel.GetView() is not Window window) return;
        var app = (App)Application.Current;
        if (app == null) return;
        app.AddTopWindow(window);
    }

    /// <summary>
    /// True while a job runs or at least one job is waiting. It reads both fields without taking
    /// the lock.
    /// </summary>
    public bool HasJobsInProgress { get { return _currentJob == null && _jobQueue.Count == 0 ? false : true; } }

    /// <summary>
    /// Clearing the current job and disposing the token source under the lock means the next RunJob
    /// sees a free slot and creates a fresh source.
    /// </summary>
    private void OnJobCompletion()
    {
        IColorBalanceJob nextJob = null;
        lock (_jobQueue)
        {
            _currentJob = null;
            _tokenSource.Dispose();
            _tokenSource = null;
            if (_jobQueue.Count > 0)
            {
                nextJob = _jobQueue.Dequeue();
            }
        }

        // The next job is started after the lock is released. RunJob then takes the lock again and
        // finds _currentJob null.
        if (nextJob != null)
        {
            RunJob(nextJob);
        }
    }
}
