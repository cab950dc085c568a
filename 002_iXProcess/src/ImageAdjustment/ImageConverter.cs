using ImageEngine;
using ImageEngine.Contract;
using ImageMetadata = ImageEngine.Contract.ImageMetadata;
using P1.ImageSdk;
using DalveRix;
using DalveRix.Logging;
using DalveRix.Utils;
using P1WindowsFoundation.Window;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace iXProcess.ImageAdjustment
{
    /// <summary>
    /// Wraps one opened raw file: a rotated preview built from its thumbnail, plus a lazily created
    /// job queue that runs conversions in the background and posts results back to the thread that
    /// created the instance.
    /// </summary>
    internal class ImageConverter : IDisposable
    {
        private IRawImage _rawImage;
        private BitmapSource _preview;
        private JobQueue _jobQueue;
        private Dispatcher _uiDispatcher;
        private Rotation _rotation;
        private bool _disposed;

        /// <summary>
        /// Creates and initializes an ImageConverter.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <param name="rotation">Rotation in degrees clockwise.</param>
        /// <returns>The created ImageConverter object.</returns>
        public static ImageConverter Create(string path, Rotation rotation = Rotation.Rotate0)
        {
            // Construction never throws; a file that cannot be opened leaves the raw image null,
            // and that is what IsValid reports.
            var instance = new ImageConverter(path, rotation);
            if (instance.IsValid)
            {
                return instance;
            }

            // Dispose is still needed on failure because the constructor registered it with
            // Terminator before trying to open the file.
            instance.Dispose();
            return null;
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        /// <param name="path">Path to the file.</param>
        /// <param name="rotation">Rotation in degrees clockwise.</param>
        private ImageConverter(string path, Rotation rotation)
        {
            // Registered before the open attempt, so Dispose must always run once to remove it
            // again, even for an invalid instance.
            Terminator.AddJob(Dispose);
            try
            {
                _rotation = rotation;
                _rawImage = EntryPoint.CreateImage(path);
                if (_rawImage != null)
                {
                    var t = _rawImage.Thumbnail;
                    var b = BitmapSource.Create(
                        t.Width,
                        t.Height,
                        96,
                        96,
                        System.Windows.Media.PixelFormats.Rgb24,
                        null,
                        t.Data.ToArray(),
                        t.Stride);
                    // The rotation enum is multiplied by 90, so it must count quarter turns
                    // clockwise; for example Rotate270 gives 3 * 90 = 270 degrees.
                    _preview = new TransformedBitmap(b, new RotateTransform((int)_rotation * 90.0));
                    // Freezing lets the preview be read from threads other than the one that built
                    // it.
                    _preview.Freeze();
                    // Captured only when the open succeeds; job completion callbacks are posted to
                    // this dispatcher, so instances should be created on the UI thread.
                    _uiDispatcher = Dispatcher.CurrentDispatcher;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Unable to open IIQ file: " + path + " due to error. " + e.Message);
                _rawImage?.Dispose();
                _rawImage = null;
            }
        }

        /// <summary>
        /// IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The queue is stopped before the raw image is disposed, so that no queued job starts
            // converting an image that is already released.
            _jobQueue?.Terminate(true);
            _rawImage?.Dispose();
            Terminator.RemoveJob(Dispose);
            _disposed = true;
        }

        /// <summary>
        /// Asynchronously convert the image.
        /// </summary>
        /// <remarks>
        /// NOT thread safe. All calls to a single instance of ImageConverter must come from same thread.
        /// Render cancellation is limited.
        /// </remarks>
        /// <param name="config">The image config.</param>
        /// <param name="priority">Priority of the task.</param>
        /// <returns>Rendered image on completion.</returns>
        public async Task<ConvertedImage> ConvertAsync(ConvertConfig config, ConversionPriority priority)
        {
            ConvertedImage result = null;
            // Runs before the disposed check and outside the try, so calling this on a disposed
            // instance can throw here instead of returning null.
            var configurator = _rawImage.CreateConvertConfigurator(config.Clone());
            configurator.Configuration.SetCrop(config.Crop);

            try
            {
                if (_disposed)
                {
                    result = null;
                }
                else
                {
                    // Describes the crop and size actually used, not the caller's config.
                    result = new ConvertedImage(configurator.Configuration);

                    var task = await _rawImage.ConvertAsync(configurator, priority);
                    var b = BitmapSource.Create(
                        task.Width,
                        task.Height,
                        96,
                        96,
                        System.Windows.Media.PixelFormats.Rgb24,
                        null,
                        task.Data.ToArray(),
                        task.Stride);
                    // Frozen so that the bitmap can cross back to the UI thread after the await.
                    b.Freeze();
                    // The native result is released only after its pixels have been copied into
                    // the bitmap.
                    task.Dispose();

                    result.Image = b;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("ImageConverter could not convert image. " + e.Message);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Schedules an image conversion task, with this ImageConverter instance.
        /// </summary>
        /// <param name="OnCompletion">Callback on completion.</param>
        /// <param name="config">Convert config.</param>
        /// <param name="flag">Conversion flag whether to return the rendered image or histogram.</param>
        /// <param name="cancelToken">Optional cancellation token, which is just a System.Action.</param>
        /// <returns>System.Action cancel delegate.</returns>
        public Action Convert(Action<ConvertedImage> OnCompletion, ConvertConfig config, ConvertFlag flag, object cancelToken = null)
        {
            // Passing the cancel delegate returned by an earlier call cancels that job before the
            // new one is queued, so only the latest request stays pending.
            var cancel = cancelToken as Action;
            if (cancel != null)
            {
                cancel();
            }

            // The queue is created on first use; Dispose copes with it never having existed.
            if (_jobQueue == null)
            {
                _jobQueue = new JobQueue();
            }

            var job = CreateJob(OnCompletion, config, flag);
            _jobQueue.Add(job);
            return () => _jobQueue.Cancel(job);
        }

        /// <summary>
        /// Schedules that two image conversion be done atomically. I.e. no other conversion task will be
        /// processed between the two conversion.
        /// </summary>
        /// <param name="OnCompletion0">Callback on completion for the first task.</param>
        /// <param name="config0">Convert config for the first task.</param>
        /// <param name="flag0">Conversion flag whether to return the rendered image or histogram.</param>
        /// <param name="OnCompletion1">Callback on completion for the second task.</param>
        /// <param name="config1">Convert config for the second task.</param>
        /// <param name="flag1">Conversion flag whether to return the rendered image or histogram.</param>
        /// <param name="cancelToken">Optional cancellation token, which is just a System.Action.</param>
        /// <returns>System.Action cancel delegate.</returns>
        public Action Convert2(
            Action<ConvertedImage> OnCompletion0,
            ConvertConfig config0,
            ConvertFlag flag0,
            Action<ConvertedImage> OnCompletion1,
            ConvertConfig config1,
            ConvertFlag flag1,
            object cancelToken = null)
        {
            var cancel = cancelToken as Action;
            if (cancel != null)
            {
                cancel();
            }

            var job0 = CreateJob(OnCompletion0, config0, flag0);
            var job1 = CreateJob(OnCompletion1, config1, flag1);

            if (_jobQueue == null)
            {
                _jobQueue = new JobQueue();
            }

            // Both jobs run in one queue entry, so nothing else can run between them, and a single
            // cancel removes both.
            Action job = () =>
                {
                    job0();
                    job1();
                };
            _jobQueue.Add(job);
            return () => _jobQueue.Cancel(job);
        }

        private Action CreateJob(Action<ConvertedImage> onCompletion, ConvertConfig config, ConvertFlag flag)
        {
            var configToUse = config.Clone();
            // The requested size is given in view orientation; for 90 and 270 degree rotations
            // width and height are swapped before the engine sees them. Width wins when both are
            // set, and with neither set a height of 0 is passed.
            switch (_rotation)
            {
                case Rotation.Rotate0:
                case Rotation.Rotate180:
                    {
                        if (config.OutputWidth.HasValue)
                        {
                            configToUse.SetOutputWidth(config.OutputWidth.GetValueOrDefault());
                        }
                        else
                        {
                            configToUse.SetOutputHeight(config.OutputHeight.GetValueOrDefault());
                        }

                        break;
                    }

                case Rotation.Rotate90:
                case Rotation.Rotate270:
                    {
                        if (config.OutputWidth.HasValue)
                        {
                            configToUse.SetOutputHeight(config.OutputWidth.GetValueOrDefault());
                        }
                        else
                        {
                            configToUse.SetOutputWidth(config.OutputHeight.GetValueOrDefault());
                        }

                        break;
                    }
            }

            // The crop is copied unchanged, so it must already be in raw, unrotated coordinates,
            // as CalculateCrop produces.
            configToUse.SetCrop(config.Crop);
            return () =>
                {
                    UiBusyCursor uiBusyCursor = null;
                    // The busy cursor is created and disposed on the application dispatcher
                    // because the job itself runs off the UI thread.
                    Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());

                    ConvertedImage result = null;

                    try
                    {
                        if (_disposed)
                        {
                            result = null;
                        }
                        else
                        {
                            result = new ConvertedImage(configToUse);

                            var task = _rawImage.ConvertAsync(_rawImage.CreateConvertConfigurator(configToUse), default(ConversionPriority));
                            // Blocking is deliberate: the job queue runs one job at a time, so
                            // waiting here keeps conversions in order.
                            task.Wait();

                            var imageResult = task.Result;

                            if (flag == ConvertFlag.BitmapOnly || flag == ConvertFlag.BitmapAndHistogram)
                            {
                                var bmp = new TransformedBitmap(
                                    BitmapSource.Create(
                                        imageResult.Width,
                                        imageResult.Height,
                                        96,
                                        96,
                                        System.Windows.Media.PixelFormats.Rgb24,
                                        null,
                                        imageResult.Data.ToArray(),
                                        imageResult.Stride),
                                    new RotateTransform((int)_rotation * 90.0));
                                bmp.Freeze();
                                imageResult.Dispose();
                                result.Image = bmp;
                            }
                            else
                            {
                                imageResult.Dispose();
                            }

                            if (flag == ConvertFlag.BitmapAndHistogram || flag == ConvertFlag.Histogram)
                            {
                                // Histogram data is read from the raw image after the conversion
                                // completes.
                                result.Histogram = _rawImage.GetIceHistogramData();
                            }

                            // onCompletion is always called on the creating thread, with null on
                            // failure, but it is never called when the instance was already
                            // disposed.
                            _uiDispatcher.BeginInvoke(onCompletion, result);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Exception in ImageConverter: " + e.Message);

                        result = null;
                        _uiDispatcher.BeginInvoke(onCompletion, result);
                    }

                    // Runs after both the success and the failure path, so the cursor is reset
                    // unless the job is aborted.
                    Application.Current.Dispatcher.Invoke(() => uiBusyCursor?.Dispose());
                };
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _rawImage != null;
            }
        }

        /// <summary>
        /// Gets the metadata of the rendered image.
        /// </summary>
        public ImageMetadata? Metadata
        {
            get => _rawImage?.Metadata;
        }

        /// <summary>
        /// Gets the quick bitmap preview out of the raw file.
        /// </summary>
        public BitmapSource Preview
        {
            get
            {
                return _preview;
            }
        }

        /// <summary>
        /// Gets the underlying IRawImage object.
        /// </summary>
        public IRawImage RawImage
        {
            get
            {
                return _rawImage;
            }
        }
    }
}
