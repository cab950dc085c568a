/*
 * Works out a latitude/longitude box around a list of geo points. FindGeoExtremities picks the
 * indices of the extreme points, and FindBoundingBoxCoordinates turns them into a north-west
 * corner, a south-east corner and their midpoint. ExpandBoundingBox pushes such a box outward by a
 * percentage and recomputes the midpoint. Midpoints come from the plain average in
 * FindCenterPoint. Bad input is logged and answered with three nulls, except that identical
 * corners make FindCenterPoint throw.
 */
using SolviZa;
using DalveRix.Logging;
using System;
using System.Collections.Generic;

namespace VelvaTo.Utils.BoundingBoxFinderTest
{
    public static class BoundingBoxFinder
    {
        public static (GeoPoint topLeft, GeoPoint bottomRight, GeoPoint center) FindBoundingBoxCoordinates(List<GeoPoint> geoPoints)
        {
            if (geoPoints == null || geoPoints.Count < 2)
            {
                Logger.LogWarning("The geoPoints list must contain at least two points.", nameof(geoPoints));
                return (null, null, null); // Tuple of null GeoPoints if the list is invalid
            }

            var (maxLatIndex, minLatIndex, maxLonIndex, minLonIndex) = FindGeoExtremities(geoPoints);

            // All four indices are 0 only when every non-null point shares the latitude and
            // longitude of point 0, or when every point is null; such a box would have identical
            // corners.
            if (maxLatIndex == 0 && minLatIndex == 0 && maxLonIndex == 0 && minLonIndex == 0)
            {
                return (null, null, null); // Tuple of null GeoPoints if no valid geopoints extremities found
            }

            // The top edge is read from maxLatIndex and the bottom edge from minLatIndex, and
            // FindCenterPoint only averages, so the centre does not depend on their order.
            double maxLat = geoPoints[maxLatIndex].Latitude.Degrees; // maxLatIndex returns the latitude closest to the North pole.
            double minLon = geoPoints[minLonIndex].Longitude.Degrees;
            double minLat = geoPoints[minLatIndex].Latitude.Degrees;
            double maxLon = geoPoints[maxLonIndex].Longitude.Degrees;

            // Example: points (10, 20), (12, 25) and (11, 22) give centre (11, 22.5), top-left
            // (12, 20) and bottom-right (10, 25).
            GeoPoint centerPoint = FindCenterPoint(maxLat, minLat, minLon, maxLon);

            GeoPoint topLeft = PositionToGeoPoint(maxLat, minLon);
            GeoPoint bottomRight = PositionToGeoPoint(minLat, maxLon);

            return (topLeft, bottomRight, centerPoint);
        }

        /// <summary>
        /// Takes the arithmetic mean of each pair, so the order within a pair does not matter;
        /// latitudes 10 and 12 with longitudes 20 and 25 give (11, 22.5). Throws only when both
        /// latitudes and both longitudes are equal.
        /// </summary>
        public static GeoPoint FindCenterPoint(double minLatitude, double maxLatitude, double minLongitude, double maxLongitude)
        { 
            // Sanity check: Ensure that the two corners don't refer to the same geographic point.
            if (minLatitude == maxLatitude && minLongitude == maxLongitude)
            {
                throw new ArgumentException("Corners must define a bounding box. They cannot be the same point!");
            }

            var center_lat = (minLatitude + maxLatitude) / 2;
            var center_long = (minLongitude + maxLongitude) / 2;

            return PositionToGeoPoint(center_lat, center_long);
        }

        /// <summary>
        /// Expects non-null corners with topLeft north-west of bottomRight, as
        /// FindBoundingBoxCoordinates returns them. The center passed in is ignored and recomputed,
        /// and expansionPcent 0 returns the same corners.
        /// </summary>
        public static (GeoPoint topLeft, GeoPoint bottomRight, GeoPoint center) ExpandBoundingBox((GeoPoint topLeft, GeoPoint bottomRight, GeoPoint center) boundingBox, double expansionPcent = 0.0)
        {
            GeoPoint topLeft = boundingBox.topLeft;
            GeoPoint bottomRight = boundingBox.bottomRight;

            var height = Math.Max(topLeft.Latitude.Degrees, bottomRight.Latitude.Degrees) - Math.Min(topLeft.Latitude.Degrees, bottomRight.Latitude.Degrees);
            var width = Math.Max(topLeft.Longitude.Degrees, bottomRight.Longitude.Degrees) - Math.Min(topLeft.Longitude.Degrees, bottomRight.Longitude.Degrees);

            // Calcul des nouvelles coordonnées du coin en haut à gauche
            var heightOffset = height * (expansionPcent / 100.0);
            var widthOffset = width * (expansionPcent / 100.0);
            // Each side moves out by expansionPcent of the full extent, so each dimension grows by
            // twice that. Height 2 and width 5 at 10 give offsets 0.2 and 0.5, which turn (12,
            // 20)/(10, 25) into (12.2, 19.5)/(9.8, 25.5). A negative value moves the sides inward.
            var newTopLeftLat = topLeft.Latitude.Degrees + heightOffset;
            var newTopLeftLon = topLeft.Longitude.Degrees - widthOffset;

            // Calcul des nouvelles coordonnées du coin en bas à droite
            var newBottomRightLat = bottomRight.Latitude.Degrees - heightOffset;
            var newBottomRightLon = bottomRight.Longitude.Degrees + widthOffset;

            var centerPoint = FindCenterPoint(newTopLeftLat, newBottomRightLat, newTopLeftLon, newBottomRightLon);

            return (PositionToGeoPoint(newTopLeftLat, newTopLeftLon), PositionToGeoPoint(newBottomRightLat, newBottomRightLon), centerPoint);
        }

        private static (int maxLatIndex, int minLatIndex, int maxLonIndex, int minLonIndex) FindGeoExtremities(List<GeoPoint> points)
        {
            if (points == null || points.Count == 0)
            {
                Logger.LogWarning("The points list must not be null or empty.", nameof(points));
                return (0, 0, 0, 0);
            }

            // Starting at the opposite extremes lets the first non-null point set all four
            // records.
            double maxLat = double.MinValue, minLat = double.MaxValue, maxLon = double.MinValue, minLon = double.MaxValue;
            int maxLatIndex = 0, minLatIndex = 0, maxLonIndex = 0, minLonIndex = 0;

            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                if (point == null) continue;

                // Shifting by 90 and 180 adds the same constant to every point, so it does not
                // change which index is largest or smallest, and only the indices are returned.
                var latitude = point.Latitude.Degrees + 90.0;
                var longitude = point.Longitude.Degrees + 180.0;

                // Strict comparisons keep the first index on ties; two points both at latitude 12
                // leave maxLatIndex on the earlier one.
                if (latitude > maxLat)
                {
                    maxLat = latitude;
                    maxLatIndex = i;
                }
                if (latitude < minLat)
                {
                    minLat = latitude;
                    minLatIndex = i;
                }
                if (longitude > maxLon)
                {
                    maxLon = longitude;
                    maxLonIndex = i;
                }
                if (longitude < minLon)
                {
                    minLon = longitude;
                    minLonIndex = i;
                }
            }

            return (maxLatIndex, minLatIndex, maxLonIndex, minLonIndex);          
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static GeoPoint PositionToGeoPoint(double latitude, double longitude)
        {
            return new LatLongPoint(new DegreeAngle(latitude), new DegreeAngle(longitude));
        }
    }
}
