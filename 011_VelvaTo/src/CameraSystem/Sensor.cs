/*
 * Holds a sensor's size in millimetres, its pixel counts and its pixel pitch in micrometres;
 * FieldOfView derives its angles from WidthMm and HeightMm.
 */
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// Sensor geometry of a camera body.
    /// </summary>
    [JsonConverter(typeof(SensorJsonConverter))]
    public class Sensor
    {
        public Sensor()
        {
        }

        /// <summary>
        /// Values are stored unchecked: 6000 pixels at 3.76 µm give 22.56 mm, yet any WidthMm is
        /// kept.
        /// </summary>
        public Sensor(double pixelSizeUm, double widthMm, double heightMm, int pixelsWidth, int pixelsHeight)
        {
            PixelSizeUm = pixelSizeUm;
            WidthMm = widthMm;
            HeightMm = heightMm;
            PixelsWidth = pixelsWidth;
            PixelsHeight = pixelsHeight;
        }

        public double PixelSizeUm { get; set; }

        public double WidthMm { get; set; }

        public double HeightMm { get; set; }

        public int PixelsWidth { get; set; }

        public int PixelsHeight { get; set; }
    }
}
