/*
 * Shows areas of interest, one ROIPolygonPresentation per polygon, kept in a private list and in
 * the layer's drawing tree. Callers identify an ROI by the GeoPolygon they passed in, matched with
 * ==. A point hit test returns those polygons, which RemoveRois accepts. Most list changes run
 * under a lock on the layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZa;
using iXProcess.UiMap.Managers;

namespace iXProcess.MapManagement.CustomPolygons.ROIPolygon;

internal class ROIPolygonLayer : PresentationLayer2D, IMapLayer
{
    private List<ROIPolygonPresentation> _roiPolygonPresentations;

    public ROIPolygonLayer()
    {
        Title = "Area Of Interest";
        _roiPolygonPresentations = new List<ROIPolygonPresentation>();
    }

    /// <summary>
    /// The caller's polygon is styled and kept, so that same object later identifies this ROI.
    /// </summary>
    public void AddRoiPolygon(GeoPolygon geoPolygon)
    {
        var presentation = new ROIPolygonPresentation(geoPolygon);
        add(presentation);
        lock (this)
        {
            _roiPolygonPresentations.Add(presentation);
        }
    }

    /// <summary>
    /// Returns every polygon the point touches as a new list, or an empty list if it touches none.
    /// </summary>
    public IList<GeoPolygon> FindRoiForRemoval(GeoPoint point)
    {
        IList<GeoPolygon> polygons;
        lock (this)
        {
            polygons = _roiPolygonPresentations
                .Where(presentation => PrimitiveIntersection.isIntersecting(presentation.Polygon, new GeoMarker(point)))
                .Select(p => p.Polygon).ToList();
        }

        return polygons;
    }

    /// <summary>
    /// Collects matches first and removes them afterwards. Each polygon removes only the first
    /// presentation matching it, and unknown polygons are skipped.
    /// </summary>
    public void RemoveRois(IList<GeoPolygon> rois)
    {
        lock (this)
        {
            var presentationsToRemove = new List<ROIPolygonPresentation>();
            foreach (var roi in rois)
            {
                if (GetPresentation(roi, out var roiPresentation))
                {
                    presentationsToRemove.Add(roiPresentation);
                }
            }

            foreach (var pToRemove in presentationsToRemove)
            {
                _roiPolygonPresentations.Remove(pToRemove);
                remove(pToRemove);
                pToRemove.Dispose();
            }
        }
    }

    public void RemoveRoi(GeoPolygon polygon)
    {
        lock (this)
        {
            if (GetPresentation(polygon, out var presentation))
            {
                _roiPolygonPresentations.Remove(presentation);
                remove(presentation);
                presentation.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs without the lock. Only a matching presentation can be lit and all others are cleared;
    /// for example, passing false clears every highlight. A null list, as after Dispose, makes it
    /// do nothing.
    /// </summary>
    public void HighlightRoi(GeoPolygon polygon, bool isHighlighted)
    {
        if (_roiPolygonPresentations != null)
        {
            foreach (var presentation in _roiPolygonPresentations)
            {
                if (presentation.Polygon == polygon)
                {
                    presentation.Highlight = isHighlighted;
                }
                else
                {
                    presentation.Highlight = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list of the polygons, so callers can iterate it while ROIs are removed.
    /// </summary>
    public IList<GeoPolygon> GetRois()
    {
        lock (this)
        { 
            return _roiPolygonPresentations.Select(p => p.Polygon).ToList();
        }
    }
    
    /// <summary>
    /// Callers hold the lock; finds the first presentation whose polygon matches.
    /// </summary>
    private bool GetPresentation(GeoPolygon polygon, out ROIPolygonPresentation presentation)
    {
        presentation = _roiPolygonPresentations.FirstOrDefault(p => p.Polygon == polygon);
        return presentation != null;
    }

    /// <summary>
    /// Each dispose is caught on its own, so one failure does not stop the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        lock (this)
        {
            if (_roiPolygonPresentations != null)
            {
                foreach (var presentation in _roiPolygonPresentations)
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

                _roiPolygonPresentations = null;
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
