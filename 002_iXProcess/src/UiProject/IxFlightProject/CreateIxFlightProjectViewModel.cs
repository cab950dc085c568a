/*
 * Drives the tab that builds a project from a flight plan folder. Choosing a folder fires
 * PathChanged, which sets FlightPlanPath and so starts a scan. The scan lists the mission folders
 * with placeholder items, reads each mission on its own background task and re-enables the mission
 * list when every read has finished. The user picks missions and a save path, and the create
 * button is enabled only when both are present. OnCreate writes the project file, raises
 * ProjectCreated and resets the form, while Paths holds a list of folder rows whose last index is
 * tracked in _index.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Caliburn.Micro;
using VelvaTo.FlightManagement.PostFlight;
using iXProcess.UiShowInFolder;
using System.Text.Json;
using iXProcess.Project;
using System.Diagnostics;
using iXProcess.FlightPlanUtils;
using System.Windows.Controls;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation;
using DalveRix.Logging;
using iXProcess.UiHelp;

namespace iXProcess.UiProject.IxFlightProject
{
    class CreateIxFlightProjectViewModel : CreateProjectTab
    {
        public delegate void ProjectCreatedDelegate(CreateIxFlightProjectViewModel model);
        /// <summary>
        /// Starts with an empty handler, so the event always has at least one subscriber when
        /// invoked.
        /// </summary>
        public event ProjectCreatedDelegate ProjectCreated = (CreateIxFlightProjectViewModel a) => { };
        private BindableCollection<MissionItem> _missionItems = new();
        private bool _missionsLoaded = false;

        private bool _showMissions;

        private bool _isMissionsEnabled = false;
        private string _flightPlanPath = "";

        /// <summary>
        /// Index of the last row in Paths; OnAdd, RemovePath, ClearData and OnCreate keep it equal
        /// to Paths.Count - 1 so the newest row can be reached by index.
        /// </summary>
        private int _index;

        private string _savePath = "";
        private bool _showInfoPopUp;
        private string _popUpTitle = string.Empty;
        private PropertyChangedBase _infoPanel;
        private HelpViewModel _helpPanel = new HelpViewModel("Help");

        /// <summary>
        /// Wires the flight plan picker to PathChanged and starts Paths with a single row whose
        /// remove button is disabled, since one row always stays.
        /// </summary>
        public CreateIxFlightProjectViewModel(int tabNo) : base(tabNo)
        {
            string name = "";
            FlightPlan = new UiShowInFolderViewModel("Flight Plan Folder:", "", false);
            FlightPlan.OnPathChanged += PathChanged;

            _index = 0;
            Paths = new BindableCollection<UiShowInFolderViewModel>();
            Paths.Add(new UiShowInFolderViewModel("", name, true));
            Paths[_index].OnRemovePath += RemovePath;
            Paths[_index].EnableRemove = false;

            IsMissionsEnabled = true;

            // The tab's content is this view model itself, so its view is shown inside the tab.
            Content = this;

            _helpPanel.HelpText = "Creating project based on a flight performed with iX Flight Pro:\n\n" +
                "- Select Flight Data: Specify the flight plan folder. iX Process will read the data and list the available missions\n" +
                "  (representing individual flight sessions or days).\n\n" +
                "- Select Missions: Choose all or a specific subset of these missions to include in your project.\n\n" +
                "- Initial Quality Control: Missions contain metadata and previews for all IIQ images.\n" +
                "  This allows you to create a project and perform initial quality control without access to the IIQ image files.\n\n" +
                "- Link Image Files: Specify an image search path to automatically locate the IIQ files.\n" +
                "  You can add or modify this path at any time after creating the project.\n\n";
        }


        /// <summary>
        /// Returns the form to its starting state: empty flight plan path, no missions, one empty
        /// path row with _index back to 0, and no save path.
        /// </summary>
        public override void ClearData()
        {
            FlightPlan.Path = "";
            MissionItems.Clear();
            Paths.Clear();
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            _index = 0;
            Paths[_index].OnRemovePath += RemovePath;
            SavePath = "";
        }

        /// <summary>
        /// The create button needs at least one selected mission and a non-empty save path;
        /// OnBrowseSavePath applies the same rule.
        /// </summary>
        public void UpdateSelectedItem(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            EnableCreateProject = MissionItems.Any(i => i.IsSelected) && SavePath != "";
        }

        /// <summary>
        /// Disables the mission list before the scan starts; FlightLinePathChanged enables it again
        /// after all missions are read.
        /// </summary>
        public void PathChanged(string path)
        {
            IsMissionsEnabled = false;
            FlightPlanPath = path;
        }
        /// <summary>
        /// Removes the first row with the given path and moves _index back to the new last row.
        /// With only one row nothing is removed, and that last row gets its remove button disabled.
        /// With more rows and no row matching the path, First throws.
        /// </summary>
        public void RemovePath(string path)
        {

            if (Paths.Count > 1)
            {
                Paths.Remove(Paths.First(p => p.Path == path));
                _index--;
            }

            if (Paths.Count == 1)
            {
                Paths[0].EnableRemove = false;
            }
        }

        /// <summary>
        /// Runs in two stages: mission folders are found and listed synchronously with a
        /// "Loading.." placeholder, then a background task reads every mission in parallel. It
        /// reports progress through one job whose maximum equals the number of missions.
        /// </summary>
        private void FlightLinePathChanged()
        {
            MissionItems.Clear();

            IProgressBarJobGroup jobGroup = MultiProgressBar.Create("Analyze Missions", false);
            #region Find Missions

            IEnumerable<string> missionDirs = FlightPlanReader.FindMissionFoldersForFlightPlan(_flightPlanPath);
            foreach (var dir in missionDirs)
            {
                string dummy = "Loading..";
                MissionItem missionItem = new MissionItem(dir, dummy);

                MissionItems.Add(missionItem);
            }
            #endregion

            // Example: three mission folders give a progress maximum of 3; each read, successful
            // or not, increments it once, so the bar reaches 3 before WaitAll returns.
            Task.Run(() =>
            {
                IProgressBar progress = jobGroup.AddJob("Reading mission files");
                progress.SetMax(MissionItems.Count);

                List<Task> tasks = new List<Task>();
                Task.Delay(50).Wait();

                foreach (var missionItem in MissionItems)
                {
                    // Takes this mission's path before starting the task so the lambda below reads
                    // the right folder.
                    string path = missionItem.Directory;
                    Task task = Task.Run(() =>
                    {
                        try
                        {
                            // Directory.CreateDirectory returns a DirectoryInfo for the path,
                            // creating the folder if it does not exist; its last segment becomes
                            // the mission id.
                            DirectoryInfo dirInfo = Directory.CreateDirectory(path);
                            string id = dirInfo.Name;
                            List<string> dirs = new List<string>
                            {
                                path
                            };
                            MissionExecution mission = new MissionExecution(id, dirs);

                            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                            {
                                missionItem.Mission = mission;
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failed read is logged and leaves the item's Mission null; progress
                            // is still incremented below so the count completes.
                            Logger.LogWarning("Could not add mission " + path + ". " + ex.Message);
                        }

                        progress.IncrementProgress();
                    });

                    tasks.Add(task);
                }

                // Waits for every mission read before marking missions loaded, applying the
                // show-missions rule and re-enabling the list.
                Task.WaitAll(tasks.ToArray());

                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    MissionsLoaded = true;
                    UpdateMissionsWithoutImages();
                    IsMissionsEnabled = true;
                });
                // The job and its group are closed only after all reads and the final state
                // update.
                progress.Close();
                jobGroup.Done(false);
            });
        }

        public bool MissionsLoaded
        {
            get
            {
                return _missionsLoaded;
            }
            set
            {
                Set(ref _missionsLoaded, value);
            }
        }
        public BindableCollection<MissionItem> MissionItems
        {
            get
            {
                return _missionItems;
            }
            set
            {
                Set(ref _missionItems, value);
            }
        }
        public bool ShowMissions
        {
            get
            {
                return _showMissions;
            }
            // Setting it reapplies the rule to missions without logged images.
            set
            {
                _showMissions = value;
                UpdateMissionsWithoutImages();                
            }
        }

        public bool IsMissionsEnabled
        {
            get
            {
                return _isMissionsEnabled;
            }
            set
            {
                Set(ref _isMissionsEnabled, value);
            }
        }

        public string FlightPlanPath
        {
            get
            {
                return _flightPlanPath;
            }
            // Setting the path starts a new mission scan right away, even when the value is
            // unchanged.
            set
            {
                Set(ref _flightPlanPath, value);
                FlightLinePathChanged();
            }
        }

        /// <summary>
        /// Missions with zero logged images get HasImages set to the current ShowMissions value;
        /// missions with images are left as they are.
        /// </summary>
        private void UpdateMissionsWithoutImages()
        {
            foreach (MissionItem mItem in MissionItems)
            {
                // A mission whose read failed, or is not read yet, keeps a null Mission and is skipped.
                if(mItem.Mission != null && mItem.Mission.LoggedImages.Count == 0)
                {
                    mItem.HasImages = ShowMissions;
                }
            }
        }

        public BindableCollection<UiShowInFolderViewModel> Paths { get; private set; }

        public UiShowInFolderViewModel FlightPlan { get; private set; }

        /// <summary>
        /// File.Create makes an empty project file at SavePath, replacing any existing file, and is
        /// disposed at once so the file is closed before subscribers are told. If it throws, the
        /// event is not raised and the form keeps its values.
        /// </summary>
        public override void OnCreate()
        {
            try
            {
                File.Create(SavePath).Dispose();
                ProjectCreated?.Invoke(this);
                FlightPlan.Path = "";
                MissionItems.Clear();
                Paths.Clear();
                Paths.Add(new UiShowInFolderViewModel("", "", true));
                _index = 0;
                Paths[_index].OnRemovePath += RemovePath;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Project file could not be created, " + ex.Message);
            }
        }

        /// <summary>
        /// Appends an empty row and moves _index to it. Example: with one row, OnAdd gives Count 2
        /// and _index 1, and Paths[0].EnableRemove becomes true.
        /// </summary>
        public void OnAdd()
        {
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            this._index++;
            Paths[_index].OnRemovePath += RemovePath;
            if (Paths.Count == 2)
            {
                Paths[0].EnableRemove = true;
            }
        }

        public string SavePath
        {
            get
            {
                return _savePath;
            }
            set
            {
                Set(ref _savePath, value);
            }
        }

        /// <summary>
        /// Opens the save dialog in the flight plan folder with .ixproject as the default
        /// extension. On OK the chosen file becomes SavePath and the create button is re-evaluated;
        /// cancel leaves everything unchanged.
        /// </summary>
        public void OnBrowseSavePath()
        {
            using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.InitialDirectory = FlightPlan.Path;
                dialog.Title = "Save Project";
                dialog.Filter = "iXProcess Project (*.ixproject)|*.ixproject|All files (*.*)|*.*";
                dialog.DefaultExt = "ixproject";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SavePath = dialog.FileName;
                    EnableCreateProject = MissionItems.Any(i => i.IsSelected) && SavePath != "";
                }
            }
        }

        public override void OnHelp()
        {
            ShowInfoPopupWindow("Create Project Help", _helpPanel);
        }

        /// <summary>
        /// Sets the title and panel before making the popup visible, so it opens with its content
        /// already in place.
        /// </summary>
        private void ShowInfoPopupWindow(string title, PropertyChangedBase infoViewModel)
        {
            PopUpTitle = title;
            InfoPanel = infoViewModel;
            ShowInfoPopUp = true;
        }

        /// <summary>
        /// Hides the popup and clears its title; InfoPanel keeps the last panel.
        /// </summary>
        public void OnCloseInfoPopup()
        {
            ShowInfoPopUp = false;
            PopUpTitle = string.Empty;
        }


        public bool ShowInfoPopUp
        {
            get
            {
                return _showInfoPopUp;
            }

            set
            {
                Set(ref _showInfoPopUp, value);
            }
        }

        public string PopUpTitle
        {
            get
            {
                return _popUpTitle;
            }

            set
            {
                Set(ref _popUpTitle, value);
            }
        }
        public PropertyChangedBase InfoPanel
        {
            get
            {
                return _infoPanel;
            }

            private set
            {
                Set(ref _infoPanel, value);
            }
        }
    }
}
