/*
 * View model for a settings row that shows a list data object as a drop-down. The selected value
 * is read and written as a string on the data object. Each write, and each reset to default, first
 * stores the old string so OnUndo can restore exactly one step. Data events from the object
 * re-raise SettingsValue, so changes made elsewhere reach the view. Width switches from automatic
 * sizing to a fixed pixel width when a long value would not fit.
 */
using DalveRix.DataObjects;
using System;
using System.Collections.Generic;
using System.Windows;

namespace iXProcess.UiSettings.DataObjectSettings
{
    class SettingsDropDownViewModel : SettingsDataObjectBase<SettingsDropDownView>
    {
        private IListDataObject _dataObject;
        private string _previous;

        public SettingsDropDownViewModel(IListDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            // Title is set after _dataObject is assigned because SettingsName reads the data
            // object's name.
            Title = SettingsName;
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue);
        }

        public override void OnSetToDefault()
        {
            // Saves the current string before resetting so that OnUndo can restore it.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;
            _dataObject.DataEventBase.SetToDefault();
        }

        public override void OnUndo()
        {
            // Null means there is nothing to undo: either no change was made, or the last change
            // was already undone.
            if (_previous == null)
            {
                return;
            }

            _dataObject.ValueAsString = _previous;
            _previous = null;
            IsUndoMenuItemEnabled = false;

            NotifyOfPropertyChange(() => SettingsValue);
        }

        /// <summary>
        /// Raises change notification for SettingsList so a bound list re-reads the options from
        /// the data object.
        /// </summary>
        public void OnPreviewDrop()
        {
            NotifyOfPropertyChange(() => SettingsList);
        }

        /// <summary>
        /// Width depends on the view's ActualWidth, so a size change must re-evaluate it.
        /// </summary>
        public void OnSizeChanged(EventArgs e)
        {
            if ((e as SizeChangedEventArgs) != null)
            {
                NotifyOfPropertyChange(() => Width);
            }
        }

        public string SettingsName
        {
            get { return _dataObject.Name; }
        }

        public List<string> SettingsList
        {
            get { return _dataObject.ValueAsStringList; }
        }
        public string SettingsValue
        {
            get { return _dataObject.ValueAsString; }
            set
            {
                // Only one previous value is kept, so a second change overwrites the first undo
                // point.
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;
                _dataObject.ValueAsString = value;

                NotifyOfPropertyChange(() => SettingsValue);
                // Width depends on the length of the value, so it is re-evaluated together with
                // it.
                NotifyOfPropertyChange(() => Width);
            }
        }
        public string TooltipText 
        { 
            get 
            {
                string tool = null;
                // Joins the tooltip and the unit on separate lines: ToolTip "Speed" with Unit
                // "rpm" gives "Speed", a newline, then "Unit: rpm"; Unit alone gives "Unit: rpm";
                // neither gives null.
                if (ToolTip != null)
                {
                    tool = ToolTip;
                }
                if (Unit != null)
                {
                    if (tool != null)
                    {
                        tool = string.Format(tool + "\n");
                    }
                    tool = string.Format  (tool + "Unit: " + Unit);
                    
                }
                return tool; 
            }
        }

        public System.Windows.GridLength Width
        {
            get 
            {
                if (FixedWidth)
                {
                    // The name column width comes from the application resource, with 200 as the
                    // fallback. With a 600 px view and a 200 px name column, the remaining width
                    // is 390 and maxChars is round(290 / 6.3) = 46. A value of 46 or more
                    // characters then gets a fixed 390 px column, and a shorter one sizes
                    // automatically.
                    double width = 200;
                    object nameWidth = System.Windows.Application.Current.TryFindResource("ToolsNameColumnWidth");
                    if (nameWidth != null)
                    {
                        width = ((System.Windows.GridLength)nameWidth).Value;
                    }
                    double remainingWidth = _view.ActualWidth - width - 10; //control width minus the default width
                    int maxChars = System.Convert.ToInt32(Math.Round((remainingWidth - 100)/ 6.3));
                    if (SettingsValue.Length >= maxChars)
                    {
                        return new System.Windows.GridLength(remainingWidth, System.Windows.GridUnitType.Pixel);
                    }

                    return new System.Windows.GridLength(200, System.Windows.GridUnitType.Auto);
                }
                return new System.Windows.GridLength(200, System.Windows.GridUnitType.Auto);
            }
        }

        public string AutomationId
        {
            // Strips spaces and dots from the name and appends Id, so "Max. Speed" becomes
            // "MaxSpeedId".
            get { return SettingsName.Replace(" ", "").Replace(".", "") + "Id"; }
        }

        public bool FixedWidth { get; set; }
    }
}
