/*
 * Binds one boolean data object to a settings row and gives it a single-step undo. The value is
 * read from and written straight to the data object. Each write through SettingsValue, and each
 * reset to default, first saves the current value in _previous and enables the undo menu item.
 * OnUndo writes that value back and disables the item. When the data object signals a change, the
 * bound value is refreshed.
 */
using System;


using DalveRix.Logging;
using DalveRix.DataObjects;


namespace iXProcess.UiSettings.DataObjectSettings
{
    class SettingsBoolViewModel : SettingsDataObjectBase<SettingsBoolView>
    {

        private string _settingsName;



        private IBoolDataObject _dataObject;


        // For undo
        private bool _previous;


        public SettingsBoolViewModel(IBoolDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;

            // Seeded with the current value, so _previous always holds something OnUndo can write
            // back.
            _previous = _dataObject.Value;

            Title = _dataObject.Name;
            ButtonContent = "Press Here";



            

            _settingsName = _dataObject.Name;
        }


        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue);
        }


        public override void OnSetToDefault()
        {
            _previous = _dataObject.Value;
            IsUndoMenuItemEnabled = true;

            _dataObject.DataEventBase.SetToDefault();


            // Raised only after the reset is requested, and only when something has subscribed.
            SetToDefault?.Invoke();
        }

        public override void OnUndo()
        {
            _dataObject.Value = _previous;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange(() => SettingsValue);
        }

        #region Properties




        public string SettingsName
        {
            get { return _settingsName; }
            set { Set(ref _settingsName, value); }
        }



        public bool SettingsValue
        {
            get { return _dataObject.Value; }
            set
            {
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;

                _dataObject.Value = value;
                NotifyOfPropertyChange(() => SettingsValue);
            }
        }

        /// <summary>
        /// Joins ToolTip and Unit with a newline. For example, ToolTip "Enables logging" with Unit
        /// "s" gives "Enables logging\nUnit: s", Unit alone gives "Unit: s", and neither gives
        /// null.
        /// </summary>
        public string TooltipText
        {
            get
            {
                string ret = null;



                if (ToolTip != null)
                {
                    ret = ToolTip;
                }



                if (Unit != null)
                {
                    if (ret != null)
                    {
                        ret = $"{ret}\n";
                    }

                    ret = $"{ret}Unit: {Unit}";
                }



                return (ret);
            }
        }

        #endregion

        public bool ShowButton { get; set; }
        public string ButtonContent { get; set; }

        public event Action SetToDefault;




        #region UI Automation


        public string AutomationId
        {
            get
            {
                // Strips spaces and dots from the name, so "Auto Save.On" gives "AutoSaveOnId".
                // The toggle id uses the same stem with "IdToggle".
                return SettingsName.Replace(" ", "").Replace(".", "") + "Id";
            }
        }


        public string AutomationId2
        {
            get
            {
                return SettingsName.Replace(" ", "").Replace(".", "") + "IdToggle";
            }
        }

        #endregion

    }
}
