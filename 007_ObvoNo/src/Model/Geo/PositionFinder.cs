using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Model.Geo
{
    public class PositionFinder
    {
        public enum GeoVector
        {
            SouthWest = 3,
            SouthEast = 2,
            NorthWest = 4,
            NorthEast = 1
        }

        /// <summary>
        /// Returns, by quadrant order 1 to 4, the point farthest from the average center in each
        /// quadrant. Indexing capturedPositions[3] throws unless points fall in all four quadrants.
        /// </summary>
        public static (int minIndex, int maxIndex, int minLongIndex, int maxLongIndex) FindIndicesByQuadrant(GeoPosition[] positions, out GeoPosition center)
        {
            // Validate that the positions array is not null or empty.
            if (positions == null || positions.Length == 0)
            {
                throw new ArgumentException("The positions array must not be null or empty.", nameof(positions));
            }
            center = FindCenterPosition(positions);

            // Calc the angle and distance between center and each point.
            foreach (GeoPosition position in positions)
            {
                CalcAngleAndDistance(center, position);
            }

            // Order the points by closeness to the center within their quadrant.
            // Quadrant 1 is up and to the right, 2 is SouthEast, 3 is SouthWest, and 4 is NorthWest.
            var sortedPositions = positions.OrderBy(p => p.Quadrant).ThenBy(p => p.Distance).ToList();

            // Go through and pick the extreme points in each quadrant.
            var quadrant = sortedPositions[0].Quadrant;
            var capturedPositions = new List<GeoPosition>();
            var previous = sortedPositions[0];

            for (int i = 0; i < sortedPositions.Count; ++i)
            {
                GeoPosition current = sortedPositions[i];

                if (current.Quadrant > quadrant)
                {
                    // Records the last, farthest point of the quadrant just finished.
                    capturedPositions.Add(previous);
                    quadrant = current.Quadrant;
                }
                previous = current;
            }
            capturedPositions.Add(previous);

            // Tuple slots map to quadrants 4, 1, 2, 3, which do not match the tuple element names.
            var upRightQuadIndex = Array.IndexOf(positions, capturedPositions[3]);
            var rightDownQuadIndex = Array.IndexOf(positions, capturedPositions[0]);
            var downLeftQuadIndex = Array.IndexOf(positions, capturedPositions[1]);
            var leftUpQuadIndex = Array.IndexOf(positions, capturedPositions[2]);

            return (upRightQuadIndex, rightDownQuadIndex, downLeftQuadIndex, leftUpQuadIndex);
        }

        /// <summary>
        /// Scans for extreme positions using lat and lon shifted to be non-negative. Ties on
        /// latitude are broken by longitude.
        /// </summary>
        public static (int minIndex, int maxIndex, int minLongIndex, int maxLongIndex) FindIndices(GeoPosition[] positions, out GeoPosition center)
        {
            // Validate that the positions array is not null or empty.
            if (positions == null || positions.Length == 0)
            {
                throw new ArgumentException("The positions array must not be null or empty.", nameof(positions));
            }

            // Get a center point by calculating an average of all the points.
            center = FindCenterPosition(positions);

            // Calc the angle and distance between center and each point.
            foreach (GeoPosition position in positions)
            {
                CalcAngleAndDistance(center, position);
            }

            var minIndex = 0;
            var maxIndex = 0;

            var minLongIndex = 0;
            var maxLongIndex = 0;

            var minLat = positions[minIndex].Latitude + 90;
            var minLong = positions[minIndex].Longitude + 180;

            var maxLat = minLat;
            var maxLong = minLong;

            var previousMinLat = minLat;
            var previousMinLong = minLong;

            var previousMaxLat = minLat;
            var previousMaxLong = minLong;

            // Iterate through the array of positions to find the value closest to the edges of the bounding box.
            for (var i = 1; i < positions.Length; i++)
            {
                var lat = positions[i].Latitude + 90;
                var lon = positions[i].Longitude + 180;

                if (lat < minLat || (lat == minLat && lon < minLong))
                {
                    minIndex = i;
                    minLat = lat;
                    minLong = lon;
                }

                if (lat < maxLat || (lat == maxLat && lon > maxLong))
                {
                    maxIndex = i;
                    maxLat = lat;
                    maxLong = lon;
                }

                if (lat > previousMinLat || (lat == previousMinLat && lon < previousMinLong))
                {
                    minLongIndex = i;
                    previousMinLat = lat;
                    previousMinLong = lon;
                }

                if (lat > previousMaxLat || (lat == previousMaxLat && lon > previousMaxLong))
                {
                    maxLongIndex = i;
                    previousMaxLat = lat;
                    previousMaxLong = lon;
                }
            }

            return (minIndex, maxIndex, minLongIndex, maxLongIndex);
        }

        /// <summary>
        /// Returns the indices of the max and min latitude and longitude. The order is max first,
        /// which does not match the tuple names. On ties the first index wins.
        /// </summary>
        public static (int minIndex, int maxIndex, int minLongIndex, int maxLongIndex) FindExtremeIndices(GeoPosition[] positions, out GeoPosition center)
        {
            // Validate that the positions array is not null or empty.
            if (positions == null || positions.Length == 0)
            {
                throw new ArgumentException("The positions array must not be null or empty.", nameof(positions));
            }

            // Get a center point by calculating an average of all the points.
            center = FindCenterPosition(positions);

            double maxLat = double.MinValue;
            double minLat = double.MaxValue;
            double maxLong = double.MinValue;
            double minLong = double.MaxValue;

            int maxIndex = 0;
            int minIndex = 0;
            int maxLongIndex = 0;
            int minLongIndex = 0;

            // Iterate through the positions array to find the extreme indices
            for (int i = 0; i < positions.Length; i++)
            {
                var position = positions[i];
                double lat = position.Latitude + 90;
                double longv = position.Longitude + 180;

                if (lat > maxLat)
                {
                    maxLat = lat;
                    maxIndex = i;
                }

                if (lat < minLat)
                {
                    minLat = lat;
                    minIndex = i;
                }

                if (longv > maxLong)
                {
                    maxLong = longv;
                    maxLongIndex = i;
                }

                if (longv < minLong)
                {
                    minLong = longv;
                    minLongIndex = i;
                }
            }

            return (maxIndex, minIndex, maxLongIndex, minLongIndex);
        }

        /// <summary>
        /// The same as the array overload, using normalized coordinates. Null entries are skipped;
        /// if all are null, every index stays 0.
        /// </summary>
        public static (int minIndex, int maxIndex, int minLongIndex, int maxLongIndex) FindExtremeIndices(List<GeoPoint> points, out GeoPoint center)
        {
            // Validate that the positions array is not null or empty.
            if (points == null || points.Count == 0)
            {
                throw new ArgumentException("The points list must not be null or empty.", nameof(points));
            }

            // Get a center point by calculating an average of all the points.
            center = FindCenterPoint(points.Where(p => p != null).ToList());

            double maxLat = double.MinValue;
            double minLat = double.MaxValue;
            double maxLong = double.MinValue;
            double minLong = double.MaxValue;

            int maxIndex = 0;
            int minIndex = 0;
            int maxLongIndex = 0;
            int minLongIndex = 0;

            // Iterate through the positions array to find the extreme indices
            for (int i = 0; i < points.Count; i++)
            {
                var position = points[i];
                if (position != null)
                {
                    double lat = position.LatitudeNorm + 90;
                    double longv = position.LongitudeNorm + 180;

                    if (lat > maxLat)
                    {
                        maxLat = lat;
                        maxIndex = i;
                    }

                    if (lat < minLat)
                    {
                        minLat = lat;
                        minIndex = i;
                    }

                    if (longv > maxLong)
                    {
                        maxLong = longv;
                        maxLongIndex = i;
                    }

                    if (longv < minLong)
                    {
                        minLong = longv;
                        minLongIndex = i;
                    }
                }
            }

            return (maxIndex, minIndex, maxLongIndex, minLongIndex);
        }

        #region Local Functions
        // Average position of all positions.
        private static GeoPosition FindCenterPosition(GeoPosition[] positions)
        {
            var totalLatitude = 0.0;
            var totalLongitude = 0.0;

            // Calculate the total latitude and longitude.
            foreach (GeoPosition position in positions)
            {
                totalLatitude += position.Latitude;
                totalLongitude += position.Longitude;
            }

            // Calculate the average latitude and longitude.
            var averageLatitude = totalLatitude / positions.Length;

            // Return the average position.
            return new GeoPosition(totalLongitude / positions.Length, averageLatitude, "Center");
        }

        // Average point of all points.
        public static GeoPoint FindCenterPoint(List<GeoPoint> points)
        {
            // Throws on an empty list.
            var longitude = points.Average(p => p.LongitudeNorm);
            return new GeoPoint(points.Average(p => p.LatitudeNorm), longitude);
        }

        private static void CalcAngleAndDistance(GeoPosition posFrom, GeoPosition posTo)
        {
            double lat1 = posFrom.Latitude; // Latitude of posFrom
            double lon1 = posFrom.Longitude; // Longitude of posFrom
            double lat2 = posTo.Latitude; // Latitude of posTo
            double lon2 = posTo.Longitude; // Longitude of posTo

            // Flat Euclidean distance in degrees, not a great-circle distance.
            var a = Math.Pow(lat2 - lat1, 2);
            var dist = Math.Sqrt(Math.Pow(lon2 - lon1, 2) + a);

            // Atan2(dLon, dLat) measures clockwise from north, so quadrant 1 is north-east and
            // quadrant 2 is south-east.
            var angle = Math.Atan2(lon2 - lon1, lat2 - lat1);
            var quad = GetQuadrantFromAngle(angle);

            posTo.Quadrant = quad;
            // The cast relies on the GeoVector values equaling quadrant numbers 1 to 4.
            posTo.GeoVector = (ObvoNo.Model.Geo.GeoVector)posTo.Quadrant;

            var deg = angle * (180 / Math.PI);

            posTo.Angle = deg;
            posTo.Distance = dist;
        }

        private static int GetQuadrantFromAngle(double angleInRadians)
        {
            // Normalize angle to the range [0, 2π)
            double normalizedAngle = angleInRadians % (2 * Math.PI);
            if (normalizedAngle < 0)
            {
                normalizedAngle += 2 * Math.PI;
            }

            // Determine the quadrant
            if (normalizedAngle >= 0 && normalizedAngle < Math.PI / 2)
            {
                return 1; // Quadrant 1: 0 to π/2
            }
            else if (normalizedAngle >= Math.PI / 2 && normalizedAngle < Math.PI)
            {
                return 2; // Quadrant 2: π/2 to π
            }
            else if (normalizedAngle >= Math.PI && normalizedAngle < 3 * Math.PI / 2)
            {
                return 3; // Quadrant 3: π to 3π/2
            }
            else
            {
                return 4; // Quadrant 4: 3π/2 to 2π
            }
        }
        #endregion // Local Functions
    }
}
