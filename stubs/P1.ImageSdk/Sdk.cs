// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk, also imported as GARTARO.ImageSdk):
// SDK information and the folder of sensor profiles.
using System;

namespace P1.ImageSdk
{
    public static class Sdk
    {
        public static string SensorProfilesLocation { get; private set; }

        public static Version GetVersion() => typeof(Sdk).Assembly.GetName().Version;

        public static string GetBuildHash() => string.Empty;

        public static void SetSensorProfilesLocation(string path) => SensorProfilesLocation = path;

        public enum Architecture { CPU, GPU }

        public enum LogMessageLevel { Error, Warning, Info, Trace }

        public static Architecture CurrentArchitecture { get; private set; } = Architecture.CPU;

        public static Action<LogMessageLevel, string> LoggingHandler { get; private set; }

        /// <summary>The stand-in needs no set-up.</summary>
        public static void Initalize()
        {
        }

        public static string GetBuildDate() =>
            System.IO.File.GetLastWriteTimeUtc(typeof(Sdk).Assembly.Location).ToString("yyyy-MM-dd");

        /// <summary>The stand-in converts on the CPU only.</summary>
        public static bool IsCudaSupported(out string text)
        {
            text = "The image SDK stand-in has no CUDA path.";
            return false;
        }

        public static void SetArchitecture(Architecture architecture) => CurrentArchitecture = architecture;

        public static void SetLoggingHandler(Action<LogMessageLevel, string> handler) => LoggingHandler = handler;
    }

    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    public struct Rect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct Point2D
    {
        public double x;
        public double y;

        public Point2D(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public enum BitmapFormat { Bgr24, Grey16, RGB48, Gray_8, Format24Bpp, Format48Bpp, Format32bppArgb }

    public enum WhiteBalanceMode { Neutral }

    public enum DualExposureOutput { Average }

    public enum TagId { ImageUniqueId, DateTimeOriginal, SerialNumber, XmpPacket }

    public enum HistogramStage { HISTOGRAM_AFTER_CONVERT_WITH_WHITEBALANCE }

    /// <summary>
    /// Output orientations; the upper-case names are the forms the IIQ list export writes per
    /// camera head (kept as their own values, since the stand-in turns no pixels).
    /// </summary>
    public enum OrientationMode { Identity, None, Normal, Horizontal, Rotate90, Rotate180, Rotate270, Rotate90CCW, Rotate180CCW, Rotate270CCW, Flip, Exif, Ignore,
        NONE, ROTATE_180, AUTO, ROTATE_180_COUNTERCLOCKWISE_90 }

    /// <summary>Sensor rotation in degrees; the RotationN names are the same values.</summary>
    public enum RawRotationAngle
    {
        Zero = 0, CW90 = 90, CW180 = 180, CW270 = 270,
        Rotation0 = Zero, Rotation90 = CW90, Rotation180 = CW180, Rotation270 = CW270
    }

    /// <summary>A histogram of a converted image: per channel, the count in each bin; the stand-in computes none.</summary>
    public class Histogram
    {
        private readonly int[][] _channels;

        public Histogram(int[][] channels) => _channels = channels;

        public int NumChannel => _channels.Length;
        public int BinSize => _channels.Length == 0 ? 0 : _channels[0].Length;

        /// <summary>The bins of one channel, or null for a channel the histogram lacks.</summary>
        public int[] GetDataChannel(int channel) => channel < _channels.Length ? _channels[channel] : null;
    }

    public class ImageTag
    {
        public ImageTag(string value) => StringValue = value;

        public string StringValue { get; }
    }

    /// <summary>A colour or per-channel value (levels, gains).</summary>
    public struct Color
    {
        public Color(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
    }

    public enum PolynomialTransformStage { None, EndPipeline }
}
