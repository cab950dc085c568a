/*
 * A view model for editing a time window, shown to the user as a center time plus a range in
 * minutes and stored in two boundary strings (start and end) plus a bool. The constructor derives
 * the center and the range from the boundaries passed in. Every edit to the center, the range, the
 * slider, the mouse wheel, default or undo then rewrites both boundaries through
 * ConvertIntervalToTime. Edits keep a one-level undo snapshot of the range, center and bool, which
 * OnUndo restores. While the slider is being dragged, only the value at drag start is kept as the
 * snapshot.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using DalveRix.DataEvents;
using System;
using DalveRix.DataObjects;
using DalveRix.Logging;
using System.Globalization;


namespace iXProcess.UiSettings.DataObjectSettings
{
    
    /// <summary>
    /// The center and range objects are built by this class itself; only the boundaries and the
    /// bool are supplied by the caller.
    /// </summary>
    internal class SettingsTimeViewModel : SettingsMultipleDataObjectBase<SettingsTimeView>
	{
        #region Fields
        /// <summary>
        /// The center time, in "dd/MM HH:mm" text, created in the constructor.
        /// </summary>
        private IStringDataObject _stringDataObject;
        /// <summary>
        /// End boundary, written as center plus range.
        /// </summary>
        private IStringDataObject _string2DataObject;
        /// <summary>
        /// Start boundary, written as center minus range.
        /// </summary>
        private IStringDataObject _string1DataObject;
        private IBoolDataObject _boolDataObject;
        /// <summary>
        /// The range object of this instance, built in the constructor.
        /// </summary>
        private INumericDataObject<int> _numDataObject;
        /// <summary>
        /// A null value here means there is no snapshot, and OnUndo does nothing.
        /// </summary>
        private string _previousNum;
        private string _previousString;
        private bool _previousBool;
        /// <summary>
        /// While true, the slider and range setters skip taking a snapshot, so undo goes back to
        /// the value from before the drag.
        /// </summary>
        private bool _draggingInProgress;
        /// <summary>
        /// Set to "{0:0.##}" in the constructor, so a value of 60 displays as "60".
        /// </summary>
        private string Format;
        private readonly string _title;
        private DataEvent<bool> _isCheckedEvent;
        #endregion

        #region Properties
		public event Action DragInProgress;
		public event Action DragStopped;
        /// <summary>
        /// Hides the base member and returns the constructor's title.
        /// </summary>
        public new string SettingsName
        {
            get 
            {
                return _title;
            }
        }
		public virtual string SettingsValue 
        {
			get 
            {
				return _stringDataObject.ValueAsString;
			}
			set 
            {                
				// Only the center is put in the snapshot here; the range and the bool snapshots
				// stay as they were.
				_previousString = _stringDataObject.ValueAsString;
				IsUndoMenuItemEnabled = true;

				_stringDataObject.ValueAsString = value;
				NotifyOfPropertyChange("SettingsValue");
                ConvertIntervalToTime();
                // Clearing this also sets IsTimeSetFromImage to false, through the StringSetBy
                // setter.
                StringSetBy = "";
			}
		}
        public bool SettingsBoolValue 
        {
            get 
            {
                return _boolDataObject.Value;
            }
            set 
            {
                _previousBool = _boolDataObject.Value;
                IsUndoMenuItemEnabled = true;

                _boolDataObject.Value = value;

                NotifyOfPropertyChange("SettingsBoolValue");
                ConvertIntervalToTime();
            }
        }
		public virtual string SettingsNumValue 
        {
			get
            {
                if (Format != "")
                    return string.Format(Format, _numDataObject.Value);
				return _numDataObject.ValueAsString;
			}
			set 
            {
				if (!_draggingInProgress)
				{                    
					_previousNum = _numDataObject.ValueAsString;
					_previousString = _stringDataObject.ValueAsString;
					_previousBool = _boolDataObject.Value;
					IsUndoMenuItemEnabled = true;
				}

				// Changing the range moves both boundaries symmetrically: with center 11:00, a
				// range of 60 gives 10:00 and 12:00.
				_numDataObject.ValueAsString = value;
                ConvertIntervalToTime();
			}
		}
		public int MaxValue 
        {
			get
            {
				return _numDataObject.MaxValue;
			}
		}
        public int MinValue 
        {
			get
            {
				return _numDataObject.MinValue;
			}
		}
        public int StepValue 
        {
            get
            {
                return _numDataObject.StepValue;
            }
        }

        private bool _showSlider = true;
        public bool ShowSlider
        {
            get { return _showSlider; }
            set 
            { 
                Set( ref _showSlider, value, "ShowSlider" );
                // Showing or hiding the slider always sets MinMaxIsVisible to true, which in turn
                // sets UnitIsVisible to true.
                MinMaxIsVisible = true;
            }
        }
        public int SliderValue 
        {
			get
            {
				return _numDataObject.Value;
			}
			set
            {
				if (!_draggingInProgress)
				{					
					_previousNum = _numDataObject.ValueAsString;
					_previousString = _stringDataObject.ValueAsString;
					_previousBool = _boolDataObject.Value;
					IsUndoMenuItemEnabled = true;
				}
				
				_numDataObject.Value = value;
                ConvertIntervalToTime();
			}
		}
		/// <summary>
		/// Takes the only snapshot for the whole drag, so the value set by each intermediate drag
		/// step never becomes the undo target.
		/// </summary>
		public void OnSliderDragStarted()
		{
			_draggingInProgress = true;

			_previousNum = _numDataObject.ValueAsString;
			_previousString = _stringDataObject.ValueAsString;
			_previousBool = _boolDataObject.Value;
			IsUndoMenuItemEnabled = true;
			if (DragInProgress != null)
				DragInProgress.Invoke();
		}        
		public void OnSliderDragCompleted()
		{
			_draggingInProgress = false;
			if (DragStopped != null)
				DragStopped.Invoke();
		}
        public string MinMax
        {
            get
            {
                // With bounds of 0 and 240, this reads "[0-240]".
                return "[" + MinValue.ToString() + "-" + MaxValue.ToString() + "]";
            }
        }
        private bool _minMaxIsVisible = true;
        public bool MinMaxIsVisible
        {
            get { return _minMaxIsVisible; }
            set 
            { 
                Set( ref _minMaxIsVisible , value, "MinMaxIsVisible");
                UnitIsVisible = true;
            }
        }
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
		/// Joins the tooltip and the unit with a newline, for example "text\nUnit: min". It returns
		/// null if both are null.
		/// </summary>
		public string StringTooltipText 
        {
			get
			{
                string ToolTipString = null;
                if (StringToolTip != null)
                    ToolTipString = StringToolTip;
                if (StringUnit != null) 
                {
					if (ToolTipString != null)
                        ToolTipString = string.Format(ToolTipString + "\n");
                    ToolTipString = string.Format(ToolTipString + "Unit: " + StringUnit);
				}
				return ToolTipString;
			}
		}
		public string NumTooltipText 
        {
			get
			{
                string ToolTipString = null;
                if (NumToolTip != null) 
                    ToolTipString = NumToolTip;

                // The Min-Max line is left out when either bound is an int extreme, which
                // CheckMaxMin detects.
                if (CheckMaxMin(MaxValue, MinValue))
				{
					if (ToolTipString != null)
                        ToolTipString = string.Format(ToolTipString + "\n");
                    ToolTipString = string.Format($"{ToolTipString}Min-Max: [{string.Format(Format, MinValue)}-{string.Format(Format, MaxValue)}]");
				}
                if (NumUnit != null)
				{
					if (ToolTipString != null)
                        ToolTipString = string.Format(ToolTipString + "\n");
                    ToolTipString = string.Format(ToolTipString + "Unit: " + NumUnit);
				}

				return ToolTipString;
			}
        }
        public string BoolTooltipText
        {
            get
            {
                string ToolTipString = null;
                if (BoolToolTip != null)
                    ToolTipString = BoolToolTip;

                return ToolTipString;
            }
        }
        public string StringSetBy
        {
            get
            {
                return _stringSetBy;
            }
            set
            {
                Set(ref _stringSetBy, value, "StringSetBy");
                // Any non-empty value marks the time as set from an image. An empty value clears
                // that mark.
                IsTimeSetFromImage = value != "";
                NotifyOfPropertyChange(() => IsTimeSetFromImage);

            }
        }
        private string _stringSetBy = "";
        public bool IsTimeSetFromImage {get; set;}
        #endregion

        #region Constructors
		
        /// <summary>
        /// The base receives the data events of the two supplied boundaries and the bool, not those
        /// of the center and range created below.
        /// </summary>
        public SettingsTimeViewModel(string title, IStringDataObject stringDataObject, IStringDataObject string2DataObject, IBoolDataObject boolDataObject, DataEvent<bool> IsCheckedEvent)
            : base(stringDataObject.DataEventBase, string2DataObject.DataEventBase, boolDataObject.DataEventBase)
        {
            _string1DataObject = stringDataObject;
            _string2DataObject = string2DataObject;
            _boolDataObject = boolDataObject;
            _title = title;
            _isCheckedEvent = IsCheckedEvent;
            _isCheckedEvent.Subscribe( DataEventHandler);
            Title = SettingsName;

            // The range object is created with the arguments 60, 0 and 240, and a step of 5.
            DataEvent<int> numberOfImagesDataEvent = new DataEvent<int>("Range", 60, 0, 240);
            _numDataObject = new NumericDataObject<int>("Range", numberOfImagesDataEvent) { StepValue = 5 };

            DataEvent<string> centerTime = new DataEvent<string>("Center Time", "01/01 12:00");
            _stringDataObject = new StringDataObject("Center Time",  centerTime);
            Format = "{0:0.##}";

            // Must run after the center and range objects exist, because it overwrites their
            // defaults with values derived from the supplied boundaries.
            GetAverage();
		}
        
		#endregion

		#region Private methods
        /// <summary>
        /// Computes the range as half the boundary span and the center as start plus that half. For
        /// 10:00 to 12:00, the span is 120, so the range is 60 and the center is 11:00.
        /// </summary>
        private void GetAverage()
        {
            try
            {
                //Set Center Time
                DateTime time1 = DateTime.ParseExact(_string1DataObject.ValueAsString ?? "", "dd/MM HH:mm", new CultureInfo("en-GB"));//important
                DateTime time2 = DateTime.ParseExact(_string2DataObject.ValueAsString ?? "", "dd/MM HH:mm", new CultureInfo("en-GB"));

                TimeSpan timeDifference = time2.Subtract(time1);
                double averageTimeInMinutes = timeDifference.TotalMinutes / 2;
                // An end earlier than the start is treated as crossing midnight, and one day (1440
                // minutes) is added. For 23:00 to 01:00, the span is -1320, plus 1440 gives 120,
                // so the range is 60 and the center is 00:00 on the next day.
                if (time1 > time2)
                {
                    averageTimeInMinutes = (timeDifference.TotalMinutes + 1440) / 2;
                }

                _numDataObject.ValueAsString = averageTimeInMinutes.ToString();
                _stringDataObject.ValueAsString = time1.AddMinutes(averageTimeInMinutes).ToString("dd/MM HH:mm", new CultureInfo("en-GB"));
            }
            catch (Exception e)
            {
                Logger.LogWarning("GetAvarage of time: " + e.Message);
            }
        }
        //update the the user time interval based of the center time 
        private void ConvertIntervalToTime()
        {
            // If the center does not parse, the catch re-derives the center and range from the
            // current boundaries through GetAverage.
            try
            {
                //convert 60 mins -interval to time interval and save it to: _string1DataObject, _string2DataObject
                DateTime centerTime = DateTime.ParseExact(_stringDataObject.ValueAsString ?? "", "dd/MM HH:mm", new CultureInfo("en-GB"));
                // The range is taken as a number of minutes on each side of the center.
                TimeSpan intervalInMinutes = TimeSpan.FromMinutes(Convert.ToDouble(_numDataObject.ValueAsString));
                _string1DataObject.ValueAsString = centerTime.Subtract(intervalInMinutes).ToString("dd/MM HH:mm", new CultureInfo("en-GB"));
                _string2DataObject.ValueAsString = centerTime.Add(intervalInMinutes).ToString("dd/MM HH:mm", new CultureInfo("en-GB"));
            }
            catch (Exception e)
            {
                Logger.LogWarning("ConvertIntervalToTime: " + e.Message);
                GetAverage();
            }
        }
		/// <summary>
		/// Re-derives the center and range from the boundaries before notifying the view, so
		/// bindings read the new values.
		/// </summary>
		protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("IsChecked");
            GetAverage();
            NotifyOfPropertyChange("SettingsValue");
            NotifyOfPropertyChange("SettingsBoolValue");
            NotifyOfPropertyChange("SettingsNumValue");
            NotifyOfPropertyChange("SliderValue");
            NotifyOfPropertyChange("IsDecreaseEnabled");
            NotifyOfPropertyChange("IsIncreaseEnabled");
        }
		public override void OnSetToDefault()
		{
			// The snapshot is taken before resetting, so undo can return to the values from before
			// the default.
			_previousNum = _numDataObject.ValueAsString;
			_previousString = _stringDataObject.ValueAsString;
			_previousBool = _boolDataObject.Value;
			IsUndoMenuItemEnabled = true;
			
            // The boundary strings are then recomputed from the default center and range.
            _stringDataObject.DataEventBase.SetToDefault();
			_numDataObject.DataEventBase.SetToDefault();
			_boolDataObject.DataEventBase.SetToDefault();
			ConvertIntervalToTime();
		}
		/// <summary>
		/// Undo is single-level. After a restore the snapshot is cleared, so a second call returns
		/// early.
		/// </summary>
		public override void OnUndo()
		{
			if (_previousNum == null)
				return;

			_numDataObject.ValueAsString = _previousNum;
			_stringDataObject.ValueAsString = _previousString;
			_boolDataObject.Value = _previousBool;
			// The boundaries are recomputed from the restored center and range rather than
			// restored directly.
			ConvertIntervalToTime();

			_previousNum = null;
			_previousString = null;
			// Resetting this to false makes the bool snapshot match the cleared state; only
			// _previousNum decides whether undo runs.
			_previousBool = false;
			IsUndoMenuItemEnabled = false;

			NotifyOfPropertyChange("SettingsValue");
			NotifyOfPropertyChange("SettingsNumValue");
			NotifyOfPropertyChange("SettingsBoolValue");
		}
		/// <summary>
		/// Marks typed input as handled, which rejects it, when the input contains any character
		/// other than a digit, ':' or '/'. For example, "a" is blocked and "12:30" passes.
		/// </summary>
		public void CheckString(object sender, EventArgs e)
		{
			if (e is TextCompositionEventArgs)
			{
				((TextCompositionEventArgs)e).Handled = Regex.IsMatch(((TextCompositionEventArgs)e).Text, "[^0-9:/]+");
			}
		}
		public void OnSizeChanged(EventArgs e)
		{
			if (e is SizeChangedEventArgs)
			{
				// Re-raises the ShowSlider notification on every resize, so the view re-evaluates
				// the slider's visibility.
				NotifyOfPropertyChange(()=>ShowSlider);
			}
		}
		/// <summary>
		/// Accepts only digits, '.' and '-' in the range text box.
		/// </summary>
		public void CheckText(object sender, EventArgs e)
		{
			if (e is TextCompositionEventArgs)
			{
				((TextCompositionEventArgs)e).Handled = Regex.IsMatch(((TextCompositionEventArgs)e).Text, "[^0-9.-]+");
			}
		}
        public void MouseChange(MouseWheelEventArgs e)
        {
            if (e != null)
            {
                MouseWheelEventArgs mouseEvent = e;
                // The wheel event is always consumed, even when no step is applied.
                mouseEvent.Handled = true;
                // A positive delta adds one step and a negative delta subtracts one. With a range
                // of 60 and a step of 5, one notch up gives 65. Steps are applied only while the
                // matching Is…Enabled check is true.
                if (mouseEvent.Delta > 0 && IsIncreaseEnabled)
                {
                    _previousNum = _numDataObject.ValueAsString;
                    _previousString = _stringDataObject.ValueAsString;
                    _previousBool = _boolDataObject.Value;
                    IsUndoMenuItemEnabled = true;
                    if(_numDataObject.Value.GetType() == typeof(int))
                    {
                        int tempNum = Convert.ToInt32(_numDataObject.ValueAsString);
                        int StepV = Convert.ToInt32(this.StepValue);
                        tempNum = tempNum + StepV;
                        _numDataObject.ValueAsString = tempNum.ToString();
                    }
                }
                if (mouseEvent.Delta < 0 && IsDecreaseEnabled)
                {
                    _previousNum = _numDataObject.ValueAsString;
                    _previousString = _stringDataObject.ValueAsString;
                    _previousBool = _boolDataObject.Value;
                    IsUndoMenuItemEnabled = true;
                    if (_numDataObject.Value.GetType() == typeof(int))
                    {
                        int tempNum = Convert.ToInt32(_numDataObject.ValueAsString);
                        int StepV = Convert.ToInt32(this.StepValue);
                        tempNum = tempNum - StepV;
                        _numDataObject.ValueAsString = tempNum.ToString();
                    }
                }
                NotifyOfPropertyChange("SettingsNumValue");
                NotifyOfPropertyChange("SliderValue");
                // Runs even when no step was applied, so the boundaries are rewritten from the
                // current center and range.
                ConvertIntervalToTime();
            }
        }
        public bool IsIncreaseEnabled
        {
            get
            {
                // Because the values are ints, this is true only while SliderValue is below
                // MaxValue.
                return !(SliderValue + 0.01 > MaxValue);
            }
        }
        public void Increase()
        {
                // Clamps to the maximum: with a maximum of 240, a value of 238 and a step of 5,
                // the result is 240. Each path goes through the SliderValue setter, so it takes a
                // snapshot and moves the boundaries.
                if (SliderValue + StepValue < MaxValue)
                    SliderValue += StepValue;
                else
                    SliderValue = MaxValue;
        }
        public bool IsDecreaseEnabled
        {
            get
            {
                // True only while SliderValue is above MinValue.
                return !(SliderValue - 0.01 < MinValue);
            }
        }
        public void Decrease()
        {
            // With a minimum of 0, a value of 5 and a step of 5, the comparison is false, and the
            // value snaps to 0.
            if (SliderValue > (MinValue + StepValue))
                SliderValue -= StepValue;
            else
                SliderValue = MinValue;
        }
        /// <summary>
        /// Returns false when either bound is an int extreme, so that no Min-Max line is shown for
        /// a range with no real limit.
        /// </summary>
        bool CheckMaxMin(int maxValue, int minValue)
		{
			bool checkMaxValue = true;
			bool checkMinValue = true;
			
			if (minValue == Int32.MinValue)
				checkMinValue = false;
			if (maxValue == Int32.MaxValue)
				checkMaxValue = false;

			return (checkMinValue && checkMaxValue);
		}
		#endregion
        public string StringDescription
        {
            get
            {
                return _stringDataObject.Name;
            }
        }
        public string NumDescription
        {
            get
            {
                return _numDataObject.Name;
            }
        }
        public string BoolDescription
        {
            get
            {
                return _boolDataObject.Name;
            }
        }
    }
}
