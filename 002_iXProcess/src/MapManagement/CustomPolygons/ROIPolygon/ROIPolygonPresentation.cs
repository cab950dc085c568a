/*
 * Draws an area of interest as an amber outline with a 5-pixel edge and a hollow fill, plus a thin
 * darker outline built from a copy of its points. Highlight can only be set, and it switches the
 * main fill between diagonal hatch and hollow.
 */
using SolviZa;

namespace iXProcess.MapManagement.CustomPolygons.ROIPolygon;

internal class ROIPolygonPresentation : BasicPresentation
{
    private GeoPolygon _polygon;
    private GeoPolygon _polygonDefinition;
    private Color _outlineColor = new Color(255, 195, 15);
    /// <summary>
    /// Each channel is 80% of the outline color: 255, 195 and 15 give 204, 156 and 12.
    /// </summary>
    private Color _outlineColorPCent80 = new Color(204, 156, 12);

    public ROIPolygonPresentation(GeoPolygon polygon)
    {
        _polygon = polygon;
        _polygon.PrimitiveColor = _outlineColor;
        _polygon.Fill = new BasicFill(BasicFill.BasicFillType.BF_HOLLOW);
        _polygon.FillColor = _polygon.PrimitiveColor;
        _polygon.EdgeWidth = 5;
        add(_polygon);
        _polygonDefinition = new GeoPolygon(polygon.getPoints());
        _polygonDefinition.PrimitiveColor = _outlineColorPCent80;
        _polygonDefinition.Fill = new BasicFill(BasicFill.BasicFillType.BF_HOLLOW);
        _polygonDefinition.EdgeWidth = 2;
        add(_polygonDefinition);
    }

    public bool Highlight
    {
        set => _polygon.Fill = value
            ? new BasicFill(BasicFill.BasicFillType.BF_DIAG_HATCH)
            : new BasicFill(BasicFill.BasicFillType.BF_HOLLOW);
    }

    public GeoPolygon Polygon => _polygon;
}
