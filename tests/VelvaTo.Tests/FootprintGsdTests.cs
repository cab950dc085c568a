/*
 * Checks ground sample distance for a trapezoid footprint laid out in metres around latitude and
 * longitude zero.
 */
using System.Collections.Generic;
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.Utils;

namespace VelvaTo.Tests;

public class FootprintGsdTests
{
    /// <summary>
    /// The arc length of one degree on the sphere; near the equator it holds for latitude and
    /// longitude alike, which At relies on.
    /// </summary>
    private const double MetresPerDegree = MathExtended.cEarthRadius * System.Math.PI / 180;

    private static GeoPoint At(double northMetres, double eastMetres) =>
        MathExtended.PositionToGeoPoint(new Position { Latitude = northMetres / MetresPerDegree, Longitude = eastMetres / MetresPerDegree });

    [Fact]
    public void NadirGsdComesFromTheMeanSpanAndObliqueGsdFromTheLongestEdge()
    {
        // 900 m far (north) edge, 600 m near edge, 400 m deep, seen by a 6000 x 4000 pixel sensor
        var corners = new List<GeoPoint> { At(200, -450), At(200, 450), At(-200, 300), At(-200, -300) };

        var (nadirGsd, edges) = FootprintGsdCalculator.Instance.CalculateGsd(6000, 4000, corners, At(0, 0), 90, 0, 0, 0, false);
        var (obliqueGsd, _) = FootprintGsdCalculator.Instance.CalculateGsd(6000, 4000, corners, At(0, 0), 45, 0, 0, 0, true);

        Assert.Equal(900, edges.A, 3);
        // These match centimetres: the mean across span, (900 + 600) / 2 = 750 m, over 6000 pixels
        // is 0.125 m, while the oblique case uses the 900 m edge, 900 / 6000 = 0.15 m.
        Assert.Equal(12.5, nadirGsd, 3);
        Assert.Equal(15, obliqueGsd, 3);
    }
}
