/*
 * Adapts EngineUtils' ILogger to the static DalveRix.Logging.Logger. Each method forwards its
 * message, arguments and exception unchanged to the matching static method.
 */
using EngineUtils;
using System;

namespace ObvoNo.Utility
{
    internal class ImageEngineLogger : ILogger
    {
        public void LogError(Exception exception, string message, params object[] args)
        {
            DalveRix.Logging.Logger.LogError(exception, message, args);
        }

        public void LogError(string message, params object[] args)
        {
             DalveRix.Logging.Logger.LogError(message, args);
        }

        public void LogInformation(string message, params object[] args)
        {
             DalveRix.Logging.Logger.LogInformation(message, args);
        }

        public void LogDebug(string message, params object[] args)
        {
             DalveRix.Logging.Logger.LogDebug(message, args);
        }

        public void LogWarning(string message, params object[] args)
        {
             DalveRix.Logging.Logger.LogWarning(message, args);
        }

        /// <summary>
        /// Unlike the other overloads, args is not marked params here, so callers must pass an
        /// array.
        /// </summary>
        public void LogDebug(Exception exception, string message, object[] args)
        {
             DalveRix.Logging.Logger.LogDebug(exception, message, args);
        }
    }
}
