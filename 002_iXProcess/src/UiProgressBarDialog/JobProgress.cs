/*
 * Tracks the progress of one job for a bound progress bar: a step count clamped to a maximum, a
 * derived percentage string and the current step text. Progress and text updates are queued on the
 * dispatcher with BeginInvoke, so callers on worker threads return at once and the bound
 * properties change only on the UI thread. Cancel or Close sets a flag and starts a half-second
 * timer whose tick raises JobDone, so the final state stays visible briefly before the owner
 * reacts.
 */
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Threading;

namespace iXProcess.UiProgressBarDialog
{
    public class JobProgress : PropertyChangedBase, IProgressBar
    {
        /// <summary>
        /// Created with the instance, so it ticks on the dispatcher of the thread that runs the
        /// constructor; it delays JobDone by 0.5 seconds after Cancel or Close.
        /// </summary>
        private DispatcherTimer _jobDoneDelayTimer = new DispatcherTimer();
        /// <summary>
        /// When set, all marshalling goes through this dispatcher; when null, the synchronous path
        /// uses the base class and the queued path uses the application's dispatcher.
        /// </summary>
        public Dispatcher Dispatcher;



        public JobProgress(string name)
        {
            Name = name;
            _progress = 0;
            _maxProgress = 100;
            _progressPercentage = "0%";
            _jobDoneDelayTimer.Interval = TimeSpan.FromSeconds(0.5);
            _jobDoneDelayTimer.Tick += OnJobDoneDelayTimeout;
        }

        /// <summary>
        /// Runs the action synchronously on the dispatcher, blocking the caller until it finishes.
        /// </summary>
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
        /// <summary>
        /// Queues the action and returns without waiting; queued updates run in the order they were
        /// posted.
        /// </summary>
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

        private double _maxProgress;
        public double MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                if (Set(ref _maxProgress, value))
                {
                    ProgressPercentage = CalcProgressPercentage();
                }
            }
        }

        private int _progress;
        public int Progress
        {
            get { return _progress; }
            set
            {
                // Only the upper bound is enforced: with a maximum of 100, setting 150 stores 100.
                if (value>_maxProgress)
                {
                    value = (int)_maxProgress;
                }
                // The percentage is recomputed only when the stored value actually changed.
                if (Set(ref _progress, value))
                {
                    ProgressPercentage = CalcProgressPercentage();
                }
            }
        }
        string _progressPercentage;
        public string ProgressPercentage
        {
            get { return _progressPercentage; }
            private set
            {
                Set(ref _progressPercentage, value);
            }
        }
        string _stepProgressText;
        public string StepProgressText
        {
            get { return _stepProgressText; }
            private set
            {
                Set(ref _stepProgressText, value);
            }
        }
        public event EventHandler JobDone;
        protected virtual void OnJobDone(EventArgs e)
        {
            JobDone?.Invoke(this, e);
        }
        public bool WasCancelled { get; private set; }
        public bool WasCompleted { get; private set; }
        /// <summary>
        /// The group checks WasCancelled before WasCompleted, so a job that is both cancelled and
        /// closed counts as cancelled.
        /// </summary>
        public void Cancel()
        {
            WasCancelled = true;
            _jobDoneDelayTimer.Start();
        }
        public void Close()
        {
            WasCompleted = true;
            _jobDoneDelayTimer.Start();
        }

        /// <summary>
        /// Stopping first makes the timer one-shot, so JobDone is raised once per start.
        /// </summary>
        private void OnJobDoneDelayTimeout(object sender, EventArgs e)
        {
            _jobDoneDelayTimer.Stop();
            OnUIThread(delegate ()
            {
                OnJobDone(new EventArgs());
            });
        }
        public void SetTextAndProgress(string stepText, int step)
        {
            OnUIThreadBegin(delegate ()
            {
                StepProgressText = stepText;
                Progress = step;
            });
        }
        /// <summary>
        /// Update the step progress. deltaStep is the amount which the progress will be incremented.
        /// </summary>
        /// <param name="deltaStep"></param>
        public void UpdateProgress(int deltaStep, string stepText=null)
        {
            OnUIThreadBegin(delegate ()
            {
                Progress += deltaStep;
                if (stepText!=null)
                {
                    StepProgressText = stepText;
                }
            });
        }

        public void SetProgress(int step)
        {
            OnUIThreadBegin(delegate ()
            {
                Progress = step;
            });
        }

        public void IncrementProgress()
        {
            OnUIThreadBegin(delegate ()
            {
                Progress++;
            });
        }
        public void SetMax(int max)
        {
            OnUIThreadBegin(delegate ()
            {
                MaxProgress = max;
            });
        }
        /// <summary>
        /// Reads the field directly, so a value queued by SetMax or a progress call may not be
        /// visible yet when this runs on another thread.
        /// </summary>
        public int GetMax()
        {
            return (int)_maxProgress;
        }
        public int GetProgress()
        {
            return _progress;
        }

        private string CalcProgressPercentage()
        {
            // A zero maximum would divide by zero, so it reports "0%".
            if (_maxProgress==0)
            {
                return "0%";
            }
            // Progress 37 of 200 gives 37 / 200.0 * 100 = 18.5, truncated to "18%"; the double
            // maximum keeps the division from being integer division.
            return ((int)Math.Truncate(_progress / _maxProgress * 100)).ToString() + "%";
        }
    }
}
