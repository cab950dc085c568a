/*
 * Turns capture points into flight lines. Detect sorts the points by time and folds consecutive
 * captures at the same normalized X/Y into their first point. It measures bearing, time, distance
 * and altitude change to the next point, and starts a new line when bearing or spacing departs
 * from the line's running averages, or on a capture count change when enabled. A closed line
 * matching the previous one is merged into it. It then reports left-out points, renumbers via
 * connectivity and, for non-generated data, repeatedly combines overlapping lines.
 * UpdateDataPointsWithExistingLineInfo and BuildLinesFromExistingLineInfo instead work from stored
 * line numbers; all share _pointsList and _lines.
 */
using System.Linq;
using System.Windows;

using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using DalveRix.Logging;
using ObvoNo.Model.Geo;
using ObvoNo.Model.Readers;
using ObvoNo.Utility;
using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Line;

public partial class LineDetector
{
    /// <summary>
    /// Detect replaces this with a time-sorted copy, so the two existing-line-info methods see
    /// sorted order only when they run after Detect.
    /// </summary>
    private List<DataPoint> _pointsList;
    private HashSet<DataPoint> _points;
    private HashSet<DataPoint> _visited;

    /// <summary>
    /// Result list returned by reference from Detect and BuildLinesFromExistingLineInfo; the latter
    /// clears it first, which also empties a list a caller kept from an earlier Detect.
    /// </summary>
    private List<DetectedLine> _lines;

    private double _angleDeviationThreshold;
    /// <summary>
    /// The 2.5 defaults hold only until Detect overwrites all three thresholds with its arguments.
    /// </summary>
    private double _avgDistanceDeltaFactor = 2.5;
    private double _avgTimeDeltaFactor = 2.5;
    /// <summary>
    /// When true, any CaptureCount difference between a point and the next one ends the current
    /// line.
    /// </summary>
    private bool _includeChangesInCaptureCount;
    double _normalizedRadius;
    /// <summary>
    /// Number of trailing points the running averages in Detect are taken over.
    /// </summary>
    int _windowSize = 4;

    /// <summary>
    /// inputPoints must be non-null, because Count is read before anything else; the same list
    /// instance is kept, not copied.
    /// </summary>
    public LineDetector(List<DataPoint> inputPoints, double normalizedPointRadius)
    {
        _pointsList = inputPoints;

        if (_pointsList.Count > 1)
        {
            // Angle precomputation needs a pair of points, so empty and single-point inputs skip
            // it.
            AngleCalculator.CalculateAnglesBetweenPoints(_pointsList);
        }

        _normalizedRadius = normalizedPointRadius;


        _points = new HashSet<DataPoint>(inputPoints);
        _visited = new HashSet<DataPoint>();

        _lines = [];
    }

    public double AngleDeviationThreshold => _angleDeviationThreshold;

    public double AvgDistanceDeltaFactor => _avgDistanceDeltaFactor;

    public double AvgTimeDeltaFactor => _avgTimeDeltaFactor;

    public bool IncludeChangesInCaptureCount { get => _includeChangesInCaptureCount; set => _includeChangesInCaptureCount = value; }

    /// <summary>
    /// Smallest angle between two headings in degrees, taking the shorter way round: 350 and 10
    /// give |340| against 360-340=20, so 20. Inputs are expected to lie within one turn of each
    /// other.
    /// </summary>
    public static double GetAngularDifference(double angle1, double angle2)
    {
        var delta1 = Math.Abs(angle1 - angle2);
        var delta2 = 360 - delta1;

        return Math.Min(delta1, delta2);
    }

    /// <summary>
    /// Strictly greater: a deviation equal to the threshold does not count as a break.
    /// </summary>
    public bool CheckAngleDeviation(double currAngle, double runningAverage, double threshold)
    {
        double diff = GetAngularDifference(currAngle, runningAverage);
        return diff > threshold;
    }

