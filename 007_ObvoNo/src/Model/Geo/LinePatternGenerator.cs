using ObvoNo.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using static ObvoNo.Model.Geo.PositionFinder;

namespace ObvoNo.Model.Geo
{

    /// <summary>
    /// Builds random line patterns inside the unit square, then places them as geo points around a
    /// site. The same seed and offsets reproduce the same patterns, since every random draw comes
    /// from one Random.
    /// </summary>
    public class LinePatternGenerator
    {
        public List<LinePattern> Patterns;
        public List<CaptureLine> AllCaptureLines { get; private set; }
        public List<GeoPoint> AllGeoPoints { get; private set; }

        public GeoPoint Site { get; private set; }

        private int _seed;
        private Random _rand;
        private double _maxRandGuideLinePointOffset;
        private double _maxRandLinePointOffset;

        public Random Random { get { return _rand; } }

        /// <summary>
        /// A seed of -1 picks a seed in [0, 100) and prints it so that run can be repeated. Any
        /// other value is used as given.
        /// </summary>
        public LinePatternGenerator(int seed, double maxRandGuideLinePointOffset, double maxRandLinePointOffset)
        {
            if (seed == -1)
            {
                var rng = new Random();
                _seed = rng.Next(0, 100);
                Console.WriteLine($"Seed generated {_seed}");
            }
            else
            {
                _seed = seed;
            }

            _rand = new Random(_seed);
            _maxRandGuideLinePointOffset = maxRandGuideLinePointOffset;
            _maxRandLinePointOffset = maxRandLinePointOffset;

            Patterns = new List<LinePattern>();
        }

        private const double kEarthRadiusKm = 6371d;

        /// <summary>
        /// Clears earlier patterns, then builds one pattern per placed zone. Fewer patterns than
        /// patternCount result when zones cannot be placed.
        /// </summary>
        public void Generate(GeoPosition site, int patternCount)
        {
            Patterns.Clear();

            int numBaseLinesPerPattern = 0;
            // Shares this generator's Random, so guide line draws interleave with the zone, angle
            // and count draws; reordering calls changes every later result for a seed.
            LinePointGenerator lpg = new LinePointGenerator(_rand, _maxRandGuideLinePointOffset, _maxRandLinePointOffset);

            // Timestamps start at 5 seconds, and each later pattern starts 500 seconds after the
            // previous pattern's last capture point.
            double timestampOffsetInSeconds = 5;
            var timestampOffsetBetweenLinesInSeconds = 500;

            // Zone widths and heights lie in [0.4, 0.8], and a zone may have at most 20% of its
            // own area covered by any one earlier zone.
            List<UnitZone> zones = LinePatternGenerator.CreateZones(patternCount, 0.4, 0.8, 0.4, 0.8, 0.2, _rand);
            int bl = 0;
            double angle = 0;
            for (int i = 0; i < zones.Count; ++i)
            {
                var zone = zones[i];

                // For now center the guidelines within the zones which will tend to then also center the baseline within the zone.
                double zoneWidth = zone.Max.X - zone.Min.X;
                double zoneHeight = zone.Max.Y - zone.Min.Y; // Max in UnitZone can exceed 1 while max of UnitSquare can not.
                double hypotenuse = Math.Sqrt(zoneWidth * zoneWidth + zoneHeight * zoneHeight);
                // Half the zone diagonal is passed as the minimum spacing between the two guide
                // line midpoints. For a 0.6 by 0.8 zone the diagonal is 1.0, so the spacing is
                // 0.5.
                double minGuideLineLength = hypotenuse * 0.5; // Currently can be shorter than this but not longer.

                // Whole degrees in [0, 360).
                angle = _rand.Next(360);
                System.Diagnostics.Trace.WriteLine($"\nGeneration {i + 1} Zone {zone} Angle: {angle}");
                lpg.GenerateGuideLines(zone.Min, zone.Max, angle, minGuideLineLength);
                System.Diagnostics.Trace.WriteLine($"GuideLine1: {lpg.GuideLine1}");
                System.Diagnostics.Trace.WriteLine($"GuideLine2: {lpg.GuideLine2}");
                // Continues marker and number sequences from the previous pattern's last base line
                // number: after number 7, numbering starts at 8 and the first marker is 'I'.
                lpg.CreateBaseLinesBetweenGuideLinePoints(bl > 0 ? bl + 1 : 0);

                LinePattern pattern = new LinePattern(lpg.BaseLines, zone.Min, zone.Max);
                // Between 10 and 14 base lines, since the upper bound of Next is exclusive.
                numBaseLinesPerPattern = _rand.Next(10, 15);
                pattern.CreateCaptureLinesFromBaseLines(numBaseLinesPerPattern, timestampOffsetInSeconds, 5);
                // A random start decides whether the first or the second capture line is flown
                // reversed.
                bool firstReversed = _rand.Next(2) == 1;
                pattern.ReverseAlternatingLinesAndReMapTimestamps(firstReversed);
                pattern.TraceCaptureLines("Post-reversal");
                Patterns.Add(pattern);

                // Adds the pattern's last timestamp to the running offset, so offsets accumulate
                // across patterns. This reads Last() and throws if a pattern has no capture lines
                // or points.
                timestampOffsetInSeconds += pattern.CaptureLines.Last().CapturePoints.Last().TimestampSecs + timestampOffsetBetweenLinesInSeconds;
                // Give timestamp an offset between patterns
                bl = pattern.CaptureLines.Last().BaseLine.Number;
            }

            // The site must be created before geo points, because they are placed relative to its
            // normalized X and Y.
            this.Site = CreateSite(site.Latitude, site.Longitude);
            AllCaptureLines = CollectCaptureLines();

            // Create the geo points of all capture lines relative to the site.
            AllGeoPoints = GeoPointCreator.CreateFromCaptureLines(AllCaptureLines, this.Site);

            // Only points within the radius of a 100 square kilometer circle around the site are
            // moved; the radius is sqrt(100/π), about 5.64.
            AssignGeoCoordinates(this.Site, 100, AllGeoPoints);

        }

