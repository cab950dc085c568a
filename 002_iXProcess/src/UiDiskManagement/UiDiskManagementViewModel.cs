/*
 * View model of the disk management window: it scans the ready drives into a source tree or a
 * blacklist, collects the folders the user selects into image and flight plan lists, and runs a
 * copy job through FilesCopyManager with a progress bar and a text summary. Every activation
 * rescans the drives, which also clears any pending selection. The blacklist is held both as
 * DiskDrive items and as drive titles in the event group's setting; adding or removing a drive
 * writes a fresh title list to the setting. Changes to scan depth and destination root arrive
 * through a DataEventDispatcher on the constructing thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using EngineUtils;
using GongSolutions.Wpf.DragDrop;
using iXProcess.DiskManagement;
using iXProcess.EventGroups;
using iXProcess.UiDiskManagement.TokenBuildingService;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiTitleBar;
using MessageBox = System.Windows.MessageBox;

namespace iXProcess.UiDiskManagement
{
    /// <summary>
    /// Serves as its own drop target, so drags between the drive tree and the blacklist list box
    /// end in DragOver and Drop below.
    /// </summary>
    class UiDiskManagementViewModel : UiWindow, IDataEventHandler, IDropTarget
    {
        private bool _isCopyEnabled;
        public ObservableCollection<DiskTreeViewItem> TreeElements { get; } = new ObservableCollection<DiskTreeViewItem>();
        public ObservableCollection<DestinationViewModel> ImageFoldersToCopy { get; } = new ObservableCollection<DestinationViewModel>();
        public ObservableCollection<DestinationViewModel> FlightPlansToCopy { get; } = new ObservableCollection<DestinationViewModel>();
        /// <summary>
        /// Filled from the job's summary lines once a copy ends; OnSaveSummary writes these lines
        /// to a text file.
        /// </summary>
        public ObservableCollection<string> Summary { get; } = new ObservableCollection<string>();
        public ObservableCollection<DiskDrive> DrivesBlackList { get; } = new ObservableCollection<DiskDrive>();

        /// <summary>
        /// Every ready drive found by the last scan, blacklisted or not; OnClearCopyJob empties it
        /// and only ScanDrives refills it.
        /// </summary>
        private readonly List<DiskDrive> _allDrives = new List<DiskDrive>();
        private DalveRix.DataEvents.DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// The job group and progress bar are replaced at each copy start and used by
        /// OnCopyJobPropertyChanged to report progress and close them.
        /// </summary>
        private IProgressBarJobGroup _jobGroup;
        private IProgressBar _progress;
        private readonly IWindowManager _windowManager;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private bool _isSummaryAvailable;
        private CopyJob _currentCopyJob;
        private readonly FilesCopyManager _filesCopyManager;
        /// <summary>
        /// Drives under the last right click, remembered by OnPopup so the parameterless menu
        /// commands know which drive to move.
        /// </summary>
        private DiskDrive _selectedTreeViewItem;
        private DiskDrive _selectedBlackListItem;
        private readonly DiskManagementEventGroup _diskManagementEventGroup;
        /// <summary>
        /// Dispatcher of the constructing thread, handed to every drive scan.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly SettingsTokensViewModel _rootDestinationSetting;

        public UiDiskManagementViewModel(Window owner, IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, DiskManagementEventGroup diskManagementEventGroup) : base("DiskManagementWindow", "Disk Management", keyboardHandler)
        {
            if (_window != null)
                _window.Owner = owner;

            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
            _diskManagementEventGroup = diskManagementEventGroup;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _filesCopyManager = new FilesCopyManager(_diskManagementEventGroup);
            var settingsRoot = new SettingsViewModel("Settings");
            var diskManagementSection = new SettingsSectionViewModel("Disk Management Options");
            settingsRoot.AddSection(diskManagementSection);
            var optionGroup = new SettingsGroupViewModel("General");
            diskManagementSection.AddGroup(optionGroup);
            // The destination setting is built on the event group's DestinationRoot and
            // DestinationExample; OnCopyClick later reads its ManagementItem and FlightPlanPath.
            _rootDestinationSetting = new SettingsTokensViewModel(new StringDataObject("Destination", _diskManagementEventGroup.DestinationRoot), 
                new StringDataObject("Example", _diskManagementEventGroup.DestinationExample), keyboardHandler, windowManager)
                {
                Description = "The root folder for the copied images and flight plans"
                };
            optionGroup.AddSetting(_rootDestinationSetting);
            optionGroup.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Drives Scan Depth",
                _diskManagementEventGroup.DrivesScanDepth))
            {
                ToolTip = "How deep should search for the image and plan folders"
            });
            var checksGroup = new SettingsGroupViewModel("Checks");
            diskManagementSection.AddGroup(checksGroup);
            checksGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Image Frame Size", _diskManagementEventGroup.CheckImageSize)));
            checksGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Byte-by-Byte Comparison", _diskManagementEventGroup.CheckFileBytes)));
            SettingsViewModel = settingsRoot;
            IsCopyEnabled = true;
            // handle event changes
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            // Only scan depth and destination root are subscribed; the ids come back as clientId
            // in HandleDataEvent.
            _diskManagementEventGroup.DrivesScanDepth.Subscribe(_dataEventDispatcher, (int)EventId.kDrivesScanDepth);
            _diskManagementEventGroup.DestinationRoot.Subscribe(_dataEventDispatcher, (int)EventId.kRootDestinationFolder);
            // A direct call fills the free space text before any change event arrives.
            HandleDataEvent((int)EventId.kRootDestinationFolder, null);
        }

        protected override void OnViewLoaded(object view)
        {
            // TitleBar has no change notification in its setter, so the change is announced by
            // hand right after.
            TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false);
            NotifyOfPropertyChange(nameof(TitleBar));
            // Pushes the dialog's current root path and example back into the setting once the
            // view is loaded.
            _rootDestinationSetting.UpdateDestination(_rootDestinationSetting.FolderPathDialogViewModel.RootPath, _rootDestinationSetting.FolderPathDialogViewModel.FolderNameExample);
            base.OnViewLoaded(view);
        }
        
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Each activation rescans, which also clears the copy lists, the summary and any
            // selection.
            ScanDrives();
            return base.OnActivateAsync(cancellationToken);
        }

        public TitleBarViewModel TitleBar { get; private set; }
        public SettingsViewModel SettingsViewModel { get; }
        public bool IsCopyEnabled
        {
            get => _isCopyEnabled;
            set => Set(ref _isCopyEnabled, value);
        }

        public bool IsSummaryAvailable
        {
            get => _isSummaryAvailable;
            set => Set(ref _isSummaryAvailable, value);
        }

        public CopyJob CurrentCopyJob
        {
            get => _currentCopyJob;
            set
            {
                // Set returns false for an unchanged value, so the same job is not subscribed
                // twice.
                if (!Set(ref _currentCopyJob, value))
                    return;

                if (_currentCopyJob == null)
                    return;

                // The weak subscription keeps the job from holding this view model alive while
                // OnCopyJobPropertyChanged follows its progress and end.
                WeakEventHandler.PropertyChanged<CopyJob, UiDiskManagementViewModel>(_currentCopyJob, this,
                    (copyJob, viewModel, args) => viewModel.OnCopyJobPropertyChanged(copyJob, args));
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The window handle exists only from SourceInitialized on, so the message hook is
            // added there.
            if (view is UiDiskManagementView win)
                win.SourceInitialized += myClass_SourceInitialized;
        }

        private void myClass_SourceInitialized(object sender, System.EventArgs e)
        {
            var hwnd = new WindowInteropHelper(Window).Handle;
            var hwndSource = HwndSource.FromHwnd(hwnd);
            if (hwndSource != null) hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Win32 message for a left double click in the non-client area, such as the title bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK
        {
            get { return 0xA3; }
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking the message handled swallows title bar double clicks, so they do not
            // maximize or restore the window.
            if (msg == WM_NCLBUTTONDBLCLK)
                handled = true;

            return IntPtr.Zero;
        }

        public void OnCopyClick()
        {
            Summary.Clear();
            IsSummaryAvailable = false;
            IsCopyEnabled = false;
            // The job group's cancel action is routed to the copy manager's CancelCurrentJob.
            _jobGroup = MultiProgressBar.Create("Copy Files", false, _filesCopyManager.CancelCurrentJob);
            var copyJob = _filesCopyManager.SetupCopy(ImageFoldersToCopy,  FlightPlansToCopy, _rootDestinationSetting.ManagementItem, _rootDestinationSetting.FolderPathDialogViewModel.FlightPlanPath, _jobGroup);
            CurrentCopyJob = copyJob;
            // Setup can hand back a job that is already cancelled; its error is shown and copy is
            // enabled again before any progress job is added.
            if (copyJob.CurrentState == CopyJob.State.Cancelled)
            {
                PopupMessage.Show(-1, "Error", copyJob.ErrorMessage, Window, true);
                IsCopyEnabled = true;
                return;
            }
            // The maximum equals TotalItems so CopiedItems maps straight onto the bar; for 40
            // files, 10 copied fills a quarter of it.
            _progress = _jobGroup.AddJob($"Copying {copyJob.TotalItems} files");
            _progress.SetMax(copyJob.TotalItems);
            // Copying starts only for a job that setup did not cancel, once this view model
            // follows its state and its progress bar exists.
            _filesCopyManager.StartCopying(ImageFoldersToCopy, FlightPlansToCopy);
        }

        public void OnSaveSummary()
        {
            using (var save = new System.Windows.Forms.SaveFileDialog())
            {
                save.InitialDirectory = _diskManagementEventGroup.DestinationRoot.Data;
                // Local time in the default name keeps summaries saved at different seconds apart.
                save.FileName = $"Copy Job Summary {DateTime.Now:dd-MM_HH-mm-ss}.txt";
                save.Title = "Save Log";
                save.Filter = "Text file (*.txt)|*.txt|All files (*.*)|*.*";
                save.DefaultExt = "txt";
                if (save.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                try
                {
                    var fileName = save.FileName;
                    var lines = new List<string>();
                    // The start time line is written only when a job exists; the summary lines
                    // follow it.
                    if (CurrentCopyJob != null)
                        lines.Add($"Started at: {CurrentCopyJob.StartTime:G}");
                    lines.AddRange(Summary);
                    File.WriteAllLines(fileName, lines);
                }
                catch (Exception ex)
                {
                    // Any write failure shows a popup and logs a warning; the dialog is still
                    // disposed by the using block.
                    PopupMessage.Show(-1, "Save summary", "Could not save file", Window, true);
                    Logger.LogWarning("Could not save json summary " + ex.Message);
                }
            }
        }

        public void OnClearCopyJob()
        {
            // _allDrives is emptied too, so it holds every drive again only after the next
            // ScanDrives.
            _allDrives.Clear();
            ImageFoldersToCopy.Clear();
            FlightPlansToCopy.Clear();
            Summary.Clear();
            foreach (var treeViewItem in TreeElements)
            {
                treeViewItem.IsSelected = false;
            }
            IsSummaryAvailable = false;
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Only DiskDrive payloads get a Move effect; any other data leaves Effects unchanged.
            if (dropInfo.Data is DiskDrive data)
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
        }
        
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (!(dropInfo.Data is DiskDrive data))
                return;

            // The target is told apart by control name: a drop on the blacklist list box
            // blacklists the drive, a drop on the drive tree view restores it, and a drop anywhere
            // else does nothing.
            switch ((dropInfo.VisualTarget as ListBox)?.Name)
            {
                case "DrivesBlackList":
                    OnAddToBlackList(data);
                    return;
            }

            switch ((dropInfo.VisualTarget as TreeView)?.Name)
            {
                case "DrivesTreeView":
                    OnRemoveFromBlacklist(data);
                    break;
            }
        }

        /// <summary>
        /// Only mouse button events open a menu. A FrameworkElement tagged BlackList whose data
        /// context is a DiskDrive opens the blacklist menu; a Run tagged BlackList whose parent
        /// holds a DiskDrive opens the source drive menu; otherwise an event source tagged Sources
        /// opens the sources menu. Each drive case remembers its drive for the menu commands.
        /// </summary>
        public void OnPopup(object sender, RoutedEventArgs e)
        {
            if (!(GetView() is FrameworkElement view))
                return;

             if (!(e is MouseButtonEventArgs))
                 return;
            ContextMenu menu = null;
            var checkSources = true;
            switch (e.OriginalSource)
            {
                case FrameworkElement run:
                    switch (run.Tag as string)
                    {
                        case "BlackList":
                            // Turning checkSources off keeps the Sources area menu from taking
                            // over, even when no drive was found.
                            checkSources = false;
                            if (run.DataContext is DiskDrive blackListDrive)
                            {
                                menu = view.FindResource("BlackListDiskPopupMenu") as ContextMenu;
                                _selectedBlackListItem = blackListDrive;
                            }
                            break;
                    }

                    break;
                // Run derives from FrameworkContentElement, not FrameworkElement, so the first
                // case never catches it and this case is reachable.
                case Run run:
                    switch (run.Tag as string)
                    {
                        case "BlackList":
                            checkSources = false;
                            if (run.Parent is FrameworkElement treeParent && treeParent.DataContext is DiskDrive sourceDrive)
                            {
                                menu = view.FindResource("SourceDiskPopupMenu") as ContextMenu;
                                _selectedTreeViewItem = sourceDrive;
                            }

                            break;
                    }

                    break;
            }

            if (checkSources && e.Source is FrameworkElement area)
            {
                switch (area.Tag as string)
                {
                    case "Sources":
                        // right click on area
                        menu = view.FindResource("SourcesPopupMenu") as ContextMenu;
                        break;
                }
            }

            if (menu == null)
                return;
        
            // The menu opens at the mouse position, relative to the control that raised the event.
            menu.PlacementTarget = sender as UIElement;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Context menu command; it acts on the drive remembered by the last OnPopup.
        /// </summary>
        public void OnAddToBlackList()
        {
            OnAddToBlackList(_selectedTreeViewItem);
        }
    
        public void OnRemoveFromBlacklist()
        {
            OnRemoveFromBlacklist(_selectedBlackListItem);
        }

        /// <summary>
        /// Moves a drive from the tree to the blacklist, drops every queued image or plan folder
        /// whose source path starts with the drive title, and adds the title to the setting. A
        /// drive already in the blacklist returns at once.
        /// </summary>
        private void OnAddToBlackList(DiskDrive drive)
        {
            if (DrivesBlackList.Contains(drive))
                return;
            TreeElements.Remove(drive);
            DrivesBlackList.Add(drive);
            void RemoveCopiesFromDrive(IList<DestinationViewModel> list)
            {
                // ToList takes a snapshot of the matches so the list can be changed inside the
                // loop.
                foreach (var toRemove in list.Where(f => f.SourcePath.StartsWith(drive.Title)).ToList())
                {
                    list.Remove(toRemove);
                }
            }
            RemoveCopiesFromDrive(ImageFoldersToCopy);
            RemoveCopiesFromDrive(FlightPlansToCopy);
            var blacklist = _diskManagementEventGroup.DrivesBlackList.Data;
            if (blacklist.All(title=>title != drive.Title))
            {
                blacklist.Add(drive.Title);
                // The title was added to the stored list object in place; assigning a copy gives
                // the data object a new reference to store.
                _diskManagementEventGroup.DrivesBlackList.Data = new List<string>(blacklist);
            }
        }

        /// <summary>
        /// Reverse move: the drive is rescanned at the current depth with no progress group before
        /// it returns to the tree, and its title is removed from the setting if present. A drive
        /// already in the tree returns at once.
        /// </summary>
        private void OnRemoveFromBlacklist(DiskDrive drive)
        {
            if (TreeElements.Contains(drive))
                return;
            DrivesBlackList.Remove(drive);
            drive.Scan(_diskManagementEventGroup.DrivesScanDepth.Data, _dispatcher, null);
            TreeElements.Add(drive);
            var blacklist = _diskManagementEventGroup.DrivesBlackList.Data;
            if (blacklist.Remove(drive.Title))
            {
                // update setting
                _diskManagementEventGroup.DrivesBlackList.Data = new List<string>(blacklist);
            }
        }

        /// <summary>
        /// Rebuilds the tree and blacklist from DriveInfo.GetDrives, skipping drives that are not
        /// ready. Tree drives are scanned to the configured depth under one Scan Drives progress
        /// group; blacklisted ones are not scanned.
        /// </summary>
        public void ScanDrives()
        {
            OnClearCopyJob();
            TreeElements.Clear();
            DrivesBlackList.Clear();
            var blacklist = _diskManagementEventGroup.DrivesBlackList.Data;
            // With a null stored list every ready drive goes to the blacklist, and those titles
            // are then saved as the new stored list.
            var needToPopulateBlackList = blacklist == null;
            var depth = _diskManagementEventGroup.DrivesScanDepth.Data;
            var allDrives = DriveInfo.GetDrives();
            var jobGroup = MultiProgressBar.Create("Scan Drives");
            foreach (var m in allDrives)
            {
                var addToTree = true;
                if (m.IsReady)
                {
                    if (needToPopulateBlackList)
                    {
                        addToTree = false;
                    }
                    else if (blacklist.Contains(m.Name))
                    {
                        addToTree = false;
                    }
                    var drive = new DiskDrive(m, OnSourceDirectoryChange, _diskManagementEventGroup, _windowManager, _keyboardHandler, _dispatcher);
                    _allDrives.Add(drive);
                    if (addToTree)
                    {
                        drive.Scan(depth, _dispatcher, jobGroup);
                        TreeElements.Add(drive);
                    }
                    else
                    {
                        DrivesBlackList.Add(drive);
                    }
                }
            }

            if (needToPopulateBlackList)
            {
                _diskManagementEventGroup.DrivesBlackList.Data = new List<string>(DrivesBlackList.Select(d => d.Title));
            }
        }

        /// <summary>
        /// Callback given to every DiskDrive. A selected folder of type Plan goes into
        /// FlightPlansToCopy and any other type into ImageFoldersToCopy; deselecting removes the
        /// entry whose SourcePath equals the folder's Path.
        /// </summary>
        private void OnSourceDirectoryChange(DiskTreeViewItem directory)
        {
            if (directory.IsSelected)
            {
                // selected dir
                if (directory.Type == DiskTreeViewItem.DirectoryType.Plan)
                {
                    AddToCollectionIfNeeded(FlightPlansToCopy, new DestinationViewModel(_diskManagementEventGroup.DestinationRoot, 
                        _diskManagementEventGroup.DestinationExample, directory));
                    return;
                }
                AddToCollectionIfNeeded(ImageFoldersToCopy, new DestinationViewModel(_diskManagementEventGroup.DestinationRoot,
                    _diskManagementEventGroup.DestinationExample, directory));
            }
            else
            {
                // deselected dir
                if (directory.Type == DiskTreeViewItem.DirectoryType.Plan)
                {
                    // remove plan file
                    var foundPlan = FlightPlansToCopy.FirstOrDefault(elm => elm.SourcePath == directory.Path);
                    // When no plan matches, foundPlan is null and Remove just returns false.
                    FlightPlansToCopy.Remove(foundPlan);
                    return;
                }
                // remove image folder
                var foundFolder = ImageFoldersToCopy.FirstOrDefault(elm => elm.SourcePath == directory.Path);
                if (foundFolder != null)
                    ImageFoldersToCopy.Remove(foundFolder);
            }
        }

        private void AddToCollectionIfNeeded(ObservableCollection<DestinationViewModel> collection, DestinationViewModel destinationViewModel)
        {
            // Duplicates are judged by DestinationViewModel's Equals, since a new instance is
            // built for each selection.
            if (!collection.Contains(destinationViewModel))
                collection.Add(destinationViewModel);
        }

        /// <summary>
        /// Runs for each property change of the current job. CopiedItems moves the bar; a Done or
        /// Cancelled state appends the summary lines, enables copy again and closes the bar and its
        /// group. Other properties and states are ignored.
        /// </summary>
        private void OnCopyJobPropertyChanged(CopyJob copyJob, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CopiedItems")
            {
                // update progress
                _progress.SetTextAndProgress($"Copied {copyJob.CopiedItems} out of {copyJob.TotalItems}", copyJob.CopiedItems);
                return;
            }
            if (args.PropertyName == "CurrentState")
            {
                // update state
                switch (copyJob.CurrentState)
                {
                    case CopyJob.State.Done:
                    case CopyJob.State.Cancelled:
                        foreach (var sumLine in copyJob.GetSummary())
                        {
                            Summary.Add(sumLine);
                        }
                        IsSummaryAvailable = true;
                        IsCopyEnabled = true;
                        _progress.Close();
                        _jobGroup.Done();
                        break;
                }
            }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                // kRefresh is not subscribed in this class; it leads to a full rescan, which also
                // clears the copy lists.
                case EventId.kRefresh:
                    ScanDrives();
                    break;
                // A new depth rescans every drive in the tree with no progress group; blacklisted
                // drives are left as they are.
                case EventId.kDrivesScanDepth:
                    var depth = _diskManagementEventGroup.DrivesScanDepth.Data;
                    foreach (var treeViewItem in TreeElements)
                    {
                        if (treeViewItem is DiskDrive drive)
                        {
                            drive.Scan(depth, _dispatcher, null);
                        }
                    }
                    break;

                case EventId.kRootDestinationFolder:
                    try
                    {
                        var drive = new DriveInfo(Directory.GetDirectoryRoot(_diskManagementEventGroup.DestinationRoot.Data));
                        // Bytes times 1e-9 gives decimal gigabytes rounded to whole numbers;
                        // 512,110,190,592 free bytes shows as 512 GB.
                        var freeGb = Math.Round(drive.AvailableFreeSpace * 1e-9, 0);
                        var allGb = Math.Round(drive.TotalSize * 1e-9, 0);
                        _rootDestinationSetting.Description = $"{freeGb:F0} GB free of {allGb:F0} GB";
                    }
                    catch (Exception e)
                    {
                        // An empty or invalid root path or a drive that is not ready throws, which
                        // clears the text and logs a warning.
                        _rootDestinationSetting.Description = "";
                        Logger.LogWarning("UIDiskManagement: failed getting destination free space. " + e.Message);
                    }
                    break;
            }
        }

        /// <summary>
        /// These values are the client ids given to Subscribe and passed back to HandleDataEvent;
        /// kRefresh is 0.
        /// </summary>
        private enum EventId
        {
            kRefresh,
            kDrivesScanDepth,
            kRootDestinationFolder,
        }
    }
}
