using System.Collections.Generic;
using System.Linq;
using ObvoNo.Model.Line;

namespace ObvoNo.Model.Geo;

/// <summary>
/// Renumbers detected lines with one running counter shared across all bearing groups, so numbers
/// never overlap between groups. Each point is also stamped with its line's new number.
/// </summary>
public static class DetectedLineNumberRemapper
{
    /// <summary>
    /// Public method that remaps line numbers in a list of detected lines based on their bearings. 
    /// The method groups lines by bearing, orders them by their line numbers, and numbers them 
    /// consecutively across all bearing groups. 
    /// The remapped line numbers are then added to the resulting list of detected lines.
    /// </summary>
    /// <param name="captureLines"></param>
    /// <returns></returns>
    public static List<ObvoNo.Model.Line.DetectedLine> Remap(List<ObvoNo.Model.Line.DetectedLine> captureLines)
    {
        // Line numbers start at 1, because the remap pre-increments this counter before each use.
        var lineNo = 0;
        // group the lines by their bearing
        var lineGroupsByBearing = GroupLinesByBearingAndPolarOpposite(captureLines);
        List<ObvoNo.Model.Line.DetectedLine> reMappedCaptureLines = new List<ObvoNo.Model.Line.DetectedLine>();
        // recreate the line in the groups with a proper line no
        foreach (var bearingGroup in lineGroupsByBearing)
        {
            var originalLinesInBearing = lineGroupsByBearing[bearingGroup.Key];
            // Unlike the capture remapper, the sorted list is the one renumbered here, so old
            // numbering order decides the order within a group.
            var lineGroup = originalLinesInBearing.OrderBy(l => l.Number).ToList();
            var contiguous = IsLineNumberingContiguous(lineGroup);

            // lineNo is passed by reference and carries on into the next group. For example,
            // groups of 3 and 2 lines get numbers 1 to 3 and 4 to 5.
            var reMapped = RemapLineNumbers(lineGroup, ref lineNo);
            reMappedCaptureLines.AddRange(reMapped);
        }
        return reMappedCaptureLines;
    }
    private static Dictionary<Bearing, List<ObvoNo.Model.Line.DetectedLine>> GroupLinesByBearing(List<ObvoNo.Model.Line.DetectedLine> captureLines)
    {
        return captureLines
            .GroupBy(line => line.Bearing)
            .ToDictionary(group => group.Key, group => group.ToList());
    }
    private static List<ObvoNo.Model.Line.DetectedLine> RemapLineNumbersAdvanced(List<ObvoNo.Model.Line.DetectedLine> lineGroup, ref int lineNo)
    {
        if (!lineGroup.Any())
        {
            return new List<ObvoNo.Model.Line.DetectedLine>();
        }
        var (smallerBearing, largerBearing) = FindPredominantDirections(lineGroup);
        List<DataPoint> dataPoints = new List<DataPoint>();
        foreach (var line in lineGroup) 
        {
            var (X, Y) = line.GetCentroid();
            dataPoints.Add(new DataPoint(-1,X,Y,-1,-1));
        }
        var increasingLineNumbers = BearingCalculator.IsIncreasingDirection(largerBearing);
        var indexes = GetIndicesSortedByBearing(dataPoints, largerBearing); // larger bearing
        // When counting down, the group starts at its highest slot so that it still fills exactly
        // lineNo+1 to lineNo+Count. For example, with lineNo 4 and 3 lines it numbers 7, 6, 5.
        var newLineNo = increasingLineNumbers ? lineNo + 1 : lineGroup.Count + lineNo;
        var increment = increasingLineNumbers ? 1 : -1;
        var result = new List<ObvoNo.Model.Line.DetectedLine>();
        for (int i = 0; i < lineGroup.Count; i++)
        {
            // indexes holds positions in dataPoints, which was built in the same order as
            // lineGroup, so each index picks the matching line.
            ObvoNo.Model.Line.DetectedLine originalLine = lineGroup[indexes[i]];
            originalLine.Number = newLineNo;
            foreach (var point in originalLine.Points)
            {
                point.LineNumber = originalLine.Number;
            }
            // prepare for next line
            newLineNo += increment;
            result.Add(originalLine);
        }
        // The counter moves by the group size in both directions, so the next group always starts
        // above this one.
        lineNo = lineNo + lineGroup.Count;
        return result;
    }
    private static List<ObvoNo.Model.Line.DetectedLine> RemapLineNumbers(List<ObvoNo.Model.Line.DetectedLine> lineGroup, ref int lineNo)
    {
        if (!lineGroup.Any())
        {
            return new List<ObvoNo.Model.Line.DetectedLine>();
        }
        var result = new List<ObvoNo.Model.Line.DetectedLine>();
        for (int i = 0; i < lineGroup.Count; i++)
        {
            ObvoNo.Model.Line.DetectedLine originalLine = lineGroup[i];
            // Points must carry the same number as their line, so they are overwritten together.
            originalLine.Number = ++lineNo;
            foreach (var point in originalLine.Points)
            {
                point.LineNumber = originalLine.Number;
            }
            result.Add(originalLine);
        }
        return result;
    }
    public static List<int> GetIndicesSortedByBearing(List<DataPoint> points, Bearing mappingDirection)
    {
        double angle = BearingCalculator.ToAngle(mappingDirection);
        // The angle is split into four 90-degree sectors. Angles of 360 or more, or below 0, fall
        // into the last branch. Y grows to the south, as in the map's normalised square.
        if (angle >= 45f && angle < 135f) // East
        {
            return GetIndicesByX(points, true); // increasing 
        }
        else if (angle >= 135f && angle < 225f) // South
        {
            return GetIndicesByY(points, true); // increasing
        }
        else if (angle >= 225f && angle < 315f) // West
        {
            return GetIndicesByX(points, false); // decreasing
        }
        else // North (315–360 or 0–45)
        {
            return GetIndicesByY(points, false); // decreasing
        }
    }
    public static List<int> GetIndicesByX(List<DataPoint> points, bool increasingValues)
    {
        if (increasingValues)
        {
            return Enumerable.Range(0, points.Count).OrderBy(i => points[i].X).ToList();
        }
        else
        {
            return Enumerable.Range(0, points.Count).OrderByDescending(i => points[i].X).ToList();

        }
    }
    public static List<int> GetIndicesByY(List<DataPoint> points, bool increasingValues)
    {
        if (increasingValues)
        {
            return Enumerable.Range(0, points.Count).OrderBy(i => points[i].Y).ToList();
        }
        else
        {
            return Enumerable.Range(0, points.Count).OrderByDescending(i => points[i].Y).ToList();
        }
    }
    public static DataPoint GetPointClosestToOrigin(List<DataPoint> points)
    {
        if (points.Count == 0)
        {
            // An empty list returns null despite the non-nullable return type, so callers must
            // check for it.
            return null!;
        }
        DataPoint closestPoint = points[0];
        // Starting at infinity means the first point with a finite distance always replaces it. If
        // every distance is NaN, the first point is returned.
        double minDistance = double.PositiveInfinity;
        foreach (var point in points)
        {
            double distance = point.DistanceToOrigin();
            if (distance < minDistance)
            {
                minDistance = distance;
                closestPoint = point;
            }
        }
        return closestPoint;
    }
    public static List<int> GetIndicesOfClosestPoints(List<DataPoint> points, int maxPoints,DataPoint targetPoint = null)
    {
        // Limits the request to the points available, so Take never comes up short. A negative
        // maxPoints returns an empty list.
        if (points.Count < maxPoints)
        {
            maxPoints = points.Count;
        }
        if (targetPoint == null)
        {
            // Without a target, distances are measured from (0, 0).
            targetPoint = new DataPoint(-1, 0, 0,-1,-1);
        }
        // create list of (index, distance)
        var indexedDistances = new List<(int Index, double Distance)>();
        for (int i = 0; i < points.Count; i++)
        {
            double dist = points[i].DistanceTo(targetPoint);
            indexedDistances.Add((i, dist));
        }
        // sort by distance
        indexedDistances.Sort((a, b) => a.Distance.CompareTo(b.Distance));
        // take first maxPoints, project to indices
        return indexedDistances.Take(maxPoints).Select(d => d.Index).ToList();
    }

