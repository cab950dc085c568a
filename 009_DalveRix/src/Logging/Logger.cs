/*
 * Static logging front end over a Serilog logger registered under the name "Main". MainLogSetup
 * records the log directories and registers a factory that builds the Serilog logger. Every static
 * Log* call and the instance ILogger members forward to that entry's Microsoft logger. Until a
 * "Main" entry exists, calls are dropped silently and IsEnabled reports true. DebugMode is read
 * only when Create builds the logger.
 */
using Microsoft.Extensions.Logging;

using Serilog;
using Serilog.Core;
using Serilog.Enrichers;
using Serilog.Sinks.File;

using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DalveRix.Logging
{
    public class Logger : Microsoft.Extensions.Logging.ILogger
    {
        /// <summary>
        /// Static, so a later MainLogSetup call changes the paths the factory uses the next time it
        /// runs.
        /// </summary>
        private static string _mainLogDirectory, _secondaryLogDirectory;

        public static bool DebugMode { get; set; } = false;
        /// <summary>
        /// Set once at type initialization, so every secondary file name built in this process
        /// carries the same start time.
        /// </summary>
        private static DateTime AppStartTime = DateTime.Now;

        public static void MainLogSetup(string mainLogDirectory, string secondaryLogDirectory = "", string mainLogFilename = "MainLog.txt")
        {
            _mainLogDirectory = mainLogDirectory;
            _secondaryLogDirectory = secondaryLogDirectory;
            // The lambda reads the static directories when it runs, not when it is created.
            var logger = new ApplicationLog("Main", () =>
            {
                // An empty secondary directory means no second file sink.
                return Logger.Create(Path.Combine(_mainLogDirectory, mainLogFilename), _secondaryLogDirectory != "" ? MainLogAppExeFilename : "");
            });
        }

        public static string MainLogAppExeFilename
        {
            get
            {
                // Dots replace colons in the time because Windows file names cannot contain
                // colons.
                return Path.Combine(_secondaryLogDirectory, $"MainLog-appexe {AppStartTime:yyyy-MM-dd HH.mm.ss}.txt");
            }
        }

        private static Serilog.Core.Logger Create(string filename1, string filename2 = "")
        {
            string thisProcess = @"CCP\[[0-9]\]+.*";
            // Expression filter on the rendered message (@m), added only in debug mode. Serilog
            // filters apply to the whole logger, so matching events then reach none of the sinks.
            string thisProcessFilter = $"IsMatch(@m, '{thisProcess}')";

            var outputTemplateFile = @"{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u1}] {Message}{NewLine}{Exception}";
            var outputTemplateDebug = @"{Timestamp:HH:mm:ss.fff} {Level:u1} {ThreadId:000}:{ThreadName,-24}: {Message}{NewLine}{Exception}";

            // Verbose, being below Debug, is dropped. WithProperty only adds ThreadName when it is
            // absent, so "MainThread" fills in for threads that have no name.
            var logconfiguration = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .Enrich.WithProperty("ThreadName", "MainThread");

            // Debug-mode sinks sit behind async wrappers with blockWhenFull, so a full buffer
            // makes logging callers wait instead of dropping events.
            if (DebugMode)
            {
                logconfiguration.WriteTo
                    .Async(x => x.Debug(outputTemplate: outputTemplateDebug), bufferSize: 100000, blockWhenFull: true)
                    .Filter.ByExcluding(thisProcessFilter)
                    .WriteTo.Async(a => a.File(filename1, outputTemplate: outputTemplateFile), bufferSize: 10000, blockWhenFull: true);
                if (filename2 != "")
                {
                    logconfiguration.WriteTo
                        .Async(a => a.File(filename2, outputTemplate: outputTemplateFile), bufferSize: 10000, blockWhenFull: true);
                }
            }
            else
            {
                // Outside debug mode the main file sink writes synchronously and nothing goes to
                // Debug output.
                logconfiguration.WriteTo.File(filename1, outputTemplate: outputTemplateFile);
            }

            if (filename2 != "")
            {
                logconfiguration.WriteTo.File(filename2, outputTemplate: outputTemplateFile);
            }


            // SelfLog receives Serilog's own internal errors; the empty handler discards them.
            Serilog.Debugging.SelfLog.Enable(msg => { });

            return logconfiguration.CreateLogger();

        }

        public static IDisposable BeginScope(string messageFormat, params object[] args)
        {
            // Returns null while no "Main" log exists.
            return MSLog?.BeginScope(messageFormat, args);
        }


        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            // With no "Main" logger every level reports enabled, even though the log calls
            // themselves do nothing.
            return MSLog?.IsEnabled(logLevel) ?? true;
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an ILogger reference,
        /// not through the static Log.
        /// </summary>
        void Microsoft.Extensions.Logging.ILogger.Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            MSLog?.Log(logLevel, eventId, state, exception, formatter);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return MSLog?.BeginScope(state);
        }

        public static void Log(Microsoft.Extensions.Logging.LogLevel logLevel, string message, params object[] args)
        {
            MSLog?.Log(logLevel, message, args);
        }

        public static void LogCritical(string message, params object[] args)
        {
            MSLog?.LogCritical(message, args);
        }

        public static void LogCritical(Exception exception, string message, params object[] args)
        {
            MSLog?.LogCritical(exception, message, args);
        }

        public static void LogDebug(Exception exception, string message, params object[] args)
        {
            MSLog?.LogDebug(exception, message, args);
        }

        /// <summary>
        /// The message is a template: placeholders such as {0} are filled from args by the
        /// Microsoft logging extensions.
        /// </summary>
        public static void LogDebug(string message, params object[] args)
        {
            MSLog?.LogDebug(message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            MSLog?.LogError(message, args);
        }

        public static void LogError(Exception exception, string message, params object[] args)
        {
            MSLog?.LogError(exception, message, args);
        }

        public static void LogInformation(Exception exception, string message, params object[] args)
        {
            MSLog?.LogInformation(exception, message, args);
        }

        public static void LogInformation(string message, params object[] args)
        {
            MSLog?.LogInformation(message, args);
        }

        public static void LogTrace(string message, params object[] args)
        {
            MSLog?.LogTrace(message, args);
        }

        public static void LogTrace(Exception exception, string message, params object[] args)
        {
            MSLog?.LogTrace(exception, message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            MSLog?.LogWarning(message, args);
        }

        public static void LogWarning(Exception exception, string message, params object[] args)
        {
            MSLog?.LogWarning(exception, message, args);
        }
        public static string Filter { get; set; } = "";


        /// <summary>
        /// Looked up on every call instead of cached, so logging starts as soon as a "Main" entry
        /// exists.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger? MSLog
        {
            get
            {
                if (!ApplicationLog.Logs.TryGetValue("Main", out ApplicationLog? l))
                    return null;
                return l._mslog;
            }
        }

    }
}
