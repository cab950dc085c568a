/*
 * Plain record of a camera body with its lens focal length in millimetres, its sensor and its
 * angles of view, written and read through its own JSON converter.
 */
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// A camera body with its lens.
    /// </summary>
    [JsonConverter(typeof(HwCameraConfigurationJsonConverter))]
    public class HwCameraConfiguration
    {
        public HwCameraConfiguration()
        {
        }

        /// <summary>
        /// Fov is stored as passed and is not derived from sensor and focalLength, and CameraId
        /// stays null until it is set.
        /// </summary>
        public HwCameraConfiguration(string cameraModel, FieldOfView fov, Sensor sensor, double focalLength)
        {
            CameraModel = cameraModel;
            Fov = fov;
            Sensor = sensor;
            FocalLength = focalLength;
        }

        public string CameraId { get; set; }

        public string CameraModel { get; set; }

        public FieldOfView Fov { get; set; } = new FieldOfView();

        public Sensor Sensor { get; set; } = new Sensor();

        /// <summary>
        /// Focal length in millimetres
        /// </summary>
        public double FocalLength { get; set; }
    }
}
