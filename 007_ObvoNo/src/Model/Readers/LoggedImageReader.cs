/*
 * Turns text logs of image captures into CaptureInfo records. Each log line holds an optional
 * prefix followed by a JSON object. ReadImageLog parses each kept line into a capture, fills
 * absent fields with defaults, and derives the capture time either from calendar fields or from
 * GPS week and seconds. One constructor reads a single log. Another reads a file listing many logs
 * and joins their captures in listed order. Both log the total read and ignored line counts and
 * store the result in AllCaptures, while ReadImageLog stays public for direct use.
 */
using DalveRix.Logging;
using Newtonsoft.Json.Linq;
using System.IO;

namespace ObvoNo.Model.Readers
{
    /// <summary>
    /// Lee todas las capturas de imagen desde un archivo .hwlog o desde un archivo que lista varios.
    /// </summary>
    public class LoggedImageReader
    {
        /// <summary>
        /// Assigned only by the two loading constructors. It stays null after the parameterless
        /// constructor, and after the list-file constructor when the list file does not exist.
        /// </summary>
        public List<CaptureInfo> AllCaptures { get; private set; }

        /// <summary>
        /// Loads nothing, so AllCaptures stays null; ReadImageLog can still be called on the
        /// instance directly.
        /// </summary>
        public LoggedImageReader()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggedImageReader"/> class.
        /// </summary>
        /// <param name="loggedImageFilePathsFile">Path to the file containing the list of HWLog files to read.</param>
        /// <param name="imageLogFilePaths">Outputs the paths of the image log files read.</param>
        public LoggedImageReader(string loggedImageFilePathsFile, out List<string> imageLogFilePaths)
        {
            // Created before the existence check so the out parameter is always assigned, and it
            // is empty when the list file is missing.
            imageLogFilePaths = new List<string>();
            if (File.Exists(loggedImageFilePathsFile))
            {
                StreamReader reader = new(loggedImageFilePathsFile);
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Blank lines and lines starting with 'x' are skipped. Any other line is
                    // logged from its third character on, or as an empty message when it is
                    // shorter than that.
                    if (line.Length > 0 && !line.StartsWith('x'))
                    {
                        Logger.LogInformation(line[Math.Min(2, line.Length)..]);
                        // The whole line is stored as the path later passed to ReadImageLog,
                        // including the leading characters left out of the log message.
                        imageLogFilePaths.Add(line);
                    }
                }
                // The list is fully read and closed before any log is opened, so the list file is
                // not held open while the logs are read.
                reader.Close();

                List<CaptureInfo> loadedCaptures = new();
                int readLines = 0;
                int ignoredLines = 0;
                // Logs are read in listed order and their captures appended in that order, so a
                // log listed twice contributes its captures twice. A missing log adds nothing and
                // does not stop the loop, because ReadImageLog logs and swallows file and
                // directory not found.
                foreach (string imageLogFilePath in imageLogFilePaths)
                {
                    (var captures, int read, int ignored) = ReadImageLog(imageLogFilePath);
                    if (captures != null && captures.Any())
                    {
                        loadedCaptures.AddRange(captures);
                    }
                    // Counts are summed over all files. Example: logs giving 3 read with 1 ignored
                    // and 2 read with 0 ignored produce totals of 5 read and 1 ignored.
                    readLines += read;
                    ignoredLines += ignored;
                }
                Logger.LogInformation($"ImageLog stats: Lines read = {readLines} ignored = {ignoredLines}");
                AllCaptures = loadedCaptures;
            }
        }

        /// <summary>
        /// Reads one log directly. Here AllCaptures is always assigned, and it is an empty list
        /// rather than null when the file or its directory is missing.
        /// </summary>
        public LoggedImageReader(string loggedImageFile)
        {
            int readLines = 0;
            int ignoredLines = 0;
            (List<CaptureInfo>? captures, int read, int ignored) = ReadImageLog(loggedImageFile);
            readLines += read;
            ignoredLines += ignored;

            Logger.LogInformation($"ImageLog stats: Lines read = {readLines} ignored = {ignoredLines}");
            AllCaptures = captures;
        }

