using System;
using System.Text.RegularExpressions;

namespace ObvoNo.Model.Geo {
    /// <summary>
    /// Converts between degree-minute-second strings and signed decimal degrees.
    /// </summary>
    public static class GeoLocationConverter {
        /// <summary>
        /// Converts a geographic location in the format "DDMMSSN/DDDMMSSE" to decimal degrees.
        /// </summary>
        /// <param name="location">The location string (e.g., "451530N/0752015W").</param>
        /// <returns>A tuple containing latitude and longitude in decimal degrees.</returns>
        public static (double Latitude, double Longitude) Convert(string location) {
            var parts = location.Split('/');
            if (parts.Length != 2)
                throw new ArgumentException(
                    "Location must contain both latitude and longitude, separated by '/'.");

            double latitude = ParseCoordinate(parts[0], true);
            double longitude = ParseCoordinate(parts[1], false);
            return (latitude, longitude);
        }

        private static double ParseCoordinate(string input, bool isLatitude) {
            // Match DD(D)MM(SS)?[NSEW]
            var match = Regex.Match(input, @"^(\d{2,3})(\d{2})(\d{2})?([NSEW])$");
            if (!match.Success)
                throw new FormatException("Invalid coordinate format: " + input);

            int degrees = int.Parse(match.Groups[1].Value);
            int minutes = int.Parse(match.Groups[2].Value);
            int seconds = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0;
            char direction = match.Groups[4].Value[0];

            double decimalDegrees = degrees + (minutes / 60.0) + (seconds / 3600.0);

            // Apply negative sign for South or West
            if ((direction == 'S' && isLatitude) || (direction == 'W' && !isLatitude))
                decimalDegrees *= -1;

            return decimalDegrees;
        }

        /// <summary>
        /// Converts decimal latitude and longitude coordinates into a formatted geographic location string.
        /// </summary>
        /// <param name="latitude">The latitude in decimal degrees.</param>
        /// <param name="longitude">The longitude in decimal degrees.</param>
        /// <returns>A string representing the geographic location in the format DDMMSSN/DDDMMSSE.</returns>
        public static string Convert(double latitude, double longitude) {
            if (latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude), "Latitude must be between -90 and 90.");

            if (longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude), "Longitude must be between -180 and 180.");

            // Convert latitude
            char latDirection = latitude >= 0 ? 'N' : 'S';
            double absLatitude = Math.Abs(latitude);
            // Truncation toward zero is safe here because the value has already been made
            // non-negative.
            int latDegrees = (int)absLatitude;
            double latMinutesTotal = (absLatitude - latDegrees) * 60;
            int latMinutes = (int)latMinutesTotal;
            // Rounding to whole seconds can give 60, which carries into minutes and then degrees,
            // e.g. 10.99999 becomes 110000.
            int latSeconds = (int)Math.Round((latMinutesTotal - latMinutes) * 60);

            // Handle case where seconds round to 60
            if (latSeconds == 60) {
                latSeconds = 0;
                latMinutes += 1;
                if (latMinutes == 60) {
                    latMinutes = 0;
                    latDegrees += 1; // Should not exceed 90 due to validation
                }
            }

            // Convert longitude
            char lonDirection = longitude >= 0 ? 'E' : 'W';
            double absLongitude = Math.Abs(longitude);
            int lonDegrees = (int)absLongitude;
            double lonMinutesTotal = (absLongitude - lonDegrees) * 60;
            int lonMinutes = (int)lonMinutesTotal;
            int lonSeconds = (int)Math.Round((lonMinutesTotal - lonMinutes) * 60);

            // Handle case where seconds round to 60
            if (lonSeconds == 60) {
                lonSeconds = 0;
                lonMinutes += 1;
                if (lonMinutes == 60) {
                    lonMinutes = 0;
                    lonDegrees += 1; // Should not exceed 180 due to validation
                }
            }

            // Format the result
            return $"{latDegrees:D2}{latMinutes:D2}{latSeconds:D2}{latDirection}/{lonDegrees:D3}{lonMinutes:D2}{lonSeconds:D2}{lonDirection}";
        }
    }
}
