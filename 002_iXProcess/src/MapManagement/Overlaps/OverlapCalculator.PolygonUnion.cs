using SolviZa;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace iXProcess.MapManagement.Overlaps
{
    internal partial class OverlapCalculator
    {
        private static readonly GeometryFactory _geometryFactory = new GeometryFactory();

        /// <summary>
        /// The outline of the ground two polygons cover together, on latitude/longitude in degrees.
        /// When the union falls apart in pieces, the largest piece is kept.
        /// </summary>
        private static GeoPolygon UnionPolygons(GeoPolygon polygon1, GeoPolygon polygon2)
        {
            Geometry union = ToGeometry(polygon1).Union(ToGeometry(polygon2));
            Polygon largest = Enumerable.Range(0, union.NumGeometries)
                .Select(i => union.GetGeometryN(i)).OfType<Polygon>()
                .OrderByDescending(p => p.Area).FirstOrDefault();

            List<GeoPoint> points = new List<GeoPoint>();
            if (largest != null)
            {
                Coordinate[] ring = largest.ExteriorRing.Coordinates;
                // The ring repeats its first point at the end; the polygon closes itself.
                for (int i = 0; i < ring.Length - 1; i++)
                {
                    points.Add(new LatLongPoint(new DegreeAngle(ring[i].Y), new DegreeAngle(ring[i].X)));
                }
            }
            return new GeoPolygon(points);
        }

        private static Geometry ToGeometry(GeoPolygon polygon)
        {
            List<Coordinate> coordinates = polygon.getPoints().Select(p => new Coordinate(p.Longitude.Degrees, p.Latitude.Degrees)).ToList();
            coordinates.Add(coordinates[0]);
            Geometry geometry = _geometryFactory.CreatePolygon(coordinates.ToArray());
            return geometry.IsValid ? geometry : geometry.Buffer(0);
        }
    }
}
