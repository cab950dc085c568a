/*
 * Lets a WPF view edit the text value of a data object and undo the last change. The view model
 * reads and writes the value through the data object, and it records the prior value before each
 * edit or reset to default. A data-object signal re-raises change notification for the bound
 * value.
 */
using DalveRix.DataObjects;
using System.Windows.Controls;
using System;
using System.Windows;

namespace iXProcess.UiSettings.DataObjectSettings;

/// <summary>
/// Interaction logic for SettingsStringView.xaml
/// </summary>
public partial class SettingsStringView : UserControl
{
    public SettingsStringView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// View Model for a string setting.
/// </summary>
class SettingsStringViewModel : SettingsDataObjectBase<SettingsStringView>
{
    IStringDataObject _dataObject;

    /// <summary>
    /// Value before the last edit or reset; null means there is nothing to undo.
    /// </summary>
    string _previous;


    public SettingsStringViewModel(IStringDataObject dataObject) :
        base(dataObject.DataEventBase)
    {
        _dataObject = dataObject;
        Title = SettingsName;
    }

    protected override void DataEventSignalled()
    {
        NotifyOfPropertyChange("SettingsValue");
    }

    public override void OnSetToDefault()
    {
        _previous = _dataObject.ValueAsString;
        IsUndoMenuItemEnabled = true;

        _dataObject.DataEventBase.SetToDefault();
    }

    public override void OnUndo()
    {
        if (_previous == null)
            return;
        _dataObject.ValueAsString = _previous;
        // Clearing this makes undo one step only, so a second undo returns early.
        _previous = null;
        IsUndoMenuItemEnabled = false;

        NotifyOfPropertyChange("SettingsValue");
    }

    public string SettingsName => _dataObject.Name;

    public virtual string SettingsValue
    {
        get { return _dataObject.ValueAsString; }
        set 
        {
            // Each set overwrites the stored value, so only the most recent change can be undone.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject.ValueAsString = value;
            NotifyOfPropertyChange("SettingsValue");
        }
    }

    public string TooltipText
    {
        get
        {
            // A ToolTip of "Max" and a Unit of "bar" give "Max\nUnit: bar", a null ToolTip gives
            // "Unit: bar", and a null Unit returns the ToolTip unchanged.
            var text = ToolTip;
            var u = Unit;
            if (u != null)
            {
                if (text != null)
                    text = $"{text}\n";
                text = $"{text}Unit: {u}";
            }
            return text;
        }
    }

    /// <summary>
    /// Removes spaces and dots, so "Max. Speed" becomes "MaxSpeedId".
    /// </summary>
    public string AutomationId => SettingsName.Replace(" ", "").Replace(".", "") + "Id";
}
