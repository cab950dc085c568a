/*
 * Passes a logged image's GPS time of day, date, latitude and longitude to SunAngleCalculator and
 * returns the sun's altitude and azimuth in degrees through out parameters.
 */
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.SunAngle
{
    public static class GetSunAngle
    {
        public static void GetAngle(BasicLogLineParser.LoggedImage loggedImage, out double altitude, out double azimuth)
        {
            SunAngleCalculator.GetSunPosition(loggedImage.Time.GPSHours, loggedImage.Time.GPSMinutes, loggedImage.Time.GPSSeconds, loggedImage.Time.Year, loggedImage.Time.Month, loggedImage.Time.Day, loggedImage.Position.Latitude, loggedImage.Position.Longitude, out altitude, out azimuth);

        }
    }
}
