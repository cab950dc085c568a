/*
 * Runs up to three checks over a set of project images on a background task and records failures
 * as problem tags on each ImageData. OnRun cancels any earlier run, then executes the "Missing
 * File", "Corrupt File" and "Missing compound" passes in that order, each only when its toggle in
 * CheckImagesEventGroup is on. Progress is pushed to the UI thread through OnImageChecked, and
 * OnCheckDone plus the ChecksDone signal follow when the task ends. _testsRun records per check
 * title whether the check ran to the end, and is reset when a project is loaded. The file tests
 * themselves are delegated to ImageCheck subclasses.
 */
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Utils;
using DalveRix.DataEvents;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using DalveRix.Logging;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;

namespace iXProcess.ImageChecks
{
    class CheckImage : PropertyChangedBase, IDataEventHandler
    {
        readonly private iXProcess.Project.ProjectManager _projectManager;
        /// <summary>
        /// Set when any image fails any pass of the current run; read by ChecksDone to pick the
        /// message.
        /// </summary>
        bool _issue = false;
        /// <summary>
        /// Arguments: progress count, maximum, text, and the image just checked, or null for the
        /// final report.
        /// </summary>
        public event Action<int, int, string, ImageData> OnImageChecked;
        /// <summary>
        /// Every call here passes false first, then a message and the _testsRun dictionary itself,
        /// not a copy.
        /// </summary>
        public event Action<bool, string, Dictionary<string, bool>> OnCheckDone;
        /// <summary>
        /// Replaced on each OnRun; Cancel and ChecksDone act on whichever source is current.
        /// </summary>
        CancellationTokenSource _cancelToken;

        public FindIIQImageCheck FindIIQImageCheck { get; set; }
        public FrameSizeImageCheck MetadataImageCheck { get; set; }
        public VerifyCompoundCheck VerifyCompoundCheck { get; set; }

        /// <summary>
        /// Maps a check title to true when that check was enabled and not cancelled in the latest
        /// run, and to false otherwise; the disabled branches for the first and third checks keep
        /// an existing entry.
        /// </summary>
        Dictionary<string, bool> _testsRun = new Dictionary<string, bool>();
        #region Eventhandling
        /// <summary>
        /// Client ids passed with each subscription so HandleDataEvent can tell which value
        /// changed.
        /// </summary>
        enum EventId
        {
            kCheckIIQFile,
            kCheckSize,
            kIsProjectLoaded,
            kVerifyCompound,
        };
        private DataEventDispatcher _dataEventDispatcher;
        private CheckImagesEventGroup _checkImagesEventGroup;
        private System.Windows.Threading.Dispatcher _uiDispatcher;
        private readonly ProjectEventGroup _projectEventGroup;

        /// <summary>
        /// The toggles live in the event group, so other subscribers see the same value; the change
        /// notice for bindings arrives later through HandleDataEvent.
        /// </summary>
        public bool CheckIIQFile
        {
            get { return _checkImagesEventGroup.FindIIQFile.Data; }
            set { _checkImagesEventGroup.FindIIQFile.Data = value; }
        }

        public bool CheckSize
        {
            get { return _checkImagesEventGroup.CheckSize.Data; }
            set { _checkImagesEventGroup.CheckSize.Data = value; }
        }
        public bool VerifyCompound
        {
            get { return _checkImagesEventGroup.VerifyCompound.Data; }
            set { _checkImagesEventGroup.VerifyCompound.Data = value; }
        }

