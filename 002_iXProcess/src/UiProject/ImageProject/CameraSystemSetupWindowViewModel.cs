/*
 * Edits camera system configurations in a window: four built-in systems are built in code, custom
 * ones are read from JSON files in the application's camera config folder, and either kind can be
 * selected by name, edited, saved, imported, exported or deleted. Setting SelectedCameraSystemName
 * drives the editing: it looks the name up among built-ins and then customs, writes pending edits
 * of the previous system back into its list, wraps the chosen system in a fresh
 * CameraSystemConfigViewModel and takes a snapshot for Cancel. A _dirty flag, raised by Name
 * changes, camera additions or deletions and property changes of the selected system, decides
 * whether closing asks to save. The built-in and custom name lists are projections of the two
 * configuration lists, so a name's index in either list also indexes its configuration list.
 */
using iXProcess.UiCameraSelector;
using iXProcess.EventGroups;
using VelvaTo.CameraSystem;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using DalveRix.DataEvents;
using P1WindowsFoundation.UiTitleBar;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Text.Json;
using System.Linq;

using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using TextBox = System.Windows.Controls.TextBox;

namespace iXProcess.UiProject.ImageProject
{
    /// <summary>
    /// UI for configuring camera systems.
    /// </summary>
    internal class CameraSystemSetupWindowViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// Copy of the selected system taken at selection. OnCancel restores a custom system from
        /// it, and SelectCameraSystem uses its name to find where to write edits back.
        /// </summary>
        private CameraSystemConfiguration _originalConfig;
        /// <summary>
        /// Set by Name assignments, camera additions and deletions and system property changes;
        /// cleared on selection, view load and save. OnClose prompts to save only while it is set.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Serial numbers handed to each CameraSystemConfigViewModel built here through
        /// UpdateSerialNumbers.
        /// </summary>
        public List<string> SerialNumbers { get; set; } = new List<string>();
        /// <summary>
        /// Invoked when the window closes with nothing unsaved, or after SaveAndClose; OnCancel
        /// does not invoke it.
        /// </summary>
        public Action CameraSystemChanged;

        public CameraSystemSetupWindowViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectEventGroup projectEventGroup)
            : base("CamConfigSetup", /* // scriptlib-ignore */
                "Setup Camera Configurations", /* // scriptlib-ignore */
                keyboardHandler
                )
        {
            _projectEventGroup = projectEventGroup;
            CameraConfigLayoutViewModel = new CameraConfigLayoutViewModel(projectEventGroup);
            // Built-ins must exist before the first selection, because the setter only accepts
            // names found in the lists.
            Setup();
            // No snapshot exists yet, so nothing is written back; custom configs load only
            // afterwards, so only a built-in can match here.
            SelectedCameraSystemName = CameraSystemOptions.FirstOrDefault();
            NotifyOfPropertyChange("Cameras");
            _projectEventGroup.SelectedCamera.Subscribe(new DataEventDispatcher(this), (int)EventId.kSelectedCamera);
            LoadCustomConfigs();
        }

        #region Overrides 
        protected override void OnViewLoaded(Object view)
        {
            // The title bar's close action goes through OnClose, so unsaved changes still prompt.
            TitleBar = new TitleBarViewModel(this, () => OnClose());
            NotifyOfPropertyChange("TitleBar");
            base.OnViewLoaded(view);
            // Reset after base loading so the window opens unmodified; the event group's
            // orientation flag is forced on while open, and the close paths overwrite it with
            // UsePhysicalCameraOrientation.
            _dirty = false;
            CameraSystemConfigUpdated = false;
            _projectEventGroup.UsePhysicalCameraOrientation.Data = true;
            CameraSystemViewModel.UpdateSerialNumbers(SerialNumbers);
        }
        #endregion
        /// <summary>
        /// Receives the events of the SelectedCamera subscription made in the constructor and
        /// ignores them.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
        }

        #region Events
        /// <summary>
        /// Client id passed with the SelectedCamera subscription.
        /// </summary>
        private enum EventId
        {
            kSelectedCamera = 0,
        }

        #endregion

        private ProjectEventGroup _projectEventGroup;


        #region Properties
        /// <summary>
        /// Delegates to the current CameraSystemConfigViewModel, so its contents change whenever a
        /// system is selected or imported; this class raises "Cameras" itself after such swaps.
        /// </summary>
        public Caliburn.Micro.BindableCollection<CameraConfigViewModel> Cameras => CameraSystemViewModel.Cameras;

        private string _name = "";
        public string Name
        {
            get { return _name; }
            set 
            {
                // Marks dirty on every assignment, even with an unchanged value, because Set's
                // result is not checked; the SelectedCameraSystemName setter assigns it too.
                Set(ref _name, value);
                _dirty = true;
            }
        }
        public bool CameraSystemConfigUpdated { get; set; } //flag to indicate if camera configuration has been updated
        public CameraConfigLayoutViewModel CameraConfigLayoutViewModel { get; }
        public TitleBarViewModel TitleBar { get; private set; }
        CameraConfigViewModel _selectedCamera = null;

        private CameraSystemConfiguration _selectedCameraSystem = new CameraSystemConfiguration();
        private List<CameraSystemConfiguration> _customCameraSystemOptions = new List<CameraSystemConfiguration>();
        /// <summary>
        /// Rebuilt on each access from _cameraSystemList in list order, so IndexOf on these names
        /// gives the matching index in _cameraSystemList.
        /// </summary>
        public List<string> CameraSystemOptions => _cameraSystemList.Select(n => n.Name).ToList(); // default camera systems
        /// <summary>
        /// Same projection over _customCameraSystemOptions, so name indexes match that list.
        /// </summary>
        public List<string> CustomCameraSystemOptions => _customCameraSystemOptions.Select(n => n.Name).ToList(); // custom camera systems
        private string _cameraConfigFolder; // folder for custome camera configs

        private string _selectedCameraSystemName = "Nadir";
        public string SelectedCameraSystemName 
        { 
            get => _selectedCameraSystemName;
            set
            {
                // Names match exactly against built-ins, then customs; an unknown name leaves the
                // current name and Name untouched, but SelectCameraSystem still runs and reselects
                // the current system.
                List<String> allSystems = new List<string>();
                allSystems.AddRange(CameraSystemOptions);
                allSystems.AddRange(CustomCameraSystemOptions);
                foreach (var system in allSystems)
                {
                    if (system == value)
                    {
                        _selectedCameraSystemName = system;
                        // Assigning Name sets _dirty, so when a name matches and a snapshot
                        // exists, SelectCameraSystem writes the previous system back before
                        // switching.
                        Name = system;
                    }
                }
                SelectCameraSystem(); 
                NotifyOfPropertyChange("SelectedCameraSystemName");
            }
        }
        public CameraSystemConfigViewModel CameraSystemViewModel { get; set; }
        public bool UsePhysicalCameraOrientation { get; set; }

        private List<CameraSystemConfiguration> _cameraSystemList = new List<CameraSystemConfiguration>();

        #endregion
        #region Client Requests
        public void OnAddNew()
        {
            var newCam = CameraSystemViewModel.AddCamera();
            // Subscribing before setting IsSelected lets a SelectedChanged raised by that setter
            // reach OnCameraSelected, which deselects the other cameras.
            newCam.SelectedChanged += OnCameraSelected;
            newCam.IsSelected = true;
            NotifyOfPropertyChange("Cameras");
            _dirty = true;
        }

        public void SetCameraSystemForEdit(CameraSystemConfigViewModel cameraSystem)
        {
            // unsubscribe existing camera config
            if (CameraSystemViewModel != null)
            {
                UnsubscribeToCameras();
            }
            // subscribe to new camera config
            CameraSystemViewModel = cameraSystem;
            if (CameraSystemViewModel != null)
            {
                SubscribeToCameras();
            }

            // The layout view is pointed at the same system whose cameras now report selection
            // changes here.
            CameraConfigLayoutViewModel.SetCameraSystem(cameraSystem);
            NotifyOfPropertyChange("Cameras");
        }

        private void SubscribeToCameras()
        {
            // Each camera's SelectedChanged goes to OnCameraSelected; UnsubscribeToCameras removes
            // the same handlers.
            foreach(var cam in CameraSystemViewModel.Cameras)
            {
                cam.SelectedChanged += OnCameraSelected;
            }
        }
        private void UnsubscribeToCameras()
        {
            foreach (var cam in CameraSystemViewModel.Cameras)
            {
                cam.SelectedChanged -= OnCameraSelected;
            }
        }

        /// <summary>
        /// Go through all cameras, if that camera is selected, deselect other cameras
        /// </summary>
        /// <param name="cam"></param>
        void OnCameraSelected(CameraConfigViewModel cam)
        {
            if (cam.IsSelected)
            {
                foreach (var cam2 in Cameras)
                {
                    if (cam2 != cam)
                        cam2.IsSelected = false;
                }
                // Assigned after the loop because deselecting the others may call back here with
                // IsSelected false and clear _selectedCamera; assigning last leaves it on cam.
                _selectedCamera = cam;
            }
            else
            {
                // A camera deselecting itself clears the selection, so OnDeleteCamera then does
                // nothing.
                _selectedCamera = null;
            }
        }

        public void OnDeleteCamera()
        {
            if (_selectedCamera == null) 
                return;

            var camera = _selectedCamera;
            // The handler is unhooked first, then the camera is removed from the view model
            // collection, the layout and the underlying configuration.
            camera.SelectedChanged -= OnCameraSelected;
            Cameras.Remove(camera);
            CameraConfigLayoutViewModel.Remove(camera);
            CameraSystemViewModel.CameraSystem.RemoveCamera(camera.CameraConfiguration);
            NotifyOfPropertyChange("Cameras");
            _dirty = true;
        }

        public void OnClose()
        {
            if (_dirty)
            {
                // Yes saves under Name and closes; No discards edits through OnCancel.
                PopupMessage.ShowYesNo(-1, "Save Camera System Config",
                    "Camera System Configuration is not saved.\nDo you want to save before closing?",
                    () => SaveAndClose(),
                    () => OnCancel());
            }
            else
            {
                CameraSystemChanged?.Invoke();
                // Pushes UsePhysicalCameraOrientation to the event group, replacing the true set
                // on view load.
                _projectEventGroup.UsePhysicalCameraOrientation.Data = UsePhysicalCameraOrientation;
                TryCloseAsync(null);
            }
        }

        /// <summary>
        /// Save edited camera system as project specific and close the window
        /// </summary>
        private void SaveAndClose()
        {
            // OnSaveAs writes the JSON file and reselects the saved system before the window
            // closes.
            OnSaveAs();
            CameraSystemConfigUpdated = true;
            CameraSystemChanged?.Invoke();
            _projectEventGroup.UsePhysicalCameraOrientation.Data = UsePhysicalCameraOrientation;
            TryCloseAsync(null);
        }
        public void OnCancel()
        {
            // Only a custom system is restored from the snapshot; edits to a built-in are dropped
            // by the Setup rebuild below.
            if (_originalConfig != null && CustomCameraSystemOptions.Contains(_originalConfig.Name))
            {
                var index = CustomCameraSystemOptions.IndexOf(_originalConfig.Name);
                _customCameraSystemOptions[index] = CopySystem(_originalConfig);
            }
            // Without a snapshot the reselect below writes no edited layout back over the
            // restored or rebuilt one.
            _originalConfig = null;
            Setup();
            // Setup has rebuilt the four built-ins, and selection returns to the first one,
            // "Nadir".
            SelectedCameraSystemName = CameraSystemOptions.FirstOrDefault();
            _projectEventGroup.UsePhysicalCameraOrientation.Data = UsePhysicalCameraOrientation;
            TryCloseAsync(null);
        }

        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            if (context.EventArgs is KeyEventArgs e)
            {
                if (context.Source is not TextBox text)
                    return;

                // On Enter the text is pushed to its bound source at once instead of on focus
                // loss, then keyboard focus is cleared.
                if (e.Key == Key.Enter)
                {
                    DependencyProperty prop = TextBox.TextProperty;
                    BindingExpression binding = BindingOperations.GetBindingExpression(text, prop);
                    if (binding is not null)
                    {
                        binding.UpdateSource();
                        Keyboard.ClearFocus();
                    }

                    // Starting at the logical parent and then walking the visual tree, the first
                    // focusable UIElement receives focus, moving it off the text box.
                    DependencyObject parent = text.Parent;
                    while (parent is not null)
                    {
                        // Go up the tree until you find a UIElement that can hold keyboard focus
                        if (parent is UIElement element)
                        {
                            if(element.Focusable)
                            {
                                element.Focus();
                                break;
                            }
                        }
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }
            }
        }

        private void SelectCameraSystem()
        {
            // Unhooked before _selectedCameraSystem is replaced, so only the newly selected system
            // marks the window dirty.
            _selectedCameraSystem.PropertyChanged -= OnCameraSystemUpdated;
            // Writes a copy of the edited system over the list entry named like the snapshot,
            // custom list first. Example: editing "Pas880i" and then choosing "Nadir" replaces
            // entry 2 of _cameraSystemList with that copy.
            if (_dirty && _originalConfig is not null)
            {
                if (CustomCameraSystemOptions.Contains(_originalConfig.Name))
                {
                    var index = CustomCameraSystemOptions.IndexOf(_originalConfig.Name);
                    _customCameraSystemOptions[index] = CopySystem(_selectedCameraSystem);
                }
                else if (CameraSystemOptions.Contains(_originalConfig.Name))
                {
                    var index = CameraSystemOptions.IndexOf(_originalConfig.Name);
                    _cameraSystemList[index] = CopySystem(_selectedCameraSystem);
                }
            }
            
            // Built-ins are searched first and the first name match wins; with no match the
            // previous system stays selected.
            List<CameraSystemConfiguration> allSystems = new List<CameraSystemConfiguration>();
            allSystems.AddRange(_cameraSystemList);
            allSystems.AddRange(_customCameraSystemOptions);
            foreach (var camSystem in allSystems)
            {
                if (camSystem.Name == SelectedCameraSystemName)
                {
                    _selectedCameraSystem = camSystem;
                    break;
                }
            }
            _selectedCameraSystem.PropertyChanged += OnCameraSystemUpdated;
            // A fresh view model wraps the system on each selection; SetCameraSystemForEdit moves
            // the camera subscriptions and updates the layout.
            CameraSystemViewModel = new CameraSystemConfigViewModel(_selectedCameraSystem, _projectEventGroup.UsePhysicalCameraOrientation);
            CameraSystemViewModel.UpdateSerialNumbers(SerialNumbers);
            SetCameraSystemForEdit(CameraSystemViewModel);     
            // Snapshot and clean flag are set last, after the view model is built, so the new
            // selection starts unmodified.
            _originalConfig = CopySystem(_selectedCameraSystem);
            _dirty = false;
        }

        /// <summary>
        /// Builds a new system with the same name and a new camera per source camera through
        /// AddNewCamera, copying the listed fields; setting fields on the copy does not touch the
        /// source's camera objects.
        /// </summary>
        private CameraSystemConfiguration CopySystem(CameraSystemConfiguration config)
        {
            CameraSystemConfiguration newCameraSystem = new CameraSystemConfiguration() { Name = config.Name };

            foreach (var cam in config.Cameras)
            {
                CameraConfiguration newCamera = newCameraSystem.AddNewCamera();
                newCamera.Name = cam.Name;
                newCamera.Pitch = cam.Pitch;
                newCamera.Yaw = cam.Yaw;
                newCamera.Roll = cam.Roll;
                newCamera.Position = cam.Position;
                newCamera.ColorType = cam.ColorType;
                newCamera.HwCameraSerial = cam.HwCameraSerial;
                newCamera.Orientation = cam.Orientation;
                newCamera.Id = cam.Id;
            }
            return newCameraSystem;
        }
        
        public void OnImport()
        {
            using (var fileDialog = new OpenFileDialog())
            {
                fileDialog.Title = "Import Camera System"; //scriptlib-ignore
                fileDialog.Filter = "json (*.json)|*.json";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The file is parsed as one CameraSystemConfiguration and added only to the
                    // in-memory custom list; nothing is written to the config folder, so a later
                    // LoadCustomConfigs drops it unless it was saved.
                    var json = File.ReadAllText(fileDialog.FileName);
                    var newCameraSystem = System.Text.Json.JsonSerializer.Deserialize<CameraSystemConfiguration>(json);

                    CameraSystemViewModel = new CameraSystemConfigViewModel(newCameraSystem, _projectEventGroup.UsePhysicalCameraOrientation);
                    CameraSystemViewModel.UpdateSerialNumbers(SerialNumbers);
                    SetCameraSystemForEdit(CameraSystemViewModel);
                    _customCameraSystemOptions.Add(newCameraSystem);
                    NotifyOfPropertyChange(() => CustomCameraSystemOptions);
                    // Selection goes by name, built-ins first, so an imported system whose name is
                    // already used selects the existing entry, and the view model set above is
                    // replaced either way.
                    SelectedCameraSystemName = newCameraSystem.Name;
                }
            }
        }

        public void OnExport()
        {
            using (var fileDialog = new SaveFileDialog())
            {
                fileDialog.Title = "Export Camera System Configuration";
                fileDialog.Filter = "(*.json)|*.json|All files (*.*)|*.*";
                fileDialog.DefaultExt = "json";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    string filename = fileDialog.FileName;
                    var serializerOptions = new JsonSerializerOptions
                    {
                        WriteIndented = true
                    };
                    // Exports the live selected system, including edits not yet saved.
                    var jsonString = System.Text.Json.JsonSerializer.Serialize(_selectedCameraSystem, serializerOptions);
                    File.WriteAllText(filename, jsonString);
                }
            }
        }

        /// <summary>
        /// Called when opening project, to set camera system configurations
        /// </summary>
        /// <param name="cameraSystem"> camera system configuration defined for the project.</param>
        public void SetSystemFromEditProject(CameraSystemConfiguration cameraSystem)
        {
            // Custom entries are reloaded from disk first, so imports or new entries held only in
            // memory are discarded.
            LoadCustomConfigs();
            CameraSystemViewModel = new CameraSystemConfigViewModel(cameraSystem, _projectEventGroup.UsePhysicalCameraOrientation);
            CameraSystemViewModel.UpdateSerialNumbers(SerialNumbers);
            SetCameraSystemForEdit(CameraSystemViewModel);

            // in case opening project with non default camera system that isn't a user choice
            if (!CameraSystemOptions.Contains(cameraSystem.Name) 
                && !CustomCameraSystemOptions.Contains(cameraSystem.Name))
            {
                _customCameraSystemOptions.Add(cameraSystem);
                NotifyOfPropertyChange(() => CustomCameraSystemOptions);
            }
            SelectedCameraSystemName = cameraSystem.Name;
        }

        public void OnSaveAs()
        {
            // Kept before Name may change, to find and replace the source entry in the custom
            // list.
            string sourceSystem = _selectedCameraSystem.Name;
            if (CameraSystemOptions.Contains(Name))
            {
                // The count suffix keeps the saved system from taking a built-in's name; built-in
                // names are unique, so the count is 1 and "Nadir" becomes "Nadir (1)". This
                // assignment also sets _dirty.
                Name = $"{Name} ({CameraSystemOptions.Count(c => c == Name)})";
            }
            CameraSystemConfiguration newCameraSystem = new CameraSystemConfiguration() { Name = Name };

            List<CameraConfiguration> cameraList = new List<CameraConfiguration>();
            // Cameras are copied into new CameraConfiguration objects, so the saved system shares
            // no camera object with the edited one.
            foreach (var cam in _selectedCameraSystem.Cameras)
            {
                CameraConfiguration newCamera = new CameraConfiguration(null)
                {
                    Name = cam.Name,
                    Pitch = cam.Pitch,
                    Yaw = cam.Yaw,
                    Roll = cam.Roll,
                    Position = cam.Position,
                    ColorType = cam.ColorType,
                    HwCameraSerial = cam.HwCameraSerial,
                    Orientation = cam.Orientation,
                    Id = cam.Id,
                };
                cameraList.Add(newCamera);
            }
            newCameraSystem.AddCameras(cameraList);

            // write to json file
            var serializerOptions = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            var jsonString = System.Text.Json.JsonSerializer.Serialize(newCameraSystem, serializerOptions);
            // The file name is the system name, so saving under an existing name overwrites that
            // file.
            File.WriteAllText(Path.Combine(_cameraConfigFolder, $"{Name}.json"), jsonString);

            int index = -1;
            // remove any existing same named camera system
            if (CustomCameraSystemOptions.Contains(sourceSystem))
            {
                index = CustomCameraSystemOptions.IndexOf(sourceSystem);
                _customCameraSystemOptions.Remove(_selectedCameraSystem);
            }
            // If another custom entry already has the new name, nothing is added and the selection
            // below picks that entry.
            if (!CustomCameraSystemOptions.Contains(newCameraSystem.Name))
            {
                if (index != -1)
                    _customCameraSystemOptions.Insert(index, newCameraSystem);
                else
                    _customCameraSystemOptions.Add(newCameraSystem);
                NotifyOfPropertyChange(() => CustomCameraSystemOptions);
            }
            SelectedCameraSystemName = newCameraSystem.Name;
            _dirty = false;
            CameraSystemConfigUpdated = true;
        }

        public void OnDelete()
        {
            // Only entries of the custom list, compared by object, can be deleted; a built-in
            // shows a message instead.
            if (!_customCameraSystemOptions.Contains(_selectedCameraSystem))
            {
                PopupMessage.Show(-1, "Delete Camera System Configuration",
                    "Cannot delete default camera system configuration");
                return;
            }
            // File.Delete does not throw for a missing file, so an imported or new entry with no
            // file is simply removed from the list.
            File.Delete(Path.Combine(_cameraConfigFolder, _selectedCameraSystem.Name + ".json"));
            _customCameraSystemOptions.Remove(_selectedCameraSystem);
            NotifyOfPropertyChange(() => CustomCameraSystemOptions);
            // Selection falls back to the first built-in.
            SelectedCameraSystemName = CameraSystemOptions.FirstOrDefault();
        }

        public void OnNew()
        {
            CameraSystemConfiguration newCameraSystem = new CameraSystemConfiguration();
            newCameraSystem.Name = "new";

            // An empty system named "new" is added only if no custom entry has that name;
            // otherwise the existing "new" is selected with its cameras.
            if (!CustomCameraSystemOptions.Contains(newCameraSystem.Name))
            {
                _customCameraSystemOptions.Add(newCameraSystem);
                NotifyOfPropertyChange(() => CustomCameraSystemOptions);
            }
            SelectedCameraSystemName = newCameraSystem.Name;
        }

        public void LoadCustomConfigs()
        {
            // The folder comes from the running App; every file in it, whatever its extension, is
            // read and deserialized as one system, in the order Directory.GetFiles returns.
            _cameraConfigFolder = ((App)System.Windows.Application.Current).CameraConfigFolder;
            
            // Clearing first makes the list mirror the folder, losing entries added only in
            // memory.
            _customCameraSystemOptions.Clear();
            var files = Directory.GetFiles(_cameraConfigFolder);
            foreach (var customFile in files)
            {
                var json = File.ReadAllText(customFile);
                var camSystem = System.Text.Json.JsonSerializer.Deserialize<CameraSystemConfiguration>(json);
                _customCameraSystemOptions.Add(camSystem);
            }
            NotifyOfPropertyChange(() => CustomCameraSystemOptions);
        }

        private void Setup()
        {
            // Cleared before rebuilding so repeated calls from the constructor and OnCancel keep
            // exactly four built-ins and discard edits written back into them; Nadir is added
            // first, so FirstOrDefault yields "Nadir".
            _cameraSystemList.Clear();
            {
                CameraSystemConfiguration nadirSystem = new CameraSystemConfiguration();
                nadirSystem.Name = "Nadir";
                // Yaw 0 and pitch 90 are passed explicitly; roll and orientation take the defaults
                // 0 and Rotate0.
                AddCameraConfig(nadirSystem, "ND", CameraColor.RGB, CameraPosition.Center, 0, 90);
                _cameraSystemList.Add(nadirSystem);
            }
            {
                CameraSystemConfiguration nadirNirSystem = new CameraSystemConfiguration();
                nadirNirSystem.Name = "Nadir Nir";
                AddCameraConfig(nadirNirSystem, "ND", CameraColor.RGB, CameraPosition.Center, 0, 90);
                AddCameraConfig(nadirNirSystem, "I", CameraColor.NIR, CameraPosition.Center, 0, 90);
                _cameraSystemList.Add(nadirNirSystem);
            }
            {
                CameraSystemConfiguration pas880System = new CameraSystemConfiguration();
                pas880System.Name = "Pas880i";
                AddCameraConfig(pas880System, "ND", CameraColor.RGB, CameraPosition.Center, 0, 90);
                AddCameraConfig(pas880System, "I", CameraColor.NIR, CameraPosition.Center, 0, 90);
                AddCameraConfig(pas880System, "F", CameraColor.RGB, CameraPosition.Front, 0, 45);
                // Arguments after the position are yaw, pitch, roll and orientation, following
                // AddCameraConfig's parameter order.
                AddCameraConfig(pas880System, "L", CameraColor.RGB, CameraPosition.Left, -90, 48, 90, CameraOrientation.Rotate90);
                AddCameraConfig(pas880System, "B", CameraColor.RGB, CameraPosition.Back, 0, 135);
                AddCameraConfig(pas880System, "R", CameraColor.RGB, CameraPosition.Right, 90, 48, 90);
                _cameraSystemList.Add(pas880System);
            }
            {
                CameraSystemConfiguration pasPanaSystem = new CameraSystemConfiguration();
                pasPanaSystem.Name = "PasPana";
                AddCameraConfig(pasPanaSystem, "ND", CameraColor.RGB, CameraPosition.Center, 90, 90,0, CameraOrientation.Rotate180);
                AddCameraConfig(pasPanaSystem, "IL",  CameraColor.NIR,   CameraPosition.Left, -90, 75.9, 90, CameraOrientation.Rotate90);
                AddCameraConfig(pasPanaSystem, "IR",  CameraColor.NIR,   CameraPosition.Right, 90, 75.9, 90);
                AddCameraConfig(pasPanaSystem, "R1",  CameraColor.RGB, CameraPosition.Right, 90, 76.4, 0, CameraOrientation.Rotate180);
                AddCameraConfig(pasPanaSystem, "R2",  CameraColor.RGB, CameraPosition.Right, 90, 62.8, 0, CameraOrientation.Rotate180);
                AddCameraConfig(pasPanaSystem, "L2",  CameraColor.RGB, CameraPosition.Left, -90, 76.4, 0, CameraOrientation.Rotate270);
                AddCameraConfig(pasPanaSystem, "L1",  CameraColor.RGB, CameraPosition.Left, -90, 62.8, 0, CameraOrientation.Rotate270);
                _cameraSystemList.Add(pasPanaSystem);
            }
        }

        /// <summary>
        /// Appends a camera through AddNewCamera and sets name, colour, angles, position and
        /// orientation; any other camera fields keep what AddNewCamera gave them.
        /// </summary>
        internal static void AddCameraConfig(CameraSystemConfiguration system, string name, CameraColor cameraColor,
                             CameraPosition position = CameraPosition.Center, double yaw = 0, double pitch = 90, double roll = 0,
                             CameraOrientation orientation = CameraOrientation.Rotate0)
        {
            CameraConfiguration newCameraConfig = system.AddNewCamera();
            newCameraConfig.Name = name;
            newCameraConfig.ColorType = cameraColor;
            newCameraConfig.Pitch = pitch;
            newCameraConfig.Yaw = yaw;
            newCameraConfig.Roll = roll;
            newCameraConfig.Position = position;
            newCameraConfig.Orientation = orientation;
        }

        /// <summary>
        /// Hooked to the selected system's PropertyChanged in SelectCameraSystem; any change to
        /// that system marks the window dirty.
        /// </summary>
        private void OnCameraSystemUpdated(object sender, PropertyChangedEventArgs e)
        {
            _dirty = true;
        }
        #endregion
    }
}
