/*
 * Window view model that hosts one InspectorWindowContent, builds its title bar once the view has
 * loaded, and routes preview keystrokes. Each key goes first to the content. Escape then closes
 * the window, and after that the base UiWindow handling runs.
 */
using System.Windows;
using System.Windows.Input;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

internal class InspectorWindowViewModel : UiWindow
{
  public InspectorWindowViewModel(IPreviewKeyboardHandler keyboardHandler, string title, InspectorWindowContent content) : base("Inspector" + title, title, keyboardHandler)
  {
    Contents = content;
  }

  protected override void OnViewLoaded(object view)
  {
    TitleBar = new TitleBarViewModel(this, () => this.TryCloseAsync(), false)
    { 
      MinimizeButtonVisibility = Visibility.Collapsed, 
    };
    // TitleBar is set through a private setter without Set, so bindings are told of the change by
    // hand.
    NotifyOfPropertyChange(nameof(TitleBar));

    base.OnViewLoaded(view);
  }

  public void OnClose()
  {
    this.TryCloseAsync();
  }

  public override void OnPreviewKeyDown(object? sender, KeyEventArgs args)
  {
    Contents.OnPreviewKeyDown(sender, args);
    // The switch overwrites this value. Escape keeps Handled true, and every other key resets it
    // to false, whatever the content set.
    args.Handled = true;
    bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
    switch (args.Key)
    {
      case Key.Escape:
        {
          args.Handled = true;
          OnClose();
          break;
        }

      default:
        args.Handled = false;
        break;
    }

    base.OnPreviewKeyDown(sender, args);
  }

  public TitleBarViewModel TitleBar { get; private set; }

  public InspectorWindowContent Contents { get; private set; }

  private string _status = "";
  public string Status 
  { 
    get => _status; 
    set => Set(ref _status, value); 
  }
}