        /// <summary>
        /// Reads an image log file from the specified path and returns a tuple containing the read capture information, the count of read lines, and the count of ignored lines.
        /// </summary>
        /// <param name="path">The path of the image log file to read.</param>
        /// <returns>A tuple containing the list of capture information read from the image log file, the count of read lines, and the count of ignored lines. 
        /// If the file or its directory is not found, the list of capture information will be empty and the count of read and ignored lines will be zero.</returns>
        public (List<CaptureInfo>, int, int) ReadImageLog(string path)
        {
            // This list is returned even after a caught exception, so callers get an empty list,
            // never null.
            List<CaptureInfo> loadedCaptures = new();
            int readLines = 0;
            int ignoredLines = 0;
            try
            {

                List<CaptureInfo> captures = new();

                using (StreamReader sr = new(path))
                {
                    string? line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Text before the first '{' becomes the prefix and everything from it on
                        // is parsed as JSON. A line with no '{' at all is counted as ignored.
                        int firstTokenIndex = line.IndexOf("{");
                        if (firstTokenIndex == -1)
                        {
                            ignoredLines++;
                            continue;
                        }
                        string prefix = line[..firstTokenIndex];
                        prefix = prefix.Trim();
                        string jsonPart = line[firstTokenIndex..];
                        // Malformed JSON makes Parse throw, and the catches below do not handle
                        // that exception. It therefore leaves this method and discards the
                        // captures already read from earlier lines of the file.
                        dynamic jsonParsed = Newtonsoft.Json.Linq.JObject.Parse(jsonPart);

                        // Every field uses the same pattern: a missing key gives null from the
                        // indexer, so the ?? default applies. A present value that cannot convert
                        // to the requested type throws instead.
                        int imageId = (jsonParsed["ImageID"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 0;
                        uint eventId = (jsonParsed["EventId"] as Newtonsoft.Json.Linq.JToken)?.Value<uint>() ?? 0;
                        string state = (jsonParsed["State"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "";

                        // Lines whose State is exactly "Bad" are dropped and counted neither as
                        // read nor as ignored. Example: a file with one line without '{', one Bad
                        // line and one good line reports 1 read and 1 ignored.
                        if (state != "Bad")
                        {
                            string rawPath = (jsonParsed["RawFilePath"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "";

                            dynamic? time = jsonParsed["Time"] as Newtonsoft.Json.Linq.JToken;
                            // Year starts at DateTime.MinValue.Year, which is 1. That value later
                            // marks the absence of a calendar date and selects the GPS-based time.
                            int year = DateTime.MinValue.Year;
                            int month = 1;
                            int day = 1;
                            int hour = 0;
                            int minute = 0;
                            int second = 0;
                            ushort gpsWeek = 0;
                            double timeSeconds = 0;
                            if (time != null)
                            {
                                year = (time["Year"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? DateTime.MinValue.Year;
                                month = (time["Month"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 1;
                                day = (time["Day"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 1;

                                hour = (time["GPSHours"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 0;
                                minute = (time["GPSMinutes"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 0;
                                // Whole seconds: a fractional value is truncated, not rounded up to 60.
                                second = (int)((time["GPSSeconds"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0);
                                gpsWeek = (time["GpsWeeks"] as Newtonsoft.Json.Linq.JToken)?.Value<ushort>() ?? 0;
                                timeSeconds = (time["GPSWeekSeconds"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                            }
                            // When Year is absent or 1, the date comes from GPS week and week
                            // seconds. Otherwise month is clamped to 1..12 and day to that month's
                            // length. Example: Year 2021, Month 2, Day 30 gives 28 February 2021,
                            // and Month 13 becomes December. Hour, minute and second are not
                            // clamped, so an out-of-range value, or a year outside DateTime's
                            // range, throws uncaught.
                            DateTime dateTime =
                                (year == 1)
                                ? ImageMetadataReader.DateTimeFromGPSWeekAndSeconds(gpsWeek, timeSeconds)
                                : new DateTime(year,
                                        Math.Clamp(month, 1, 12),
                                        Math.Clamp(day, 1, DateTime.DaysInMonth(year, Math.Clamp(month, 1, 12))),
                                        hour, minute, second); ;

                            // A missing serial defaults to "0". No camera index is read from the
                            // log, so null is always passed.
                            string? cameraSerialNo = (jsonParsed["CameraSerialNo"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "0";
                            int? cameraIndex = null;

                            dynamic? position = jsonParsed["Position"] as Newtonsoft.Json.Linq.JToken;

                            double latitude = 0;
                            double longitude = 0;
                            double altitude = 0;
                            double pitch = 0;
                            double roll = 0;
                            double yaw = 0;
                            if (position != null)
                            {
                                latitude = (position["Latitude"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                longitude = (position["Longitude"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                altitude = (position["Altitude"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                pitch = (position["Pitch"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                roll = (position["Roll"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                yaw = (position["Yaw"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                            }

                            // The raw week seconds, possibly 0, go to the constructor. The
                            // fallback derived from dateTime is applied only to the GPSWeekSeconds
                            // property below.
                            CaptureInfo capinfo = new CaptureInfo(prefix, eventId, imageId, cameraIndex, cameraSerialNo, timeSeconds, dateTime, latitude, longitude, altitude, pitch, roll, yaw, rawPath);

                            // Missing model defaults to "Unknown" and a missing collection index
                            // to 1; the motion and exposure values below default to 0.
                            capinfo.CameraModel = (jsonParsed["CameraModel"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                            capinfo.ImageCollectionIndex = (jsonParsed["ImageCollectionIndex"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 1;

                            capinfo.GroundSpeed = (jsonParsed["GroundSpeed"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                            capinfo.GroundTrack = (jsonParsed["GroundTrack"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                            capinfo.VerticalSpeed = (jsonParsed["VerticalSpeed"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;

                            capinfo.ShutterSpeed = (jsonParsed["ShutterSpeed"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                            capinfo.ISO = (jsonParsed["ISO"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 0;
                            capinfo.Aperture = (jsonParsed["Aperture"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;

                            capinfo.State = state;
                            // Each time field keeps the logged value unless it is 0, in which case
                            // it takes the value derived from dateTime. For a calendar date the
                            // hour, minute and second agree either way, because dateTime was built
                            // from them.
                            capinfo.GPSWeekSeconds = (timeSeconds != 0) ? timeSeconds : ImageMetadataReader.CalculateGPSWeekSeconds(dateTime);
                            capinfo.GPSWeek = (gpsWeek != 0) ? gpsWeek : ImageMetadataReader.CalculateGpsWeeks(dateTime);
                            capinfo.GPSHours = (hour != 0) ? hour : dateTime.Hour;
                            capinfo.GPSMinutes = (minute != 0) ? minute : dateTime.Minute;
                            capinfo.GPSSeconds = (second != 0) ? second : dateTime.Second;
                            // With a calendar date, day and month are stored as logged, before
                            // clamping, so they can differ from dateTime: Month 13 is stored as 13
                            // while dateTime falls in December. On the GPS path all three come
                            // from dateTime.
                            capinfo.Day = (year != 1) ? day : dateTime.Day;
                            capinfo.Month = (year != 1) ? month : dateTime.Month;
                            capinfo.Year = (year != 1) ? year : dateTime.Year;

                            dynamic? configuration = jsonParsed["CameraConfiguration"] as Newtonsoft.Json.Linq.JToken;
                            // Without a CameraConfiguration object, none of the configuration,
                            // hardware, field-of-view or sensor properties are assigned here.
                            if (configuration != null)
                            {
                                // The ?. chains let a configuration lacking HwCameraConfiguration,
                                // Fov or Sensor fall through to the defaults instead of throwing.
                                dynamic? hwCameraConfig = configuration["HwCameraConfiguration"] as Newtonsoft.Json.Linq.JToken;
                                dynamic? hwCameraFov = hwCameraConfig?["Fov"] as Newtonsoft.Json.Linq.JToken;
                                dynamic? hwCameraSensor = hwCameraConfig?["Sensor"] as Newtonsoft.Json.Linq.JToken;

                                capinfo.CameraConfigId = (configuration["Id"] as Newtonsoft.Json.Linq.JToken)?.Value<int>() ?? 0;
                                capinfo.CameraConfigName = (configuration["Name"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                                capinfo.CameraConfigPosition = (configuration["Position"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                                capinfo.CameraConfigColorType = (configuration["ColorType"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                                capinfo.CameraConfigOrientation = (configuration["Orientation"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";

                                // Missing mounting angles default to 1000000, not to 0 as the
                                // capture's own pitch, roll and yaw do.
                                capinfo.CameraConfigYaw = (configuration["Yaw"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 1000000;
                                capinfo.CameraConfigPitch = (configuration["Pitch"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 1000000;
                                capinfo.CameraConfigRoll = (configuration["Roll"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 1000000;

                                capinfo.HwCameraConfigCameraId = (hwCameraConfig?["CameraId"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                                capinfo.HwCameraConfigCameraModel = (hwCameraConfig?["CameraModel"] as Newtonsoft.Json.Linq.JToken)?.Value<string>() ?? "Unknown";
                                capinfo.HwCameraConfigOrientation = (hwCameraConfig?["Orientation"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 0;
                                capinfo.HwCameraConfigFocalLength = (hwCameraConfig?["FocalLength"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                capinfo.HwCameraConfigShutterSpeedBias = (hwCameraConfig?["ShutterSpeedBias"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 0;

                                capinfo.FovWidthDegree = (hwCameraFov?["WidthDegree"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                capinfo.FovHeightDegree = (hwCameraFov?["HeightDegree"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;
                                capinfo.FovDiagonalDegree = (hwCameraFov?["DiagonalDegree"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0;

                                capinfo.SensorPixelSizeUm = (hwCameraSensor?["PixelSizeUm"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0.0;
                                capinfo.SensorWidthMm = (hwCameraSensor?["WidthMm"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0.0;
                                capinfo.SensorHeightMm = (hwCameraSensor?["HeightMm"] as Newtonsoft.Json.Linq.JToken)?.Value<double>() ?? 0.0;
                                capinfo.SensorPixelsWidth = (hwCameraSensor?["PixelsWidth"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 0;
                                capinfo.SensorPixelsHeight = (hwCameraSensor?["PixelsHeight"] as Newtonsoft.Json.Linq.JToken)?.Value<long>() ?? 0;
                            }

                            captures.Add(capinfo);
                            // readLines counts only captures actually added, not every parsed
                            // line.
                            readLines += 1;
                        }
                    }
                }

                if (captures != null && captures.Any())
                {
                    loadedCaptures.AddRange(captures);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                // Both exceptions arise when the StreamReader is opened, before any line is read.
                // The method then only logs the message and returns an empty list with zero
                // counts.
                Logger.LogInformation("Directory not found: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Logger.LogInformation("File not found: " + e.Message);
            }

            return (loadedCaptures, readLines, ignoredLines);
        }
    }
}
