/*
 * Shows a numeric data object, whose value is stored as TU, in the presentation type TP through a
 * ValueConverter, for a text box, a slider, step buttons and the mouse wheel. Reads convert the
 * stored value, limits and step to presentation units, and writes convert back before storing.
 * Before a change the old value is kept in _previous, so OnUndo can restore one step back. Slider
 * drag start and drag end stop per-move captures, so a whole drag undoes as one. The step and
 * limit checks use dynamic, so their operators on TP are resolved at runtime.
 */
using DalveRix.DataObjects;
using P1WindowsFoundation;
using System;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace iXProcess.UiSettings.DataObjectSettings;

class SettingsConvertedNumericViewModel<TP, TU> : SettingsDataObjectBase<SettingsConvertedNumericView> where TU : struct
{
    /// <summary>
    /// The wrapped object that holds the value; every read and write goes through it.
    /// </summary>
    INumericDataObject<TU> _dataObject;
    ValueConverter<TP, TU> _converter;
    string _format = "";
    /// <summary>
    /// One-level undo slot; null means there is nothing to undo.
    /// </summary>
    TU? _previous;
    /// <summary>
    /// While true, the value setters leave _previous alone, so it keeps the value from before the
    /// drag.
    /// </summary>
    bool _draggingInProgress;
    bool _minMaxIsVisible;
    bool _showSlider;
    /// <summary>
    /// The format string is passed to ToPresentationString for SettingsValue, and the title comes
    /// from the data object's name.
    /// </summary>
    public SettingsConvertedNumericViewModel(INumericDataObject<TU> dataObject, ValueConverter<TP, TU> converter, string format = "{0:0.##}") : base(dataObject.DataEventBase)
    {
        _dataObject = dataObject;
        _converter = converter;
        _format = format;
        Title = SettingsName;
    }
    protected override void DataEventSignalled()
    {
        // Refreshes every property that depends on the current value; the Unit setter calls this
        // as well.
        NotifyOfPropertyChange(nameof(SettingsValue));
        NotifyOfPropertyChange(nameof(SliderValue));
        NotifyOfPropertyChange(nameof(IsDecreaseEnabled));
        NotifyOfPropertyChange(nameof(IsIncreaseEnabled));
    }
    public string SettingsName => _dataObject.Name;
    public override void OnSetToDefault()
    {
        // Stores the current value before the reset so OnUndo can return to it.
        _previous = _dataObject.Value;
        IsUndoMenuItemEnabled = true;
        _dataObject.DataEventBase.SetToDefault();
    }
    public override void OnUndo()
    {
        // Undo goes back one level only: _previous is cleared after use, so a second undo does
        // nothing until the value changes again.
        if (!_previous.HasValue) return; // Sanity check
        _dataObject.Value = _previous.Value;
        _previous = null;
        IsUndoMenuItemEnabled = false;
        NotifyOfPropertyChange(nameof(SettingsValue));
    }
    public void OnSizeChanged(EventArgs e)
    {
        if (e is SizeChangedEventArgs)
            NotifyOfPropertyChange(() => ShowSlider);
    }

    public void CheckText(object sender, EventArgs e)
    {
        if (e is TextCompositionEventArgs test)
        {
            // Rejects typed text that has any character other than a digit, dot or minus, so "5"
            // passes and "a" is blocked; a malformed number such as "1..2" still passes here and
            // is filtered by the SettingsValue setter.
            test.Handled = Regex.IsMatch(test.Text, "[^0-9.-]+");
        }
    }

