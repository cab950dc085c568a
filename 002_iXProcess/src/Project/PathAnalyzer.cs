/*
 * Builds, on a background task, a map from each project image's UniqueID to a raw file found on
 * disk. It scans the search folders for IIQ files and keys them by file name, adding the parent
 * folder when names clash. It then looks up each image's logged raw path, plus the second part for
 * compound images. Afterwards it compares serial numbers from one capture point per mission with
 * the metadata of the opened files. Only then does it set IsAnalyzed and raise Completed on the
 * constructing thread. StartAnalysis, StopAnalysis and the SetPathTo methods coordinate through
 * _task and _tokenSource.
 */
using ImageEngine.Contract;
using iXProcess.Utils;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiMessageBox;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXProcess.Project
{
    /// <summary>
    /// Class PathAnalyzer - searches for and maps missing paths from iXProcess project.
    ///                      Relevant for IIQ and debug image information.
    ///                      By default it searches for IIQ information
    ///                      When searching for custom images, it looks for UniqueId with 'l'/'r' ending (left/right images)
    ///                        and maps it to <uniqueid>_cal.tif
    /// </summary>
    internal class PathAnalyzer
    {
        /// <summary>
        /// Supplies the mission tree for the serial check, the project log for warnings and the
        /// folder for the duplicate list.
        /// </summary>
        private ProjectManager _projectManager;

        /// <summary>
        /// Registered with Terminator while it is current; a new one replaces it on every start.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// The latest analysis continuation. The SetPathTo methods refuse edits while it is
        /// incomplete, and StartAnalysisAsync awaits it.
        /// </summary>
        private Task _task;
        public event Action Completed;

        /// <summary>
        /// The values are matched one by one; each ImageData.UniqueID becomes the key in the path
        /// maps.
        /// </summary>
        private Dictionary<string, ImageData> _imageList;

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the constructing thread, so Completed handlers
        /// run on that thread.
        /// </summary>
        private Dispatcher _uiDispatcher;

        private DataEvent<bool> _isPathAnalyzed;
        /// <summary>
        /// Both DataEvents are owned by the caller, which can observe them. The constructor and
        /// each run reset them.
        /// </summary>
        private DataEvent<bool> _isPathsAnalysisOnProgress;

        /// <summary>
        /// A list that is empty, or that holds only empty strings, counts as valid without any
        /// scan, so every image then ends up failed.
        /// </summary>
        private List<string> _searchPathList = new List<string>();

        /// <summary>
        /// A lazily filled cache for GetCameraFolders, cleared only by UpdatePathsToRawFiles.
        /// </summary>
        private HashSet<string> _cameraFolders = new HashSet<string>();
        /// <summary>
        /// Empty until a run fills it. A run that finds no compound images sets it to null, which
        /// IsCompoundImage reads as "none".
        /// </summary>
        private List<string> _compoundImageList = new List<string>();

        /// <summary>
        /// Maps a UniqueID to the found path. A run overwrites or removes entries for the images it
        /// checks. Entries for IDs no longer in the image list stay.
        /// </summary>
        private Dictionary<string, string> _pathToLeftRawFileList = new Dictionary<string, string>();
        private Dictionary<string, string> _pathToRightRawFileList = new Dictionary<string, string>();

        /// <summary>
        /// Changes only how GetFileNameFromPath turns a path into a lookup key.
        /// </summary>
        private Mode _mode;
        public bool IsAnalyzed => _isPathAnalyzed.Data;

        /// <summary>
        /// A compound image adds two to the image count and one to either OK or failed for each
        /// part.
        /// </summary>
        private int _noOfImages;
        public int NoOfImages { get { return _noOfImages; } }
        private int _noOfImagesFailed;
        public int NoOfImagesFailed { get { return _noOfImagesFailed; } }
        private int _noOfImagesOK;
        public int NoOfImagesOK { get { return _noOfImagesOK; } }

        public enum Mode
        {
            LookingForIIQFiles,
            CustomFiles
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectManager">ProjectManager object</param>
        /// <param name="imageList">List of all images for the project</param>
        /// <param name="searchPathList">Paths to search for IIQ files</param>
        /// <param name="isPathAnalyzed">DataEvent trigged when analysis is done</param>
        /// <param name="IsPathsAnalysisOnProgress">DataEvent indicating whether analysis is ongoing or not</param>
        /// <param name="startAnalysis">Start analyzing right away true/false</param>
        /// <param name="mode">Search mode LookingForIIQFiles or CustomFiles</param>
        public PathAnalyzer(ProjectManager projectManager, Dictionary<string, ImageData> imageList,
            List<string> searchPathList, DataEvent<bool> isPathAnalyzed, DataEvent<bool> IsPathsAnalysisOnProgress,
            bool startAnalysis, Mode mode = Mode.LookingForIIQFiles)
        {
            _projectManager = projectManager;
            _searchPathList = searchPathList;
            _imageList = imageList;
            // The DataEvents are shared references, so writing Data here is seen by their other
            // holders.
            _isPathAnalyzed = isPathAnalyzed;
            _isPathAnalyzed.Data = false;
            _isPathsAnalysisOnProgress = IsPathsAnalysisOnProgress;
            _isPathsAnalysisOnProgress.Data = false;
            // Must run on the UI thread for Completed to be raised there.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _mode = mode;
            if (startAnalysis)
            {
                StartAnalysis();
            }
        }

        /// <summary>
        /// Starts analysis as a background job which emits an event upon completion
        /// </summary>
        public void StartAnalysis()
        {
            // A task that has not completed, whether running or still waiting to run, blocks a
            // restart; after a stop, the new job starts once the cancelled one has wound down.
            if (_task != null && !_task.IsCompleted && !_tokenSource.IsCancellationRequested)
            {
                Logger.LogInformation("Task is already running");
                return;
            }
            // The previous source is unregistered before a fresh one takes its place, so
            // Terminator only holds the current job's source.
            Terminator.RemoveCancelJob(_tokenSource);
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            Terminator.AddCancelJob(_tokenSource);
            // The continuation runs AnalyzeImages on the thread pool after the previous task ends,
            // whatever that task's outcome. The first run chains onto a completed task. If the
            // token is cancelled first, the continuation is cancelled instead of running.
            _task = (_task ?? Task.CompletedTask).ContinueWith(_ => { AnalyzeImages(token); }, token, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        public async Task StartAnalysisAsync()
        {
            // If StartAnalysis returned early because a job is running, this awaits that job. A
            // cancelled continuation makes the await throw TaskCanceledException.
            StartAnalysis();
            await _task;
        }

        /// <summary>
        /// Stop the analysis job if running
        /// </summary>
        public void StopAnalysis()
        {
            Logger.LogDebug("Stop looking for IIQ files");
            // Only signals the token. The job notices it at its next per-image check and exits
            // through the OperationCanceledException handler.
            if (_tokenSource != null && !_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
                // _task is kept, so the SetPathTo* methods and a new analysis wait until the
                // cancelled job has wound down.
            }
        }

        private void AnalyzeImages(CancellationToken cancellation)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ScopedActivity activity = new ScopedActivity("Looking for IIQ files...");
            try
            {
                _isPathAnalyzed.Data = false;
                _isPathsAnalysisOnProgress.Data = true;
                // Keys are file names, or "Folder\name" once a name has been seen in more than one
                // folder. Values are full paths.
                Dictionary<string, string> fileNameToPath = new Dictionary<string, string>();

                List<string> duplicateList = new List<string>();
                bool ok = false;
                // All on an empty list is true, so no search paths at all also takes this branch.
                if (_searchPathList.All(i => i == ""))
                {
                    ok = true;
                }
                else
                {
                    List<string> cleanSearchPathList = new List<string>();
                    int doubleEntries = 0;

                    // Paths are compared as exact strings. The first occurrence is kept, and later
                    // ones are only counted.
                    foreach (string searchPath in _searchPathList)
                    {
                        if (!cleanSearchPathList.Contains(searchPath))
                        {
                            cleanSearchPathList.Add(searchPath);
                        }
                        else
                        {
                            doubleEntries++;
                        }
                    }

                    if (doubleEntries > 0)
                    {
                        PopupMessage.Show(ActionButton.Ok, "Locating IIQs", "Search paths for IIQ files contains the same folder multiple times\nThis can be fixed in Project Properties");
                    }

                    foreach (string searchPath in cleanSearchPathList)
                    {

                        if (Directory.Exists(searchPath))
                        {
                            // GetFiles is lazy, so directories are listed while this loop consumes
                            // them. The scan itself does not check the cancellation token.
                            foreach (var item in GetFiles(searchPath, "*.IIQ"))
                            {
                                string fileName = GetFileNameFromPath(item);

                                // Contains is a substring test. For example, C:\X\A\img1.IIQ is
                                // stored as "img1.IIQ". When C:\X\B\img1.IIQ arrives, the first
                                // entry is re-keyed to "A\img1.IIQ" and the new one becomes
                                // "B\img1.IIQ".
                                if (fileNameToPath.Keys.Any(i => i.Contains(fileName)))
                                {
                                    if (fileNameToPath.ContainsKey(fileName))
                                    {
                                        string path = fileNameToPath[fileName];
                                        string newName = GetFileNameAndLastFolderFromPath(path);
                                        fileNameToPath.Remove(fileName);
                                        fileNameToPath.TryAdd(newName, path);
                                    }
                                    fileName = GetFileNameAndLastFolderFromPath(item);
                                }

                                // The key still clashes, for example a second ...\A\img1.IIQ under
                                // another root. An entry under NotInPlan or Excluded gives way to
                                // the new file. A new file in those folders is dropped. Two
                                // regular files are both recorded as duplicates, and the first
                                // stays mapped.
                                if (!fileNameToPath.TryAdd(fileName, item))
                                {
                                    string dbPath = fileNameToPath[fileName];
                                    if (dbPath.Contains(@"\NotInPlan\") || dbPath.Contains(@"\Excluded\"))
                                    {
                                        fileNameToPath[fileName] = item;
                                    }
                                    else if (!item.Contains(@"\NotInPlan\") && !item.Contains(@"\Excluded\"))
                                    {
                                        if (!duplicateList.Contains(fileNameToPath[fileName]))
                                        {
                                            duplicateList.Add(fileNameToPath[fileName]);
                                        }
                                        if (!duplicateList.Contains(item))
                                        {
                                            duplicateList.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Search paths that yield no IIQ file fail the run.
                    ok = fileNameToPath.Count > 0;
                }

                if (!ok)
                {
                    // Returning here leaves IsAnalyzed false and does not raise Completed.
                    ActivityMonitor.Status("No valid IIQ file search path!");
                    _isPathsAnalysisOnProgress.Data = false;
                    return;
                }

                var duplicateNameList = new List<string>();
                if (duplicateList.Count > 0)
                {
                    // Distinct file names only, so one name found in three folders counts once.
                    duplicateNameList = duplicateList.Select(i => Path.GetFileName(i)).Distinct().ToList();
                    ActivityMonitor.Status($"Searching for IIQ files, {duplicateNameList.Count()} duplicate file names found");
                }

                Logger.LogDebug($"{fileNameToPath.Count} IIQ files found");

                // Counters restart on each run. The path maps are not cleared, but each image's
                // entry is rewritten or removed below.
                _noOfImages = 0;
                _noOfImagesOK = 0;
                _noOfImagesFailed = 0;
                _compoundImageList = new List<string>();

                foreach (var image in _imageList.Values)
                {
                    _noOfImages++;
                    LoggedImage loggedImage = image.LoggedImage;
                    // For a non-compound path, masterPath is the logged path itself.
                    bool isCompoundImage = IsCompoundImagePath(loggedImage.RawFilePath, out string masterPath, out string slavePath);
                    string fileName = GetFileNameFromPath(masterPath);

                    // Several keys hold this name, so the logged path's last folder picks one. For
                    // example, logged ...\B\img1.IIQ with keys "A\img1.IIQ" and "B\img1.IIQ"
                    // becomes "B\img1.IIQ". With no folder match, GetFolder(null) gives null and
                    // the bare name is tried.
                    if (fileNameToPath.Keys.Count(i => i.Contains(fileName)) > 1)
                    {
                        string folder = GetFolder(masterPath);
                        var option1List = fileNameToPath.Keys.Where(i => i.Contains(fileName)).ToList();
                        string newFolder = GetFolder(option1List.FirstOrDefault(i => i.Contains(folder)));
                        fileName = newFolder == null ? fileName : Path.Combine(newFolder, fileName);
                    }

                    // Remove then Add makes the entry reflect this run's result, overwriting any
                    // earlier path.
                    if (fileNameToPath.TryGetValue(fileName, out var path))
                    {
                        if (_pathToLeftRawFileList.ContainsKey(image.UniqueID))
                        {
                            _pathToLeftRawFileList.Remove(image.UniqueID);
                        }
                        _pathToLeftRawFileList.Add(image.UniqueID, path);
                        _noOfImagesOK++;
                    }
                    else
                    {
                        // A miss also drops a path mapped by an earlier run or set through
                        // SetPathToLeftRawFile.
                        if (_pathToLeftRawFileList.ContainsKey(image.UniqueID))
                        {
                            _pathToLeftRawFileList.Remove(image.UniqueID);
                        }
                        _noOfImagesFailed++;
                    }

                    if (isCompoundImage)
                    {
                        // Recorded so IsCompoundImage can answer from the list, without parsing
                        // the logged path again.
                        _compoundImageList.Add(image.UniqueID);
                        _noOfImages++;

                        // The second part goes through the same lookup, using the folder from
                        // masterPath.
                        fileName = GetFileNameFromPath(slavePath);
                        if (fileNameToPath.Keys.Count(i => i.Contains(fileName)) > 1)
                        {
                            string folder = GetFolder(masterPath);
                            var option1List = fileNameToPath.Keys.Where(i => i.Contains(fileName)).ToList();
                            string option1 = GetFolder(option1List.FirstOrDefault(i => i.Contains(folder)));
                            fileName = option1 == null ? fileName : Path.Combine(option1, fileName);
                        }

                        // The second part's result goes to the right-file map and the counters,
                        // independently of the first part's result.
                        if (fileNameToPath.TryGetValue(fileName, out path))
                        {
                            if (_pathToRightRawFileList.ContainsKey(image.UniqueID))
                            {
                                _pathToRightRawFileList.Remove(image.UniqueID);
                            }
                            _pathToRightRawFileList.Add(image.UniqueID, path);
                            _noOfImagesOK++;
                        }
                        else
                        {
                            if (_pathToRightRawFileList.ContainsKey(image.UniqueID))
                            {
                                _pathToRightRawFileList.Remove(image.UniqueID);
                            }
                            _noOfImagesFailed++;
                        }
                    }

                    // A status update whenever the running count is a multiple of 10000.
                    if (_noOfImages % 10000 == 0)
                    {
                        ActivityMonitor.Status($"Searched for {_noOfImages} files, {_noOfImagesOK} found");
                    }

                    // Checked once per image. A cancel leaves the maps partly updated and
                    // IsAnalyzed false.
                    cancellation.ThrowIfCancellationRequested();
                }

                // Check serial numbers
                var serialInfo = new Dictionary<string, string>();
                foreach (var mission in _projectManager.FullSet.Missions)
                {
                    // For each mission, only the capture point with the most images is opened,
                    // which limits how many raw files are read. A mission with no capture points
                    // makes MaxBy return null and is skipped.
                    var largestCapturePoint = mission.Lines.Values.SelectMany(i => i.CapturePoints.Values).ToList().MaxBy(i => i.Images.Count);
                    if (largestCapturePoint == null)
                    {
                        continue;
                    }
                    foreach (var image in largestCapturePoint.Images.Values)
                    {
                        // Only the left path is opened. A compound image is checked by its system
                        // serial number, and any other image by its camera serial number.
                        var rawPath = PathToLeftRawFile(image.UniqueID);
                        if (!string.IsNullOrEmpty(rawPath))
                        {
                            var img = EntryPoint.CreateImage(rawPath);
                            if (img != null)
                            {
                                var sn = "";
                                if (IsCompoundImage(image.UniqueID))
                                {
                                    sn = img.Metadata.SystemSerialNumber;
                                }
                                else
                                {
                                    sn = img.Metadata.CameraSerialNo;
                                }
                                if (sn != image.CameraSerialNo)
                                {
                                    // TryAdd keeps the first mismatching metadata value per logged
                                    // serial, so each serial is reported once.
                                    serialInfo.TryAdd(image.CameraSerialNo, sn);
                                }
                            }
                        }
                    }
                }

                if (serialInfo.Any())
                {
                    string messageContent = "";
                    // Each entry adds one sentence pairing the metadata serial with the logged
                    // serial.
                    foreach (var item in serialInfo)
                    {
                        messageContent += $"Metadata serial number: {item.Value} does not match {item.Key} from ImageLog.txt";
                    }
                    _projectManager.ProjectLog.Add(LogEntry.Warning("PathAnalyzer", "One or more serial number from IIQ metadata does not match the serial numbers in ImageLog.txt", messageContent));
                    PopupMessage.Show(ActionButton.Ok, "Checking serial numbers", "One or more serial number from IIQ metadata does not match the serial numbers in ImageLog.txt.\n" + messageContent);
                }

                if (_compoundImageList.Count == 0)
                {
                    // Null marks a finished run without compound images, so IsCompoundImage
                    // returns false at once.
                    _compoundImageList = null;
                }

                ActivityMonitor.Status($"Searched for {_noOfImages} files, {_noOfImagesOK} found");

                // Completed is raised on the UI thread, and this blocks until the handlers return.
                // IsAnalyzed becomes true before that.
                _isPathAnalyzed.Data = true;
                _uiDispatcher.Invoke(() => { Completed?.Invoke(); });

                Logger.LogDebug($"Analyzed paths for {_noOfImages} in {sw.ElapsedMilliseconds}ms");
                Logger.LogInformation($"Images: {NoOfImages}");
                Logger.LogInformation($"OK:     {NoOfImagesOK}");
                Logger.LogInformation($"Failed: {NoOfImagesFailed}");

                if (NoOfImagesFailed > 0)
                {
                    // Also written to the project log, so the count of missing images outlives the
                    // session.
                    _projectManager.ProjectLog.Add(LogEntry.Warning("PathAnalyzer", $"Could not find {NoOfImagesFailed} out of {NoOfImages} images", ""));
                }

                if (duplicateList.Count > 0)
                {
                    // The Yes callback writes the duplicate paths to a file in the project folder.
                    PopupMessage.ShowYesNo(ActionButton.Ok, "Locating IIQ files", $"{duplicateNameList.Count()} IIQ files found in multiple locations\nOnly the first found will be used!\n\nDo you want to create a list of the affected images?", () => CreateListOfDuplicates(duplicateList));
                }
            }
            catch (OperationCanceledException)
            {
                // Reached through ThrowIfCancellationRequested; the activity is marked as
                // cancelled rather than finished.
                activity?.Cancel();
                Logger.LogDebug($"Search for IIQ files cancelled");
            }
            catch (Exception e)
            {
                // Any other failure is only logged. IsAnalyzed stays false unless the failure
                // comes after it was set.
                Logger.LogWarning("Exception during search for IIQ files: " + e.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return for missing search paths.
                _isPathsAnalysisOnProgress.Data = false;
            }
            activity.Dispose();
            sw.Stop();

            Logger.LogDebug($"AnalyzeImages took {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Walks the tree breadth-first with a queue and yields matches per directory. A directory
        /// that cannot be listed is logged and skipped, along with its subdirectories. With a
        /// three-letter extension, Directory.GetFiles also matches longer extensions that start
        /// with it.
        /// </summary>
        private IEnumerable<string> GetFiles(string path, string pattern)
        {
            var queue = new Queue<string>();
            queue.Enqueue(path);
            while (queue.Count > 0)
            {
                path = queue.Dequeue();
                try
                {
                    foreach (string subDir in Directory.GetDirectories(path))
                    {
                        queue.Enqueue(subDir);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Exception during search for IIQ files: " + ex.Message);
                }
                string[] files = null;
                try
                {
                    files = Directory.GetFiles(path, pattern);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Exception during search for IIQ files: " + ex.Message);
                }
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        yield return files[i];
                    }
                }
            }
        }

        private void CreateListOfDuplicates(List<string> duplicateList)
        {
            // A copy of the list is written, not the caller's list itself.
            List<string> duplicateListStr = new List<string>();
            foreach (var item in duplicateList)
            {
                duplicateListStr.Add(item);
            }

            // An empty string from CreateProjectFolder means there is no folder to write into.
            var projectFolder = _projectManager.CreateProjectFolder();
            if (projectFolder == "")
            {
                PopupMessage.Show(ActionButton.Ok, "Locate IIQs", "Save duplicate list failed.\nNo project folder found");
                return;
            }
            // Day, month and time with no year, for example DuplicateIIQList_05-03_14-22-09.txt.
            var timestamp = DateTime.Now.ToString("dd-MM_HH-mm-ss");
            var logfile = projectFolder + "\\DuplicateIIQList_" + timestamp + ".txt"; ;
            try
            {
                File.WriteAllLines(logfile, duplicateListStr);
            }
            catch (Exception ex)
            {
                PopupMessage.Show(ActionButton.Ok, "Locate IIQs", "Save to " + logfile + " failed.\n" + ex.Message);
            }

            string command = "/select, \"" + logfile + "\"";
            // The /select switch opens Explorer with the file highlighted.
            Process.Start("explorer.exe", command);
        }

        /// <summary>
        /// Determine if a given path is a path to a compound image or a single/split image
        /// </summary>
        /// <param name="path"></param>
        /// <param name="masterPath">out: when path is a compound image, set to the master part path, otherwise the input path</param>
        /// <param name="slavePath">out: when path is a compound image, set to the slave part path, otherwise empty</param>
        /// <returns>True - compound image path, False - single image path</returns>
        private bool IsCompoundImagePath(string path, out string masterPath, out string slavePath)
        {
            if (EntryPoint.IsCompoundImagePath(path, out masterPath, out slavePath))
            {
                return true;
            }

            // Overwrites the master output, so callers always get a usable master path.
            masterPath = path;
            return false;
        }

        private string GetFolder(string path)
        {
            // Gives the last folder name, for example "B" for C:\X\B\img1.IIQ. A null path gives
            // null.
            return Path.GetFileName(Path.GetDirectoryName(path));
        }
        private string GetFileNameAndLastFolderFromPath(string path)
        {
            var nameFromFile = Path.GetFileName(path);
            var parentFolder = Path.GetFileName(Path.GetDirectoryName(path));
            // For example, C:\X\B\img1.IIQ gives "B\img1.IIQ", which is the disambiguated key form
            // used in the scan.
            return Path.Combine(parentFolder, nameFromFile);
        }
        private string GetFileNameFromPath(string path)
        {
            // Applied both to found files and to logged paths, so both sides of the lookup produce
            // keys in the same form.
            if (_mode == Mode.LookingForIIQFiles)
            {
                return Path.GetFileName(path);
            }
            else
            {
                // In custom mode, IMG_0012L.iiq becomes "img_0012l", then "img_0012", and the key
                // is "img_0012_cal.tif". An empty file name makes the index -1 throw.
                var pathToSearch = Path.GetFileNameWithoutExtension(path).ToLower();
                // Remove ending 'L' or 'R'
                int pathLen = pathToSearch.Length;
                if (pathToSearch[pathLen - 1] == 'l' || pathToSearch[pathLen - 1] == 'r')
                {
                    pathToSearch = pathToSearch.Substring(0, pathToSearch.Length - 1);
                }

                pathToSearch += "_cal.tif";

                return pathToSearch;
            }
        }

        /// <summary>
        /// Returns a path to the left raw image file for an image, null if it's not found
        /// </summary>
        /// <param name="uniqueId">unique id for image used in images dictionary</param>
        /// <returns></returns>
        public string PathToLeftRawFile(string uniqueId)
        {
            // A null ID, or an ID not found or never analysed, gives null.
            if (uniqueId != null && _pathToLeftRawFileList.ContainsKey(uniqueId))
            {
                return _pathToLeftRawFileList[uniqueId];
            }
            return null;
        }

        /// <summary>
        /// Returns a path to the right raw image file for a compound image, null if it's not found
        /// </summary>
        /// <param name="uniqueId">unique id for image used in images dictionary</param>
        /// <returns></returns>
        public string PathToRightRawFile(string uniqueId)
        {
            if (uniqueId != null && _pathToRightRawFileList.ContainsKey(uniqueId))
            {
                return _pathToRightRawFileList[uniqueId];
            }
            return null;
        }

        /// <summary>
        /// Returns a boolean indicating whether an existing image is a compound image or not
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        public bool IsCompoundImage(string uniqueId)
        {
            // Null means a run found no compound images. Empty means no run has filled the list
            // yet, so the logged raw path in FullSet decides. That lookup throws for an unknown
            // ID.
            if (_compoundImageList == null) return false;
            if (_compoundImageList.Count == 0)
            {
                return EntryPoint.IsCompoundImagePath(_projectManager.FullSet.Images[uniqueId].LoggedImage.RawFilePath, out string _, out string _);
            }
            else
            {
                return _compoundImageList.Contains(uniqueId);
            }
        }

        /// <summary>
        /// Corrects path for left raw file
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="path">new path for left raw file</param>
        /// <returns>True if update succeeded</returns>
        public bool SetPathToLeftRawFile(string uniqueId, string path)
        {
            // Edits are refused while a job may still rewrite the map. Only an ID that already has
            // a path can be corrected.
            if ((_task != null)&&(!_task.IsCompleted))
            {
                return false;
            }
            if (_pathToLeftRawFileList.ContainsKey(uniqueId))
            {
                _pathToLeftRawFileList[uniqueId] = path;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Corrects path for right raw file
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="path">new path for right raw file</param>
        /// <returns>True if update succeeded</returns>
        public bool SetPathToRightRawFile(string uniqueId, string path)
        {
            // Same rule as for the left map: no edit while the task is incomplete, and only
            // existing IDs are replaced.
            if ((_task != null) && (!_task.IsCompleted))
            {
                return false;
            }
            if (_pathToRightRawFileList.ContainsKey(uniqueId))
            {
                _pathToRightRawFileList[uniqueId] = path;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a list of all folders where raw files for project reside
        /// </summary>
        /// <returns>List of folder strings</returns>
        public List<string> GetCameraFolders()
        {
            var returnList = new List<string>();

            // IsAnalyzed is set only by a run that got through matching and the serial check.
            if (!_isPathAnalyzed.Data)
            {
                Logger.LogDebug($"GetCamerasFolders called before project is analyzed");
                return returnList;
            }

            // Built once from both maps and reused until UpdatePathsToRawFiles clears it. Paths
            // set later through the SetPathTo methods do not change it.
            if (_cameraFolders.Count == 0)
            {
                foreach (var item in _pathToLeftRawFileList.Values)
                {
                    string folder = Path.GetDirectoryName(item);
                    if (!_cameraFolders.Contains(folder))
                    {
                        _cameraFolders.Add(folder);
                    }
                }

                foreach (var item in _pathToRightRawFileList.Values)
                {
                    string folder = Path.GetDirectoryName(item);
                    if (!_cameraFolders.Contains(folder))
                    {
                        _cameraFolders.Add(folder);
                    }
                }
            }

            // A copy of the cache, so callers cannot alter it; its order is not defined.
            return _cameraFolders.ToList();
        }

        /// <summary>
        /// Restart path analysis for searching in new paths
        /// </summary>
        /// <param name="searchPathList">Paths to search for IIQ files</param>
        public void UpdatePathsToRawFiles(List<string> searchPathList)
        {
            // If a job is running and not cancelled, StartAnalysis returns without starting
            // another. The new list is then only read by the next job that starts.
            _cameraFolders.Clear();
            _searchPathList = searchPathList;
            StartAnalysis();
        }
    }
}
