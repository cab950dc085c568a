/*
 * Keeps a process-wide registry of named Serilog loggers. Each one writes to a file, and
 * optionally to the debug trace and an ISink, or is built by a factory the caller supplies.
 * Constructing an instance registers it under its name, disposes any earlier logger of that name,
 * and builds its Serilog logger unless logging is paused. The static _isRunning flag is shared by
 * all instances: TerminateAll and TerminateExifLogs clear it and dispose loggers, while
 * ContinueAll and ContinueExifLogs set it and rebuild them. While a logger is disposed, the Log*
 * methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DalveRix.Logging
{
    // Server can have multiple application logs and UI shows logger called "Application"
    // If needed for some reason I suppose OO principles should be applied in some way
    public class ApplicationLog
    {
        public string Name { get; }
        public string Directory { get; }
        public string FileName { get; private set; }
        protected string Type { get; set; }
        public string LogFilePath { get; private set; }
        /// <summary>
        /// Registry of live logs by name; it is also the lock object used by every member that
        /// reads or changes the registry.
        /// </summary>
        private static Dictionary<string, ApplicationLog> _logs = new Dictionary<string, ApplicationLog>();
        /// <summary>
        /// Shared by every instance; while false, CreateLogger returns without building, so new or
        /// resumed logs stay silent until a Continue call sets it again.
        /// </summary>
        private static bool _isRunning = true;
        /// <summary>
        /// Null until CreateLogger succeeds and again after Terminate; each Log* method uses ?. so
        /// a null logger drops the call.
        /// </summary>
        public Serilog.Core.Logger? _log;
        public Microsoft.Extensions.Logging.ILogger? _mslog;
        bool _logToTrace;
        bool _withoutTimestamp;
        readonly bool _shouldMoveToPlanFolder;
        readonly bool _appendToFile;
        private ISink _sink;
        private SinkConverter? _sinkConverter;
        private LogEventLevel _sinkMinLevel = LogEventLevel.Debug;
        /// <summary>
        /// Set only by the factory constructor; when present it replaces the file, trace and sink
        /// configuration in CreateLogger.
        /// </summary>
        private Func<Serilog.Core.Logger> _factory;
        /// <summary>
        /// Registers under name, replacing any registered log of that name after disposing its
        /// logger; the lookup, creation and add all run under one lock.
        /// </summary>
        public ApplicationLog(string name, string directory, string fileName, bool logToTrace = false, bool withoutTimestamp = false, bool shouldMoveToPlanFolder = true, bool appendToFile = false, ISink? sink = null, LogEventLevel sinkMinLevel = LogEventLevel.Debug)
        {
            Name = name;
            FileName = fileName;
            Directory = directory;
            _logToTrace = logToTrace;
            _withoutTimestamp = withoutTimestamp;
            _sink = sink;
            _sinkMinLevel = sinkMinLevel;
            _shouldMoveToPlanFolder = shouldMoveToPlanFolder;
            _appendToFile = appendToFile;

            lock (_logs)
            {
                if (_logs.ContainsKey(name))
                {
                    _logs[name].Terminate();
                    _logs.Remove(name);
                }

                CreateLogger();
                _logs.Add(name, this);
            }
        }
        /// <summary>
        /// Takes the logger from factory instead of a file path, and leaves Name, Directory and
        /// FileName unset. The lock is released while CreateLogger runs and taken again for the
        /// add.
        /// </summary>
        public ApplicationLog(string name, Func<Serilog.Core.Logger> factory)
        {
            _factory = factory;

            lock (_logs)
            {
                if (_logs.ContainsKey(name))
                {
                    _logs[name].Terminate();
                    _logs.Remove(name);
                }
            }

            CreateLogger();

            lock (_logs)
            {
                _logs.Add(name, this);
            }
        }

        // Empty dispggable logger to avoid testing for not created in client - maybe not wise
        public ApplicationLog() { _log = null; }
        /// <summary>
        /// Builds _log from the instance settings. It returns early with _log unchanged while
        /// logging is paused, and builds nothing when Directory or FileName is null.
        /// </summary>
        void CreateLogger()
        {
            if (!_isRunning)
                return;

            // A factory logger is also wrapped as a Microsoft.Extensions.Logging ILogger in
            // _mslog, under the category "Demo".
            if (_factory != null)
            {
                _log = _factory();

                var loggerFactory = new LoggerFactory();
                // Passing false means the LoggerFactory does not dispose the Serilog logger, so
                // disposal is left to Terminate.
                loggerFactory.AddSerilog(_log, false);
                _mslog = loggerFactory.CreateLogger("Demo");

                return;
            }
            if (Directory == null || FileName == null)
            {
                return;
            }

            LogFilePath = System.IO.Path.Combine(Directory, FileName);

            string fileOutputTemplate = "{Timestamp:HH:mm:ss.fff} {Message}{NewLine}";
            string traceOutputTemplate = "{Timestamp:HH:mm:ss.fff} " + Name + ": {Message}{NewLine}";

            // Dropping the time prefix still keeps the log Name on trace lines, so lines from
            // several logs in the debug output can be told apart.
            if (_withoutTimestamp)
            {
                fileOutputTemplate = "{Message}{NewLine}";
                traceOutputTemplate = Name + ": {Message}{NewLine}";
            }

            var loggerConfiguration = new LoggerConfiguration();
            // Debug is the floor for every sink, so Verbose events are dropped even though the
            // file sink below accepts Verbose.
            loggerConfiguration.MinimumLevel.Debug();
            loggerConfiguration.Enrich.FromLogContext();
            // shared: true lets several loggers or processes write the same file, and buffered:
            // false flushes after each event. With rolling off there is a single file, capped at
            // 1,073,741,824 bytes (1 GiB).
            loggerConfiguration.WriteTo.File(LogFilePath, Serilog.Events.LogEventLevel.Verbose, fileOutputTemplate, formatProvider: null, fileSizeLimitBytes: 1073741824, levelSwitch: null, buffered: false, shared: true, flushToDiskInterval: null, rollingInterval: RollingInterval.Infinite, rollOnFileSizeLimit: false, retainedFileCountLimit: 31, encoding: null, hooks: null, retainedFileTimeLimit: null);

            if (_logToTrace)
                loggerConfiguration.WriteTo.Debug(outputTemplate: traceOutputTemplate);

            // The ISink receives events through a SinkConverter, but only those at _sinkMinLevel
            // or above.
            if (_sink != null)
            {
                _sinkConverter = new SinkConverter(_sink);
                loggerConfiguration.WriteTo.Sink(_sinkConverter, (Serilog.Events.LogEventLevel)_sinkMinLevel);
            }

            _log = loggerConfiguration.CreateLogger();
        }

        public void LogDebug(string message, params object[] args) { _log?.Debug(message, args); }
        public void LogDebug(Exception exception, string message, params object[] args) { _log?.Debug(exception, message, args); }
        public void LogInformation(string message, params object[] args) { _log?.Information(message, args); }
        public void LogWarning(string message, params object[] args) { _log?.Warning(message, args); }
        public void LogError(string message, params object[] args) { _log?.Error(message, args); }
        public void LogError(Exception exception, string message, params object[] args) { _log?.Error(exception, message, args); }

        /// <summary>
        /// Always logs at Error level and attaches the Type property that BufferSink uses for its
        /// ShowTypes filter and its "Type:" prefix.
        /// </summary>
        public void Log(string logType, string message, params object[] args) { _log?.ForContext("Type", logType, false).Error(message, args); }

        /// <summary>
        /// Clears _isRunning before disposing, so nothing is rebuilt meanwhile; every logger is
        /// disposed while the lock is held.
        /// </summary>
        public static void TerminateAll()
        {
            lock (_logs)
            {
                _isRunning = false;

                foreach (var log in _logs)
                    log.Value.Terminate();
            }
        }
        /// <summary>
        /// Sets the flag and calls CreateLogger on every registered log, whether or not it
        /// currently has a logger.
        /// </summary>
        public static void ContinueAll()
        {
            lock (_logs)
            {
                _isRunning = true;
                foreach (var log in _logs)
                    log.Value.CreateLogger();
            }
        }

        /// <summary>
        /// Disposes the first Exif log whose LogFilePath equals path exactly. It also clears the
        /// shared _isRunning flag even when nothing matches, so no log can build a logger until a
        /// Continue call.
        /// </summary>
        protected static void TerminateExifLogs(string path)
        {
            lock (_logs)
            {
                _isRunning = false;

                ApplicationLog? log = _logs.Values.FirstOrDefault(l => l.Type == "Exif" && l.LogFilePath == path);

                if (log == null)
                    return;

                log.Terminate();
            }
        }

        /// <summary>
        /// Sets _isRunning again but rebuilds only the matching Exif log; logs disposed by
        /// TerminateAll stay without a logger.
        /// </summary>
        protected static void ContinueExifLogs(string path)
        {
            lock (_logs)
            {
                _isRunning = true;

                ApplicationLog? log = _logs.Values.FirstOrDefault(l => l.Type == "Exif" && l.LogFilePath == path);

                if (log == null)
                    return;

                log.CreateLogger();
            }
        }
        /// <summary>
        /// Disposing the Serilog logger flushes and closes its file; the instance stays registered,
        /// so a Continue call can rebuild it.
        /// </summary>
        void Terminate()
        {
            _log?.Dispose();
            _log = null;

            _mslog = null;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while logs are added or
        /// removed.
        /// </summary>
        public static Dictionary<string, ApplicationLog> Logs
        {
            get
            {
                lock (_logs)
                    return new Dictionary<string, ApplicationLog>(_logs);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no log has that name.
        /// </summary>
        public static ApplicationLog Get(string name)
        {
            lock (_logs)
                return _logs[name];
        }
    }
}
