/*
 * Runs the two-tab create-project window and passes the window's Info, Help, Create and Cancel
 * actions on to whichever tab is selected. The constructor builds the flight tab and the
 * images-and-EO tab. It then restores the selection from the shared `selectedTabNo` event, and the
 * `SelectedTab` setter writes every later change back to that event. A hook added once the native
 * window exists marks non-client double-clicks as handled. The flight tab's `ProjectCreated`
 * notification is re-raised to outside listeners as `OnIxFlightProjectCreated`.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.ImportFormats;
using iXProcess.UiCommon;
using iXProcess.UiProject.ImageProject;
using iXProcess.UiProject.IxFlightProject;
using DalveRix.DataEvents;
using DalveRix.Logging;
using ObvoNo.Model;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.Collections.ObjectModel;

using System.Windows.Interop;
using System.Windows.Threading;

namespace iXProcess.UiProject;

internal class CreateProjectWindowViewModel : UiWindow
{

    /// <summary>
    /// Raised with the flight tab's view model whenever that tab reports a created project, relayed
    /// through `IxFlightProjectCreated`.
    /// </summary>
    public event Action<CreateIxFlightProjectViewModel> OnIxFlightProjectCreated;
    public ObservableCollection<CreateProjectTab> Tabs { get; } = [];
    private readonly IWindowManager _windowManager;
    private readonly Dispatcher _dispatcher;
    private readonly IPreviewKeyboardHandler _keyboardHandler;
    private CreateProjectTab _selectedTab;
    /// <summary>
    /// Shared selected-tab number: the constructor reads it to pick the starting tab, and the
    /// `SelectedTab` setter overwrites it on every change.
    /// </summary>
    private DataEvent<int> _selectedTabNo;
    private readonly CreateIxFlightProjectViewModel _createIxFlightProjectViewModel;
    private readonly CreateImageProjectViewModel _createImageProjectViewModel;
    public CreateProjectWindowViewModel(
        IPreviewKeyboardHandler keyboardHandler,
        IWindowManager windowManager,
        IProjectFileValidator projectFileValidator,
        Dispatcher dispatcher,
        ImportFormatManager importFormatManager,
        ProjectEventGroup projectEventGroup,
        UiConfigurationEventGroup uiConfigurationEventGroup,
        DataEvent<int> selectedTabNo)
    : base("Create Project", "Create Project", keyboardHandler)
    {
        _keyboardHandler = keyboardHandler;
        _windowManager = windowManager;
        _dispatcher = dispatcher;
        _selectedTabNo = selectedTabNo;

        // The post-increment gives the flight tab 0 and the image tab 1. The tabs are then added
        // in that same order, so each `TabNo` equals its index in `Tabs`, which the
        // `Tabs[selectedTabNo.Data]` lookup relies on.
        int tabNo = 0;
        _createIxFlightProjectViewModel = new CreateIxFlightProjectViewModel(tabNo++)
        {
            Header = "From iX Flight Pro Flight",
            ToolTip = "Create a project from a images captured using iX Flight Pro"
        };
        _createIxFlightProjectViewModel.ProjectCreated += IxFlightProjectCreated;


        _createImageProjectViewModel = new CreateImageProjectViewModel(
            tabNo,
            keyboardHandler,
            windowManager,
            projectFileValidator,
            dispatcher,
            importFormatManager,
            projectEventGroup,
            uiConfigurationEventGroup)
        {
            Header = "From Images & EO",
            ToolTip = "Create a project from images and EO files"
        };

        Tabs.Add(_createIxFlightProjectViewModel);
        Tabs.Add(_createImageProjectViewModel);
        // A stored number beyond the tab list falls back to the first tab; for example, 2 with two
        // tabs becomes 0.
        if (selectedTabNo.Data >= Tabs.Count)
        {
            selectedTabNo.Data = 0;
        }
        // Assigning through the property, not the field, raises change notification and writes the
        // number back to `selectedTabNo`.
        SelectedTab = Tabs[selectedTabNo.Data];
    }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is CreateProjectWindowView window)
        {
            // The native handle exists only after `SourceInitialized`, so the message hook is
            // installed from that event rather than here.
            window.SourceInitialized += myClass_SourceInitialized;
        }
    }

    private void myClass_SourceInitialized(object sender, EventArgs e)
    {
        IntPtr HWND = new WindowInteropHelper(Window).Handle;
        HwndSource MyWindow = HwndSource.FromHwnd(HWND);
        MyWindow.AddHook(WndProc);
    }

    /// <summary>
    /// 0xA3 is the Win32 message for a left-button double-click in the non-client area, such as the
    /// title bar.
    /// </summary>
    private int WM_NCLBUTTONDBLCLK => 0xA3;

    /// <summary>
    /// Only sets `handled` for the non-client double-click, so default handling of that message is
    /// skipped; the return value is always zero and all other messages pass through untouched.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        IntPtr Result = IntPtr.Zero;

        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true;
        }

        return Result;
    }

    protected override void OnViewLoaded(object view)
    {
        // The title bar's close action clears the selected tab's data before closing, the same as
        // `OnCancel`.
        TitleBar = new TitleBarViewModel(this, () => { ClearData(); TryCloseAsync(); }, IsCancelVisible: false, CancelTooltip: "");

        NotifyOfPropertyChange(nameof(TitleBar));
        base.OnViewLoaded(view);
    }

    private void ClearData()
    {
        SelectedTab.ClearData();
    }

    private void IxFlightProjectCreated(CreateIxFlightProjectViewModel model)
    {
        OnIxFlightProjectCreated?.Invoke(model);
    }

    public void OnInfo()
    {
        SelectedTab.OnInfo();
    }

    public void OnHelp()
    {
        SelectedTab.OnHelp();
    }
    public void OnCancel()
    {
        ClearData();
        TryCloseAsync();
    }

    /// <summary>
    /// Unlike cancel, create does not clear the tab's data; it lets the tab act first and then
    /// requests the close.
    /// </summary>
    public void OnCreate()
    {
        SelectedTab.OnCreate();
        Logger.LogDebug("Create project");

        TryCloseAsync();


    }

    public TitleBarViewModel TitleBar { get; private set; }

    public CreateProjectTab SelectedTab
    {
        get => _selectedTab;
        set
        {
            Set(ref _selectedTab, value, nameof(SelectedTab));
            _selectedTabNo.Data = _selectedTab.TabNo;
        }
    }

    public CreateIxFlightProjectViewModel CreateIxFlightProjectViewModel => _createIxFlightProjectViewModel;
    public CreateImageProjectViewModel CreateImageProjectViewModel => _createImageProjectViewModel;
}
