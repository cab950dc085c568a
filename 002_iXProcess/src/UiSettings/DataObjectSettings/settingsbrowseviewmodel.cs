/*
 * Binds a string data object that holds a path to a settings row with a browse action and
 * single-step undo. OnBrowse opens a folder or file picker depending on Type, starting at the
 * current path when it exists. A confirmed choice is written through SettingsValue. Every write
 * through SettingsValue, and every reset to default, stores the old string in _previous and
 * enables undo. OnUndo restores that string once and then clears it. Change signals from the data
 * object refresh the bound value.
 */
using System;
using System.IO;
using System.Windows;
using DalveRix.DataObjects;
using DalveRix.Logging;


namespace iXProcess.UiSettings.DataObjectSettings
{
    class SettingsBrowseViewModel : SettingsDataObjectBase<SettingsBrowseView>
    {
        public enum BrowserType
        {
            Folder,
            File,
        }


        private IStringDataObject _dataObject;


        // For undo
        private string _previous;


        public SettingsBrowseViewModel(IStringDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;

            // The title comes from the data object's name through SettingsName, which needs
            // _dataObject assigned on the line above.
            Title = SettingsName;
        }


        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue);
        }

        public override void OnBrowse()
        {
            if (Type == BrowserType.Folder)
            {
                using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Only an existing folder is preselected; otherwise the dialog keeps its own
                    // default start location.
                    if (Directory.Exists(SettingsValue))
                    {
                        folderBrowserDialog.SelectedPath = SettingsValue;
                    }

                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The setter below records the old value and enables undo again. A
                        // cancelled dialog leaves both the value and the undo state unchanged.
                        _previous = _dataObject.ValueAsString;
                        SettingsValue = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            else if (Type == BrowserType.File)
            {
                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    // Path.GetDirectoryName can throw on a malformed path, so any failure is only
                    // logged and the dialog opens at its default directory.
                    try
                    {
                        if (Directory.Exists(Path.GetDirectoryName(SettingsValue)))
                        {
                            openFileDialog.InitialDirectory = Path.GetDirectoryName(SettingsValue);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogWarning($"Could not set initial directory. {ex.Message}");
                    }


                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _previous = _dataObject.ValueAsString;
                        SettingsValue = openFileDialog.FileName;
                    }
                }
            }
        }

        public override void OnUndo()
        {
            // A null _previous means there is nothing to undo. This includes a second undo in a
            // row, because a successful undo clears it.
            if (_previous == null)
            {
                return;
            }

            _dataObject.ValueAsString = _previous;
            _previous = null;

            IsUndoMenuItemEnabled = false;

            NotifyOfPropertyChange(() => SettingsValue);
        }

        public override void OnSetToDefault()
        {
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            // The string is captured before the reset, so OnUndo can return to the value that held
            // before the default was applied.
            _dataObject.DataEventBase.SetToDefault();
        }


        #region Properties

        public string SettingsName
        {
            get { return (_dataObject.Name); }
        }

        public string SettingsValue
        {
            get
            {
                return (_dataObject.ValueAsString);
            }

            set 
            {
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;

                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange(() => SettingsValue);
            }
        }

        public string TooltipText
        {
            get
            {
                string ret = null;



                if (ToolTip != null)
                {
                    ret = ToolTip;
                }



                return (ret);
            }
        }

        public BrowserType Type { get; set; }

        #endregion

        #region UI Automation

        public string AutomationId
        {
            get
            {
                return SettingsName.Replace(" ", "").Replace(".", "") + "Id";
            }
        }

        #endregion
    }
}