    /// <summary>
    /// With fewer than two points this returns the empty _lines without touching the progress job.
    /// Otherwise the first point always seeds the first line, so at least one line is produced and
    /// every produced line holds at least two points.
    /// </summary>
    public List<DetectedLine> Detect(ObveTiaCluster cluster,
        double angleDeviationThreshold, double avgDistanceDeltaFactor, double avgTimeDeltaFactor,
        bool isDatasetGenerated,
        P1WindowsFoundation.UiProgressBar.IProgressBarJobGroup jobGroup,
        P1WindowsFoundation.ProjectLog.ProjectLog projectLog)
    {
        _angleDeviationThreshold = angleDeviationThreshold;
        _avgDistanceDeltaFactor = avgDistanceDeltaFactor;
        _avgTimeDeltaFactor = avgTimeDeltaFactor;

        if (_pointsList.Count < 2)
        {
            return _lines;
        }

        // Ordering by EventId after Timestamp keeps captures with equal timestamps in event order;
        // the reassignment changes _pointsList for every later call.
        _pointsList = _pointsList.OrderBy(dp => dp.Timestamp).ThenBy(d => d.EventId).ToList();

        int points = _pointsList.Count;

        // lineNumber is decremented when a closed line is merged, so the following ++lineNumber
        // hands the same number to the next new line and numbering stays gapless.
        int lineNumber = 1;
        DetectedLine currentLine = new(lineNumber);

        // Placeholder only: the first pass always takes the empty-line branch, which replaces
        // previousPoint before any code reads it, and the capture-count check below skips it
        // because g is 0.
        DataPoint previousPoint = new(-100, 0, 0, -1000, -200);
        DataPoint currentPoint;
        DataPoint nextPoint;

        // g is advanced past same-position duplicates as well as by the normal step at the end of
        // each pass.
        int g = 0; // the multi point index

        int j;
        double maxWE, minWE;
        double maxSN, minSN;
        // Longitudes of the east and west extremes and latitudes of the north and south extremes
        // of the site give the box the metre distances are measured over.
        maxWE = cluster.SiteBoundary.MostEasterly.GeoPoint.CaptureInfo.Longitude;
        minWE = cluster.SiteBoundary.MostWesterly.GeoPoint.CaptureInfo.Longitude;
        maxSN = cluster.SiteBoundary.MostNortherly.GeoPoint.CaptureInfo.Latitude;
        minSN = cluster.SiteBoundary.MostSoutherly.GeoPoint.CaptureInfo.Latitude;

        // Site extent in meters: widths along the north and south edges and heights along the west
        // and east edges, averaged. Over the site's box in normalized units they give the meters
        // per normalized unit, which overlap analysis uses to turn normalized X/Y into meters.
        double WN = GetDistanceMeters(minWE, maxWE, maxSN, maxSN);
        double WS = GetDistanceMeters(minWE, maxWE, minSN, minSN);
        double HW = GetDistanceMeters(minWE, minWE, minSN, maxSN);
        double HE = GetDistanceMeters(maxWE, maxWE, minSN, maxSN);
        double avgW = (WN + WS) / 2.0;
        double avgH = (HW + HE) / 2.0;
        Logger.LogDebug($"Bounding area: WN={WN:F0} WS={WS:F0} W={avgW:F0}m HW={HW:F0} HE={HE:F0} H={avgH:F0}m");
        // X/Y are normalized over all captures of the log, not over this site.
        double metersPerUnitX = avgW / cluster.SiteBoundary.Box.Width;
        double metersPerUnitY = avgH / cluster.SiteBoundary.Box.Height;

        // One progress step per outer pass; folded duplicates add no steps, so the bar can end
        // short of its maximum before the final SetProgress.
        var job = jobGroup.AddJob("Detect Lines");
        job.SetMax(points);

        do
        {
            currentPoint = _pointsList[g];

            // The outer loop runs only while g+1 is a valid index, so the first step of the scan
            // below always lands on an existing point.
            int c_pos = g;
            // detect inbetween captures of the same position, critical in automatic flights with overshoots to have correct line numbering based on capture event number
            List<int> otherIDsInSet = [];

            bool samePositionMulti = false;
            DataPoint nextP;
            job.UpdateProgress(1);

            do
            {
                c_pos++;
                nextP = _pointsList[c_pos];

                // Exact equality of normalized coordinates, so nearly identical positions are not
                // folded.
                samePositionMulti = nextP.X == currentPoint.X && nextP.Y == currentPoint.Y;
                if (samePositionMulti)
                {
                    otherIDsInSet.Add(nextP.GeoIndex0);
                }

            } while (c_pos + 1 <= points - 1 && samePositionMulti);

            // Example: points 0, 1 and 2 share a position and 3 does not; the scan ends at c_pos
            // 3, otherIDsInSet holds the GeoIndex0 of 1 and 2, g becomes 2, and the step at the
            // end of the pass moves it to 3, so only point 0 enters a line.
            if (otherIDsInSet.Any())
            {
                currentPoint.OtherIDsInSet = otherIDsInSet;
                // If the scan hit the last index while still on the same position, g jumps to that
                // index and the outer loop ends; nextP then holds that duplicate, so the metrics
                // below measure zero distance.
                g = samePositionMulti ? c_pos : c_pos - 1;
            }

            // nextPoint is the first point at a different position, or the last point; after the
            // loop it is the point that closes the final line.
            nextPoint = nextP;

            var pos1 = new Position { Latitude = currentPoint.GeoPoint.CaptureInfo.Latitude, Longitude = currentPoint.GeoPoint.CaptureInfo.Longitude };
            var pos2 = new Position { Latitude = nextPoint.GeoPoint.CaptureInfo.Latitude, Longitude = nextPoint.GeoPoint.CaptureInfo.Longitude };
            currentPoint.AngleToNextPoint = MathExtended.CalculateBearing(pos1, pos2);
            // Seconds between the two capture DateTimes; a negative or zero value makes the speed
            // calculation for this point yield zeros, which is logged below.
            currentPoint.TimeToNextPoint = (nextPoint.GeoPoint.CaptureInfo.DateTime - currentPoint.GeoPoint.CaptureInfo.DateTime).TotalSeconds;
            currentPoint.DistanceToNextPoint = DistanceCalculator.CalculateLocalDistance(currentPoint.GeoPoint.CaptureInfo.Latitude,
                                                                                        currentPoint.GeoPoint.CaptureInfo.Longitude,
                                                                                        nextPoint.GeoPoint.CaptureInfo.Latitude,
                                                                                        nextPoint.GeoPoint.CaptureInfo.Longitude);
            currentPoint.AltitudeDiffToNextPoint = nextPoint.GeoPoint.CaptureInfo.Altitude - currentPoint.GeoPoint.CaptureInfo.Altitude;

            bool capCountChange = currentPoint.CaptureCount != nextPoint.CaptureCount;
            bool capChangeCapMoreThanTwo = false;
            if (capCountChange && g > 0)
            {
                // True when the point's capture count matches neither neighbour, for example
                // counts 3, 5, 3 at the middle point; such a point is not used to start a line.
                capChangeCapMoreThanTwo = currentPoint.CaptureCount != previousPoint.CaptureCount;
            }

            bool captureCountMisalign = false;

            // A line's first point is never tested for a break; it only becomes previousPoint so
            // the next point's speeds can be derived from it. A dropped starting point is later
            // reported as an outlier.
            if (!currentLine.Points.Any())
            {
                if (!capChangeCapMoreThanTwo && !captureCountMisalign)
                {
                    currentLine.AddPoint(currentPoint);
                }

                previousPoint = currentPoint;
                g++;
                continue;
            }

            // Update speeds for the previous point once every point
            if (previousPoint != null && previousPoint.GeoPoint != null)
            {
                var (SpeedHorizontal, SpeedVertical) = ObvoNo.Model.Geo.SpeedCalculator.CalculateSpeed(
                    previousPoint.TimeToNextPoint,
                    previousPoint.DistanceToNextPoint,
                    previousPoint.AltitudeDiffToNextPoint
                );

                if (SpeedHorizontal == 0 && SpeedVertical == 0)
                {
                    Logger.LogWarning($"Invalid time difference for eventId {currentPoint.EventId} and eventId {previousPoint.EventId}");
                }

                previousPoint.SpeedToNextPointHorizontal = SpeedHorizontal;
                previousPoint.SpeedToNextPointVertical = SpeedVertical;

                currentPoint.SpeedFromPreviousPointHorizontal = previousPoint.SpeedToNextPointHorizontal;
                currentPoint.SpeedFromPreviousPointVertical = previousPoint.SpeedToNextPointVertical;
            }

            // The averages are refreshed before the current point is added, so the break tests
            // compare it only against the line built so far.
            currentLine.CalculateRunningAverageAngle(_windowSize);
            currentLine.CalculateRunningAverageTime(_windowSize);
            currentLine.CalculateRunningAverageDistance(_windowSize);
            currentLine.CalculateRunningAverageSpeedHorizontal(_windowSize);

            bool timeBasedBreak = false;
            // The bearing to the next point is compared with the line's running average angle,
            // wrapping across north via GetAngularDifference.
            bool angleBasedBreak = CheckAngleDeviation(currentPoint.AngleToNextPoint, currentLine.RunningAverageAngleDelta, _angleDeviationThreshold);
            bool speedBasedBreak = false;
            // Needs two points in the line. Example: running average 20 m and factor 2.5 allow
            // |d-20| up to 50, so a next-point distance above 70 m breaks the line.
            bool distanceBasedBreak = currentLine.Points.Count > 1 ? Math.Abs(currentPoint.DistanceToNextPoint - currentLine.RunningAverageDistanceDelta) > (currentLine.RunningAverageDistanceDelta * _avgDistanceDeltaFactor) : false;
            // A line breaks on angle or distance deviation, or on a capture count change only when
            // IncludeChangesInCaptureCount is set.
            bool breakLine = captureCountMisalign || angleBasedBreak || timeBasedBreak || speedBasedBreak || distanceBasedBreak || (_includeChangesInCaptureCount && capCountChange);

            if (breakLine)
            {
                // The breaking point is the last point of the closing line; the point after it
                // will start the next line.
                currentLine.AddPoint(currentPoint);

                currentLine.CalculateBearing();
                currentLine.CalculateAverageSpeeds();
                // Build a bit mask in enum LineBreakFlags. Same implicit order as paramters
                currentLine.LineBreakInfo = LineBreakConverter.ConvertToLineBreakFlags(angleBasedBreak, timeBasedBreak, speedBasedBreak, distanceBasedBreak, capCountChange);

                // Snippet: Same line as last assigned line, so merge
                if (_lines.Any())
                {
                    DetectedLine lastLine = _lines[_lines.Count - 1];

                    // Merge only when capture count and bearing match exactly and both the overall
                    // average angles and the previous line's final angle to next lie within the
                    // angle threshold of the current line's overall average.
                    if (lastLine.AverageCaptureCount == currentLine.AverageCaptureCount
                        && lastLine.Bearing == currentLine.Bearing
                        && (Math.Abs(lastLine.OverallAverageAngleDelta - currentLine.OverallAverageAngleDelta) <= _angleDeviationThreshold)
                        && (Math.Abs(lastLine.Points[lastLine.Points.Count - 1].AngleToNextPoint - currentLine.OverallAverageAngleDelta) <= _angleDeviationThreshold)
                    )
                    {
                        // Merged points take the previous line's number, then its bearing and
                        // average speeds are recomputed over the combined points.
                        foreach (var point in currentLine.Points)
                        {
                            point.LineNumber = lastLine.Number;
                        }

                        lastLine.Points.AddRange(currentLine.Points);
                        lastLine.CalculateBearing();
                        lastLine.CalculateAverageSpeeds();
                        lineNumber--; //Do not increment line number since the current line will be merged with the last line
                    }
                    else
                    {
                        _lines.Add(currentLine);
                    }
                }
                else
                {
                    _lines.Add(currentLine);
                }

                // Every break opens a new line, merged or not; the number it gets already reflects
                // any decrement above.
                currentLine = new DetectedLine(++lineNumber);
            }
            else
            {
                currentLine.AddPoint(currentPoint);
            }

            previousPoint = currentPoint;
            g++;

        } while (g + 1 <= points - 1);


        // If the final pass closed a line, the new line is empty and the last point is left out of
        // every line, later showing up as an outlier warning.
        if (currentLine.Points.Any())
        {
            currentLine.AddPoint(nextPoint);

            currentLine.CalculateBearing();
            currentLine.CalculateAverageSpeeds();

            _lines.Add(currentLine);
        }

        // Check if there are any points that are not in a line
        HashSet<int> pointIdsInLines = _lines.Where(l => l.Points != null)
                                             .SelectMany(l => l.Points)
                                             .Select(p => p.GeoIndex0)
                                             .ToHashSet();

        var pointsNotInLines = _pointsList.Where(point => !pointIdsInLines.Contains(point.GeoIndex0)).ToList();

        foreach (var point in pointsNotInLines)
        {
            // projectLog may be null, in which case outliers go unreported.
            projectLog?.Add(P1WindowsFoundation.ProjectLog.LogEntry.Warning("Time&Place", "Image " + Path.GetFileName(point.GeoPoint.CaptureInfo.RawFilePath) + " ignored (outlier)", $"Would have been a line with only one point:\n{point.GeoPoint.CaptureInfo.RawFilePath}"));
        }

        int prevPointId = -1;
        // Consistency checks only: line numbers should run 1, 2, 3 in list order and GeoIndex0
        // should continue across line boundaries; mismatches are logged, nothing is changed.
        for (j = 0; j < _lines.Count; j++)
        {
            DetectedLine line = _lines[j];

            if (_lines[j].Number != j + 1)
            {
                Logger.LogWarning($"Unexpected Line number! (Expected {j + 1} but Line.Number is {line.Number})");
            }

            if (prevPointId != -1 && line.Points[0].GeoIndex0 != prevPointId + 1)
            {
                Logger.LogWarning($"Current line's {line.Number} first Point ID is not contiguous with previous line's last Point ID! (Last Id {prevPointId} but current Line starts with Point ID {line.Points[0].GeoIndex0})");
            }

            prevPointId = line.Points[line.Points.Count - 1].GeoIndex0;
        }

        // Analyze connectivity
        AnalyzeConnectivity(_lines, projectLog);

        //for deviations, calc the lines' avg dist
        double avginitD = _lines.Average(l => l.OverallAverageDistanceDelta);

        foreach (var line in _lines)
        {
            var bearing = line.Bearing;

            line.AssignNumberInLine(bearing, projectLog, avginitD);

            line.AssignEstimatedSpeeds();
        }

        // Half the mean point spacing of the longest line, or 50 m, serves as the duplicate
        // distance for both overlap analysis and combining.
        double deviation = 1.0 * EstimateDistanceForDuplicates(_lines);

        // Generated datasets skip overlap analysis and combining entirely.
        if (!isDatasetGenerated)
        {
            job.SetTextAndProgress("Analyzing line overlap...", points);
            var resolvable = AnalyzeLineOverlap(_lines, deviation, metersPerUnitX, metersPerUnitY, projectLog);

            int round = 0;
            int last = 0;
            // Repeats while the number of lines with overlaps changes. Example: 3 overlapping
            // gives a combine, then 1; 1 differs from 3 so another combine runs; 1 again equals 1
            // and the loop stops with that overlap left as is.
            while (resolvable.Count != last)
            {
                last = resolvable.Count;
                if (last == 0)
                {
                    break;
                }

                round++;
                Logger.LogDebug($"Combining lines round {round} ({last} lines)");

                job.SetTextAndProgress("Combine overlapping lines...", points);
                CombineLines(_lines, resolvable, deviation, projectLog);
                resolvable = AnalyzeLineOverlap(_lines, deviation, metersPerUnitX, metersPerUnitY, projectLog);
            }
        }

        job.SetProgress(points);
        job.Close();

        return _lines;
    }

