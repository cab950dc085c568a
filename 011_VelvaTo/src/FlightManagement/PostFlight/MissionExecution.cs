/*
 * Builds the record of one flight mission execution from folders that hold a CameraSystem.json,
 * flight logs whose file names contain "ExecutionLog", and image logs whose file names contain
 * "ImageLog". AddExecutions first reads each folder's camera system. It then parses flight logs
 * and image logs on two concurrent tasks, which share LoggedImages and LogList under _sharedLock.
 * Once both finish, it attaches per-line flight statistics to the image lines and drops missed
 * captures that were in fact taken. The image-project constructor runs the same steps one after
 * another for a single image log, and UpdateExecutionsList later adds newly listed folders and
 * strips the data of folders no longer listed.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Time = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.Time;
using LoggedImage = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImage;
using LoggedImageState = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImageState;

namespace VelvaTo.FlightManagement.PostFlight
{
    /// <summary>
    /// Every collection here is filled by the constructors and changed again only through
    /// UpdateExecutionsList. The public dictionaries and lists are handed out as live, mutable
    /// objects.
    /// </summary>
    public class MissionExecution
    {
        /// <summary>
        /// Folders currently taking part in this execution. UpdateExecutionsList diffs against this
        /// list, and DeleteFolders deletes exactly these.
        /// </summary>
        private List<string> _logFolders; 
        /// <summary>
        /// GPS times of every StartMission line, in the order the flight logs were parsed.
        /// ExecutionStart picks the first one that is not Time.Unknown.
        /// </summary>
        private List<Time> _starts = new List<Time>();
        /// <summary>
        /// GPS times of every EndMission line, in parse order. ExecutionEnd picks the last one that
        /// is not Time.Unknown.
        /// </summary>
        private List<Time> _ends = new List<Time>();
        /// <summary>
        /// Per-line flight statistics read from the flight logs, later matched to LoggedLines by
        /// CombineLinesWithInfo. It is replaced by a new list at the start of each AddExecutions or
        /// AddExecution run, so it holds only the logs parsed in that run.
        /// </summary>
        private List<LoggedLineInfo> _loggedLinesInfo;
        /// <summary>
        /// Token source for the two parsing tasks. A new one is created on every AddExecutions
        /// call.
        /// </summary>
        private CancellationTokenSource _cancelAddExecutions;
        /// <summary>
        /// Camera configurations seen in image logs that matched no camera of
        /// CameraSystemConfiguration. AddNewCameraConfigurations moves them into the system and
        /// empties this list.
        /// </summary>
        private List<CameraConfiguration> _cameraConfigurations;
        // guards LoggedImages and LogList, which the mission-log and image-log tasks both write
        private readonly object _sharedLock = new object();

        /// <summary>
        /// One entry in LogList. Type is "D", "W" or "E", as written by LogDebug, LogWarning and
        /// LogError, or passed directly to Log.
        /// </summary>
        public record LogEntry(string Type, string Message);
        
        /// <summary>
        /// All messages raised while parsing, kept in arrival order. Entries from the two parsing
        /// tasks can interleave.
        /// </summary>
        public List<LogEntry> LogList { get; } = new();

        /// <summary>
        /// Mission Execution constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="logFolders"></param>
        public MissionExecution(string name, List<string> logFolders)
        {
            // The collections must exist before AddExecutions runs, because both parsing tasks
            // write into them.
            InitProps();
            PlanName = name;
            _logFolders = new List<string>();
            _cameraConfigurations = new List<CameraConfiguration>();
            // Parses all given folders synchronously, so the object is fully populated when the
            // constructor returns.
            AddExecutions(logFolders);
        }

        /// <summary>
        /// Mission Execution constructor, for image logs
        /// </summary>
        public MissionExecution(string imageLogPath, CameraSystemConfiguration cameraSystemConfiguration)
        {
            // InitProps runs first for the same reason as in the folder constructor: parsing
            // writes straight into the collections.
            InitProps();
            PlanName = "ImageProject";
            _logFolders = new List<string>();
            _cameraConfigurations = new List<CameraConfiguration>();
            // Treats the image log's directory as the only log folder and parses it without
            // background tasks.
            AddExecution(imageLogPath, cameraSystemConfiguration);
        }

        /// <summary>
        /// add or remove executions that are not representing in the project's configuration
        /// </summary>
        /// <param name="logFolders"></param>
        public void UpdateExecutionsList(List<string> logFolders)
        {
            //which executions were added
            List<string> executionsFoldersToAdd = new();
            // A folder in the new list but not in _logFolders is new. Contains is a linear search,
            // so each direction of the diff costs the product of the two list lengths.
            foreach (var folder in logFolders)
            {
                if (!_logFolders.Contains(folder))
                {
                    executionsFoldersToAdd.Add(folder);
                }
            }

            //which executions were removed
            List<string> executionsFoldersToRemove = new();
            foreach (var folder in _logFolders)
            {
                if (!logFolders.Contains(folder))
                {
                    executionsFoldersToRemove.Add(folder);
                }
            }
            // update mission executions
            AddExecutions(executionsFoldersToAdd);
            // Runs after the additions. The folders passed here are only those dropped from the
            // caller's list, so none of the freshly added folders are touched.
            RemoveExecutions(executionsFoldersToRemove);
        }

        /// <summary>
        /// delete the folders that are in the mission execution object
        /// </summary>
        /// <returns></returns>
        public bool DeleteFolders()
        {
            try
            {
                // The list is copied before iterating. Directory.Delete is recursive, and the
                // first folder that fails stops the loop, leaving later folders in place.
                foreach (var folder in _logFolders.ToList())
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception e)
            {
                // The failure is only recorded in LogList and the debug log. It is not rethrown.
                LogError("MissionExecution " + PlanName + " - Failed Deleting log folders. " + e.Message);
            }

            return true;
        }

        #region Properties

        public string PlanName { get; private set; }

        /// <summary>
        /// The first log time represented in this mission execution
        /// </summary>
        public Time ExecutionStart
        {
            get
            {
                // If every recorded start is Time.Unknown, or none was parsed, FirstOrDefault
                // yields the default value of Time.
                return _starts.FirstOrDefault(i => !i.Equals(Time.Unknown));
            }
        }
        /// <summary>
        /// The last log time represented in this mission execution
        /// </summary>
        public Time ExecutionEnd
        {
            get
            {
                // Mirrors ExecutionStart from the other end. Since logs are appended in parse
                // order, "last" means the last non-Unknown end from the last flight log parsed.
                return _ends.LastOrDefault(i => !i.Equals(Time.Unknown));
            }
        }

        // logged images, key: image.UniqueId
        public Dictionary<string, LoggedImage> LoggedImages { get; private set; }

        // Images that the plane has missed
        public Dictionary<string, LoggedImage> MissedCaptures { get; private set; }

        // each improved image line hase a LoggedLine object that has a reference to all images of this line.
        public List<LoggedLine> LoggedLines { get; private set; }

        // Logged Lines without Info are excluded from the project to not "loss" and corrupt images
        public List<LoggedLine> LoggedLinesWithoutInfo { get; private set; }

        /// <summary>
        /// Stays null until a CameraSystem.json is read, a generic system is built, or
        /// AddNewCameraConfigurations creates one for cameras found in image logs.
        /// </summary>
        public CameraSystemConfiguration CameraSystemConfiguration { get; private set; }

        #endregion

        private void InitProps()
        {
            // Also serves as the reset point. Neither constructor calls it after parsing, so all
            // data accumulates across AddExecutions calls.
            LoggedImages = new Dictionary<string, LoggedImage>();
            MissedCaptures = new Dictionary<string, LoggedImage>();
            LoggedLines = new List<LoggedLine>();
            LoggedLinesWithoutInfo = new List<LoggedLine>();
        }

        /// <summary>
        /// Add executions that are not represented in the log folders list, and are detected in a local archive
        /// </summary>
        private void AddExecutions(List<string> logFolders)
        {
            // Folders are recorded before parsing, so they are listed even if parsing them finds
            // nothing.
            _logFolders.AddRange(logFolders);

            // The token is passed to both Task constructors. If it were cancelled before Start,
            // the tasks would not run their bodies.
            _cancelAddExecutions = new CancellationTokenSource();
            var parallelOptions = new ParallelOptions
            {
                CancellationToken = _cancelAddExecutions.Token,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            // parse CameraSystem.json
            foreach (var folder in logFolders)
            {
                // Camera systems are read sequentially before the tasks start. This lets
                // MatchImageAndCameraConfigurationOfASystem, inside the image task, find cameras
                // of an already loaded system.
                ParseCameraSystem(folder);
            }

            // look for mission logs
            var missionsTask = new Task(() =>
            {
                // This starts a fresh list on the mission task. Because the image task never reads
                // it, the list needs no lock.
                _loggedLinesInfo = new List<LoggedLineInfo>();
                var stopwatchMission = new Stopwatch();
                stopwatchMission.Start();
                // Only files in the top level of each folder are searched. A missing folder makes
                // Directory.GetFiles throw inside the task, and Task.WaitAll then rethrows it
                // wrapped in an AggregateException.
                var missionLogs = FindAllMissionLogs(logFolders); //NOTE: this only returns flight log files
                foreach (var log in missionLogs)
                {
                    ParseMissionExecutionLog(log.Item1, log.Item2);
                }

                stopwatchMission.Stop();
                Logger.LogDebug($"missionsTask took {stopwatchMission.ElapsedMilliseconds}ms");
            }, _cancelAddExecutions.Token);


            // Flight logs and image logs are parsed at the same time. The mission task writes
            // _loggedLinesInfo, _starts and _ends and adds MarkedBad captures to LoggedImages and
            // MissedCaptures. The image task also writes LoggedImages, and both write LogList, so
            // those writes are made under _sharedLock.
            var imagesTask = new Task(() =>
            {
                // Mission and image tasks each time only their own loop.
                // AddNewCameraConfigurations runs after the image loop has finished, so every
                // camera seen in these logs is added at once.
                var stopwatchImages = new Stopwatch();
                stopwatchImages.Start();
                var imageLogs = FindAllImageLogs(logFolders);
                foreach (var log in imageLogs)
                {
                    ParseImageLog(log.Item1, log.Item2, log.Item3);
                }
                stopwatchImages.Stop();
                // Called here, on the image task, after all image logs are read. It is the only
                // place on this path where pending cameras enter CameraSystemConfiguration.
                AddNewCameraConfigurations();
                Logger.LogDebug($"imagesTask took {stopwatchImages.ElapsedMilliseconds}ms");
            }, _cancelAddExecutions.Token);

            missionsTask.Start();
            imagesTask.Start();
            // Both tasks must finish before line matching. CombineLinesWithInfo needs the line
            // infos from the flight logs and the lines from the image logs, and
            // CorrectMissedImages needs both MissedCaptures and LoggedImages.
            Task.WaitAll(missionsTask, imagesTask);

            // Must run before CorrectMissedImages, though neither depends on the other's output.
            // Both read the fully merged state.
            CombineLinesWithInfo();
            CorrectMissedImages();
        }

        /// <summary>
        /// Add a single image log to the mission execution object - used in Image Projects
        /// </summary>
        private void AddExecution(string imageLogPath, CameraSystemConfiguration cameraSystemConfiguration)
        {
            // GetDirectoryName returns null for a root path. FindAllMissionLogs skips null
            // entries, so no flight logs are searched in that case.
            _logFolders.Add(Path.GetDirectoryName(imageLogPath));

            // A supplied system with no cameras is not used directly. A "Generic" system is
            // created instead, and cameras found in the image log are added to it later.
            if (cameraSystemConfiguration.Cameras.Count > 0)
            {
                CameraSystemConfiguration = cameraSystemConfiguration;
            }
            else
            {
                CreateGenericCameraSystem();
            }
  
            // parse flight logs
            _loggedLinesInfo = new List<LoggedLineInfo>();
            var stopwatchMission = new Stopwatch();
            stopwatchMission.Start();
            // Flight logs are looked for next to the image log, in the same directory.
            var missionLogs = FindAllMissionLogs(_logFolders); //NOTE: this only returns flight log files
            if (missionLogs != null && missionLogs.Count > 0)
            {
                foreach (var log in missionLogs)
                {
                    ParseMissionExecutionLog(log.Item1, log.Item2);
                }
            }

            stopwatchMission.Stop();
            Logger.LogDebug($"missionsTask took {stopwatchMission.ElapsedMilliseconds}ms");

            //create a fake time to be used to determine end time
            if (_starts.Count == 0)
            {
                // This makes ExecutionStart non-default when no flight log gave a StartMission
                // line. The current local time is used, converted through Time.FromDateTime.
                _starts.Add(Time.FromDateTime(DateTime.Now));
            }
            
            // parse the image log
            stopwatchMission = new Stopwatch();
            stopwatchMission.Start();
            if (!string.IsNullOrEmpty(imageLogPath))
            {
                var imageLogs = new List<Tuple<string, string, DateTime>>();
                // Passing DateTime.Now as the date means ParseImageLog never takes its fallback of
                // reading a date from the folder name.
                imageLogs.Add(Tuple.Create(imageLogPath, Path.GetDirectoryName(imageLogPath), DateTime.Now));

                // when we want to handle a lot of ImageLogs, we could do it in parallel
                foreach (var log in imageLogs)
                {
                    ParseImageLog(log.Item1, log.Item2, log.Item3);
                }
                stopwatchMission.Stop();
            }

            // update camera system according to the image log cameras
            // in case we read both camera system and execution logs
            if (cameraSystemConfiguration.Cameras.Count == 0)
            {
                // When the caller supplied cameras, images were already matched to them, and any
                // unmatched cameras stay in _cameraConfigurations without being added.
                AddNewCameraConfigurations();
            }
            Logger.LogDebug($"imagesTask took {stopwatchMission.ElapsedMilliseconds}ms");

            CombineLinesWithInfo();
            CorrectMissedImages();
        }

        /// <summary>
        /// after adding new logged images to the mission execution object, update the list of camera configurations:
        /// </summary>
        private void AddNewCameraConfigurations()
        {
            // Nothing happens when no new cameras were collected. In that case
            // CameraSystemConfiguration is left null if it was null.
            if (_cameraConfigurations.Any())
            {
                if (CameraSystemConfiguration == null)
                {
                    CameraSystemConfiguration = new CameraSystemConfiguration();
                }
                CameraSystemConfiguration.AddCameras(_cameraConfigurations);
                // Clearing prevents the same configurations from being added again by a later
                // AddExecutions call.
                _cameraConfigurations.Clear();
            }
        }

        /// <summary>
        /// remove logLinedImages that are from the removed executions
        /// </summary>
        /// <param name="logFolders">log folders that will be removed from the mission execution object, which means: it's not in the project configuration</param>
        private void RemoveExecutions(List<string> logFolders)
        {
            foreach (var folder in logFolders)
            {
                // Folders are dropped from the list first. The image predicates below test against
                // the removed-folder list, not against _logFolders.
                _logFolders.Remove(folder);
            }
            var camerasToRemove = new List<CameraConfiguration>();
            // Images are matched by their MissionFolder, which the image log parser sets from the
            // folder passed to it. Every camera used by a removed image becomes a removal
            // candidate.
            RemoveImagesFromDictionary(LoggedImages, img => logFolders.Contains(img.MissionFolder), ref camerasToRemove);
            // Images are also stripped from each line's own dictionary. Lines that end up empty
            // stay in LoggedLines.
            LoggedLines.ForEach(line => RemoveImagesFromDictionary(line.Images, img => logFolders.Contains(img.MissionFolder), ref camerasToRemove));
            RemoveImagesFromDictionary(MissedCaptures, img => logFolders.Contains(img.MissionFolder), ref camerasToRemove);
            // A camera used by a removed image is taken out of the system only when no image
            // from the folders that remain still uses it.
            camerasToRemove.RemoveAll(cam => LoggedImages.Values.Any(img => img.CameraConfiguration == cam));
            // Only candidates that no remaining image in LoggedImages still refers to are removed.
            // For example, if camera A was used by images in both a removed folder and a kept
            // folder, it stays.
            RemoveCamerasFromCameraSystem(camerasToRemove);
        }

        /// <summary>
        /// remove images from the given dictionary that is associated with a LogFolder that doesn't appear in the list of folders
        /// </summary>
        /// <param name="imageDictionary"></param>
        /// <param name="removalPredicate"></param>
        /// <param name="camerasToRemove"></param>
        private void RemoveImagesFromDictionary(Dictionary<string, LoggedImage> imageDictionary, Func<LoggedImage, bool> removalPredicate, ref List<CameraConfiguration> camerasToRemove)
        {
            // Matches are collected first and removed afterwards, so the dictionary is not
            // modified while its Values are being enumerated.
            var imagesToRemove = new List<LoggedImage>();
            foreach (var img in imageDictionary.Values)
            {
                if (removalPredicate(img))
                {
                    imagesToRemove.Add(img);
                    if (!camerasToRemove.Contains(img.CameraConfiguration))
                    {
                        camerasToRemove.Add(img.CameraConfiguration);
                    }
                }
            }
            // Removal is keyed by UniqueId, which is also the key every dictionary in this class
            // uses for images.
            foreach (var img in imagesToRemove)
            {
                imageDictionary.Remove(img.UniqueId);
            }
        }

        private void RemoveCamerasFromCameraSystem(List<CameraConfiguration> camerasToRemove)
        {
            foreach (var cam in camerasToRemove)
            {
                // Each candidate is removed from the system individually.
                CameraSystemConfiguration.RemoveCamera(cam);
            }
        }

        private static DateTime GetMissionTime(string missionFolder)
        {
            // Only the last path segment is checked. It must start with "Mission " followed by a
            // timestamp in the exact "yyyy-MM-dd HH.mm.ss" pattern. Substring(8) skips exactly the
            // eight characters of "Mission ".
            var dirName = Path.GetFileName(missionFolder);
            if (dirName.StartsWith("Mission ") &&
                DateTime.TryParseExact(dirName.Substring(8), "yyyy-MM-dd HH.mm.ss", null, DateTimeStyles.None,
                    out var time))
            {
                return time;
            }
            // DateTime.MinValue equals default(DateTime). ParseImageLog and
            // ParseMissionExecutionLog therefore treat it as "no date" and try their own
            // folder-name parse instead.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Find all mission logs under `path`
        /// </summary>
        /// <returns>Returns a <c>List</c> contains all mission logs in tuples <c>Item2</c>
        /// represents mission folder datetime - for assuming date
        /// </returns>
        private List<Tuple<string, DateTime>> FindAllMissionLogs(List<string> logsFolders)
        {
            var missionLogs = new List<Tuple<string, DateTime>>();
            foreach (var folder in logsFolders)
            {
                if (folder != null)
                {
                    DateTime missionTime = GetMissionTime(folder);
                    // Only files directly in the folder are listed. Subfolders are not searched.
                    var missionFolderFiles = new List<string>(Directory.GetFiles(folder));
                    // target file to find
                    foreach (var file in missionFolderFiles)
                    {
                        // This is a plain substring match on the path returned by
                        // Directory.GetFiles.
                        if (file.Contains("ExecutionLog"))
                        {
                            missionLogs.Add(Tuple.Create(file, missionTime));
                        }
                    }
                }
            }

            return missionLogs;
        }

        /// <summary>
        /// Find all image logs under `path`
        /// </summary>
        /// <returns>Returns a <c>List</c> contains all image logs in tuples <c>Item3</c>
        /// represents mission folder datetime - for assuming date
        /// </returns>
        private List<Tuple<string, string, DateTime>> FindAllImageLogs(List<string> logsFolders)
        {
            var imageLogs = new List<Tuple<string, string, DateTime>>();
            foreach (var folder in logsFolders)
            {
                if (folder != null)
                {
                    DateTime missionTime = GetMissionTime(folder);
                    // Same top-level listing as for mission logs.
                    var missionFolderFiles = new List<string>(Directory.GetFiles(folder));
                    // target file to find
                    foreach (var file in missionFolderFiles)
                    {
                        // This is a substring match, so any file path containing "ImageLog" is
                        // parsed as an image log.
                        if (file.Contains("ImageLog"))
                        {
                            // The folder is carried along because ImageLogLineParser is built from
                            // it.
                            imageLogs.Add(Tuple.Create(file, folder, missionTime));
                        }
                    }
                }
            }

            return imageLogs;
        }

        #region parsing

        /// <summary>
        /// Remove missed images that actually captured
        /// </summary>
        private void CorrectMissedImages()
        {
            // logged images latest contains "good" images and missed images
            // prioritize "loggedImage" by comparing it with missedImage
            // after removing missedImage, missedImage will be added back in ParseMissionExecutionLog!(or not)
            var missedContainer = new List<LoggedImage>(MissedCaptures.Values);
            foreach (var missed in missedContainer)
            {
                // A miss is dropped when LoggedImages holds an image in state Good with the same
                // LineNum and NumInLine, whatever its camera or pass. Images in any other state,
                // such as MarkedBad captures from the flight log, do not cancel a miss.
                if (missed != null && LoggedImages.Values.FirstOrDefault(img => img.LineNum == missed.LineNum && img.NumInLine == missed.NumInLine && img.State == LoggedImageState.Good) != null)
                {
                    // The loop runs over a copied list, so MissedCaptures can be changed safely
                    // inside it.
                    MissedCaptures.Remove(missed.UniqueId);
                }
            }
            
        }

        /// <summary>
        /// Combine lines with info
        /// </summary>
        private void CombineLinesWithInfo()
        {
            // Empty lines are dropped first, because the loop below calls First() on each line's
            // images and would throw on an empty dictionary.
            foreach (var line in LoggedLines.Where(l => !l.Images.Any()).ToList())
            {
                LoggedLines.Remove(line);
            }
            foreach (var loggedLine in LoggedLines)
            {
                // The first image in the dictionary's enumeration order serves as the line's start
                // time for matching.
                var startTime = loggedLine.Images.First().Value.Time;
                // A line info matches when its Id equals the image line number and its Start is
                // within IsTimeClose's 30-second window of the first image. This is what separates
                // two passes over the same line number.
                var lineInfos = _loggedLinesInfo.Where(i => i.Id == loggedLine.LineNumber && IsTimeClose(i.Start, startTime)).ToList();
                // With several candidate infos, only a warning is written. Info stays unset and
                // the line is kept in LoggedLines.
                if (lineInfos.Count() > 1)
                {
                    Logger.LogWarning($"MissionExecution: more than one info for line {loggedLine.LineNumber}.{loggedLine.LinePass} at {startTime:G}");
                }
                else if (lineInfos.Count() == 1)
                {
                    // found one info line
                    loggedLine.Info = lineInfos[0];

                    // update the info to see any delay in starting to collect the images or ending it
                    loggedLine.Info.Start = loggedLine.Images.First().Value.Time;
                    // Start and End are overwritten on the shared LoggedLineInfo object itself, so
                    // they now reflect image times rather than flight-log line markers.
                    loggedLine.Info.End = loggedLine.Images.Last().Value.Time;
                }
                else
                {
                    Logger.LogDebug($"MissionExecution: didn't find info for line {loggedLine.LineNumber}.{loggedLine.LinePass} at {startTime:G}");
                    // check if there's only one image in the line - this shouldn't happen
                    int num = loggedLine.Images.Values.GroupBy(img => img.NumInLine).Count();
                    // Only lines whose images all share one NumInLine are set aside. For example,
                    // a line with images at positions 3 and 3 from two cameras counts as 1 and is
                    // moved. A line with positions 3 and 4 without info counts as 2 and stays in
                    // LoggedLines with Info null.
                    if (num == 1)
                    {
                        Logger.LogWarning($"MissionExecution: Line has only one image - will be ignored {loggedLine.LineNumber}.{loggedLine.LinePass} at {startTime:G}");
                        LoggedLinesWithoutInfo.Add(loggedLine);
                    }
                }

            }

            // Removal happens after the loop, because LoggedLines cannot be changed while it is
            // being enumerated. LoggedLinesWithoutInfo keeps growing across calls, so earlier
            // entries are simply removed again as a no-op.
            foreach (var line in LoggedLinesWithoutInfo)
            {
                LoggedLines.Remove(line);
            }
            
        }
        
        /// <summary>
        /// Flight statistics for one pass over a mission line, collected by
        /// ParseMissionExecutionLog between a StartLine marker and the next StartLine or EndMission
        /// marker.
        /// </summary>
        public class LoggedLineInfo
        {
            public int Id { get; set; }
            public List<double> Pitch { get; set; }   // Degrees
            public List<double> Roll { get; set; }    // Degrees
            /// <summary>
            /// Samples are unwrapped around 0 degrees relative to GroundTrackTarget, so values can
            /// exceed 360. The unwrapping is traced in ParseMissionExecutionLog.
            /// </summary>
            public List<double> GroundTrack { get; set; }    
            public List<double> Altitude { get; set; }    
            public List<double> Yaw { get; set; }    
            /// <summary>
            /// Start and End first hold the flight-log line markers. CombineLinesWithInfo replaces
            /// them with the first and last image times once the info is attached to a line.
            /// </summary>
            public Time Start { get; set; }
            public Time End { get; set; }
            /// <summary>
            /// This target drives the wrap-around handling of the GroundTrack and Yaw samples that
            /// follow it. A sample logged before the target line is compared against 0.
            /// </summary>
            public double GroundTrackTarget { get; set; }
            public double AltitudeTarget { get; set; }
            public double DistanceMax { get; set; }
            public double DistanceAvg { get; set; }
            public double DistanceStdev { get; set; }

        }

        /// <summary>
        /// Find the camera system config file, and build one for the project
        /// </summary>
        /// <param name="folder"></param>
        private void ParseCameraSystem(string folder)
        {
            try
            {
                // Only a file named exactly CameraSystem.json in the folder itself is read. A
                // folder without one changes nothing.
                var cameraSysConfigFile = Path.Combine(folder, "CameraSystem.json");
                if (File.Exists(cameraSysConfigFile))
                {
                    var cameraSystem = JsonSerializer.Deserialize<CameraSystemConfiguration>(File.ReadAllText(cameraSysConfigFile));
                    // The first system found wins. Later folders are only checked against its
                    // Name.
                    if (CameraSystemConfiguration == null)
                    {
                        CameraSystemConfiguration = cameraSystem;
                        Logger.LogDebug("MissionExecution: parsed camera system: " + CameraSystemConfiguration.Name);
                    }
                    else // make sure we found only 1 camera system
                    {
                        // A second file with the same Name is ignored, even if its cameras differ.
                        // A file that deserializes to null is also ignored here.
                        if (cameraSystem != null && CameraSystemConfiguration.Name != cameraSystem.Name)
                        {
                            Logger.LogWarning("MissionExecution: found 2 different camera system for the same mission execution. " + CameraSystemConfiguration.Name + " and " + cameraSystem.Name);
                            // Throwing here sends control to the catch below, which replaces the
                            // system with a generic one.
                            throw new Exception("found more than one camera system");
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("MissionExecution: failed parsing camera system configuration. " + e.Message);
                // Any failure, whether unreadable JSON, a null result on first read, or
                // conflicting systems, ends in a generic system. That system keeps the cameras of
                // whatever system was already loaded.
                CreateGenericCameraSystem();
            }
        }
        
        /// <summary>
        /// In case we didn't find a camera system in the project folders
        /// </summary>
        private void CreateGenericCameraSystem()
        {
            // Cameras are copied out first, because CameraSystemConfiguration is replaced on the
            // next step.
            List<CameraConfiguration> cameras = null;
            if (CameraSystemConfiguration != null)
            {
                cameras = CameraSystemConfiguration.Cameras.ToList();
            }
            CameraSystemConfiguration = new CameraSystemConfiguration() {Name = "Generic"};
            // Cameras collected from image logs but not yet added are discarded at this point.
            _cameraConfigurations = new List<CameraConfiguration>();
            if (cameras != null)
            {
                CameraSystemConfiguration.AddCameras(cameras);
            }
            
        }

        /// <summary>
        /// Parse image logs
        /// </summary>
        /// <param name="logFile">Path of the log file</param>
        /// <param name="folder"></param>
        /// <param name="date"></param>
        private void ParseImageLog(string logFile, string folder, DateTime date = default)
        {
            LogDebug("Start parsing image logs");
            try
            {
                using (var parser = new ImageLogLineParser(folder))
                {
                    // A real date from FindAllImageLogs or AddExecution wins. GetMissionTime's
                    // DateTime.MinValue equals default, so it falls through to the folder-name
                    // parse.
                    if (date != default)
                    {
                        // for assuming date
                        parser.ManualDateSetting = date;
                    }
                    else
                    {
                        // try to get date from the flight log folder name
                        try
                        {
                            // Remove(0, 8) throws for folder names shorter than eight characters,
                            // and the inner catch absorbs that. If TryParseExact fails, result
                            // stays default, so ManualDateSetting becomes the date part of
                            // DateTime.MinValue.
                            DateTime.TryParseExact(Path.GetFileName(folder).Remove(0, 8),
                                "yyyy-MM-dd HH.mm.ss 'GMT'zzzz", null, DateTimeStyles.None, out var result);
                            parser.ManualDateSetting = result.Date;
                        }
                        catch (Exception)
                        {
                            LogDebug("MissionExecution: could not parse date for image log parser");
                        }
                    }

                    // this dictionary handles images with the same  linenumber and entries not in a sequential order
                    var importedImageLogLineNumberDict = new Dictionary<int, int>();
                    // The pass of the line currently being filled. It is reset from the last
                    // LoggedLine before each new image.
                    int linePass = 1;

                    // The whole file is read into memory at once. An empty file produces only a
                    // debug entry.
                    var logLines = File.ReadAllLines(logFile);
                    if (logLines.Length == 0)
                    {
                        LogDebug("ImageLog is empty: " + logFile);
                        return;
                    }

                    // check for ImageLogFormat and set processingType
                    var processingType = 0;
                    // The first 13 characters of the first line are dropped before the header
                    // test. A first line shorter than that makes Remove throw, and the outer catch
                    // turns it into a warning, so the file contributes no images.
                    var jsonObj = logLines[0].Remove(0, 13);
                    // Only a first line whose remainder starts with the ImageLogFormat JSON key
                    // counts as a header. Otherwise processingType stays 0 and the first line is
                    // parsed as a normal entry.
                    if (jsonObj.StartsWith("{\"ImageLogFormat\":"))
                    {
                        var imageLogInfo =
                            JsonSerializer.Deserialize<BasicLogLineParser.ImageLogInfo>(jsonObj);
                        // Formats 1 and 2 are recognised. Any other number keeps processingType at
                        // 0, but the header line is still skipped below.
                        switch (imageLogInfo.ImageLogFormat)
                        {
                            case 1:
                                processingType = 1;
                                break;
                            case 2:
                                processingType = 2;
                                break;
                            default:
                                break;
                        }

                        // skip ImageLogFormat line
                        logLines = logLines.Skip(1).ToArray();
                    }

                    // Throwing aborts the whole file through the outer catch, so a format-2 log
                    // adds nothing beyond two warnings in LogList.
                    if (processingType == 2)
                    {
                        var errorMsg = $"ImageLogFormat {processingType} not supported";
                        LogWarning(errorMsg);
                        throw new Exception(errorMsg);
                    }

                    // Each line is parsed into parser.Image. The same parser instance is reused
                    // for all lines of the file.
                    foreach (var logLine in logLines)
                    {
                        if (parser.Parse(logLine, processingType))
                        {
                            // Images with line number 0 are silently skipped. They enter no line
                            // and no dictionary.
                            if (parser.Image.LineNum != 0)
                            {
                                lock (_sharedLock)
                                {
                                    // The lock covers both the check and the insert, because the
                                    // flight-log task may add MarkedBad captures with the same
                                    // UniqueId at the same time.
                                    if (LoggedImages.TryGetValue(parser.Image.UniqueId, out var oldLoggedImage))
                                    {
                                        // if there's a new state for the image, update the image
                                        if (oldLoggedImage != null)
                                        {
                                            if (oldLoggedImage.State != parser.Image.State)
                                            {
                                                oldLoggedImage.State = parser.Image.State;
                                            }
                                            else
                                            {
                                                Logger.LogWarning("Latest parser.Image " + parser.Image.UniqueId + " is a duplicate of oldLoggedImage " + oldLoggedImage.UniqueId);
                                            }
                                        }
                                    } 
                                    else
                                    {
                                        // A repeated UniqueId only updates the state of the stored
                                        // image, so an image is filed in a LoggedLine only the
                                        // first time it is seen.
                                        MatchImageAndCameraConfigurationOfASystem(parser.Image);

                                        // create new LoggedLine
                                        LoggedLine loggedLine = LoggedLines.LastOrDefault();

                                        // update linePass - if this is a new line
                                        if (loggedLine != null)
                                        {
                                            // The pass is inherited from the last line. If the
                                            // image continues that line, it keeps the same pass
                                            // number.
                                            linePass = loggedLine.LinePass;
                                        }

                                        // if it's a new line pass create a new logged line
                                        if ((loggedLine == null || loggedLine.LineNumber != parser.Image.LineNum || 
                                             (loggedLine.Images.Any() && Math.Abs((loggedLine.Images.Last().Value.Time.ToDateTime(DateTimeKind.Utc) - parser.Image.Time.ToDateTime(DateTimeKind.Utc)).TotalSeconds) > 25d ) || 
                                             (loggedLine.Images.Any() && loggedLine.Images.Values.Any(i => i.NumInLine == parser.Image.NumInLine && i.CameraConfiguration.Id == parser.Image.CameraConfiguration.Id))))
                                        {
                                            if (importedImageLogLineNumberDict.ContainsKey(parser.Image.LineNum))
                                            {
                                                linePass = ++importedImageLogLineNumberDict[parser.Image.LineNum];
                                            }
                                            else
                                            {
                                                importedImageLogLineNumberDict.Add(parser.Image.LineNum, 1);
                                                linePass = 1;
                                            }

                                            // The counter dictionary is local to this log file.
                                            // Passes are therefore numbered from 1 again in each
                                            // image log, while LoggedLines accumulates across
                                            // files.
                                            loggedLine = new LoggedLine(parser.Image.LineNum, linePass);
                                            LoggedLines.Add(loggedLine);
                                        }

                                        // update the image's GeneratedImageName if images order is not sequential
                                        // image.importImageLogLineNumber can be used for specific image identification
                                        // as the last pass will be [lineNumber].[linePass]
                                        // earlier passes will be [lineNumber].[linePass - 1]
                                        if (parser.Image.ImageCollectionIndex != linePass)
                                        {
                                            // This keeps the image's collection index equal to the
                                            // pass of the LoggedLine it is filed under.
                                            parser.Image.ImageCollectionIndex = linePass;
                                            parser.Image.UpdatePreviewPath(parser.LogFolder);
                                        }

                                        // add the image to the line and dictionary
                                        loggedLine.Images.Add(parser.Image.UniqueId, parser.Image);
                                        // Adding to the line comes before this check. If the key
                                        // already exists in LoggedImages, the image stays in its
                                        // line while the dictionary keeps the other entry.
                                        if (!LoggedImages.TryAdd(parser.Image.UniqueId, parser.Image))
                                        {
                                            LogWarning("Mission execution could not add image " + parser.Image.UniqueId + " since the key already exists in the LoggedImages Dictionary!");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Failed lines go to LogList as "E" entries without being forwarded to
                            // Logger, because Log is called with doLog false.
                            if (parser.Image?.IsValid == true)
                            {
                                Log("E", "Failed to parse line, but image is valid, ID: " + parser.Image.UniqueId);
                            }
                            else
                            {
                                Log("E", "Image is invalid, ID: " + parser.Image?.UniqueId + ": " + (parser.Image?.IsValidReason ?? logLine));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception inside the file, including reading errors, ends parsing of that
                // file only. Images already added stay in place.
                LogWarning("Mission execution could not add image. " + e.Message);
            }
        }

        private void MatchImageAndCameraConfigurationOfASystem(LoggedImage loggedImage)
        {
            CameraConfiguration config = null;
            // in case this project has a camera system configuration:
            if (CameraSystemConfiguration != null)
            {
                // we will use the same CameraConfiguration instance for every image of the same camera, so we want to search for it in the camera system config
                config = CameraSystemConfiguration.Cameras.FirstOrDefault(cam => (cam.Id == loggedImage.CameraConfiguration.Id && cam.Name == loggedImage.CameraConfiguration.Name));
            }
            // if we found a CameraConfiguration in the CameraSystemConfiguration
            if (config != null)
            {
                // The shared system camera takes the hardware configuration from the first image
                // that carries one. It is never overwritten afterwards.
                config.HwCameraConfiguration ??= loggedImage.CameraConfiguration.HwCameraConfiguration;
                // Every image of the same camera then refers to one configuration object from the
                // camera system.
                loggedImage.CameraConfiguration = config;
            }
            else
            {
                // Among pending cameras, the match is by Id alone, while the system lookup above
                // needs both Id and Name.
                config = _cameraConfigurations.FirstOrDefault(cam => cam.Id == loggedImage.CameraConfiguration.Id);
                if (config != null)
                {
                    // use the same camera configuration instance
                    loggedImage.CameraConfiguration = config;
                }
                else
                {
                    // add this to list of camera configurations
                    _cameraConfigurations.Add(loggedImage.CameraConfiguration);
                    // The image's own configuration becomes the shared instance for later images
                    // of that camera. Its parent is the system current at this moment, which may
                    // still be null.
                    loggedImage.CameraConfiguration.SetParentCameraSystem(CameraSystemConfiguration);
                }
            }
        }
        
        /// <summary>
        /// Parse mission execution log
        /// </summary>
        /// <param name="path">Mission log path</param>
        /// <param name="date"></param>
        private void ParseMissionExecutionLog(string path, DateTime date = default)
        {
            try
            {
                LogDebug("Start Parsing Mission Execution Log: " + path);
                using (var parser = new MissionExecutionLogLineParser(path))
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, Encoding.Default))
                {
                    // The same date rule as in ParseImageLog applies. The date comes from the
                    // folder name when the caller's date is default.
                    if (date != default)
                    {
                        // for assuming date
                        parser.ManualDateSetting = date;
                    }
                    else
                    {
                        // try to get date from the flight log folder name
                        try
                        {
                            // Here the parsed name is that of the log file's parent directory. A
                            // name shorter than eight characters throws inside Remove and is only
                            // logged.
                            DateTime.TryParseExact(Path.GetFileName(Path.GetDirectoryName(path)).Remove(0, 8),
                                "yyyy-MM-dd HH.mm.ss 'GMT'zzzz", null, DateTimeStyles.None, out var result);
                            parser.ManualDateSetting = result.Date;
                        }
                        catch (Exception)
                        {
                            LogDebug("MissionExecution: could not parse date for execution log parser");
                        }
                    }

                    // Once EndMission is seen, every further line is counted. The count is only
                    // reported in a debug message at the end.
                    bool mission_ended = false;
                    int mission_extra_lines = 0;

                    string sLine;
                    bool bResult;  //is the parser good or bad
                    // The line info currently being filled. It is null before the first StartLine
                    // and after EndMission.
                    LoggedLineInfo parsingInfo = null;
                    var lastLineStartTime = new DateTime();
                    // Lines are read one at a time through a FileStream opened with
                    // FileShare.ReadWrite, so a file that another process still holds open for
                    // writing can be read.
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        try
                        {
                            if (mission_ended)
                            {
                                mission_extra_lines++;
                            }
                            // The switch runs on parser.Type even when Parse returns false. Only
                            // the MarkedBad and MissedImage cases check bResult.
                            bResult = parser.Parse(sLine);
                            switch (parser.Type)
                            {
                                case MissionExecutionLogLineParser.LineType.StartMission:
                                    // Each StartMission adds to _starts, so several missions in
                                    // one file or across files all show up there.
                                    _starts.Add(parser.GPSTime);
                                    break;
                                case MissionExecutionLogLineParser.LineType.EndMission:
                                    // EndMission closes any open line info. If that info never got
                                    // an EndLine, the mission end time becomes its End.
                                    if (parsingInfo != null)
                                    {
                                        if (parsingInfo.End.Equals(Time.Unknown))
                                        {
                                            parsingInfo.End = parser.GPSTime;
                                        }
                                        _loggedLinesInfo.Add(parsingInfo);
                                        parsingInfo = null;
                                    }
                                    _ends.Add(parser.GPSTime);
                                    mission_ended = true;
                                    break;
                                case MissionExecutionLogLineParser.LineType.StartLine:
                                    if (parsingInfo != null)
                                    {
                                        if (parsingInfo.Id == (int) parser.DoubleValue)
                                        {
                                            // assume there's same LoggedLineInfo data since this is a seconds pass
                                            // and it's starting less than 60 seconds from previous pass ending
                                            lastLineStartTime = parser.GPSTime.ToDateTime(DateTimeKind.Utc);
                                            if ((lastLineStartTime - parsingInfo.End.ToDateTime(DateTimeKind.Utc)).TotalSeconds < 60d)
                                            {
                                                break;
                                            }
                                        }
                                        // The previous info is stored before the new one replaces
                                        // it, so every StartLine after the first finalises exactly
                                        // one info.
                                        _loggedLinesInfo.Add(parsingInfo);

                                        parsingInfo = new LoggedLineInfo()
                                        {
                                            Id = (int)parser.DoubleValue,
                                            Start = parser.GPSTime,
                                            Pitch = new List<double>(),
                                            Roll = new List<double>(),
                                            GroundTrack = new List<double>(),
                                            Altitude = new List<double>(),
                                            Yaw = new List<double>()
                                        };
                                    }
                                    else  
                                    {
                                        //New parsing info that is about to parse the new given line
                                        parsingInfo = new LoggedLineInfo()
                                        {
                                            Id = (int) parser.DoubleValue,
                                            Start = parser.GPSTime,
                                            Pitch = new List<double>(),
                                            Roll = new List<double>(),
                                            GroundTrack = new List<double>(),
                                            Altitude = new List<double>(),
                                            Yaw = new List<double>()
                                        };
                                    }

                                    break;
                                case MissionExecutionLogLineParser.LineType.EndLine:
                                    // An EndLine whose id differs from the open info is ignored.
                                    // After a merged restart, a later EndLine moves End forward.
                                    if (parsingInfo != null && parsingInfo.Id == (int) parser.DoubleValue)
                                    {
                                        parsingInfo.End = parser.GPSTime;
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.TargetGroundTrack:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.GroundTrackTarget = parser.DoubleValue;
                                    } 
                                    break;
                                case MissionExecutionLogLineParser.LineType.TargetAltitude:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.AltitudeTarget = parser.DoubleValue;
                                    } 
                                    break;
                                case MissionExecutionLogLineParser.LineType.Pitch:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.Pitch.Add(parser.DoubleValue);
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.Roll:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.Roll.Add(parser.DoubleValue);
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.GroundTrack:
                                    if (parsingInfo != null)
                                    {
                                        double currentGroundTrack = parser.DoubleValue;
                                        // Negative readings are moved into the 0 to 360 range. For
                                        // example, -5 becomes 355.
                                        currentGroundTrack = currentGroundTrack < 0 ? (currentGroundTrack + 360) % 360 : currentGroundTrack;
                                        // problem with ground track passing 0 degrees
                                        if (parsingInfo.GroundTrackTarget < 10 && currentGroundTrack > 100)
                                        {
                                            // When the target lies just above 0, readings above
                                            // 100 are folded back. For example, target 2 and
                                            // reading 355 store 5.
                                            parsingInfo.GroundTrack.Add(360 - currentGroundTrack);
                                        }
                                        else if (parsingInfo.GroundTrackTarget > 349 && currentGroundTrack < 260)
                                        {
                                            // When the target lies just below 360, readings under
                                            // 260 are shifted up. For example, target 355 and
                                            // reading 3 store 363, keeping samples comparable with
                                            // the target.
                                            parsingInfo.GroundTrack.Add(360 + currentGroundTrack);
                                        }
                                        else
                                        {
                                            parsingInfo.GroundTrack.Add(currentGroundTrack);
                                        }
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.Altitude:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.Altitude.Add(parser.DoubleValue);
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.Yaw:
                                    if (parsingInfo != null)
                                    {
                                        // problem with ground track passing 0 degrees
                                        if (parsingInfo.GroundTrackTarget < 10 && parser.DoubleValue > 100)
                                        {
                                            // Yaw uses the same fold and shift around
                                            // GroundTrackTarget, but negative values are not
                                            // normalised first. For example, target 2 and yaw 350
                                            // store 10.
                                            parsingInfo.Yaw.Add(360 - parser.DoubleValue);
                                        }
                                        else if (parsingInfo.GroundTrackTarget > 349 && parser.DoubleValue < 260)
                                        {
                                            parsingInfo.Yaw.Add(360 + parser.DoubleValue);
                                        }
                                        else
                                        {
                                            parsingInfo.Yaw.Add(parser.DoubleValue);
                                        }
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.DistanceMax:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.DistanceMax = parser.DoubleValue;
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.DistanceAvg:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.DistanceAvg = parser.DoubleValue;
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.DistanceStdev:
                                    if (parsingInfo != null)
                                    {
                                        parsingInfo.DistanceStdev = parser.DoubleValue;
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.MarkedBad:
                                    if (bResult)
                                    {
                                        lock (_sharedLock)
                                        {
                                            // Dictionary.Add throws on a duplicate UniqueId. The
                                            // per-line catch below then logs a warning and parsing
                                            // continues.
                                            LoggedImages.Add(parser.Capture.UniqueId, parser.Capture);
                                        }
                                    }
                                    break;
                                case MissionExecutionLogLineParser.LineType.MissedImage:
                                    if (bResult)
                                    {
                                        // Only one "EMPTY" capture is kept per LineNum and
                                        // NumInLine. Other misses are deduplicated by UniqueId
                                        // through TryAdd.
                                        if (parser.Capture.UniqueId.Contains("EMPTY"))
                                        {
                                            // in case we already added an EMPTY image
                                            if (MissedCaptures.Values.Any(c => c.UniqueId.Contains("EMPTY") && c.LineNum == parser.Capture.LineNum && c.NumInLine == parser.Capture.NumInLine))
                                            {
                                                break;
                                            }
                                        }
                                        MissedCaptures.TryAdd(parser.Capture.UniqueId, parser.Capture);
                                    }

                                    break;
                                case MissionExecutionLogLineParser.LineType.Unknown:
                                default:
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one line is logged and skipped, so the rest of the file
                            // is still read.
                            LogWarning("Exception: " + e.Message + ", Unable to parse line: " + sLine);                           
                        }

                    }
                    // A file without EndMission leaves _ends untouched, so ExecutionEnd then comes
                    // from another log, if any.
                    if (mission_ended)
                    {
                        if (mission_extra_lines > 0)
                            LogDebug($"MissionLog: lines {mission_extra_lines} found after EndMission marker");
                    }
                    else
                        Logger.LogDebug("no mission end line was found. Do we have another log file??");

                }
            }
            catch (Exception e)
            {
                // This catches failures in opening the file or creating the parser. Such a file
                // adds nothing and only a debug entry is kept.
                LogDebug(e.Message);
            }
        }

        #endregion

        private void Log(string type, string message, bool doLog = false)
        {
            lock (_sharedLock)
            {
                // The lock matters because both parsing tasks call Log at the same time in
                // AddExecutions.
                LogList.Add(new LogEntry(type, message));
            }
            // Forwarding always goes through Logger.LogDebug, so the level survives only in the
            // entry's Type.
            if (doLog)
            {
                Logger.LogDebug(message);
            }
        }

        private void LogDebug(string message)
        {
            // LogDebug, LogWarning and LogError all forward to Logger as well, unlike direct Log
            // calls, which default doLog to false.
            Log("D", message, true);
        }

        private void LogWarning(string message)
        {
            Log("W", message, true);
        }

        private void LogError(string message)
        {
            Log("E", message, true);
        }

        // when parsing a line twice - this will find the time of the two passes
        internal static bool IsTimeClose(Time x, Time y)
        {
            // Only the hour, minute, second and calendar fields are copied into the new Time
            // objects before comparing.
            var firstTimeX = new Time()
            {
                GPSHours = x.GPSHours,
                GPSMinutes = x.GPSMinutes,
                GPSSeconds = x.GPSSeconds,
                Day = x.Day,
                Month = x.Month,
                Year = x.Year
            };
            var firstTimeY = new Time()
            {
                GPSHours = y.GPSHours,
                GPSMinutes = y.GPSMinutes,
                GPSSeconds = y.GPSSeconds,
                Day = x.Day,
                Month = x.Month,
                Year = x.Year
            };
            var dt1 = firstTimeX.ToDateTime(DateTimeKind.Utc);
            var dt2 = firstTimeY.ToDateTime(DateTimeKind.Utc);
            // Two times count as close when they differ by less than 30 seconds. For example,
            // 12:00:10 against 12:00:35 is 25 seconds apart and matches, while 12:00:10 against
            // 12:00:45 does not.
            return Math.Abs((dt1 - dt2).TotalSeconds) < 30d;
        }

        /// <summary>
        /// One pass over one mission line, built by ParseImageLog as images arrive. It is given its
        /// flight statistics by CombineLinesWithInfo.
        /// </summary>
        public class LoggedLine
        {
            public LoggedLine(int lineNumber, int linePass)
            {
                LineNumber = lineNumber;
                LinePass = linePass;
                // Images are keyed by UniqueId, the same key used by LoggedImages, so
                // RemoveImagesFromDictionary can strip them by that key.
                Images = new Dictionary<string, LoggedImage>();
            }
            // list of Images that are related to the same line
            public Dictionary<string, LoggedImage> Images { get; }
            
            public LoggedLineInfo Info { get; set; }
            
            public int LineNumber { get; }
            
            /// <summary>
            /// Starts at 1 for the first pass over a line number within one image log and grows by
            /// one for each later pass in that file.
            /// </summary>
            public int LinePass { get; }
        }
    }
}
