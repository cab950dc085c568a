/*
 * Copies the files of selected image and flight-plan folders to a destination and verifies the
 * copies. SetupCopy must run first. It cancels a job still running, builds a new CopyJob with
 * separate image and plan file lists, checks free space and the destination root, and opens a log
 * file there. StartCopying then copies both lists on two parallel tasks and starts per-file checks
 * on further tasks. After waiting for all of them, it sets the job's end state and writes a
 * summary to the log. Folders that fail to be created are remembered, so later files in them are
 * skipped.
 */
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using iXProcess.EventGroups;
using iXProcess.ImageChecks;
using iXProcess.UiDiskManagement;

namespace iXProcess.DiskManagement
{
    class FilesCopyManager
    {
        private readonly DiskManagementEventGroup _diskManagementEventGroup;
        private readonly object _foldersThatCannotBeCreatedLock = new object();
        /// <summary>
        /// Shared by both copy tasks, hence the lock. It is not cleared in SetupCopy, so a folder
        /// that failed once is skipped in later jobs too.
        /// </summary>
        private readonly List<string> _foldersThatCannotBeCreated = new List<string>();
        private ApplicationLog _log;
        private CancellationTokenSource _cancellationTokenSource;

        private object _checksLock = new object();
        /// <summary>
        /// Check tasks added by both copy tasks. It is not cleared between jobs, so StartCopying
        /// also waits on the already finished checks of earlier jobs.
        /// </summary>
        private List<Task> _checks = new List<Task>();

        private List<FileCopyJob> _planJobs = new List<FileCopyJob>();
        private List<FileCopyJob> _imageJobs = new List<FileCopyJob>();
        private bool _shouldDeleteAfterCopy = false;
        readonly FrameSizeImageCheck _frameSizeImageCheck;
        private CopyJob currentCopyJob;

        public FilesCopyManager(DiskManagementEventGroup diskManagementEventGroup)
        {
            _diskManagementEventGroup = diskManagementEventGroup;
            _frameSizeImageCheck = new FrameSizeImageCheck();
        }

        /// <summary>
        /// Returns the job in every case. On failure its state is Cancelled and ErrorMessage says
        /// why, so the caller must check the state before calling StartCopying.
        /// </summary>
        public CopyJob SetupCopy(IList<DestinationViewModel> imageFoldersToCopy,
            IList<DestinationViewModel> planFoldersToCopy, ManagementItem managementItem, List<string> flightPlanPath,
            IProgressBarJobGroup jobGroup)
        {
            // The progress maximum is one step per folder plus three. For example, 4 image and 2
            // plan folders give 9, and the bar is set straight to 9 when setup finishes.
            var totalProgressStepsCount = imageFoldersToCopy.Count + planFoldersToCopy.Count + 3;
            var setupProgressBar = jobGroup.AddJob("Set up copying");
            setupProgressBar.SetMax(totalProgressStepsCount);
            Logger.LogDebug("FilesCopyManager: set up copying...");
            // A job still running is marked Cancelled and its token cancelled. An exception from
            // Cancel, such as on a token source already disposed, is ignored.
            if (currentCopyJob != null && currentCopyJob.CurrentState == CopyJob.State.Running)
            {
                currentCopyJob.CurrentState = CopyJob.State.Cancelled;
                try
                {
                    _cancellationTokenSource?.Cancel();
                }
                catch (Exception _)
                {
                    // ignore
                }
            }

            // This job gets a fresh token source. The old one stays with the task StartCopying
            // gave it, which disposes it.
            _cancellationTokenSource = new CancellationTokenSource();
            _imageJobs.Clear();
            _planJobs.Clear();
            currentCopyJob = new CopyJob();

            _imageJobs = currentCopyJob.AddFilesCopyJobs(imageFoldersToCopy, FileCopyJob.Type.Image,
                setupProgressBar, managementItem, flightPlanPath);
            _planJobs = currentCopyJob.AddFilesCopyJobs(planFoldersToCopy, FileCopyJob.Type.Other, setupProgressBar,
                managementItem, flightPlanPath);

            // Free space is checked against the total size of both file lists, after both are
            // built.
            if (!PreCopyCheck(currentCopyJob))
            {
                currentCopyJob.CurrentState = CopyJob.State.Cancelled;
                currentCopyJob.ErrorMessage = "Not enough space on destination drive";
                setupProgressBar.Close();
                return currentCopyJob;
            }

            setupProgressBar.IncrementProgress();

            // Whether the frame size check runs is read from the setting here, at setup, not when
            // files are copied.
            _frameSizeImageCheck.IsSelected = _diskManagementEventGroup.CheckImageSize.Data;
            var destinationPath = _diskManagementEventGroup.DestinationRoot.Data;
            if (!CheckAndCreateFolder(destinationPath))
            {
                currentCopyJob.CurrentState = CopyJob.State.Cancelled;
                currentCopyJob.ErrorMessage = "Failed creating destination folder";
                setupProgressBar.Close();
                return currentCopyJob;
            }
            setupProgressBar.IncrementProgress();

            // The log file is named after the setup time and written to the destination root.
            var date = $"CopyFilesLog_{DateTime.Now:dd-MM-yy_HH-mm-ss}";
            _log = new ApplicationLog(date, _diskManagementEventGroup.DestinationRoot.Data, date + ".txt", false,
                false, true);

            _shouldDeleteAfterCopy = false;
            setupProgressBar.SetTextAndProgress("Finishing", totalProgressStepsCount);
            setupProgressBar.Close();
            return currentCopyJob;
        }

