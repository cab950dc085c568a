/*
 * Lets a Serilog configuration add the LogBuffer sink as WriteTo.LogBuffer(...), wrapped in
 * SinkConverter before it is registered.
 */
using Serilog;
using Serilog.Configuration;
using System;

namespace DalveRix.Logging
{
    public static class LogBufferExtensions
    {
        public static LoggerConfiguration LogBuffer(this LoggerSinkConfiguration loggerConfiguration, int maxSize, Action<Action> uiDispatcherContext, IFormatProvider? formatProvider = null)
        {
            return loggerConfiguration.Sink(new SinkConverter(new LogBuffer(formatProvider, maxSize, uiDispatcherContext)));
        }
    }
}
