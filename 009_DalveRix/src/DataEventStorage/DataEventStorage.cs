using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;
using DalveRix.DataEvents;
using DalveRix.Logging;

namespace DalveRix.DataEventStorage
{
    /// <summary>
    ///     Class representing a single persistent data event entry
    /// </summary>
    public class PersistentDataEventEntry
    {
        /// <summary>
        ///     Creates a persistent data event entry
        /// </summary>
        /// <param name="dataEvent">Data event to persist</param>
        /// <param name="key">Key to use for storing data event</param>
        /// <param name="group">Group which the data event belongs to</param>
        /// <param name="restoreToDefault">True if the data event should be restored to default</param>
        /// <param name="includeInExport">True if the data event should be included in an export</param>
        public PersistentDataEventEntry(DataEventBase dataEvent, string key, string group, bool restoreToDefault, bool includeInExport)
        {
            DataEvent = dataEvent;
            Key = key;
            Group = group;
            RestoreToDefault = restoreToDefault;
            IncludeInExport = includeInExport;
        }

        /// <summary>
        ///     Data event to persist
        /// </summary>
        public DataEventBase DataEvent { get; }

        /// <summary>
        ///     Key to use for storing data event
        /// </summary>
        public string Key { get; }

        /// <summary>
        ///     Group which the data event belongs to
        /// </summary>
        public string Group { get; }

        /// <summary>
        ///     True if the data event should be restored to default
        /// </summary>
        public bool RestoreToDefault { get; }

        /// <summary>
        ///     True if the data event should be included in an export
        /// </summary>
        public bool IncludeInExport { get; }
    }

    /// <summary>
    ///     A group entry
    /// </summary>
    public class GroupEntry
    {
        /// <summary>
        ///     Creates a groupEntry
        /// </summary>
        /// <param name="name">Group name</param>
        /// <param name="description">Description of group</param>
        /// <param name="includeInRestoreDefault">True if the group should be included in a 'restore to default'</param>
        /// <param name="includeInImportDefault">True if the group should be included in an 'import'</param>
        /// <param name="includeInExportDefault">True if the group should be included in an export</param>
        public GroupEntry(string name, string description, bool includeInRestoreDefault, bool includeInImportDefault,
            bool includeInExportDefault)
        {
            Name = name;
            Description = description;
            IncludeInRestoreDefault = includeInRestoreDefault;
            IncludeInImportDefault = includeInImportDefault;
            IncludeInExportDefault = includeInExportDefault;
        }

        /// <summary>
        ///     Group name
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Description of group
        /// </summary>
        public string Description { get; }

        /// <summary>
        ///     True if the group should be included in a 'restore to default'
        /// </summary>
        public bool IncludeInRestoreDefault { get; }

        /// <summary>
        ///     True if the group should be included in an 'import'
        /// </summary>
        public bool IncludeInImportDefault { get; }

        /// <summary>
        ///     True if the group should be included in an export
        /// </summary>
        public bool IncludeInExportDefault { get; }
    }

    /// <summary>
    ///     A thread handling data events which are to be persisted. It will read and register data events from the
    ///     configuration file.
    ///     It will persist data events which issues a FireDataEvent and have been registered previously.
    /// </summary>
    public class DataEventStorage : EventHandlerThread
    {
        /// <summary>
        /// Holds only the first error reported while both fields are null, because SetErrorMessage
        /// never overwrites. Clear both fields to let the next error through.
        /// </summary>
        public string ErrorMessageTitle;
        public string ErrorMessage;

        /// <summary>
        /// This in-memory map of storage key to serialized value is what the JSON file mirrors.
        /// Writers lock on it, and so does the serializer before each file write.
        /// </summary>
        private readonly Dictionary<string, string> _settings;
        /// <summary>
        /// Maps the client id given to Subscribe in RegisterDataEvent to its storage key.
        /// HandleDataEvent only ever receives that id, so this map is how it finds the key.
        /// </summary>
        private readonly Dictionary<int, string> _keyList = new();
        private readonly Dictionary<string, GroupEntry> _groups = new();
        private readonly List<PersistentDataEventEntry> _dataEventList = new();

