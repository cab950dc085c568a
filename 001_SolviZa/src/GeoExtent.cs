using System;

namespace SolviZa
{
    public partial class GeoExtent : Extent
    {
        /// <summary>
        /// Corners in degrees; the two flags record which corner has been given so that a single
        /// setter does not sort against an unset corner.
        /// </summary>
        private LatLongPoint lowerLeft;
        private LatLongPoint upperRight;
        private bool lowerLeftSet;
        private bool upperRightSet;

        /// <summary>
        /// Sorts each axis independently so lowerLeft holds the minimum latitude and longitude.
        /// Example: corners (10, 40) and (-5, 20) give lowerLeft (-5, 20) and upperRight (10, 40).
        /// </summary>
        public void setCorners(GeoPoint firstCorner, GeoPoint secondCorner)
        {
            Angle latA, latB, longA, longB;
            latA = firstCorner.Latitude;
            longA = firstCorner.Longitude;
            latB = secondCorner.Latitude;
            longB = secondCorner.Longitude;

            if (longA <= longB)
            {
                lowerLeft.Longitude = longA;
                upperRight.Longitude = longB;
            }
            else
            {
                lowerLeft.Longitude = longB;
                upperRight.Longitude = longA;
            }

            if (latA <= latB)
            {
                upperRight.Latitude = latB;
                lowerLeft.Latitude = latA;
            }
            else
            {
                upperRight.Latitude = latA;
                lowerLeft.Latitude = latB;
            }
            GC.KeepAlive(this);
        }

        public GeoPoint FirstCorner
        {
            get
            {
                return lowerLeft;
            }
            set
            {
                // Once the opposite corner exists both are re-sorted together; before that the
                // value is stored as given and only this corner's flag is set.
                if (upperRightSet)
                {
                    setCorners(value, upperRight);
                    lowerLeftSet = true;
                    return;
                }
                lowerLeft.Latitude = value.Latitude;
                lowerLeft.Longitude =  value.Longitude;
                lowerLeftSet = true;
            }
        }

        public GeoPoint SecondCorner
        {
            get
            {
                return upperRight;
            }
            set
            {
                // Same rule as FirstCorner; when setCorners runs here the upperRightSet flag is
                // also set.
                if(lowerLeftSet)
                {
                    setCorners(lowerLeft, value);
                    upperRightSet = true;
                    return;
                }
                upperRight.Latitude = value.Latitude;
                upperRight.Longitude = value.Longitude;
                upperRightSet = true;
            }
        }
        /// <summary>
        /// Plain average of the bounds; an extent crossing the 180 degree meridian is not handled,
        /// so the centre lands on the far side.
        /// </summary>
        public GeoPoint Center => new LatLongPoint((lowerLeft.Latitude + upperRight.Latitude) / 2, (lowerLeft.Longitude + upperRight.Longitude) / 2);

        /// <summary>
        /// Inclusive on all edges and assumes lowerLeft longitude is not greater than upperRight,
        /// so no wrap across 180 degrees.
        /// </summary>
        public bool isPointContained(GeoPoint point)
        {
            return point.Longitude <= upperRight.Longitude && point.Longitude >= lowerLeft.Longitude && point.Latitude >= lowerLeft.Latitude && point.Latitude <= upperRight.Latitude;
        }

        /// <summary>
        /// Gets the intersection of current extent with the passed extent.
        /// In other words the area that is intersection of the current extent and passed argument extent.
        /// </summary>
        /// <param name="source">The extent in which this one is intersected.</param>
        /// <returns>This/source.</returns>
        public GeoExtent getIntersection(GeoExtent source)
        {
            // The overlap keeps the larger minimum and the smaller maximum per axis. Example:
            // latitude 0..30 against 10..50 gives 10..30.
            if (isIntersecting(source))
            {
                Angle latMax, latMin, latSecondMax, latSecondMin;
                latSecondMin = source.lowerLeft.Latitude;
                latMin = lowerLeft.Latitude >= latSecondMin ? lowerLeft.Latitude : source.lowerLeft.Latitude;
                latSecondMax = source.upperRight.Latitude;
                latMax = upperRight.Latitude <= latSecondMax ? upperRight.Latitude : source.upperRight.Latitude;

                Angle longMax, longMin, longSecondMax, longSecondMin;
                longSecondMin = source.lowerLeft.Longitude;
                longMin = lowerLeft.Longitude >= longSecondMin ? lowerLeft.Longitude : source.lowerLeft.Longitude;
                longSecondMax = source.upperRight.Longitude;
                longMax = upperRight.Longitude <= longSecondMax ? upperRight.Longitude : source.upperRight.Longitude;

                GC.KeepAlive(this);
                return new GeoExtent(new LatLongPoint(latMin, longMin), new LatLongPoint(latMax, longMax));
            }
            // No overlap returns a newly constructed extent, not null.
            return new GeoExtent();
        }
        /// <summary>
        /// Gets the union of current extent with the passed extent.
        /// In other words the area covered by the current extent and by the passed one together.
        /// </summary>
        /// <param name="source">The extent in which this one is unioned.</param>
        /// <returns>This+source.</returns>
        public GeoExtent getUnion(GeoExtent source)
        {
            // The bounding box of both extents: smaller minima, larger maxima. Example: longitude
            // -10..5 and 20..40 give -10..40.
            Angle latMax, latMin, latSecondMax, latSecondMin;
            latSecondMin = source.lowerLeft.Latitude;
            latMin = lowerLeft.Latitude <= latSecondMin ? lowerLeft.Latitude : source.lowerLeft.Latitude;
            latSecondMax = source.upperRight.Latitude;
            latMax = upperRight.Latitude <= latSecondMax ? source.upperRight.Latitude : upperRight.Latitude;

            Angle longMax, longMin, longSecondMax, longSecondMin;
            longSecondMin = source.lowerLeft.Longitude;
            longMin = lowerLeft.Longitude >= longSecondMin ? source.lowerLeft.Longitude : lowerLeft.Longitude;
            longSecondMax = source.upperRight.Longitude;
            longMax = upperRight.Longitude >= longSecondMax ? upperRight.Longitude : source.upperRight.Longitude;

            GC.KeepAlive(this);
            return new GeoExtent(new LatLongPoint(latMin, longMin), new LatLongPoint(latMax, longMax));
        }

