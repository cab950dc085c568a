/*
 * Checks SolviZa geodesy: moving a point by range and azimuth and measuring back, rhumb-line
 * travel, ddmmss text parsing, unit conversion, extent union and intersection, UTM zones and the
 * null comparison of a geoid model. Angles are built in radians from degrees through the Deg
 * factor.
 */
using SolviZa;

namespace SolviZa.Tests;

public class GeodesyTests
{
    private const double Deg = System.Math.PI / 180.0;

    [Fact]
    public void MoveThenRangeAndBearingBackGivesTheOffset()
    {
        var start = new LatLongPoint(new Angle(48.0 * Deg), new Angle(11.0 * Deg));
        // Azimuth 60 degrees points north-east, so the end point grows in both latitude and
        // longitude.
        var end = start.move(new PolarPoint(new Angle(60.0 * Deg), new Kilometer(250)));

        // getRangeAndBearing inverts move: the range returns to 250000 m to three decimals and the
        // azimuth to 60 degrees.
        var back = new PolarPoint(start.getRangeAndBearing(end));

        Assert.Equal(250000.0, back.Range.MeterValue, 3);
        Assert.Equal(60.0, back.Azimuth.Radians / Deg, 6);
        Assert.True(end.Latitude.Radians > start.Latitude.Radians && end.Longitude.Radians > start.Longitude.Radians);
    }

    [Fact]
    public void RhumbLineLongitudeFollowsTheEllipsoidalMercatorLatitude()
    {
        var start = new LatLongPoint(new Angle(0.0), new Angle(0.0));
        // Heading 45 degrees until latitude 45: the longitude change equals the isometric
        // latitude of 45 degrees on WGS84, 5591295.92 m / 6378137 m.
        var end = start.moveAlongRhumbline(new PolarPoint(new Angle(45.0 * Deg), new WorldDistance(System.Math.PI / 4 * 6378145.0 * System.Math.Sqrt(2.0))));

        Assert.Equal(45.0, end.Latitude.Radians / Deg, 6);
        Assert.Equal(5591295.92 / 6378137.0, end.Longitude.Radians, 6);
    }

    [Fact]
    public void DdmmssTextIsParsedWithHemispheresAndFormattedBack()
    {
        // Setting StringValue parses it, and W makes the longitude negative.
        var point = new LatLongPoint { StringValue = "451230N/0753015W" };

        Assert.Equal(45.0 + 12 / 60.0 + 30 / 3600.0, point.Latitude.Radians / Deg, 9);
        Assert.Equal(-(75.0 + 30 / 60.0 + 15 / 3600.0), point.Longitude.Radians / Deg, 9);
        Assert.Equal("451230N/0753015W", point.StringValue);
    }

    [Fact]
    public void UnitsConvertThroughMeters()
    {
        var distance = new Kilometer(1.852);
        // 1.852 km is exactly one nautical mile, so converting through MeterValue gives 1.
        var asNauticalMiles = new NauticalMile { MeterValue = distance.MeterValue };
        var speed = new Knots { KnotsValue = 10 };

        Assert.Equal(1.0, asNauticalMiles.NauticalMileValue, 9);
        // 10 knots is 10 × 1852 / 3600, about 5.144444 m/s.
        Assert.Equal(5.144444, speed.MetersPerSecondValue, 5);
    }

    [Fact]
    public void ExtentsGiveUnionAndIntersection()
    {
        GeoPoint P(double lat, double lon) => new LatLongPoint(new Angle(lat * Deg), new Angle(lon * Deg));
        var a = new GeoExtent(P(0, 0), P(10, 10));
        var b = new GeoExtent(P(5, 5), P(20, 15));

        // The union spans latitude 0 to 20 and longitude 0 to 15; the intersection spans 5 to 10
        // in both.
        var union = a.getUnion(b);
        var intersection = a.getIntersection(b);

        Assert.Equal(20.0, union.SecondCorner.Latitude.Radians / Deg, 9);
        Assert.Equal(0.0, union.FirstCorner.Longitude.Radians / Deg, 9);
        Assert.Equal(5.0, intersection.FirstCorner.Latitude.Radians / Deg, 9);
        Assert.Equal(10.0, intersection.SecondCorner.Longitude.Radians / Deg, 9);
        Assert.False(a.isIntersecting(new GeoExtent(P(30, 30), P(40, 40))));
    }

    [Fact]
    public void ExtentGivesEachCornerItsOwnLatitudeAndLongitude()
    {
        // Angles here are raw radians: latitude 0.0 to 0.1 and longitude 0.2 to 0.3.
        var extent = new GeoExtent(new LatLongPoint(new Angle(0.0), new Angle(0.2)), new LatLongPoint(new Angle(0.1), new Angle(0.3)));
        LatLongPoint upperLeft = new(), upperRight = new(), lowerLeft = new(), lowerRight = new();

        // The four points are filled in place; upper means the larger latitude and left the
        // smaller longitude.
        extent.extentToPoints(upperLeft, upperRight, lowerLeft, lowerRight);

        Assert.Equal((0.1, 0.2), (upperLeft.Latitude.Radians, upperLeft.Longitude.Radians));
        Assert.Equal((0.0, 0.2), (lowerLeft.Latitude.Radians, lowerLeft.Longitude.Radians));
        Assert.Equal((0.0, 0.3), (lowerRight.Latitude.Radians, lowerRight.Longitude.Radians));
    }

    [Fact]
    public void UtmZonesCarryTheirBandAndTheNorwayException()
    {
        UTMPoint At(double lat, double lon) => new UTMPoint(new LatLongPoint(new Angle(lat * Deg), new Angle(lon * Deg)));

        // 11.6 east lies in zone 32 and 48.1 north in band U; -33.4 and -70.6 give zone 19, band
        // H.
        Assert.Equal("32U", At(48.1, 11.6).UTMZone);
        // At 60 north and 5 east the plain six-degree grid would give zone 31; the Norway
        // exception widens zone 32 in band V.
        Assert.Equal("32V", At(60.0, 5.0).UTMZone);
        Assert.Equal("19H", At(-33.4, -70.6).UTMZone);
        // == must hold for two separately built points at the same place.
        Assert.True(At(48.1, 11.6) == At(48.1, 11.6));
    }

    [Fact]
    public void NoGeoidModelComparesEqualToNull()
    {
        GeoidModel none = null;

        // Both overloaded operators must accept a null left side.
        Assert.True(none == null);
        Assert.False(none != null);
    }
}
