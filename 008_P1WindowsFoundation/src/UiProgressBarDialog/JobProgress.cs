/*
 * Tracks one job's progress value, maximum, percentage text and step text as change-notifying
 * properties for binding. The update methods queue their changes onto a dispatcher, either the one
 * in the Dispatcher field or the application's, and return already completed tasks. Cancel or
 * Close marks the job and starts a half-second timer whose tick raises JobDone synchronously on
 * that dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using P1WindowsFoundation.UiProgressBar;

namespace P1WindowsFoundation.UiProgressBarDialog
{
	public class JobProgress : PropertyChangedBase, IProgressBar
	{
		/// <summary>
		/// When non-null, queued updates and the JobDone raise go to this dispatcher instead of the
		/// application's; JobProgressGroup assigns its own dispatcher here.
		/// </summary>
		public Dispatcher? Dispatcher = null;

		public event EventHandler? JobDone;

		private int _progress;
		private double _maxProgress;
		private string? _progressPercentage;
		private string? _stepProgressText;

		/// <summary>
		/// DispatcherTimer built with the default constructor, so it ticks on the dispatcher of the
		/// thread that constructed the job.
		/// </summary>
		private DispatcherTimer _jobDoneDelayTimer = new DispatcherTimer();

		public JobProgress(string name)
		{
			Name = name;
			_progress = 0;
			_maxProgress = 100;
			_progressPercentage = "0%";
			_jobDoneDelayTimer.Interval = TimeSpan.FromSeconds(0.5);
			_jobDoneDelayTimer.Tick += OnJobDoneDelayTimeout;
		}

		protected override void OnUIThread(Action action)
		{
			if (Dispatcher != null)
			{
				Dispatcher.Invoke(action);		// Need to synchronize completely otherwise showing no longer can work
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

		public string Name { get; set; }

		public double MaxProgress { get { return _maxProgress; } set { if (Set(ref _maxProgress, value)) { ProgressPercentage = CalcProgressPercentage(); } } }
		/// <summary>
		/// Values above the maximum are clamped, e.g. with max 40 a value of 45 stores 40; there is
		/// no lower bound. The percentage is recalculated only when the stored value actually
		/// changes.
		/// </summary>
		public int Progress { get { return _progress; } set { if (value > _maxProgress) value = (int)_maxProgress; if (Set(ref _progress, value)) { ProgressPercentage = CalcProgressPercentage(); } } }
		public string? ProgressPercentage { get { return _progressPercentage; } private set { Set(ref _progressPercentage, value); } }
		public string? StepProgressText { get { return _stepProgressText; }  private set { Set(ref _stepProgressText, value); } }

		// JobDone event
		protected virtual void OnJobDone(EventArgs e)
		{
			// Make a temporary copy of the event to avoid possibility of
			// a race condition if the last subscriber unsubscribes
			// immediately after the null check and before the event is raised.
			JobDone?.Invoke(this, e);
		}

		public bool WasCancelled { get; private set; }
		public bool WasCompleted { get; private set; }

		public void Cancel()
		{
			WasCancelled = true;
			// JobDone is raised only when the 0.5 s timer ticks, not here.
			_jobDoneDelayTimer.Start();
		}

		public void Close()
		{
			WasCompleted = true;
			_jobDoneDelayTimer.Start();
		}

		private void OnJobDoneDelayTimeout(object? sender, EventArgs e)
		{
			_jobDoneDelayTimer.Stop();
			// Stopping first makes the timer fire just once per Cancel or Close.
			OnUIThread(() => OnJobDone(new EventArgs()));
		}

		// Update with step text and progress
		public Task SetTextAndProgress(string stepText, int step)
		{
			OnUIThreadBegin(() =>
			{
				StepProgressText = stepText;
				Progress = step;
			});
			return Task.CompletedTask;
		}

		// Update step/progress with delta step
		public Task UpdateProgress(int deltaStep, string? stepText = null)
		{
			OnUIThreadBegin(() =>
			{
				// Goes through the Progress setter, so the sum is clamped, e.g. at 39 of 40 a
				// delta of 5 gives 40. Running on the dispatcher serializes these
				// read-modify-write steps.
				Progress += deltaStep;
				if (stepText != null)
					StepProgressText = stepText;
			});
			return Task.CompletedTask;
		}

		public Task SetProgress(int step)
		{
			OnUIThreadBegin(() =>
			{
				Progress = step;
			});
			return Task.CompletedTask;
		}

		public Task IncrementProgress()
		{
			OnUIThreadBegin(() =>
			{
				Progress++;
			});
			return Task.CompletedTask;
		}

		public Task SetMax(int max)
		{
			OnUIThreadBegin(() =>
			{
				MaxProgress = max;
			});
			return Task.CompletedTask;
		}

		public int GetMax()
		{
			// Truncates a fractional maximum. Both getters read fields directly, so updates still
			// queued on the dispatcher aren't reflected yet.
			return (int)_maxProgress;
		}

		public int GetProgress()
		{
			return _progress;
		}

		private string CalcProgressPercentage()
		{
			if (_maxProgress == 0) return "0%";
			// Truncates toward zero, e.g. 13 of 40 gives 32.5, shown as "32%". A zero maximum
			// returns "0%" without dividing.
			return ((int)Math.Truncate(((double)_progress / _maxProgress) * 100)).ToString() + "%";
		}
	}
}
