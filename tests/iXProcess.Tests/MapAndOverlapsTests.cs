/*
 * Checks map layers and footprint and overlap geometry on small latitude–longitude squares. Areas
 * of interest and geo comments are hit-tested at points, footprints are computed for a nadir
 * camera 1000 m above a point, and overlaps are measured as percentages of an image's area. The
 * calculators are reached through shared Instance objects, so the test that adds an
 * area-of-interest polygon clears it in a finally block. Private routines of OverlapCalculator are
 * called through reflection by name, and ImageData is built uninitialized with only its stored
 * footprint set.
 */
using System.Collections.Generic;
using System.Reflection;
using iXProcess.MapManagement.CustomPolygons.GeoComments;
using iXProcess.MapManagement.CustomPolygons.ROIPolygon;
using iXProcess.MapManagement.Overlaps;
using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;

namespace iXProcess.Tests;

public class MapAndOverlapsTests
{
    private static GeoPoint At(double latitude, double longitude)
    {
        return new LatLongPoint(new DegreeAngle(latitude), new DegreeAngle(longitude));
    }

    private static GeoPolygon Square(double latitude, double longitude, double size)
    {
        // Corners run south-west, south-east, north-east, north-west, with the size in degrees on
        // both axes.
        return new GeoPolygon(new List<GeoPoint>
        {
            At(latitude, longitude), At(latitude, longitude + size), At(latitude + size, longitude + size), At(latitude + size, longitude),
        });
    }

    [Fact]
    public void AreaOfInterest_DeleteAtPointRemovesOnlyTheAreaHoldingIt()
    {
        var layer = new ROIPolygonLayer();
        var first = Square(55, 9, 0.1);
        var second = Square(56, 10, 0.1);
        layer.AddRoiPolygon(first);
        layer.AddRoiPolygon(second);

        // The point lies inside the first square only, so the returned list holds just that area.
        var hit = layer.FindRoiForRemoval(At(55.05, 9.05));
        layer.RemoveRois(hit);

        Assert.Same(first, Assert.Single(hit));
        Assert.Same(second, Assert.Single(layer.GetRois()));
    }

    [Fact]
    public void GeoComments_PointGivesTheTopmostCommentHoldingIt()
    {
        var layer = new GeoCommentsLayer();
        // The small square lies wholly inside the large one and is added after it.
        int large = layer.AddGeoComment(Square(55, 9, 1)).ID;
        int small = layer.AddGeoComment(Square(55.4, 9.4, 0.2)).ID;

        // A point in both squares gives the later, smaller comment; a point only in the large one
        // gives the large one; a point in neither gives -1.
        Assert.Equal(small, layer.GetCommentAt(At(55.5, 9.5)));
        Assert.Equal(large, layer.GetCommentAt(At(55.1, 9.1)));
        Assert.Equal(-1, layer.GetCommentAt(At(57, 9.5)));
    }

    [Fact]
    public void Overlap_ForwardFootprintShiftedByFortyPercentCoversSixtyPercent()
    {
        var calculator = OverlapCalculator.Instance;
        var image = Square(55, 9, 0.01);
        // Shifting a 0.01° square east by 0.004° leaves a shared strip of 0.006° × 0.01°, which is
        // 60 % of its area; the 59.5 to 60.5 range allows for small differences in the area
        // calculation.
        var forward = Square(55, 9.004, 0.01);

        var (intersection, area) = calculator.FindIntersection(image, forward);
        // Shifted by 0.02°, twice the width, the squares do not meet, giving no polygon and an
        // area of 0.
        var (none, noArea) = calculator.FindIntersection(image, Square(55, 9.02, 0.01));

        Assert.NotNull(intersection);
        Assert.InRange(area / calculator.GetArea(image) * 100, 59.5, 60.5);
        Assert.Null(none);
        Assert.Equal(0, noArea);
    }

    [Fact]
    public void ForwardOverlap_ALaterCandidateThatMissesKeepsTheBestOverlap()
    {
        // ImageData's constructor needs a whole project; the routine reads only the footprint.
        iXProcess.Project.ImageData Image(double longitude)
        {
            // Only the private _data field is set, holding the four footprint corners, so that
            // field name must stay in step with ImageData.
            var image = (iXProcess.Project.ImageData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(iXProcess.Project.ImageData));
            typeof(iXProcess.Project.ImageData).GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(image, new iXProcess.Project.StoredImageData { FootPrintCorners = new List<GeoPoint>
                    { At(55, longitude), At(55, longitude + 0.01), At(55.01, longitude + 0.01), At(55.01, longitude) } });
            return image;
        }
        var image = Image(9);
        var overlapping = Image(9.004);
        var missing = Image(9.02);
        // ForwardOverlapRoutine is private and looked up by name; the last two arguments are
        // passed as null.
        var routine = typeof(OverlapCalculator).GetMethod("ForwardOverlapRoutine", BindingFlags.NonPublic | BindingFlags.Instance);

        // Two capture points share the next ImageNo; the first overlaps by 60 %, the second not at all.
        routine.Invoke(OverlapCalculator.Instance, new object[] { image, overlapping, null, null });
        routine.Invoke(OverlapCalculator.Instance, new object[] { image, missing, null, null });

        // The missing candidate leaves the earlier 60 % overlap in place, and the same overlap
        // object appears as the forward image's BackwardOverlap.
        Assert.Same(overlapping, image.ForwardOverlap.ToImage);
        Assert.InRange(image.ForwardOverlap.OverlapScore, 59.5, 60.5);
        Assert.Same(image.ForwardOverlap, overlapping.BackwardOverlap);
    }

