/*
 * Holds a latitude and longitude in radians and derives new positions from offsets. move follows a
 * great circle on a sphere of radius 6378145 m. moveAlongRhumbline keeps a constant azimuth and
 * uses the ellipsoid eccentricity that getSpheroidParameters gives, and getRangeAndBearing
 * reverses move on the same sphere. Both moves split the WorldPoint offset into azimuth and range
 * through PolarPoint and return a new LatLongPoint. A zero range, or a start the method refuses
 * near a pole, gives a copy of the start.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolviZa
{
    public class GeoPoint
    {
        /// <summary>
        /// GeoPoint's getters hand out these Angle objects themselves, and Angle is mutable, as the
        /// Radians assignments below show.
        /// </summary>
        internal Angle _latitude;
        internal Angle _longitude;

        public unsafe GeoPoint(InterMAPhics.GeoPoint* point)
        {
            _latitude = new Angle(point->getLatitude().getPrimitive().Radians);
            _longitude = new Angle(point->getLongitude().getPrimitive().Radians);
            GC.KeepAlive(this);
        }

        public GeoPoint()
        {
            _latitude = new Angle(0.0);
            _longitude = new Angle(0.0);
        }

        public virtual Angle Latitude
        {
            get
            {
                return _latitude;
            }

        }

        public virtual Angle Longitude
        {
            get
            {
                return _longitude;
            }

        }

        public GeoPoint move(WorldPoint offset)
        {
            LatLongPoint newPoint = new LatLongPoint();
            Double lat = _latitude.Radians;
            Double lon = _longitude.Radians;
            Angle angle = new Angle();
            WorldDistance range = new WorldDistance();

            PolarPoint polarOffset = new PolarPoint(offset);
            angle = polarOffset.Azimuth;
            range = polarOffset.Range;

            Double azimuth = angle.Radians;
            Double fdMeter = range._meterValue;

                
            // A zero range skips the trigonometry and returns a copy of this point.
            if (fdMeter == 0.0)
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;

                GC.KeepAlive(this);
                return newPoint;
            }

            Double cosLat = System.Math.Cos(lat);
            Double sinLat = System.Math.Sin(lat);
            Double cosAng = System.Math.Cos(azimuth);
            // Angular distance δ is the range over the 6378145 m radius, so 63781.45 m gives 0.01
            // rad.
            Double angle2 = fdMeter / 6378145.0;
            Double cosAng2 = System.Math.Cos(angle2);
            Double sinAng2 = System.Math.Sin(angle2);

            // Starts within 1e-6 rad of either pole are returned unmoved, since an azimuth taken
            // at a pole has no direction.
            if (!(lat > 1.5707953267948966) && !(lat < -1.5707953267948966))
            {
                // sin φ′ = sin δ cos φ cos θ + cos δ sin φ. With azimuth θ = 0 this is sin(φ + δ),
                // so the point moves due north by δ.
                newPoint.Latitude.Radians = System.Math.Asin(sinAng2 * cosLat * cosAng + cosAng2 * sinLat);
                // The longitude change is added without wrapping into ±π. With θ = 0 and φ + δ
                // between −π/2 and π/2, atan2 gets 0 and a positive value and returns 0.
                newPoint.Longitude.Radians = System.Math.Atan2(System.Math.Sin(azimuth) * sinAng2, cosAng2 * cosLat - sinAng2 * sinLat * cosAng) + lon;

                GC.KeepAlive(this);
                return newPoint;
            }
            else
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;
 
                GC.KeepAlive(this);
                return newPoint;
            }
        }
  

        /// <summary>
        /// Moves along a rhumb line at a fixed azimuth. Latitude changes by δ cos(azimuth) and
        /// longitude by tan(azimuth) times the change in isometric latitude, or along the parallel
        /// when the heading is nearly due east or west.
        /// </summary>
        public GeoPoint moveAlongRhumbline(WorldPoint offset)
        {
            LatLongPoint newPoint = new LatLongPoint();
            Double lat = _latitude.Radians;
            Double lon = _longitude.Radians;
            Double newLat;
            Double newLon;
            Angle angle = new Angle();
            WorldDistance range = new WorldDistance();
            Double azimuth;
            Double FdMeter;
            Boolean sign = false;

            PolarPoint polarOffset = new PolarPoint(offset);
            angle = polarOffset.Azimuth;
            range = polarOffset.Range;

            azimuth = angle.Radians;
            FdMeter = range._meterValue;

            if (FdMeter == 0.0)
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;

                GC.KeepAlive(this);
                return newPoint;
            }

            // Adds one turn to a negative azimuth so the range tests below, written for 0 to 2π,
            // apply; for example, −π/2 becomes 3π/2.
            if (azimuth < 0.0)
            {
                azimuth = azimuth + System.Math.PI * 2.0;
            }

            //Error Checking:
            if (lat > 1.5707953267948966)
            {
                // Near the north pole, headings with no southward part (azimuth up to π/2, or from
                // 3π/2 on) return the start.
                if (azimuth <= 1.5707963267948966 || azimuth >= 4.71238898038469)
                {
                    //Invalid Azimuth
                    newPoint.Latitude.Radians = _latitude.Radians;
                    newPoint.Longitude.Radians = _longitude.Radians;
                    

                    GC.KeepAlive(this);
                    return newPoint;
                }

            }
            if (lat < -1.5707953267948966)
            {
                // Near the south pole, headings with no northward part (azimuth from π/2 to 3π/2)
                // return the start.
                if (azimuth >= 1.5707963267948966 && azimuth <= 4.71238898038469)
                {
                    //Invalid Azimuth

                    newPoint.Latitude.Radians = _latitude.Radians;
                    newPoint.Longitude.Radians = _longitude.Radians;

                    GC.KeepAlive(this);
                    return newPoint;
                }
            }

            Double angularDistance = FdMeter / 6378145.0;
            Double cosAz = System.Math.Cos(azimuth);
            // An absolute cos azimuth below 1e-6 counts as due east or west, where tan(azimuth)
            // can't be used. Latitude then stays and longitude moves by δ / cos φ; for example, δ
            // 0.01 at latitude 60° gives 0.02.
            if (!(cosAz <= -(1e-6)) && !(cosAz >= 1e-06))
            {
                newLat = lat;

                // Azimuths below π head east and add to the longitude; those above π head west and
                // subtract.
                if (azimuth < System.Math.PI)
                {
                    newLon = angularDistance / System.Math.Cos(lat) + lon;
                }
                else
                {
                    newLon = lon - angularDistance / System.Math.Cos(lat);
                }
            }
            else
            {
                // For example, azimuth 0 and δ 0.1 from latitude 0.2 gives 0.3.
                newLat = cosAz * angularDistance + lat;

                if (newLat > System.Math.PI)
                {
                    do
                    {
                        newLat = newLat - System.Math.Tau;
                    }
                    while (!(newLat <= System.Math.PI));
                }

                if (newLat <= -System.Math.PI)
                {
                    do
                    {
                        newLat = newLat + System.Math.Tau;
                    }
                    while (!(newLat > -System.Math.PI));
                }

                // A latitude past a pole folds back, so 1.7 becomes π − 1.7 ≈ 1.4416. sign then
                // shifts the longitude by π below, as crossing the pole does.
                if (newLat > 1.5707963267948966)
                {
                    newLat = System.Math.PI - newLat;
                    sign = true;
                }
                if (newLat < -1.5707963267948966)
                {
                    newLat = -System.Math.PI - newLat;
                    sign = true;
                }

                // e is the square root of e² = 0.00669451896, the value getSpheroidParameters
                // gives. esin and sinl are e times the sine of the new latitude and of the start
                // latitude.
                Double ecc = System.Math.Sqrt(0.00669451896);
                Double esin = System.Math.Sin(newLat) * ecc;
                Double sinl = System.Math.Sin(lat) * ecc;

                // Longitude change is tan(azimuth) times the difference in isometric latitude.
                // The correction factor is half of e.
                newLon = (System.Math.Log(System.Math.Tan((newLat / 2.0 + 0.7853981633974483))) + System.Math.Log((1.0 - esin) / (esin + 1.0)) * (ecc / 2.0) - (System.Math.Log(System.Math.Tan((lat / 2.0 + 0.7853981633974483))) + System.Math.Log((1.0 - sinl) / (sinl + 1.0)) * (ecc / 2.0))) * System.Math.Tan(azimuth) + lon;
                if (sign)
                {
                    newLon = newLon + System.Math.PI;
                }
            }

            newPoint.Latitude.Radians = newLat;
            newPoint.Longitude.Radians = newLon;
            
            GC.KeepAlive(this);
            return newPoint;
            
        }
  
        /// <summary>
        /// Range and bearing along the great circle to the destination, on the same sphere of
        /// radius 6378145 m as move, so moving this point by the result gives the destination.
        /// </summary>
        public WorldPoint getRangeAndBearing(GeoPoint destination)
        {
            Double lat1 = _latitude.Radians;
            Double lat2 = destination.Latitude.Radians;
            Double dLon = destination.Longitude.Radians - _longitude.Radians;
            Double sinHalfLat = System.Math.Sin((lat2 - lat1) / 2.0);
            Double sinHalfLon = System.Math.Sin(dLon / 2.0);
            Double h = sinHalfLat * sinHalfLat + System.Math.Cos(lat1) * System.Math.Cos(lat2) * sinHalfLon * sinHalfLon;
            // h is capped at 1 so rounding can't give Asin an argument above 1. For example, two
            // points on the equator 0.01 rad apart give range = 0.01 × 6378145 ≈ 63781 m.
            Double range = 2.0 * System.Math.Asin(System.Math.Sqrt(System.Math.Min(1.0, h))) * 6378145.0;
            // Initial bearing in atan2's range (−π, π], read the same way move reads it: a
            // destination due north gives 0.
            Double azimuth = System.Math.Atan2(System.Math.Sin(dLon) * System.Math.Cos(lat2),
                System.Math.Cos(lat1) * System.Math.Sin(lat2) - System.Math.Sin(lat1) * System.Math.Cos(lat2) * System.Math.Cos(dLon));

            GC.KeepAlive(this);
            return new PolarPoint(new Angle(azimuth), new WorldDistance(range));
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise both angles are compared with Angle's
        /// ==. The object casts stop the null tests from calling this operator again.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator ==(GeoPoint first, GeoPoint second)
        {
            if((object) first == null)
            {
                if((object) second == null)
                {
                    return true;
                }
            }
            else
            {
                if((object) second != null)
                {
                    return (first.Latitude == second.Latitude)  && (first.Longitude == second.Longitude);
                }
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator !=(GeoPoint first, GeoPoint second)
        {
            return (first == second) ? false : true;
        }

        /// <summary>
        /// Major axis 6378145 m and e² 0.00669451896. Since 0.99330548104 = 1 − e², the minor axis
        /// is a·sqrt(1 − e²), which reads the major axis through its pointer, so the major axis
        /// must be written first.
        /// </summary>
        internal static unsafe void getSpheroidParameters(Double* majorAxis, Double* minorAxis, Double* eccentSquared)
        {
            *majorAxis = 6378145.0;
            *eccentSquared = 0.00669451896;
            *minorAxis = System.Math.Sqrt(0.99330548104) * (*majorAxis);
        }
    }
}
