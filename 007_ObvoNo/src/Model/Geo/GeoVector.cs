/*
 * Names the four diagonal directions with fixed values one to four.
 */
namespace ObvoNo.Model.Geo
{
    public enum GeoVector
    {
        /// <summary>
        /// PositionFinder casts its quadrant numbers directly to these values, so NorthEast must
        /// stay 1.
        /// </summary>
        SouthWest = 3,
        SouthEast = 2,
        NorthWest = 4,
        NorthEast = 1
    }
}
