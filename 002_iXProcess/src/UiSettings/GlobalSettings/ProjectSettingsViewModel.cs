/*
 * Backs the project settings page: a fixed settings tree with one boolean option bound to
 * ShowAllImagesOfSameColorTypeOnMap, and a list of flip cameras taken from ProjectManager. A
 * subscription to IsProjectLoaded calls Update, which copies the loaded flag and, when a project
 * is loaded, replaces FlipCameras with a fresh collection. GetCameras sends the current list back
 * through SetFlippedCameras.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.DataEvents;
using iXProcess.UiSettings.DataObjectSettings;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DalveRix.DataObjects;
using VelvaTo.CameraSystem;

namespace iXProcess.UiSettings.GlobalSettings
{
    class ProjectSettingsViewModel : ClosableViewModel, IDataEventHandler
    {

        /// <summary>
        /// Update replaces this collection instead of filling it, so bindings depend on the
        /// explicit FlipCameras notification that follows.
        /// </summary>
        public BindableCollection<CameraItem> FlipCameras { get; set; } = new BindableCollection<CameraItem>();

        private DataEventDispatcher _dataEventDispatcher;

        private ProjectEventGroup _projectEventGroup;
        private ProjectManager _projectManager;

        public ProjectSettingsViewModel(ProjectEventGroup projectEventGroup, ProjectManager projectManager) : base("Close")
        {
            _projectEventGroup = projectEventGroup;
            _projectManager = projectManager;

            // Builds the nesting settings → "Map Thumbnails" section → "Groupings" group → one
            // bool setting that reads and writes the project event directly.
            SettingsViewModel settingsViewModel = new SettingsViewModel("Settings");
            SettingsSectionViewModel settingsSectionViewModel = new SettingsSectionViewModel("Map Thumbnails", null);
            settingsViewModel.AddSection(settingsSectionViewModel);
            SettingsGroupViewModel settingsGroupViewModel = new SettingsGroupViewModel("Groupings");
            settingsGroupViewModel.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Show all images of the same color type (RGB or IR)", _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap))
            {
                ToolTip = "Show all the images on the map of the same camera color type (RGB or IR)"
            });
            settingsSectionViewModel.AddGroup(settingsGroupViewModel);

            SettingsViewModel = settingsViewModel;

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            // Client id 0 is the only id HandleDataEvent reacts to.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, 0);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == 0)
            {
                Update();
            }
        }

        public void Update()
        {
            // The flag is copied before the early return, so the view sees the unloaded state
            // while FlipCameras keeps its last contents.
            IsProjectLoaded = _projectEventGroup.IsProjectLoaded.Data;

            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
                return;
            }

            // The old collection is emptied before being replaced, so any binding still attached
            // to it shows an empty list.
            FlipCameras.Clear();

            List<CameraItem> items = _projectManager.GetFlipCameras();


            FlipCameras = new BindableCollection<CameraItem>(items);

            NotifyOfPropertyChange(() => FlipCameras);
        }

        public void GetCameras()
        {
            // Passes a snapshot list of the current CameraItem objects, including any orientation
            // and checked changes made in the view.
            _projectManager.SetFlippedCameras(FlipCameras.ToList());
        }

        private bool _isProjectLoaded;
        public bool IsProjectLoaded
        {
            get => _isProjectLoaded;
            set
            {
                // Caliburn's Set stores the value and raises IsProjectLoaded only when it differs
                // from the current one.
                Set(ref _isProjectLoaded, value, nameof(IsProjectLoaded));
            }
        }

        public SettingsViewModel SettingsViewModel { get; }
    }
}