        /// <summary>
        /// Tell is this extent is intersecting passed argument.
        /// </summary>
        /// <param name="source">The other extent which is checking if intersects or not.</param>
        /// <returns>true if this extent intersects with the passed extent; false otherwise.</returns>
        public bool isIntersecting(GeoExtent source)
        {
            // All comparisons are inclusive, so extents sharing only an edge or corner are
            // reported as intersecting.
            bool longCheck, latCheck;

            if (lowerLeft.Longitude <= source.lowerLeft.Longitude)
                //meaning extent 1 longtitude max should reach extent 2 longtitude min!
                longCheck = upperRight.Longitude >= source.lowerLeft.Longitude;
            else
                longCheck = source.upperRight.Longitude >= lowerLeft.Longitude;

            if (upperRight.Latitude >= source.upperRight.Latitude)
                //meaning extent 1 latitude min should be smaller than extent 2 latitude max! if not then no intersection!
                latCheck = lowerLeft.Latitude <= source.upperRight.Latitude;
            else
                latCheck = source.lowerLeft.Latitude <= upperRight.Latitude;

            GC.KeepAlive(this);
            return longCheck && latCheck;
        }

        /// <summary>
        /// Tell is this extent is contaning passed argument.
        /// </summary>
        /// <param name="source">The other extent which is checking if contained in this extent.</param>
        /// <returns>true if this extent contains the passed extent; false otherwise.</returns>
        public bool isContaining(GeoExtent source)
        {
            // Inclusive on every side, so equal extents contain each other.
            return lowerLeft.Latitude <= source.lowerLeft.Latitude
                   && upperRight.Latitude >= source.upperRight.Latitude
                   && lowerLeft.Longitude <= source.lowerLeft.Longitude
                   && upperRight.Longitude >= source.upperRight.Longitude;
        }

        /// <summary>
        /// Tell is this extent is contained in passed argument.
        /// </summary>
        /// <param name="source">The other extent which is checking if contains this extent.</param>
        /// <returns>true if this extent is inside/contained the passed extent; false otherwise.</returns>
        public bool isContained(GeoExtent source)
        {
            return lowerLeft.Latitude >= source.lowerLeft.Latitude
                   && upperRight.Latitude <= source.upperRight.Latitude
                   && lowerLeft.Longitude >= source.lowerLeft.Longitude
                   && upperRight.Longitude <= source.upperRight.Longitude;
        }
        /// <summary>
        /// Null-aware: two nulls are equal, and one null is never equal to a non-null extent.
        /// </summary>
        public static bool operator ==(GeoExtent first, GeoExtent second)
        {
            return first is null ? second is null ? true : false : second is null ? false : first.lowerLeft.Longitude == second.lowerLeft.Longitude && first.upperRight.Longitude == second.upperRight.Longitude && first.lowerLeft.Latitude == second.lowerLeft.Latitude && first.upperRight.Latitude == second.upperRight.Latitude;
        }

        public static bool operator !=(GeoExtent first, GeoExtent second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Writes into points the caller supplies; the corner values are built by mixing the stored
        /// minimum and maximum of each axis.
        /// </summary>
        public void extentToPoints(LatLongPoint extentUpperLeft, LatLongPoint extentUpperRight, LatLongPoint extentLowerLeft, LatLongPoint extentLowerRight)
        {
            extentUpperLeft.Latitude = upperRight.Latitude;
            extentUpperLeft.Longitude = lowerLeft.Longitude;

            extentUpperRight.Latitude = upperRight.Latitude;
            extentUpperRight.Longitude = upperRight.Longitude;


            extentLowerLeft.Latitude = lowerLeft.Latitude;
            extentLowerLeft.Longitude = lowerLeft.Longitude;
            
            extentLowerRight.Latitude = lowerLeft.Latitude;
            extentLowerRight.Longitude = upperRight.Longitude;
            GC.KeepAlive(this);
        }
    }
}
