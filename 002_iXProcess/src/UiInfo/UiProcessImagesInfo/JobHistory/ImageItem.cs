/*
 * Wraps one ImageJob from a processing run as read-only display strings and flags for a
 * job-history view. Every getter reads the wrapped job afresh, so nothing is cached, and assigning
 * ImageJob later changes what the getters return without raising a change notification. The two
 * flags given to the constructor, together with the ProjectManager's settings, decide which
 * calibration lines appear. Adjustments are rendered by comparing the job's stored convert
 * settings with the project's default ones.
 */
namespace iXProcess.UiInfo.UiProcessImagesInfo.JobHistory
{
    using System.Collections.Generic;
    using System.Linq;
    using Caliburn.Micro;
    using iXProcess.Project;
    using iXProcess.UiInfo.UiImageAdjustments;
    using P1.ImageSdk;
    using iXProcess.Utils;
    using iXProcess.Calibrations;

    internal class ImageItem : PropertyChangedBase
    {
        /// <summary>
        /// Formats the adjustment text for ConvertConfig; it is built once per item from the same
        /// ProjectManager.
        /// </summary>
        private readonly GetAdjustments _getAdjustment;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Both flags are fixed at construction: _tripleHead turns on the NIR calibration lines,
        /// and _processIIQ backs ProcessIIQ, which gates Calibration and Visible.
        /// </summary>
        private bool _tripleHead;
        private bool _processIIQ;

        public ImageItem(ImageJob image, ProjectManager projectManager, bool processIIQ, bool tripleHead)
        {
            ImageJob = image;
            _getAdjustment = new GetAdjustments(projectManager);
            _projectManager = projectManager;
            _tripleHead = tripleHead;
            _processIIQ = processIIQ;
            ImageData imageData = projectManager.WorkingSet.Images.Values.FirstOrDefault(i => i.UniqueID == ImageJob.ImageUniqueId);
       
        }

        public ImageJob ImageJob { get; set; }

        /// <summary>
        /// The label ends with PluEnd of the path count, and each output path goes on its own line
        /// indented by two spaces; an empty map gives a fixed placeholder instead.
        /// </summary>
        public string Paths
        {
            get
            {
                if (ImageJob.Paths.Values.Count == 0)
                    return "No Output Paths";
                return "Output Path" + ImageJob.Paths.Values.Count.PluEnd() + ": \n  " + string.Join("\n  ", ImageJob.Paths.Values);
            }
        }

        /// <summary>
        /// With one input path only its value is shown; with several, each line pairs the
        /// dictionary key with its path so the sources can be told apart.
        /// </summary>
        public string PathsToIIQs 
        {
            get
            {
                if (ImageJob.PathsToIIQs.Values.Count == 0)
                    return "No Input Paths";
                else if (ImageJob.PathsToIIQs.Values.Count == 1)
                {
                    return "Image Path: \n  " + string.Join("\n ", ImageJob.PathsToIIQs.Values);
                }
                else
                {
                    List<string> pathNames = new List<string>();
                    foreach (var path in ImageJob.PathsToIIQs)
                    {
                        pathNames.Add($"{path.Key}: {path.Value}");
                    }
                    return "Image Paths: \n  " + string.Join("\n  ", pathNames);
                } 
            }
        }

        public string ConvertConfig 
        {
            get 
            {
                string xml = ImageJob.ConvertConfigSerialized;
                if (xml == null || xml == "")
                {
                    return "No Adjustments";
                }
                else
                {
                    // The saved settings are deserialized and passed to GetAdjustments.Return
                    // along with the project's default settings. TrimEnd drops trailing whitespace
                    // first, so a result ending in a newline doesn't leave an empty last entry
                    // after the split. Each remaining line is then re-indented by two spaces.
                    List<string> adjustments = _getAdjustment.Return(P1.ImageSdk.ConvertConfig.Deserialize(xml), _projectManager.ConvertConfigProvider.GetDefaultConvertConfig()).TrimEnd().Split('\n').ToList();
                    return "Adjustments: \n  " + string.Join("\n  ", adjustments);
                } 
            }
        }

