namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using CameraSystem;
using FlightManagement.Helpers;
using JsonConverters;
using EngineUtils;

/// <summary>
/// basic log line parser
/// </summary>
public abstract class BasicLogLineParser : IDisposable
{
    /// <summary>
    /// Logged image
    /// </summary>
    [JsonConverter(typeof(LoggedImageJsonConverter))]
    public class LoggedImage : IEquatable<LoggedImage>
    {
        /// <summary>
        /// Filled in by UniqueId on first use and never reset. Changing CameraSerialNo, EventId or
        /// ImageID afterwards does not change the key.
        /// </summary>
        private string _uniqueId;

        /// <summary>
        /// int.MinValue here and on the other int fields means "not set". IsValid and IsValidReason
        /// test for exactly that value.
        /// </summary>
        public int NumInLine { get; set; } = int.MinValue;

        /// <summary>
        /// Line number
        /// </summary>
        public int LineNum { get; set; } = int.MinValue;

        /// <summary>
        /// Position
        /// </summary>
        public Position Position { get; set; }

        /// <summary>
        /// Image ID
        /// </summary>
        public int ImageID { get; set; } = int.MinValue;

        /// <summary>
        /// Event ID
        /// </summary>
        public uint EventId { get; set; } = uint.MaxValue;

        /// <summary>
        /// Image collection index
        /// </summary>
        public int ImageCollectionIndex { get; set; } = int.MinValue;

        /// <summary>
        /// Missed - flag to indicate if the logged image is a valid image or if the image failed
        /// </summary>
        public LoggedImageState State { get; set; }

        /// <summary>
        /// Time
        /// </summary>
        public Time Time { get; set; } // logged image time

        /// <summary>
        /// Ground speed - meters per second
        /// </summary>
        public double GroundSpeed { get; set; } = double.NaN;

        /// <summary>
        /// Ground track - degrees
        /// </summary>
        public double GroundTrack { get; set; } = double.NaN;

        /// <summary>
        /// Vertical speed - meters per second
        /// </summary>
        public double VerticalSpeed { get; set; } = double.NaN;

        /// <summary>
        /// Raw file path
        /// </summary>
        public string RawFilePath { get; set; }

        /// <summary>
        /// Preview path
        /// </summary>
        public string PreviewPath { get; set; }

        /// <summary>
        /// Low res preview path
        /// </summary>
        public string LowResPreviewPath { get; set; }

        /// <summary>
        /// Image footprint
        /// </summary>
        public List<Position> FootprintCorners { get; set; } = new List<Position>();

        /// <summary>
        /// camera model
        /// </summary>
        public string CameraModel { get; set; }

        /// <summary>
        /// The serial number string of the camera that took the image
        /// </summary>
        public string CameraSerialNo { get; set; }

        /// <summary>
        /// Camera configuration
        /// </summary>
        public CameraConfiguration CameraConfiguration { get; set; }

        /// <summary>
        /// flight folder of where detected in SaveLoggedImagesStep
        /// </summary>
        public string MissionFolder { get; set; }

        /// <summary>
        /// Shutter speed - used to calculate blur
        /// </summary>
        public double ShutterSpeed { get; set; } = double.NaN;

        /// <summary>
        /// ISO - not currently used for calculations, just as display info
        /// </summary>
        public int ISO { get; set; } = int.MinValue;

        /// <summary>
        /// Camera aperture
        /// </summary>
        public double Aperture { get; set; } = double.NaN;

        /// <summary>
        /// Ground speed flag to indicate if this value has been calculated or is a real value
        /// </summary>
        public bool GsEst { get; set; }

        /// <summary>
        /// Vertical speed flag to indicate if this value has been calculated or is a real value
        /// </summary>
        public bool VsEst { get; set; }

        /// <summary>
        /// Footprint center
        /// </summary>
        public Position FootprintCenter { get; set; }

        /// <summary>
        /// Check to see if the required values are set
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // NumInLine, LineNum, ImageID and ImageCollectionIndex must all be set, and so
                // must Time, RawFilePath and CameraModel. EventId, Position and the speed fields
                // are not checked.
                if (NumInLine == int.MinValue ||
                    LineNum == int.MinValue ||
                    ImageID == int.MinValue ||
                    !Time.IsValid)
                {
                    return false;
                }

                if (RawFilePath == null)
                {
                    return false;
                }

                if (CameraModel == null)
                {
                    return false;
                }

                if (ImageCollectionIndex == int.MinValue)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reason that this is not valid
        /// </summary>
        [JsonIgnore]
        public string IsValidReason
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Lists every failing check, each with a leading space, and returns an empty
                // string when none fail. NumInLine is checked by IsValid but not reported here.
                if (LineNum == int.MinValue)
                {
                    sb.Append(" Missing LineNum");
                }

                if (ImageID == int.MinValue)
                {
                    sb.Append(" Missing ImageID");
                }

                if (RawFilePath == null)
                {
                    sb.Append(" Missing RawFilePath");
                }

