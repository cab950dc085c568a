/*
 * Dialog view model for pointing an existing project at a moved flight plan folder. The caller
 * sets OldPath, the project location, and OnOpenProject before the dialog is shown. The user picks
 * a folder in the FlightPlan child, and PathChanged stores it as NewPath. OnCreate reads the
 * project from OldPath and rebuilds its mission, map and flight plan paths against NewPath. It
 * writes the project back, then either opens it through OnOpenProject and closes, or shows an
 * error popup.
 */
#nullable enable
using System.IO;
using System.Windows.Interop;
using iXProcess.Project;
using iXProcess.UiShowInFolder;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiProject;

internal class NewProjectPathViewModel : UiWindow {
    readonly ProjectManager _projectManager;
    string? _oldPath;

    public NewProjectPathViewModel(IPreviewKeyboardHandler keyboardHandler,
        ProjectManager projectManager) : base("Edit Project Path",
        "Edit Project Path",
        keyboardHandler) {
        _projectManager = projectManager;
        FlightPlan = new UiShowInFolderViewModel("Flight Plan Folder:", "", false);
        FlightPlan.OnPathChanged += PathChanged;
    }

    protected override void OnViewAttached(object view, object context) {
        base.OnViewAttached(view, context);
        // The window handle exists only after SourceInitialized, so the message hook is attached
        // there.
        if (view is NewProjectPathView newProjectView) newProjectView.SourceInitialized += myClass_SourceInitialized;
    }

    void myClass_SourceInitialized(object? sender, EventArgs e) {
        var helper = new WindowInteropHelper(Window);
        var source = HwndSource.FromHwnd(helper.Handle);
        source?.AddHook(WndProc);
    }

    int WM_NCLBUTTONDBLCLK => 0x00a3;

    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
        // Marking a non-client double-click as handled skips the window's default reaction to
        // double-clicking the title bar.
        if (msg == WM_NCLBUTTONDBLCLK) handled = true;

        return IntPtr.Zero;
    }


    protected override void OnViewLoaded(object view) {
        TitleBar = new TitleBarViewModel(this, () => { _ = TryCloseAsync(); }, false);
        NotifyOfPropertyChange("TitleBar");
        base.OnViewLoaded(view);
    }

    public void OnCreate() {
        var projectData = ProjectDataSerializer.Read(_oldPath);
        var missionFolders = FlightPlanUtils.FlightPlanReader.FindMissionFoldersForFlightPlan(NewPath);
        var result = false;
        try {
            // If the new folder has no mission folders, nothing is written and result stays false,
            // so the error popup is shown.
            if (missionFolders.Count > 0) {
                var list = new List<string>();
                foreach (var mission in missionFolders) {
                    // Missions are matched by folder name only. An old "..\Plan\M1" matches a new
                    // "D:\New\M1". New missions not already in the project are dropped, and so are
                    // project missions that have no match.
                    if (projectData.MissionFolders.Any(m => Path.GetFileName(m) == Path.GetFileName(mission))) {
                        // Absolute paths are stored relative to OldPath, which is treated as a
                        // directory. With OldPath "D:\Proj", "D:\New\M1" becomes "..\New\M1".
                        if (Path.IsPathFullyQualified(mission) && 
                            Path.IsPathRooted(mission))
                            list.Add(Path.GetRelativePath(_oldPath, mission));
                        else
                            list.Add(mission);
                    }
                }
                projectData.MissionFolders.Clear();
                projectData.MissionFolders.AddRange(list);

                var fileList =new List<string>();
                foreach (var mapFile in projectData.MapSourceFiles) {
                    // Each map file is assumed to sit directly in NewPath under its old file name.
                    var path = NewPath + "\\" + Path.GetFileName(mapFile);
                    if (Path.IsPathFullyQualified(path) && 
                        Path.IsPathRooted(path))
                        fileList.Add(Path.GetRelativePath(_oldPath, path));
                    else
                        fileList.Add(path);
                }
                projectData.MapSourceFiles.Clear();
                projectData.MapSourceFiles.AddRange(fileList);

                projectData.FlightPlanFolder = NewPath;
                if (Path.IsPathFullyQualified(NewPath) && 
                    Path.IsPathRooted(NewPath))
                    projectData.FlightPlanFolder = Path.GetRelativePath(_oldPath, NewPath);
                // Success depends on Write's return value. An exception in the block is only
                // logged and leaves result false.
                result = ProjectDataSerializer.Write(_oldPath, projectData);
            }
        }
        catch (Exception e) {
            DalveRix.Logging.Logger.LogWarning($"Could not open project {e.Message}");
        }

        if (result) {
            OnOpenProject(_oldPath);
            FlightPlan.Path = ""; // erase path to not persist
            _ = TryCloseAsync();
        }
        else {
            FlightPlan.Path = "";
            PopupMessage.ShowOK(-1,
                "Open Project",
                "Could not open project.\nThe path to the flight plan folder might be wrong.",
                () => { _ = TryCloseAsync(); },
                Window);
        }
    }

    public void OnCancel() {
        FlightPlan.Path = "";
        _ = TryCloseAsync();
    }

    public void PathChanged(string path) {
        NewPath = path;
        NotifyOfPropertyChange(() => EnableUpdateProject);
    }

    /// <summary>
    /// This is refreshed from PathChanged, which runs whenever the folder picker reports a new
    /// path.
    /// </summary>
    public bool EnableUpdateProject => FlightPlan.Path != "";
    public Action<string> OnOpenProject { get; set; }
    public string NewPath { get; set; }
    public string OldPath {
        get => _oldPath;
        set {
            Set(ref _oldPath, value);
            // The prompt text is derived from the old path each time OldPath is set.
            Message = $"Could not find flight plan folder used by: {_oldPath}";
            NotifyOfPropertyChange(() => Message);
        }
    }

    public string Message { get; set; }
    public UiShowInFolderViewModel FlightPlan { get; set; }
    // View bindings

    public TitleBarViewModel TitleBar { get; private set; }
}
