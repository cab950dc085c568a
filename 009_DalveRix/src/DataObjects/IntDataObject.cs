/*
 * Integer data object that snaps every write through Value, ValueAsString or StepValue to the
 * nearest multiple of the step. It then clamps the result to a min/max validator's range, or to
 * the full int range when there is none. The event holds the stored value; this class only rounds,
 * clamps and converts it to and from text.
 */
using DalveRix.DataEvents;
using System;

namespace DalveRix.DataObjects
{
    public class IntDataObject : DataObjectBase, INumericDataObject<int>
    {
        public IntDataObject(string name, DataEvent<int> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;

            // Only a DataEventValidatorMinMax<int> supplies bounds; any other validator, or none,
            // leaves the whole int range open.
            if (dataEvent.Validator is DataEventValidatorMinMax<int> dataEventValidator)
            {
                MinValue = dataEventValidator.Min;
                MaxValue = dataEventValidator.Max;
            }
            else
            {
                MinValue = int.MinValue;
                MaxValue = int.MaxValue;
            }

            // The StepValue setter also rounds and writes the current data back, so construction
            // assigns DataEvent.Data once.
            StepValue = 0;
        }

        private int RoundValueAccordingToStep(int value)
        {
            int result = value;
            if (_step != 0)
            {
                // Divides as double so the ratio can round to the nearest step instead of
                // truncating. Example: step 5 and value 12 give 2.4, which rounds to 2, so the
                // result is 10; value 13 gives 2.6, which rounds to 3, so the result is 15.
                double step = Math.Round(value / (double)_step);
                result = (int)(_step * step);
            }

            // Clamping follows snapping, so a snapped value past a bound becomes the bound itself
            // even when the bound is not a step multiple.
            if (result < MinValue)
            {
                result = MinValue;
            }
            else if (result > MaxValue)
            {
                result = MaxValue;
            }

            return result;
        }

        public string ValueAsString
        {
            get
            {
                return DataEvent.Data.ToString();
            }
            set
            {
                // Text that is not a valid integer, such as "2.5", fails to parse; the stored
                // value stays unchanged and only a warning is logged.
                if (int.TryParse(value, out var parsedValue))
                {
                    DataEvent.Data = RoundValueAccordingToStep(parsedValue);
                }
                else
                {
                    Logging.Logger.LogWarning("Unable to convert {0} to value", value);
                }
            }
        }

        public int Value
        {
            get
            {
                return DataEvent.Data;
            }
            set
            {
                DataEvent.Data = RoundValueAccordingToStep(value);
            }
        }

        public int StepValue
        {
            get
            {
                // With no step set the getter reports 1 while rounding stays off.
                if (_step == 0)
                {
                    return 1;
                }
                return _step;
            }
            set
            {
                _step = value;
                DataEvent.Data = RoundValueAccordingToStep(DataEvent.Data);
            }
        }

        private int _step = 0;

        public int MaxValue { get; set; }

        public int MinValue { get; set; }

        public DataEvent<int> DataEvent { get; }

    }
}
