/*
 * Shows the areas excluded from color balancing, one ExcludedAreaColorBalancingPolygonPresentation
 * per area. Each one is kept both in the layer's drawing tree and in a private list used for
 * lookups. Areas are matched with == against the presentation's ExcludedAreaColorBalancing. List
 * changes run under a lock on the layer, and Dispose disposes every presentation and sets the list
 * to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZa;
using iXProcess.Project;
using iXProcess.UiMap.Managers;

namespace iXProcess.MapManagement.CustomPolygons.ExcludedAreaPolygon;

internal class ExcludedAreaColorBalancingPolygonLayer : PresentationLayer2D, IMapLayer
{
    private List<ExcludedAreaColorBalancingPolygonPresentation> _excludedAreaPresentations;

    public ExcludedAreaColorBalancingPolygonLayer()
    {
        Title = "Excluded Area From Color Balancing";
        _excludedAreaPresentations = new List<ExcludedAreaColorBalancingPolygonPresentation>();
    }

    /// <summary>
    /// Adds to the drawing tree before taking the lock; only the list update is locked.
    /// </summary>
    public ExcludedAreaColorBalancingPolygonPresentation AddAreaPolygon(ExcludedAreaColorBalancing excludedArea)
    {
        var presentation = new ExcludedAreaColorBalancingPolygonPresentation(excludedArea);
        add(presentation);
        lock (this)
        {
            _excludedAreaPresentations.Add(presentation);
        }

        return presentation;
    }

    public void InitPersistentExcludedAreas(IEnumerable<ExcludedAreaColorBalancing> excludedAreasColorBalancing)
    {
        foreach (var excludedAreaColorBalancing in excludedAreasColorBalancing)
        {
            AddAreaPolygon(excludedAreaColorBalancing);
        }
    }

    /// <summary>
    /// Holds the lock for the whole batch. The lock inside RemoveAreaPolygon re-enters on the same
    /// thread, since C# locks are reentrant.
    /// </summary>
    public void RemoveAreas(IList<ExcludedAreaColorBalancing> areas)
    {
        lock (this)
        {
            foreach (var area in areas)
            {
                RemoveAreaPolygon(area);
            }
        }
    }

    /// <summary>
    /// An area with no presentation is ignored; a found one is taken out of the list and the tree,
    /// then disposed.
    /// </summary>
    public void RemoveAreaPolygon(ExcludedAreaColorBalancing excludedArea)
    {
        var area = GetPresentation(excludedArea);
        if (area != null)
        {
            lock (this)
            {
                _excludedAreaPresentations.Remove(area);
                remove(area);
                area.Dispose();
            }
        }
    }

    /// <summary>
    /// Toggles rather than sets, so a second call restores the dotted look; every presentation
    /// matching the area is toggled.
    /// </summary>
    public void HighlightExcludedArea(ExcludedAreaColorBalancing excludedArea)
    {
        lock (this)
        {
            foreach (var excludedAreaPresentation in _excludedAreaPresentations)
            {
                if (excludedAreaPresentation.ExcludedAreaColorBalancing == excludedArea)
                {
                    excludedAreaPresentation.Highlight = !excludedAreaPresentation.Highlight;
                }
            }
        }
    }

    /// <summary>
    /// Hit-tests a marker at the point against each area's polygon and returns every area it
    /// touches, so overlapping areas all come back. The result is a new list that RemoveAreas can
    /// take.
    /// </summary>
    public IList<ExcludedAreaColorBalancing> FindExcludedAreaColorBalancingForRemoval(GeoPoint point)
    {
        IList<ExcludedAreaColorBalancing> polygons;
        lock (this)
        {
            polygons = _excludedAreaPresentations
                .Where(presentation => PrimitiveIntersection.isIntersecting(presentation.ExcludedAreaColorBalancing.Polygon, new GeoMarker(point)))
                .Select(p => p.ExcludedAreaColorBalancing).ToList();
        }

        return polygons;
    }

    private ExcludedAreaColorBalancingPolygonPresentation GetPresentation(ExcludedAreaColorBalancing excludedArea)
    {
        lock (this)
        {
            return _excludedAreaPresentations.FirstOrDefault(area => area.ExcludedAreaColorBalancing == excludedArea);
        }
    }

    /// <summary>
    /// Each dispose is caught on its own, so one failure does not stop the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        lock (this)
        {
            if (_excludedAreaPresentations != null)
            {
                foreach (var presentation in _excludedAreaPresentations)
                {
                    try
                    {
                        presentation?.Dispose();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                _excludedAreaPresentations = null;
            }
        }

        base.Dispose(disposing);
    }

    public string Title { get; }

    public DisplayObject DisplayObject => this;

    bool IMapLayer.Visibility
    {
        get => Visibility;
        set => Visibility = value;
    }
}
