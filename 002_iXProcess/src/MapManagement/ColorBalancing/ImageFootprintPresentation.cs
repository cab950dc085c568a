/*
 * Draws an image footprint as a single blue polygon with a 3-pixel edge and a dotted fill, built
 * from the given points. Equality and hashing use the center of the polygon's extent, so two
 * presentations at the same place compare equal whatever their points are. IsIncluded and Id are
 * state held for callers.
 */
using System.Collections.Generic;
using SolviZa;

namespace iXProcess.MapManagement.ColorBalancing;

internal class ImageFootprintPresentation : BasicPresentation
{
    private static Color _polygonColor = new Color(0, 0, 255);
    private static BasicFill _lightStippleFill = new BasicFill(BasicFill.BasicFillType.BF_1_PIX_DOTS);
    private GeoPolygon _polygon;

    public ImageFootprintPresentation(List<GeoPoint> image)
    {
        lock (this)
        {
            var footPrintPolygon = new GeoPolygon(image);
            footPrintPolygon.PrimitiveColor = _polygonColor;
            footPrintPolygon.EdgeWidth = 3;
            footPrintPolygon.FillColor = _polygonColor;
            footPrintPolygon.Fill = _lightStippleFill;
            add(footPrintPolygon);
            _polygon = footPrintPolygon;
        }
    }

    /// <summary>
    /// Null equals only null; otherwise Equals decides.
    /// </summary>
    public static bool operator==(ImageFootprintPresentation b1, ImageFootprintPresentation b2)
    {
        if (b1 is null)
        {
            return b2 is null;
        }

        return b1.Equals(b2);
    }

    public static bool operator!=(ImageFootprintPresentation b1, ImageFootprintPresentation b2)
    {
        return !(b1 == b2);
    }

    /// <summary>
    /// Requires the exact same runtime type, so a subclass never equals this class.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is null || GetType() != obj.GetType())
        {
            return false;
        }

        var geoPrim = (ImageFootprintPresentation)obj;
        return Polygon.Extent.Center == geoPrim.Polygon.Extent.Center;
    }

    /// <summary>
    /// Uses the same center as Equals, so equal objects hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return Polygon.Extent.Center.GetHashCode();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    public GeoPolygon Polygon => _polygon;

    public bool IsIncluded { get; set; }

    public List<string> Id { get; set; }
}
