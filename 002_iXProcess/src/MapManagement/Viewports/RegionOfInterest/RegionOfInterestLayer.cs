/*
 * Holds a single region-of-interest presentation built from the given polygon and places it in
 * front of the layer's other content.
 */
using SolviZa;

namespace iXProcess.MapManagement.Viewports.RegionOfInterest
{
    class RegionOfInterestLayer : PresentationLayer2D
    {
        private RegionOfInterestPresentation _presentation;

        public RegionOfInterestLayer(GeoPolygon roiPolygon)
        {
            _presentation = new RegionOfInterestPresentation(roiPolygon);
            add(_presentation);
            bringToFront(_presentation);
        }

        protected override void Dispose(bool disposing)
        {
            _presentation = null;
            base.Dispose(disposing);
        }
    }
}
