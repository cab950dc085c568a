/*
 * Shows the text of a shortcuts file in a help window. The constructor loads the file into Info
 * straight away. When the view is attached, a window-procedure hook is added once the native
 * handle exists. On load, a title bar is built whose close callback, like OnReturn, closes this
 * screen.
 */
using System.IO;
using System.Windows.Interop;
using DalveRix.Logging;
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiHelp;

/// <summary>
/// Help window showing the keyboard shortcuts
/// </summary>
internal class UiHelpViewModel : UiWindow
{
    string _info;

    public UiHelpViewModel(IPreviewKeyboardHandler keyboardHandler) : base("Help", "Help", keyboardHandler)
    {
        ReadShortCuts();
    }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is UiHelpView uiHelpView)
        {
            // The native handle only exists after SourceInitialized, so the hook cannot be added
            // at attach time.
            uiHelpView.SourceInitialized += myClass_SourceInitialized;
        }
    }

    private void myClass_SourceInitialized(object sender, System.EventArgs e)
    {
        HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle);
        source.AddHook(WndProc);
    }

    private const int WM_NCLBUTTONDBLCLK = 0x00A3;

    /// <summary>
    /// Every message gets 0. Only a non-client left double-click is marked handled, so it never
    /// reaches default processing, which would maximize or restore the window; all other messages
    /// pass on.
    /// </summary>
    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        switch (msg)
        {
            case WM_NCLBUTTONDBLCLK: // intercept double click on title/caption bar
                handled = true; // consume it
                return 0;
        }

        return 0;
    }

    protected override void OnViewLoaded(object view)
    {
        // TitleBar has a plain setter, so the new value is announced by hand.
        TitleBar = new TitleBarViewModel(this, () =>
        {
            this.TryCloseAsync();
        });
        NotifyOfPropertyChange(() => TitleBar);

        base.OnViewLoaded(view);
    }

    private void ReadShortCuts()
    {
        try
        {
            // The file name is joined to the base directory with no separator added, so the file
            // must sit beside the application.
            string? path = AppDomain.CurrentDomain.BaseDirectory ?? ".";
            path += "Shortcuts.txt";

            if (File.Exists(path))
            {
                Info = File.ReadAllText(path);
            }
            else
            {
                Info = "Could not find shortcuts file";
                Logger.LogInformation("{0} with name {1}", Info, path);
            }
        }
        catch (Exception ex)
        {
            // Any exception while checking or reading the file shows the same message, but it is
            // logged as a warning.
            Info = "Could not find shortcuts file";
            Logger.LogWarning($"Could not find shortcuts file. {ex.Message}");
        }

    }

    public void OnReturn()
    {
        this.TryCloseAsync();
    }
    public string Info
    {
        get
        {
            return _info;
        }

        set
        {
            // Notifies on every assignment, even when the text is unchanged.
            _info = value;
            NotifyOfPropertyChange(() => Info);
        }
    }

    /// <summary>
    /// The View Model for Title Bar Control
    /// </summary>
    public TitleBarViewModel TitleBar { get; private set; }
}
