/*
 * Builds the list of per-file copy jobs for a batch of destination folders and turns their
 * outcomes into a text summary. AddFilesCopyJobs hands each destination folder to
 * CreateFileCopyJobs. For image files, that method names a destination subfolder from the source
 * folder name, a mission name and a capture time, which it passes to the item's FolderNameService.
 * The mission and time lookups fill TempLoggedImages from the flight plans' mission folders on
 * first use. Each lookup that finds nothing bumps a counter that GetSummary reports next to the
 * copy and test tallies.
 */
using ImageEngine.Contract;
using iXProcess.FlightPlanUtils;
using iXProcess.ImageChecks;
using iXProcess.UiDiskManagement;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iXProcess.DiskManagement
{
    /// <summary>
    /// Raises property-change notifications through Set for the timing, progress and state
    /// properties, so bound views can follow a running job.
    /// </summary>
    class CopyJob : Caliburn.Micro.PropertyChangedBase
    {
        private DateTime _startTime;
        public DateTime StartTime
        {
            get => _startTime;
            set => Set(ref _startTime, value);
        }

        private DateTime _endTime;
        public DateTime EndTime
        {
            get => _endTime;
            set => Set(ref _endTime, value);
        }

        private int _copiedItems;
        public int CopiedItems
        {
            get => _copiedItems;
            set => Set(ref _copiedItems, value);
        }

        /// <summary>
        /// Counts every file added so far, whatever its copy result.
        /// </summary>
        public int TotalItems => FileCopyJobs.Count;

        public long CopyFilesSize { get; private set; }

        public string ErrorMessage { get; set; }

        public List<FileCopyJob> FileCopyJobs { get; } = new List<FileCopyJob>();
        /// <summary>
        /// Guards only the AddRange in CreateFileCopyJobs; the other reads of FileCopyJobs do not
        /// take it.
        /// </summary>
        private object _fileCopyJobsLock = new object();

        public enum State
        {
            Created,
            Running,
            Done,
            Cancelled
        }

        private State _currentState;
        public State CurrentState
        {
            get => _currentState;
            set => Set(ref _currentState, value);
        }

        /// <summary>
        /// One inner list per mission folder read by GetMissions, holding that mission's logged
        /// images; both name and time lookups search it.
        /// </summary>
        public List<List<BasicLogLineParser.LoggedImage>> TempLoggedImages { get; private set; }
        private DateTime _creationTime;
        /// <summary>
        /// Cache for GetSummary; the default value (Created, null) means no summary has been built
        /// yet.
        /// </summary>
        private (State state, List<string> lines) _lastSummary;
        private int _noMissionCounter;
        private int _noFlightPlanCounter;
        private int _noDateCounter;

        public CopyJob()
        {
            _creationTime = DateTime.Now;
            CurrentState = State.Created;
            TempLoggedImages = new List<List<BasicLogLineParser.LoggedImage>>();
            _noMissionCounter = 0;
            _noFlightPlanCounter = 0;
            _noDateCounter = 0;
        }


        /// <summary>
        /// Returns only the jobs created by this call, while FileCopyJobs keeps all jobs from
        /// earlier calls as well. The progress bar advances by one step per destination folder.
        /// </summary>
        public List<FileCopyJob> AddFilesCopyJobs(IList<DestinationViewModel> folderList, FileCopyJob.Type type, IProgressBar progress, ManagementItem managementItem, List<string> flightPlanPath)
        {
            var allFiles = new List<FileCopyJob>();

            foreach (var destinationFolder in folderList)
            {
                progress.UpdateProgress(1, "Preparing to copy");

                var fileCopyJobs = CreateFileCopyJobs(destinationFolder.Directory.Files, destinationFolder.Directory.Path, destinationFolder.DestinationPath, type, managementItem, flightPlanPath);
                allFiles.AddRange(fileCopyJobs);
            }

            return allFiles;
        }

        /// <summary>
        /// Source paths are mapped to destinations by text replacement of the source folder prefix;
        /// non-image files keep their relative path under toFolder unchanged.
        /// </summary>
        private List<FileCopyJob> CreateFileCopyJobs(IList<FileInfo> files, string fromFolder, string toFolder, FileCopyJob.Type type, ManagementItem managementItem, List<string> flightPlanPath)
        {
            List<FileCopyJob> importFileCopyJobs = new List<FileCopyJob>();
            foreach (var file in files)
            {
                string destinationFileName = "";
                switch (type)
                {
                    case FileCopyJob.Type.Image:

                        // Takes the last path component of the source folder as the plan name, or
                        // "NoPlanName" when the folder string is empty.
                        string fp = GetFlightPlan(fromFolder);
                        string missionFolder = GetMissionName(flightPlanPath, file.Name);
                        BasicLogLineParser.Time time = GetTime(flightPlanPath, file.Name);
                        string newFolderName = managementItem.FolderNameService.GetResolvedString(new FolderParamsImpl(fp, missionFolder, time));

                        string newPath = Path.Combine(toFolder, newFolderName);
                        // Replace swaps every occurrence of fromFolder in the path. For example,
                        // "D:\A\x.iiq" with fromFolder "D:\A" and newPath "E:\Out\P_M1" becomes
                        // "E:\Out\P_M1\x.iiq".
                        destinationFileName = file.FullName.Replace(fromFolder, newPath);
                        break;
                    case FileCopyJob.Type.Other:
                        destinationFileName = file.FullName.Replace(fromFolder, toFolder);
                        break;
                }

                var fileCopyJob = new FileCopyJob(type, file.FullName, destinationFileName);
                importFileCopyJobs.Add(fileCopyJob);
                // Sums the byte length of every file given to this method; the total is never
                // reset.
                CopyFilesSize += file.Length;
            }

            lock (_fileCopyJobsLock)
            {
                FileCopyJobs.AddRange(importFileCopyJobs);
            }

            return importFileCopyJobs;
        }

        private string GetFlightPlan(string flightPlanPath)
        {
            if (flightPlanPath != "")
                return Path.GetFileName(flightPlanPath);

            _noFlightPlanCounter++;
            return "NoPlanName";
        }

        /// <summary>
        /// Returns the folder name of the first logged image in each mission list whose raw or
        /// compound path ends in fileName. The break leaves only the current list, so a match in a
        /// later list replaces an earlier one. With no flight plans the result is "NoMissionName"
        /// and nothing is counted.
        /// </summary>
        private string GetMissionName(List<string> flightPlanPath, string fileName)
        {
            string mn = "";

            if (flightPlanPath.Count > 0)
            {
                // Loads mission data only while the cache is empty. If no mission folder yields
                // images, every later call tries the loading again.
                if (TempLoggedImages.Count == 0)
                {
                    foreach (var pt in flightPlanPath)
                    {
                        if (pt != "")
                            GetMissions(pt);
                    }
                }
                if (TempLoggedImages.Any())
                {
                    foreach (List<BasicLogLineParser.LoggedImage> images in TempLoggedImages)
                    {
                        foreach (BasicLogLineParser.LoggedImage item in images)
                        {
                            // For compound image paths, both returned parts are compared with the
                            // file name, so either one can produce a match.
                            if (EntryPoint.IsCompoundImagePath(item.RawFilePath, out string path, out string r))
                            {
                                if (Path.GetFileName(r) == fileName || Path.GetFileName(path) == fileName)
                                {
                                    mn = Path.GetFileName(item.MissionFolder);
                                    break;
                                }
                                else
                                    continue;
                            }
                            else
                            {
                                if (Path.GetFileName(item.RawFilePath) == fileName)
                                {
                                    mn = Path.GetFileName(item.MissionFolder);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (mn == "")
            {
                mn = "NoMissionName";
                if (flightPlanPath.Count > 0)
                    _noMissionCounter++;
            }

            return mn;
        }

        /// <summary>
        /// Reads each existing mission folder for the plan into TempLoggedImages. A failure in one
        /// folder is logged and skipped, so the other folders are still read.
        /// </summary>
        private void GetMissions(string path)
        {
            var missionFolders = FlightPlanReader.FindMissionFoldersForFlightPlan(path);
            foreach (string missionFolder in missionFolders)
            {
                try
                {
                    if (Directory.Exists(missionFolder))
                    {
                        var me = new MissionExecution(Directory.CreateDirectory(missionFolder).Name, new List<string>() { missionFolder });
                        TempLoggedImages.Add(me.LoggedImages.Values.ToList());
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Could not get mission executions: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Uses the same search as GetMissionName but returns the matched image's logged time. When
        /// nothing matches, it returns the time at which the call ran.
        /// </summary>
        private BasicLogLineParser.Time GetTime(List<string> flightPlanPath, string fileName)
        {
            var time = BasicLogLineParser.Time.FromDateTime(DateTime.Now);
            var timeO = BasicLogLineParser.Time.FromDateTime(DateTime.Now);

            if (flightPlanPath.Count > 0)
            {
                if (TempLoggedImages.Count == 0)
                {
                    foreach (var pt in flightPlanPath)
                    {
                        if (pt != "")
                            GetMissions(pt);
                    }
                }

                if (TempLoggedImages.Any())
                {
                    foreach (List<BasicLogLineParser.LoggedImage> images in TempLoggedImages)
                    {
                        foreach (BasicLogLineParser.LoggedImage item in images)
                        {
                            if (EntryPoint.IsCompoundImagePath(item.RawFilePath, out string path, out string r))
                            {
                                if (Path.GetFileName(r) == fileName || Path.GetFileName(path) == fileName)
                                {
                                    timeO = item.Time;
                                    break;
                                }
                                else
                                    continue;
                            }
                            else
                            {
                                if (Path.GetFileName(item.RawFilePath) == fileName)
                                {
                                    timeO = item.Time;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // A result still equal to the fallback is taken as a missing date. This is counted
            // only when flight plans were supplied, as for missing missions.
            if (timeO.ToDateTime(DateTimeKind.Utc) == time.ToDateTime(DateTimeKind.Utc) && flightPlanPath.Count > 0)
            {
                _noDateCounter++;
            }

            return timeO;
        }

        public List<string> GetSummary()
        {
            // Lines built earlier in the same state are reused. Copy or test results that change
            // afterwards show up only once CurrentState moves to another state.
            if (!_lastSummary.Equals(default((State, List<string>))) && _lastSummary.state == CurrentState)
            {
                return _lastSummary.lines;
            }
            List<string> lines = new List<string>();
            switch (CurrentState)
            {
                case State.Created:
                    lines.Add($"Created new copy job. {_creationTime:g}");
                    break;
                case State.Running:
                    lines.Add("Copy job currently running");
                    break;
                case State.Done:
                    lines.Add("Copy job ran to completion");
                    // The hh:mm:ss format shows the hour part only, so a run of 1 day 2 h 5 min
                    // prints as "02:05:00".
                    lines.Add($"Run time: {EndTime - StartTime:hh\\:mm\\:ss}");
                    break;
                case State.Cancelled:
                    lines.Add("Copy job was canceled");
                    lines.Add($"Run time: {EndTime - StartTime:hh\\:mm\\:ss}");
                    break;
            }

            var copiedFileCounter = 0;
            var copiedImageCounter = 0;
            var failedCopyCounter = 0;
            var alreadyExistsCounter = 0;
            var completedTests = 0;

            var failedTests = new List<string>();
            // Each job goes into at most one copy-result bucket; a result outside the three listed
            // cases is not counted in any of them.
            foreach(var item in FileCopyJobs)
            {
                switch(item.Result)
                {
                    case FileCopyJob.CopyResult.kFileCopied:
                        copiedFileCounter++;
                        if (item.FileType == FileCopyJob.Type.Image)
                            copiedImageCounter++;
                        break;
                    case FileCopyJob.CopyResult.kFileCopyFailed:
                        failedCopyCounter++;
                        break;
                    case FileCopyJob.CopyResult.kFileCopyNotNeeded:
                        alreadyExistsCounter++;
                        break;
                }
                // A job with failed tests adds one line per failing test label. A job with results
                // and no failure counts as one passed image.
                if(item.FailedTest)
                {
                    foreach (var (label, _) in item.TestsResults.Where(i => !i.Value.Succeed).ToList())
                    {
                        failedTests.Add(item.To + " failed " + label);
                    }
                }
                else if(item.TestsResults != null)
                    completedTests++;
            }
            lines.Add($"Files found:          {TotalItems}");
            lines.Add($"Files copied:         {copiedFileCounter}");
            if(copiedImageCounter > 0)
                lines.Add($"Images copied:        {copiedImageCounter}");
            lines.Add($"Files already exists: {alreadyExistsCounter}");
            if(failedCopyCounter > 0)
                lines.Add($"Files failed copy:    {failedCopyCounter}");
            if (completedTests > 0)
                lines.Add($"Images passed test:    {completedTests}");
            if (failedTests.Count > 0)
            {
                lines.Add("Files failed tests:");
                lines.AddRange(failedTests);
            }

            if (_noMissionCounter > 0)
                lines.Add($"Could not find mission for {_noMissionCounter} images");
            if (_noFlightPlanCounter > 0)
                lines.Add($"Could not find flight plan name for {_noFlightPlanCounter} images");
            if (_noDateCounter > 0)
                lines.Add($"Could not find date for {_noDateCounter} images");

            // Stores the lines with the state they were built for; the check at the top of the
            // method uses this pair.
            _lastSummary = (CurrentState, lines);
            return lines;
        }
    }
}
