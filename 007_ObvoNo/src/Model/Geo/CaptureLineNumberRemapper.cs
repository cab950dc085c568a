using ObvoNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace ObvoNo.Model.Geo
{
    /// <summary>
    /// Renumbers capture lines in place: the same CaptureLine objects come back with new Number and
    /// Marker values, grouped so that lines flown in a bearing or its polar opposite share one
    /// group.
    /// </summary>
    public static class CaptureLineNumberRemapper
    {
        /// <summary>
        /// Public method that remaps line numbers in a list of capture lines based on their bearings. 
        /// The method groups lines by bearing, orders them by their line numbers, and applies a remapping logic to ensure 
        /// that line numbers are contiguous within each bearing group. 
        /// The remapped line numbers are then added to the resulting list of capture lines.
        /// </summary>
        /// <param name="captureLines"></param>
        /// <returns></returns>
        public static List<CaptureLine> Remap(List<CaptureLine> captureLines)
        {
            // group the lines by their bearing and polar opposite bearing
            var lineGroupsByBearing = GroupLinesByBearingAndPolarOpposite(captureLines);
            List<CaptureLine> reMappedCaptureLines = new List<CaptureLine>();
            // recreate the line in the groups with a proper line no
            foreach (var bearingGroup in lineGroupsByBearing)
            {
                // Indexing by the key again gives the same list the loop already holds in
                // bearingGroup.Value.
                var originalLinesInBearing = lineGroupsByBearing[bearingGroup.Key];
                // The sorted copy feeds only the contiguity check; the renumbering below uses the
                // group in original input order.
                var lineGroup = originalLinesInBearing.OrderBy(l => l.Number).ToList();
                var contiguous = IsLineNumberingContiguous(lineGroup);
                // Each group is numbered from its own minimum or maximum, so two groups can end up
                // with overlapping numbers.
                var reMapped = RemapLineNumbers(originalLinesInBearing);
                reMappedCaptureLines.AddRange(reMapped);
            }
            return reMappedCaptureLines;
        }
        private static Dictionary<Bearing, List<CaptureLine>> GroupLinesByBearing(List<CaptureLine> captureLines)
        {
            return captureLines
                .GroupBy(line => line.Bearing)
                .ToDictionary(group => group.Key, group => group.ToList());
        }
        private static List<CaptureLine> RemapLineNumbers(List<CaptureLine> lineGroup)
        {

            if (!lineGroup.Any())
            {
                return new List<CaptureLine>();
            }
            // Decides whether this group counts up from its lowest number or down from its
            // highest, using the heading derived from the dominant bearing and the existing
            // numbering trend.
            bool increasingLineNumbers = BearingCalculator.IsIncreasingDirection(FindPredominantMappingDirection(lineGroup));
            // The new numbers reuse the old span's start. For example, old numbers 3, 7 and 5 give
            // a range of 3 to 7, and the lines become 3, 4, 5 counting up or 7, 6, 5 counting
            // down.
            var (minLineNo, maxLineNo) = GetLineNumberRange(lineGroup);
            int lineNo = increasingLineNumbers ? minLineNo : maxLineNo;
            var increment = increasingLineNumbers ? 1 : -1;
            var result = new List<CaptureLine>();
            for (int i = 0; i < lineGroup.Count; i++)
            {
                CaptureLine originalLine = lineGroup[i];
                originalLine.Number = lineNo;
                // marker
                if (!lineGroup[i].Reversed) { originalLine.Marker = (char)('A' + (lineNo - 1) % 26); }
                else { originalLine.Marker = (char)('a' + (lineNo - 1) % 26); }
                // prepare for next line
                lineNo += increment;
                // The input object itself is changed, so the caller's list sees the new numbers as
                // well.
                result.Add(originalLine);
            }
            return result;
        }

        /// <summary>
        /// Groups line segments by their bearing and polar opposite. If the number of line segments with the 
        /// polar opposite bearing is larger, or if equal but lexically smaller, the line segments will be grouped 
        /// under the polar opposite bearing. Also, if the polar opposite is larger, the direction of the line numbering will be 
        /// reversed.
        /// </summary>
        public static Dictionary<Bearing, List<CaptureLine>> GroupLinesByBearingAndPolarOpposite(List<CaptureLine> captureLines)
        {
            // Step 1: Group by directional bearing
            var bearingGroups = GroupLinesByBearing(captureLines);
            // Step 2: Count how many lines fall under each bearing before merging
            var bearingCounts = bearingGroups.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Count);
            // Step 3: Prepare reference tracking
            var originalIndex = new Dictionary<CaptureLine, int>(ReferenceEqualityComparer.Instance);
            // The identity comparer keys by reference, so two lines that compare equal still keep
            // their own positions. The merged groups can then be put back into input order.
            for (int i = 0; i < captureLines.Count; i++)
            {
                originalIndex[captureLines[i]] = i;
            }
            // Step 4: Merge opposite bearings while preserving original order
            var bearingGroupsByPolarOpposite = new Dictionary<Bearing, List<CaptureLine>>();
            var processed = new HashSet<Bearing>();
            foreach (var kvp in bearingGroups)
            {
                var bearing1 = kvp.Key;
                var bearing2 = BearingCalculator.PolarOpposite(bearing1);
                // Once a bearing has been merged with its opposite, that pair is skipped when the
                // loop reaches the other bearing, so no line is ever placed in two groups.
                if (processed.Contains(bearing1) || processed.Contains(bearing2))
                {
                    continue;
                }
                // The key is the bearing with more lines. On a tie it is the lower enum value, so
                // the same input always gives the same key.
                Bearing canonicalBearing = GetCanonicalBearing(bearing1, bearing2, bearingCounts);
                var mergedList = new List<CaptureLine>(bearingGroups[bearing1]);
                if (bearingGroups.TryGetValue(bearing2, out var oppositeLines))
                {
                    mergedList.AddRange(oppositeLines);
                }
                // Sort back to original order
                mergedList.Sort((a, b) => originalIndex[a].CompareTo(originalIndex[b]));
                // Each group keeps input order, not bearing order. RemapLineNumbers relies on that
                // order when it walks the lines.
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
        public static bool IsLineNumberingContiguous(List<CaptureLine> captureLineGroup)
        {
            if (captureLineGroup == null || captureLineGroup.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < captureLineGroup.Count - 1; i++)
            {
                var currentLine = captureLineGroup[i];
                var nextLine = captureLineGroup[i + 1];

                // Any step larger than one means a gap, and any step downward means the order has
                // turned back. Equal neighbouring numbers still count as contiguous.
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
        public static (int minLineNo,int maxLineNo) GetLineNumberRange(List<CaptureLine> captureLineGroup)
        {
            if (captureLineGroup == null || captureLineGroup.Count == 0)
            {
                // An empty group gives (0, 0), which cannot be told apart from a group whose only
                // line is number 0.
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
        public static Bearing FindPredominantMappingDirection(List<CaptureLine> captureLineGroup)
        {
            if (captureLineGroup == null || captureLineGroup.Count == 0)
            {
                return Bearing.None;
            }
            // first group the lines by their bearing
            var bearingFrequency = captureLineGroup
                .GroupBy(l => l.Bearing)
                .ToDictionary(g => g.Key, g => g.Count());
            Bearing mostCommonLineDirection;
            // This is only reached with at least one line, so this branch never runs.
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
            // Counts the up and down steps between neighbours in list order. Equal neighbours
            // count as neither. For example, numbers 1, 3, 2, 4 give two up steps and one down
            // step.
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
            // A tie, including a group of a single line, favours counting upward.
            bool preferIncreasing = increasing >= decreasing;
            // The result is a heading across the flight direction, not along it. It is flipped
            // when the existing numbers mostly fall.
            Bearing perpendicularBearing = BearingCalculator.Perpendicular(mostCommonLineDirection);
            return preferIncreasing
                ? perpendicularBearing
                : BearingCalculator.PolarOpposite(perpendicularBearing);
        }
    }
}
