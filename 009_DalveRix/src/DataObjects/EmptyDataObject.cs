/*
 * Data object with no value of its own; it carries only a display name and an event of any type,
 * exposed as BaseEvent.
 */
using DalveRix.DataEvents;

namespace DalveRix.DataObjects
{

    public class EmptyDataObject : DataObjectBase, IEmptyDataObject
    {
        public EmptyDataObject(string name, DataEventBase baseEvent) : base(name, baseEvent)
        {
            BaseEvent = baseEvent;
        }

        public DataEventBase BaseEvent { get; }
    }
}
