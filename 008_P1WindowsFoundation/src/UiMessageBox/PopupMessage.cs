/*
 * Provides a static entry point for popups that can be called before the message box service is
 * available. Each Show method wraps its service call in a delegate and passes it to Execute.
 * Execute runs the delegate immediately once Init has supplied a service and the shared ready flag
 * is set; otherwise it stores the delegate. Setting AppIsReady writes the same flag the service
 * checks and then runs every stored delegate. A stored call returns None straight away, so its
 * caller never sees which button is pressed later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;
	public sealed partial class PopupMessage
	{
		/// <summary>
		/// Set by Init. Every delegate dereferences it with !, and delegates run only after the
		/// null check in Execute or in the AppIsReady setter.
		/// </summary>
		private static IMessageBoxService? _service;
		/// <summary>
		/// Whole delegates are stored, with their arguments captured at call time, and each is run
		/// again in full when replayed.
		/// </summary>
		private static List<Func<Task<MessageBoxResult>>> _queue = new(); //Message popups before application is ready

		public static void Init(IMessageBoxService service)
		{
			// Init by itself does not replay queued popups; that happens when AppIsReady is set.
			_service = service;
		}

		public static Task<MessageBoxResult> Show(
			int     messageNo,
			string  title,
			string  message,
			Window? window   = null,
			bool    localize = true)
		{
			// The same capture-and-forward pattern is used by every method below, with only the
			// service method and button set changing.
			return Execute(() => _service!.Show(messageNo, title, message, window, localize));
		}

		public static Task<MessageBoxResult> ShowOK(int     messageNo,
		                                            string  title,
		                                            string  message,
		                                            Action  okAction,
		                                            Window? window   = null,
		                                            bool    localize = true)
		{
			return Execute(() => _service!.ShowOK(messageNo, title, message, okAction, window, localize));
		}

		public static Task<MessageBoxResult> ShowOKCancel(int     messageNo,
		                                                  string  title,
		                                                  string  message,
		                                                  Action? okAction,
		                                                  Action? cancelAction,
		                                                  Window? window   = null,
		                                                  bool    localize = true)
		{
			return Execute(() => _service!.ShowOKCancel(messageNo, title, message, okAction, cancelAction, window, localize));
		}

		public static Task<MessageBoxResult> ShowYesNo(int     messageNo,
		                                               string  title,
		                                               string  message,
		                                               Action  yesAction,
		                                               Action? noAction,
		                                               Window? window   = null,
		                                               bool    localize = true)
		{
			return Execute(() => _service!.ShowYesNo(messageNo, title, message, yesAction, noAction, window, localize));
		}

		public static Task<MessageBoxResult> ShowYesNoCancel(int     messageNo,
		                                                     string  title,
		                                                     string  message,
		                                                     Action? yesAction,
		                                                     Action? noAction,
		                                                     Action? cancelAction,
		                                                     Window? window   = null,
		                                                     bool    localize = true)
		{
			return Execute(() => _service!.ShowYesNoCancel(messageNo, title, message, yesAction, noAction, cancelAction, window,
			                                              localize));
		}

		public static Task<MessageBoxResult> ShowWithContent(int     messageNo,
		                                                     string  title,
		                                                     INotifyPropertyChanged contentView,
		                                                     Window? window   = null,
		                                                     bool    localize = true)
		{
			return Execute(() => _service!.ShowWithContent(messageNo, title, contentView, window, localize));
		}

		public static Task<MessageBoxResult> ShowYesNoWithContent(int     messageNo,
		                                                          string  title,
		                                                          INotifyPropertyChanged contentView,
		                                                          Action? yesAction,
		                                                          Action? noAction,
		                                                          Window? window   = null,
		                                                          bool    localize = true)
		{
			return Execute(() => _service!.ShowYesNoWithContent(messageNo, title, contentView, yesAction, noAction, window, localize));
		}

		public static Task<MessageBoxResult> ShowOkWithContent(int     messageNo,
		                                                       string  title,
		                                                       INotifyPropertyChanged contentView,
		                                                       Action? okAction,
		                                                       Window? window   = null,
		                                                       bool    localize = true)
		{
			return Execute(() => _service!.ShowOkWithContent(messageNo, title, contentView, okAction, window, localize));
		}

		public static Task<MessageBoxResult> ShowOkWithButton(int          messageNo,
		                                                      string       title,
		                                                      string       message,
		                                                      List<MessageBoxList>  list,
		                                                      Window?      window   = null,
		                                                      bool         localize = true)
		{
			return Execute(() =>
			               {
				               // Built inside the delegate, so a queued popup creates its list
				               // view model only when replayed, and creates a new one on each
				               // replay.
				               var popupWithList = new PopupWithListViewModel(message, list);
				               return _service!.ShowOkWithButton(messageNo, title, popupWithList, window, localize);
			               });
		}

		private static Task<MessageBoxResult> Execute(Func<Task<MessageBoxResult>> action)
		{
			// Both conditions are needed. With a service but the flag unset, the service would
			// return None without showing anything.
			if (_service != null && AppIsReady)
			{
				return action();
			}
			
			var noneResult = Task.FromResult(MessageBoxResult.None); //Since this message box is returned, we cannot indicate a result.
			// The stored delegate's own result task is never passed back to this caller.
			_queue.Add(action);
			
			return noneResult;
		}

		public static bool AppIsReady
		{
			// Reads and writes the static flag on IMessageBoxService, so this facade and the
			// service use the same readiness value.
			get => IMessageBoxService.AppIsReady;
			// Every setting of this property replays the whole queue once the service is set. The queue is never cleared,
			// so setting it twice shows the queued popups twice. Setting it to false also replays
			// them, but the service then returns None without showing anything.
			set
			{
				IMessageBoxService.AppIsReady = value;
				// Without a service, the flag is still set but the queue is left untouched.
				if (_service == null)
				{
					return;
				}
				foreach (var action in _queue)
				{
					// Replay calls the service directly, bypassing Execute, and ignores the
					// returned task, so neither the result nor the completion of a replayed popup
					// is observed.
					action();
				}
			}
		}
	}
}