    /// <summary>
    /// Writes each line's number and pass, then each point's image, line number and pass, to the
    /// trace listeners, so line and point numbering can be compared.
    /// </summary>
    private void TraceLineNumberAndPassValues(string title, List<DetectedLine> lines)
    {
        System.Diagnostics.Trace.WriteLine(title);
        foreach (var line in lines)
        {
            System.Diagnostics.Trace.WriteLine($"Line {line.Number} Pass {line.Pass}");
            foreach (var point in line.Points)
            {
                System.Diagnostics.Trace.WriteLine($" - Point with image {point.ImageId} in line {point.LineNumber}, pass {point.Pass}");
            }
        }
    }

    /// <summary>
    /// Snippet: Update datapoints IGI numbering from earlier export
    /// </summary>
    public double UpdateDataPointsWithExistingLineInfo(bool fixNoInLine = false)
    {
        // dict records each line's stored numbers to spot duplicates; noInLine is a running
        // counter used instead of the stored numbers once a duplicate is found.
        Dictionary<int, List<int>> dict = [];
        int n = 0;
        int noInLine = 1;
        int currLineNo = 0;

        foreach (DataPoint p in _pointsList)
        {
            // Of the capture set, the member with the highest IgiNumberInLine supplies the stored
            // line data.
            CaptureInfo captureInfo = p.GeoPointSet.Select(i => i.CaptureInfo).MaxBy(i => i.IgiNumberInLine);
            // The counter restarts at 1 when the stored line changes from the last counted point
            // or the stored number is 1.
            if (captureInfo.IgiLineNumber != currLineNo || captureInfo.IgiNumberInLine == 1)
            {
                noInLine = 1;
            }

            // Points without a positive stored line and number keep their values and are not
            // counted in the returned percentage.
            if (captureInfo.IgiLineNumber > 0 && captureInfo.IgiNumberInLine > 0)
            {
                int line = captureInfo.IgiLineNumber;
                int noinline = captureInfo.IgiNumberInLine;

                if (!fixNoInLine)
                {
                    if (!dict.ContainsKey(line))
                    {
                        dict.Add(line, []);
                    }

                    // A duplicate number restarts the whole pass in fix mode, so every counted
                    // point is renumbered by the counter, overwriting what the first pass set.
                    // Example: stored 1, 2, 2 in one line become 1, 2, 3.
                    if (dict[line].Contains(noinline))
                    {
                        fixNoInLine = true;
                        Logger.LogDebug($"We have duplicate noInLine for {line}:{noinline}");
                        return UpdateDataPointsWithExistingLineInfo(true);
                    }

                    dict[line].Add(noinline);
                }

                p.LineNumber = captureInfo.IgiLineNumber;

                if (fixNoInLine)
                {
                    p.NumberInLine = noInLine;
                }
                else
                {
                    p.NumberInLine = noinline;
                }

                noInLine++;
                currLineNo = p.LineNumber;

                ++n;
            }
        }

        // In fix mode the counter numbers are replaced again by time order within each line.
        if (fixNoInLine)
        {
            CombineLines();
        }

        // Percentage of points that carried stored line info: 45 of 50 gives 90. An empty point
        // list gives 0.0/0, which is NaN.
        return (double)n / _pointsList.Count * 100;
    }

