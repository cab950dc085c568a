/*
 * Static logging front end for the camera management code: each method forwards its message,
 * arguments and optional exception to the one logger stored by SetLogger, and does nothing while
 * no logger has been set.
 */
using EngineUtils;
using System;

namespace CaptureEngine.CameraManagement
{
    internal static class Logger
    {
        private static ILogger _logger;

        public static void LogError(string message, params object[] args)
        {
            _logger?.LogError(message, args);
        }

        public static void LogInformation(string message, params object[] args)
        {
            _logger?.LogInformation(message, args);
        }

        public static void LogDebug(string message, params object[] args)
        {
            _logger?.LogDebug(message, args);
        }

        public static void LogDebug(Exception exception, string message, params object[] args)
        {
            _logger?.LogDebug(exception, message, args);
        }

        public static void LogError(Exception exception, string message, params object[] args)
        {
            _logger?.LogError(exception, message, args);
        }
        
        /// <summary>
        /// Passing null switches logging off again; the field is assigned without any locking.
        /// </summary>
        internal static void SetLogger(ILogger logger) => _logger = logger;
    }
}   
