/*
 * Computes the sun's altitude and azimuth in degrees for a UT time, a date and a position in
 * degrees. It first gets a day count, then the sun's ecliptic and equatorial coordinates, then the
 * local hour angle and the horizontal coordinates. Test logs one sample position as a manual
 * check.
 */
using System;
using DalveRix.Logging;

namespace iXProcess.SunAngle
{
    public static class SunAngleCalculator
    {
        /// <summary>
        /// Longitude is taken as east-positive because it is added to the sidereal angle. Azimuth
        /// is measured clockwise from north: with a zero hour angle at latitude 55 and a small
        /// positive declination, den is negative and atan2 gives 180, which is south.
        /// </summary>
        public static void GetSunPosition(double UTHours, double UTMinutes, double UTSeconds, int year, int month, int day, double latitude, double longitude,
            out double altitude, out double azimuth)
        {
            const double pi = 3.1415927410125732;
            const double twoPi = 2.0 * pi;
            const double deg2Rad = pi / 180;
            const double earthMmRadius = 6371.009765625;
            const double AUkm = 149597888.0;

            var decimalHours = UTHours + (UTMinutes + UTSeconds / 60.0) / 60.0;
            // Integer division truncates toward zero, so this is -1 for January and February and 0
            // for other months. For example, month 1 gives -13/12 = -1 and month 4 gives -10/12 =
            // 0.
            long liAux1 = (month - 14) / 12;
            long liAux2 = 1461L * (year + 4800 + liAux1) / 4L + 367L * (month - 2 - 12L * liAux1) / 12L - 3L * ((year + 4900 + liAux1) / 100L) / 4L + day - 32075L;
            // Subtracting 0.5 moves the integer day number from noon to midnight, and the time of
            // day is then added as a fraction of a day.
            double julianDate = liAux2 - 0.5 + decimalHours / 24.0 - 2451545.0;

            double omega = 2.1429 - 0.0010394594 * julianDate;
            double meanLongitude = 4.895063 + 0.017202791698 * julianDate;
            double meanAnomaly = 6.24006 + 0.0172019699 * julianDate;
            double eclipticLongitude = meanLongitude + 0.03341607 * Math.Sin(meanAnomaly) + 0.00034894 * Math.Sin(2.0 * meanAnomaly) - 0.0001134 - 0.0000203 * Math.Sin(omega);
            double eclipticObliquity = 0.4090928 - 6.214e-09 * julianDate + 0.0000396 * Math.Cos(omega);

            double sinEclipticLongitude = Math.Sin(eclipticLongitude);
            double num = Math.Cos(eclipticObliquity) * sinEclipticLongitude;
            double den = Math.Cos(eclipticLongitude);
            double ra = Math.Atan2(num, den);
            if (ra < 0.0) ra += twoPi;
            double dec = Math.Asin(Math.Sin(eclipticObliquity) * sinEclipticLongitude);

            // Multiplying by 15 turns sidereal hours into degrees. Adding the longitude and
            // subtracting the right ascension gives the local hour angle in radians.
            double hourAngle = ((6.6974243242 + 0.0657098283 * julianDate + decimalHours) * 15.0 + longitude) * deg2Rad - ra;

            double lat = latitude * deg2Rad;
            double cos_lat = Math.Cos(lat);
            double sin_lat = Math.Sin(lat);
            double cosHourAngle = Math.Cos(hourAngle);
            double zenith = Math.Acos(cos_lat * cosHourAngle * Math.Cos(dec) + Math.Sin(dec) * sin_lat);

            double sy = -Math.Sin(hourAngle);
            den = Math.Tan(dec) * cos_lat - sin_lat * cosHourAngle;
            double azim = Math.Atan2(sy, den);
            // Negative atan2 results are wrapped into the range 0 to 2π before they are converted
            // to degrees.
            if (azim < 0.0) azim += twoPi;
            azim /= deg2Rad;

            // A parallax correction scaled by the sine of the zenith angle is added to the zenith
            // before it is converted to degrees. Altitude is then 90 minus that zenith.
            double parallax = earthMmRadius / AUkm * Math.Sin(zenith);
            zenith = (zenith + parallax) / deg2Rad;

            azimuth = azim;

            altitude = 90.0 - zenith;
        }

        public static void Test()
        {
            double gpsHours = 12.0;
            double gpsMinutes = 0;
            double gpsSeconds = 0.0;
            double latitude = 55;
            double longitude = 12;
            int year = 2020;
            int month = 4;
            int day = 1;
            GetSunPosition(gpsHours, gpsMinutes, gpsSeconds, year, month, day, latitude, longitude, out double alt, out double az);
            Logger.LogInformation("At Lat = {0}, Lon = {1}", latitude, longitude);
            Logger.LogInformation("UTC Date: {0:D2}/{1:D2}/{2:D4} local time: {3}:{4:D2}", month, day, year, (int) gpsHours, (int) gpsMinutes);
            Logger.LogInformation("Sun altitude = {0}, azimuth = {1}", alt, az);
        }
    }
}
