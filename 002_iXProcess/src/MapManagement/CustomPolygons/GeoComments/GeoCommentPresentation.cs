/*
 * Draws one geo comment as a polygon with a white outline and a fully transparent fill until a
 * GeoComment is attached. After that, the outline and fill follow the comment's color. ID is set
 * once when the presentation is constructed.
 */
using SolviZa;
using iXProcess.Project;

namespace iXProcess.MapManagement.CustomPolygons.GeoComments;

internal class GeoCommentPresentation : BasicPresentation
{
    private GeoComment _geoComment;
    private GeoPolygon _polygon;

    public GeoCommentPresentation(int id, GeoPolygon polygon)
    {
        ID = id;
        InitPolygon(polygon);
    }

    private void InitPolygon(GeoPolygon polygon)
    {
        lock (this)
        {
            if (_polygon != null)
            {
                remove(_polygon);
                _polygon = null;
            }

            _polygon = polygon;
            _polygon.PrimitiveColor = new Color(255, 255, 255);
            _polygon.FillColor = new Color(0, 0, 0, 0);
            _polygon.Fill = new BasicFill(BasicFill.BasicFillType.BF_TRANSPARENT);
            add(_polygon);
        }
    }

    public int ID { get; private set; }
    public GeoPolygon Polygon => _polygon;

    /// <summary>
    /// Subscribes to color changes and applies the current color at once; setting null keeps the
    /// last color.
    /// </summary>
    public GeoComment GeoComment
    {
        get => _geoComment;
        set
        {
            _geoComment = value;
            if (value != null)
            {
                _geoComment.OnColorChanged += OnColorChanged;
                OnColorChanged(_geoComment.Color);
            }
        }
    }

    /// <summary>
    /// Copies only red, green and blue, so the fill and outline get the same opaque color whatever
    /// the alpha.
    /// </summary>
    private void OnColorChanged(System.Windows.Media.Color color)
    {
        _polygon.FillColor = new Color(color.R, color.G, color.B);
        _polygon.PrimitiveColor = new Color(color.R, color.G, color.B);

    }

    /// <summary>
    /// Unsubscribing keeps the comment from calling into a disposed presentation.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (GeoComment != null)
        {
            _geoComment.OnColorChanged -= OnColorChanged;
        }
        base.Dispose(disposing);
    }
}
