/*
 * Two boolean data objects over DataEvents. One wraps a plain bool and reports itself enabled
 * without condition. The other wraps an Available<bool> pair: its value can be written, but its
 * enabled flag can only be read.
 */
using DalveRix.DataEvents;

namespace DalveRix.DataObjects
{

    public class BoolDataObject : DataObjectBase, IBoolDataObject
    {
        public BoolDataObject(string name, DataEvent<bool> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
        }

        public bool Value
        {
            get
            {
                return DataEvent.Data;
            }
            set
            {
                DataEvent.Data = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // A plain bool event carries no enabled flag, so this object has nothing to report
                // but true.
                return true;
            }
        }

        public DataEvent<bool> DataEvent { get; }
    }

    public class AvailableBoolDataObject : DataObjectBase, IBoolDataObject
    {
        public AvailableBoolDataObject(string name, DataEvent<Available<bool>> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
        }

        public bool Value
        {
            get
            {
                return DataEvent.Data.Data;
            }
            set
            {
                // Keeps the current enabled flag and replaces only the value half of the immutable
                // pair.
                DataEvent.Data = new Available<bool>(IsEnabled, value);
            }
        }

        /// <summary>
        /// Unlike AvailableDataObject there is no setter here; the flag changes only when the
        /// event's data is replaced with a new pair.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return DataEvent.Data.IsEnabled;
            }
        }

        public DataEvent<Available<bool>> DataEvent { get; }
    }

}
