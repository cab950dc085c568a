/*
 * A catalogue segment with a fixed display name. It converts the parameter through a supplied
 * function, or through the constant-length function while that flag's data event reads true.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{ 
    using System;

    using DalveRix.DataEvents;

    public class Segment<T>: SegmentBase<T>
    {        
        private readonly string _displayName;
        private readonly DataEvent<string> _exampleDataEvent;
        private readonly string _valueExample;

        public Segment(string displayName, Func<T, string> convertFunction, string valueExample, string fallbackValue = "", Func<T, string> constantLengthConvertFunction = null, DataEvent<bool> constantLength = null, DataEvent<string> valueExampleDataEvent = null)
        {
            _displayName = displayName;            
            ConvertFunc = convertFunction;
            ConstantLengthConvertFunc = constantLengthConvertFunction;
            ConstantLengthContentEvent = constantLength;
            _valueExample = valueExample;
            FallBackValue = fallbackValue;
            _exampleDataEvent = valueExampleDataEvent;
        }

        public override string DisplayName => _displayName;

        /// <summary>
        /// A supplied data event takes precedence over the fixed example, so the preview follows
        /// its current data.
        /// </summary>
        public override string Example => _exampleDataEvent != null ? _exampleDataEvent.Data : _valueExample;
    }
}