    /// <summary>
    /// Moves the value by the data object's own StepValue in stored units and clamps it at the
    /// converted limits. Only float, double and int values move.
    /// </summary>
    public void MouseChange(MouseWheelEventArgs e)
    {
        if (e is not null)
        {
            var ev = e;
            // Marks the wheel event handled so it does not also scroll a parent control.
            ev.Handled = true;

            if (ev.Delta > 0 && IsIncreaseEnabled == true)
            {
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;
                if (_dataObject.Value.GetType() == typeof(float) || _dataObject.Value.GetType() == typeof(double))
                {
                    double value = Convert.ToDouble(_dataObject.ValueAsString);
                    double step = Math.Round(Convert.ToDouble(_dataObject.StepValue), 3);
                    value = value + step;
                    // Example: value 1.75, step 0.25, max 2 gives 2.0 >= 2, so the value is
                    // clamped to MaxValue through SliderValue. From 1.5 the result is 1.75, which
                    // is written as a string.
                    if (value >= (dynamic)_converter.ToUnderlying(MaxValue))
                    {
                        SliderValue = MaxValue;
                    }
                    else
                    {
                        _dataObject.ValueAsString = value.ToString();
                    }
                }

                if (_dataObject.Value.GetType() == typeof(int))
                {
                    int value = Convert.ToInt32(_dataObject.ValueAsString);
                    int step = Convert.ToInt32(_dataObject.StepValue);
                    value = value + step;
                    if (value >= (dynamic)_converter.ToUnderlying(MaxValue))
                    {
                        SliderValue = MaxValue;
                    }
                    else
                    {
                        _dataObject.ValueAsString = value.ToString();
                    }
                }
            }

            if (ev.Delta < 0 && IsDecreaseEnabled == true)
            {
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;
                if (_dataObject.Value.GetType() == typeof(float) || _dataObject.Value.GetType() == typeof(double))
                {
                    double value = Convert.ToDouble(_dataObject.ValueAsString);
                    double step = Math.Round(Convert.ToDouble(_dataObject.StepValue), 3);
                    value = value - step;
                    if (value <= (dynamic)_converter.ToUnderlying(MinValue))
                    {
                        SliderValue = MinValue;
                    }
                    else
                    {
                        _dataObject.ValueAsString = value.ToString();
                    }
                }

                if (_dataObject.Value.GetType() == typeof(int))
                {
                    int value = Convert.ToInt32(_dataObject.ValueAsString);
                    int step = Convert.ToInt32(_dataObject.StepValue);
                    value = value - step;
                    if (value <= (dynamic)_converter.ToUnderlying(MinValue))
                    {
                        SliderValue = MinValue;
                    }
                    else
                    {
                        _dataObject.ValueAsString = value.ToString();
                    }
                }
            }

            NotifyOfPropertyChange(nameof(SettingsValue));
            NotifyOfPropertyChange(nameof(SliderValue));
        }
    }


    /// <summary>
    /// Setting the text records undo even when it does not parse, and then ignores that text.
    /// double.TryParse only checks the text; the converter does the actual parsing.
    /// </summary>
    public virtual string SettingsValue
    {
        get
        {
            TP tp = _converter.ToPresentation(_dataObject.Value);
            return _converter.ToPresentationString(tp, _format);
        }
        set
        {
            // Only update previous if we're not currently dragging the slider
            if (!_draggingInProgress)
            {
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;
            }
            if (double.TryParse(value, out _))
            {
                TP tp = _converter.ToPresentationFromString(value);
                TU tu = _converter.ToUnderlying(tp);
                _dataObject.Value = tu;
            }
        }
    }
    /// <summary>
    /// These are the limits and step in presentation units; the Unit setter raises their change
    /// notifications.
    /// </summary>
    public TP MaxValue => _converter.ToPresentation(_dataObject.MaxValue);
    public TP MinValue => _converter.ToPresentation(_dataObject.MinValue);
    public TP StepValue => _converter.ToPresentation(_dataObject.StepValue);
    public bool ShowSlider
    {
        get => _showSlider;
        set
        {
            Set(ref _showSlider, value);
            // Turning the slider on also sets MinMaxIsVisible, which in turn sets UnitIsVisible.
            // Setting it to false hides neither of them.
            MinMaxIsVisible = true;
        }
    }
    public bool IsIncreaseEnabled
    {
        get
        {
            dynamic currentValue = SliderValue;
            dynamic maxValue = MaxValue;
            // This uses a fixed 0.01 margin, not StepValue. With max 10, a value of 9.995 gives
            // 10.005 and disables the button; 9.98 keeps it enabled.
            dynamic newValue = currentValue + 0.01;

            if (newValue > maxValue) return false;
            else return true;
        }
    }
    public void Increase()
    {
        dynamic currentValue = SliderValue;
        dynamic maxValue = MaxValue;
        dynamic newValue = currentValue + StepValue;

        // Example: current 9.5, step 1, max 10 gives 10.5, which is not below 10, so the value is
        // clamped to 10.
        if (newValue < maxValue)
        {
            SliderValue = currentValue + StepValue;
        }
        else
        {
            SliderValue = MaxValue;
        }

    }
    public bool IsDecreaseEnabled
    {
        get
        {
            dynamic currentValue = SliderValue;
            dynamic minValue = MinValue;
            dynamic newValue = currentValue - 0.01;

            if (newValue < minValue) return false;
            else return true;
        }
    }

