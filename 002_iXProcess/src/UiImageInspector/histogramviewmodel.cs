/*
 * Turns per-bin pixel counts into WPF path segments for a histogram graph with a grey curve and
 * red, green and blue curves, plus a fixed grid of lines. The public update methods copy the
 * counts into unsigned arrays and pass them through NormalizeHistogram, which folds the edge bins
 * and scales around the mean. They then apply Smooth, a five-tap filter, and finally the uint
 * Update overload, which maps each bin to a point in the unit square. The combined Update uses one
 * maximum for all four curves so they share a vertical scale, while the per-channel methods each
 * use their own maximum. Each update replaces the collection property and raises a property change
 * so bound views redraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;

namespace iXProcess.UiImageInspector
{
    public class HistogramViewModel : Screen
    {
        /// <summary>
        /// Grey curve segments: x runs from 0 to 1 across the bins, and y is each value divided by
        /// the maximum used to build the curve.
        /// </summary>
        public PathSegmentCollection Points { get; private set; } = new PathSegmentCollection();
        /// <summary>
        /// The channel collections are set to null by the single-array Update, which is why other
        /// methods clear them with the null-conditional operator.
        /// </summary>
        public PathSegmentCollection PointsRed { get; private set; } = new PathSegmentCollection();
        public PathSegmentCollection PointsGreen { get; private set; } = new PathSegmentCollection();
        public PathSegmentCollection PointsBlue { get; private set; } = new PathSegmentCollection();

        /// <summary>
        /// Six grid lines, filled once in the constructor.
        /// </summary>
        public ObservableCollection<LineItem> LinesItem { get; set; } = new ObservableCollection<LineItem>();


        /// <summary>
        /// Each list needs at least five entries: indexes 0 and 4 are the outer bounds and 1 to 3
        /// the inner grid positions. If either list is null, no lines are added.
        /// </summary>
        public HistogramViewModel(List<double> linePointsX, List<double> linePointsY)
        {
            // Add Lines to Histogram Graph
            if (linePointsX != null && linePointsY != null)
            {
                // Vertical lines at the three inner x positions, each spanning the full height
                // from Y[0] to Y[4].
                LinesItem.Add(new LineItem() { X1 = linePointsX[1], Y1 = linePointsY[0], X2 = linePointsX[1], Y2 = linePointsY[4] }); // Line Left
                LinesItem.Add(new LineItem() { X1 = linePointsX[2], Y1 = linePointsY[0], X2 = linePointsX[2], Y2 = linePointsY[4] }); // Line Mid
                LinesItem.Add(new LineItem() { X1 = linePointsX[3], Y1 = linePointsY[0], X2 = linePointsX[3], Y2 = linePointsY[4] }); // Line Right

                // Horizontal lines at the three inner y positions, each spanning the full width
                // from X[0] to X[4].
                LinesItem.Add(new LineItem() { X1 = linePointsX[0], Y1 = linePointsY[1], X2 = linePointsX[4], Y2 = linePointsY[1] }); // Line Top
                LinesItem.Add(new LineItem() { X1 = linePointsX[0], Y1 = linePointsY[2], X2 = linePointsX[4], Y2 = linePointsY[2] }); // Line Mid
                LinesItem.Add(new LineItem() { X1 = linePointsX[0], Y1 = linePointsY[3], X2 = linePointsX[4], Y2 = linePointsY[3] }); // Line Bottom

                NotifyOfPropertyChange(() => LinesItem);
            }
        }

        /// <summary>
        /// Draws one curve from raw counts scaled by their own maximum, without folding or
        /// smoothing, and drops all three channel curves.
        /// </summary>
        public void Update(int[] data)
        {
            uint[] originalHistogram = new uint[data.Length];
            data.CopyTo(originalHistogram, 0);

            Points = Update(originalHistogram, data.Max());
            PointsRed = null;
            PointsGreen = null;
            PointsBlue = null;

            NotifyOfPropertyChange("Points");
            NotifyOfPropertyChange("PointsRed");
            NotifyOfPropertyChange("PointsGreen");
            NotifyOfPropertyChange("PointsBlue");
        }

        /// <summary>
        /// All four curves go through the same maxY so their heights compare directly. maxY is
        /// recomputed after normalization and again after smoothing because both steps change the
        /// values.
        /// </summary>
        public void Update(int[] red, int[] green, int[] blue)
        {
            // The bin count is the shortest of the three input lengths.
            int noOfBins = Math.Min(Math.Min(red.Length, green.Length), blue.Length);
            int[] greyHisto = CreateGrey(red, green, blue);
            uint[] histogram = new uint[noOfBins];
            uint[] redHist = new uint[noOfBins];
            uint[] greenHist = new uint[noOfBins];
            uint[] blueHist = new uint[noOfBins];

            red.CopyTo(redHist, 0);
            green.CopyTo(greenHist, 0);
            blue.CopyTo(blueHist, 0);

            greyHisto.CopyTo(histogram, 0);

            // Largest raw value across grey and all channels; for example, grey 600 with channel
            // maxima 500, 900 and 300 gives 900.
            var maxY = new uint[] { histogram.Max(), redHist.Max(), greenHist.Max(), blueHist.Max() }.Max();

            // normalize histogram values and limit overflows
            histogram = NormalizeHistogram(histogram, (uint)histogram.Length, maxY);
            redHist = NormalizeHistogram(redHist, (uint)redHist.Length, maxY);
            greenHist = NormalizeHistogram(greenHist, (uint)greenHist.Length, maxY);
            blueHist = NormalizeHistogram(blueHist, (uint)blueHist.Length, maxY);

            // refresh maxY
            maxY = new uint[] { histogram.Max(), redHist.Max(), greenHist.Max(), blueHist.Max() }.Max();

            // Smoothing clamps each bin to maxY, which at this point is the largest normalized
            // value over all four curves.
            histogram = Smooth(histogram, maxY);
            redHist = Smooth(redHist, maxY);
            greenHist = Smooth(greenHist, maxY);
            blueHist = Smooth(blueHist, maxY);

            // refresh maxY
            maxY = new uint[] { histogram.Max(), redHist.Max(), greenHist.Max(), blueHist.Max() }.Max();

            // draw the curves
            Points.Clear();
            PointsRed?.Clear();
            PointsGreen?.Clear();
            PointsBlue?.Clear();

            // Each curve gets a new collection, and the notifications below tell bindings to pick
            // up the new instances.
            Points = Update(histogram, (int)maxY);
            PointsRed = Update(redHist, (int)maxY);
            PointsGreen = Update(greenHist, (int)maxY);
            PointsBlue = Update(blueHist, (int)maxY);

            NotifyOfPropertyChange("Points");
            NotifyOfPropertyChange("PointsRed");
            NotifyOfPropertyChange("PointsGreen");
            NotifyOfPropertyChange("PointsBlue");
        }

        /// <summary>
        /// Redraws only the grey curve from the channel counts, scaled by its own maximum instead
        /// of one shared with the channels.
        /// </summary>
        public void UpdateLuma(int[] red, int[] green, int[] blue)
        {
            int noOfBins = Math.Min(Math.Min(red.Length, green.Length), blue.Length);
            int[] greyHisto = CreateGrey(red, green, blue);
            uint[] histogram = new uint[noOfBins];
            greyHisto.CopyTo(histogram, 0);
            // normalize histogram values and limit overflows
            histogram = NormalizeHistogram(histogram, (uint)histogram.Length, histogram.Max());

            histogram = Smooth(histogram, histogram.Max());


            // draw the curves
            Points.Clear();

            Points = Update(histogram, (int)histogram.Max());

            NotifyOfPropertyChange("Points");
        }

        /// <summary>
        /// Redraws only the red curve, normalized and smoothed against red's own maximum;
        /// UpdateGreen and UpdateBlue below follow the same steps.
        /// </summary>
        public void UpdateRed(int[] red)
        {
            uint[] histogramRed = new uint[red.Length];
            red.CopyTo(histogramRed, 0);
            // normalize histogram values and limit overflows
            histogramRed = NormalizeHistogram(histogramRed, (uint)histogramRed.Length, histogramRed.Max());

            histogramRed = Smooth(histogramRed, histogramRed.Max());

            PointsRed?.Clear();

            PointsRed = Update(histogramRed, (int)histogramRed.Max());

            NotifyOfPropertyChange("PointsRed");
        }

        public void UpdateGreen(int[] green)
        {
            uint[] histogramGreen = new uint[green.Length];
            green.CopyTo(histogramGreen, 0);
            // normalize histogram values and limit overflows
            histogramGreen = NormalizeHistogram(histogramGreen, (uint)histogramGreen.Length, histogramGreen.Max());

            histogramGreen = Smooth(histogramGreen, histogramGreen.Max());

            PointsGreen?.Clear();

            PointsGreen = Update(histogramGreen, (int)histogramGreen.Max());

            NotifyOfPropertyChange("PointsGreen");
        }

        public void UpdateBlue(int[] blue)
        {
            uint[] histogramBlue = new uint[blue.Length];
            blue.CopyTo(histogramBlue, 0);
            // normalize histogram values and limit overflows
            histogramBlue = NormalizeHistogram(histogramBlue, (uint)histogramBlue.Length, histogramBlue.Max());

            histogramBlue = Smooth(histogramBlue, histogramBlue.Max());

            PointsBlue?.Clear();

            PointsBlue = Update(histogramBlue, (int)histogramBlue.Max());

            NotifyOfPropertyChange("PointsBlue");
        }


        private static void Update(int[] data, int max, ref PathSegmentCollection points)
        {
            var size = data.Length;

            points.Clear();
            points.Add(new LineSegment(new Point(0, 0), false));
            for (int i = 0; i < size; i++)
            {
                points.Add(new LineSegment(new Point(i / (size - 1.0), 1.0 * data[i] / max), true));
            }
            points.Add(new LineSegment(new Point(1, 0), false));

        }

        /// <summary>
        /// Bin i of n maps to x = i/(n-1), so 256 bins give x from 0 to 1 in steps of 1/255, and y
        /// = data[i]/max, so the largest bin sits at y = 1. The first and last segments go
        /// unstroked to the baseline at (0,0) and (1,0).
        /// </summary>
        private static PathSegmentCollection Update(uint[] data, int max)
        {
            var size = data.Length;
            var points = new PathSegmentCollection();
            points.Add(new LineSegment(new Point(0, 0), false));
            for (int i = 0; i < size; i++)
            {
                points.Add(new LineSegment(new Point(i / (size - 1.0), 1.0 * data[i] / max), true));
            }
            points.Add(new LineSegment(new Point(1, 0), false));

            return points;
        }

        /// <summary>
        /// Weighted per-bin sum with weights 84, 146 and 26 out of 256, so equal inputs come back
        /// unchanged: 100, 100, 100 gives 25600/256 = 100. The result length follows red.
        /// </summary>
        private static int[] CreateGrey(int[] red, int[] green, int[] blue)
        {
            int size = red.Length;
            int[] greyResult = new int[size];

            for (int i = 0; i < size; ++i)
                greyResult[i] = (84 * red[i] + 146 * green[i] + 26 * blue[i]) / 256;

            return greyResult;
        }

        /// <summary>
        /// Five-tap filter with weights 1, 2, 2, 2, 1 divided by 8 and clamped to maxValue; for
        /// example, neighbors 0, 8, 8, 8, 0 give 48/8 = 6. The first two and last two bins are
        /// never written and stay 0.
        /// </summary>
        private static uint[] Smooth(uint[] channel, uint maxValue)
        {
            int noOfBins = channel.Length;
            uint[] smoothedHist = new uint[noOfBins];
            for (int i = 2; i < (noOfBins - 2); i++)
                smoothedHist[i] = Math.Min(maxValue, ((channel[i - 2]) + (2 * channel[i - 1]) + (2 * channel[i]) + (2 * channel[i + 1]) + (channel[i + 2])) / 8);

            return smoothedHist;
        }

        /// <summary> Called internally for limiting out bound values </summary>
        private uint[] NormalizeHistogram(uint[] hist, uint noOfBins, uint maxY)
        {
            // Works on hist in place and returns the same array. binlimit is the number of bins at
            // each end that are folded together.
            uint binlimit = 3;
            // workaround for empty histograms
            if (noOfBins == 0) noOfBins = 1;

            // Needs more than three bins. Each of the first three bins becomes the sum of the
            // first three, and each of the last three becomes the sum of the last three; for
            // example, 5, 1, 2 at the start becomes 8, 8, 8.
            if (noOfBins > binlimit)
            {
                // fix for left overflow
                uint left = 0;
                for (int i = 0; i < binlimit; i++)
                    left += hist[i];
                for (int i = 0; i < binlimit; i++)
                    hist[i] = left;

                // fix right overflow
                left = 0;
                for (int i = 1; i <= binlimit; i++)
                    left += hist[noOfBins - i];
                for (int i = 1; i <= binlimit; i++)
                    hist[noOfBins - i] = left;
            }

            // sum starts at 1, so an all-zero histogram of more than one bin yields mean 0 and is
            // left unscaled.
            uint sum = 1;
            for (int i = 0; i < noOfBins; i++)
                sum += hist[i];

            uint mean = sum / noOfBins;
            if (mean > 0)
            {
                for (int i = 0; i < noOfBins; i++)
                {
                    // maxY/4 is computed first in integer math, and the product is taken in ulong
                    // so it cannot overflow uint before the division. A bin equal to the mean
                    // lands at maxY/4; for example, maxY 1000 and mean 100 turn 200 into
                    // 200*250/100 = 500.
                    uint newVal = (uint)((ulong)hist[i] * (maxY / 4) / mean);
                    hist[i] = newVal;
                }
            }

            return hist;
        }

        /// <summary>
        /// Empties the collections in place instead of replacing them, then notifies so bound views
        /// redraw.
        /// </summary>
        public void Clear()
        {
            Points.Clear();
            PointsRed?.Clear();
            PointsGreen?.Clear();
            PointsBlue?.Clear();

            NotifyOfPropertyChange("Points");
            NotifyOfPropertyChange("PointsRed");
            NotifyOfPropertyChange("PointsGreen");
            NotifyOfPropertyChange("PointsBlue");
        }

        public bool FillRed { get; set; }
        public bool FillGreen { get; set; }
        public bool FillBlue { get; set; }

        /// <summary>
        /// Endpoints of one grid line, in the coordinates passed to the constructor.
        /// </summary>
        public class LineItem
        {
            public double X1 { get; set; }
            public double Y1 { get; set; }
            public double X2 { get; set; }
            public double Y2 { get; set; }
        }
    }
}