        public void StartCopying(IList<DestinationViewModel> imageFoldersToCopy,
            IList<DestinationViewModel> planFoldersToCopy)
        {
            Logger.LogDebug("FilesCopyManager: set up copying...");
            // The task keeps this job, its file lists, token source and log, so a copy set up
            // while it still runs or finishes is not touched by it.
            var copyJob = currentCopyJob;
            var planJobs = _planJobs;
            var imageJobs = _imageJobs;
            var cancellationTokenSource = _cancellationTokenSource;
            var log = _log;
            // Started without the token, so a job cancelled before its task runs still gets its
            // end time, its Cancelled state and its summary.
            Task.Run(() =>
            {
                var stopwatch = new Stopwatch();
                copyJob.StartTime = DateTime.Now;
                stopwatch.Start();
                // The plan and image lists copy in parallel. If the token is already cancelled
                // these tasks never start, and the resulting exception from WaitAll is swallowed.
                var planTask = Task.Run(() => { CopyFiles(planJobs); }, cancellationTokenSource.Token);
                var imageTask = Task.Run(() => { CopyFiles(imageJobs); }, cancellationTokenSource.Token);
                try
                {
                    Task.WaitAll(imageTask, planTask);
                }
                catch (Exception ex)
                {
                    // ignored
                }

                // The elapsed time covers the two copy tasks only, not the checks waited on below.
                stopwatch.Stop();

                // The copy tasks have ended here, so no more checks are added while the list is
                // waited on. Failed or cancelled checks surface as an exception that is ignored.
                lock (_checksLock)
                {
                    try
                    {
                        Task.WaitAll(_checks.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // ignored
                    }
                }

                if (_shouldDeleteAfterCopy)
                {
                    foreach (var imagesFolder in imageFoldersToCopy)
                    {
                        // For an image folder the parent of its directory is deleted, not the
                        // folder itself.
                        if (imagesFolder.Directory is ImageDirectory imageDirectory
                            && imageDirectory.DirectoryInfo.Parent != null)
                        {
                            DeleteFolder(imageDirectory.DirectoryInfo.Parent.FullName);
                        }
                    }

                    foreach (var planFolder in planFoldersToCopy)
                    {
                        DeleteFolder(planFolder.Directory.Path);
                    }
                }

                // The milliseconds are shown as seconds with three decimals, so 12345 ms is logged
                // as 12.345s.
                Logger.LogDebug($"FilesCopyManager: finished copying after {stopwatch.ElapsedMilliseconds / 1000.0:F3}s");
                copyJob.EndTime = DateTime.Now;
                // The final state depends only on cancellation: failed copies still give Done.
                copyJob.CurrentState = cancellationTokenSource.IsCancellationRequested
                    ? CopyJob.State.Cancelled
                    : CopyJob.State.Done;

                log.LogInformation("----------------------- Summary -----------------------");
                // The summary lines come from the job and follow the per-file lines in the same
                // log file.
                foreach (var summaryLine in copyJob.GetSummary())
                    log.LogInformation(summaryLine);
            }).ContinueWith(_ => { cancellationTokenSource.Dispose(); });
        }

        /// <summary>
        /// Cancelling only sets the token. Copy loops and checks stop at their next
        /// IsCancellationRequested test, while a file copy already in progress completes.
        /// </summary>
        public void CancelCurrentJob()
        {
            Logger.LogDebug("FilesCopyManager: cancelling current job...");
            // A job that has ended has its token source disposed, so only one not yet ended is
            // cancelled.
            if (currentCopyJob?.CurrentState is CopyJob.State.Created or CopyJob.State.Running)
                _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Deletes recursively. Errors are logged, not thrown, so the caller's loop over folders
        /// goes on.
        /// </summary>
        private void DeleteFolder(string path)
        {
            try
            {
                Directory.Delete(path, true);
                _log.LogInformation("Deleted " + path);
                Logger.LogDebug("FilesCopyManager: Deleted " + path);
            }
            catch (Exception ex)
            {
                _log.LogInformation("Deleted " + path + ". " + ex.Message);
                Logger.LogDebug("FilesCopyManager; failed deleting " + path + ". " + ex.Message);
            }
        }

        /// <summary>
        /// Requires the job's total size to be below 90% of the free space on the destination
        /// root's drive. For example, 100 GB free allows just under 90 GB. Any error reading the
        /// drive counts as not enough space.
        /// </summary>
        private bool PreCopyCheck(CopyJob copyJob)
        {
            try
            {
                DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(_diskManagementEventGroup.DestinationRoot.Data));
                return drive.AvailableFreeSpace * 0.9 > copyJob.CopyFilesSize;
            }
            catch (Exception ex)
            {
                Logger.LogDebug("UIDiskManagement: failed getting destination free space. " + ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Queues one task for a copied file. When the setting is on and the file is an image, it
        /// first compares source and target bytes. It then runs each selected check on the target,
        /// recording every result on the job and in both logs.
        /// </summary>
        private void RunChecksAsync(FileCopyJob job, params ImageCheck[] imageChecks)
        {
            var task = Task.Run(() =>
            {
                // A check cancelled before or during its run records no result for the skipped
                // tests.
                if (_cancellationTokenSource.IsCancellationRequested) return;

                if (_diskManagementEventGroup.CheckFileBytes.Data && job.FileType == FileCopyJob.Type.Image)
                {
                    var result = CheckFilesBytes(job.From, job.To, out var error);
                    job.AddTestResult("Check File Hash",
                        new ImageCheck.ImageCheckResult(result, error));
                    _log.LogInformation(
                        $"Files bytes compare check - {(result ? "PASSED" : "FAILED")} on {job.From} and {job.To}");
                    Logger.LogDebug(
                        $"FilesCopyManager: Files bytes compare check - {(result ? "PASSED" : "FAILED")} on {job.From} and {job.To}");
                }

                var selectedChecks = imageChecks.Where(c => c.IsSelected).ToList();
                foreach (var check in selectedChecks)
                {
                    if (_cancellationTokenSource.IsCancellationRequested) return;
                    // The check receives the token source itself, so it can test for cancellation
                    // while it runs.
                    var result = check.RunTest(job.To, _cancellationTokenSource);
                    job.AddTestResult(check.Title,
                        result);
                    _log.LogInformation($"{check.Title} - {(result.Succeed ? "PASSED" : "FAILED")} on {job.To}. {result.Error}");
                    Logger.LogDebug($"FilesCopyManager: {check.Title} on {job.To} {(result.Succeed ? "Succeed" : "Failed")}. {result.Error}");
                }
            }, _cancellationTokenSource.Token);
            AddCheckToList(task);
        }

        /// <summary>
        /// Runs on one of the two copy tasks. An exception on one file is logged and the loop goes
        /// on to the next. A folder that cannot be created skips only that file, while cancellation
        /// ends the whole list.
        /// </summary>
        private void CopyFiles(List<FileCopyJob> files)
        {
            foreach (var fileCopyJob in files)
            {
                try
                {
                    var folder = Path.GetDirectoryName(fileCopyJob.To);
                    if (!CheckAndCreateFolder(folder))
                    {
                        continue;
                    }
                    if (_cancellationTokenSource.IsCancellationRequested) return;
                    var result = CopyFile(fileCopyJob);

                    // Checks also run when the target already existed, since that also returns
                    // true. The frame size check applies to the IIQ files of an image folder only.
                    if (result)
                    {
                        RunChecksAsync(fileCopyJob, fileCopyJob.FileType == FileCopyJob.Type.Image
                            && Path.GetExtension(fileCopyJob.To).Equals(".iiq", StringComparison.OrdinalIgnoreCase)
                            ? new ImageCheck[] { _frameSizeImageCheck } : Array.Empty<ImageCheck>());
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Could not copy file: " + fileCopyJob.To + ". " + ex.Message);
                }
            }
        }

        /// <summary>
        /// An existing target is never overwritten. It counts as not needed and returns true
        /// without changing CopiedItems, so only real copies are counted.
        /// </summary>
        private bool CopyFile(FileCopyJob fileCopyJob)
        {
            try
            {
                if (File.Exists(fileCopyJob.To))
                {
                    fileCopyJob.Result = FileCopyJob.CopyResult.kFileCopyNotNeeded;
                    _log.LogInformation("Already Exists: " + fileCopyJob.To);

                    return true;
                }

                File.Copy(fileCopyJob.From, fileCopyJob.To);
                
                fileCopyJob.Result = FileCopyJob.CopyResult.kFileCopied;
                _log.LogInformation("Copied: " + fileCopyJob.From + " -> " + fileCopyJob.To);
                currentCopyJob.CopiedItems++;
            }
            catch (Exception ex)
            {
                var msg = "Error: Unable to copy file: " + fileCopyJob.From + ", " + ex.Message;
                _log.LogError(msg);
                Logger.LogWarning(msg);
                // The failed result is stored on the file job, and false keeps the checks from
                // running on it.
                fileCopyJob.Result = FileCopyJob.CopyResult.kFileCopyFailed;

                return false;
            }

            return true;
        }

        /// <summary>
        /// An existing folder returns true at once without locking. A folder already in the failed
        /// list returns false without another try. If two tasks both create the same missing
        /// folder, CreateDirectory succeeds for both, since it does nothing for an existing folder.
        /// </summary>
        private bool CheckAndCreateFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                 return true;
            }

            lock (_foldersThatCannotBeCreatedLock)
            {
                if (_foldersThatCannotBeCreated.Contains(folder))
                {
                    return false;
                }
            }

            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                var msg = "Unable to create directory: " + folder + ", " + ex.Message;
                Logger.LogWarning(msg);
                _log.LogError("Error: " + msg);
                // Later files in this folder then fail fast through the list instead of retrying
                // the creation.
                AddToBadFoldersList(folder);

                return false;
            }

            Logger.LogDebug("FilesCopyManager: created " + folder);
            return true;
        }

        private void AddToBadFoldersList(string folderPath)
        {
            lock (_foldersThatCannotBeCreatedLock)
            {
                _foldersThatCannotBeCreated.Add(folderPath);
                Logger.LogDebug("FilesCopyManager: added " + folderPath + " to cannotBeCreated");
            }
        }

        private void AddCheckToList(Task task)
        {
            lock (_checksLock)
            {
                _checks.Add(task);
            }
        }

        /// <summary>
        /// Compares the two files in 10 KB (10240-byte) blocks read side by side. It returns false
        /// at the first pair of buffers that differ and true once either read returns 0.
        /// </summary>
        private bool CheckFilesBytes(string file1, string file2, out string error)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            error = "";
            try
            {
                using (FileStream fs1 = File.Open(file1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream fs2 = File.Open(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var data1 = new byte[10 * 1024];
                    var data2 = new byte[10 * 1024];

                    int readResult1, readResult2;
                    do
                    {
                        readResult1 = fs1.Read(data1, 0, 10 * 1024);
                        readResult2 = fs2.Read(data2, 0, 10 * 1024);

                        if (!data1.SequenceEqual(data2))
                        {
                            return false;
                        }
                    } while (readResult1 != 0 && readResult2 != 0);
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                error = ex.Message;
                Logger.LogDebug("FilesCopyManager: check file hash failed " + error);
                // An error opening or reading either file makes the check fail, and its message
                // goes into error for the test result.
                return false;
            }

            sw.Stop();
            Logger.LogDebug($"FilesCopyManager: check file hash took {sw.ElapsedMilliseconds}ms");
            return true;
        }
    }
}