        /// <summary>
        /// Generates a list of non-overlapping (or mostly non-overlapping) zones.
        /// </summary>
        /// <param name="zoneCount">Number of zones to create</param>
        /// <param name="rand">An instance of System.Random for pseudo-random sizes and placements</param>
        /// <returns>List of UnitZone objects</returns>
        public static List<UnitZone> CreateZones(int zoneCount, double minWidth, double maxWidth, double minHeight, double maxHeight, double maxOverlap, Random rand)
        {
            List<UnitZone> placedZones = new List<UnitZone>(zoneCount);

            // Generate each zone one by one
            for (int zoneIndex = 0; zoneIndex < zoneCount; zoneIndex++)
            {
                bool placed = false;

                // Attempt up to 10000 times to place this particular zone with acceptable overlap
                for (int attempt = 0; attempt < 10000; attempt++)
                {
                    // Random size for this new zone
                    double width = minWidth + (maxWidth - minWidth) * rand.NextDouble();
                    double height = minHeight + (maxHeight - minHeight) * rand.NextDouble();

                    // Pick random minimum corner so zone stays within [0..1] range
                    double minX = rand.NextDouble() * (1.0 - width);
                    double minY = rand.NextDouble() * (1.0 - height);

                    // Construct candidate zone: Min is bottom-left, Max is top-right
                    UnitZone candidate = new UnitZone(new Point2D(minX, minY), new Point2D(minX + width, minY + height));

                    // Check overlap with all previously placed
                    bool overlapsTooMuch = false;
                    foreach (var existing in placedZones)
                    {
                        double overlapArea = candidate.Intersection(existing).Area;
                        if (overlapArea > 0)
                        {
                            // fraction of candidate overlapped
                            double overlapRatio = overlapArea / candidate.Area;
                            // allow maxOverlap fraction
                            if (overlapRatio > maxOverlap)
                            {
                                overlapsTooMuch = true;
                                break;
                            }
                        }
                    }

                    if (!overlapsTooMuch)
                    {
                        placedZones.Add(candidate);
                        placed = true;
                        break; // success, move on to next zone
                    }
                }

                if (!placed)
                {
                    System.Diagnostics.Trace.WriteLine($"Could not place zone #{zoneIndex + 1} after {10000} attempts.");
                }
            }

            return placedZones;
        }

