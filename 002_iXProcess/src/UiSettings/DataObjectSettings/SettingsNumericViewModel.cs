/*
 * Binds one numeric data object to a settings view, so its value can be read and written as
 * formatted text or as a typed value and changed with step buttons, the mouse wheel or a slider.
 * Each value write first saves the current string in _previous for a one-level undo. During a
 * slider drag that save happens once, at drag start. Tick marks come from the object's min, max
 * and step, and are rebuilt when the parameterless NotifyOfPropertyChange is called. When the base
 * class signals a data event, the value and button-enable bindings are refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DalveRix.DataObjects;

namespace iXProcess.UiSettings.DataObjectSettings
{
    internal class SettingsNumericViewModel<T> : SettingsDataObjectBase<SettingsNumericView>
    {
        /// <summary>
        /// Composite format used for the displayed value and the tooltip limits; the constructor's
        /// "{0:0.##}" shows at most two decimals, so 3.14159 becomes "3.14", and an empty string
        /// makes SettingsValue fall back to ValueAsString.
        /// </summary>
        public string Format;
        private INumericDataObject<T> _dataObject;
        /// <summary>
        /// Undo snapshot as the data object's string; null means there is nothing to undo.
        /// </summary>
        private string? _previous;
        /// <summary>
        /// While true, the value setters leave _previous alone, so undo returns to the value
        /// captured when the drag started rather than an intermediate slider position.
        /// </summary>
        private bool _draggingInProgress = false;
        private bool _showSlider = false;
        private bool _minMaxIsVisible = true;
        
        public SettingsNumericViewModel(INumericDataObject<T> dataObject)
            : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;

            Title = SettingsName;
            Format = "{0:0.##}";

            // Must run after _dataObject is assigned, because the tick limits and step are read
            // through it.
            SetupTicks();
        }

        /// <summary>
        /// Fills TickValues from MinValue up to but excluding MaxValue in StepValue increments. For
        /// example, min 0, max 1 and step 0.25 give 0, 0.25, 0.5 and 0.75.
        /// </summary>
        private void SetupTicks()
        {
            bool checkMaxMin = CheckMaxMin(MaxValue, MinValue);
            TickValues = new DoubleCollection();
            double tick = Convert.ToDouble(StepValue);
            int round = 1;
            // A starting precision from the step size, so 0.05 gives two decimals and 0.005 gives
            // three.
            if (Convert.ToDouble(StepValue) < 0.1)
            {
                round = 2;
                if (Convert.ToDouble(StepValue) < 0.01)
                {
                    round = 3;
                }
            }
            // Steps with more decimal digits, such as 0.25, get as many digits as they need.
            decimal stepDigits = Convert.ToDecimal(StepValue);
            // Adds digits until rounding leaves the step unchanged, capped at 15; for 0.25, one
            // digit gives 0.2, so it moves to two digits.
            while (round < 15 && Math.Round(stepDigits, round) != stepDigits)
            {
                round++;
            }
            // Ticks are built only when CheckMaxMin accepts the limits and the step is non-zero;
            // with a zero step the loop counter would never advance.
            if (checkMaxMin && tick != 0)
            {
                // Repeated double addition drifts, such as 0.1 + 0.2 giving 0.30000000000000004,
                // so each tick is rounded to the computed precision before it is stored.
                for (double i = Convert.ToDouble(MinValue); i < Convert.ToDouble(MaxValue); i = i + Convert.ToDouble(StepValue))
                {
                    TickValues.Add(Math.Round(i, round));
                }
            }

            // TickValues is a new collection each time, so the view has to be told to rebind it.
            NotifyOfPropertyChange(() => TickValues);
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SettingsValue");
            NotifyOfPropertyChange("SliderValue");
            NotifyOfPropertyChange("IsDecreaseEnabled");
            NotifyOfPropertyChange("IsIncreaseEnabled");
        }

        /// <summary>
        /// Called by the Settings UI when the Set To Default menu entry is clicked
        /// </summary>
        public override void OnSetToDefault()
        {
            // The current value is saved before the reset so that Undo can bring it back.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject.DataEventBase.SetToDefault();
        }

        /// <summary>
        /// Called by the Settings UI when the Undo menu entry is clicked
        /// </summary>
        public override void OnUndo()
        {
            // Undo is one level deep: the snapshot is cleared after use, so a second Undo does
            // nothing.
            if (_previous is null)
                return;

            _dataObject.ValueAsString = _previous;
            _previous = null;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange("SettingsValue");
        }

        public void OnSizeChanged(EventArgs e)
        {
            if (e is SizeChangedEventArgs sce)
            {
                NotifyOfPropertyChange(() => ShowSlider);
            }
        }

        public void CheckText(Object sender, EventArgs e)
        {
            if (e is TextCompositionEventArgs te)
            {
                // Setting Handled rejects the typed text, so any character other than a digit, '.'
                // or '-' never reaches the box.
                te.Handled = System.Text.RegularExpressions.Regex.IsMatch(te.Text, "[^0-9.-]+"); //regex that matches disallowed text
            }
        }

        /// <summary>
        /// Wheel up adds one step and wheel down subtracts one, but only values whose runtime type
        /// is float, double or int are changed. Marking the event handled stops it from bubbling to
        /// parent elements.
        /// </summary>
        public void MouseChange(System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e != null)
            {
                MouseWheelEventArgs me = e;
                me.Handled = true;

                if (me.Delta > 0)
                {
                    if (IsIncreaseEnabled)
                    {
                        _previous = _dataObject.ValueAsString;
                        IsUndoMenuItemEnabled = true;

                        // Checks the runtime type of the current value, because T alone does not
                        // choose the arithmetic.
                        if (_dataObject.Value.GetType() == typeof(float) || _dataObject.Value.GetType() == typeof(double))
                        {
                            double localValue = Convert.ToDouble(_dataObject.ValueAsString);
                            // The step is rounded to three decimals here, so a step of 0.1234
                            // moves the value by 0.123.
                            double localStepValue = Math.Round((Convert.ToDouble(StepValue)), 3);
                            localValue = localValue + localStepValue;

                            // Reaching or passing the limit clamps to MaxValue through
                            // SliderValue: with max 10, value 9.5 and step 1, the result 10.5 is
                            // replaced by 10.
                            if (localValue >= (dynamic)MaxValue)
                            {
                                SliderValue = MaxValue;
                            }
                            else
                            { _dataObject.ValueAsString = localValue.ToString(); }
                        }

                        if (_dataObject.Value.GetType() == typeof(int))
                        {
                            int localValue = Convert.ToInt32(_dataObject.ValueAsString);
                            int localStepValue = Convert.ToInt32(StepValue);
                            localValue = localValue + localStepValue;

                            if (localValue >= (dynamic)MaxValue)
                            {
                                SliderValue = MaxValue;
                            }
                            else
                            {
                                _dataObject.ValueAsString = localValue.ToString();
                            }
                        }
                    }
                }

                if (me.Delta < 0)
                {
                    if (IsDecreaseEnabled)
                    {
                        _previous = _dataObject.ValueAsString;
                        IsUndoMenuItemEnabled = true;

                        if (_dataObject.Value.GetType() == typeof(float) || _dataObject.Value.GetType() == typeof(double))
                        {
                            double localValue = Convert.ToDouble(_dataObject.ValueAsString);
                            double localStepValue = Math.Round((Convert.ToDouble(StepValue)), 3);
                            localValue = localValue - localStepValue;

                            // Mirrors the increase path: at or below MinValue, the value is
                            // clamped to the minimum.
                            if (localValue <= (dynamic)MinValue)
                            {
                                SliderValue = MinValue;
                            }
                            else
                            { _dataObject.ValueAsString = localValue.ToString(); }
                        }

                        if (_dataObject.Value.GetType() == typeof(int))
                        {
                            int localValue = Convert.ToInt32(_dataObject.ValueAsString);
                            int localStepValue = Convert.ToInt32(StepValue);
                            localValue = localValue - localStepValue;

                            if (localValue <= (dynamic)MinValue)
                            {
                                SliderValue = MinValue;
                            }
                            else
                            {
                                _dataObject.ValueAsString = localValue.ToString();
                            }
                        }
                    }
                }
                // Both value bindings are refreshed after any wheel change, including the clamped
                // cases.
                NotifyOfPropertyChange("SettingsValue");
                NotifyOfPropertyChange("SliderValue");
            }
        }

        /// <summary>
        /// Disabled once the value is within 0.01 of the maximum; with max 10, the value 9.995
        /// disables it and 9.98 does not. The dynamic casts do the arithmetic on T at runtime.
        /// </summary>
        public bool IsIncreaseEnabled
        {
            get
            {
                if ((dynamic)SliderValue + 0.01 > (dynamic)MaxValue)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Adds a step only if the result stays below the maximum; otherwise it sets the maximum
        /// exactly, so value 9, step 2 and max 10 give 10. Writing through SliderValue also records
        /// undo.
        /// </summary>
        public void Increase()
        {
            if ((dynamic)SliderValue + StepValue < (dynamic)MaxValue)
                SliderValue = (T)((dynamic)SliderValue + StepValue);
            else
                SliderValue = MaxValue;
        }

        public bool IsDecreaseEnabled
        {
            get
            {
                if ((dynamic)SliderValue - 0.01 < (dynamic)MinValue)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// With min 2, step 2 and value 3, the test 3 &gt; 4 fails, so the value is set to 2
        /// instead of 1.
        /// </summary>
        public void Decrease()
        {
            if ((dynamic)SliderValue > (dynamic)MinValue + StepValue)
                SliderValue = (T)((dynamic)SliderValue - StepValue);
            else
                SliderValue = MinValue;
        }

        // "External" stuff
        public string SettingsName
        {
            get
            {
                return _dataObject.Name;
            }
        }

        /// <summary>
        /// The getter shows the formatted value. The setter passes raw text to the data object,
        /// which converts it from the string.
        /// </summary>
        public virtual string SettingsValue
        {
            get
            {
                if (Format != "")
                {
                    return string.Format(Format, _dataObject.Value);
                }
                else
                {
                    return _dataObject.ValueAsString;
                }
            }
            set
            {
                if (!_draggingInProgress)
                {
                    _previous = _dataObject.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }
                _dataObject.ValueAsString = value;
            }
        }

        public T MaxValue
        {
            get
            {
                return _dataObject.MaxValue;
            }
        }

        public T MinValue
        {
            get
            {
                return _dataObject.MinValue;
            }
        }

        public T StepValue
        {
            get
            {
                return _dataObject.StepValue;
            }
        }

        public bool ShowSlider
        {
            get { return _showSlider; }
            set
            {
                Set(ref _showSlider, value, "ShowSlider");
                // Showing or hiding the slider always forces the min-max label visible, and that
                // setter in turn forces the unit visible.
                MinMaxIsVisible = true;
            }
        }

        /// <summary>
        /// Typed counterpart of SettingsValue, used by the slider and by the step and clamp logic;
        /// it records undo the same way.
        /// </summary>
        public T SliderValue
        {
            get { return _dataObject.Value; }
            set
            {
                if (!_draggingInProgress)
                {
                    _previous = _dataObject.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }
                _dataObject.Value = value;
            }
        }

        public DoubleCollection TickValues { get; set; }

        /// <summary>
        /// Takes the undo snapshot once for the whole drag; OnSliderDragCompleted must follow, or
        /// later edits will not update _previous.
        /// </summary>
        public void OnSliderDragStarted()
        {
            _draggingInProgress = true;
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            DragInProgress?.Invoke();
        }

        public void OnSliderDragCompleted()
        {
            _draggingInProgress = false;

            DragStopped?.Invoke();
        }

        /// <summary>
        /// Plain range label; min 0 and max 100 give "[0-100]", without the display Format.
        /// </summary>
        public string MinMax
        {
            get
            {
                return "[" + MinValue.ToString() + "-" + MaxValue.ToString() + "]";
            }
        }

        public bool MinMaxIsVisible
        {
            get { return _minMaxIsVisible; }
            set
            {
                Set(ref _minMaxIsVisible, value, "MinMaxIsVisible");
                UnitIsVisible = true;
            }
        }

        /// <summary>
        /// Call after the limits or step change. It refreshes the limit bindings and tooltip, then
        /// rebuilds the ticks.
        /// </summary>
        public void NotifyOfPropertyChange()
        {
            NotifyOfPropertyChange(() => MaxValue);
            NotifyOfPropertyChange(() => MinValue);
            NotifyOfPropertyChange(() => TooltipText);
            SetupTicks();
        }

        /// <summary>
        /// Joins the base tooltip, a min-max line and a unit line with newlines, and skips any part
        /// that is absent; if none apply, the result is null. ToolTip "Speed", limits 0 and 1.5,
        /// and unit "m/s" give "Speed\nMin-Max: [0-1.5]\nUnit: m/s".
        /// </summary>
        public string TooltipText
        {
            get
            {
                string localTooltip = null;

                if (ToolTip != null)
                {
                    localTooltip = ToolTip;
                }

                if (CheckMaxMin(MaxValue, MinValue))
                {
                    if (localTooltip != null)
                    {
                        localTooltip = String.Format(localTooltip + "\n");
                    }
                    localTooltip = String.Format($"{localTooltip}Min-Max: [{string.Format(Format, MinValue)}-{string.Format(Format, MaxValue)}]");
                }

                if (Unit != null)
                {
                    if (localTooltip != null)
                    {
                        localTooltip = String.Format(localTooltip + "\n");
                    }
                    localTooltip = String.Format(localTooltip + "Unit: " + Unit);
                }

                return localTooltip;
            }
        }

        /// <summary>
        /// Removes spaces and dots from the name, so "Max. Speed" becomes "MaxSpeedId".
        /// </summary>
        public virtual string AutomationId
        {
            get
            {
                return SettingsName.Replace(" ", "").Replace(".", "") + "Id";
            }
        }

        /// <summary>
        /// Raised by OnSliderDragStarted and OnSliderDragCompleted, so listeners can tell when a
        /// slider drag begins and ends.
        /// </summary>
        public event Action? DragInProgress;
        public event Action? DragStopped;
    }
}
