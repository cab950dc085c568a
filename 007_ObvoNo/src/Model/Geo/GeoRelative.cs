/*
 * Provides planar geometry over the CaptureInfo latitude and longitude of GeoPoints: orientation
 * testing, clockwise sorting, choosing a start vertex and rotating the list to it, list
 * comparison, distance in metres and coordinate text. Longitude serves as x and latitude as y
 * throughout. When a set of longitudes spans more than 180 degrees it is taken to cross the
 * dateline, and negative longitudes are shifted by +360 before orientation or angles are computed,
 * so 170 and -170 become neighbours at 170 and 190.
 */
using DalveRix.Logging;
using ObvoNo.Model.Readers;

namespace ObvoNo.Model.Geo {
    public static class GeoRelative {
        public const double kEarthRadius = 6371000; // Earth's radius in meters

        /// <summary>
        /// Uses the shoelace sum over consecutive vertex pairs, with the last vertex wrapping to
        /// the first; the sum is twice the signed area and is negative for clockwise order. For
        /// (lon,lat) (0,1),(1,1),(1,0),(0,0) the terms -1, -1, 0, 0 give -2, so the result is true.
        /// Collinear points sum to 0 and return false.
        /// </summary>
        public static bool IsSortedClockwise(List<GeoPoint> points) {
            if (points.Count < 3) {
                Logger.LogInformation("IsSortedClockwise: too few points to determine orientation.");
                return false;
            }

            // Normalize longitudes to avoid dateline complications
            var coords = points.Select(p => (p.CaptureInfo.Latitude, p.CaptureInfo.Longitude)).ToList();
            var min = coords.Min(c => c.Longitude);
            var max = coords.Max(c => c.Longitude);

            if (max - min > 180) { // Handle cases where points cross the dateline
                coords = coords.Select(c => (c.Latitude, c.Longitude < 0 ? c.Longitude + 360 : c.Longitude)).ToList();
            }

            double sum = 0;
            for (int i = 0, count = coords.Count; i < count; i++) {
                var (x1, y1) = (coords[i].Longitude, coords[i].Latitude);
                var (x2, y2) = (coords[(i + 1) % count].Longitude, coords[(i + 1) % count].Latitude);
                sum += x1 * y2 - x2 * y1;
            }

            return sum < 0;
        }

        /// <summary>
        /// Orders vertices by descending angle around a centre, with angles measured
        /// counterclockwise from east, so the result runs east, south, west, north, which is
        /// clockwise with latitude up. A null list or one with fewer than three points comes back
        /// unsorted as the same reference. Equal angles keep their input order because LINQ
        /// ordering is stable.
        /// </summary>
        public static List<GeoPoint> SortPointsClockwise(List<GeoPoint> points, GeoPoint? center = null) {
            if (points == null || points.Count < 3) {
                Logger.LogInformation("SortPointsClockwise: At least 3 points are required to sort a polygon!");
                return points;
            }

            // Normalize longitudes before calculating the centroid
            var normalizedPoints = NormalizeLongitudes(points);

            // Use the given center, otherwise the centroid of the points
            var centroidLat = center != null ? center.CaptureInfo.Latitude : normalizedPoints.Average(p => p.CaptureInfo.Latitude);
            // A supplied centre's coordinates are used as given; otherwise the centroid is the
            // plain mean of the possibly shifted coordinates.
            var centroidLon = center != null ? center.CaptureInfo.Longitude : normalizedPoints.Average(p => p.CaptureInfo.Longitude);

            // The original list is ordered, but angles use the normalized longitude of each point.
            return points
                .Select((p, i) => (p, n: normalizedPoints[i]))
                .OrderByDescending(t => GetAngleDegrees(centroidLat, centroidLon, t.n.CaptureInfo.Latitude, t.n.CaptureInfo.Longitude))
                .Select(t => t.p)
                .ToList();
        }

        /// <summary>
        /// Atan2 gives -180..180 degrees, and adding 360 before the remainder folds that into [0,
        /// 360). For example, dx -1 and dy -1 give -135, then 225. A point on the centre itself
        /// gets 0.
        /// </summary>
        private static double GetAngleDegrees(double centerLatDegrees, double centerLonDegrees, double pointLatDegrees, double pointLonDegrees) {
            var dx = pointLonDegrees - centerLonDegrees;
            var dy = pointLatDegrees - centerLatDegrees;
            var angleInRadians = Math.Atan2(dy, dx);
            var angleInDegrees = angleInRadians * (180.0 / Math.PI);
            // Correct for angles being measured from -180 to +180 to get a 0 to 360 range
            angleInDegrees = (angleInDegrees + 360.0) % 360.0;
            return angleInDegrees;
        }

