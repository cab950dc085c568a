/*
 * Binds three numeric data objects of type T, the components of one colour, to a settings row that
 * offers a text value and a slider for each component. Each component has its own undo slot and
 * drag flag. A write records the old value as a string and enables undo, unless a slider drag is
 * in progress for that component. That way a whole drag becomes one undo step, begun in
 * OnSliderDragStarted. OnUndo restores every component with a saved value and then clears all
 * three slots. Range, step and title come from the first data object.
 */
using System;
using System.Windows;


using DalveRix.DataObjects;


namespace iXProcess.UiSettings.DataObjectSettings
{
    class SettingsColorViewModel<T> : SettingsDataObjectBase<SettingsColorView>
    {
        private INumericDataObject<T> _dataObject1;
        private INumericDataObject<T> _dataObject2;
        private INumericDataObject<T> _dataObject3;

        private bool _showSlider = false;


        // For undo
        private string _previous1;
        private string _previous2;
        private string _previous3;


        /// <summary>
        /// Set between OnSliderDragStarted and OnSliderDragCompleted for the matching component.
        /// This stops the many writes a drag produces from overwriting the value captured at its
        /// start.
        /// </summary>
        bool _draggingInProgress1 = false;
        bool _draggingInProgress2 = false;
        bool _draggingInProgress3 = false;


        /// <summary>
        /// Only the first object's event base is passed to the base class; the other two are
        /// reached only through these fields.
        /// </summary>
        public SettingsColorViewModel(INumericDataObject<T> dataObject1, INumericDataObject<T> dataObject2, INumericDataObject<T> dataObject3) : base(dataObject1.DataEventBase)
        {
            _dataObject1 = dataObject1;
            _dataObject2 = dataObject2;
            _dataObject3 = dataObject3;

            Title = SettingsName1;

        }

