using System;

namespace EngineUtils
{
    public static class DateTimeExtensions
    {
        public enum GpsTimeFormat
        {
            UtcTime,
            WeeksAndSeconds,
            WeeksAndSecondsForPath,
            WeekSecondsOnly,
            WeeksAndSecondsForExif
        }

        /// <summary>
        /// Start of GPS week 0. GPS time counts no leap seconds, so it runs ahead of UTC.
        /// </summary>
        static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public const int TicksPerMicrosecond = 10;
        public const int NanosecondsPerTick = 100;

        /// <summary>
        /// GPS minus UTC offset in whole seconds; must be raised when a leap second is added.
        /// </summary>
        public static ushort GpsLeapSeconds { get; set; } = 18;

        public static DateTime GpsDate { get; set; } = DateTime.Today;


        public static string FormattedGpsTime(this DateTime self, GpsTimeFormat format)
        {
            switch (format)
            {
                case GpsTimeFormat.UtcTime:
                    // DateTime.MinValue stands for no time and is printed as a placeholder of the
                    // same shape.
                    return self != DateTime.MinValue
                        ? self.ToString("HH:mm:ss.FFFFFF", System.Globalization.CultureInfo.InvariantCulture)
                        : "XX:XX:XX.XXXXXX"; // NB! Don't lose microseconds, video records match better

                case GpsTimeFormat.WeeksAndSeconds:
                    self.GpsWeeksAndSeconds(out var wks, out var secs);
                    return self != DateTime.MinValue
                        ? $"{wks}:{secs.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)}"
                        : "XXX:XXXXXX.XXXXXX";

                case GpsTimeFormat.WeeksAndSecondsForExif:
                    self.GpsWeeksAndSeconds(out var wks4, out var secs4);
                    return self != DateTime.MinValue
                        ? secs4.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)
                          ?? ""
                        : "XXXXXX.XXX";

                case GpsTimeFormat.WeeksAndSecondsForPath:
                    self.GpsWeeksAndSeconds(out var wks2, out var secs2);
                    // Force precision of precedence zeroes in both parts
                    return self != DateTime.MinValue
                        ? $"{wks2:D4}_{secs2.ToString("000000.000", System.Globalization.CultureInfo.InvariantCulture)}"
                        : "XXXX_XXXXXX.XXX";

                case GpsTimeFormat.WeekSecondsOnly:
                    self.GpsWeeksAndSeconds(out var wks3, out var secs3);
                    return self != DateTime.MinValue
                        ? secs3.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)
                          ?? ""
                        : "XXXXXX.XXXXXX";

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown GPS Time format.");
            }
        }

        public static DateTime FromNanosecondsSinceUnixEpoch(long nanoSeconds)
        {
            return UnixEpoch.AddNanoseconds(nanoSeconds);
        }

        public static DateTime FromMillisecondsSinceUnixEpoch(long milliseconds)
        {
            return UnixEpoch + TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Convert GPS week:second to common UTC DateTime
        /// </summary>
        public static DateTime FromUtcWeeksAndSeconds(UInt32 weeks, double seconds)
        {
            // 1E+7 ticks per second; adding 0.5 before the cast rounds non-negative values to the
            // nearest tick.
            var secondsAdjusted = seconds * TimeSpan.TicksPerSecond;
            // No leap-second correction is applied here; the result stays on the GPS scale.
            return GpsEpoch.AddDays(weeks * 7)
                .AddTicks((long)(secondsAdjusted + 0.5)); // Rounded
        }

        /// <summary>
        /// Convert GPS week:second into Coordinated Universal Time (UTC).
        /// </summary>
        public static DateTime FromGpsWeeksAndSeconds(UInt32 weeks, double seconds)
        {
            // Moves from the GPS scale to UTC: with 18 leap seconds, GPS second 18 maps to UTC
            // second 0.
            return FromUtcWeeksAndSeconds(weeks, seconds)
                .AddSeconds(-GpsLeapSeconds);
        }

        /// <summary>
        /// Decompose Coordinated Universal Time (UTC) into GPS week and second components.
        /// </summary>
        /// <remarks>
        /// GPS defines time as the number of elapsed seconds since 00:00:00 on January 6, 1980.
        /// That date is defined to correspond to GPS Day of Week 0 in the GPS time scale.
        /// The GPS Week is the number of elapsed 7 day long periods since the GPS Day 0 on January 6,
        /// 1980 and the GPS Day of Week is the number of days since the most recent rollover of the
        /// GPS week, which occurs between 23:59:47 and 00:00:00 UTC time every Saturday night/Sunday
        /// morning.
        /// </remarks>
        public static void GpsWeeksAndSeconds(this DateTime time, out UInt32 weeks, out double seconds)
        {
            // Move to the GPS scale first so weeks roll over at GPS midnight, not UTC midnight.
            var gpsTime = time.AddSeconds(GpsLeapSeconds);
            var tspan = gpsTime - GpsEpoch;
            // Whole days, then whole weeks: 10.9 days gives 10, then week 1; the remaining 3.9
            // days stay in seconds.
            weeks = (UInt32)tspan.TotalDays / 7; // do not round in this calculation
            var secondsInWeek = tspan - new TimeSpan(((int)weeks) * 7, 0, 0, 0);
            // Seconds into the week, from 0 to below 604800, at 100 ns resolution.
            seconds = secondsInWeek.Ticks / 10000000.0;
        }

        /// <summary>
        /// Fractional part of microseconds.
        /// </summary>
        public static long Microseconds(this DateTime self)
        {
            // Microseconds within the current millisecond, 0 to 999: 12345 ticks leave 2345,
            // giving 234.
            return (long)Math.Floor(((self.Ticks % TimeSpan.TicksPerMillisecond) / (double)TicksPerMicrosecond));
        }

        /// <summary>
        /// Fractional part of nanoseconds.
        /// </summary>
        public static long Nanoseconds(this DateTime self)
        {
            // Nanoseconds below the current microsecond, in 100 ns steps from 0 to 900: 12345
            // ticks give 500.
            return self.Ticks % TimeSpan.TicksPerMillisecond % TicksPerMicrosecond * NanosecondsPerTick;
        }

        public static DateTime AddMicroseconds(this DateTime self, long microseconds)
        {
            return self.AddTicks(microseconds * TicksPerMicrosecond);
        }

        public static DateTime AddNanoseconds(this DateTime self, long nanoseconds)
        {
            // Rounds to the nearest 100 ns tick, midpoints to even: 150 ns and 250 ns both give 2
            // ticks.
            return self.AddTicks((long)Math.Round((double)nanoseconds / NanosecondsPerTick));
        }

        public static double ToUnixTime(this DateTime argSelfDateTime)
        {
            return (argSelfDateTime - UnixEpoch).TotalSeconds;
        }

        public static long ToUnixMicroseconds(this DateTime argSelfDateTime)
        {
            var diff = (argSelfDateTime - UnixEpoch);
            return diff.Ticks / TicksPerMicrosecond;
        }
    }
}
