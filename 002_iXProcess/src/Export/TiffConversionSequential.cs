/*
 * Converts a batch of raw camera captures into TIFF, JPEG or thumbnail outputs, one job after
 * another, on a single background task. Start launches ExportFiles, which walks the jobs in order
 * and sends each one to ExportRawToTiffPana or ProcessRawImage depending on the system flag. It
 * then ends the job with success or error and raises the begin and end events. Each processing
 * path loads its inputs, converts them, optionally stitches and stacks them, and writes every
 * requested output, mostly recording failures on the job rather than throwing. Fine calibrations
 * from stitching and stacking are kept between jobs, so job order affects results, and timings and
 * byte counts accumulate in Statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ImageEngine;
using P1.ImageSdk;
using DalveRix.Logging;
using iXProcess.Utils;

namespace iXProcess.Export
{
    /// <summary>
    /// Call Start only once per instance: Ended is bound in the constructor to a single completion
    /// source, and Start's continuation resolves that source with SetResult.
    /// </summary>
    public class TiffConversionSequential : TiffConversionSharedBase, ITiffConverter
    {
        /// <summary>
        /// Checked before every job in ExportFiles and at the stage boundaries inside both
        /// processing methods through UpdateStateAndThrowIfCancelled.
        /// </summary>
        private CancellationToken cancellationToken;
        /// <summary>
        /// The order of this sequence is the processing order. It matters because fine calibrations
        /// from stitching and stacking carry over from one job to the next.
        /// </summary>
        private IEnumerable<IProcessItem> Jobs;
        /// <summary>
        /// When true, each input file read through LoadIIQImage is loaded fully into memory before
        /// RawImage parses it; otherwise RawImage is given the path.
        /// </summary>
        private bool UseReadToMem;
        /// <summary>
        /// The same task as startPendingTaskSrc.Task, exposed through Ended.
        /// </summary>
        private Task _completion;
        /// <summary>
        /// Selects ExportRawToTiffPana instead of ProcessRawImage for every job in the batch.
        /// </summary>
        private bool _isPanaSystem;

        public TiffConversionSequential(IEnumerable<IProcessItem> jobs, CancellationToken cancelToken, bool isPanaSystem, bool readToMem = false)
        {
            Jobs = jobs;
            cancellationToken = cancelToken;
            UseReadToMem = readToMem;
            // The estimator gets the same job sequence and is later told, per job, when processing
            // starts and ends, with the job's IsCompound flag.
            Estimator = new EtaEstimator(jobs);
            _isPanaSystem = isPanaSystem;
            // Field initializers run before the constructor body, so startPendingTaskSrc already
            // exists here and Ended is usable before Start is called.
            _completion = startPendingTaskSrc.Task;
        }

        /// <summary>
        /// Accumulates over all jobs in the batch. The helpers below add read, convert, stitch and
        /// write times, byte totals and output counts to it.
        /// </summary>
        public ExportStatistics Statistics { get; } = new ExportStatistics();

        public EtaEstimator Estimator { get; }

        /// <summary>
        /// Completes once ExportFiles has finished by any route, including an exception, because
        /// the continuation in Start runs however the task ended. It only ever receives a result,
        /// so it carries no exception from the export.
        /// </summary>
        public Task Ended => _completion;

        /// <summary>
        /// When false, the first job that is not ready or ends in an error state stops the whole
        /// batch. When true, such jobs are reported and the loop moves on.
        /// </summary>
        public bool ContinueOnError { get; set; }
        public bool OverwriteDestinationFiles { get; set; }

        /// <summary>
        /// Still raised, with stage labels such as Reading, Converting, Stitching, Writing, Done
        /// and Cancelled. The bool is false once the job has an error state, and the long error
        /// message then replaces the label.
        /// </summary>
        [Obsolete]
        public event Action<string, bool, string> OnImageProcessed;
        /// <summary>
        /// Raised before a job starts work and after it ends. For a job that is not ready under
        /// ContinueOnError, both are raised back to back with no processing in between.
        /// </summary>
        public event ITiffConverter.ImageBeginProcessing OnImageBeginProcessing;
        public event ITiffConverter.ImageEndProcessing OnImageEndProcessing;
        /// <summary>
        /// Raised from CreateThumbnailJpeg with the job id and an Rgb24 bitmap source. A handler
        /// must be attached before thumbnail export, because the event is invoked there without a
        /// null check.
        /// </summary>
        public event Action<string, BitmapSource> OnCreateThumbnail;

        /// <summary>
        /// Resolved by Start's continuation when the export loop finishes.
        /// </summary>
        private TaskCompletionSource<object> startPendingTaskSrc = new TaskCompletionSource<object>();

        public bool Start()
        {
            // ContinueWith without options runs whether ExportFiles completed, faulted or was
            // cancelled. Callers awaiting Ended therefore only learn that the loop stopped, not
            // why.
            Task.Run(ExportFiles).ContinueWith(t => startPendingTaskSrc.SetResult(new object()));

            // Always true, because the work is only queued here.
            return true;
        }

        /// <summary>
        /// Used between stages inside a job. On cancellation it first marks the item as cancelled,
        /// then throws OperationCanceledException, which ExportFiles catches to stop the batch.
        /// </summary>
        private void UpdateStateAndThrowIfCancelled(IProcessItem imageJob)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                imageJob.CancelProcessing();
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        //There's no requirement to delete outputfiles. Since Windows is copy on write, we cannot reuse vss crop-files anyway
        //and trying to read and reuse a file only to delete incase of error is too much complexity
        private void ExportFiles()
        {
            // Stores the measured time of the whole job loop in Statistics.TotalTime, early
            // returns included.
            using (_ = new ScopedStopwatch(time => Statistics.TotalTime = time))
            {
                var jobCount = Jobs.Count();

                foreach (var job in Jobs)
                {
                    // Checked before each job, outside the try below, so cancellation here
                    // propagates out of ExportFiles instead of being caught. Ended still completes
                    // through Start's continuation.
                    cancellationToken.ThrowIfCancellationRequested();

                    // A job that is not ready is never started. Without ContinueOnError the batch
                    // stops with a status message. Otherwise the begin and end events are raised
                    // so listeners can account for the job, and the loop moves on.
                    if (!job.IsReadyForProcessing)
                    {
                        if (!ContinueOnError)
                        {
                            iXProcess.Utils.ActivityMonitor.Status("Seq.Processing encountered non-pending image with id: " + job.ImageUniqueId + ". Stop processing.");
                            return;
                        }
                        else
                        {
                            OnImageBeginProcessing?.Invoke(job);
                            OnImageEndProcessing?.Invoke(job);
                            continue;
                        }
                    }

                    // The job is marked as begun before listeners are notified.
                    job.BeginProcessing();
                    OnImageBeginProcessing?.Invoke(job);


                    // Logging only. OnlyJpegs takes precedence over OutputType, and an unknown
                    // OutputType is logged as an error but the job is still processed.
                    if (job.OnlyJpegs)
                        Logger.LogInformation($"Exporting {job.ImageUniqueId} as Jpeg...");
                    else
                    {
                        switch (job.OutputType)
                        {
                            case iXProcess.Utils.ProcessRecipe.FileType.Tiff:
                                Logger.LogInformation($"Exporting {job.ImageUniqueId} as Tiff...");
                                break;
                            case iXProcess.Utils.ProcessRecipe.FileType.JPEG:
                                Logger.LogInformation($"Exporting {job.ImageUniqueId} as Jpeg...");
                                break;
                            default:
                                Logger.LogError($"Unimplemented output file type: {job.OutputType}");
                                break;
                        }
                    }


                    try
                    {
                        // Both paths report most failures through EndProcessingWithError instead
                        // of throwing. An exception reaching the handlers here comes from a step
                        // they do not guard.
                        if (_isPanaSystem)
                            ExportRawToTiffPana(job);
                        else
                            ProcessRawImage(job);
                    }
                    catch (OperationCanceledException ex)
                    {
                        Logger.LogWarning($"Image processing cancelled: {ex.Message}");
                        OnImageProcessed?.Invoke(job.ImageUniqueId, false, "Cancelled");
                        return;
                    }
                    catch (Exception ex)
                    {
                        job.EndProcessingWithError("Processing exception", ex.Message);
                    }

                    // Error states set inside the processing methods are caught here, including
                    // failed writes that let processing continue. A job with any recorded error
                    // therefore never reaches EndProcessingWithSuccess.
                    if (job.HasErrorState)
                    {
                        OnImageEndProcessing?.Invoke(job);
                        if (ContinueOnError)
                            continue;
                        return;
                    }

                    // Reached only when processing finished with no error state recorded on the
                    // job.
                    job.EndProcessingWithSuccess();
                    OnImageEndProcessing?.Invoke(job);
                    OnImageProcessed?.Invoke(job.ImageUniqueId, true, "Done");
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing or cannot be opened, and
        /// callers turn null into a File not found error. File.Exists returns false for a null
        /// path, so a null path takes the first branch.
        /// </summary>
        private RawImage? LoadIIQImage(string? inputPath)
        {
            if (!File.Exists(inputPath))
            {
                Logger.LogError("Input image (for TIFF conversion) not found: {0}", inputPath);
                return null;
            }

            // Counted before reading, so a file that exists but fails to open still adds to the
            // input count and input bytes.
            ++Statistics.TotalImageInputCount;
            Statistics.TotalInputBytes += (ulong)new FileInfo(inputPath).Length;

            // Only the read itself is timed into CombinedImageReadTime; the existence check and
            // size query come before this scope starts.
            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageReadTime += t);

            try
            {
                // ReadAllBytes loads the entire file before parsing, so it needs memory for the
                // whole file at once.
                if (UseReadToMem)
                    return new RawImage(File.ReadAllBytes(inputPath));
                else
                    return new RawImage(inputPath);
            }
            catch (Exception e)
            {
                // A file that exists but cannot be opened is logged as a warning, unlike a missing
                // file, which is logged as an error.
                Logger.LogWarning("Input image " + inputPath + " not available. " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Adjusts the per-side configs of a two-image compound. SplitPolynomial is applied first,
        /// then the stitcher's overlap gains scale each side's Gain. The configs are passed by ref
        /// so that any replacement of them reaches the caller.
        /// </summary>
        private void LevelCompound(RawImage currentImage, RawImage rightImage, ConvertConfig config, ref ConvertConfig leftConfig, ref ConvertConfig rightConfig)
        {
            SplitPolynomial(currentImage, rightImage, config, ref leftConfig, ref rightConfig);

            using var stitching = new Stitching();
            // Starting at zero means that a gain the calculation leaves untouched is ignored
            // below.
            double gainLeft = 0;
            double gainRight = 0;
            stitching.CalculateGainForPas280Overlap(currentImage, rightImage, ref gainLeft, ref gainRight);

            // Only positive gains are applied, and they multiply the existing Gain. For example, a
            // left Gain of 1.0 with gainLeft 1.05 becomes 1.05, while a gain of 0 or less leaves
            // the config unchanged.
            if (gainLeft > 0)
            {
                leftConfig.Gain = leftConfig.Gain * (float)gainLeft;
            }
            if (gainRight > 0)
            {
                rightConfig.Gain = rightConfig.Gain * (float)gainRight;
            }
        }

        /// <summary>
        /// Produces the uncorrected bitmap. Geometric correction is switched off on the passed
        /// config for the conversion, and the previous flag is put back afterwards, so on success
        /// the caller's config looks unchanged. The call blocks this worker thread on the async
        /// conversion with Result, so a failure arrives as an AggregateException for the caller's
        /// catch.
        /// </summary>
        private IBitmapImage ConvertRawImage(RawImage currentImage, ConvertConfig config)
        {
            Logger.LogInformation("Convert");

            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageConvertTime += t);
            var geometricCorrectionEnabled = config.GeometricCorrectionEnabled;
            config.GeometricCorrectionEnabled = false;
            var bmp = currentImage.EnqeueConvertAsync(config, ConversionPriority.Backup).Result;
            config.GeometricCorrectionEnabled = geometricCorrectionEnabled;
            return bmp;
        }

        /// <summary>
        /// Follows the same pattern as ConvertRawImage but forces geometric correction on. The
        /// conversion also reports the focal length of the corrected output, which is returned
        /// through outputFocalLength and later written into the TIFF settings.
        /// </summary>
        private IBitmapImage ConvertCorrectedRawImage(RawImage currentImage, ConvertConfig config, ref double outputFocalLength)
        {
            Logger.LogInformation("Convert corrected");

            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageConvertTime += t);
            var geometricCorrectionEnabled = config.GeometricCorrectionEnabled;
            config.GeometricCorrectionEnabled = true;
            var (bmp, focalLength) = currentImage.EnqeueConvertCorrectedAsync(config, ConversionPriority.Backup).Result;
            config.GeometricCorrectionEnabled = geometricCorrectionEnabled;
            outputFocalLength = focalLength;
            return bmp;
        }

        /// <summary>
        /// Merges the left and right bitmaps into one image and packs the stitcher's outcome into a
        /// StitchingResult. Image is null both when HandleStitchingResultAndShouldReturn says to
        /// stop and when an exception occurs. Only the exception case fills ErrorMessage, which is
        /// how ProcessRawImage tells the two apart. The stitcher updates outputFocalLength.
        /// </summary>
        private StitchingResult StitchImages(
            RawImage leftIiq, IBitmapImage leftBitmap, ConvertConfig leftConfig,
            RawImage rightIiq, IBitmapImage rightBitmap, ConvertConfig rightConfig,
            IProcessItem spec,
            ref double outputFocalLength
        )
        {
            Logger.LogInformation("Stitching");

            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageStitchingTime += t);

            using var stitching = new Stitching();

            try
            {
                // Seeds the stitcher with the fine calibration kept from an earlier job. The same
                // field is shared with StitchImagesPana.
                if (mLatestStitchingFineCalibration != null)
                {
                    stitching.SetFineCalibration(mLatestStitchingFineCalibration);
                }

                var stitchingMetrics = new StitchingMetrics();
                HugeBitmapImage? bitmap = null;
                // A non-zero c in the left correction selects the overload that also takes both
                // configs. With c equal to 0, only the images and bitmaps are passed.
                if (leftConfig.GeometricCorrection.c != 0.0)
                {
                    bitmap = stitching.DoStitching(leftIiq, leftBitmap, leftConfig, rightIiq, rightBitmap, rightConfig, ref stitchingMetrics, ref outputFocalLength);
                }
                else
                {
                    bitmap = stitching.DoStitching(leftIiq, leftBitmap, rightIiq, rightBitmap, ref stitchingMetrics, ref outputFocalLength);
                }

                // A fine-calibration warning means a new calibration was produced, and it replaces
                // the stored one for the following jobs. When the stitcher could not calibrate
                // anew, the stored one is dropped so later jobs start without it. Any other result
                // leaves it as it is.
                if (stitching.GetLastResult() == StitcherResult.OKWARNING_FINE_CALIBRATION)
                {
                    mLatestStitchingFineCalibration = stitching.GetFineCalibration();
                }
                else if (stitching.GetLastResult() == StitcherResult.ERR_COULD_NO_NEW_CALIBRATE)
                {
                    mLatestStitchingFineCalibration = null;
                }

                var result = new StitchingResult()
                {
                    Result = stitching.GetLastResult(),
                    Calibration = stitching.GetFineCalibration(),
                    HasError = stitching.HasError(),
                    HasWarning = stitching.HasWarning(),
                    GetMessageFromResult = stitching.ResultString()
                };

                // When this returns true the bitmap is not handed back and ErrorMessage stays
                // unset, so the caller returns without adding an error of its own.
                if (HandleStitchingResultAndShouldReturn(stitching, spec))
                {
                    result.Image = null;
                    return result;
                }

                result.Image = bitmap;
                return result;
            }
            catch (Exception e)
            {
                var result = new StitchingResult()
                {
                    Image = null,
                    Result = stitching.GetLastResult(),
                    Calibration = null,
                    HasError = stitching.HasError(),
                    HasWarning = stitching.HasWarning(),
                    GetMessageFromResult = stitching.ResultString(),
                    ErrorMessage = e.Message
                };
                return result;
            }
        }

        /// <summary>
        /// Same flow and result rules as StitchImages, but it always uses the PasPana stitching
        /// call with both configs. ExportRawToTiffPana uses it to join the left and right NIR
        /// bitmaps for the nadir camera.
        /// </summary>
        private StitchingResult StitchImagesPana(
            RawImage leftIiq, IBitmapImage leftBitmap, ConvertConfig leftConfig,
            RawImage rightIiq, IBitmapImage rightBitmap, ConvertConfig rightConfig,
            IProcessItem spec,
            ref double outputFocalLength
        )
        {
            Logger.LogInformation("Stitching");

            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageStitchingTime += t);

            using var stitching = new Stitching();

            try
            {
                if (mLatestStitchingFineCalibration != null)
                {
                    stitching.SetFineCalibration(mLatestStitchingFineCalibration);
                }

                var stitchingMetrics = new StitchingMetrics();

                var bitmap = stitching.DoPasPanaStitching(
                    leftIiq, leftBitmap, leftConfig,
                    rightIiq, rightBitmap, rightConfig,
                    true,
                    ref stitchingMetrics, ref outputFocalLength);

                // Updates the calibration carried over between jobs by the same rule as
                // StitchImages.
                if (stitching.GetLastResult() == StitcherResult.OKWARNING_FINE_CALIBRATION)
                {
                    mLatestStitchingFineCalibration = stitching.GetFineCalibration();
                }
                else if (stitching.GetLastResult() == StitcherResult.ERR_COULD_NO_NEW_CALIBRATE)
                {
                    mLatestStitchingFineCalibration = null;
                }

                var result = new StitchingResult()
                {
                    Result = stitching.GetLastResult(),
                    Calibration = stitching.GetFineCalibration(),
                    HasError = stitching.HasError(),
                    HasWarning = stitching.HasWarning(),
                    GetMessageFromResult = stitching.ResultString()
                };
                if (HandleStitchingResultAndShouldReturn(stitching, spec))
                {
                    result.Image = null;
                    return result;
                }

                result.Image = bitmap;
                return result;

            }
            catch (Exception e)
            {
                var result = new StitchingResult()
                {
                    Image = null,
                    Result = stitching.GetLastResult(),
                    Calibration = null,
                    HasError = stitching.HasError(),
                    HasWarning = stitching.HasWarning(),
                    GetMessageFromResult = stitching.ResultString(),
                    ErrorMessage = e.Message
                };
                return result;
            }
        }

        /// <summary>
        /// Writes one bitmap in the job's export format, using iiqImage as the source image for the
        /// written file. Disk space is checked only after a write has failed. If the check fails,
        /// the error becomes an IOException naming the directory; otherwise the original exception
        /// is rethrown. An export type not listed in the switch writes nothing.
        /// </summary>
        private void WriteProcessedImage(RawImage iiqImage, IBitmapImage bitmap, string outputPath, TiffConfig tiffConfig, JpegConfig jpegConfig, string uniqueId, IProcessItem.ExportType exportType)
        {
            if (bitmap.ByteSize < 0)
                throw new ArgumentOutOfRangeException("Bitmap size is negative");

            // Output bytes are added before writing, so a failed write still counts them.
            Statistics.TotalOutputBytes += (ulong)bitmap.ByteSize;

            using var _ = new ScopedStopwatch(t => Statistics.CombinedImageWriteTime += t);

            switch (exportType)
            {
                case IProcessItem.ExportType.ExportTiff:
                    try
                    {
                        Logger.LogInformation("Write tiff");
                        var tiffDirectory = Path.GetDirectoryName(outputPath);
                        // Creates the destination folder and any missing parent folders; nothing
                        // happens when it already exists.
                        System.IO.Directory.CreateDirectory(tiffDirectory);
                        iiqImage.WriteAsTiff(outputPath, bitmap, tiffConfig);
                        break;
                    }
                    catch (Exception ex)
                    {
                        long freeSpaceSafetyMarginInBytes = 1024 * 1024; // 1MB
                        // The amount checked is the bitmap size plus 1,048,576 bytes. For example,
                        // a 200,000,000-byte bitmap asks for 201,048,576 bytes on the target
                        // drive.
                        if (!CheckAvailableDiskspace(bitmap.ByteSize + freeSpaceSafetyMarginInBytes, outputPath))
                        {
                            throw new IOException($"Not enough available disk space left on {Path.GetDirectoryName(outputPath)}", ex);
                        }
                        throw;
                    }

                case IProcessItem.ExportType.ExportJpeg:
                    try
                    {
                        Logger.LogInformation("Write jpeg");
                        var jpegDirectory = Path.GetDirectoryName(outputPath);
                        System.IO.Directory.CreateDirectory(jpegDirectory);
                        iiqImage.WriteAsJpeg(outputPath, bitmap, jpegConfig);
                        break;
                    }
                    catch (Exception ex)
                    {
                        var freeSpaceSafetyMarginInBytes = 1024 * 1024; // 1MB
                        if (!CheckAvailableDiskspace(bitmap.ByteSize + freeSpaceSafetyMarginInBytes, outputPath))
                        {
                            throw new IOException($"Not enough available disk space left on {Path.GetDirectoryName(outputPath)}", ex);
                        }
                        throw;
                    }
                case IProcessItem.ExportType.ExportThumbnail:
                    try
                    {
                        // Thumbnail export goes to the OnCreateThumbnail handler rather than to a
                        // file on disk.
                        CreateThumbnailJpeg(uniqueId, bitmap);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any thumbnail failure is wrapped in a plain Exception, with no disk
                        // space check.
                        throw new Exception($"Failed to write jpeg file", ex);
                    }

            }
        }

        /// <summary>
        /// Requires a HugeBitmapImage, and any other IBitmapImage type fails the cast. The using
        /// disposes the passed bitmap once the BitmapSource is built, so the bitmap must not be
        /// used after this call. Pixel data are copied into a new array and read as 8-bit RGB at 96
        /// dpi with a stride of three bytes per pixel; for example, a width of 4000 gives a
        /// 12,000-byte row.
        /// </summary>
        private void CreateThumbnailJpeg(string uniqueId, IBitmapImage bitmap)
        {
            using var bmp = (HugeBitmapImage)bitmap;

            var bitmapsource = BitmapSource.Create(bmp.Width, bmp.Height, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, bmp.Data.ToArray(), bmp.Width * 3);

            OnCreateThumbnail.Invoke(uniqueId, bitmapsource);
        }

        /// <summary>
        /// Handles one single, dual or triple head job on the non-Pana system. Stages run in order:
        /// load the inputs, level a compound pair, convert, stitch right onto left, stack with NIR,
        /// then write every produced output. Failures before stacking mark the job with
        /// EndProcessingWithError and return early. Failures during stacking and writing are
        /// recorded, but later steps still run. Everything added to disposer is released when the
        /// method exits, whichever route it takes.
        /// </summary>
        private void ProcessRawImage(IProcessItem spec, CancellationToken? cancelToken = default)
        {
            // Dual head always writes the stitched RGB image; triple head does so only when its
            // config sets OutputRGBStitch.
            bool ShouldOutputRGBStitched(IProcessItem item) =>
                item.Type == IProcessItem.ConversionType.DualHead
                || (item.Type == IProcessItem.ConversionType.TripleHead && item.TypeConfig.Get<IProcessItem.TripleHeadConfig>().OutputRGBStitch);
            bool IsSingleHeadType(IProcessItem item) => item.Type == IProcessItem.ConversionType.SingleHead;

            using var disposer = new ScopedDispose();

            // When the job already has an error state, its long message is shown instead of the
            // stage name and the flag is false.
            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Reading");
            Estimator.JobStarted(spec.IsCompound);

            string? leftInputPath;
            string? rightInputPath = null;
            string? nirInputPath = null;
            // Stays true unless a triple head config says the right image should not exist. Single
            // and dual heads keep it true.
            bool hasRight = true;
            GeometricCorrection? leftAustralisCalib = null;
            GeometricCorrection? rightAustralisCalib = null;

            if (spec.TypeConfig.Is<IProcessItem.SingleHeadConfig>())
            {
                var config = spec.TypeConfig.Get<IProcessItem.SingleHeadConfig>();
                leftInputPath = config.InputImagePath;
            }
            else if (spec.TypeConfig.Is<IProcessItem.DualHeadConfig>())
            {
                var config = spec.TypeConfig.Get<IProcessItem.DualHeadConfig>();
                leftInputPath = config.LeftInputImagePath;
                rightInputPath = config.RightInputImagePath;
                leftAustralisCalib = config.LeftRGBAustralisCalibration;
                rightAustralisCalib = config.RightRGBAustralisCalibration;
            }
            else
            {
                var config = spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>();
                leftInputPath = config.LeftInputImagePath;
                rightInputPath = config.RightInputImagePath;
                nirInputPath = config.NirInputImagePath;
                leftAustralisCalib = config.LeftRGBAustralisCalibration;
                rightAustralisCalib = config.RightRGBAustralisCalibration;
                hasRight = config.ShouldRightImageExist;
            }

            // The left image is disposed by its own using, not by disposer.
            using var originalImage = LoadIIQImage(leftInputPath);

            if (originalImage == null)
            {
                spec.EndProcessingWithError("File not found", "Input IIQ file (left) could not be found: " + leftInputPath);
                return;
            }

            // A triple head without a right image is not compound. It takes the branch further
            // down that uses the calibrated left bitmap in place of a stitched one.
            var isCompoundImage = (spec.TypeConfig.Is<IProcessItem.DualHeadConfig>() || spec.TypeConfig.Is<IProcessItem.TripleHeadConfig>()) && hasRight;
            var isTriple = spec.TypeConfig.Is<IProcessItem.TripleHeadConfig>();

            RawImage? rightImage = null;
            // The right image is loaded only when a path is given, and a missing or unreadable
            // file ends the job with a File not found error.
            if (isCompoundImage && rightInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                rightImage = LoadIIQImage(rightInputPath);

                if (rightImage == null)
                {
                    spec.EndProcessingWithError("File not found", "Input IIQ file (right) could not be found: " + rightInputPath);
                    return;
                }

                disposer.Add(rightImage);
            }

            RawImage? nir = null;
            if (isTriple && nirInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                // The NIR file is opened with the RawImage constructor directly, not through
                // LoadIIQImage. It is therefore not counted in the input statistics, and a failure
                // to open it throws out of this method to ExportFiles, which records it as a
                // processing exception.
                nir = new RawImage(nirInputPath);

                if (nir == null)
                {
                    spec.EndProcessingWithError("File not found", "Input IIQ file (NIR) could not be found: " + nirInputPath);
                    return;
                }

                disposer.Add(nir);
            }

            UpdateStateAndThrowIfCancelled(spec);

            // Separate clones let each side take its own geometric correction and gain without
            // touching spec.ConvertConfig, which is passed unchanged to LevelCompound.
            var leftConfig = spec.ConvertConfig.Clone();
            var rightConfig = spec.ConvertConfig.Clone();

            if (isCompoundImage)
            {
                // A supplied Australis calibration replaces the recipe's geometric correction for
                // that side only.
                if (leftAustralisCalib != null)
                {
                    leftConfig.GeometricCorrection = leftAustralisCalib;
                }
                if (rightAustralisCalib != null)
                {
                    rightConfig.GeometricCorrection = rightAustralisCalib;
                }
                UpdateStateAndThrowIfCancelled(spec);
                try
                {
                    // Must run before conversion, because it sets the gains the conversions below
                    // use.
                    LevelCompound(originalImage, rightImage, spec.ConvertConfig, ref leftConfig, ref rightConfig);
                }
                catch (Exception e)
                {
                    spec.EndProcessingWithError("Could not level compound image", "Error message: " + e.Message);
                    return;
                }
            }

            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Converting");

            IBitmapImage? genericBitmap = null;
            IBitmapImage? calibratedBitmap = null;
            IBitmapImage? stitchedBitmap = null;

            var focalLength = 0.0;

            try
            {
                // ProduceGenericRGB and ProduceCalibratedRGB decide, per job, which left outputs
                // are converted. Both conversions use leftConfig, and only the corrected one sets
                // focalLength.
                if (ProduceGenericRGB(spec))
                {
                    genericBitmap = ConvertRawImage(originalImage, leftConfig);
                    disposer.Add(genericBitmap);
                }

                if (ProduceCalibratedRGB(spec))
                {
                    calibratedBitmap = ConvertCorrectedRawImage(originalImage, leftConfig, ref focalLength);
                    disposer.Add(calibratedBitmap);
                }

            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("RAW conversion failed", e.Message);
                return;
            }

            IBitmapImage? rightBitmap = null;
            IBitmapImage? nirBitmap = null;
            StackingOutput? stackingOutput = null;

            if (isCompoundImage && rightInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                // The sizes of both source files are added to the stitching input total before the
                // right side is converted.
                Statistics.TotalStitchingInputBytes += (ulong)(new FileInfo(leftInputPath).Length + new FileInfo(rightInputPath).Length);

                try
                {
                    rightBitmap = ConvertRawImage(rightImage, rightConfig);
                    disposer.Add(rightBitmap);
                }
                catch (Exception e)
                {
                    spec.EndProcessingWithError("RAW conversion (right image) failed", e.Message);
                    return;
                }

                UpdateStateAndThrowIfCancelled(spec);

                if (isTriple && nirInputPath != null)
                {
                    try
                    {
                        // The NIR image uses its own convert config from the triple head config,
                        // not leftConfig or rightConfig.
                        nirBitmap = ConvertRawImage(nir, spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>().NirImageConvertConfig);
                        disposer.Add(nirBitmap);
                    }
                    catch (Exception e)
                    {
                        spec.EndProcessingWithError("RAW conversion (NIR image) failed", e.Message);
                        return;
                    }
                    UpdateStateAndThrowIfCancelled(spec);
                }

                OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Stitching");

                // The generic left bitmap is the stitch input, and the stitcher overwrites
                // focalLength. A null image with no ErrorMessage means the result handler stopped
                // the job, and the method returns without adding its own error.
                var stitchResult = StitchImages(originalImage, genericBitmap, leftConfig, rightImage, rightBitmap, rightConfig, spec, ref focalLength);
                if (stitchResult.Image == null)
                {
                    if (!string.IsNullOrEmpty(stitchResult.ErrorMessage))
                    {
                        // On a stitching exception, the status and message are stored through the
                        // item's type config, which must support IStitchingResult, before the job
                        // is ended with an error.
                        var stitchingResult = spec.TypeConfig.Get<IProcessItem.IStitchingResult>();
                        stitchingResult.StitchingStatus = IProcessItem.StitchingState.Error;
                        stitchingResult.StitchingMessage = stitchResult.ErrorMessage;
                        spec.EndProcessingWithError(stitchResult.GetMessageFromResult ?? "", stitchResult.ErrorMessage);
                    }

                    return;
                }
                stitchedBitmap = stitchResult.Image;
                // From here on, the stitched bitmap is owned by disposer.
                disposer.Add(stitchedBitmap!);
                ++Statistics.TotalCompoundImageOutputCount;
            }
            else if (!hasRight && calibratedBitmap != null)
            {
                stitchedBitmap = calibratedBitmap;

                if (isTriple && nirInputPath != null)
                {
                    try
                    {
                        nirBitmap = ConvertRawImage(nir, spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>().NirImageConvertConfig);
                        disposer.Add(nirBitmap);
                    }
                    catch (Exception e)
                    {
                        spec.EndProcessingWithError("RAW conversion (NIR image) failed", e.Message);
                        return;
                    }
                    UpdateStateAndThrowIfCancelled(spec);
                }
            }
            else
            {
                // Single head, or a compound job without a right path.
                ++Statistics.TotalSingleImageOutputCount;
            }

            // Stacking runs only for triple head jobs that have a converted NIR bitmap and TIFF
            // output, so JPEG output gets no band products.
            if (isTriple && nirBitmap != null && spec.OutputType == iXProcess.Utils.ProcessRecipe.FileType.Tiff)
            {
                var tripleHeadConfig = spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>();
                var stacking = new Stacking();
                disposer.Add(stacking);

                // Follows the same carry-over rule as stitching, but with a separately stored
                // stacking calibration.
                if (mLatestStackingFineCalibration != null)
                {
                    stacking.SetFineCalibration(mLatestStackingFineCalibration);
                }

                stackingOutput = new StackingOutput();
                // These flags tell the stacker which of the 3-band, 4-band and NDVI bitmaps to
                // fill. Outputs not requested stay null and are skipped when writing.
                stackingOutput.hasIrgBitmap = tripleHeadConfig.OutputThreeBand;
                stackingOutput.hasRgbiBitmap = tripleHeadConfig.OutputFourBand;
                stackingOutput.hasNdviBitmap = tripleHeadConfig.OutputNdvi;

                var geometricCorrection = new GeometricCorrection();
                try
                {
                    Logger.LogInformation("Stacking");

                    // With no c in the left correction, or with a left Australis calibration, a
                    // new correction is built from this run's focal length and the h value read
                    // from the left image. Otherwise, the left correction is used as it is.
                    if (leftConfig.GeometricCorrection.c == 0 || leftAustralisCalib != null)
                    {
                        var (calibrationA, calibrationH) = originalImage.GetAustralisCAndH();
                        geometricCorrection.c = focalLength;
                        geometricCorrection.h = calibrationH;
                    }
                    else
                    {
                        geometricCorrection = leftConfig.GeometricCorrection;
                    }

                    // Without a NIR Australis calibration, the raw-image overload is used with
                    // focalLength and the NIR convert config. With one, the calibrated overload
                    // pairs the correction chosen above with the NIR calibration.
                    if (spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>().NirAustralisCalibration == null)
                        stacking.DoStacking(
                            originalImage,
                            stitchedBitmap,
                            focalLength,
                            nir,
                            nirBitmap,
                            spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>().NirImageConvertConfig,
                            stackingOutput
                        );
                    else
                        stacking.DoStacking(
                            stitchedBitmap, geometricCorrection,
                            nirBitmap, tripleHeadConfig.NirAustralisCalibration,
                            stackingOutput
                        );

                    // The stored stacking calibration is replaced or dropped by the same rule as
                    // the stitching one.
                    if (stacking.GetLastResult() == StackerResult.OKWARNING_FINE_CALIBRATION)
                    {
                        mLatestStackingFineCalibration = stacking.GetFineCalibration();
                    }
                    else if (stacking.GetLastResult() == StackerResult.ERR_COULD_NO_NEW_CALIBRATE)
                    {
                        mLatestStackingFineCalibration = null;
                    }

                    HandleStackingResultAndShouldReturn(stacking, spec);

                }
                catch (MissingAustralisCalibrationData e)
                {
                    var message = string.IsNullOrEmpty(e.Message) ? stacking.ResultString() : e.Message;

                    spec.EndProcessingWithError("Calibration Error", message);
                }
                catch (Exception e)
                {
                    var message = string.IsNullOrEmpty(e.Message) ? stacking.ResultString() : e.Message;

                    spec.EndProcessingWithError("Stacking failed", message);
                }
            }

            // Last cancellation check before any file is written.
            UpdateStateAndThrowIfCancelled(spec);

            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Writing");

            // The override is set on every job, so it always reflects this job's own run; 0.0 is
            // written when no focal length was produced.
            if (focalLength != 0.0)
            {
                spec.TiffConfig.commonConfig.overWriteOutputFocalLength = focalLength;
            }
            else
            {
                spec.TiffConfig.commonConfig.overWriteOutputFocalLength = 0.0;
            }

            // Each output is written in its own try, so a failed write records an error on the job
            // and the remaining outputs are still attempted. ExportFiles then sees the error
            // state.
            try
            {
                // Single head jobs write the generic image under the RGB key with an empty suffix.
                if (genericBitmap != null && IsSingleHeadType(spec))
                {
                    spec.Paths.Add("RGB", GetGenericPath(spec, ""));
                    WriteProcessedImage(originalImage, genericBitmap, GetGenericPath(spec, ""), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Writing (generic) Tiff failed", "Error message: " + e.Message);
            }

            try
            {
                // Single head jobs also write the corrected image under the CAL key when one was
                // converted.
                if (calibratedBitmap != null && IsSingleHeadType(spec))
                {
                    spec.Paths.Add("CAL", GetCalibratedPath(spec));
                    WriteProcessedImage(originalImage, calibratedBitmap, GetCalibratedPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (calibrated) failed", "Error message: " + e.Message);
            }

            try
            {
                // The stitched output is written to the calibrated path under the CAL key, so for
                // dual and triple heads it takes the place of the calibrated single image.
                if (stitchedBitmap != null && ShouldOutputRGBStitched(spec))
                {
                    spec.Paths.Add("CAL", GetCalibratedPath(spec));
                    WriteProcessedImage(originalImage, stitchedBitmap, GetCalibratedPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);

                    if (spec.SplitStitchedImage)
                    {
                        // The per-side files get no multi-head metadata and a zero focal length
                        // override.
                        var tiffConfig = spec.TiffConfig;
                        tiffConfig.writeMetaDataForMultiHeadImage = false;
                        tiffConfig.commonConfig.overWriteOutputFocalLength = 0.0;

                        spec.Paths.Add("RIGHT", GetGenericPath(spec, "R"));
                        // The right side is written from the right raw image and bitmap with
                        // suffix R, then the left side with suffix L from the generic left bitmap.
                        WriteProcessedImage(rightImage, rightBitmap, GetGenericPath(spec, "R"), tiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);

                        spec.Paths.Add("LEFT", GetGenericPath(spec, "L"));
                        WriteProcessedImage(originalImage, genericBitmap, GetGenericPath(spec, "L"), tiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                    }
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (Stitched) failed", "Error message: " + e.Message);
            }

            try
            {
                // Stacked outputs use the left raw image as their source, and each band product
                // has its own path helper and Paths key.
                if (stackingOutput != null && stackingOutput.IrgBitmap != null)
                {
                    spec.Paths.Add("IRG", GetThreeBandPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.IrgBitmap, GetThreeBandPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked 3-band) failed", "Error message: " + e.Message);
            }

            try
            {
                if (stackingOutput != null && stackingOutput.RgbiBitmap != null)
                {
                    spec.Paths.Add("RGBI", GetFourBandPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.RgbiBitmap, GetFourBandPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked 4-band) failed", "Error message: " + e.Message);
            }

            try
            {
                if (stackingOutput != null && stackingOutput.NdviBitmap != null)
                {
                    spec.Paths.Add("NDVI", GetNdviPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.NdviBitmap, GetNdviPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked NDVI) failed", "Error message: " + e.Message);
            }

            // Reached only when no early return happened above; the early returns skip this end
            // notice.
            Estimator.NewJobEnded(spec.IsCompound);
        }

        /// <summary>
        /// Handles one job on the Pana system: a single head, or one triple head camera position
        /// with an RGB image and left and/or right NIR images. The stages mirror ProcessRawImage,
        /// but stitching happens only for the nadir camera, where the two NIR images are joined,
        /// and stacking is keyed to the camera position. Unlike ProcessRawImage, a stacking failure
        /// returns before any file is written.
        /// </summary>
        private void ExportRawToTiffPana(IProcessItem spec, CancellationToken? cancellationToken = null)
        {
            // RGB outputs are always written for a single head, and for a triple head only when
            // OutputGeneric or OutputCalibrated is set.
            bool ShouldOutputRGB(IProcessItem s) =>
                (s.Type == IProcessItem.ConversionType.TripleHeadPana && s.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().OutputGeneric) ||
                s.Type == IProcessItem.ConversionType.SingleHead;

            bool ShouldOutputCorrectedRGB(IProcessItem t) =>
                (t.Type == IProcessItem.ConversionType.TripleHeadPana && t.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().OutputCalibrated) ||
                t.Type == IProcessItem.ConversionType.SingleHead;

            var isPanaTripleType = spec.TypeConfig.Is<IProcessItem.TripleHeadPanaConfig>();
            var cameraPosition = PasPanaCamera.NO_POSITION;
            if (isPanaTripleType)
            {

                // Only these five codes are accepted; for example, "ND" selects NADIR. Any other
                // string, including null or lower-case forms, gives NO_POSITION, and the job
                // fails.
                cameraPosition = spec.CameraPosition switch
                {
                    "L2" => PasPanaCamera.LEFT2,
                    "L1" => PasPanaCamera.LEFT1,
                    "ND" => PasPanaCamera.NADIR,
                    "R1" => PasPanaCamera.RIGHT1,
                    "R2" => PasPanaCamera.RIGHT2,
                    _ => PasPanaCamera.NO_POSITION,
                };

                if (cameraPosition == PasPanaCamera.NO_POSITION)
                {
                    // This error return happens before JobStarted, so the estimator never sees the
                    // job.
                    spec.EndProcessingWithError("Camera position unknown", "Could not get camera position");
                    return;
                }
            }

            using var disposer = new ScopedDispose();

            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Reading");
            Estimator.JobStarted(spec.IsCompound);

            RawImage? rightNirImage = null;
            string? leftNirInputPath = null;
            string? rightNirInputPath = null;
            string? rgbInputPath;

            if (spec.TypeConfig.Is<IProcessItem.SingleHeadConfig>())
            {
                var config = spec.TypeConfig.Get<IProcessItem.SingleHeadConfig>();
                rgbInputPath = config.InputImagePath;
            }
            else
            {
                var config = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();
                leftNirInputPath = config.LeftNirInputImagePath;
                rightNirInputPath = config.RightNirInputImagePath;
                rgbInputPath = config.RgbInputImagePath;
            }

            using var originalImage = LoadIIQImage(rgbInputPath);

            if (originalImage == null)
            {
                spec.EndProcessingWithError("File not found", "Input image (rgb) not found: " + rgbInputPath);
                return;
            }

            // The right NIR image goes through LoadIIQImage, so it is counted in the statistics
            // and a missing file gives a File not found error.
            if (isPanaTripleType && rightNirInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                rightNirImage = LoadIIQImage(rightNirInputPath);

                if (rightNirImage == null)
                {
                    spec.EndProcessingWithError("File not found", "Input image (right NIR) not found: " + rightNirInputPath);
                    return;
                }

                disposer.Add(rightNirImage);
            }

            RawImage? leftNirImage = null;
            if (isPanaTripleType && leftNirInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                // The left NIR image uses the RawImage constructor, so it is not counted, and a
                // failure to open it throws out to ExportFiles.
                leftNirImage = new RawImage(leftNirInputPath);

                if (leftNirImage == null)
                {
                    spec.EndProcessingWithError("File not found", "Input image (left NIR) not found: " + leftNirInputPath);
                    return;
                }

                disposer.Add(leftNirImage);
            }

            UpdateStateAndThrowIfCancelled(spec);

            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Converting");

            IBitmapImage? genericBitmap = null;
            IBitmapImage? calibratedBitmap = null;
            var focalLength = 0.0;
            try
            {
                if (ProduceGenericRGB(spec))
                {
                    // spec.ConvertConfig is used directly, without a clone. ConvertRawImage and
                    // ConvertCorrectedRawImage toggle its correction flag and put it back.
                    genericBitmap = ConvertRawImage(originalImage, spec.ConvertConfig);
                    disposer.Add(genericBitmap);
                }

                if (ProduceCalibratedRGB(spec))
                {
                    calibratedBitmap = ConvertCorrectedRawImage(originalImage, spec.ConvertConfig, ref focalLength);
                    disposer.Add(calibratedBitmap);
                }

            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("RAW conversion failed", e.Message);
                return;
            }

            IBitmapImage? rightNirBitmap = null;
            IBitmapImage? leftNirBitmap = null;
            StackingOutput? stackingOutput = null;
            IBitmapImage? stitchedBitmap = null;
            var stitchedOutFocalLength = 0.0;

            // NIR paths are set only for triple head configs, so a single head always takes the
            // else branch below.
            if (leftNirInputPath != null || rightNirInputPath != null)
            {
                UpdateStateAndThrowIfCancelled(spec);
                // When both NIR paths exist, only the left NIR size is counted. For example, an 80
                // MB RGB file adds 80 MB plus the left NIR file's size.
                var nirPath = leftNirInputPath != null ? leftNirInputPath : rightNirInputPath;

                Statistics.TotalStitchingInputBytes += (ulong)(new FileInfo(rgbInputPath).Length + new FileInfo(nirPath!).Length);

                if (isPanaTripleType && rightNirInputPath != null)
                {
                    try
                    {
                        rightNirBitmap = ConvertRawImage(rightNirImage, spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().RightNirImageConvertConfig);
                        disposer.Add(rightNirBitmap);

                    }
                    catch (Exception e)
                    {
                        spec.EndProcessingWithError("RAW conversion (right NIR image) failed", e.Message);
                        return;
                    }
                }

                UpdateStateAndThrowIfCancelled(spec);
                if (isPanaTripleType && leftNirInputPath != null)
                {
                    try
                    {
                        leftNirBitmap = ConvertRawImage(leftNirImage, spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().LeftNirImageConvertConfig);
                        disposer.Add(leftNirBitmap);

                    }
                    catch (Exception e)
                    {
                        spec.EndProcessingWithError("RAW conversion (left NIR image) failed", e.Message);
                        return;
                    }
                    UpdateStateAndThrowIfCancelled(spec);
                }

                // Only the nadir camera stitches. The left and right NIR bitmaps are joined using
                // their own convert configs, and focalLength takes the stitcher's value.
                if (cameraPosition == PasPanaCamera.NADIR)
                {
                    OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Stitching");
                    var leftConfig = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().LeftNirImageConvertConfig;
                    var rightConfig = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().RightNirImageConvertConfig;

                    // The result is handled as in ProcessRawImage. A null image with an
                    // ErrorMessage sets the stitching status and ends the job with an error;
                    // without one, the method just returns.
                    var stitchResult = StitchImagesPana(leftNirImage, leftNirBitmap, leftConfig, rightNirImage, rightNirBitmap, rightConfig, spec, ref focalLength);
                    if (stitchResult.Image == null)
                    {
                        if (!string.IsNullOrEmpty(stitchResult.ErrorMessage))
                        {
                            var stitchingResult = spec.TypeConfig.Get<IProcessItem.IStitchingResult>();
                            stitchingResult.StitchingStatus = IProcessItem.StitchingState.Error;
                            stitchingResult.StitchingMessage = stitchResult.ErrorMessage;
                            spec.EndProcessingWithError(stitchResult.GetMessageFromResult ?? "", stitchResult.ErrorMessage);
                        }

                        return;
                    }
                    // Saved separately because stacking below may change focalLength again, and
                    // the stitched file is written with this value.
                    stitchedOutFocalLength = focalLength;
                    stitchedBitmap = stitchResult.Image;
                    disposer.Add(stitchedBitmap!);
                }

                // Counted as compound whenever any NIR input exists, whether or not stitching ran.
                ++Statistics.TotalCompoundImageOutputCount;

                if (isPanaTripleType)
                {
                    var tripleHeadConfig = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();
                    var stacking = new Stacking();
                    disposer.Add(stacking);

                    // Stacking calibration carries over between jobs as in ProcessRawImage.
                    if (mLatestStackingFineCalibration != null)
                    {
                        stacking.SetFineCalibration(mLatestStackingFineCalibration);
                    }

                    stackingOutput = new StackingOutput();
                    stackingOutput.hasIrgBitmap = tripleHeadConfig.OutputThreeBand;
                    stackingOutput.hasRgbiBitmap = tripleHeadConfig.OutputFourBand;
                    stackingOutput.hasNdviBitmap = tripleHeadConfig.OutputNdvi;

                    try
                    {
                        Logger.LogInformation("Stacking");

                        // The NIR source follows the camera side. LEFT1 and LEFT2 stack with the
                        // left NIR, RIGHT1 and RIGHT2 with the right NIR, and NADIR with the
                        // stitched NIR bitmap plus the left NIR image and config. The RGB side is
                        // always the generic bitmap with spec.ConvertConfig, and the stacker
                        // updates focalLength.
                        if (cameraPosition == PasPanaCamera.LEFT2 || cameraPosition == PasPanaCamera.LEFT1)
                        {
                            var configRgb = spec.ConvertConfig;
                            var configNir = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().LeftNirImageConvertConfig;
                            stacking.DoPasPanaStacking(originalImage, genericBitmap, configRgb, leftNirImage, leftNirBitmap, configNir,
                                cameraPosition, stackingOutput, ref focalLength);
                        }
                        else if (cameraPosition == PasPanaCamera.RIGHT1 || cameraPosition == PasPanaCamera.RIGHT2)
                        {
                            var configRgb = spec.ConvertConfig;
                            var configNir = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().RightNirImageConvertConfig;
                            stacking.DoPasPanaStacking(originalImage, genericBitmap, configRgb, rightNirImage, rightNirBitmap, configNir,
                                cameraPosition, stackingOutput, ref focalLength);
                        }
                        else if (cameraPosition == PasPanaCamera.NADIR)
                        {
                            var configRgb = spec.ConvertConfig;
                            var configNir = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().LeftNirImageConvertConfig;
                            stacking.DoPasPanaStacking(originalImage, genericBitmap, configRgb, leftNirImage, stitchedBitmap, configNir,
                                cameraPosition, stackingOutput, ref focalLength);
                        }

                        if (stacking.GetLastResult() == StackerResult.OKWARNING_FINE_CALIBRATION)
                        {
                            mLatestStackingFineCalibration = stacking.GetFineCalibration();
                        }
                        else if (stacking.GetLastResult() == StackerResult.ERR_COULD_NO_NEW_CALIBRATE)
                        {
                            mLatestStackingFineCalibration = null;
                        }

                        // When the result handler says to stop, nothing is written and the
                        // estimator is not told that the job ended.
                        if (HandlePanaStackingResultAndShouldReturn(stacking, spec))
                        {
                            return;
                        }

                    }
                    catch (Exception e)
                    {
                        var message = string.IsNullOrEmpty(e.Message) ? stacking.ResultString() : e.Message;
                        spec.EndProcessingWithError("Stacking failed", message);
                        return;
                    }
                }
            }
            else
            {
                // Single head Pana jobs.
                ++Statistics.TotalSingleImageOutputCount;
            }

            UpdateStateAndThrowIfCancelled(spec);

            OnImageProcessed?.Invoke(spec.ImageUniqueId, !spec.HasErrorState, spec.ErrorStateMessageLong ?? "Writing");

            // The final focal length comes from conversion, stitching or stacking, whichever set
            // it last; 0.0 means none was produced.
            if (focalLength != 0.0)
            {
                spec.TiffConfig.commonConfig.overWriteOutputFocalLength = focalLength;
            }
            else
            {
                spec.TiffConfig.commonConfig.overWriteOutputFocalLength = 0.0;
            }

            // Only the nadir triple turns multi-head metadata on; other positions keep whatever
            // TiffConfig already holds.
            if (isPanaTripleType && cameraPosition == PasPanaCamera.NADIR)
                spec.TiffConfig.writeMetaDataForMultiHeadImage = true;

            try
            {
                if (genericBitmap != null && ShouldOutputRGB(spec))
                {
                    spec.Paths.Add("RGB", GetGenericPath(spec, ""));
                    WriteProcessedImage(originalImage, genericBitmap, GetGenericPath(spec, ""), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Writing (generic) Tiff failed", "Error message: " + e.Message);
            }

            try
            {
                if (calibratedBitmap != null && ShouldOutputCorrectedRGB(spec))
                {
                    spec.Paths.Add("CAL", GetCalibratedPath(spec));
                    WriteProcessedImage(originalImage, calibratedBitmap, GetCalibratedPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (calibrated) failed", "Error message: " + e.Message);
            }

            try
            {
                // The joined NIR image is written only when SplitStitchedImage is set. It goes
                // under the stitch key, with the left NIR image as source and the post-stitch
                // focal length in both the TIFF and JPEG settings.
                if (spec.SplitStitchedImage && stitchedBitmap != null)
                {
                    spec.Paths.Add("stitch", GetGenericPath(spec, "stitch"));

                    var tiffConfig = spec.TiffConfig;
                    tiffConfig.commonConfig.overWriteOutputFocalLength = stitchedOutFocalLength;
                    var jpegConfig = spec.JpegConfig;
                    jpegConfig.commonConfig.overWriteOutputFocalLength = stitchedOutFocalLength;

                    WriteProcessedImage(leftNirImage, stitchedBitmap, GetGenericPath(spec, "stitch"), tiffConfig, jpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Writing (generic) Tiff failed", "Error message: " + e.Message);
            }

            try
            {
                // Stacked outputs are written as in ProcessRawImage, each with the RGB image as
                // source and each in its own try.
                if (stackingOutput != null && stackingOutput.IrgBitmap != null)
                {
                    spec.Paths.Add("IRG", GetThreeBandPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.IrgBitmap, GetThreeBandPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked 3-band) failed", "Error message: " + e.Message);
            }

            try
            {
                if (stackingOutput != null && stackingOutput.RgbiBitmap != null)
                {
                    spec.Paths.Add("RGBI", GetFourBandPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.RgbiBitmap, GetFourBandPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked 4-band) failed", "Error message: " + e.Message);
            }

            try
            {
                if (stackingOutput != null && stackingOutput.NdviBitmap != null)
                {
                    spec.Paths.Add("NDVI", GetNdviPath(spec));
                    WriteProcessedImage(originalImage, stackingOutput.NdviBitmap, GetNdviPath(spec), spec.TiffConfig, spec.JpegConfig, spec.ImageUniqueId, spec.ExportFormat);
                }
            }
            catch (Exception e)
            {
                spec.EndProcessingWithError("Tiff writing (stacked NDVI) failed", "Error message: " + e.Message);
            }

            // Reached only when no early return happened above.
            Estimator.NewJobEnded(spec.IsCompound);
        }
    }
}
