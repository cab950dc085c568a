namespace ObvoNo.Model.Geo
{
    /// <summary>
    /// Converts between meters per second and knots; one knot is 0.514444 m/s.
    /// </summary>
    public static class SpeedCalculator
    {
        private const double ConversionFactorMpsToKnots = 1.94384;
        private const double ConversionFactorKnotsToMps = 0.514444;

        /// <summary>
        /// Calculates the horizontal speed in meters per second (m/s) and the vertical rate from the altitude difference between two capture points.
        /// </summary>
        /// <param name="interPointTimeSeconds">Time difference between the two points in seconds.</param>
        /// <param name="interPointDistanceKm">distance between the two points in km calculated from their geo-coordinates</param>
        /// <param name="altitudeDifferenceMeters">Altitude difference between the two points in meters.</param>
        /// <returns>A tuple containing speed in m/s and the altitude difference per second.</returns>
        public static (double speedMps, double speedKt) CalculateSpeed(double interPointTimeSeconds, double interPointDistanceKm, double altitudeDifferenceMeters)
        {
            // A zero or negative time gives (0, 0) and never a division result.
            if (interPointTimeSeconds <= 0)
            {
                // Avoid division by zero and handle cases where points are at the same timestamp
                return (0, 0);
            }

            // Convert kilometers to meters
            double distanceMeters = interPointDistanceKm * 1000;

            // Calculate speed in m/s
            double speedMps = distanceMeters / interPointTimeSeconds;

            // Altitude difference per second
            double speedKt = altitudeDifferenceMeters / interPointTimeSeconds;

            return (speedMps, speedKt);
        }

        /// <summary>
        /// Converts speed from meters per second (m/s) to knots (kt).
        /// </summary>
        /// <param name="speedMps">Speed in meters per second.</param>
        /// <returns>Speed in knots.</returns>
        public static double MetersPerSecondToKnots(double speedMps) => speedMps * ConversionFactorMpsToKnots;

        /// <summary>
        /// Converts speed from knots (kt) to meters per second (m/s).
        /// </summary>
        /// <param name="speedKt">Speed in knots.</param>
        /// <returns>Speed in meters per second.</returns>
        public static double KnotsToMetersPerSecond(double speedKt) => speedKt * ConversionFactorKnotsToMps;
    }
}
