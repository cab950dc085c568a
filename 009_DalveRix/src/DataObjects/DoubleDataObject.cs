/*
 * Double-valued data object that snaps every write through Value, ValueAsString or StepValue to
 * the nearest multiple of the step. It then clamps the result to a range taken from a min/max
 * validator on the event, or to the full double range when there is none. The event holds the
 * stored value; this class only rounds, clamps and formats it.
 */
using DalveRix.DataEvents;
using System;

namespace DalveRix.DataObjects
{
    public class DoubleDataObject : DataObjectBase, INumericDataObject<double>
    {
        public DoubleDataObject(string name, DataEvent<double> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;

            // Only a DataEventValidatorMinMax<double> supplies bounds; any other validator, or
            // none, leaves the range as wide as double allows.
            if (dataEvent.Validator is DataEventValidatorMinMax<double> dataEventValidator)
            {
                MinValue = dataEventValidator.Min;
                MaxValue = dataEventValidator.Max;
            }
            else
            {
                MinValue = double.MinValue;
                MaxValue = double.MaxValue;
            } 
     
            // The StepValue setter also rounds and writes the event's current data back, so
            // constructing the object assigns DataEvent.Data once.
            StepValue = 0;
            Format = "{0:0.##}";
        }

        private double RoundValueAccordingToStep(double value)
        {
            double result = value;
            // A step of zero turns snapping off. Example: step 0.5 and value 1.3 give 1.3 / 0.5 =
            // 2.6, which rounds to 3, so the result is 1.5. Math.Round rounds midpoints to even,
            // so 2.5 steps becomes 2.
            if (_step != 0)
            {
                double step = Math.Round(value / _step);
                result = _step * step;
            }

            // Clamping runs after snapping, so a snapped value past a bound ends exactly at that
            // bound, even when the bound is not a multiple of the step.
            if (result < MinValue)
            {
                result = MinValue;
            }
            else if(result > MaxValue)
            {
                result = MaxValue;
            }

            return result;
        }

        public string ValueAsString
        {
            get 
            {
                // With the default "{0:0.##}" at most two decimals are shown in the current
                // culture, e.g. 3.14159 shows as 3.14 and 2.5 as 2.5.
                if (Format !="")
                {
                    return String.Format(Format, DataEvent.Data);
                }
                return DataEvent.Data.ToString();
            }
            set
            {
                // Parsing uses the current culture; text that fails to parse leaves the stored
                // value unchanged and only logs a warning.
                if (double.TryParse(value, out var parsedValue))
                {
                    DataEvent.Data = RoundValueAccordingToStep(parsedValue);
                }
                else
                {
                    Logging.Logger.LogWarning("Unable to convert {0} to value", value);
                }
            }
        }

        public double Value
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

        public double StepValue
        {
            get
            {
                // With no step set the getter reports 1, so it never returns 0 even though
                // rounding stays off.
                if (_step == 0)
                {
                   return 1; 
                }
                return _step;
            }
            set 
            {
                _step = value;
                // Re-rounds the stored value at once, so a new step applies to the current value
                // and not only to later writes.
                DataEvent.Data = RoundValueAccordingToStep(DataEvent.Data);
            }
        }

        private double _step = 0;

        public double MaxValue { get; set; }

        public double MinValue { get; set; }

        public DataEvent<double> DataEvent { get; }

        public string Format { get; set; }
    }
}
