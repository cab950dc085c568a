/*
 * Exposes the two halves of an Available<T> held by a DataEvent as separate Value and IsEnabled
 * properties. The pair is an immutable struct, so each setter builds a new pair. That new pair
 * copies the other half from the event's current data and then assigns the whole pair back to the
 * event.
 */
using DalveRix.DataEvents;

namespace DalveRix.DataObjects
{
    public class AvailableDataObject<T> : DataObjectBase, IAvailableDataObject<T>
    {
        public AvailableDataObject(string name, DataEvent<Available<T>> dataEvent) : base(name, dataEvent)
        {
            DataEvent = dataEvent;
        }

        public T Value
        {
            get
            {
                return DataEvent.Data.Data;
            }
            set
            {
                DataEvent.Data = new Available<T>(IsEnabled,value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return DataEvent.Data.IsEnabled;
            }
            set
            {
                DataEvent.Data = new Available<T>(value, Value);
            }
        }

        public DataEvent<Available<T>> DataEvent { get; }
    }
}