    public void Decrease()
    {
        dynamic currentValue = SliderValue;
        dynamic minValue = MinValue;
        dynamic lowerLimit = minValue + StepValue;

        // Comparing against Min+Step is the same as checking that current−Step stays above Min.
        // Example: current 0.5, min 0, step 1 gives 0.5 > 1 false, so the value is set to 0.
        if (currentValue > lowerLimit)
        {
            SliderValue = currentValue - StepValue;
        }
        else
        {
            SliderValue = MinValue;
        }
    }


    public TP SliderValue
    {
        get => _converter.ToPresentation(_dataObject.Value);
        set
        {
            // Only update previous if we're not currently dragging the slider
            if (!_draggingInProgress)
            {
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;
            }
            // Converts from presentation units back to the stored type before writing.
            TU tu = _converter.ToUnderlying(value);
            _dataObject.Value = tu;
        }
    }
    public void OnSliderDragStarted()
    {
        _draggingInProgress = true;
        // Captures the value before the drag once, so the moves that follow don't overwrite it.
        _previous = _dataObject.Value;
        IsUndoMenuItemEnabled = true;
    }
    public void OnSliderDragCompleted()
    {
        // Turns undo capture back on for the next edits; the value from before the drag stays in
        // _previous.
        _draggingInProgress = false;
    }
    public override string Unit
    {
        get => base.Unit;
        set
        {
            // After the base unit changes, this refreshes the value, the limits, the step and the
            // tooltip.
            base.Unit = value;
            DataEventSignalled();
            NotifyOfPropertyChange(nameof(MaxValue));
            NotifyOfPropertyChange(nameof(MinValue));
            NotifyOfPropertyChange(nameof(StepValue));
            NotifyOfPropertyChange(nameof(TooltipText));
        }
    }
    public bool MinMaxIsVisible
    {
        get => _minMaxIsVisible;
        set
        {
            Set(ref _minMaxIsVisible, value);
            UnitIsVisible = true;
        }
    }
    /// <summary>
    /// A parameterless overload that refreshes only the limits and the tooltip.
    /// </summary>
    public void NotifyOfPropertyChange()
    {
        NotifyOfPropertyChange(() => MaxValue);
        NotifyOfPropertyChange(() => MinValue);
        NotifyOfPropertyChange(() => TooltipText);
    }
    public string TooltipText
    {
        get
        {
            // Joins ToolTip, the range when CheckMaxMin allows it, and the unit, one per line, and
            // returns null when none apply. Example: no ToolTip, range 0–10 and unit "mm" give
            // "Min-Max: [0-10]\nUnit: mm". The limits use a fixed "0.##" format, not _format.
            string res = null;
            if (ToolTip != null)
                res = ToolTip;
            if (CheckMaxMin(_dataObject.MaxValue, _dataObject.MinValue))
            {
                if (res != null)
                    res = string.Format(res + "\n");
                res = string.Format($"{res}Min-Max: [{string.Format("{0:0.##}", MinValue)}-{string.Format("{0:0.##}", MaxValue)}]");
            }
            if (Unit != null)
            {
                if (res != null)
                    res = string.Format(res + "\n");
                res = string.Format(res + "Unit: " + Unit);
            }
            return res;
        }
    }
    /// <summary>
    /// Removes spaces and dots from the name, so "Feed Rate 1.2" becomes "FeedRate12Id".
    /// </summary>
    public virtual string AutomationId => SettingsName.Replace(" ", "").Replace(".", "") + "Id";

}
