/*
 * Backs a dialog that collects a flight plan folder, a list of extra folders, a selection of the
 * missions found for that flight plan and a save path, then creates an empty project file and
 * raises ProjectCreated. Choosing a flight plan folder sets FlightPlanPath, which lists the
 * mission folders at once as placeholders and loads each mission in parallel on pool threads,
 * reporting through a progress job group and applying results through the injected dispatcher.
 * Paths starts with one entry whose remove button stays disabled while it is the only one. A
 * window hook swallows double clicks on the non-client area.
 */
using Caliburn.Micro;
using P1WindowsFoundation.UiCommon;
using iXProcess.UiProject;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiProgressBarDialog.Apartment;
using iXProcess.UiShowInFolder;
using P1WindowsFoundation.UiTitleBar;
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace iXProcess.UiProject
{
    class CreateProjectDialogViewModel : UiWindow
    {
        public delegate void ProjectCreatedDelegate(CreateProjectDialogViewModel model);
        public event ProjectCreatedDelegate ProjectCreated = (CreateProjectDialogViewModel a) => { };
        /// <summary>
        /// Index of the last entry in Paths; OnAdd uses it to subscribe the new entry.
        /// </summary>
        int index;
        private BindableCollection<MissionItem> _missionItems = new BindableCollection<MissionItem>();
        private string _flightPlanPath = "";
        private bool _missionsLoaded = false;
        private string _savePath = "";
        private bool _showMissions = false;
        private bool _isMissionsEnabled;

        private readonly IWindowManager _windowManager;
        private readonly Dispatcher _dispatcher;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        public CreateProjectDialogViewModel(IPreviewKeyboardHandler keyboardHandler,
            IWindowManager windowManager,
            Dispatcher dispatcher) : base("Create Project", "Create Project", keyboardHandler)
        {
            _keyboardHandler = keyboardHandler;
            _windowManager = windowManager;
            _dispatcher = dispatcher;
            string initialPath = "";

            FlightPlan = new UiShowInFolderViewModel("Flight Plan Folder:", "", false);
            FlightPlan.OnPathChanged += PathChanged;
            
            index = 0;

            Paths = new BindableCollection<UiShowInFolderViewModel>();
            Paths.Add(new UiShowInFolderViewModel("", initialPath, true));
            Paths[index].OnRemovePath += RemovePath;
            Paths[index].EnableRemove = false;
            IsMissionsEnabled = true;
        }
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            if (view is CreateProjectDialogView myClass)
            {
                myClass.SourceInitialized += myClass_SourceInitialized;
            }
        }
        /// <summary>
        /// The hook needs a window handle, which exists only once the source is initialized.
        /// </summary>
        private void myClass_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(Window)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        private int WM_NCLBUTTONDBLCLK => 0xA3;

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var returnval = IntPtr.Zero;

            // Marking the non-client double click handled stops the default response, such as
            // maximizing or restoring from the title bar.
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }

            return returnval;
        }

        public void UpdateSelectedItem(object sender, SelectionChangedEventArgs e)
        {
            // EnableCreateProject is computed, so a selection change must raise its notification
            // explicitly.
            NotifyOfPropertyChange(() => EnableCreateProject);
        }
        public void PathChanged(string path)
        {
            // Disables mission selection until the loading started by FlightPlanPath has finished.
            IsMissionsEnabled = false;
            FlightPlanPath = path;

        }
        public void RemovePath(string path)
        {
            // The first entry whose path matches is removed; with one entry left its remove button
            // is disabled so at least one entry stays.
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
        public UiShowInFolderViewModel FlightPlan { get; private set; }
        public BindableCollection<UiShowInFolderViewModel> Paths { get; private set; }
        public TitleBarViewModel TitleBar { get; private set; }


        /// <inheritdoc />
        protected override void OnViewLoaded(object view)
        {
            // The close button clears the entered data before closing; TitleBar has no notifying
            // setter, so the change is raised by hand.
            TitleBar = new TitleBarViewModel(this, () => { ClearData(); TryCloseAsync();}, showMinimize: false);
            NotifyOfPropertyChange("TitleBar");
            base.OnViewLoaded(view);
        }

        private void FlightLinePathChanged()
        {
            MissionItems.Clear();

            IProgressBarJobGroup jobGroup = MultiProgressBar.Create("Analyze Missions");

            foreach (var missionFolder in FlightPlanUtils.FlightPlanReader.FindMissionFoldersForFlightPlan(_flightPlanPath))
            {
                // Placeholders are added on the calling thread so the list fills at once; each
                // Mission is filled in later.
                var missionName = "Loading..";
                var newMissionItem = new MissionItem(missionFolder, missionName);
                MissionItems.Add(newMissionItem);
            }
            
            Task.Run(() =>
            {
                IProgressBar progress = jobGroup.AddJob("Reading mission files");
                // With 4 mission folders the maximum is 4 and each loader adds 1, so the bar
                // reaches 100% after the last one, failed loads included.
                progress.SetMax(MissionItems.Count);
                List<Task> missionLoaderTasks = new List<Task>();

                Task.Delay(50).Wait();
                foreach (var missionItem in MissionItems)
                {
                    var missionDir = missionItem.Directory;
                    var task = Task.Run(() =>
                    {
                        try
                        {
                            // The mission is named after the folder; CreateDirectory returns the
                            // folder's info and creates it if it is missing.
                            MissionExecution mission = new MissionExecution(Directory.CreateDirectory(missionDir).Name, new List<string> { missionDir });
                            // The injected UI dispatcher is used, because this runs on a pool thread.
                            _dispatcher.Invoke(() => missionItem.Mission = mission);
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning($"Could not add mission {missionDir}. {e.Message}");
                        }
                        // Progress advances after the try block, so failed missions still count
                        // toward the maximum.
                        progress.IncrementProgress();
                    });

                    missionLoaderTasks.Add(task);
                }
                // Blocks this pool thread, not the UI, until every loader has finished.
                Task.WaitAll(missionLoaderTasks.ToArray());
                // Flags and image markers are updated on the UI thread only after all loads, so
                // missions without images are judged with their data present.
                _dispatcher.Invoke(() =>
                {
                    MissionsLoaded = true;
                    UpdateMissionsWithoutImages();
                    IsMissionsEnabled = true;
                });

                // Closing the job starts its half-second done delay before the group counts it as
                // completed.
                progress.Close();
                jobGroup.Done(false);
            });
        }

        private void UpdateMissionsWithoutImages()
        {
            // Missions still null because loading failed are left alone; loaded missions with no
            // logged images take the ShowMissions value.
            foreach (var missionItem in MissionItems)
            {
                if (missionItem.Mission != null && missionItem.Mission.LoggedImages.Count == 0)
                {
                    missionItem.HasImages = ShowMissions;
                }
            }
        }

        public string SavePath
        {
            get { return _savePath; }
            set
            {
                Set(ref _savePath, value);
            }
        }

        private void ClearData()
        {
            FlightPlan.Path = "";
            MissionItems.Clear();

            Paths.Clear();
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            index = 0;
            SavePath = "";
        }
        public void OnCreate()
        {
            // File.Create makes or truncates the file and Dispose releases its handle at once.
            // ProjectCreated is raised before the fields are reset, so handlers still see the
            // selected missions and paths, and SavePath is kept. If the file cannot be created,
            // the exception is logged and the dialog stays open.
            try 
            {
                File.Create(SavePath).Dispose();
                TryCloseAsync();
                ProjectCreated?.Invoke(this);
                FlightPlan.Path = "";
                MissionItems.Clear();

                Paths.Clear();
                Paths.Add(new UiShowInFolderViewModel("", "", true));
                index = 0;
            }
            catch (Exception e) 
            {
                Logger.LogWarning($"Project file could not be created, {e.Message}");
            }
        }

        public void OnCancel()
        {
            ClearData();
            TryCloseAsync();
        }

        public void OnAdd()
        {
            // index follows the new last entry; once a second entry exists the first can be
            // removed too.
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            index++;
            Paths[index].OnRemovePath += RemovePath;
            if (Paths.Count == 2)
            {
                Paths[0].EnableRemove = true;
            }
        }

        public void OnBrowseSavePath()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                // The dialog opens in the flight plan folder.
                dialog.InitialDirectory = FlightPlan.Path;
                dialog.Title = "Save Project";
                dialog.Filter = "iXProcess Project (*.ixproject)|*.ixproject|All files (*.*)|*.*";
                dialog.DefaultExt = "ixproject";

                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    SavePath = dialog.FileName;
                    NotifyOfPropertyChange(() => EnableCreateProject);
                }
            }
        }

        public bool EnableCreateProject
        {
            get
            {
                // True only with at least one selected mission and a non-empty save path.
                return MissionItems.Any(i => i.IsSelected) && SavePath != "";
            }
        }

        public BindableCollection<MissionItem> MissionItems {
            get { return _missionItems; }
            set
            {
                Set(ref _missionItems, value);
            }
        }
        public string FlightPlanPath {
            get { return _flightPlanPath; }
            set
            {
                Set(ref _flightPlanPath, value);
                // Loading restarts on every assignment, even if the path is unchanged.
                FlightLinePathChanged();
            }
        }

        public bool MissionsLoaded
        {
            get { return _missionsLoaded; }
            set
            {
                Set(ref _missionsLoaded, value);
            }
        }

        public bool ShowMissions {
            get { return _showMissions; }
            set
            {
                // Stored without a change notification; the flag is reapplied at once to loaded
                // missions without images.
                _showMissions = value;
                UpdateMissionsWithoutImages();
            }
        
        }

        public bool IsMissionsEnabled
        {
            get { return _isMissionsEnabled; }
            set { Set(ref _isMissionsEnabled, value); }
        }
    }
}
