/*
 * Describes one image of a process job to the converters: which head layout it is, the input files
 * and calibrations for that layout, and its output settings and paths. TypeConfig holds one of
 * four config classes, and Type names the layout. The three multi-image configs share
 * IStitchingResult, so stitching code can record how it went without knowing which layout it has.
 * The processing methods at the end let a converter report each image's progress and outcome.
 */
using System.Collections.Generic;
using iXProcess.Calibrations;
using iXProcess.Project;
using iXProcess.Utils;
using P1.ImageSdk;

namespace iXProcess.Export
{
    /// <summary>
    /// One image of a process job as the converters see it (implemented by ImageJob): its input
    /// files in a head-type config, output paths and settings, and its processing state.
    /// </summary>
    public interface IProcessItem
    {
        /// <summary>
        /// The four values follow the same order as the four config types TypeConfig's Variant4 can
        /// hold: SingleHead, DualHead, TripleHead, TripleHeadPana.
        /// </summary>
        enum ConversionType { SingleHead, DualHead, TripleHead, TripleHeadPana }

        enum ExportType { ExportTiff, ExportJpeg, ExportThumbnail }

        enum StitchingState { Ok, ReducedAccuracy, UsedLastFineCalibration, Error }

        /// <summary>Where stitching (or band stacking) records how it went.</summary>
        interface IStitchingResult
        {
            /// <summary>
            /// A status and a message are kept together, so a reader of the result gets both the
            /// outcome and its explanation from the same config.
            /// </summary>
            StitchingState StitchingStatus { get; set; }
            string StitchingMessage { get; set; }
        }

        /// <summary>One camera head: one input IIQ.</summary>
        class SingleHeadConfig
        {
            public string InputImagePath { get; set; }
            public bool OutputGeneric { get; set; }
            public bool OutputCalibrated { get; set; }
        }

        /// <summary>A compound image: left and right IIQ stitched into one RGB image.</summary>
        class DualHeadConfig : IStitchingResult
        {
            public string LeftInputImagePath { get; set; }
            public string RightInputImagePath { get; set; }
            public GeometricCalibration LeftRGBAustralisCalibration { get; set; }
            public GeometricCalibration RightRGBAustralisCalibration { get; set; }
            public StitchingState StitchingStatus { get; set; }
            public string StitchingMessage { get; set; }
        }

        /// <summary>
        /// An RGB image (compound or single) with its matched NIR image, stacked into three band,
        /// four band and NDVI outputs. Without a right image it is a single RGB head.
        /// </summary>
        class TripleHeadConfig : IStitchingResult
        {
            /// <summary>
            /// Copies the left and right paths and calibrations out of the dual head config. The
            /// right image is marked as expected. The NIR input path, serial number and calibration
            /// are not set here and stay null until something assigns them.
            /// </summary>
            public TripleHeadConfig(DualHeadConfig rgb, ImageJob nir)
            {
                LeftInputImagePath = rgb.LeftInputImagePath;
                RightInputImagePath = rgb.RightInputImagePath;
                LeftRGBAustralisCalibration = rgb.LeftRGBAustralisCalibration;
                RightRGBAustralisCalibration = rgb.RightRGBAustralisCalibration;
                ShouldRightImageExist = true;
                SetNir(nir);
            }

            /// <summary>
            /// Only the RGB path is copied, into the left slot. The right path and both RGB
            /// calibrations stay null, and the right image is marked as not expected.
            /// </summary>
            public TripleHeadConfig(SingleHeadConfig rgb, ImageJob nir)
            {
                LeftInputImagePath = rgb.InputImagePath;
                ShouldRightImageExist = false;
                SetNir(nir);
            }

            /// <summary>
            /// Takes only the NIR image's id and convert config. nir is dereferenced without a null
            /// check, so both constructors need a real NIR image job.
            /// </summary>
            private void SetNir(ImageJob nir)
            {
                NirImageUniqueId = nir.ImageUniqueId;
                NirImageConvertConfig = nir.ConvertConfig;
            }

