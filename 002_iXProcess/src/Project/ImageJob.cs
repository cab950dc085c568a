/*
 * Represents one image in a processing job and prepares everything needed to convert and export
 * it. LinkUpWithData attaches the mission ImageData and the parent ProcessJob, which nearly every
 * other member reads, so it has to run before the rest. DetermineConfigType then picks the
 * head-type variant, and ResolveImageJobPaths fills in input raw-file paths and the destination
 * path. ConsolidateImageBackingFiles and PreCheckTargetPathNotExist check the input and output
 * files. The ConvertConfig, TiffConfig and JpegConfig getters apply the recipe settings. The
 * Begin, End, Skip and Cancel methods move State and the timestamps, and raise change
 * notifications for bound views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXProcess.Calibrations;
using iXProcess.Export;
using iXProcess.Utils;
using P1.ImageSdk;
using iXProcess.JsonConverters;
using Caliburn.Micro;
using iXProcess.ProcessingEngine.TokenPathBuildingService;
using VelvaTo.CameraSystem;
using DalveRix.Logging;
using DalveRix.Utils;
using static iXProcess.Export.IProcessItem;
using SingleHeadConfig = iXProcess.Export.IProcessItem.SingleHeadConfig;
using DualHeadConfig = iXProcess.Export.IProcessItem.DualHeadConfig;
using TripleHeadConfig = iXProcess.Export.IProcessItem.TripleHeadConfig;

namespace iXProcess.Project
{
    /// <summary>
    /// Serialization goes through ImageJobJsonConverter instead of the default System.Text.Json
    /// contract.
    /// </summary>
    [JsonConverter(typeof(ImageJobJsonConverter))]
    public class ImageJob : PropertyChangedBase, IProcessItem, IProcessImageParams
    {
        // Note:
        // Object is not used during the conversion except for calculating the total image size.
        // But it might contain an equal ConvertConfig to the instance the converter is instantiated with,
        // from the last time it was used for conversion.

        ProcessState _state;
        /// <summary>
        /// Backing fields for Started and Ended; both stay null until processing begins or ends.
        /// </summary>
        DateTime? _started;
        DateTime? _ended;

        /// <summary>
        /// Key that ties this job to its ImageData (LinkUpWithData), its stored entry
        /// (LinkUpWithOldData) and its raw files (ResolveImageJobPaths).
        /// </summary>
        public string ImageUniqueId { get; set; }

        /// <summary>
        /// The setter also rebuilds the 24-hour StartTime text. StartTime has a plain private
        /// setter, so it needs its own explicit notification.
        /// </summary>
        public DateTime? Started
        {
            get => _started;
            set
            {
                Set(ref _started, value);
                StartTime = _started?.ToString("HH:mm:ss");
                NotifyOfPropertyChange(nameof(StartTime));
            }
        }

        /// <summary>
        /// The setter rebuilds EndTime and, once both timestamps exist, Duration as seconds to
        /// three decimals. For example, a start of 10:00:00.000 and an end of 10:00:02.500 give
        /// "2.500s". Duration is only computed here, not in the Started setter.
        /// </summary>
        public DateTime? Ended
        {
            get => _ended;
            set
            {
                Set(ref _ended, value);
                EndTime = _ended?.ToString("HH:mm:ss");
                NotifyOfPropertyChange(nameof(EndTime));
                if (Started.HasValue && _ended.HasValue)
                {
                    var elapsed = _ended - _started;
                    // A negative span, such as an Ended earlier than Started, is shown as "0.000s"
                    // instead of a negative number.
                    if (elapsed?.TotalSeconds < 0)
                        Duration = "0.000s";
                    else
                        Duration = elapsed?.TotalSeconds.ToString("0.000s");
                    NotifyOfPropertyChange(nameof(Duration));
                }
            }
        }

        /// <summary>
        /// Snapshot of ImageData.Data that LinkUpWithData takes through a JSON
        /// serialize/deserialize round trip, so it is a separate object from the live data.
        /// </summary>
        internal StoredImageData JournaledStoredImageData { get; set; }

        /// <summary>
        /// Only exists at runtime and is reattached by LinkUpWithData. The ConvertConfig and
        /// CameraPosition getters also use it as their lock object, so it must be non-null before
        /// they are read.
        /// </summary>
        [JsonIgnore]
        internal ImageData ImageData { get; set; }

        /// <summary>
        /// Exposes the internal ImageData through the interface without making the class property
        /// public.
        /// </summary>
        [JsonIgnore]
        ImageData IProcessImageParams.ImageData => ImageData;

        /// <summary>
        /// Derived from whichever alternative TypeConfig holds, checked in a fixed order. Any other
        /// content throws.
        /// </summary>
        [JsonIgnore]
        public ConversionType Type
        {
            get
            {
                if (TypeConfig.Is<SingleHeadConfig>()) return ConversionType.SingleHead;
                if (TypeConfig.Is<DualHeadConfig>()) return ConversionType.DualHead;
                if (TypeConfig.Is<TripleHeadConfig>()) return ConversionType.TripleHead;
                if (TypeConfig.Is<TripleHeadPanaConfig>()) return ConversionType.TripleHeadPana;
                throw new NotImplementedException("Unhandled TypeConfig-type");
            }
        }

        /// <summary>
        /// Not serialized; DetermineConfigType assigns a single- or dual-head variant from the
        /// camera data.
        /// </summary>
        [JsonIgnore]
        public Variant4<SingleHeadConfig, DualHeadConfig, TripleHeadConfig, TripleHeadPanaConfig> TypeConfig { get; set; }

        [JsonIgnore]
        public string ImageDestinationPath { get; set; }

        string _errorStateMessageLong = "";
        string _errorStateMessageShort = "";
        /// <summary>
        /// Text form of the last ConvertConfig read; LinkUpWithOldData reads it back from the
        /// stored images to rebuild _convertConfig.
        /// </summary>
        string _convertConfigSerialized = "";

        /// <summary>
        /// Only LinkUpWithData assigns this. Its Recipe supplies the output settings read by the
        /// config getters and by ResolveImageJobPaths.
        /// </summary>
        [JsonIgnore]
        public ProcessJob ParentProcessJob { get; private set; }

        /// <summary>
        /// Cached conversion config. It is created lazily from ImageData or restored from text by
        /// LinkUpWithOldData, then edited in place on every ConvertConfig read.
        /// </summary>
        ConvertConfig _convertConfig = null;

        // These are shared among job item types.
        static TiffConfig _globalTiffConfig = null;
        static JpegConfig _globalJpegConfig = null;
        /// <summary>
        /// The locks guard only the lazy creation of the shared instances. Each job's TiffConfig or
        /// JpegConfig getter writes its recipe values onto that one object, so the values a caller
        /// sees are those of the last getter that ran.
        /// </summary>
        static readonly object _tiffMutex = new object();
        static readonly object _jpegMutex = new object();

        /// <summary>
        /// Reading this property has side effects. Each read reapplies the recipe's color depth,
        /// the geometric-correction rules and the orientation to the cached instance, then
        /// refreshes ConvertConfigSerialized.
        /// </summary>
        [JsonIgnore]
        public ConvertConfig ConvertConfig
        {
            get
            {
                // CameraPosition, which is read further down, locks the same object. Monitor locks
                // are re-entrant on the same thread, so the nested lock does not block.
                lock (ImageData)
                {
                    // The config is built once per job; later reads adjust the same object.
                    if (_convertConfig == null)
                    {
                        // Sensor configuration, upper and lower detection bounds and geometric correction comes here.
                        _convertConfig = ImageData.GetConvertConfig();
                    }

                    // Only the three forced depths change the output format. For any other recipe
                    // value, the format stays as GetConvertConfig or an earlier read left it.
                    if (ParentProcessJob.Recipe.OutputColorDepth == ProcessRecipe.ColorDepth.ForceRGB24)
                        _convertConfig.SetOutputFormat(BitmapFormat.Format24Bpp);
                    if (ParentProcessJob.Recipe.OutputColorDepth == ProcessRecipe.ColorDepth.ForceRGB48)
                        _convertConfig.SetOutputFormat(BitmapFormat.Format48Bpp);
                    if (ParentProcessJob.Recipe.OutputColorDepth == ProcessRecipe.ColorDepth.ForceARGB32)
                        _convertConfig.SetOutputFormat(BitmapFormat.Format32bppArgb);

                    #region RGB Geometric Correction

                    // RGB correction is applied in three cases: single head with calibrated
                    // output, triple head without a right image, or forced calibration on a
                    // non-compound type. TripleHead counts as compound, so the triple-head case
                    // needs its own clause.
                    if ( // if a union involving SingleHeadConfig is true.
                        (TypeConfig.Is<SingleHeadConfig>() && TypeConfig.Get<SingleHeadConfig>().OutputCalibrated) ||
                        // if the union with TripleHeadConfig is true (first union was false).
                        (TypeConfig.Is<TripleHeadConfig>() && !TypeConfig.Get<TripleHeadConfig>().ShouldRightImageExist) ||
                        (ForceCalibrationForExport && !IsCompound))
                    {
                        // When the camera holds the calibration, no external calibration is
                        // assigned; correction is still switched on and uses what the config
                        // already carries.
                        if (!CalibrationInCamera)
                        {
                            // Outside the camera-calibration case, a calibrated export cannot go
                            // ahead without SingleHeadCalibration, so the image ID is reported in
                            // the exception.
                            if (SingleHeadCalibration == null)
                                throw new Exception("Image " + ImageUniqueId +
                                                    " is missing geometric calibration parameters");

                            _convertConfig.GeometricCorrection = SingleHeadCalibration;
                        }

                        _convertConfig.SetGeometricCorrectionEnabled(true);
                        _convertConfig.GeometricCorrectionCompensationEnabled = true;

                        _convertConfig.GeometricCorrectionMethod = GeometricCorrectionMethod.Rgb;

                        // Pressure compensation is copied only when the recipe asks for it;
                        // otherwise the config keeps its current value.
                        if (ParentProcessJob.Recipe.PressureCompensation)
                            _convertConfig.GeometricCompensationPressure = PressureCompensation;
                    }
                    else if (Type != ConversionType.SingleHead && Type != ConversionType.TripleHeadPana &&
                             TypeConfig.Is<TripleHeadConfig>() &&
                             TypeConfig.Get<TripleHeadConfig>().ShouldRightImageExist)
                    {
                        // Correction is switched off only for a triple head that has a right
                        // image. Dual head, panoramic and uncalibrated single head leave the flag
                        // as it was.
                        _convertConfig.SetGeometricCorrectionEnabled(false);
                    }

                    #endregion

                    #region Orientation

                    // Non-panoramic NIR images follow the logged camera rotation. Mirrored maps to
                    // Flip, and unknown values map to None.
                    if (IsNirImage && !IsPanaSystem)
                    {
                        switch (ImageData.Rotation)
                        {
                            case CameraOrientation.Rotate0:
                                _convertConfig.Orientation = OrientationMode.None;
                                break;
                            case CameraOrientation.Rotate90:
                                _convertConfig.Orientation = OrientationMode.Rotate90;
                                break;
                            case CameraOrientation.Rotate180:
                                _convertConfig.Orientation = OrientationMode.Rotate180;
                                break;
                            case CameraOrientation.Rotate270:
                                _convertConfig.Orientation = OrientationMode.Rotate270;
                                break;
                            case CameraOrientation.Mirrored:
                                _convertConfig.Orientation = OrientationMode.Flip;
                                break;
                            default:
                                _convertConfig.Orientation = OrientationMode.None;
                                break;
                        }
                    }

                    // Panoramic systems set orientation from the camera name. A name not listed
                    // leaves the orientation unchanged from the previous state.
                    if (IsPanaSystem)
                    {
                        switch (CameraPosition)
                        {
                            // For example, a camera named "L1" or "L2" gets Flip, and "ND" gets
                            // Rotate180.
                            case "L2":
                            case "L1":
                                _convertConfig.Orientation = OrientationMode.Flip;
                                break;
                            case "R2":
                            case "R1":
                            case "ND":
                                _convertConfig.Orientation = OrientationMode.Rotate180;
                                break;
                            case "IL":
                                _convertConfig.Orientation = OrientationMode.Rotate90;
                                break;
                            case "IR":
                                _convertConfig.Orientation = OrientationMode.Rotate270;
                                break;
                            default:
                                break;
                        }
                    }

                    #endregion

                    // The result is serialized again on every read, so the stored text always
                    // matches the config most recently handed out.
                    ConvertConfigSerialized = _convertConfig.Serialize();
                    return _convertConfig;
                }
            }
        }

        [JsonIgnore]
        public TiffConfig TiffConfig // Inherits conversion from global (shared) TiffConfig.
        {
            // Maps the recipe tile size onto the shared TIFF config. A recipe value not listed in
            // the switch leaves tileSize as the previous job set it.
            get
            {
                switch (ParentProcessJob.Recipe.OutputTileSize)
                {
                    case ProcessRecipe.TileSize.NoTiling:
                        globalTiffConfig.tileSize = TiffTileSize.NoTiling;
                        break;
                    case ProcessRecipe.TileSize.Tile256:
                        globalTiffConfig.tileSize = TiffTileSize.Tile256;
                        break;
                    case ProcessRecipe.TileSize.Tile512:
                        globalTiffConfig.tileSize = TiffTileSize.Tile512;
                        break;
                    case ProcessRecipe.TileSize.Tile1024:
                        globalTiffConfig.tileSize = TiffTileSize.Tile1024;
                        break;
                    case ProcessRecipe.TileSize.Tile2048:
                        globalTiffConfig.tileSize = TiffTileSize.Tile2048;
                        break;
                }

                // Rotation comes from the recipe on each read, overwriting the value left by any
                // other job.
                globalTiffConfig.commonConfig.rotateBitmapImage = ParentProcessJob.Recipe.OutputRotation;

                // Write round number corrections for all dual head images and only stitched images for triple head systems
                if (TypeConfig.Is<DualHeadConfig>() ||
                    (TypeConfig.Is<TripleHeadConfig>() && TypeConfig.Get<TripleHeadConfig>().ShouldRightImageExist))
                    globalTiffConfig.writeMetaDataForMultiHeadImage = true;
                else
                    globalTiffConfig.writeMetaDataForMultiHeadImage = false;

                // The same shared instance is returned to every job, not a copy.
                return globalTiffConfig;
            }
        }

        /// <summary>
        /// Writes this job's rotation and JPEG quality onto the shared instance, then returns it.
        /// </summary>
        [JsonIgnore]
        public JpegConfig JpegConfig
        {
            get
            {
                globalJpegConfig.commonConfig.rotateBitmapImage = ParentProcessJob.Recipe.OutputRotation;
                globalJpegConfig.quality = ParentProcessJob.Recipe.JpegQuality;
                return globalJpegConfig;
            }
        }

        /// <summary>
        /// PreChecked counts as final for IsStateFinal, because only Pending and InProcess are
        /// excluded there, yet it is also ready for processing.
        /// </summary>
        public enum ProcessState
        {
            Pending = 0,
            PreChecked = 1,
            InProcess = 2,
            Processed = 3,
            Cancelled = 4,
            Skipped = 5,
            ProcessedWarning = 6,
            Failed = 7,
            Ignored = 8
        }

        /// <summary>
        /// Only IsReadyForProcessing and IsStateFinal are notified by the State setter; the other
        /// state-derived flags raise no change event.
        /// </summary>
        [JsonIgnore] public bool IsStateFinal => State != ProcessState.Pending && State != ProcessState.InProcess;
        [JsonIgnore] public bool IsReadyForProcessing => State == ProcessState.Pending || State == ProcessState.PreChecked;
        [JsonIgnore] public bool HasErrorState => State == ProcessState.Failed;
        [JsonIgnore] public bool HasWarningState => State == ProcessState.ProcessedWarning;
        /// <summary>
        /// True for DualHead and TripleHead only.
        /// </summary>
        [JsonIgnore] public bool IsCompound => Type != ConversionType.SingleHead && Type != ConversionType.TripleHeadPana;
        [JsonIgnore] public bool IsProcessing => State == ProcessState.InProcess;

        /// <summary>
        /// Raises change events for the two flags that bindings watch, in addition to State itself.
        /// </summary>
        public ProcessState State
        {
            get => _state;
            set 
            { 
                Set(ref _state, value);
                NotifyOfPropertyChange(() => IsReadyForProcessing);
                NotifyOfPropertyChange(() => IsStateFinal);
            }
        }
        /// <summary>
        /// True when either message is non-empty. The two message setters below notify this flag by
        /// its name.
        /// </summary>
        [JsonIgnore] public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorStateMessageLong) || !string.IsNullOrEmpty(ErrorStateMessageShort);

        /// <summary>
        /// SetErrorState and ContinueProcessingWithIssue fill this with the short message when the
        /// long one is null.
        /// </summary>
        public string ErrorStateMessageLong { get => _errorStateMessageLong; set
            {
                Set(ref _errorStateMessageLong, value);
                NotifyOfPropertyChange($"HasErrorMessage");
            } 
        }

        public string ErrorStateMessageShort { get => _errorStateMessageShort; set
            {
                Set(ref _errorStateMessageShort, value);
                NotifyOfPropertyChange($"HasErrorMessage");
            } 
        }

        /// <summary>
        /// Display strings kept up to date by the Started and Ended setters; they stay empty until
        /// those are set.
        /// </summary>
        [JsonIgnore] public string StartTime { get; private set; } = "";
        [JsonIgnore] public string EndTime { get; private set; } = "";
        [JsonIgnore] public string Duration { get; private set; } = "";
        /// <summary>
        /// Requires ImageData to be linked; unlike CameraPosition it reads without taking the lock.
        /// </summary>
        [JsonIgnore] public bool IsNirImage => ImageData.LoggedImage.CameraConfiguration.ColorType == CameraColor.NIR;
        /// <summary>
        /// Defaults to true; PreCheckTargetPathNotExist then also expects the split left and right
        /// (or stitch) outputs.
        /// </summary>
        [JsonIgnore] public bool SplitStitchedImage { get; set; } = true;
        [JsonIgnore] public bool OnlyJpegs { get; set; }
        /// <summary>
        /// The camera configuration's Name, which ConvertConfig matches against the panoramic
        /// position codes.
        /// </summary>
        public string CameraPosition { get { lock (ImageData) { return ImageData.LoggedImage.CameraConfiguration.Name; } } }
        public string ConvertConfigSerialized { get => _convertConfigSerialized; set => Set(ref _convertConfigSerialized, value); }
        public GeometricCalibration SingleHeadCalibration { get; set; }
        public GeometricCalibration NirCalibration { get; set; }
        public GeometricCalibration NirRightCalibration { get; set; }
        public GeometricCalibration LeftRGBCalibration { get; set; }
        public GeometricCalibration RightRGBCalibration { get; set; }
        /// <summary>
        /// When true, ConvertConfig does not require SingleHeadCalibration to enable geometric
        /// correction.
        /// </summary>
        public bool CalibrationInCamera { get; set; }
        public float PressureCompensation { get; set; }
        public bool ForceCalibrationForExport { get; set; }
        public Dictionary<string, string> Paths { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Filled by ResolveImageJobPaths under per-type keys. Dictionary.Add throws on a duplicate
        /// key, so resolving the same job twice throws.
        /// </summary>
        public Dictionary<string, string> PathsToIIQs { get; set; } = new Dictionary<string, string>();
        public bool IsPanaSystem { get; set; }
        public string ImageName { get; set; }

        public ProcessRecipe.FileType OutputType { get; set; }

        /// <summary>
        /// OnlyJpegs takes precedence and selects thumbnail export whatever OutputType is. Other
        /// unlisted output types throw.
        /// </summary>
        [JsonIgnore] public IProcessItem.ExportType ExportFormat
        {
            get
            {
                if (OnlyJpegs)
                    return IProcessItem.ExportType.ExportThumbnail;
                if (OutputType == ProcessRecipe.FileType.Tiff)
                    return IProcessItem.ExportType.ExportTiff;
                if (OutputType == ProcessRecipe.FileType.JPEG)
                    return IProcessItem.ExportType.ExportJpeg;
                throw new NotImplementedException("Unhandled output type");
            }
        }

        /// <summary>
        /// Requires ParentProcessJob and TypeConfig. The recipe's folder and file-name services
        /// resolve their tokens against this job. The destination is root, folder and file name
        /// joined with a dot and the extension; for example, "D:\out", "M1", "img_001" and "tif"
        /// give "D:\out\M1\img_001.tif".
        /// </summary>
        internal void ResolveImageJobPaths(PathAnalyzer pathAnalyzer)
        {
            string destinationRootDirectory = ParentProcessJob.Recipe.DestinationRootDirectory;
            string outputFolder = ParentProcessJob.Recipe.FolderNameService.GetResolvedString(this);
            string outputFilename = ParentProcessJob.Recipe.FileNameService.GetResolvedString(this);
            string extension = ParentProcessJob.Recipe.FileTypeToExtension();

            if (TypeConfig.Is<SingleHeadConfig>())
            {
                SingleHeadConfig singleHeadConfig = TypeConfig.Get<SingleHeadConfig>();

                singleHeadConfig.InputImagePath = pathAnalyzer.PathToLeftRawFile(ImageUniqueId);
                // These recipe flags feed the geometric-correction decision in ConvertConfig and
                // the output check in PreCheckTargetPathNotExist.
                singleHeadConfig.OutputCalibrated = ParentProcessJob.Recipe.SingleHeadConfig.CorrectedRGB;
                singleHeadConfig.OutputGeneric = ParentProcessJob.Recipe.SingleHeadConfig.GenericRGB;

                ImageDestinationPath = Path.Combine(destinationRootDirectory, outputFolder,
                    outputFilename + "." + extension);
                PathsToIIQs.Add("Single", singleHeadConfig.InputImagePath);
            }
            else if (TypeConfig.Is<DualHeadConfig>())
            {
                DualHeadConfig dualHeadConfig = TypeConfig.Get<DualHeadConfig>();

                dualHeadConfig.LeftInputImagePath = pathAnalyzer.PathToLeftRawFile(ImageUniqueId);
                dualHeadConfig.RightInputImagePath = pathAnalyzer.PathToRightRawFile(ImageUniqueId);
                ImageDestinationPath = Path.Combine(destinationRootDirectory, outputFolder,
                    outputFilename + "." + extension);
                PathsToIIQs.Add("Left", dualHeadConfig.LeftInputImagePath);
                PathsToIIQs.Add("Right", dualHeadConfig.RightInputImagePath);
            }
            else if (TypeConfig.Is<TripleHeadConfig>())
            {
                TripleHeadConfig tripleHeadConfig = TypeConfig.Get<TripleHeadConfig>();

                tripleHeadConfig.LeftInputImagePath = pathAnalyzer.PathToLeftRawFile(ImageUniqueId);
                tripleHeadConfig.RightInputImagePath = pathAnalyzer.PathToRightRawFile(ImageUniqueId);
                // The NIR input is found by its own image ID but through the same left-raw-file
                // lookup as the RGB image.
                tripleHeadConfig.NirInputImagePath = pathAnalyzer.PathToLeftRawFile(tripleHeadConfig.NirImageUniqueId);
                ImageDestinationPath = Path.Combine(destinationRootDirectory, outputFolder,
                    outputFilename + "." + extension);
                PathsToIIQs.Add("Left", tripleHeadConfig.LeftInputImagePath);
                PathsToIIQs.Add("Right", tripleHeadConfig.RightInputImagePath);
                PathsToIIQs.Add("NIR", tripleHeadConfig.NirInputImagePath);
            }
            else if (TypeConfig.Is<TripleHeadPanaConfig>())
            {
                var tripleHeadPanaConfig = TypeConfig.Get<TripleHeadPanaConfig>();

                // In the panoramic layout every input, including the right NIR image, is resolved
                // with the left-raw-file lookup using that image's own ID.
                tripleHeadPanaConfig.LeftNirInputImagePath =
                    pathAnalyzer.PathToLeftRawFile(tripleHeadPanaConfig.LeftNirImageUniqueId);
                tripleHeadPanaConfig.RightNirInputImagePath =
                    pathAnalyzer.PathToLeftRawFile(tripleHeadPanaConfig.RightNirImageUniqueId);
                tripleHeadPanaConfig.RgbInputImagePath =
                    pathAnalyzer.PathToLeftRawFile(tripleHeadPanaConfig.RgbImageUniqueId);
                ImageDestinationPath = Path.Combine(destinationRootDirectory, outputFolder,
                    outputFilename + "." + extension);
                PathsToIIQs.Add("LeftNir", tripleHeadPanaConfig.LeftNirInputImagePath);
                PathsToIIQs.Add("RightNir", tripleHeadPanaConfig.RightNirInputImagePath);
                PathsToIIQs.Add("RGB", tripleHeadPanaConfig.RgbInputImagePath);
                // The RGB path is stored under both "RGB" and "Single".
                PathsToIIQs.Add("Single", tripleHeadPanaConfig.RgbInputImagePath);
            }
        }

        /// <summary>
        /// Checks that the resolved input files exist, in the order left, right, then NIR. The
        /// first missing file throws FileNotFoundException. Unless dryRun is set, it first marks
        /// the job Failed with the message and stamps Ended; dryRun still throws but leaves the
        /// state untouched.
        /// </summary>
        public void ConsolidateImageBackingFiles(bool dryRun = false)
        {
            if (TypeConfig.Is<SingleHeadConfig>())
            {
                var singleHead = TypeConfig.Get<SingleHeadConfig>();
                var singlePath = singleHead.InputImagePath;
                if (!File.Exists(singlePath))
                {
                    var errorMessage = $"IIQ file for image Id {ImageUniqueId}, not found at: \"{singlePath}\"";
                    if(!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, singlePath);
                }
            }
            else if (TypeConfig.Is<DualHeadConfig>())
            {
                var dualHead = TypeConfig.Get<DualHeadConfig>();
                var leftPath = dualHead.LeftInputImagePath;
                var rightPath = dualHead.RightInputImagePath;
                if (!File.Exists(leftPath))
                {
                    var errorMessage =
                        $"IIQ file for (left, dual head) image Id {ImageUniqueId}, not found at: \"{leftPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, leftPath);
                }

                if (!File.Exists(rightPath))
                {
                    var errorMessage =
                        $"IIQ file for (right, dual head) image Id {ImageUniqueId}, not found at: \"{rightPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, rightPath);
                }
            }
            else if (TypeConfig.Is<TripleHeadConfig>())
            {
                var tripleHead = TypeConfig.Get<TripleHeadConfig>();
                var leftPath = tripleHead.LeftInputImagePath;
                var rightPath = tripleHead.RightInputImagePath;
                var nirPath = tripleHead.NirInputImagePath;
                if (!File.Exists(leftPath))
                {
                    var errorMessage =
                        $"IIQ file for (left, triple head) image Id {ImageUniqueId}, not found at: \"{leftPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, leftPath);
                }

                // The right image is only required when the triple-head config says it should
                // exist.
                if (tripleHead.ShouldRightImageExist && !File.Exists(rightPath))
                {
                    var errorMessage =
                        $"IIQ file for (right, triple head) image Id {ImageUniqueId}, not found at: \"{rightPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, rightPath);
                }

                if (!File.Exists(nirPath))
                {
                    var errorMessage =
                        $"IIQ file for (NIR, triple head) image Id {ImageUniqueId}, not found at: \"{nirPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, nirPath);
                }
            }
            else if (TypeConfig.Is<TripleHeadPanaConfig>())
            {
                var tripleHeadPana = TypeConfig.Get<TripleHeadPanaConfig>();
                var leftNirPath = tripleHeadPana.LeftNirInputImagePath;
                var rightNirPath = tripleHeadPana.RightNirInputImagePath;
                var rgbPath = tripleHeadPana.RgbInputImagePath;

                // Null NIR paths are skipped, so only NIR inputs that were resolved are checked.
                // The RGB input is always checked.
                if (leftNirPath != null && !File.Exists(leftNirPath))
                {
                    var errorMessage =
                        $"IIQ file for (left nir, triple head) image Id {tripleHeadPana.LeftNirImageUniqueId}, not found at: \"{leftNirPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, leftNirPath);
                }

                if (rightNirPath != null && !File.Exists(rightNirPath))
                {
                    var errorMessage =
                        $"IIQ file for (right nir, triple head) image Id {tripleHeadPana.RightNirImageUniqueId}, not found at: \"{rightNirPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, rightNirPath);
                }

                if (!File.Exists(rgbPath))
                {
                    var errorMessage =
                        $"IIQ file for (RGB, triple head) image Id {tripleHeadPana.RgbImageUniqueId}, not found at: \"{rgbPath}\"";
                    if (!dryRun) SetErrorState("File not found", errorMessage);
                    throw new FileNotFoundException(errorMessage, rgbPath);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one expected output is still missing, meaning the job has
        /// work to do. Single head checks only the calibrated or the generic path, depending on
        /// OutputCalibrated; any type not handled below throws.
        /// </summary>
        public bool PreCheckTargetPathNotExist()
        {
            var allNotTargetsExist = true;
            if (Type == ConversionType.SingleHead)
            {
                var singleConfig = TypeConfig.Get<SingleHeadConfig>();
                if (singleConfig.OutputCalibrated) 
                    return !File.Exists(TiffConversionSharedBase.GetCalibratedPath(this));
                return !File.Exists(TiffConversionSharedBase.GetGenericPath(this));
            }

            // For dual the target path is not the same as for single because we have a left and a right image.
            if (Type == ConversionType.DualHead)
            {
                // allNotTargetsExist ends up true only when the calibrated output exists and, with
                // SplitStitchedImage, both L and R generic outputs exist too. The negation
                // therefore returns true if any of them is missing; with splitting off, only the
                // calibrated file is checked.
                allNotTargetsExist &= File.Exists(TiffConversionSharedBase.GetCalibratedPath(this)) &&
                                      (SplitStitchedImage ? File.Exists(TiffConversionSharedBase.GetGenericPath(this, "L")) : true) &&
                                      (SplitStitchedImage ? File.Exists(TiffConversionSharedBase.GetGenericPath(this, "R")) : true);

                return !allNotTargetsExist;
            }

            if (Type == ConversionType.TripleHead)
            {
                var tripleHeadConfig = TypeConfig.Get<TripleHeadConfig>();
                // Each enabled output must exist for allTargetsExist to hold. For example, with
                // OutputNdvi on and no NDVI file on disk, the method returns true.
                var allTargetsExist =
                    (SplitStitchedImage ? File.Exists(TiffConversionSharedBase.GetGenericPath(this, "L")) : true) &&
                    (SplitStitchedImage ? File.Exists(TiffConversionSharedBase.GetGenericPath(this, "R")) : true) &&
                    (tripleHeadConfig.OutputRGBStitch
                        ? File.Exists(TiffConversionSharedBase.GetCalibratedPath(this))
                        : true) &&
                    (tripleHeadConfig.OutputThreeBand ? File.Exists(TiffConversionSharedBase.GetThreeBandPath(this)) : true) &&
                    (tripleHeadConfig.OutputFourBand ? File.Exists(TiffConversionSharedBase.GetFourBandPath(this)) : true) &&
                    (tripleHeadConfig.OutputNdvi ? File.Exists(TiffConversionSharedBase.GetNdviPath(this)) : true);
                return !allTargetsExist;
            }

            if (Type == ConversionType.TripleHeadPana)
            {
                var tripleHeadPanaConfig = TypeConfig.Get<TripleHeadPanaConfig>();
                // The stitched generic output is only expected for the Back camera position when
                // splitting is enabled.
                var allTargetsExist =
                    (SplitStitchedImage && ImageData.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Back
                        ? File.Exists(TiffConversionSharedBase.GetGenericPath(this, "stitch"))
                        : true) &&
                    (tripleHeadPanaConfig.OutputThreeBand
                        ? File.Exists(TiffConversionSharedBase.GetThreeBandPath(this))
                        : true) &&
                    (tripleHeadPanaConfig.OutputFourBand ? File.Exists(TiffConversionSharedBase.GetFourBandPath(this)) : true) &&
                    (tripleHeadPanaConfig.OutputNdvi ? File.Exists(TiffConversionSharedBase.GetNdviPath(this)) : true);
                return !allTargetsExist;
            }

            throw new NotImplementedException(
                "Unhandled ImageJob type! Supported types are single, dual and triple head images");
        }

        /// <summary>
        /// Each link is filled only when it is still empty, unless forced is set. The image is
        /// found by scanning the dictionary values for a matching UniqueID, not by key. If no image
        /// matches, it throws KeyNotFoundException, which also guards every later member that reads
        /// ImageData.
        /// </summary>
        internal void LinkUpWithData(IDictionary<string, ImageData> dictionary, ProcessJob parentJob, bool forced = false)
        {
            if (ImageData == null || forced)
            {
                ImageData = dictionary.Values.FirstOrDefault(i => i.UniqueID == ImageUniqueId);
                NotifyOfPropertyChange(() => ImageData);
                ImageName = ImageData?.NiceName;
            }

            if (ImageData == null)
                throw new KeyNotFoundException("Could not find mission image data for image with UID: " +
                                               ImageUniqueId);

            if (ParentProcessJob == null || forced)
            {
                ParentProcessJob = parentJob;
                NotifyOfPropertyChange(() => ParentProcessJob);
            }

            if (JournaledStoredImageData == null || forced)
            {
                // The round trip through JSON yields an independent StoredImageData, so later
                // changes to the live data do not alter this snapshot.
                JournaledStoredImageData =
                    JsonSerializer.Deserialize<StoredImageData>(JsonSerializer.Serialize(ImageData?.Data));
            }
        }

        /// <summary>
        /// Reads from the already linked ParentProcessJob, so LinkUpWithData must run first. A
        /// stored entry with the same ID must exist: FirstOrDefault gives null otherwise, and the
        /// member access throws.
        /// </summary>
        internal void LinkUpWithOldData(ProcessJob parentJob)
        {
            var cc = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).ConvertConfigSerialized;

            if (!string.IsNullOrEmpty(cc))
            {
                // Seeds the cache so that the next ConvertConfig read starts from the stored
                // settings instead of calling ImageData.GetConvertConfig.
                _convertConfig = ConvertConfig.Deserialize(cc);
            }

            SingleHeadCalibration = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).SingleHeadCalibration;
            NirCalibration = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).NirCalibration;
            NirRightCalibration = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).NirRightCalibration;
            LeftRGBCalibration = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).LeftRGBCalibration;
            RightRGBCalibration = ParentProcessJob.StoredImages.FirstOrDefault(i => i.ImageUniqueId == ImageUniqueId).RightRGBCalibration;
        }

        /// <summary>
        /// Only ever picks SingleHeadConfig or DualHeadConfig. NIR cameras are always single head.
        /// A Back camera becomes dual head only when the path analyzer reports a compound image for
        /// its ID. An unknown position throws.
        /// </summary>
        internal void DetermineConfigType(PathAnalyzer pathAnalyzer)
        {
            if (ImageData.LoggedImage.CameraConfiguration.ColorType == CameraColor.NIR)
            {
                TypeConfig = new SingleHeadConfig();
                return;
            }

            switch (ImageData.LoggedImage.CameraConfiguration.Position)
            {
                case VelvaTo.CameraSystem.CameraPosition.Left:
                case VelvaTo.CameraSystem.CameraPosition.Right:
                case VelvaTo.CameraSystem.CameraPosition.Center:
                case VelvaTo.CameraSystem.CameraPosition.Front:
                    TypeConfig = new SingleHeadConfig();
                    break;
                case VelvaTo.CameraSystem.CameraPosition.Back:
                    if (pathAnalyzer.IsCompoundImage(ImageData.UniqueID))
                        TypeConfig = new DualHeadConfig();
                    else
                        TypeConfig = new SingleHeadConfig();
                    break;
                default:
                    throw new Exception("Could not determine the image's head-type");
            }
        }

        /// <summary>
        /// Sets InProcess before stamping Started, so IsProcessing is already true when the start
        /// time appears.
        /// </summary>
        public void BeginProcessing()
        {
            State = ProcessState.InProcess;
            Started = DateTime.Now;            
        }

        /// <summary>
        /// Keeps ProcessedWarning if ContinueProcessingWithIssue set it earlier; otherwise marks
        /// the job Processed. Also flags the image data as processed and records the parent job's
        /// Id on it.
        /// </summary>
        public void EndProcessingWithSuccess()
        {
            if (State != ProcessState.ProcessedWarning) State = ProcessState.Processed;
            Ended = DateTime.Now;

            ImageData.IsProcessed = true;
            ImageData.ProcessJobIds.Add(ParentProcessJob.Id);
        }
        
        /// <summary>
        /// Marks the job Failed and stamps Ended through SetErrorState before logging the combined
        /// message.
        /// </summary>
        public void EndProcessingWithError(string messageShort, string messageLong)
        {
            SetErrorState(messageShort, messageLong, ProcessState.Failed);
            Logger.LogError($"{messageShort}: {messageLong}");
        }

        /// <summary>
        /// Unlike the other outcome methods it does not stamp Ended, so processing can continue. A
        /// null long message falls back to the short one.
        /// </summary>
        public void ContinueProcessingWithIssue(string shortMessage, string longMessage)
        {
            State = ProcessState.ProcessedWarning;
            ErrorStateMessageShort = shortMessage;
            ErrorStateMessageLong = longMessage ?? shortMessage;
        }

        /// <summary>
        /// Leaves any earlier error messages in place.
        /// </summary>
        public void CancelProcessing()
        {
            State = ProcessState.Cancelled;
            Ended = DateTime.Now;
        }

        /// <summary>
        /// Skipped jobs report zero bytes in OutputPixelByteSize.
        /// </summary>
        public void SkipProcessing()
        {
            SetErrorState("Image already exists", "Target image file already exists, at: " + ImageDestinationPath, ProcessState.Skipped);
        }

        public void SetPreCheckDone()
        {
            State = ProcessState.PreChecked;
        }

        public void Ignore(string shortMessage, string longMessage = "")
        {
            SetErrorState(shortMessage, longMessage, ProcessState.Ignored);
        }

        /// <summary>
        /// Sets the state and both messages, using the short message when the long one is null.
        /// When processWillEnd is true, which is the default, it also stamps Ended and so computes
        /// Duration.
        /// </summary>
        protected void SetErrorState(string messageShort, string messageLong, ProcessState state = ProcessState.Failed, bool processWillEnd=true)
        {
            State = state;
            ErrorStateMessageShort = messageShort;
            ErrorStateMessageLong = messageLong ?? messageShort;
            if (processWillEnd) Ended = DateTime.Now;
        }

        /// <summary>
        /// Lazily creates the one TIFF config shared by all jobs, with preview generation switched
        /// on at creation.
        /// </summary>
        static TiffConfig globalTiffConfig
        {
            get
            {
                lock (_tiffMutex)
                {
                    if (_globalTiffConfig == null)
                    {
                        _globalTiffConfig = new TiffConfig();
                        _globalTiffConfig.commonConfig.generateNewPreview = true;
                    }

                    return _globalTiffConfig;
                }
            }
        }

        /// <summary>
        /// Lazily creates the one shared JPEG config, with preview generation switched on at
        /// creation.
        /// </summary>
        static JpegConfig globalJpegConfig
        {
            get
            {
                lock (_jpegMutex)
                {
                    if (_globalJpegConfig == null)
                    {
                        _globalJpegConfig = new JpegConfig();
                        _globalJpegConfig.commonConfig.generateNewPreview = true;
                    }

                    return _globalJpegConfig;
                }
            }
        }

        /// <summary>
        /// Estimates output size as bytes per channel × channel count × sensor pixel count, summed
        /// over the enabled outputs. For example, 2 bytes on a 100×200 sensor gives 2·3·20000 =
        /// 120000 for single head. A triple head with all four outputs gives 2·(3+3+4+1)·20000 =
        /// 440000.
        /// </summary>
        public long OutputPixelByteSize(int colorDepthByteSize)
        {
            if (State == ProcessState.Skipped) return 0;

            var pixelS = ImageData.Configuration.HwCameraConfiguration.Sensor.PixelsHeight *
                         ImageData.Configuration.HwCameraConfiguration.Sensor.PixelsWidth;
            switch (Type)
            {
                case ConversionType.SingleHead:
                    return colorDepthByteSize * 3 *
                           ImageData.Configuration.HwCameraConfiguration.Sensor.PixelsWidth *
                           ImageData.Configuration.HwCameraConfiguration.Sensor.PixelsHeight;
                // Dual head is sized from one sensor's pixel count, the same as single head.
                case ConversionType.DualHead:
                    return colorDepthByteSize * 3 * pixelS;
                case ConversionType.TripleHead:
                {
                    var config = TypeConfig.Get<TripleHeadConfig>();
                    long size = 0;
                    if (config.OutputRGBStitch) size += colorDepthByteSize * 3 * pixelS;
                    if (config.OutputThreeBand) size += colorDepthByteSize * 3 * pixelS;
                    if (config.OutputFourBand) size += colorDepthByteSize * 4 * pixelS;
                    if (config.OutputNdvi) size += colorDepthByteSize * 1 * pixelS;
                    return size;
                }

                // The panoramic type has no RGB stitch term; only the three-band, four-band and
                // NDVI outputs count.
                case ConversionType.TripleHeadPana:
                {
                    var config = TypeConfig.Get<TripleHeadPanaConfig>();
                    long size = 0;
                    if (config.OutputThreeBand) size += colorDepthByteSize * 3 * pixelS;
                    if (config.OutputFourBand) size += colorDepthByteSize * 4 * pixelS;
                    if (config.OutputNdvi) size += colorDepthByteSize * 1 * pixelS;
                    return size;
                }

                default:
                    throw new NotImplementedException("Image Type not supported");
            }
        }
    }
}
