/*
 * A settings dialog that restores, imports or exports groups of stored settings, depending on the
 * mode chosen at construction. The constructor fills OptionList with one checkbox per storage
 * group and sets the initial checks from the mode's default flag. Each action first checks that at
 * least one option is ticked. It then turns the options into a name-to-enabled map, passes that
 * map and the storage's event list to the shared storage file object, and reports the outcome
 * through Message and CloseButton. Once the window handle exists, a message hook stops the title
 * bar from responding to double-clicks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiSettings.ImportExport;

class ImportExportViewModel : UiWindow
{
    public enum DialogType
    {
        Restore,
        Import,
        Export
    }
    
    public BindableCollection<OptionViewModel> OptionList { get; private set; } = new();
    public string HeadlineText { get; private set; }

    /// <summary>
    /// Fixed for the dialog's lifetime; it decides which of the three Visibility properties below
    /// is Visible and so which action button the view shows.
    /// </summary>
    private DialogType _dialogType;
    public Visibility IsRestoreToDefaultEnabled { get; private set; } = Visibility.Collapsed;
    public Visibility IsImportEnabled { get; private set; } = Visibility.Collapsed;
    public Visibility IsExportEnabled { get; private set; } = Visibility.Collapsed;

    /// <summary>
    /// Bound status text shown to the user after an action; set to the success or failure text of
    /// the last restore, import or export.
    /// </summary>
    private string _message = "Result";

    public string Message
    {
        get => _message;
        set { Set(ref _message, value); }
    }

    /// <summary>
    /// The dismiss button reads "Cancel" until any action finishes, then "Close" whether the action
    /// succeeded or failed.
    /// </summary>
    private string _closeText = "Cancel";

    public string CloseButton
    {
        get => _closeText;
        set { Set(ref _closeText, value); }
    }

    private string _popupWindowTitle = "";
    private TriggerEvent _restoreWindowsEvent;
    /// <summary>
    /// Only set in Restore mode; stays null for Import and Export, which is why OnRestoreToDefault
    /// checks it before signalling.
    /// </summary>
    private OptionViewModel _restoreWindowsOption;

    public TitleBarViewModel TitleBar { get; private set; }

    private DataEventStorage _storage;
    /// <summary>
    /// Tags files with the application name and the current major, minor and build version; Export
    /// passes a version-enforcement setting alongside this.
    /// </summary>
    private DataEventStorageFile _storageFile = new("iXProcess", DalveRix.Utils.SemanticVersion.Version.Major, DalveRix.Utils.SemanticVersion.Version.Minor, DalveRix.Utils.SemanticVersion.Version.Build);

    public ImportExportViewModel(DataEventStorage storage, DialogType dialogType, IPreviewKeyboardHandler keyboardHandler, TriggerEvent restoreWindowsEvent = null)
        : base("Window", dialogType.ToString(), keyboardHandler)
    {
        _storage = storage;
        _dialogType = dialogType;
        _restoreWindowsEvent = restoreWindowsEvent;

        switch (_dialogType)
        {
            case DialogType.Restore:
                IsRestoreToDefaultEnabled = Visibility.Visible;
                HeadlineText = "Select Groups of Settings to Restore:";
                _popupWindowTitle = "Restore Settings To Default";
                // This pseudo-group is not a storage group and starts unticked; it is listed first
                // and also appears in the map handed to RestoreToDefault.
                _restoreWindowsOption = new OptionViewModel("Window Sizes And Positions", "", false);
                OptionList.Add(_restoreWindowsOption);

                foreach(var item in _storage.GroupList)
                {
                    OptionList.Add(new OptionViewModel(item.Key, item.Value.Description, item.Value.IncludeInRestoreDefault));
                }

                break;

            case DialogType.Import:
                IsImportEnabled = Visibility.Visible;
                HeadlineText = "Select Groups of Settings to Import:";
                _popupWindowTitle = "Import";

                foreach(var item in _storage.GroupList)
                {
                    OptionList.Add(new OptionViewModel(item.Key, item.Value.Description, item.Value.IncludeInImportDefault));
                }
                break;

            case DialogType.Export:
                IsExportEnabled = Visibility.Visible;
                HeadlineText = "Select Groups of Settings to Export:";
                _popupWindowTitle = "Export";

                foreach(var item in _storage.GroupList)
                {
                    OptionList.Add(new OptionViewModel(item.Key, item.Value.Description, item.Value.IncludeInExportDefault));
                }
                break;
        }
    }

    /// <summary>
    /// The handler is attached here because the native window handle does not exist until
    /// SourceInitialized fires, and the hook needs that handle.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is ImportExportView dialog)
        {
            dialog.SourceInitialized += new EventHandler(myClass_SourceInitialized);
        }
    }

    private void myClass_SourceInitialized(object sender, EventArgs e)
    {
        // Window is the inherited window reference; by this point it has an HWND, so an HwndSource
        // can be found for it.
        var source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Window).Handle);
        source.AddHook(WndProc);
    }

    private int WM_NCLBUTTONDBLCLK => 0xA3;

    /// <summary>
    /// Swallows non-client left double-clicks, such as on the caption, so the default handling that
    /// maximizes or restores the window never runs; every other message passes through untouched.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true; // we took care of this, don't call DefWndProc
        }

        return IntPtr.Zero;
    }

    protected override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        Message = ""; // we need to reset the text field so it can updates on every activation of the window
        return base.OnActivateAsync(cancellationToken);
    }

    protected override void OnViewLoaded(object view)
    {
        // Built on load rather than in the constructor; the property change notification lets the
        // already-bound view pick up the new title bar, whose close button runs TryCloseAsync.
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "")
        {
            MinimizeButtonVisibility = Visibility.Collapsed
        };

        NotifyOfPropertyChange(nameof(TitleBar));

        base.OnViewLoaded(view);
    }

    public void OnReturn() {
        _ = TryCloseAsync();
    }

    /// <summary>
    /// Keys are option names and values are tick states, unticked ones included; Dictionary.Add
    /// throws if two options share a name.
    /// </summary>
    private Dictionary<string, bool> GetGroupList()
    {
        var result = new Dictionary<string, bool>();
        
        foreach(var item in OptionList)
        {
            result.Add(item.OptionName, item.IsEnabled);
        }

        return result;
    }

    /// <summary>
    /// Returns true at the first ticked option; otherwise it shows a popup asking for a selection,
    /// so callers only need to return when it is false.
    /// </summary>
    private bool IsAnyGroupSelected()
    {
        foreach(var item in OptionList)
        {
            if (item.IsEnabled)
            {
                return true;
            }
        }

        PopupMessage.Show(-1, _popupWindowTitle, "Please select at least one group", Window);
        return false;
    }

    public void OnRestoreToDefault()
    {
        if (!IsAnyGroupSelected())
        {
            return;
        }

        // The window-layout reset is signalled before the storage restore and is not affected by
        // whether that restore succeeds.
        if((_restoreWindowsOption != null) && _restoreWindowsOption.IsEnabled)
        {
            _restoreWindowsEvent.Signal();
        }

        if (_storageFile.RestoreToDefault(_storage.DataEventList, GetGroupList()))
        {
            Message = "Settings successfully restored to default";
            CloseButton = "Close";
        }
        else
        {
            Message = "Restore to default failed";
            CloseButton = "Close";
        }
    }

    public void OnImport()
    {
        if (!IsAnyGroupSelected())
        {
            return;
        }

        // Holding either Ctrl key at click time passes includeDedicatedFolders to Import; the keys
        // are read before the file dialog opens and takes focus.
        var includeDedicatedFolders = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);

        using System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
        openFileDialog.FileName = "iXProcessSettings.set";
        openFileDialog.Title = "Import Settings";
        openFileDialog.Filter = "Settings file (*.set)|*.set";

        // Cancelling the picker leaves Message and CloseButton unchanged.
        if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        string pathToFile = openFileDialog.FileName;

        if (_storageFile.Import(_storage.DataEventList, pathToFile, GetGroupList(), includeDedicatedFolders))
        {
            Message = "Settings successfully imported from:\n" + pathToFile;
            CloseButton = "Close";
        }
        else
        {
            Message = "Failed to import settings";
            CloseButton = "Close";
        }
    }

    public void OnExport()
    {
        if (!IsAnyGroupSelected())
        {
            return;
        }

        using System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
        saveFileDialog.FileName = "iXProcessSettings.set";
        saveFileDialog.Title = "Export Settings";
        saveFileDialog.Filter = "Settings file (*.set)|*.set";
        saveFileDialog.FilterIndex = 0;
        saveFileDialog.DefaultExt = "set";

        if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        string pathToFile = saveFileDialog.FileName;
        
        // The export is limited to the ticked groups, with files filtered by handler.
        if (_storageFile.Export(_storage.DataEventList, pathToFile, DataEventStorageFile.VersionEnforcement.VersionAndBuild, GetGroupList(), filterListedFilesByHandler: true))
        {
            Message = "Settings successfully exported to:\n" + pathToFile;
            CloseButton = "Close";
        }
        else
        {
            Message = "Failed to export settings";
            CloseButton = "Close";
        }
    }
}
