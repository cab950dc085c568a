/*
 * Dialog view model for choosing where disk content is copied. SetManagementItem must be called
 * first: RootPath and HasFlightPlanPath read the item it stores, and the dialog's folder-name
 * example comes from that item's token service. Browsing changes the item's root, and token
 * changes refresh the shown example. A list of path rows collects flight-plan paths, and closing
 * reports the root and folder name through OnPathsUpdated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using EngineUtils;
using P1WindowsFoundation.FileNameBuilder.Segments;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;
using iXProcess.UiDiskManagement.TokenBuildingService;
using iXProcess.UiShowInFolder;

namespace iXProcess.UiDiskManagement
{
    internal class FolderPathDialogViewModel : UiWindow
    {
        private string? _example;

        private ManagementItem? _managementItem;

        public List<string> FlightPlanPath { get; private set; } = new List<string>();

        public FolderPathDialogViewModel(
            IPreviewKeyboardHandler previewKeyboardHandler,
            IWindowManager         windowManager)
            : base("FolderPathDialog", "Folder Path", previewKeyboardHandler)
        {
            Paths = new BindableCollection<UiShowInFolderViewModel>();

            // The first row starts with removal disabled, so the list can never become empty;
            // index points at this row.
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            Paths[index].OnRemovePath += RemovePath;
            Paths[index].EnableRemove = false;
            Paths[index].OnPathChanged += PathChanged;
        }


        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            if (view is FolderPathDialogView win)
            {
                // The window handle exists only once SourceInitialized fires, so the message hook
                // is attached then rather than here.
                win.SourceInitialized += SourceInitialized;
            }
        }


        protected override void OnViewLoaded(object view)
        {
            // The title bar's close action goes through OnClose, so closing there still reports
            // the chosen paths.
            TitleBar = new(this, () => OnClose());
            NotifyOfPropertyChange(nameof(TitleBar));

            base.OnViewLoaded(view);
        }

        private void SourceInitialized(object? sender, EventArgs e)
        {
            var source = System.Windows.Interop.HwndSource.FromHwnd(
                new System.Windows.Interop.WindowInteropHelper(Window).Handle);

            source?.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        //https://learn.microsoft.com/en-us/windows/win32/dlgbox/wm-nclbuttondown
        private const int WM_NCLBUTTONDBLCLK = 0x00A3;

        public TitleBarViewModel TitleBar { get; private set; }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                // Marking a double-click on the non-client area as handled stops Windows from
                // running its default title-bar double-click action, which maximizes or restores
                // the window.
                handled = true;
            }
            return IntPtr.Zero;
        }


        public void SetManagementItem(ManagementItem managementItem)
        {
            _managementItem = managementItem;
            FolderNameBuildingViewModel = managementItem.FolderNameBuildingViewModel;
            // Re-reads the folder-name example whenever the token service raises a property
            // change; the handler gets this instance as its second argument.
            WeakEventHandler.PropertyChanged(FolderNameBuildingViewModel.Service, this, (service, a, args) => { a.OnFolderNameServicePropertyChanged(args); });
            FolderNameExample = FolderNameBuildingViewModel.Service.ExampleString;
            NotifyOfPropertyChange(nameof(FolderNameBuildingViewModel));
            UpdateExample();
            NotifyOfPropertyChange(() => HasFlightPlanPath);
        }

        private void OnFolderNameServicePropertyChanged(PropertyChangedEventArgs args)
        {
            // Only a change of the building list alters the example or the need for a flight-plan
            // path; other service properties are ignored.
            if (args.PropertyName == nameof(TokenBuildingService.DiskManagementBuildingService.BuildingList))
            {
                FolderNameExample = FolderNameBuildingViewModel.Service.ExampleString;
                UpdateExample();
                NotifyOfPropertyChange(() => HasFlightPlanPath);
            }
        }

        public void OnBrowse()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = RootPath;

                // On cancel the root stays as it was; on OK the new root is written to the
                // management item before the example is rebuilt from it.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    RootPath = dialog.SelectedPath;
                    UpdateExample();
                }
            }
        }

        public void OnClose()
        {
            // Subscribers get the root folder and the folder-name example as two separate strings.
            OnPathsUpdated?.Invoke(RootPath, FolderNameExample);
            this.TryCloseAsync();
        }

        public Action<string, string>?    OnPathsUpdated;

        public void PathChanged(string path)
        {
            // Every reported path is appended, and HasFlightPlanPath only checks whether this list
            // holds any.
            this.FlightPlanPath.Add(path);
            NotifyOfPropertyChange(() => HasFlightPlanPath);
        }

        /// <summary>
        /// Index of the last row in Paths; OnAdd and RemovePath keep it in step with the count so
        /// newly added rows can be wired up by index.
        /// </summary>
        private int index = 0;

        public void RemovePath(string path)
        {
            if (Paths.Count > 1)
            {
                // The row removed is the first whose path equals the given one; when one row is
                // left its remove button is disabled below.
                Paths.Remove(Paths.First(p => p.Path == path));
                index--;
            }

            if (Paths.Count == 1)
            {
                Paths[0].EnableRemove = false;
            }
        }

        public void OnAdd()
        {
            Paths.Add(new UiShowInFolderViewModel("", "", true));
            index++;
            Paths[index].OnRemovePath += RemovePath;
            Paths[index].OnPathChanged += PathChanged;
            // Going from one row to two re-enables removal on the first row, which was disabled
            // while it was alone.
            if (Paths.Count == 2)
            {
                Paths[0].EnableRemove = true;
            }
        }

        private void UpdateExample()
        {
            // For example, root "D:\Out" and folder name "Flight01" give "D:\Out\Flight01".
            Example = RootPath + "\\" + FolderNameExample;
        }

        public string RootPath
        {
            get => _managementItem!.DestinationRootDirectory;
            set
            {
                _managementItem!.DestinationRootDirectory = value;
                NotifyOfPropertyChange(nameof(RootPath));
            }
        }

        public string Example
        {
            get => _example!;
            set => Set(ref _example, value);
        }

        public FileNameBuildingViewModel FolderNameBuildingViewModel { get; private set; }

        public DiskManagementBuildingService FolderNameService { get; set; }

        public BindableCollection<UiShowInFolderViewModel> Paths { get; private set; }

        public bool HasFlightPlanPath
        {
            get
            {
                var containsGpsDate = _managementItem!.FolderNameService.BuildingList.Any(i => i.DisplayName == "[GPS Date]");
                var containsMissionName = _managementItem!.FolderNameService.BuildingList.Any(i => i.DisplayName == "[Mission Name]");
                // A GPS date or mission name token needs a flight plan to resolve, so the result
                // is false only when such a token is present and no path has been reported yet;
                // otherwise it is true.
                if (containsGpsDate || containsMissionName)
                {
                    if (FlightPlanPath.Count == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string FolderNameExample { get; set; }
    }
}