        public string Calibration 
        {
            get
            {
                string calibration = "";
                // Calibration text is built only when the job wrote output or the run did no IIQ
                // processing; an IIQ run with no output paths returns an empty string.
                if ((ImageJob.Paths.Values.Count != 0) || (ProcessIIQ == false))
                {
                    GeometricCalibration leftCalibration = null;
                    GeometricCalibration rightCalibration = null;
                    // A non-null left RGB calibration selects the left/right pair; otherwise the
                    // single-head calibration is shown and rightCalibration stays null.
                    if (ImageJob.LeftRGBCalibration != null)
                    {
                        leftCalibration = ImageJob.LeftRGBCalibration;
                        rightCalibration = ImageJob.RightRGBCalibration;
                    }
                    else
                    {
                         leftCalibration = ImageJob.SingleHeadCalibration;
                    }
            

                    if (leftCalibration == null)
                    {
                        calibration = "No external calibration";
                    }
                    else
                    {
                        calibration = 
                            $"Calibration: B1: {leftCalibration.B1}, B2: {leftCalibration.B2}, K1: {leftCalibration.K1}, K2: {leftCalibration.K2}, K3: {leftCalibration.K3}, Focal Length: {leftCalibration.FocalLength}, P1: {leftCalibration.P1}, P2: {leftCalibration.P2}, Pixel Size: {leftCalibration.PixelSize}, Serial number: {leftCalibration.SerialNumber}, XP: {leftCalibration.XP}, YP: {leftCalibration.YP}";
                        // When a right calibration exists, the first block is relabelled "Left
                        // Calibration" and the right block follows on a new line.
                        if (rightCalibration != null)
                        {
                            calibration = "Left " + calibration + $"\nRight Calibration: B1: {rightCalibration.B1}, B2: {rightCalibration.B2}, K1: {rightCalibration.K1}, K2: {rightCalibration.K2}, K3: {rightCalibration.K3}, Focal Length: {rightCalibration.FocalLength}, P1: {rightCalibration.P1}, P2: {rightCalibration.P2}, Pixel Size: {rightCalibration.PixelSize}, Serial number: {rightCalibration.SerialNumber}, XP: {rightCalibration.XP}, YP: {rightCalibration.YP}";
                        }
                    }
                
                    if (_tripleHead == true)
                    {
                        // Name always starts with the fixed prefix "Image Name: ", so only the
                        // image name decides these tests. In a PasPana project the left NIR line
                        // is skipped for names containing R1 or R2, and the right NIR line below
                        // is skipped for names containing L1 or L2. For example, "IMG_L1_001" gets
                        // only the left NIR line, and a name with none of the four tokens gets
                        // both. Outside PasPana only the unlabelled NIR line appears.
                        if (((Name.Contains("R1") == false) && (Name.Contains("R2") == false) && (_projectManager.IsPasPana == true)) || (_projectManager.IsPasPana == false))
                        {
                            GeometricCalibration nirCalibration = ImageJob.NirCalibration;
                            string nirLabel = _projectManager.IsPasPana ? "Left NIR" : "NIR";

                            if (nirCalibration == null)
                            {
                                calibration = calibration + $"\nNo external {nirLabel} calibration";
                            }
                            else
                            {
                                calibration = calibration +
                                    $"\n{nirLabel} Calibration: B1: {nirCalibration.B1}, B2: {nirCalibration.B2}, K1: {nirCalibration.K1}, K2: {nirCalibration.K2}, K3: {nirCalibration.K3}, Focal Length: {nirCalibration.FocalLength}, P1: {nirCalibration.P1}, P2: {nirCalibration.P2}, Pixel Size: {nirCalibration.PixelSize}, Serial number: {nirCalibration.SerialNumber}, XP: {nirCalibration.XP}, YP: {nirCalibration.YP}";
                            }
                        }
                        if ((_projectManager.IsPasPana == true) && ((Name.Contains("L1") == false) && (Name.Contains("L2") == false)))
                        {
                            GeometricCalibration nirRightCalibration = ImageJob.NirRightCalibration;
                            if (nirRightCalibration == null)
                            {
                                calibration = calibration + $"\nNo external Right NIR calibration";
                            }
                            else
                            {
                                calibration = calibration +
                                    $"\nRight NIR Calibration: B1: {nirRightCalibration.B1}, B2: {nirRightCalibration.B2}, K1: {nirRightCalibration.K1}, K2: {nirRightCalibration.K2}, K3: {nirRightCalibration.K3}, Focal Length: {nirRightCalibration.FocalLength}, P1: {nirRightCalibration.P1}, P2: {nirRightCalibration.P2}, Pixel Size: {nirRightCalibration.PixelSize}, Serial number: {nirRightCalibration.SerialNumber}, XP: {nirRightCalibration.XP}, YP: {nirRightCalibration.YP}";
                            }
                        }
                    }
                }
                return calibration;
            }
        }

        public string Name 
        {
            get 
            {
                return "Image Name: " + ImageJob.ImageName;
                
            }
        }

        /// <summary>
        /// Error and Warning differ only in their prefix and both read the same message field, so
        /// only HasError and HasWarning tell them apart.
        /// </summary>
        public string Error => "Error: " + ImageJob.ErrorStateMessageLong;

        public string Warning => "Warning: " + ImageJob.ErrorStateMessageLong;

        public bool HasError => ImageJob.HasErrorState;

        public bool HasWarning => ImageJob.HasWarningState;

        public bool ProcessIIQ => _processIIQ;

        /// <summary>
        /// Hidden for runs without IIQ processing and for NIR image jobs.
        /// </summary>
        public bool Visible => ProcessIIQ && !ImageJob.IsNirImage;
    }
}
