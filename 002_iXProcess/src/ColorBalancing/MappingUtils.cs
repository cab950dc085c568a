using iXProcess.Project;
using SolviZa;
using VelvaTo.Utils;

namespace iXProcess.ColorBalancing;

/// <summary>
/// Maps an overlap polygon on the ground into normalized image coordinates (0 to 1 from the left
/// and top edges) of one of its two images, from that image's footprint corners.
/// </summary>
internal class MappingUtils
{
    /// <summary>
    /// Compound images have two footprints; this picks the left camera's instead of the right's.
    /// </summary>
    public bool UseLeftCameraForCompoundImages { get; set; }

    /// <summary>Where the mapping is looked at from, for printing overlaps relative to a centre.</summary>
    public MapViewport Viewport { get; } = new MapViewport();

    public class MapViewport
    {
        public GeoPoint WorldOrigin { get; set; }
        public MapCamera Camera { get; } = new MapCamera();
    }

    public class MapCamera
    {
        public GeoPoint Center { get; set; }
    }

    /// <summary>A point in image coordinates scaled to 0..1 by the image width and height.</summary>
    public class NormalizedPoint
    {
        public NormalizedPoint()
        {
        }

        public NormalizedPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A pixel position.</summary>
    public struct Pt
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// The image on the asked side of the overlap, with the footprint corners and centre of the
    /// camera that took it (the left or right camera of a compound image).
    /// </summary>
    public void GetVariablesForConversion(Overlap overlap, bool isFromImage, out ImageData image, out List<GeoPoint> footPrintPoints, out GeoPoint imageCenterPoint, bool useLeftCamera)
    {
        image = isFromImage ? overlap.FromImage : overlap.ToImage;
        if (image != null && image.IsCompoundImage)
        {
            footPrintPoints = useLeftCamera ? image.LeftImgFootprintCorners : image.RightImgFootPrintCorners;
            imageCenterPoint = useLeftCamera ? image.LeftImgFootprintCenter : image.RightImgFootprintCenter;
        }
        else
        {
            footPrintPoints = image?.FootPrintCorners;
            imageCenterPoint = image?.FootprintCenter;
        }
    }

    /// <summary>
    /// Each overlap corner becomes (distance to the left edge / (left + right), distance to the
    /// top edge / (top + bottom)) in the footprint sorted clockwise from the top left along the
    /// ground track. With useStoredPoints the points kept on the overlap are used, and computed
    /// ones are kept there. Null when the overlap or the footprint (four corners) is missing.
    /// </summary>
    public List<NormalizedPoint>? ConvertOverlapToNormalizedPoints(Overlap overlap, bool isFromImage, bool useStoredPoints = true)
    {
        if (overlap?.OverlapPolygon == null)
        {
            return null;
        }

        var stored = isFromImage ? overlap.FromImageNormalizedCornerPoints : overlap.ToImageNormalizedCornerPoints;
        if (useStoredPoints && stored != null && stored.Count > 0)
        {
            return stored;
        }

        GetVariablesForConversion(overlap, isFromImage, out var image, out var footPrintPoints, out var center, UseLeftCameraForCompoundImages);
        if (image == null || footPrintPoints == null || footPrintPoints.Count != 4 || center == null)
        {
            return null;
        }

        var corners = MathExtended.SortPointsClockwise(footPrintPoints, center, image.GetGroundTrack(), false);
        var points = new List<NormalizedPoint>();
        foreach (var p in overlap.OverlapPolygon.getPoints())
        {
            double left = DistanceToLine(corners[0], corners[3], p);
            double right = DistanceToLine(corners[1], corners[2], p);
            double top = DistanceToLine(corners[0], corners[1], p);
            double bottom = DistanceToLine(corners[3], corners[2], p);
            points.Add(new NormalizedPoint(left / (left + right), top / (top + bottom)));
        }

        if (useStoredPoints)
        {
            if (isFromImage)
                overlap.FromImageNormalizedCornerPoints = points;
            else
                overlap.ToImageNormalizedCornerPoints = points;
        }

        return points;
    }

    /// <summary>Distance of a point to the line through p0 and p1, in degrees (longitude as x).</summary>
    private static double DistanceToLine(GeoPoint p0, GeoPoint p1, GeoPoint point)
    {
        double x0 = p0.Longitude.Degrees, y0 = p0.Latitude.Degrees;
        double x1 = p1.Longitude.Degrees, y1 = p1.Latitude.Degrees;
        double a = y1 - y0;
        double b = -(x1 - x0);
        double c = x1 * y0 - y1 * x0;
        return Math.Abs(a * point.Longitude.Degrees + b * point.Latitude.Degrees + c) / Math.Sqrt(a * a + b * b);
    }

    /// <summary>Whether the pixel lies inside the polygon (even-odd rule).</summary>
    public static bool Hit(int x, int y, List<Pt> polygon)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            if ((polygon[i].y > y) != (polygon[j].y > y) &&
                x < (double)(polygon[j].x - polygon[i].x) * (y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }

        return inside;
    }
}