    private void CombineLines()
    {
        // Groups every point by its current LineNumber, including points not counted above.
        Dictionary<int, List<DataPoint>> dict = [];

        // Iterate through the data list and populate the dictionary
        foreach (var item in _pointsList)
        {
            int lineNo = item.LineNumber;

            if (!dict.ContainsKey(lineNo))
            {
                dict.Add(lineNo, []);
            }

            dict[lineNo].Add(item); // there are duplicates, which we can ignore for now
        }

        // Check if there are entries with LineNumber = -1
        bool containsRenegades = dict.ContainsKey(-1);

        // Any point with LineNumber -1 leaves every point's NumberInLine untouched.
        if (containsRenegades)
        {
            return; // not supported right now
        }

        // Iterate through each line in the dictionary
        foreach (var line in dict.Values)
        {
            // Order the line by the Timestamp
            var sortedLine = line.OrderBy(x => x.Timestamp).ToList();

            // Check for duplicate NumberInLine values and fix them
            int z = 1;
            foreach (var item in sortedLine)
            {
                if (item.NumberInLine != z)
                {
                    Logger.LogDebug($"Fix NoInLine: {item.LineNumber}.{item.NumberInLine} -> {item.LineNumber}.{z}");
                    item.NumberInLine = z;
                }
                z++;
            }
        }
    }

