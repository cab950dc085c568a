/*
 * Represents a drive in the disk tree and finds folders on it that hold IIQ images or FlightLines
 * plan files. Scan cancels any earlier scan of the same drive and clears the children. A
 * background task then searches the folders in parallel down to the requested depth. The found
 * folders are added as children on the UI dispatcher, sorted by title. Folders that deny access
 * are added to a shared exclusion list, so any later check of a path containing that text skips
 * the folder.
 */
using iXProcess.EventGroups;
using iXProcess.UiDiskManagement;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using P1WindowsFoundation.KeyboardManager;
using Caliburn.Micro;
using P1WindowsFoundation.UiProgressBarDialog;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace iXProcess.DiskManagement
{
    class DiskDrive : DiskTreeViewItem
    {
        private DriveInfo _driveInfo;

        private readonly Action<DiskTreeViewItem> _directoryDelegate;
        private readonly IWindowManager _windowManager;
        private readonly IPreviewKeyboardHandler _keyboardHandler;
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Holds the token set by the scan task, so the parallel recursion can check for
        /// cancellation without passing the token along.
        /// </summary>
        private readonly AsyncLocal<CancellationToken> _scanToken = new AsyncLocal<CancellationToken>();

        /// <summary>
        /// Converts bytes to decimal gigabytes and rounds to whole numbers; for example,
        /// 500,107,862,016 bytes shows as 500.
        /// </summary>
        double AvailableFreeSpace => Math.Round(_driveInfo.AvailableFreeSpace * 1e-9, 0);

        double TotalSize => Math.Round(_driveInfo.TotalSize * 1e-9, 0);

        private int _maxLevel = 3;

        private readonly object _excludedFoldersLock = new object();
        private List<string> _excludedFolders = new List<string>();

        public DiskDrive(DriveInfo driveInfo,
            Action<DiskTreeViewItem> directoryDelegate,
            DiskManagementEventGroup diskManagementEventGroup,
            IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, Dispatcher dispatcher)
            : base(driveInfo.Name, driveInfo.Name, DirectoryType.Disk, diskManagementEventGroup)
        {
            _driveInfo = driveInfo;
            _directoryDelegate = directoryDelegate;
            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
            _dispatcher = dispatcher;

            // Exclusions match as case-sensitive substrings of the full path, so both spellings
            // are listed to catch recycle-bin folders.
            _excludedFolders.Add("RECYCLE");
            _excludedFolders.Add("Recycle");

            Info = $"{AvailableFreeSpace:F0} GB free of {TotalSize:F0} GB";
        }

        public void Scan(int scanDepth, System.Windows.Threading.Dispatcher dispatcher, IProgressBarJobGroup jobGroup = null)
        {
            Logger.LogDebug($"DiskDrive {Title} - start scanning");

            try
            {
                // The catch also absorbs the exception raised when the earlier source was already
                // disposed by its own continuation.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource?.Cancel();
                    Logger.LogDebug($"DiskDrive {Title} - cancelled scanning");
                }
                    
            }
            catch (Exception) {}

            var cts = new CancellationTokenSource();
            _cancellationTokenSource = cts;

            if (jobGroup == null)
            {
                jobGroup = MultiProgressBar.Create("Scan Drives");
            }

            var progress = jobGroup.AddJob("Scanning " + this.Title + " drive");
            // The bar advances by one for each folder found and is set to its maximum of 50 when
            // the scan ends.
            progress.SetMax(50);

            // The clear runs at once on the calling thread, before the background search starts.
            Children.Clear();

            Task.Run(() =>
            {
                _maxLevel = scanDepth;
                _scanToken.Value = cts.Token;

                var dirs = _driveInfo.RootDirectory.GetDirectories();

                var itemsFound = new List<DiskTreeViewItem>();

                var sw = new Stopwatch();
                sw.Start();
                FindRelevantDirectoriesRecursive(0, dirs, itemsFound, progress, dispatcher);
                sw.Stop();

                // Children are changed on the application's UI dispatcher. The result is dropped
                // if this scan was cancelled meanwhile, so a newer scan's children are not mixed
                // with older results.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (cts.Token.IsCancellationRequested)
                        return;
                    foreach (var item in itemsFound.OrderBy(i => i.Title))
                    {
                        Children.Add(item);
                    }
                }));

                Logger.LogDebug($"DiskDrive {Title} - finished scanning after {sw.ElapsedMilliseconds}ms");

                progress.SetProgress(50);
                progress.Close();
            }, cts.Token).ContinueWith(_ =>
            {
                // Disposes this scan's own source when the task ends; a newer scan may already
                // have replaced the field with its own source.
                cts.Dispose();
                // The continuation runs whether the task finished or was cancelled, so the job
                // group is always marked done.
                jobGroup.Done();
            });
        }

        private void FindRelevantDirectoriesRecursive(int level, DirectoryInfo[] dirs,
            List<DiskTreeViewItem> itemsFound, IProgressBar progress, Dispatcher dispatcher)
        {
            // Root folders are passed in at level 0, so a scan depth of 3 examines folders four
            // levels below the drive root.
            if (level > _maxLevel)
                return;

            Parallel.ForEach(dirs, (dir) =>
            {
                if (_scanToken.Value.IsCancellationRequested)
                    return;

                if (!IsAccessible(dir))
                    return;

                if (IsExcludedFolder(dir))
                    return;

                try
                {
                    // The image check comes before the plan check. A folder that matches either
                    // check is added and its subfolders are not searched.
                    if (IsImageDir(dir))
                    {
                        int count;
                        lock (itemsFound)
                        {
                            itemsFound.Add(new ImageDirectory(dir, _directoryDelegate, _diskManagementEventGroup));
                            count = itemsFound.Count;
                        }
                        // The count is read inside the lock, so each progress message reflects the
                        // list size right after this folder was added.
                        progress.UpdateProgress(1, $"Scanning {this.Title} drive. items found: {count}");
                    }
                    else if (IsPlanDir(dir))
                    {
                        int count;
                        lock (itemsFound)
                        {
                            itemsFound.Add(new PlanDirectory(dir, _directoryDelegate, _diskManagementEventGroup));
                            count = itemsFound.Count;
                        }
                        progress.UpdateProgress(1, $"Scanning {this.Title} drive. items found: {count}");
                    }
                    else
                    {
                        FindRelevantDirectoriesRecursive(level + 1, dir.GetDirectories(), itemsFound, progress, dispatcher);
                    }
                }
                catch (UnauthorizedAccessException ea)
                {
                    // Only access-denied errors add the folder to the exclusions; other errors are
                    // logged and the folder is retried on the next scan.
                    AddExcludedFolderPath(dir.FullName);
                    Logger.LogWarning($"DiskDrive: couldn't search in {dir}. added to excluded folders {ea.Message}");
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"DiskDrive: couldn't search in {dir}. {e.Message}");
                }
            });
        }

        private void AddExcludedFolderPath(string folder)
        {
            lock (_excludedFoldersLock)
            {
                _excludedFolders.Add(folder);
            }
        }

        private bool IsExcludedFolder(DirectoryInfo dir)
        {
            lock (_excludedFoldersLock)
            {
                return _excludedFolders.Any(f => dir.FullName.Contains(f));
            }
        }

        private bool IsAccessible(DirectoryInfo dir)
        {
            lock (_excludedFoldersLock)
            {
                // Any folder marked hidden or system is skipped without being searched.
                if (dir.Attributes.HasFlag(FileAttributes.System) || dir.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    return false;
                }
                return true;
            }
        }

        internal static bool IsImageDir(DirectoryInfo directory)
        {
            try
            {
                var files = directory.GetFiles();
                // Only the exact extensions ".IIQ" and ".iiq" count, so a mixed-case extension is
                // not recognised. Listing errors make the folder count as not an image folder.
                return files.Length != 0 && files.Any(file => ((file.Extension == ".IIQ") || (file.Extension == ".iiq")));
            }
            catch (Exception e)
            {
                Logger.LogWarning("Diskdrive IsImageDir exception: " + e.Message);
                return false;
            }
        }
        internal static bool IsPlanDir(DirectoryInfo directory)
        {
            try
            {
                var files = directory.GetFiles();
                // A folder counts as a plan folder when any file name contains "FlightLines",
                // matched case-sensitively. Listing errors are logged and return false.
                return files.Length != 0 && files.Any(file => file.Name.Contains("FlightLines"));
            }
            catch (Exception e)
            {
                Logger.LogWarning("DiskDrive IsPlanDir exception: " + e.Message);
            }
            return false;
        }
    }
}
