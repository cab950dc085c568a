/*
 * Builds a table of frozen brushes that blend a list of colors evenly across an inclusive integer
 * range, and maps a count to its slot in that table. GenerateBrushes stores the range in shared
 * static fields that GetBrushIndex reads, so it must run first, and each call replaces the range
 * for every caller.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;

namespace ObvoNo.View
{
    public static class HeatMapColorGenerator
    {
        private static int _minValue;
        private static int _maxValue;
        public static SolidColorBrush DefaultBrush = Brushes.DarkSlateBlue;
        public static SolidColorBrush[] GenerateBrushes(int minValue, int maxValue, Color[] colorGradient)
        {
            if (colorGradient == null || colorGradient.Length < 2)
            {
                throw new ArgumentException("At least two colors are required to generate a gradient.");
            }

            _minValue = minValue;
            _maxValue = maxValue;

            if (minValue == maxValue)
            {
                return new[] { DefaultBrush };
            }

            // The range is inclusive, so min 0 and max 4 give five brushes.
            var totalValues = maxValue - minValue + 1;
            var brushes = new SolidColorBrush[totalValues];
            var gradientSteps = colorGradient.Length - 1;

            for (var i = 0; i < totalValues; i++)
            {
                // With five brushes and three colors, i = 2 gives t = 0.5, scaled to 1.0, so
                // colorIndex 1 and localT 0 yield exactly the middle color.
                var t = (double)i / (totalValues - 1);
                var colorIndex = (int)(t * gradientSteps);
                // At t = 1, colorIndex already equals the last index, so this clamp keeps
                // nextIndex inside the array.
                var nextIndex = Math.Min(colorIndex + 1, colorGradient.Length - 1);
                var localT = t * gradientSteps - colorIndex;

                var color = InterpolateColor(colorGradient[colorIndex], colorGradient[nextIndex], localT);
                brushes[i] = new SolidColorBrush(color);
                // Freezing makes each brush immutable, so WPF lets other threads read it.
                brushes[i].Freeze();
            }

            return brushes;
        }

        public static int GetBrushIndex(int itemCount)
        {
            // Counts outside the range clamp to the first or last brush; with equal bounds both
            // return 0, matching the single default brush.
            if (itemCount < _minValue)
            {
                return 0;
            }

            if (itemCount > _maxValue)
            {
                return _maxValue - _minValue; // Max valid index
            }

            return itemCount - _minValue; // Valid index
        }
        private static Color InterpolateColor(Color startColor, Color endColor, double interpolationFactor)
        {
            // localT stays within 0 to 1, so each blended channel fits a byte, and the cast
            // truncates rather than rounds.
            var r = (byte)(((1 - interpolationFactor) * startColor.R) + (interpolationFactor * endColor.R));
            var g = (byte)(((1 - interpolationFactor) * startColor.G) + (interpolationFactor * endColor.G));
            var b = (byte)(((1 - interpolationFactor) * startColor.B) + (interpolationFactor * endColor.B));
            var a = (byte)(((1 - interpolationFactor) * startColor.A) + (interpolationFactor * endColor.A));
            return Color.FromArgb(a, r, g, b);
        }
    }
}