        public List<CaptureLine> CollectCaptureLines()
        {
            List<CaptureLine> allCaptureLines = new List<CaptureLine>();
            // Resets the property to an empty list; the collected lines are only in the returned
            // list.
            AllCaptureLines = new List<CaptureLine>();

            foreach (LinePattern pattern in Patterns)
            {
                allCaptureLines.AddRange(pattern.CaptureLines);
            }

            return allCaptureLines;
        }

        /// <summary>
        /// Maps latitude [-90, 90] and longitude [-180, 180] to [0, 1]. Latitude is flipped so
        /// north is at y 0: latitude 45 gives y 0.25, longitude 90 gives x 0.75.
        /// </summary>
        public (double x, double y) NormalizeGeoCoordinates(double latitude, double longitude)
        {
            // Normalize latitude to range [0, 1]
            double normalizedLatitude = (latitude + 90) / 180;

            // Normalize longitude to range [0, 1]
            double normalizedLongitude = (longitude + 180) / 360;

            // Adjust normalizedLatitude to fit the flipped y-axis
            normalizedLatitude = 1 - normalizedLatitude;

            return (normalizedLongitude, normalizedLatitude);
        }

        public GeoPoint CreateSite(double latitudeAbs, double longitudeAbs)
        {
            var normalized = NormalizeGeoCoordinates(latitudeAbs, longitudeAbs);
            return new GeoPoint(0, 0, 0, "Gen", normalized.x, normalized.y, 0L)
            {
                LatitudeAbs = latitudeAbs, LongitudeAbs = longitudeAbs,
            };
        }

        /// <summary>
        /// Adjusts each point’s lat/lon so that points within the radius of 100km^2 from center
        /// are shifted relative to the center location.
        /// </summary>
        /// <param name="center">Center of the area</param>
        /// <param name="areaInKilometers">Area in kilometers squared. Points outside of it are left unchanged.</param>
        /// <param name="geoPoints">Points whose coordinates are assigned</param>
        public void AssignGeoCoordinates(GeoPoint center, double areaInKilometers, List<GeoPoint> geoPoints)
        {
            // Radius in kilometers to create an area that is areaInKilometers.
            var radiusKm = Math.Sqrt(areaInKilometers / Math.PI);

            foreach (var geoPoint in geoPoints)
            {
                // Calculate distance/bearing from center to geoPoint
                double deltaX = geoPoint.X - center.X;
                double deltaY = geoPoint.Y - center.Y;
                double distanceKm = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                // Skip points that are outside of areaInKilometers
                if (distanceKm > radiusKm)
                {
                    continue;
                }

                double bearingRadians = Math.Atan2(deltaY, deltaX);

                // Angular distance from center to point
                double angularDistance = distanceKm / kEarthRadiusKm;

                // The angular distance is in radians, so the offsets are converted once by 180/π
                // into degrees.
                double latOffsetRad = angularDistance * Math.Cos(bearingRadians);
                double lonOffsetRad = angularDistance * Math.Sin(bearingRadians);

                double latOffsetDeg = latOffsetRad * (180.0 / Math.PI);
                double lonOffsetDeg = lonOffsetRad * (180.0 / Math.PI);

                // Subtracted because normalized y grows southward, which is the flip applied in
                // NormalizeGeoCoordinates.
                double destLatitude = center.LatitudeAbs - latOffsetDeg;
                double destLongitude = center.LongitudeAbs + lonOffsetDeg;

                geoPoint.LatitudeAbs = destLatitude;
                geoPoint.LongitudeAbs = destLongitude;

                // Update the CaptureInfo so that it has the real lat/lon values for this point.
                geoPoint.CaptureInfo.Latitude = destLatitude;
                geoPoint.CaptureInfo.Longitude = destLongitude;
            }
        }

        public void TracePatterns()
        {
            for (int i = 0; i < Patterns.Count; ++i)
            {
                System.Diagnostics.Trace.WriteLine($" Pattern {i + 1} ----------");
                Patterns[i].TraceCaptureLines($"Pattern {i + 1}");
            }
        }
    }
}
