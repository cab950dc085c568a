/*
 * Backs the output file path dialog: it shows a root directory from a recipe item together with
 * that item's file name and folder name builders. It keeps an Example path that joins all three up
 * to date. SetRecipeItem must run before the dialog is used, because RootPath and the examples
 * read the recipe item and the builders' services. Changes to either service's building list, or a
 * new root picked by browsing, refresh the example, and a message hook swallows non-client
 * double-clicks.
 */
using Caliburn.Micro;
using iXProcess.Project;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using EngineUtils;
using WeakEventHandler = EngineUtils.WeakEventHandler;

namespace iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename
{
    class OutputFilePathDialogViewModel : UiWindow
    {
        #region variable declaration
        private string _fileNameExample;
        private string _folderNameExample;

        private RecipeItem _recipeItem;

        private string _example;
        #endregion


        public OutputFilePathDialogViewModel(IPreviewKeyboardHandler previewKeyboardHandler, IWindowManager windowManager, ProjectManager projectManager)
            : base("OutputFilePathDialog", "Output File Path", previewKeyboardHandler)
        {
        }

        #region Overriden Methods
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // The window handle the hook needs exists only once the source is initialized, so the
            // hook is added from that event.
            if (view is OutputFilePathDialogView outputFilePathDialogView)
            {
                outputFilePathDialogView.SourceInitialized += SourceInitialized;
            }
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar's close action routes to OnClose; the change is announced because the
            // property is set after the view is bound.
            TitleBar = new TitleBarViewModel(this, () => OnClose());
            NotifyOfPropertyChange(() => TitleBar);

            base.OnViewLoaded(view);
        }

        void SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(Window).Handle;
            HwndSource.FromHwnd(handle)?.AddHook(WndProc);
        }
        /// <summary>
        /// Win32 message for a left double-click in the non-client area, such as the title bar.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK => 0x00A3;

        #endregion

        #region Properties
        public TitleBarViewModel TitleBar { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Marking the message handled keeps it from default processing, so a title bar
        /// double-click does nothing; other messages pass through.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }

            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Reads and writes the recipe item directly, so it needs SetRecipeItem first; setting it
        /// does not refresh Example by itself.
        /// </summary>
        public string RootPath
        {
            get => _recipeItem.DestinationRootDirectory;
            set
            {
                _recipeItem.DestinationRootDirectory = value;
                NotifyOfPropertyChange("RootPath");
            }
        }

        public string Example
        {
            get => _example;
            set => Set(ref _example, value);
        }

        public FileNameBuildingViewModel FileNameBuildingViewModel { get; private set; }

        public FileNameBuildingViewModel FolderNameBuildingViewModel { get; private set; }

        public void SetRecipeItem(RecipeItem recipeItem)
        {

            _recipeItem = recipeItem;

            FileNameBuildingViewModel = recipeItem.FileNameBuildingViewModel;
            // The static lambda receives the dialog as an argument instead of capturing it.
            WeakEventHandler.PropertyChanged(FileNameBuildingViewModel.Service, this, static (service, a, args) => a.OnFileNameServicePropertyChanged(args));
            FolderNameBuildingViewModel = recipeItem.FolderNameBuildingViewModel;
            WeakEventHandler.PropertyChanged(FolderNameBuildingViewModel.Service, this, static (service, b, args) => b.OnFolderNameServicePropertyChanged(args));

            // The examples are cached here and refreshed by the property change handlers below.
            _fileNameExample = FileNameBuildingViewModel.Service.ExampleString;
            _folderNameExample = FolderNameBuildingViewModel.Service.ExampleString;

            NotifyOfPropertyChange(nameof(FileNameBuildingViewModel));
            NotifyOfPropertyChange(nameof(FolderNameBuildingViewModel));

            UpdateExample();
        }

        #region Public Methods
        /// <summary>
        /// The browser starts at the current root; a cancelled dialog leaves RootPath and Example
        /// unchanged.
        /// </summary>
        public void OnBrowse()
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = RootPath;

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    RootPath = folderBrowserDialog.SelectedPath;
                    UpdateExample();
                }
            }
        }

        public void OnClose()
        {
            TryCloseAsync();
        }

        void OnFileNameServicePropertyChanged(PropertyChangedEventArgs args)
        {
            // Only changes to the building list refresh the example; other property changes are
            // ignored.
            if (args.PropertyName == nameof(IFileNameBuildingService.BuildingList))
            {
                _fileNameExample = FileNameBuildingViewModel.Service.ExampleString;
                UpdateExample();
            }
        }

        void OnFolderNameServicePropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IFileNameBuildingService.BuildingList))
            {
                _folderNameExample = FolderNameBuildingViewModel.Service.ExampleString;
                UpdateExample();
            }
        }

        /// <summary>
        /// Joins the parts with backslashes and skips an empty folder part, e.g. root Out with file
        /// img.tif gives Out\img.tif, and with folder sub gives Out\sub\img.tif.
        /// </summary>
        private void UpdateExample()
        {
            if (string.IsNullOrEmpty(_folderNameExample))
            {
                Example = RootPath + @"\" + _fileNameExample;
            }
            else
            {
                Example = $@"{RootPath}\{_folderNameExample}" + @"\" + _fileNameExample;
            }
        }
        #endregion
    }
}
