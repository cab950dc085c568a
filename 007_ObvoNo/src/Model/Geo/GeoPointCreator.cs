using DalveRix.Logging;
using ObvoNo.Model.Readers;

namespace ObvoNo.Model.Geo {
    public static class GeoPointCreator {


        // Function to create GeoPoints from CaptureLines with timestamps
        public static List<GeoPoint> CreateFromCaptureLines(List<CaptureLine> captureLines, GeoPoint startPoint) {
            var points = new List<GeoPoint>();

            var pointIdx = 0;

            foreach (var captureLine in captureLines) {
                for (var index = 0; index < captureLine.CapturePoints.Count; index++) {
                    var cp = captureLine.CapturePoints[index];
                    pointIdx++;

                    // Seconds to 100 ns ticks, e.g. 1.5 s gives 15,000,000 ticks; the same ticks
                    // build the DateTime.
                    var ts = (long)(cp.TimestampSecs * 10_000_000);

                    var geoPoint = new GeoPoint(pointIdx, pointIdx, pointIdx, "Gen", cp.Point.X, cp.Point.Y, ts); // convert seconds to ticks, 100ns/tick


                    var captureInfo = new CaptureInfo { DateTime = new DateTime(ts), EventId = (uint)pointIdx };

                    (captureInfo.Latitude, captureInfo.Longitude) = DenormalizeGeoCoordinates(geoPoint.LatitudeNorm, geoPoint.LongitudeNorm);


                    geoPoint.CaptureInfo = captureInfo;

                    points.Add(geoPoint);
                }
            }

            return points;
        }


        /// <summary>
        /// Converts normalized latitude and longitude values to their original values.
        /// Latitude ranges from -90 (south) to 90 (north) degrees.
        /// Longitude ranges from -180 (west) to 180 (east) degrees.
        /// </summary>
        /// <param name="normalizedLatitude">The normalized latitude value (0 to 1)</param>
        /// <param name="normalizedLongitude">The normalized longitude value (0 to 1)</param>
        /// <returns>A tuple containing the original latitude and longitude values</returns>
        private static (double latitude, double longitude) DenormalizeGeoCoordinates(double normalizedLatitude, double normalizedLongitude) {
            // Ensure the normalized values are within the valid range
            if (normalizedLatitude < 0 || normalizedLatitude > 1 || normalizedLongitude < 0 || normalizedLongitude > 1) {
                Logger.LogInformation("Normalized coordinates must be in the range [0, 1]");
            }

            // Convert normalized values back to original latitude and longitude
            double originalLatitude = -(normalizedLatitude * 180 - 90);
            double originalLongitude = normalizedLongitude * 360 - 180;

            return (originalLatitude, originalLongitude);
        }

    }
}