        /// <summary>
        /// The SliderValue properties are refreshed too, because they read the same data objects as
        /// the SettingsValue ones.
        /// </summary>
        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue1);
            NotifyOfPropertyChange(() => SettingsValue2);
            NotifyOfPropertyChange(() => SettingsValue3);
            NotifyOfPropertyChange(() => SliderValue1);
            NotifyOfPropertyChange(() => SliderValue2);
            NotifyOfPropertyChange(() => SliderValue3);
        }


        public override void OnSetToDefault()
        {
            // Only component 1 is saved and reset here. _previous2 and _previous3 keep whatever
            // earlier edits left in them, and OnUndo restores those as well.
            _previous1 = _dataObject1.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject1.DataEventBase.SetToDefault();

        }

        public override void OnUndo()
        {
            // With all three slots null there is nothing to restore, and the undo item keeps its
            // current state.
            if (_previous1 == null && _previous2 == null && _previous3 == null)
            {
                return;
            }

            // Undo restores every component that holds a previous value.
            if (_previous1 != null)
            {
                _dataObject1.ValueAsString = _previous1;
            }
            if (_previous2 != null)
            {
                _dataObject2.ValueAsString = _previous2;
            }
            if (_previous3 != null)
            {
                _dataObject3.ValueAsString = _previous3;
            }
            _previous1 = null;
            _previous2 = null;
            _previous3 = null;

            IsUndoMenuItemEnabled = false;

            NotifyOfPropertyChange(() => SettingsValue1);
            NotifyOfPropertyChange(() => SettingsValue2);
            NotifyOfPropertyChange(() => SettingsValue3);
        }


        public void OnSizeChanged(EventArgs e)
        {
            // Only a SizeChangedEventArgs makes bindings re-read ShowSlider; any other event args
            // are ignored.
            if (e is SizeChangedEventArgs)
            {
                NotifyOfPropertyChange(() => ShowSlider);
            }
        }



        #region Properties

        public string SettingsName1
        {
            get { return _dataObject1.Name; }
        }


        public string SettingsName2
        {
            get { return _dataObject2.Name; }
        }


        public string SettingsName3
        {
            get { return _dataObject3.Name; }
        }





        /// <summary>
        /// This is the text path: the string goes to ValueAsString, so parsing and any range
        /// handling are left to the data object.
        /// </summary>
        public virtual string SettingsValue1
        {
            get {
                return (_dataObject1.ValueAsString);
            }

            set 
            {
                // Same undo rule as the slider: nothing is captured while component 1 is being
                // dragged.
                if (!_draggingInProgress1)
                {
                    _previous1 = _dataObject1.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject1.ValueAsString = value; 
            }
        }

        public virtual string SettingsValue2
        {
            get
            {
                return (_dataObject2.ValueAsString);
            }

            set
            {
                if (!_draggingInProgress2)
                {
                    _previous2 = _dataObject2.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject2.ValueAsString = value;
            }
        }


        public virtual string SettingsValue3
        {
            get
            {
                return (_dataObject3.ValueAsString);
            }

            set
            {
                if (!_draggingInProgress3)
                {
                    _previous3 = _dataObject3.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject3.ValueAsString = value;
            }
        }


        /// <summary>
        /// The range and step for all three components come from the first data object.
        /// </summary>
        public T MaxValue
        {
            get { return (_dataObject1.MaxValue); }

        }

        public T MinValue
        {
            get { return (_dataObject1.MinValue); }
        }

        public T StepValue
        {
            get { return (_dataObject1.StepValue); }
        }


        public bool ShowSlider
        {
            get
            {
                return _showSlider;
            }
            set
            {
                // Setting the slider either way also forces MinMaxIsVisible to true, which in turn
                // forces UnitIsVisible to true.
                Set(ref _showSlider, value);
                MinMaxIsVisible = true;
            }
        }

        public T SliderValue1
        {
            get
            {
                return (_dataObject1.Value);
            }

            set
            {
                // During a drag the value saved at drag start is kept. For example, a drag from 10
                // through 11 and 12 to 13 leaves _previous1 at "10", so undo returns to 10.
                if (!_draggingInProgress1)
                {
                    _previous1 = _dataObject1.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject1.Value = value;
            }
        }

        public T SliderValue2
        {
            get
            {
                return (_dataObject2.Value);
            }

            set
            {
                if (!_draggingInProgress2)
                {
                    _previous2 = _dataObject2.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject2.Value = value;
            }
        }

        public T SliderValue3
        {
            get
            {
                return (_dataObject3.Value);
            }

            set
            {
                if (!_draggingInProgress3)
                {
                    _previous3 = _dataObject3.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }


                _dataObject3.Value = value;
            }
        }


        /// <summary>
        /// Captures the value before the first drag write and enables undo. Until
        /// OnSliderDragCompleted1 runs, the SettingsValue1 and SliderValue1 setters leave
        /// _previous1 alone.
        /// </summary>
        public void OnSliderDragStarted1()
        {
            _draggingInProgress1 = true;

            _previous1 = _dataObject1.ValueAsString;
            IsUndoMenuItemEnabled = true;
        }

        public void OnSliderDragStarted2()
        {
            _draggingInProgress2 = true;

            _previous2 = _dataObject2.ValueAsString;
            IsUndoMenuItemEnabled = true;
        }

        public void OnSliderDragStarted3()
        {
            _draggingInProgress3 = true;

            _previous3 = _dataObject3.ValueAsString;
            IsUndoMenuItemEnabled = true;
        }


        /// <summary>
        /// Clears only the flag; the value saved at drag start stays in _previous1 for OnUndo.
        /// </summary>
        public void OnSliderDragCompleted1()
        {
            _draggingInProgress1 = false;
        }

        public void OnSliderDragCompleted2()
        {
            _draggingInProgress2 = false;
        }

        public void OnSliderDragCompleted3()
        {
            _draggingInProgress3 = false;
        }

        public string MinMax
        {
            get
            {
                // For example, MinValue 0 and MaxValue 255 give "[0-255]". The number format comes
                // from T's ToString.
                return ("[" + MinValue.ToString() + "-" + MaxValue.ToString() + "]");
            }
        }



        private bool _minMaxIsVisible = true;
        public bool MinMaxIsVisible
        {
            get
            {
                return _minMaxIsVisible;
            }

            set
            {
                Set(ref _minMaxIsVisible, value);

                UnitIsVisible = true;
            }
        }

        /// <summary>
        /// Starts from fixed text, then adds a range line and, when Unit is set, a unit line. For
        /// example, range 0 to 255 with unit "bit" gives the fixed text, then "min-max [0-255]",
        /// then "unit: bit".
        /// </summary>
        public string TooltipText
        {
            get
            {
                string ret = "Add some custom text";

                if (MinMax != null)
                {
                    ret = $"{ret}\nmin-max [{MinValue.ToString()}-{MaxValue.ToString()}]";
                }

                if (Unit != null)
                {
                    ret = $"{ret}\nunit: {Unit}";
                }


                return (ret);
            }
        }


        #endregion
    }
}
