/*
 * Geometry helpers for GeoPoint lists and GeoPolygons. One orders points by their bearing from a
 * centre, measured relative to a heading. One merges two polygons through NetTopologySuite. One
 * computes a planar shoelace area in metres around the first vertex.
 */
using NetTopologySuite.Geometries;
using SolviZa;
using System.Windows;

namespace iXProcess.Project
{
    public static class GeoMappingUtils
    {
        public static List<GeoPoint> SortPointsClockwise(List<GeoPoint> points, GeoPoint center, double yaw)
        {
            var bearings = points.Select(point => RelativeAngleBetweenGeoPoints(center, point, yaw)).ToList();
            // Each point is paired with its relative angle, and the points are ordered by
            // ascending angle. Points that compare equal as dictionary keys make ToDictionary
            // throw.
            return points.Zip(bearings, (x, y) => (Item1: x, Item2: y)).ToDictionary(x => x.Item1, x => x.Item2)
                .OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
        }

        /// <summary>
        /// Outline of the area both polygons cover (e.g. the two NIR footprints of a PAS Pana
        /// capture). Polygons that do not touch give the outline of their convex hull.
        /// </summary>
        public static GeoPolygon UnionPolygons(GeoPolygon first, GeoPolygon second)
        {
            var factory = new GeometryFactory();
            Polygon ToPolygon(GeoPolygon polygon)
            {
                var coordinates = polygon.getPoints().Select(p => new Coordinate(p.Longitude.Degrees, p.Latitude.Degrees)).ToList();
                // NetTopologySuite needs a closed ring, so the first coordinate is appended. X is
                // longitude and Y is latitude, both in degrees. An empty polygon throws at
                // coordinates[0].
                coordinates.Add(coordinates[0]);
                return factory.CreatePolygon(coordinates.ToArray());
            }

            Geometry union = ToPolygon(first).Union(ToPolygon(second));
            // Polygons that do not touch union to a MultiPolygon, so the cast gives null and the
            // convex hull is taken instead.
            var outline = union as Polygon ?? (Polygon)union.ConvexHull();
            // The ring is closed; its last coordinate repeats the first.
            var points = outline.ExteriorRing.Coordinates.SkipLast(1)
                .Select(c => (GeoPoint)new LatLongPoint(new Angle(c.Y * Math.PI / 180), new Angle(c.X * Math.PI / 180)))
                .ToList();
            return new GeoPolygon(points);
        }

        private static double RelativeAngleBetweenGeoPoints(GeoPoint p1, GeoPoint p2, double yaw)
        {
            // The heading is folded into 0..360 and subtracted from the azimuth. For example,
            // azimuth 10 and yaw -90 give (10 - 270 + 360) % 360 = 100.
            return (new PolarPoint(p1.getRangeAndBearing(p2)).Azimuth.Degrees - (yaw + 360) % 360 + 360) % 360;
        }

        private static double GetArea(GeoPolygon polygon)
        {
            var points = polygon.getPoints();

            if (points.Count < 3)
                return 0.0;

            var worldPoints = new List<WorldPoint>();
            // Vertices become metre offsets from the first vertex, which is the default
            // WorldPoint. For example, offsets (0,0), (4,0) and (0,3) give a sum of 12 and an area
            // of 6.
            worldPoints.Add(new WorldPoint());
            for (var i = 1; i < points.Count; i++)
                worldPoints.Add(points[0].getRangeAndBearing(points[i]));

            var sum = 0.0;
            int j;
            for (j = 0; j < worldPoints.Count - 1; ++j)
                sum += worldPoints[j].X.MeterValue * worldPoints[j + 1].Y.MeterValue - worldPoints[j + 1].X.MeterValue * worldPoints[j].Y.MeterValue; // X(j) * Y(j+1) - X(j+1) * Y(j)

            sum += worldPoints[j].X.MeterValue * worldPoints[0].Y.MeterValue - worldPoints[0].X.MeterValue * worldPoints[j].Y.MeterValue; // X(j) * Y(j+1) - X(j+1) * Y(j)

            sum /= 2.0;

            return Math.Abs(sum);
        }
    }
}
