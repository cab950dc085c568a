/*
 * Static helpers for TIFF export. They build output paths by adding a suffix to an item's
 * destination file name, and decide which RGB outputs an item's head configuration calls for. They
 * also turn stitcher and stacker results into status fields on the item, check free disk space,
 * and compute compound-image geometry used to split a conversion polynomial between left and right
 * images. Apart from two public byte-array fields, the class keeps no state. The result handlers
 * write into the item's type config, and they return true once they have ended the item's
 * processing with an error.
 */
using ImageEngine.Contract;
using iXProcess.Utils;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.IO;
using System.Linq;

namespace iXProcess.Export
{
    public class TiffConversionSharedBase
    {
        public byte[] mLatestStitchingFineCalibration = null;
        public byte[] mLatestStackingFineCalibration = null;

        /// <summary>
        /// Example: a destination of D:\out\img001.tif gives D:\out\img001_cal.tif. The other path
        /// helpers differ only in the suffix.
        /// </summary>
        public static string GetCalibratedPath(IProcessItem spec)
        {
            return InjectFilenamePostfixToPath(spec, "cal");
        }

        /// <summary>
        /// Get generic path from image destination path.
        /// If postfix is given, it will be injected to the end of image destination path.
        /// </summary>
        public static string GetGenericPath(IProcessItem spec, string postfix = "")
        {
            // With the default empty postfix, the destination path is returned unchanged.
            return InjectFilenamePostfixToPath(spec, postfix);
        }

        public static string GetThreeBandPath(IProcessItem spec)
        {
            return InjectFilenamePostfixToPath(spec, "irg");
        }

        public static string GetFourBandPath(IProcessItem spec)
        {
            return InjectFilenamePostfixToPath(spec, "rgbi");
        }

        public static string GetNdviPath(IProcessItem spec)
        {
            return InjectFilenamePostfixToPath(spec, "ndvi");
        }

        /// <summary>
        /// True for a single-head or triple-head pana config that asks for calibrated output, or
        /// for a triple-head config whose right image is not expected. Every other config gives
        /// false.
        /// </summary>
        protected static bool ProduceCalibratedRGB(IProcessItem spec)
        {
            return (spec.TypeConfig.Is<IProcessItem.SingleHeadConfig>()
                && spec.TypeConfig.Get<IProcessItem.SingleHeadConfig>().OutputCalibrated)
                || (spec.TypeConfig.Is<IProcessItem.TripleHeadPanaConfig>()
                && spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>().OutputCalibrated)
                || (spec.TypeConfig.Is<IProcessItem.TripleHeadConfig>()
                && !spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>().ShouldRightImageExist);
        }

        /// <summary>
        /// Any config that is not single-head always gets a generic RGB output; a single-head
        /// config gets one only when OutputGeneric is set.
        /// </summary>
        protected static bool ProduceGenericRGB(IProcessItem spec)
        {
            return (spec.TypeConfig.Is<IProcessItem.SingleHeadConfig>()
                && spec.TypeConfig.Get<IProcessItem.SingleHeadConfig>().OutputGeneric)
                || (!spec.TypeConfig.Is<IProcessItem.SingleHeadConfig>());
        }

        /// <summary>
        /// Builds directory + file name + "_" + postfix + original extension. Any exception, such
        /// as Path.Combine rejecting the null directory that GetDirectoryName returns for a root
        /// path, is logged, and the destination path is returned unchanged.
        /// </summary>
        protected static string InjectFilenamePostfixToPath(IProcessItem spec, string filenamePostfix)
        {
            try
            {
                var imageDestinationPath = spec.ImageDestinationPath;

                var filename = Path.GetFileNameWithoutExtension(imageDestinationPath);
                var ext = Path.GetExtension(imageDestinationPath);

                var outputDirPath = Path.GetDirectoryName(imageDestinationPath);

                if (!string.IsNullOrEmpty(filenamePostfix))
                    return Path.Combine(outputDirPath, $"{filename}_{filenamePostfix}{ext}");

                return imageDestinationPath;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Could not inject post fix. " + ex.Message);
                return spec.ImageDestinationPath;
            }
        }

        /// <summary>
        /// Requires the item's type config to provide IStitchingResult. On error it records Error
        /// and the stitcher message, ends the item's processing and returns true so the caller
        /// stops. On a warning it records the matching status and message, marks the item as
        /// continuing with an issue, and returns false.
        /// </summary>
        public static bool HandleStitchingResultAndShouldReturn(Stitching stitcher, IProcessItem spec)
        {
            var result = spec.TypeConfig.Get<IProcessItem.IStitchingResult>();

            if (stitcher.HasError())
            {
                result.StitchingStatus = IProcessItem.StitchingState.Error;
                result.StitchingMessage = stitcher.ResultString();
                spec.EndProcessingWithError($"Stitching failed", stitcher.ResultString());
                return true;
            }

            if (stitcher.HasWarning())
            {
                // Only the two calibration warnings are translated. Any other warning result
                // throws NotImplementedException instead of returning.
                switch (stitcher.GetLastResult())
                {
                    default:
                    {
                        throw new NotImplementedException($"Unhandled case in translating stitching result warning!");
                    }

                    case StitcherResult.CalibrationModified:
                        result.StitchingStatus = IProcessItem.StitchingState.ReducedAccuracy;
                        break;

                    case StitcherResult.CalibrationApproximated:
                        result.StitchingStatus = IProcessItem.StitchingState.UsedLastFineCalibration;
                        break;
                }

                result.StitchingMessage = stitcher.ResultString();
                spec.ContinueProcessingWithIssue($"Stitching issue", stitcher.ResultString());
                Logger.LogWarning($"Stitcher has a warning: {stitcher.ResultString()}");
            }

            return false;
        }

