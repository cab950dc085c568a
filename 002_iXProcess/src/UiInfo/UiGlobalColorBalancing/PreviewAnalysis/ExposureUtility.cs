/*
 * Exposure and luminosity helpers for preview analysis. CalculateExposureDeviation turns a
 * centre-weighted luma histogram into a log2 exposure offset. CalculateLuminosityOfMidTones
 * averages gray levels inside a histogram band and falls back to the whole range when the band is
 * sparse. CalculateConvertConfigGain rescales a gain using constants picked from two lookup tables
 * by the gain's log2. ToLinear inverts a piecewise-linear film curve and then a gamma curve. The
 * only shared mutable state is the timestamp that throttles the mid-tone warning.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    static class ExposureUtility
    {
        /// <summary>
        /// returns 0 if we cannot calculate the exposure (mobile)
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static float CalculateExposureDeviation(Image<Bgr, float> image)
        {
            if (image == null)
            {
                return 0;
            }
            try
            {
                int exposureImageWidth = image.Width;
                int exposureImageHeight = image.Height;
                float[] histogram = new float[256];
                float[] xFactors = new float[exposureImageWidth];

                // Each column weight is 1 - ((cos(2πx/w)·0.5+0.5)^3), which is 0 at x=0 and 1 at
                // x=w/2, so columns near the left and right edges count less than central ones.
                // Rows get the same weight below, and each pixel's histogram vote is the product
                // of the two.
                for (int x = 0; x < exposureImageWidth; x++)
                {
                    xFactors[x] = 1f - (float)Math.Pow(Math.Cos((float)x / (float)exposureImageWidth * 2f * (float)Math.PI) * 0.5 + 0.5, 3);
                }

                for (int y = 0; y < exposureImageHeight; y++)
                {
                    float yFactor = 1f - (float)Math.Pow(Math.Cos((float)y / (float)exposureImageHeight * 2f * (float)Math.PI) * 0.5 + 0.5, 3);
                    for (int x = 0; x < exposureImageWidth; x++)
                    {
                        // Luma uses the Rec. 601 weights on the Bgr channels (index 2 is red, 0 is
                        // blue). The sum is truncated to an int bin and capped at 255, so bright
                        // values cannot index past the histogram.
                        int normalScale = (int)(image.Data[y, x, 2] * 0.299f + image.Data[y, x, 1] * 0.587f + image.Data[y, x, 0] * 0.114f);
                        normalScale = normalScale > 255 ? 255 : normalScale; //clamp value
                        histogram[normalScale] += xFactors[x] * yFactor;
                    }
                }

                float total = 0.0f;
                float refValue = 0.0f;
                for (int i = 0; i <= 255; i++)
                {
                    refValue += histogram[i] * i;
                    total += histogram[i];
                }
                // A zero total means no weighted pixel was counted, for example in a
                // one-pixel-wide image whose only column has weight 0, so no mean exists.
                if (total == 0.0)
                {
                    return 0; // invalid file try and continue
                }
                // Trace: a weighted mean of 128 gives (128/255)^1.8 ≈ 0.289, ×255 ≈ 73.7, +0.5 ≈
                // 74.2; then log2(74.2/45.9) ≈ 0.69, and subtracting 0.3 gives about 0.39.
                float cameraSaturation = (float)Math.Pow(refValue / total / 255.0f, 1.8f) * 255.0f + 0.5f;
                float exposureDeviation = (float)(Math.Log(cameraSaturation / 45.9f) / Math.Log(2)) - 0.3f;
                return exposureDeviation;
            }
            catch (Exception e)
            {
                // Any exception is logged as a warning and reported as 0, the same value as the
                // no-data cases above.
                Logger.LogWarning($"CalculateExposureDeviation Exception: {e.Message}");
                return 0;
            }
        }

        public static double CalculateLuminosityOfMidTones(Image<Bgr, float> image, Image<Gray, byte> mask = null, int limitL = 50, int limitH = 150)
        {
            // Converts to an 8-bit image and delegates, so the band limits are always in the 0–255
            // gray-level bins of that histogram.
            return CalculateLuminosityOfMidTones(image.Convert<Bgr, byte>(), mask, limitL, limitH);
        }

        /// <summary>
        /// Static and shared by all calls; records when the mid-tone warning was last logged. It
        /// starts at type initialisation, so the first warning can only appear after 60 seconds
        /// have passed.
        /// </summary>
        private static DateTime _warningTime = DateTime.Now;
        /// <summary>
        /// Average luminosity within the mid-tone limits. If the mid-tone range holds too little luminosity information, the whole range is added as well
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mask"></param>
        /// <param name="limitL"></param>
        /// <param name="limitH"></param>
        /// <returns></returns>
        public static double CalculateLuminosityOfMidTones(Image<Bgr, byte> image, Image<Gray, byte> mask = null, int limitL = 50, int limitH = 150)
        {
            if (image == null)
            {
                return 0;
            }

            Image<Gray, byte> grayImage = image.Convert<Gray, byte>();
            DenseHistogram histogram = new DenseHistogram(256, new RangeF(0f, 255f));
            // With a mask, only the pixels it selects are counted; the gray conversion drops
            // colour before binning.
            histogram.Calculate(new Image<Gray, byte>[] { grayImage }, true, mask);
            float[] histogramValues = new float[256];
            histogram.CopyTo<float>(histogramValues);

            double luminosity = 0;
            int count = 0;
            // Band runs from limitL inclusive to limitH exclusive; with the defaults that is gray
            // levels 50–149.
            for (int i = limitL; i < limitH; i++)
            {
                count += Convert.ToInt32(histogramValues[i]);
                luminosity += histogramValues[i] * i;
            }

            int minimumCount;
            if (mask != null)
            {
                // The minimum is 5% of the mask's full area, or of the image's area, not of its
                // set pixels. For example, a 100×100 mask needs 500 counted pixels even if only
                // part of it is set.
                minimumCount = mask.Size.Width * mask.Size.Height / 20;
            }
            else
            {
                minimumCount = image.Size.Width * image.Size.Height / 20;
            }

            if (count < minimumCount)
            {
                if (DateTime.Now > _warningTime + TimeSpan.FromSeconds(60))
                {
                    _warningTime = DateTime.Now;
                    Logger.LogWarning($"MidTone levels is set to a range where there is no information {count} < {minimumCount}, Limit: {limitL}-{limitH} - we use normal average");
                }

                // The fallback adds the whole histogram on top of the band sums already gathered,
                // so band pixels enter both luminosity and count a second time.
                for (int i = 0; i < 256; i++)
                {
                    count += Convert.ToInt32(histogramValues[i]);
                    luminosity += histogramValues[i] * i;
                }
            }

            luminosity /= count;
            return luminosity;
        }

        /// <summary>
        /// Trace: gain 1 selects the middle table entries, where k2 is 0, so factor stays 1; then
        /// actualGain = -0.14·1 + 1.14 = 1, and 1 is returned. For other gains the factor is
        /// 1/(k1·luminosity − k1/k2).
        /// </summary>
        public static float CalculateConvertConfigGain(double gain, double luminosity)
        {
            GetGainModificationConstants(gain, out double k1, out double k2);
            double factor = 1;
            if (k2 != 0)
            {
                factor = 1 / (k1 * luminosity - k1 / k2);
            }

            gain = factor * gain;
            double levels = -0.14;
            double actualGain = levels * gain + (1 - levels);
            gain /= actualGain;
            return (float)gain;
        }

        private class Point2D
        {
            public double X, Y;
            public Point2D(double x, double y) { X = x; Y = y; }
        }

        /// <summary>
        /// Paired by index with k2Table. Both tables have 21 entries with 0.0 at index 10, the
        /// entry chosen for a gain of 1.
        /// </summary>
        private static double[] k1Table
            = { 0.007407407, 0.006102026, 0.004973392, 0.00394633, 0.003068332, 0.002371242, 0.001720874, 0.001183404, 0.000779849, 0.000455685,
                0.0,
                -0.000378229, -0.000511143, -0.000568246, -0.000669927, -0.000705268, -0.000727431, -0.000755858, -0.000793651, -0.000834934, -0.001038314 };

        private static double[] k2Table
            = { -0.009090909, -0.007187006, -0.005681495, -0.004378284, -0.003318951, -0.002521051, -0.001795977, -0.001217686, -0.000797194, -0.000464576,
                0.0,
                0.000371968, 0.000505894, 0.000569152, 0.000674036, 0.000717669, 0.000748447, 0.000784252, 0.000826105, 0.000869868, 0.001047779 };

        private static void GetGainModificationConstants(double gain, out double k1, out double k2)
        {
            // calculate offset into k tables
            int DN10 = (k1Table.Length - 1) / 2;
            // Index = round(10·log2(gain)) + 10, clamped to 0..20. Gain 2 gives 20, gain 0.5 gives
            // 0, and gain 1.07 gives round(0.976)+10 = 11; gains outside 0.5–2 snap to an end
            // entry.
            int k_offset = (int)Math.Round(10 * Math.Log2(gain)) + DN10;
            k_offset = Math.Max(0, k_offset);
            k_offset = Math.Min(k1Table.Length - 1, k_offset);
            k1 = k1Table[k_offset];
            k2 = k2Table[k_offset];
        }

        /// <summary>
        /// Maps a film-curve output in 0–1 back to a linear value, first through the curve's
        /// inverse and then through the gamma inverse; for example, 1 maps to 1 and then to 1.
        /// </summary>
        public static double ToLinear(double x)
        {
            return InvGammaFunc(InvCalcFilmCurve(x));
        }

        static double InvGammaFunc(double y)
        {
            if (y <= 0.0)
            {
                return 0.0;
            }

            // Below 0.075 the inverse is linear (y/3.8521). Above it, roughly 0.075 is added,
            // divided by 1.075 and squared, which maps 1 to 1.
            if (y < 0.075)
            {
                return y / 3.8521;
            }

            double a = (y - -0.07499999999999996) / 1.075;
            return a * a;
        }

        static double InvCalcFilmCurve(double y)
        {
            double old_x = FilmCurve[0].X;
            double old_y = FilmCurve[0].Y;
            // Walks the points in order and returns the X of an exact Y match. Otherwise it
            // linearly interpolates X inside the first segment whose Y bounds strictly contain y.
            // A y matching no point and no segment, such as one below 0 or above 1, yields 0.
            for (int i = 0; i < FilmCurve.Length; i++)
            {
                double x = FilmCurve[i].X;
                double _y = FilmCurve[i].Y;

                if (_y == y)
                {
                    return x;
                }

                if (y > old_y && y < _y)
                {
                    double dx = x - old_x;
                    double dy = _y - old_y;
                    return dx / dy * (y - old_y) + old_x;
                }

                old_x = x;
                old_y = _y;
            }
            return 0;
        }

        /// <summary>
        /// Points rise in both X and Y, which the inverse search relies on to find a single
        /// segment; the ends are (0,0) and (1,1).
        /// </summary>
        private static readonly Point2D[] FilmCurve = {
                new Point2D(0, 0),
                new Point2D(0.02850877121090889, 0.037590816617012024),
                new Point2D(0.0767543837428093, 0.1416187584400177),
                new Point2D(0.12280701845884323, 0.2560279071331024),
                new Point2D(0.22587719559669495, 0.4813966453075409),
                new Point2D(0.4780701696872711, 0.7993677258491516),
                new Point2D(0.609649121761322, 0.8849942088127136),
                new Point2D(0.7412280440330505, 0.9399111270904541),
                new Point2D(0.8486841917037964, 0.9700526595115662),
                new Point2D(1, 1),
            };
    }
}
