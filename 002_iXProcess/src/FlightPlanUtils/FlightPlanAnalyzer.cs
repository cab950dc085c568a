/*
 * Builds an in-memory flight plan of lines and capture points and compares it with the images
 * logged in a project's mission executions. The plan comes either from a JSON plan file or from
 * two map tables, one of flight lines and one of image centres. The constructor reads the plan
 * and, for image projects, renumbers plan lines by matching their end points to logged image
 * positions. FindMissingImages then turns FlightLines into a tree of PlannedFlightItem nodes
 * (line, capture point, camera position), counts good, bad and missed logged images into it, and
 * fills the totals and three line lists that the read-only properties expose. Those counters and
 * lists are only meaningful after FindMissingImages has run, and each call resets them first
 * through ClearData.
 */
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using SolviZa;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.Logging;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1WindowsFoundation;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiMessageBox;
using VelvaTo.Utils;

namespace iXProcess.FlightPlanUtils;

internal class FlightPlanAnalyzer
{
    /// <summary>
    /// Sentinel values shared by the readers: cUnknown (-1) marks an unset capture count or speed,
    /// and also a flight line that CorrectFlightPlan could not match; the two strings mark "no
    /// camera system seen yet" and "lines disagree".
    /// </summary>
    public static class Constants
    {
        public const int cUnknown = -1;
        public const string cUnknownCameraSystem = "";
        public const string cErrorInCameraSystem = "Error";
    }

    public class FlightLine
    {
        /// <summary>
        /// ExpectedCaptures and MaxSpeed start at -1, so a line whose NRIMAGES or SPEED field is
        /// absent can be told apart; FindMissingImages creates no capture points for such a line
        /// because its loop runs from 1 to ExpectedCaptures.
        /// </summary>
        public FlightLine()
        {
            ID                  = FlightLineId.Default;
            ExpectedCaptures    = Constants.cUnknown;
            MaxSpeed            = Constants.cUnknown;
        }

        public FlightLineId                 ID                  { get; set; }

        public int                          UniqueID            { get; set; }

        /// <summary>
        /// Holds just the two end captures (lowest and highest NumInLine) when read from JSON, but
        /// every polyline vertex when read from the map; CorrectFlightPlan uses the first and last
        /// entries, and Dump measures only lines with exactly two.
        /// </summary>
        public List<Position>               LinePoints          { get; set; } = new List<Position>();

        public int                          ExpectedCaptures    { get; set; }

        public double                       Height              { get; set; }

        public double                       MaxSpeed            { get; set; }

        public double                       GSDMin              { get; set; }

        public double                       GSDMax              { get; set; }

        public double                       GSD                 { get; set; }
    }

    public class CapturePoint
    {
        /// <summary>
        /// The callers pass the current CapturePoints count as index, so Index is a running
        /// position across all lines, not a position within one line.
        /// </summary>
        public CapturePoint(int index, Position position)
        {
            Index       = index;
            Position   = position;
        }

        public int                        Index               { get; }

        public Position                    Position            { get; private set; }

        public double                     Altitude            { get; set; }

        public int                        NumInLine           { get; set; }

        public int                        LineId              { get; set; }

        /// <summary>
        /// Expected Ground Sampling Distance Min in m
        /// </summary>
        public double                     GSDMin              { get; set; }

        public double                     GSDMax              { get; set; }

        public double                     GSD                 { get; set; }

        /// <summary>
        /// Distance to next image within this flightline
        /// </summary>
        public double                     DistanceToNext      { get; set; }

        /// <summary>
        /// Used by Dump to report how far each capture lies from its line's start and end points.
        /// </summary>
        public double GetDistance(Position otherPosition)
        {
            return MathExtended.FindDistanceBetweenPositions(Position, otherPosition);
        }
    }

    // Summary: Uses Flightline table and Image Center table to show the flight plan and analyze it
    public FlightPlanAnalyzer(MapSource flightMap, MapSource captureMap, ProjectManager projectManager, bool ixdeVikJsonExists, string? pathToJson)
    {
        // JSON is used only when the caller reports it exists and supplies a path; otherwise lines
        // are read before points, because ReadPoints reuses the culture set by ReadLines and logs
        // its capture count against the line totals.
        if (ixdeVikJsonExists && (pathToJson is not null))
        {
            ReadJsonFlightPlan(pathToJson);
        }
        else
        {
            ReadLines(flightMap);
            ReadPoints(captureMap);
        }

        // Renumbering must come after reading, since it rewrites the ids of the FlightLines just
        // loaded.
        if (projectManager.ProjectType == ProjectType.ImageProject)
        {
            CorrectFlightPlan(projectManager);
        }
    }

