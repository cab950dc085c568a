/*
 * Exercises line detection and line patterns. LineDetector groups captures into flight lines from
 * the line numbers already in their capture info, and overlap analysis chains neighbouring lines
 * onto one primary. Other tests reorder capture lines over base lines and turn generated pattern
 * units into geographic coordinates. BearingTests pins bearing conversions and the ordering of
 * line centres along a mapping direction. The private AnalyzeLineOverlap is reached through
 * reflection, so renaming it or changing its parameter list breaks that test at run time rather
 * than at build.
 */
using System.Reflection;

using ObvoNo.Model;
using ObvoNo.Model.Geo;
using ObvoNo.Model.Line;
using ObvoNo.Model.Readers;

namespace ObvoNo.Tests;

public class LineTests
{
    /// <summary>
    /// Two passes of five captures 0.001 degrees apart: line 1 flown north, line 2 flown back south
    /// 200 m to the east, with the IGI line numbers an EO log gives.
    /// </summary>
    private static List<DataPoint> TwoPasses()
    {
        var points = new List<DataPoint>();
        var start = new DateTime(2025, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        for (int i = 0; i < 10; i++)
        {
            int line = i < 5 ? 1 : 2;
            int n = i % 5;
            double lat = 55.0 + 0.001 * (line == 1 ? n : 4 - n);
            double lon = line == 1 ? 12.0 : 12.003;
            DateTime time = start.AddSeconds(10 * i + (line == 2 ? 60 : 0));
            var geo = new GeoPoint(i, i, i, "S1", lon, lat, time.Ticks)
            {
                CaptureInfo = new CaptureInfo(time.ToString("HH:mm:ss.fff"), (uint)i, i, null, "S1", 0, time, lat, lon, 1000, 0, 0, 0)
                {
                    IgiLineNumber = line,
                    IgiNumberInLine = n + 1,
                },
            };
            points.Add(new DataPoint(geo));
        }
        return points;
    }

    [Fact]
    public void Lines_from_existing_line_info_keep_both_passes_with_opposite_bearings()
    {
        var detector = new LineDetector(TwoPasses(), 0.01);

        // Every point carries IgiLineNumber, so the share with line info is the full 100.
        double percentWithLineInfo = detector.UpdateDataPointsWithExistingLineInfo();
        List<DetectedLine> lines = detector.BuildLinesFromExistingLineInfo(null);

        Assert.Equal(100, percentWithLineInfo);
        Assert.Equal([1, 2], lines.Select(l => l.Number));
        Assert.All(lines, l => Assert.Equal(5, l.Points.Count));
        Assert.Equal(Bearing.North, lines[0].Bearing);
        Assert.Equal(Bearing.South, lines[1].Bearing);
        Assert.Equal([1, 2, 3, 4, 5], lines[1].Points.Select(p => p.NumberInLine));
    }

    [Fact]
    public void Chain_of_overlapping_lines_is_gathered_on_the_first_primary()
    {
        // Four parallel lines 40 m apart with a 50 m duplicate distance: each overlaps only its
        // neighbours, so lines 3 and 4 reach line 1 through line 2.
        List<DetectedLine> lines = Enumerable.Range(0, 4).Select(n =>
        {
            var line = new DetectedLine(n + 1);
            for (int i = 0; i < 5; i++)
            {
                line.AddPoint(new DataPoint(5 * n + i, 0.04 * n, 0.1 * i, 5 * n + i, 5 * n + i));
            }
            return line;
        }).ToList();
        // AnalyzeLineOverlap is non-public, so it is looked up by name with non-public instance
        // binding flags; the null-forgiving operator assumes the lookup finds it.
        MethodInfo analyze = typeof(LineDetector).GetMethod("AnalyzeLineOverlap", BindingFlags.NonPublic | BindingFlags.Instance)!;

        // The arguments are the lines, the 50 duplicate distance from the comment above, two 1000
        // values and null; the detector's own point list is the same points flattened.
        var primaries = (List<DetectedLine>)analyze.Invoke(new LineDetector(lines.SelectMany(l => l.Points).ToList(), 0.01), [lines, 50.0, 1000.0, 1000.0, null])!;

        Assert.Equal(lines.Skip(1), Assert.Single(primaries).OverlappingLines);
    }

    [Fact]
    public void Reversed_slice_moved_onto_an_overlapping_place_lands_reversed_and_the_pushed_line_fills_the_gap()
    {
        var baseLines = Enumerable.Range(1, 4)
            .Select(n => new BaseLine(new Point2D(0.1 * n, 0.1), new Point2D(0.1 * n, 0.9), (char)('A' + n - 1)) { Number = n })
            .ToList();
        var pattern = new LinePattern(baseLines, new Point2D(0, 0), new Point2D(1, 1));
        pattern.CreateCaptureLinesFromBaseLines(3, 0, 1);

        // Lines 1 and 2 move one place on, reversed; line 3 moves back into the first place.
        pattern.ShuffleLineAssignments(0, 2, true, 1);

        Assert.Equal([3, 2, 1, 4], pattern.CaptureLines.Select(l => l.BaseLine.Number));
        // Markers A to D travel with their base lines, so the marker string mirrors the number
        // order.
        Assert.Equal("CBAD", string.Concat(pattern.CaptureLines.Select(l => l.BaseLine.Marker)));
    }

    [Fact]
    public void Generated_point_one_unit_from_the_site_is_placed_one_kilometre_away()
    {
        var generator = new LinePatternGenerator(1, 0, 0);
        GeoPoint site = generator.CreateSite(55.0, 12.0);
        // The offset (0.6, 0.8) from the site has a length of exactly 1 unit.
        var point = new GeoPoint(1, 1, 1, "S1", site.X + 0.6, site.Y + 0.8, 0) { CaptureInfo = new CaptureInfo("", 1, 0, 0) };

        generator.AssignGeoCoordinates(site, 100, [point]);

        // 1 km on a 6371 km earth radius, in degrees.
        double offsetDegrees = Math.Sqrt(Math.Pow(point.CaptureInfo.Latitude - 55.0, 2) + Math.Pow(point.CaptureInfo.Longitude - 12.0, 2));
        // The offset is measured in plain degrees of latitude and longitude combined, so the
        // expected 1 km works out to 180 / (π × 6371), about 0.008993 degrees.
        Assert.Equal(180 / (Math.PI * 6371), offsetDegrees, 9);
    }

    [Fact]
    public void Site_normalised_for_the_view_lands_on_its_generated_start_point()
    {
        var site = new GeoPosition(55.676098, 12.568337, "Copenhagen");

        // The generated point for the first site and the view-normalised site must agree to 1e-9,
        // Y against latitude and X against longitude.
        new GeoPointGenerator(1).Generate([site], out GeoPoint[] sitePoints);
        (double normalizedLat, double normalizedLon) = site.NormalizeForUI();

        Assert.Equal(sitePoints[0].Y, normalizedLat, 9);
        Assert.Equal(sitePoints[0].X, normalizedLon, 9);
    }
}

public class BearingTests
{
    [Fact]
    public void Bearings_count_from_north_after_none_in_every_conversion()
    {
        // 2 degrees lies in the North sector, and 340 lies in north-north-west, which is centred
        // on 337.5.
        Assert.Equal(Bearing.North, BearingCalculator.BearingFromAngle(2));
        Assert.Equal(Bearing.NorthNorthWest, BearingCalculator.BearingFromAngle(340));
        Assert.Equal(90, BearingCalculator.ToAngle(Bearing.East));
        // South-south-east at 157.5 plus 180 gives 337.5, north-north-west; the perpendicular of
        // west-south-west at 247.5, adding 90, gives the same.
        Assert.Equal(Bearing.NorthNorthWest, BearingCalculator.PolarOpposite(Bearing.SouthSouthEast));
        Assert.Equal(Bearing.NorthNorthWest, BearingCalculator.Perpendicular(Bearing.WestSouthWest));
        // Rotating north-north-west one step wraps past 360 back to North.
        Assert.Equal(Bearing.North, Bearing.NorthNorthWest.Rotate(1));
    }

    [Fact]
    public void Line_centres_are_ordered_along_the_mapping_direction_with_y_growing_south()
    {
        // Point 0 is furthest west and north, point 1 furthest east and south.
        List<DataPoint> points = [new(-1, 0.1, 0.2, -1, -1), new(-1, 0.3, 0.6, -1, -1), new(-1, 0.2, 0.4, -1, -1)];

        // East sorts by X, 0.1, 0.2, 0.3, giving 0, 2, 1; South sorts by Y growing south, 0.2,
        // 0.4, 0.6, giving the same; West and North reverse those orders.
        Assert.Equal([0, 2, 1], DetectedLineNumberRemapper.GetIndicesSortedByBearing(points, Bearing.East));
        Assert.Equal([0, 2, 1], DetectedLineNumberRemapper.GetIndicesSortedByBearing(points, Bearing.South));
        Assert.Equal([1, 2, 0], DetectedLineNumberRemapper.GetIndicesSortedByBearing(points, Bearing.West));
        Assert.Equal([1, 2, 0], DetectedLineNumberRemapper.GetIndicesSortedByBearing(points, Bearing.North));
    }
}
