using System;
using DalveRix.Logging;

namespace DalveRix.DataEvents
{
    /// <summary>
    ///     A data event trigger. Trigger events can be used to signal modification from another client or an internal client.
    /// </summary>
    public class TriggerEvent : DataEventBase
    {
        /// <summary>
        ///     DataEvent class
        /// </summary>
        /// <param name="name">Name of data event</param>
        public TriggerEvent(string name)
            : base(name)
        {
        }

        /// <summary>
        ///     Trigger the event, i.e. it will notify all subscribers. 
        /// </summary>
        public override void Signal()
        {
            // Subscribers are notified by the base call first. The log line is written only when
            // EnableNotify is set.
            base.Signal();
            if (EnableNotify)
            {
                Logger.LogInformation($"TriggerEvent: {Name} signalled");
            }
        }

        /// <summary>
        ///     Deserialize a string into the data event
        /// </summary>
        /// <param name="text">String to deserialize</param>
        public override void Deserialize(string text)
        {
        }

        /// <summary>
        ///     Get the validator description
        /// </summary>
        /// <returns>A string description</returns>
        public override string GetValidatorDescription()
        {
            // A trigger carries no value, so there is nothing to validate.
            return "";
        }

        /// <summary>
        ///     Gets a description of a set value as string
        /// </summary>
        /// <returns>The value as a string</returns>
        public override string GetValueDescription()
        {
            return "<Trigger>";
        }

        /// <summary>
        ///     Serialize a value. This is used to store persisted event on disk.
        /// </summary>
        /// <returns>A serialized string</returns>
        public override string Serialize()
        {
            // A trigger has no value to store, so storage keeps an empty string. On import the
            // current and imported values are both empty and compare equal, so a trigger is never
            // applied or listed.
            return "";
        }

        /// <summary>
        ///     Set the event object to its default value.
        /// </summary>
        public override void SetToDefault()
        {
            //Nothing to do for a trigger event
        }

        /// <summary>
        ///     Gets a string representation of the object
        /// </summary>
        /// <returns>Current value as a string</returns>
        public override string ToString()
        {
            return "<Trigger>";
        }
    }
}