        /// <summary>
        /// Called on the dispatcher captured in the constructor. A project load clears _testsRun
        /// only when IsProjectLoaded reads true.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    {
                        if (_projectEventGroup.IsProjectLoaded.Data)
                        {
                            _testsRun = new Dictionary<string, bool>();
                        }
                    }
                    break;
                case EventId.kCheckIIQFile:
                    NotifyOfPropertyChange(() => CheckIIQFile);
                    break;
                case EventId.kCheckSize:
                    NotifyOfPropertyChange(() => CheckSize);
                    break;
                case EventId.kVerifyCompound:
                    NotifyOfPropertyChange(() => VerifyCompound);
                    break;
            }

        }
        #endregion

        public CheckImage(ProjectManager projectManager, CheckImagesEventGroup checkImagesEventGroup, ProjectEventGroup projectEventGroup)
        {
            _projectManager = projectManager;
            _checkImagesEventGroup = checkImagesEventGroup;
            _projectEventGroup = projectEventGroup;

            FindIIQImageCheck = new FindIIQImageCheck();
            MetadataImageCheck = new FrameSizeImageCheck();
            VerifyCompoundCheck = new VerifyCompoundCheck();

            // Dispatcher.CurrentDispatcher belongs to the calling thread, so the instance must be
            // built on the UI thread for progress and completion reports to reach the UI.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _checkImagesEventGroup.FindIIQFile.Subscribe(_dataEventDispatcher, (int)EventId.kCheckIIQFile);
            _checkImagesEventGroup.CheckSize.Subscribe(_dataEventDispatcher, (int)EventId.kCheckSize);
            _checkImagesEventGroup.VerifyCompound.Subscribe(_dataEventDispatcher, (int)EventId.kVerifyCompound);
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
        }

        /// <summary>
        /// Returns at once; the checks run on a thread-pool task. A pass replaces tags only on the
        /// images it reaches, so after a cancellation some images keep older tags.
        /// </summary>
        public void OnRun(Dictionary<string, ImageData> imageList)
        {
            _issue = false;

            if (_cancelToken != null)
            {
                // An earlier run sees its token cancelled and stops at its next image.
                _cancelToken.Cancel();
                _cancelToken.Dispose();
            }

            _cancelToken = new CancellationTokenSource();
            var options = new ParallelOptions()
            {
                CancellationToken = _cancelToken.Token,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            // The titles serve as keys in _testsRun and as problem tag names.
            List<string> listOfChecks = new List<string> { FindIIQImageCheck.Title, MetadataImageCheck.Title, VerifyCompoundCheck.Title };
            // Counts every check for every image, whether enabled or not: 200 images give 600.
            // With only the first check on, progress ends at 200 plus the final step, 201 of 600.
            int maxProgress = imageList.Count * listOfChecks.Count;
            int progress = 0;

            // If the token is already cancelled when the task would start, the body is skipped;
            // the ContinueWith below still runs ChecksDone.
            Task.Run(() =>
            {
                var activity = new ScopedActivity("Running checks...");
                try
                {
                    string iiqTitle = listOfChecks[0];
                    if (CheckIIQFile)
                    {
                        // Either branch leaves the entry true; a cancellation below sets it to
                        // false.
                        if (!_testsRun.ContainsKey(iiqTitle))
                        {
                            _testsRun.Add(iiqTitle, true);
                        }
                        else
                        {
                            _testsRun.Remove(iiqTitle);
                            _testsRun.Add(iiqTitle, true);
                        }

                        foreach (var item in imageList.Values)
                        {
                            // Cancellation is checked once per image, so the image already being
                            // tested is finished.
                            if (options.CancellationToken.IsCancellationRequested)
                            {
                                _testsRun[iiqTitle] = false;
                                break;
                            }

                            // This pass uses IsIIQFileLocated, which only checks that the path
                            // analyzer returns the needed paths.
                            if (!IsIIQFileLocated(item, _cancelToken))
                            {
                                // A pass removes its tag from images that now pass, so a rerun
                                // clears earlier failures.
                                item.AddProblemTag(iiqTitle);
                                _issue = true;
                            }
                            else
                            {
                                item.RemoveProblemTag(iiqTitle);
                            }

                            var currProgress = Interlocked.Increment(ref progress);

                            // Only every hundredth step is reported in this pass: 250 images
                            // report at 100 and 200.
                            if ((currProgress % 100) == 0)
                            {
                                ImageChecked(currProgress, maxProgress, $"Checking image {item.GeographicNiceName}", item);
                            }
                        }
                    }
                    else
                    {
                        // When the check is disabled, an entry is added as false only if none
                        // exists; an existing entry, even one left true by an earlier run, is kept
                        // as is.
                        if (!_testsRun.FirstOrDefault(k => k.Key == iiqTitle).Value)
                            _testsRun.TryAdd(iiqTitle, false);
                    }


                    string sizeTitle = listOfChecks[1];
                    if (CheckSize)
                    {
                        if (!_testsRun.ContainsKey(sizeTitle))
                        {
                            _testsRun.Add(sizeTitle, true);
                        }
                        else
                        {
                            _testsRun.Remove(sizeTitle);
                            _testsRun.Add(sizeTitle, true);
                        }

                        try
                        {
                            // Images tagged with the missing-file title are skipped, including
                            // tags left from an earlier run when the first pass is off; skipped
                            // images keep any earlier size tag.
                            foreach (var item in imageList.Values.Where(i => !i.ProblemTags.Contains(iiqTitle)))
                            {
                                if (options.CancellationToken.IsCancellationRequested)
                                {
                                    _testsRun[sizeTitle] = false;
                                    break;
                                }

                                if (!SizeCheck(item, _cancelToken))
                                {
                                    item.AddProblemTag(sizeTitle);

                                    _issue = true;
                                }
                                else
                                {
                                    item.RemoveProblemTag(sizeTitle);
                                }

                                var currProgress = Interlocked.Increment(ref progress);

                                // Unlike the other passes, every image here is reported to the UI.
                                ImageChecked(currProgress, maxProgress, $"Checking image {item.GeographicNiceName}", item);

                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // A cancellation exception reaching this loop marks the size check as
                            // not completed.
                            _testsRun[sizeTitle] = false;
                        }
                    }
                    else
                    {
                        // Unlike the other two checks, a disabled size check is always recorded as
                        // false.
                        if (!_testsRun.ContainsKey(sizeTitle))
                        {
                            _testsRun.Add(sizeTitle, false);
                        }
                        else
                        {
                            _testsRun.Remove(sizeTitle);
                            _testsRun.Add(sizeTitle, false);
                        }
                    }


                    string compoundTitle = listOfChecks[2];
                    if (VerifyCompound)
                    {
                        if (!_testsRun.ContainsKey(compoundTitle))
                        {
                            _testsRun.Add(compoundTitle, true);
                        }
                        else
                        {
                            _testsRun.Remove(compoundTitle);
                            _testsRun.Add(compoundTitle, true);
                        }

                        try
                        {
                            foreach (var item in imageList.Values)
                            {
                                if (options.CancellationToken.IsCancellationRequested)
                                {
                                    _testsRun[compoundTitle] = false;
                                    break;
                                }

                                // Runs over all images, including ones tagged as missing.
                                if (!VerifyCompoundImages(item, _cancelToken))
                                {
                                    item.AddProblemTag(compoundTitle);
                                    _issue = true;
                                }
                                else
                                {
                                    item.RemoveProblemTag(compoundTitle);
                                }

                                var currProgress = Interlocked.Increment(ref progress);

                                if ((currProgress % 100) == 0)
                                {
                                    ImageChecked(currProgress, maxProgress, $"Checking image {item.GeographicNiceName}", item);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            _testsRun[compoundTitle] = false;
                        }
                    }
                    else
                    {
                        // Same rule as for the first check: an existing entry is kept.
                        if (!_testsRun.FirstOrDefault(k => k.Key == compoundTitle).Value)
                            _testsRun.TryAdd(compoundTitle, false);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception ends the remaining passes; it is only logged, and the
                    // final report and ChecksDone still follow.
                    Logger.LogDebug($"Checking failed. {e.Message}");
                }
                // Reached after all passes or after the catch, so the activity ends before the
                // final report whether or not a pass threw.
                activity.Dispose();

                // this will feed an UI when all checks are done
                Interlocked.Increment(ref progress);
                // The final report carries a null image and a count one past the last image step.
                ImageChecked(progress, maxProgress, "Checks Done", null);
            }, _cancelToken.Token).ContinueWith(_ =>
            {
                ChecksDone(_testsRun);
            });
        }
        /// <summary>
        /// Reads the current token source, which after a newer OnRun belongs to that run. Posts
        /// with BeginInvoke, so it does not wait for the UI; the ChecksDone signal is sent after
        /// the callback.
        /// </summary>
        void ChecksDone(Dictionary<string, bool> numOfChecks)
        {
            if (_cancelToken.IsCancellationRequested)
            {
                _uiDispatcher.BeginInvoke((Action)(() =>
                {
                    OnCheckDone?.Invoke(false, "Checks cancelled", numOfChecks);
                    _checkImagesEventGroup.ChecksDone.Signal();
                }));
            }
            else
            {
                _uiDispatcher.BeginInvoke((Action)(() =>
                {
                    if (_issue)
                    {
                        OnCheckDone?.Invoke(false, "One or more images had problems", numOfChecks);
                    }
                    else
                    {
                        OnCheckDone?.Invoke(false, "No problems found", numOfChecks);
                    }
                    _checkImagesEventGroup.ChecksDone.Signal();
                }));
            }
        }
        /// <summary>
        /// Invoke is synchronous, so the worker waits at Background priority until the UI has
        /// handled the report, which keeps the worker from getting ahead of the UI.
        /// </summary>
        void ImageChecked(int progress, int maxProgress, string progressText, ImageData imageData)
        {
            _uiDispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
            {
                OnImageChecked?.Invoke(progress, maxProgress, progressText, imageData);
            }));
        }
        /// <summary>
        /// Only signals the token; the worker stops at its next per-image check.
        /// </summary>
        public void Cancel()
        {
            _cancelToken?.Cancel();
        }

        /// <summary>
        /// Touches no files and ignores cancellation. Returns true when the left path is non-empty
        /// and, for a compound image, the right path is too.
        /// </summary>
        public bool IsIIQFileLocated(ImageData image, CancellationTokenSource cancellation)
        {
            bool isCompound = _projectManager.PathAnalyzer.IsCompoundImage(image.UniqueID);
            string left = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
            string right = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);

            if (string.IsNullOrEmpty(left))
            {
                return false;
            }

            if (isCompound && string.IsNullOrEmpty(right))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Checks the files on disk through FindIIQImageCheck: the left file first, then the right
        /// one only for a compound image.
        /// </summary>
        public bool FindIIQFile(ImageData image, CancellationTokenSource cancellation)
        {
            bool isCompound = _projectManager.PathAnalyzer.IsCompoundImage(image.UniqueID);
            string left = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
            string right = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);

            if (!FindIIQImageCheck.RunTest(left, cancellation).Succeed)
            {
                return false;
            }
            if (isCompound)
            {
                return FindIIQImageCheck.RunTest(right, cancellation).Succeed;
            }

            return true;
        }

        public bool VerifyCompoundImages(ImageData image, CancellationTokenSource cancellation)
        {
            // Images whose camera model string lacks "280" pass without a test; the others are
            // tested on the logged raw file path.
            if (!image.Configuration.HwCameraConfiguration.CameraModel.Contains("280"))
                return true;
            return VerifyCompoundCheck.RunTest(image.LoggedImage.RawFilePath, cancellation).Succeed;
        }

        /// <summary>
        /// Same order as FindIIQFile, using the corrupt-file check; a failing left file skips the
        /// right one.
        /// </summary>
        public bool SizeCheck(ImageData image, System.Threading.CancellationTokenSource cancellation)
        {
            bool isCompound = _projectManager.PathAnalyzer.IsCompoundImage(image.UniqueID);
            string left = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
            string right = _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);

            if (!MetadataImageCheck.RunTest(left, cancellation).Succeed)
            {
                return false;
            }
            if (isCompound)
                return MetadataImageCheck.RunTest(right, cancellation).Succeed;
            return true;
        }
    }

    class FindIIQImageCheck : ImageCheck
    {
        public FindIIQImageCheck() : base("Missing File", "Will check whether the IIQ file exists")
        {
        }
        protected override ImageCheckResult Test(string imagePath, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new ImageCheckResult(false, $"{Title} on {imagePath} was cancelled");

            }
            // Passes when File.Exists is true for the path, which is false for null or empty
            // paths.
            return new ImageCheckResult(File.Exists(imagePath), "");

        }
    }

    class FrameSizeImageCheck : ImageCheck
    {
        public FrameSizeImageCheck() : base("Corrupt File", "Will check whether the metadata can be accessed")
        {
        }

        protected override ImageCheckResult Test(string imagePath, CancellationToken cancellationToken)
        {
            // A missing file fails before cancellation is considered.
            if(!File.Exists(imagePath))
            {
                return new ImageCheckResult(false, $"{imagePath} - file do not exists");
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return new ImageCheckResult(false, $"{Title} on {imagePath} was cancelled");
            }
            // The image engine opens the file; a null result counts as a failure.
            var image = ImageEngine.Contract.EntryPoint.CreateImage(imagePath);
            if (image == null)
            {
                return new ImageCheckResult(false, $"{imagePath} - could not open image");
            }

            int height = image.Metadata.Height;
            int width = image.Metadata.Width;
            image.Dispose();

            // when a corrupted image causes reading error, width/height are 0
            return new ImageCheckResult(height != 0 && width != 0, "");
        }
    }

    class VerifyCompoundCheck : ImageCheck
    {
        public VerifyCompoundCheck() : base("Missing compound", "Will check whether the left and right IIQ file both exists")
        {
        }

        protected override ImageCheckResult Test(string imagePath, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new ImageCheckResult(false, $"{Title} on {imagePath} was cancelled");

            }

            string left;
            string right;

            // Passes when the engine recognizes the path as a compound image.
            var isCompound = ImageEngine.Contract.EntryPoint.IsCompoundImagePath(imagePath,out left, out right);
            return new ImageCheckResult(isCompound, "");
        }
    }
}
