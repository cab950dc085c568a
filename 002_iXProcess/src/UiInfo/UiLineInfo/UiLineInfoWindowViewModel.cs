/*
 * Window view model that exposes the line info view model passed to its constructor. When the view
 * loads, it builds a title bar whose close action calls TryCloseAsync and whose minimize button is
 * hidden; OnReturn closes the window through the same call.
 */
using System.Windows;
using iXProcess.Utils;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiInfo.UiLineInfo;

internal class UiLineInfoWindowViewModel : UiWindow, ITabViewModel
{
    public UiLineInfoWindowViewModel(IPreviewKeyboardHandler keyboardHandler, UiLineInfoViewModel lineInfoViewModel)
        : base("LineInfo", "Line Info", keyboardHandler)
    {
        LineInfoViewModel = lineInfoViewModel;
    }

    public void OnVisible() {}

    public void OnInvisible() {}

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);
        
    }

    protected override void OnViewLoaded(object view)
    {
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync())
        {
            MinimizeButtonVisibility = Visibility.Collapsed,
        };
        // TitleBar is set only here, after construction, so this notification is what lets
        // bindings see the new title bar instead of the initial null.
        NotifyOfPropertyChange(nameof(TitleBar));
        
        base.OnViewLoaded(view);
    }
    
    public void OnReturn()
    {
        TryCloseAsync();
    }

    public TitleBarViewModel TitleBar { get; private set; }
    
    public UiLineInfoViewModel LineInfoViewModel { get; private set; }

}
