// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): the TIFF/JPEG writing settings and
// the result codes of the stitching and stacking engines, as the export code reads and sets them.
namespace P1.ImageSdk
{
    public enum TiffTileSize { NoTiling, Tile256, Tile512, Tile1024, Tile2048 }

    public enum TiffCompression { None, LZW, ZIP }

    /// <summary>Settings shared by the TIFF and JPEG writers.</summary>
    public class CommonConfig
    {
        public OrientationMode rotateBitmapImage = OrientationMode.Identity;
        public bool generateNewPreview;
        /// <summary>Focal length written into the output's metadata; 0 keeps the camera's.</summary>
        public double overWriteOutputFocalLength;
    }

    public class TiffConfig
    {
        public CommonConfig commonConfig = new();
        public TiffTileSize tileSize = TiffTileSize.NoTiling;
        public TiffCompression compression = TiffCompression.None;
        public bool writeMetaDataForMultiHeadImage;
    }

    public class JpegConfig
    {
        public CommonConfig commonConfig = new();
        public int quality = 80;
    }

    /// <summary>Outcome of the last stitching run; OK until a run says otherwise.</summary>
    public enum StitcherResult
    {
        OK, OKWARNING_FINE_CALIBRATION, CalibrationModified, CalibrationApproximated, REDUCED_ACCURACY,
        REUSED_LAST_FINE_CALIBRATION, ERROR, FAILED, I_CHECK_FAILED, INCONSISTENT_RESULTS, INSUFFICIENT_TIE_POINTS,
        NO_ACCURACY, INVALID_FINE_DEVICE_MODE, NOT_ENOUGH_FINE_POINTS, NO_OUTLIER_DETECTION, ERR_COULD_NO_NEW_CALIBRATE
    }

    /// <summary>Outcome of the last stacking run; OK until a run says otherwise.</summary>
    public enum StackerResult
    {
        OK, OKWARNING_FINE_CALIBRATION, CalibrationModified, CalibrationApproximated, REDUCED_ACCURACY,
        REUSED_LAST_FINE_CALIBRATION, ERROR, FAILED, I_CHECK_FAILED, INCONSISTENT_RESULTS, INSUFFICIENT_TIE_POINTS,
        NO_ACCURACY, INVALID_FINE_DEVICE_MODE, NOT_ENOUGH_FINE_POINTS, NO_OUTLIER_DETECTION, ERR_COULD_NO_NEW_CALIBRATE
    }

    /// <summary>The cameras of the Pana system, as its stacking is told which one an image is from.</summary>
    public enum PasPanaCamera { NO_POSITION, LEFT2, LEFT1, NADIR, RIGHT1, RIGHT2 }

    /// <summary>The band-stacking engine; the stand-in has run nothing, so its last result is OK.</summary>
    public partial class Stacking : System.IDisposable
    {
        protected StackerResult LastResult { get; set; } = StackerResult.OK;

        public StackerResult GetLastResult() => LastResult;

        public void Dispose()
        {
        }
    }
}
