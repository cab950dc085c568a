/*
 * Runs one background worker that takes preview jobs from a queue, builds a preview bitmap for
 * each and passes it to subscribers through OnPreviewCreated. AddToQueue and the worker share
 * _imageList under a lock. The worker starts when a job arrives while none is running and exits
 * when the list is empty. Pause, Resume and ResetBlock hold the worker between jobs with a counter
 * and an AutoResetEvent. For each job, CreateThumbnail copies the embedded thumbnail, converts one
 * raw file, or stitches the two raw files of a compound image. Progress goes to the progress bar
 * and, through the UI dispatcher, to OnThumbnailCreated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalveRix.DataEvents;
using iXProcess.Utils;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using ImageEngine;
using ImageEngine.Contract;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using P1.ImageSdk;
using IBitmapImage = ImageEngine.Contract.IBitmapImage;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.ThumbnailBatchEngine
{
    /// <summary>
    /// Execute in separate thread and create thumbnails for the images in a queue.
    /// The class can be called for images that are being added to the project to load the initial thumbnails.
    /// An image can also be queued when an image's metadata has changed and the thumbnail needs regeneration.
    /// Whenever a thumbnail is created an event is fired.
    /// </summary>
    [SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    internal class ThumbnailGenerator
    {
        /// <summary>
        /// Raised through the captured dispatcher with the progress text before each queued job is
        /// processed, not after its bitmap exists.
        /// </summary>
        public event Action<string>? OnThumbnailCreated;

        /// <summary>
        /// Raised on the thread that runs CreateThumbnail or CreateJpegFromProcessed. The bitmap is
        /// null when CreateThumbnail could not locate the file or the chosen preview path returned
        /// null.
        /// </summary>
        public event Action<BitmapSource, PreviewJobDescriptor>? OnPreviewCreated;
        public IProgressBar? Progress { get; set; }


        private bool _isTaskRunning = false;
        /// <summary>
        /// The setter publishes Running or Idle to the state data event. AddToQueue sets it to
        /// true, and the worker sets it to false, both inside the _imageList lock. So a job added
        /// after the worker sees an empty list starts a new worker.
        /// </summary>
        public bool IsTaskRunning
        {
            get => _isTaskRunning;
            set
            {
                _isTaskRunning = value;
                if (_isTaskRunning)
                {
                    _thumbnailGeneratorStateDataEvent.Data = ThumbnailGeneratorState.Running;
                }
                else
                {
                    _thumbnailGeneratorStateDataEvent.Data = ThumbnailGeneratorState.Idle;
                }
            }
        }

        private int _maxImages;
        /// <summary>
        /// A value of zero or less closes the progress bar, and a positive value sets its maximum.
        /// It goes up by one on every AddToQueue call, including calls that replace a queued job.
        /// The worker sets it back to 0 when the queue is empty.
        /// </summary>
        public int MaxImages
        {
            get => _maxImages;
            set
            {
                _maxImages = value;
                if (_maxImages <= 0)
                {
                    Progress?.Close();
                }
                else
                {
                    Progress?.SetMax(_maxImages);
                }
            }
        }

        private CountdownEvent _countdownEvent = new(0);
        /// <summary>
        /// The worker waits on this event while _blockCount is positive. The event is also the lock
        /// object for Pause, Resume and ResetBlock.
        /// </summary>
        private AutoResetEvent _blockingEvent = new(false);

        private List<PreviewJobDescriptor> _imageList = new();
        private readonly ProjectManager _projectManager;
        private readonly DataEvent<int> _thumbnailGeneratorStateDataEvent;
        private readonly DataEvent<double> _mapRotationEvent;

        /// <summary>
        /// The number of Pause calls not yet matched by Resume.
        /// </summary>
        private int _blockCount = 0;

        private readonly Dispatcher _uiDispatcher;
        private readonly DataEvent<bool> _fastStitchingDataEvent;

        public ThumbnailGenerator(ProjectManager projectManager, DataEvent<int> thumbnailGeneratorStateDataEvent, DataEvent<double> mapRotationEvent, DataEvent<bool> fastStitchingDataEvent)
        {
            _projectManager = projectManager;
            _thumbnailGeneratorStateDataEvent = thumbnailGeneratorStateDataEvent;
            _mapRotationEvent = mapRotationEvent;
            _fastStitchingDataEvent = fastStitchingDataEvent;
            // Captures the dispatcher of the constructing thread. OnThumbnailCreated handlers are
            // posted to it, so the generator should be built on the thread that should receive
            // them.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            _thumbnailGeneratorStateDataEvent.Data = ThumbnailGeneratorState.Idle;
        }

        /// <summary>
        /// Keeps at most one pending job per ImageData, compared with ==. A repeated image loses
        /// its earlier entry and goes to the end of the queue with the new descriptor. For example,
        /// with [A, B] queued, adding A again gives [B, A].
        /// </summary>
        public void AddToQueue(PreviewJobDescriptor previewJobDescriptor)
        {
            lock (_imageList)
            {
                var existing = _imageList.FirstOrDefault(i => i.ImageData == previewJobDescriptor.ImageData);
                if (existing != null)
                {
                    _imageList.Remove(existing);
                }

                _imageList.Add(previewJobDescriptor);

                if (IsTaskRunning == false)
                {
                    IsTaskRunning = true;
                    // The worker runs on the thread pool. The returned task is discarded, and the
                    // worker stops itself when the queue is empty.
                    _ = Task.Run(ThreadMain);
                }

                MaxImages++;
            }
        }

        /// <summary>
        /// Only pending jobs are affected. A job the worker has already taken still finishes, and
        /// MaxImages is not reduced.
        /// </summary>
        public void RemoveFromQueue(ImageData imageData)
        {
            lock (_imageList)
            {
                var existing = _imageList.FirstOrDefault(i => i.ImageData == imageData);
                if (existing != null)
                {
                    _imageList.Remove(existing);
                }
            }
        }

        /// <summary>
        /// Calls can be nested. Resetting the event makes the worker block before its next job, but
        /// a job already running is not interrupted.
        /// </summary>
        public void Pause()
        {
            lock (_blockingEvent)
            {
                _blockCount += 1;
                _blockingEvent.Reset();
                _thumbnailGeneratorStateDataEvent.Data = ThumbnailGeneratorState.Paused;

            }
        }

        public void Resume()
        {
            // Extra Resume calls with the count already at zero are ignored. Only the call that
            // brings the count to zero releases the worker and publishes Running.
            lock (_blockingEvent)
            {
                if (_blockCount > 0)
                {
                    _blockCount -= 1;
                    if (_blockCount == 0)
                    {
                        _blockingEvent.Set();
                        _thumbnailGeneratorStateDataEvent.Data = ThumbnailGeneratorState.Running;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the nesting count and signals the event, so a worker already waiting continues.
        /// </summary>
        public void ResetBlock()
        {
            lock (_blockingEvent)
            {
                // With the count at zero, later Resume calls do nothing until the next Pause.
                _blockCount = 0;
                _blockingEvent.Set();
            }
        }

        private void ThreadMain()
        {
            int workId = -1;

            while (true)
            {
                // The count is checked between jobs, outside the lock. Because the event is an
                // AutoResetEvent, each Set releases one wait and the event then resets itself.
                if (_blockCount > 0)
                {
                    _blockingEvent.WaitOne();
                }

                PreviewJobDescriptor? previewJobDescriptor = null;
                int listCount;
                lock (_imageList)
                {
                    // When the queue is empty, the running flag and MaxImages are cleared inside
                    // the same lock AddToQueue uses, which also closes the progress bar. This
                    // ensures a later AddToQueue starts a new worker.
                    if (_imageList.Count == 0)
                    {
                        IsTaskRunning = false;
                        MaxImages = 0;
                        break;
                    }

                    // This count includes the job being taken. With three queued, the first job
                    // reports "3 left".
                    listCount = _imageList.Count;
                    previewJobDescriptor = _imageList[0];
                    _imageList.RemoveAt(0);
                }

                // One outer activity covers a run of jobs. It ends when the job just taken was the
                // last one queued, and workId goes back to -1 so a later batch starts a new
                // activity.
                if (workId == -1)
                {
                    workId = ActivityMonitor.Start($"Generating {listCount} Thumbnails");
                }

                int activityID = ActivityMonitor.Start($"Generating Thumbnails: ({listCount} remaining)");
                ThumbnailCreated($"Generating Thumbnails ({listCount} left)");

                CreateThumbnail(previewJobDescriptor);
                ActivityMonitor.Done(activityID);

                if (listCount <= 1)
                {
                    ActivityMonitor.Done(workId);
                    workId = -1;
                }
            }
        }

        public void CreateThumbnail(PreviewJobDescriptor previewJobDescriptor)
        {
            // Locking on the instance serializes this public method between the worker and any
            // direct callers. Exceptions are logged and swallowed, and OnPreviewCreated is then
            // not raised.
            lock (this)
            {
                try
                {
                    BitmapSource? bitmap = null;
                    var imageData = previewJobDescriptor.ImageData;
                    // An empty config string means the image's default config is used.
                    var config = previewJobDescriptor.ConvertConfig != "" ? ConvertConfig.Deserialize(previewJobDescriptor.ConvertConfig) : imageData.DefaultConfig;

                    string imageFile = _projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID);
                    if (imageFile == null)
                    {
                        Logger.LogWarning("ThumbnailGenerator: Unable to locate image file");
                    }
                    else
                    {
                        // The rotation combines the image's logged yaw with the current map
                        // rotation. It is applied only to single-file previews, because the
                        // compound paths use Rotate0.
                        var rotation = _projectManager.AddAngleToRotation(System.Windows.Media.Imaging.Rotation.Rotate0, imageData.LoggedImage.Position.Yaw + _mapRotationEvent.Data);

                        // A compound image either copies the embedded thumbnail of the combined
                        // file or is stitched. A single file either copies its embedded thumbnail
                        // or runs a full conversion.
                        if (_projectManager.PathAnalyzer.IsCompoundImage(imageData.UniqueID))
                        {
                            if (previewJobDescriptor.ExtractOriginal)
                            {
                                var rightImage = _projectManager.PathAnalyzer.PathToRightRawFile(imageData.UniqueID);
                                string compoundPath = EntryPoint.CreateCompoundImagePath(imageFile, rightImage);
                                bitmap = ExtractOriginalPreview(compoundPath, true, imageData, config);
                            }
                            else
                            {
                                bitmap = PoorMansStitchPreview(imageData, config);
                            }
                        }
                        else if (previewJobDescriptor.ExtractOriginal)
                        {
                            bitmap = ExtractOriginalPreview(imageFile, false, imageData, config, rotation);
                        }
                        else
                        {
                            bitmap = ImageConverterPreview(imageData, config, rotation, imageFile);
                        }
                    }

                    // The flag is cleared even when the bitmap is null, for example when the raw
                    // file could not be located.
                    imageData.InvalidatePreview = false;

                    OnPreviewCreated?.Invoke(bitmap, previewJobDescriptor);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"CreateThumbnail failed. {e.Message}");
                }
            }
        }

        /// <summary>
        /// Builds the text for the error popup. When slavePath is null, the wording for a single
        /// IIQ file is used instead of the wording for two files.
        /// </summary>
        private string PopupErrorMessage(ImageData imageData, string masterPath, string slavePath = null)
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.Append("An unrecoverable error occurred while converting the image:");
            if (slavePath != null)
            {
                messageBuilder.AppendLine($"  {imageData.NiceName} with two IIQ files at:");
                messageBuilder.AppendLine($"  {masterPath}");
                messageBuilder.AppendLine($"  {slavePath}");
            }
            else
            {
                messageBuilder.AppendLine($"  {imageData.NiceName} with IIQ file at:");
                messageBuilder.AppendLine($"  {masterPath}");

            }
            messageBuilder.AppendLine("iX Process needs to be restarted in order to continue.");
            messageBuilder.AppendLine("Please save the project and restart iX Process");
            messageBuilder.AppendLine("Consider excluding the failing image.");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Stitches the left and right raw files into one preview. A CorrectedGainLeft of 0 means
        /// the gains have not been computed yet. They are then derived once from the overlap luma
        /// of both raws and stored on imageData, so later previews reuse them.
        /// </summary>
        private BitmapSource? PoorMansStitchPreview(ImageData imageData, ConvertConfig config)
        {
            string leftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID);
            string rightPath = _projectManager.PathAnalyzer.PathToRightRawFile(imageData.UniqueID);

            if (imageData.CorrectedGainLeft == 0)
            {
                try  // To avoid crash on dead shoot
                {
                    using Stitching overlap = new Stitching();
                    using var leftRawImage = new RawImage(leftPath);
                    using var rightRawImage = new RawImage(rightPath);

                    // Each luma task runs at Idle priority and blocks this thread until it
                    // completes.
                    var averageLuma = overlap.EnqueueCalculateAverageLumaForOverlapAsync(leftRawImage, ConversionPriority.Idle);
                    averageLuma.Wait(); // Uses Task.Wait
                    int averageLumaLeft = averageLuma.Result;

                    averageLuma = overlap.EnqueueCalculateAverageLumaForOverlapAsync(rightRawImage, ConversionPriority.Idle);
                    averageLuma.Wait(); // Uses Task.Wait
                    int averageLumaRight = averageLuma.Result;

                    (imageData.CorrectedGainLeft, imageData.CorrectedGainRight) = ImageEngine.Contract.Utils.CalculateGain(averageLumaLeft, averageLumaRight);
                }
                catch (Exception e)
                {
                    // If the gains cannot be measured, an error popup is shown and null is
                    // returned without attempting the stitch.
                    string message = PopupErrorMessage(imageData, leftPath, rightPath);
                    PopupMessage.Show(-1, "Error Converting Image", message);
                    Logger.LogWarning($"Could not get files for levelling nadir. {e.Message}");
                    return null;
                }
            }

            IBitmapImage? convertedImage = null;
            BitmapSource? bitmap = null;
            try
            {
                // The combined image opened from both paths is disposed when the method returns.
                using var compoundImage = EntryPoint.CreateImage(EntryPoint.CreateCompoundImagePath(leftPath, rightPath));

                if (compoundImage == null)
                {
                    var message = PopupErrorMessage(imageData, leftPath, rightPath);
                    PopupMessage.Show(-1, "Error Converting Image", message);
                    Logger.LogWarning($"Unable to generate thumbnail for multi-headed camera {imageData.NiceName}");

                    return null;
                }
                int thumbHeight = compoundImage.Thumbnail.Height;
                int thumbWidth = compoundImage.Thumbnail.Width;
                int width = compoundImage.Metadata.Width;
                int height = compoundImage.Metadata.Height;

                int thumbSize = Math.Min(thumbHeight, thumbWidth);
                int maxThumb = Math.Max(thumbWidth, thumbHeight);
                // If the embedded thumbnail is unusable as a size guide, a fixed 908x640 target is
                // used. For example, a 300x450 thumbnail has a short side under 400 and gets
                // 908x640, while 600x900 is kept.
                if ((thumbSize < 400) || (maxThumb > 1000))
                {
                    thumbHeight = 640;
                    thumbWidth = 908;
                }

                ImageCropCalculator imageCropCalculator = new ImageCropCalculator(width, height,
                            thumbWidth, thumbHeight, System.Windows.Media.Imaging.Rotation.Rotate0);
                // The crop calculator fits the full sensor size into the target and writes the
                // resulting crop into config through ref. Geometric correction is then turned off
                // for the preview.
                imageCropCalculator.ZoomToFit();
                imageCropCalculator.CalculateCrop(ref config, thumbWidth, thumbHeight);
                config.GeometricCorrectionEnabled = false;

                // Make sure that we aren't in cache
                bool chromaticAberrationCorrectionEnabled = config.ChromaticAberrationCorrectionEnabled;
                // The saved value is written straight back, so the config's setting is the same
                // afterwards.
                config.ChromaticAberrationCorrectionEnabled = false;
                config.ChromaticAberrationCorrectionEnabled = chromaticAberrationCorrectionEnabled;

                var convertConfigurator = compoundImage.CreateConvertConfigurator(config);
                // The conversion uses the stored left and right gains, runs at highest priority
                // and blocks until the result is ready.
                var convertTask = compoundImage.ConvertAsync(convertConfigurator, ConversionPriority.HighestAvailable, imageData.CorrectedGainLeft, imageData.CorrectedGainRight);
                convertTask.Wait();
                convertedImage = convertTask.Result;

                bitmap = BitmapSource.Create(convertedImage.Width, convertedImage.Height, 96.0, 96.0, System.Windows.Media.PixelFormats.Rgb24,
                    null, convertedImage.Data.ToArray(), convertedImage.Stride);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"ThumbnailGenerator: Unable to create stitched preview. {e.Message}");
            }

            // The converted image is disposed only after BitmapSource.Create has taken its pixel
            // data.
            convertedImage?.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Converts one raw file to a preview. If the embedded thumbnail is portrait but the
        /// metadata is landscape, width and height are swapped so the crop matches the thumbnail's
        /// orientation. For example, metadata of 11664x8750 with a 480x640 thumbnail becomes width
        /// 8750 and height 11664.
        /// </summary>
        private BitmapSource? ImageConverterPreview(ImageData imageData, ConvertConfig config, Rotation rotation, string imageFile)
        {
            ImageConverter? imageToConvert = ImageConverter.Create(imageFile, rotation);
            if (imageToConvert == null)
            {
                Logger.LogWarning($"ThumbnailGenerator: Unable to create image {imageData.NiceName}");
                return null;
            }

            ImageMetadata metadata = imageToConvert.Metadata.GetValueOrDefault();
            int thumbHeight = imageToConvert.RawImage.Thumbnail.Height;
            int thumbWidth = imageToConvert.RawImage.Thumbnail.Width;
            int width = metadata.Width;
            int height = metadata.Height;
            if ((thumbHeight >= thumbWidth) && (height < width))
            {
                width = metadata.Height;
                height = metadata.Width;
            }

            int thumbSize = Math.Min(thumbHeight, thumbWidth);
            int maxThumb = Math.Max(thumbWidth, thumbHeight);
            // If the thumbnail's short side is under 400 or its long side is over 700, a fixed
            // target is used: 640x480 for landscape or 480x640 for portrait, judged by the
            // possibly swapped dimensions.
            if ((thumbSize < 400) || (maxThumb > 700))
            {
                if (width > height)
                {
                    thumbWidth = 640;
                    thumbHeight = 480;
                }
                else
                {
                    thumbWidth = 480;
                    thumbHeight = 640;
                }
            }

            var imageCropCalculator = new ImageCropCalculator(width, height,
                        thumbWidth, thumbHeight, rotation);
            imageCropCalculator.ZoomToFit();
            imageCropCalculator.CalculateCrop(ref config, thumbWidth, thumbHeight);

            // The conversion runs at Idle priority and blocks. An exception from the wait
            // propagates to the caller, and CreateThumbnail logs it.
            var convertTask = imageToConvert.ConvertAsync(config, ConversionPriority.Idle);
            convertTask.Wait();
            var convertedImage = convertTask.Result;

            // If conversion yields no image, an error popup is shown. The converter is disposed on
            // this path and on the success path.
            if (convertedImage == null)
            {
                var message = PopupErrorMessage(imageData, imageFile);
                PopupMessage.Show(-1, "Error Converting Image", message);
                Logger.LogWarning($"ThumbnailGenerator: Unable to convert image {imageData.NiceName}");
                imageToConvert.Dispose();
                return null;
            }

            var bitmap = convertedImage.Image;
            imageToConvert.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Uses the raw file's embedded thumbnail when its size allows and falls back to a full
        /// conversion otherwise. If the short side is under 400, a new preview is generated. If the
        /// long side is over 1000 for a compound image or over 700 for a single file, the thumbnail
        /// is scaled down. Otherwise it is returned unchanged.
        /// </summary>
        private BitmapSource? ExtractOriginalPreview(string path, bool isCompound, ImageData imageData, ConvertConfig config, Rotation rotation = Rotation.Rotate0)
        {
            using var image = EntryPoint.CreateImage(path);
            if (image != null)
            {
                IBitmapImage originalPreview = image.Thumbnail;
                int thumbWidth = originalPreview.Width;
                int thumbHeight = originalPreview.Height;
                // This bitmap is built before the size checks and is used by the scaled and
                // unchanged branches.
                var imageSource = BitmapSource.Create(thumbWidth, thumbHeight, 96.0, 96.0, System.Windows.Media.PixelFormats.Rgb24,
                        null, originalPreview.Data.ToArray(), originalPreview.Stride);

                // Scaling the preview
                int thumbSize = Math.Min(thumbWidth, thumbHeight);
                int maxThumb = Math.Max(thumbWidth, thumbHeight);
                BitmapSource? bitmap = null;
                if (thumbSize < 400)
                {
                    // Generate a full new thumbnail
                    if (isCompound)
                    {
                        bitmap = PoorMansStitchPreview(imageData, config);
                    }
                    else
                    {
                        // Only single-file images reach this call, so path is the single raw file.
                        bitmap = ImageConverterPreview(imageData, config, rotation, path);
                    }
                    originalPreview.Dispose();
                    return bitmap;
                }
                else if ((isCompound && (maxThumb > 1000)) || (!isCompound && (maxThumb > 700)))
                {
                    int scaledHeight;
                    // Compound and portrait thumbnails are scaled to a height of 640, and
                    // landscape single-file thumbnails to 480. For example, a 1200x900 single-file
                    // thumbnail exceeds 700, gets scale 480/900 ≈ 0.53 and becomes about 640x480.
                    if (thumbWidth < thumbHeight || (isCompound))
                    {
                        scaledHeight = 640;
                    }
                    else
                    {
                        scaledHeight = 480;
                    }
                    double scale = scaledHeight / (1.0 * imageSource.PixelHeight);
                    bitmap = MapManagement.MapThumbnails.GenerateThumbnail.Scale(imageSource, imageSource.PixelWidth, imageSource.PixelHeight, scale);
                    originalPreview.Dispose();
                    return bitmap;
                }
                else
                {
                    originalPreview.Dispose();
                    return imageSource;
                }
            }

            // If the file cannot be opened, a popup points the user to Check Images and the method
            // returns null.
            PopupMessage.Show(-1, "Generate Original Preview", $"Could not generate preview for '{path}'\nPlease go to 'Check Images' to make sure that IIQ exist and is not corrupt.");
            Logger.LogWarning($"ThumbnailGenerator: could not extract original preview for {path}");
            return null;
        }

        /// <summary>
        /// Rescales an already processed bitmap to the height of the image's embedded thumbnail. If
        /// the file cannot be opened, it falls back to 640 for compound images or 160 for single
        /// files. For example, an input 3200 pixels high with a 640-high thumbnail gets scale 0.2.
        /// No lock is taken, and the result is raised on the caller's thread.
        /// </summary>
        public void CreateJpegFromProcessed(PreviewJobDescriptor previewJobDescriptor, BitmapSource inputBitmapSource)
        {
            double imageHeight = 0;
            string imageFile = "";
            if (previewJobDescriptor.ImageData.IsCompoundImage)
            {
                var leftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(previewJobDescriptor.ImageData.UniqueID);
                var rightPath = _projectManager.PathAnalyzer.PathToRightRawFile(previewJobDescriptor.ImageData.UniqueID);
                imageFile = EntryPoint.CreateCompoundImagePath(leftPath, rightPath);
                imageHeight = 640.0;
            }
            else
            {
                imageFile = _projectManager.PathAnalyzer.PathToLeftRawFile(previewJobDescriptor.ImageData.UniqueID);
                imageHeight = 160.0;
            }

            var image = EntryPoint.CreateImage(imageFile);
            if (image != null)
            {
                imageHeight = 1.0 * image.Thumbnail.Height;
            }
            image?.Dispose();

            double scale = imageHeight / inputBitmapSource.PixelHeight;
            var convertedImage = MapManagement.MapThumbnails.GenerateThumbnail.Scale(
                inputBitmapSource,
                inputBitmapSource.PixelWidth,
                inputBitmapSource.PixelHeight,
                scale);

            if (convertedImage != null)
            {
                OnPreviewCreated?.Invoke(convertedImage, previewJobDescriptor);
            }
        }

        /// <summary>
        /// Progress is MaxImages minus the jobs still queued. For example, with MaxImages 5 and
        /// four jobs left after taking one, progress is 1. The queue count is read without the
        /// lock. BeginInvoke posts the event to the UI thread, so the worker does not wait for
        /// handlers.
        /// </summary>
        private void ThumbnailCreated(string progressText)
        {
            if (MaxImages > 0)
            {
                Progress?.SetMax(MaxImages);
            }

            Progress?.SetTextAndProgress(progressText, MaxImages - _imageList.Count);
            _uiDispatcher.BeginInvoke(() => OnThumbnailCreated?.Invoke(progressText));
        }
    }
}
