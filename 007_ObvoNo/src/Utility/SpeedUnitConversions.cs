using System.Linq;

namespace ObvoNo.Utility
{
    /// <summary>
    /// Converts speed from units of feet/minute to units of meters/sec.
    /// Source: https://www.metric-conversions.org/velocity/feet-per-minute-to-meters-per-second.htm
    /// </summary>
    public static class SpeedUnitConversions
    {
        /// <summary>
        /// One foot per minute is 0.3048 m divided by 60 s, which is 0.00508 m/s.
        /// </summary>
        private const double FtMinToMtrSec = 0.00508;

        public static double FtPerMinToMtrPerSec(double verticalSpeedFtMin)
        {
            return verticalSpeedFtMin * FtMinToMtrSec;
        }

        public static double MtrPerSecToFtPerMin(double verticalSpeedMtrSec)
        {
            // This is the inverse of the conversion above, so 1 m/s is about 196.85 ft/min.
            return verticalSpeedMtrSec / FtMinToMtrSec;
        }
    }
}
