/*
 * Draws one excluded area from the area's own Polygon and PolygonDefinition, styled here as a
 * white dotted polygon with a 4-pixel edge and a black hollow outline with a 2-pixel edge.
 */
using SolviZa;
using iXProcess.Project;

namespace iXProcess.MapManagement.CustomPolygons.ExcludedAreaPolygon;

internal class ExcludedAreaColorBalancingPolygonPresentation : BasicPresentation
{
    private bool _highlight;

    private GeoPolygon _polygon;
    private GeoPolygon _polygonDefinition;

    public ExcludedAreaColorBalancingPolygonPresentation(ExcludedAreaColorBalancing excludedArea)
    {
        ExcludedAreaColorBalancing = excludedArea;

        // Style is set on the objects the area returns, and those same objects are added to this
        // presentation.
        _polygon = excludedArea.Polygon;
        _polygon.PrimitiveColor = new Color(255, 255, 255);
        _polygon.Fill = new BasicFill(BasicFill.BasicFillType.BF_1_PIX_DOTS);
        _polygon.FillColor = _polygon.PrimitiveColor;
        _polygon.EdgeWidth = 4;
        add(_polygon);
        
        _polygonDefinition = excludedArea.PolygonDefinition;
        _polygonDefinition.PrimitiveColor = new Color(0, 0, 0);
        _polygonDefinition.Fill = new BasicFill(BasicFill.BasicFillType.BF_HOLLOW);
        _polygonDefinition.EdgeWidth = 2;
        add(_polygonDefinition);
    }

    public bool Highlight
    {
        get => _highlight;
        set
        {
            _highlight = value;
            // Diagonal hatch marks the highlighted state; dots are the normal fill set in the
            // constructor.
            _polygon.Fill = value
                ? new BasicFill(BasicFill.BasicFillType.BF_DIAG_HATCH)
                : new BasicFill(BasicFill.BasicFillType.BF_1_PIX_DOTS);
        }
    }

    public ExcludedAreaColorBalancing ExcludedAreaColorBalancing { get;}
}
