/*
 * Reads a text log whose values are separated by tabs or runs of spaces, taking the first line as
 * the column headers and turning each later data line into a DataRow and a matching CaptureInfo.
 * Rows are grouped by their first column in DataRows, and captures keep file order in AllCaptures.
 * Both properties are replaced only after the whole file has been read. The nested GpsTime helpers
 * turn a "week:seconds" value into a date from the GPS epoch and an "HH:mm:ss" value into a time
 * on day one of year 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows;
using DalveRix.Logging;

namespace ObvoNo.Model.Readers;

public class ExifTabLogReader
{
    public Dictionary<string, List<DataRow>> DataRows { get; private set; }

    public List<CaptureInfo> AllCaptures { get; private set; }

    public void ReadTabDelimitedFile(string filePath)
    {
        var rows = new Dictionary<string, List<DataRow>>();
        string[]? headers = null;
        var headerRowsSeen = false;

        // A tab or a run of 2 to 4 spaces separates values, so a single space stays inside a
        // value; for example "a  b c" splits into "a" and "b c".
        var seps = new System.Text.RegularExpressions.Regex(@"\t| {2,4}");

        var allCaptures = new List<CaptureInfo>();

        foreach (var line in File.ReadLines(filePath))
        {
 
            var values = seps.Split(line.Trim());

            // Until the header phase ends, any line with the header's column count and first value
            // is a repeated header and is skipped; the first line that differs ends the phase and
            // is parsed as data.
            if (!headerRowsSeen)
            {
                if (headers is null)
                {
                    headers = values;
                    continue;
                }

                if (values.Length == headers.Length && values[0] == headers[0])
                    continue;

                headerRowsSeen = true;
            }

            // Any line whose column count differs from the header is dropped without error, at any
            // point in the file.
            if (values.Length != headers.Length)
                continue;

            string filename = values[0];
            // Catches header lines that turn up again after data has started.
            if (filename.Equals("Filename"))
                continue;

            // Columns are taken by position, not by header name. A value that will not parse
            // throws, which ends the read and leaves the properties unset.
            var dataRow = new DataRow
            {
                Filename = filename,
                GpsEvent = uint.Parse(values[1]),
                GpsTime = values[2],
                WeeksSeconds = values[3],
                WeeksSecondsDateTime = GpsTime.ParseWeeksSeconds(values[3]),
                LineNumber = int.Parse(values[4]),
                NumberInLine = int.Parse(values[5]),
                Longitude = double.Parse(values[6], CultureInfo.InvariantCulture),
                Latitude = double.Parse(values[7], CultureInfo.InvariantCulture),
                Altitude = double.Parse(values[8])
            };

            if (!rows.ContainsKey(filename))
                rows[filename] = new List<DataRow>();
            rows[filename].Add(dataRow);

            // Uses the part after the colon of the raw week-seconds text, so "2190:345600.5" gives
            // 345600.5; text with no colon throws here.
            double weeksSeconds = double.Parse(dataRow.WeeksSeconds.Split(':')[1], CultureInfo.InvariantCulture);

            var timestamp = GpsTime.ParseTime(dataRow.GpsTime);

            var cameraSerialNo = "";

            allCaptures.Add(new CaptureInfo(dataRow.GpsTime, dataRow.GpsEvent, -1, -1, cameraSerialNo, weeksSeconds, timestamp, dataRow.Latitude, dataRow.Longitude, dataRow.Altitude, dataRow.Pitch, dataRow.Roll, dataRow.Yaw, ""));

        }

        DataRows = rows;

        AllCaptures = allCaptures;
    }

    internal class GpsTime
    {
        public DateTime Timestamp {get; set; }

        /// <summary>
        /// For "1:10.5", weeks are 1 and seconds "10", giving 604810 seconds after 6 January 1980,
        /// which is 13 January 1980 00:00:10. The fraction is dropped, and any text not in the form
        /// weeks:whole.fraction returns the default DateTime.
        /// </summary>
        public static DateTime ParseWeeksSeconds(string gpsTime)
        {
            var t = new GpsTime();

            // Split the string into weeks and seconds
            var parts = gpsTime.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[0], out var gpsWeeks))
            {
                var seconds = parts[1].Split('.');

                if (double.TryParse(seconds[0], out var gpsSeconds) && seconds.Length == 2)
                {
                    // Define the GPS epoch (January 6, 1980)
                    var gpsEpoch = new DateTime(1980, 1, 6);

                    // Calculate total time
                    t.Timestamp = gpsEpoch.AddSeconds((int)(gpsWeeks * 7 * 24 * 60 * 60 + gpsSeconds));
                }
            }

            return t.Timestamp;
        }

        /// <summary>
        /// Input must be exactly eight characters and contain a colon. For example "12:34:56"
        /// returns 1 January of year 1 at 12:34:56; bad text or out-of-range parts throw instead of
        /// returning a default.
        /// </summary>
        public static DateTime ParseTime(string time)
        {
            if (string.IsNullOrWhiteSpace(time))
            {
                throw new ArgumentException("Input string cannot be null or empty.", nameof(time));
            }

            // Check the format
            if (time.Length != 8 || !time.Contains(":"))
            {
                throw new FormatException("Invalid time format. Expected 'HH:mm:ss'.");
            }

            var parts = time.Split(':');

            // Parse each component
            if (!int.TryParse(parts[0], out int hh) || !int.TryParse(parts[1], out int mm) || !int.TryParse(parts[2], out int ss))
            {
                throw new FormatException("Invalid time format. Expected 'HH:mm:ss'.");
            }

            // Validate range for hours, minutes, and seconds
            if (hh < 0 || hh > 23 || mm < 0 || mm > 59 || ss < 0 || ss > 59)
            {
                throw new ArgumentOutOfRangeException("Time values must be between 0 and their respective maximums (hours: 0-23, minutes: 0-59, seconds: 0 - 59).");
            }

            // Assign date parts as needed
            int day = 1;        // Day is not provided, set to a default (1st of the month)
            int month = 1;      // Month is not provided, set to a default (January)
            int year = 1;       // Year is not provided, set to a default

            // Return the time
            return new DateTime(year, month, day, hh, mm, ss);
        }
    }

    /// <summary>
    /// Mutable value type holding one parsed data line as public fields.
    /// </summary>
    public struct DataRow
    {
        public string Filename;
        public uint GpsEvent;
        public string GpsTime;
        public string WeeksSeconds;
        public DateTime WeeksSecondsDateTime;
        public int LineNumber;
        public int NumberInLine;
        public double Longitude;
        public double Latitude;
        public double Altitude;
        public double Pitch;
        public double Yaw;
        public double Roll;
    }

    public void TraceDataRows()
    {
        Logger.LogInformation("ToDo!");
    }
}
