/*
 * Checks that the images can be colour balanced, then makes sure each one has an IIQ-based preview
 * in the project's current IIQ preview set, asking the previews manager for any that are missing
 * or stale. OnRun stops with an error message if any image names repeat or any raw file is
 * missing. Otherwise it subscribes OnPreviewCreated to the manager's event and queues requests,
 * recording each pending image in _imagesInProgress. It then blocks on _blockingEvent until the
 * handler has removed every pending image. The run ends in one of three ways: it returns, it
 * throws on cancellation, or it reports the images whose previews failed.
 */
using iXProcess.Project;
using iXProcess.PreviewsManagement;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.Utils;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using iXProcess.ColorBalancing;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    // Generate previews from IIQ-files
    // Job will take a list of images and a ProjectManager to set it on
    class GeneratePreviewJob : AnalysisJob
    {
        private ProjectManager _projectManager;
        /// <summary>
        /// Optional per-image exposure results keyed by UniqueID; when an entry exists, its Gain
        /// overrides the gain in that image's convert config.
        /// </summary>
        private Dictionary<string, ExposureData>? _exposureDataList;
        /// <summary>
        /// Images requested but not yet reported back. OnRun and OnPreviewCreated both lock on this
        /// list before touching it, and the run finishes waiting when the list becomes empty.
        /// </summary>
        private List<ImageData> _imagesInProgress = new List<ImageData>();
        private List<ImageData> _imagesFailed = new List<ImageData>();
        /// <summary>
        /// Set by OnPreviewCreated when the pending list becomes empty, and waited on by OnRun.
        /// </summary>
        private AutoResetEvent _blockingEvent = new AutoResetEvent(false);
        private bool _overwrite;
        private int _totalNoOfImagesToProcess;
        private int _imageNo;
        /// <summary>
        /// Time in milliseconds between successive preview callbacks; their running average drives
        /// the estimate of time left.
        /// </summary>
        private List<double> _processTimeMsList = new List<double>();
        private int _maxProgress;
        private DateTime _lastTime;

        public GeneratePreviewJob(ProjectManager projectManager, Dictionary<string, ExposureData>? exposureDataList, 
                                    Dictionary<string, ImageData> imageList, bool overwrite = false) 
            : base(imageList.Values.ToList())
        {
            Name = "New Previews";
            _projectManager = projectManager;
            _exposureDataList = exposureDataList;
            _overwrite = overwrite;
        }

        /// <summary>
        /// Starts from the image's default convert config and forces light falloff correction on,
        /// leaving every other setting as it was.
        /// </summary>
        private ConvertConfig GetConvertConfig(ImageData imageData)
        {
            ConvertConfig originalConfig = imageData.DefaultConfig;

            // LFC is needed everywhere in Color Balancing
            if (!originalConfig.LightFalloffCorrectionEnabled)
            {
                originalConfig.LightFalloffCorrectionEnabled = true;
            }

            return originalConfig;
        }
        
        protected override void OnRun()
        {
            // The two checks below report progress in steps of tickMax. For example, 1000 images
            // give tickMax 20 and a max of 20*5+1000 = 1100, while 200 images give tickMax 10 and
            // a max of 250.
            int tickMax = Math.Max(10, _imageList.Count / 50);

            int maxProgress = tickMax * 5 + _imageList.Count;
            Progress?.SetMax(maxProgress);
            
            Progress?.UpdateProgress(tickMax, $"{Name}: Check for duplicates");

            // Duplicates are found by NiceName. If there are any, the job stops here with only
            // ErrorMessage set; images are named in the message only when there are fewer than
            // ten.
            var duplicates = FindDuplicates();
            if (duplicates.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Color Balancing cannot handle duplicates.\nThere are {duplicates.Count} duplicates.\n" +
                              $"Please go to the \"Eliminate Duplicates\" workflow step to remove them.");

                if (duplicates.Count < 10)
                {
                    sb.AppendLine("");
                    foreach (var image in duplicates)
                    {
                        sb.AppendLine($"Image {image.NiceName}");
                    }
                }

                ErrorMessage = sb.ToString();
                return;
            }

            Progress?.UpdateProgress(tickMax, $"{Name}: Check for IIQ files");
            // Lists the images that lack a raw file. This failure also records those images and
            // the MissingIIQ error, so callers can act on them.
            var imgList = HasIIQFiles();
            if (imgList.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Color Balancing needs the IIQ files.\nThere are {imgList.Count} image{imgList.Count.PluEnd("s")} without.");
                if (imgList.Count < 10)
                {
                    sb.AppendLine("");
                    foreach (var image in imgList)
                    {
                        sb.AppendLine($"Image {image.NiceName}");
                    }
                }

                ImageProblemsList = imgList;
                ColorBalancingError = ColorBalancingError.MissingIIQ;
                ErrorMessage = sb.ToString();
                return;
            }

            string previewSetId = _projectManager.NewIIQPreviewSetId;

            Progress?.SetTextAndProgress("Checking Previews from IIQ files", 0);

            List<ImageData> imageList = new List<ImageData>();

            if (_overwrite)
            {
                imageList = _imageList;
            }
            else
            {
                foreach (var imageData in _imageList)
                {
                    // Without overwrite, an image is queued only when it is flagged for
                    // invalidation or has no preview in the new IIQ preview set.
                    if (imageData.InvalidatePreview
                        || !_projectManager.PreviewsManager.HasPreview(imageData.UniqueID, previewSetId))
                    {
                        imageList.Add(imageData);
                    }
                }
            }

            // Nothing to generate counts as success: progress is shown as 10 of 10 and no error is
            // set.
            if (imageList.Count == 0)
            {
                Progress?.SetMax(10);
                Progress?.SetTextAndProgress("All Previews found", 10);
                return;
            }
            
            _imageNo = 0;
            _totalNoOfImagesToProcess = imageList.Count;

            int tmpCount = imageList.Count;
            // One step per image plus one per IncrementProgress call below, which fires at ticks
            // 1, 101, 201 and so on. For 250 images that is 250 + (2 + 1) = 253.
            _maxProgress = (tmpCount + (tmpCount / 100 + 1));
            
            Progress?.SetMax(_maxProgress);
            Progress?.SetTextAndProgress("Updating Previews from IIQ files", 0);

            var previewsManager = _projectManager.PreviewsManager;

            // The handler is attached before any request is made, so no completion can arrive
            // unseen.
            previewsManager.OnPreviewCreatedEvent += OnPreviewCreated;
            bool wasCancelled = false;

            int count = 0;
            // The first callback measures its time from this moment.
            _lastTime = DateTime.Now;

            int tickCount = 0;
            
            foreach (var imageData in imageList)
            {
                var path = _projectManager.PreviewsManager.GetPreviewPath(imageData.UniqueID, _projectManager.NewIIQPreviewSetId);
                // Checked again per image. Even when the image was queued above, a request is only
                // made if overwrite is on, the image is flagged, or the high-resolution path is
                // empty.
                if (_overwrite || imageData.InvalidatePreview || string.IsNullOrEmpty(path.HighRes))
                {
                    ConvertConfig convertConfig = GetConvertConfig(imageData);

                    if (_exposureDataList != null && _exposureDataList.TryGetValue(imageData.UniqueID, out var exposureData))
                    {
                        convertConfig.Gain = (float)exposureData.Gain;
                        
                        Logger.LogDebug($"{imageData.NiceName} Gain: {convertConfig.Gain:F2}");
                    }
                    
                    // The image goes on the pending list before it is requested, so a callback
                    // that arrives at once still finds it there and can remove it.
                    lock (_imagesInProgress)
                    {
                        count++;
                        _imagesInProgress.Add(imageData);
                    }
                    previewsManager.RequestNewPreview(imageData, convertConfig, previewSetId);
                }

                if (tickCount % 100 == 1)
                {
                    Progress?.IncrementProgress();
                }

                // Cancellation is only noted here; the loop still runs to the end, and the flag
                // then skips the wait below.
                if (CancellationToken.IsCancellationRequested)
                {
                    wasCancelled = true;
                }

                tickCount++;
            }

            bool needBlock = count > 0;
            // The reset and the emptiness check happen under the same lock the handler uses to Set
            // the event. So a completion cannot fall between them: either the list is already
            // empty, or the final Set comes after this Reset.
            lock (_imagesInProgress)
            {
                _blockingEvent.Reset();
                if (_imagesInProgress.Count == 0)
                {
                    needBlock = false;
                }
            }
            _totalNoOfImagesToProcess = count;

            // The max is sized again on the requests actually made. For example, 250 listed but
            // 240 requested gives 240 + 3.
            _maxProgress = (count + (tmpCount / 100 + 1));
            Progress?.SetMax(_maxProgress);
            
            // Waits in one-second slices so a cancellation is noticed within about a second, even
            // while previews are still pending.
            while (needBlock && !wasCancelled)
            {
                if (!_blockingEvent.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    if (CancellationToken.IsCancellationRequested)
                    {
                        needBlock = false;
                        wasCancelled = true;
                    }
                }
                else
                {
                    needBlock = false;
                }
            }

            Progress?.SetProgress(_maxProgress);
            
            // The handler is detached before the outcome is handled, so any late callbacks no
            // longer change the lists.
            previewsManager.OnPreviewCreatedEvent -= OnPreviewCreated;

            if (wasCancelled)
            {
                Progress?.UpdateProgress(0, $"Cancelling");
                // Every request still pending is cancelled before OperationCanceledException ends
                // the job.
                lock (_imagesInProgress)
                {
                    foreach (var imageData in _imagesInProgress)
                    {
                        previewsManager.CancelRequestForNewPreview(imageData);
                    }
                }

                throw new OperationCanceledException();
            } else if (_imagesFailed.Count > 0)
            {
                var sb = new StringBuilder();

                // We have IIQ files, since the check passed, but the IIQ is wrong or damages in some way
                // So we don't have a preview for it and NewIIQ will fail.
                if (_imagesFailed.Count == 1)
                {
                    sb.AppendLine($"Generating previews failed for {_imagesFailed.Count} image");
                }
                else
                {
                    sb.AppendLine($"Generating previews failed for {_imagesFailed.Count} images");
                }
                sb.AppendLine("");

                // The message names at most six failed images.
                int shown = System.Math.Min(6, _imagesFailed.Count);
                for (int i = 0; i < shown; i++)
                {
                    sb.AppendLine($"{_imagesFailed[i].NiceName}");
                }

                if (shown < _imagesFailed.Count)
                {
                    sb.AppendLine(":");
                }

                ImageProblemsList = _imagesFailed;
                ColorBalancingError = ColorBalancingError.MissingIIQ;
                ErrorMessage = sb.ToString();
            }
        }

        /// <summary>
        /// Returns the images missing a raw file. A compound image needs both a left and a right
        /// raw path; any other image needs only the left one.
        /// </summary>
        private List<ImageData> HasIIQFiles()
        {
            List<ImageData> imgList = new List<ImageData>();

            foreach (var image in _imageList)
            {
                bool hasIIQFiles = false;

                hasIIQFiles = !string.IsNullOrEmpty(_projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID));
                if (image.IsCompoundImage)
                {
                    hasIIQFiles &= !string.IsNullOrEmpty(_projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID));
                }

                if (!hasIIQFiles)
                {
                    imgList.Add(image);
                }
            }

            return imgList;
        }

        private List<ImageData> FindDuplicates()
        {
            var duplicates = new List<ImageData>();

            var nameHashSet = new HashSet<string>();

            foreach (var image in _imageList)
            {
                // A null name counts as the empty string, so two unnamed images are reported as
                // duplicates. The first occurrence of a name is kept and each later one is listed.
                string name = image.NiceName ?? "";
                if (nameHashSet.Contains(name))
                {
                    duplicates.Add(image);
                }
                else
                {
                    nameHashSet.Add(name);
                }
            }

            return duplicates;
        }

        /// <summary>
        /// Runs once per finished preview. It updates the time estimate and progress, records
        /// failures, and signals OnRun when nothing is pending.
        /// </summary>
        private void OnPreviewCreated(ImageData imageData, bool success)
        {
            _imageNo++;
            var endTime = DateTime.Now;

            // The time since the previous callback, or since the request loop began for the first
            // one, is one sample for the average.
            double timeTakenMs = (endTime - _lastTime).TotalMilliseconds;
            _processTimeMsList.Add(timeTakenMs);

            double averageTimeMs = _processTimeMsList.Average();
            
            lock (_imagesInProgress)
            {
                if (_imagesInProgress.Contains(imageData))
                {
                    _imagesInProgress.Remove(imageData);

                    // The estimate is the average time multiplied by the images still pending. For
                    // example, an average of 1500 ms with 40 pending gives 60000 ms, shown as
                    // 00:01:00.
                    TimeSpan timeLeft = TimeSpan.FromMilliseconds(averageTimeMs * _imagesInProgress.Count);

                    string timeLeftString = timeLeft.ToString(@"hh\:mm\:ss");

                    string msg = "";
                    if (_totalNoOfImagesToProcess > 0)
                    {
                        msg = $"Preview {_imageNo} of {_totalNoOfImagesToProcess}, est. time left: {timeLeftString}";
                    }

                    Progress?.UpdateProgress(1, msg);

                    if (Progress != null)
                    {
                        int progress = Progress.GetProgress();
                        int max = Progress.GetMax();

                        // The steps left should equal the images not yet reported. If max minus
                        // progress differs, max is reset to progress plus that number. For
                        // example, with 240 total and 100 done, progress 110 needs a max of 250.
                        int should = _totalNoOfImagesToProcess - _imageNo;
                        if (should != max - progress)
                        {
                            Logger.LogDebug($"Progress is out of sync - fixed: {max - progress}->{should} ");
                            Progress?.SetMax(progress + should);
                        }
                    }
                }

                // A failure is recorded even for an image that is no longer on the pending list.
                if (!success)
                {
                    _imagesFailed.Add(imageData);
                }

                if (_imagesInProgress.Count == 0)
                {
                    _blockingEvent.Set();
                }
            }

            _projectManager.PreviewCreated();
            
            _lastTime = endTime;
        }
    }
}
