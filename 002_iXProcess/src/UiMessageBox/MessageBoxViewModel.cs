/*
 * Backs one dialog window: title, message or embedded content view, the button set and the
 * caller's callbacks. Each button command records the result, runs its callback and then closes
 * the screen through Caliburn deactivation, and MessageBoxService listens for that deactivation to
 * complete the caller's task with MessageBoxResult. CanCloseAsync blocks any close before a button
 * has set a result, OnPreviewKeyDown lets keys trigger the buttons, and OnViewAttached picks the
 * owner window.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using DalveRix.Logging;
using P1WindowsFoundation.Utils;

namespace iXProcess.UiMessageBox;

internal class MessageBoxViewModel : Screen
{
    /// <summary>
    /// Chains to the message constructor with an empty message and OK, then overwrites Buttons with
    /// the requested set and assigns the yes, no and OK callbacks; the readonly fields can still be
    /// written because this is a constructor body.
    /// </summary>
    public MessageBoxViewModel(
        string title,
        INotifyPropertyChanged contentView,
        MessageBoxButton button,
        Window parent,
        Action? yesAction = null,
        Action? noAction = null,
        Action? okAction = null
        )
        : this(
            title,
            "",
            MessageBoxButton.OK,
            parent,
            null,
            null,
            null,
            null
            )
    {
        ContentView = contentView;

        Buttons = button;

        _yesAction = yesAction;
        _noAction = noAction;
        _okAction = okAction;
    }

    public MessageBoxViewModel(string title, string message, MessageBoxButton button, Window parent, Action? okAction = null, Action? cancelAction = null, Action? yesAction = null, Action? noAction = null)
    {
        Title = title;
        Message = message;

        Buttons = button;

        // None marks that no button has been pressed yet; CanCloseAsync relies on it.
        MessageBoxResult = MessageBoxResult.None;

        WindowParent = parent;

        _okAction = okAction;
        _cancelAction = cancelAction;
        _yesAction = yesAction;
        _noAction = noAction;
    }
    public void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // capture keys to operate MessageBox buttons
        if(e.Handled)
        {
            return;
        }

        // do not capture keys pressed on the textbox
        if (e.OriginalSource.GetType().Name == "TextBox" || e.OriginalSource.GetType().Name == "MenuItem" || e.OriginalSource.GetType().Name == "ItemsTextBox")
        {
            return;
        }

        // Each key fires only when its button exists in Buttons; in a YesNo dialog, for example, O
        // and Escape fall through to default and are ignored.
        switch (e.Key)
        {
            // esc -> close message box, same as cancel
            case Key.Escape when Buttons is MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel && CancelCommand.CanExecute(null):
                CancelCommand.Execute(null);
                break;

            // n -> No
            case Key.N when Buttons is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel && NoCommand.CanExecute(null):
                NoCommand.Execute(null);
                break;
                    
            // y -> Yes
            case Key.Y when Buttons is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel && YesCommand.CanExecute(null):
                YesCommand.Execute(null);
                break;

            // o -> OK 
            case Key.O when Buttons is MessageBoxButton.OK or MessageBoxButton.OKCancel && OkCommand.CanExecute(null):
                OkCommand.Execute(null);
                break;

            // N/A
            default:
                break;
        }
    }

    protected override void OnViewAttached(object view, object context)
    {

        // by default ask that this should size to content so that when it is larger than the desktop
        // it can still be viewed
        WindowSizeToContent = SizeToContent.WidthAndHeight;


        // try to attach the newly created messagebox to the parent window AND
        // if the parent wasn't given, try to use the Owner property
        try
        {
            // The given parent is used only while it is active; otherwise the static Owner is used
            // and also stored in WindowParent, so MessageBoxService can reactivate it after the
            // dialog closes.
            if(WindowParent != null && WindowParent.IsActive)
            {
                ((Window) view).Owner = WindowParent;
            }
            else if (Owner != null)
            {
                ((Window) view).Owner = Owner;
                WindowParent = Owner;
            }
        }
        catch(Exception ex)
        {
            // A failed owner assignment, such as a view that is not a Window, is only logged, and
            // the finally block still runs the base attach.
            Logger.LogDebug($"{nameof(MessageBoxViewModel)}: Exception = {ex}");
        }
        finally
        {
            base.OnViewAttached(view, context);
        }
    }

    /// <summary>
    /// Returns false while no button has set a result, so a close without a button press is
    /// refused; once a command has set a result, the base class decides.
    /// </summary>
    public override Task<bool> CanCloseAsync(CancellationToken cancellationToken)
    {
        if (MessageBoxResult == MessageBoxResult.None)
        {
            Logger.LogDebug($"{nameof(MessageBoxViewModel)}: Attempted to close dialog without pressing a button");

            return Task.FromResult(false);
        }
        else
        {
            return base.CanCloseAsync(cancellationToken);
        }
    }

    public string Message
    {
        get { return _message; }
        set
        {
            Set(ref _message, value);
        }
    }
    public string Title
    {
        get { return _title; }
        set
        {
            Set(ref _title, value);
        }
    }

    public MessageBoxResult MessageBoxResult
    {
        get { return _messageBoxResult; }
        set
        {
            // Notifies only on a real change.
            if(_messageBoxResult == value)
            {
                return;
            }

            _messageBoxResult = value;
            NotifyOfPropertyChange(nameof(MessageBoxResult));
        }
    }

    public MessageBoxButton Buttons
    {
        get { return _buttons; }
        set
        {
            if(_buttons == value)
            {
                return;
            }

            _buttons = value;
            NotifyOfPropertyChange(nameof(Buttons));
        }
    }

    public Window WindowParent { get; set; }
    public INotifyPropertyChanged ContentView { get; }
    public bool HasContentView => ContentView is not null;

    public SizeToContent WindowSizeToContent { 
        get
        {
            return _windowSizeToContent;
        }
        set
        {
            Set(ref _windowSizeToContent, value);
        }
    }

    /// <summary>
    /// Static, so one fallback owner is shared by every message box.
    /// </summary>
    public static Window? Owner { get; set; }
    #region Commands

    /// <summary>
    /// Commands are created on first access and cached. The result is set before the callback and
    /// the deactivation, so the Deactivated handler in MessageBoxService reads the chosen button
    /// and CanCloseAsync no longer blocks the close.
    /// </summary>
    public System.Windows.Input.ICommand OkCommand =>
        _okCommand ??= new RelayCommand(_ =>
               {
                   MessageBoxResult = MessageBoxResult.OK;
                   _okAction?.Invoke();
                   ScreenExtensions.TryDeactivateAsync(this, true);
               });

    public System.Windows.Input.ICommand CancelCommand =>
        _cancelCommand ??= new RelayCommand(_ =>
               {
                   MessageBoxResult = MessageBoxResult.Cancel;
                   _cancelAction?.Invoke();
                   ScreenExtensions.TryDeactivateAsync(this, true);
               });

    public System.Windows.Input.ICommand YesCommand =>
        _yesCommand ??= new RelayCommand(_ =>
               {
                   MessageBoxResult = MessageBoxResult.Yes;
                   _yesAction?.Invoke();
                   ScreenExtensions.TryDeactivateAsync(this, true);
               });

    public System.Windows.Input.ICommand NoCommand =>
      _noCommand ??= new RelayCommand(_ =>
               {
                   MessageBoxResult = MessageBoxResult.No;
                   _noAction?.Invoke();
                   ScreenExtensions.TryDeactivateAsync(this, true);
               });
    #endregion Commands

    #region Private Fields
    private string _message;
    private string _title;

    private MessageBoxResult _messageBoxResult;
    private MessageBoxButton _buttons;
    private SizeToContent _windowSizeToContent;

    private ICommand _okCommand;
    private ICommand _cancelCommand;
    private ICommand _yesCommand;
    private ICommand _noCommand;
    #endregion
    /// <summary>
    /// Any callback may be null and is then skipped when its button is pressed.
    /// </summary>
    private readonly Action? _okAction;
    private readonly Action? _cancelAction;
    private readonly Action? _yesAction;
    private readonly Action? _noAction;
}
