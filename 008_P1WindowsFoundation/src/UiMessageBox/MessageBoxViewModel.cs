/*
 * Backs one message box window as a Caliburn.Micro screen. It holds the title, the message or
 * optional content, the button set and the result, and turns a button press or its key into a
 * result, a caller-supplied action and a close request. The window refuses to close until a result
 * other than None is set, so the only closing path here is through one of the four commands. When
 * the view is attached, it picks an owner window and records it, so the service can reactivate
 * that window after the box closes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.Utils;
using MessageBox = System.Windows.MessageBox;

namespace P1WindowsFoundation.UiMessageBox
{
    using Window = System.Windows.Window;
	public class MessageBoxViewModel : Screen
	{
		private string _messageNo = IMessageBoxService.NoMessageNumber.ToString();
		private string _message;
		private string _title;
		private MessageBoxResult _messageBoxResult;
		private MessageBoxButton _buttons;
		private SizeToContent    _windowSizeToContent;
		private ICommand? _okCommand;
		private ICommand? _cancelCommand;
		private ICommand? _yesCommand;
		private ICommand? _noCommand;

		private readonly Action? _okAction;
		private readonly Action? _cancelAction;
		private readonly Action? _yesAction;
		private readonly Action? _noAction;

		//With content construct
		public MessageBoxViewModel(int             messageNo,
		                           string          title,
		                           INotifyPropertyChanged contentView,
		                           MessageBoxButton button,
		                           Window?          parent,
		                           Action?          yesAction = null,
		                           Action?          noAction = null,
		                           Action?          okAction = null) 
			: this(messageNo, title, "", MessageBoxButton.OK, parent)
		{
			// The chained constructor sets Buttons to OK and clears all actions. The real button
			// set and the yes, no and ok actions are applied afterwards.
			ContentView = contentView;
			Buttons     = button;
			_yesAction   = yesAction;
			_noAction    = noAction;
			
			_okAction = okAction; //MessageBoxButton.OK can have any
			//No cancel button here
		}

		//Normal message constructor
		public MessageBoxViewModel(int    messageNo,
		                           string title,
		                           string message,
		                           MessageBoxButton button,
		                           Window?          parent,
		                           Action?          okAction = null,
		                           Action?          cancelAction = null,
		                           Action?          yesAction = null,
		                           Action?          noAction = null)
		{
			// NoMessageNumber shows no id. Any other number, for example 42, is shown as "Id:42".
			MessageNo                 =  messageNo == IMessageBoxService.NoMessageNumber ? "" : $"Id:{messageNo}";
			Title                 =  title;
			Message               =  message;
			Buttons               =  button;
			// None means no button has been pressed yet, which CanCloseAsync treats as not
			// closable.
			MessageBoxResult      =  MessageBoxResult.None;
			WindowParent          =  parent;
			
			_okAction              = okAction;
			_cancelAction          = cancelAction;
			_yesAction             = yesAction;
			_noAction              = noAction;
		}

		public void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys that are already handled, or that come from text boxes, menu items or
			// ItemsTextBox controls, are ignored, so typing O, Y or N in a field does not press a
			// button. The match is on the exact runtime type name, so a subclass with a different
			// name is not excluded.
			if (e.Handled || e.OriginalSource.GetType().Name == "TextBox" || e.OriginalSource.GetType().Name == "MenuItem" ||
			    e.OriginalSource.GetType().Name == "ItemsTextBox")
			{
				return;
			}

			switch (e.Key)
			{
				case Key.Escape:
					// A key acts only when its button is shown for the current button set.
					if (Buttons is MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel && CancelCommand.CanExecute(null))
					{
						CancelCommand.Execute(null);
					}
					break;

				case Key.O:
					if (Buttons is MessageBoxButton.OK or MessageBoxButton.OKCancel && OkCommand.CanExecute(null))
					{
						OkCommand.Execute(null);
					}

					break;

				case Key.Y:
					if (Buttons is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel && YesCommand.CanExecute(null))
					{
						YesCommand.Execute(null);
					}

					break;

				case Key.N:
					if (Buttons is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel && NoCommand.CanExecute(null))
					{
						NoCommand.Execute(null);
					}

					break;
			}
		}

		protected override void OnViewAttached(object view, object context)
		{
			WindowSizeToContent = SizeToContent.WidthAndHeight;

			try
			{
				// An active parent becomes the owner. Otherwise the static Owner is used and also
				// stored as WindowParent, so the service reactivates it on close. If the parent is
				// inactive and there is no Owner, the window has no owner.
				if (_windowParent is {IsActive: true})
				{
					(view as Window).Owner = _windowParent;
				}
				else if (Owner != null) 
				{
					(view as Window).Owner = Owner;
					_windowParent  = Owner;
				}
			}
			catch (Exception ex)
			{
				// A failure while assigning the owner is only logged, and the finally block still
				// completes the attachment.
				Logger.LogDebug("MessageBoxViewModel: Exception = " + ex);
			}
			finally
			{
				base.OnViewAttached(view, context);
			}
		}

		public override Task<bool> CanCloseAsync(CancellationToken cancellationToken)
		{
			// Any close request made before a command has set a result is refused and logged.
			if (MessageBoxResult == MessageBoxResult.None) //To avoid incorrect use of message boxes
			{
				Logger.LogDebug("MessageBoxViewModel: Attempted to close dialog without pressing a button");
				return Task.FromResult(false);
			}

			return base.CanCloseAsync(cancellationToken);
		}

		//Properties
		public string MessageNo
		{
			get => _messageNo;
			set => Set(ref _messageNo, value);
		}
		
		public string Message
		{
			get => _message;
			set => Set(ref _message, value);
		}

		public string Title
		{
			get => _title;
			set => Set(ref _title, value);
		}

		public MessageBoxResult MessageBoxResult
		{
			get => _messageBoxResult;
			set
			{
				// Change notification is raised only when the value actually changes.
				if (_messageBoxResult == value)
				{
					return;
				}

				_messageBoxResult = value;
				NotifyOfPropertyChange(nameof(MessageBoxResult));
			}
		}

		public MessageBoxButton Buttons
		{
			get => _buttons;
			set
			{
				if (_buttons == value)
				{
					return;
				}

				_buttons = value;
				NotifyOfPropertyChange(nameof(Buttons));
			}
		}

		private Window? _windowParent;
		public Window? WindowParent 
		{ 
			get => _windowParent;
			set => _windowParent = value;
		}

		//Optional content
		public INotifyPropertyChanged ContentView { get; }
		public bool HasContentView => ContentView != null;

		public SizeToContent WindowSizeToContent
		{
			get => _windowSizeToContent;
			set => Set(ref _windowSizeToContent, value); 
		}

		/// <summary>
		/// Static, so one fallback owner is shared by every message box instance.
		/// </summary>
		public static Window? Owner { get; set; }

		//Commands
		public ICommand OkCommand => _okCommand ??= new RelayCommand(_ =>
		{
			// The result is set before the action runs and before the close request, so
			// CanCloseAsync allows the close and the service's Deactivated handler reads OK. The
			// action runs synchronously on the calling thread before closing starts.
			MessageBoxResult = MessageBoxResult.OK;
			_okAction?.Invoke();
			// The task is not awaited, so the command returns while the close continues.
			ScreenExtensions.TryDeactivateAsync(this, true);
		});

		public ICommand CancelCommand => _cancelCommand ??= new RelayCommand(_ =>
		{
			// Same order as OkCommand: result, then action, then close request.
			MessageBoxResult = MessageBoxResult.Cancel;
			_cancelAction?.Invoke();
			ScreenExtensions.TryDeactivateAsync(this, true);
		});

		public ICommand YesCommand => _yesCommand ??= new RelayCommand(_ =>
		{
			// Same order as OkCommand, recording Yes.
			MessageBoxResult = MessageBoxResult.Yes;
			_yesAction?.Invoke();
			ScreenExtensions.TryDeactivateAsync(this, true);
		});

		public ICommand NoCommand => _noCommand ??= new RelayCommand(_ =>
		{
			// Same order as OkCommand, recording No.
			MessageBoxResult = MessageBoxResult.No;
			_noAction?.Invoke();
			ScreenExtensions.TryDeactivateAsync(this, true);
		});
	}
}
