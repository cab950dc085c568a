/*
 * Shows a polygon being drawn as two stacked outlines, a wide white hatched polygon and a thin
 * black hollow copy, plus a pair of markers while it has exactly one point. InitPolygon replaces
 * both polygons and resets the markers from a point list, and AddPoint appends to both in place.
 * RemovePoint rebuilds through InitPolygon, or drops the polygons when no points are left.
 */
using SolviZa;

namespace iXProcess.MapManagement.CustomPolygons.EditablePolygon;

internal class EditablePolygonPresentation : BasicPresentation
{
    private static Color _outlineColor = new Color(255, 255, 255);
    private static Color _outlineDefinitionColor = new Color(0, 0, 0);
    private static Color _fillColor = new Color(192, 192, 192, 100);
    private static BasicFill _heavyStippleFill = new BasicFill(BasicFill.BasicFillType.BF_DIAG_HATCH);
    private static BasicFill _noFill = new BasicFill(BasicFill.BasicFillType.BF_HOLLOW);
    private GeoPolygon _polygon;
    private GeoPolygon _polygonDefinition;
    private GeoMarker _geoMarker;
    private GeoMarker _geoMarkerDefinition;

    public EditablePolygonPresentation(GeoPolygon polygon)
    {
        InitPolygon(polygon);
    }

    public void AddPoint(GeoPoint geoPoint)
    {
        // After every point was removed there is no polygon, so a new one is built from this point.
        if (_polygon == null)
        {
            InitPolygon(new GeoPolygon(new List<GeoPoint> { geoPoint }));
            return;
        }

        // Appending to both keeps the wide outline and the thin copy alike, point for point.
        _polygon.append(geoPoint);
        _polygonDefinition.append(geoPoint);
        // A marker exists only for a one-point polygon, so after this append it is removed.
        // Without a marker, the count is checked in case the polygon started empty and now has its
        // first point.
        if (_geoMarker != null)
        {
            RemoveGeoMarker();
        }
        else
        {
            var points = _polygon.getPoints();
            if (points.Count == 1)
            {
                AddGeoMarkerAtPoint(points[0]);
            }
        }
    }

    /// <summary>
    /// Edits a copy of the points and rebuilds both polygons; removing the last point leaves
    /// Polygon null until AddPoint starts a new one.
    /// </summary>
    public void RemovePoint(int index)
    {
        // Needs a current polygon and an index from 0 to count - 1; otherwise the call on Polygon
        // or RemoveAt throws.
        var points = _polygon.getPoints();
        points.RemoveAt(index);
        if (points.Count == 0)
        {
            RemovePolygon();
        }
        else
        {
            InitPolygon(new GeoPolygon(points));
        }
    }

    /// <summary>
    /// Removes any previous pair first, so the presentation never holds two. The thin copy is a new
    /// polygon built from the same points, so it can carry its own style.
    /// </summary>
    private void InitPolygon(GeoPolygon polygon)
    {
        lock (this)
        {
            if (_polygon != null)
            {
                RemovePolygon();
            }

            _polygon = polygon;
            _polygon.PrimitiveColor = _outlineColor;
            _polygon.Fill = _heavyStippleFill;
            _polygon.FillColor = _fillColor;
            _polygon.EdgeWidth = 6;
            add(_polygon);
            _polygonDefinition = new GeoPolygon(polygon.getPoints());
            _polygonDefinition.PrimitiveColor = _outlineDefinitionColor;
            _polygonDefinition.Fill = _noFill;
            _polygonDefinition.EdgeWidth = 2;
            add(_polygonDefinition);

            // Any old marker goes, and one is added back only for a one-point polygon; for
            // example, rebuilding from three points leaves no marker.
            if (_geoMarker != null)
            {
                RemoveGeoMarker();
            }

            var points = _polygon.getPoints();
            if (points.Count == 1)
            {
                AddGeoMarkerAtPoint(points[0]);
            }
        }
    }

    /// <summary>
    /// A larger white marker and a smaller black one at the same point mirror the outline pair.
    /// </summary>
    private void AddGeoMarkerAtPoint(GeoPoint geoPoint)
    {
        _geoMarker = new GeoMarker(geoPoint);
        _geoMarker.SymbolSize = 9;
        _geoMarker.PrimitiveColor = _outlineColor;
        add(_geoMarker);
        _geoMarkerDefinition = new GeoMarker(geoPoint);
        _geoMarkerDefinition.SymbolSize = 6;
        _geoMarkerDefinition.PrimitiveColor = _outlineDefinitionColor;
        add(_geoMarkerDefinition);
    }

    private void RemoveGeoMarker()
    {
        remove(_geoMarker);
        remove(_geoMarkerDefinition);
        _geoMarker = null;
        _geoMarkerDefinition = null;
    }

    private void RemovePolygon()
    {
        remove(_polygon);
        remove(_polygonDefinition);
        _polygon = null;
        _polygonDefinition = null;
    }

    public GeoPolygon Polygon => _polygon;
}
