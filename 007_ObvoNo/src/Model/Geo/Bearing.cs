/*
 * Names the sixteen compass points in clockwise order from North, plus None.
 */
using ObvoNo.Model.Geo;

namespace ObvoNo.Model.Geo
{
    public enum Bearing
    {

        /// <summary>
        /// None is zero, so an unassigned Bearing means no direction.
        /// </summary>
        None,
        North,

        NorthNorthEast,
        NorthEast,
        EastNorthEast,

        East,

        EastSouthEast,
        SouthEast,
        SouthSouthEast,

        South,

        SouthSouthWest,
        SouthWest,
        WestSouthWest,

        West,

        WestNorthWest,
        NorthWest,
        NorthNorthWest
    }
}
