namespace iXProcess.Calibrations
{
    /// <summary>
    /// Geometric (Australis) calibration of one camera: focal length, pixel size, principal point,
    /// radial (K), decentering (P) and affinity (B) terms, and the sensor orientation in degrees.
    /// </summary>
    public class GeometricCalibration
    {
        public string SerialNumber { get; set; }
        public double FocalLength { get; set; }
        public double PixelSize { get; set; }
        public double XP { get; set; }
        public double YP { get; set; }
        public double K1 { get; set; }
        public double K2 { get; set; }
        public double K3 { get; set; }
        public double P1 { get; set; }
        public double P2 { get; set; }
        public double B1 { get; set; }
        public double B2 { get; set; }
        public int Orientation { get; set; }

        /// <summary>
        /// The image SDK's correction from this calibration: its principal distance c is the
        /// focal length and its h the pixel size (as an image's own Australis C and H, which the
        /// converters read as focal length and pixel size). A missing calibration gives none.
        /// </summary>
        public static implicit operator P1.ImageSdk.GeometricCorrection(GeometricCalibration calibration) =>
            calibration == null ? null : new P1.ImageSdk.GeometricCorrection { c = calibration.FocalLength, h = calibration.PixelSize };
    }
}
