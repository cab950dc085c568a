/*
 * Parses one semicolon-separated line of a mission execution log into public results. Type names
 * the event, StringValue and DoubleValue carry its value, GPSTime holds start and end times, and
 * Capture holds a marked-bad or missed image. Each Parse reads the timestamp in the first field,
 * then dispatches on the event name in the second. Results persist between calls, so a caller
 * reads them right after each Parse, and only the fields that event sets are fresh.
 */
namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers;

using System;
using System.Globalization;
using System.Threading;
using FlightManagement.Helpers;
using DalveRix.Logging;


/// <summary>
/// mission execution log line parser
/// </summary>
public class MissionExecutionLogLineParser : BasicLogLineParser
{
    public enum LineType
    {
        StartMission,

        EndMission,

        StartLine,

        EndLine,

        TargetGroundTrack,

        TargetAltitude,

        Pitch,

        Roll,

        Yaw,

        GroundTrack,

        Altitude,

        DistanceAvg,

        DistanceMax,

        DistanceStdev,

        MarkedBad,

        MissedImage,

        Unknown
    }

    public LineType Type { get; private set; }

    /// <summary>
    /// NaN for mission start and end. For line and measurement events it is the parsed number.
    /// Capture events leave the value from an earlier line.
    /// </summary>
    public double DoubleValue { get; private set; }

    public string StringValue { get; private set; }

    /// <summary>
    /// Replaced by each MarkedBad or Missed line, even when parsing that line fails.
    /// </summary>
    public LoggedImage Capture { get; private set; }

    /// <summary>
    /// Set only by mission and line start and end events.
    /// </summary>
    public Time GPSTime { get; private set; }

    public MissionExecutionLogLineParser(string logFolder) : base(logFolder)
    {
    }

