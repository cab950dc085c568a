/*
 * Finds groups of images that look like duplicate captures once a project has been analyzed, and
 * publishes them as a map from a group key to image unique IDs. The constructor subscribes to the
 * IsProjectAnalyzed event with client id 0. HandleDataEvent routes that event to
 * OnProjectAnalyzed, which runs Calculate and then FindDuplicates on a background task under a
 * fresh CancellationTokenSource. Unloading the project cancels that source and blocks until the
 * task's continuation clears it. Results are written under lock(this) both to a field and to
 * ProjectManager.DuplicateList, and DuplicateImages reads them under the same lock.
 */
using Caliburn.Micro;
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.Utils;
using VelvaTo;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using static iXProcess.FlightPlanUtils.FlightPlanAnalyzer;
using static VelvaTo.FlightManagement.PostFlight.MissionExecution;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXProcess.Project
{
    /// <summary>
    /// Listens for project-analysis events and owns the background duplicate search along with its
    /// progress UI objects.
    /// </summary>
    internal class Duplicates : IDataEventHandler
    {
        //! Reference to the project manager
        private ProjectManager _projectManager;

        //! Reference to the project event group
        private ProjectEventGroup _projectEventGroup;

        //! Reference to the window manager
        private IWindowManager _windowManager;

        //! Reference to the keyboard manager
        private IPreviewKeyboardHandler _keyboardHandler;

        //! Reference to the dispatcher
        private Dispatcher _dispatcher;

        //! Thread-safe dispatcher
        private DataEventDispatcher _dataEventDispatcher;

        //! Reference to the flight plan analyzer
        private FlightPlanAnalyzer _flightPlanAnalyzer;

        //! The list of duplicate images
        private Dictionary<string, List<string>> _duplicateImages = new Dictionary<string, List<string>>();

        /// <summary>
        /// Non-null only between OnProjectAnalyzed and the task continuation, which disposes it and
        /// sets it to null; UnloadingProject polls for that null.
        /// </summary>
        private CancellationTokenSource _cancelDuplicates;

        //! The progess bar model
        private IProgressBar _progress;

        //! The scoped activity
        private ScopedActivity _activity;

        /// <summary>
        /// Created in FindDuplicates together with _progress and _activity; the cancellation
        /// handler in OnProjectAnalyzed closes all three when a run is cancelled.
        /// </summary>
        private IProgressBarJobGroup _jobGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="Duplicates"/> class.
        /// </summary>
        /// <param name="projectManager">The project manager</param>
        /// <param name="projectEventGroup">The project event group</param>
        /// <param name="windowManager">The window manager</param>
        /// <param name="keyboardHandler">The keyboard handler</param>
        /// <param name="dispatcher">The dispatcher</param>
        public Duplicates(
            ProjectManager projectManager, 
            ProjectEventGroup projectEventGroup, 
            IWindowManager windowManager,
            IPreviewKeyboardHandler keyboardHandler,
            Dispatcher dispatcher)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
            _dispatcher = dispatcher;

            // Events arrive through the dispatcher of the thread that constructs this instance,
            // not through the injected _dispatcher.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // Client id 0 is the value HandleDataEvent checks for.
            _projectEventGroup.IsProjectAnalyzed.Subscribe(_dataEventDispatcher, 0);

            // Lets a search that is still running be cancelled before the project goes away.
            projectManager.OnUnloadingProject += UnloadingProject;
        }

        #region DataEventHandler implementation
        /// <summary>
        /// Handles the data event.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="dataEvent">The data event.</param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client 0 is subscribed, so any other id is ignored.
            if (clientId == 0)
            {
                OnProjectAnalyzed();
            }
        }
        #endregion

        private void UnloadingProject()
        {
            // A null source means no search is running, so unloading returns at once.
            if (_cancelDuplicates != null)
            {
                DalveRix.Logging.Logger.LogInformation("Cancel duplicates");
                // Takes the same lock used when results are published, so cancelling does not
                // interleave with a result write.
                lock (this)
                {
                    _cancelDuplicates.Cancel();
                }
                // Blocks the unloading thread and polls once per second until the continuation
                // nulls the field. If the task needs 2.5 s to stop, the loop sleeps three times
                // and logs 3.
                int waitCount = 0;
                while (_cancelDuplicates != null)
                {
                    // Wait for the duplicates to cancel before exiting
                    Thread.Sleep(1000);
                    waitCount++;
                }
                DalveRix.Logging.Logger.LogInformation($"Waiting {waitCount} seconds for cancelling");

            }
        }

        /// <summary>
        /// Called when the project is analyzed.
        /// </summary>
        private void OnProjectAnalyzed()
        {
            // Each analysis event creates a new source and overwrites the field.
            _cancelDuplicates = new CancellationTokenSource();
            var cancelToken = _cancelDuplicates.Token;
            // The task is not awaited; its completion is observed only through the continuation
            // below.
            _ = Task.Run(() =>
            {
                // This sits outside the try, so an early cancellation ends the task as cancelled
                // without touching the progress objects; the continuation still runs.
                cancelToken.ThrowIfCancellationRequested();

                try
                {
                    // The analyzed event fires for both states, and a false state clears the
                    // duplicates flag instead of searching.
                    if (_projectEventGroup.IsProjectAnalyzed.Data)
                    {
                        Calculate(cancelToken);
                    }
                    else
                    {
                        _projectEventGroup.IsDuplicatesAnalyzed.Data = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Performs the cleanup that FindDuplicates performs on normal completion.
                    _progress.Close();
                    _jobGroup.Done(false);
                    _activity.Dispose();

                    DalveRix.Logging.Logger.LogDebug("Duplicates were cancelled");
                }
                catch (Exception ex)
                {
                    // Any other failure is only logged, and IsDuplicatesAnalyzed keeps its
                    // previous value.
                    DalveRix.Logging.Logger.LogWarning($"Exception when calculating duplicates: {ex.Message}");
                }
            }, _cancelDuplicates.Token).ContinueWith((_) =>
            {
                // ContinueWith with default options runs after any outcome, so clearing the field
                // here releases the wait loop in UnloadingProject.
                _cancelDuplicates.Dispose();
                _cancelDuplicates = null;
            });
        }

        /// <summary>
        /// Calculates this instance.
        /// </summary>
        private void Calculate(CancellationToken cancellationToken)
        {
            // Cached in a field because FindDuplicates reads the flight lines from it.
            _flightPlanAnalyzer = _projectManager.FlightPlanAnalyzer;
            if (_flightPlanAnalyzer == null)
            {
                DalveRix.Logging.Logger.LogWarning("Unexpected: flight analyzed without an analyzer!");
                // Without an analyzer the result is empty and IsDuplicatesAnalyzed is not set.
                _duplicateImages = new Dictionary<string, List<string>>();
            }
            else
            {
                FindDuplicates(cancellationToken);
            }
        }

        /// <summary>
        /// Checks given images for potential duplicates.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token</param>
        private void FindDuplicates(CancellationToken cancellationToken)
        {
            // Disposed at the end of FindDuplicates or in the cancellation handler.
            _activity = new ScopedActivity("Finding Duplicates...");

            int flightLineCount = _flightPlanAnalyzer.FlightLines.Count;

            _jobGroup = MultiProgressBar.Create("Find Duplicates", false);
            _progress = _jobGroup.AddJob("Analyzing");
            // The maximum is the flight-line count; the saved-list path reports the full count in
            // one update.
            _progress.SetMax(flightLineCount);

            Dictionary<string, List<string>> duplicateImages = new Dictionary<string, List<string>>();
            // A non-empty saved list is reused as is, with no recomputation and no
            // DuplicatesUpdated signal; the local map stays empty.
            if (_projectManager.DuplicateList.Count > 0)
            {
                _progress.UpdateProgress(flightLineCount, "Reading saved duplicates");
                _duplicateImages = _projectManager.DuplicateList;
            }
            else
            {
                // Maps each flight-line ID to its index in FlightLines, and later iteration
                // follows ID sort order. Example: IDs 3, 5, 3, -1 give {3:0, 5:1} and
                // duplicateCount 1.
                var flightLineIdMap = new SortedDictionary<FlightLineId, int>();
                {
                    int duplicateCount = 0;
                    int number = 0;
                    foreach (var flightLine in _flightPlanAnalyzer.FlightLines)
                    {
                        try
                        {
                            var id = flightLine.ID;
                            // Add throws on an id that is already present. That exception is
                            // counted as a duplicate line number instead of stopping the loop.
                            if (id.Id != -1)
                                flightLineIdMap.Add(flightLine.ID, number);
                        }
                        catch (Exception)
                        {
                            duplicateCount = duplicateCount + 1;
                        }
                        // The index counter advances for every line, including lines with id -1
                        // and repeated ids, so each stored value is the line's index in FlightLines.
                        number++;
                    }

                    if (duplicateCount > 0)
                    {
                        // Only a warning: processing continues, and a repeated ID keeps the index
                        // of its first occurrence.
                        string message = $"There are {duplicateCount} duplicate line numbers\nImage mapping might be wrong in this case";
                        PopupMessage.Show(-1, "Project Analysis", message, null, true);
                    }

                    // Image projects compare logged lines across passes; other projects count
                    // images per line position against the number of cameras.
                    if (_projectManager.ProjectType == ProjectType.ImageProject)
                    {
                        // Step 1: Group by LineNumber
                        Dictionary<int, List<LoggedLine>> lineNumGrouping = new Dictionary<int, List<LoggedLine>>();
                        // Collects every logged line of every mission execution into buckets keyed
                        // by line number.
                        foreach (var flightLogLine in _projectManager.MissionExecutions)
                        {
                            foreach (var logLine in flightLogLine.LoggedLines)
                            {
                                int lineNum = logLine.LineNumber;
                                if (!lineNumGrouping.ContainsKey(lineNum))
                                {
                                    lineNumGrouping.Add(lineNum, new List<LoggedLine>());
                                    lineNumGrouping[lineNum].Add(logLine);
                                }
                                else if (lineNumGrouping.ContainsKey(lineNum))
                                {
                                    lineNumGrouping[lineNum].Add(logLine);
                                }
                            }
                        }
                        // Delete LoggedLines with unique line numbers
                        IEnumerable<List<LoggedLine>> testmatch = lineNumGrouping.Values.ToList().Where(l => l.Count > 1);

                        // Step 2: Check for duplicates
                        var uniqueLogLine = new List<LoggedLine>();
                        // Flattens all logged lines whose line number occurs at least twice; a
                        // line flown only once has no other pass to match.
                        foreach (var t in testmatch) uniqueLogLine.AddRange(t);
                        var duplicateIDRemap = new Dictionary<string, string>();
                        // The comparison is pairwise over all retained lines, so each pair is
                        // visited from both sides; the TryAdd and Contains checks below stop an ID
                        // from being added twice.
                        for (int i = 0; i < uniqueLogLine.Count; i++)
                        {
                            var currLogLine = uniqueLogLine[i];
                            // Resets for each logged line, so the count part of new keys restarts
                            // at 1 for each line.
                            int duplicateNum = 0;
                            foreach (KeyValuePair<string, LoggedImage> currPoint in currLogLine.Images)
                            {
                                for (int j = 0; j < uniqueLogLine.Count; j++)
                                {
                                    var compareLogLine = uniqueLogLine[j];
                                    if (compareLogLine.LineNumber == currLogLine.LineNumber)
                                    {
                                        foreach (KeyValuePair<string, LoggedImage> comparePoint in compareLogLine.Images)
                                        {
                                            // Pairs must use the same camera configuration and be
                                            // different images.
                                            if (comparePoint.Value.CameraConfiguration.Id == currPoint.Value.CameraConfiguration.Id
                                                && comparePoint.Value.UniqueId != currPoint.Value.UniqueId)
                                            {
                                                bool possibleDuplicate = false;
                                                if (compareLogLine.LineNumber == currLogLine.LineNumber
                                                    && compareLogLine.LinePass != currLogLine.LinePass
                                                    && comparePoint.Value.NumInLine == currPoint.Value.NumInLine)
                                                {
                                                    // same lineNumber, different LinePass, same NumInLine
                                                    possibleDuplicate = true;
                                                }
                                                if (possibleDuplicate)
                                                {
                                                    // Each matched pair triggers a linear scan of
                                                    // FullSet to find the ImageData for both unique IDs.
                                                    var imgOne = _projectManager.FullSet.Images.Values.FirstOrDefault(i => i.UniqueID == comparePoint.Value.UniqueId);
                                                    var imgTwo = _projectManager.FullSet.Images.Values.FirstOrDefault(i => i.UniqueID == currPoint.Value.UniqueId);
                                                    // An image that already belongs to a group reuses
                                                    // its key; otherwise a new key is made and
                                                    // duplicateNum advances.
                                                    duplicateIDRemap.TryGetValue(imgOne.UniqueID, out string duplicateKeyOne);
                                                    if (string.IsNullOrEmpty(duplicateKeyOne))
                                                    {
                                                        duplicateKeyOne = CreateKey(imgOne, ++duplicateNum);
                                                    }
                                                    duplicateIDRemap.TryGetValue(imgTwo.UniqueID, out string duplicateKeyTwo);
                                                    if (string.IsNullOrEmpty(duplicateKeyTwo))
                                                    {
                                                        duplicateKeyTwo = CreateKey(imgTwo, ++duplicateNum);
                                                    }

                                                    string possibleRemap = "";
                                                    // If either image is already mapped, the pair joins
                                                    // that group, and imgOne's mapping is preferred.
                                                    // Example: A maps to "7-1-…"; for the pair (B, A), B
                                                    // has no mapping, so B joins A's group.
                                                    if (duplicateIDRemap.TryGetValue(imgOne.UniqueID, out possibleRemap))
                                                    {
                                                        duplicateKeyOne = possibleRemap;
                                                    }
                                                    else if (duplicateIDRemap.TryGetValue(imgTwo.UniqueID, out possibleRemap))
                                                    {
                                                        duplicateKeyOne = possibleRemap;
                                                    }

                                                    if (!string.IsNullOrEmpty(possibleRemap))
                                                    {
                                                        duplicateKeyOne = possibleRemap;
                                                    }

                                                    // Remap id
                                                    duplicateIDRemap.TryAdd(imgOne.UniqueID, duplicateKeyOne);
                                                    duplicateIDRemap.TryAdd(imgTwo.UniqueID, duplicateKeyOne);

                                                    // Add duplicates
                                                    if (!duplicateImages.ContainsKey(duplicateKeyOne))
                                                    {
                                                        duplicateImages.Add(duplicateKeyOne, new List<string>());
                                                        duplicateImages[duplicateKeyOne].Add(imgOne.UniqueID);
                                                        duplicateImages[duplicateKeyOne].Add(imgTwo.UniqueID);
                                                        imgOne.IsDuplicate = true;
                                                        imgTwo.IsDuplicate = true;
                                                    }
                                                    else
                                                    {
                                                        if (!duplicateImages[duplicateKeyOne].Contains(imgOne.UniqueID))
                                                        {
                                                            duplicateImages[duplicateKeyOne].Add(imgOne.UniqueID);
                                                            imgOne.IsDuplicate = true;
                                                        }
                                                        if (!duplicateImages[duplicateKeyOne].Contains(imgTwo.UniqueID))
                                                        {

                                                            duplicateImages[duplicateKeyOne].Add(imgTwo.UniqueID);
                                                            imgTwo.IsDuplicate = true;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            // Published and signalled after each logged line, so listeners see a
                            // growing result; the same dictionary instance is assigned every time.
                            lock (this)
                            {
                                _duplicateImages = duplicateImages;
                                _projectManager.DuplicateList = duplicateImages;
                            }
                            _projectEventGroup.DuplicatesUpdated.Signal();// Signal to order list to update
                        }
                    }
                    else
                    {
                        // YIQ PAS
                        var cameraSystemConfiguration = _projectManager.ParsedCameraSystemConfiguration;
                        // Each distinct line ID is visited once, in sorted order, at its first
                        // index.
                        foreach (KeyValuePair<FlightLineId, int> flightLineIdToIndex in flightLineIdMap)
                        {
                            FlightLine line = _flightPlanAnalyzer.FlightLines[flightLineIdToIndex.Value];
                            _progress.UpdateProgress(1, "Analyze Line " + line.ID.ToString());

                            // numInLine is 1 based!
                            for (int noInLine = 1; noInLine <= line.ExpectedCaptures; noInLine++)
                            {
                                // Takes the smallest NumInLine over all images minus one, and uses
                                // it as an offset only when it exceeds 5000. Example: a minimum of
                                // 7001 gives offset 7000, so noInLine 1 matches 7001; a minimum of
                                // 3 gives no offset.
                                int numInLine = _projectManager.FullSet.Images.Min(i => i.Value.LoggedImage.NumInLine) - 1;
                                int adjustNoInLine = 0;
                                if (numInLine > 5000)
                                {
                                    adjustNoInLine = numInLine;
                                }

                                var duplicates = _projectManager.FullSet.Images
                                    .Where(img => img.Value.LoggedImage.LineNum == line.ID.Id && img.Value.LoggedImage.NumInLine == noInLine + adjustNoInLine).ToList();
                                if (duplicates.Count > cameraSystemConfiguration.Cameras.Count)
                                {
                                    foreach (var duplicate in _projectManager.FullSet.Images
                                        .Where(img => img.Value.LoggedImage.LineNum == line.ID.Id && img.Value.LoggedImage.NumInLine == noInLine + adjustNoInLine))
                                    {
                                        var image = duplicate.Value.LoggedImage;
                                        // In this path, cancellation is checked once per flagged
                                        // image.
                                        cancellationToken.ThrowIfCancellationRequested();
                                        // Images with the same CorrectedNiceName are collected
                                        // under one key.
                                        var dupKey = duplicate.Value.CorrectedNiceName;
                                        if (!duplicateImages.ContainsKey(dupKey))
                                        {
                                            duplicateImages.Add(dupKey, new List<string>());
                                            duplicateImages[dupKey].Add(duplicate.Value.UniqueID);
                                            duplicate.Value.IsDuplicate = true;
                                        }
                                        else if (duplicateImages.ContainsKey(dupKey))
                                        {
                                            duplicateImages[dupKey].Add(duplicate.Value.UniqueID);
                                            duplicate.Value.IsDuplicate = true;
                                        }
                                        else
                                        {
                                            DalveRix.Logging.Logger.LogWarning($"Unexpected key: {dupKey}");
                                        }
                                    }
                                }
                            }

                            // Published and signalled once per flight line.
                            lock (this)
                            {
                                _duplicateImages = duplicateImages;
                                _projectManager.DuplicateList = duplicateImages;
                            }

                            _projectEventGroup.DuplicatesUpdated.Signal();// Signal to order list to update
                        }
                    }

                    // Checked again after either strategy; in the image-project path this is the
                    // only check, so a cancellation there surfaces only after all comparisons
                    // finish.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            static string CreateKey(ImageData image, int count)
            {
                return image.LoggedImage.LineNum.ToString() + $"-{count}-" + image.GetCorrectedCameraOrientation().ToString();
            }
            // Reached after either strategy or the saved-list path, but not after a cancellation
            // or exception.
            _projectEventGroup.IsDuplicatesAnalyzed.Data = true;

            _progress.Close();
            _jobGroup.Done(false);
            _activity.Dispose();
        }

        /// <summary>
        /// Gets the duplicate images.
        /// </summary>
        /// <value>
        /// The duplicate images.
        /// </value>
        public Dictionary<string, List<string>> DuplicateImages
        {
            get
            {
                lock (this)
                {
                    // A new dictionary over the same lists, so callers can add or remove keys
                    // without affecting the stored map, while list contents stay shared.
                    return new Dictionary<string, List<string>>(_duplicateImages);
                }
            }
        }
    }
}
