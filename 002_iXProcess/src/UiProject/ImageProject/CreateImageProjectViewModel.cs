/*
 * Collects the inputs for a new image project (image folders, EO files, map files, a flight plan
 * path, a save path and a camera system setup), validates them and, on create, packs them into an
 * ImageProjectInput raised through CreateProjectEvent. Adding or removing image folders or EO
 * files, changing the save path, a folder search finishing, a change of the selected EO format or
 * of the camera system all lead into UpdateStatus. UpdateStatus rebuilds the shared serial-number
 * set, the status panel, the integer state flags and EnableCreateProject. EO files are validated
 * against the import format manager's selected EO format when added and again when that format
 * changes. Detail views for folders, EO files, help and status share one popup driven by
 * PopUpTitle, InfoPanel and ShowInfoPopUp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Caliburn.Micro;

using iXProcess.EventGroups;
using iXProcess.OrganizeImages;
using iXProcess.UiCameraSelector;
using iXProcess.UiEoFormatEditor;
using iXProcess.UiHelp;
using iXProcess.UiProject.Info;
using iXProcess.UiProject.ProjectLog;

using VelvaTo.CameraSystem;

using DalveRix.DataEvents;
using DalveRix.Logging;

using ObvoNo.Model;

using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;

using static iXProcess.UiProject.ImageProject.CameraSystemSetupWindowViewModel;

namespace iXProcess.UiProject.ImageProject;

/// <summary>
/// View model for the image creation with images in folders
/// </summary>
internal class CreateImageProjectViewModel : CreateProjectTab, IDataEventHandler
{
    private readonly IWindowManager _windowManager;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly ProjectEventGroup _projectEventGroup;
    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
    private readonly IPreviewKeyboardHandler _keyboardHandler;
    private readonly IProjectFileValidator _projectFileValidator;
    /// <summary>
    /// The state flags below use -1, 0 and 1. UpdateStatus sets this one to 0 when any listed
    /// folder has images and to -1 otherwise.
    /// </summary>
    private int _imageFolderState;
    private int _camSysConfigState = 0;
    private bool _showInfoPopUp;
    private bool _isShowMoreInfoVisible;
    private readonly ImportFormats.ImportFormatManager _importFormatManager;
    private string _flightPlanPath = "";
    private string _savePath = "";
    private string _selectedCameraConfig = "";
    /// <summary>
    /// Starts at 1 and is replaced with 0 or -1 by the first UpdateStatus run.
    /// </summary>
    private int _eoFileState = 1;
    /// <summary>
    /// Stays -1 until UpdateStatus sees a non-empty save path, then becomes 0.
    /// </summary>
    private int _saveProjectState = -1;
    /// <summary>
    /// Union of the serial numbers reported by every image folder result and every EO file result.
    /// UpdateStatus clears and refills it on each run, its count decides the multi-camera case, and
    /// OnSetupCamConfig hands a copy of it to the camera setup dialog.
    /// </summary>
    readonly HashSet<string> _serialNoList = new();
    /// <summary>
    /// Reused text buffer for the serial-number list in the status panel; it is cleared at the
    /// start of each UpdateStatus.
    /// </summary>
    private readonly StringBuilder _infoBuilder = new();
    private string _popUpTitle = string.Empty;
    /// <summary>
    /// True while InitializeEoFormats rebuilds EoFormats. A value set on EoFormatName during the
    /// rebuild is then stored but not published to the configuration event group.
    /// </summary>
    private bool _isUpdatingEoFormats;
    private string _eoFormatName;
    /// <summary>
    /// Status panel shown by OnInfo. UpdateStatus empties and refills its DataViews on each run.
    /// </summary>
    private InfoViewModel _projectInfoPanel = new("Create Project Status");
    private PropertyChangedBase _infoPanel;

    private HelpViewModel _helpPanel = new HelpViewModel("Help");

    /// <summary>
    /// Log window opened by OnShowMoreInfo. OnShowEOInfo swaps in the log of the EO file shown
    /// last.
    /// </summary>
    private ProjectLogWindowViewModel _projectLogViewModel;

    /// <summary>
    /// Raised from OnCreate with the assembled project. The call is queued on the UI thread after
    /// the tab's inputs have already been cleared.
    /// </summary>
    public event Action<ImageProjectInput> CreateProjectEvent;

    public BindableCollection<MapSourceItem> MapSourceList { get; } = [];
    public BindableCollection<MapSourceItem> SelectedMapItems { get; } = [];

    public BindableCollection<EOSourceItem> EOSourceList { get; } = [];
    public BindableCollection<EOSourceItem> SelectedEOItems { get; } = [];
    public BindableCollection<string> EoFormats { get; } = [];

    public BindableCollection<ImageFolderItem> ImageFolderItems { get; } = [];
    public ObservableCollection<ImageFolderItem> SelectedFolderItems { get; } = [];

    public TitleBarViewModel TitleBar
    {
        get; private set;
    }

    /// <summary>
    /// Requirement text that OnHelp places in the help panel.
    /// </summary>
    public string Info { get; }
    public string DropInfo { get; }
    public string DropMapInfo { get; }
    public string DropEOInfo { get; }

    public string SavePath
    {
        get { return _savePath; }
        set
        {
            Set(ref _savePath, value);
            // The save path is one of the conditions for EnableCreateProject, so each change
            // reruns UpdateStatus. FlightPlanPath below has no such effect.
            UpdateStatus();
        }
    }

    public string FlightPlanPath
    {
        get { return _flightPlanPath; }
        set
        {
            Set(ref _flightPlanPath, value);
        }
    }

    /// <summary>
    /// These computed flags refresh only through the CollectionChanged handlers wired in the
    /// constructor, which raise their change notifications.
    /// </summary>
    public bool ShowDropInfo => ImageFolderItems.Count == 0;

    public bool ShowDropMapInfo => MapSourceList.Count == 0;

    public bool ShowDropEOInfo => EOSourceList.Count == 0;
    public string SelectedCameraConfig
    {
        get { return _selectedCameraConfig; }
        set
        {
            Set(ref _selectedCameraConfig, value);
        }
    }

    public string EoFormatName
    {
        get => _eoFormatName;
        set
        {
            // Only values set outside a list rebuild are forwarded to the shared
            // SelectedEoImportFormat setting. This stops the rebuild from writing a transient
            // selection back.
            if (!_isUpdatingEoFormats)
            {
                _uiConfigurationEventGroup.SelectedEoImportFormat.Data = value;
            }

            Set(ref _eoFormatName, value);
            // The edit flag is re-notified on every set, although its value is the constant true.
            NotifyOfPropertyChange(() => IsEoFormatEditEnabled);
        }
    }

    public bool IsShowMoreInfoVisible
    {
        get => _isShowMoreInfoVisible;
        set { Set(ref _isShowMoreInfoVisible, value); }
    }

    public bool IsEoFormatEditEnabled => true;

    public CameraSystemSetupWindowViewModel CameraSystemSetupWindowViewModel
    {
        get; set;
    }

    public EoFormatWindowViewModel EOFormatEditor
    {
        get; set;
    }

    public int ImageFolderState
    {
        get => _imageFolderState;
        set
        {
            Set(ref _imageFolderState, value);
        }
    }

    public int EOFileState
    {
        get => _eoFileState;
        set
        {
            Set(ref _eoFileState, value);
        }
    }

    public int SaveProjectState
    {
        get => _saveProjectState;
        set
        {
            Set(ref _saveProjectState, value);
        }
    }

    public int CamSysConfigState
    {
        get => _camSysConfigState;
        set
        {
            Set(ref _camSysConfigState, value);
        }
    }

    /// <summary>
    /// Flag that signals that the PopUpWindow is visible
    /// </summary>
    public bool ShowInfoPopUp
    {
        get { return _showInfoPopUp; }
        set { Set(ref _showInfoPopUp, value); }
    }

    /// <summary>
    /// Title of pop up window
    /// </summary>
    public string PopUpTitle
    {
        get { return _popUpTitle; }
        set { Set(ref _popUpTitle, value); }
    }

    /// <summary>
    /// View displayed in the popup window
    /// </summary>
    public PropertyChangedBase InfoPanel
    {
        get => _infoPanel;
        private set { Set(ref _infoPanel, value); }
    }

    public CreateImageProjectViewModel(
        int tabNo,
        IPreviewKeyboardHandler keyboardHandler,
        IWindowManager windowManager,
        IProjectFileValidator projectFileValidator,
        System.Windows.Threading.Dispatcher dispatcher,
        ImportFormats.ImportFormatManager importFormatManager,
        ProjectEventGroup projectEventGroup,
        UiConfigurationEventGroup uiConfigurationEventGroup) : base(tabNo)
    {
        _keyboardHandler = keyboardHandler;
        _windowManager = windowManager;
        _dispatcher = dispatcher;
        _projectFileValidator = projectFileValidator;

        _projectEventGroup = projectEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _importFormatManager = importFormatManager;

        // The log window is created once and reused for every EO file whose details are shown.
        _projectLogViewModel = new ProjectLogWindowViewModel(keyboardHandler);

        Info = "Project Requirements\n\n" +
            "To create a project, provide the following components:\n\n" +
            "- Images: IIQ files.\n\n" +
            "- External Orientation(EO) Files: Required only if images lack metadata(e.g., GPS position).\n" +
            "  These are typically CSV files. The interpretation of the columns is defined by an EO format. Custom mappings can be created.\n\n" +
            "- Camera System Configuration: Required for multi-camera systems.\n" +
            "  iX Process automatically generates this for single-camera and nadir RGB/NIR systems.\n\n" +
            "- Flight Plan(Optional): Must match the iX Flight Pro format.\n\n" +
            "- Map Data(Optional): Include custom map files and DTM data.\n";
        DropInfo = "Drag and drop folders with IIQ files here\nor\nbrowse for folders containing images";
        DropMapInfo = "Drag and drop map files here\nor\nbrowse for files";
        DropEOInfo = "Drag and drop EO files here\nor\nbrowse for files";

        // Changes to the folder and EO lists refresh their drop hints and rerun UpdateStatus.
        // Changes to the map list refresh only its drop hint.
        ImageFolderItems.CollectionChanged += OnImageFolderItemsChanged;
        MapSourceList.CollectionChanged += OnMapItemsChanged;
        EOSourceList.CollectionChanged += OnEOFileItemsChanged;

        // create camera system setup view model
        CameraSystemSetupWindowViewModel = new CameraSystemSetupWindowViewModel(keyboardHandler, projectEventGroup);
        CameraSystemSetupWindowViewModel.CameraSystemChanged += OnCameraSystemChanged;

        //popup windows
        EOFormatEditor = new EoFormatWindowViewModel(keyboardHandler, importFormatManager);

        // Fills the format names and the selected name before any change events are subscribed, so
        // the list is populated from the start.
        InitializeEoFormats();

        // The constructing thread's dispatcher and normal priority are passed along with this
        // handler, which receives events through HandleDataEvent.
        var dataEvents = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher,
                                DispatcherPriority.Normal);

        uiConfigurationEventGroup.SelectedEoImportFormat.Subscribe(dataEvents);

        //Subscribe to EO Format changes
        _importFormatManager.OnEoFormatListChanged += OnEoFormatListChanged;
        _importFormatManager.OnSelectedEoFormatChanged += OnEoFormatChanged;

        ShowInfoButton = true;
        // The tab's content is this view model itself.
        Content = this;
    }

    /// <summary>
    /// The argument is ignored; the whole list and the selection are reread from the manager.
    /// </summary>
    private void OnEoFormatListChanged(ImportFormats.EoFormat selectedFormat)
    {
        InitializeEoFormats();
    }

    /// <summary>
    /// Existing EO files were validated with the previous format, so each one is validated again.
    /// Re-evaluation edits the items in place and raises no CollectionChanged, hence the explicit
    /// UpdateStatus.
    /// </summary>
    private void OnEoFormatChanged(ImportFormats.EoFormat selectedFormat)
    {
        ReEvaluateEoFiles();
        UpdateStatus();
    }

    private void InitializeEoFormats()
    {
        _isUpdatingEoFormats = true;
        EoFormats.Clear();
        // Re-fill the EoFormats collection
        var selectedEoFormat = _importFormatManager.SelectedEoFormat;
        foreach (var eoFormat in _importFormatManager.EoFormats)
        {
            EoFormats.Add(eoFormat.Name);

            if (eoFormat.Name == selectedEoFormat.Name)
            {
                // The backing field is written directly so the setter does not publish the
                // selection back. If no name matches, the previous name stays.
                _eoFormatName = eoFormat.Name;
            }
        }

        _isUpdatingEoFormats = false;
        // One notification after the flag is reset lets the view pick up the restored selection.
        NotifyOfPropertyChange(() => EoFormatName);
    }

    /// <summary>
    /// On Enter, pushes the typed text to the bound source property instead of waiting for focus
    /// loss, then moves focus away from the text box.
    /// </summary>
    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        KeyEventArgs key = context.EventArgs as KeyEventArgs;
        TextBox textbox = context.Source as TextBox;
        if (textbox == null)
        {
            return;
        }

        if (key.Key == Key.Enter)
        {
            // be is null when Text has no binding. Then nothing is pushed and keyboard focus is
            // not cleared, but the parent walk below still runs.
            var be = BindingOperations.GetBindingExpression(textbox, System.Windows.Controls.TextBox.TextProperty);
            if (be != null)
            {
                be.UpdateSource();
                Keyboard.ClearFocus();
            }

            // Starts at the logical parent and continues up the visual tree. The first focusable
            // UIElement takes focus; if none is found, focus stays where it is.
            DependencyObject parent = textbox.Parent;
            while (parent != null)
            {
                UIElement typedParent = parent as UIElement;
                if (typedParent != null && typedParent.Focusable)
                {
                    typedParent.Focus();
                    break;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
        }
    }

    /// <summary>
    /// Any event from the subscribed SelectedEoImportFormat setting rebuilds the format list and
    /// selection from the import format manager. clientId and the event data are not read.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        InitializeEoFormats();
        NotifyOfPropertyChange(() => EoFormatName);
        NotifyOfPropertyChange(() => IsEoFormatEditEnabled);
    }

    /// <summary>
    /// Copies the current inputs into an ImageProjectInput. When no image files are found it shows
    /// a message and keeps all inputs; otherwise it clears the tab and raises CreateProjectEvent.
    /// </summary>
    public override void OnCreate()
    {
        try
        {
            var project = new ImageProjectInput
            {
                ProjectFile = _savePath,
                FlightPlanFile = _flightPlanPath
            };

            foreach (var mapItem in MapSourceList)
            {
                project.MapFiles.Add(mapItem.FileName);
            }

            foreach (var fileItem in EOSourceList)
            {
                project.EOFiles.Add(fileItem.FileName);
            }

            // A camera configuration is passed on only when it has at least one camera and every
            // camera has a hardware serial. Otherwise CameraSystemConfigurations is left unset
            // here.
            var cameraSystemConfiguration = CameraSystemSetupWindowViewModel.CameraSystemViewModel.CameraSystem;
            if (cameraSystemConfiguration.Cameras.Count > 0)
            {
                if (cameraSystemConfiguration.Cameras.All(c => !string.IsNullOrEmpty(c.HwCameraSerial)))
                {
                    project.CameraSystemConfigurations = cameraSystemConfiguration;
                }
            }

            // Different folder entries can list the same file, so files are de-duplicated across
            // folders. For example, two folders that both list the same file give one entry and
            // countDuplicates of 1.
            int countDuplicates = 0;
            foreach (var fileItem in ImageFolderItems)
            {
                project.ImageFolders.Add(fileItem.DirectoryPath);
                foreach (var file in fileItem.ImageFiles)
                {
                    if (!project.ImageFiles.Contains(file))
                    {
                        project.ImageFiles.Add(file);
                    }
                    else
                    {
                        ++countDuplicates;
                    }
                }
            }

            // Checked after the files are gathered, so an empty folder list, or folders without
            // images, stop here before anything is cleared.
            if (project.ImageFiles.Count == 0)
            {
                PopupMessage.Show(-1, "Create Project", "No image files found in the folders", null);
                return;
            }

            Logger.LogDebug($"ImageFileInfo: {project.ImageFiles.Count} images, {countDuplicates} duplicates");


            // Clearing happens before the event is raised; the project object already holds the
            // collected paths and settings.
            ClearData();

            // BeginOnUIThread queues the call, so subscribers run only after OnCreate has
            // returned.
            Execute.BeginOnUIThread(() =>
            {
                CreateProjectEvent?.Invoke(project);
            });
        }
        catch (Exception e)
        {
            // Any exception while assembling the project is logged as a warning and reported in a
            // message box together with the save path.
            Logger.LogWarning($"Project file could not be created, {e.Message}");
            PopupMessage.Show(-1, "Create Project", "Unable to create project file:\n\n" + _savePath, null);
        }
    }

    /// <summary>
    /// Resets every input. Setting SavePath to null reruns UpdateStatus, and the camera setup goes
    /// back to the system named Nadir.
    /// </summary>
    public override void ClearData()
    {
        OnRemoveAll();
        OnRemoveAllMaps();
        OnRemoveAllEOFiles();
        FlightPlanPath = null;
        SavePath = null;
        CameraSystemSetupWindowViewModel.SelectedCameraSystemName = "Nadir";
    }

    /// <summary>
    /// Slot for updating Create button enabled
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void UpdateSelectedItem(object sender, SelectionChangedEventArgs e)
    {
        Logger.LogDebug("UpdateSelectedItem");

        // Selection changes only re-notify EnableCreateProject; its value is not recomputed here.
        NotifyOfPropertyChange(() => EnableCreateProject);
    }

    private void OnImageFolderItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Also runs for the Reset raised by Clear, so removing all folders rebuilds the status as
        // well.
        NotifyOfPropertyChange(() => ShowDropInfo);
        UpdateStatus();
    }

    /// <summary>
    /// Remove the specified directory item
    /// </summary>
    /// <param name="context">context will contain the item to remove</param>
    public void OnRemoveFolder(object context)
    {
        if (context is not ImageFolderItem item)
        {
            return;
        }

        // The folder item is disposed before it leaves the list; the other folder removal methods
        // follow the same order.
        item.Dispose();
        ImageFolderItems.Remove(item);
    }

    public void OnRemoveAllFolders(object context)
    {
        foreach(var item in ImageFolderItems)
        {
            item.Dispose();
        }

        ImageFolderItems.Clear();
    }

    /// <summary>
    /// Show the info in a popup window
    /// </summary>
    /// <param name="context"></param>
    public void OnShowFolderInfo(object context)
    {
        if (context is not ImageFolderItem item)
        {
            return;
        }

        // A new panel is built on every call, so the popup shows the folder's state at that
        // moment.
        var infoView = new InfoViewModel(item.Title ?? "");
        GetInfoForImageFolder(ref infoView, item);
        ShowInfoPopupWindow(item.Title, infoView);
    }

    /// <summary>
    /// Appends one SourceViewModel per directory result of the folder to infoView. It serves both
    /// the folder popup and the status panel built in UpdateStatus.
    /// </summary>
    private void GetInfoForImageFolder(ref InfoViewModel infoView, ImageFolderItem folderItem)
    {
        string folderItemTitle = folderItem.DirectoryPath ?? "";
        var folderName = System.IO.Path.GetFileName(folderItemTitle);
        // Before the search finishes there are no results to show, so a single entry saying so is
        // added.
        if (!folderItem.IsSearchCompleted)
        {
            var sourceView = new SourceViewModel(folderItemTitle ?? "");
            infoView.DataViews.Add(sourceView);
            sourceView.Info = "Still searching...";
            return;
        }

        foreach (var item in folderItem.DirectoryResultList)
        {
            var folderPath = item.Key;
            var localPath = folderPath;
            // Paths under the folder are shortened for display by replacing the item's Title with
            // the folder's last path segment. For example, when Title is D:\flights\day1,
            // D:\flights\day1\cam1 shows as day1\cam1; other paths are shown in full.
            if (folderPath.StartsWith(folderItemTitle))
            {
                localPath = folderPath.Replace(folderItem.Title, folderName ?? "");
            }

            var sourceView = new SourceViewModel(localPath ?? "");
            infoView.DataViews.Add(sourceView);
            var validationResult = item.Value;
            sourceView.Info = validationResult.Info ?? "";
            // Each validated input of the directory becomes a row carrying its valid flag, name
            // and info.
            foreach (var data in validationResult.Data)
            {
                var dataView = new DataViewModel(data.IsValid, data.Name, data.Info);
                sourceView.DataViews.Add(dataView);
            }
        }
    }

    public void OnShowEOInfo(object context)
    {
        if (context is not EOSourceItem item)
        {
            return;
        }

        var infoView = new InfoViewModel(item.FileName);
        GetInfoForEOFile(ref infoView, item);
        _projectLogViewModel.UiProjectLogViewModel.ProjectLog = item.ProjectLog;
        // The more-info button is shown only when validating this file wrote log entries.
        IsShowMoreInfoVisible = item.ProjectLog.LogEntries.Any();
        ShowInfoPopupWindow(item.FileName, infoView);
    }

    /// <summary>
    /// Builds one entry whose text joins the detected-format line with the validator's summary. It
    /// is followed by rows for the validated data and then for the errors.
    /// </summary>
    private void GetInfoForEOFile(ref InfoViewModel infoView, EOSourceItem eoItem)
    {
        var sourceView = new SourceViewModel(eoItem.FileName ?? "");
        infoView.DataViews.Add(sourceView);

        var sb = new StringBuilder();
        sb.AppendLine(eoItem.Info);
        sb.AppendLine(eoItem.Result.Info);
        sourceView.Info = sb.ToString();

        foreach (var data in eoItem.Result.Data)
        {
            var dataView = new DataViewModel(data.IsValid, data.Name, data.Info);
            sourceView.DataViews.Add(dataView);
        }

        foreach (var data in eoItem.Result.Errors)
        {
            var dataView = new DataViewModel(data.IsValid, data.Name, data.Info);
            sourceView.DataViews.Add(dataView);
        }
    }

    public void OnRemoveSelected()
    {
        // The selection is copied first, because removing items can change the selection while it
        // is being enumerated, which would throw.
        var itemsToRemove = SelectedFolderItems.ToList();
        foreach (var item in itemsToRemove)
        {
            item.Dispose();
            ImageFolderItems.Remove(item);
        }
    }

    public void OnRemoveAll()
    {
        foreach (var item in ImageFolderItems)
        {
            item.Dispose();
        }

        ImageFolderItems.Clear();
    }

    /// <summary>
    /// A blank chosen path is ignored. The folder is added by a background task that is started
    /// without awaiting.
    /// </summary>
    public void OnBrowseFolder()
    {
        using var dlg = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "Select a folder with image files",
            UseDescriptionForTitle = true
        };
        System.Windows.Forms.DialogResult result = dlg.ShowDialog();
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            if (!string.IsNullOrWhiteSpace(dlg.SelectedPath))
            {
                AddFilesOrFolder([dlg.SelectedPath]);
            }

            NotifyOfPropertyChange(() => EnableCreateProject);
        }
    }

    /// <summary>
    /// Adds each path that is an existing directory and not yet listed as a folder item; plain
    /// files and missing paths are skipped silently. Each new item gets the file validator, and its
    /// SearchCompleted event is routed to FolderItemCompleted.
    /// </summary>
    public async Task<Task> AddFilesOrFolder(string[] files)
    {
        if (files is null)
        {
            return Task.CompletedTask;
        }

        await Task.Run(() =>
        {
            foreach (var file in files)
            {
                if (Directory.Exists(file))
                {
                    // The duplicate check compares exact path strings, so the same folder written
                    // differently, or a folder nested inside a listed one, is still added.
                    if (ImageFolderItems.All(f => f.DirectoryPath != file))
                    {
                        ImageFolderItem item = new ImageFolderItem(file, _projectFileValidator);
                        item.SearchCompleted += FolderItemCompleted;
                        ImageFolderItems.Add(item);
                    }
                }
            }

        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps the search outcome to a state: -1 with no images, 0 with images but no metadata, and 1
    /// with images and metadata. For example, HasImages true and HasMetaData false ends at 0. The
    /// status is then rebuilt, since folder results feed the serial numbers and the status panel.
    /// </summary>
    private void FolderItemCompleted(ImageFolderItem item)
    {
        var status = -1;
        string stateInfo = "No images found";
        if (item.HasImages)
        {
            ++status;
            stateInfo = "Images found without metadata. EO file is required";
            if (item.HasMetaData)
            {
                ++status;
                stateInfo = "Images found with metadata. EO file is not needed";
            }
        }

        item.State = status;
        item.StateInfo = stateInfo;

        UpdateStatus();
    }

    public override void OnInfo()
    {
        ShowInfoPopupWindow("Create Project Information", _projectInfoPanel);
    }

    public override void OnHelp()
    {
        // The help text is set on each call before the shared help panel is shown.
        _helpPanel.HelpText = Info;
        ShowInfoPopupWindow("Create Project Help", _helpPanel);
    }

    /// <summary>
    /// Paths in the drop that are not directories are ignored by AddFilesOrFolder.
    /// </summary>
    public async void OnDrop(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        string[] droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);
        await AddFilesOrFolder(droppedFilePaths);
        SetFocus();
    }
    public void OnBrowseSavePath()
    {
        using var dlg = new System.Windows.Forms.SaveFileDialog
        {
            Title = "Save Project",
            Filter = "iXProcess Project (*.ixproject)|*.ixproject|All files (*.*)|*.*",
            DefaultExt = "ixproject"
        };
        System.Windows.Forms.DialogResult result = dlg.ShowDialog();
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            // Setting SavePath reruns UpdateStatus through its setter.
            SavePath = dlg.FileName;
            NotifyOfPropertyChange(() => EnableCreateProject);
        }
    }

    public void OnBrowseFlightPlanPath()
    {
        using var dlg = new System.Windows.Forms.OpenFileDialog
        {
            Title = "Open Flight Plan",
            Filter = "Flight Plan (*.json)|*.json|All files (*.*)|*.*"
        };
        System.Windows.Forms.DialogResult result = dlg.ShowDialog();
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            FlightPlanPath = dlg.FileName;
            NotifyOfPropertyChange(() => EnableCreateProject);
        }
    }

    public void OnDropFlightPlan(EventArgs args)
    {
        var path = DropOnTextBox(args);
        // Keeps the current path when the drop does not carry exactly one path.
        FlightPlanPath = path ?? FlightPlanPath;
    }

    private void OnMapItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Map files are not among the create conditions, so only the drop hint is refreshed.
        NotifyOfPropertyChange(() => ShowDropMapInfo);
    }
    public void OnBrowseMapFilePaths()
    {
        using System.Windows.Forms.OpenFileDialog dlg = new()
        {
            Title = "Select a map files",
            Filter = "Map files (*.shp;*.tif)|*.shp;*.tif",
            Multiselect = true
        };
        System.Windows.Forms.DialogResult result = dlg.ShowDialog();
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            List<string> files = [.. dlg.FileNames];
            AddMapFile(files);
            NotifyOfPropertyChange(() => EnableCreateProject);
        }
    }

    public void OnDropMapFiles(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        string[] droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);
        if (droppedFilePaths == null)
        {
            return;
        }

        // Dropped files are added without the extension filter that the browse dialog applies.
        AddMapFile([.. droppedFilePaths]);

        SetFocus();
        e.Handled = true;
    }

    public void OnRemoveAllMaps()
    {
        MapSourceList.Clear();
    }

    public void OnRemoveSelectedMap()
    {
        var itemsToRemove = SelectedMapItems.ToList();
        foreach (MapSourceItem item in itemsToRemove)
        {
            MapSourceList.Remove(item);
        }
    }

    public void OnRemoveMap(object context)
    {
        if (context is not MapSourceItem item)
        {
            return;
        }

       MapSourceList.Remove(item);
    }

    /// <summary>
    /// Map files are keyed by file name without extension. For example, adding b\roads.tif while
    /// a\roads.shp is listed removes the old entry and appends the new one at the end. Only the
    /// first match is removed, and a later name in the same list replaces an earlier one.
    /// </summary>
    private void AddMapFile(List<string> list)
    {
        foreach (var mapFile in list)
        {
            // remove map if it already exists
            if (MapSourceList.Any(m => Path.GetFileNameWithoutExtension(m.FileName) == Path.GetFileNameWithoutExtension(mapFile)))
            {
                MapSourceItem old = MapSourceList.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m.FileName) == Path.GetFileNameWithoutExtension(mapFile));
                MapSourceList.Remove(old);
            }

            MapSourceList.Add(new MapSourceItem(mapFile));
        }
    }

    /// <summary>
    /// EO results feed the serial numbers and the EO state, so list changes rerun UpdateStatus.
    /// </summary>
    private void OnEOFileItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        NotifyOfPropertyChange(() => ShowDropEOInfo);
        UpdateStatus();
    }

    public void OnBrowseEOFilePaths()
    {
        using System.Windows.Forms.OpenFileDialog dlg = new()
        {
            Title = "Select EO files",
            Filter = "EO files (*.txt;*.csv;*.json)|*.txt;*.csv;*.json|All files (*.*)|*.*",
            Multiselect = true
        };
        System.Windows.Forms.DialogResult result = dlg.ShowDialog();
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            List<string> files = [.. dlg.FileNames];
            AddEOFile(files);
            NotifyOfPropertyChange(() => EnableCreateProject);
        }
    }

    public void OnDropEOFiles(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        string[] droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);
        if (droppedFilePaths == null)
        {
            return;
        }

        AddEOFile(droppedFilePaths.ToList());

        SetFocus();
        e.Handled = true;
    }

    public void OnRemoveAllEOFiles()
    {
        EOSourceList.Clear();
    }

    public void OnRemoveSelectedEOFIle()
    {
        var itemsToRemove = SelectedEOItems.ToList();
        foreach (EOSourceItem item in itemsToRemove)
        {
            EOSourceList.Remove(item);
        }
    }

    public void OnRemoveEOFile(object context)
    {
        if (context is not EOSourceItem item)
        {
            return;
        }

        EOSourceList.Remove(item);
    }

    /// <summary>
    /// Paths are compared as exact strings. Each new item is validated before Add, because Add
    /// triggers UpdateStatus, which reads the item's Result.
    /// </summary>
    private void AddEOFile(List<string> list)
    {
        foreach (var eoFile in list)
        {
            // don't add same file twice
            if (EOSourceList.Any(m => m.FileName == eoFile))
            {
                continue;
            }
                
            var item = new EOSourceItem(eoFile);
            EvaluateEoFile(item);

            EOSourceList.Add(item);
        }
    }

    /// <summary>
    /// Validates one EO file against the currently selected EO format and stores the outcome on the
    /// item. Valid files get State 1 and invalid ones -1, each run gets a fresh project log, and
    /// Info names the detected file type.
    /// </summary>
    private void EvaluateEoFile(EOSourceItem eoItem)
    {
        var selectedEoFormat = new ImageLogFormat(_importFormatManager.SelectedEoFormat.Columns,
                                                  _importFormatManager.SelectedEoFormat.ReadFromHeadLine);

        var projectLog = new P1WindowsFoundation.ProjectLog.ProjectLog();

        // ValidateEOFile also reports the detected file type and writes its messages into
        // projectLog.
        var result = _projectFileValidator.ValidateEOFile(eoItem.FileName, selectedEoFormat, out var fileType, projectLog);
        eoItem.IsValid = result.IsValid;
        eoItem.Type = fileType;
        eoItem.Result = result;
        eoItem.State = result.IsValid ? 1 : -1;
        eoItem.ProjectLog = projectLog;

        switch (fileType)
        {
            case IProjectFileValidator.EOType.Unknown:
                eoItem.Info = "Format: Cannot detect";
                break;
            case IProjectFileValidator.EOType.ImageLog:
                eoItem.Info = "Format: iXProcess ImageLog JSON";
                break;
            case IProjectFileValidator.EOType.CsvFile:
                eoItem.Info = "Format: CSV File";
                break;
            default:
                eoItem.Info = "Format: Unknown";
                break;
        }
    }

    private void ReEvaluateEoFiles()
    {
        foreach (var eoItem in EOSourceList)
        {
            EvaluateEoFile(eoItem);
        }
    }


    /// <summary>
    /// The editor dialog is opened without awaiting its result.
    /// </summary>
    public void OnEditEOFormat()
    {
        _windowManager.ShowDialogAsync(EOFormatEditor);
    }


    /// <summary>
    /// Drag feedback for the folder drop area. The Copy effect is offered as soon as any dragged
    /// path is an existing directory, so a mix such as a file plus a folder is accepted, and
    /// AddFilesOrFolder later skips the file. Drags with no directory get no effect.
    /// </summary>
    public void OnDragOver(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        string[] droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);

        if (droppedFilePaths is not null && droppedFilePaths.Length > 0)
        {
            foreach (var item in droppedFilePaths)
            {
                if (Directory.Exists(item))
                {
                    // only folders are allowed
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }
        }

        e.Effects = DragDropEffects.None;
        e.Handled = true;
        return;
    }
    private void SetFocus()
    {
    }

    /// <summary>
    /// Accepts a drag only when it carries exactly one path that is not a directory.
    /// </summary>
    public void OnDragOverTextBox(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files is not null && files.Length == 1 && !Directory.Exists(files[0]))
            {
                // only single file allowed
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
                return;
            }
        }

        e.Effects = DragDropEffects.None;
        e.Handled = true;
    }

    /// <summary>
    /// Accepts one or more paths when the first of them is not a directory; later paths are not
    /// checked here.
    /// </summary>
    public void OnDragOverMultipleFiles(EventArgs args)
    {
        if (args is not DragEventArgs e)
        {
            return;
        }

        if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files is not null && files.Length >= 1 && !Directory.Exists(files[0]))
            {
                // only file allowed
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
                return;
            }
        }

        e.Effects = DragDropEffects.None;
        e.Handled = true;
    }

    /// <summary>
    /// Returns the single dropped path, or null when the event is not a drag or does not carry
    /// exactly one path. Any drag event is marked handled.
    /// </summary>
    public string DropOnTextBox(EventArgs args)
    {
        string dropped = null;

        if (args is not DragEventArgs e)
        {
            return dropped;
        }

        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        if (files is not null && files.Length == 1)
        {
            dropped = files[0];
        }

        SetFocus();
        e.Handled = true;
        return dropped;
    }

    /// <summary>
    /// Recomputes all status from scratch: the serial set, the status panel sections (general info,
    /// each folder, each EO file, a metadata summary), the state flags and EnableCreateProject,
    /// whose value it also returns. Creation requires a save path and at least one folder. Unless
    /// an EO file name contains .json, every folder search must also be finished.
    /// </summary>
    private bool UpdateStatus()
    {
        // Rebuilt from scratch so serial numbers from removed folders or files disappear.
        _serialNoList.Clear();
        foreach (var imageFolder in ImageFolderItems)
        {
            foreach (var item in imageFolder.DirectoryResultList)
            {
                _serialNoList.UnionWith(item.Value.SerialNoList);
            }
        }

        foreach (var eoSource in EOSourceList)
        {
            _serialNoList.UnionWith(eoSource.Result.SerialNoList);
        }


        _projectInfoPanel.DataViews.Clear();
        _infoBuilder.Clear();

        // status is ANDed with each create condition below.
        bool status = true;

        // general info
        status &= !string.IsNullOrEmpty(_savePath);
        var sourceView = new SourceViewModel("General information");
        _projectInfoPanel.DataViews.Add(sourceView);

        _infoBuilder.AppendLine("Serial Numbers:");

        foreach (var sn in _serialNoList)
        {
            _infoBuilder.AppendLine($"  {sn}");
        }

        string stateInfo = string.Empty;
        if (string.IsNullOrEmpty(_savePath))
        {
            SaveProjectState = -1;
            stateInfo = "Save Path is not specified";
        }
        else
        {
            SaveProjectState = 0;
            stateInfo = "Save Path OK";
        }

        var dataView = new DataViewModel(SaveProjectState != -1, "Project File", stateInfo);
        sourceView.DataViews.Add(dataView);

        sourceView.Info = _infoBuilder.ToString();

        // These two flags decide EOFileState. noEOfileNeeded ends true when some folder has images
        // without metadata, or when no folder has images, unless a valid EO file is listed; then
        // EOFileState is -1, otherwise 0. Example: one folder with images but no metadata and no
        // EO file gives -1; adding a valid EO file gives 0.
        bool noEOfileNeeded = false;
        bool needsEoFile = false;
        foreach (var item in ImageFolderItems)
        {
            GetInfoForImageFolder(ref _projectInfoPanel, item);
            if (item.HasImages && !item.HasMetaData)
            {
                noEOfileNeeded = true;
            }

            needsEoFile |= item.HasImages;
        }

        // At least one folder is required, even if it holds no images.
        status &= ImageFolderItems.Count > 0;
        ImageFolderState = needsEoFile ? 0 : -1;

        noEOfileNeeded |= !needsEoFile;

        // More than two distinct serial numbers count as a multi-camera system: two serials get
        // single-camera handling, three get multi-camera handling.
        bool multiCamera = _serialNoList.Count > 2;

        foreach (EOSourceItem fileItem in EOSourceList)
        {
            GetInfoForEOFile(ref _projectInfoPanel, fileItem);

            // Only valid EO files clear the flag; invalid ones leave it as the folders set it.
            if (fileItem.IsValid)
            {
                noEOfileNeeded = false;
            }
        }

        var metaDataView = new SourceViewModel("Meta data summary");

        // One status row per input type except NotSet and EoFile, each starting with State 0.
        var stateDictionary = new Dictionary<InputData.InputType, DataStatusViewModel>();

        foreach (InputData.InputType type in Enum.GetValues(typeof(InputData.InputType)))
        {
            string name = type.ToString();
            if (type == InputData.InputType.NotSet || type == InputData.InputType.EoFile)
            {
                continue;
            }

            var dataStatusView = new DataStatusViewModel(name);
            metaDataView.DataStatusViews.Add(dataStatusView);
            stateDictionary.Add(type, dataStatusView);
            dataStatusView.State = 0;
        }

        // Per type, any invalid input from any folder sets ImageState to -1, and a later valid
        // input never lifts it back; a valid input raises it from 0 to 1. EO file data below
        // follows the same rule for EOState.
        foreach (var item in ImageFolderItems)
        {
            foreach (var data in item.DirectoryResultList)
            {
                foreach (var input in data.Value.Data)
                {
                    if (input.IsValid)
                    {
                        switch (stateDictionary[input.Type].ImageState)
                        {
                            case -1:
                                break;

                            case 1:
                                break;

                            case 0:
                                stateDictionary[input.Type].ImageState = 1;
                                break;
                        }
                    }
                    else
                    {
                        stateDictionary[input.Type].ImageState = -1;
                    }
                }
            }
        }

        foreach (EOSourceItem fileItem in EOSourceList)
        {
            foreach (var input in fileItem.Result.Data)
            {
                if (input.IsValid)
                {
                    switch (stateDictionary[input.Type].EOState)
                    {
                        case -1:
                            break;

                        case 1:
                            break;

                        case 0:
                            stateDictionary[input.Type].EOState = 1;
                            break;
                    }
                }
                else
                {
                    stateDictionary[input.Type].EOState = -1;
                }
            }
        }

        // A row still at State 0 here is marked -1. The camera serial row is exempt when there are
        // at most two serial numbers.
        foreach (var item in stateDictionary)
        {
            if (!multiCamera && item.Key == InputData.InputType.CameraSerial)
            {
                continue;
            }

            if (item.Value.State == 0)
            {
                item.Value.State = -1;
            }
        }

        // With multiple cameras, the setup must list as many cameras as there are serial numbers.
        // Four serials and a four-camera setup give 0 and show the setup's name; a three-camera
        // setup gives -1 and an empty label. Otherwise the state is 0, and the label shows the
        // setup name once CameraSystemConfigUpdated is set, or else the automatic Nadir text.
        if (multiCamera)
        {
            CamSysConfigState = _serialNoList.Count != this.CameraSystemSetupWindowViewModel.Cameras.Count ? -1 : 0;
            if (CamSysConfigState == 0)
            {
                SelectedCameraConfig = this.CameraSystemSetupWindowViewModel.Name;
            }
            else
            {
                SelectedCameraConfig = "";
            }
        }
        else
        {
            CamSysConfigState = 0;
            if (this.CameraSystemSetupWindowViewModel.CameraSystemConfigUpdated)
            {
                SelectedCameraConfig = this.CameraSystemSetupWindowViewModel.Name;
            }
            else
            {
                SelectedCameraConfig = "(Auto, assuming Nadir)";
            }
        }

        // The summary is -1 if any row is -1, otherwise 1.
        int metaSummaryState = 1;
        foreach (var x in metaDataView.DataStatusViews)
        {
            if (x.State == -1)
            {
                metaSummaryState = -1;
                break;
            }
        }

        metaDataView.State = metaSummaryState;
        _projectInfoPanel.DataViews.Add(metaDataView);

        // All sections start collapsed after each rebuild.
        foreach (var dataView1 in _projectInfoPanel.DataViews)
        {
            dataView1.IsExpanded = false;
        }

        EOFileState = noEOfileNeeded ? -1 : 0;

        // When any EO file name contains .json in any letter case, the method returns here without
        // requiring the folder searches to be complete.
        foreach (EOSourceItem fileItem in EOSourceList)
        {
            if (fileItem.FileName.ToLower().Contains(".json"))
            {
                EnableCreateProject = status;
                return status;
            }
        }

        // Otherwise every folder search must have finished before creation is enabled.
        foreach(var item in ImageFolderItems)
        {
            status &= item.IsSearchCompleted;
        }
        EnableCreateProject = status;
        return status;
    }

    /// <summary>
    /// Slot for handling the updated camera configuration
    /// </summary>
    private void OnCameraSystemChanged()
    {
        // Camera changes alter CamSysConfigState and the configuration label, so the status is
        // rebuilt.
        UpdateStatus();
    }

    /// <summary>
    /// The dialog receives the current orientation setting and a copy of the serial numbers from
    /// the last status run, then is shown without awaiting.
    /// </summary>
    public void OnSetupCamConfig()
    {
        CameraSystemSetupWindowViewModel.UsePhysicalCameraOrientation = _projectEventGroup.UsePhysicalCameraOrientation.Data;
        CameraSystemSetupWindowViewModel.SerialNumbers = _serialNoList.ToList();
        _windowManager.ShowDialogAsync(CameraSystemSetupWindowViewModel);
    }

    /// <summary>
    /// If the window for the model is opened then the window is brought to foreground otherwise the window is opened
    /// </summary>
    /// <param name="viewModel"></param>
    private void OpenWindowWithModel(UiWindow viewModel)
    {
        if (viewModel is null)
        {
            return;
        }

        // An inactive model gets a new window. An active one is brought to the front and restored
        // if minimized.
        if (!viewModel.IsActive)
        {
            _windowManager.ShowWindowAsync(viewModel);
        }
        else
        {
            // Get window and activate it
            var window = viewModel.GetView() as System.Windows.Window;
            if (window is not null)
            {
                window.Activate();
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
            }
        }
    }

    /// <summary>
    /// Opens a popup window with the given view model
    /// </summary>
    /// <param name="title">Title of the window</param>
    /// <param name="infoPanel">ViewModel of view shown in window</param>
    private void ShowInfoPopupWindow(string title, PropertyChangedBase infoPanel)
    {
        // The title and panel are set before the popup is made visible, so it opens with the new
        // content.
        PopUpTitle = title;
        InfoPanel = infoPanel;
        ShowInfoPopUp = true;
    }

    /// <summary>
    /// Hides the popup. InfoPanel keeps its last value until the next popup replaces it.
    /// </summary>
    public void OnCloseInfoPopup()
    {
        ShowInfoPopUp = false;
        PopUpTitle = string.Empty;
        IsShowMoreInfoVisible = false;
    }

    /// <summary>
    /// Shows the project log assigned by the last OnShowEOInfo, either opening its window or
    /// bringing it to the front.
    /// </summary>
    public void OnShowMoreInfo()
    {
        OpenWindowWithModel(_projectLogViewModel);
    }
}