        // For handling dateline crossings
        private static List<GeoPoint> NormalizeLongitudes(List<GeoPoint> points) {

            // Returns either the input list itself or new copies in the same order, so index i
            // still matches the input's index i, which SortPointsClockwise relies on when pairing
            // them.
            var longitudes = points.Select(p => p.CaptureInfo.Longitude).ToList();
            var min = longitudes.Min();
            var max = longitudes.Max();

            if (max - min > 180) { // Handle cases where points cross the dateline
                // The +360 shift is applied to copies made by the GeoPoint copy constructor, each
                // with a CaptureInfo constructed from the original's.
                var points2 = points.Select(p => new GeoPoint(p)).ToList();
                foreach (var p in points2) {
                    if (p.CaptureInfo.Longitude < 0) {
                        p.CaptureInfo.Longitude += 360;
                    }
                    
                }
                return points2;
            }
            return points;
        }

        /// <summary>
        /// Averages latitude and longitude without a dateline shift and wraps the result in a
        /// placeholder GeoPoint. An empty list makes Average throw InvalidOperationException.
        /// </summary>
        public static GeoPoint GetCenterPointForAngleCalculation(List<GeoPoint> points) {
            var avgLat = points.Average(p => p.CaptureInfo.Latitude);
            var avgLong = points.Average(p => p.CaptureInfo.Longitude);

            return new GeoPoint(0, 0) {
                CaptureInfo = new CaptureInfo("", 0, avgLat, avgLong)
            };
        }

        /// <summary>
        /// Picks the highest latitude and breaks exact ties by the smaller longitude; strict
        /// comparisons keep the earliest index among duplicates. An empty list fails on points[0].
        /// </summary>
        public static int FindNorthwestMostIndex(List<GeoPoint> points) {
            var northwestMost = points[0];
            int index = 0;

            for (int i = 1; i < points.Count; i++) {
                if (points[i].CaptureInfo.Latitude > northwestMost.CaptureInfo.Latitude ||
                    (points[i].CaptureInfo.Latitude == northwestMost.CaptureInfo.Latitude && points[i].CaptureInfo.Longitude < northwestMost.CaptureInfo.Longitude)) {
                    northwestMost = points[i];
                    index = i;
                }
            }

            return index;
        }

        public static (List<GeoPoint> points, int index)  ResequencePointsFromNorthwestMostPoint(List<GeoPoint> points) {
            int start = FindNorthwestMostIndex(points);
            // Rotates the list so the chosen vertex comes first while cyclic order is kept, e.g.
            // five points with start 3 become 3,4,0,1,2. The start index is returned with it.
            return ((points.GetRange(start, points.Count - start).Concat(points.Take(start))).ToList(), start);
        }

