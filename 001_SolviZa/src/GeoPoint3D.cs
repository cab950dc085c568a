/*
 * Holds a point as latitude, longitude and altitude, kept as references to Angle and WorldDistance
 * objects, and supports comparing and moving it. Range-and-bearing and movement use LatLongPoint
 * for the part on the surface and handle altitude in meters themselves. Equality is exact on the
 * stored values, and a second overload compares only the horizontal position against a 2D point.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


#nullable disable
namespace SolviZa
{
    public class GeoPoint3D
    {
        /// <summary>
        /// These fields hold shared references: constructors and setters store the given objects
        /// without copying them, so a change made through another holder of the same Angle or
        /// WorldDistance shows up here too.
        /// </summary>
        internal Angle _latitude;
        internal Angle _longitude;
        internal WorldDistance _altitude;
        public GeoPoint3D(GeoPoint position, WorldDistance altitude)
        {
            this._latitude = position.Latitude;
            this._longitude = position.Longitude;
            this._altitude = altitude;
        }
        public GeoPoint3D(Angle latitude, Angle longitude, WorldDistance altitude)
        {
            this._latitude = latitude;
            this._longitude = longitude;
            this._altitude = altitude;
        }
        /// <summary>
        /// Defaults to latitude and longitude 0 with a newly made WorldDistance for the altitude.
        /// </summary>
        public GeoPoint3D()
        {
            this._latitude = new Angle(0.0);
            this._longitude = new Angle(0.0);
            this._altitude = new WorldDistance();
        }
        public Angle Latitude
        {
            get
            {
                return this._latitude;
            }
            set
            {
                this._latitude = value;
            }
        }
        public Angle Longitude
        {
            get
            {
                return this._longitude;
            }
            set
            {
                this._longitude = value;
            }
        }
        public WorldDistance Altitude
        {
            get
            {
                return this._altitude;
            }
            set
            {
                this._altitude = value;
            }
        }
        /// <summary>
        /// Drops the altitude; the returned LatLongPoint shares this point's Angle objects rather
        /// than copies.
        /// </summary>
        public GeoPoint GeoPoint2D
        {
            get
            {
                return new LatLongPoint(this._latitude, this._longitude);

            }
        }
        /// <summary>
        /// Range and bearing on the surface come from LatLongPoint; the third part is the
        /// destination altitude minus this altitude, so going from 100 m to 250 m gives +150 m.
        /// </summary>
        public WorldPoint3D getRangeAndBearing(GeoPoint3D destination)
        {
            LatLongPoint latLongPoint = new LatLongPoint(this._latitude, this._longitude);
            WorldPoint rangeAndBearing = latLongPoint.getRangeAndBearing(new LatLongPoint(destination._latitude, destination._longitude));
            WorldDistance worldDistance = new WorldDistance(destination._altitude._meterValue - this._altitude._meterValue);
            var result = new WorldPoint3D(rangeAndBearing, worldDistance);
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// The surface move goes through LatLongPoint.move with a CartesianPoint built from the
        /// offset; the result is a new point with a new altitude object, and this point is left
        /// unchanged.
        /// </summary>
        public GeoPoint3D move(WorldPoint3D offset)
        {
            double meterValue = this._altitude._meterValue;
            double offsetMeters = offset.Y._meterValue;
            LatLongPoint latLongPoint = new LatLongPoint(this._latitude, this._longitude);
            CartesianPoint point = new CartesianPoint(offset);
            GeoPoint3D result = new GeoPoint3D(latLongPoint.move(point), new WorldDistance(offsetMeters + meterValue));
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(GeoPoint3D first, GeoPoint3D second)
        {
            // Two nulls are equal and a single null is not; otherwise every part must match,
            // latitude and longitude by exact radian value through Angle's operator, altitude
            // through WorldDistance's own operator.
            if (first is null)
            {
                return second is null;
            }
            if (second is null)
            {
                return false;
            }
            return first._latitude == second._latitude
                && first._longitude == second._longitude
                && first._altitude == second._altitude;
        }
        /// <summary>
        /// Ignores altitude, so points at 0 m and at 500 m over the same spot both equal that 2D
        /// point; neither operand is checked for null, so both must be set.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(GeoPoint3D first, GeoPoint second)
        {
            Angle latitude = second.Latitude;
            if (first._latitude == latitude)
            {
                Angle longitude = second.Longitude;
                if (first._longitude == longitude)
                {
                    return true;
                }
            }
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(GeoPoint3D first, GeoPoint3D second)
        {
            return !(first == second);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(GeoPoint3D first, GeoPoint second)
        {
            return !(first == second);
        }
    }
}
