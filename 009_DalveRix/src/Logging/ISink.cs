namespace DalveRix.Logging
{
    /// <summary>
    /// A receiver of log events, handed to Serilog through SinkConverter.
    /// </summary>
    public interface ISink
    {
        void Emit(Serilog.Events.LogEvent logEvent);
    }

    /// <summary>
    /// The log levels that the local sinks filter on, in Serilog's order.
    /// </summary>
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
