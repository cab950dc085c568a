/*
 * A segment whose text is a counter, zero-padded to six digits, that advances by one whenever the
 * producer announces ProducedName while the segment is in use. Text set from outside is parsed
 * back into the counter: values below the start value are raised to it, and unparsable text is
 * replaced by the current counter.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    using EngineUtils;

    using DalveRix.Logging;

    using System;
    using System.ComponentModel;

    public class CounterSegment<T> : MutableSegmentBase<T>
    {
        private int _counter;

        public CounterSegment(string displayName, IFileNameBuildingService producer)
        {
            DisplayName = displayName;
            Counter = CounterConstants.CounterStartValue;            
            WeakEventHandler.PropertyChanged<IFileNameBuildingService, CounterSegment<T>>(producer, this, (service, segment, args) =>
            {
                if (args.PropertyName == nameof(service.ProducedName))
                {
                    UpdateCounter();
                }
            });            
        }

        protected override void OnSetMutableContent()
        {
            try
            {
                var newMutableContent = int.Parse(MutableContent);
                // This check also ends the re-entrant call made by the Counter setter, whose text
                // already matches.
                if (Counter == newMutableContent)
                {
                    return;
                }

                if (newMutableContent < CounterConstants.CounterStartValue)
                {
                    Counter = CounterConstants.CounterStartValue;
                    Logger.LogError($"CounterSegment: counter value = {CounterConstants.CounterStartValue}. Cannot set lower value than that");
                }
                else
                {
                    // The value goes to the field, not to Counter, so the text keeps its form:
                    // "12" sets 12 without becoming "000012".
                    _counter = newMutableContent;                  
                    Logger.LogDebug("CounterSegment: new counter value " + MutableContent);
                }
            }
            catch (Exception)
            {
                Logger.LogError("CounterSegment: cannot set new counter value " + MutableContent);
                MutableContent = CounterToString(_counter);
            }
        }

        private void UpdateCounter()
        {
            if (IsInUse)
            {
                Counter++;
            }
        }

        private string CounterToString(int counter)
        {
            // "D6" pads with zeros, so 5 gives "000005"; larger numbers simply get more digits.
            return counter.ToString(CounterConstants.CounterStringFormat);
        }

        public int Counter
        {
            get => _counter;
            set
            {
                _counter = value;
                MutableContent = CounterToString(_counter);
            }
        }
    }
}
