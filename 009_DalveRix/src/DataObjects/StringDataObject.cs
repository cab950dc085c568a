using DalveRix.DataEvents;
using DalveRix.Logging;
using System.Collections.Generic;
using System.Linq;

namespace DalveRix.DataObjects
{
    public class StringDataObject : DataObjectBase, IStringDataObject, IListDataObject
    {
        private List<string> _valueAsStringList;
        private DataEvent<string> _dataEvent;
        private DataEventValidatorList<string>? _validator = null;

        public StringDataObject(string name, DataEvent<string> dataEvent) : base(name, dataEvent)
        {
            _dataEvent = dataEvent;

            _validator = dataEvent.Validator as DataEventValidatorList<string>;
            // With a list validator the choices are exactly the validator's list; otherwise an
            // empty list is used until one is assigned.
            ValueAsStringList = _validator == null?new():_validator.List;
        }

        public string ValueAsString
        {
            get => _dataEvent.Data;
            set => _dataEvent.Data = value;
        }

        /// <summary>
        /// Create a list from what is available in the validator if any
        /// else return the assigned list - else a new list
        /// </summary>
        public List<string> ValueAsStringList 
        { 
            get
            {
                // The validator's list is read on every get, so a reassigned list shows up and
                // anything set through the setter is ignored.
                if (_validator != null)
                {
                    _valueAsStringList = _validator.List;
                    return _valueAsStringList;
                }
                return _valueAsStringList;
            }
            set
            {
                _valueAsStringList = value;
            }
        }
    }
}
