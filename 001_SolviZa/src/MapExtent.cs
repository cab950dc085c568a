/*
 * Adds nothing to GeoExtent; each constructor forwards a native extent pointer, two corners or
 * nothing to the base.
 */
using InterMAPhics;

namespace SolviZa
{
    public class MapExtent : GeoExtent
    {
        public unsafe MapExtent(InterMAPhics.GeoExtent* nativeGeoExtent) : base(nativeGeoExtent)
        {

        }

        public MapExtent(GeoPoint firstCorner, GeoPoint secondCorner) : base(firstCorner, secondCorner)
        { }

        public MapExtent() : base()
        {

        }
    }
}
