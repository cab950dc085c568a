/*
 * Styles the caller's polygon in place with a five-unit edge, a fill colour and a dense
 * cross-hatch fill, then adds it to this presentation.
 */
using SolviZa;

namespace iXProcess.MapManagement.Viewports.RegionOfInterest
{
    internal class RegionOfInterestPresentation : BasicPresentation
    {
        public RegionOfInterestPresentation(GeoPolygon polygon)
        {
            GeoPolygon roiPolygon = polygon;
            roiPolygon.EdgeWidth = 5;
            roiPolygon.FillColor = new Color(60, 225, 235);
            roiPolygon.Fill = new BasicFill(BasicFill.BasicFillType.CrossDenseLines);
            add(roiPolygon);
        }
    }
}