        /// <summary>
        /// The stacking counterpart for a triple-head config. Warnings are reported to
        /// ActivityMonitor and stored on the config, but the item is not flagged through
        /// ContinueProcessingWithIssue as it is for stitching. The status reuses the StitchingState
        /// values.
        /// </summary>
        public static bool HandleStackingResultAndShouldReturn(Stacking stacker, IProcessItem spec)
        {
            var result = spec.TypeConfig.Get<IProcessItem.TripleHeadConfig>();

            if (stacker.HasError())
            {
                result.StackingStatus = IProcessItem.StitchingState.Error;
                result.StackingMessage = stacker.ResultString();

                spec.EndProcessingWithError($"Stacking failed", result.StackingMessage);
                return true;
            }

            if (stacker.HasWarning())
            {
                ActivityMonitor.Status($"Stacking {spec.ImageUniqueId} returned warning: {stacker.ResultString()}");

                switch (stacker.GetLastResult())
                {
                    default:
                    {
                        throw new NotImplementedException($"Unhandled case in translating stacking result warning!");
                    }

                    case StackerResult.CalibrationModified:
                        result.StackingStatus = IProcessItem.StitchingState.ReducedAccuracy;
                    break;

                    case StackerResult.CalibrationApproximated:
                        result.StackingStatus = IProcessItem.StitchingState.UsedLastFineCalibration;
                    break;
                }

                result.StackingMessage = stacker.ResultString();
            }

            return false;
        }

        /// <summary>
        /// Same as HandleStackingResultAndShouldReturn, but it reads and writes the triple-head
        /// pana config.
        /// </summary>
        public static bool HandlePanaStackingResultAndShouldReturn(Stacking stacker, IProcessItem spec)
        {
            var result = spec.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();

            if (stacker.HasError())
            {
                result.StackingStatus = IProcessItem.StitchingState.Error;
                result.StackingMessage = stacker.ResultString();

                spec.EndProcessingWithError($"Stacking failed", result.StackingMessage);
                return true;
            }

            if (stacker.HasWarning())
            {
                ActivityMonitor.Status($"Stacking {spec.ImageUniqueId} returned warning: {stacker.ResultString()}");

                switch (stacker.GetLastResult())
                {
                    default:
                    {
                        throw new NotImplementedException($"Unhandled case in translating stacking result warning!");
                    }

                    case StackerResult.CalibrationModified:
                        result.StackingStatus = IProcessItem.StitchingState.ReducedAccuracy;
                        break;

                    case StackerResult.CalibrationApproximated:
                        result.StackingStatus = IProcessItem.StitchingState.UsedLastFineCalibration;
                        break;
                }

                result.StackingMessage = stacker.ResultString();
            }

            return false;
        }

        /// <summary>
        /// Requires strictly more free space than requested, so equal amounts give false. Any
        /// failure while reading the drive, such as a bad path, also gives false, which callers
        /// cannot tell apart from a full disk.
        /// </summary>
        public static bool CheckAvailableDiskspace(long requiredBytes, string destinationPath)
        {
            try
            {
                var destinationDriveInfo = new DriveInfo(Path.GetDirectoryName(destinationPath));
                return destinationDriveInfo.TotalFreeSpace > requiredBytes;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Could not get drive info. " + ex.Message);
                return false;
            }
        }

        public static int CompoundImageWidth(double pixelSize)
        {
            // Adding 0.5 and then truncating rounds to the nearest integer for a positive
            // pixelSize. For example, 0.0046 gives 16470.43, then 16470.93, then 16470.
            return (int)(75.764 / pixelSize + 0.5);
        }

        public static void SplitPolynomial(RawImage leftImage, RawImage rightImage,
                                    ConvertConfig config,
                                    ref ConvertConfig leftConfig,
                                    ref ConvertConfig rightConfig)
        {
            // The overlap and compound width are computed from the two images first, then passed
            // with the full config to the shared splitter, which fills leftConfig and rightConfig.
            var (overlap, compoundWidth) = GetCompoundOverlapAndWidth(leftImage, rightImage);

            ImageEngine.Contract.Utils.SplitPolynomial(config, ref leftConfig, ref rightConfig, overlap, compoundWidth);
        }

        public static (float, float) GetCompoundOverlapAndWidth(RawImage leftImage, RawImage rightImage)
        {
            float compoundWidth = CompoundImageWidth(leftImage.GetAustralisCAndH().Item2);
            // The overlap is the combined height of the two images minus the compound width. For
            // example, heights of 10000 and 10000 with a width of 16470 give an overlap of 3530.
            var overlap = leftImage.Height + rightImage.Height - compoundWidth;

            return (overlap, compoundWidth);
        }
    }
}
