/*
 * Formats Serilog events into one-line strings and appends them to an ObservableCollection capped
 * at maxSize, dropping the oldest entries first. The level flags and the ShowTypes list filter
 * events before formatting. The change to the collection is handed to the supplied dispatcher
 * action, so a UI caller can apply it on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalveRix.Logging
{
    /// <summary>
    /// Provides probeble List for latest logevents. Notifies on collection changed.
    /// </summary>
    public class BufferSink : ISink
    {
        private readonly IFormatProvider? _formatProvider;
        private readonly int _maxSize;
        private readonly Action<Action> _uiDispatcherContext;

        public ObservableCollection<string> Buffer { get; } = new ObservableCollection<string>();
        /// <summary>
        /// An empty list means no filtering by Type. Otherwise only events whose Type matches an
        /// entry are shown; events without a Type always pass.
        /// </summary>
        public List<string> ShowTypes = new List<string>();
        public bool ShowInformation = true;
        public bool ShowWarning = true;
        public bool ShowError = true;

        public BufferSink(IFormatProvider? formatProvider, int maxSize, Action<Action>? uiDispatcherContext)
        {
            _formatProvider = formatProvider;
            _maxSize = maxSize;
            _uiDispatcherContext = uiDispatcherContext;
        }

        public void Emit(Serilog.Events.LogEvent logEvent)
        {
            string message;
            string level = "?";
            LogEventLevel eventLevel = logEvent.Level switch
            {
                Serilog.Events.LogEventLevel.Verbose => LogEventLevel.Verbose,
                Serilog.Events.LogEventLevel.Debug => LogEventLevel.Debug,
                Serilog.Events.LogEventLevel.Information => LogEventLevel.Information,
                Serilog.Events.LogEventLevel.Warning => LogEventLevel.Warning,
                Serilog.Events.LogEventLevel.Error => LogEventLevel.Error,
                Serilog.Events.LogEventLevel.Fatal => LogEventLevel.Fatal,
                _ => LogEventLevel.Verbose
            };
            // Only Error, Warning and Information have switches and letters; Verbose, Debug and
            // Fatal always pass and are labelled "?".
            switch (eventLevel)
            {
                case LogEventLevel.Error: { if (!ShowError) return; level = "E"; break; }
                    case LogEventLevel.Warning: { if (!ShowWarning) return; level = "W"; break; }
                    case LogEventLevel.Information: { if (!ShowInformation) return; level = "I"; break; }
            }

            if (logEvent.Properties.ContainsKey("Type"))
            {
                // A string property renders with surrounding quotes, so these are removed before
                // matching ShowTypes; a quoted "Exif" becomes Exif.
                string type = (logEvent.Properties["Type"]?.ToString() ?? "").Replace("\"", "");
                if (ShowTypes.Count > 0 && !ShowTypes.Contains(type))
                    return;

                // The text keeps the quoted value with the level letter right after it, giving
                // text such as Type: "Exif"E: message.
                message = logEvent.Timestamp.LocalDateTime.ToString() + " Type: " + logEvent.Properties["Type"]?.ToString() + level + ": " + logEvent.RenderMessage(_formatProvider);
            }
            else
            {
                message = logEvent.Timestamp.LocalDateTime.ToString() + " " + level + ": " + logEvent.RenderMessage(_formatProvider);
            }

            // Trimming and adding run together inside the dispatcher callback, on the thread that
            // owns Buffer. For example, with maxSize 100 and 100 entries, the oldest entry is
            // removed before the new one is added.
            _uiDispatcherContext(() =>
                                      {
                                          while (Buffer.Count >= _maxSize)
                                              Buffer.RemoveAt(0);

                                          Buffer.Add(message);
                                      });
        }
    }
}
