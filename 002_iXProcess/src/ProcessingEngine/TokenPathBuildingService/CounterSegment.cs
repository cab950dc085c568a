/*
 * Defines counter settings and a segment that holds a number of at least 1, stored as zero-padded
 * text. The number and the text stay linked: setting Counter rewrites the text, and
 * OnSetMutableContent parses new text back into the number. When the producing service announces a
 * new ProducedName, the segment adds one to its counter if it is in use, so each later produced
 * name gets a higher number.
 */
using System;
using DalveRix.Logging;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    public static class CounterConstants
    {
        public const int CounterLength = 5;
        public const int CounterStartValue = 1;
        /// <summary>
        /// Matches one or more ASCII digits and nothing else.
        /// </summary>
        public const string ValidationRegexpString = "^" + "[0-9]+" + "$";
        public const int ToolTipDuration = 15000;
        /// <summary>
        /// Pads to five digits, so 7 gives "00007". Longer numbers are not cut: 123456 stays
        /// "123456".
        /// </summary>
        public static readonly string CounterStringFormat = "D" + CounterLength;//D5
    }

    internal class CounterSegment : MutableSegmentBase<IProcessImageParams>
    {
        private int _counter;

        public CounterSegment(string displayName, IFileNameBuildingService producer)
        {
            DisplayName = displayName;
            Counter = CounterConstants.CounterStartValue;
            EngineUtils.WeakEventHandler.PropertyChanged(producer, this,
                (service, a, args) =>
                {
                    if (args.PropertyName == nameof(BaseTokenPathBuildingService.ProducedName))
                    {
                        a.UpdateCounter();
                    }
                });
        }

        /// <summary>
        /// "00042" is parsed to 42 and stored directly, so the typed text is kept. "0" is below the
        /// minimum, so Counter is reset to 1 and the text becomes "00001". "abc" throws, and the
        /// text is restored from the current number. The equal-value return also ends the loop when
        /// the Counter setter writes the text.
        /// </summary>
        protected override void OnSetMutableContent()
        {
            try
            {
                int newCounter = int.Parse(MutableContent);
                if (Counter == newCounter)
                {
                    return;
                }

                if (newCounter < CounterConstants.CounterStartValue)
                {
                    Counter = CounterConstants.CounterStartValue;
                    Logger.LogError($"CounterSegment: counter value = {CounterConstants.CounterStartValue}. Cannot set lower value than that");
                }
                else
                {
                    _counter = newCounter;
                    Logger.LogDebug("CounterSegment: new counter value " + MutableContent);
                }
            }
            catch (Exception)
            {
                Logger.LogError("CounterSegment: cannot set new counter value " + MutableContent);
                MutableContent = CounterToString(_counter);
            }
        }

        /// <summary>
        /// Counters that are not in the list stay unchanged.
        /// </summary>
        private void UpdateCounter()
        {
            if (IsInUse)
            {
                Counter++;
            }
        }

        private string CounterToString(int counter)
        {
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