        // convenience function for easily comparing two point lists
        // match on lat and long within epsilon constant
        public static bool ArePointListsSame(List<GeoPoint> list1, List<GeoPoint> list2) {
            // Compares position by position, so the same points in another order do not match.
            // double.Epsilon is the smallest positive double, so only equal or next-to-equal
            // values pass.
            if (list1.Count != list2.Count) return false;

            for (int i = 0; i < list1.Count; i++) {
                GeoPoint point1 = list1[i];
                GeoPoint point2 = list2[i];

                if (!(Math.Abs(point1.CaptureInfo.Latitude - point2.CaptureInfo.Latitude) <= double.Epsilon) ||
                    !(Math.Abs(point1.CaptureInfo.Longitude - point2.CaptureInfo.Longitude) <= double.Epsilon))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the equirectangular approximation: the longitude difference is scaled by the
        /// cosine of the mean latitude, and the planar length in radians is multiplied by the Earth
        /// radius. Two equator points one degree of longitude apart give 0.017453 × 6371000 ≈
        /// 111195 m.
        /// </summary>
        public static double CalculateEuclideanDistance(GeoPoint point1, GeoPoint point2,
            bool compareWithHaversineFromDegrees = true)
        {
            // Convert latitude and longitude from degrees to radians
            var lat1_rad = point1.CaptureInfo.Latitude.DegreesToRadians();
            var lon1_rad = point1.CaptureInfo.Longitude.DegreesToRadians();
            var lat2_rad = point2.CaptureInfo.Latitude.DegreesToRadians();
            var lon2_rad = point2.CaptureInfo.Longitude.DegreesToRadians();

            // Calculate the differences in longitude and latitude
            var deltaLon = lon2_rad - lon1_rad;
            var deltaLat = lat2_rad - lat1_rad;

            // Euclidean approximation
            var x = deltaLon * Math.Cos((lat1_rad + lat2_rad) / 2);
            var y = deltaLat;
            var distance = Math.Sqrt(x * x + y * y) * kEarthRadius;

            if (compareWithHaversineFromDegrees) {
                const double DegreesToRadians = Math.PI / 180;
                double sampleHaversineDistance = 0;

                // Calculate the differences in latitude and longitude
                double dLat = (point2.CaptureInfo.Latitude - point1.CaptureInfo.Latitude) * DegreesToRadians;
                double dLon = (point2.CaptureInfo.Longitude - point1.CaptureInfo.Longitude) * DegreesToRadians;

                // Apply the Haversine formula
                double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                           Math.Cos(point1.CaptureInfo.Latitude * DegreesToRadians) *
                           Math.Cos(point2.CaptureInfo.Latitude * DegreesToRadians) *
                           Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
                double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

                // Use Earth's mean radius to calculate the distance
                sampleHaversineDistance = kEarthRadius * c;
                if (sampleHaversineDistance != distance) {
                    var diff = Math.Abs(sampleHaversineDistance - distance);
                }
            }

            return distance;

        }

        private static double GetHaversineDistanceBetweenPoints(GeoPoint point1, GeoPoint point2) {
            // Calculate the differences in latitude and longitude
            var deltaLat = Math.Abs(point2.CaptureInfo.Latitude - point1.CaptureInfo.Latitude);
            var deltaLon = Math.Abs(point2.CaptureInfo.Longitude - point1.CaptureInfo.Longitude);

            // Apply the Haversine formula
            var innerTerm = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
                            Math.Cos(point1.CaptureInfo.Latitude) *
                            Math.Cos(point2.CaptureInfo.Latitude) *
                            Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2);
            var sampleHaversineDistance =  2 * Math.Asin(Math.Sqrt(innerTerm)) * kEarthRadius;
            return sampleHaversineDistance;
        }

        /// <summary>
        /// Without units, each value is the absolute coordinate times one million, floored,
        /// followed by a hemisphere letter, so 12.5 and -0.25 give 12500000N/250000W. Math.Sign of
        /// zero is 0, so zero reads as N or E.
        /// </summary>
        public static string GetGeoLocationString(double latitude, double longitude, bool includeUnits=false) {
            var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            string latDirection = Math.Sign(latitude) >= 0 ? "N" : "S";
            string lonDirection = Math.Sign(longitude) >= 0 ? "E" : "W";

            // Splits each absolute value into whole degrees, whole minutes and seconds to two
            // decimals, so 12.5 gives 12°30'0.00". The en-US culture makes the seconds' decimal
            // separator a point.
            if (includeUnits) {

                double absLatValue = Math.Abs(latitude);
                double absLonValue = Math.Abs(longitude);

                int latDegrees = (int)Math.Floor(absLatValue);
                int latMinutes = (int)((absLatValue - latDegrees) * 60);
                string latSeconds = (((absLatValue - latDegrees) - (latMinutes / 60.0)) * 3600).ToString("F2", cultureInfo);

                int lonDegrees = (int)Math.Floor(absLonValue);
                int lonMinutes = (int)((absLonValue - lonDegrees) * 60);
                string lonSeconds = (((absLonValue - lonDegrees) - (lonMinutes / 60.0)) * 3600).ToString("F2", cultureInfo);

                return $"{latDegrees}°{latMinutes}'{latSeconds}\"{latDirection}/{lonDegrees}°{lonMinutes}'{lonSeconds}\"{lonDirection}";
            }
            double latValue = Math.Floor(Math.Abs(latitude * 1_000_000));
            double lonValue = Math.Floor(Math.Abs(longitude * 1_000_000));

            return $"{latValue}{latDirection}/{lonValue}{lonDirection}";
        }

        private static double DegreesToRadians(this double degrees) {
            return degrees * Math.PI / 180;
        }
        private static double RadiansToDegrees(this double radians) {
            return radians * 180 / Math.PI;
        }
    }
}
