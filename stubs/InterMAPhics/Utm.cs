// Stand-in for the native map engine's UTM conversion (InterMAPhics::UTMPoint from a latitude and
// longitude): the zone with its latitude band, easting and northing on the WGS84 ellipsoid, with
// the Norway and Svalbard zone exceptions.
using System;

namespace InterMAPhics
{
    public static unsafe class Utm
    {
        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;
        private const double K0 = 0.9996;
        private const string Bands = "CDEFGHJKLMNPQRSTUVWX";

        public static void fromLatLong(UTMPoint* point, double latitude, double longitude)
        {
            double latDeg = latitude * 180.0 / Math.PI;
            double lonDeg = longitude * 180.0 / Math.PI;
            int zone = (int)Math.Floor((lonDeg + 180.0) / 6.0) % 60 + 1;
            if (latDeg >= 56.0 && latDeg < 64.0 && lonDeg >= 3.0 && lonDeg < 12.0)
                zone = 32;
            if (latDeg >= 72.0 && latDeg < 84.0 && lonDeg >= 0.0 && lonDeg < 42.0)
                zone = lonDeg < 9.0 ? 31 : lonDeg < 21.0 ? 33 : lonDeg < 33.0 ? 35 : 37;
            char band = Bands[Math.Clamp((int)Math.Floor((latDeg + 80.0) / 8.0), 0, Bands.Length - 1)];

            double e2 = F * (2.0 - F), e4 = e2 * e2, e6 = e4 * e2, ep2 = e2 / (1.0 - e2);
            double sinLat = Math.Sin(latitude), cosLat = Math.Cos(latitude), tanLat = Math.Tan(latitude);
            double n = A / Math.Sqrt(1.0 - e2 * sinLat * sinLat);
            double t = tanLat * tanLat, c = ep2 * cosLat * cosLat;
            double a = cosLat * (longitude - ((zone - 1) * 6.0 - 180.0 + 3.0) * Math.PI / 180.0);
            double m = A * ((1.0 - e2 / 4.0 - 3.0 * e4 / 64.0 - 5.0 * e6 / 256.0) * latitude
                - (3.0 * e2 / 8.0 + 3.0 * e4 / 32.0 + 45.0 * e6 / 1024.0) * Math.Sin(2.0 * latitude)
                + (15.0 * e4 / 256.0 + 45.0 * e6 / 1024.0) * Math.Sin(4.0 * latitude)
                - 35.0 * e6 / 3072.0 * Math.Sin(6.0 * latitude));
            double easting = K0 * n * (a + (1.0 - t + c) * Math.Pow(a, 3) / 6.0
                + (5.0 - 18.0 * t + t * t + 72.0 * c - 58.0 * ep2) * Math.Pow(a, 5) / 120.0) + 500000.0;
            double northing = K0 * (m + n * tanLat * (a * a / 2.0 + (5.0 - t + 9.0 * c + 4.0 * c * c) * Math.Pow(a, 4) / 24.0
                + (61.0 - 58.0 * t + t * t + 600.0 * c - 330.0 * ep2) * Math.Pow(a, 6) / 720.0));
            if (latitude < 0.0)
                northing += 10000000.0;

            Native.Set(point, "UTMZone", zone.ToString() + band);
            Native.Set(point, "Easting", easting);
            Native.Set(point, "Northing", northing);
        }

        /// <summary>Two points are equal when zone, easting and northing are.</summary>
        public static bool equal(void* first, void* second)
        {
            return Native.Get<string>(first, "UTMZone") == Native.Get<string>(second, "UTMZone")
                && Native.Get<double>(first, "Easting") == Native.Get<double>(second, "Easting")
                && Native.Get<double>(first, "Northing") == Native.Get<double>(second, "Northing");
        }
    }
}
