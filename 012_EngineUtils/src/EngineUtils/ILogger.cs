/*
 * Logging contract at error, information and debug levels, taking message arguments and, for
 * errors and debug entries, an optional exception.
 */
using System;

namespace EngineUtils
{
    public interface ILogger
    {
        void LogError(Exception exception, string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogInformation(string message, params object[] args);
        void LogDebug(string message, params object[] args);
        void LogDebug(Exception exception, string message, object[] args);
    }
}
