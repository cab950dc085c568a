using System;
using System.Collections.Generic;
using ObvoNo.Model;
using ObvoNo.Model.Geo;

namespace ObvoNo.Utility
{
    public static class AngleCalculator
    {
        /// <summary>
        /// Sets each point's angle to its successor, leaving the last point untouched. The list
        /// needs at least two points, or indexing points[1] throws.
        /// </summary>
        public static void CalculateAnglesBetweenPoints(List<DataPoint> points)
        { 
            DataPoint cp;
            DataPoint np;
            int i = 0;
            do
            { 
                cp = points[i];
                np = points[i + 1];
                cp.AngleToNextPoint = CalculateAngleCounterClockwiseNorth0(cp.X, cp.Y, np.X, np.Y);
                i++;
            } while (i + 1 <= points.Count - 1);

        }

        /// <summary>
        /// Calculates the angle between two geolocations in the x-y plane with angle going counterclockwise and the north
        /// 0 degrees.
        /// The first point (x1, y1) is always considered to be located at the origin and the angle is corrected in 
        /// cases where it has not already been mapped to the range  [0,360].
        /// </summary>
        public static double CalculateAngleCounterClockwiseNorth0(double x1, double y1, double x2, double y2)
        {
            double xDiff = x2 - x1;
            // Y is negated so that a larger Y counts as south, as in screen coordinates where Y
            // grows downward.
            double yDiff = -(y2 - y1);

            // Atan2 is called as (x, y) rather than (y, x), so 0 degrees points north. For
            // example, a point straight up with dx=0 and dy>0 gives 0.
            double result = Math.Atan2(xDiff, yDiff) * 180.0 / Math.PI;
            // Atan2 returns values in (-180, 180]. Adding 360 maps them into [0, 360), so -90
            // becomes 270.
            if (result < 0)
            {
                result += 360.0;
            }

            return result;
        }

        /// <summary>
        /// Uses the scaled coordinates of the geo points, not the raw ones.
        /// </summary>
        public static double CalculateAngleNorth0ClockwiseScaled(GeoPoint p1, GeoPoint p2)
        { 
            return CalculateAngleCounterClockwiseNorth0(p1.XScaled, p1.YScaled, p2.XScaled, p2.YScaled);
        }
    }
}
