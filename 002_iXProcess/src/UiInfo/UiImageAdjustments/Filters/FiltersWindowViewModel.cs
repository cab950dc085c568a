/*
 * Backs a selection tool window that shows two settings groups, filters and actions, plus an info
 * text. When its view attaches, it waits for the window's native handle and hooks the message loop
 * to swallow double-clicks on the non-client area, so a title bar double-click neither maximises
 * nor restores the window. The custom title bar is created on load with a close callback.
 */
using iXProcess.UiSettings;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.Windows.Interop;

namespace iXProcess.UiInfo.UiImageAdjustments.Filters;

internal class FiltersWindowViewModel : UiWindow
{
    private string _info;

    public FiltersWindowViewModel(IPreviewKeyboardHandler keyboardHandler,
        SettingsGroupViewModel filters,
        SettingsGroupViewModel actions)
        : base("Selection Tool", "Selection Tool", keyboardHandler)
    {
        Filters = filters;
        Actions = actions;
    }

    public SettingsGroupViewModel Filters { get; set; }
    public SettingsGroupViewModel Actions { get; set; }

    public string Info
    {
        get => _info;
        set => Set(ref _info, value);
    }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is FiltersWindowView filtersWindowView)
        {
            // The native window handle exists only once SourceInitialized fires, so the hook
            // cannot be added any earlier.
            filtersWindowView.SourceInitialized += SourceInitialized;
        }
    }

    protected override void OnViewLoaded(object view)
    {
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "");
        // TitleBar's setter raises nothing, so the change is announced by hand.
        NotifyOfPropertyChange(nameof(TitleBar));
        base.OnViewLoaded(view);
    }

    private void SourceInitialized(object sender, EventArgs e)
    {
        HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle)?.AddHook(WndProc);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            // Setting handled stops default processing of this message, so the zero return value
            // goes back to Windows.
            handled = true;
        }

        return IntPtr.Zero;
    }

    private int WM_NCLBUTTONDBLCLK => 0xA3;
    public TitleBarViewModel TitleBar { get; private set; }
}
