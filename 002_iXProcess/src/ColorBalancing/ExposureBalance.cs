/*
 * Sets exposure parameters for images taken along flight lines. StartJob groups images by LineNo,
 * sorts each line by NumberInLine, and writes each image's thumbnail gain and levels into its
 * stored convert config. AdjustImage matches exposure through overlaps instead. It measures an
 * image's backward overlap against the previous image's forward overlap and repeats this while
 * adjusting gain, carrying _previousMeanForward and _firstImage from one call to the next, so
 * images must be handled in line order.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using iXProcess.Project;
using iXProcess.Utils;
using P1.ImageSdk;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.ColorBalancing;

internal class ExposureBalance {
    
    #region Public

    /// <summary>
    /// One step per image plus one for initialisation.
    /// </summary>
    public int ProgressSteps { get; protected set; }

    /// <summary>
    /// Replaced with a new object each time a gain is stored, so it holds the last image's result.
    /// </summary>
    public ColorBalanceImageData ColorBalanceImageData { get; private set; }

    public event Action<string> ProgressUpdate;
    public event Action FinishedCreation;

    #endregion

    #region Fields

    private readonly ProjectManager _projectManager;
    /// <summary>
    /// _config is the working config rebuilt for each image. _configCopy is cloned before preview
    /// scaling and the linear path are applied, so the config saved to the image carries only the
    /// chosen gain.
    /// </summary>
    private ConvertConfig _config;
    private ConvertConfig _configCopy;
    private MappingUtils _mappingUtils;
    /// <summary>
    /// Forward-overlap mean of the previous image in the line; it is the target the next image's
    /// backward overlap is matched to.
    /// </summary>
    private double _previousMeanForward;
    private double _currentMeanBackward;
    private readonly bool _useDebug;
    private readonly bool _ignoreBrightPixels;
    private readonly bool _useFullBitDepth;
    /// <summary>
    /// Set at the start of each flight line; the first image keeps a gain of 1 and only supplies
    /// the reference mean.
    /// </summary>
    private bool _firstImage;
    private readonly double _scaleFactor;
    private string _jpegsFolderPath;
    private string _meansFolderPath;
    private string _tiffsFolderPath;
    private readonly ColorBalancingUtils _colorBalancingUtils;

    #endregion

    #region Constructors

    public ExposureBalance(ProjectManager projectManager, bool useDebug, bool useLeftCameraForCompoundImages, bool ignoreBrightPixels, int imageCount, bool useFullBitDepth)
    {
        _projectManager = projectManager;
        _useDebug = useDebug;
        // Measurement bitmaps are rendered at this output scale rather than at full size.
        _scaleFactor = 0.1;
        _mappingUtils = new MappingUtils { UseLeftCameraForCompoundImages = useLeftCameraForCompoundImages };
        _colorBalancingUtils = new ColorBalancingUtils(_mappingUtils);
        _ignoreBrightPixels = ignoreBrightPixels;
        _useFullBitDepth = useFullBitDepth;
        ProgressSteps = imageCount + 1; // Count all images + init
    }

    #endregion

    #region Methods

    /// <summary>
    /// In debug mode it first creates and empties the Debug output folders, and it stops with a
    /// popup if that fails.
    /// </summary>
    public void StartJob(ColorBalanceJob colorBalanceJob, CancellationToken token)
    {
        if (_useDebug)
        {
            var projectFolder = _projectManager.CreateProjectFolder();
            if (!CreateOutputFoldersIfNeeded(projectFolder))
            {
                PopupMessage.Show(15, "Error", "failed creating output folders");
                return;
            }
        }

        var taskDescription = ActivityMonitor.Start("Starting Color Balancing...");
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        try
        {
            // Throws OperationCanceledException if the token is already cancelled, which the catch
            // below reports. Any other exception passes to the caller after the finally block
            // runs.
            StepUpdate(token, "Calculating");
            // iterate over all flight lines
            foreach (var lineGroup in colorBalanceJob.Images.GroupBy(img => img.LineNo))
            {
                var csv = new StringBuilder();
                csv.AppendLine("Image,Before,After,Ratio,Ratio2");
                var images = lineGroup.ToList();
                // The order in a flight line is not guaranteed! use NumberInLine to sort.
                images.Sort((img1, img2) =>
                    img1.NumberInLine.CompareTo(img2.NumberInLine)
                );
                // Reset for each flight line so the first image of every line starts a new chain.
                _firstImage = true;
                foreach (var image in images)
                {
                    AdjustImageFromThumbnailAnalysis(image, token);
                }
            }
            
        }
        catch (OperationCanceledException e)
        {
            Logger.LogInformation("Color balancing was canceled, " + e.Message);
            PopupMessage.Show(15, "Color Balancing", "Canceled color balancing");
        }
        finally
        {
            stopWatch.Stop();
            var elapsed = stopWatch.ElapsedMilliseconds / 1000.0;
            Logger.LogInformation($"Elapsed Time: {elapsed}");
            ActivityMonitor.Done(taskDescription);
            // Progress reports Done and FinishedCreation fires after success, cancellation or
            // error alike.
            ProgressUpdate?.Invoke("Done");
            FinishedCreation?.Invoke();
        }
    }

    /// <summary>
    /// Returns without saving anything when the image has no thumbnail adjustments. Otherwise
    /// Levels rows 0, 1 and 2 feed the black, midtone and white levels with three values each, and
    /// the serialized config is written back to the image.
    /// </summary>
    private void AdjustImageFromThumbnailAnalysis(ImageData image, CancellationToken token)
    {
        _config = image.GetConvertConfig();
        _config.LightFalloffCorrectionEnabled = true;
        if (image.ThumbnailAdjustments == null)
        {
            Logger.LogInformation("No thumbnail adjustment for image " + image.NiceName);
            return;
        }

        if (image.ThumbnailAdjustments.HasGain)
            _config.SetGain(Convert.ToSingle(image.ThumbnailAdjustments.Gain));

        if (image.ThumbnailAdjustments.HasLevels)
        {
            _config.SetBlackLevel(image.ThumbnailAdjustments.Levels[0, 0], image.ThumbnailAdjustments.Levels[0, 1],
                image.ThumbnailAdjustments.Levels[0, 2]);
            _config.SetMidtoneLevel(image.ThumbnailAdjustments.Levels[1, 0], image.ThumbnailAdjustments.Levels[1, 1],
                image.ThumbnailAdjustments.Levels[1, 2]);
            _config.SetWhiteLevel(image.ThumbnailAdjustments.Levels[2, 0], image.ThumbnailAdjustments.Levels[2, 1],
                image.ThumbnailAdjustments.Levels[2, 2]);
        }
        image.SetConvertConfig(_config.Serialize());
    }

    /// <summary>
    /// Changes the exposure in the middle of an image, by referencing the overlapping area of a previously processed image.
    /// </summary>
    /// <param name="image">The image object to get informations from</param>
    /// <param name="csv">Csv to write in</param>
    /// <param name="colorBalanceJob"></param>
    /// <param name="token">canceltokensource, to cancel the "initialization" of a colorbalancejob</param>
    private void AdjustImage(ImageData image, StringBuilder csv, ColorBalanceJob colorBalanceJob, CancellationToken token)
    {
        var lineNo = image.LineNumber;
        var numInLine = image.NumberInLine;
        StepUpdate(token, $"Analyzing Image {numInLine}, Line {lineNo}");

        LargeBitmapImage bitmap;
        var rawImage = UpdateCurrentRawImageAndConvertConfig(image, _scaleFactor);

        Overlap curOverlap;
        Overlap nextOverlap;
        // Compound images use the overlaps of the same camera whose raw file
        // UpdateCurrentRawImageAndConvertConfig opens.
        if (image.IsCompoundImage)
        {
            curOverlap = _mappingUtils.UseLeftCameraForCompoundImages ? image.LeftImgForwardOverlap : image.RightImgForwardOverlap;
            nextOverlap = _mappingUtils.UseLeftCameraForCompoundImages ? image.LeftImgBackwardOverlap : image.RightImgBackwardOverlap;
        }
        else
        {
            curOverlap = image.ForwardOverlap;
            nextOverlap = image.BackwardOverlap;
        }

        // The first image is stored with gain 1, and its forward-overlap mean becomes the
        // reference for the next image.
        if (_firstImage)
        {
            // Gets the overlap with the forward overlap
            bitmap = _colorBalancingUtils.GetAvgLumaOverlap(rawImage, curOverlap, true, _ignoreBrightPixels, out var mean, _config);
            if (_useDebug)
            {
                WriteImage(image.NiceName + "_FWD_OVERLAP", bitmap);
                csv.AppendLine($"{numInLine},{mean},{mean},1,1");
            }
            ColorBalanceImageData = new ColorBalanceImageData { Gain = 1.0f };
            UpdateJobAndImageConvertConfig(colorBalanceJob, image, 1.0f);
            _previousMeanForward = mean;
            _firstImage = false;
            rawImage?.Dispose();
            return;
        }
        
        // Gets the overlap with the backwards overlap
        _colorBalancingUtils.GetAvgLumaOverlap(rawImage, nextOverlap, false, _ignoreBrightPixels, out _currentMeanBackward, _config);
        // Example: a previous forward mean of 120 and a backward mean of 100 give a gain of 1.2.
        // If a re-measure at 1.2 reads 118, ratio2 is about 1.017 and the gain grows to about
        // 1.22. The loop repeats until ratio2 falls between 0.999 and 1.001.
        var ratio = _previousMeanForward / _currentMeanBackward;
        _config.SetGain(Convert.ToSingle(ratio));
        var ratio2 = ratio;

        // Do it several times until stable, but stop if ratio2 is so close to 1 that it doesn't change the ratio.
        while (ratio2 > 1.001 || ratio2 < 0.999)
        {
            _colorBalancingUtils.GetAvgLumaOverlap(rawImage, nextOverlap, false, _ignoreBrightPixels, out _currentMeanBackward, _config);
            ratio2 = _previousMeanForward / _currentMeanBackward;
            ratio *= ratio2;
            _config.SetGain(Convert.ToSingle(ratio));
        }

        // A final measurement at the settled gain supplies the debug bitmap and the CSV values.
        bitmap = _colorBalancingUtils.GetAvgLumaOverlap(rawImage, nextOverlap, false, _ignoreBrightPixels, out _currentMeanBackward, _config);
        // The stored gain is the product of all the correction steps.
        UpdateJobAndImageConvertConfig(colorBalanceJob, image, Convert.ToSingle(ratio));
        if (_useDebug)
        {
            WriteImage(image.NiceName + "_BCK_OVERLAP_FINAL", bitmap);
            csv.AppendLine($"{numInLine},{_previousMeanForward},{_currentMeanBackward},{ratio},{ratio2}");
        }

        //Store the mean for the next image
        if (curOverlap == null || curOverlap.OverlapScore == 0)
        {
            // Last image does not have a forward overlap
            Logger.LogInformation(
                "Forward Overlap is null. Probably last image in flight line. Reset for new line");
            rawImage?.Dispose();

            // Only save the result if debugging is on
            if (_useDebug) 
                File.WriteAllText(
                    Path.Combine(_meansFolderPath, $"means_{lineNo}.csv"), csv.ToString());

            return;
        }

        // The forward mean is measured with the new gain, so the next image is matched to this
        // already balanced one.
        bitmap = _colorBalancingUtils.GetAvgLumaOverlap(rawImage, curOverlap, true, _ignoreBrightPixels, out _previousMeanForward, _config);
        if (_useDebug)
        {
            WriteImage(image.NiceName + "_FWD_OVERLAP_FINAL", bitmap);
        }
        rawImage?.Dispose();
    }

    /// <summary>
    /// Updates current raw image and its convert config.
    /// </summary>
    /// <param name="image">The image to create the RawImage from.</param>
    /// <param name="scaleFactor">The size of the resulting bitmap is the overlapArea times scale factor.</param>
    /// <returns>RawImage object.</returns>
    private RawImage UpdateCurrentRawImageAndConvertConfig(ImageData image, double scaleFactor)
    {
        // Composit Images consist normal only of one main camera image.
        string imgPath;
        // Compound images read the left or right raw file according to the camera flag; other
        // images always use the left raw path.
        if (image.IsCompoundImage)
        {
            imgPath = _mappingUtils.UseLeftCameraForCompoundImages ? 
                _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID) : 
                _projectManager.PathAnalyzer.PathToRightRawFile(image.UniqueID);
        }
        else
        {
            imgPath = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
        }

        _config = image.GetConvertConfig() ?? new ConvertConfig();
        _config.LightFalloffCorrectionEnabled = true;
        // Measuring starts from neutral gain, so the ratios computed in AdjustImage are absolute
        // rather than relative to an earlier gain.
        _config.SetGain(1f); // Sets back to neutral image exposure
        _configCopy = _config.Clone();                                                                                   // When Interpolation is used, the ContextBrightnessScale will be nan, until an image is generated. With this switch artifacts will be minimized.
        _config.SetOutputScale(scaleFactor);
        _config.SetEnableLinearPath(true);

        // RGB48 output makes LargeBitmapImage use its 16-bit saturation limit and makes WriteImage
        // save TIFF files.
        if (_useFullBitDepth)
            _config.SetOutputFormat(BitmapFormat.RGB48);
        return new RawImage(imgPath);
    }

    /// <summary>
    /// Also updates the JobImageParameters to write in a JobFile!
    /// </summary>
    /// <param name="colorBalanceJob"></param>
    /// <param name="image"></param>
    /// <param name="ratio"></param>
    private void UpdateJobAndImageConvertConfig(ColorBalanceJob colorBalanceJob, ImageData image, float ratio)
    {
        // The gain goes on the unscaled clone, so the image keeps its normal output size while
        // receiving the new exposure.
        _configCopy.SetGain(ratio);
        image.SetConvertConfig(_configCopy.Serialize());
        var filename = Path.GetFileNameWithoutExtension(image.OriginalPreviewFilePath);
        ColorBalanceImageData = new ColorBalanceImageData
        {
            Gain = ratio
        };
        colorBalanceJob.ImageParameters.Add(image.UniqueID, ColorBalanceImageData);
    }

    private void WriteImage(string filename, LargeBitmapImage bitmap)
    {
        try
        {
            // 48-bit bitmaps go to the Tiffs folder, and all others to the Jpegs folder.
            if (bitmap.BitmapFormat == BitmapFormat.RGB48)
                bitmap.SaveImage(Path.Combine(_tiffsFolderPath, filename + ".tiff"));
            else
                bitmap.SaveImage(Path.Combine(_jpegsFolderPath, filename + ".jpeg"));
        }
        catch (Exception e)
        {
            Logger.LogWarning("ExposureBalance: Could not write image: " + e.Message);
            // Rethrowing lets a failed debug write abort the current image's processing.
            throw;
        }
    }

    /// <summary>
    /// Folders are created under projectFolder\Debug as Jpegs, Tiffs and Means, and files from
    /// earlier runs are deleted. Any exception is logged and turns into false.
    /// </summary>
    private bool CreateOutputFoldersIfNeeded(string projectFolder)
    {
        try
        {
            _jpegsFolderPath = Path.Combine(projectFolder, "Debug", "Jpegs");
            _tiffsFolderPath = Path.Combine(projectFolder, "Debug", "Tiffs");
            _meansFolderPath = Path.Combine(projectFolder, "Debug", "Means");
            var paths = new List<string> { _jpegsFolderPath, _tiffsFolderPath, _meansFolderPath};
            //Creates paths if they not already exist
            foreach (var path in paths)
            {
                Directory.CreateDirectory(path);
                CleanOutputFolder(path);
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("ExposureBalance: failed creating output folder. " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Deletes only the files directly in the folder; subfolders stay.
    /// </summary>
    private void CleanOutputFolder(string path)
    {
        var dir = new DirectoryInfo(path);
        foreach (var file in dir.EnumerateFiles())
        {
            file.Delete();
        }
    }

    /// <summary>
    /// The cancellation check comes first, so a cancelled job stops before reporting the next step.
    /// </summary>
    private void StepUpdate(CancellationToken token, string text)
    {
        token.ThrowIfCancellationRequested();
        ProgressUpdate?.Invoke(text);
    }
    #endregion
}
