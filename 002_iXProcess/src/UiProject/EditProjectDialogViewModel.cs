/*
 * Edits a loaded standard project's flight-plan path, mission selection and image search paths.
 * Flight-plan path events store the path in absolute form, falling back to the raw value if it
 * cannot be resolved. Project-loaded events for standard projects rebuild the mission list and the
 * path rows. Missions come from the folders found for the flight plan. Each is pre-selected if it
 * matches one of the project's mission folders and is paired with an execution whose plan name
 * equals its title. The path rows keep a running `index` in step with `Paths.Count` so remove
 * handlers attach to the right row. `OnCreate` closes, raises `ProjectUpdated` and reloads the
 * paths.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.Project;
using iXProcess.UiCommon;
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiProject;

internal class EditProjectDialogViewModel : UiWindow, IDataEventHandler
{
    private enum EventId
    {
        kFlightPlanPath,
        kProjectLoaded
    }


    public delegate void ProjectUpdatedDelegate(EditProjectDialogViewModel model);

    /// <summary>
    /// Starts with an empty handler, so raising the event with no subscribers does nothing.
    /// </summary>
    public event ProjectUpdatedDelegate ProjectUpdated = (a) => { };

    private string _flightPlanPath = "";
    public string FlightPlanPath
    {
        get => _flightPlanPath;
        set
        {
            Set(ref _flightPlanPath, value, nameof(FlightPlanPath));
        }
    }

    private ProjectEventGroup _projectEventGroup;
    private ProjectManager _projectManager;
    private DataEventDispatcher _dispatcher;

    public TitleBarViewModel TitleBar { get; private set; }

    private BindableCollection<MissionItem> _missionItems = [];

    public BindableCollection<MissionItem> MissionItems
    {
        get => _missionItems;
        set
        {
            Set(ref _missionItems, value, nameof(MissionItems));
        }
    }
    private bool _showMissions;

    /// <summary>
    /// The setter raises no change notification itself; it only reapplies the flag to missions that
    /// have no logged images.
    /// </summary>
    public bool ShowMissions
    {
        get => _showMissions;
        set
        {
            _showMissions = value;
            UpdateMissionsWithoutImages();
        }
    }

    public BindableCollection<UiShowInFolder.UiShowInFolderViewModel> Paths { get; private set; }
    /// <summary>
    /// Tracks the number of rows in `Paths`. `OnAdd` and `GetPaths` use it as the position of the
    /// newly added row, and `RemovePath` decrements it only when a row is actually removed.
    /// </summary>
    private int index;

    public EditProjectDialogViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectEventGroup projectEventGroup,
        ProjectManager projectManager)
        : base("Edit Project", "Edit Project", keyboardHandler)
    {
        _projectEventGroup = projectEventGroup;
        _projectManager = projectManager;

        Paths = new();

        _dispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);

        _projectEventGroup.FlightPlanPath.Subscribe(_dispatcher, (int)EventId.kFlightPlanPath);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kProjectLoaded);
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kFlightPlanPath:
                try
                {
                    // For other project types the path is left unchanged, though change
                    // notification is still raised below.
                    if (_projectManager.ProjectType == ProjectType.StandardProject)
                    {
                        FlightPlanPath = Path.GetFullPath(_projectEventGroup.FlightPlanPath.Data);
                    }
                }
                catch (Exception ex)
                {
                    // An empty or invalid path makes `GetFullPath` throw; the raw value is then
                    // kept as-is.
                    Logger.LogWarning($"Could not get full path for {_projectEventGroup.FlightPlanPath.Data}. {ex.Message}");
                    FlightPlanPath = _projectEventGroup.FlightPlanPath.Data;
                }
                NotifyOfPropertyChange(nameof(FlightPlanPath));
                break;
            case EventId.kProjectLoaded:
                // Both conditions are required; unloading the project leaves the missions and
                // paths as they were.
                if (_projectEventGroup.IsProjectLoaded.Data && _projectManager.ProjectType == ProjectType.StandardProject)
                {
                    // `GetMissions` reads the currently stored `FlightPlanPath`, so it reflects
                    // the last flight-plan event handled.
                    GetMissions();
                    GetPaths();
                }

                break;
        }
    }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is EditProjectDialogView window)
        {
            window.SourceInitialized += myClass_SourceInitialized;
        }
    }
    private void myClass_SourceInitialized(object sender, EventArgs e)
    {
        IntPtr HWND = new WindowInteropHelper(Window).Handle;
        HwndSource MyWindow = HwndSource.FromHwnd(HWND);
        MyWindow.AddHook(WndProc);
    }
    private int WM_NCLBUTTONDBLCLK => 0xA3;

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true;
        }
        return IntPtr.Zero;
    }

    protected override void OnViewLoaded(object view)
    {
        TitleBar = new TitleBarViewModel(this, () => { TryCloseAsync(); }, IsCancelVisible: false, CancelTooltip: "");

        NotifyOfPropertyChange(nameof(TitleBar));
        base.OnViewLoaded(view);
    }

    #region UI Actions

    /// <summary>
    /// `TryCloseAsync` is not awaited, so the `ProjectUpdated` handlers and the path reload run
    /// right after the close is requested.
    /// </summary>
    public void OnCreate()
    {
        TryCloseAsync();
        ProjectUpdated?.Invoke(this);
        GetPaths();

    }

    public void OnCancel()
    {
        TryCloseAsync();

    }

    /// <summary>
    /// The last remaining row is never removed. For example, with two rows, removing one leaves a
    /// single row, whose remove button is then disabled.
    /// </summary>
    public void RemovePath(string path)
    {
        if (Paths.Count > 1)
        {
            Paths.Remove(Paths.First(p => p.Path == path));
            index--;
        }
        if (Paths.Count == 1)
        {
            Paths[0].EnableRemove = false;
        }
    }

    public void OnAdd()
    {
        // A new empty row; its remove handler is attached through `index`, which at this point is
        // the new row's position.
        Paths.Add(new UiShowInFolder.UiShowInFolderViewModel("", "", true));
        Paths[index].OnRemovePath += RemovePath;
        index++;
        // With a second row present, the first row becomes removable again.
        if (Paths.Count >= 2)
        {
            Paths[0].EnableRemove = true;
        }
    }

    /// <summary>
    /// Rebuilds the rows from the project's image search paths, skipping empty strings.
    /// </summary>
    public void GetPaths()
    {
        Paths.Clear();
        index = 0;
        foreach (string path in _projectManager.ImageSearchPathPC)
        {
            if (path != "")
            {
                Paths.Add(new UiShowInFolder.UiShowInFolderViewModel("", path, true));
                Paths[index].OnRemovePath += RemovePath;
                index++;
            }
        }
        // With no usable paths, one empty, non-removable row is added, so the list is never empty.
        if (Paths.Count == 0)
        {
            Paths.Add(new UiShowInFolder.UiShowInFolderViewModel("", "", true));
            Paths[0].OnRemovePath += RemovePath;
            Paths[0].EnableRemove = false;
            index++;
        }
    }

    #endregion
    private void GetMissions()
    {
        // Shows a busy cursor until it is disposed at the end of this method.
        var busyCursor = new UiBusyCursor();
        MissionItems.Clear();
        List<string> missionFolders = FlightPlanReader.FindMissionFoldersForFlightPlan(FlightPlanPath);
        List<string> checkedMissionFolders = _projectManager.MissionFolders;

        foreach (var folder in missionFolders)
        {

            // Each item starts with a placeholder title. Executions are later matched on the
            // item's `Title` against `PlanName`.
            string title = "Loading..";
            MissionItem item = new MissionItem(folder, title);
            foreach (string f in checkedMissionFolders)
            {
                try
                {
                    // Exact string comparison of the resolved stored folder with the found folder;
                    // paths that differ in case or form do not match.
                    if (Path.GetFullPath(f) == folder)
                    {
                        item.IsSelected = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"Could not check if {f} should be selected. {ex.Message}");
                }

            }
            MissionItems.Add(item);
        }

        List<MissionExecution> usedMissions = _projectManager.MissionExecutions;
        List<MissionExecution> unusedMissions = _projectManager.UnusedMissionExecutions;
        // Used executions are assigned first and unused ones second, so when both lists hold the
        // same plan name, the unused execution is the one kept.
        foreach (var mission in usedMissions)
        {
            MissionItem item = MissionItems.FirstOrDefault(m => m.Title == mission.PlanName);
            if (item != null)
            {
                item.Mission = mission;
            }
        }
        foreach (var mission in unusedMissions)
        {
            MissionItem item = MissionItems.FirstOrDefault(m => m.Title == mission.PlanName);
            if (item != null)
            {
                item.Mission = mission;
            }
        }
        // Applies the current `ShowMissions` value to the freshly loaded items.
        UpdateMissionsWithoutImages();
        busyCursor.Dispose();
    }

    private void UpdateMissionsWithoutImages()
    {
        foreach (var mission in MissionItems)
        {
            // Items without a Mission are skipped; only missions without logged images follow the
            // ShowMissions flag, and others keep their HasImages value.
            if (mission.Mission != null && mission.Mission.LoggedImages.Count == 0)
            {
                mission.HasImages = ShowMissions;
            }
        }
    }

}
