/*
 * Groups the progress jobs of one operation, keeps counts of added, completed and cancelled jobs,
 * and derives HasJobs, HasJobsInProgress and a status text from them. AddJob creates each job on
 * the UI thread and subscribes to its JobDone and PropertyChanged events; JobDone feeds the
 * counters, and each step-text change is mirrored into LatestJobProgressText. In Dynamic mode
 * finished jobs are queued and removed together 1.5 seconds after the most recent one finished,
 * and JobGroupDone is raised once the list is empty. In Accumulate mode finished jobs stay listed
 * and only lose their subscriptions, and Done raises JobGroupDone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using DalveRix.Logging;

namespace iXProcess.UiProgressBarDialog
{
    public class JobProgressGroup : PropertyChangedBase, IProgressBarJobGroup
    {
        public Dispatcher Dispatcher;

        public enum DoneJobsRemovalMode
        {
            Accumulate, // Keep done jobs up until the group is done (for normal operations, such as post-processing)
            Dynamic     // Remove jobs from the list when they're done (for long-running jobs, such as free-roam surveys)
        }

        /// <summary>
        /// Guards _jobsToRemove, which JobDoneHandler fills and the delayed timer and
        /// UnsubscribeAndRemoveJobs drain; being static, one lock object serves every group.
        /// </summary>
        private static object _jobsLock = new object();

        public JobProgressGroup(string groupName, DoneJobsRemovalMode mode, Action cancelDelegate)
        {
            Name = groupName;
            Jobs = new System.Collections.ObjectModel.ObservableCollection<JobProgress>();
            _jobsRemovalMode = mode;
            _hasJobs = false;
            _hasJobsInProgress = false;
            CancelDelegate = cancelDelegate;
        }

        protected override void OnUIThread(Action action)
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(action);
            }
            else
            {
                base.OnUIThread(action);
            }
        }
        private void OnUIThreadBegin(Action action)
        {
            if (Dispatcher != null)
            {
                Dispatcher.BeginInvoke(action);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs DoAddJob synchronously on the UI thread so the collection is changed there and the
        /// job is fully set up before it is returned to a worker thread.
        /// </summary>
        public IProgressBar AddJob(string jobName)
        {
            JobProgress job = null;

            OnUIThread(delegate ()
            {
                job = DoAddJob(jobName);
            });

            return job;
        }
        private JobProgress DoAddJob(string jobName)
        {
            // The job inherits the group's dispatcher so both marshal to the same thread.
            JobProgress job = new JobProgress(jobName)
            {
                Dispatcher = this.Dispatcher
            };
            job.JobDone += JobDoneHandler;
            job.PropertyChanged += Job_PropertyChanged;
            Jobs.Add(job);
            HasJobs = true;
            // The added count never decreases; together with the done counters it decides
            // HasJobsInProgress.
            _jobsAddedCount++;
            UpdateProgressStatus();

            return job;
        }

        /// <summary>
        /// In Dynamic mode this cancels any pending delayed removal and removes the queued finished
        /// jobs at once, without raising JobGroupDone; in Accumulate mode it only unsubscribes
        /// every job and leaves the list as is.
        /// </summary>
        public void UnsubscribeAndRemoveJobs(bool groupDone)
        {
            if (_jobsRemovalMode == DoneJobsRemovalMode.Dynamic)
            {
                _delayedGroupDoneTimer?.Stop();
                _delayedGroupDoneTimer = null;

                lock (_jobsLock)
                {
                    foreach (JobProgress job in _jobsToRemove)
                    {
                        job.JobDone -= JobDoneHandler;
                        job.PropertyChanged -= Job_PropertyChanged;
                        Jobs.Remove(job);
                    }
                    _jobsToRemove.Clear();
                }

            }
            else
            {
                foreach (JobProgress job in Jobs)
                {
                    job.JobDone -= JobDoneHandler;
                    job.PropertyChanged -= Job_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only cleans up and marks the group cancelled; CancelDelegate is not called here.
        /// </summary>
        public void Cancel()
        {
            CleanUp(true);
        }
        public void Done(bool removeUnconditionally)
        {
            if (HasJobsInProgress)
            {
                Logger.LogWarning($"Calling Done on progress group {Name} with unfinished progress jobs");
            }

            // In Dynamic mode without removeUnconditionally nothing is raised here, because the
            // delayed timer raises JobGroupDone when the last finished job is removed.
            if (_jobsRemovalMode == DoneJobsRemovalMode.Accumulate || removeUnconditionally)
            {
                OnUIThread(delegate ()
                {
                    OnJobGroupDone(new JobProgressGroupEventArgs(removeUnconditionally));
                });
            }
        }
        /// <summary>
        /// Unsubscribes every job so later JobDone events no longer reach the group. With
        /// groupWasCancelled set, each job's own flags are added to the counters and the status
        /// becomes "Job Group cancelled" with HasJobsInProgress false.
        /// </summary>
        public void CleanUp(bool groupWasCancelled=false)
        {
            foreach(JobProgress job in Jobs)
            {
                job.JobDone -= JobDoneHandler;
                job.PropertyChanged -= Job_PropertyChanged;
                if (groupWasCancelled)
                {
                    if (job.WasCancelled)
                    {
                        _jobsCancelledCount++;
                    }
                    else if (job.WasCompleted)
                    {
                        _jobsCompletedCount++;
                    }
                }
                
            }
            // Accumulate mode keeps the listed jobs; Dynamic mode empties the list.
            if (_jobsRemovalMode == DoneJobsRemovalMode.Dynamic)
            {
                Jobs.Clear();
            }

            UpdateProgressStatus(groupWasCancelled);
        }

        public event EventHandler<JobProgressGroupEventArgs> JobGroupDone;
        public event Action HasJobsInProgressChanged;

        public string Name { get; set; }

        string _latestJobProgressText;
        public string LatestJobProgressText {
            get { return _latestJobProgressText; }
            set
            {
                Set(ref _latestJobProgressText, value);
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<JobProgress> Jobs { get; }

        bool _hasJobs;
        public bool HasJobs {
            get
            {
                return _hasJobs;
            }
            private set
            {
                Set(ref _hasJobs, value);
            }
        }

        bool _hasJobsInProgress;
        public bool HasJobsInProgress {
            get
            {
                return _hasJobsInProgress;
            }
            private set
            {
                Set(ref _hasJobsInProgress, value);
                // The event fires on every assignment, even when Set found the value unchanged.
                HasJobsInProgressChanged?.Invoke();
            }
        }

        string _jobProgressStatusText;
        public string JobProgressStatusText {
            get
            {
                return _jobProgressStatusText;
            }
            private set
            {
                Set(ref _jobProgressStatusText, value);
            }
        }

        public bool IsCancelAvailable
        {
            get
            {
                // True only when a cancel delegate was passed to the constructor.
                return CancelDelegate != null;
            }
        }
        public Action CancelDelegate { get; private set; }
        protected virtual void OnJobGroupDone(JobProgressGroupEventArgs e)
        {
            // Clears the mirrored step text before subscribers are notified.
            LatestJobProgressText = "";
            JobGroupDone?.Invoke(this, e);
        }


        /// <summary>
        /// Raised after a job's half-second delay; cancellation is checked first, so a job flagged
        /// both ways counts as cancelled.
        /// </summary>
        private void JobDoneHandler(object sender, EventArgs e)
        {
            var job = sender as JobProgress;
            if (job == null)
            {
                return;
            }

            if (job.WasCancelled)
            {
                _jobsCancelledCount++;
            }
            else if (job.WasCompleted)
            {
                _jobsCompletedCount++;
            }
            UpdateProgressStatus();

            if (_jobsRemovalMode == DoneJobsRemovalMode.Dynamic)
            {
                lock (_jobsLock)
                {
                    _jobsToRemove.Add(job);
                }

                // Each finished job restarts the 1.5-second timer: jobs finishing at 0 s and 1 s
                // are both removed at 2.5 s.
                _delayedGroupDoneTimer?.Stop();
                _delayedGroupDoneTimer = new DispatcherTimer();
                _delayedGroupDoneTimer.Interval = TimeSpan.FromSeconds(1.5);
                _delayedGroupDoneTimer.Tick += DelayedGroupDoneTimerTimeout;
                _delayedGroupDoneTimer.Start();
            }
            else // Accumulate
            {
                // The finished job stays in Jobs, but the group stops listening so a later JobDone
                // from it is not counted again.
                job.JobDone -= JobDoneHandler;
                job.PropertyChanged -= Job_PropertyChanged;
                if (Jobs.Count == 0)
                {
                    OnJobGroupDone(new JobProgressGroupEventArgs(false));
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher the timer was created on; the removal is queued with BeginInvoke,
        /// and the lock keeps JobDoneHandler from adding to the list while it is drained.
        /// </summary>
        private void DelayedGroupDoneTimerTimeout(object sender, EventArgs e)
        {
            _delayedGroupDoneTimer?.Stop();
            _delayedGroupDoneTimer = null;

            OnUIThreadBegin(delegate ()
            {

                lock (_jobsLock)
                {
                    foreach (JobProgress job in _jobsToRemove)
                    {
                        job.JobDone -= JobDoneHandler;
                        job.PropertyChanged -= Job_PropertyChanged;
                        Jobs.Remove(job);
                    }
                    _jobsToRemove.Clear();
                }

                // Recomputes HasJobs from the shortened list before deciding whether the group is
                // done.
                UpdateProgressStatus();

                if (Jobs.Count == 0)
                {
                    OnJobGroupDone(new JobProgressGroupEventArgs(false));
                }
            });
        }
        /// <summary>
        /// Mirrors the step text of whichever job changed it last; other property changes, such as
        /// Progress, are ignored.
        /// </summary>
        private void Job_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var job = sender as JobProgress;
            if (e.PropertyName == "StepProgressText")
            {
                LatestJobProgressText = job.StepProgressText;
            }
        }

        private int _jobsAddedCount = 0;
        private int _jobsCompletedCount = 0;
        private int _jobsCancelledCount = 0;
        private DoneJobsRemovalMode _jobsRemovalMode;

        private DispatcherTimer _delayedGroupDoneTimer; // Used in Dynamic mode to delay bar removal after done

        private List<JobProgress> _jobsToRemove = new List<JobProgress>(); // For Dynamic removeal mode

        /// <summary>
        /// With 3 jobs added, 1 completed and 1 cancelled, 3 - 1 - 1 = 1 &gt; 0, so jobs are still
        /// in progress and the text is ", 1 cancelled". A cancelled group forces HasJobsInProgress
        /// to false whatever the counters say.
        /// </summary>
        private void UpdateProgressStatus(bool groupCancelled=false)
        {
            HasJobs=Jobs.Any();

            if (groupCancelled)
            {
                HasJobsInProgress=false;
            }
            else
            {
                HasJobsInProgress = _jobsAddedCount - _jobsCompletedCount - _jobsCancelledCount  > 0;
            }

            if (groupCancelled)
            {
                JobProgressStatusText = "Job Group cancelled";
            }
            else
            {
                JobProgressStatusText = "";
                if (_jobsCancelledCount > 0)
                {
                    JobProgressStatusText += ", " + _jobsCancelledCount + " cancelled";
                }
            }
        }

        /// <summary>
        /// Event args for IProgressBarJobGroup.Done
        /// </summary>
        public class JobProgressGroupEventArgs : EventArgs
        {
            public JobProgressGroupEventArgs(bool removeUnconditionally)
            {
                RemoveUnconditionally = removeUnconditionally;
            }
            /// <summary>
            /// False when the group finished through the job handlers; otherwise it carries the
            /// value passed to Done.
            /// </summary>
            public bool RemoveUnconditionally { get; private set; }
        }
    }


}
