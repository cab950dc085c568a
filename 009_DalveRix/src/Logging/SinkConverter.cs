using Serilog.Core;
using Serilog.Events;

namespace DalveRix.Logging
{
    // Converts Sink from local format to serilog format
    class SinkConverter : ILogEventSink
    {
        /// <summary>
        /// Passes Serilog events to the local ISink interface.
        /// </summary>
        private readonly ISink _sink;

        public SinkConverter(ISink sink)
        {
            _sink = sink;
        }

        public void Emit(LogEvent logEvent)
        {
            _sink?.Emit(logEvent);
        }
    }
}
