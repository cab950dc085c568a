/*
 * Manages one camera's gain map folder. The live files are SerialNo.png and SerialNo.map, or one
 * such pair for each of LeftSerialNo and RightSerialNo when the camera is compound. Backups are
 * dated subfolders under Backup. The constructor creates the Backup folder if needed and loads the
 * backups whose names match the serial number. Backup copies the live files into a new folder,
 * delete removes them, and restore first backs up the live files and then overwrites them from the
 * chosen backup. Check, selection and backup selection changes are re-raised as events for the
 * owning view model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using DalveRix.Logging;

namespace iXProcess.UiGainMapGenerator
{
    internal  class CameraViewModel : PropertyChangedBase
    {
        private bool _isExpanded;
        /// <summary>
        /// Cameras start checked.
        /// </summary>
        private bool _isChecked = true;
        private bool _isSelected;
        public BindableCollection<BackupViewModel> BackupList { get; } 
            = new BindableCollection<BackupViewModel>();
        private bool _hasGainMap;
        public event Action<CameraViewModel> OnCameraGainMapDeleted;
        public event Action<CameraViewModel, bool> OnCameraCheckedChanged;
        public event Action<CameraViewModel, bool, bool> OnCameraSelectedChanged;
        public event Action<BackupViewModel, bool, bool> OnBackupSelectedChanged;
        public event Action<CameraViewModel> OnBackupRestored;

        public string Name { get; }
        public string SerialNo { get; }
        /// <summary>
        /// Folder holding the live gain map files.
        /// </summary>
        private readonly string _gainMapDirectory;
        /// <summary>
        /// Always the Backup subfolder of _gainMapDirectory.
        /// </summary>
        private readonly string _backupDirectory;

        /// <summary>
        /// True only when both a left and a right serial number are given; file operations then use
        /// those two names instead of SerialNo.
        /// </summary>
        public bool IsCompound { get; }
        public string LeftSerialNo { get; set; }
        public string RightSerialNo { get; set; }

        public CameraViewModel(string gainMapDirectory, string name, string serialNo, 
            bool hasGainMap, string leftSerialNo = null, string rightSerialNo = null)
        {
            Name = name;
            SerialNo = serialNo;
            HasGainMap = hasGainMap;
            _gainMapDirectory = gainMapDirectory;
            LeftSerialNo = leftSerialNo;
            RightSerialNo = rightSerialNo;
            IsCompound = leftSerialNo != null && rightSerialNo != null;
            _backupDirectory = Path.Combine(_gainMapDirectory, "Backup");
            // Backups are scanned only when CheckDirectories reports that both folders exist.
            if (CheckDirectories())
                FindBackups();
        }

        /// <summary>
        /// Returns false when the gain map folder is missing or the Backup folder can't be made;
        /// errors are logged, not thrown.
        /// </summary>
        private bool CheckDirectories()
        {
            try
            {
                if (!Directory.Exists(_gainMapDirectory))
                    return false;

                if (!Directory.Exists(_backupDirectory))
                {
                    Directory.CreateDirectory(_backupDirectory);
                    return Directory.Exists(_backupDirectory);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to create GainMap directories. Exception: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other file methods, this one rethrows after logging, so a failure escapes the
        /// constructor.
        /// </summary>
        private void FindBackups()
        {
            try
            {
                if (!Directory.Exists(_gainMapDirectory))
                    return;

                // Matching is a case-insensitive prefix on SerialNo followed by the "_" that
                // starts the date part of the folder name.
                string[] directories
                    = Directory.GetDirectories(_backupDirectory)
                               .Where(d => Path.GetFileName(d)
                                           .StartsWith(SerialNo + "_", StringComparison.OrdinalIgnoreCase))
                               .ToArray();

                // Each matching folder becomes an entry named after the folder; AddBackup wires
                // its selection event.
                foreach (string directory in directories)
                {
                    AddBackup(new BackupViewModel(this, 
                        name: Path.GetFileName(directory), 
                        directory: directory));
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to find backups. Exception: {e.Message}");
                throw;
            }
        }

        public void OnClick(object sender, MouseButtonEventArgs e)
        {
            // A camera without a gain map can't be selected by clicking.
            if (!HasGainMap)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsSelected = !IsSelected;
            }

        }

        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        public void OnOpenFolder()
        {
            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + _gainMapDirectory + "\"");
        }

        public void OnBackup()
        {
            BackupCurrentGainMap();
        }

        public void OnDelete()
        {
            DeleteCurrentGainMap();
        }

        /// <summary>
        /// Copies the live files into Backup\SerialNo_yyyy.MM.dd, adding _1, _2 and so on while the
        /// name is taken. If SerialNo_&lt;date&gt; and SerialNo_&lt;date&gt;_1 exist, the loop
        /// stops at SerialNo_&lt;date&gt;_2. Returns false when there is no gain map or any step
        /// fails.
        /// </summary>
        public bool BackupCurrentGainMap()
        {
            if (!HasGainMap)
                return false;

            try
            {
                DateTime now = DateTime.Now;
                string name = $"{SerialNo}_{now:yyyy.MM.dd}";
                string tmpName = name;
                string backupDir = Path.Combine(_backupDirectory, name);
                for (int i = 0; Directory.Exists(backupDir); i++)
                {
                    tmpName = name + $"_{i + 1}";
                    backupDir = Path.Combine(_backupDirectory, tmpName);
                }

                // The folder is made before the copies. If a copy then fails, the folder stays on
                // disk, no entry is added, and false is returned.
                Directory.CreateDirectory(backupDir);

                if (IsCompound)
                {
                    string gainMapFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".png");
                    string backupMapFile = Path.Combine(backupDir, LeftSerialNo + ".png");
                    string gainMFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".map");
                    string backupMFile = Path.Combine(backupDir, LeftSerialNo + ".map");
                    // Copies don't overwrite; the target folder was just created, so it starts
                    // empty.
                    File.Copy(gainMapFile, backupMapFile);
                    File.Copy(gainMFile, backupMFile);

                    gainMapFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".png");
                    backupMapFile = Path.Combine(backupDir, RightSerialNo + ".png");
                    gainMFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".map");
                    backupMFile = Path.Combine(backupDir, RightSerialNo + ".map");
                    File.Copy(gainMapFile, backupMapFile);
                    File.Copy(gainMFile, backupMFile);
                }
                else
                {
                    string gainMapFile = Path.Combine(_gainMapDirectory, SerialNo + ".png");
                    string backupMapFile = Path.Combine(backupDir, SerialNo + ".png");
                    string gainMFile = Path.Combine(_gainMapDirectory, SerialNo + ".map");
                    string backupMFile = Path.Combine(backupDir, SerialNo + ".map");
                    File.Copy(gainMapFile, backupMapFile);
                    File.Copy(gainMFile, backupMFile);
                }

                AddBackup(new BackupViewModel(this, tmpName, backupDir));
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to do a backup. Exception: {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Deletes the live files and, on success, clears HasGainMap and the selection before
        /// raising OnCameraGainMapDeleted. File.Delete does not throw for a file that is already
        /// absent.
        /// </summary>
        public bool DeleteCurrentGainMap()
        {
            if (!HasGainMap)
                return false;

            try
            {
                if (IsCompound)
                {
                    string gainMapFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".png");
                    string gainMFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".map");
                    File.Delete(gainMapFile);
                    File.Delete(gainMFile);
                    gainMapFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".png");
                    gainMFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".map");
                    File.Delete(gainMapFile);
                    File.Delete(gainMFile);
                }
                else
                {
                    string gainMapFile = Path.Combine(_gainMapDirectory, SerialNo + ".png");
                    string gainMFile = Path.Combine(_gainMapDirectory, SerialNo + ".map");
                    File.Delete(gainMapFile);
                    File.Delete(gainMFile);
                }
                HasGainMap = false;
                IsSelected = false;
                OnCameraGainMapDeleted?.Invoke(this);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to do a backup. Exception: {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Deletes the folder recursively if it exists and removes the entry even when the folder
        /// was already gone.
        /// </summary>
        public bool DeleteBackup(BackupViewModel backup)
        {
            try
            {
                if (Directory.Exists(backup.Directory))
                    Directory.Delete(backup.Directory, true);
                RemoveBackup(backup);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to delete backup {backup.Directory}. Exception: {e.Message}");
            }
            
            return false;
        }

        /// <summary>
        /// The live map is backed up first; that call returns false without a map, and its result
        /// is not checked, so the restore goes ahead. Files are copied with overwrite,
        /// OnBackupRestored is raised, and then HasGainMap is set.
        /// </summary>
        public bool RestoreBackup(BackupViewModel backup)
        {
            try
            {
                BackupCurrentGainMap();
                if (IsCompound)
                {
                    string gainMapFileBackup = Path.Combine(backup.Directory, LeftSerialNo + ".png");
                    string gainMapFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".png");
                    string gainMFileFileBackup = Path.Combine(backup.Directory, LeftSerialNo + ".map");
                    string gainMFile = Path.Combine(_gainMapDirectory, LeftSerialNo + ".map");
                    File.Copy(gainMapFileBackup, gainMapFile, true);
                    File.Copy(gainMFileFileBackup, gainMFile, true);

                    gainMapFileBackup = Path.Combine(backup.Directory, RightSerialNo + ".png");
                    gainMapFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".png");
                    gainMFileFileBackup = Path.Combine(backup.Directory, RightSerialNo + ".map");
                    gainMFile = Path.Combine(_gainMapDirectory, RightSerialNo + ".map");
                    File.Copy(gainMapFileBackup, gainMapFile, true);
                    File.Copy(gainMFileFileBackup, gainMFile, true);
                }
                else
                {
                    string gainMapFileBackup = Path.Combine(backup.Directory, SerialNo + ".png");
                    string gainMapFile = Path.Combine(_gainMapDirectory, SerialNo + ".png");
                    string gainMFileFileBackup = Path.Combine(backup.Directory, SerialNo + ".map");
                    string gainMFile = Path.Combine(_gainMapDirectory, SerialNo + ".map");
                    File.Copy(gainMapFileBackup, gainMapFile, true);
                    File.Copy(gainMFileFileBackup, gainMFile, true);
                }
            
                OnBackupRestored?.Invoke(this);
                HasGainMap = true;
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to restore GainMap from backup {backup.Directory}. Exception: {e.Message}");
            }
            
            return false;
        }

        /// <summary>
        /// Subscribes before adding so the new entry's selection is forwarded; BackupText is
        /// refreshed because the count changed.
        /// </summary>
        private void AddBackup(BackupViewModel backup)
        {
            backup.OnSelectedChanged += OnBackupSelectedChange;
            BackupList.Add(backup);
            NotifyOfPropertyChange(() => BackupText);
        }

        /// <summary>
        /// Unsubscribes so the removed entry no longer forwards selection changes.
        /// </summary>
        private void RemoveBackup(BackupViewModel backup)
        {
            backup.OnSelectedChanged -= OnBackupSelectedChange;
            BackupList.Remove(backup);
            NotifyOfPropertyChange(() => BackupText);
        }

        private void OnBackupSelectedChange(BackupViewModel backup, bool isSelected, bool ctrlKey)
        {
            OnBackupSelectedChanged?.Invoke(backup, isSelected, ctrlKey);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => Set(ref _isExpanded, value);
        }

        /// <summary>
        /// OnCameraCheckedChanged fires on every set, even when the value is unchanged.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                Set(ref _isChecked, value);
                OnCameraCheckedChanged?.Invoke(this, _isChecked);
            }
        }

        /// <summary>
        /// The event fires only on a real change, with the Ctrl state read from the keyboard at
        /// that moment.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (Set(ref _isSelected, value))
                {
                    bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                   Keyboard.IsKeyDown(Key.RightCtrl);
                    OnCameraSelectedChanged?.Invoke(this, IsSelected, ctrlKey);
                }
            }
        }
        public string GainMapText
        {
            get
            {
                if (HasGainMap)
                    return "GainMap";
                else
                    return "No GainMap";
            }
        }

        /// <summary>
        /// GainMapText is derived from this flag, so it is notified as well.
        /// </summary>
        public bool HasGainMap
        {
            get => _hasGainMap;
            set
            {
                Set(ref _hasGainMap, value);
                NotifyOfPropertyChange(() => GainMapText);
            }
        }

        /// <summary>
        /// Recomputed from BackupList, so AddBackup and RemoveBackup notify it.
        /// </summary>
        public string BackupText
        {
            get => $"Backups ({BackupList.Count})";
        }
    }
}