    /// <summary>
    /// Groups line segments by their bearing and polar opposite. If the number of line segments with the 
    /// polar opposite bearing is larger, or if equal but lexically smaller, the line segments will be grouped 
    /// under the polar opposite bearing.
    /// </summary>
    public static Dictionary<Bearing, List<ObvoNo.Model.Line.DetectedLine>> GroupLinesByBearingAndPolarOpposite(List<ObvoNo.Model.Line.DetectedLine> captureLines)
    {
        // Step 1: Group by directional bearing
        var bearingGroups = GroupLinesByBearing(captureLines);
        // Step 2: Count how many lines fall under each bearing before merging
        var bearingCounts = bearingGroups.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Count);
        // Step 3: Prepare reference tracking
        var originalIndex = new Dictionary<ObvoNo.Model.Line.DetectedLine, int>(ReferenceEqualityComparer.Instance);
        for (int i = 0; i < captureLines.Count; i++)
        {
            originalIndex[captureLines[i]] = i;
        }
        // Step 4: Merge opposite bearings while preserving original order
        var bearingGroupsByPolarOpposite = new Dictionary<Bearing, List<ObvoNo.Model.Line.DetectedLine>>();
        var processed = new HashSet<Bearing>();
        foreach (var kvp in bearingGroups)
        {
            var bearing1 = kvp.Key;
            var bearing2 = BearingCalculator.PolarOpposite(bearing1);
            if (processed.Contains(bearing1) || processed.Contains(bearing2))
            {
                continue;
            }
            Bearing canonicalBearing = GetCanonicalBearing(bearing1, bearing2, bearingCounts);
            var mergedList = new List<ObvoNo.Model.Line.DetectedLine>(bearingGroups[bearing1]);
            if (bearingGroups.TryGetValue(bearing2, out var oppositeLines))
            {
                mergedList.AddRange(oppositeLines);
            }
            // Sort back to original order
            mergedList.Sort((a, b) => originalIndex[a].CompareTo(originalIndex[b]));
            // Each group keeps input order. That order only sets the order of the list handed in,
            // because Remap sorts by number before renumbering.
            bearingGroupsByPolarOpposite[canonicalBearing] = mergedList;
            processed.Add(bearing1);
            processed.Add(bearing2);
        }
        return bearingGroupsByPolarOpposite;
    }
    private static Bearing GetCanonicalBearing(Bearing b1, Bearing b2,
        IReadOnlyDictionary<Bearing, int> bearingCounts)
    {
        int count1 = bearingCounts.TryGetValue(b1, out var c1) ? c1 : 0;
        int count2 = bearingCounts.TryGetValue(b2, out var c2) ? c2 : 0;
        if (count1 > count2)
        {
            return b1;
        }
        else if (count2 > count1)
        {
            return b2;
        }
        // If tie, use lexicographically lowest enum
        return b1 < b2 ? b1 : b2;
    }
    public static bool IsLineNumberingContiguous(List<ObvoNo.Model.Line.DetectedLine> captureLineGroup)
    {
        if (captureLineGroup == null || captureLineGroup.Count == 0)
        {
            return true;
        }
        for (int i = 0; i < captureLineGroup.Count - 1; i++)
        {
            var currentLine = captureLineGroup[i];
            var nextLine = captureLineGroup[i + 1];

            if (nextLine.Number > currentLine.Number + 1)  // Small gap, we may recover
            {
                return false; // Gap detected
            }
            else if (nextLine.Number < currentLine.Number) // Reversing direction, no recovery
            {
                return false;
            }
        }
        return true;
    }
    public static (int minLineNo, int maxLineNo) GetLineNumberRange(List<ObvoNo.Model.Line.DetectedLine> captureLineGroup)
    {
        if (captureLineGroup == null || captureLineGroup.Count == 0)
        {
            return (0, 0);
        }
        int minLineNo = captureLineGroup[0].Number;
        int maxLineNo = minLineNo;
        foreach (var line in captureLineGroup)
        {
            if (line.Number < minLineNo) minLineNo = line.Number;
            if (line.Number > maxLineNo) maxLineNo = line.Number;
        }
        return (minLineNo, maxLineNo);
    }
    public static (Bearing, Bearing) FindPredominantDirections(List<ObvoNo.Model.Line.DetectedLine> captureLineGroup)
    {
        if (captureLineGroup == null || captureLineGroup.Count == 0)
        {
            return (Bearing.None,Bearing.None);
        }
        // first group the lines by their bearing
        var bearingFrequency = captureLineGroup
            .GroupBy(l => l.Bearing)
            .ToDictionary(g => g.Key, g => g.Count());
        Bearing mostCommonLineDirection;
        // At least one line exists here, so this branch never runs.
        if (bearingFrequency.Count == 0)
        {
            mostCommonLineDirection = Bearing.None;
        }
        else
        {
            mostCommonLineDirection = bearingFrequency
                .OrderByDescending(kv => kv.Value)
                .ThenBy(kv => kv.Key) // resolves ties by lower enum order
                .First().Key;
        }
        int increasing = 0;
        int decreasing = 0;
        for (int i = 0; i < captureLineGroup.Count - 1; i++)
        {
            var current = captureLineGroup[i].Number;
            var next = captureLineGroup[i + 1].Number;
            if (next > current)
            {
                increasing++;
            }
            else if (next < current)
            {
                decreasing++;
            }
        }
        bool preferIncreasing = increasing >= decreasing;
        Bearing perpendicularBearing = BearingCalculator.Perpendicular(mostCommonLineDirection);
        Bearing other = preferIncreasing
            ? perpendicularBearing
            : BearingCalculator.PolarOpposite(perpendicularBearing);
        // Returns the dominant line bearing together with a crossing heading that follows the old
        // numbering trend. A tie between up and down steps favours the increasing side.
        return (mostCommonLineDirection, other);
    }
}
