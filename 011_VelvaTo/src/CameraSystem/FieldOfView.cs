using System;
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem
{
    /// <summary>
    /// Angles of view in degrees of a sensor behind a lens.
    /// </summary>
    [JsonConverter(typeof(FieldOfViewJsonConverter))]
    public class FieldOfView
    {
        public FieldOfView()
        {
        }

        /// <summary>
        /// Each angle is 2·atan(size / 2f) for the sensor's width, height and diagonal.
        /// </summary>
        public FieldOfView(Sensor sensor, double focalLengthMm)
        {
            WidthDegree = Angle(sensor.WidthMm, focalLengthMm);
            HeightDegree = Angle(sensor.HeightMm, focalLengthMm);
            DiagonalDegree = Angle(Math.Sqrt(sensor.WidthMm * sensor.WidthMm + sensor.HeightMm * sensor.HeightMm), focalLengthMm);
        }

        public double WidthDegree { get; set; }

        public double HeightDegree { get; set; }

        public double DiagonalDegree { get; set; }

        private static double Angle(double sizeMm, double focalLengthMm) => 2 * Math.Atan(sizeMm / (2 * focalLengthMm)) * 180 / Math.PI;
    }
}
