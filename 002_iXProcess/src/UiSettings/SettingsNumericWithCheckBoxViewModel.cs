/*
 * Adds a check box to a numeric settings item, with the check state held in a shared boolean data
 * event that this item subscribes to. When the event signals, IsChecked is re-notified before the
 * base handling runs.
 */
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using iXProcess.UiSettings.DataObjectSettings;

namespace iXProcess.UiSettings;

/// <summary>
/// Set settings checkbox with numeric type
/// </summary>
internal class SettingsNumericWithCheckBoxViewModel<T> : SettingsNumericViewModel<T>
{
  private DataEvent<bool> _isCheckedEvent;

  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the class.
  /// </summary>
  /// <param name="dataObject">data source object</param>
  public SettingsNumericWithCheckBoxViewModel(INumericDataObject<T> dataObject, DataEvent<bool> IsCheckedEvent) : base(dataObject)
  {
    _isCheckedEvent = IsCheckedEvent;
    _isCheckedEvent.Subscribe(DataEventHandler);
  }


  #endregion

  protected override void DataEventSignalled()
  {
    NotifyOfPropertyChange(() => IsChecked);
    
    base.DataEventSignalled();
  }

  #region Public Properties -->

  public bool IsChecked
  {
    get => _isCheckedEvent.Data;
    // The setter raises no notification itself; the view learns of the change through
    // DataEventSignalled.
    set => _isCheckedEvent.Data = value;
  }
  
  // ----------------------

  public override string AutomationId => SettingsName.Replace(" ", "").Replace(".", "") + "Id";
  /// <summary>
  /// Spaces and dots are removed from SettingsName, so "Max. Speed" gives "MaxSpeedIdCheckBox".
  /// </summary>
  public string AutomationIdCheckBox => SettingsName.Replace(" ", "").Replace(".", "") + "IdCheckBox";
  #endregion
}
