/*
 * Settings entry that pairs two string data objects, a destination folder and an example name,
 * shows them as one combined path, and edits them through a folder path dialog. The dialog reports
 * a chosen path and example through OnPathsUpdated, which writes both data objects; signals from
 * either object then refresh SettingsValue. A ManagementItem seeded from the folder value holds
 * the naming tokens that the dialog works with. OnBrowse opens the dialog once and brings it
 * forward on later clicks.
 */
using System;
using System.Linq;
using iXProcess.UiDiskManagement;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using DalveRix.DataObjects;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiCommon;
using Wdialog = System.Windows.Forms;

// Ignore Spelling: Vm

namespace iXProcess.UiSettings.DataObjectSettings
{
    internal class SettingsTokensViewModel : SettingsMultipleDataObjectBase<SettingsTokensView>
    {
        private IStringDataObject _dataObject;        //! Data object for folder
        private IStringDataObject _dataObject2;        //! Data object for example
        private readonly Caliburn.Micro.IWindowManager _windowManager;

        public ManagementItem ManagementItem { get; set; } = new();

        public SettingsTokensViewModel(IStringDataObject dataObject, IStringDataObject dataObject2, IPreviewKeyboardHandler keyboardHandler, Caliburn.Micro.IWindowManager windowManager)
            : base(dataObject.DataEventBase, dataObject2.DataEventBase)
        {
            _dataObject = dataObject;
            _dataObject2 = dataObject2;
            Title = SettingsName;
            _windowManager = windowManager;
            FolderPathDialogViewModel = new FolderPathDialogViewModel(keyboardHandler, windowManager);
            // Subscribed before the dialog can be shown, so every path it reports is written
            // straight back into both data objects.
            FolderPathDialogViewModel.OnPathsUpdated += UpdateDestination;
            // The dialog starts from the stored root, which the disk management window writes
            // back from the dialog each time it loads.
            ManagementItem.DestinationRootDirectory = dataObject.ValueAsString;

            InitializeTokens(); // Initialize tokens for folder name example
            // Tokens are initialized before the item is handed over, so the dialog starts with an
            // example already computed.
            FolderPathDialogViewModel.SetManagementItem(ManagementItem);
        }

        public void UpdateDestination(string path, string example)
        {
            _dataObject.ValueAsString     = path;
            _dataObject2.ValueAsString    = example;
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue);
        }

        public override void OnBrowse()
        {
            System.Windows.Window? button = null;

            // Shows the dialog only when it is inactive; an open dialog is activated and restored
            // from minimized instead of being opened a second time.
            if (FolderPathDialogViewModel.IsActive == false)
            {
                _windowManager.ShowWindowAsync(FolderPathDialogViewModel);
            }
            else
            {
                button = FolderPathDialogViewModel.GetView() as System.Windows.Window;
                if (button != null)
                {
                    button.Activate();
                    if (button.WindowState == System.Windows.WindowState.Minimized)
                    {
                        button.WindowState = System.Windows.WindowState.Normal;
                    }
                }
            }

            // Runs on both branches; if GetView does not yet return a Window, HideFloatingWindow
            // adds nothing.
            HideFloatingWindow(FolderPathDialogViewModel);

        }

        void HideFloatingWindow(P1WindowsFoundation.UiCommon.UiWindow viewModel)
        {
            if (viewModel.GetView() is System.Windows.Window window)
            {
                var app = System.Windows.Application.Current as App;
                app?.AddTopWindow(window);
            }
        }

        public override void OnSetToDefault()
        {
            // Both values are reset together, so the folder and the example stay consistent.
            _dataObject.DataEventBase.SetToDefault();
            _dataObject2.DataEventBase.SetToDefault();
        }
        public string SettingsName => _dataObject.Name;
        /// <summary>
        /// Path.Combine joins the two values, e.g. C:\Data and Plan1 give C:\Data\Plan1; a rooted
        /// example replaces the folder entirely.
        /// </summary>
        public string SettingsValue => System.IO.Path.Combine(_dataObject.ValueAsString, _dataObject2.ValueAsString);
        public string TooltipText
        {
            get
            {
                string tooltipText = null;
                if (StringToolTip != null)
                {
                    tooltipText = StringToolTip;
                }
                return tooltipText;
            }
        }

        private void InitializeTokens()
        {
            // Check if it is the first run and so initialize an example
            if (ManagementItem.FolderNameService.ExampleString == "")
            {
                var block = ManagementItem.FolderNameService.GetAllBlocks().FirstOrDefault(i => i.DisplayName == "[Plan Name]");
                block.IsInUse = true;
                ManagementItem.FolderNameService.AddBlock(block);
            }

            // Recomputed on every construction, whether or not the default block was added.
            ManagementItem.UpdateExampleDestination();
        }
        public FolderPathDialogViewModel FolderPathDialogViewModel { get; set; }

        /// <summary>
        /// Only spaces and dots are removed, e.g. "Output Dir." gives "OutputDirId".
        /// </summary>
        public string AutomationId => SettingsName.Replace(" ", "").Replace(".", "") + "Id";
    }
}
