/*
 * Builds extents: the default puts both corners at latitude and longitude 0 without setting the
 * corner flags, while the other two pass two corners to setCorners and mark both set.
 */
namespace SolviZa
{
    /// <summary>
    /// Constructors of GeoExtent: the corners are sorted by setCorners.
    /// </summary>
    public partial class GeoExtent
    {
        public GeoExtent()
        {
            lowerLeft = new LatLongPoint();
            upperRight = new LatLongPoint();
        }

        public GeoExtent(GeoPoint firstCorner, GeoPoint secondCorner) : this()
        {
            setCorners(firstCorner, secondCorner);
            lowerLeftSet = true;
            upperRightSet = true;
        }

        /// <summary>
        /// Wraps the native extent's lower-left and upper-right in new GeoPoints and chains to the
        /// two-corner constructor, so both flags end up set.
        /// </summary>
        public unsafe GeoExtent(InterMAPhics.GeoExtent* nativeGeoExtent)
            : this(new GeoPoint(&nativeGeoExtent->lowerLeft), new GeoPoint(&nativeGeoExtent->upperRight))
        {
        }
    }
}