                if (Time.IsValid == false)
                {
                    sb.Append(" Invalid Time");
                }

                if (CameraModel == null)
                {
                    sb.Append(" Missing CameraModel");
                }

                if (ImageCollectionIndex == int.MinValue)
                {
                    sb.Append(" Missing ImageCollectionIndex");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Unique ID used for comparison. 
        /// </summary>
        [JsonIgnore]
        public string UniqueId
        {
            get
            {
                if (_uniqueId != null)
                {
                    return _uniqueId;
                }
                // Key priority: camera serial, then event id, then a fixed prefix. Example: serial
                // "S1" with ImageID 42 gives "S1_42". With no serial and EventId 7 it gives
                // "7_42".
                if (this.CameraSerialNo != null)
                {
                    _uniqueId = $"{this.CameraSerialNo}_{this.ImageID}";
                }
                else
                {
                    if (this.EventId != uint.MaxValue)
                    {
                        _uniqueId = $"{this.EventId}_{this.ImageID}";
                    }
                    else
                    {
                        // Images without a serial or event id all share this prefix, so two of
                        // them with the same ImageID compare equal.
                        _uniqueId = $"EMPTY_{this.ImageID}"; // fake data was dies when the images don't have valid event ids
                    }
                }
                return _uniqueId;
            }
        }

        /// <inheritdoc />
        public bool Equals(LoggedImage other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality rests only on UniqueId. GetHashCode is not overridden, so hash-based
            // collections will not group equal images.
            return this.UniqueId == other.UniqueId;
        }

        /// <summary>
        /// Preview path moved to this method and need to call when we set the mission folder
        /// </summary>
        /// <param name="logFolder"></param>
        public void UpdatePreviewPath(string logFolder)
        {
            // align with logger directories
            string previewdir = System.IO.Path.Combine(logFolder, "Previews");
            string lowresdir = System.IO.Path.Combine(previewdir, "LowRes");

            // Needs CameraConfiguration to be set, otherwise this throws. Example name: line 3,
            // image 12, collection 0, configuration "RGB" gives "3.12.0 RGB.jpeg".
            string originalfilename = $"{this.LineNum}.{this.NumInLine}.{this.ImageCollectionIndex} {this.CameraConfiguration.Name}";
            this.PreviewPath = System.IO.Path.Combine(previewdir, originalfilename + ".jpeg");
            this.LowResPreviewPath = System.IO.Path.Combine(lowresdir, originalfilename + ".jpeg");
        }
    }

    /// <summary>
    /// Time
    /// </summary>
    public struct Time
    {
        /// <summary>
        /// GPS Weeks
        /// </summary>
        public ushort GpsWeeks { get; set; }

        /// <summary>
        /// GPS Weeks and Seconds
        /// </summary>
        public double GPSWeekSeconds { get; set; }

        /// <summary>
        /// GPS Hours
        /// </summary>
        public byte GPSHours { get; set; }

        /// <summary>
        /// GPS Minutes
        /// </summary>
        public byte GPSMinutes { get; set; }

        /// <summary>
        /// GPS Seconds
        /// </summary>
        public double GPSSeconds { get; set; }

        /// <summary>
        /// Day
        /// </summary>
        public int Day { get; set; }

        /// <summary>
        /// Month
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Year
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Special constant value. Used for flightlog files saved prior to the time stamp being
        /// embedded in the image log so we just have the GPS time data.
        /// </summary>
        public static Time Unknown = new Time
        {
            Day = 0,
            Month = 0,
            Year = 0,
            GpsWeeks = 0,
            GPSWeekSeconds = 0,
            GPSHours = 0,
            GPSMinutes = 0,
            GPSSeconds = 0,
        };

        /// <summary>
        /// Converts to a string
        /// </summary>
        public string ShortDateAndTime()
        {
            // Day and month only, with no year, using the GPS hour and minute fields.
            return $"{Day:D2}/{Month:D2} {GPSHours:D2}:{GPSMinutes:D2}";
        }

        /// <summary>
        /// Convert to date time
        /// </summary>
        /// <returns></returns>
        public DateTime ToDateTime(DateTimeKind kind = DateTimeKind.Utc) // we use local time for the project folders, flight logs etc. but the call it utc
        {
            // An invalid date, such as the all-zero Unknown value, makes the constructor throw,
            // and DateTime.MinValue is returned instead. Fractional seconds are dropped.
            try
            {
                return new DateTime(
                                    this.Year,
                                    this.Month,
                                    this.Day,
                                    this.GPSHours,
                                    this.GPSMinutes,
                                    (int)this.GPSSeconds,
                                    kind);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// To date time from weeks and seconds
        /// </summary>
        /// <returns></returns>
        public DateTime ToDateTimeFormWeeksSeconds()
        {
            // Uses only the week and week-seconds fields, ignoring the calendar fields.
            return EngineUtils.DateTimeExtensions.FromUtcWeeksAndSeconds(this.GpsWeeks, this.GPSWeekSeconds);
        }

        /// <summary>
        /// To weeks and seconds
        /// </summary>
        /// <returns></returns>
        public string ToWeeksSeconds()
        {
            // Goes through ToDateTime, so a Time without calendar fields formats from
            // DateTime.MinValue.
            return this.ToDateTime().FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.WeeksAndSeconds);
        }

        /// <summary>
        /// To weeks and seconds for exif
        /// </summary>
        /// <returns></returns>
        public string ToWeeksSecondsForExif()
        {
            return this.ToDateTime().FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.WeeksAndSecondsForExif);
        }

