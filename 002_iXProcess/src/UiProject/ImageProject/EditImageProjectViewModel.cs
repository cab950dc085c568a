/*
 * View model for the window that edits an image-file project. It subscribes to two project events
 * through a DataEventDispatcher, and HandleDataEvent routes each event by client id. On a project
 * load it rebuilds the Summary text and the editable list of image search paths. After a path
 * analysis it sets the missing-paths warning. Every change to the path list sets PathsUpdated, and
 * OnViewLoaded clears it again. OnCreate closes the window and raises ProjectUpdated, so a
 * subscriber can read PathsUpdated and the camera setup flags. OnCancel restores the camera setup
 * from the active configuration before closing.
 */
#region using

using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiShowInFolder;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

#endregion //  using

namespace iXProcess.UiProject.ImageProject
{
    internal class EditImageProjectViewModel: UiWindow, IDataEventHandler
    {
        
        public delegate void ProjectUpdatedDelegate(EditImageProjectViewModel model);

        /// <summary>
        /// The empty default handler lets the event be raised even when nothing has subscribed.
        /// </summary>
        public event ProjectUpdatedDelegate ProjectUpdated = _ => { };

        public EditImageProjectViewModel(IPreviewKeyboardHandler keyboardHandler, IWindowManager windowManager,
            ProjectEventGroup projectEventGroup, ProjectManager projectManager)
            : base("EditImageProject", "Edit Project From Image Files", keyboardHandler)
        {
            _projectEventGroup = projectEventGroup;
            _projectManager = projectManager;
            _windowManager = windowManager;
            // The dispatcher calls HandleDataEvent with the client id that was passed when
            // subscribing.
            _dispatcher = new DataEventDispatcher(this);
            
            // These client ids are the EventId values, and the switch in HandleDataEvent matches
            // on them.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kProjectLoaded);
            _projectEventGroup.IsPathsAnalyzed.Subscribe(_dispatcher, (int)EventId.kPathsAnalyzed);

            // The collection is created before CollectionChanged is hooked, so every later Add,
            // Remove or Clear marks the paths as updated.
            Paths = [];
            Paths.CollectionChanged += PathsChanged;
            CameraSystemSetupWindowViewModel = new CameraSystemSetupWindowViewModel(keyboardHandler, projectEventGroup);
        }

        private readonly ProjectEventGroup _projectEventGroup;
        private readonly ProjectManager _projectManager;
        private readonly IWindowManager _windowManager;
        private readonly DataEventDispatcher _dispatcher;
        private int _index;

        private enum EventId
        {
            kProjectLoaded,
            kPathsAnalyzed
        }

