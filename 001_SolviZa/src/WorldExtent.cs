/*
 * Holds an axis-aligned rectangle in world distances as two corner points, with lowerLeft for the
 * smaller X and Y and upperRight for the larger. Both corner setters go through setCorners, which
 * sorts each axis separately, so corners may be given in either order. The overlap, union and
 * containment methods compare _meterValue on each axis with inclusive bounds. Despite the lat and
 * long names, they work on plain X and Y.
 */
using System;

namespace SolviZa
{
    public partial class WorldExtent : Extent
    {
        /// <summary>
        /// Readonly only fixes which point objects the extent holds; setCorners overwrites their X
        /// and Y in place, so a reference taken from FirstCorner or SecondCorner sees later
        /// changes.
        /// </summary>
        readonly private CartesianPoint lowerLeft;
        readonly private CartesianPoint upperRight;

        public void setCorners(WorldPoint firstCorner, WorldPoint secondCorner)
        {
            // All four values are copied into locals before any field is written, because the
            // corner setters pass lowerLeft or upperRight themselves as an argument; writing first
            // would overwrite an input still to be read.
            WorldDistance latA, latB, longA, longB;
            latA = firstCorner.X;
            longA = firstCorner.Y;
            latB = secondCorner.X;
            longB = secondCorner.Y;

            // Each axis is sorted separately: (5,2) and (1,8) give lowerLeft (1,2) and upperRight
            // (5,8).
            if (latA._meterValue <= latB._meterValue)
            {
                lowerLeft.X = latA;
                upperRight.X = latB;
            }
            else
            {
                lowerLeft.X = latB;
                upperRight.X = latA;
            }

            if (longA._meterValue <= longB._meterValue)
            {
                upperRight.Y = longB;
                lowerLeft.Y = longA;
            }
            else
            {
                upperRight.Y = longA;
                lowerLeft.Y = longB;
            }
            GC.KeepAlive(this);
        }

        public WorldPoint FirstCorner
        {
            get
            {
                // Returns the stored point itself, so setting its X or Y changes the extent
                // directly and bypasses the sorting in setCorners.
                return lowerLeft;
            }
            set
            {
                // Replaces one corner, keeps the other and re-sorts; with (0,0)-(4,4), setting
                // (6,1) gives lowerLeft (4,1) and upperRight (6,4).
                setCorners(value, upperRight);
            }
        }

        public WorldPoint SecondCorner
        {
            get
            {
                return upperRight;
            }
            set
            {
                setCorners(lowerLeft, value);
            }
        }
        public WorldPoint Center => new CartesianPoint(new WorldDistance((lowerLeft.X._meterValue + upperRight.X._meterValue) * 0.5), new WorldDistance((lowerLeft.Y._meterValue + upperRight.Y._meterValue) * 0.5));

        public bool isPointContained(WorldPoint point)
        {
            if (point.Equals(default))
            {
                GC.KeepAlive(this);
                return false;
            }
            // Bounds are inclusive, so a point on an edge or corner counts as contained.
            return point.X._meterValue <= upperRight.X._meterValue && point.X._meterValue >= lowerLeft.X._meterValue && point.Y._meterValue >= lowerLeft.Y._meterValue && point.Y._meterValue <= upperRight.Y._meterValue;
        }

        /// <summary>
        /// Gets the intersection of current extent with the passed extent.
        /// In other words the area that is intersection of the current extent and passed argument extent.
        /// </summary>
        /// <param name="source">The extent in which this one is intersected.</param>
        /// <returns>This/source.</returns>
        public WorldExtent getIntersection(WorldExtent source)
        {
            // Through the == operator below, this holds only when source is null, so a null
            // argument returns null instead of throwing.
            if (source == default)
            {
                GC.KeepAlive(this);
                return default;
            }

            if (isIntersecting(source))
            {
                WorldDistance latMax, latMin, latSecondMax, latSecondMin;
                latSecondMin = source.lowerLeft.X;
                // Takes the larger lower bound and the smaller upper bound on each axis: X ranges
                // 0..10 and 4..15 give 4..10. Extents that only touch pass isIntersecting and
                // yield a zero-width result.
                latMin = lowerLeft.X._meterValue >= latSecondMin._meterValue ? lowerLeft.X : source.lowerLeft.X;
                latSecondMax = source.upperRight.X;
                latMax = upperRight.X._meterValue <= latSecondMax._meterValue ? upperRight.X : source.upperRight.X;

                WorldDistance longMax, longMin, longSecondMax, longSecondMin;
                longSecondMin = source.lowerLeft.Y;
                longMin = lowerLeft.Y._meterValue >= longSecondMin._meterValue ? lowerLeft.Y : source.lowerLeft.Y;
                longSecondMax = source.upperRight.Y;
                longMax = upperRight.Y._meterValue <= longSecondMax._meterValue ? upperRight.Y : source.upperRight.Y;

                GC.KeepAlive(this);
                return new WorldExtent(new CartesianPoint(latMin, longMin), new CartesianPoint(latMax, longMax));
            }
            // Extents that do not overlap yield an extent from the parameterless constructor, not
            // null as for a null source.
            return new WorldExtent();
        }

