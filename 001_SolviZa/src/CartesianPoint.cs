/*
 * Holds a flat point as two world distances, built from a 3D point (taking X and Z), from another
 * point, from two given distances, or from nothing, in which case both axes get new distances.
 */
using System;

namespace SolviZa
{
    public class CartesianPoint : WorldPoint
    {
        public CartesianPoint(WorldPoint3D source)
        {
            // A source equal to default leaves the coordinates unassigned here instead of copying
            // from it.
            if (source.Equals(default))
            {
                GC.KeepAlive(this);
                return;
            }
            _x = source.X;
            _y = source.Z;//keep it in 2d (north - south /  east - west)
            GC.KeepAlive(this);
        }
        public CartesianPoint(WorldPoint source)
        {
            if (source.Equals(default))
            {
                GC.KeepAlive(this);
                return;
            }
            _x = source.X;
            _y = source.Y;
            GC.KeepAlive(this);
        }
        public CartesianPoint(WorldDistance x, WorldDistance y)
        {
            _x = x;
            _y = y;
        }
        public CartesianPoint()
        {
            _x = new WorldDistance();
            _y = new WorldDistance();
        }
        public WorldDistance X { get => _x; set => _x = value; }
        public WorldDistance Y { get => _y; set => _y = value; }
    }
}
