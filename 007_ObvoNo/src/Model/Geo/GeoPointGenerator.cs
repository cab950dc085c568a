/*
 * Produces synthetic capture tracks in normalized [0, 1] space and maps real capture records into
 * the same space. Generate walks the sites in order, turns each into a start point and lets
 * GeneratePoints grow a random track from it. The point index and the tick clock are passed by
 * reference, so numbering and time keep rising across sites. All draws come from one Random that
 * is reset from the seed at the start of Generate, so equal seeds and sites give equal points.
 */
using DalveRix.Logging;
using ObvoNo.Model.Readers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace ObvoNo.Model.Geo {
    public class GeoPointGenerator {
        /// <summary>
        /// Every draw shares this instance, so adding or reordering a draw changes all later
        /// points.
        /// </summary>
        private Random _rnd;
        private int _seed;
        private bool _sameSeedEachSite = false;

        /// <summary>
        /// After each run, this is the chance of choosing a new origin. Of those choices, 0.75 go
        /// back to the site start and the rest to a random point already made, that is 0.1875 and
        /// 0.0625 per run.
        /// </summary>
        double newTargetProbability = 0.25;
        double originalStartProbability = 0.75;

        int _eventIntervalMin = 5;
        int _eventIntervalMax = 15;

        /// <summary>
        /// With 100 and 4, a site aims for 96 to 103 generated points.
        /// </summary>
        int _pointsPerSite = 100;
        int _pointCountVariance = 4;

        double _maxDistance = 0.05;

        public GeoPointGenerator(int seed) {
            _seed = seed;
            _rnd = new Random(seed);

            // Equal bounds make Random.Next return 5, so each generated tick is exactly 5 after
            // the one before, instead of the 5 to 14 the field defaults allow.
            _eventIntervalMin = 5;
            _eventIntervalMax = 5;
        }
        public int Seed {
            get { return _seed; }
            set {
                _seed = value;
                _rnd = new Random(_seed);
            }
        }

        /// <summary>
        /// Grows one site's track: the start point, then straight runs of evenly spaced points from
        /// the current origin toward random targets until the count is met. On return, iPoint and
        /// iTime hold the last point's index and tick.
        /// </summary>
        private List<GeoPoint> GeneratePoints(GeoPoint startPoint, int numberOfPoints, int pointCountVariance, double maxDistance, ref int iPoint, ref long iTime) {
            if (_sameSeedEachSite)
                _rnd = new Random(_seed);

            // When the variance exceeds the nominal count, the site gets an empty list without
            // even its start point, and the counters are set to the start point's values.
            if (numberOfPoints - pointCountVariance < 0) {
                iPoint = startPoint.Index;
                iTime = startPoint.Timestamp;
                return new List<GeoPoint>();
            }

            // The start point also gets capture details: the incoming tick value as DateTime, the
            // incoming counter as event id, and degrees mapped back from its normalized values.
            var captureInfo = new CaptureInfo();
            captureInfo.DateTime = new DateTime(iTime);
            captureInfo.EventId = (uint)iPoint;
            var (denormLat, denormLng) = DenormalizeGeoCoordinates(startPoint.LatitudeNorm, startPoint.LongitudeNorm);
            captureInfo.Latitude = denormLat;
            captureInfo.Longitude = denormLng;
            startPoint.CaptureInfo = captureInfo;

            List<GeoPoint> points = new List<GeoPoint> { startPoint };
            // Random.Next excludes its upper bound, so the target lies in [n - v, n + v - 1].
            int pointCountTarget = _rnd.Next(
                numberOfPoints - pointCountVariance, numberOfPoints + pointCountVariance);

            var currOrigin = startPoint;
            iTime = currOrigin.Timestamp;
            iPoint = currOrigin.Index;
            while (points.Count - 1 < pointCountTarget) { // accounts for the first point that is not random
                GeoPoint newTarget = GenerateRandomPoint(currOrigin, maxDistance);
                // The run length is drawn from 1 to the number of points still missing, so a run
                // never overshoots: a target of 96 with only the start listed gives Next(1, 97),
                // that is 1 to 96.
                int interpolationFactor = _rnd.Next(1, pointCountTarget - points.Count + 2);

                GeoPoint prevGeo = currOrigin;
                // prevGeo stays at currOrigin, so points sit evenly along one segment and the last
                // one lands on the target: k = 4 gives t = 0.25, 0.5, 0.75, 1.
                for (int i = 1; i <= interpolationFactor; i++) {
                    iPoint += 1;
                    iTime = GenerateTimestamp(iTime);

                    double t = (double)i / interpolationFactor; // Subtle interpolation factor

                    double interpolatedX = prevGeo.X + t * (newTarget.X - prevGeo.X);
                    double interpolatedY = prevGeo.Y + t * (newTarget.Y - prevGeo.Y);

                    // Ensure points stay in UnitSquare
                    interpolatedX = Math.Max(0, Math.Min(1, interpolatedX));
                    interpolatedY = Math.Max(0, Math.Min(1, interpolatedY));

                    GeoPoint newGeo = new GeoPoint(
                        iPoint, iPoint, iPoint, "Gen",
                        interpolatedX, interpolatedY, iTime);

                    captureInfo = new CaptureInfo();
                    captureInfo.DateTime = new DateTime(iTime);
                    captureInfo.EventId = (uint)iPoint;
                    (denormLat, denormLng) = DenormalizeGeoCoordinates(
                        newGeo.LatitudeNorm, newGeo.LongitudeNorm);
                    captureInfo.Latitude = denormLat;
                    captureInfo.Longitude = denormLng;
                    newGeo.CaptureInfo = captureInfo;

                    points.Add(newGeo);
                }

                // If the origin is not replaced, the next run again leaves from the same origin
                // rather than from the last target.
                if (points.Count - 1 < pointCountTarget) {
                    if (_rnd.NextDouble() < newTargetProbability) {
                        if (_rnd.NextDouble() < originalStartProbability)
                            currOrigin = startPoint;
                        else
                            currOrigin = points[_rnd.Next(0, points.Count)];
                    }
                }

            }

            return points;
        }

        /// <summary>
        /// Draws an angle and a distance below maxDistance from origin. If the result falls outside
        /// [0.1, 0.9] on either axis, both coordinates move halfway toward 0.5, so (0.95, 0.5)
        /// becomes (0.725, 0.5). A final clamp keeps the point in the unit square.
        /// </summary>
        private GeoPoint GenerateRandomPoint(GeoPoint origin, double maxDistance) {
            double angle = _rnd.NextDouble() * 2 * Math.PI;

            double distance = _rnd.NextDouble() * maxDistance;

            double randX = origin.X + Math.Cos(angle) * distance;
            double randY = origin.Y + Math.Sin(angle) * distance;

            // Define the central zone for uniformity bias
            double zoneMinX = 0.1;
            double zoneMaxX = 1-zoneMinX;
            double zoneMinY = 0.1;
            double zoneMaxY = 1-zoneMinY;

            // towardCenterProbability: 1.0 = keep position, 0.0 = move fully to the center
            double towardCenterProbability = 0.5;

            if (randX < zoneMinX || randX > zoneMaxX || randY < zoneMinY || randY > zoneMaxY) {
                // Interpolate toward the center based on the probability
                double centerXInterpolated = towardCenterProbability * randX + (1 - towardCenterProbability) * 0.5;
                double centerYInterpolated = towardCenterProbability * randY + (1 - towardCenterProbability) * 0.5;

                randX = centerXInterpolated;
                randY = centerYInterpolated;
            }

            // Ensure points stay in UnitSquare
            randX = Math.Max(0, Math.Min(1, randX));
            randY = Math.Max(0, Math.Min(1, randY));

            return new GeoPoint(-1, -1, -1, "Gen", // to set after getting target points
                randX, randY, GenerateTimestamp(origin.Timestamp));
        }
        private long GenerateTimestamp(long fromTime) {
            return fromTime + _rnd.Next(_eventIntervalMin, _eventIntervalMax);
        }

        /// <summary>
        /// Maps into the given box as (x, y), longitude first: x = (lng - minLng) / lngSpan and y =
        /// 1 - (lat - minLat) / latSpan. In a latitude box from 39.9 to 41.1, latitude 40 gives y =
        /// 1 - 0.1/1.2 ≈ 0.917.
        /// </summary>
        private (double, double) NormalizeGeoCoordinatesRelative(
                            double latitude, double longitude, double minLatitude, double maxLatitude, double minLongitude, double maxLongitude) {
            // Normalize to the range [0, 1]
            double normalizedLatitude = (latitude - minLatitude) / (maxLatitude - minLatitude);
            double normalizedLongitude = (longitude - minLongitude) / (maxLongitude - minLongitude);

            // Invert latitude so that larger values (closer to the equator) are at the top
            normalizedLatitude = 1 - normalizedLatitude;

            // Ensure the normalized values are within the range [0, 1]
            // This is especially handy due to rounding errors
            normalizedLatitude = Math.Clamp(normalizedLatitude, 0, 1);

            return (Math.Clamp(normalizedLongitude, 0, 1), normalizedLatitude);
        }

        // this ensures the central map will have a uniform layout
        public (double, double) NormalizeGeoCoordinates(double latitude, double longitude) {
            // Normalize to the range [0, 1]
            double normalizedLatitude = (latitude + 90) / 180;
            // Whole-world mapping, returned as (x, y): latitude 45 gives y = 1 - 135/180 = 0.25
            // and longitude -75 gives x = 105/360 ≈ 0.292. Valid degrees always land in [0, 1].
            double normalizedLongitude = (longitude + 180) / 360;

            // Invert latitude so that larger values (closer to the equator) are at the top
            normalizedLatitude = 1 - normalizedLatitude;

            return (normalizedLongitude, normalizedLatitude);
        }

        /// <summary>
        /// Inverse of NormalizeGeoCoordinates, with its first argument treated as y: 0.25 gives 90
        /// - 45 = 45 and 0.292 gives about -75. Out-of-range input is only logged, and the result
        /// is still returned.
        /// </summary>
        public (double, double) DenormalizeGeoCoordinates(
                                    double normalizedLatitude, double normalizedLongitude) {
            if (normalizedLatitude < 0 || normalizedLatitude > 1 || normalizedLongitude < 0 || normalizedLongitude > 1) {
                Logger.LogInformation("Normalized coordinates must be in the range [0, 1]");
            }

            double lat = -(normalizedLatitude * 180) + 90;
            double lon = (normalizedLongitude * 360) - 180;
            return (lat, lon);
        }

        public void ApplyGeoPosition(double latitude, double longitude, List<GeoPoint> points) {
            foreach (var p in points) {
                p.LatitudeAbs = p.LatitudeNorm + latitude;
                p.LongitudeAbs = p.LongitudeNorm + longitude;
            }
        }
        public int SitePointCount {
            get { return _pointsPerSite; }
            set { _pointsPerSite = value; }
        }
        public List<GeoPoint> Generate(GeoPosition[] sites, out GeoPoint[] sitePoints) {
            _rnd = new Random(_seed);
            int iPoint = 0;
            // Ticks start at 1000. After each site 100000 is added, and the next site's start
            // point takes that value.
            long iTime = 1000;
            var result = new List<GeoPoint>();
            sitePoints = new GeoPoint[sites.Length];
            int iSite = 0;
            foreach (var site in sites) {
                var geoNorm = this.NormalizeGeoCoordinates(site.Latitude, site.Longitude);
                if (!this.WithinNormalizedRange(geoNorm.Item1, geoNorm.Item2))
                    throw new ArgumentOutOfRangeException("GeoPointGenerator.Generate: geo location normalization failed!");

                Logger.LogInformation(
                    $"\nStarting (x,y): ({geoNorm.Item1:0.00}, {geoNorm.Item2:0.00}) " +
                    $"GeoAbs: ({site.Latitude}, {site.Longitude})");

                // Bumped before use, so indices start at 1 and each start point follows the
                // previous site's last index.
                iPoint++;
                var startPoint = new GeoPoint(
                    iPoint, iPoint, iPoint, "Gen", geoNorm.Item1, geoNorm.Item2, iTime);
				if (!this.WithinNormalizedRange(startPoint.X, startPoint.Y))
					throw new ArgumentOutOfRangeException("GeoPointGenerator.Generate: produced a point outside normalized range!");

				startPoint.Site = site;
                sitePoints[iSite] = startPoint;

				var points = this.GeneratePoints(startPoint,
                    _pointsPerSite, _pointCountVariance, _maxDistance, ref iPoint, ref iTime);
                this.ApplyGeoPosition(site.Latitude, site.Longitude, points);

                foreach (var p in points)
					Logger.LogInformation($"{p}");

				result.AddRange(points);

				iTime = iTime + 100000;
                ++iSite;
            }

            return result;
        }

        /// <summary>
        /// Maps real captures into [0, 1] relative to their own bounding box, widened by 10% of its
        /// span on each side and cut at the world limits. Points are indexed from 0 in list order.
        /// </summary>
        public List<GeoPoint> ConvertCaptureInfos(List<CaptureInfo> captures) {
            var result = new List<GeoPoint>();
            if (captures == null || !captures.Any()) {
                Logger.LogInformation("No captures exist!");
                return result;
            }

            double latMin = captures.Min(s => s.Latitude);
            double latMax = captures.Max(s => s.Latitude);
            double lngMin = captures.Min(s => s.Longitude);
            double lngMax = captures.Max(s => s.Longitude);

            double padding = 0.1;

            double latitudeRange = latMax - latMin;
            double longitudeRange = lngMax - lngMin;
            Logger.LogInformation($"latitudeRange: {latitudeRange:0.000}, longitudeRange: {longitudeRange:0.000}");

            // Example: latitudes from 40 to 41 give a span of 1 and padding of 0.1, so the box
            // runs from 39.9 to 41.1.
            double paddingLat = latitudeRange * padding;
            double paddingLng = longitudeRange * padding;

            double normalizationMinLat = latMin - paddingLat;
            double normalizationMaxLat = latMax + paddingLat;

            double normalizationMinLng = lngMin - paddingLng;
            double normalizationMaxLng = lngMax + paddingLng;

            normalizationMinLat = Math.Max(normalizationMinLat, -90);  // Latitude can't be less than -90
            normalizationMaxLat = Math.Min(normalizationMaxLat, 90);   // Latitude can't be greater than 90
            normalizationMinLng = Math.Max(normalizationMinLng, -180); // Longitude can't be less than -180
            normalizationMaxLng = Math.Min(normalizationMaxLng, 180);  // Longitude can't be greater than 180

            int i = 0;
            foreach(CaptureInfo capInfo in captures) {
                var geoNorm = NormalizeGeoCoordinatesRelative(
                    capInfo.Latitude, capInfo.Longitude,
                    normalizationMinLat, normalizationMaxLat,
                    normalizationMinLng, normalizationMaxLng);
                var geoPoint = new GeoPoint(
                    i, (int)capInfo.EventId, capInfo.ImageID, capInfo.CameraSerialNo,
                    geoNorm.Item1, geoNorm.Item2, capInfo.Timestamp);
                geoPoint.CaptureInfo = capInfo;
                result.Add(geoPoint);
                ++i;
            }

            return result;
        }

        /// <summary>
        /// Returns the next multiple of 1000 strictly above num: 1500 gives 2000, 2000 gives 3000,
        /// and 0 gives 1000.
        /// </summary>
        private int RoundUpToNextThousandOrIncrementByThousand(int num) {
            int next = ((num + 999) / 1000) * 1000;
            if (next <= num) next += 1000;
            return next;
        }

        /// <summary>
        /// Bounds are inclusive, so 0 and 1 pass.
        /// </summary>
        private bool WithinNormalizedRange(double x, double y) {
            if (x < 0 || y < 0) return false;
            if (x > 1 || y > 1) return false;
            return true;
        }
    }
}
