using System;
using DalveRix.DataEvents;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService.Producers
{
    /// <summary>
    /// This class is used for default block
    /// Default block has predefined lambda function, has fixed value content, example and display name
    /// </summary>
    class Segment<T> : SegmentBase<T>
    {
        private readonly string _displayName;
        private readonly DataEvent<string> _exampleDataEvent;
        private readonly string _valueExample;

        /// <summary>
        /// convertFunction turns the T parameter into this block's content; valueExample is the
        /// fixed preview text.
        /// </summary>
        public Segment(string displayName, Func<T, string> convertFunction, string valueExample,
            DataEvent<string> exampleDataEvent = null)
        {
            _displayName = displayName;
            ConvertFunc = convertFunction;
            _valueExample = valueExample;
            // Every default block shares the same fallback value, "XXXX".
            FallBackValue = "XXXX";
            _exampleDataEvent = exampleDataEvent;
        }

        public override string DisplayName => _displayName;

        /// <summary>
        /// A supplied data event gives a live example; without one, the fixed valueExample is
        /// shown.
        /// </summary>
        public override string Example => (_exampleDataEvent != null) ? _exampleDataEvent.Data : _valueExample;
    }
}
