/*
 * Common base for data objects. It keeps the event the object wraps and turns the raw name into a
 * display name through the static Lookup delegate, using the name group.
 */
using DalveRix.DataEvents;

namespace DalveRix.DataObjects
{
    public abstract class DataObjectBase
    {
        public delegate string StringLookup(string group, string key);

        internal DataObjectBase(string name, DataEventBase dataEvent)
        {
            DataEventBase = dataEvent;
            // Lookup must be assigned before any data object is constructed; invoking a null
            // delegate here throws NullReferenceException.
            Name = Lookup(kNameGroup, name);
        }

        public string Name { get; }
        public DataEventBase DataEventBase { get; }
        public static StringLookup Lookup { get; set; }

        protected static string kValueGroup = "Settings.Value";
        protected static string kNameGroup = "Settings.Name";
    }
}
