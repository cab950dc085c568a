using DalveRix.Logging;

using System.Globalization;

using ImageEngine.Contract;

namespace ObvoNo;

/// <summary>
/// Extension methods for DateTime structs.
/// </summary>
public static class DateTimeExtensions
{
    /// <summary>
    /// The number of leap seconds between UTC and GPS time.
    /// </summary>
    public static ushort GpsLeapSeconds { get; set; } = 18;

    /// <summary>
    /// The GPS date, defaulting to today.
    /// </summary>
    public static DateTime GpsDate { get; set; } = DateTime.Today;

    /// <summary>
    /// Defines GPS time string formats corresponding to the different approaches to generating GPS time.
    /// </summary>
    public enum GpsTimeFormat
    {
        /// <summary>The system's (UTC) time zone.</summary>
        UtcTime,
        /// <summary>Format as a number of GPS weeks and seconds.</summary>
        WeeksAndSeconds,
        /// <summary>Format as a number of GPS weeks and seconds, suitable for paths.</summary>
        WeeksAndSecondsForPath,
        /// <summary>Seconds portion only.</summary>
        WeekSecondsOnly,
        /// <summary>Seconds portion only, with millisecond resolution.</summary>
        WeeksAndSecondsForExif,
    };

    /// <summary>The internal GPS start time, different from Unix time.</summary>
    private static readonly DateTime GpsEpoch = new(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

    public static readonly DateTime UnixEpoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// To the GPS subsecond resolution, this <c>DateTime</c> self will be formatted.
    /// </summary>
    /// <param name="self">See above.</param>
    /// <param name="format">The time format one wants to use.</param>
    /// <returns>A nicely string printable format of the <c>DateTime</c>.</returns>
    public static string FormattedGpsTime(this DateTime self, GpsTimeFormat format)
    {
        // DateTime.MinValue marks a missing time. Each format then returns a placeholder of the
        // same shape made of X characters.
        switch (format)
        {
            case GpsTimeFormat.UtcTime:
                return self != DateTime.MinValue
                    ? self.ToString("HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture)
                    : "XX:XX:XX.XXXXXX"; // 20:52:15.395421
            case GpsTimeFormat.WeeksAndSeconds:
            {
                // Weeks and seconds are computed even for MinValue, but then they are not used.
                self.GpsWeeksAndSeconds(out var weeks, out var seconds);
                return self != DateTime.MinValue
                    ? $"{weeks}:{seconds.ToString("0.######", CultureInfo.InvariantCulture)}"
                    : "XXX:XXXXXX.XXXXXX"; // 2229:112556.395421
            }
            case GpsTimeFormat.WeeksAndSecondsForExif:
            {
                self.GpsWeeksAndSeconds(out _, out var seconds);
                return self != DateTime.MinValue
                    ? $"{seconds.ToString("0.000", CultureInfo.InvariantCulture)}"
                    : "XXXXXX.XXX"; // 112556.395 (millisecond = 3)
            }
            case GpsTimeFormat.WeeksAndSecondsForPath:
            {
                self.GpsWeeksAndSeconds(out var weeks, out var seconds);
                return self != DateTime.MinValue
                    ? $"{weeks:D4}_{seconds.ToString("000000.000", CultureInfo.InvariantCulture)}"
                    : "XXXX_XXXXXX.XXX"; // 2229_112556.395
            }
            case GpsTimeFormat.WeekSecondsOnly:
            {
                self.GpsWeeksAndSeconds(out _, out var seconds);
                return self != DateTime.MinValue
                    ? $"{seconds.ToString("0.######", CultureInfo.InvariantCulture)}"
                    : "XXXXXX.XXXXXX"; // 112556.395421
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown GPS Time format.");
        }
    }

    public static DateTime FromNanosecondsSinceUnixEpoch(long nanoSeconds)
    {
        // Rounds to the nearest 100 ns tick.
        return UnixEpoch.AddNanoseconds(nanoSeconds);
    }

    public static DateTime FromMillisecondsSinceUnixEpoch(long milliseconds)
    {
        return UnixEpoch + TimeSpan.FromMilliseconds(milliseconds);
    }

    public static DateTime FromUtcWeeksAndSeconds(uint weeks, double seconds)
    {
        // Converts seconds to 100 ns ticks (1e7 per second). Adding 0.5 rounds positive values to
        // the nearest tick.
        var secs = seconds * 1e7;
        return GpsEpoch.AddDays(weeks * 7).AddTicks((long)(secs + 0.5));
    }

    /// <summary>
    /// Converts GPS weeks and seconds to UTC by removing the leap seconds.
    /// </summary>
    public static DateTime FromGpsWeeksAndSeconds(this uint weeks, double seconds)
    {
        // Example: with 18 leap seconds, week 0 and 18 seconds gives exactly GpsEpoch.
        return FromUtcWeeksAndSeconds(weeks, seconds).AddSeconds(-GpsLeapSeconds);
    }

    public static void GpsWeeksAndSeconds(this DateTime time, out uint weeks, out double seconds)
    {
        // Leap seconds are added to move from UTC onto the GPS time scale before the epoch is
        // subtracted. This is the inverse of FromGpsWeeksAndSeconds.
        var sinceEpc = time.AddSeconds(GpsLeapSeconds) - GpsEpoch;
        // The cast truncates to whole days before the integer division. Example: 15.6 days becomes
        // 15, which is week 2.
        weeks = (uint)sinceEpc.TotalDays / 7;
        // The remainder is the time within the week, from 0 up to (but not including) 604800
        // seconds.
        var secs = sinceEpc - new TimeSpan((int)weeks * 7, 0, 0, 0);
        seconds = secs.Ticks / 1e7;
    }

    public static long Microseconds(this DateTime self)
    {
        // Gives the microseconds within the current millisecond, from 0 to 999. Example: a tick
        // remainder of 3954 gives 395.
        return (long)Math.Floor((self.Ticks % TimeSpan.TicksPerMillisecond) / 10d);
    }

    public static long Nanoseconds(this DateTime self)
    {
        // Gives the nanoseconds within the current microsecond at tick resolution, from 0 to 900.
        // Example: a tick remainder of 3954 gives 4 * 100 = 400.
        return (self.Ticks % TimeSpan.TicksPerMillisecond) % 10 * 10 * 10;
    }

    public static DateTime AddMicroseconds(this DateTime self, long microseconds)
    {
        return self.AddTicks(microseconds * TicksPerMicrosecond);
    }

    public static DateTime AddNanoseconds(this DateTime self, long nanoseconds)
    {
        // Math.Round rounds halves to even. Example: 150 ns is 1.5 ticks and becomes 2, while 50
        // ns is 0.5 ticks and becomes 0.
        return self.AddTicks((long)Math.Round(nanoseconds / 100d));
    }

    /// <summary>
    /// Convenient methods to return unix time in seconds
    /// </summary>
    /// <param name="argSelfDateTime">DateTime</param>
    /// <returns>double</returns>
    public static double ToUnixTime(this DateTime argSelfDateTime)
    {
        return (argSelfDateTime - UnixEpoch).TotalSeconds;
    }

    /// <summary>
    /// Convenient methods to return unix time in microseconds
    /// </summary>
    /// <param name="argSelfDateTime">DateTime</param>
    /// <returns>long</returns>
    public static long ToUnixMicroseconds(this DateTime argSelfDateTime)
    {
        // Integer division drops the sub-microsecond part, truncating toward zero.
        return (argSelfDateTime - UnixEpoch).Ticks / 10;
    }

    /// <summary>
    /// Used to write, read and compare timestamps in exif/tiff files
    /// </summary>
    private static string kTimestampStringFormat = "yyyy:MM:dd HH:mm:ss";

    /// <summary>
    /// Defines the source of timestamps
    /// </summary>
    public enum TimestampSource
    {
        /// <summary>
        /// In Enum.GetValues, -1 sorts last because values are ordered as unsigned. So None never
        /// takes priority over a real source.
        /// </summary>
        None = -1,
        /// <summary>
        /// UTC time based on GPS, but with Unix epoch
        /// </summary>
        GpsTimeStampUTC,
        /// <summary>
        /// Time of actual capture based on NMEA, but with Unix epoch
        /// </summary>
        CaptureTimeStamp,
        /// <summary>
        /// Time of tif file generation
        /// </summary>
        DateTimeOriginal
    }

    /// <summary>
    /// Checks the timestamp sources in order, returns the first one available
    /// </summary>
    /// <param name="metadata">ImageMetadata</param>
    /// <returns>TimestampSource</returns>
    public static TimestampSource GetValidTimestampSource(this ImageMetadata metadata)
    {
        // The declaration order of the members is the priority order. None falls through the
        // switch with a default time, so it is never returned from inside the loop.
        foreach (var src in Enum.GetValues(typeof(TimestampSource)))
        {
            DateTime time = new DateTime();
            switch (src)
            {
                case TimestampSource.GpsTimeStampUTC:
                    time = metadata.GpsTimeStampUTC;
                    break;
                case TimestampSource.CaptureTimeStamp:
                    // A zero capture timestamp means it is absent. The long cast drops any
                    // fractional seconds.
                    time = (long)metadata.CaptureTimeStamp == 0
                        ? DateTime.MinValue
                        : DateTimeOffset.FromUnixTimeSeconds((long)metadata.CaptureTimeStamp).UtcDateTime;
                    break;
                case TimestampSource.DateTimeOriginal:
                    time = CreateDateTime(metadata.DateTimeOriginal);
                    break;
            }
            if (time != DateTime.MinValue)
            {
                return (TimestampSource)src;
            }
        }
        return TimestampSource.None;
    }

    /// <summary>
    /// Gets the DateTime from selected source
    /// Keeps resolution to microseconds
    /// Logs an error if DateTime.MinValue is returned for the timestamp source
    /// </summary>
    /// <param name="metadata">ImageMetadata</param>
    /// <param name="source">TimestampSource</param>
    /// <returns>DateTime</returns>
    public static DateTime GetDateTimeFromTimestampSource(this ImageMetadata metadata, TimestampSource source)
    {
        DateTime time = new DateTime();
        switch (source)
        {
            case TimestampSource.GpsTimeStampUTC:
                time = metadata.GpsTimeStampUTC;
                break;
            case TimestampSource.CaptureTimeStamp:
                // Here a zero capture time maps to the Unix epoch. Callers are expected to pick
                // this source through GetValidTimestampSource, which skips zero.
                time = DateTimeOffset.FromUnixTimeSeconds((long)metadata.CaptureTimeStamp).UtcDateTime;
                break;
            case TimestampSource.DateTimeOriginal:
                time = CreateDateTime(metadata.DateTimeOriginal);
                break;
        }
        // default(DateTime) equals MinValue, so this catches a missing GPS time and an unparsable
        // DateTimeOriginal.
        if (time.Equals(default(DateTime)))
        {
            Logger.LogError($"Bad DateTime from {source} for image {metadata.UniqueId}");
        }
        return time;
    }

    /// <summary>
    /// Gets a status text for the given timestamp source
    /// </summary>
    /// <returns>string</returns>
    public static string GetTimestampSourceStatus(this TimestampSource source)
    {
        string txt = "Timestamp source is ";
        switch (source)
        {
            case TimestampSource.GpsTimeStampUTC:
                return txt + $"{source}";
            case TimestampSource.CaptureTimeStamp:
                return txt + $"{source}";
            case TimestampSource.DateTimeOriginal:
                return txt + $"{source}";
            default:
                return $"No valid timestamp source found";
        }
    }

    /// <summary>
    /// Create DateTime from timestampString
    /// </summary>
    /// <param name="timestamp"> parsable timestamp string</param>
    /// <returns>DateTime</returns>
    private static DateTime CreateDateTime(string timestamp)
    {
        // Needs the exact format, with colons also in the date part. On failure, time stays
        // MinValue, which callers treat as missing.
        var gotTime = DateTime.TryParseExact(
            timestamp,
            kTimestampStringFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime time);
        if (!gotTime)
        {
            Logger.LogWarning("Unknown timestamp string format for DateTimeOriginal");
        }
        return time;
    }

    public const int TicksPerMicrosecond = 10;
    /// <summary>
    /// 1e9 / 1e7 = 100 ns per tick.
    /// </summary>
    public const int NanosecondsPerTick = (int)(1_000_000_000 / TimeSpan.TicksPerSecond);
}
