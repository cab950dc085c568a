/*
 * Draws one flight line as a pickable polyline five units wide and exposes the line's ID.
 */
using SolviZa;
using VelvaTo.FlightManagement.Helpers;

namespace iXProcess.MapManagement.Viewports.FlightLineModel
{
    class HighlightFlightLinePresentation : BasicPresentation
    {
        public HighlightFlightLinePresentation(FlightPlanUtils.FlightPlanAnalyzer.FlightLine line)
        {
            {
                var polyline = new GeoPolyline();
                polyline.LineWidth = 5;
                polyline.PrimitiveColor = new Color(0, 0xff, 0);
                // Each point's latitude and longitude are read as degrees and appended in list
                // order.
                line.LinePoints.ForEach(position => polyline.append(new LatLongPoint(new DegreeAngle(position.Latitude), new DegreeAngle(position.Longitude))));
                add(polyline);
                polyline.Visibility = true;
            }

            Pickability = true;
            ID = line.ID;
        }

        public FlightLineId ID { get; private set; }
    }
}
