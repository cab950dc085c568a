// Stand-in for the native map engine's angle, geographic point and orientation value types
// (InterMAPhics::Angle, GeoPoint, LatLongPoint, Orientation3D): plain values that keep what is set.
namespace InterMAPhics
{
    public partial struct Angle
    {
        public double Radians;

        public Angle(double radians)
        {
            Radians = radians;
        }

        /// <summary>The angle held, in radians.</summary>
        public Angle getPrimitive()
        {
            return this;
        }
    }

    public partial struct GeoPoint
    {
        public Angle latitude;
        public Angle longitude;

        public Angle getLatitude()
        {
            return latitude;
        }

        public Angle getLongitude()
        {
            return longitude;
        }
    }

    /// <summary>Same layout as GeoPoint, so a pointer to one may be read as the other.</summary>
    public partial struct LatLongPoint
    {
        public GeoPoint _base;
    }

    public partial struct Orientation3D
    {
        public enum RotationDirection
        {
            Clockwise,
            Counterclockwise
        }

        private static RotationDirection yawRotationDirection;

        public static void setYawRotationDirection(RotationDirection direction)
        {
            yawRotationDirection = direction;
        }

        public static RotationDirection getYawRotationDirection()
        {
            return yawRotationDirection;
        }
    }
}

namespace InterMAPhics
{
    public partial struct GeoExtent
    {
        public GeoPoint lowerLeft;
        public GeoPoint upperRight;
    }
}
