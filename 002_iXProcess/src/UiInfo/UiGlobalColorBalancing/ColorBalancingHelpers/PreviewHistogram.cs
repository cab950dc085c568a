/*
 * Builds 256-bin brightness histograms from a BGR image with Emgu CV and draws them as WPF line
 * paths on a Canvas. The extension method counts each channel with one reused DenseHistogram and
 * zeroes bin 0. It then passes the red, green and blue arrays to the array overload. That overload
 * either draws the three channels in their own colors against a shared maximum, or sums them into
 * one black line, with optional 5-wide box smoothing. DrawHistogramLine scales the bins to the
 * canvas's current ActualWidth and ActualHeight. Exceptions in either public method are logged as
 * warnings, not rethrown.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using DalveRix.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
    internal static class PreviewHistogram
    {
        /// <summary>
        /// draw histogram based on Image&lt;Bgr,byte&gt; using DenseHistogram
        /// </summary>
        public static void DrawHistogram(this Canvas canvas, Image<Bgr, byte> image, bool clear = true, bool drawColors = false, bool smooth = true)
        {
            if (image == null || canvas == null)
                return;
            try
            {
                double[] blueHistogramData = new double[256];
                double[] greenHistogramData = new double[256];
                double[] redHistogramData = new double[256];
                float[] blueHist = new float[256];
                float[] greenHist = new float[256];
                float[] redHist = new float[256];
                
                // With 256 bins over [0, 256), each bin is one unit wide, so every byte value
                // 0..255 gets its own bin.
                DenseHistogram hist = new DenseHistogram(256, new RangeF(0.0f, 256.0f));

                // Channels are indexed in Bgr order: 0 is blue, 1 green, 2 red.
                var blueChannel = image[0];
                var greenChannel = image[1];
                var redChannel = image[2];

                // The accumulate flag is true, so the Clear calls between channels keep each
                // channel's counts separate. The last channel is not followed by another
                // Calculate, so it needs no Clear.
                hist.Calculate(new Image<Gray, byte>[] { blueChannel }, true, null);
                hist.CopyTo(blueHist);
                hist.Clear();

                hist.Calculate(new Image<Gray, byte>[] { greenChannel }, true, null);
                hist.CopyTo(greenHist);
                hist.Clear();

                hist.Calculate(new Image<Gray, byte>[] { redChannel }, true, null);
                hist.CopyTo(redHist);

                // Copies the float bins into double arrays, the element type the array overload
                // takes.
                for (int i = 0; i < 256; i++)
                {
                    blueHistogramData[i] = blueHist[i];
                    greenHistogramData[i] = greenHist[i];
                    redHistogramData[i] = redHist[i];
                }

                // Dropping bin 0 leaves out pixels whose channel value is 0, so they cannot set
                // the maximum used for vertical scaling.
                redHistogramData[0] = 0;
                greenHistogramData[0] = 0;
                blueHistogramData[0] = 0;

                // The arrays are passed to the overload as red, green, blue, in that order.
                DrawHistogram(canvas, redHistogramData, greenHistogramData, blueHistogramData, clear, drawColors, smooth);

            }
            catch (Exception ex)
            {
                Logger.LogWarning("DrawHistogram Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// used for custom histogram and not by DenseHistogram
        /// </summary>
        public static void DrawHistogram(Canvas canvas, double[] redHistogram, double[] greenHistogram, double[] blueHistogram, bool clear = true, bool drawColors = false, bool smooth = true)
        {
            try
            {
                // Passing clear as false leaves existing children in place, so several histograms
                // can be overlaid on one canvas.
                if (clear)
                {
                    canvas.Children.Clear();
                }

                if (drawColors)
                {
                    // 분리된 RGB 채널 히스토그램
                    var maxR = redHistogram.Max();
                    var maxG = greenHistogram.Max();
                    var maxB = blueHistogram.Max();
                    // One maximum across all three channels keeps their heights comparable; a
                    // channel with fewer counts draws lower.
                    var max = Math.Max(maxR, Math.Max(maxG, maxB));

                    // The maximum is taken before smoothing, and a box average never exceeds its
                    // inputs' largest value, so smoothed lines stay within the scale.
                    if (smooth)
                    {
                        // smooth 적용
                        int boxSize = 5;
                        redHistogram = SmoothHistogram(redHistogram, boxSize);
                        greenHistogram = SmoothHistogram(greenHistogram, boxSize);
                        blueHistogram = SmoothHistogram(blueHistogram, boxSize);
                    }

                    DrawHistogramLine(canvas, redHistogram, Brushes.Red, max);
                    DrawHistogramLine(canvas, greenHistogram, Brushes.Green, max);
                    DrawHistogramLine(canvas, blueHistogram, Brushes.Blue, max);
                }
                else
                {
                    // 합쳐진 히스토그램
                    double[] combinedHistogram = new double[256];
                    // Each array must have at least 256 entries; a shorter one throws, and the
                    // catch below logs it.
                    for (int i = 0; i < 256; i++)
                    {
                        combinedHistogram[i] = redHistogram[i] + greenHistogram[i] + blueHistogram[i];
                    }
                    var max = combinedHistogram.Max();
                    if (smooth)
                    {
                        // smooth 적용
                        int boxSize = 5;
                        combinedHistogram = SmoothHistogram(combinedHistogram, boxSize);
                    }
                    DrawHistogramLine(canvas, combinedHistogram, Brushes.Black, max);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("DrawHistogram Exception: " + ex.Message);
            }
        }
        private static void DrawHistogramLine(Canvas canvas, double[] histogramData, Brush color, double maxValue)
        {
            double height = canvas.ActualHeight;
            // Horizontal spacing per bin, e.g. a 512-pixel-wide canvas gives 2 pixels per bin.
            double width = canvas.ActualWidth / 256.0;
            double x = 0;
            // The start point at x = 0 uses bin 1, not bin 0. The loop then places bin i at x = i
            // * width, so bin 1 appears at both x = 0 and x = width.
            var y =height- (height * histogramData[1] / maxValue);
            if (y < 0)
            {
                y = 0;
            }

            // Create the path geometry
            
            var pathFigure = new PathFigure();
            pathFigure.StartPoint = new Point(0, y);
            var lineSegments = new PathSegmentCollection();
            for (int i = 1; i < histogramData.Length; i++)
            {
                double value = histogramData[i];

                x = x + width;
                // Screen y grows downward, so the value is inverted. With height 100, a value
                // equal to maxValue maps to y = 0, half of it to 50, and 0 to 100.
                y = height - (height * value / maxValue);

                // Values below zero would fall under the bottom edge; they are logged and clamped
                // to the baseline.
                if (y > height)
                {
                    Logger.LogDebug($"y={y}");
                    y = height;
                }
                if (y < 0)
                {
                    y = 0;
                }
                if (y <= height)
                {
                    var lineSegment = new LineSegment();
                    lineSegment.Point = new Point(x, y);
                    lineSegments.Add(lineSegment);
                }
            }
            // last
            var _lineSegment = new LineSegment();
            // Closes the line with a short 2-pixel horizontal run at the last bin's height.
            _lineSegment.Point = new Point(x + 2, y);
            lineSegments.Add(_lineSegment);
            pathFigure.Segments = lineSegments;
            var pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            var pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            var path = new System.Windows.Shapes.Path();
            path.Stroke = color;
            path.StrokeThickness = 1;
            path.Data = pathGeometry;

            // Each call adds one Path, so drawing three channels adds three children.
            canvas.Children.Add(path);
        }

        /// <summary>
        /// A centered moving average with equal weights. The window keeps the array length, and
        /// indices past either end are clamped to the edge bin.
        /// </summary>
        private static double[] SmoothHistogram(double[] histogram, int boxSize)
        {
            double[] boxFilter = Enumerable.Repeat(1.0 / boxSize, boxSize).ToArray();
            double[] smoothedHistogram = new double[histogram.Length];

            for (int i = 0; i < histogram.Length; i++)
            {
                double sum = 0;

                for (int j = 0; j < boxSize; j++)
                {
                    // For boxSize 5, boxSize / 2 is 2, so the window covers i-2..i+2. At i = 0 the
                    // clamped indices are 0,0,0,1,2, giving (3*h[0] + h[1] + h[2]) / 5.
                    int index = i + j - boxSize / 2;
                    index = Math.Max(index, 0);
                    index = Math.Min(index, histogram.Length - 1);

                    sum += histogram[index] * boxFilter[j];
                }

                smoothedHistogram[i] = sum;
            }

            return smoothedHistogram;
        }

    }
}
