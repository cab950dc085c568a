using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalveRix.DataObjects
{
    /// <summary>
    /// Data object to hold data with min/max value functionality
    /// This type of data object uses a simple string converter to convert from string to <T> for setting values
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class NumericDataObject<T> : DataObjectBase, INumericDataObject<T>
    {
        private T _step;
        private T _max;
        private T _min;

        public NumericDataObject(string name, DataEvent<T> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
            var validator = dataEvent.Validator;
            // _step is still default here, so this only tests the type of T; any T other than int,
            // uint, float or double throws below.
            T dummy = _step;
            if (dummy is int || dummy is uint || dummy is float || dummy is double)
            {
                // A min/max validator already on the event supplies the range; returning early
                // keeps the MinValue/MaxValue setters from replacing that validator.
                DataEventValidatorMinMax<T>? valuesFromDataEvent = validator as DataEventValidatorMinMax<T>;
                if (valuesFromDataEvent != null)
                {
                    _min = valuesFromDataEvent.Min;
                    _max = valuesFromDataEvent.Max;
                    return;
                }
            }
            else
            {
                throw new NotSupportedException("NumericDataObject does not support this type");
            }

            // Otherwise use Min max values for the given types
            var type = GetType();
            // Reflection is used because T cannot be assigned int.MinValue directly; the switch on
            // the property type name picks the matching limit, so T = double gets double.MinValue.
            var prop = type.GetProperty("MinValue");
            switch (prop.PropertyType.Name)
            {
                case nameof(Int32):
                    // Each property set also calls SetValidator, so the event ends up with a
                    // validator spanning the full range of T.
                    prop.SetValue(this, int.MinValue);
                    break;
                case nameof(UInt32):
                    prop.SetValue(this, uint.MinValue);
                    break;
                case nameof(Single):
                    prop.SetValue(this, float.MinValue);
                    break;
                case nameof(Double):
                    prop.SetValue(this, double.MinValue);
                    break;
                default:
                    throw new NotSupportedException("NumericDataObject does not support this type");
            }

            prop = type.GetProperty("MaxValue");
            switch (prop.PropertyType.Name)
            {
                case nameof(Int32):
                    prop.SetValue(this, int.MaxValue);
                    break;
                case nameof(UInt32):
                    prop.SetValue(this, uint.MaxValue);
                    break;
                case nameof(Single):
                    prop.SetValue(this, float.MaxValue);
                    break;
                case nameof(Double):
                    prop.SetValue(this, double.MaxValue);
                    break;
                default:
                    throw new NotSupportedException("NumericDataObject does not support this type");
            }
        }

        public string ValueAsString
        {
            // Reads through DataEvent.Data, so the text comes from a copy taken under the event
            // lock.
            get { return DataEvent.Data.ToString(); }
            set
            {
                bool result = false;

                // Make a type specific value to avoid boxing
                if (DataEvent is DataEvent<int> eventInt)
                {
                    if (int.TryParse(value, out int valueInt))
                    {
                        eventInt.Data = valueInt;
                        result = true;
                    }
                }
                else if (DataEvent is DataEvent<uint> eventUint)
                {
                    if (uint.TryParse(value, out uint valueUint))
                    {
                        eventUint.Data = valueUint;
                        result = true;
                    }
                }
                else if (DataEvent is DataEvent<Single> eventSingle)
                {
                    // Parsing uses the current culture, so the decimal separator a float or double
                    // accepts depends on the user's locale.
                    if (Single.TryParse(value, out Single valueSingle))
                    {
                        eventSingle.Data = valueSingle;
                        result = true;
                    }
                }
                else if (DataEvent is DataEvent<Double> eventDouble)
                {
                    if (Double.TryParse(value, out Double valueDouble))
                    {
                        eventDouble.Data = valueDouble;
                        result = true;
                    }
                }

                // Text that fails to parse leaves the value unchanged and only logs a warning; no
                // exception reaches the editor.
                if (!result)
                {
                    Logger.LogWarning("Unable to convert {0} to value", value);
                }
            }
        }

        public T Value
        {
            get { return DataEvent.Data; }
            set { DataEvent.Data = value; }
        }

        /// <summary>
        /// StepValue is stored only; it neither sets nor is checked by any validator.
        /// </summary>
        public T StepValue { get => _step; set => _step = value; }
        public T MaxValue { get => _max; set { _max = value; SetValidator(); } }
        public T MinValue { get => _min; set { _min = value; SetValidator(); } }

        public DataEvent<T> DataEvent { get; }

        private void SetValidator()
        {
            // A new validator replaces the event's validator, and assigning it can reset the data
            // to its default when the current value falls outside the range.
            if (!IsMinOrMaxDefault())
            {
                DataEvent.Validator = new DataEventValidatorMinMax<T>(_min, _max);
            }
        }
    }

    /// <summary>
    /// Data object with a dictionary.
    /// Use to either convert from type to string (Min/MaxValueDictionary) or
    /// when type does not have a size big enough to hold, 
    /// instead an enum is used.
    /// The dictionary is then used to map between enum and string.
    /// If the validator using the enum is a list of valid enums, the List is automatically 
    /// used to create the dictionary.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NumericListDataObject<T> : DataObjectBase, IListDataObject
    {
        private Dictionary<T, string> _valueDictionary;

        /// <summary>
        /// Each dictionary entry is one choice; its string is replaced by a localized lookup when
        /// the dictionary is assigned.
        /// </summary>
        public NumericListDataObject(string name, DataEvent<T> dataEvent, Dictionary<T, string> valueDictionary) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
            ValueAsStringList = new List<string>();
            ValueDictionary = valueDictionary;
        }

        public NumericListDataObject(string name, DataEvent<T> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
            ValueAsStringList = new List<string>();

            // Without a list validator there is nothing to build the choices from, so the
            // constructor throws.
            var validator = dataEvent.Validator as DataEventValidatorList<T>;
            if (validator is null)
            {
                throw new NotSupportedException("Cannot automaticaly make a list without a validator");
            }

            // Build the dictionary from the list
            var dict = new Dictionary<T, string>();
            foreach (var value in validator.List)
            {
                // Duplicate entries in the validator list make Dictionary.Add throw here.
                dict.Add(value, value.ToString());
            }
            ValueDictionary = dict;

        }

        public Dictionary<T, string> ValueDictionary
        {
            get => _valueDictionary;
            set
            {
                _valueDictionary = value;

                // Build the list from the dictionary
                // Replace the strings using localized text extension
                var list = new List<T>();
                // The display list is rebuilt in the dictionary's key order, so it lines up with
                // the choices offered to the editor.
                ValueAsStringList.Clear();
                // The keys are copied first because the loop writes back into the same dictionary
                // it walks.
                foreach (var key in new List<T>(_valueDictionary.Keys))
                {
                    // The stored string is overwritten with its lookup, so the dictionary passed
                    // in is changed in place.
                    _valueDictionary[key] = Lookup(kValueGroup, _valueDictionary[key]);
                    list.Add(key);
                    ValueAsStringList.Add(_valueDictionary[key]);
                }
            }
        }

        public string ValueAsString
        {
            get
            {
                var value = DataEvent.Data;

                // Convert from enum to string via a lookup into the dictonary
                if (_valueDictionary.ContainsKey(value))
                    return _valueDictionary[value];
                else
                    return "";
            }

            set
            {
                // Find the item in the dictionary by the string value and set the corresponding key
                foreach (var item in _valueDictionary)
                {
                    // The first matching display string wins; text that matches nothing leaves the
                    // value unchanged.
                    if (item.Value == value)
                    {
                        DataEvent.Data = item.Key;
                        break;
                    }
                }
            }
        }
        public List<string> ValueAsStringList { get; set; }
        public DataEvent<T> DataEvent { get; }
    }
}