    // ImagePresentation.CalculateFootprint hands the image's camera to 011's calculator; a nadir camera
    // of the given sensor (mm, pixels) and lens.
    private static CameraConfiguration Nadir(double widthMm, double heightMm, int focalLength)
    {
        var sensor = new Sensor(4.6, widthMm, heightMm, 8696, 6522);
        // The helper returns a centre-oriented configuration through its out parameter, and its
        // hardware configuration is then replaced so the field of view comes from this sensor and
        // focal length.
        CameraConfigurationCreator.GetCameraConfigurationBasedOnOldOrientationType(CameraOrientationType.Center, "IXM", focalLength, out var camera);
        camera.HwCameraConfiguration = new HwCameraConfiguration("IXM", new FieldOfView(sensor, focalLength), sensor, focalLength);
        return camera;
    }

    private static Position Above(double latitude, double longitude)
    {
        // Altitude is 1000 m for every footprint in these tests.
        return new Position { Latitude = latitude, Longitude = longitude, Altitude = 1000 };
    }

    private static double Distance(GeoPoint from, GeoPoint to)
    {
        // The range part of the range and bearing between the two points, in metres.
        return new PolarPoint(from.getRangeAndBearing(to)).Range.MeterValue;
    }

    [Fact]
    public void Footprint_RecalculatedForAChangedCamera_FollowsTheNewSensorAndLens()
    {
        var calculator = FootPrintCalculator.Instance;
        // This first call uses a 40 × 30 mm sensor and a 50 mm lens; its result is discarded, and
        // the next call with another camera must not reuse it.
        calculator.CalcFootprintCorners(Above(56, 10), Nadir(40, 30, 50), out _, out _);

        var corners = calculator.CalcFootprintCorners(Above(56, 10), Nadir(53.4, 40, 90), out _, out _);

        // 53.4 x 40 mm at 90 mm from 1000 m spans 593 x 444 m; the corners sit on pixels 53 and 40 of a
        // view one pixel larger.
        Assert.InRange(Distance(corners[0], corners[1]), 593.3 * 53 / 54 - 5, 593.3 * 53 / 54 + 5);
        Assert.InRange(Distance(corners[1], corners[2]), 444.4 * 40 / 41 - 5, 444.4 * 40 / 41 + 5);
    }

    [Fact]
    public void AreaOfInterest_MarksOnlyTheImagesWhoseFootprintReachesIt()
    {
        var calculator = FootPrintCalculator.Instance;
        // The area of interest is a 0.002° square centred on 56° N, 10° E; because the calculator
        // instance is shared, the square is removed in the finally block.
        calculator.AddRoiPolygon(Square(55.999, 9.999, 0.002));
        try
        {
            calculator.CalcFootprintCorners(Above(56, 10), Nadir(40, 30, 50), out _, out bool inside);
            // At 0.1° further north, about 11 km away, this footprint of roughly 800 × 600 m (40 /
            // 50 × 1000 by 30 / 50 × 1000) cannot reach the square.
            calculator.CalcFootprintCorners(Above(56.1, 10), Nadir(40, 30, 50), out _, out bool outside);

            Assert.True(inside);
            Assert.False(outside);
        }
        finally
        {
            calculator.ClearRoiPolygons();
        }
    }

    [Fact]
    public void Sidelap_PiecesFromTwoImagesOfTheNextLineCountSharedGroundOnce()
    {
        var calculator = OverlapCalculator.Instance;
        var image = Square(55, 9, 0.01);
        // Two neighbours on the next line, 70 % across and 40 % apart along it: each covers the image's
        // side strip, the second only its upper part.
        var first = calculator.FindIntersection(image, Square(55, 9.007, 0.01)).Item1;
        var second = calculator.FindIntersection(image, Square(55.004, 9.007, 0.01)).Item1;
        var unite = typeof(OverlapCalculator).GetMethod("UniteAsMuchAsPossible", BindingFlags.NonPublic | BindingFlags.Instance);

        // UniteAsMuchAsPossible is private; it takes the pieces and returns the merged list.
        var united = (List<GeoPolygon>)unite.Invoke(calculator, new object[] { new List<GeoPolygon> { first, second } });

        // A single polygon covering 30 % means the shared ground is counted once, not as 30 % + 18
        // %.
        Assert.InRange(calculator.GetArea(Assert.Single(united)) / calculator.GetArea(image) * 100, 29.5, 30.5);
    }

    [Fact]
    public void Sidelap_PieceAfterAMergedPairIsKept()
    {
        var calculator = OverlapCalculator.Instance;
        var unite = typeof(OverlapCalculator).GetMethod("UniteAsMuchAsPossible", BindingFlags.NonPublic | BindingFlags.Instance);
        // The second and third pieces touch; the first and last stand apart.
        var pieces = new List<GeoPolygon> { Square(55, 9, 0.01), Square(56, 9, 0.01), Square(56, 9.005, 0.01), Square(57, 9, 0.01) };

        // The squares at 56° N and at 56° N, 9.005° E overlap by half their width and merge, while
        // those at 55° and 57° meet nothing, so three pieces remain, including the last.
        var united = (List<GeoPolygon>)unite.Invoke(calculator, new object[] { pieces });

        Assert.Equal(3, united.Count);
    }
}