    /// <summary>
    /// Only points with positive LineNumber and NumberInLine join a line, in _pointsList order
    /// rather than by NumberInLine. _lines is cleared and replaced, and lines come out ordered by
    /// number.
    /// </summary>
    public List<DetectedLine> BuildLinesFromExistingLineInfo(ProjectLog projectLog)
    {
        // Group existing points into lines by LineNumber
        Dictionary<int, DetectedLine> map = new();

        foreach (var point in _pointsList)
        {
            if (point.LineNumber > 0 && point.NumberInLine > 0)
            {
                if (!map.TryGetValue(point.LineNumber, out DetectedLine? dl))
                {
                    dl = new DetectedLine(point.LineNumber);
                    map[point.LineNumber] = dl;
                }

                dl.AddPoint(point);
            }
        }

        // Finalize lines (compute per-line running averages and bearing) but preserve order by line number
        _lines.Clear();
        var linesList = map.Values.Select(line => line)
                                  .OrderBy(line => line.Number)
                                  .ToList();

        int totalLines = linesList.Count;

        for (int i = 0; i < totalLines; i++)
        {
            var dl = linesList[i];
            int n = dl.Points.Count;

            // Compute direction/flight info between points and also for the first and last point of the line
            // to track missing direction info when a line ends (first or last point of the line also gets updated)
            for (int j = 0; j < n; j++)
            {
                var point = dl.Points[j];

                // Look ahead and backward inside this line first, then fall back to neighbouring lines.
                DataPoint? prev = (j - 1) is int ip && ip >= 0 ? dl.Points[ip] : null;
                DataPoint? next = (j + 1) is int inx && inx < n ? dl.Points[inx] : null;
                if (next == null)
                {
                    // next Line start
                    next = i + 1 < totalLines ? linesList[i + 1].Points[0] : null;
                }

                if (next != null && next.GeoPoint != null)
                {
                    var currentPos = new Position { Latitude = point.GeoPoint.CaptureInfo.Latitude, Longitude = point.GeoPoint.CaptureInfo.Longitude };
                    var nextPos = new Position { Latitude = next.GeoPoint.CaptureInfo.Latitude, Longitude = next.GeoPoint.CaptureInfo.Longitude };

                    point.AngleToNextPoint = MathExtended.CalculateBearing(currentPos, nextPos);
                    point.TimeToNextPoint = (next.GeoPoint.CaptureInfo.DateTime - point.GeoPoint.CaptureInfo.DateTime).TotalSeconds;
                    point.DistanceToNextPoint = DistanceCalculator.CalculateLocalDistance(
                        point.GeoPoint.CaptureInfo.Latitude, point.GeoPoint.CaptureInfo.Longitude,
                        next.GeoPoint.CaptureInfo.Latitude, next.GeoPoint.CaptureInfo.Longitude
                    );
                    point.AltitudeDiffToNextPoint = next.GeoPoint.CaptureInfo.Altitude - point.GeoPoint.CaptureInfo.Altitude;
                }

                // prev's to-next metrics were set in the previous j step, so this order is
                // required for its speeds to use current values.
                if (prev != null && prev.GeoPoint != null)
                {
                    var (SpeedHorizontal, SpeedVertical) = ObvoNo.Model.Geo.SpeedCalculator.CalculateSpeed(
                                                                    prev.TimeToNextPoint,
                                                                    prev.DistanceToNextPoint,
                                                                    prev.AltitudeDiffToNextPoint
                                                                );
                    if (SpeedHorizontal == 0 && SpeedVertical == 0)
                    {
                        Logger.LogWarning($"Invalid time difference for eventId {point.EventId} and eventId {prev.EventId}");
                    }

                    prev.SpeedToNextPointHorizontal = SpeedHorizontal;
                    prev.SpeedToNextPointVertical = SpeedVertical;

                    point.SpeedFromPreviousPointHorizontal = prev.SpeedToNextPointHorizontal;
                    point.SpeedFromPreviousPointVertical = prev.SpeedToNextPointVertical;
                }

                // Update running averages as in detection
                dl.CalculateRunningAverageAngle(n);
                dl.CalculateRunningAverageTime(n);
                dl.CalculateRunningAverageDistance(n);
                dl.CalculateRunningAverageSpeedHorizontal(n);
            }

            // Compute line bearing and average speeds
            dl.CalculateBearing();
            // Bearing and average speeds are taken only after every point's metrics are in place.
            dl.CalculateAverageSpeeds();
            dl.AssignEstimatedSpeeds();

            _lines.Add(dl);
        }

        _lines = _lines.OrderBy(line => line.Number).ToList();

        return _lines;
    }


