/*
 * Holds the geo comments, each a GeoCommentPresentation kept in a private list and in the layer's
 * drawing tree. Stored comments are loaded with their own IDs. New ones take IDs from a counter
 * that loading places past the highest stored key. Comments are found by ID or by hit-testing a
 * point against their polygons.
 */
using System.Collections.Generic;
using System.Linq;
using SolviZa;
using iXProcess.UiMap.Managers;

namespace iXProcess.MapManagement.CustomPolygons.GeoComments;

internal class GeoCommentsLayer : PresentationLayer2D, IMapLayer
{
    private List<GeoCommentPresentation> _geoComments;
    /// <summary>
    /// Static, so it is shared by every instance of this layer and by every load.
    /// </summary>
    private static int _commentsCounter;

    public GeoCommentsLayer()
    {
        Title = "Geo Comments";
        _geoComments = new List<GeoCommentPresentation>();
    }

    /// <summary>
    /// Rebuilds each polygon point by point from the stored GeoPoints. The presentation takes the
    /// comment's Id, while the counter below uses the dictionary keys.
    /// </summary>
    public void InitPersistentGeoComments(Dictionary<int, Project.GeoComment> geoComments)
    {
        lock (this)
        {
            foreach (var geoCommentsDictionary in geoComments)
            {
                var geoPolygon = new GeoPolygon();
                foreach (var geoPointsDictionary in geoCommentsDictionary.Value.GeoPoints)
                {
                    geoPolygon.append(geoPointsDictionary);
                }

                var geoCommentPresentation = new GeoCommentPresentation(geoCommentsDictionary.Value.Id, geoPolygon);
                geoCommentPresentation.GeoComment = geoCommentsDictionary.Value;

                _geoComments.Add(geoCommentPresentation);
                add(geoCommentPresentation);
            }

            // New comments are numbered after the highest loaded ID, e.g. loaded IDs 1 and 2 (after
            // 0 was deleted) make the next new one ID 3, so it never takes an ID still in use.
            _commentsCounter = geoComments.Count == 0 ? 0 : geoComments.Keys.Max() + 1;
        }
    }

    public GeoCommentPresentation AddGeoComment(GeoPolygon geoPolygon)
    {
        lock (this)
        {
            var presentation = new GeoCommentPresentation(_commentsCounter++, geoPolygon);
            _geoComments.Add(presentation);
            add(presentation);
            return presentation;
        }
    }

    /// <summary>
    /// When several polygons contain the point, the one added last wins; returns -1 when none does.
    /// </summary>
    public int GetCommentAt(GeoPoint point)
    {
        lock (this)
        {
            var comment = _geoComments.LastOrDefault(s => PrimitiveIntersection.isIntersecting(s.Polygon, new GeoMarker(point)));
            if (comment != null)
            {
                return comment.ID;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the removed ID, or -1 when no comment has that ID or the layer was disposed.
    /// </summary>
    public int RemoveGeoComment(int id)
    {
        if (_geoComments == null)
        {
            return -1;
        }
        lock (this)
        {
            var comment = _geoComments.LastOrDefault(s => s.ID == id);
            if (comment != null)
            {
                _geoComments.Remove(comment);
                remove(comment);

                return comment.ID;
            }
        }

        return -1;
    }

    /// <summary>
    /// Reads the list without the lock and returns null for an unknown ID.
    /// </summary>
    public GeoCommentPresentation GetCommentPresentation(int id)
    {
        return _geoComments.FirstOrDefault(c => c.ID == id);
    }

    public string Title { get; }

    public DisplayObject DisplayObject => this;

    /// <summary>
    /// Disposing each presentation also detaches its color handler.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        foreach (var geoComment in _geoComments)
        {
            geoComment.Dispose();
        }

        _geoComments = null;
        base.Dispose(disposing);
    }

    bool IMapLayer.Visibility
    {
        get => Visibility;
        set => Visibility = value;
    }
}
