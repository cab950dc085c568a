// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): geometric correction settings and
// the stitching and band-stacking calls of the export. The stand-in computes nothing from pixels:
// a stitched image is a blank image as wide as both halves, stacking gives blank band images of the
// colour image's size, no fine calibration is found and no overlap gain is measured.
using System;

namespace P1.ImageSdk
{
    public enum GeometricCorrectionMethod { Rgb, Undistort }

    /// <summary>A camera's geometric correction: its principal distance c and its H term.</summary>
    public class GeometricCorrection
    {
        public double c;
        public double h;

        public GeometricCorrection Clone() => (GeometricCorrection)MemberwiseClone();
    }

    public class StitchingMetrics
    {
    }

    /// <summary>The band images a stacking run is asked for (has*) and gives (the bitmaps).</summary>
    public class StackingOutput
    {
        public bool hasIrgBitmap;
        public bool hasRgbiBitmap;
        public bool hasNdviBitmap;
        public IBitmapImage IrgBitmap;
        public IBitmapImage RgbiBitmap;
        public IBitmapImage NdviBitmap;

        internal void Fill(IBitmapImage rgb)
        {
            if (rgb == null) return;
            if (hasIrgBitmap) IrgBitmap = new BitmapImage(rgb.Width, rgb.Height, BitmapFormat.Bgr24, new Rect());
            if (hasRgbiBitmap) RgbiBitmap = new BitmapImage(rgb.Width, rgb.Height, BitmapFormat.Bgr24, new Rect());
            if (hasNdviBitmap) NdviBitmap = new BitmapImage(rgb.Width, rgb.Height, BitmapFormat.Bgr24, new Rect());
        }
    }

    public partial class Stitching
    {
        private byte[] _fineCalibration;

        public void SetFineCalibration(byte[] calibration) => _fineCalibration = calibration;

        /// <summary>The calibration set before, if any: the stand-in finds no new one.</summary>
        public byte[] GetFineCalibration() => _fineCalibration;

        /// <summary>No overlap is measured, so the gains stay as given (0: no correction).</summary>
        public void CalculateGainForPas280Overlap(RawImage left, RawImage right, ref double leftGain, ref double rightGain)
        {
        }

        public HugeBitmapImage DoStitching(RawImage leftIiq, IBitmapImage leftBitmap, ConvertConfig leftConfig,
            RawImage rightIiq, IBitmapImage rightBitmap, ConvertConfig rightConfig, ref StitchingMetrics metrics, ref double outputFocalLength) =>
            Stitch(leftBitmap, rightBitmap);

        public HugeBitmapImage DoStitching(RawImage leftIiq, IBitmapImage leftBitmap, RawImage rightIiq, IBitmapImage rightBitmap,
            ref StitchingMetrics metrics, ref double outputFocalLength) =>
            Stitch(leftBitmap, rightBitmap);

        public HugeBitmapImage DoPasPanaStitching(RawImage leftIiq, IBitmapImage leftBitmap, ConvertConfig leftConfig,
            RawImage rightIiq, IBitmapImage rightBitmap, ConvertConfig rightConfig, bool levelling,
            ref StitchingMetrics metrics, ref double outputFocalLength) =>
            Stitch(leftBitmap, rightBitmap);

        private static HugeBitmapImage Stitch(IBitmapImage left, IBitmapImage right) =>
            new HugeBitmapImage(left.Width + right.Width, Math.Max(left.Height, right.Height), BitmapFormat.Bgr24, new Rect());
    }

    public partial class Stacking
    {
        private byte[] _fineCalibration;

        public void SetFineCalibration(byte[] calibration) => _fineCalibration = calibration;

        /// <summary>The calibration set before, if any: the stand-in finds no new one.</summary>
        public byte[] GetFineCalibration() => _fineCalibration;

        public void DoStacking(RawImage rgbIiq, IBitmapImage rgbBitmap, double focalLength, RawImage nirIiq, IBitmapImage nirBitmap,
            ConvertConfig nirConfig, StackingOutput output) => output.Fill(rgbBitmap);

        public void DoStacking(IBitmapImage rgbBitmap, GeometricCorrection rgbCorrection, IBitmapImage nirBitmap,
            GeometricCorrection nirCorrection, StackingOutput output) => output.Fill(rgbBitmap);

        public void DoPasPanaStacking(RawImage rgbIiq, IBitmapImage rgbBitmap, ConvertConfig rgbConfig, RawImage nirIiq,
            IBitmapImage nirBitmap, ConvertConfig nirConfig, PasPanaCamera camera, StackingOutput output, ref double focalLength) =>
            output.Fill(rgbBitmap);
    }
}
