/*
 * Groups several JobProgress items that are shown together, counts added, completed and cancelled
 * jobs, and derives HasJobs, HasJobsInProgress and a status text from those counts. AddJob creates
 * each job synchronously on the group's dispatcher and subscribes to its JobDone and
 * PropertyChanged events, and a job's step text is mirrored into LatestJobProgressText. In
 * Accumulate mode finished jobs only lose their subscriptions and stay listed, and Done raises
 * JobGroupDone. In Dynamic mode finished jobs are queued and removed 1.5 s after the last
 * completion, and JobGroupDone follows once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;

namespace P1WindowsFoundation.UiProgressBarDialog
{
	public class JobProgressGroup : PropertyChangedBase, IProgressBarJobGroup
	{
		public enum DoneJobsRemovalMode
		{
			Accumulate,
			Dynamic
		};

		/// <summary>
		/// RemoveUnconditionally carries Done's argument; the timer and job-done paths always pass
		/// false.
		/// </summary>
		public class JobProgressGroupEventArgs : EventArgs
		{
			public JobProgressGroupEventArgs(bool removeUnconditionally)
			{
				RemoveUnconditionally = removeUnconditionally;
			}

			public bool RemoveUnconditionally { get; private set; }
		};

		public Dispatcher? Dispatcher = null;

		public event EventHandler<JobProgressGroupEventArgs>? JobGroupDone;

		private DoneJobsRemovalMode _jobsRemovalMode;
		private DispatcherTimer? _delayedGroupDoneTimer = null;
		private bool _hasJobs = false;
		private bool _hasJobsInProgress = false;
		private string? _latestJobProgressText = null;
		private string? _jobProgressStatusText = null;
		private int _jobsAddedCount = 0;
		private int _jobsCompletedCount = 0;
		private int _jobsCancelledCount = 0;
		/// <summary>
		/// Finished jobs awaiting delayed removal in Dynamic mode; guarded by _jobsLock.
		/// </summary>
		private List<JobProgress> _jobsToRemove = [];

		/// <summary>
		/// Static, so one lock is shared by every group instance.
		/// </summary>
		private static object _jobsLock = new();

		public JobProgressGroup(string groupName, DoneJobsRemovalMode mode, Action? cancelDelegate)
		{
			Name = groupName;
			Jobs = [];
			_jobsRemovalMode = mode;
			_hasJobs = false;
			_hasJobsInProgress = false;
			CancelDelegate = cancelDelegate;
		}

		protected override void OnUIThread(Action action)
		{
			if (Dispatcher != null)
			{
				Dispatcher.Invoke(action);    // Need to synchronize completely otherwise showing no longer can work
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

		private static int _globalId = 0;
		/// <summary>
		/// Each instance takes the current static counter value and then increments it, e.g. the
		/// first group gets 0 and the second gets 1.
		/// </summary>
		private int _id = _globalId++;
		public string Name { get; set; }

		public string? LatestJobProgressText {get { return _latestJobProgressText; } set { Set(ref _latestJobProgressText, value); } }

		// ProgressJobs list
		public ObservableCollection<JobProgress> Jobs { get; }

		public bool HasJobs { get { return _hasJobs; } private set { Set(ref _hasJobs, value); } }
		/// <summary>
		/// Raises HasJobsInProgressChanged on every assignment, even when the value is unchanged.
		/// </summary>
		public bool HasJobsInProgress { get { return _hasJobsInProgress; } private set { Set(ref _hasJobsInProgress, value); HasJobsInProgressChanged?.Invoke(); } }

		public event Action? HasJobsInProgressChanged;

		public string? JobProgressStatusText { get { return _jobProgressStatusText; } private set { Set(ref _jobProgressStatusText, value); } }

		public bool IsCancelAvailable { get { return CancelDelegate != null; } }

		// Add new overlapping job
		public IProgressBar AddJob(string jobName)
		{
			JobProgress? job = null;
			// Invoke runs synchronously, so job is assigned before it is returned. The job
			// inherits the group's Dispatcher.
			OnUIThread(() =>
			{
				job = DoAddJob(jobName);
			});
			return job!;
		}

		private JobProgress DoAddJob(string jobName)
		{
			JobProgress job = new(jobName)
			{
				Dispatcher = this.Dispatcher
			};
			job.JobDone += JobDoneHandler;
			job.PropertyChanged += Job_PropertyChanged;
			Jobs.Add(job);
			HasJobs = true;
			// Counted before UpdateProgressStatus, so the new job immediately makes
			// HasJobsInProgress true.
			++_jobsAddedCount;
			UpdateProgressStatus();
			return job;
		}

		public void UnsubscribeAndRemoveJobs(bool groupDone)
		{
			// In Dynamic mode this cancels any pending removal timer and removes queued finished
			// jobs at once. In Accumulate mode it only detaches handlers and keeps every job
			// listed.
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

		public void Cancel()
		{
			CleanUp(true);
		}

		// Calling Done() will cause the Done event being raised if # jobs in progress = 0,
		//  which may immediately cause the UI progress component to hide (and
		//  potentially get disposed).  In certain cases there may still be foreground code
		//  post group Done() invocation, that will error if it tries to access that disposed object.
		// Be sure to have the progress bar as last call in the background job.
		public void Done(bool removeUnconditionally)
		{
			if (HasJobsInProgress && !removeUnconditionally)
			{
				Logger.LogWarning($"Calling Done on progress group \"{Name}\" with unfinished progress jobs");
			}

			// In Dynamic mode without removeUnconditionally nothing is raised here; the group
			// finishes through the delayed timer once all of its jobs are removed.
			if (_jobsRemovalMode == DoneJobsRemovalMode.Accumulate | removeUnconditionally)
			{
				OnUIThread(() =>
				{
					OnJobGroupDone(new JobProgressGroupEventArgs(removeUnconditionally));
				});
			}
		}

		public void CleanUp(bool groupWasCancelled = false)
		{
			// Detaches every job's handlers. The final state of each job is counted only when the
			// group was cancelled.
			foreach (JobProgress job in Jobs)
			{
				job.JobDone -= JobDoneHandler;
				job.PropertyChanged -= Job_PropertyChanged;

				if (groupWasCancelled)  // No need to check or count otherwise
				{
					if (job.WasCancelled) ++_jobsCancelledCount;
					else if (job.WasCompleted) ++_jobsCompletedCount;
				}
			}

			if (_jobsRemovalMode == DoneJobsRemovalMode.Dynamic && Jobs.Count > 0)
			{
				// Cleared synchronously on the dispatcher, because the collection is bound to the
				// view.
				OnUIThread(() => {
					Jobs.Clear();
				});
			}

			// With groupWasCancelled, HasJobsInProgress becomes false and the status text reports
			// the cancellation.
			UpdateProgressStatus(groupWasCancelled);
		}

		public Action? CancelDelegate { get; private set; }

		protected virtual void OnJobGroupDone(JobProgressGroupEventArgs e)
		{
			// Clears the mirrored step text before listeners react.
			LatestJobProgressText = "";
			JobGroupDone?.Invoke(this, e);
		}

		private void JobDoneHandler(object? sender, EventArgs e)
		{
			JobProgress? job = sender as JobProgress;
			if (job == null) return;     // Impossible to occur

			if (job.WasCancelled) ++_jobsCancelledCount;    // Never gets to progress bar close animation
			else if (job.WasCompleted) ++_jobsCompletedCount; // Need to animate to the end, which happens slightly later.

			UpdateProgressStatus();

			// Each completion stops the previous timer and starts a fresh 1.5 s one, so a burst of
			// finishing jobs is removed together, 1.5 s after the last of them.
			if (_jobsRemovalMode == DoneJobsRemovalMode.Dynamic)
			{
				lock (_jobsLock)
				{
					_jobsToRemove.Add(job);
				}
				_delayedGroupDoneTimer?.Stop();
				_delayedGroupDoneTimer = new DispatcherTimer();
				_delayedGroupDoneTimer.Interval = TimeSpan.FromSeconds(1.5);
				_delayedGroupDoneTimer.Tick += DelayedGroupDoneTimerTimeout;
				_delayedGroupDoneTimer.Start();
			}
			else
			{
				job.JobDone -= JobDoneHandler;
				job.PropertyChanged -= Job_PropertyChanged;
				// This branch removes nothing, so the group-done event here requires Jobs to have
				// been emptied already.
				if (Jobs.Count == 0)
				{
					OnJobGroupDone(new JobProgressGroupEventArgs(false));
				}
			}
		}

		private void DelayedGroupDoneTimerTimeout(object? sender, EventArgs e)
		{
			_delayedGroupDoneTimer?.Stop();
			_delayedGroupDoneTimer = null;
			// Removal and the group-done check are queued onto the dispatcher instead of running
			// inside the tick.
			OnUIThreadBegin(() =>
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

				UpdateProgressStatus();
				// Raises JobGroupDone with RemoveUnconditionally false once the last queued job is
				// gone.
				if (Jobs.Count == 0)
				{
					OnJobGroupDone(new JobProgressGroupEventArgs(false));
				}
			});
		}

		private void Job_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			JobProgress? job = sender as JobProgress;
			// Mirrors whichever job changed its step text most recently; other property changes
			// are ignored.
			if (e.PropertyName == "StepProgressText")
			{
				LatestJobProgressText = job!.StepProgressText;
			}
		}

		private void UpdateProgressStatus(bool groupCancelled = false)
		{
			HasJobs = Jobs.Any();
			if (groupCancelled)
			{
				HasJobsInProgress = false;
			}
			else
			{
				// Added minus completed minus cancelled, e.g. 3 added, 1 completed and 1 cancelled
				// leaves 1, so the value is true.
				HasJobsInProgress = (_jobsAddedCount - _jobsCompletedCount - _jobsCancelledCount) > 0;
			}

			if (groupCancelled)
			{
				JobProgressStatusText = "Job Group cancelled";
			}
			else
			{
				// Starts empty and can only get a cancelled suffix, e.g. 2 cancelled jobs give ",
				// 2 cancelled" with its leading comma.
				JobProgressStatusText = "";
				if (_jobsCancelledCount > 0)
				{
					JobProgressStatusText += ", " + _jobsCancelledCount.ToString() + " cancelled";
				}
			}
		}
	}
}
