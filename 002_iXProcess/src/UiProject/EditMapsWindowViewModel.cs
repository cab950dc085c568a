/*
 * Lets the user edit the project's list of map source files and hand the final list back to the
 * caller. Maps-loaded and project-loaded events arrive through a `DataEventDispatcher` and go to
 * `HandleDataEvent`. That handler rebuilds the list from `ProjectManager.MapSourceFiles` when maps
 * finish loading and empties it when the project unloads. Browsing adds files, replacing any entry
 * with the same base name, and `OnClearSelected` drops the checked rows. `OnUpdate` raises
 * `MapsUpdated` with the current file names and closes. A native hook marks non-client
 * double-clicks as handled.
 */
using Caliburn.Micro;

using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiCommon;

using DalveRix.DataEvents;

using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;

namespace iXProcess.UiProject;

internal class EditMapsWindowViewModel: UiWindow, IDataEventHandler
{
    /// <summary>
    /// Receives the file names in list order, including manual additions and removals made in the
    /// dialog.
    /// </summary>
    public event Action<List<string>> MapsUpdated;

    public TitleBarViewModel TitleBar { get; private set; }
    private ProjectEventGroup _projectEventGroup;
    private ProjectManager _projectManager;
    private DataEventDispatcher _dispatcher;
    /// <summary>
    /// The numeric values serve as the subscription client ids, which `HandleDataEvent` casts back
    /// to tell the two events apart.
    /// </summary>
    private enum EventId
    { kMapsLoaded, kProjectLoaded};

    public EditMapsWindowViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectEventGroup projectEventGroup, ProjectManager projectManager) :
        base("EditMaps", "Edit Maps", keyboardHandler)
    {
        _projectEventGroup = projectEventGroup;
        _projectManager = projectManager;

        // Uses the dispatcher of the thread running this constructor.
        _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);

        _projectEventGroup.IsMapsLoaded.Subscribe(_dispatcher, (int)EventId.kMapsLoaded);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kProjectLoaded);
    }
    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is EditMapsWindowView window)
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

    public void OnClose()
    {
        TryCloseAsync();
    }

    public void OnUpdate()
    {
      
        // The list is passed to listeners before the close is requested.
        MapsUpdated?.Invoke(MapSourceList.Select(m => m.FileName).ToList());
        TryCloseAsync();
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kMapsLoaded:
                // Only a true maps-loaded flag rebuilds the list; a false flag leaves the current
                // entries in place.
                if (_projectEventGroup.IsMapsLoaded.Data)
                {
                    MapSourceList.Clear();
                    foreach (string mapFile in _projectManager.MapSourceFiles)
                    {
                        // `GetFullPath` resolves relative paths against the current working
                        // directory, so each stored entry is absolute.
                        var fullPath = System.IO.Path.GetFullPath(mapFile);
                        MapSourceList.Add(new(fullPath));
                    }
                    NotifyOfPropertyChange(() => MapSourceList);
                }
                break;
            case EventId.kProjectLoaded:
                // Loading a project does not fill the list; that waits for the maps-loaded event.
                // Only unloading clears it.
                if (!_projectEventGroup.IsProjectLoaded.Data)
                {
                    MapSourceList.Clear();
                }
                break;
        }
    }

    public void OnClearSelected()
    {
        // Enumerates a copy, because removing items from the collection being enumerated would
        // throw.
        foreach (MapSourceItem mapsource in new BindableCollection<MapSourceItem>(MapSourceList))
        {
            if (mapsource.IsChecked)
            {
                MapSourceList.Remove(mapsource);
            }
        }
        NotifyOfPropertyChange(nameof(MapSourceList));
    }

    private BindableCollection<MapSourceItem> _mapSourceList = [];
    public BindableCollection<MapSourceItem> MapSourceList
    {
        get => _mapSourceList;
        set
        {
            Set(ref _mapSourceList, value, nameof(MapSourceList));
        }
    }

    public void OnBrowseMapFilePaths()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Select a map files",
            Filter = "Map files (*.shp;*.tif)|*.shp;*.tif",
            Multiselect = true

        };
        // Cancelling the dialog adds nothing.
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            List<string> mapFiles = dialog.FileNames.ToList();

            AddMapFile(mapFiles);
        }
    }

    /// <summary>
    /// Appends each chosen file and removes an existing entry with the same base name first.
    /// </summary>
    private void AddMapFile(List<string> list)
    {
        foreach (var mapFile in list)
        {
            // Matching ignores folder and extension. For example, an existing `C:\a\roads.shp` is
            // replaced by a new `D:\b\roads.tif`, and the new entry goes to the end of the list.
            // Two picked files with the same base name also replace each other, so the later one
            // wins.
            if (MapSourceList.Any(m => Path.GetFileNameWithoutExtension(m.FileName) == Path.GetFileNameWithoutExtension(mapFile)))
            {
                var oldFile = MapSourceList.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m.FileName) == Path.GetFileNameWithoutExtension(mapFile));
                MapSourceList.Remove(oldFile);
            }
            MapSourceList.Add(new(mapFile));
        }
    }

}