            public string LeftInputImagePath { get; set; }
            public string RightInputImagePath { get; set; }
            public string NirInputImagePath { get; set; }
            public string NirImageUniqueId { get; set; }
            public string NirCameraSerialNo { get; set; }
            public ConvertConfig NirImageConvertConfig { get; set; }
            /// <summary>
            /// Lets the stitching step tell whether a missing right image is expected (single RGB
            /// head) or a fault (compound RGB).
            /// </summary>
            public bool ShouldRightImageExist { get; set; }
            public GeometricCalibration LeftRGBAustralisCalibration { get; set; }
            public GeometricCalibration RightRGBAustralisCalibration { get; set; }
            public GeometricCalibration NirAustralisCalibration { get; set; }
            public bool OutputRGBStitch { get; set; }
            public bool OutputThreeBand { get; set; }
            public bool OutputFourBand { get; set; }
            public bool OutputNdvi { get; set; }
            public StitchingState StitchingStatus { get; set; }
            public string StitchingMessage { get; set; }
            /// <summary>
            /// Band stacking has its own status and message beside the stitching pair.
            /// IStitchingResult exposes only the stitching pair, so code working through that
            /// interface does not see stacking results.
            /// </summary>
            public StitchingState StackingStatus { get; set; }
            public string StackingMessage { get; set; }
        }

        /// <summary>
        /// The Pana system: a centre RGB image with a left and a right NIR image (either may be
        /// missing, then its id and convert config stay null).
        /// </summary>
        class TripleHeadPanaConfig : IStitchingResult
        {
            /// <summary>
            /// The path comes from rgb, but the id and convert config come from center, so both
            /// must be non-null. leftNir and rightNir go through ?., so either may be null.
            /// </summary>
            public TripleHeadPanaConfig(SingleHeadConfig rgb, ImageJob leftNir, ImageJob rightNir, ImageJob center)
            {
                RgbInputImagePath = rgb.InputImagePath;
                RgbImageUniqueId = center.ImageUniqueId;
                RgbImageConvertConfig = center.ConvertConfig;
                LeftNirImageUniqueId = leftNir?.ImageUniqueId;
                LeftNirImageConvertConfig = leftNir?.ConvertConfig;
                RightNirImageUniqueId = rightNir?.ImageUniqueId;
                RightNirImageConvertConfig = rightNir?.ConvertConfig;
            }

            public string RgbInputImagePath { get; set; }
            public string RgbImageUniqueId { get; set; }
            /// <summary>
            /// None of the three serial numbers, nor the two NIR input paths, is filled by the
            /// constructor; they stay null until assigned.
            /// </summary>
            public string RgbCameraSerialNo { get; set; }
            public ConvertConfig RgbImageConvertConfig { get; set; }
            public string LeftNirInputImagePath { get; set; }
            public string LeftNirImageUniqueId { get; set; }
            public string LeftNirCameraSerialNo { get; set; }
            public ConvertConfig LeftNirImageConvertConfig { get; set; }
            public string RightNirInputImagePath { get; set; }
            public string RightNirImageUniqueId { get; set; }
            public string RightNirCameraSerialNo { get; set; }
            public ConvertConfig RightNirImageConvertConfig { get; set; }
            public bool OutputGeneric { get; set; }
            public bool OutputCalibrated { get; set; }
            public bool OutputThreeBand { get; set; }
            public bool OutputFourBand { get; set; }
            public bool OutputNdvi { get; set; }
            public StitchingState StitchingStatus { get; set; }
            public string StitchingMessage { get; set; }
            public StitchingState StackingStatus { get; set; }
            public string StackingMessage { get; set; }
        }

        string ImageUniqueId { get; }
        ConversionType Type { get; }
        /// <summary>
        /// The only settable member, so the head config can be swapped after the item is built, for
        /// example to a triple head config once a NIR match is known.
        /// </summary>
        Variant4<SingleHeadConfig, DualHeadConfig, TripleHeadConfig, TripleHeadPanaConfig> TypeConfig { get; set; }
        ConvertConfig ConvertConfig { get; }
        TiffConfig TiffConfig { get; }
        JpegConfig JpegConfig { get; }
        ProcessRecipe.FileType OutputType { get; }
        ExportType ExportFormat { get; }
        bool OnlyJpegs { get; }
        bool SplitStitchedImage { get; }
        bool IsCompound { get; }
        string CameraPosition { get; }
        string ImageDestinationPath { get; }
        Dictionary<string, string> Paths { get; }
        bool IsReadyForProcessing { get; }
        bool HasErrorState { get; }
        string ErrorStateMessageLong { get; }

        /// <summary>
        /// These mirror ProcessJob's methods of the same names, at the level of a single image.
        /// Each error or issue call carries a short and a long message; ErrorStateMessageLong
        /// exposes the long one.
        /// </summary>
        void BeginProcessing();
        void EndProcessingWithSuccess();
        void EndProcessingWithError(string messageShort, string messageLong);
        void ContinueProcessingWithIssue(string shortMessage, string longMessage);
        void CancelProcessing();
    }
}
