/*
 * Drives a window that builds gain maps for the cameras found in the loaded project's highlighted
 * images, shows them next to the saved and backed-up maps, and writes them to the gain map folder.
 * Cameras are discovered from the project's images and raw-file metadata into CameraList.
 * Selection events from those rows load or remove preview views in CurrentAverageViews and
 * BackupAverageViews. OnStartAsync averages the raw files of each checked camera on a worker task,
 * streams intermediate results into LiveAverageViews through the manager's update event, and keeps
 * each finished average keyed by sensor serial number. Nothing reaches disk until OnSave backs up
 * the existing maps and writes the new ones; closing the window or unloading the project first
 * offers to save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using P1.ImageSdk;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiTitleBar;
using iXProcess.EventGroups;
using iXProcess.GainMap;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using iXProcess.UiHelp;
using GainMapManager = iXProcess.GainMap.GainMapManager;
using System.Xml.Linq;
using Emgu.CV.Structure;
using Emgu.CV;
using System.Runtime.Intrinsics.Arm;
using P1WindowsFoundation.UiMessageBox;
using Point = System.Windows.Point;
using Caliburn.Micro;

namespace iXProcess.UiGainMapGenerator
{
    /// <summary>
    /// Implements IDataEventHandler so that image selection changes from the project event group
    /// reach HandleDataEvent once SubscribeToEvents has run.
    /// </summary>
    internal class UiGainMapWindowViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// One row per camera serial number. Rows are added once, and later scans only refresh
        /// their HasGainMap flag; the list is emptied only when the project unloads.
        /// </summary>
        public BindableCollection<CameraViewModel> CameraList { get; } = new();

        /// <summary>
        /// Previews of averages being computed, one per left or single sensor serial title; cleared
        /// on save or when unsaved results are discarded.
        /// </summary>
        public BindableCollection<AverageViewModel> LiveAverageViews { get; } = new();
        /// <summary>
        /// Views of saved gain maps for the selected cameras, titled by serial number, with _L or
        /// _R appended for compound cameras.
        /// </summary>
        public BindableCollection<AverageViewModel> CurrentAverageViews { get; } = new();
        /// <summary>
        /// Views of gain maps stored in the selected backups, titled by backup name.
        /// </summary>
        public BindableCollection<AverageViewModel> BackupAverageViews { get; } = new();

        private string _status = "";
        private readonly GainMapManager _gainMapManager;
        private ConvertConfigProvider _convertConfigProvider;
        private readonly string _gainMapFolder;
        /// <summary>
        /// Finished but unsaved averages keyed by sensor serial number. A later run for the same
        /// serial replaces its entry, and entries stay until OnClearUnsaved.
        /// </summary>
        private readonly Dictionary<string, Image<Gray, float>> _averageList = new Dictionary<string, Image<Gray, float>>();
        private readonly ProjectManager _projectManager;
        private readonly ImageSelection _imageSelection;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly DataEventDispatcher _dispatcher;
        /// <summary>
        /// -1 means not subscribed; any other value is the key needed to unsubscribe.
        /// </summary>
        private int _subscriptionKey = -1;
        private bool _isRunning;
        private bool _hasUnsavedGainMaps;
        /// <summary>
        /// Image count seen by the last UpdateNoOfImages call. It starts at -1 so the first call
        /// always evaluates, even with zero images.
        /// </summary>
        private int _noOfImagesInList = -1;
        /// <summary>
        /// Holds the highlighted images while scanning, and one image per capture point during a
        /// run.
        /// </summary>
        private List<ImageData>? _imageList;
        private AverageViewModel? _averageModel;
        /// <summary>
        /// Width used for the live image layout; OnGainMapUpdated raises it to at least 400.
        /// </summary>
        private int _imageWidth = 320;
        private BitmapSource? _averageImage;
        private bool _showIntensity = false;
        private bool _showInfo = false;
        private string _popUpTitle = string.Empty;
        /// <summary>
        /// Shared by the help popup and all image count popups, so its text is replaced each time
        /// one is shown.
        /// </summary>
        private readonly HelpViewModel _helpPanel = new HelpViewModel("Help");
        /// <summary>
        /// The enum value is what saving and live previews use; SelectedSmoothOption keeps it in
        /// step with the string below.
        /// </summary>
        private GainMapManager.SmoothOption _smoothOption = GainMapManager.SmoothOption.Adaptive;
        private string _selectedSmoothOption = Enum.GetName(GainMapManager.SmoothOption.Adaptive)!;

        /// <summary>
        /// Wires the manager's progress event and the project's unload event, then does a first
        /// camera scan so the list is filled before the view loads. The event subscription itself
        /// waits for OnViewLoaded.
        /// </summary>
        public UiGainMapWindowViewModel( IPreviewKeyboardHandler keyboardHandler, string title, string gainMapFolder, ConvertConfigProvider convertConfigProvider, ProjectManager projectManager, ImageSelection imageSelection, ProjectEventGroup projectEventGroup)
            : base("GainMapManagerWindow", title, keyboardHandler)
        {
            _gainMapFolder = gainMapFolder;
            _convertConfigProvider = convertConfigProvider;
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _imageSelection = imageSelection;
            // Bound to the dispatcher of the thread that creates the view model, so data events
            // can be delivered on that thread.
            _dispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);

            _gainMapManager = new GainMapManager();
            _gainMapManager.OnUpdatedGainMap += OnGainMapUpdated;

            projectManager.OnUnloadingProject += OnUnloadProject;

            DetectCamerasFromImageFiles();

            // The recommended minimum is inserted from kMinRecommendedImages, so the text follows
            // the constant.
            _helpText = "Create GainMaps for the checked cameras based on analysis of the selected images. It works best if it is a large amount of images (" + kMinRecommendedImages + "+),\n" +
                       "and they are flown in different directions over a 'diverse' area.\n" +
                       "\n" +
                       "GainMaps are stored per camera (serial number), and if the use of GainMaps is enabled in 'Settings', it will be picked up during any image processing.\n" +
                       "\n" +
                       "If a new GainMap is created (shown in the first column), it must be saved in order to be used (active).\n" +
                       "If previews have already been created (e.g. for color balancing), there is an option (in the 'hamburger' menu in the toolbar menu) to delete all the previews,\n" +
                       "so they will be automatically re-created using the new GainMaps\n" +
                       "\n" +
                       "GainMaps can also be backed up and restored (right-click on the camera or backup or use the 'hamburger' menu).";
        }

        /// <summary>
        /// Runs on every window activation. It ensures the subscription and rescans cameras so that
        /// changes made while the window was in the background appear, unless a run is in progress.
        /// </summary>
        private Task Activate(object? sender, ActivationEventArgs args)
        {
            SubscribeToEvents();
            if (!IsRunning)
                DetectCamerasFromImageFiles();
            return Task.CompletedTask;
        }

        private void SubscribeToEvents()
        {
            // Keeps OnViewLoaded and every activation from subscribing the same dispatcher more
            // than once.
            if (_subscriptionKey == -1)
                _subscriptionKey = _projectEventGroup.ImageSelectionChanged.Subscribe(_dispatcher);
        }

        private void UnsubscribeFromEvents()
        {
            if (_subscriptionKey != -1)
            {
                _projectEventGroup.ImageSelectionChanged.Unsubscribe(_subscriptionKey);
                // Resetting the key lets a later SubscribeToEvents subscribe again.
                _subscriptionKey = -1;
            }
        }

        protected override void OnViewLoaded(object view)
        {
            // create title bar
            TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(),centerItem:"")
            {
                MinimizeButtonVisibility = Visibility.Collapsed
            };

            // TitleBar has a private setter without notification, so the change is announced by
            // name here.
            NotifyOfPropertyChange("TitleBar");

            SubscribeToEvents();
            // The activation handler is attached only after the view has loaded.
            Activated += Activate;
            base.OnViewLoaded(view);
        }

        public TitleBarViewModel TitleBar { get; private set; }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            // Unsubscribes before the save prompt, so selection changes during closing no longer
            // trigger rescans.
            UnsubscribeFromEvents();

            return Execute.OnUIThreadAsync(async () =>
            {
                if (HasUnsavedGainMaps)
                {
                    // OnSave is the yes callback and no action is given for no. The flag is
                    // cleared either way, so the prompt is not raised twice.
                    await PopupMessage.ShowYesNo(-1, "GainMap", "There are unsaved gainMaps.\nDo you want to save them?", OnSave, null);
                    HasUnsavedGainMaps = false;
                }

                await base.TryCloseAsync(dialogResult);
            });
        }

        /// <summary>
        /// Any image selection change triggers a full rescan; the event content is not inspected.
        /// Scans are skipped during a run so the camera list stays stable.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (!IsRunning)
                DetectCamerasFromImageFiles();
        }

        /// <summary>
        /// Runs when the project is about to unload. It offers to save, then empties every list
        /// because rows and views refer to the old project, and closes the window.
        /// </summary>
        private void OnUnloadProject()
        {
            Execute.OnUIThreadAsync(async () =>
            {
                if (HasUnsavedGainMaps)
                {
                    await PopupMessage.ShowYesNo(-1, "GainMap", "There are unsaved gainMaps.\nDo you want to save them?", OnSave, null);
                    HasUnsavedGainMaps = false;
                }

                CameraList.Clear();
                LiveAverageViews.Clear();
                CurrentAverageViews.Clear();
                BackupAverageViews.Clear();

                await base.TryCloseAsync();
            });
        }

        private string _helpText;

        public string HelpText
        {
            get => _helpText;
            private set => Set(ref _helpText, value);
        }

        private bool _showInfoPopUp;
        public bool ShowInfoPopUp
        {
            set => Set(ref _showInfoPopUp, value);
            get => _showInfoPopUp;
        }

        public string PopUpTitle
        {
            get => _popUpTitle;
            set => Set(ref _popUpTitle, value);
        }

        private PropertyChangedBase? _infoPanel;
        public PropertyChangedBase? InfoPanel
        {
            get => _infoPanel;
            private set => Set(ref _infoPanel, value);
        }

        /// <summary>
        /// Acts as a toggle: a second press closes the open popup instead of reopening it.
        /// </summary>
        public void OnHelp()
        {
            if(ShowInfoPopUp)
            {
                OnCloseInfoPopup();
                return;
            }
            ShowInfoPopupWindow("GainMap Help", _helpText);
        }

        private void ShowInfoPopupWindow(string title, string message)
        {
            _helpPanel.HelpText = message;
            PopUpTitle = title;
            InfoPanel = _helpPanel;
            ShowInfoPopUp = true;
        }

        public void OnCloseInfoPopup()
        {
            ShowInfoPopUp = false;
        }


        /// <summary>
        /// Only logs the value it receives.
        /// </summary>
        public void OnTest(int i)
        {
            Logger.LogDebug($"OnTest({i})");
        }

        /// <summary>
        /// Escape stops, R refreshes and S toggles start and stop. Any other key is marked
        /// unhandled so it can be processed further, and the base handler is called in every case.
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            args.Handled = true;
            var isCtrlOrShiftDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ||
                                    Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            switch (args.Key)
            {
                case Key.Escape: // close
                    args.Handled = true;
                    OnStop();
                    break;
                case Key.R:
                    args.Handled = true;
                    OnRefresh();
                    break;
                case Key.S:
                    args.Handled = true;
                    // A second S pressed during a run cancels it, because IsRunning is still true.
                    if (IsRunning)
                        OnStop();
                    else
                        OnStart();
                    break;

                default:
                    args.Handled = false;
                    break;
            }

            base.OnPreviewKeyDown(sender, args);
        }

        /// <summary>
        /// Builds or updates CameraList. The highlighted images only decide whether a scan happens
        /// and feed the image count; the cameras themselves come from every image in the project's
        /// full set, one representative image per serial number. For compound cameras, the left and
        /// right raw files are opened to read each sensor's own serial number.
        /// </summary>
        public void DetectCamerasFromImageFiles()
        {
            // Get existing gain map files
            var gainMapFiles = GetGainMapFiles();

            // get the images already processed
            _imageList = _imageSelection.GetHighlightedImages();
            // Updates the count, and may show a popup about too few images, before the early
            // return below.
            UpdateNoOfImages();

            if (_imageList.Count == 0)
                return;

            // get unique camera serial numbers from images
            var serialNos = _imageSelection.GetHighlightedImages().Select(x => x.CameraSerialNo).Distinct().ToList();

            // and then camera configurations from the selected unique camera images
            // NB: A compound camera will have several images (L + R + Compound) with the same camera serial number
            var set1 = _projectManager.FullSet.Images.Values.ToList();
            // A compound camera's L, R and compound images share one serial number, so Distinct
            // yields one entry per camera unit.
            var cameraSerialNos = set1.Select(x => x.CameraSerialNo).Distinct().ToList();

            foreach (var serialNumber in cameraSerialNos)
            {
                var image = set1.FirstOrDefault(i => i.CameraSerialNo == serialNumber);
                if (image == null)
                    continue;

                var model = CameraList.FirstOrDefault(c => c.SerialNo == serialNumber);

                if (image.IsCompoundImage)
                {
                    // A compound image maps to two raw files whose metadata carries each sensor's
                    // serial number, and these serials name the gain map files.
                    var fileL = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
                    var fileR = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);
                    var leftSerialNo = GetSerialNo(fileL);
                    var rightSerialNo = GetSerialNo(fileR);
                    var name = image.Configuration!.Name; // NB: Also unique with two images per "camera"
                    // Example: left serial A and right serial B count as having a gain map only if
                    // both A and B are keys, that is, both A.map and B.map are in the folder.
                    var hasGainMap = gainMapFiles.ContainsKey(leftSerialNo) && gainMapFiles.ContainsKey(rightSerialNo);

                    if (model == null)
                    {
                        // New rows are subscribed to all five row events. Existing rows keep their
                        // earlier subscriptions and only get HasGainMap refreshed, so handlers are
                        // not attached twice.
                        model = new CameraViewModel(_gainMapFolder, name, serialNumber, hasGainMap, leftSerialNo, rightSerialNo);
                        model.OnCameraGainMapDeleted += OnCameraGainMapDeleted;
                        model.OnCameraCheckedChanged += OnCameraCheckedChange;
                        model.OnCameraSelectedChanged += OnCameraSelectedChange;
                        model.OnBackupSelectedChanged += OnBackupSelectedChange;
                        model.OnBackupRestored += OnBackupRestored;
                        CameraList.Add(model);
                    }
                    else
                        model.HasGainMap = hasGainMap;
                }
                else
                {
                    // A single camera uses its own serial number as its gain map file name.
                    var hasGainMap = gainMapFiles.ContainsKey(serialNumber);
                    var name = image.Configuration!.Name;

                    if (model == null)
                    {
                        model = new CameraViewModel(_gainMapFolder, name, serialNumber, hasGainMap, null,null);
                        model.OnCameraGainMapDeleted += OnCameraGainMapDeleted;
                        model.OnCameraCheckedChanged += OnCameraCheckedChange;
                        model.OnCameraSelectedChanged += OnCameraSelectedChange;
                        model.OnBackupSelectedChanged += OnBackupSelectedChange;
                        model.OnBackupRestored += OnBackupRestored;
                        CameraList.Add(model);
                    }
                    else
                        model.HasGainMap = hasGainMap;
                }
            }

            // Start availability depends on the camera list and image list just rebuilt.
            NotifyOfPropertyChange(() => IsStartEnabled);
            NotifyOfPropertyChange(() => StartButtonToolTip);
        }

        /// <summary>
        /// Removes the deleted camera's views from CurrentAverageViews by matching the .png path;
        /// for a compound camera, both sides are removed.
        /// </summary>
        private void OnCameraGainMapDeleted(CameraViewModel camera)
        {
            if (camera.IsCompound)
            {
                var fileName = Path.Combine(_gainMapFolder, camera.LeftSerialNo + ".png");
                RemoveExistingGainMap(CurrentAverageViews, fileName);
                fileName = Path.Combine(_gainMapFolder, camera.RightSerialNo + ".png");
                RemoveExistingGainMap(CurrentAverageViews, fileName);
            }
            else
            {
                var fileName = Path.Combine(_gainMapFolder, camera.SerialNo + ".png");
                RemoveExistingGainMap(CurrentAverageViews, fileName);
            }
        }

        private void OnCameraCheckedChange(CameraViewModel camera, bool isChecked)
        {

            NotifyOfPropertyChange(() => IsStartEnabled);
            NotifyOfPropertyChange(() => StartButtonToolTip);
        }

        /// <summary>
        /// Mirrors row selection into CurrentAverageViews. A plain click clears the views and
        /// deselects other rows, while Ctrl adds to the selection. Selecting a camera with a gain
        /// map loads its .png files; deselecting, or selecting one without a map, removes any views
        /// with those paths.
        /// </summary>
        private void OnCameraSelectedChange(CameraViewModel camera, bool isSelected, bool ctrlKey)
        {
            // deselect all other cameras
            if (!ctrlKey && isSelected)
            {
                foreach (var model in CameraList)
                {
                    if (camera != model)
                        model.IsSelected = false;
                }
                
                // clear current gain maps list
                CurrentAverageViews.Clear();
            }

            if (isSelected && camera.HasGainMap)
            {
                if (camera.IsCompound)
                {
                    var fileName = Path.Combine(_gainMapFolder, camera.LeftSerialNo + ".png");
                    // The _L and _R suffixes on the shared camera serial tell the two sides apart.
                    LoadExistingGainMap(CurrentAverageViews, fileName, camera.SerialNo + "_L");
                    fileName = Path.Combine(_gainMapFolder, camera.RightSerialNo + ".png");
                    LoadExistingGainMap(CurrentAverageViews, fileName, camera.SerialNo + "_R");
                }
                else
                {
                    var fileName = Path.Combine(_gainMapFolder, camera.SerialNo + ".png");
                    LoadExistingGainMap(CurrentAverageViews, fileName, camera.SerialNo);
                }
            }
            else
            {
                if (camera.IsCompound)
                {
                    var fileName = Path.Combine(_gainMapFolder, camera.LeftSerialNo + ".png");
                    RemoveExistingGainMap(CurrentAverageViews, fileName);
                    fileName = Path.Combine(_gainMapFolder, camera.RightSerialNo + ".png");
                    RemoveExistingGainMap(CurrentAverageViews, fileName);
                }
                else
                {
                    var fileName = Path.Combine(_gainMapFolder, camera.SerialNo + ".png");
                    RemoveExistingGainMap(CurrentAverageViews, fileName);
                }
            }

            NotifyOfPropertyChange(() => IsStartEnabled);
            NotifyOfPropertyChange(() => StartButtonToolTip);
        }

        /// <summary>
        /// Reloads the views of every selected camera that has a gain map so they show the files
        /// now on disk; used after saving and after a restore. Removing first keeps a file from
        /// appearing twice.
        /// </summary>
        private void UpdateCurrentActive()
        {
            foreach (var model in CameraList)
            {
                if (model.IsSelected && model.HasGainMap)
                {
                    if (model.IsCompound)
                    {
                        var fileName = Path.Combine(_gainMapFolder, model.LeftSerialNo + ".png");
                        RemoveExistingGainMap(CurrentAverageViews, fileName);
                        fileName = Path.Combine(_gainMapFolder, model.RightSerialNo + ".png");
                        RemoveExistingGainMap(CurrentAverageViews, fileName);
                    }
                    else
                    {
                        var fileName = Path.Combine(_gainMapFolder, model.SerialNo + ".png");
                        RemoveExistingGainMap(CurrentAverageViews, fileName);
                    }

                    if (model.IsCompound)
                    {
                        var fileName = Path.Combine(_gainMapFolder, model.LeftSerialNo + ".png");
                        LoadExistingGainMap(CurrentAverageViews, fileName, model.SerialNo + "_L");
                        fileName = Path.Combine(_gainMapFolder, model.RightSerialNo + ".png");
                        LoadExistingGainMap(CurrentAverageViews, fileName, model.SerialNo + "_R");
                    }
                    else
                    {
                        var fileName = Path.Combine(_gainMapFolder, model.SerialNo + ".png");
                        LoadExistingGainMap(CurrentAverageViews, fileName, model.SerialNo);
                    }
                }
            }
        }

        /// <summary>
        /// Asks every camera row to back up its current gain map and reports the result, for
        /// example 3 of 4 when one row's backup returns false.
        /// </summary>
        public void OnBackupAll()
        {
            var count = 0;
            var success = 0;
            foreach (var model in CameraList)
            {
                count++;
                if (model.BackupCurrentGainMap())
                    success++;
            }

            Status = $"{success} of {count} successfully backed up";
        }

        /// <summary>
        /// Uses the same selection model as the camera rows, but across the backups of all rows.
        /// Without Ctrl, selecting a backup deselects every other selected backup and clears the
        /// backup views. A view is loaded only if the file exists in the backup's own directory;
        /// otherwise any views with that path are removed.
        /// </summary>
        private void OnBackupSelectedChange(BackupViewModel backup, bool isSelected, bool ctrlKey)
        {
            if (!ctrlKey && isSelected)
            {
                // deselect all other cameras
                  foreach (var model in CameraList)
                    {
                    foreach (var m in model.BackupList)
                        if (backup != m && m.IsSelected)
                            m.IsSelected = false;
                }
                BackupAverageViews.Clear();
            }

            if (backup.Camera.IsCompound)
            {
                var fileName = Path.Combine(backup.Directory, backup.Camera.LeftSerialNo + ".png");
                if (isSelected && File.Exists(fileName))
                    LoadExistingGainMap(BackupAverageViews, fileName, backup.Name + "_L");
                else 
                    RemoveExistingGainMap(BackupAverageViews, fileName);

                fileName = Path.Combine(backup.Directory, backup.Camera.RightSerialNo + ".png");
                if (isSelected && File.Exists(fileName))
                    LoadExistingGainMap(BackupAverageViews, fileName, backup.Name + "_R");
                else 
                    RemoveExistingGainMap(BackupAverageViews, fileName);
            }
            else
            {
                var fileName = Path.Combine(backup.Directory , backup.Camera.SerialNo + ".png");
                if(isSelected && File.Exists(fileName))
                    LoadExistingGainMap(BackupAverageViews, fileName, backup.Name);
                else 
                    RemoveExistingGainMap(BackupAverageViews, fileName);
            }
        }

        /// <summary>
        /// Reloads the current views after a row reports that a backup was restored.
        /// </summary>
        private void OnBackupRestored(CameraViewModel camera)
        {
            // Restore current gain maps
            UpdateCurrentActive();
        }

        /// <summary>
        /// Also triggered by the R key.
        /// </summary>
        public void OnRefresh()
        {
            DetectCamerasFromImageFiles();
        }

        /// <summary>
        /// Get a list of existing cameras with a gainMap
        /// </summary>
        /// <returns>Dictionary with a list of respective camerea serial number and corresponding gain map file</returns>
        private Dictionary<string, string> GetGainMapFiles()
        {
            var resultList = new Dictionary<string, string>();
            try
            {
                // Only .map files mark a camera as having a gain map. The key is the file name
                // without extension, which OnSave writes as the serial number.
                var fileNames = Directory.GetFiles(_gainMapFolder, "*.map");
                foreach (var file in fileNames)
                    resultList.TryAdd(Path.GetFileNameWithoutExtension(file), file);
            }

            catch (Exception e)
            {
                // A missing or unreadable folder is logged and yields an empty dictionary, so
                // every camera is shown without a gain map.
                Logger.LogWarning("Unable to list GainMap files. Exception: " + e.Message);
            }

            return resultList;
        }

        /// <summary>
        /// Creates a view with the current display flags and adds it only if SetGainMap reads the
        /// file; a failure just sets Status.
        /// </summary>
        private void LoadExistingGainMap(BindableCollection<AverageViewModel> list, string file, string title)
        {
            var model = new AverageViewModel
            {
                ShowIntensity = ShowIntensity,
                ShowInfo = ShowInfo,
                Title = title,
                ImageWidth = 320
            };

            if (model.SetGainMap(file))
                list.Add(model);
            else
                Status = "Unable to read GainMap " + file;
        }

        private void RemoveExistingGainMap(BindableCollection<AverageViewModel> list, string file)
        {
            // Repeats until no entry matches, so duplicate views of the same file are all removed;
            // with an empty list or no match, it returns at once.
            for(; ;)
            {
                var model = list.FirstOrDefault(a => a.FileName == file);
                if (model == null)
                    return;
                list.Remove(model);
            }
        }

        /// <summary>
        /// Schedules the async run on the UI thread without awaiting it, so key and button handlers
        /// return immediately.
        /// </summary>
        public void OnStart()
        {
            Execute.OnUIThreadAsync(OnStartAsync);
        }

        /// <summary>
        /// Runs one gain map pass. It refreshes the image count, requires at least one checked
        /// camera, then switches to one image per highlighted capture point. For each checked
        /// camera, it collects the left (or only) raw paths, plus the right ones for compound
        /// cameras, and reads the sensor serials from the first file of each list. Each list is
        /// averaged through the manager on a worker task, and the results stay unsaved in
        /// _averageList.
        /// </summary>
        public async Task OnStartAsync()
        {
            if (IsRunning)
            {
                Status = "Already running";
                return;
            }

            // get the images already processed
            _imageList = _imageSelection.GetHighlightedImages();
            UpdateNoOfImages();

            // get the cameras (serialno) with check-marks
            var selectedCameras = CameraList.Where(model => model.IsChecked).ToList();
            if (selectedCameras.Count == 0)
            {
                Status = "No cameras has check-marks";
                return;
            }

            // Setting IsRunning also rescans cameras once before the run, and blocks event-driven
            // rescans until it ends.
            IsRunning = true;

            // Get all images (one per capture point) according to the camera model and highlighted/selected status

            _imageList = _imageSelection
                .GetHighlightedCapturePoints(
                    true); // Get capture point with image for selected cameras, but only highlighted/selected captures

            // Calculate the progress bar length based on the number of cameras with images
            var progressBarLength = 0;
            // One progress step per averaged side; for example, two compound cameras and one
            // single camera give 2 + 2 + 1 = 5.
            foreach (var cam in selectedCameras)
                progressBarLength += cam.IsCompound ? 2 : 1;

            // Create cancelable progress bar with job group 
            // which shows total progress for all image calculations
            var jobGroup = MultiProgressBar.Create("Create GainMaps", false,
                delegate
                {
                    // Cancelling the progress dialog takes the same path as Escape.
                    OnStop();
                    Logger.LogDebug("Gain Map Creation Canceled");
                });

            IProgressBar? cameraProgress = null;

            // Add progress bar to the job group
            cameraProgress = jobGroup.AddJob("Camera");
            await cameraProgress.SetMax(progressBarLength);

            // for each camera model with check mark, calculate gain map and save in list
            foreach (var camera in selectedCameras)
            {
                // get the images for this camera
                var cameraImages = _imageList.FindAll(i => i.CameraSerialNo == camera.SerialNo);
                // Matching uses the row's serial, which for a compound camera is the shared
                // serial. A camera without images is skipped without advancing the progress bar.
                if (cameraImages.Count == 0)
                    continue;

                // Keys are raw file paths. The bool records whether the file exists, but only the
                // keys are passed on to averaging.
                var fileListLeft = new Dictionary<string, bool>();
                var fileListRight = new Dictionary<string, bool>();

                var isCompound = false;
                foreach (var imageData in cameraImages)
                {
                    if (imageData.IsCompoundImage)
                    {
                        isCompound = true;
                        // Get path of raw image
                        var filePathL = _projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID);
                        var filePathR = _projectManager.PathAnalyzer.PathToRightRawFile(imageData.UniqueID);
                        fileListLeft.Add(filePathL, File.Exists(filePathL));
                        fileListRight.Add(filePathR, File.Exists(filePathR));
                    }
                    else
                    {
                        // Get path of raw image
                        var filePathL = _projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID);
                        // A non-compound image uses the left raw path as its single file.
                        fileListLeft.Add(filePathL, File.Exists(filePathL));
                    }
                }

                // get the left and right serial numbers from the first file (NB: assuming the same for all)
                string? leftSerialNo = null;
                string? rightSerialNo = null;
                // Serials come from the first file only. GetSerialNo returns null if that file is
                // missing or has no tag, and the gap is then only logged after averaging.
                if (fileListLeft.Count > 0)
                    leftSerialNo = GetSerialNo(fileListLeft.First().Key);

                if (fileListRight.Count > 0)
                    rightSerialNo = GetSerialNo(fileListRight.First().Key);

                var config = _convertConfigProvider.GetDefaultConvertConfig();
                config.GainMaskFileName = string.Empty; // we don't want to use the existing gain map

                // Averaging runs on a pool thread, while the view models are created through
                // Execute.OnUIThread because the collections are bound to the view.
                await Task.Run(async () =>
                {
                    // ==================================================================================================
                    // Calculate Gain Map for L or compound-L camera
                    // ==================================================================================================
                    Execute.OnUIThread(() =>
                    {
                        // This model becomes the target of OnGainMapUpdated, so intermediate
                        // averages appear in it while the side is computed.
                        AverageModel = new AverageViewModel
                        {
                            ShowIntensity = ShowIntensity,
                            ShowInfo = ShowInfo,
                            Title = leftSerialNo!,
                            ImageWidth = 320

                        };
                        // find the model in list 
                        var model = LiveAverageViews.FirstOrDefault(a => a.Title == AverageModel.Title);
                        // Replaces any earlier live view with the same serial title, so a rerun
                        // shows one live view per sensor.
                        LiveAverageViews.Remove(model);
                        LiveAverageViews.Add(AverageModel);
                    });

                    var titleText = camera.Name;
                    if (isCompound)
                        titleText += " L";

                    if (cameraProgress != null)
                        await cameraProgress.UpdateProgress(1);

                    // Each side is awaited in turn, so sides and cameras are averaged one after
                    // another, not in parallel.
                    var avgImageL = await _gainMapManager.CreateAverage(jobGroup, config, fileListLeft.Keys.ToList(), titleText);
                    if (!string.IsNullOrEmpty(leftSerialNo))
                    {
                        // An existing entry for this serial is replaced by the new average.
                        if (_averageList.ContainsKey(leftSerialNo))
                            _averageList.Remove(leftSerialNo);
                        _averageList.Add(leftSerialNo, avgImageL);
                    }
                    else
                        Logger.LogWarning("No serial number for left camera");

                    // ==================================================================================================
                    // Calculate Gain Map for R compound-R camera
                    // ==================================================================================================
                    if (isCompound && IsRunning)
                    {
                        titleText = camera.Name + "R";
                        Execute.OnUIThread(() =>
                        {
                            AverageModel = new AverageViewModel
                            {
                                ShowIntensity = ShowIntensity,
                                ShowInfo = ShowInfo,
                                Title = rightSerialNo!,
                                ImageWidth = 320

                            };
                            // find the model in list 
                            var model = LiveAverageViews.FirstOrDefault(a => a.Title == AverageModel.Title);
                            LiveAverageViews.Remove(model);
                            LiveAverageViews.Add(AverageModel);
                        });

                        if (cameraProgress != null)
                            await cameraProgress.UpdateProgress(1);
                        var avgImageR =
                            await _gainMapManager.CreateAverage(jobGroup, config, fileListRight.Keys.ToList(), titleText);

                        if (!string.IsNullOrEmpty(rightSerialNo))
                        {
                            if (_averageList.ContainsKey(rightSerialNo))
                                _averageList.Remove(rightSerialNo);
                            _averageList.Add(rightSerialNo, avgImageR);
                        }
                        else
                            Logger.LogWarning("No serial number for right camera");
                    }
                });
            }

            // cameraProgress is always assigned before the loop, so it can be closed here.
            cameraProgress.Close();
            await Task.Delay(700);
            jobGroup.Done(false);

            // Clearing AverageModel detaches live updates; setting IsRunning to false then
            // re-evaluates the start button state.
            AverageModel = null;
            IsRunning = false;
            // _averageList is not cleared per run, so this flag and the count include averages
            // kept from earlier runs that have not been discarded.
            HasUnsavedGainMaps = _averageList.Count > 0;

            switch (_averageList.Count)
            {
                case 0:
                    Status = "No Gain Maps Completed";
                    break;
                case 1:
                    Status = "1 Gain Map Completed - but it needs to be saved";
                    break;
                default:
                    Status = $"{_averageList.Count} Gain Maps Completed - but they need to be saved";
                    break;
            }
        }

        /// <summary>
        /// Reads the serial number tag from a raw file's metadata with the image SDK. It returns
        /// null when the file does not exist, lacks the tag, or cannot be read, and logs only the
        /// read failure.
        /// </summary>
        private string? GetSerialNo(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    var rawImage = new RawImage(fileName);
                    if (rawImage.TagExists(TagId.SerialNumber))
                    {
                        var tag = rawImage.GetTag(TagId.SerialNumber);
                        return tag.StringValue;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to read IIQ metadata " + fileName + ".Exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The returned task is not awaited; the save prompt still runs inside TryCloseAsync.
        /// </summary>
        public void OnClose()
        {
            TryCloseAsync();
        }

        /// <summary>
        /// Marks the run as stopped first, so the right-side pass sees it, then asks the manager to
        /// cancel the current average.
        /// </summary>
        public void OnStop()
        {
            IsRunning = false;
            _gainMapManager.Cancel();
        }

        /// <summary>
        /// Order matters: existing gain maps are backed up before being overwritten. Each average
        /// is then smoothed with the selected option and written as a .png and a .map, both named
        /// by serial number. Finally the camera table is rescanned so HasGainMap reflects the new
        /// files, and the current views are reloaded.
        /// </summary>
        public void OnSave()
        {
            // first backup existing gainMaps
            foreach (var serialNo in _averageList.Keys)
            {
                // A key may be a single camera's serial or one side of a compound camera, so all
                // three serial fields are checked. A compound camera with two new averages is
                // backed up once per side.
                var model = CameraList.FirstOrDefault(c => c.SerialNo == serialNo || c.LeftSerialNo == serialNo || c.RightSerialNo == serialNo);
                model?.BackupCurrentGainMap();
            }


            // save calculated gainMaps
            foreach (var item in _averageList)
            {
                var file = Path.Combine(_gainMapFolder, item.Key + ".png");
                var file2 = Path.Combine(_gainMapFolder, item.Key + ".map");
                var avg = GainMapManager.GetAverageAsFloat(item.Value, _smoothOption);
                _gainMapManager.SaveGainMap(avg, file, file2);
            }

            // no need to show unsaved images
            LiveAverageViews.Clear();

            // Only the live views and the unsaved flag are reset; _averageList keeps its entries.
            HasUnsavedGainMaps = false;

            // Update table next to save (to show if a gainMap exists etc)
            DetectCamerasFromImageFiles();

            // and update the current gainMaps list with active ones
            UpdateCurrentActive();

            // and tell user
            Status = "Gain Maps saved and activated - previous Gain Maps have been backed up";
        }

        /// <summary>
        /// Clear all IIQ previews - this will force to re-create them, but with any updated GainMaps
        /// </summary>
        public void OnClearIIQPreviews()
        {
            // Runs synchronously under a busy cursor and removes the project's IIQ preview set.
            // The progress bar is closed before the group finishes, and the cursor is disposed
            // last.
            var busy = new P1WindowsFoundation.Window.UiBusyCursor();
            var jobGroup = MultiProgressBar.Create("Deleting IIQ previews", false, null);
            var progressBar = jobGroup.AddJob("Deleting");
            _projectManager.PreviewsManager.RemoveSet(_projectManager.NewIIQPreviewSetId, false, progressBar);
            progressBar.Close();

            jobGroup.Done();
            busy.Dispose();
        }

        /// <summary>
        /// Discards all computed averages and their live views without touching any files.
        /// </summary>
        public void OnClearUnsaved()
        {
            LiveAverageViews.Clear();
            _averageList.Clear();
            HasUnsavedGainMaps = false;
        }

        /// <summary>
        /// Returns the raw file name without extension. For compound images, every trailing L is
        /// trimmed, or else every trailing R; for example, CAP0012L becomes CAP0012.
        /// </summary>
        private string? GetFileName(ImageData imageData)
        {
            var fileName = Path.GetFileNameWithoutExtension(imageData.RawFilePath);

            if (fileName != null && imageData.IsCompoundImage)
            {
                if (fileName.EndsWith('L'))
                    fileName = fileName.TrimEnd('L');
                else if (fileName.EndsWith('R'))
                    fileName = fileName.TrimEnd('R');
            }

            return fileName;
        }

        /// <summary>
        /// Receives intermediate averages from the manager during CreateAverage. ImageWidth becomes
        /// the larger of the row count and 400, so 300 rows give 400 and 600 rows give 600. The
        /// image is passed only to AverageModel, so once a run sets it to null, updates change only
        /// the width.
        /// </summary>
        private void OnGainMapUpdated(Image<Gray, float> grayImage)
        {
            ImageWidth = Math.Max(grayImage.Rows, 400);
            NotifyOfPropertyChange(()=> AverageImage);
            NotifyOfPropertyChange(()=> ImageWidth);
            AverageModel?.SetAverage(grayImage, _smoothOption);
        }

        /// <summary>
        /// Acts only when the count differs from the last one seen. When idle, zero images shows a
        /// popup asking for a selection, 1 to 49 shows a popup recommending more, and 50 or more
        /// closes any open popup. During a run, only the stored count changes.
        /// </summary>
        private void UpdateNoOfImages()
        {
            if (_imageList!.Count == _noOfImagesInList)
                return;

            _noOfImagesInList = _imageList.Count;

            if (!IsRunning)
            {
                if (_noOfImagesInList == 0)
                {
                    var message = "No images selected.\n\nPlease select the images to be used for creating the gain maps.\n" +
                        $"The more images, the better result ({kMinRecommendedImages}+)";
                    ShowInfoPopupWindow("No Images Selected", message);
                    Status = "No images selected";
                }
                else if (_noOfImagesInList < kMinRecommendedImages)
                {
                    var message = $"{_imageList.Count} images selected.\n\n" +
                                  $"Consider selecting more images.\n\n" +
                                  $"While you can create a GainMap with {_imageList.Count} images," +
                                  $"the result will be better with more images ({kMinRecommendedImages}+).";
                    ShowInfoPopupWindow($"{_imageList.Count} Images Selected", message);
                    Status = $"{_imageList.Count} images selected. Consider selecting more images for a better result";
                }
                else
                {
                    if (ShowInfoPopUp)
                        OnCloseInfoPopup();
                    Status = $"{_imageList.Count} images selected";
                }

                NotifyOfPropertyChange(() => IsStartEnabled);
                NotifyOfPropertyChange(() => StartButtonToolTip);
            }
        }

        /// <summary>
        /// Threshold used by UpdateNoOfImages and the help text.
        /// </summary>
        private const int kMinRecommendedImages = 50;

        public string Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public BitmapSource? AverageImage
        {
            get => _averageImage;
            set => Set(ref _averageImage, value);
        }

        public AverageViewModel? AverageModel
        {
            get => _averageModel;
            set => Set(ref _averageModel, value);
        }

        public int ImageWidth
        {
            get => _imageWidth;
            set => Set(ref _imageWidth, value);
        }

        /// <summary>
        /// Setting true rescans cameras; setting false refreshes the start button state and
        /// tooltip. Either action happens on every set, even when the value is unchanged.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                Set(ref _isRunning, value);
                if (!_isRunning)
                {
                    NotifyOfPropertyChange(() => IsStartEnabled);
                    NotifyOfPropertyChange(() => StartButtonToolTip);
                }
                else
                {
                    DetectCamerasFromImageFiles();
                }
            }
        }

        public bool HasUnsavedGainMaps
        {
            get => _hasUnsavedGainMaps;
            set => Set(ref _hasUnsavedGainMaps, value);
        }

        /// <summary>
        /// Names of the enum values offered for selection; SelectedSmoothOption maps the chosen
        /// name back to a value.
        /// </summary>
        public IEnumerable<string> SmoothOptions => Enum.GetNames(typeof(GainMapManager.SmoothOption));

        /// <summary>
        /// A name that does not parse falls back to the enum's default value rather than keeping
        /// the previous option.
        /// </summary>
        public string SelectedSmoothOption
        {
            get => _selectedSmoothOption;
            set
            {
                _selectedSmoothOption = value;
                NotifyOfPropertyChange(() => SelectedSmoothOption);
                _smoothOption = Enum.TryParse(_selectedSmoothOption, out GainMapManager.SmoothOption result) 
                    ? result 
                    : default(GainMapManager.SmoothOption);
            }
        }

        /// <summary>
        /// Pushes the flag into every existing view and the live model; views created later read it
        /// when they are constructed.
        /// </summary>
        public bool ShowIntensity
        {
            get => _showIntensity;
            set
            {
                Set(ref _showIntensity, value);
                foreach (var item in BackupAverageViews)
                    item.ShowIntensity = value;
                foreach (var item in CurrentAverageViews)
                    item.ShowIntensity = value;
                foreach (var item in LiveAverageViews)
                    item.ShowIntensity = value;
                if (AverageModel != null)
                    AverageModel.ShowIntensity = value;
            }
        }

        /// <summary>
        /// Propagates the info overlay flag the same way as ShowIntensity.
        /// </summary>
        public bool ShowInfo
        {
            get => _showInfo;
            set
            {
                Set(ref _showInfo, value);
                foreach (var item in BackupAverageViews)
                    item.ShowInfo = value;
                foreach (var item in CurrentAverageViews)
                    item.ShowInfo = value;
                foreach (var item in LiveAverageViews)
                    item.ShowInfo = value;
                if (AverageModel != null)
                    AverageModel.ShowInfo = value;
            }
        }


        /// <summary>
        /// Requires a checked camera, no run in progress and a non-empty image list. As a computed
        /// property, it relies on callers raising its change notification.
        /// </summary>
        public bool IsStartEnabled =>
            CameraList.Any(c => c.IsChecked) && !_isRunning && _imageList.Any();

        /// <summary>
        /// Lists the three conditions behind IsStartEnabled, each as yes or no.
        /// </summary>
        public string StartButtonToolTip
        {
            get
            {
                var isCameraChecked = CameraList.Any(c => c.IsChecked) ? "yes" : "no";
                var isRunning = _isRunning ? "yes" : "no";
                var imagesSelected = _imageList.Any() ? "yes" : "no";
                return
                    $"Start generating GainMaps,\n" +
                    $"Camera selected: {isCameraChecked}\n" +
                    $"Images selected: {imagesSelected}\n" +
                    $"Already running: {isRunning}\n";
            }
        }
    }
}
