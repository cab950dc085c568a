/*
 * Turns per-bin count arrays into WPF path segment collections for a gray curve and for red, green
 * and blue curves, plus a fixed grid of lines. Each update copies the counts into a 512-bin buffer
 * and normalises them so an average bin maps to a quarter of a chosen peak. It then smooths them,
 * with a box filter by default, and maps the bins into a unit square scaled by the largest value.
 * The combined RGB update scales all four curves together; the single-channel updates scale each
 * curve on its own.
 */
namespace P1WindowsFoundation.Histogram
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;    
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Caliburn.Micro;

    public class HistogramViewModel : Screen
    {
        public PathSegmentCollection Points { get; private set; } = new PathSegmentCollection();

        public PathSegmentCollection PointsRed { get; private set; } = new PathSegmentCollection();

        public PathSegmentCollection PointsGreen { get; private set; } = new PathSegmentCollection();

        public PathSegmentCollection PointsBlue { get; private set; } = new PathSegmentCollection();

        public ObservableCollection<LineItem> LinesItem { get; set; } = new ObservableCollection<LineItem>();

        /// <summary>
        /// Builds six grid lines. Vertical ones sit at X[1], X[2] and X[3] and span Y[0] to Y[4];
        /// horizontal ones sit at Y[1], Y[2] and Y[3] and span X[0] to X[4]. Both lists therefore
        /// need at least five entries.
        /// </summary>
        public HistogramViewModel(List<double> linePointsX, List<double> linePointsY)
        {
            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[1],
                Y1 = linePointsY[0],
                X2 = linePointsX[1],
                Y2 = linePointsY[4],
            });

            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[2],
                Y1 = linePointsY[0],
                X2 = linePointsX[2],
                Y2 = linePointsY[4],
            });
            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[3],
                Y1 = linePointsY[0],
                X2 = linePointsX[3],
                Y2 = linePointsY[4],
            });
            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[0],
                Y1 = linePointsY[1],
                X2 = linePointsX[4],
                Y2 = linePointsY[1],
            });
            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[0],
                Y1 = linePointsY[2],
                X2 = linePointsX[4],
                Y2 = linePointsY[2],
            });
            LinesItem.Add(new LineItem
            {
                X1 = linePointsX[0],
                Y1 = linePointsY[3],
                X2 = linePointsX[4],
                Y2 = linePointsY[3],
            });

            this.NotifyOfPropertyChange(()=> LinesItem);
        }

        public void Update(int[] data)
        {
            // Longer input throws. Shorter input leaves trailing bins at zero, so the curve covers
            // only the left part of the width.
            var hist = new double[512];
            data.CopyTo(hist, 0);

            // Raw counts are scaled by their own maximum, without normalising or smoothing, and
            // the colour curves are set to null so views drop them.
            Points = Update(hist, data.Max());
            PointsRed = null;
            PointsGreen = null;
            PointsBlue = null;

            NotifyOfPropertyChange(nameof(Points));
            NotifyOfPropertyChange(nameof(PointsRed));
            NotifyOfPropertyChange(nameof(PointsGreen));
            NotifyOfPropertyChange(nameof(PointsBlue));
        }

        public void Update(int[] red, int[] green, int[] blue)
        {
            // All three arrays need at least red's length, since gray is built bin by bin over
            // red.
            var notNormalizedGray = CreateGrey(red, green, blue);
            var graylimit = new double[512];
            var redlimit = new double[512];
            var greenlimit = new double[512];
            var bluelimit = new double[512];
            var graylimitN = new double[512];
            var redlimitN = new double[512];
            var greenlimitN = new double[512];
            var bluelimitN = new double[512];

            red.CopyTo(redlimit, 0);
            green.CopyTo(greenlimit, 0);
            blue.CopyTo(bluelimit, 0);

            notNormalizedGray.CopyTo(graylimit, 0);

            // One shared peak across all four raw histograms keeps the channels on a common scale
            // when they are normalised.
            var m = (new[] { graylimit.Max(), redlimit.Max(), greenlimit.Max(), bluelimit.Max() }).Max();
            graylimitN = NormalizeHistogram(graylimit, graylimit.Length, m);
            redlimitN = NormalizeHistogram(redlimit, redlimit.Length, m);
            greenlimitN = NormalizeHistogram(greenlimit, greenlimit.Length, m);
            bluelimitN = NormalizeHistogram(bluelimit, bluelimit.Length, m);
            
            // Recomputed from the normalised values; it is used only as the cap for the five-tap
            // Smooth.
            m = (new double[] { graylimitN.Max(), redlimitN.Max(), greenlimitN.Max(), bluelimitN.Max() }).Max();

            if (_boxSmooth)
            {
                graylimitN = SmoothHistogram(graylimitN, _boxSize);
                redlimitN = SmoothHistogram(redlimitN, _boxSize);
                greenlimitN = SmoothHistogram(greenlimitN, _boxSize);
                bluelimitN = SmoothHistogram(bluelimitN, _boxSize);
            }
            else
            {
                graylimitN = Smooth(graylimitN, (int)m);
                redlimitN = Smooth(redlimitN, (int)m);
                greenlimitN = Smooth(greenlimitN, (int)m);
                bluelimitN = Smooth(bluelimitN, (int)m);
            }

            // The peak after smoothing, truncated to int, becomes the common height of all four
            // curves, so the tallest one reaches y = 1 or slightly above.
            m = (new double[] { graylimitN.Max(), redlimitN.Max(), greenlimitN.Max(), bluelimitN.Max() }).Max();
                       
            // The old collections, which views may still hold, are emptied before new ones replace
            // them. The colour collections may be null after the single-array Update.
            Points.Clear();
            PointsRed?.Clear();
            PointsGreen?.Clear();
            PointsBlue?.Clear();

            Points = Update(graylimitN, (int)m);
            PointsRed = Update(redlimitN, (int)m);
            PointsGreen = Update(greenlimitN, (int)m);
            PointsBlue = Update(bluelimitN, (int)m);

            NotifyOfPropertyChange(nameof(Points));
            NotifyOfPropertyChange(nameof(PointsRed));
            NotifyOfPropertyChange(nameof(PointsGreen));
            NotifyOfPropertyChange(nameof(PointsBlue));
        }

        /// <summary>
        /// Like the RGB update but for the gray curve only, normalised and scaled against its own
        /// peak rather than one shared with the colours.
        /// </summary>
        public void UpdateLuma( int[] red, int[] green, int[] blue)
        {
            var notNormalizedGray = CreateGrey(red, green, blue);
            var init = new double[512];
            notNormalizedGray.CopyTo(init, 0);

            init = NormalizeHistogram(init, init.Length, init.Max());

            if (_boxSmooth)
            {
                init = SmoothHistogram(init, _boxSize);
            }
            else
            {
                init = Smooth(init, (int) init.Max());
            }

            Points.Clear();
            Points = Update(init, (int)init.Max());
            
            NotifyOfPropertyChange(nameof(Points));
        }

        /// <summary>
        /// The same pipeline for one channel alone, scaled to its own peak; UpdateGreen and
        /// UpdateBlue follow it exactly.
        /// </summary>
        public void UpdateRed( int[] red)
        {
            var init = new double[512];
            red.CopyTo(init, 0);

            init = NormalizeHistogram(init, init.Length, init.Max());

            if (_boxSmooth)
            {
                init = SmoothHistogram(init, _boxSize);
            }
            else
            {
                init = Smooth(init, (int)init.Max());
            }

            PointsRed?.Clear();
            PointsRed = Update(init, (int)init.Max());

            NotifyOfPropertyChange(nameof(PointsRed));
        }

        public void UpdateGreen( int[] green)
        {
            var init = new double[512];
            green.CopyTo(init, 0);

            init = NormalizeHistogram(init, init.Length, init.Max());

            if (_boxSmooth)
            {
                init = SmoothHistogram(init, _boxSize);
            }
            else
            {
                init = Smooth(init, (int)init.Max());
            }

            PointsGreen?.Clear();
            PointsGreen = Update(init, (int)init.Max());

            NotifyOfPropertyChange(nameof(PointsGreen));
        }

        public void UpdateBlue( int[] blue)
        {
            var init = new double[512];
            blue.CopyTo(init, 0);

            init = NormalizeHistogram(init, init.Length, init.Max());

            if (_boxSmooth)
            {
                init = SmoothHistogram(init, _boxSize);
            }
            else
            {
                init = Smooth(init, (int)init.Max());
            }
            
            PointsBlue?.Clear();            
            PointsBlue = Update(init, (int)init.Max());

            NotifyOfPropertyChange(nameof(PointsBlue));
        }

        private static void Update(int[] data, int max, ref PathSegmentCollection points)
        {
            var len = data.Length;
            points.Clear();
            points.Add(new LineSegment(new Point(0, 0), false));
            for (var i = 0; i < len; i++)
            {
                points.Add(new LineSegment(new Point(1.0 * i / (len - 1), 1.0 * data[i] / max), true));
            }

            points.Add(new LineSegment(new Point(1, 0), false));
        }

        /// <summary>
        /// Maps bin i to x = i / (len - 1) and y = value / max, so with 512 bins, bin 511 at the
        /// peak lands at (1, 1). The first and last segments run to (0, 0) and (1, 0) without a
        /// stroke.
        /// </summary>
        private static PathSegmentCollection Update(double[] data, int max)
        {
            var len = data.Length;            
            var points = new PathSegmentCollection();
            points.Add(new LineSegment(new Point(0, 0), false));
            for (var i = 0; i < len; i++)
            {
                points.Add(new LineSegment(new Point(1.0 * i / (len - 1), 1.0 * data[i] / max), true));
            }

            points.Add(new LineSegment(new Point(1, 0), false));
            
            return points;
        }

        /// <summary>
        /// The weights sum to 256, so equal channel values map to themselves: r = g = b = 100 gives
        /// 25600 / 256 = 100. Integer division truncates.
        /// </summary>
        private static int[] CreateGrey(int[] red, int[] green, int[] blue)
        {
            var len = red.Length;
            var converted = new int[len];
            for (var i = 0; i < len; i++)
            {
                converted[i] = (84 * red[i] + 146 * green[i] + 26 * blue[i]) / 256;
            }

            return converted;
        }

        /// <summary>
        /// Weights 1, 2, 2, 2, 1 over five neighbours, divided by 8 and capped at maxValue. Values
        /// 0, 8, 16, 8, 0 give (0 + 16 + 32 + 16 + 0) / 8 = 8. The first two and last two bins stay
        /// zero.
        /// </summary>
        private static double[] Smooth(double[] channel, int maxValue)
        {
            var len = channel.Length;
            var converted = new double[len];
            for (var i = 2; i < len - 2; i++)
            {
                converted[i] = Math.Min(maxValue, (channel[i - 2] + 2 * channel[i - 1] + 2 * channel[i] + 2 * channel[i + 1] + channel[i + 2]) / 8.0);
            }

            return converted;
        }

        /// <summary>
        /// Averages boxSize bins, clamping out-of-range indices to the ends so edge bins repeat.
        /// With size 10, bin i averages bins i-5 to i+4; bin 0 therefore counts bin 0 six times
        /// plus bins 1 to 4.
        /// </summary>
        private static double[] SmoothHistogram(double[] histogram, int boxSize)
        {
            var kernel = Enumerable.Repeat(1.0 / boxSize, boxSize).ToArray();
                        
            var newhistogram = new double[histogram.Length];
            for (var i = 0; i < histogram.Length; i++)
            {
                var newValue = 0.0;
                for (var j = 0; j < boxSize; j++)
                {
                    var l = i + j - boxSize / 2;
                    l = Math.Max(l, 0);
                    l = Math.Min(l, histogram.Length - 1);
                    newValue += histogram[l] * kernel[j];
                }

                newhistogram[i] = newValue;
            }

            return newhistogram;
        }

        /// <summary>
        /// Changes hist in place and returns it. The first three bins are each set to the sum of
        /// the first three, and the last three likewise. Every bin is then scaled so that one equal
        /// to the average becomes maxY / 4; with average 50 and maxY 400, a bin of 50 becomes 100.
        /// </summary>
        private double[] NormalizeHistogram(double[] hist, int noOfBins, double maxY)
        {
            var halfsmooth = 3;
            if (noOfBins > halfsmooth)
            {
                double sum = 0;
                for (var i = 0; i < halfsmooth; i++)
                {
                    sum += hist[i];
                }

                for (var i = 0; i < halfsmooth; i++)
                {
                    hist[i] = sum;
                }

                sum = 0;
                for (var i = 1; i <= halfsmooth; i++)
                {
                    sum += hist[noOfBins - i];
                }

                for (var i = 1; i <= halfsmooth; i++)
                {
                    hist[noOfBins - i] = sum;
                }
            }

            // Starting at 1 keeps the average above zero for non-negative bins, so the scaling
            // branch always runs for them.
            double total = 1;
            for (var i = 0; i < noOfBins; i++)
            {
                total += hist[i];
            }

            var avrgbinvalue = total / noOfBins;
            
            if (avrgbinvalue > 0)
            {
                for (var i = 0; i < noOfBins; i++)
                {
                    var x = hist[i] * (maxY / 4) / avrgbinvalue;

                    hist[i] = x;
                }
            }

            return hist;
        }

        /// <summary>
        /// When true, updates use SmoothHistogram with _boxSize bins instead of Smooth.
        /// </summary>
        private bool _boxSmooth = true;

        private int _boxSize = 10;

        public bool FillRed { get; set; }

        public bool FillGreen { get; set; }

        public bool FillBlue { get; set; }

        /// <summary>
        /// Maps to a border thickness of 1 or 0, and reports whether the thickness is positive.
        /// </summary>
        public bool HasBorder
        {
            get => BorderThickness > 0;

            set => BorderThickness = value ? 1 : 0;
        }

        public double BorderThickness { get; private set; }

        /// <summary>
        /// One straight grid line from (X1, Y1) to (X2, Y2).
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