    /// <summary>
    /// Strictly less than the radius; the default is MaxRadiusMeters (15 m).
    /// </summary>
    private bool IsWithinRadius(DataPoint p1, DataPoint p2, double radiusMeters = MaxRadiusMeters)
    {
        double distance = GetDistanceMeters(p1, p2);
        return distance < radiusMeters;
    }

    /// <summary>
    /// Uses the capture latitude and longitude of each point's GeoPoint, not the normalized X/Y.
    /// </summary>
    private double GetDistanceMeters(DataPoint p1, DataPoint p2)
    {
        var p1pos = new Position
        {
            Latitude = p1.GeoPoint.CaptureInfo.Latitude,
            Longitude = p1.GeoPoint.CaptureInfo.Longitude
        };
        var p2pos = new Position
        {
            Latitude = p2.GeoPoint.CaptureInfo.Latitude,
            Longitude = p2.GeoPoint.CaptureInfo.Longitude
        };

        return MathExtended.FindDistanceBetweenPositions(p1pos, p2pos);
    }

    /// <summary>
    /// 0° subtracts the radius from Y and 90° adds it to X, so angles turn clockwise from the
    /// negative Y direction in normalized units.
    /// </summary>
    private System.Windows.Point CreateInfoPoint(DataPoint origin, double radius, double angleDegrees)
    {
        double angleRadians = angleDegrees * Math.PI / 180.0;
        double x = origin.X + (radius * Math.Sin(angleRadians));
        double y = origin.Y - (radius * Math.Cos(angleRadians));

        return new System.Windows.Point(x, y);
    }