        /// <summary>
        /// Routes the two subscribed events by client id; an unknown id matches no case and does
        /// nothing.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kProjectLoaded:
                    // The summary is filled only when a project is loaded and it is an image
                    // project; in every other case it becomes empty.
                    if (_projectEventGroup.IsProjectLoaded.Data && _projectManager.ProjectType == ProjectType.ImageProject)
                    {
                        SelectedCameraConfig = _projectManager.ActiveCameraSystemConfiguration.Name;
                        GetPaths();
                        if (_projectManager.ImageProjectProperties != null)
                        {
                            var projectFile = _projectManager.ImageProjectProperties.ProjectFile;
                            var flightPlanFile = _projectManager.ImageProjectProperties.FlightPlanFile;
                            // The text is built in sections, for example "Project is saved at: X",
                            // then "Original folders with IIQ files:" with one "-folder" line per
                            // folder. The map and EO sections appear only when their lists are
                            // non-empty.
                            Summary = $"Project is saved at: {projectFile}\n";
                            Summary += "\nOriginal folders with IIQ files:\n";
                            foreach (var folder in _projectManager.ImageProjectProperties.ImageFolders)
                            {
                                Summary += $"-{folder}\n";
                            }

                            if (_projectManager.ImageProjectProperties.MapFiles.Count > 0)
                            {
                                Summary += "\nOriginal map Files:\n";
                                foreach (var mapfile in _projectManager.ImageProjectProperties.MapFiles)
                                {
                                    Summary += $"-{mapfile}\n";
                                }
                            }

                            if (_projectManager.ImageProjectProperties.EOFiles.Count > 0)
                            {
                                Summary += "\nEO files:\n";
                                foreach (var eofile in _projectManager.ImageProjectProperties.EOFiles)
                                {
                                    Summary += $"-{eofile}\n";
                                }
                            }
                        }
                        else
                        {
                            Summary = "";
                        }
                    }
                    else
                    {
                        Summary = "";
                    }
                    break;
                case (int)EventId.kPathsAnalyzed:
                    // With 3 failed out of 120 images, the text reads "3 of 120 are missing.
                    // Please add the missing paths."
                    if (_projectManager.PathAnalyzer.NoOfImagesFailed > 0)
                    {
                        PathsMissing = true;
                        PathsMissingText =
                            $"{_projectManager.PathAnalyzer.NoOfImagesFailed} of {_projectManager.PathAnalyzer.NoOfImages} are missing. Please add the missing paths.";
                    }
                    else
                    {
                        PathsMissing = false;
                    }
                    // Both properties have plain private setters that raise no change
                    // notification, so the binding is refreshed here explicitly.
                    NotifyOfPropertyChange(nameof(PathsMissing));
                    NotifyOfPropertyChange(nameof(PathsMissingText));
                    break;
            }
        }

        /// <summary>
        /// The title bar is built once the view exists, and its close action calls TryCloseAsync.
        /// Both change flags are cleared so each opening of the window tracks edits from a clean
        /// start.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            TitleBar = new TitleBarViewModel(this,
                () => TryCloseAsync(), false);

            NotifyOfPropertyChange(nameof(TitleBar));
            PathsUpdated = false;
            CameraSystemSetupWindowViewModel.CameraSystemConfigUpdated = false;
            base.OnViewLoaded(view);
        }

        public TitleBarViewModel TitleBar { get; private set; }
        public string Summary { get; private set; }

        public CameraSystemSetupWindowViewModel CameraSystemSetupWindowViewModel { get; }

        /// <summary>
        /// Raises ProjectUpdated after requesting the close; subscribers receive this model and
        /// read its state.
        /// </summary>
        public void OnCreate()
        {
            TryCloseAsync();
            ProjectUpdated?.Invoke(this);
        }

        /// <summary>
        /// Loads the project's active configuration back into the setup model, which undoes any
        /// edits made in the setup dialog.
        /// </summary>
        public void OnCancel()
        {
            //Set values in CamSysSetup back
            var activeConfig = _projectManager.ActiveCameraSystemConfiguration;
            CameraSystemSetupWindowViewModel.SetSystemFromEditProject(activeConfig);
            TryCloseAsync();
        }

        /// <summary>
        /// Feeds the setup model the current orientation flag, the known camera serial numbers and
        /// the active configuration before the modal dialog opens.
        /// </summary>
        public void OnSetupCamConfig()
        {
            CameraSystemSetupWindowViewModel.UsePhysicalCameraOrientation =
                _projectEventGroup.UsePhysicalCameraOrientation.Data;
            CameraSystemSetupWindowViewModel.SerialNumbers = _projectManager.CameraSerialNumbers.Keys.ToList();
            var activeConfig = _projectManager.ActiveCameraSystemConfiguration;
            CameraSystemSetupWindowViewModel.SetSystemFromEditProject(activeConfig);
            _windowManager.ShowDialogAsync(CameraSystemSetupWindowViewModel, null);
        }

        public ImageFolderItem SelectedFolder { get; set; }

        public ObservableCollection<UiShowInFolderViewModel> Paths { get; private set; }
        public bool PathsMissing { get; private set; }
        public string PathsMissingText { get; private set; }
        public string SelectedCameraConfig { get; set; }
        public bool PathsUpdated { get; set; }

        /// <summary>
        /// At least one row always remains. With two rows, removing one leaves one row, and that
        /// row's remove option is then disabled.
        /// </summary>
        public void RemovePath(string path)
        {
            if (Paths.Count > 1)
            {
                Paths.Remove(Paths.First(p => p.Path == path));
                // _index follows the row count so that OnAdd can index the row it has just
                // appended.
                _index--;
            }

            if (Paths.Count == 1)
            {
                Paths[0].EnableRemove = false;
            }
        }

        /// <summary>
        /// Appends an empty row and subscribes to its remove request; with two or more rows the
        /// first row may be removed again.
        /// </summary>
        public void OnAdd()
        {
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            //Subscribe for remove request
            Paths[_index].OnRemovePath += RemovePath;
            _index++;
            if (Paths.Count >= 2)
            {
                Paths[0].EnableRemove = true;
            }
        }

        /// <summary>
        /// Rebuilds the rows from the project's search paths and skips empty strings. _index counts
        /// the rows added. If no usable path exists, one empty row is added and its remove option
        /// is disabled.
        /// </summary>
        public void GetPaths()
        {
            Paths.Clear();
            _index = 0;
            foreach (var path in _projectManager.ImageSearchPathPC)
            {
                if (path != "")
                {
                    Paths.Add(new UiShowInFolderViewModel("", path, true));
                    Paths[_index].OnRemovePath += RemovePath;
                    Paths[_index].OnTriggerImmediatePathChange += OnPathChanged;
                    _index++;
                }
            }

            //If the manager don't contain any paths, add one
            if (Paths.Count == 0)
            {
                Paths.Add(new UiShowInFolderViewModel("", "", true));
                Paths[0].OnRemovePath += RemovePath;
                Paths[0].OnTriggerImmediatePathChange += OnPathChanged;
                Paths[0].EnableRemove = false;
                _index++;
            }

            //Reset path check
            PathsUpdated = false;
        }

        /// <summary>
        /// Raised by a row when its path is changed directly, which counts as an edit just like
        /// adding or removing a row.
        /// </summary>
        private void OnPathChanged(string obj)
        {
            PathsUpdated = true;
        }

        private void PathsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            PathsUpdated = true;
        }
    }
}
