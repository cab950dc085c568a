/*
 * Extends the converted numeric setting view model with a boolean kept in a shared DataEvent, so
 * the check box reads and writes that event's Data directly rather than a local field. The
 * constructor subscribes to the event. On each signalled event, the view first gets an IsChecked
 * change and then the base class runs its own change handling.
 */
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using iXProcess.UiSettings.DataObjectSettings;

namespace iXProcess.UiSettings;

internal class SettingsConvertedNumericWithCheckBoxViewModel<TP, TU> : SettingsConvertedNumericViewModel<TP, TU> where TU : struct
{
    public SettingsConvertedNumericWithCheckBoxViewModel(INumericDataObject<TU> dataObject,
                                                         DataEvent<bool> IsCheckedEvent,
                                                         ValueConverter<TP, TU> converter,
                                                         string format = "{0:0.##}")
         : base(dataObject, converter, format)
    {
        _isCheckedEvent = IsCheckedEvent;
        _isCheckedEvent.Subscribe(DataEventHandler, 0);
    }

    protected override void DataEventSignalled()
    {
        NotifyOfPropertyChange("IsChecked");
        base.DataEventSignalled();
    }

    #region Properties
    public bool IsChecked
    {
        get
        {
            return _isCheckedEvent.Data;
        }

        set
        {
            _isCheckedEvent.Data = value;
        }
    }

    /// <summary>
    /// Spaces and dots are stripped to build the automation id, e.g. "Max. Speed" gives
    /// "MaxSpeedId"; the check box id below uses the same stem with "IdCheckBox".
    /// </summary>
    public override string AutomationId => $"{SettingsName.Replace(" ", "").Replace(".", "")}Id";
    public string AutomationIdCheckBox => $"{SettingsName.Replace(" ", "").Replace(".", "")}IdCheckBox";

    #endregion Properties

    private DataEvent<bool> _isCheckedEvent;
}
