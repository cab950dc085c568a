/*
 * Shows an editable region-of-interest polygon on a 2D map layer as one filled polygon plus a red,
 * pickable marker for each vertex. The layer keeps the markers in vertex order, and after each add
 * or delete UpdatePoints copies the markers' current positions back into the polygon, so a moved
 * marker only reshapes the outline once UpdatePoints runs.
 */
using SolviZa;
using System.Collections.Generic;

namespace iXProcess.MapManagement.Viewports.RegionOfInterest
{
    internal class EditablePointPresentation : BasicPresentation
    {
        private GeoMarker _marker;
        public EditablePointPresentation(GeoPoint point)
        {
            _marker = new GeoMarker(point);
            _marker.PrimitiveColor = new Color(255, 0, 0);
            _marker.PrimitiveOutlineColor = new Color(0, 0, 0);
            this.Pickability = true;
            this.add(_marker);
        }

        /// <summary>
        /// Reads the position back from the marker's first point, giving null when the marker holds
        /// none.
        /// </summary>
        public GeoPoint Point
        {
            get
            {
                var points = _marker.getPoints();
                if (points.Count > 0)
                {
                    return points[0];
                }
                return null;
            }
            set => _marker.Point = value;
        }
    }

    internal class EditablePolygonLayer : PresentationLayer2D
    {
        /// <summary>
        /// Marker order is the polygon's vertex order, and AddPoint relies on it when choosing an
        /// edge.
        /// </summary>
        private List<EditablePointPresentation> _pointPresentations;
        private EditablePolygonPresentation _polygonPresentation;

        public EditablePolygonLayer(GeoPolygon roiPolygon)
        {
            _polygonPresentation = new EditablePolygonPresentation(roiPolygon);
            add(_polygonPresentation);
            var points = roiPolygon.getPoints();
            _pointPresentations = new List<EditablePointPresentation>();
            foreach (var point in points)
            {
                var pointPresentation = new EditablePointPresentation(point);
                _pointPresentations.Add(pointPresentation);
                add(pointPresentation);
            }
        }

        /// <summary>
        /// Rebuilds the polygon from the markers in list order and hides it while fewer than two
        /// vertices remain, e.g. after deleting down to a single point.
        /// </summary>
        public void UpdatePoints()
        {
            var points = new List<GeoPoint>();
            foreach (var pointPresentation in _pointPresentations)
            {
                points.Add(pointPresentation.Point);
            }
            _polygonPresentation.Points = points;
            if (points.Count < 2)
            {
                _polygonPresentation.Visibility = false;
            }
            else
            {
                _polygonPresentation.Visibility = true;
            }
        }

        public void DeletePoint(EditablePointPresentation pointPresentation)
        {
            if (pointPresentation == null)
            {
                return;
            }

            // The marker leaves both the list and the layer before UpdatePoints, so the outline
            // and the visible markers stay in step.
            _pointPresentations.Remove(pointPresentation);
            this.remove(pointPresentation);
            pointPresentation.Dispose();
            UpdatePoints();
        }

        public void AddPoint(GeoPoint point)
        {
            var pointPresentation = new EditablePointPresentation(point);

            // The first three points are appended in click order, as there is no closed outline
            // yet to pick an edge from.
            if (_pointPresentations.Count < 3)
            {
                _pointPresentations.Add(pointPresentation);
                add(pointPresentation);

            }
            else
            {
                // Start with the closing edge from the last vertex to the first; if it wins, index
                // 0 places the point between them.
                double bearingToInsert = DistanceToMidpoint(point, _pointPresentations[0].Point, _pointPresentations[_pointPresentations.Count - 1].Point);
                int indexToInsert = 0;
                // Edge i joins vertex i-1 and i, and inserting at i splits it: for a square 0..3
                // with a click nearest the midpoint of edge 1-2, the point goes in at index 2.
                // Strict < keeps the earliest edge on ties.
                for (int i = 1; i < _pointPresentations.Count; i++)
                {
                    var bearing = DistanceToMidpoint(point, _pointPresentations[i].Point, _pointPresentations[i - 1].Point);
                    if (bearing < bearingToInsert)
                    {
                        bearingToInsert = bearing;
                        indexToInsert = i;
                    }
                }
                _pointPresentations.Insert(indexToInsert, pointPresentation);
                add(pointPresentation);
            }
            UpdatePoints();
        }

        /// <summary>
        /// Takes the centre of the two points' extent as the edge midpoint and returns the range
        /// from p to it in meters.
        /// </summary>
        private double DistanceToMidpoint(GeoPoint p, GeoPoint p1, GeoPoint p2)
        {
            var extent = new GeoExtent(p1, p2);
            return new PolarPoint(p.getRangeAndBearing(extent.Center)).Range.MeterValue;
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the references before base disposal; the markers are not disposed here.
            _polygonPresentation = null;
            _pointPresentations.Clear();
            _pointPresentations = null;
            base.Dispose(disposing);
        }
    }

    internal class EditablePolygonPresentation : BasicPresentation
    {
        private GeoPolygon _roiPolygon;

        public EditablePolygonPresentation(GeoPolygon polygon)
        {
            // A null polygon becomes an empty one, so styling and the Points setter still have a
            // target.
            if (polygon != null)
            {
                _roiPolygon = polygon;
            }
            else
            {
                _roiPolygon = new GeoPolygon();
            }
            _roiPolygon.EdgeWidth = 5;
            _roiPolygon.FillColor = new Color(255, 0, 0);
            _roiPolygon.Fill = new BasicFill(SolviZa.BasicFill.BasicFillType.BLIC_BASIC_FILL_BDIAG_02);

            this.add(_roiPolygon);
        }

        public List<GeoPoint> Points
        {
            get => _roiPolygon.getPoints();
            set => _roiPolygon.setPoints(value);
        }
    }
}