    /// <inheritdoc />
    public override bool Parse(string line)
    {
        string[] parts = line.Split(";");
        if (parts.Length == 1)
        {
            // A line with no ';' at all is reported as Unknown with false.
            this.Type = LineType.Unknown;
            return false;
        }

        // This must run before the switch, because ParseGPSTimes takes the calendar date from
        // LogLineTime. If the field matches neither accepted timestamp format, LogLineTime keeps
        // the value from an earlier line.
        this.ParseTime(parts[0]);

        // Event names not listed here are reported as Unknown with false.
        switch (parts[1])
        {
            case "Start Mission":
                this.Type = LineType.StartMission;
                // Start and end events carry a text value in the third field, GPS week:seconds in
                // the fourth and time of day in the fifth.
                this.StringValue = parts[2];
                this.DoubleValue = double.NaN;
                this.ParseGPSTimes(parts[3], parts[4]);
                break;
            case "End Mission":
                this.Type = LineType.EndMission;
                this.StringValue = parts[2];
                this.DoubleValue = double.NaN;
                this.ParseGPSTimes(parts[3], parts[4]);
                break;
            case "Start Line":
                this.Type = LineType.StartLine;
                this.StringValue = parts[2];
                // Line events need a number in invariant culture here; for example "12" gives
                // 12.0. A non-numeric value throws out of Parse rather than returning false.
                this.DoubleValue = double.Parse(this.StringValue, CultureInfo.InvariantCulture);
                this.ParseGPSTimes(parts[3], parts[4]);
                break;
            case "End Line":
                this.Type = LineType.EndLine;
                this.StringValue = parts[2];
                this.DoubleValue = double.Parse(this.StringValue, CultureInfo.InvariantCulture);
                this.ParseGPSTimes(parts[3], parts[4]);
                break;
            case "Target Heading":
                this.Type = LineType.TargetGroundTrack;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Target Altitude":
                this.Type = LineType.TargetAltitude;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Pitch":
                this.Type = LineType.Pitch;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Roll":
                this.Type = LineType.Roll;
                this.ParseDoubleValue(parts[2]);
                break;
            case "GroundTrack":
                this.Type = LineType.GroundTrack;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Altitude":
                this.Type = LineType.Altitude;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Yaw":
                this.Type = LineType.Yaw;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Dist. MAX":
                this.Type = LineType.DistanceMax;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Dist. AVG":
                this.Type = LineType.DistanceAvg;
                this.ParseDoubleValue(parts[2]);
                break;
            case "Dist. STDEV":
                this.Type = LineType.DistanceStdev;
                this.ParseDoubleValue(parts[2]);
                break;
            case "MarkedBad":
                this.Type = LineType.MarkedBad;
                // Capture events return ParseLoggedCapture's result directly. They read fields 2
                // to 6: line id, index in line, latitude, longitude and GPS time.
                return this.ParseLoggedCapture(parts[2], parts[3], parts[4], parts[5], parts[6]);
            case "Missed":
                this.Type = LineType.MissedImage;
                return this.ParseLoggedCapture(parts[2], parts[3], parts[4], parts[5], parts[6]);
            default:
                this.Type = LineType.Unknown;
                return false;
        }

        return true;
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException"></exception>
    public override bool Parse(string line, int imageLogFormat)
    {
        // Only the single-argument Parse works for this log.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Static, so every parser instance in the process shares one counter. Interlocked gives each
    /// caller a distinct value even under concurrency.
    /// </summary>
    private static int _uniqueMissedId = 0;

    private void ParseDoubleValue(string value)
    {
        this.StringValue = value;
        this.DoubleValue = double.Parse(value, CultureInfo.InvariantCulture);
    }

    private bool ParseLoggedCapture(string lineID, string capIndex, string lat, string lon, string time)
    {
        try
        {
            this.Capture = new LoggedImage();
            // The state follows the Type set by Parse, so Type must be assigned before this call.
            this.Capture.State = this.Type == LineType.MissedImage ? LoggedImageState.Missed : LoggedImageState.Bad;
            this.Capture.MissionFolder = this.LogFolder;

            // change line id to int type
            bool readyForConversion = false;
            // The line id can be a plain integer, a quoted integer, or a quoted dotted name whose
            // first part is the line. For example, 7, "7" and "7.2" all give LineNum 7.
            if (int.TryParse(lineID, out int fileLine))
            {
                this.Capture.LineNum = fileLine;
                readyForConversion = true;
            }
            else
            {
                string cleanLineName = lineID.Trim('"');

                if (cleanLineName.Contains('.'))
                {
                    if (int.TryParse(cleanLineName.Split(".")[0], out int capLine))
                    {
                        this.Capture.LineNum = capLine;
                        readyForConversion = true;
                    }
                }
                else
                {
                    if (int.TryParse(cleanLineName, out int cleanFileLine))
                    {
                        this.Capture.LineNum = cleanFileLine;
                        readyForConversion = true;
                    }
                }
            }

            if (!readyForConversion)
            {
                // This is caught below, so an unreadable line id ends as a logged false.
                throw new Exception("Unable to determine LineNo");
            }

            this.Capture.NumInLine = int.Parse(capIndex);
            // ParseGPSTime splits HH:mm:ss. It fills in the date only when ManualDateSetting has
            // been set.
            this.Capture.Time = this.ParseGPSTime(time);
            this.Capture.Position = new Position
            {
                Latitude = double.Parse(lat, CultureInfo.InvariantCulture),
                Longitude = double.Parse(lon, CultureInfo.InvariantCulture)
            };

            if (this.Capture.State == LoggedImageState.Missed)
            {
                // Missed captures get ids -1, -2 and so on, distinct from one another. Bad
                // captures keep ImageID at int.MinValue.
                this.Capture.ImageID = -Interlocked.Increment(ref _uniqueMissedId);
            }
        }
        catch (Exception e)
        {
            // Capture keeps whatever fields were filled before the failure.
            Logger.LogDebug($"MissionExecutionParser: failed parsing image | lineID:{lineID} | capIndex:{capIndex} | lat:{lat} | lon:{lon} | time:{time}", e);
            return false;
        }

        return true;
    }

    private void ParseGPSTimes(string weekString, string timeString)
    {
        // The week string is week:seconds. The time string is HH:mm:ss.fff, possibly wrapped in
        // quotes.
        string[] weekParts = weekString.Split(":");
        string[] timeParts = timeString.Replace("\"", "").Split(":");
        // FromDateTime below does not copy the week fields, so GPSTime carries only the date and
        // time of day. For example, 12:34:56.7 becomes 12:34:56 when ToDateTime truncates the
        // seconds, then 12:35:14 once the offset is added.
        Time dt = new Time
        {
            GpsWeeks = ushort.Parse(weekParts[0]),
            GPSWeekSeconds = double.Parse(weekParts[1], CultureInfo.InvariantCulture),
            GPSHours = byte.Parse(timeParts[0]),
            GPSMinutes = byte.Parse(timeParts[1]),
            GPSSeconds = double.Parse(timeParts[2], CultureInfo.InvariantCulture),
            Day = this.LogLineTime.Day,
            Month = this.LogLineTime.Month,
            Year = this.LogLineTime.Year,
        };

        // The Python code simply added the 18 second offset and then ignored gWeekSeconds.
        // Perhaps assuming that the weeksandseconds crap wasn't worth the hassle of being wrong.
        // But we need to handle it to be able to convert the timestamp to a date time properly.
        this.GPSTime = Time.FromDateTime(dt.ToDateTime() + new TimeSpan(0, 0, 18));
    }
}
