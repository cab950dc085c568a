/*
 * A 2D point held as X and Y WorldDistance values in metres, with arithmetic and equality against
 * other WorldPoints and against WorldPoint3Ds. Sums and differences build a new CartesianPoint
 * from the metre values, so the result is always that subtype. A WorldPoint3D is matched by its X
 * and Z, with Z paired to this point's Y, and its Y is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class WorldPoint
    {
        internal WorldDistance _x;
        internal WorldDistance _y;

        public unsafe WorldPoint()
        {
            _x = new SolviZa.WorldDistance();
            _y = new SolviZa.WorldDistance();
        }


        public WorldDistance X
        {
            get
            {
                return _x;
            }

        }

        public WorldDistance Y
        {
            get
            {
                return _y;
            }

        }

        public static WorldPoint operator +(WorldPoint first, WorldPoint3D second)
        {
            // For example, (10, 20) plus a 3D point with X 1, Y 5 and Z 2 gives (11, 22).
            return new CartesianPoint(new WorldDistance(first._x._meterValue + second.X._meterValue), new WorldDistance(first._y._meterValue + second.Z._meterValue));
        }

        public static WorldPoint operator +(WorldPoint first, WorldPoint second)
        {
            return new CartesianPoint(new WorldDistance(first._x._meterValue + second._x._meterValue), new WorldDistance(first._y._meterValue + second._y._meterValue));
        }

        public static WorldPoint operator -(WorldPoint first, WorldPoint3D second)
        {
           return new CartesianPoint(new WorldDistance(first._x._meterValue - second.X._meterValue), new WorldDistance(first._y._meterValue - second.Z._meterValue));
        }

        public static WorldPoint operator -(WorldPoint first, WorldPoint second)
        {
            // Works component by component in metres; neither operand is changed.
            return new CartesianPoint(new WorldDistance(first._x._meterValue - second._x._meterValue), new WorldDistance(first._y._meterValue - second._y._meterValue));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator == (WorldPoint first, WorldPoint3D second)
        {
            // Null on both sides is equal, and null on one side is not. The object casts keep the
            // null tests from re-entering this operator.
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                }
            }
            else
            {
                if ((object)second != null)
                {
                    // Compared with WorldDistance's ==, so that operator decides what counts as
                    // equal.
                    return (first._x == second.X) && (first._y == second.Z);

                }

            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator ==(WorldPoint first, WorldPoint second)
        {
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                }
            }
            else
            {
                if ((object)second != null)
                {
                    return (first._x == second._x) && (first._y == second._y);

                }

            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator !=(WorldPoint first, WorldPoint3D second)
        {
            // The negation of the matching ==, so the same null rules and the X/Z pairing apply.
            return (first == second) ? false : true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator !=(WorldPoint first, WorldPoint second)
        {
            return (first == second) ? false : true;
        }
    }
}
