using ObvoNo.Model.Geo;
using System;
using System.Linq;

namespace ObvoNo.Model.Geo
{
    /// <summary>
    /// An axis-aligned rectangle given by its Min and Max corners. Max can exceed 1 when built
    /// directly.
    /// </summary>
    public class UnitZone
    {
        public Point2D Min;
        public Point2D Max;

        public UnitZone(Point2D min, Point2D max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Calculates the area of this zone (Width * Height).
        /// </summary>
        public double Area => (Max.X - Min.X) * (Max.Y - Min.Y);

        /// <summary>
        /// Returns the intersection rectangle of this zone with another zone.
        /// If there's no intersection, returns an empty zone (0 area).
        /// </summary>
        public UnitZone Intersection(UnitZone other)
        {
            // Compute bounding coords of the intersection
            double minX = Math.Max(Min.X, other.Min.X);
            double minY = Math.Max(Min.Y, other.Min.Y);
            double maxX = Math.Min(Max.X, other.Max.X);
            double maxY = Math.Min(Max.Y, other.Max.Y);

            // If no overlap, return an 'empty' zone
            if (minX >= maxX || minY >= maxY)
            {
                // Return zero-area
                return new UnitZone(new Point2D(0, 0), new Point2D(0, 0));
            }

            return new UnitZone(new Point2D(minX, minY), new Point2D(maxX, maxY));
        }

        public override string ToString()
        {
            return $"[Min {Min} Max {Max}]";
        }
    }
}
