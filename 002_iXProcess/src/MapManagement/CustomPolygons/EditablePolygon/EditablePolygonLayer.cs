/*
 * Holds at most one polygon under edit. AddEditableSelection wraps the polygon in an
 * EditablePolygonPresentation and makes it current, the point methods forward to it, and
 * ApproveEditableSelection or DiscardEditableSelection ends the edit. While nothing is current,
 * point edits do nothing.
 */
using System;
using System.Collections.Generic;
using SolviZa;

namespace iXProcess.MapManagement.CustomPolygons.EditablePolygon;

internal class EditablePolygonLayer : PresentationLayer2D
{
    private EditablePolygonPresentation _inEditSelection;

    public EditablePolygonLayer()
    {
    }

    public void AddEditableSelection(GeoPolygon geoPolygon)
    {
        lock (this)
        {
            var presentation = new EditablePolygonPresentation(geoPolygon);
            add(presentation);
            _inEditSelection = presentation;
        }
    }

    public void AppendPointToEditable(GeoPoint geoPoint)
    {
        lock (this)
        {
            _inEditSelection?.AddPoint(geoPoint);
        }
    }

    public void RemovePointFromEditable(int index)
    {
        lock (this)
        {
            _inEditSelection?.RemovePoint(index);
        }
    }

    /// <summary>
    /// Reads the points before discarding, because discarding removes and disposes the
    /// presentation; it needs a current selection.
    /// </summary>
    public List<GeoPoint> ApproveEditableSelection()
    {
        var editablePoints = _inEditSelection.Polygon.getPoints();
        DiscardEditableSelection();

        return editablePoints;
    }

    /// <summary>
    /// Returns null when no edit is in progress, and an empty list when reading the points throws,
    /// as when every point was removed and Polygon is null.
    /// </summary>
    public List<GeoPoint> EditableSelectionPoints
    {
        get
        {
            List<GeoPoint> polygon;
            if (_inEditSelection != null)
            {
                try
                {
                    polygon = _inEditSelection.Polygon.getPoints();
                }
                catch (Exception)
                {
                    polygon = new List<GeoPoint>();
                }
            }
            else
            {
                return null;
            }

            return polygon;
        }
    }

    /// <summary>
    /// Clearing the field makes later calls do nothing.
    /// </summary>
    public void DiscardEditableSelection()
    {
        lock (this)
        {
            if (_inEditSelection != null)
            {
                remove(_inEditSelection);
                _inEditSelection.Dispose();
                _inEditSelection = null;
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        _inEditSelection?.Dispose();
        _inEditSelection = null;
        base.Dispose(disposing);
    }
}