        /// <summary>
        /// Check to see if the required values are set
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                /* sometimes we only get one of the time stamps */
                if (this.GpsWeeks == 0 || this.GPSWeekSeconds == 0)
                {
                    // Valid if both week and week-seconds are non-zero, or else if day, month and
                    // year are all non-zero.
                    if (this.Day != 0 && this.Month != 0 && this.Year != 0)
                    {
                        return true;
                    }
                    
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Convert from date time
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Time FromDateTime(DateTime dateTime)
        {
            // Fractional seconds are dropped, and the GPS week fields are left at zero, so the
            // result is valid only through its calendar fields.
            return new Time() { GPSHours = (byte)dateTime.Hour, GPSMinutes = (byte)dateTime.Minute, GPSSeconds = dateTime.Second, Day = dateTime.Day, Month = dateTime.Month, Year = dateTime.Year };
        }
    }

    /// <summary>
    /// Image log info
    /// </summary>
    public class ImageLogInfo
    {
        /// <summary>
        /// Image log format
        /// </summary>
        public int ImageLogFormat { get; set; }
    }

    /// <summary>
    /// flag to indicate was this camera captured good, bad or missed (ie a place holder)
    /// </summary>
    public enum LoggedImageState
    {
        Good,

        Bad,

        Missed,
    }

    /// <summary>
    /// The log folder
    /// </summary>
    public string LogFolder { get; set; } = "";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logFolder"></param>
    public BasicLogLineParser(string logFolder)
    {
        this.LogFolder = logFolder;
    }

    /// <summary>
    /// The datetime of the log line.
    /// Used when we don't store the full time stamp.
    /// </summary>
    public DateTime LogLineTime { get; protected set; }

    /// <summary>
    /// Manual date time setting (for archives that don't have the date time of the log data)
    /// </summary>
    public DateTime ManualDateSetting { get; set; }

    /// <summary>
    /// Parse the line
    /// </summary>
    /// <param name="line">the line to parse</param>
    /// <returns></returns>
    public abstract bool Parse(string line);

    /// <summary>
    /// Parse the line
    /// </summary>
    /// <param name="line">the line to parse</param>
    /// <returns></returns>
    public abstract bool Parse(string line, int imageLogFormat);

    public void Dispose()
    {
    }

    protected void ParseTime(string time)
    {
        // The trailing space in both formats is part of what must match, so input without it fails
        // to parse. A null format provider means the current culture is used.
        if (DateTime.TryParseExact(time, "yyyy-MM-dd HH:mm:ss.fff zzz ", null, DateTimeStyles.None, out DateTime dt))
        {
            this.LogLineTime = dt;
            return;
        }

        // Time-only lines take their date from ManualDateSetting when one is set (year other than
        // 1). Otherwise the parse result keeps today's date.
        if (DateTime.TryParseExact(time, "HH:mm:ss.fff ", null, DateTimeStyles.None, out DateTime dt2))
        {
            // Year 1 is the default DateTime, which is taken to mean no manual date was set.
            if (this.ManualDateSetting.Year != 1)
            {
                this.LogLineTime = new DateTime(this.ManualDateSetting.Year, this.ManualDateSetting.Month, this.ManualDateSetting.Day, dt2.Hour, dt2.Minute, dt2.Second, dt2.Millisecond, DateTimeKind.Local);
            }
            else
            {
                this.LogLineTime = dt2;
            }
        }
    }

    /// <summary>
    /// places the string into a time structure
    /// </summary>
    protected Time ParseGPSTime(string time)
    {
        // Expects "HH:MM:SS[.fff]". Too few parts, or an hour or minute above 255, makes this
        // throw.
        string[] parts = time.Split(":");
        Time gpsTime = new Time()
        {
            GPSHours = byte.Parse(parts[0]),
            GPSMinutes = byte.Parse(parts[1]),
            GPSSeconds = double.Parse(parts[2], CultureInfo.InvariantCulture)
        };

        // Without a manual date the date fields stay zero, so IsValid is false unless the GPS week
        // fields are set later.
        if (this.ManualDateSetting.Year != 1)
        {
            gpsTime.Year = this.ManualDateSetting.Year;
            gpsTime.Month = this.ManualDateSetting.Month;
            gpsTime.Day = this.ManualDateSetting.Day;
        }

        return gpsTime;
    }

}
