/*
 * Backs the About window, which shows a version text built from the application version and the
 * image SDK version and can switch in place to a credits list read from Credits.txt in the base
 * directory. GoBack and ShowCreditsInfo set the same two visibility properties in opposite ways,
 * so only one of the credits and go-back controls shows. A window-procedure hook is added once the
 * view's handle exists, and the title bar model is built when the view loads.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DalveRix.Utils;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using DalveRix.Logging;
using Caliburn.Micro;

namespace iXProcess.UiAbout;


#nullable enable

class AboutViewModel : UiWindow
{
    string? _info;
    Visibility _creditsVisibility;
    Visibility _goBackVisibility;

    /// <summary>
    /// Replaced on each credits load, and the setter raises no change notification, so the new
    /// instance has to be announced by hand.
    /// </summary>
    public ObservableCollection<CreditItem> LinkText { get; private set; } = new ObservableCollection<CreditItem>();
    /// <summary>
    /// Captures each run of characters between underscores, so "A_B_C" yields A, B and C, and
    /// consecutive underscores produce no empty entries.
    /// </summary>
    private Regex regex = new (@"([^_]+)", RegexOptions.Compiled);

    public class CreditItem : PropertyChangedBase
    {
        public string? Text { get; set; }
        public bool IsLink { get; set; }
    }

    public AboutViewModel(IPreviewKeyboardHandler keyboardHandler, ApplicationVersion version)
        : base("About","About", keyboardHandler)
    {
        Copyright = version.copyright;
        AppVersion = $"{version.major}.{version.minor} {version.releaseType}";
        BuildNumber = $"{version.build}";
        // Fills Info and sets the initial visibility pair before the view first binds.
        GoBack();
    }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is AboutView v)
        {
            // The window handle only exists after SourceInitialized, so the hook has to wait for
            // that event.
            v.SourceInitialized += myClass_SourceInitialized;
        }
    }

    void myClass_SourceInitialized(object sender, EventArgs e)
    {
        var helper = new WindowInteropHelper(Window);
        HwndSource source = HwndSource.FromHwnd(helper.Handle);
        source.AddHook(WndProc);
    }

    int WM_NCLBUTTONDBLCLK => 163;
    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
    {
        // Disables double click to restore on title bar
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true;
        }
        return IntPtr.Zero;
    }

    protected override void OnViewLoaded(object view)
    {
        // Its setter raises nothing, so the new title bar is announced explicitly.
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "");
        NotifyOfPropertyChange(nameof(TitleBar));

        base.OnViewLoaded(view);
    }

    public void GoToUrl(object sender)
    {
        // The clicked TextBlock's own text is the target, launched with shell execute so the
        // system's default handler opens it; a failure is only logged.
        var link = ((TextBlock) sender).Text;
        try
        {
            Process.Start(new ProcessStartInfo {
                FileName = link,
                UseShellExecute = true });
        }
        catch (Exception e)
        {
            Logger.LogInformation("URL did not work. " + e.Message);
        }
    }

    public void ShowCreditsInfo()
    {
        try
        {
            var creditsFile = (AppDomain.CurrentDomain.BaseDirectory ?? ".") + "Credits.txt";
            string creditStr;
            LinkText = new ObservableCollection<CreditItem>();
            int count = 0;
            if (File.Exists(creditsFile))
            {
                creditStr = File.ReadAllText(creditsFile);

                // Entries alternate by position: even indexes are plain text and odd ones are
                // links, so "A_B_C" gives text A, link B, text C. A missing or empty file leaves
                // the list empty.
                foreach (Match match in regex.Matches(creditStr))
                {
                    LinkText.Add(new CreditItem{
                        Text = match.Value,
                        IsLink = count % 2 != 0 });
                    count++;
                }
            }
            else
            {
                creditStr = "Could not find credits file";
                Logger.LogInformation("{0} with name {1}" , creditStr, creditsFile);
            }
        }
        catch (Exception e)
        {
            // A read failure drops any entries already added, so the view shows either all credits
            // or none.
            LinkText.Clear();
            Logger.LogWarning("Could not get credits. " + e.Message);
        }

        // Raised even after a failure so the view rebinds to whichever collection instance
        // LinkText now holds.
        NotifyOfPropertyChange(nameof(LinkText));

        CreditsVisibility = Visibility.Hidden;
        GoBackVisibility = Visibility.Visible;
    }

    public void OnCopyText()
    {
        var text = "";
        foreach (var item in LinkText)
        {
            // Texts are joined with no separator, so the underscores that split the file are not
            // restored in the copied text.
            text += item.Text;
        }

        Clipboard.SetText(text);
    }

    // Popup menus are deliberately placed on the view so as to behave like normal menus
    // see https://stackoverflow.com/a/71041462
    public void OnPopup(object sender, RoutedEventArgs e)
    {
        var view = GetView() as FrameworkElement;
        if (view is null)
            return;

        // The menu is looked up by resource key on the view and opened at the mouse pointer; if
        // the view or the resource is missing, nothing happens.
        var menu = view.FindResource("PopupMenu") as ContextMenu;
        if (menu != null)
        {
            menu.PlacementTarget = sender as UIElement;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
        }
    }

    public string? Info
    {
        get
        {
            return _info;
        }
        set
        {
            _info = value;
            NotifyOfPropertyChange(() => Info);
        }
    }

    public Visibility CreditsVisibility
    {
        get =>  _creditsVisibility;
        set => Set(ref _creditsVisibility, value);
    }

    public Visibility GoBackVisibility
    {
        get =>  _goBackVisibility;
        set => Set(ref _goBackVisibility, value);
    }    

    protected override System.Threading.Tasks.Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
    {
        return base.OnInitializeAsync(cancellationToken);
    }

    public void Credits()
    {
        ShowCreditsInfo();
    }

    public void GoBack()
    {
        var sdkVersion = P1.ImageSdk.Sdk.GetVersion();
        // When the SDK's major version is zero, the SDK is shown by its build hash prefixed with
        // "#"; otherwise it is shown as major.minor.build.
        var lsVersionStr = (sdkVersion.Major == 0) ? "#" + P1.ImageSdk.Sdk.GetBuildHash() :
            $"{sdkVersion.Major}.{sdkVersion.Minor}.{sdkVersion.Build}";
        Info = $"iX Process\n\nVersion: {AppVersion} Build: {BuildNumber} {Copyright}\nImageSDK - {lsVersionStr}";
        CreditsVisibility = Visibility.Visible;
        GoBackVisibility = Visibility.Hidden;
    }

    public void OnReturn()
    {
        TryCloseAsync();
    }

    public TitleBarViewModel TitleBar { get; private set; }
    public string AppVersion { get; private set; }
    public string BuildNumber { get; private set; }
    public string Copyright { get; private set; }

}
