/*
 * Draws one geographic point as an orange marker.
 */
using SolviZa;

namespace iXProcess.MapManagement.Overlaps
{
    /// <summary>
    /// Represent the point on the map
    /// </summary>
    class PointPresentation : SolviZa.BasicPresentation
    {
        public PointPresentation(SolviZa.GeoPoint point)
        {
            lock (this)
            {
                SolviZa.GeoMarker marker = new SolviZa.GeoMarker(point);
                // Symbol size 18, in whatever units SolviZa markers use.
                marker.SymbolSize = 18;
                marker.PrimitiveColor = new Color(246, 130, 11);
                add(marker);
            }
        }
    }
}
