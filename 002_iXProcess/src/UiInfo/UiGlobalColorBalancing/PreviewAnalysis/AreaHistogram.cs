namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using System;
    using System.Drawing;
    using System.Linq;
    using Emgu.CV;
    using Emgu.CV.Structure;
    using global::iXProcess.Project;
    using DalveRix.Logging;

    //===============================================================================================
    // Calculate the ColorBalancing DeHaze parameters.
    // Return a double[3,2] with 
    //    [Red|Green|Blue]
    //       low (black point)
    //       high (white point)
    //===============================================================================================

    /// <summary>
    /// Class to create and manage an area histogram for the purpose of calculating the color
    /// balance Dehaze Parameters.
    /// </summary>
    internal class AreaHistogram
    {
        /// <summary>
        /// Keep track of how many images are in the histogram.
        /// This won't be the same as the noOfImages in the preview list since there
        /// can be images not in the sensor configuration or in the set of images used for
        /// processing.  We need to know this to gauge how many pixels are in the histogram
        /// so we can calculate percentages.
        /// </summary>
        private int _noOfImagesInPreviewHistogram = 0;

        /// <summary>
        /// Keep track of how many pixels are in the histogram.  Assume all the images are
        /// the same size, and get this from the first image.  It is only used for
        /// calculating percentages.
        /// </summary>
        private int _noOfPixelsInImages = 0;

        /// <summary>
        /// Create an instance.
        /// </summary>
        public AreaHistogram()
        {
        }

        /// <summary>
        /// This is a sum up of pixel values -used when constructing the histogram
        /// </summary>
        private double[] _areaHistogramR = new double[256];
        /// <summary>
        /// Each array has one bin per 8-bit level, 0 to 255, and sums counts over every image
        /// added.
        /// </summary>
        private double[] _areaHistogramG = new double[256];
        private double[] _areaHistogramB = new double[256];

        /// <summary>
        /// The red histogram.
        /// </summary>
        public double[] HistogramRed
        { get { return _areaHistogramR; }}

        /// <summary>
        /// The green histogram.
        /// </summary>
        public double[] HistogramGreen
        { get { return _areaHistogramG; } }

        /// <summary>
        /// The blue histogram.
        /// </summary>
        public double[] HistogramBlue
        { get { return _areaHistogramB; } }

        /// <summary>
        /// Add a new image to the histogram.
        /// </summary>
        /// <param name="image">The image to add to the histogram.</param>
        /// <param name="lowNoiseThreshold">The low noise threshold, percentage of pixels to ignore.</param>
        /// <param name="highNoiseThreshold">The high noise threshold, percentage of pixels to ignore.</param>
        /// <remarks>The noise threshold is a percentage and is computed in the macro actual necessary
        /// ignored pixels by multiplying the percent value by the number of pixels in the image.</remarks>
        public void AddToHistogram(Image<Bgr, float> image, double lowNoiseThreshold = 0, double highNoiseThreshold = 0)
        {
            try
            {
                // Thresholds are given for a 640x480 image and scaled by area; a 1280x960 preview
                // gives a multiplier of 4, so a threshold of 5 becomes 20.
                double noiseMultiplier = image.Size.Width * image.Size.Height / 307_200.0; // it is based on a 640x480 img
                lowNoiseThreshold = Math.Round(lowNoiseThreshold * noiseMultiplier);
                highNoiseThreshold = Math.Round(highNoiseThreshold * noiseMultiplier);

                // The pixel count comes from the first image only; all later images are assumed to
                // be the same size.
                if (_noOfPixelsInImages == 0) 
                { 
                    _noOfPixelsInImages = image.Size.Width * image.Size.Height; 
                }

                float[] vector_R = new float[256];
                float[] vector_G = new float[256];
                float[] vector_B = new float[256];

                // Emgu images are in BGR order, so channel 0 is blue and channel 2 is red.
                Image<Gray, float> imgB = image[0];
                Image<Gray, float> imgG = image[1];
                Image<Gray, float> imgR = image[2];

                var denseHistogram = new DenseHistogram(256, new RangeF(0, 255));

                // Channel 0 (blue) goes to vector_B and channel 2 (red) to vector_R.
                denseHistogram.Calculate (new[] { imgB }, true, null);
                ((Mat)denseHistogram).CopyTo (vector_B);
                // The histogram is reused, so it must be cleared before the next channel or counts
                // would accumulate across channels.
                denseHistogram.Clear();
                denseHistogram.Calculate (new[] { imgG }, true, null);
                ((Mat)denseHistogram).CopyTo (vector_G);
                denseHistogram.Clear();
                denseHistogram.Calculate(new[] { imgR }, true, null);
                ((Mat)denseHistogram).CopyTo (vector_R);

                // Bin 0 is never added, so pure black pixels never count toward the black point.
                for (int i = 1; i < 128; i++)
                {
                    // A bin below the noise threshold is dropped completely, not reduced, so
                    // sparse levels do not move the black point.
                    if (vector_R[i] >= lowNoiseThreshold)
                    _areaHistogramR[i] += vector_R[i];
                    if (vector_G[i] >= lowNoiseThreshold)
                    _areaHistogramG[i] += vector_G[i];
                    if (vector_B[i] >= lowNoiseThreshold)
                    _areaHistogramB[i] += vector_B[i];
                }

                // The upper half of the range uses the white-point noise threshold instead.
                for (int i = 128; i < 256; i++)
                {
                    if (vector_R[i] >= highNoiseThreshold)
                    _areaHistogramR[i] += vector_R[i];
                    if (vector_G[i] >= highNoiseThreshold)
                    _areaHistogramG[i] += vector_G[i];
                    if (vector_B[i] >= highNoiseThreshold)
                    _areaHistogramB[i] += vector_B[i];
                }

                // The image count rises only when no exception was thrown, so a failed image does
                // not inflate the pixel total.
                _noOfImagesInPreviewHistogram++;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so one bad preview does not stop the histogram.
                Logger.LogWarning($"AddToHistogram Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Calculate the de-haze parameters based on an accumulated histogram of all the images.
        /// </summary>
        /// <param name="lowThreshold">Black point threshold</param>
        /// <param name="highThreshold">White point threshold</param>
        /// <param name="redAmount">Remove red in percentage</param>
        /// <param name="greenAmount">Remove green in percentage</param>
        /// <param name="blueAmount">Remove blue in percentage</param>
        /// <param name="lowPerColorAmount">Minor individual color adjustment to black point</param>
        /// <param name="highPerColorAmount">Minor individual color adjustment to white point</param>
        /// <param name="backoff">How many pixel intensity values to back off relative to the calculated black / white point</param>
        /// <returns>Low and high levels for each color channel (R=0 G=1 B=2 Low=0 High=1)</returns>
        public double[,] GetDeHazeParameters (double lowThreshold, double highThreshold, double redAmount, double greenAmount, double blueAmount,  double lowPerColorAmount=0, double highPerColorAmount=0, int backoff=4)
        {
            // initial normalize
            lowThreshold = Math.Max (lowThreshold, 0.0);
            // All inputs are clamped to 0..1, so percentages above 100 behave as 100.
            lowThreshold = Math.Min (lowThreshold, 1.0);
            highThreshold = Math.Max (highThreshold, 0.0);
            highThreshold = Math.Min (highThreshold, 1.0);
            redAmount = Math.Max (redAmount, 0.0);
            redAmount = Math.Min (redAmount, 1.0);
            greenAmount = Math.Max (greenAmount, 0.0);
            greenAmount = Math.Min (greenAmount, 1.0);
            blueAmount = Math.Max (blueAmount, 0.0);
            blueAmount = Math.Min (blueAmount, 1.0);
            lowPerColorAmount = Math.Max (lowPerColorAmount, 0.0);
            lowPerColorAmount = Math.Min (lowPerColorAmount, 1.0);
            highPerColorAmount = Math.Max (highPerColorAmount, 0.0);
            highPerColorAmount = Math.Min (highPerColorAmount, 1.0);
            // Entries not set by a loop remain 0 when no bin reaches its threshold.
            double[,] output = new double[3, 2];

            // the histogram pixels includes a magic factor of 
            // #imagePixels * #imagesInHistogram
            double totalPixelHistogramSum = (double)_noOfPixelsInImages * _noOfImagesInPreviewHistogram;

            // Low/High threshold are stated in %
            // both thresholds include a magic factor 0.2/0.4 (20%/40%) which essentially lets a client assume
            // that 20% of each red/green/blue image is black/white. This puts the 'black/white' point been equal to the
            // highlights/shadows in older versions of DaVinci.
            double lowTs = lowThreshold * totalPixelHistogramSum * 0.002;
            // With 10 images of 307,200 pixels and a low threshold of 0.5, lowTs = 0.5 x 3,072,000
            // x 0.002 = 3,072 pixels.
            double highTs = highThreshold * totalPixelHistogramSum * 0.004;

            // Look for values exceeding the passed in thresholds.
            double color_thr = 0;
            // The black point is the first level whose running total from the dark end reaches
            // lowTs; a zero threshold stops at level 0.
            for (int i = 0; i < _areaHistogramR.Length; i++) // should be 256
            {
                color_thr += _areaHistogramR[i];
                if (color_thr >= lowTs) 
                { 
                    output[0, 0] = i; 
                    break; 
                }
            }

            // Run thru the distribution but in reverse picking out the white point
            color_thr = 0;
            // The white point is stored as a distance from 255, not as a level: stopping at level
            // 250 stores 5.
            for (int i = _areaHistogramR.Length - 1; i >= 0; i--)
            {
                color_thr += _areaHistogramR[i];
                if (color_thr >= highTs) 
                { 
                    // An empty histogram with a nonzero threshold never reaches it, so the value
                    // stays 0.
                    output[0, 1] = _areaHistogramR.Length - 1 - i; 
                    break; 
                }
            }

            // Green repeats the red search with the same thresholds.
            color_thr = 0;
            for (int i = 0; i < _areaHistogramG.Length; i++)
            {
                color_thr += _areaHistogramG[i];
                if (color_thr >= lowTs) 
                { 
                    output[1, 0] = i; 
                    break; 
                }
            }

            color_thr = 0;
            for (int i = _areaHistogramG.Length - 1; i >= 0; i--)
            {
                color_thr += _areaHistogramG[i];
                if (color_thr >= highTs) 
                { 
                    output[1, 1] = _areaHistogramG.Length - 1 - i; 
                    break; 
                }
            }

            // Blue repeats the red search with the same thresholds.
            color_thr = 0;
            for (int i = 0; i < _areaHistogramB.Length; i++)
            {
                color_thr += _areaHistogramB[i];
                if (color_thr >= lowTs) 
                { 
                    output[2, 0] = i; 
                    break; 
                }
            }

            color_thr = 0;
            for (int i = _areaHistogramB.Length - 1; i >= 0; i--)
            {
                color_thr += _areaHistogramB[i];
                if (color_thr >= highTs) 
                { 
                    output[2, 1] = _areaHistogramB.Length - 1 - i; 
                    break; 
                }
            }

            // back off to increase luminosity (lowers the black point and raise the white point)
            for (int i = 0; i < 3; i++)
            {
                // Backoff moves both values toward 0, lowering the black point and lowering the
                // white point's distance from 255; neither goes below 0.
                output[i, 0] = Math.Max(output[i, 0] - backoff, 0.0);
                output[i, 1] = Math.Max(output[i, 1] - backoff, 0.0);
            }

            // Make additional adjustments done on an individual color basis
            int[] lowValues = new int[] { (int)output[0, 0], (int)output[1, 0], (int)output[2, 0] };
            int[] highValues = new int[] { (int)output[0, 1], (int)output[1, 1], (int)output[2, 1] };
            // The lowest of the three channels is the shared base; per-channel amounts scale only
            // the difference above it.
            int lowestValue = lowValues.Min();
            int lowestHighValue = highValues.Min();
            for (int i = 0; i < 3; i++)
            {
                // With black points 10, 14, 20 and an amount of 0.5, the results are 10, 12 and
                // 15; an amount of 0 makes all three 10.
                output[i, 0] = lowestValue + Convert.ToInt32((output[i, 0] - lowestValue) * lowPerColorAmount);
                output[i, 1] = lowestHighValue + Convert.ToInt32((output[i, 1] - lowestHighValue) * highPerColorAmount);
            }

            // Let user set additional color adjustments.
            output[0, 0] = Convert.ToInt32(output[0, 0] * redAmount);
            output[1, 0] = Convert.ToInt32(output[1, 0] * greenAmount);
            output[2, 0] = Convert.ToInt32(output[2, 0] * blueAmount);

            return output;
        }
    }
}
