/*
 * Drives a settings button bound to an empty data object, whose only content is the signal itself.
 * SignalButton raises the data object's signal. When waitForCompletion is set, it first disables
 * the pressed button and keeps a reference to it. OnCompletion later re-enables that button
 * through the button's own dispatcher, so it can be called from a non-UI thread.
 */
using System.Windows.Controls;

using DalveRix.DataObjects;


namespace iXProcess.UiSettings.DataObjectSettings
{
    class SettingsButtonViewModel : SettingsDataObjectBase<SettingsButtonView>
    {
        private IEmptyDataObject _emptyDataObject;


        bool _waitForCompletion;


        private Button _button;

        private bool _isEnabled = true;

        public SettingsButtonViewModel(IEmptyDataObject emptyDataObject, bool waitForCompletion = false) : base(emptyDataObject.DataEventBase)
        {
            _emptyDataObject = emptyDataObject;

            ButtonContent = "Press Here";
            _waitForCompletion = waitForCompletion;
            Title = SettingsName;
        }

        /// <summary>
        /// Signals from the data object need no view refresh, since the row shows no value.
        /// </summary>
        protected override void DataEventSignalled()
        {
        }
        
        #region Properties

        public void SignalButton(Button button)
        {
            if(_waitForCompletion)
            {
                _button = button;
                _button.IsEnabled = false;
            }

            _emptyDataObject.DataEventBase.Signal();
        }


        public void OnCompletion()
        {
            // Without waitForCompletion, or before any press, no button is stored and this does
            // nothing.
            if(_waitForCompletion && _button != null)
            {
                _button.Dispatcher.Invoke(() =>
                {
                    _button.IsEnabled = true;

                });
            }
        }


        public string SettingsName
        {
            get { return _emptyDataObject.Name; }
        }

        public string ButtonContent { get; set; }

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

        /// <summary>
        /// This bindable flag is separate from the control; SignalButton and OnCompletion change
        /// the Button's IsEnabled directly, not this property.
        /// </summary>
        public bool IsEnabled 
        {
            get {return _isEnabled;}
            set { Set(ref _isEnabled, value); }
        }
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
