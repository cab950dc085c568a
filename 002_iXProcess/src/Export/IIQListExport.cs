/*
 * Builds an IIQ list that records, per capture point, which raw files belong to the selected jobs
 * and how each should be converted, then writes that list as JSON, either inside a zip archive or
 * as a plain file. Start runs ExportList on a background task and completes Ended when it
 * finishes. ExportList walks the project's missions, lines and capture points and matches each
 * image to a job by unique id. It loads the left raw image, and the right one for compound jobs,
 * and derives a serialized conversion config for each file while raising the begin and end events
 * and updating the estimator. RemovePaths strips directories from referenced calibration files and
 * collects their full paths, which WriteFile then packs or copies next to the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImageEngine;
using P1.ImageSdk;
using System.Threading;
using System.Threading.Tasks;
using VelvaTo.CameraSystem;
using DalveRix.Logging;
using iXProcess.Export.SideCar;
using DalveRix.Utils;
using ObvoNo;
using iXProcess.Project;
using iXProcess.Utils;
using System.Linq;
using System.Text.Json;

namespace iXProcess.Export
{
    /// <summary>
    /// Implements the converter interface, but instead of producing images it records how each
    /// job's raw files would be converted and which output files would result. One instance serves
    /// one export: the compound overlap and width are cached in fields after the first compound
    /// pair.
    /// </summary>
    internal class IIQListExport : ITiffConverter
    {
        /// <summary>
        /// Filled by LoadIIQImage with the input count, byte total and combined read time of every
        /// raw file it attempts to open.
        /// </summary>
        public ExportStatistics Statistics { get; }
        public EtaEstimator Estimator { get; }
        /// <summary>
        /// Completed by the continuation in Start once ExportList returns, throws or is cancelled,
        /// so awaiting it never surfaces an exception from the export.
        /// </summary>
        public Task Ended { get; }
        /// <summary>
        /// When true, jobs that are not ready or whose raw files cannot be loaded are reported as
        /// ended and skipped. When false, the first such job stops the export before the list is
        /// written.
        /// </summary>
        public bool ContinueOnError { get; set; }
        public bool OverwriteDestinationFiles { get; set; }
        public event ITiffConverter.ImageBeginProcessing OnImageBeginProcessing;
        public event ITiffConverter.ImageEndProcessing OnImageEndProcessing;
        /// <summary>
        /// Never raised by this class; Start logs a debug message when a handler is attached.
        /// </summary>
        public event Action<string, System.Windows.Media.Imaging.BitmapSource> OnCreateThumbnail;

        private CancellationToken _cancellationToken;
        /// <summary>
        /// Backs Ended; its result object carries no meaning beyond completion.
        /// </summary>
        private readonly TaskCompletionSource<object> _startPendingTaskSource = new TaskCompletionSource<object>();
        /// <summary>
        /// Copied from _destinationPath at the start of ExportList and read by WriteFile to choose
        /// the list or zip file name and the folder that receives copied calibration files.
        /// </summary>
        private string _outputPath = string.Empty;
        private string _destinationPath;
        private readonly IEnumerable<IProcessItem> _jobs;
        private readonly ProjectManager _projectManager;
        /// <summary>
        /// Zero in both this field and _compoundOverlap means "not yet measured"; SplitPolynomial
        /// fills both from the first compound image pair and reuses them for every later compound
        /// job.
        /// </summary>
        private float _compoundWidth;
        private float _compoundOverlap;
        /// <summary>
        /// All three options default to true and are only exposed through the properties at the end
        /// of the class.
        /// </summary>
        private bool _optionIncludeUniqueId = true;
        private bool _optionPerformLeveling = true;
        private bool _optionWriteToZip = true;

        /// <summary>
        /// Only stores its arguments and creates the statistics and estimator; nothing is read from
        /// the project or from disk until Start.
        /// </summary>
        public IIQListExport(ProjectManager projectManager, IEnumerable<IProcessItem> jobs, string path, CancellationToken cancelToken)
        {
            _projectManager = projectManager;
            _jobs = jobs;
            _cancellationToken = cancelToken;
            _destinationPath = path;
            Statistics = new ExportStatistics();
            Estimator = new EtaEstimator(_jobs);
            Ended = _startPendingTaskSource.Task;
        }

        /// <summary>
        /// Returns true at once without waiting, even if the export later fails; callers must await
        /// Ended to know when the list has been written.
        /// </summary>
        public bool Start()
        {
            if (OnCreateThumbnail != null)
                Logger.LogDebug("OnCreateThumbnail will never be invoked");
            // The continuation runs regardless of how the task ends, including a faulted or
            // cancelled ExportList.
            Task.Run(ExportList).ContinueWith(t => _startPendingTaskSource.SetResult(new object()));
            return true;
        }

        /// <summary>
        /// Runs on a background task. It builds a lookup of jobs by image unique id and visits
        /// capture points in mission, line and capture-point order. Each matched image is processed
        /// in turn, and the list is written only if the walk finishes without an early return.
        /// </summary>
        private void ExportList()
        {
            // Keyed by ImageUniqueId. Add throws on a duplicate id, which ends the background task
            // before any capture point is visited.
            var processItems = new Dictionary<string, IProcessItem>();
            foreach (var processItem in _jobs)
                processItems.Add(processItem.ImageUniqueId, processItem);
            // With no jobs, nothing is written and Ended still completes.
            if (processItems.Count == 0)
                return;
            var filesToExport = new List<string>();
            // Captured here so WriteFile sees the path as it was when the export began.
            _outputPath = _destinationPath;
            var fileList = new IIQFileList();
            fileList.IsPasPana = _projectManager.IsPasPana;
            // Records the leveling option in the list itself, so consumers know whether the
            // compound gains below were adjusted by LevelCompound.
            fileList.IsStitchingImagesLeveled = OptionPerformLeveling;
            // Version string has three parts, Major.Minor.Build, for example "3.2.150".
            fileList.iXProcessVersion = $"{SemanticVersion.Version.Major}.{SemanticVersion.Version.Minor}.{SemanticVersion.Version.Build}";
            foreach (var mission in _projectManager.WorkingSet.Missions)
            {
                foreach (var line in mission.Lines.Values)
                {
                    foreach (var capturePoint in line.CapturePoints.Values)
                    {
                        // Set once any ready job from this capture point reaches the try block.
                        // Capture points whose images have no job, or only non-ready jobs, are
                        // left out of the list.
                        var encounteredFiles = false;
                        // A fresh capture point is built for the list rather than reusing the
                        // project's capture point object.
                        var newCapturepoint = new CapturePoint();
                        foreach (var kp in capturePoint.Images)
                        {
                            // This check sits outside the try below, so cancellation thrown here
                            // leaves ExportList entirely and no list is written.
                            _cancellationToken.ThrowIfCancellationRequested();
                            var frame = kp.Value;
                            // Images that belong to the project but not to this export are
                            // ignored.
                            if (!processItems.ContainsKey(frame.UniqueID))
                                continue;
                            var job = processItems[frame.UniqueID];
                            if (!job.IsReadyForProcessing)
                            {
                                if (!ContinueOnError)
                                {
                                    ActivityMonitor.Status("Export encountered non-pending image with id: " +
                                                           job.ImageUniqueId + ". Stop processing.");
                                    return;
                                }
                                else
                                {
                                    // With ContinueOnError the job is reported as begun and ended
                                    // back to back, without BeginProcessing or any estimator
                                    // update.
                                    OnImageBeginProcessing?.Invoke(job);
                                    OnImageEndProcessing?.Invoke(job);
                                    continue;
                                }
                            }
                            // The job is marked as started before listeners are told, and the
                            // estimator counts it by whether it is compound.
                            job.BeginProcessing();
                            OnImageBeginProcessing?.Invoke(job);
                            Estimator.JobStarted(job.IsCompound);
                            try
                            {
                                encounteredFiles = true;
                                //Distictive parse to IIQfile IIf IsPasPana
                                var cameraConfig = frame.GetLogicalCameraConfiguration();
                                if (_projectManager.IsPasPana)
                                {
                                    cameraConfig = frame.LoggedImage.CameraConfiguration;
                                }
                                // Any color other than RGB is recorded as NIR.
                                var cliImageInfo = new IIQFile
                                {
                                    ColorType = cameraConfig.ColorType == VelvaTo.CameraSystem.CameraColor.RGB? IIQFile.kRGB : IIQFile.kNIR,
                                };

                                // Maps the camera position to the list's position constant. Only
                                // Center is nadir here; outside IsPasPana it also starts in
                                // stacking group 1, while IsPasPana stacking groups are set later
                                // from the camera id.
                                switch (cameraConfig.Position)
                                {
                                    case VelvaTo.CameraSystem.CameraPosition.Center:
                                        cliImageInfo.Position = IIQFile.kCenter;
                                        cliImageInfo.IsNadir = true;
                                        if (!_projectManager.IsPasPana)
                                        {
                                            cliImageInfo.StackingGroup.Add(1);
                                        }
                                        break;
                                    case VelvaTo.CameraSystem.CameraPosition.Left:
                                        cliImageInfo.Position = IIQFile.kLeft;
                                        cliImageInfo.IsNadir = false;
                                        break;
                                    case VelvaTo.CameraSystem.CameraPosition.Right:
                                        cliImageInfo.Position = IIQFile.kRight;
                                        cliImageInfo.IsNadir = false;
                                        break;
                                    case VelvaTo.CameraSystem.CameraPosition.Back:
                                        cliImageInfo.Position = IIQFile.kBack;
                                        cliImageInfo.IsNadir = false;
                                        break;
                                    case VelvaTo.CameraSystem.CameraPosition.Front:
                                        cliImageInfo.Position = IIQFile.kFront;
                                        cliImageInfo.IsNadir = false;
                                        break;
                                    default:
                                        // An unknown position is only logged; Position keeps its
                                        // default and the file is still exported.
                                        Logger.LogWarning($"Unknown position {cameraConfig.Position}");
                                        break;
                                }
                                
                                // Head 0 is the default for single files and for the left file of
                                // a compound pair; the right file gets head 1.
                                cliImageInfo.HeadNo = 0;
                                // The left raw file path is used for single images and for the
                                // left half of compound images alike.
                                cliImageInfo.FullPath = _projectManager.PathAnalyzer.PathToLeftRawFile(frame.UniqueID);
                                if (!job.IsCompound)
                                {
                                    // The job's config is cloned so preprocessing, orientation and
                                    // path stripping never alter the job itself.
                                    var convertConfig = job.ConvertConfig.Clone();
                                    using (var leftImage = LoadIIQImage(cliImageInfo.FullPath))
                                    {
                                        if (leftImage == null)
                                        {
                                            job.EndProcessingWithError(
                                                "File not found",
                                                $"Input IIQ file (right) could not be found: {cliImageInfo.FullPath}");
                                            // With ContinueOnError the job is reported as ended and
                                            // skipped. Otherwise returning here ends the whole export
                                            // without writing the list, and the job is not reported
                                            // through OnImageEndProcessing.
                                            if (ContinueOnError)
                                            {
                                                OnImageEndProcessing?.Invoke(job);
                                                Estimator.NewJobEnded(job.IsCompound);
                                                continue;
                                            }
                                            return;
                                        }

                                        // Lets the raw image's own data refine the cloned config
                                        // before it is serialized.
                                        convertConfig = ImageEngine.RawImagePriorityExtensions.ConvertConfigPreprocessor.GetPreprocessedConvertConfig(
                                            leftImage,
                                            convertConfig);
                                        // The unique id is copied from the raw file's tag, not
                                        // from the job, and only when the option is on and the tag
                                        // exists.
                                        if (OptionIncludeUniqueId && leftImage.TagExists(TagId.ImageUniqueId))
                                        {
                                            var t = leftImage.GetTag(TagId.ImageUniqueId);
                                            cliImageInfo.UniqueId = t.StringValue;
                                        }
                                        // Added before the IsPasPana adjustments below. Because
                                        // the same object is stored, those later changes still
                                        // appear in the list.
                                        newCapturepoint.IIQFiles.Add(cliImageInfo);
                                        // Under IsPasPana every file is nadir, and the camera id
                                        // sets head, stitching group, stacking groups and
                                        // orientation. For example, id 6 gets head 0, stitching
                                        // group 1, stacking groups 1, 2 and 3 and AUTO
                                        // orientation. Id 7 gets head 1, stitching group 1 and
                                        // stacking groups 3, 4 and 5. Ids outside 1 to 7 keep head
                                        // 0 and get no stacking group.
                                        if (_projectManager.IsPasPana)
                                        {
                                            cliImageInfo.IsNadir = true;
                                            switch (cameraConfig.Id)
                                            {
                                                case 1:
                                                    cliImageInfo.HeadNo = 0;
                                                    cliImageInfo.StitchingGroup = 0;
                                                    cliImageInfo.StackingGroup.Add(1);
                                                    convertConfig.Orientation = OrientationMode.NONE;
                                                    break;
                                                case 2:
                                                    cliImageInfo.HeadNo = 1;
                                                    cliImageInfo.StitchingGroup = 0;
                                                    cliImageInfo.StackingGroup.Add(2);
                                                    convertConfig.Orientation = OrientationMode.NONE;
                                                    break;
                                                case 3:
                                                    cliImageInfo.HeadNo = 0;
                                                    cliImageInfo.StitchingGroup = 0;
                                                    cliImageInfo.StackingGroup.Add(3);
                                                    convertConfig.Orientation = OrientationMode.ROTATE_180;
                                                    break;
                                                case 4:
                                                    cliImageInfo.HeadNo = 0;
                                                    cliImageInfo.StitchingGroup = 0;
                                                    cliImageInfo.StackingGroup.Add(4);
                                                    convertConfig.Orientation = OrientationMode.ROTATE_180;
                                                    break;
                                                case 5:
                                                    cliImageInfo.HeadNo = 1;
                                                    cliImageInfo.StitchingGroup = 0;
                                                    cliImageInfo.StackingGroup.Add(5);
                                                    convertConfig.Orientation = OrientationMode.ROTATE_180;
                                                    break;
                                                case 6:
                                                    cliImageInfo.HeadNo = 0;
                                                    cliImageInfo.StitchingGroup = 1;
                                                    cliImageInfo.StackingGroup.Add(1);
                                                    cliImageInfo.StackingGroup.Add(2);
                                                    cliImageInfo.StackingGroup.Add(3);
                                                    convertConfig.Orientation = OrientationMode.AUTO;
                                                    break;
                                                case 7:
                                                    cliImageInfo.HeadNo = 1;
                                                    cliImageInfo.StitchingGroup = 1;
                                                    cliImageInfo.StackingGroup.Add(3);
                                                    cliImageInfo.StackingGroup.Add(4);
                                                    cliImageInfo.StackingGroup.Add(5);
                                                    convertConfig.Orientation = OrientationMode.ROTATE_180_COUNTERCLOCKWISE_90;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        // Serializes a copy whose calibration file names are bare
                                        // names; the full paths go into filesToExport for
                                        // WriteFile to pack or copy.
                                        cliImageInfo.SerializedConvertConfig = RemovePaths(convertConfig, ref filesToExport).Serialize();
                                    }
                                }
                                else 
                                {
                                    // The right half of a compound image shares nadir flag, color
                                    // and position with the left half and differs only in head
                                    // number and raw file path.
                                    var cliImageInfoRight = new IIQFile
                                    {
                                        IsNadir = cliImageInfo.IsNadir,
                                        ColorType = cliImageInfo.ColorType,
                                        Position = cliImageInfo.Position,
                                        HeadNo = 1,
                                        StitchingGroup = 1
                                    };
                                    // Both halves of a compound pair share stitching group 1 and
                                    // stacking group 1.
                                    cliImageInfo.StitchingGroup = 1;
                                    cliImageInfo.StackingGroup.Add(1);
                                    cliImageInfoRight.StackingGroup.Add(1);
                                    cliImageInfoRight.FullPath = _projectManager.PathAnalyzer.PathToRightRawFile(frame.UniqueID);
                                    try
                                    {
                                        // A path that Path.GetFileName rejects only costs the file
                                        // name, which is logged; the right entry is still
                                        // exported.
                                        cliImageInfoRight.FileName = Path.GetFileName(cliImageInfoRight.FullPath);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning($"Unable to derive fileName from path {cliImageInfoRight.FullPath}. Exception: {e.Message}");
                                    }
                                    // Both entries are added before the images are loaded, so the
                                    // failure paths below must remove them again.
                                    newCapturepoint.IIQFiles.Add(cliImageInfo);
                                    newCapturepoint.IIQFiles.Add(cliImageInfoRight);
                                    try
                                    {
                                        // Separate clones let the left and right configs receive
                                        // different polynomial splits and gains.
                                        var convertConfigL = job.ConvertConfig.Clone();
                                        var convertConfigR = job.ConvertConfig.Clone();
                                        using (var leftImage = LoadIIQImage(cliImageInfo.FullPath))
                                        {
                                            if (leftImage == null)
                                            {
                                                job.EndProcessingWithError(
                                                    "File not found",
                                                    $"Input IIQ file (left) could not be found: {cliImageInfo.FullPath}");
                                                if (ContinueOnError)
                                                {
                                                    // Removing both halves keeps the list from
                                                    // describing a pair whose raw data could not be
                                                    // read.
                                                    newCapturepoint.IIQFiles.Remove(cliImageInfo);
                                                    newCapturepoint.IIQFiles.Remove(cliImageInfoRight);
                                                    OnImageEndProcessing?.Invoke(job);
                                                    Estimator.NewJobEnded(job.IsCompound);
                                                    // The continue leaves the using block, so the loaded
                                                    // left image is disposed before the next image.
                                                    continue;
                                                }
                                                return;
                                            }
                                            using (var rightImage = LoadIIQImage(cliImageInfoRight.FullPath))
                                            {
                                                if (rightImage == null)
                                                {
                                                    job.EndProcessingWithError(
                                                        "File not found",
                                                        $"Input IIQ file (right) could not be found: {cliImageInfoRight.FullPath}");
                                                    if (ContinueOnError)
                                                    {
                                                        newCapturepoint.IIQFiles.Remove(cliImageInfo);
                                                        newCapturepoint.IIQFiles.Remove(cliImageInfoRight);
                                                        OnImageEndProcessing?.Invoke(job);
                                                        Estimator.NewJobEnded(job.IsCompound);
                                                        continue;
                                                    }
                                                    return;
                                                }
                                                // Each half is preprocessed against its own raw
                                                // image before the polynomial is split and gains are
                                                // leveled.
                                                convertConfigL = ImageEngine.RawImagePriorityExtensions.ConvertConfigPreprocessor.GetPreprocessedConvertConfig(
                                                    leftImage,
                                                    convertConfigL);
                                                convertConfigR = ImageEngine.RawImagePriorityExtensions.ConvertConfigPreprocessor.GetPreprocessedConvertConfig(
                                                    rightImage,
                                                    convertConfigR);
                                                // The split starts from the job's original config,
                                                // not the preprocessed ones, and writes into the
                                                // left and right configs by reference. Leveling runs
                                                // after it and only multiplies the gains it
                                                // produced.
                                                SplitPolynomial(leftImage, rightImage, job.ConvertConfig, ref convertConfigL, ref convertConfigR);
                                                if (OptionPerformLeveling)
                                                    LevelCompound(leftImage, rightImage, job.ConvertConfig, ref convertConfigL, ref convertConfigR);
                                                cliImageInfo.SerializedConvertConfig =
                                                    RemovePaths(convertConfigL, ref filesToExport).Serialize();
                                                cliImageInfoRight.SerializedConvertConfig =
                                                    RemovePaths(convertConfigR, ref filesToExport).Serialize();
                                                // Each half takes its unique id from its own raw
                                                // file's tag; a missing tag leaves that half's
                                                // UniqueId unset.
                                                if (OptionIncludeUniqueId)
                                                {
                                                    if (rightImage.TagExists(TagId.ImageUniqueId))
                                                    {
                                                        var t = rightImage.GetTag(TagId.ImageUniqueId);
                                                        cliImageInfoRight.UniqueId = t.StringValue;
                                                    }

                                                    if (leftImage.TagExists(TagId.ImageUniqueId))
                                                    {
                                                        var t = leftImage.GetTag(TagId.ImageUniqueId);
                                                        cliImageInfo.UniqueId = t.StringValue;
                                                    }
                                                }
                                            }
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception while loading, splitting or leveling ends
                                        // this job with an error and stops the export immediately,
                                        // even with ContinueOnError, so no list is written.
                                        job.EndProcessingWithError("Could not level compound image", "Error message: " + ex.Message);
                                        return;
                                    }
                                }

                                // Line and number come from the frame, so a capture point with
                                // several images takes them from the last one processed.
                                newCapturepoint.Line = frame.LineNo;
                                newCapturepoint.Number = frame.NoInLine;
                                // Output file entries are added only when the job's recipe export
                                // format is 1. Jobs that are not an ImageJob count as format 0 and
                                // add none.
                                if (GetExportFormat(job) == 1)
                                {
                                    AddOutputFiles(fileList, job, newCapturepoint.Line, newCapturepoint.Number,
                                        cliImageInfo.Position, cliImageInfo.ColorType);
                                }
                                try
                                {
                                    // The left file name is derived last; on failure it is only
                                    // logged and FileName stays unset.
                                    cliImageInfo.FileName = Path.GetFileName(cliImageInfo.FullPath);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning($"Unable to derive fileName from path {cliImageInfo.FullPath}. Exception: {e.Message}");
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                Logger.LogWarning($"Export cancelled: {ex.Message}");
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Other failures, including ones thrown by the event handlers, are
                                // recorded on the job and handled by the error check that follows.
                                job.EndProcessingWithError("Export exception", ex.Message);
                            }
                            // With ContinueOnError the failed job is skipped here without a
                            // success call or estimator update. Otherwise it is ended with a
                            // generic error, reported, and the export stops without writing the
                            // list.
                            if (job.HasErrorState)
                            {
                                if (ContinueOnError)
                                    continue;
                                job.EndProcessingWithError("An error occurred", "An error occurred");
                                OnImageEndProcessing?.Invoke(job);
                                Estimator.NewJobEnded(job.IsCompound);
                                return;
                            }
                            // Only jobs that reach this point are counted as successful and end in
                            // the estimator.
                            job.EndProcessingWithSuccess();
                            OnImageEndProcessing?.Invoke(job);
                            Estimator.NewJobEnded(job.IsCompound);
                        }

                        // Skips capture points where no job reached processing, so the list holds
                        // no empty placeholders for them.
                        if (encounteredFiles == false)
                            continue;
                        // A lone file also gets stacking group 0 and stitching group 0. For
                        // example, a single non-IsPasPana Center image ends with stacking groups
                        // [1, 0].
                        if (newCapturepoint.IIQFiles.Count == 1)
                        {
                            newCapturepoint.IIQFiles[0].StackingGroup.Add(0);
                            newCapturepoint.IIQFiles[0].StitchingGroup = 0;
                        }
                        //single cam NIR is allowed to have its own stitching group 
                        else if(newCapturepoint.IIQFiles.Select(f => f.ColorType == IIQFile.kNIR).Any() == false)
                        {
                            foreach (var cam in newCapturepoint.IIQFiles)
                            {
                                newCapturepoint.IIQFiles[0].StitchingGroup = 0;
                            }
                        }
                        //This version of IIQlist removes stitching complexity, this edge case enters ambiguity
                        fileList.CapturePoints.Add(newCapturepoint);
                    }
                }
            }

            foreach (var cap in fileList.CapturePoints)
            {
                Logger.LogDebug($"{cap.Line}:{cap.Number} contains {cap.IIQFiles.Count} files");
            }
            // The list is written only when at least one capture point was collected; the result
            // of WriteFile is not used here.
            if (fileList.CapturePoints.Count > 0)
                WriteFile(fileList, filesToExport);
        }

        /// <summary>
        /// Adds one output file entry per image the job would produce, chosen by conversion type
        /// and the job's output flags, with shared format settings taken once from the job.
        /// </summary>
        private void AddOutputFiles(IIQFileList fileList, IProcessItem job, int capturePointLine, int capturePointNumber, string position, string colorType)
        {
            var sourceImageUniqueIds = GetSourceImageUniqueIds(job);
            // Anything that is not TIFF is recorded as "jpg".
            var outputFormat = job.OutputType == ProcessRecipe.FileType.Tiff ? "tiff" : "jpg";
            var rotation = (job.OutputType == ProcessRecipe.FileType.Tiff ? job.TiffConfig.commonConfig.rotateBitmapImage : job.JpegConfig.commonConfig.rotateBitmapImage).ToString();
            // Tile size, compression and bit depth are filled only for TIFF output, and JPEG
            // quality only for JPEG; the rest stay empty or null.
            var tileSize = job.OutputType == ProcessRecipe.FileType.Tiff ? job.TiffConfig.tileSize.ToString() : string.Empty;
            var tifCompression = job.OutputType == ProcessRecipe.FileType.Tiff ? job.TiffConfig.compression.ToString() : string.Empty;
            var bitDepth = job.OutputType == ProcessRecipe.FileType.Tiff ? GetBitDepth(job) : (int?)null;
            var jpegQuality = job.OutputType == ProcessRecipe.FileType.JPEG ? job.JpegConfig.quality : (int?)null;
            // Conversion types not listed here add no output entries.
            switch (job.Type)
            {
                case IProcessItem.ConversionType.SingleHead:
                    {
                        var cfg = job.TypeConfig.Get<IProcessItem.SingleHeadConfig>();
                        if (cfg.OutputGeneric)
                            AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, ""), "RGBSingle");
                        if (cfg.OutputCalibrated)
                            AddOutputFile(TiffConversionSharedBase.GetCalibratedPath(job), "RGBCalibrated");
                    }
                    break;
                case IProcessItem.ConversionType.DualHead:
                    // Dual-head jobs always list the stitched calibrated file, plus left and right
                    // generic files when the stitched image is split.
                    AddOutputFile(TiffConversionSharedBase.GetCalibratedPath(job), "RGBStitched");
                    if (job.SplitStitchedImage)
                    {
                        AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, "L"), "RGBSplitLeft");
                        AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, "R"), "RGBSplitRight");
                    }
                    break;
                case IProcessItem.ConversionType.TripleHead:
                    {
                        var cfg = job.TypeConfig.Get<IProcessItem.TripleHeadConfig>();
                        if (cfg.OutputRGBStitch)
                            AddOutputFile(TiffConversionSharedBase.GetCalibratedPath(job), "RGBStitched");
                        if (job.SplitStitchedImage)
                        {
                            AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, "L"), "RGBSplitLeft");
                            AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, "R"), "RGBSplitRight");
                        }

                        // For triple-head jobs, the three-band, four-band and NDVI outputs are
                        // listed only for TIFF output, unlike the TripleHeadPana case below.
                        if (job.OutputType == ProcessRecipe.FileType.Tiff)
                        {
                            if (cfg.OutputThreeBand)
                                AddOutputFile(TiffConversionSharedBase.GetThreeBandPath(job), "IRG");
                            if (cfg.OutputFourBand)
                                AddOutputFile(TiffConversionSharedBase.GetFourBandPath(job), "RGBI");
                            if (cfg.OutputNdvi)
                                AddOutputFile(TiffConversionSharedBase.GetNdviPath(job), "NDVI");
                        }
                    }
                    break;
                case IProcessItem.ConversionType.TripleHeadPana:
                    {
                        var cfg = job.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();
                        if (cfg.OutputGeneric)
                            AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, ""), "RGBSingle");
                        if (cfg.OutputCalibrated)
                            AddOutputFile(TiffConversionSharedBase.GetCalibratedPath(job), "RGBCalibrated");
                        if (job.SplitStitchedImage)
                        {
                            // For TripleHeadPana, the split flag adds one generic file with the
                            // "stitch" suffix instead of a left and right pair.
                            AddOutputFile(TiffConversionSharedBase.GetGenericPath(job, "stitch"), "NIRStitched");
                        }
                        if (cfg.OutputThreeBand)
                            AddOutputFile(TiffConversionSharedBase.GetThreeBandPath(job), "IRG");
                        if (cfg.OutputFourBand)
                            AddOutputFile(TiffConversionSharedBase.GetFourBandPath(job), "RGBI");
                        if (cfg.OutputNdvi)
                            AddOutputFile(TiffConversionSharedBase.GetNdviPath(job), "NDVI");
                        break;
                    }
            }

            return;
            // Captures the settings computed above and skips any path that is null, empty or
            // whitespace, so a missing path helper result adds nothing.
            void AddOutputFile(string path, string generationMode)
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;
                // Every entry of one job shares the same SourceImageUniqueIds list instance.
                fileList.OutputFiles.Add(new OutputFile
                {
                    OutputPath = path,
                    OutputFormat = outputFormat,
                    GenerationMode = generationMode,
                    CapturePointLine = capturePointLine,
                    CapturePointNumber = capturePointNumber,
                    Position = position,
                    ColorType = colorType,
                    SourceImageUniqueIds = sourceImageUniqueIds,
                    Rotation = rotation,
                    TileSize = tileSize,
                    TifCompression = tifCompression,
                    BitDepth = bitDepth,
                    JpegQuality = jpegQuality
                });
            }
        }

        /// <summary>
        /// Works only for ImageJob instances with a recipe. The 24-bit and 32-bit forced depths
        /// give 8 bits per channel, 48-bit gives 16, and anything else gives null.
        /// </summary>
        private static int? GetBitDepth(IProcessItem job)
        {
            switch ((job as ImageJob)?.ParentProcessJob?.Recipe?.OutputColorDepth)
            {
                case ProcessRecipe.ColorDepth.ForceRGB24:
                case ProcessRecipe.ColorDepth.ForceARGB32:
                    return 8;
                case ProcessRecipe.ColorDepth.ForceRGB48:
                    return 16;
            }

            return null;
        }

        /// <summary>
        /// Falls back to 0 when the job is not an ImageJob or has no parent job or recipe.
        /// </summary>
        private static int GetExportFormat(IProcessItem job)
        {
            return (job as ImageJob)?.ParentProcessJob?.Recipe?.ExportFormat ?? 0;
        }

        /// <summary>
        /// Only lists the source files used for generating the job.
        /// The complete set of files used for this are in the output ConvertConfigs.
        /// </summary>

        private static List<string> GetSourceImageUniqueIds(IProcessItem job)
        {
            // A set drops repeated ids, for example when the RGB id equals the job's own id; the
            // list built from it should not be relied on for order.
            var ret = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(job.ImageUniqueId))
                ret.Add(job.ImageUniqueId);
            if (job.Type == IProcessItem.ConversionType.TripleHead)
            {
                var cfg = job.TypeConfig.Get<IProcessItem.TripleHeadConfig>();
                if (!string.IsNullOrWhiteSpace(cfg.NirImageUniqueId))
                    ret.Add(cfg.NirImageUniqueId);
            }
            else if (job.Type == IProcessItem.ConversionType.TripleHeadPana)
            {
                var cfg = job.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();
                if (!string.IsNullOrWhiteSpace(cfg.RgbImageUniqueId))
                    ret.Add(cfg.RgbImageUniqueId);
                if (!string.IsNullOrWhiteSpace(cfg.LeftNirImageUniqueId))
                    ret.Add(cfg.LeftNirImageUniqueId);
                if (!string.IsNullOrWhiteSpace(cfg.RightNirImageUniqueId))
                    ret.Add(cfg.RightNirImageUniqueId);
            }

            return ret.ToList();
        }

        /// <summary>
        /// Returns a clone with the gain mask, ICC profile and film curve names reduced to bare
        /// file names; the passed config is left as it was.
        /// </summary>
        private P1.ImageSdk.ConvertConfig RemovePaths(P1.ImageSdk.ConvertConfig config,
            ref List<string> files)
        {
            var ret = config.Clone();
            ret.GainMaskFileName = RemovePathConvertConfig(config.GainMaskFileName, ref files);
            ret.IccProfileFileName = RemovePathConvertConfig(config.IccProfileFileName, ref files);
            ret.FilmCurveFileName = RemovePathConvertConfig(config.FilmCurveFileName, ref files);
            return ret;
        }

        /// <summary>
        /// Null or empty paths are returned unchanged and not collected. Each distinct full path is
        /// collected once. For example, "C:\cal\gain.dat" becomes "gain.dat", and the full path
        /// joins the list.
        /// </summary>
        internal static string RemovePathConvertConfig(string path, ref List<string> files)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            try
            {
                if (!files.Contains(path))
                    files.Add(path);
                return Path.GetFileName(path);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to remove path from {path}. Exception: {e.Message}");
                // Any exception yields an empty name after logging; the path may already have been
                // added to the list.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns false on any failure instead of throwing: a missing folder, a serialization
        /// error or a copy error rethrown from the loops below.
        /// </summary>
        private bool WriteFile(IIQFileList fileList, List<string> filesToExport)
        {
            try
            {
                Logger.LogDebug($"File: {_outputPath}");

                var serializedFileList = fileList.Serialize();
                // A bare file name has no directory part, so it is rejected here and no list is
                // written.
                var outputFolder = Path.GetDirectoryName(_outputPath);
                Logger.LogDebug($"Folder: {outputFolder}");
                if (!string.IsNullOrEmpty(outputFolder))
                {
                    if (!Directory.Exists(outputFolder))
                        Directory.CreateDirectory(outputFolder);
                }
                else
                {
                    Logger.LogError("Unable to write IIQList. No folder is specified");
                    return false;
                }

                // In zip mode, an output path ending in ".zip" (any case) is used as is. Any other
                // extension is replaced: "out\list.json" becomes "out\list.zip". In both cases the
                // JSON entry is named after the base name, here "list.json".
                if (OptionWriteToZip)
                {
                    var fileName = Path.GetFileName(_outputPath);
                    var fileBaseName = Path.GetFileNameWithoutExtension(_outputPath);
                    var fileExtension = Path.GetExtension(_outputPath);
                    if (fileName == null)
                        return false;
                    var zipPath = _outputPath;
                    if (fileExtension.ToLower() != ".zip")
                        zipPath = Path.Combine(outputFolder, fileBaseName) + ".zip";
                    var jsonFilename = fileBaseName + ".json";

                    // FileMode.Create replaces an existing archive at this path.
                    using (var fileStream = new FileStream(zipPath, FileMode.Create))
                    {
                        //zip mode Update seems to be required; otherwise the zip entries are not closed properly
                        using (var archive = new System.IO.Compression.ZipArchive(fileStream, System.IO.Compression.ZipArchiveMode.Update))
                        {
                            // The JSON list is the first entry; each collected calibration file
                            // follows under its bare file name.
                            var commentedFile = archive.CreateEntry(jsonFilename);
                            using (var writer = new StreamWriter(commentedFile.Open()))
                            {
                                writer.Write(serializedFileList);
                            }
                            foreach (var file in filesToExport)
                            {
                                try
                                {
                                    // Missing calibration files are logged and skipped, while a
                                    // failing copy is rethrown and makes WriteFile return false.
                                    if (File.Exists(file))
                                    {
                                        var inputfile = Path.GetFileName(file);
                                        var imageEntry = archive.CreateEntry(inputfile);
                                        using (FileStream fileToCopy = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                        using (Stream streamToWriteTo = imageEntry.Open())
                                        {
                                            fileToCopy.CopyTo(streamToWriteTo);
                                        }
                                        Logger.LogInformation($"Export {file}");
                                    }
                                    else
                                    {
                                        Logger.LogError($"Unable to copy {file} - it does not exist");
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning($"Unable to copy {file}. Exception: {e.Message}");
                                    throw;
                                }
                            }
                            // Returning here skips the plain file path below, so zip mode writes
                            // nothing outside the archive.
                            return true;
                        }
                    }
                }

                // Plain mode writes the JSON to _outputPath exactly as given and copies each
                // existing calibration file into the same folder, overwriting files of the same
                // name.
                File.WriteAllText(_outputPath, serializedFileList);
                //Do the copy job here
                foreach (var file in filesToExport)
                {
                    try
                    {
                        if (File.Exists(file))
                        {
                            var inputfile = Path.GetFileName(file);
                            var targetfilePath = Path.Combine(outputFolder, inputfile);
                            File.Copy(file, targetfilePath, true);
                            Logger.LogInformation($"Export {file}");
                        }
                        else
                        {
                            Logger.LogError($"Unable to copy {file} - it does not exist");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Unable to copy {file}. Exception: {e.Message}");
                        throw;
                    }
                }
                return true;
                
            }
            catch (Exception e)
            {
                // Logs any failure from serialization, folder creation, zip writing or copying and
                // reports it as false.
                Logger.LogError($"Unable to write {_outputPath}. Exception: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be opened, and the caller must dispose a
        /// non-null result. Statistics count the file before the load attempt, so a file that fails
        /// to load still adds to the input count and bytes.
        /// </summary>
        private P1.ImageSdk.RawImage LoadIIQImage(string inputPath)
        {
            if (!File.Exists(inputPath))
            {
                Logger.LogError("Input image (for TIFF conversion) not found: {0}", inputPath);
                return null;
            }

            Statistics.TotalImageInputCount++;
            Statistics.TotalInputBytes += (ulong) new FileInfo(inputPath).Length;
            // The read time is added to the statistics when the scope ends, whether the load
            // succeeded or not.
            using (new ScopedStopwatch(t => Statistics.CombinedImageReadTime += t))
            {
                try
                {
                    return new P1.ImageSdk.RawImage(inputPath);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Input image {inputPath} not available. {e.Message}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Overlap and width are measured from the first compound pair only and reused for all
        /// later pairs; if that measurement returns zero for both, it is repeated for the next
        /// pair.
        /// </summary>
        private void SplitPolynomial(P1.ImageSdk.RawImage leftImage, P1.ImageSdk.RawImage rightImage,
            P1.ImageSdk.ConvertConfig config, ref P1.ImageSdk.ConvertConfig leftConfig, ref P1.ImageSdk.ConvertConfig rightConfig)
        {
            if (_compoundOverlap == 0f && _compoundWidth == 0f)
            {
                var oandw = TiffConversionSharedBase.GetCompoundOverlapAndWidth(leftImage, rightImage);
                _compoundOverlap = oandw.Item1;
                _compoundWidth = oandw.Item2;
            }

            ImageEngine.Contract.Utils.SplitPolynomial(config, ref leftConfig, ref rightConfig, _compoundOverlap, _compoundWidth);
        }

        /// <summary>
        /// Computes gain coefficients from the overlap of the two halves and multiplies each half's
        /// gain by its own coefficient. For example, a gain of 1.0 with a coefficient of 1.05
        /// becomes 1.05. A coefficient of zero or less leaves that gain as it was.
        /// </summary>
        private void LevelCompound(P1.ImageSdk.RawImage leftImage, P1.ImageSdk.RawImage rightImage,
            P1.ImageSdk.ConvertConfig config, ref P1.ImageSdk.ConvertConfig leftConfig, ref P1.ImageSdk.ConvertConfig rightConfig)
        {
            using (var stitching = new Stitching())
            {
                double leftCoeff = 0.0;
                double rightCoeff = 0.0;
                stitching.CalculateGainForPas280Overlap(leftImage, rightImage, ref leftCoeff, ref rightCoeff);
                if (leftCoeff > 0.0)
                    leftConfig.Gain *= (float)leftCoeff;
                if (rightCoeff > 0.0)
                    rightConfig.Gain *= (float)rightCoeff;
            }
        }
        /// <summary>
        /// When true, each list entry carries the unique id read from its raw file's tag.
        /// </summary>
        public bool OptionIncludeUniqueId
        {
            get => _optionIncludeUniqueId;
            set => _optionIncludeUniqueId = value;
        }

        /// <summary>
        /// When true, compound pairs are leveled with LevelCompound, and the list records this in
        /// IsStitchingImagesLeveled.
        /// </summary>
        public bool OptionPerformLeveling
        {
            get => _optionPerformLeveling;
            set => _optionPerformLeveling = value;
        }

        /// <summary>
        /// When true, WriteFile packs the JSON and calibration files into one zip archive instead
        /// of writing them side by side.
        /// </summary>
        public bool OptionWriteToZip
        {
            get => _optionWriteToZip;
            set => _optionWriteToZip = value;
        }
    }
}
