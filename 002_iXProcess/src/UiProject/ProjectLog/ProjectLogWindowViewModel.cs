/*
 * Window that hosts a UiProjectLogViewModel in one of two modes. The three-argument constructor
 * follows a live project. New log entries and entry lists from the project log are forwarded to
 * the child, and project-loaded changes clear or filter it. The one-argument constructor gives a
 * "Detailed Log" window with no project, whose child gets nulls and never receives events. The
 * window suppresses title-bar double-click through a Win32 message hook.
 */
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System.Windows.Interop;
using System.Windows.Threading;

namespace iXProcess.UiProject.ProjectLog;

class ProjectLogWindowViewModel : UiWindow, IDataEventHandler
{
    enum EventId
    {
        kIsProjectLoadedEvent,
    }

    /// <summary>
    /// This stays null when the one-argument constructor is used, and HandleDataEvent checks for
    /// that.
    /// </summary>
    readonly ProjectEventGroup _projectEventGroup = null!;
    public ProjectLogWindowViewModel(
        IPreviewKeyboardHandler keyboardHandler,
        ProjectManager projectManager,
        ProjectEventGroup projectEventGroup
    ) : base("ProjectLogWindow", "Project Log", keyboardHandler)
    {
        projectManager.ProjectLog.OnNewEntry += OnUpdateEntry;
        projectManager.ProjectLog.OnNewEntryList += OnUpdateList;
        _projectEventGroup = projectEventGroup;
        // Data events are queued onto the dispatcher of the constructing thread at Send priority,
        // so HandleDataEvent runs on that thread.
        var d = new DataEventDispatcher(this,
            Dispatcher.CurrentDispatcher,
            DispatcherPriority.Send);
        projectEventGroup.IsProjectLoaded.Subscribe(d, (int)EventId.kIsProjectLoadedEvent);
        UiProjectLogViewModel = new UiProjectLogViewModel(projectManager,
            projectEventGroup);
    }

    public ProjectLogWindowViewModel(
        IPreviewKeyboardHandler keyboardHandler
    ) : base("ProjectCreateLogWindow", "Detailed Log", keyboardHandler)
    {
        // Without a project manager or event group, entries reach the child only through code that
        // calls it directly.
        UiProjectLogViewModel = new UiProjectLogViewModel(null, null);
    }

    protected override void OnViewAttached(object view, object context) {
        base.OnViewAttached(view, context);
        if (view is ProjectLogWindowView wv) wv.SourceInitialized += myClass_SourceInitialized;
    }

    void myClass_SourceInitialized(object? sender, EventArgs e) {
        var helper = new WindowInteropHelper(Window);
        var source = HwndSource.FromHwnd(helper.Handle);
        source?.AddHook(WndProc);
    }

    int WM_NCLBUTTONDBLCLK => 0x00a3;

    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
        if (msg == WM_NCLBUTTONDBLCLK) handled = true;

        return IntPtr.Zero;
    }


    protected override void OnViewLoaded(object view) {
        TitleBar = new TitleBarViewModel(this, () => { _ = TryCloseAsync(); }, false);
        NotifyOfPropertyChange("TitleBar");
        base.OnViewLoaded(view);
    }

    public void OnClose() {
        _ = TryCloseAsync();
    }

    void OnUpdateEntry(object? o, LogEntry? e) => UiProjectLogViewModel.AddLogEntry(e);
    void OnUpdateList(object? o, List<LogEntry> list) => UiProjectLogViewModel.AddLogEntryList(list);

    public void HandleDataEvent(int clientId, DataEventBase dataEvent) {
        // if the project group is not found,
        // no project is loaded.
        // for example we are at the main window
        if (_projectEventGroup == null) return;
        // When the project is unloaded the list is emptied. When it is loaded, the camera entry
        // filter is applied to the entries already held.
        if (clientId == (int)EventId.kIsProjectLoadedEvent) {
            if (!_projectEventGroup.IsProjectLoaded.Data) {
                UiProjectLogViewModel.ClearEntries();
                return;
            }
            UiProjectLogViewModel.FilterCameraEntries();
        }
    }

    public UiProjectLogViewModel UiProjectLogViewModel { get; set; }

    // View bindings

    public TitleBarViewModel TitleBar { get; private set; } = null!;
}
