// Stand-in for the native map engine's intersection tests between primitives: done for real with
// NetTopologySuite on the points kept on the primitives (latitude/longitude, planar in degrees).
using System.Collections.Generic;
using NetTopologySuite.Geometries;

public static unsafe partial class D
{
    private static readonly GeometryFactory factory = new GeometryFactory();

    /// <summary>
    /// The shape of a primitive from its kept points: an area from three or more, a line from two,
    /// a point from one position.
    /// </summary>
    private static Geometry Shape(void* primitive)
    {
        double[] radians = InterMAPhics.Native.Get<double[]>(primitive, "Positions") ?? InterMAPhics.Native.Get<double[]>(primitive, "Position");
        if (radians == null || radians.Length < 2)
            return null;
        int count = radians.Length / 2;
        var coordinates = new List<Coordinate>(count + 1);
        for (int i = 0; i < count; i++)
            coordinates.Add(new Coordinate(radians[2 * i + 1] * 180.0 / System.Math.PI, radians[2 * i] * 180.0 / System.Math.PI));
        if (count == 1)
            return factory.CreatePoint(coordinates[0]);
        if (count == 2)
            return factory.CreateLineString(coordinates.ToArray());
        coordinates.Add(coordinates[0]);
        Geometry polygon = factory.CreatePolygon(coordinates.ToArray());
        return polygon.IsValid ? polygon : polygon.Buffer(0);
    }

    public static bool isIntersecting(void* first, void* second)
    {
        Geometry a = Shape(first), b = Shape(second);
        return a != null && b != null && a.Intersects(b);
    }

    /// <summary>
    /// The pieces of area two primitives share, each as latitude/longitude pairs in radians.
    /// </summary>
    public static List<double[]> getIntersectingArea(void* first, void* second)
    {
        var result = new List<double[]>();
        Geometry a = Shape(first), b = Shape(second);
        if (a == null || b == null)
            return result;
        Geometry common = a.Intersection(b);
        for (int i = 0; i < common.NumGeometries; i++)
        {
            if (common.GetGeometryN(i) is not Polygon piece || piece.IsEmpty)
                continue;
            Coordinate[] ring = piece.ExteriorRing.Coordinates;
            double[] radians = new double[(ring.Length - 1) * 2];
            for (int j = 0; j < ring.Length - 1; j++)
            {
                radians[2 * j] = ring[j].Y * System.Math.PI / 180.0;
                radians[2 * j + 1] = ring[j].X * System.Math.PI / 180.0;
            }
            result.Add(radians);
        }
        return result;
    }
}