        /// <summary>
        /// Gets the union of current extent with the passed extent.
        /// In other words the area covered by the current extent and by the passed one together.
        /// </summary>
        /// <param name="source">The extent in which this one is unioned.</param>
        /// <returns>This+source.</returns>
        public WorldExtent getUnion(WorldExtent source)
        {
            if (source == default)
            {
                GC.KeepAlive(this);
                return default;
            }

            WorldDistance latMax, latMin, latSecondMax, latSecondMin;
            latSecondMin = source.lowerLeft.X;
            // Takes the smaller lower bound and the larger upper bound on each axis, whatever the
            // ternaries' orientation. The result is a bounding box, so X ranges 0..2 and 5..8 give
            // 0..8, gap included.
            latMin = lowerLeft.X._meterValue <= latSecondMin._meterValue ? lowerLeft.X : source.lowerLeft.X;
            latSecondMax = source.upperRight.X;
            latMax = upperRight.X._meterValue <= latSecondMax._meterValue ? source.upperRight.X : upperRight.X;

            WorldDistance longMax, longMin, longSecondMax, longSecondMin;
            longSecondMin = source.lowerLeft.Y;
            longMin = lowerLeft.Y._meterValue >= longSecondMin._meterValue ? source.lowerLeft.Y : lowerLeft.Y;
            longSecondMax = source.upperRight.Y;
            longMax = upperRight.Y._meterValue >= longSecondMax._meterValue ? upperRight.Y : source.upperRight.Y;

            GC.KeepAlive(this);
            return new WorldExtent(new CartesianPoint(latMin, longMin), new CartesianPoint(latMax, longMax));
        }

        public bool isIntersecting(WorldExtent source)
        {
            if (source == default)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool longCheck, latCheck;

            // On each axis the extent that starts lower (for X) or ends higher (for Y) must reach
            // the other; with >= and <=, shared edges count, so X ranges 0..4 and 4..9 intersect.
            if (lowerLeft.X._meterValue <= source.lowerLeft.X._meterValue)
                /*extent 1 max should reach extent 2 min*/
                latCheck = upperRight.X._meterValue >= source.lowerLeft.X._meterValue;
            else
                latCheck = source.upperRight.X._meterValue >= lowerLeft.X._meterValue;

            if (upperRight.Y._meterValue >= source.upperRight.Y._meterValue)
                /*extent 1 min should not exceed extent 2 max*/
                longCheck = lowerLeft.Y._meterValue <= source.upperRight.Y._meterValue;
            else
                longCheck = source.lowerLeft.Y._meterValue <= upperRight.Y._meterValue;

            GC.KeepAlive(this);
            return longCheck && latCheck;
        }

        public bool isContaining(WorldExtent source)
        {
            if (source == default)
            {
                GC.KeepAlive(this);
                return false;
            }
            // Inclusive on all four sides, so an extent contains itself.
            return lowerLeft.X._meterValue <= source.lowerLeft.X._meterValue
                   && upperRight.X._meterValue >= source.upperRight.X._meterValue
                   && lowerLeft.Y._meterValue <= source.lowerLeft.Y._meterValue
                   && upperRight.Y._meterValue >= source.upperRight.Y._meterValue;
        }

        public bool isContained(WorldExtent source)
        {
            if (source == default)
            {
                GC.KeepAlive(this);
                return false;
            }
            // Mirror of isContaining with this and source swapped.
            return lowerLeft.X._meterValue >= source.lowerLeft.X._meterValue
                   && upperRight.X._meterValue <= source.upperRight.X._meterValue
                   && lowerLeft.Y._meterValue >= source.lowerLeft.Y._meterValue
                   && upperRight.Y._meterValue <= source.upperRight.Y._meterValue;
        }
        public static bool operator ==(WorldExtent first, WorldExtent second)
        {
            // Two nulls are equal and one null is not; otherwise the four corner distances are
            // compared with WorldDistance's own == rather than through _meterValue.
            return first is null ? second is null ? true : false : second is null ? false : first.lowerLeft.X == second.lowerLeft.X && first.upperRight.X == second.upperRight.X && first.lowerLeft.Y == second.lowerLeft.Y && first.upperRight.Y == second.upperRight.Y;
        }

        public static bool operator !=(WorldExtent first, WorldExtent second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Fills caller-supplied points, clockwise from upper-left; the parameters upperRight and
        /// lowerLeft hide the fields, so this. is needed to read the extent's own corners.
        /// </summary>
        public void extentToPoints(CartesianPoint upperLeft, CartesianPoint upperRight, CartesianPoint lowerRight, CartesianPoint lowerLeft)
        {
            upperLeft.X = this.lowerLeft.X;
            upperLeft.Y = this.upperRight.Y;

            upperRight.X = this.upperRight.X;
            upperRight.Y = this.upperRight.Y;


            lowerRight.X = this.upperRight.X;
            lowerRight.Y = this.lowerLeft.Y;

            lowerLeft.X = this.lowerLeft.X;
            lowerLeft.Y = this.lowerLeft.Y;
            GC.KeepAlive(this);
        }
    }
}
