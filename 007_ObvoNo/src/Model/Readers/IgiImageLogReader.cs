/*
 * Turns image event log files into a list of CaptureInfo records, one per data row. ReadLogFiles
 * asks IgiEoLogProjectValidator for the file order, reads each file with ReadLogFile, and sorts
 * the combined rows by EventId. ReadLogFile first pulls boresight offsets from the same file with
 * ExtractBoresightAlignment. It then walks the lines, skipping header text until a marker, a
 * quoted column-name line or a parsable data row. Each data row is parsed into time, position and
 * boresight-corrected attitude. Column positions live in the instance field _columnNo, which
 * ReadLogFile rebuilds per file and GetString and IsPresent read, while the static _uniqueImageId
 * numbers rows across every file and reader.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using VelvaTo.CameraSystem;

using DalveRix;
using DalveRix.Logging;


using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Readers
{
    /// <summary>
    /// Calls that overlap on one instance would share _columnNo, because ReadLogFile replaces it
    /// and the helpers read it.
    /// </summary>
    public class IgiImageLogReader
    {
        /// <summary>
        /// Every use goes through ?., so when this is null the messages are dropped and parsing
        /// carries on.
        /// </summary>
        private ProjectLog? _projectLog;
        /// <summary>
        /// Source tag attached to every project log entry this class writes.
        /// </summary>
        private const string _projectSrc = "ImageLogReader";

        // Static regex for splitting the line
        private static readonly Regex Splitter = new Regex(@"(?:\s*[,\t;]\s*| +)", RegexOptions.Compiled);
        /// <summary>
        /// Has no initial value, so it stays null until ReadLogFiles completes once; each later
        /// call replaces it.
        /// </summary>
        public List<CaptureInfo> AllCaptures { get; private set; }

        /// <summary>
        /// Incremented for each row that yields a line number and number in line; the new value
        /// becomes that capture's EventId and ImageId.
        /// </summary>
        private static int _uniqueImageId = 0;

        /// <summary>
        /// Maps a column name to its zero-based field index; -1 marks a column the file does not
        /// have. ReadLogFile replaces it at the start of every file.
        /// </summary>
        private Dictionary<string, int> _columnNo = new Dictionary<string, int>();

        public IgiImageLogReader(ProjectLog projectLog)
        {
            _projectLog = projectLog;

            // _uniqueImageId is static, so every reader shares it and constructing any reader
            // restarts it at 0; the image ids it gives are unique only since the last
            // construction.
            _uniqueImageId = 0;
        }

        /// <summary>
        /// A file that throws is logged and skipped, and the others are still read. OrderBy is
        /// stable, so rows with equal EventIds keep file order. For example, rows without line info
        /// in files A and B both get 1, 2, …, giving A1, B1, A2, B2.
        /// </summary>
        public List<CaptureInfo> ReadLogFiles(List<string> paths, ImageLogFormat format)
        {
            // Gives the distinct project names for logging and the file paths in the order they
            // are read.
            var c = IgiEoLogProjectValidator.ClassifyFilesForMultipleProjects(paths);
            var labelledProjects = c.uniqueProjects;
            var orderedFilePaths = c.orderedFilePaths;

            if (labelledProjects.Count > 0)
            {
                foreach (var l in labelledProjects)
                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"Project Name: {l}"));
            }
            else
                _projectLog?.Add(LogEntry.Information(_projectSrc, $"No project names found"));

            // When the classifier finds no file with a project name, every path is read.
            // Otherwise only the files with a project name are read, grouped by project.
            if (orderedFilePaths.Count == 0)
                foreach (var l in paths)
                    orderedFilePaths.Add(l);


            var listAllCaptures = new List<CaptureInfo>();
            foreach (var path in orderedFilePaths)
            {
                try
                {

                    // Any int, double, UInt32 or DateTime parse failure in a row throws out of
                    // ReadLogFile and lands in the catch below.
                    List<CaptureInfo> cInfo = ReadLogFile(path, format);

                    // Rows are added only after the whole file returns, so a throw partway through
                    // discards every row of that file, including those already parsed.
                    listAllCaptures.AddRange(cInfo);
                }
                catch (Exception ex)
                {
                    // Written both to the project log and to the general Logger.
                    _projectLog?.Add(LogEntry.Error(_projectSrc, $"Error reading file '{path}'", ex.Message));
                    Logger.LogError($"Error reading file '{path}': {ex.Message}");
                }
            }

            AllCaptures = listAllCaptures.OrderBy(c => c.EventId).ToList();

            return AllCaptures;
        }

        /// <summary>
        /// Returns the empty string when the name is unknown, mapped to -1, or beyond the end of
        /// this row. A caller that passes that to a Parse method gets a FormatException.
        /// </summary>
        private string GetString(List<string> fields, string fieldName)
        {
            if (_columnNo.ContainsKey(fieldName))
            {
                var i = _columnNo[fieldName];
                if (i >= 0 && i < fields.Count) return fields[i];
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same index test as GetString. A column the header listed still counts as absent
        /// for a row too short to reach it.
        /// </summary>
        private bool IsPresent(List<string> fields, string fieldName)
        {
            if (_columnNo.ContainsKey(fieldName))
            {
                var i = _columnNo[fieldName];
                if (i >= 0 && i < fields.Count) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns this file's captures in file order. The required-column check runs on the first
        /// data row, so a file that fails it returns an empty list instead of throwing.
        /// </summary>
        private List<CaptureInfo> ReadLogFile(string filePath, ImageLogFormat format)
        {
            var captures = new List<CaptureInfo>();

            // Read the HEAD
            bool head = true;
            // Minimum field count a data row needs. It is reset to the header's field count when a
            // quoted header is read. With no format and no header it stays 0, so the short-row
            // check below never rejects a row.
            int numCols = format?.Columns?.Count ?? 0;

            // Starts at -1 and prevUtc starts at MinValue, so the first data row always counts as
            // the start of a flight line.
            int prevLineNo = -1;
            // Declared outside the loop, so a row without line info keeps the number in line of
            // the last row that had one, or 0.
            int noInLine = 0;
            // Counts images within the current flight line. It is used only when the file's line
            // number is 0.
            int cntImage = 0;
            // Per-file sequence, starting at 1, that becomes EventId for rows without line info.
            uint cntEvent = 0;
            bool lineWarningPosted = false;       // only log once, per file

            DateTime prevUtc = DateTime.MinValue;

            // boresight alignment of the sensor
            var (ixRoll, ixPitch, ixYaw) = ExtractBoresightAlignment(filePath);

            int lineNo = 0;

            // Stays true until the first data row has run the one-time checks on filename, week
            // column and required columns.
            bool warnedWeek = true;

            // Default layout used when the format gives no columns. A quoted header can only map
            // names that are already keys here.
            _columnNo = new Dictionary<string, int>
            {
                { "FileName", 0 }, //0
                { "LineNo_PhotoId", 1 }, //1
                { "LineNo", 2 },
                { "NoInLine", 3 },
                { "Altitude", 4 },
                { "WeekNo", 5 }, //5
                { "WeekSeconds", 6 }, //6
                { "Time", 7 }, //7
                { "Roll", 11 },
                { "Pitch", 12 },
                { "Yaw", 13 },
                { "Latitude", 14 },
                { "Longitude", 15 }
            };

            if ((format != null) && (format.Columns != null) && (format.Columns.Count > 0))
            {
                // A copy, so the header remapping and WeekNo shift below hold for this file only
                // and later files read with the same format start from its columns again.
                _columnNo = new Dictionary<string, int>(format.Columns);
                _projectLog?.Add(LogEntry.Information(_projectSrc, "Using provided format"));
            }
            else
            {
                _projectLog?.Add(LogEntry.Information(_projectSrc, "Using default format"));
            }

            // ReadLines streams the file lazily; with the boresight scan, each file is read twice.
            foreach (var rawLine in File.ReadLines(filePath))
            {
                // Counts every physical line, skipped ones included, so the numbers in log
                // messages match the file.
                lineNo = lineNo + 1;

                // Skip empty lines or comment lines
                if (string.IsNullOrWhiteSpace(rawLine)) continue;
                // Leading whitespace is allowed before the # or * that marks a comment.
                if (rawLine.TrimStart().StartsWith('#') || rawLine.TrimStart().StartsWith('*')) continue;
                // The match is case-sensitive and made on the untrimmed line.
                if (rawLine.StartsWith("Item")) continue; // Skip non-data lines

                // Split on comma, semicolon, tab, or space
                var fields = ParseLine(rawLine);

                string strProjName = "";
                // The name is taken from the second field only, so "Project: My Site" logs "My".
                // The line then goes on through the checks below like any other header line.
                if (head && rawLine.StartsWith("Project:", StringComparison.OrdinalIgnoreCase) && fields.Count > 1)
                {
                    strProjName = fields[1];
                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"[{lineNo}]: ProjectName: {strProjName}"));
                }

                if (head && (fields == null || fields.Count == 0)) continue;

                // are we still in HEAD?
                if (head && rawLine.StartsWith("Output of event data", StringComparison.OrdinalIgnoreCase))
                {
                    // The marker line itself is consumed here and is never parsed as data.
                    head = false;
                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"[{lineNo}]: End of header"));
                }
                else if (fields[0].StartsWith('"') && fields[0].EndsWith('"'))
                {
                    // Stringbased headers?
                    if ((format == null) || format.ReadFromHeadLine)
                    {

                        // Every index is cleared first, so any column the header does not name,
                        // defaults included, counts as absent. numCols counts every header field,
                        // skipped and unknown ones too, so rows must be at least that wide.
                        numCols = 0;
                        foreach (var key in _columnNo.Keys)
                            _columnNo[key] = -1;

                        // Quotes are removed before splitting, so "\"FileName\",\"LineNo\"" yields
                        // FileName and LineNo. If a name repeats, its later position wins.
                        fields = ParseLine(rawLine.Replace("\"", ""));

                        for (int i = 0; i < fields.Count; i++)
                        {
                            if (_columnNo.ContainsKey(fields[i]))
                            {
                                _columnNo[fields[i]] = i;
                                _projectLog?.Add(LogEntry.Information(_projectSrc, $"Column {i}: name: {fields[i]}"));

                            }
                            else if (fields[i] == "-" || fields[i] == "NotUsed")
                                _projectLog?.Add(LogEntry.Information(_projectSrc, $"Column {i}: name: {fields[i]} (skipped)"));
                            else
                                _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Unknown column name: {fields[i]}"));
                            numCols++;
                        }
                    }
                    else
                        _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Headline is present, but will be ignored due to the format"));

                    // The quoted-field test does not depend on head. Any later line whose first
                    // field is quoted is therefore also treated as a column-name line. When the
                    // format says to ignore it, the format's indices stay.
                    head = false;

                } // provide default header?
                else
                {
                    if (head)
                    {
                        // Without a marker or header line, the first row with more than 9 fields
                        // whose Latitude and Longitude parse as numbers ends the header. That row
                        // is then processed as data. This TryParse uses the current culture,
                        // unlike the invariant parses below.
                        if ((fields.Count > 9) &&
                            (double.TryParse(GetString(fields, "Latitude"), out _)) &&
                            (double.TryParse(GetString(fields, "Longitude"), out _))
                            )
                            head = false;

                        else continue;
                    }

                    if (rawLine.StartsWith("File will contain")) continue;


                    // Rows with fewer than 5 fields are skipped without a log entry.
                    if ((fields == null) || (fields.Count < 5))
                        continue;

                    // Short rows are logged and skipped, while wider rows only get a warning and
                    // are still read. The count shown in the message is the number of mapped
                    // names, which can differ from numCols.
                    if (fields.Count < numCols)
                    {
                        _projectLog?.Add(LogEntry.Error(_projectSrc, $"Line {lineNo}: Number of columns ({fields.Count}) does not match format ({_columnNo.Count} columns)"));
                        continue;
                    }

                    else if (fields.Count > numCols)
                        _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Line {lineNo}: Number of columns ({fields.Count}) does not match format ({_columnNo.Count} columns)"));

                    string rawEventId = "";
                    if (warnedWeek == true)
                    {
                        string imageName = GetString(fields, "FileName");
                        // Only a warning; the row is still read.
                        if (!imageName.ToLower().Contains(".iiq"))
                            _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Line {lineNo}: The filename does not contain .iiq",
                                $"FileName: {imageName}\n.iiq is silently added, but might be required in the future"));

                        if (IsPresent(fields, "WeekNo"))
                        {
                            // A WeekNo value containing '.' is taken as a seconds value, meaning
                            // the file has no week column and later columns sit one place left.
                            // With the defaults, WeekNo 5 becomes -1, WeekSeconds 6→5, Time 7→6
                            // and Roll 11→10. The decision rests on the first data row and lasts
                            // for this file only.
                            if (GetString(fields, "WeekNo").Contains('.'))
                            {
                                // all parameters moved -1
                                int ix = _columnNo["WeekNo"];

                                _columnNo["WeekNo"] = -1;

                                foreach (var param in _columnNo.Keys)
                                {
                                    if (_columnNo[param] > ix)
                                        _columnNo[param] -= 1;
                                }
                                
                                _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Week column is absent"));
                            }

                        }
                        else
                        {
                            _projectLog?.Add(LogEntry.Warning(_projectSrc, $"Week column is absent"));
                        }

                        // WeekNo, Time, FileName and the line columns are not required here, since
                        // the time can come from either WeekNo with WeekSeconds or Time.
                        List<string> needParams = new List<string>();
                        needParams.Add("Altitude");
                        needParams.Add("WeekSeconds");
                        needParams.Add("Roll");
                        needParams.Add("Pitch");
                        needParams.Add("Yaw");
                        needParams.Add("Latitude");
                        needParams.Add("Longitude");

                        {
                            bool passed = true;
                            foreach (var key in needParams)
                            {
                                // A name missing from the map counts as absent, the same as -1.
                                if (!_columnNo.ContainsKey(key) || (_columnNo[key] == -1))
                                {
                                    _projectLog?.Add(LogEntry.Error(_projectSrc, $"{key} column is absent"));
                                    passed = false;
                                }
                                else
                                    _projectLog?.Add(LogEntry.Information(_projectSrc, $"{key} column detected"));
                            }
                            if (!passed)
                            {
                                Logger.LogWarning($"Could not find all required columns in EO file");
                                _projectLog?.Add(LogEntry.Error(_projectSrc, $"Could not find all required columns in EO file"));
                                // No capture has been added yet, so the file yields an empty list.
                                // Because nothing is thrown, ReadLogFiles logs no file error and
                                // goes on to the next file.
                                return captures;
                            }
                        }

                        warnedWeek = false;
                    }

                    // Map fields
                    rawEventId = Path.GetFileNameWithoutExtension(GetString(fields, "FileName"));

                    // The raw event id is the FileName field without directory or extension, so
                    // "img_0012.iiq" gives "img_0012".
                    var gotLineAndNumber = false;
                    int igiLineNumber = -1;
                    int igiNumberInLine = -1;
                    string posLetter = "";

                    // In both branches igiNumberInLine takes the shared running counter, not the
                    // file's number in line. The file's value goes to noInLine, which becomes
                    // IgiNumberInLine.
                    if (IsPresent(fields, "LineNo") && IsPresent(fields, "NoInLine"))
                    {
                        // Both values must be integers; a non-numeric value throws and the whole
                        // file is dropped.
                        igiLineNumber = int.Parse(GetString(fields, "LineNo"));
                        noInLine = int.Parse(GetString(fields, "NoInLine"));
                        igiNumberInLine = ++_uniqueImageId;

                        _projectLog?.Add(LogEntry.Information(_projectSrc, "LineNo & NoInLine present", $"LineNo={igiLineNumber}\nNoInLine={igiNumberInLine}"));

                        gotLineAndNumber = true;
                    }
                    else if (IsPresent(fields, "LineNo_PhotoId"))
                    {
                        var photoId = GetString(fields, "LineNo_PhotoId");
                        ParseEventId(photoId);

                        var words = photoId.Split('_');
                        if (words.Length > 1)
                        {
                            igiLineNumber = int.Parse(words[0]);
                            noInLine = int.Parse(words[1]);
                            igiNumberInLine = ++_uniqueImageId;
                            posLetter = words.Length > 2 ? words[2] : "";
                            _projectLog?.Add(LogEntry.Information(_projectSrc, "LineNo_PhotoId present", $"LineNo={igiLineNumber}\nNoInLine={igiNumberInLine}"));

                            gotLineAndNumber = true;
                        }

                        // When FileName gave nothing, the whole photo id is used as the raw event
                        // id.
                        if (string.IsNullOrEmpty(rawEventId))
                            rawEventId = photoId;
                    }
                        
                    if (!gotLineAndNumber)
                    {
                        // Logged at most once per file, however many rows lack line info.
                        if (!lineWarningPosted)
                        {
                            lineWarningPosted = true;
                            _projectLog?.Add(LogEntry.Information(_projectSrc, "No line and position in line found", "iX Process will create flight plan"));
                        }
                    }

                    // Altitude is required and parsed with the invariant culture, so "123.4" is
                    // read with '.' as the decimal point.
                    var altitude = double.Parse(GetString(fields, "Altitude"), CultureInfo.InvariantCulture);

                    // Stays 0 when there is no week column, which sends the row to the Time
                    // fallback below.
                    UInt32 gpsWeek = 0;

                    if (IsPresent(fields, "WeekNo"))
                    {
                        gpsWeek = UInt32.Parse(GetString(fields, "WeekNo"));
                    }

                    // WeekSeconds is required even when Time is used, since its whole days are
                    // added in that path.
                    var wkS = GetString(fields, "WeekSeconds");
                    double gpsWeekSec = double.Parse(wkS, CultureInfo.InvariantCulture);
                    decimal fkP = decimal.Parse(wkS, CultureInfo.InvariantCulture);

                    var utcDateTime = DateTime.Now;

                    // Reached when the week column is absent or holds 0.
                    if (gpsWeek == 0)
                    {
                        if (IsPresent(fields, "Time"))
                        {
                            // A time-only value takes the current date when parsed. Whole days of
                            // WeekSeconds are then added: 200000 s / 86400 = 2.31, so 2 days are
                            // added.
                            utcDateTime = DateTime.Parse(GetString(fields, "Time"), CultureInfo.InvariantCulture);
                            _projectLog?.Add(LogEntry.Warning(_projectSrc, $"[{lineNo}]: cannot determine UTC date",
                                "Week/WeekSeconds is not specified, only Time"));
                        }
                        else
                        {
                            _projectLog?.Add(LogEntry.Error(_projectSrc, $"[{lineNo}]: cannot determine UTC time",
                                "Neither Week/WeekSeconds nor Time can be found"));
                            // A row with neither week nor Time gives no capture.
                            continue;
                        }

                        int dayOffset = (int)(gpsWeekSec / 86400);
                        utcDateTime += TimeSpan.FromDays(dayOffset);
                    }
                    else
                        utcDateTime = gpsWeek.FromGpsWeeksAndSeconds(gpsWeekSec);

                    // Going back in time, or a gap of more than 150 s, starts a new flight line.
                    // For example, 10:00:00 then 10:03:00 gives delta 180, which counts as a new
                    // line.
                    var delta = (utcDateTime - prevUtc).TotalSeconds;
                    bool newLine = (delta < 0) || (delta > 150);

                    if ((igiLineNumber != prevLineNo) || newLine)
                    {
                        Logger.LogDebug($"line {igiLineNumber} prev line {prevLineNo} {newLine}");
                        prevLineNo = igiLineNumber;
                        // Together with the increment below, the row that starts a line leaves
                        // cntImage at 2 and the next row at 3.
                        cntImage = 1;
                    }

                    prevUtc = utcDateTime;
                    cntImage++;

                    // ---- Attitude parsing ----
                    var roll = double.Parse(GetString(fields, "Roll"), CultureInfo.InvariantCulture);
                    // Boresight offsets are subtracted: a logged roll of 1.20 with a boresight
                    // roll of 0.05 gives 1.15.
                    roll -= ixRoll;
                    var pitch = double.Parse(GetString(fields, "Pitch"), CultureInfo.InvariantCulture);
                    pitch -= ixPitch;

                    var yaw = double.Parse(GetString(fields, "Yaw"), CultureInfo.InvariantCulture);
                    yaw -= ixYaw;

                    var lat = double.Parse(GetString(fields, "Latitude"), CultureInfo.InvariantCulture);
                    var lon = double.Parse(GetString(fields, "Longitude"), CultureInfo.InvariantCulture);

                    // Only a line number of exactly 0 is replaced by the image counter; rows
                    // without line info keep -1.
                    if (igiLineNumber == 0)
                        igiLineNumber = cntImage;

                    var header = $"[{lineNo}]: Event detected";
                    var body = $"IIQ: {rawEventId}\r\n";
                    // Numbers are added to the header when either one is known; -1 means unknown.
                    if ((igiLineNumber != -1) || (igiNumberInLine != -1))
                    {
                        header += $" {igiLineNumber}:{igiNumberInLine}";
                        body += $"Line: {igiLineNumber}\r\n" +
                                $"NoInLine: {igiNumberInLine}\r\n";
                    }
                    else
                    {
                        body += "Line: -\r\nNoInLine: -\r\n";
                    }
                    // Numbers use fixed decimals with the current culture, while Alt keeps the
                    // default formatting.
                    body +=
                            $"PosLetter: {posLetter}\r\n" +
                            $"Lat: {lat.ToString("F6")}\r\n" +
                            $"Lon: {lon.ToString("F6")}\r\n" +
                            $"Alt: {altitude}\r\n" +
                            $"Pitch: {pitch.ToString("F4")}\r\n" +
                            $"Roll: {roll.ToString("F4")}\r\n" +
                            $"Yaw: {yaw.ToString("F4")}\r\n" +
                            $"Date: {utcDateTime:G}\r\n" +
                            $"Weeks: {gpsWeek}\r\n" +
                            $"WeekSec: {gpsWeekSec.ToString("F7")}\r\n"
                    ;


                    _projectLog?.Add(LogEntry.Information(_projectSrc, header, body));

                    // Add to list of captures
                    var capture = new CaptureInfo(
                        logEntryTime: utcDateTime.ToString("HH:mm:ss.fff"),
                        eventId: (uint)igiNumberInLine,
                        imageId: igiNumberInLine,
                        cameraId: null,
                        cameraSerialNo: "",
                        gpsWeekSeconds: gpsWeekSec,
                        dateTime: utcDateTime,
                        latitude: lat,
                        longitude: lon,
                        altitude: altitude,
                        pitch: pitch,
                        roll: roll,
                        yaw: yaw
                    );

                    // For rows without line info igiNumberInLine is -1, so ImageId stays -1 and
                    // EventId is replaced by cntEvent below.
                    capture.RawFilePath = filePath;
                    capture.IgiRawEventId = rawEventId;
                    capture.IgiLineNumber = igiLineNumber;
                    // The file's own number in line, unlike the shared counter used for EventId
                    // and ImageId.
                    capture.IgiNumberInLine = noInLine;
                    // Set as the logged-image reader sets them for its captures: each row is a
                    // taken image (Good), the camera model the file does not give is "Unknown",
                    // and the GPS week, time of day and calendar date are those of the capture.
                    capture.State = "Good";
                    capture.CameraModel = "Unknown";
                    capture.GPSWeek = (ushort)gpsWeek;
                    capture.GPSHours = utcDateTime.Hour;
                    capture.GPSMinutes = utcDateTime.Minute;
                    capture.GPSSeconds = utcDateTime.Second;
                    capture.Day = utcDateTime.Day;
                    capture.Month = utcDateTime.Month;
                    capture.Year = utcDateTime.Year;


                    // old format had no positionLetter...
                    capture.CameraPositionLetter = posLetter != "" ? posLetter : "C";
                    // The letter comes only from LineNo_PhotoId. An empty letter shows as "C" and
                    // maps to None, the same as an explicit 'C'.
                    capture.CameraOrientationType = GetCameraOrientation(posLetter);


                    // Numbered 1, 2, … within this file, so these ids repeat across files.
                    if (!gotLineAndNumber)
                        capture.EventId = ++cntEvent;

                    captures.Add(capture);
                }
            }
            return captures;
        }

        /// <summary>
        /// Reads the header lines of a file at the specified path and searches for a line matching the
        /// pattern "Project: value". Returns the value if found; otherwise, returns null.
        /// </summary>
        /// <remarks>If maxHeaderLines is greater than 0, the search is limited to that many lines; otherwise it ends
        /// at the first blank line. The method is case-insensitive when matching the key. Leading and trailing
        /// whitespace in the value is trimmed.</remarks>
        /// <param name="path">The path to the file to read. Must not be null, empty, or consist only of white-space characters.</param>
        /// <param name="maxHeaderLines">The maximum number of header lines to check. If 0, the search continues until the first blank line.</param>
        /// <returns>The value of the first line that matches the pattern "Project: value"; otherwise, null if no such line is
        /// found.</returns>
        public static string? GetProjectValue(string path, int maxHeaderLines = 0)
        {
            // With maxHeaderLines 0, a blank first line ends the search at once and returns null.
            if (!File.Exists(path))
            {
                Logger.LogError($"File not found.", path);
                return null;
            }

            // Matches only at the start of a line, ignoring case, and is built anew on each call.
            Regex projectRegex = new Regex(@"^Project:\s*(.+)$", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(path))
            {
                int count = 0;

                while (!reader.EndOfStream)
                {
                    var ln = reader.ReadLine() ?? string.Empty;

                    if ((maxHeaderLines == 0) && string.IsNullOrWhiteSpace(ln))
                        break; // End of header

                    count++;

                    if ((maxHeaderLines > 0) && (count > maxHeaderLines))
                        break; // Only check the first maxHeaderLines lines

                    Match m = projectRegex.Match(ln);
                    if (m.Success)
                    {
                        // ".+" needs one character after the colon, so "Project:" alone gives no
                        // match. "Project:" followed only by spaces matches one space and returns
                        // the empty string after trimming.
                        return m.Groups[1].Value.Trim();
                    }
                }

                return null;
            }
        }

        // Split a line into its fields
        public static List<string> ParseLine(string line)
        {
            // Trimming first stops leading spaces from giving an empty first field. A separator is
            // a comma, tab or semicolon with any whitespace around it, or a run of spaces. "a, b
            // c" gives a, b, c, while "a,,b" gives a, an empty field, and b.
            return Splitter.Split(line.Trim()).ToList();
        }

        // Parse the digits of a text to uint
        private static uint ParseEventId(string text)
        {

            // All digits are joined together, so "12_34" gives 1234. A result above uint.MaxValue
            // gives 0, as no digits do.
            var digitsOnly = new string(Array.FindAll(text.ToCharArray(), char.IsDigit));
            if (!string.IsNullOrWhiteSpace(digitsOnly) && uint.TryParse(digitsOnly, out uint eventId))
                return eventId;

            return 0;
        }

        // Parse a double, logging failures
        private static double TryParseDouble(string text, string name, string filePath)
        {
            // NumberStyles.Any with the invariant culture allows signs, exponents, thousands
            // separators and currency symbols. Any failure, including an empty string, is logged
            // and gives 0, which means no correction on that axis.
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
            {
                Logger.LogError($"Failed to extract {name} value", filePath);
                return 0;
            }
            return value;
        }

        public static CameraOrientationType GetCameraOrientation(string orientationChar)
        {
            // Accepts exactly one non-blank character, matched without regard to case. Longer or
            // blank text gives None.
            if (string.IsNullOrWhiteSpace(orientationChar) || (orientationChar.Length > 1))
                return CameraOrientationType.None;

            // 'C' maps to None, the same as a blank letter; any letter not listed gives Other.
            return Array.ConvertAll(new char[] { orientationChar[0] }, char.ToUpperInvariant)[0] switch
            {
                'F' => CameraOrientationType.Nadiral,
                'B' => CameraOrientationType.AftNadiral,
                'L' => CameraOrientationType.Left,
                'R' => CameraOrientationType.Right,
                'C' => CameraOrientationType.None,
                _ => CameraOrientationType.Other  // Any other character.
            };
        }

        private static (double Roll, double Pitch, double Yaw) ExtractBoresightAlignment(string filePath)
        {
            // The file is scanned from the start, and any line beginning with Roll, Pitch or Yaw
            // overwrites the earlier value. The scan stops at the first other line once all three
            // are set, or else reads the whole file.
            string ixRoll = "";
            string ixPitch = "";
            string ixYaw = "";

            // Attempt to read mounting parameters from the .igi file
            foreach (var line in File.ReadLines(filePath))
            {
                if (line.StartsWith("Roll", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the keyword is cut off; a colon and spaces are stripped below. "Roll:
                    // -0.0123 deg" becomes "-0.0123 deg" before matching.
                    ixRoll = line[4..].Trim();
                }
                else if (line.StartsWith("Pitch", StringComparison.OrdinalIgnoreCase))
                {
                    ixPitch = line[5..].Trim();
                }
                else if (line.StartsWith("Yaw", StringComparison.OrdinalIgnoreCase))
                {
                    ixYaw = line[3..].Trim();
                }
                else if ((ixRoll != "") && (ixPitch != "") && (ixYaw != ""))
                {
                    break;
                }
            }


            // The pattern needs a decimal point and is not anchored, so the first number of the
            // form 1.0 anywhere in the text is used. "Roll: 1" does not match.
            var m_roll = System.Text.RegularExpressions.Regex.Match(ixRoll.TrimStart(new[] { ':', ' ' }), @"\s*([+-]?\d+\.\d+)");
            var m_pitch = System.Text.RegularExpressions.Regex.Match(ixPitch.TrimStart(new[] { ':', ' ' }), @"\s*([+-]?\d+\.\d+)");
            var m_yaw = System.Text.RegularExpressions.Regex.Match(ixYaw.TrimStart(new[] { ':', ' ' }), @"\s*([+-]?\d+\.\d+)");

            // A value that was never found, or did not match, is empty here. It is then logged as
            // a failure and becomes 0.
            var parsedRoll = TryParseDouble(m_roll.Value, "Boresight Roll", filePath);
            var parsedPitch = TryParseDouble(m_pitch.Value, "Boresight Pitch", filePath);
            var parsedYaw = TryParseDouble(m_yaw.Value, "Boresight Yaw", filePath);

            return (parsedRoll, parsedPitch, parsedYaw);
        }
    }
}
