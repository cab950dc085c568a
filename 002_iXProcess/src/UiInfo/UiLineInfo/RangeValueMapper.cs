/*
 * Linearly maps a double from a source interval onto a destination interval. Instances come from
 * three static factories taking min/max pairs, min plus width, or two DoubleRange values. All
 * three route through SetRanges, so the non-zero source width check runs at construction as well
 * as on later range changes. MapValue finds the relative position inside the source and scales it
 * into the destination; inputs outside the source extrapolate and are not clamped.
 */
using System;

namespace iXProcess.UiInfo.UiLineInfo
{
    public sealed class RangeValueMapper
    {
        double _srcMin;
        double _srcMax;

        double _destMin;
        double _destMax;

        private RangeValueMapper(double srcMinVal, double srcMaxVal,
            double destMinVal, double destMaxVal)
        {
            SetRanges(srcMinVal, srcMaxVal, destMinVal, destMaxVal);
        }

        public static RangeValueMapper CreateFromMinMax(double srcMin, double srcMax, double destMin, double destMax)
        {
            return new RangeValueMapper(srcMin, srcMax, destMin, destMax);
        }

        public static RangeValueMapper CreateFromMinWidth(double srcMin, double srcWidth, double destMin, double destWidth)
        {
            return new RangeValueMapper(srcMin, srcMin + srcWidth, destMin, destMin + destWidth);
        }

        public static RangeValueMapper CreateFromRanges(DoubleRange src, DoubleRange dest)
        {
            return new RangeValueMapper(src.Min, src.Max, dest.Min, dest.Max);
        }

        public double MapValue(double srcVal)
        {
            // Second guard against a zero source width, since SetSourceRange already rejects equal
            // bounds before they are stored.
            if (_srcMax == _srcMin)
            {
                throw new InvalidOperationException("Source range cannot be zero length.");
            }

            var srcWidth = _srcMax - _srcMin;
            var dstWidth = _destMax - _destMin;

            // Example: source [0, 10] and destination [100, 200] with srcVal 2.5 give relPosition
            // 0.25 and a result of 100 + 0.25 * 100 = 125.
            var relPosition = (srcVal - _srcMin) / srcWidth;

            return _destMin + (relPosition * dstWidth);
        }


        public void SetRanges(double srcMinVal, double srcMaxVal, double destMinVal, double destMaxVal)
        {
            SetSourceRange(srcMinVal, srcMaxVal);

            SetDestinationRange(destMinVal, destMaxVal);
        }

        public void SetSourceRange(double srcMinVal, double srcMaxVal)
        {

            if (srcMaxVal == srcMinVal)
            {
                throw new ArgumentException("Source max an d min cannot be equal.");
            }

            _srcMin = srcMinVal;
            _srcMax = srcMaxVal;
        }

        /// <summary>
        /// The destination may be zero-width or reversed; a reversed destination such as [200, 100]
        /// inverts the mapping.
        /// </summary>
        public void SetDestinationRange(double destMinVal, double destMaxVal)
        {

            _destMin = destMinVal;
            _destMax = destMaxVal;
        }
    }
}