        private bool _isRunning;
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Counts changes since the last timer tick. Any nonzero count leads to one file write on
        /// the next tick, so a burst of changes within a second becomes a single write.
        /// </summary>
        private int _noOfPendingWrites;
        /// <summary>
        /// Set once a write finishes, so that the next idle tick copies the freshly written files
        /// to the backup folder.
        /// </summary>
        private bool _backupPending;
        private int _id;

        private readonly string _fileName;
        private readonly string _md5FileName;
        private readonly string _backupFileName;
        private readonly string _backupMd5FileName;
        private readonly bool _suppressErrorMessages;

        /// <summary>
        /// The main and backup copies are each accepted only if their .md5 file matches. The main
        /// file is used when both copies agree, and otherwise the remaining valid copy is used and
        /// the other one is rewritten from it.
        /// </summary>
        public DataEventStorage(bool firstTimeRun, string configFolder, string configBackupFolder, string fileName = "settings")
            : base($"DataEventStorage_{fileName}", ThreadPriority.BelowNormal, true)
        {
            // On a first run no settings files are expected, so the "corrupt settings" message
            // would be misleading and is suppressed.
            _suppressErrorMessages = firstTimeRun;
            var path = configFolder;
            var backupPath = configBackupFolder;
            _fileName = Path.Combine(path, $"{fileName}.json");
            _md5FileName = Path.Combine(path, $"{fileName}.md5");
            _backupFileName = Path.Combine(backupPath, $"{fileName}.json");
            _backupMd5FileName = Path.Combine(backupPath, $"{fileName}.md5");

            _settings = new Dictionary<string, string>();
            Boolean success = false;
            var settingsContent = (string)null;
            var backupContent = (string)null;

            // IsRunning must be true before the recovery writes below, because WriteSettingsToFile
            // returns without writing while it is false.
            Start(); // BeginInvoke can only be used if the dispatcher thread is running. 
                     // If Terminate() is called while we are processing any operation initiated by BeginInvoke (e.g. write to file)
                     // this may hang. To prevent this we need to stop any incoming reads + writes to the persisten storage once
                     // we are shutting down.

            try
            {
                // Each call returns null when either file is missing or the checksum differs, so
                // null means "not usable" rather than "empty".
                settingsContent = ReadSettingsFromFiles(_fileName, _md5FileName);
                backupContent = ReadSettingsFromFiles(_backupFileName, _backupMd5FileName);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Cannot read settings files normally: " + e.Message);
            }

            if (settingsContent == null && backupContent == null)
            {
                // Migration applies only when the main JSON exists with neither its .md5 file nor
                // a backup copy.
                if (!File.Exists(_backupFileName) && !File.Exists(_md5FileName) && File.Exists(_fileName))
                {
                    // Special case: We only have the settings file. This can happen if the application was upgraded 
                    // and this behaviour was not implemented in the original version. Therefor, we try to migrate
                    // and copy the settings file to the backup folder

                    try
                    {
                        settingsContent = File.ReadAllText(_fileName);
                        backupContent = settingsContent;
                        var md5 = CreateMD5(settingsContent);
                        // The .md5 file is written before the copy, because CreateBackup(true)
                        // copies both files and fails if either is missing.
                        WriteAndFlushToFile(_md5FileName, md5);
                        CreateBackup(true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Unable to create settings checksum file: " + e.Message);
                    }
                }
            }

            try
            {
                if (settingsContent != null)
                {
                    // When both copies verify and are identical, the main copy is used. When both
                    // verify but differ, the backup content is loaded and the main file is
                    // rewritten from it.
                    if (settingsContent == backupContent)
                    {
                        _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(settingsContent);
                        success = true;
                    }
                    else if (backupContent != null)
                    {
                        _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(backupContent);
                        WriteSettingsToFile(false);
                        success = true;
                    }
                    else
                    {
                        // Only the main copy verified, so it is loaded and then copied to the
                        // backup folder to restore the pair.
                        _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(settingsContent);
                        success = true;
                        CreateBackup();
                    }
                }
                else if (backupContent != null)
                {
                    // Only the backup verified, so it is loaded and the main file plus its
                    // checksum are regenerated from it.
                    _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(backupContent);
                    success = true;
                    Logger.LogInformation("Successfully read settings from backup");
                    WriteSettingsToFile(false);
                }
            }
            catch (Exception e)
            {
                // A JSON error leaves _settings as the empty dictionary created above, so every
                // registered event keeps its own initial value.
                Logger.LogWarning("Cannot read settings " + _fileName + " - try backup, Exception: " + e.Message);
            }

            // Also reached on a first run with no files at all. In that case SetErrorMessage
            // discards the message.
            if (!success)
            {
                var message1 = "Stored settings are corrupt, will be set to default.";
                var message2 = "\nPlease import from a backup.\nGo to Settings and import a previously exported file.";
                var message = message1 + message2;
                var title = "Saved Settings Not Found";
                SetErrorMessage(title, message);
                Logger.LogError(title);
            }

            // DispatcherTimer() binds to the dispatcher of the thread running this constructor,
            // not to this handler thread, so OnTimeout runs there once per second.
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += OnTimeout;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            _dispatcherTimer.Start();
        }

        public List<PersistentDataEventEntry> DataEventList => _dataEventList;

        public Dictionary<string, GroupEntry> GroupList => _groups;

        public bool IsRunning
        {
            get => _isRunning;
            // The value is marshalled onto the handler thread, and Invoke blocks until it has been
            // applied. If there is no dispatcher, nothing changes.
            set => Dispatcher?.Invoke(()=>_isRunning = value);
        }


        /// <summary>
        ///     Call to allow reads and writes to the persistent storage
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        ///     Call to stop reads and writes to the storage prior to application termination.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }


        /// <summary>
        /// Restarts a timer that an idle tick stopped, so the change just counted is written on a
        /// later tick.
        /// </summary>
        private void StartTimer()
        {
            _noOfPendingWrites++;
            if (!_dispatcherTimer.IsEnabled)
            {
                _dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Sequence per change: the first tick writes, the next idle tick backs up, and the one
        /// after that stops the timer. For example, a change at 0.3 s is written at the 1 s tick,
        /// backed up at 2 s, and the timer stops at 3 s.
        /// </summary>
        private void OnTimeout(object sender, EventArgs e)
        {
            if (_noOfPendingWrites == 0)
            {
                if (_backupPending)
                {
                    _backupPending = false;
                    Task.Run(() =>
                    {
                        CreateBackup();
                        return Task.CompletedTask;
                    });
                }
                else
                {
                    _dispatcherTimer.Stop();
                }
            }
            else
            {
                // The counter is reset before the write starts, so changes made during the write
                // are counted toward the next tick.
                _noOfPendingWrites = 0;
                Task.Run(() =>
                {
                    WriteSettingsToFile();
                    _backupPending = true;
                    return Task.CompletedTask;
                });
            }
        }


        /// <summary>
        /// Returns the content only when both files exist and the stored hex checksum equals the
        /// computed one exactly. Returns null in every other case, including read errors, and never
        /// throws.
        /// </summary>
        private string ReadSettingsFromFiles(string settingsFileName, string md5FileName)
        {
            try
            {
                if (File.Exists(settingsFileName) && File.Exists(md5FileName))
                {
                    var settingsContent = File.ReadAllText(settingsFileName);
                    var settingsChecksumCalculated = CreateMD5(settingsContent);
                    var settingsChecksumRead = File.ReadAllText(md5FileName);
                    if (settingsChecksumCalculated == settingsChecksumRead)
                    {
                        return settingsContent;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Exception when reading {settingsFileName} or {md5FileName}: {e.Message}");
            }
            return null;
        }

        /// <summary>
        ///     Register a persistent data event.
        ///     This function will also read the current data event if persisted earlier.
        /// </summary>
        /// <param name="dataEvent">Data event to persist</param>
        /// <param name="key">Key to use for data event during persistance</param>
        /// <param name="group">Group which the data event belongs to</param>
        /// <param name="restoreToDefault">True if the data event should be restored to default</param>
        /// <param name="includeInExport">True if the data event should be included in an export</param>
        public void RegisterDataEvent(DataEventBase dataEvent, string key, string group, bool restoreToDefault = true, bool includeInExport = true)
        {
            // The key is stored under the id that Subscribe receives below, so HandleDataEvent can
            // resolve it. Registering the same key twice gives two ids that map to that key.
            _keyList[_id] = key;

            // A stored value overrides the event's current value. When the key is missing, the
            // current value is stored, so the file gains that key on the next write.
            var filedEvent = ReadSetting(key);
            if (filedEvent == null)
            {
                Dispatcher?.Invoke(() => AddUpdateAppSettings(key, dataEvent.Serialize()));
            }
            else
            {
                try
                {
                    dataEvent.Deserialize(filedEvent);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Unable to read persistent setting", e);
                    // A stored value that the event cannot parse is replaced by the event's
                    // current value.
                    Dispatcher?.Invoke(() => AddUpdateAppSettings(key, dataEvent.Serialize()));
                }
            }

            // The post-increment subscribes with the id used above, then advances it for the next
            // registration.
            dataEvent.Subscribe(DataEventDispatcher, _id++);

            // The list and group map are changed only on the handler thread. A group not yet added
            // gets an empty description with all flags true, and a later AddGroup call replaces
            // it.
            Dispatcher?.Invoke(() =>
            {
                _dataEventList.Add(new PersistentDataEventEntry(dataEvent, key, group, restoreToDefault, includeInExport));
                if (!_groups.ContainsKey(group))
                {
                    AddGroup(group, "", true, true, true);
                }
            });
        }

        /// <summary>
        ///     Adds a group entry
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <param name="description">Description of group</param>
        /// <param name="includeInRestoreDefault">True if the group should be included in a 'restore to default'</param>
        /// <param name="includeInImportDefault">True if the group should be included in an 'import'</param>
        /// <param name="includeInExportDefault">True if the group should be included in an export</param>
        public void AddGroup(string groupName, string description, bool includeInRestoreDefault,
            bool includeInImportDefault, bool includeInExportDefault)
        {
            Dispatcher?.Invoke(() =>
            {
                if (_groups.ContainsKey(groupName))
                {
                    _groups[groupName] = new GroupEntry(groupName, description,
                        includeInRestoreDefault, includeInImportDefault, includeInExportDefault);
                }
                else
                {
                    _groups.Add(groupName, new GroupEntry(groupName, description,
                        includeInRestoreDefault, includeInImportDefault, includeInExportDefault));
                }
            });
        }

        /// <summary>
        ///     Handles data events. Persists data events
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="dataEvent">Data event to handled</param>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId comes from RegisterDataEvent. An id that was never registered there throws
            // KeyNotFoundException.
            var key = _keyList[clientId];

            AddUpdateAppSettings(key, dataEvent.Serialize());
        }

        /// <summary>
        ///     Read setting from previously stored configuration
        /// </summary>
        /// <param name="key">Key to read</param>
        /// <returns>Value associated with key if it exists, otherwise null</returns>
        private string ReadSetting(string key)
        {
            try
            {
                if (_settings.ContainsKey(key))
                {
                    return _settings[key];
                }

                return null;
            }
            catch (Exception)
            {
                Logger.LogError("Error reading app settings");
                return null;
            }
        }

        /// <summary>
        ///     Add or update app setting held in memory
        /// </summary>
        /// <param name="key">Key to use</param>
        /// <param name="value">Value to store</param>
        private void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                lock (_settings)
                {
                    if (_settings.ContainsKey(key))
                    {
                        _settings[key] = value;
                    }
                    else
                    {
                        _settings.Add(key, value);
                    }
                }
                // Disk writes are deferred. Each change only raises the pending count that
                // OnTimeout checks.
                StartTimer();
            }
            catch (Exception)
            {
                Logger.LogError("Error writing app settings");
            }
        }

        /// <summary>
        ///     Write current in memory settings to file
        /// </summary>
        /// <param name="backupFirst">True if a backup of the current persisted configuration should be made first</param>
        private void WriteSettingsToFile(bool backupFirst = true)
        {
            // After Stop no file is touched, which keeps writes from racing application shutdown.
            if (!IsRunning)
            {
                return;
            }

            if (backupFirst)
            {
                // Moves (not copies) the current main and .md5 files into the backup folder, so
                // the last written version survives in backup while the new one is written.
                CreateBackup(false);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };

            try
            {
                string settingsJson;
                lock (_settings)
                {
                    settingsJson = JsonSerializer.Serialize(_settings, options);
                }
                // The checksum covers the exact string written. The JSON is written before its
                // checksum, so an interruption between the two leaves a mismatch and the main file
                // is then rejected on the next start.
                var md5 = CreateMD5(settingsJson);

                WriteAndFlushToFile(_fileName, settingsJson);
                WriteAndFlushToFile(_md5FileName, md5);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Exception when writing settings to file: " + e.Message);
            }
        }

        private void WriteAndFlushToFile(string fileName, string data)
        {
            // FileMode.Create truncates any existing file. Flush(true) asks the OS to push its
            // buffers to the disk as well.
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (var sw = new StreamWriter(fileStream))
                {
                    sw.Write(data);
                    sw.Flush();
                    fileStream.Flush(true);
                }
            }
        }

        /// <summary>
        ///     Create a backup of the current in memory settings
        /// </summary>
        /// <param name="copy">Make a copy is true, otherwise rename</param>
        public void CreateBackup(bool copy = true)
        {
            try
            {
                // Copy leaves the main files in place. Move leaves them absent until
                // WriteSettingsToFile writes them again. Either way, existing backup files are
                // overwritten.
                if (copy)
                {
                    File.Copy(_fileName, _backupFileName, true);
                    File.Copy(_md5FileName, _backupMd5FileName, true);
                }
                else
                {
                    File.Move(_fileName, _backupFileName, true);
                    File.Move(_md5FileName, _backupMd5FileName, true);
                }

                // Any failure, such as a missing main file, is logged and reported through
                // SetErrorMessage rather than thrown.
                FlushFileToDisk(_backupFileName);
                FlushFileToDisk(_backupMd5FileName);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to make settings backup: " + e.Message);
                SetErrorMessage("Unable to make backup of settings",
                    "Please check security settings of file or folder: \n" + _backupFileName);
            }
        }

        private void FlushFileToDisk(string fileName)
        {
            // The file is opened read-write only so that Flush(true) can be called on it. It must
            // already exist.
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                fileStream.Flush(true);
            }
        }

        /// <summary>
        ///     Helper function to create a MD5 hash
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>MD5 hash as string</returns>
        public static string CreateMD5(string input)
        {
            // Produces 32 uppercase hex characters, two per hash byte through "X2". For example,
            // byte 0x0A becomes "0A".
            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.ASCII.GetBytes(input);
                var hashBytes = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (var i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        ///     Sets an error message
        /// </summary>
        /// <param name="title">Error title</param>
        /// <param name="message">Error message</param>
        private void SetErrorMessage(string title, string message)
        {
            // Only the first message is kept, and none are kept on a first run.
            if (_suppressErrorMessages)
            {
                return; // Do not show error messages. Used when the app is run the first time or reset (i.e. new config)
            }

            if (ErrorMessageTitle == null && ErrorMessage == null)
            {
                ErrorMessageTitle = title;
                ErrorMessage = message;
            }
        }
    }
}
