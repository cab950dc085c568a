using System.Collections.Generic;
using iXProcess.MapManagement.CustomPolygons.GeoComments;
using iXProcess.MapManagement.CustomPolygons.ROIPolygon;
using iXProcess.MapManagement.Overlaps;
using SolviZa;

namespace iXProcess.Tests;

public class Issue10Tests
{
    private static GeoPoint At(double latitude, double longitude)
    {
        return new LatLongPoint(new DegreeAngle(latitude), new DegreeAngle(longitude));
    }

    private static GeoPolygon Square(double latitude, double longitude, double size)
    {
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

        var hit = layer.FindRoiForRemoval(At(55.05, 9.05));
        layer.RemoveRois(hit);

        Assert.Same(first, Assert.Single(hit));
        Assert.Same(second, Assert.Single(layer.GetRois()));
    }

    [Fact]
    public void GeoComments_PointGivesTheTopmostCommentHoldingIt()
    {
        var layer = new GeoCommentsLayer();
        int large = layer.AddGeoComment(Square(55, 9, 1)).ID;
        int small = layer.AddGeoComment(Square(55.4, 9.4, 0.2)).ID;

        Assert.Equal(small, layer.GetCommentAt(At(55.5, 9.5)));
        Assert.Equal(large, layer.GetCommentAt(At(55.1, 9.1)));
        Assert.Equal(-1, layer.GetCommentAt(At(57, 9.5)));
    }

    [Fact]
    public void Overlap_ForwardFootprintShiftedByFortyPercentCoversSixtyPercent()
    {
        var calculator = OverlapCalculator.Instance;
        var image = Square(55, 9, 0.01);
        var forward = Square(55, 9.004, 0.01);

        var (intersection, area) = calculator.FindIntersection(image, forward);
        var (none, noArea) = calculator.FindIntersection(image, Square(55, 9.02, 0.01));

        Assert.NotNull(intersection);
        Assert.InRange(area / calculator.GetArea(image) * 100, 59.5, 60.5);
        Assert.Null(none);
        Assert.Equal(0, noArea);
    }
}
