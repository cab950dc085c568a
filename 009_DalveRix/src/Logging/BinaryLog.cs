/*
 * Holds named raw binary log files in a process-wide registry. Each is a FileStream opened for
 * writing when the log is created, and Write appends byte blocks to it. The shared _isRunning flag
 * gates opening: TerminateAll and TerminateMissionLogs clear it and close streams, while
 * ContinueAll and ContinueMissionLog set it and reopen only logs whose stream is closed. If an
 * open fails, it is retried under a time-stamped name.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace DalveRix.Logging
{
    public class BinaryLog
    {        
        public string Name { get; }        
        public string Directory { get; }
        public string FileName { get; private set; }
        protected string Type { get; set; }
        public string LogFilePath { get; private set; }
        private static Dictionary<string, BinaryLog> _logs = new Dictionary<string, BinaryLog>();
        private static bool _isRunning = true;
        public System.IO.FileStream? _log;
        private readonly bool _shouldMoveToPlanFolder;
        /// <summary>
        /// Registers under Name, dropping any earlier entry of that name from the registry, then
        /// opens the stream under the lock.
        /// </summary>
        public BinaryLog(string name, string directory, string fileName, bool shouldMoveToPlanFolder = true)
        {
            Name = name;
            FileName = fileName;
            Directory = directory;
            _shouldMoveToPlanFolder = shouldMoveToPlanFolder;

            lock (_logs)
            {
                if (_logs.ContainsKey(Name))
                {
                    _logs.Remove(Name);
                }

                CreateLogger();
                _logs.Add(Name, this);
            }
        }

        void CreateLogger()
        {
            if (!_isRunning )
                return;

            if (Directory == null || FileName == null)
            {
                return;
            }

            //schedule binary tlog is split in to 2 files (01 and 02). When the logger restarts, the fileName is the same, so it overwrites the first log
            var path = "";
            // Base for retry names with ".T04" removed. For example, "flight.T04" becomes
            // "flight", and a retry is then named like "flight_07-42_318.T04"
            // (minutes-seconds_milliseconds).
            var fileName = FileName.Replace(".T04", string.Empty);

            // Up to three attempts. _log is null whenever this runs, so if every attempt fails it
            // stays null and Write does nothing.
            for (int i = 1; i < 4; i++)
            {
                try
                {
                    path = System.IO.Path.Combine(Directory, FileName);
                    _log = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                }
                catch(Exception e)
                {
                    Logger.LogWarning($"BinaryLog: failed creating log {FileName}, attempt: {i}. {e.Message}");
                    // Each failure renames FileName, so the next attempt opens a different file
                    // and FileName reports the file actually in use.
                    FileName = $"{fileName}_{DateTime.Now.ToString("mm-ss_fff")}.T04";
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Writes the first count bytes of array; does nothing while the stream is closed.
        /// </summary>
        public void Write(byte[] array, int count) { _log?.Write(array, 0, count); }
        /// <summary>
        /// Closes the stream but leaves the log registered, so ContinueAll or ContinueMissionLog
        /// would reopen it.
        /// </summary>
        public void Dispose()
        {
            _log?.Dispose();
            _log = null;
        }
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
        /// Closes only logs created with shouldMoveToPlanFolder true, but clears the shared flag,
        /// so no log of either kind can reopen until a Continue call.
        /// </summary>
        public static void TerminateMissionLogs()
        {
            lock (_logs)
            {
                _isRunning = false;

                foreach (var log in _logs)
                {
                    if (log.Value._shouldMoveToPlanFolder)
                    {
                        log.Value.Terminate();
                    }
                }
            }
        }
        /// <summary>
        /// Reopens only logs with no open stream, so logs still running keep writing to their
        /// current file.
        /// </summary>
        public static void ContinueAll()
        {
            lock (_logs)
            {
                _isRunning = true;
                foreach (var log in _logs)
                    if (log.Value._log == null) log.Value.CreateLogger();
            }
        }
        /// <summary>
        /// Same effect as ContinueAll: every closed log reopens, not only those created with
        /// shouldMoveToPlanFolder true.
        /// </summary>
        public static void ContinueMissionLog()
        {
            lock (_logs)
            {
                _isRunning = true;
                foreach (var log in _logs)
                    if (log.Value._log == null) log.Value.CreateLogger();
            }
        }
        void Terminate()
        {
            _log?.Dispose(); 
            _log = null;
        }
        
        public static Dictionary<string, BinaryLog> Logs 
        { 
            get 
            {
                lock (_logs)             
                    return new Dictionary<string, BinaryLog>(_logs); 
            }
        }
        
        /// <summary>
        /// Throws KeyNotFoundException for an unknown name.
        /// </summary>
        public static BinaryLog Get(string name)
        {
            lock (_logs)
                return _logs[name];
        }
    }
}
