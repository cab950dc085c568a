/*
 * Runs a single progress window on its own dispatcher thread and exposes it through a singleton
 * view model that Create builds. Create must run before anything else. Callers add named job
 * groups, which opens the window. Events from those groups then update cached flags (jobs in
 * progress, user can close, user can cancel). Those flags, together with the removal mode chosen
 * by RequireUserToClose, decide whether the window hides itself or waits for the user. Cancelling
 * goes through a queue of yes/no questions that keys or commands answer one at a time. Keys the
 * window does not consume are forwarded to the application's keyboard handler on the main
 * dispatcher, and Exit tears down the window and its thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiProgressBar;
using System.Linq;

namespace P1WindowsFoundation.UiProgressBarDialog.Apartment
{
    using Window = System.Windows.Window;
    /// <summary>
    /// The application pushes key events in through IKeyboardHandler. The KeyEventArgs-only
    /// overloads marshal those events onto the progress thread.
    /// </summary>
    public class ProgressViewModel : PropertyChangedBase, IKeyboardHandler
    {
        /// <summary>
        /// Invoked on the application dispatcher with the new value each time
        /// HasAnyGroupJobsInProgress actually changes.
        /// </summary>
        public Action<bool>  ShowProgress;
        private readonly ProgressView _view;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        /// <summary>
        /// The instance and the thread are both static and set once in Create. Every member that
        /// marshals work uses _thread, so calling anything before Create fails on a null thread.
        /// </summary>
        private static ProgressViewModel _instance;
        private static ProgressThread    _thread;
        /// <summary>
        /// Open sets this flag and Close clears it on the calling thread, before their queued show
        /// or hide has run. It gates Open, Activate and the forwarded key overloads.
        /// </summary>
        private bool _isActive;
        private bool _hasAnyGroupJobsInProgress;
        private bool _userCloseRequired;
        private bool _userCanClose;
        private bool _userCanCancel;
        private bool _jobGroupsExist;
        /// <summary>
        /// Handed to each new group at creation and read by the removal and event handlers. Only
        /// RequireUserToClose changes it.
        /// </summary>
        private JobProgressGroup.DoneJobsRemovalMode _doneJobsRemovalMode; 
        private bool _isQuestionInProgress;
        private Question _currentQuestion;
        /// <summary>
        /// Set only by Exit, so that OnViewClosing lets the window really close instead of turning
        /// the close into a hide.
        /// </summary>
        private bool _isTerminating;
        /// <summary>
        /// Lets CleanUpCachedStates reset HasAnyGroupJobsInProgress without its setter deriving
        /// UserCanClose from the new value.
        /// </summary>
        private bool _doNotUpdateUserCanClose;

        /// <summary>
        /// Builds the instance on the first call only. The view model and its window are
        /// constructed inside the progress thread's dispatcher, so the window belongs to that
        /// thread. Later calls return the same instance and ignore keyboardHandler.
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

        public ObservableCollection<JobProgressGroup>   JobGroups { get; private set; } = new ObservableCollection<JobProgressGroup>();
        /// <summary>
        /// Text of the current confirmation question, exposed through QuestionMessage. AddQuestion,
        /// OnYes and OnNo replace it.
        /// </summary>
        private string           _question = "Cancel job?";
        private readonly object _lockObject= new object();
        /// <summary>
        /// Questions waiting behind _currentQuestion. They are shown in arrival order as each one
        /// is answered.
        /// </summary>
        private readonly Queue<Question> _questionQueue = new Queue<Question>();

        /// <summary>
        /// Runs on the progress thread from Create. It wires the window's key events and intercepts
        /// Closing so that a user close becomes a hide.
        /// </summary>
        private ProgressViewModel(IPreviewKeyboardHandler keyboardHandler)
        {
            _keyboardHandler = keyboardHandler;
            _view            = new ProgressView();
            _view.DataContext = this;
            _view.WindowsTitle.Text = "iX Process Progress";
            _view.SizeToContent= SizeToContent.WidthAndHeight;

            _view.PreviewKeyDown += OnPreviewKeyDown;
            _view.PreviewKeyUp   += OnPreviewKeyUp;

            _view.KeyDown        += OnKeyDown;
            _view.KeyUp          += OnKeyUp;
            _view.Closing        += OnViewClosing;

        }

        /// <summary>
        /// Does nothing while the window is closed. Otherwise it queues the activation without
        /// waiting, and any exception is only logged.
        /// </summary>
        public void Activate()
        {
            if (_isActive == false)
            {
                return;
            }

            _thread.Dispatcher.BeginInvoke(() =>
                                           {
                                               try
                                               {
                                                   _view.Activate();
                                               }
                                               catch(Exception e)
                                               {
                                                   Logger.LogDebug($"ProgressViewModel: {e.Message}");
                                               }
                                           });
        }

        /// <summary>
        /// Outside of Exit, a close is cancelled and replaced by Close. That hides the window and
        /// drops all groups, so the same window can be shown again.
        /// </summary>
        private void OnViewClosing(object sender, CancelEventArgs e)
        {
            if (_isTerminating == false)
            {
                e.Cancel = true;
                Close();
            }
        }

        /// <summary>
        /// The flag is set right away, not after the queued show. A second Open arriving before the
        /// show has run therefore returns early instead of queuing another one.
        /// </summary>
        public void Open()
        {
            if (_isActive == true)
            {
                return;
            }

            _thread.Dispatcher.BeginInvoke(() =>
                                           {
                                               try
                                               {
                                                   _view.Show();
                                                   _view.Activate();
                                               }
                                               catch(Exception e)
                                               {
                                                   Logger.LogDebug($"ProgressViewModel: {e.Message}");
                                               }
                                           });

            _isActive = true;
        }

        /// <summary>
        /// On the progress thread this hides the window, unsubscribes and drops all groups and
        /// questions, and resets the flags. If no element has keyboard focus afterwards,
        /// FallbackFocusedWindow is activated on the application dispatcher. _isActive is cleared
        /// at once, before the queued work runs.
        /// </summary>
        public void Close()
        {
            _thread.Dispatcher.BeginInvoke(() =>
                                           {
                                               _view.Hide();
                                               CleanUpOnClose();
                                               if (Keyboard.FocusedElement == null)
                                               {
                                                   Application.Current.Dispatcher.BeginInvoke(() =>
                                                                                              {
                                                                                                  FallbackFocusedWindow?.Activate();
                                                                                              });
                                               }
                                           });
            _isActive = false;
        }

        /// <summary>
        /// Caliburn's PropertyChangedBase raises change notifications through OnUIThread.
        /// Overriding it sends them synchronously to the progress thread, which owns the bound
        /// window.
        /// </summary>
        protected override void OnUIThread(System.Action action)
        {
            _thread.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// _isTerminating must be set before the window closes so that OnViewClosing lets the close
        /// through. The close runs synchronously on the window's thread, and only then is the
        /// thread itself shut down.
        /// </summary>
        public void Exit()
        {
            _isTerminating = true;

            _thread.Dispatcher.Invoke(() =>
                                      {
                                          _view.Close();
                                      });

            _thread.Exit();
        }

        /// <summary>
        /// While a question is shown, Enter and N answer No, and D and Escape answer Yes. Without a
        /// question, Enter queues a cancel-all confirmation when some group can be cancelled, and
        /// Escape hides the window when UserCanClose is true. Handled keys stop here. Every other
        /// key is forwarded, and that includes Escape after it has answered a question, because
        /// that branch does not mark the key handled.
        /// </summary>
        public virtual void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Enter:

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

                case Key.Escape:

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

                case Key.D:

                    if (IsQuestionInProgress)
                    {
                        OnYes();
                        args.Handled = true;
                        return;
                    }
                    break;

                case Key.N:

                    if (IsQuestionInProgress)
                    {
                        OnNo();
                        args.Handled = true;
                        return;
                    }
                    break;
            }

            // The external handler runs on the main application dispatcher, not the progress
            // thread, and the call is queued without waiting.
            Application.Current.Dispatcher.BeginInvoke(() =>
                                                       {
                                                           _keyboardHandler?.OnPreviewKeyDown(args);
                                                       });
        }

        public virtual void OnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
                                                       {
                                                           _keyboardHandler?.OnPreviewKeyUp(args);
                                                       });
        }

        public virtual void OnKeyDown(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
                                                       {
                                                           _keyboardHandler?.OnKeyDown(args);
                                                       });
        }

        public virtual void OnKeyUp(object sender, KeyEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
                                                       {
                                                           _keyboardHandler?.OnKeyUp(args);
                                                       });
        }

        /// <summary>
        /// The application calls these four overloads to push its own key events into this window,
        /// and they are ignored while the window is closed. Each one runs the sender-based handler
        /// synchronously on the progress thread. A key not consumed there is then queued back to
        /// _keyboardHandler.
        /// </summary>
        public virtual void OnPreviewKeyUp(KeyEventArgs args)
        {
            if (_isActive)
            {
                _thread.Dispatcher.Invoke(() =>
                                          {
                                              OnPreviewKeyUp(null, args);
                                          });
            }
        }

        public virtual void OnPreviewKeyDown(KeyEventArgs args)
        {
            if (_isActive)
            {
                _thread.Dispatcher.Invoke(() =>
                                          {
                                              OnPreviewKeyDown(null, args);
                                          });
            }
        }

        public virtual void OnKeyDown(KeyEventArgs args)
        {
            if (_isActive)
            {
                _thread.Dispatcher.Invoke(() =>
                                          {
                                              OnKeyDown(null, args);
                                          });
            }
        }

        public virtual void OnKeyUp(KeyEventArgs args)
        {
            if (_isActive)
            {
                _thread.Dispatcher.Invoke(() =>
                                          {
                                              OnKeyUp(null, args);
                                          });
            }
        }

        /// <summary>
        /// Opens the window first. If a group with the same name exists, that group is returned and
        /// cancelDelegate and requireUserToClose are ignored. Otherwise a new group is bound to the
        /// progress dispatcher and subscribed to, then added on that thread before
        /// requireUserToClose is applied and the flags are recomputed. The new group therefore gets
        /// the removal mode that was in effect before this call's requireUserToClose.
        /// </summary>
        public IProgressBarJobGroup AddJobGroup(string jobGroupName, Action cancelDelegate, bool requireUserToClose)
        {
            Open();
            try
            {
                // The lookup runs on the caller's thread. Any exception from it is logged, and the
                // method goes on to create a new group.
                var jobGroup = JobGroups.FirstOrDefault(x => x.Name==jobGroupName);
                if (jobGroup != null)
                {
                    return jobGroup;
                }
            }
            catch(Exception e)
            {
                Logger.LogWarning("Unable to add find jobgroup. Exception: "+e.Message);
            }

            var group = new JobProgressGroup(jobGroupName, _doneJobsRemovalMode, cancelDelegate) {Dispatcher = _thread.Dispatcher};
            group.JobGroupDone += OnJobGroupDone;
            group.Jobs.CollectionChanged += JobGroupJobsCollectionChanged;
            group.HasJobsInProgressChanged += JobsInProgressHasChanged;

            _thread.Dispatcher.Invoke(() =>
                                      {
                                          JobGroups.Add(group);
                                          RequireUserToClose(requireUserToClose);
                                          CleanUpCachedStates();
                                      }, System.Windows.Threading.DispatcherPriority.Normal);

            return group;
        }

        /// <summary>
        /// Passing true selects Accumulate and false selects Dynamic. CleanUpOnClose is the only
        /// place that clears UserCloseRequired again.
        /// </summary>
        public void RequireUserToClose(bool requireUserToClose)
        {
            _doneJobsRemovalMode = requireUserToClose
                                       ? JobProgressGroup.DoneJobsRemovalMode.Accumulate
                                       : JobProgressGroup.DoneJobsRemovalMode.Dynamic;
            
            // If user is required to close the progress view once, then if method is called again
            // with = false then the _userCloseRequired will remain true for the entire session.
            // However as soon as _doneJobsRemovalMode is changed above to JobProgressGroup.DoneJobsRemovalMode.Dynamic
            // the progress view will then auto close as normal. This is extremely unlikely to happen anyway.
            UserCloseRequired |= _doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Accumulate;
        }

        /// <summary>
        /// Runs synchronously on the progress thread and detaches the group's handlers. A done
        /// group is cleaned up and removed. Any other group is cancelled, and it is removed only in
        /// Dynamic mode. In Dynamic mode the window then closes once nothing is in progress. In
        /// Accumulate mode it closes when no groups remain or when autoClose is set and one group
        /// is left; otherwise closing is allowed only when nothing runs. Example: in Accumulate
        /// mode with groups A and B, removing A as done leaves B, so UserCanClose becomes true only
        /// if B has nothing in progress.
        /// </summary>
        private void RemoveJobGroup(JobProgressGroup jobGroup, bool groupDone, bool autoClose=false)
        {
            _thread.Dispatcher.Invoke(() =>
                                      {
                                          // A null group is checked inside the dispatcher call and
                                          // makes the call a no-op.
                                          if (jobGroup ==null)
                                          {
                                              return;
                                          }

                                          jobGroup.UnsubscribeAndRemoveJobs(groupDone);
                                          jobGroup.JobGroupDone -= OnJobGroupDone;

                                          jobGroup.Jobs.CollectionChanged -= JobGroupJobsCollectionChanged;
                                          jobGroup.HasJobsInProgressChanged -= JobsInProgressHasChanged;

                                          if (groupDone)
                                          {
                                              jobGroup.CleanUp(false);
                                              JobGroups.Remove(jobGroup);
                                          }
                                          else
                                          {
                                              jobGroup.Cancel();

                                              if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic)
                                              {
                                                  JobGroups.Remove(jobGroup);
                                                  if (JobGroups.Any() == false)
                                                  {
                                                      Close();
                                                  }
                                              }
                                          }

                                          JobGroupsExist = JobGroups.Any();
                                          HasAnyGroupJobsInProgress = JobGroupJobsInProgress();

                                          if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic ==true)
                                          {
                                              if (HasAnyGroupJobsInProgress == false)
                                              {
                                                  Close();
                                              }
                                          }
                                          else
                                          {
                                              if (JobGroupsExist == false)
                                              {
                                                  Close();
                                              }
                                              else if (autoClose && JobGroups.Count==1)
                                              {
                                                  Close();
                                              }
                                              else
                                              {
                                                  UserCanClose = HasAnyGroupJobsInProgress == false;
                                              }
                                          }
                                      });
        }

        /// <summary>
        /// The first question is shown at once and raises IsQuestionInProgress. Later questions
        /// wait in the queue until OnYes or OnNo moves on to them.
        /// </summary>
        private void AddQuestion(Question question)
        {
            if (_currentQuestion == null)
            {
                _currentQuestion    = question;
                QuestionMessage     = question.Message;
                IsQuestionInProgress = true;
            }
            else
            {
                _questionQueue.Enqueue(question);
            }
        }

        /// <summary>
        /// Asks for confirmation before doing anything. On Yes, it runs the group's cancel delegate
        /// and removes the group as done, and in Dynamic mode the window closes if nothing is still
        /// in progress. A No answer has no action.
        /// </summary>
        private void CancelJobGroup(JobProgressGroup jobGroup)
        {
            var question = new Question($"Are you sure you want to cancel the '{jobGroup.Name}' job group?", () =>
                                                                                                              {
                                                                                                                  jobGroup.CancelDelegate?.Invoke();

                                                                                                                  RemoveJobGroup(jobGroup, true);
                                                                                                                  
                                                                                                                  if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic && HasAnyGroupJobsInProgress == false)
                                                                                                                  {
                                                                                                                      Close();
                                                                                                                  }
                                                                                                              }, null) ;

            AddQuestion(question);
        }

        private void CancelAllJobGroups(bool requireConfirmation)
        {
            if (requireConfirmation)
            {
                var question = new Question("Are you sure you want to cancel all Job Groups ?", CancelAllJobGroupsNow, null) ;
                AddQuestion(question);
            }
            else
            {
                CancelAllJobGroupsNow();
            }
        }

        /// <summary>
        /// Only groups whose IsCancelAvailable is true are cancelled and removed, and the others
        /// stay in the list. The lock serializes concurrent calls of this method, and the window
        /// closes only when no group is left.
        /// </summary>
        private void CancelAllJobGroupsNow()
        {
            lock (_lockObject)
            {
                foreach (var jobGroup in JobGroups.ToList()) // Copy to avoid concurrency issues when OnJobGroupDone gets called.
                {
                    if (jobGroup.IsCancelAvailable)
                    {
                        jobGroup.CancelDelegate?.Invoke();
                        RemoveJobGroup(jobGroup, true);
                    }
                }

                CleanUpCachedStates();

                if (JobGroupsExist == false)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Resets HasAnyGroupJobsInProgress and UserCanClose to false while
        /// _doNotUpdateUserCanClose is set. Example: if the in-progress flag goes from true to
        /// false, its setter would normally set UserCanClose to true; here that is suppressed and
        /// UserCanClose ends up false. The in-progress flag then stays false until a group event
        /// recomputes it. JobGroupsExist and _userCanCancel (true if any group can cancel) are
        /// recomputed from the current list.
        /// </summary>
        private void CleanUpCachedStates()
        {
            _doNotUpdateUserCanClose = true;

            HasAnyGroupJobsInProgress = false;
            UserCanClose = false;

            _doNotUpdateUserCanClose = false;

            JobGroupsExist            = JobGroups.Any();

            var userCanCancel = false;
            
            foreach (var group in JobGroups)
            {
                if (group.IsCancelAvailable)
                {
                    userCanCancel = true;
                }
            }

            _userCanCancel = userCanCancel;
        }

        /// <summary>
        /// Called on the progress thread from Close. It unsubscribes and drops every group without
        /// cancelling any of them and discards pending questions. It also clears UserCloseRequired,
        /// so the next session starts without a required user close.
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
        /// In Dynamic mode the finished group is removed with autoClose. In Accumulate mode it is
        /// removed only when the event asks for unconditional removal. Otherwise the group stays,
        /// and the user may close the window once nothing is in progress.
        /// </summary>
        private void OnJobGroupDone(object sender, JobProgressGroup.JobProgressGroupEventArgs e)
        {
            if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic == true)
            {
                RemoveJobGroup((JobProgressGroup)sender, true, true);
            }
            else if (e.RemoveUnconditionally)
            {
                RemoveJobGroup((JobProgressGroup)sender, true);
            }
            else
            {
                UserCanClose = HasAnyGroupJobsInProgress==false;
            }
        }

        /// <summary>
        /// In Dynamic mode, any group that still holds jobs counts as work in progress. In
        /// Accumulate mode, each group's own HasJobsInProgress decides.
        /// </summary>
        private void JobGroupJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_doneJobsRemovalMode == JobProgressGroup.DoneJobsRemovalMode.Dynamic ==true )
            {
                HasAnyGroupJobsInProgress = JobGroupJobsExist();
            }
            else
            {
                HasAnyGroupJobsInProgress = JobGroupJobsInProgress();
            }
        }

        private void JobsInProgressHasChanged()
        {
            HasAnyGroupJobsInProgress = JobGroupJobsInProgress();
            UserCanClose = HasAnyGroupJobsInProgress==false;
        }

        private bool JobGroupJobsExist()
        {
            foreach (var jobGroup in JobGroups)
            {
                if (jobGroup.Jobs.Any())
                {
                    return true;
                }
            }

            return false;
        }

        private bool JobGroupJobsInProgress()
        {
            foreach (var jobGroup in JobGroups)
            {
                if (jobGroup.HasJobsInProgress)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Command target that receives the group as its context. Any other kind of context is
        /// ignored.
        /// </summary>
        public void OnCancelJobGroup(object context)
        {
            if (context is JobProgressGroup group)
            {
                CancelJobGroup(group);
            }
        }

        public void OnCancel()
        {
        }

        public void OnClose()
        {
            Close();
        }

        /// <summary>
        /// Runs the current question's Yes action and then shows the next queued question if there
        /// is one. The question UI hides only when the queue is empty. OnNo below works the same
        /// way with the No action.
        /// </summary>
        public void OnYes()
        {
            if (_currentQuestion != null)
            {
                _currentQuestion.YesAction?.Invoke();
                _currentQuestion = null;
            }

            if (_questionQueue.Count > 0)
            {
                _currentQuestion = _questionQueue.Dequeue();
                QuestionMessage  = _currentQuestion.Message;
                return;
            }

            IsQuestionInProgress = false;
        }

        public void OnNo()
        {
            if (_currentQuestion != null)
            {
                _currentQuestion.NoAction?.Invoke();
                _currentQuestion = null;
            }

            if (_questionQueue.Count > 0)
            {
                _currentQuestion = _questionQueue.Dequeue();
                QuestionMessage  = _currentQuestion.Message;
                return;
            }

            IsQuestionInProgress = false;
        }

        /// <summary>
        /// Activated on the application dispatcher after Close when no element is left with
        /// keyboard focus.
        /// </summary>
        public Window FallbackFocusedWindow { get; set; }

        /// <summary>
        /// This setter and the UserCanClose setter bring the window forward when either value
        /// changes and both are then true. A session that needs a user close therefore gets
        /// attention as soon as it may be closed.
        /// </summary>
        public bool UserCloseRequired
        {
            get { return _userCloseRequired; }
            set
            {
                if (Set(ref _userCloseRequired, value) && _userCloseRequired && _userCanClose)
                {
                    _view.Activate();
                }
            }
        }

        public bool UserCanClose
        {
            get { return _userCanClose; }
            set
            {
                if (Set(ref _userCanClose, value) && _userCloseRequired && _userCanClose)
                {
                    _view.Activate();
                }
            }
        }

        /// <summary>
        /// On a real change, this notifies ShowProgress on the application dispatcher. Unless
        /// CleanUpCachedStates has suppressed it, it also sets UserCanClose to the inverse of the
        /// new value.
        /// </summary>
        public bool HasAnyGroupJobsInProgress
        {
            get { return _hasAnyGroupJobsInProgress; }
            private set
            {
                if (Set(ref _hasAnyGroupJobsInProgress, value))
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                                                               {
                                                                   ShowProgress?.Invoke(_hasAnyGroupJobsInProgress);
                                                               }) ;

                    if (_doNotUpdateUserCanClose == false)
                    {
                        UserCanClose = _hasAnyGroupJobsInProgress==false;
                    }
                }
            }
        }

        public bool JobGroupsExist
        {
            get { return _jobGroupsExist; }
            private set
            {
                    Set(ref _jobGroupsExist, value);
            }
        }

        public string QuestionMessage
        {
            get => _question;
            set => Set(ref _question , value);
        }

        /// <summary>
        /// Also raises IsNotQuestion, because that property is computed from the same field.
        /// </summary>
        public bool IsQuestionInProgress
        {
            get { return _isQuestionInProgress; }
            set
            {
                Set(ref _isQuestionInProgress , value);
                NotifyOfPropertyChange("IsNotQuestion");
            }
        }

        public bool IsNotQuestion => !_isQuestionInProgress;

        /// <summary>
        /// This is the progress thread's window. Being a WPF object, it may only be used on that
        /// thread.
        /// </summary>
        public Window ProgressWindow
        {
            get { return _view;}
        }

        /// <summary>
        /// A pending confirmation: its message plus the actions OnYes and OnNo run. A null action
        /// is skipped.
        /// </summary>
        internal class Question
        {
            public readonly string Message;
            public Action YesAction;
            public Action NoAction;

            public Question(string message, Action yesAction, Action noAction)
            {
                Message   = message;
                YesAction = yesAction;
                NoAction  = noAction;
            }
        }
    }
}
