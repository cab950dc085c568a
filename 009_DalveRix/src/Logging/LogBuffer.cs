/*
 * Serilog sink that keeps the most recent log lines in one static observable collection shared by
 * all instances, for display. Each event is rendered on the logging thread. The dispatcher
 * callback then adds a "time | level | message" line and drops the oldest lines once the size
 * limit is reached.
 */
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.ObjectModel;


namespace DalveRix.Logging
{
    public class LogBuffer : ISink
    {
        private readonly IFormatProvider _formatProvider;
        private readonly int _maxSize;
        private readonly Action<Action> _uiDispatcherContext;

        public LogBuffer(IFormatProvider formatProvider, int maxSize, Action<Action> uiDispatcherContext)
        {
            _formatProvider = formatProvider;
            _maxSize = maxSize;
            _uiDispatcherContext = uiDispatcherContext;
        }

        public void Emit(LogEvent logEvent)
        {
            string message = logEvent.RenderMessage(_formatProvider);
            string logLevel = logEvent.Level.ToString();

            // Only the dispatcher callback touches the collection, so a callback that runs on the
            // UI thread keeps every change to a bound ObservableCollection on that thread.
            _uiDispatcherContext(() =>
            {
                string separator = " | ";
                // The time is taken when the callback runs, not from the event's own timestamp.
                string formatted = DateTimeOffset.Now.LocalDateTime.ToString() + separator + logLevel + separator + message;

                // A loop rather than a single check, so a limit of 3 trims a buffer of 5 lines
                // down to 2 before the new line is added.
                while (Buffer.Count >= _maxSize)
                {
                    Buffer.RemoveAt(0);
                }
                Buffer.Add(formatted);
            });
        }

        // The backing collection.
        public static ObservableCollection<string> Buffer { get; } = new ObservableCollection<string>();
    }
}