    /// <summary>
    /// Plain arithmetic mean of AngleToNextPoint over the last windowSize points, or over all of
    /// them when the list is shorter; an empty list gives 0.
    /// </summary>
    public static double CalculateRunningAverage(List<DataPoint> line, int windowSize)
    {
        int ctn = line.Count;
        if (ctn == 0)
        {
            return 0;
        }

        var windowPoints = line.Skip(Math.Max(0, ctn - windowSize)).ToList();
        return windowPoints.Select(dp => dp.AngleToNextPoint).Average();
    }

    /// <summary>
    /// Four axis and four diagonal unit offsets; positive dy is labelled down.
    /// </summary>
    private static readonly List<(int dx, int dy)> Directions = new()
        {
            (1, 0),   // right
            (-1, 0),  // left
            (0, 1),    // down
            (0, -1),   // up

            (1, 1),    // right-down
            (1, -1),    // right-up
            (-1, 1),    // left-down
            (-1, -1)   // left-up

        };

    /// <summary>
    /// Rotates the atan2 result by -90° and wraps it into [0, 360): a step in +Y gives 0 and a step
    /// in +X gives 270.
    /// </summary>
    private double CalculateAngle(DataPoint p1, DataPoint p2)
    {
        double deltaX = p2.X - p1.X;
        double angle = Math.Atan2(p2.Y - p1.Y, deltaX) * (180d / Math.PI);

        angle -= 90;

        if (angle < 0)
        {
            angle += 360;
        }

        return angle;
    }
    /// <summary>
    /// Both longitudes come first, then both latitudes; Detect's (minWE, maxWE, maxSN, maxSN)
    /// measures west to east along the northern edge.
    /// </summary>
    internal static double GetDistanceMeters(double x0, double x1, double y0, double y1)
    {
        var pos1 = new Position
        {
            Latitude = y0,
            Longitude = x0
        };
        var pos2 = new Position
        {
            Latitude = y1,
            Longitude = x1
        };

        return MathExtended.FindDistanceBetweenPositions(pos1, pos2);
    }
}
