/*
 * Models an axis-aligned screen rectangle as two corner points kept in a fixed order: lowerLeft
 * holds the smallest X and largest Y, and upperRight holds the largest X and smallest Y, as in
 * screen coordinates where Y grows downward. setCorners establishes that order, and the
 * corner-taking constructor and both corner setters go through it. The containment, intersection,
 * union and equality methods all assume that order. Every edge test is inclusive, so rectangles
 * that only touch count as intersecting.
 */
using System;

namespace SolviZa
{
    public class ScreenExtent : Extent
    {
        /// <summary>
        /// Holds the minimum X and maximum Y, the bottom-left on screen; the field keeps the same
        /// point object and only its coordinates are rewritten.
        /// </summary>
        private readonly ScreenPoint lowerLeft;
        /// <summary>
        /// Holds the maximum X and minimum Y, the top-right on screen.
        /// </summary>
        private readonly ScreenPoint upperRight;

        /// <summary>
        /// Both corners start as default-constructed points; getIntersection returns such an extent
        /// when the inputs do not overlap.
        /// </summary>
        public ScreenExtent()
        {
            lowerLeft = new ScreenPoint();
            upperRight = new ScreenPoint();
        }

        public ScreenExtent(ScreenPoint firstCorner, ScreenPoint secondCorner) : this()
        {
            setCorners(firstCorner, secondCorner);
        }
        /// <summary>
        /// Accepts the two corners in either order and sorts each axis separately. Example: (10,40)
        /// and (30,5) give lowerLeft (10,40) and upperRight (30,5), and (30,5) with (10,40) gives
        /// the same result. If either corner is null, the extent is left unchanged.
        /// </summary>
        public void setCorners(ScreenPoint firstCorner, ScreenPoint secondCorner)
        {

            if (firstCorner == null || secondCorner == null)
            {
                GC.KeepAlive(this);
                return;
            }
            ScreenPoint left;
            ScreenPoint right;

            left = firstCorner;
            right = secondCorner;



            ScreenDistance x1;
            ScreenDistance y1;
            ScreenDistance x2;
            ScreenDistance y2;

            x1 = left.X;
            y1 = left.Y;
            x2 = right.X;
            y2 = right.Y;

            if (x1 > x2)
            {
                lowerLeft.X = x2;
                upperRight.X = x1;
            }
            else
            {
                lowerLeft.X = x1;
                upperRight.X = x2;
            }

            // Y is inverted relative to X: the smaller Y becomes the top (upperRight) and the
            // larger Y becomes the bottom (lowerLeft).
            if (y1 > y2)
            {
                upperRight.Y = y2;
                lowerLeft.Y = y1;
            }
            else
            {
                upperRight.Y = y1;
                lowerLeft.Y = y2;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns the internal lowerLeft point itself, so changing its coordinates alters this
        /// extent directly, without the ordering that setCorners applies.
        /// </summary>
        public ScreenPoint FirstCorner
        {
            get
            {
                return lowerLeft;
            }

            // The new point becomes one corner and the current upperRight becomes the other.
            // setCorners then reorders both, so the stored lowerLeft can differ from value.
            set
            {
                setCorners(value, upperRight);
            }
        }

        /// <summary>
        /// Returns the internal upperRight point itself; changes made through it bypass setCorners.
        /// </summary>
        public ScreenPoint SecondCorner
        {
            get
            {
                return upperRight;
            }

            set
            {
                setCorners(value, lowerLeft);
            }
        }
        /// <summary>
        /// Averages the pixel values with integer division, which truncates: X values 10 and 30
        /// give 20, and Y values 5 and 40 give 22. Each call returns a new point.
        /// </summary>
        public ScreenPoint Center
        {
            get
            {
                int b;
                int a;
                int pixelValue;
                b = upperRight.Y._pixelValue;
                pixelValue = lowerLeft.Y._pixelValue;
                a = upperRight.X._pixelValue;
                ScreenPoint result = new ScreenPoint((a + lowerLeft.X._pixelValue) / 2, (pixelValue + b) / 2);
                GC.KeepAlive(this);
                return result;
            }
        }
        /// <summary>
        /// Tests the point against all four edges, edges included: X must lie between lowerLeft.X
        /// and upperRight.X, and Y between upperRight.Y and lowerLeft.Y. With X 10..30 and Y 5..40,
        /// (30,5) is inside and (31,5) is not. A null point returns false.
        /// </summary>
        public bool isPointContained(ScreenPoint point)
        {
            if (point == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool i;
            ScreenDistance y;
            ScreenDistance x;
            ScreenDistance y1;
            y = upperRight.X;
            ScreenDistance y2;
            if (point.X <= y)
            {
                x = lowerLeft.X;
                if (point.X >= x)
                {
                    y2 = lowerLeft.Y;
                    if (point.Y <= y2)
                    {
                        y1 = upperRight.Y;
                        if (point.Y >= y1)
                        {
                            i = true;
                            GC.KeepAlive(this);
                            return i;
                        }
                    }
                }
            }
            i = false;
            GC.KeepAlive(this);
            return i;
        }
        /// <summary>
        /// Returns null for a null source and a new default extent when isIntersecting is false;
        /// otherwise it returns the overlap bounded by the inner edges. Example: X 10..30, Y 5..40
        /// with X 20..50, Y 0..25 gives X 20..30, Y 5..25.
        /// </summary>
        public ScreenExtent getIntersection(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return null;
            }
            if (isIntersecting(source) == true)
            {
                ScreenDistance left;
                ScreenDistance right;
                ScreenDistance lower;
                ScreenDistance upper;
                ScreenDistance sourceValue;
                // The left edge is the larger of the two minimum Xs, and the right edge is the
                // smaller of the two maximum Xs.
                sourceValue = source.lowerLeft.X;
                if (lowerLeft.X >= sourceValue)
                    left = lowerLeft.X;
                else
                    left = source.lowerLeft.X;
                sourceValue = source.upperRight.X;
                if (upperRight.X <= sourceValue)
                    right = upperRight.X;
                else
                    right = source.upperRight.X;
                // On Y the bottom is the smaller of the two lowerLeft.Y values and the top is the
                // larger of the two upperRight.Y values, because Y grows downward.
                sourceValue = source.lowerLeft.Y;
                if (lowerLeft.Y <= sourceValue)
                    lower = lowerLeft.Y;
                else
                    lower = source.lowerLeft.Y;
                sourceValue = source.upperRight.Y;
                if (upperRight.Y >= sourceValue)
                    upper = upperRight.Y;
                else
                    upper = source.upperRight.Y;
                GC.KeepAlive(this);
                return new ScreenExtent(new ScreenPoint(left, lower), new ScreenPoint(right, upper));
            }

            return new ScreenExtent();
        }
        /// <summary>
        /// Builds the smallest extent that covers both inputs, whether or not they overlap. With X
        /// 10..30, Y 5..40 and X 20..50, Y 0..25, the union is X 10..50, Y 0..40. Disjoint inputs
        /// yield a box that also spans the gap between them. A null source returns null.
        /// </summary>
        public ScreenExtent getUnion(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return null;
            }
            ScreenDistance left;
            ScreenDistance right;
            ScreenDistance lower;
            ScreenDistance upper;
            ScreenDistance sourceValue;
            sourceValue = source.lowerLeft.X;
            if (lowerLeft.X <= sourceValue)
                left = lowerLeft.X;
            else
                left = source.lowerLeft.X;
            sourceValue = source.upperRight.X;
            if (upperRight.X <= sourceValue)
                right = source.upperRight.X;
            else
                right = upperRight.X;
            // The bottom takes the larger lowerLeft.Y and the top takes the smaller upperRight.Y,
            // the opposite of getIntersection.
            sourceValue = source.lowerLeft.Y;
            if (lowerLeft.Y <= sourceValue)
                lower = source.lowerLeft.Y;
            else
                lower = lowerLeft.Y;
            sourceValue = source.upperRight.Y;
            if (upperRight.Y <= sourceValue)
                upper = upperRight.Y;
            else
                upper = source.upperRight.Y;
            GC.KeepAlive(this);
            return new ScreenExtent(new ScreenPoint(left, lower), new ScreenPoint(right, upper));
        }
        /// <summary>
        /// Checks overlap on each axis by taking whichever extent starts first and asking whether
        /// it reaches the other's start; both axes must overlap. X 10..30 and X 30..50 overlap
        /// because 30 &gt;= 30, so shared edges count. A null source gives false.
        /// </summary>
        public bool isIntersecting(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool result;
            bool overlapsX;
            bool overlapsY;
            ScreenDistance y = source.lowerLeft.X;
            ScreenDistance y1;
            if (lowerLeft.X <= y)
            {
                y1 = source.lowerLeft.X;
                overlapsX = upperRight.X >= y1;
            }
            else
            {
                y = lowerLeft.X;
                overlapsX = source.upperRight.X >= y;
            }
            y1 = source.upperRight.Y;
            ScreenDistance y2;
            if (upperRight.Y <= y1)
            {
                y2 = source.upperRight.Y;
                overlapsY = lowerLeft.Y >= y2;
            }
            else
            {
                y1 = upperRight.Y;
                overlapsY = source.lowerLeft.Y >= y1;
            }
            GC.KeepAlive(this);
            if (overlapsX && overlapsY)
                result = true;
            else
                result = false;
            return result;
        }
        /// <summary>
        /// True when source lies wholly inside this extent, edges included, so an extent contains
        /// an equal one. A null source gives false.
        /// </summary>
        public bool isContaining(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool result;
            ScreenDistance y = source.lowerLeft.X;
            ScreenDistance y1;
            ScreenDistance y2;
            if (lowerLeft.X <= y)
            {
                y1 = source.upperRight.X;
                if (upperRight.X >= y1)
                {
                    y2 = source.lowerLeft.Y;
                    if (lowerLeft.Y >= y2)
                    {
                        y1 = source.upperRight.Y;
                        if (upperRight.Y <= y1)
                        {
                            result = true;
                            GC.KeepAlive(this);
                            return result;
                        }
                    }
                }
            }
            result = false;
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// The mirror of isContaining: true when this extent lies wholly inside source, edges
        /// included.
        /// </summary>
        public bool isContained(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool result;
            ScreenDistance y = source.lowerLeft.X;
            ScreenDistance y1;
            ScreenDistance y2;
            if (lowerLeft.X >= y)
            {
                y1 = source.upperRight.X;
                if (upperRight.X <= y1)
                {
                    y2 = source.lowerLeft.Y;
                    if (lowerLeft.Y <= y2)
                    {
                        y1 = source.upperRight.Y;
                        if (upperRight.Y >= y1)
                        {
                            result = true;
                            GC.KeepAlive(this);
                            return result;
                        }
                    }
                }
            }
            result = false;
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Casts to object so the null checks do not recurse into this operator. Two nulls are
        /// equal and one null is unequal; otherwise all four stored coordinates must match under
        /// ScreenDistance equality.
        /// </summary>
        public static bool operator ==(ScreenExtent first, ScreenExtent second)
        {
            if ((object)first == null)
            {
                return (object)second == null;
            }
            if ((object)second != null)
            {
                bool result;
                ScreenDistance y = second.lowerLeft.X;
                ScreenDistance y1;
                ScreenDistance y2;
                if (first.lowerLeft.X == y)
                {
                    y1 = second.upperRight.X;
                    if (first.upperRight.X == y1)
                    {
                        y2 = second.lowerLeft.Y;
                        if (first.lowerLeft.Y == y2)
                        {
                            y1 = second.upperRight.Y;
                            if (first.upperRight.Y == y1)
                                result = true;
                            else
                                result = false;
                        }
                        else
                            result = false;
                    }
                    else
                        result = false;
                }
                else
                    result = false;
                return result;
            }
            return false;
        }
        public static bool operator !=(ScreenExtent first, ScreenExtent second)
        {
            return !(first == second);
        }
        /// <summary>
        /// Writes the corners into four caller-supplied points in clockwise order from the
        /// top-left, copying only the integer pixel values. With X 10..30 and Y 5..40 they become
        /// (10,5), (30,5), (30,40) and (10,40). If any argument is null, none of them is written.
        /// </summary>
        public void extentToPoints(ScreenPoint extentUpperLeft, ScreenPoint extentUpperRight, ScreenPoint extentLowerRight, ScreenPoint extentLowerLeft)
        {
            if (extentUpperLeft == null || extentUpperRight == null || extentLowerRight == null || extentLowerLeft == null)
            {
                GC.KeepAlive(this);
                return;
            }
            extentUpperLeft.X._pixelValue = lowerLeft.X._pixelValue;
            extentUpperLeft.Y._pixelValue = upperRight.Y._pixelValue;
            extentUpperRight.X._pixelValue = upperRight.X._pixelValue;
            extentUpperRight.Y._pixelValue = upperRight.Y._pixelValue;
            extentLowerRight.X._pixelValue = upperRight.X._pixelValue;
            extentLowerRight.Y._pixelValue = lowerLeft.Y._pixelValue;
            extentLowerLeft.X._pixelValue = lowerLeft.X._pixelValue;
            extentLowerLeft.Y._pixelValue = lowerLeft.Y._pixelValue;
            GC.KeepAlive(this);
            return;
        }
    }
}
