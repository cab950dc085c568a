/*
 * Replays a JSON-lines event log. It reads one LogEntry per line, finds the named event in the
 * global DataEventBase.DataEventList and applies it. Play can skip ahead first; then
 * PlayEntriesUpToNow executes entries until the count set by Start runs out or the file ends. An
 * entry that has been read but not yet executed waits in _logEntry for the next call. Reaching the
 * end of the file closes it, and later reads then do nothing.
 */
using System;
using System.IO;
using System.Text.Json;

using DalveRix.DataEvents;
using DalveRix.Logging;

namespace iXProcess.UndoRedo
{
    class DataEventPlayer
    {
        /// <summary>
        /// Entry already read from the file but not yet executed; PlayEntriesUpToNow runs it first.
        /// </summary>
        LogEntry _logEntry;
        /// <summary>
        /// Counts the lines read so far; Stop reports it and Abort resets it.
        /// </summary>
        int _lineNo = 0;
        /// <summary>
        /// Set by Start. A positive count limits a run and -1 runs to the end of the file. At 0
        /// (Start never called), PlayEntriesUpToNow executes a single entry.
        /// </summary>
        int _noOfLinesToExecute;
        StreamReader _file;

        public DataEventPlayer(string path)
        {
            try
            {
                // If opening fails, _file stays null, so reads only log and return false, and
                // Start returns early.
                _file = new StreamReader(path);
            }
            catch (System.Exception)
            {
                Logger.LogInformation("Unable to open file");
            }
        }

        public void Play(int fromLine = 0)
        {
            if (fromLine > 0)
                ReadLines(fromLine);
            PlayEntriesUpToNow();
        }

        public void PlayEntriesUpToNow()
        {
            if (_logEntry != null)
            {
                Execute(_logEntry);
                _logEntry = null;
            }

            do
            {
                if (!ReadLines(1))
                    return;
                // With Start(2), the first pass decrements the count to 1 and executes its entry.
                // The second pass decrements it to 0 and breaks, leaving its entry in _logEntry
                // for the next call.
                if (_noOfLinesToExecute > 0)
                {
                    _noOfLinesToExecute--;
                    if (_noOfLinesToExecute == 0)
                        break;
                }
                Execute(_logEntry);
                _logEntry = null;
            } while (_noOfLinesToExecute != 0);
        }

        /// <summary>
        /// Reads noOfLines lines but deserializes only the last. It returns false for no open file,
        /// for end of file (which also closes it) or for a line that is not a valid LogEntry.
        /// </summary>
        private bool ReadLines(int noOfLines)
        {
            string logEntryString = "";
            for (int i = 0; i < noOfLines; i++)
            {
                if (_file == null)
                {
                    Logger.LogInformation("No file open");
                    return false;
                }
                else if (_file.EndOfStream)
                {
                    Logger.LogInformation("EventFile complete");
                    _file.Close();
                    _file = null;
                    return false;
                }

                logEntryString = _file.ReadLine();
                _lineNo++;
            }

            try
            {
                _logEntry = JsonSerializer.Deserialize<LogEntry>(logEntryString);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        private void Execute(LogEntry logEntry)
        {
            // A logged name missing from the global DataEventList is logged and skipped.
            DataEventBase.DataEventList.TryGetValue(logEntry.Name, out DataEventBase dataEvent);

            if (dataEvent == null)
            {
                Logger.LogInformation("Cannot find dataEvent");
                return;
            }
            if (logEntry.Type == LogType.DataEvent)
            {
                // A DataEvent entry is applied only when its logged data differs from the event's
                // current serialized state, so identical values raise no signal. Triggers always
                // signal.
                if (logEntry.Data != dataEvent.Serialize())
                {
                    PreprocessLogEntry(logEntry);
                    dataEvent.Deserialize(logEntry.Data);
                    dataEvent.Signal();
                }
            }
            else //Trigger or undefined
            {
                dataEvent.Signal();
            }
        }

        /// <summary>
        /// Hook for derived players to adjust an entry before its data is deserialized; the base
        /// does nothing.
        /// </summary>
        protected virtual bool PreprocessLogEntry(LogEntry logEntry)
        {
            return false;
        }

        public void Stop()
        {
            Print($"Stopped at line {_lineNo}");
        }

        /// <summary>
        /// Closes the file and resets the line counter only if a file is open; only the constructor
        /// opens a file.
        /// </summary>
        public void Abort()
        {
            if (_file != null)
            {
                _file.Close();
                _file = null;
                _lineNo = 0;
            }
        }

        /// <summary>
        /// Only sets the count for the next PlayEntriesUpToNow; nothing is read or executed here.
        /// With no open file, the count is left as it was.
        /// </summary>
        public void Start(int noOfLinesToExecute = 0)
        {
            if (_file == null)
            {
                return;
            }

            if (noOfLinesToExecute > 0)
            {
                _noOfLinesToExecute = noOfLinesToExecute;
                return;
            }

            _noOfLinesToExecute = -1; //-1 = no automatic stop
            return;
        }

        private void Print(string message)
        {
            Logger.LogInformation(message);
        }
    }
}