    /// <summary>
    /// A missing file returns before the lists are cleared, leaving them as they were; any
    /// exception, including a parse failure, is only logged at debug level, so the lists may be
    /// left partly filled.
    /// </summary>
    private void ReadJsonFlightPlan(string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return;
            }

            FlightLines.Clear();
            CapturePoints.Clear();

            var jsonFlightPlan = IXFlightPlan.Deserialize(File.ReadAllText(path));

            if (jsonFlightPlan is null)
            {
                return;
            }

            foreach (var planLine in jsonFlightPlan.PlanLines)
            {
                var currentCapturePoints = new List<CapturePoint>();

                // Plan lines with no captures get neither a FlightLine nor points; this also
                // guarantees the ordered list below is non-empty, so the null-forgiving
                // FirstOrDefault and LastOrDefault always find an element.
                if (planLine.Captures.Any())
                {
                    // The line keeps the smallest per-capture maximum and the largest per-capture
                    // minimum, the band shared by all its captures: ranges 2–4 and 3–5 give GSDMin
                    // 3 and GSDMax 4, while GSD is the mean target. ID and UniqueID both come from
                    // planLine.Id.
                    var flightline = new FlightLine
                    {
                        ID                  = new FlightLineId(planLine.Id, planLine.Segment),
                        Height              = planLine.AltitudeMeters,
                        UniqueID            = planLine.Id,
                        MaxSpeed            = planLine.MaxSpeedKnots,
                        ExpectedCaptures    = planLine.Captures.Count,
                        GSDMax              = planLine.Captures.Min(c => c.MaxGSDCm),
                        GSDMin              = planLine.Captures.Max(c => c.MinGSDCm),
                        GSD                 = planLine.Captures.Average(c => c.TargetGSDCm),
                    };

                    foreach (var capture in planLine.Captures)
                    {
                        // The index continues across lines, so the captures of the second line
                        // carry on numbering where the first line stopped.
                        var currentCapturePoint = new CapturePoint(CapturePoints.Count, capture.Position)
                            {
                                NumInLine               = capture.NumberInLine,
                                LineId                  = capture.LineNumber,
                                Altitude                = capture.Position.Altitude,
                                GSDMin                  = capture.MinGSDCm,
                                GSDMax                  = capture.MaxGSDCm,
                                GSD                     = capture.TargetGSDCm,
                                DistanceToNext          = capture.DistanceToNextMeters,
                            };

                        currentCapturePoints.Add(currentCapturePoint);
                        CapturePoints.Add(currentCapturePoint);
                    }

                    // Ordering by NumInLine makes the two line points the first and last capture
                    // positions regardless of their order in the file.
                    var ordered = currentCapturePoints.OrderBy(c => c.NumInLine).ToList();
                    flightline.LinePoints.Add(ordered.FirstOrDefault()!.Position );
                    flightline.LinePoints.Add(ordered.LastOrDefault()! .Position);

                    FlightLines.Add(flightline);
                }
            }
        }
        catch (Exception exception)
        {
            Logger.LogDebug($"FlightPlanAnalyzer: failed reading FlightPlan.json. {exception.Message}");
        }
    }

    /// <summary>
    /// Reads one FlightLine per record of the flightline map: attributes are matched by name into
    /// the line, then the polyline vertices become LinePoints at the line height. Missing fields or
    /// unexpected shapes are logged, but the line is still added with whatever was found.
    /// </summary>
    private void ReadLines(MapSource flightMap)
    {
        // Cleared before the null check, so a null map leaves no lines at all.
        FlightLines.Clear();			
        if (flightMap == null)
        {
            Logger.LogWarning("No flightline info in flightplan");
            return;
        }
        // A fixed en-US culture for the integer conversions here and in ReadPoints, which depends
        // on this assignment having run.
        _culture = new CultureInfo("en-US");

        foreach (var record in flightMap.queryDataRecords(null))
        {
            var displayObjects = record.getPrimitives();
            var fields = record.getAttributes();
				 
            var currentLine = new FlightLine();

            // Only logged; the record is still processed and the points of every display object
            // are appended.
            if (displayObjects.Count != 1)
            {
                Logger.LogError("Warning: Cannot read a plan where there is not only one display object");
            }

            // Each recognised field sets one bit from 1 to 256; all nine together give 0x1FF,
            // which is checked after the loop.
            var flagsFound = 0;
				
            foreach (var field in fields)
            {
                if (field.Name == "NR"       )                 { currentLine.ID                = new FlightLineId( Convert.ToInt32(field.AsString(),_culture), 0);         flagsFound |=    1; }
            	if (field.Name == "HEIGHT"   )                 { currentLine.Height            = field.AsDouble();                                         flagsFound |=    2; }
                if (field.Name == "ID"       )                 { currentLine.UniqueID           = field.AsInt();                                            flagsFound |=    4; } 
                if (field.Name == "SPEED"    )                 { currentLine.MaxSpeed          = Convert.ToInt32(field.AsString(),_culture);               flagsFound |=    8; }
                // The first sensor name seen becomes ExpectedCameraSystem. A later, different name
                // switches it to "Error" and leaves bit 16 unset, so that line also triggers the
                // missing-field warning; once "Error" is set, later names are compared against it
                // and it stays.
                if (field.Name == "SENSNAME" )
                {
                    if (ExpectedCameraSystem == Constants.cUnknownCameraSystem)
                            { ExpectedCameraSystem = field.AsString();                                                                                          flagsFound |=   16; }
                    else
                        if (ExpectedCameraSystem != field.AsString())
                            { ExpectedCameraSystem = Constants.cErrorInCameraSystem; }
                        else
                                                                                                                                                            { flagsFound |=   16; }
                }
                if (field.Name == "NRIMAGES"   )              { currentLine.ExpectedCaptures  = field.AsInt();                                            flagsFound |=   32; }
                // double.TryParse uses the current culture here; a value that fails to parse
                // leaves the property at 0 and its bit unset.
                if (field.Name == "MEANPIXSIZEC" && double.TryParse(field.AsString(), out var gsd))       { currentLine.GSD               = gsd;                     flagsFound |=   64; } 
                if (field.Name == "MAXPIXSIZE"   && double.TryParse(field.AsString(), out var gsdMax))    { currentLine.GSDMax            = gsdMax;                  flagsFound |=  128; } 
                if (field.Name == "MINPIXSIZE"   && double.TryParse(field.AsString(), out var gsdMin))    { currentLine.GSDMin            = gsdMin;                  flagsFound |=  256; } 
            }
            // Example: a record lacking only SPEED yields 0x1F7 (every bit but 8), which is
            // logged, and the line is kept with MaxSpeed -1.
            if (flagsFound != 0x01FF)
            {
                Logger.LogError("Warning: Could not find necessary fields needed for flight line: {0}", flagsFound);
            }

            // Runs after the field loop, so Height is already known when vertex altitudes are set;
            // each display object is cast to GeoPolyline.
            foreach (var displayObject in displayObjects)
            {
                var line = ((GeoPolyline)displayObject).getPoints();
                foreach (var geopoint in line)
                {
                    var position       = new Position();
                    position.Latitude  = geopoint.Latitude.Degrees;
                    position.Longitude = geopoint.Longitude.Degrees;
                    position.Altitude  = currentLine.Height;
                    currentLine.LinePoints.Add(position);
                }
            }
            FlightLines.Add(currentLine);
        }
    }

    /// <summary>
    /// Reads one CapturePoint per record of the image-centre map, taking its position from the
    /// record's marker and its line, number, height, GSD and spacing from attributes. It also
    /// derives UtmZone and ends by logging the point count against the expected total.
    /// </summary>
    private void ReadPoints(MapSource captureMap)
    {
        CapturePoints.Clear();

        if (captureMap == null)
        {
            Logger.LogWarning("No imagecenters info in flightplan");
            return;
        }

        foreach (var record in captureMap.queryDataRecords(null))
        {
            var displayObjects = record.getPrimitives();
            var fields = record.getAttributes();
            // Stays null when the record has no display object, and such a record is skipped.
            CapturePoint? point = null;

            if (displayObjects.Count != 1)
            {
                Logger.LogWarning("Warning: Cannot read a plan where there is not only one display object");
            }

            // Both are reset for each record, so the zone check compares only the markers within
            // one record.
            var uzone = "";
            var hadError = false;

            foreach (var displayObject in displayObjects)
            {
                var points = ((GeoMarker)displayObject).getPoints();
                // Only the first location of a marker is used.
                if (points.Count > 1)
                {
                    Logger.LogInformation("Dont know how to handle point with two locations");
                }

                var utmPoint = new UTMPoint(points[0]);

                if (uzone != "" && uzone != utmPoint.UTMZone)
                {
                    Logger.LogWarning("This is a problem : The UTM Zone is not constant!");
                    hadError = true;
                }
                uzone = utmPoint.UTMZone;

                var position       = new Position();
                position.Latitude  = points[0].Latitude.Degrees;
                position.Longitude = points[0].Longitude.Degrees;

                // With several display objects each one overwrites point, so the last marker's
                // position is the one kept.
                point = new CapturePoint(CapturePoints.Count, position);
            }

            if (point is null)
            {
                continue;
            }

            // Every record whose markers agree overwrites UtmZone, so it ends as the zone of the
            // last such record; on the JSON path it is never assigned.
            if (!hadError)
            {
                UtmZone = uzone;
            }

            // Seven bits, so 0x7F means every field was found.
            var flagsFound = 0;

            foreach (var field in fields)
            {
            	// If ReadLines returned early on a null map, _culture is still null and Convert
            	// falls back to the current culture.
            	if (field.Name == "NR"         )      { point.NumInLine     = Convert.ToInt32(field.AsString(),_culture); flagsFound |=   1; }
                if (field.Name == "LINEUID"    )      { point.LineId        = field.AsInt();                              flagsFound |=   2; }
                if (field.Name == "HEIGHT"     )      { point.Altitude      = field.AsDouble();                           flagsFound |=   4; }
                if (field.Name == "MINPIXSIZE" )      { point.GSDMin        = field.AsDouble();                           flagsFound |=   8; }
                if (field.Name == "MAXPIXSIZE" )      { point.GSDMax        = field.AsDouble();                           flagsFound |=  16; }
                if (field.Name == "MEANPIXSIZEF" )    { point.GSD           = field.AsDouble();                           flagsFound |=  32; } 
                if (field.Name == "DISTTONEXT"   )    { point.DistanceToNext = field.AsDouble();                          flagsFound |=  64; }
            }
            if (flagsFound != 0x007f)
            {
                Logger.LogError("Warning: Could not find necessary fields needed for capture point: {0}", flagsFound);
            }

            // Added even when fields are missing, with default values for the absent ones.
            CapturePoints.Add(point);
        }
        // Sums the ExpectedCaptures read by ReadLines for a log comparison with the point count; a
        // line without NRIMAGES contributes -1.
        var totalExpectedCaptures = 0;
        foreach (var fl in FlightLines)
        {
            totalExpectedCaptures += fl.ExpectedCaptures;
        }
        Logger.LogInformation($"CapturePoints: {CapturePoints.Count} Lines Sum: {totalExpectedCaptures}");
    }

    /// <summary>
    /// Builds PlannedItems as a three-level tree: line, capture points 1..ExpectedCaptures, and one
    /// child per configured camera. It adds image counts from every mission execution's logged
    /// lines, then totals the counters and sorts each line into one of three lists.
    /// </summary>
    public void FindMissingImages(ProjectManager projectManager, CameraSystemConfiguration cameraSystem)
    {

        // Maps each line id to its index in FlightLines, ordered by id; lines with id -1 (unset,
        // or unmatched by CorrectFlightPlan) are left out.
        var sortedLines = new SortedDictionary<FlightLineId, int>();
        var i = 0;
        var duplicateFLineNo = 0;
        foreach (var fl in FlightLines)
        {
            try
            {
                if (fl.ID.Id != Constants.cUnknown)
                {
                    // SortedDictionary.Add throws on an existing key, which is counted as a
                    // duplicate; the first line with that id is the one analyzed.
                    sortedLines.Add(fl.ID, i);
                }
            }
            catch (Exception)
            {
                duplicateFLineNo++;
            }
            i++;
        }

        if (duplicateFLineNo is > 0)
        {
            var mess = $"There are {duplicateFLineNo} duplicate line numbers\nImage mapping might be wrong in this case";
            PopupMessage.Show(-1, "Project Analysis", mess, null, true);
        }

        ClearData();

        foreach (var lineId in sortedLines)
        {
            var line         = FlightLines[lineId.Value];
            var plannedLine  = new PlannedFlightItem(PlannedFlightItem.PlannedFlightItemType.IsLine, lineId.Key.Id);
            PlannedItems.Add(plannedLine);

            // An ExpectedCaptures of 0 or -1 creates no capture points.
            for (var j = 1; j <= line.ExpectedCaptures; j++)
            {
                var pp = new PlannedFlightItem(PlannedFlightItem.PlannedFlightItemType.IsCapturePoint, j);
                pp.NoOfMissingImages = 0;
                plannedLine.Children.Add(pp);
                foreach (var camera in cameraSystem.Cameras)
                {
                    pp.AddNewCameraPosition(camera.Id);
                }
            }

            _noOfImagesWithUndefinedPosition = 0;
            foreach (var missionExecution in projectManager.MissionExecutions)
            {
                var linesWithImages = missionExecution.LoggedLines.Where(m => m.LineNumber == line.ID.Id);
                // Reassigned for every mission execution, so it ends holding the pass count of the
                // last execution processed.
                plannedLine.NoOfPasses = missionExecution.LoggedLines.Count(m => m.LineNumber == line.ID.Id);

                // The lowest NumInLine over all this line's images in the execution decides
                // whether numbering is shifted, and that one choice applies to every pass in the
                // execution.
                var lowestImage = linesWithImages.SelectMany(l => l.Images.Values).ToList().MinBy(l => l.NumInLine);

                foreach (var logLine in linesWithImages)
                {

                    for (var noInLine = 1; noInLine <= line.ExpectedCaptures; noInLine++)
                    {
                        var pp = plannedLine.Children[noInLine - 1];

                        var noInLineOffset = lowestImage!.NumInLine - 1;
                        // Bounds for adjustment to extend to match NoInLine numbering with images, for some cases
                        var adjustNoInLine = 0;

                        // Offsets above 5000 are treated as a shifted sequence: if the lowest
                        // image is 5101, the offset is 5100, and capture point 1 matches image
                        // 5101 and point 2 matches 5102. Smaller offsets are ignored and images
                        // are matched by their raw NumInLine.
                        if (noInLineOffset > 5000)
                        {
                            adjustNoInLine = noInLineOffset;
                        }

                        var images = logLine.Images.Values.Where(img => img.NumInLine == noInLine + adjustNoInLine);

                        foreach (var logImage in images)
                        {
                            // True only when a shift is applied; the capture point then takes the
                            // number the logged images carry.
                            if (logImage.NumInLine != noInLine && logImage.NumInLine == noInLine + adjustNoInLine)
                            {
                                pp.No = noInLine + adjustNoInLine;
                            }

                            // Images from cameras not in the configuration have no child and are
                            // not counted.
                            if (pp.CameraChildren.ContainsKey(logImage.CameraConfiguration.Id))
                            {
                                var camera = pp.CameraChildren[logImage.CameraConfiguration.Id];

                                // Each image is counted at camera, capture-point and line level;
                                // any state other than Bad or Missed counts as a good image.
                                switch (logImage.State)
                                {
                                    case BasicLogLineParser.LoggedImageState.Bad:
                                        camera.NoOfBadImages++;
                                        pp.NoOfBadImages++;
                                        plannedLine.NoOfBadImages++;
                                        break;

                                    case BasicLogLineParser.LoggedImageState.Missed:
                                        camera.NoOfMissedImages++;
                                        pp.NoOfMissedImages++;
                                        plannedLine.NoOfMissedImages++;
                                        break;

                                    default:
                                        camera.NoOfImages++;
                                        pp.NoOfImages++;
                                        plannedLine.NoOfImages++;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (_noOfImagesWithUndefinedPosition > 0)
        {
            PopupMessage.Show(-1, "Image Analysis Warning", $"There are {_noOfImagesWithUndefinedPosition} images with undefined position", null, true);
        }


        foreach (var flightItem in PlannedItems)
        {
            // Stays true only while no camera position has a good image, so a true value sends the
            // line to the no-images list; a line with no capture points also lands there.
            var allGood = true;
            var needsAttention = false;
            _noOfExpectedLines++;

            foreach (var capturePoint in flightItem.Children)
            {
                _noOfExpectedPoints++;
                foreach (var camera in capturePoint.Children)
                {
                    _noOfExpectedImages++;

                    // A camera position with neither good nor bad images is missing; one with only
                    // bad images counts as no-good instead, and one with any good image clears
                    // allGood.
                    if (camera.NoOfImages == 0 && camera.NoOfBadImages == 0)
                    {
                        _noOfMissingImages++;
                        camera.NoOfMissingImages++;
                        capturePoint.NoOfMissingImages++;
                        flightItem.NoOfMissingImages++;
                        needsAttention = true;
                    }
                    else
                    {
                        if (camera.NoOfImages == 0)
                        {
                            camera.NoOfNoGoodImages++;
                            capturePoint.NoOfNoGoodImages++;
                            flightItem.NoOfNoGoodImages++;
                        }
                        else
                        {
                            allGood = false;
                        }
                    }

                    // These totals count camera positions that have at least one bad or missed
                    // image, not the images themselves.
                    if (camera.NoOfBadImages > 0)
                    {
                        _noOfBadImages++;
                    }

                    if (camera.NoOfMissedImages > 0)
                    {
                        _noOfMissedImages++;
                    }

                }
            }
            // Precedence: no good image anywhere goes to LinesWithNoImages; otherwise any missing
            // camera position goes to LinesWithNotAllImages; otherwise the line goes to
            // LinesWithAllImages.
            if (allGood)
            {
                _linesWithNoImages.Add(flightItem);
            }
            else if (needsAttention)
            {
                _linesWithNotAllImages.Add(flightItem);
            }
            else
            {
                _linesWithAllImages.Add(flightItem);
            }
        }
    }

    /// <summary>
    /// Renumbers plan lines to the line numbers in the image log by proximity. Logged lines of all
    /// executions are merged by number. Then each plan line, in order, takes the first unused
    /// logged line that has any image within maxdist of the plan line's start or end point. Lines
    /// with no match get -1, which FindMissingImages skips.
    /// </summary>
    private void CorrectFlightPlan(ProjectManager projectManager)
    {
        Logger.LogInformation($"Correcting flight plan to fit ImageLog");
        projectManager.ProjectLog.Add( LogEntry.Information(
            "FlightPlanAnalyzer",
            "Correcting flight plan to fit ImageLog" ) );

        // Get Flightlines from image log
        var loggedLinesCombined = new List<MissionExecution.LoggedLine>();
        foreach (var missionExecution in projectManager.MissionExecutions)
        {
            foreach (var line in missionExecution.LoggedLines)
            {
                // Logged lines with the same number from several executions merge into one; TryAdd
                // keeps the first image stored under each key.
                var combinedLine = loggedLinesCombined.FirstOrDefault(l => l.LineNumber == line.LineNumber);
                if (combinedLine is null)
                {
                    combinedLine = new MissionExecution.LoggedLine(line.LineNumber, 1);
                    loggedLinesCombined.Add(combinedLine);
                }
                foreach (var image in line.Images)
                {
                    combinedLine.Images.TryAdd(image.Key, image.Value);
                }
            }
        }

        // Flightlines that are close to imagelog flightline, CHANGE IDs
        const double maxdist = 25;
        // Keyed by the plan's UniqueID; TryAdd keeps the first mapping when two plan lines share a
        // UniqueID.
        var changed = new Dictionary<int, int>();
        foreach (var fl in FlightLines)
        {
            // First and Last throw on an empty list, so every plan line needs at least one point.
            var startPoint = fl.LinePoints.First();
            var endPoint   = fl.LinePoints.Last();
            var found      = false;
            foreach (var loggedLine in loggedLinesCombined)
            {
                // Each logged line number goes to at most one plan line, so matching is greedy in
                // FlightLines order.
                if (changed.ContainsValue(loggedLine.LineNumber))
                {
                    continue;
                }

                foreach (var image in loggedLine.Images.Values)
                {
                    var pos2  = image.Position;
                    var dist1 = MathExtended.FindDistanceBetweenPositions(startPoint, pos2);
                    var dist2 = MathExtended.FindDistanceBetweenPositions(endPoint, pos2);
                    // Either end within 25 counts, in the units of FindDistanceBetweenPositions,
                    // which Dump labels metres. The mapping is recorded even when the numbers
                    // already agree, so that logged line is reserved.
                    if (dist1 <= maxdist || dist2 <= maxdist)
                    {
                        if (fl.UniqueID != loggedLine.LineNumber)
                        {
                            // Logging all changes that are made
                            projectManager.ProjectLog.Add(LogEntry.Information(
                                "FlightPlanAnalyzer",
                                $"Changing {fl.UniqueID} to {loggedLine.LineNumber}"));
                        }

                        changed.TryAdd(fl.UniqueID, loggedLine.LineNumber);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            if (!found)
            {
                changed.TryAdd(fl.UniqueID, Constants.cUnknown);
            }
        }

        // UniqueId from flightplan to ID from ImageLog
        foreach (var fl in FlightLines)
        {
            // TryGetValue yields 0 for an absent key, and a value of 0 is treated as no change,
            // while -1 is applied, so unmatched lines end with ID and UniqueID -1. The new id
            // always has segment 0.
            changed.TryGetValue(fl.UniqueID, out var value);
            if (value != 0)
            {
                fl.ID       = new FlightLineId(value, 0);
                fl.UniqueID = value;
            }
        }

        Logger.LogInformation($"Correcting flight plan done");
    }

    /// <summary>
    /// For each line with exactly two points, reports its length and every capture point whose
    /// LineId equals the line's UniqueID, with that point's distance to both ends; other lines,
    /// such as map-read lines with more vertices, get only a point-count message.
    /// </summary>
    public string Dump()
    {
        var sb = new StringBuilder();
        foreach (var line in FlightLines)
        {
            if (line.LinePoints.Count != 2)
            {
                sb.AppendLine( $"Line {line.ID.ToString()} has {line.LinePoints.Count} points");
                continue;
            }

            var point1 = line.LinePoints[0];
            var point2 = line.LinePoints[1];
            var lineLengthInMeters = MathExtended.FindDistanceBetweenPositions(point2, point1);

            sb.AppendLine(  $"Line {line.ID.ToString()} Length: {lineLengthInMeters:0.0}m Points: {line.ExpectedCaptures}");

            foreach (var point in CapturePoints.Where(p => p.LineId == line.UniqueID))
            {
                var toPoint1 = point.GetDistance(point1);
                var toPoint2 = point.GetDistance(point2);

                sb.AppendLine(  $"   Point {point.LineId}.{point.NumInLine} ToStart: {toPoint1:0.0} ToEnd: {toPoint2:0.0}");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// PlannedItems is cleared in place, but the three category lists are replaced, so a list
    /// obtained earlier from LinesWithNoImages and the like keeps its old contents, while one
    /// obtained from PlannedItems is emptied.
    /// </summary>
    private void ClearData()
    {
        PlannedItems.Clear();

        _linesWithNoImages = new List<PlannedFlightItem>();
        _linesWithNotAllImages = new List<PlannedFlightItem>();
        _linesWithAllImages = new List<PlannedFlightItem>();
        _noOfExpectedLines = 0;
        _noOfExpectedPoints = 0;
        _noOfExpectedImages = 0;
        _noOfMissingImages = 0;
        _noOfBadImages = 0;
        _noOfMissedImages = 0;
        _noOfImagesWithUndefinedPosition = 0;
    }

    /// <summary>
    /// Assigned only by ReadPoints.
    /// </summary>
    public string UtmZone { get; private set; }

    // Summary: The actual flight plan without regards to missing lines or images
    public List<FlightLine>               FlightLines         { get; private set; } = new List<FlightLine>();

    // Summary: The actual flight plan without regards to missing lines or images
    public List<CapturePoint>             CapturePoints       { get; private set; } = new List<CapturePoint>();

    // Summary: The camera system name found from all lines in the Flightlines or empty string 
    // if none found or "Error" indicating that there are different camera systems specified
    public string                         ExpectedCameraSystem { get; set; } = Constants.cUnknownCameraSystem;

    private List<PlannedFlightItem> _linesWithNoImages = new List<PlannedFlightItem>();
    private List<PlannedFlightItem> _linesWithNotAllImages = new List<PlannedFlightItem>();
    private List<PlannedFlightItem> _linesWithAllImages = new List<PlannedFlightItem>();
    public List<PlannedFlightItem>        PlannedItems        { get; private set; } = new List<PlannedFlightItem>();

    /// <summary>
    /// False before FindMissingImages has run, because the all-images list is still empty;
    /// afterwards it is true when no camera position is missing and at least one line has all its
    /// images.
    /// </summary>
    public bool                           EverythingOK        { get { return _noOfMissingImages == 0 && 
                                                                                        _linesWithAllImages.Count > 0; }}
    public int          NoOfExpectedLines    { get { return _noOfExpectedLines; }}
    public int          NoOfExpectedPoints   { get { return _noOfExpectedPoints; }}
    public int          NoOfExpectedImages   { get { return _noOfExpectedImages; }}
    public int          NoOfMissingImages    { get { return _noOfMissingImages; }}
    public int          NoOfBadImages        { get { return _noOfBadImages; }}
    public int          NoOfMissedImages     { get { return _noOfMissedImages; }}
    public int          NoOfImagesWithUndefinedPosition { get { return _noOfImagesWithUndefinedPosition; }}
    public List<PlannedFlightItem> LinesWithNoImages { get { return _linesWithNoImages; }}
    public List<PlannedFlightItem> LinesWithAllImages { get { return _linesWithAllImages; } }

    public List<PlannedFlightItem> LinesWithNotAllImages { get { return _linesWithNotAllImages; } }

    private CultureInfo _culture = null!;

    private int                             _noOfExpectedLines                  = 0;
    private int                             _noOfExpectedPoints                 = 0;
    private int                             _noOfExpectedImages                 = 0;
    private int                             _noOfMissingImages                  = 0;
    private int                             _noOfBadImages                      = 0;
    private int                             _noOfMissedImages                   = 0;
    private int                             _noOfImagesWithUndefinedPosition    = 0;

    /// <summary>
    /// One node of the tree built by FindMissingImages; the constructor makes it a line, a capture
    /// point or a camera position. No holds the line number, the position in line, or the camera
    /// configuration id.
    /// </summary>
    public class PlannedFlightItem
    {
        public PlannedFlightItem(PlannedFlightItemType itemType, int no)
        {
            switch (itemType)
            {
                case PlannedFlightItemType.IsLine:
                    {
                        IsLine              = true;
                        IsCapturePoint      = false;
                        IsCameraPosition    = false;
                        break;
                    }
                case PlannedFlightItemType.IsCapturePoint:
                    {
                        IsLine              = false;
                        IsCapturePoint      = true;
                        IsCameraPosition    = false;
                        // Only capture points get a CameraChildren dictionary; for the other kinds
                        // it stays null.
                        CameraChildren      = new Dictionary<int, PlannedFlightItem>();
                        break;
                    }
                case PlannedFlightItemType.IsCameraPosition:
                    {
                        IsLine              = false;
                        IsCapturePoint      = false;
                        IsCameraPosition    = true;
                        break;
                    }
            }
            No = no;
        }

        /// <summary>
        /// Adds a camera-position child under its configuration id to CameraChildren for lookup and
        /// to Children for ordered enumeration. The dictionary Add runs first, so a duplicate id
        /// throws before Children.Add and leaves both unchanged; the warning is logged and the
        /// unattached item is still returned.
        /// </summary>
        public PlannedFlightItem AddNewCameraPosition(int cameraConfigurationId)
        {
            var rt = new PlannedFlightItem(PlannedFlightItemType.IsCameraPosition, cameraConfigurationId);
            try
            {
                rt.Id = cameraConfigurationId;
                CameraChildren.Add(cameraConfigurationId, rt);
                Children.Add(rt);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Add new camera position: Id already exists. " + e.Message);
            }

            return rt;
        }

        public bool                                                           IsLine          { get; }

        public bool                                                           IsCapturePoint  { get; }

        public bool                                                           IsCameraPosition{ get; }

        /// <summary>
        /// For a line these are capture points in order 1..ExpectedCaptures, which
        /// FindMissingImages indexes as noInLine - 1; for a capture point they are camera
        /// positions.
        /// </summary>
        public List<PlannedFlightItem>                                        Children        { get; }  = new List<PlannedFlightItem>();

        public Dictionary<int, PlannedFlightItem>?                            CameraChildren;

        public int                                                            No              { get; set; }

        public int                                                            NoOfMissingImages { get; set; }

        public int                                                            NoOfImages { get; set; }

        public int                                                            NoOfMissedImages { get; set; }

        public int                                                            NoOfBadImages { get; set; }

        /// <summary>
        /// Counts camera positions that have bad images but no good ones.
        /// </summary>
        public int                                                            NoOfNoGoodImages { get; set; }

        /// <summary>
        /// Set only on line items.
        /// </summary>
        public int                                                            NoOfPasses { get; set; }

        public int Id { get; set; }

        public enum PlannedFlightItemType
        {
            IsLine, IsCapturePoint, IsCameraPosition
        }
    }
}
