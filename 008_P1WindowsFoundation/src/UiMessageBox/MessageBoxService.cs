/*
 * Shows modal message boxes one at a time and gives each caller a task that finishes with the
 * button the user pressed. Show localizes the texts, builds a MessageBoxViewModel and posts it
 * with a TaskCompletionSource to a dataflow queue that has a single worker. The worker opens the
 * dialog on the UI dispatcher and then waits on that source, so the next box is not opened until
 * the current one closes. Closing a box raises the view model's Deactivated event, and its handler
 * completes the source with the chosen result. Plain OK boxes with no content are deduplicated
 * through a shared set of title-plus-message keys while a box with the same key is queued or open.
 * The other public methods fix the button set and forward to Show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Threading.Tasks.Dataflow;
using Caliburn.Micro;
using DalveRix.Localization;
using DalveRix.Logging;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;
	public class MessageBoxService : IMessageBoxService
	{
		private readonly IWindowManager _windowManager;
		private readonly string         _localizationGroupTitle;
		private readonly string         _localizationGroupMessage;
		/// <summary>
		/// Holds the boxes waiting to be shown, each paired with the completion source that its
		/// close handler sets. The worker takes the next pair only after the previous source's task
		/// has finished.
		/// </summary>
		private readonly ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>> _messageQueue;
		/// <summary>
		/// Keys (raw title followed by raw message) of OK-only boxes without content that are
		/// queued or open. It is locked on itself because Show and the close handler can run on
		/// different threads.
		/// </summary>
		private readonly HashSet<string> _messageIdSet = new HashSet<string>();

		/// <summary>
		/// Looks titles and messages up in the localisation groups "MessageBox.Title" and "MessageBox.Message".
		/// </summary>
		public MessageBoxService(IWindowManager windowManager)
			: this(windowManager, "MessageBox.Title", "MessageBox.Message")
		{
		}

		public MessageBoxService(IWindowManager windowManager,
		                         string         localizationGroupTitle,
		                         string         localizationGroupMessage)
		{
			_windowManager                  = windowManager;
			_localizationGroupTitle   = localizationGroupTitle;
			_localizationGroupMessage = localizationGroupMessage;

			// One worker (MaxDegreeOfParallelism = 1) shows boxes in the order they were posted.
			// SingleProducerConstrained = false allows Post to be called from several threads at
			// once.
			_messageQueue = new ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>>(
				async (tuple) =>
				{
					var (viewModel, taskCompletionSource) = tuple;
					if (Application.Current != null)
					{
						// The dialog is opened on the UI thread through the dispatcher. The task
						// returned by ShowDialogAsync is not awaited here, so the worker is held
						// by the await on the completion source below.
						Application.Current.Dispatcher.Invoke(
							() =>
							{
								_windowManager.ShowDialogAsync(viewModel);
							});
					}

					// Completes when the box's Deactivated handler sets the result. Until then
					// this single worker stays busy and later boxes wait in the queue.
					await taskCompletionSource.Task;
				},
				new ExecutionDataflowBlockOptions
				{
					MaxDegreeOfParallelism     = 1,
					MaxMessagesPerTask         = 1,
					SingleProducerConstrained  = false,
				});
		}

		/// <summary>
		/// This is the method that shows a configurable message box given its definitions.
		/// The other methods are provided for convenience simplifying the method usage, by defaulting common parameters.
		/// parent: Specifying a parent dialog will center this message box on the parent instead of the general owner.
		/// localize: By default this message box performs string localization, if your string is already localized pass a false parameter instead.
		/// </summary>
		public Task<MessageBoxResult> Show(int              messageNo,
		                                   string           title,
		                                   string           message,
		                                   MessageBoxButton buttons,
		                                   Action? okAction = null,
		                                   Action? cancelAction = null,
		                                   Action? yesAction = null,
		                                   Action? noAction = null,
		                                   INotifyPropertyChanged? contentView = null,
		                                   Window? parent = null,
		                                   bool    localize = true)
		{
			// Until the shared ready flag is set, nothing is shown and callers get None at once.
			// Unlike PopupMessage, this method does not keep the request for later.
			if (!IMessageBoxService.AppIsReady)
			{
				return Task.FromResult(MessageBoxResult.None);
			}

			// The key is built from the unlocalized texts, so title "Save" with message "Failed"
			// gives the key "SaveFailed" in every language.
			var messageId = title + message;

			//Check for messages that is just information and that has already been shown
			if (MessageBoxButton.OK == buttons && contentView == null)
			{
				lock (_messageIdSet)
				{
					// Add returns false when an identical box is still queued or open. The
					// duplicate is dropped, its okAction runs on a separate task as if OK had been
					// pressed, and the caller gets OK immediately. The key is removed when the
					// first box closes, after which the same message can be shown again.
					if (!_messageIdSet.Add(messageId))
					{
						//Not the first time the message is sent, so just return without showing the message box.
						Task.Factory.StartNew(() => okAction?.Invoke());
						Logger.LogDebug($"MessageBoxService: message been compressed (not shown). {title}: {message}");
						return Task.FromResult(MessageBoxResult.OK);
					}
				}
			}

			// Lookup runs only after the key has been taken, so deduplication compares the
			// untranslated strings.
			if (localize)
			{
				title   = Strings.Lookup(_localizationGroupTitle, title);
				message = Strings.Lookup(_localizationGroupMessage, message);
			}

			// The content constructor takes only yes, no and ok actions, so cancelAction is not
			// passed on. The message constructor receives all four actions in OK, Cancel, Yes, No
			// order.
			MessageBoxViewModel vmSource = contentView != null
				? new MessageBoxViewModel(messageNo, title, contentView, buttons, parent, yesAction, noAction, okAction)
				: new MessageBoxViewModel(messageNo, title, message, buttons, parent, okAction, cancelAction, yesAction, noAction);

			var taskCompletionSource        = new TaskCompletionSource<MessageBoxResult>();
			// The close handler reaches the view model only through this weak reference. If the
			// view model has already been collected, the handler does nothing.
			var vmWeakRef                   = new WeakReference<MessageBoxViewModel>(vmSource);

			//Function startet ved deactivering af message boxen
			Task<bool> OnDeactivateMessageBox(object sender, DeactivationEventArgs args)
			{
				if (vmWeakRef.TryGetTarget(out var mbvm))
				{
					var messageBoxResult = MessageBoxResult.None;
					// Unsubscribing first means the handler acts only once, even if the box is
					// deactivated again. TrySetResult likewise ignores a second completion instead
					// of throwing.
					mbvm.Deactivated -= OnDeactivateMessageBox;

					// A button command sets the result before it asks to close, and CanCloseAsync
					// refuses to close while the result is None.
					messageBoxResult = mbvm.MessageBoxResult;
					taskCompletionSource.TrySetResult(messageBoxResult);
					
					// Frees the dedup key. Boxes with content never added a key, so they skip this
					// step.
					if (contentView == null) { lock (_messageIdSet) { _messageIdSet.Remove(messageId); } }
					// Returns focus to the owner window. OnViewAttached may have filled this in
					// from the static Owner.
					if (mbvm.WindowParent != null)
					{
						if (!mbvm.WindowParent.IsActive)
							mbvm.WindowParent.Activate();
					}
				}
				return Task.FromResult(true);
			};

			// The handler is subscribed before posting, so it is in place before the worker can
			// open the dialog.
			vmSource.Deactivated += OnDeactivateMessageBox;

			// Post only enqueues the box. The returned task finishes when this box closes, which
			// happens after every box posted earlier has closed.
			_messageQueue.Post(Tuple.Create(vmSource, taskCompletionSource));
			return taskCompletionSource.Task;
		}

		public Task<MessageBoxResult> Show(int     messageNo,
		                               string  title,
		                               string  message,
		                               Window? window,
		                               bool    localize)
		{
			// A plain OK box with no action, so it is subject to deduplication.
			return Show(messageNo, title, message, MessageBoxButton.OK, null, null, null, null, null, window, localize);
		}

		public Task<MessageBoxResult> ShowOK(int     messageNo,
		                                 string  title,
		                                 string  message,
		                                 Action? okAction,
		                                 Window? window,
		                                 bool    localize)
		{
			return Show(messageNo, title, message, MessageBoxButton.OK, okAction, null, null, null, null, window, localize);
		}

		public Task<MessageBoxResult> ShowOKCancel(int     messageNo,
		                                       string  title,
		                                       string  message,
		                                       Action? okAction,
		                                       Action? cancelAction,
		                                       Window? window,
		                                       bool    localize)
		{
			// Boxes with OK/Cancel buttons are never added to the dedup set, so every call is
			// shown.
			return Show(messageNo, title, message, MessageBoxButton.OKCancel, okAction, cancelAction, null, null, null, window, localize);
		}

		public Task<MessageBoxResult> ShowYesNo(int     messageNo,
		                                    string  title,
		                                    string  message,
		                                    Action? yesAction,
		                                    Action? noAction,
		                                    Window? window,
		                                    bool    localize)
		{
			return Show(messageNo, title, message, MessageBoxButton.YesNo, null, null, yesAction, noAction, null, window, localize);
		}

		public Task<MessageBoxResult> ShowYesNoCancel(int     messageNo,
		                                          string  title,
		                                          string  message,
		                                          Action? yesAction,
		                                          Action? noAction,
		                                          Action? cancelAction,
		                                          Window? window,
		                                          bool    localize)
		{
			// cancelAction goes in the cancel slot; the yes and no actions go in their own slots.
			return Show(messageNo, title, message, MessageBoxButton.YesNoCancel, null, cancelAction, yesAction, noAction, null, window, localize);
		}

		public Task<MessageBoxResult> ShowWithContent(int     messageNo,
		                                              string  title,
		                                              INotifyPropertyChanged contentView,
		                                              Window? window,
		                                              bool    localize)
		{
			// Boxes with content pass an empty message and skip deduplication because contentView
			// is set.
			return Show(messageNo, title, "", MessageBoxButton.OK, null, null, null, null, contentView, window, localize);
		}

		public Task<MessageBoxResult> ShowYesNoWithContent(int     messageNo,
		                                                   string  title,
		                                                   INotifyPropertyChanged contentView,
		                                                   Action? yesAction,
		                                                   Action? noAction,
		                                                   Window? window,
		                                                   bool    localize)
		{
			return Show(messageNo, title, "", MessageBoxButton.YesNo, null, null, yesAction, noAction, contentView, window, localize);
		}

		public Task<MessageBoxResult> ShowOkWithContent(int     messageNo,
		                                                string  title,
		                                                INotifyPropertyChanged contentView,
		                                                Action? okAction,
		                                                Window? window,
		                                                bool    localize)
		{
			return Show(messageNo, title, "", MessageBoxButton.OK, okAction, null, null, null, contentView, window, localize);
		}

		public Task<MessageBoxResult> ShowOkWithButton(int     messageNo,
		                                               string  title,
		                                               INotifyPropertyChanged contentView,
		                                               Window? window,
		                                               bool    localize)
		{
			// Same call as ShowWithContent. The list popup built by PopupMessage.ShowOkWithButton
			// arrives here as contentView.
			return Show(messageNo, title, "", MessageBoxButton.OK, null, null, null, null, contentView, window, localize);
		}
	}
}
