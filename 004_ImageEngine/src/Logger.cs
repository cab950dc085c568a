/*
 * Static logging front shared by the engine. Each method forwards to the ILogger in _logger
 * through a null-conditional call. Until a logger is installed, by SetLogger or by EntryPoint
 * writing the field directly, all log calls are silently dropped.
 */
using EngineUtils;

namespace ImageEngine {
    static class Logger {
        internal static ILogger _logger;

        public static void LogDebug(System.Exception exception, string message, params object[] args) {
            _logger?.LogDebug(exception, message, args);
        }

        public static void LogDebug(string message, params object[] args) {
            _logger?.LogDebug(message, args);
        }


        public static void LogError(string message, params object[] args) {
            _logger?.LogError(message, args);
        }

        public static void LogError(System.Exception exception, string message, params object[] args) {
            _logger?.LogError(exception, message, args);

        }

        public static void LogInformation(string message, params object[] args) {
            _logger?.LogInformation(message, args);
        }

        internal static void SetLogger(ILogger logger) {
            _logger = logger;
        }
    }
}
