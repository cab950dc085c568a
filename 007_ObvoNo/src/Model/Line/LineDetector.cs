/*
 * Combines lines that overlap into shared numbering. For each root with overlapping lines,
 * CombineLines gathers the points of the root and its children in time order and clusters them
 * greedily by distance into superline points. It then renumbers each point's NumberInLine by its
 * cluster and globally renumbers lines so that every child shares its root's number with a higher
 * pass. EstimateDistanceForDuplicates supplies the cluster distance.
 */
using System.Collections.Generic;
using System.Linq;

using DalveRix.Logging;
using ObvoNo.Model.Geo;

namespace ObvoNo.Model.Line;

public partial class LineDetector
{
    /// <summary>
    /// Radius for IsWithinRadius and for connectivity partner detection.
    /// </summary>
    private const double MaxRadiusMeters = 15;

    /// <summary>
    /// Children take the root's number and pass 2, 3, ... in OverlappingLines order; the root keeps
    /// its own pass. No line is removed, so child lines and their points stay in lines.
    /// </summary>
    private void CombineLines(List<DetectedLine> lines, List<DetectedLine> linesWithOverlap,
        double maxDuplicateDistance, P1WindowsFoundation.ProjectLog.ProjectLog projectLog)
    {
        if (lines == null || lines.Count == 0 || linesWithOverlap == null || linesWithOverlap.Count == 0)
        {
            Logger.LogInformation("CombineLines: nothing to combine.");
            return;
        }

        int groupIndex = 0;

        // ---- Build SuperLines (do NOT remove child lines) ----
        foreach (DetectedLine root in linesWithOverlap)
        {
            var group = new List<DetectedLine> { root };
            foreach (DetectedLine child in root.OverlappingLines)
            {
                group.Add(child);
                child.Number = root.Number;
                child.Pass = group.Count;
            }

            groupIndex++;
            var super = new SuperLine();
            super.SourceLines.AddRange(group);

            DataPoint[] pointsCombined = group
                .Where(l => l.Points != null)
                .SelectMany(l => l.Points)
                .Where(p => p != null)
                .OrderBy(p => p.Timestamp)
                .ThenBy(p => p.EventId)
                .ThenBy(p => p.GeoIndex0)
                .ToArray();

            // Greedy clustering: each point joins the nearest existing SuperLine point within
            // maxDuplicateDistance, otherwise it starts a new one.
            foreach (DataPoint p in pointsCombined)
            {
                int existingIndex = -1;
                double minDist = double.MaxValue;
                for (int i = 0; i < super.Points.Count; i++)
                {
                    double d = GetDistanceMeters(p, super.Points[i].RepresentativePoint);
                    if (d < minDist)
                    {
                        minDist = d;
                        existingIndex = i;
                    }
                }

                if (existingIndex >= 0 && minDist <= maxDuplicateDistance)
                {
                    SuperLinePoint sp = super.Points[existingIndex];
                    if (!sp.OriginalPoints.Contains(p))
                    {
                        sp.OriginalPoints.Add(p);
                    }
                }
                else
                {
                    // Cluster numbers follow the time order of their first points, starting at 1.
                    var sp = new SuperLinePoint { Number = super.Points.Count + 1, RepresentativePoint = p };
                    sp.OriginalPoints.Add(p);
                    super.Points.Add(sp);
                }
            }

            // ---- Re-number child lines and their points to use SuperLine numbering (absolute numbering) ----
            // Build lookup: GeoIndex0 -> superPoint number
            var geoIndexToSuperNumber = new Dictionary<int, int>();
            foreach (SuperLinePoint sp in super.Points)
            {
                foreach (DataPoint p in sp.OriginalPoints)
                {
                    if (!geoIndexToSuperNumber.ContainsKey(p.GeoIndex0))
                    {
                        geoIndexToSuperNumber[p.GeoIndex0] = sp.Number;
                    }
                }
            }

            // For each child (and root) line, update DataPoint numbering and sort by superpoint numbering.
            foreach (DetectedLine line in group)
            {
                if (line.Points == null || line.Points.Count == 0)
                {
                    continue;
                }

                // Sort points by mapped superpoint number (fallback to timestamp)
                line.Points = line.Points
                    .OrderBy(p => geoIndexToSuperNumber.TryGetValue(p.GeoIndex0, out int number) ? number : int.MaxValue)
                    .ThenBy(p => p.Timestamp)
                    .ThenBy(p => p.EventId)
                    .ToList();

                // Assign absolute numbering to DataPoint (use superpoint number when available)
                foreach (DataPoint p in line.Points)
                {
                    if (geoIndexToSuperNumber.TryGetValue(p.GeoIndex0, out int superNum))
                    {
                        p.NumberInLine = superNum;
                        // Also sync GeoPoint set members
                        if (p.GeoPointSet != null)
                        {
                            foreach (GeoPoint gp in p.GeoPointSet)
                            {
                                if (gp.DataPoint != null)
                                {
                                    gp.DataPoint.NumberInLine = superNum;
                                }
                            }
                        }
                    }
                }
            }

            Logger.LogInformation($"CombineLines: group {groupIndex} (root {root.Number}.{root.Pass}) combined {group.Count} lines into superline with {super.Points.Count} unique points.");
        }

        // ---- Final global renumber (no loss of child lines) ----
        int assigned = 0;
        // Lines are visited by number then pass; pass 0 or 1 gets the next number and higher
        // passes reuse it. Example: (1,1), (2,1), (2,2), (5,1) become 1, 2, 2, 3, and each line's
        // points take its number and pass.
        foreach (DetectedLine line in lines.OrderBy(l => l.Number).ThenBy(l => l.Pass))
        {
            if (line.Pass <= 1)
            {
                line.Number = ++assigned;
            }
            else
            {
                line.Number = assigned;
            }

            foreach (DataPoint p in line.Points ?? Enumerable.Empty<DataPoint>())
            {
                p.LineNumber = line.Number;
                p.Pass = line.Pass;
            }
        }
    }

    /// <summary>
    /// Half the mean spacing between consecutive points of the line with most points: 5 points 20 m
    /// apart give 80/4 = 20, so 10 m. With no line of two or more points it stays 50 m.
    /// </summary>
    private double EstimateDistanceForDuplicates(List<DetectedLine> lines)
    {
        double fallback = 50;
        // Prefer a line with most points
        DetectedLine? sample = lines.Where(l => l.Points != null && l.Points.Count > 0).OrderByDescending(l => l.Points.Count).FirstOrDefault();
        if (sample != null && sample.Points.Count > 1)
        {
            double sum = 0.0;
            for (int i = 0; i < sample.Points.Count - 1; i++)
            {
                sum += GetDistanceMeters(sample.Points[i], sample.Points[i + 1]);
            }
            fallback = (sum / (sample.Points.Count - 1)) / 2.0;
            Logger.LogInformation($"EstimateDistanceForDuplicates: line with most points: {sample.Number}.{sample.Pass} ({sample.Points.Count} points) distance={fallback:F2}m.");
        }
        return fallback;
    }
}
