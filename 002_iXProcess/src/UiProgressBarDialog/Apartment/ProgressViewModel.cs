/*
 * Hosts one shared progress window on its own STA dispatcher thread and tracks job groups,
 * confirmation questions and close or cancel state for it. Create builds the single instance on
 * that thread. AddJobGroup opens the window and subscribes to each group's events. Those events
 * recompute HasAnyGroupJobsInProgress, UserCanClose and JobGroupsExist, and they call
 * RemoveJobGroup and Close. The DoneJobsRemovalMode decides whether the window closes by itself or
 * waits for the user. Key presses arrive either on the window or through the IKeyboardHandler
 * overloads, and any the window doesn't use are passed on to the application thread's handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;

namespace iXProcess.UiProgressBarDialog.Apartment
{
    /// <summary>
    /// viewModel supporting multiple job groups each with multiple jobs
    /// </summary>
    internal class ProgressViewModel : PropertyChangedBase, IKeyboardHandler
    {
         /// <summary>
         /// Called on the application dispatcher with the current in-progress flag each time
         /// HasAnyGroupJobsInProgress changes.
         /// </summary>
         public Action<Boolean> ShowProgress;

        #region coding support classes
        /// <summary>
        /// A pending yes/no prompt; a null action means that answer only dismisses the prompt.
        /// </summary>
        internal class Question
        {
                public readonly string Message;
                public Action YesAction;
                public Action NoAction;

                public Question(string message, Action yesAction, Action noAction)
                {
                    Message = message;
                    YesAction = yesAction;
                    NoAction = noAction;
                }
        }
        #endregion

        #region Fields

        private readonly ProgressView _view;
        /// <summary>
        /// Static, so every caller of Create shares the one view model and the one dispatcher
        /// thread.
        /// </summary>
        private static ProgressViewModel _instance;
        private static ProgressThread _thread;

        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private bool _isActive;

        bool _hasAnyGroupJobsInProgress;
        bool _userCloseRequired;
        bool _userCanClose;
        bool _userCanCancel;
        bool _jobGroupsExist;
        /// <summary>
        /// Chosen by the latest RequireUserToClose call and applied to groups created after it;
        /// Dynamic removes finished groups and closes the window by itself, Accumulate keeps them
        /// listed.
        /// </summary>
        JobProgressGroup.DoneJobsRemovalMode _doneJobsRemovalMode;

        /// <summary>
        /// question
        /// </summary>
        private string _question = "Cancel job?";
        /// <summary>
        /// Only one question is shown at a time; later ones wait in _questionQueue in FIFO order.
        /// </summary>
        bool _isQuestionInProgress;
        Question _currentQuestion;

        readonly object _lockObject = new object();
        Queue<Question> _questionQueue = new Queue<Question>();

        /// <summary>
        /// Set only by Exit, so OnViewClosing lets the window really close instead of hiding it.
        /// </summary>
        bool _isTerminating;
        /// <summary>
        /// Set while CleanUpCachedStates forces the flags, so the HasAnyGroupJobsInProgress setter
        /// doesn't recompute UserCanClose from the forced value.
        /// </summary>
        bool _doNotUpdateUserCanClose;
        #endregion

        #region Constructor

        /// <summary>
        /// The first call starts the progress thread and builds the instance synchronously on it,
        /// so the ProgressView is created by and belongs to that dispatcher; later calls return the
        /// same instance and ignore their keyboardHandler argument.
        /// </summary>
        public static ProgressViewModel Create(IPreviewKeyboardHandler keyboardHandler)
        {
            if (_instance == null)
            {
                _thread = new ProgressThread();

                _thread.Dispatcher.Invoke(() =>
                {
                    _instance = new ProgressViewModel(keyboardHandler);
                });
            }

            return _instance;
        }
        
        /// <summary>
        /// create the view model
        /// </summary>
        private ProgressViewModel(IPreviewKeyboardHandler keyboardHandler)
        {
            _keyboardHandler = keyboardHandler;
            // The view binds to this instance, and the constructor runs on the progress thread, so
            // the window is owned by that thread.
            _view = new ProgressView {DataContext = this};
            _view.WindowsTitle.Text ="iX Process Progress";

            _view.SizeToContent = SizeToContent.WidthAndHeight;

            _view.PreviewKeyDown += OnPreviewKeyDown;
            _view.PreviewKeyUp += OnPreviewKeyUp;
            _view.KeyDown += OnKeyDown;
            _view.KeyUp += OnKeyUp;

            _view.Closing += OnViewClosing;
        }

        /// <summary>
        /// A user close (title bar, Alt+F4) is cancelled and turned into Close(), which hides the
        /// window and clears its state so the same window can be shown again.
        /// </summary>
        private void OnViewClosing(object sender, CancelEventArgs e)
        {
            if (!_isTerminating)
            {
                e.Cancel = true;
                Close();
            }
        }
        #endregion

        #region ViewModel Open Close. Should be called from the application (main) thread.
        /// <summary>
        /// _isActive is set at once although Show runs later on the progress thread, so a second
        /// Open issued before then doesn't queue a second Show.
        /// </summary>
        public void Open()
        {
            if (_isActive)
                return;
           
            _thread.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    _view.Show();
                    _view.Activate();
               }
                catch (Exception e)
                {
                    Logger.LogDebug("ProgressViewModel: " + e.Message);
                }
            });
           
            _isActive = true;
        }

        public void Close()
        {
            _thread.Dispatcher.BeginInvoke(() =>
            {
                _view.Hide();
                CleanUpOnClose();

                // Keyboard.FocusedElement is read on the progress thread; if nothing there holds
                // focus after the hide, FallbackFocusedWindow is activated on the application
                // dispatcher so focus returns to the main UI.
                if (Keyboard.FocusedElement == null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                    {

                        FallbackFocusedWindow?.Activate();
                    }));
                }

            });

            _isActive = false;
        }

        /// <summary>
        /// Caliburn's PropertyChangedBase uses this hook to raise change notifications; sending
        /// them synchronously to the progress thread keeps the bindings on the thread that owns the
        /// view.
        /// </summary>
        protected override void OnUIThread(Action action)
        {
            _thread.Dispatcher.Invoke(action);
        }


        /// <summary>
        /// The order matters: _isTerminating must be set before _view.Close so OnViewClosing
        /// doesn't cancel it, and the window is closed synchronously before the dispatcher loop is
        /// shut down.
        /// </summary>
        public void Exit()
        {
            _isTerminating = true;

            _thread.Dispatcher.Invoke((() =>
            {
                _view.Close();
            }));

            _thread.Exit();
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Escape answers No to an open question, otherwise asks to cancel all groups if any can be
        /// cancelled; Enter answers Yes or closes the window when the user may close; Y and N only
        /// act during a question. Handled keys return early, and every other key, including Enter
        /// that answered a question, goes on to the application's keyboard handler.
        /// </summary>
        public virtual void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Escape:
                {
                    if (IsQuestionInProgress)
                    {
                        OnNo();
                        args.Handled = true;
                        return;
                    }

                    if (_userCanCancel)
                    {
                        CancelAllJobGroups(true);
                        args.Handled = true;
                        return;
                    }

                    break;
                }

                case Key.Enter:
                {
                    if (IsQuestionInProgress)
                    {
                        OnYes();
                    }
                    else if (UserCanClose)
                    {
                        Close();
                        args.Handled = true;
                        return;
                    }

                    break;
                }

                case Key.Y:
                {
                    if (IsQuestionInProgress)
                    {
                        OnYes();
                        args.Handled = true;
                        return;
                    }

                    break;
                }

                case Key.N:
                {
                    if (IsQuestionInProgress)
                    {
                        OnNo();
                        args.Handled = true;
                        return;
                    }

                    break;
                }
            }

            // Posted with BeginInvoke so the progress thread doesn't wait on the application
            // thread.
            Application.Current.Dispatcher.BeginInvoke(() => _keyboardHandler?.OnPreviewKeyDown(args));
        }
   
        public virtual void OnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() => _keyboardHandler?.OnPreviewKeyUp(args));
        }

        public virtual void OnKeyDown(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() => _keyboardHandler?.OnKeyDown(args));
        }

        public virtual void OnKeyUp(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() => _keyboardHandler?.OnKeyUp(args));
        }

        /// <summary>
        /// These overloads are called from outside; while the window is active they run the
        /// matching window handler synchronously on the progress thread with a null sender, which
        /// then posts the key on to _keyboardHandler.
        /// </summary>
        public virtual void OnPreviewKeyUp(KeyEventArgs args)
        {
            if (_isActive)
                _thread.Dispatcher.Invoke(() => OnPreviewKeyUp(null, args));
        }

        public virtual void OnPreviewKeyDown(KeyEventArgs args)
        {
            if (_isActive)
                _thread.Dispatcher.Invoke(() => OnPreviewKeyDown(null, args));
        }

        public virtual void OnKeyDown(KeyEventArgs args)
        {
            if (_isActive)
                _thread.Dispatcher.Invoke(() => OnKeyDown(null, args));
        }

        public virtual void OnKeyUp(KeyEventArgs args)
        {
            if (_isActive)
                _thread.Dispatcher.Invoke(() => OnKeyUp(null, args));
        }
        #endregion

        #region Add/Remove JobGroups
        /// <summary>
        /// A group name that already exists returns that group unchanged, and this call's
        /// cancelDelegate and requireUserToClose are then ignored. If the lookup throws, a warning
        /// is logged and a new group is created.
        /// </summary>
        public IProgressBarJobGroup AddJobGroup(string jobGroupName, Action cancelDelegate, bool requireUserToClose)
        {
            JobProgressGroup jobGroup;
            Open();

            try
            {
                jobGroup = JobGroups.FirstOrDefault(x => x.Name == jobGroupName);

                if (jobGroup != null)
                    return jobGroup;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Unable to add find jobgroup. Exception: " + ex.Message);
            }


            // The group gets the removal mode set by earlier calls; RequireUserToClose inside the
            // Invoke below updates it only after the group exists.
            jobGroup = new JobProgressGroup(jobGroupName, _doneJobsRemovalMode, cancelDelegate)
            {
                Dispatcher = _thread.Dispatcher
            };

            jobGroup.JobGroupDone += OnJobGroupDone;
            jobGroup.Jobs.CollectionChanged += JobGroupJobsCollectionChanged;
            jobGroup.HasJobsInProgressChanged += JobsInProgressHasChanged;

            // JobGroups is bound to the view, so it is changed only on the progress thread, and
            // the call waits until the group is listed and the cached flags are reset.
            _thread.Dispatcher.Invoke(() =>
            {
                JobGroups.Add(jobGroup);
                RequireUserToClose(requireUserToClose);
                CleanUpCachedStates();
            }, System.Windows.Threading.DispatcherPriority.Normal);

            return jobGroup;
        }

        /// <summary>
        /// The mode follows each call, but UserCloseRequired is sticky: for example, calls with
        /// true and then false leave the mode Dynamic while UserCloseRequired stays true until
        /// CleanUpOnClose resets it.
        /// </summary>
        public void RequireUserToClose(bool requireUserToClose)
        {
            _doneJobsRemovalMode = requireUserToClose ? JobProgressGroup.DoneJobsRemovalMode.Accumulate : JobProgressGroup.DoneJobsRemovalMode.Dynamic;

            // once we require the user to close we stay in this mode until close progress view

            UserCloseRequired |= _doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Accumulate;
        }

        /// <summary>
        /// Runs synchronously on the progress thread. groupDone removes the group in any mode.
        /// Otherwise the group is cancelled and is removed only in Dynamic mode, where the window
        /// is also closed once the list is empty. Afterwards the flags are recomputed and the close
        /// rules for the mode are applied.
        /// </summary>
        private void RemoveJobGroup(JobProgressGroup jobGroup, bool groupDone, bool autoClose = false)
        {
            _thread.Dispatcher.Invoke(()=>
            {
                if (jobGroup == null)
                    return;
                // The event handlers are detached before JobGroups changes so removing this
                // group's jobs doesn't send events back into this view model.
                jobGroup.UnsubscribeAndRemoveJobs(groupDone);

                jobGroup.JobGroupDone -= OnJobGroupDone;
                jobGroup.Jobs.CollectionChanged -= JobGroupJobsCollectionChanged;
                jobGroup.HasJobsInProgressChanged -= JobsInProgressHasChanged;


// ReSharper disable RedundantTernaryExpression
                if (groupDone)
                {                                 
                    jobGroup.CleanUp();
                    JobGroups.Remove(jobGroup);
                }
                else  
                {
                    jobGroup.Cancel();

                    if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic)
                    {
                        JobGroups.Remove(jobGroup);

                        if (!JobGroups.Any())
                            Close();
                    }
                }

                JobGroupsExist = JobGroups.Any() ? true : false;
                HasAnyGroupJobsInProgress = JobGroupJobsInProgress();
// ReSharper restore RedundantTernaryExpression

                // automatically close in dynamic mode
                if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic)
                {
                    // In Dynamic mode the window closes once no group has work in progress, even
                    // if finished groups are still listed.
                    if (!HasAnyGroupJobsInProgress)
                    {
                        Close();
                    }
                }
                else
                {
                    // In Accumulate mode the window closes when no group is left, or when
                    // autoClose is set and exactly one group remains; otherwise the user may close
                    // only once nothing is in progress.
                    if (!JobGroupsExist)
                    {
                        Close();
                    }
                    else if (autoClose && JobGroups.Count == 1)
                    {
                        Close();
                    }
                    else
                        UserCanClose = !HasAnyGroupJobsInProgress;
                    
                }
            });
        }
        #endregion

        #region Question

        /// <summary>
        /// If no question is showing, this one is shown at once; otherwise it waits until OnYes or
        /// OnNo finishes the current question.
        /// </summary>
        private void AddQuestion(Question question)
        {
            if (_currentQuestion == null)
            {
                _currentQuestion = question;
                QuestionMessage = question.Message;
                IsQuestionInProgress = true;
            }
            else
                _questionQueue.Enqueue(question);
        }

        /// <summary>
        /// On Yes, the group's own cancel delegate runs and the group is then removed with
        /// groupDone true, so it leaves the list in either removal mode.
        /// </summary>
        void CancelJobGroup(JobProgressGroup jobGroup)
        {
            var question = new Question(
                $"Are you sure you want to cancel the '{jobGroup.Name}' job group?",
                () =>
                {
                    jobGroup.CancelDelegate?.Invoke();

                    RemoveJobGroup(jobGroup, true, false);

                    if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic && !HasAnyGroupJobsInProgress)
                        Close();
                },
                null);

            AddQuestion(question);
        }

        /// <summary>
        /// Escape passes true here, so cancelling everything from the keyboard always asks for
        /// confirmation first.
        /// </summary>
        void CancelAllJobGroups(bool requireConfirmation)
        {
            if (requireConfirmation)
            {
                var question = new Question(
                    "Are you sure you want to cancel all Job Groups ?",
                    CancelAllJobGroupsNow,
                    null);

                AddQuestion(question);
            }
            else
                CancelAllJobGroupsNow();
        }

        /// <summary>
        /// Each group with IsCancelAvailable runs its cancel delegate and is then removed; groups
        /// that can't be cancelled stay listed.
        /// </summary>
        void CancelAllJobGroupsNow()
        {
            lock (_lockObject)
            {
                // Iterates over a copy because RemoveJobGroup removes entries from JobGroups
                // inside the loop.
                foreach (var jobGroup in JobGroups.ToList())
                {
                    if (jobGroup.IsCancelAvailable)
                    {
                        jobGroup.CancelDelegate?.Invoke();
                        RemoveJobGroup(jobGroup, true);
                    }
                }

                // This resets UserCanClose and HasAnyGroupJobsInProgress to false even if groups
                // that can't be cancelled are still running.
                CleanUpCachedStates();

                if (!JobGroupsExist)
                    Close();
            }
        }
        #endregion

        #region JobGroup Events
        /// <summary>
        /// cleanup cached variables. This is not really necessary, but is to prevent 
        /// casual mistakes from causing confusion.
        /// </summary>
        private void CleanUpCachedStates()
        {
            // Forces both flags to false without letting the HasAnyGroupJobsInProgress setter set
            // UserCanClose back to true; the setter still calls ShowProgress(false) if the value
            // changed.
            _doNotUpdateUserCanClose = true;
            HasAnyGroupJobsInProgress = false;
            UserCanClose = false;
            _doNotUpdateUserCanClose = false;

            JobGroupsExist = JobGroups.Any();

            // Escape can cancel all groups only if at least one listed group reports
            // IsCancelAvailable.
            bool shouldBeCancelable = false;

            foreach (var group in JobGroups)
            {
                if (group.IsCancelAvailable)
                    shouldBeCancelable = true;
            }

            _userCanCancel = shouldBeCancelable;
        }

        /// <summary>
        /// Runs on the progress thread after the window is hidden, so the next Open starts with no
        /// groups, no questions and the sticky user-close mode cleared.
        /// </summary>
        private void CleanUpOnClose()
        {
            foreach (var jobGroup in JobGroups)
            {
                jobGroup.JobGroupDone -= OnJobGroupDone;
                jobGroup.Jobs.CollectionChanged -= JobGroupJobsCollectionChanged;
                jobGroup.HasJobsInProgressChanged -= JobsInProgressHasChanged;
            }

            JobGroups.Clear();
            _questionQueue.Clear();
            _currentQuestion = null;

            CleanUpCachedStates();

            UserCloseRequired = false;
        }

        /// <summary>
        /// event handled when a job group is done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnJobGroupDone(object sender, JobProgressGroup.JobProgressGroupEventArgs e)
        {
            // In Dynamic mode a finished group is removed with autoClose. In Accumulate mode it is
            // removed only when the event asks for it; otherwise it stays listed and only the
            // close permission is updated.
            if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic)
            {
                RemoveJobGroup((JobProgressGroup) sender, true, true);
            }
            else  if (e.RemoveUnconditionally)
            {
                RemoveJobGroup((JobProgressGroup)sender, true);
            }
            else
                UserCanClose = !HasAnyGroupJobsInProgress;
        }

        /// <summary>
        /// event handler for observing changes in number of jobs in the job group
        /// either DoneJobsRemovalMode.Dynamic or DoneJobsRemovalMode.Accumulate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void JobGroupJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // In Dynamic mode any job still listed counts as in progress; in Accumulate mode only
            // each group's HasJobsInProgress counts.
            if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic)
                HasAnyGroupJobsInProgress = JobGroupJobsExist();
            else 
                HasAnyGroupJobsInProgress = JobGroupJobsInProgress();
        }

        /// <summary>
        /// event handler for observing changes in final step being complete in a job.
        /// </summary>
        private void JobsInProgressHasChanged()
        {
            // UserCanClose is set here directly because the property setter updates it only when
            // HasAnyGroupJobsInProgress changes value.
            HasAnyGroupJobsInProgress = JobGroupJobsInProgress();
            UserCanClose = !HasAnyGroupJobsInProgress;
        }

        bool JobGroupJobsExist()
        {
            foreach (var jobGroup in JobGroups)
            {
                if (jobGroup.Jobs.Any())
                    return true;
            }

            return false;
        }

        bool JobGroupJobsInProgress()
        {
            foreach (var jobGroup in JobGroups)
            {
                if (jobGroup.HasJobsInProgress)
                    return true;
            }

            return false;
        }
        #endregion

        #region View event handlers
        /// <summary>
        /// Called from the view's per-group cancel button, whose DataContext is the group; any
        /// other context is ignored.
        /// </summary>
        public void OnCancelJobGroup(object context)
        {
            if (context is JobProgressGroup jobGroup)
                CancelJobGroup(jobGroup);
        }

        public void OnCancel()
        {

        }
        public void OnClose()
        {
            Close();
        }
        #endregion

        #region Question Handler

        /// <summary>
        /// called when user answers yes to a question
        /// </summary>
        public void OnYes()
        {
            // The current question is cleared only after its action has run, so a question added
            // by that action is queued and shown next. The next queued question keeps
            // IsQuestionInProgress true and only replaces the message text.
            if (_currentQuestion != null)
            {
                if (_currentQuestion.YesAction != null)
                    _currentQuestion.YesAction.Invoke();

                _currentQuestion = null;
            }

            if (_questionQueue.Count > 0)
            {
                _currentQuestion = _questionQueue.Dequeue();
                QuestionMessage = _currentQuestion.Message;
            }
            else
                IsQuestionInProgress = false;
        }

        /// <summary>
        /// called when user answers no to a question
        /// </summary>
        public void OnNo()
        {
            if (_currentQuestion != null)
            {
                if (_currentQuestion.NoAction != null)
                    _currentQuestion.NoAction.Invoke();
                
                _currentQuestion = null;
            }

            if (_questionQueue.Count > 0)
            {
                _currentQuestion = _questionQueue.Dequeue();
                QuestionMessage = _currentQuestion.Message;
            }
            else
                IsQuestionInProgress = false;
        }


        public Window  FallbackFocusedWindow { get; set; }


        #endregion

        #region Private Properties

        /// <summary>
        /// list of job groups - observable as only
        /// thing bound to in the view
        /// </summary>
        public ObservableCollection<JobProgressGroup> JobGroups { get; private set; } = new ObservableCollection<JobProgressGroup>();
        #endregion

        #region Public Properties

        public bool UserCloseRequired
        {
// ReSharper disable once ConvertToAutoProperty
            get => _userCloseRequired;

            set
            {
                // Set returns true only when the value changed; when the user must close and also
                // may close, the window is brought to the front.
                if (Set(ref _userCloseRequired, value, nameof(UserCloseRequired)))
                {
                    if (_userCloseRequired && _userCanClose)
                    {
                        _view.Activate();
                    }
                }
            }
        }

        public bool UserCanClose
        {
// ReSharper disable once ConvertToAutoProperty
            get => _userCanClose;

            set
            {
                if (Set(ref _userCanClose, value, nameof(UserCanClose)))
                {
                    if (_userCloseRequired && _userCanClose)
                    {
                        _view.Activate();
                    }
                }
            }
        }

        public bool HasAnyGroupJobsInProgress
        {
// ReSharper disable once ConvertToAutoProperty
            get => _hasAnyGroupJobsInProgress;

            private set
            {
                // Only a real change notifies ShowProgress and updates UserCanClose.
                if (Set(ref _hasAnyGroupJobsInProgress, value, nameof(HasAnyGroupJobsInProgress)))
                {
                    // The posted delegate reads the field when it runs, not when it is queued, so
                    // it reports the latest value.
                    Application.Current.Dispatcher.BeginInvoke(()=>ShowProgress?.Invoke(_hasAnyGroupJobsInProgress));

                    if (!_doNotUpdateUserCanClose)
                        UserCanClose = !_hasAnyGroupJobsInProgress;
                }
            }
        }

        public bool JobGroupsExist
        {
// ReSharper disable once ConvertToAutoProperty
            get => _jobGroupsExist;

            private set
            {
                Set(ref _jobGroupsExist, value, nameof(JobGroupsExist));
            }
        }





        /// <summary>
        /// Text of question
        /// </summary>
        public string QuestionMessage
        {
            get => _question;

            set
            {
                Set(ref _question, value, nameof(QuestionMessage));
            }
        }

        /// <summary>
        /// True if a question is being asked
        /// </summary>
        public bool IsQuestionInProgress
        {
            get => _isQuestionInProgress;

            set
            {
                // IsNotQuestion is computed from the same field, so it is notified on every set.
                Set(ref _isQuestionInProgress, value, nameof(IsQuestionInProgress));
                NotifyOfPropertyChange(nameof(IsNotQuestion));
            }
        }

        public bool IsNotQuestion => !_isQuestionInProgress;
        #endregion
    }
}
