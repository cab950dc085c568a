/*
 * Presents an event's value as one of a list of display labels. A dictionary maps each allowed
 * value to a localized label, ValueAsStringList holds those labels in dictionary order, and
 * ValueAsString converts between the current value and its label. The dictionary is either passed
 * in or built from the enum's members, filtered by a list validator when there is one. In both
 * cases the ValueDictionary setter translates each label through Lookup.
 */
using DalveRix.DataEvents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalveRix.DataObjects
{
    public class EnumListDataObject<T> : DataObjectBase, IListDataObject
    {
        public EnumListDataObject(string name, DataEvent<T> dataEvent, Dictionary<T,string> valueDictionary) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
            // The list must exist before ValueDictionary is assigned, because that setter clears
            // and refills it.
            ValueAsStringList = new List<string>();
            ValueDictionary = valueDictionary;
        }

        public EnumListDataObject(string name, DataEvent<T> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
            ValueAsStringList = new List<string>();

            Dictionary<T, string> valueDictionary = new();

            // The as cast yields null for any other validator type, and then every enum member is
            // kept.
            DataEventValidatorList<T> validator = dataEvent.Validator as DataEventValidatorList<T>;

            // Reads the generic argument of the event's runtime type, e.g. DataEvent<Color> gives
            // Color. A runtime type without exactly one generic argument leaves the dictionary
            // empty and logs nothing.
            Type type = dataEvent.GetType();
            if (type.GenericTypeArguments.Length == 1)
            {
                var enumType = type.GenericTypeArguments[0];
                if (enumType.IsEnum)
                {
                    _enumValues = Enum.GetValues(enumType);
                    Enum.GetUnderlyingType(enumType);
                    foreach (var item in _enumValues)
                    {
                        if (validator == null || (validator.List.Contains((T)item)))
                        {
                            // Underscores become spaces before translation, so a member named
                            // Very_High is looked up as "Very High".
                            valueDictionary.Add((T)item, item.ToString().Replace('_', ' '));
                        }
                    }
                }
                else
                {
                    Logging.Logger.LogInformation("Unsupported DataEvent: {0}", dataEvent.GetType().Name);
                }
            }
            // Assigning through the property, not the field, runs the setter that translates
            // labels and fills ValueAsStringList.
            ValueDictionary = valueDictionary;

        }


        public Dictionary<T,string> ValueDictionary
        {
            get
            {
                return _valueDictionary;
            }
            set
            {
                _valueDictionary = value;

                List<T> valueList = new();
                ValueAsStringList.Clear();
                // Iterates over a copy of the keys while writing translated labels into the same
                // dictionary. The dictionary that was assigned is changed in place, so a caller's
                // dictionary ends up holding translated labels.
                foreach (T item in new List<T>(_valueDictionary.Keys))
                {
                    _valueDictionary[item] = Lookup(kValueGroup, _valueDictionary[item]);
                    valueList.Add(item);
                    ValueAsStringList.Add(_valueDictionary[item]);
                }
            }
        }

        public string ValueAsString
        { 
            get 
            {
                var currentValue = DataEvent.Data;
                // A value missing from the dictionary, such as one the validator excluded, shows
                // as an empty string.
                if (_valueDictionary.ContainsKey(currentValue))
                {
                    return _valueDictionary[currentValue];
                }
                return string.Empty;
            }
            set 
            {
                // Compares against the translated labels; the first match in enumeration order
                // wins, and unknown text leaves the value unchanged.
                foreach (var item in _valueDictionary)
                {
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

        private Dictionary<T, string> _valueDictionary;
        private readonly Array _enumValues;
    }
}
