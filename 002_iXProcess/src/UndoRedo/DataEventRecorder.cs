/*
 * Records changes of chosen data events to a JSON-lines file, in the format DataEventPlayer reads
 * back, and mirrors each entry as "Name: Data" text in UndoStack. The usual order is: Open a file,
 * add events, then Start to subscribe. Stop unsubscribes, and Close flushes the file and forgets
 * the events. Each event is subscribed with its list position as client id, so adding an event
 * appends an id and removing one restarts the subscriptions to renumber them. Restart truncates an
 * existing log to its first entries and rebuilds UndoStack from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows.Threading;

using Caliburn.Micro;
using DalveRix.DataEvents;
using DalveRix.Logging;

namespace iXProcess.UndoRedo
{
    public class DataEventRecorder : IDataEventHandler
    {
        /// <summary>
        /// Bindable text of the recorded entries in order, one per written line.
        /// </summary>
        public BindableCollection<string> UndoStack { get; set; } = new();
        /// <summary>
        /// Invoked after each entry is written by HandleDataEvent, not on Restart or Close.
        /// </summary>
        public Action OnChanged;
        
        public DataEventRecorder()
        {
            _file = null;
        }

        public DataEventRecorder(string fileName)
        {
            Open(fileName);
        }

        /// <summary>
        /// The finalizer closes the file so buffered lines reach it, swallowing any exception.
        /// </summary>
        ~DataEventRecorder()
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false without changes if a file is already open. The dispatcher is bound to the
        /// calling thread, and the writer truncates any existing file.
        /// </summary>
        public bool Open(string fileName)
        {
            if (_file != null)
            {
                Logger.LogInformation("File already open");
                return false;
            }
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            try
            {
                _file = new StreamWriter(fileName, false);
            }
            catch (System.Exception)
            {
                Logger.LogInformation("Unable to open event file");
                _file = null;
            }
            return (_file != null);
        }

        public void AddDataEvent(DataEventBase dataEvent)
        {
            if (dataEvent == null)
            {
                Logger.LogInformation("DataEvent is null");
            }
            _dataEvents.Add(dataEvent);
            // The subscription id is the list position, matching the ids that Start assigns.
            if (_isRunning)
                dataEvent.Subscribe(_dispatcher, _dataEvents.Count - 1);
        }

        public void AddDataEvent(string name)
        {
            DataEventBase dataEvent = DataEventBase.DataEventList[name];
            if (dataEvent == null)
            {
                throw new InvalidDataException($"DataEvent {name} cannot be found");
            }
            AddDataEvent(dataEvent);
        }

        public void RemoveDataEvent(DataEventBase dataEvent)
        {
            if (dataEvent == null)
            {
                Logger.LogInformation("DataEvent is null");
            }
            // Positions after the removed event shift down, so subscriptions are dropped under the
            // old ids and made again under the new ones. With A, B and C at ids 0 to 2, removing B
            // moves C to id 1.
            bool wasRunning = _isRunning;
            Stop();
            _dataEvents.Remove(dataEvent);
            if (wasRunning)
                Start();
        }

        public void RemoveDataEvent(string name)
        {
            DataEventBase dataEvent = DataEventBase.DataEventList[name];
            if (dataEvent == null)
            {
                throw new InvalidDataException($"DataEvent {name} cannot be found");
            }
            RemoveDataEvent(dataEvent);
        }

        public bool IsDataEventAdded(string name)
        {
            // Matches by Name against the events added to this recorder, not against the global
            // list.
            foreach (DataEventBase dataEvent in _dataEvents)
            {
                if (name == dataEvent.Name)
                {
                    return true;
                }
            }
            return false;
        }

        public void Close()
        {
            Stop();
            if (_file != null)
            {
                _file.Flush();
                _file.Close();
                _file = null;
            }
            // Added events are cleared too, so they must be added again before another Start.
            _dataEvents.Clear();
        }

        public void Restart(string filename, int position = 0)
        {
            try
            {
                // The lines are read before Open truncates the file. With five entries and
                // position 2, the file is rewritten with the first two entries and UndoStack holds
                // those two.
                string[] lines = File.ReadAllLines(filename);

                UndoStack.Clear();

                Open(filename);

                for (int i = 0; i < position; i++)
                {
                    _file.WriteLine(lines[i]);

                    LogEntry logEntry = JsonSerializer.Deserialize<LogEntry>(lines[i]);
                    UndoStack.Add(logEntry.Name + ": " + logEntry.Data);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a position beyond the line count, is logged and leaves the
                // lines written so far.
                Logger.LogWarning("Restart undo: " + ex.Message);
            }


        }

        public void Start()
        {
            // Needs an open file and does nothing if already running; ids count from 0 in list
            // order.
            if ((_file == null) || (_isRunning))
                return;
            _isRunning = true;
            int clientId = 0;
            foreach (DataEventBase dataEvent in _dataEvents)
            {
                dataEvent.Subscribe(_dispatcher, clientId++);
            }
        }

        public void Stop()
        {
            if (!_isRunning)
                return;
            _isRunning = false;
            int clientId = 0;
            foreach (DataEventBase dataEvent in _dataEvents)
            {
                // Uses the same ids Start gave, in the same list order.
                dataEvent.Unsubscribe(_dispatcher, clientId++);
            }
        }

        public bool IsFileOpen()
        {
            return (_file != null);
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId is not used here. The entry is identified by the event's Name, which the
            // player looks up in DataEventBase.DataEventList.
            LogEntry logEntry = new LogEntry();
            logEntry.Name = dataEvent.Name;
            // Triggers carry no data, so Data is empty and replay only signals them.
            if (dataEvent is TriggerEvent) // no data
            {
                logEntry.Type = LogType.Trigger;
                logEntry.Data = "";
            }
            else //DataEvent
            {
                logEntry.Type = LogType.DataEvent;
                logEntry.Data = dataEvent.Serialize();
            }

            string json = JsonSerializer.Serialize(logEntry);

            // Entries are written and added to UndoStack only while a file is open.
            if (_file != null)
            {
                _file.WriteLine(json);
                UndoStack.Add(logEntry.Name + ": " + logEntry.Data);
                OnChanged?.Invoke();
            }
        }

        private List<DataEventBase> _dataEvents = new List<DataEventBase>();
        private DataEventDispatcher? _dispatcher;
        private int _clientId;
        private StreamWriter _file;
        private bool _isRunning;
    }
}
