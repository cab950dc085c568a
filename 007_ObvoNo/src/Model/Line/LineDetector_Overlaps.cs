/*
 * Finds relations between lines. AnalyzeLineOverlap checks each pair of near-parallel lines,
 * measures in metres how close each point of one line comes to the other, and groups overlapping
 * lines under a primary. AnalyzeConnectivity marks lines with points within 15 m of another line
 * as pass partners (same direction) or terminal partners (opposite direction), then hands the list
 * to the renumbering steps.
 */
using System.Text;

using VelvaTo.Utils;
using DalveRix.Logging;
using ObvoNo.Model.Geo;
using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Line;

public partial class LineDetector
{
    /// <summary>
    /// The two scale arguments are metres per normalized unit as passed by Detect. Overlap lists
    /// from earlier calls are cleared first, and the returned list holds only primaries with at
    /// least one overlapping line.
    /// </summary>
    private List<DetectedLine> AnalyzeLineOverlap(List<DetectedLine> lines, double maxDuplicateDistance, double clusterWidthMeters, double clusterHeightMeters, P1WindowsFoundation.ProjectLog.ProjectLog projectLog)
    {
        var resolved = new List<DetectedLine>();
        if (lines == null || lines.Count == 0)
        {
            Logger.LogInformation("AnalyzeLineOverlap: No lines to analyze.");
            return resolved;
        }

        // A zero or negative scale returns no overlaps, which ends Detect's combine loop.
        if (clusterWidthMeters <= 0 || clusterHeightMeters <= 0)
        {
            Logger.LogWarning($"AnalyzeLineOverlap: Invalid cluster size W={clusterWidthMeters:F2}m H={clusterHeightMeters:F2}m.");
            return resolved;
        }

        foreach (var l in lines)
        {
            l.OverlappingLines.Clear();
        }

        double distanceThreshold = maxDuplicateDistance;

        Logger.LogInformation($"AnalyzeLineOverlap: start (distanceThreshold={distanceThreshold:F2}m");

        // track mapping from line -> primary for resolved assignments
        Dictionary<DetectedLine, DetectedLine> resolvedMap = new();

        // Each unordered pair is examined once, as the inner index starts after the outer.
        for (int iPrim = 0; iPrim < lines.Count; iPrim++)
        {
            var line = lines[iPrim];
            if (line.Points == null || line.Points.Count == 0) continue;

            for (int iOther = iPrim + 1; iOther < lines.Count; iOther++)
            {
                var other = lines[iOther];
                if (other.Points == null || other.Points.Count == 0) continue;

                // Lines already combined share a number, so they are never paired again.
                if (other.Number == line.Number)
                {
                    Logger.LogInformation($"AnalyzeLineOverlap: Skip line {line.Number}.{line.Pass} and {other.Number}.{other.Pass}");

                    continue;
                }

                // A pair counts as parallel when within 10° of the same or the reverse bearing;
                // any other pair is skipped as crossing.
                double brg1 = Math.Abs(MathExtended.DeltaAngleDegrees(line.BearingAngle, other.BearingAngle));
                double brg3 = Math.Abs(MathExtended.DeltaAngleDegrees(line.BearingAngle, other.BearingAngle + 180));
                if (brg1 > 10 && brg3 > 10)
                {
                    Logger.LogInformation($"AnalyzeLineOverlap: Line {line.Number}.{line.Pass} and {other.Number}.{other.Pass} are crossing, angle: {Math.Min(brg1, brg3):F2}");

                    continue;
                }

                int primWithinThreshold = 0;
                double globalMin = double.MaxValue;
                double globalMax = double.MinValue;
                double sum = 0.0;

                // compute metric deltas in meters using cluster normalization
                foreach (var p in line.Points)
                {
                    // find min distance from this point to other line (measured in meters)
                    double minMeters = double.MaxValue;
                    if (other.Points.Count == 1)
                    {
                        var o = other.Points[0];
                        // X/Y are normalized over all captures, so scaling by the meters per
                        // normalized unit gives approximate meters.
                        double dxm = (p.X - o.X) * clusterWidthMeters;
                        double dym = (p.Y - o.Y) * clusterHeightMeters;
                        minMeters = Math.Sqrt(dxm * dxm + dym * dym);
                    }
                    else
                    {
                        for (int k = 0; k < other.Points.Count - 1; k++)
                        {
                            var a = other.Points[k];
                            var b = other.Points[k + 1];

                            // convert to meters
                            double ax = a.X * clusterWidthMeters;
                            double ay = a.Y * clusterHeightMeters;
                            double bx = b.X * clusterWidthMeters;
                            double by = b.Y * clusterHeightMeters;
                            double px = p.X * clusterWidthMeters;
                            double py = p.Y * clusterHeightMeters;

                            // vector AB
                            double abx = bx - ax;
                            double aby = by - ay;

                            // vector AP
                            double apx = px - ax;
                            double apy = py - ay;

                            // squared length of AB
                            double ab2 = abx * abx + aby * aby;

                            double dist;
                            if (ab2 <= 1e-12)
                            {
                                // degenerate segment: distance to point A
                                dist = Math.Sqrt(apx * apx + apy * apy);
                            }
                            else
                            {
                                // projection scalar
                                double t = (apx * abx + apy * aby) / ab2;
                                // clamp t to [0,1] to keep projection on the segment
                                t = Math.Max(0.0, Math.Min(1.0, t));
                                // closest point on segment
                                double cx = ax + t * abx;
                                double cy = ay + t * aby;
                                // distance to closest point
                                double dx = px - cx;
                                double dy = py - cy;
                                dist = Math.Sqrt(dx * dx + dy * dy);
                            }

                            if (dist < minMeters) minMeters = dist;
                        }
                    }

                    if (minMeters <= distanceThreshold) primWithinThreshold++;
                    if (minMeters < globalMin) globalMin = minMeters;
                    if (minMeters > globalMax) globalMax = minMeters;
                    sum += minMeters;
                }

                // A single point within the threshold is enough to treat the pair as overlapping.
                if (primWithinThreshold > 0)
                {
                    // choose primary: more points wins; tie -> smaller number
                    var primaryCandidate = line;
                    var secondaryCandidate = other;
                    if (other.Points.Count > line.Points.Count || (other.Points.Count == line.Points.Count && other.Number < line.Number))
                    {
                        primaryCandidate = other;
                        secondaryCandidate = line;
                    }

                    // If either is already primary, merge remaining there
                    if (resolved.Contains(primaryCandidate))
                    {
                        primaryCandidate.OverlappingLines.Add(secondaryCandidate);
                        resolvedMap.TryAdd(secondaryCandidate, primaryCandidate);
                    }
                    else if (resolved.Contains(secondaryCandidate))
                    {
                        secondaryCandidate.OverlappingLines.Add(primaryCandidate);
                        resolvedMap.TryAdd(primaryCandidate, secondaryCandidate);
                    }
                    else if (resolvedMap.ContainsKey(primaryCandidate))
                    {
                        // if primary is labeled secondary already link to its primary
                        resolvedMap[primaryCandidate].OverlappingLines.Add(secondaryCandidate);
                        resolvedMap.TryAdd(secondaryCandidate, resolvedMap[primaryCandidate]);
                    }
                    else if (resolvedMap.ContainsKey(secondaryCandidate))
                    {
                        // if secondary is labeled secondary already link to its primary
                        resolvedMap[secondaryCandidate].OverlappingLines.Add(primaryCandidate);
                        resolvedMap.TryAdd(primaryCandidate, resolvedMap[secondaryCandidate]);
                    }
                    else
                    {
                        // Neither line is known yet, so the primary starts a new group.
                        primaryCandidate.OverlappingLines.Add(secondaryCandidate);
                        if (!resolved.Contains(primaryCandidate))
                        {
                            resolved.Add(primaryCandidate);
                        }
                        resolvedMap.TryAdd(secondaryCandidate, primaryCandidate);
                    }
                }
            }
        }

        // The group summary goes to the project log only when one is given.
        StringBuilder sb = new StringBuilder();
        // print resolved overlaps
        foreach (var primary in resolved)
        {
            var text = $"line {primary.Number}.{primary.Pass}:";
            sb.AppendLine(text);
            Logger.LogDebug(text);

            foreach (var q in primary.OverlappingLines)
            {
                var tx = $"  line {q.Number}.{q.Pass}:";
                sb.AppendLine(tx);
                Logger.LogDebug(tx);
            }
        }
        projectLog?.Add(LogEntry.Information("Line Detection", $"Overlapping Lines: {resolved.Count}", sb.ToString()));

        Logger.LogInformation($"AnalyzeLineOverlap: completed. Lines with overlaps: {resolved.Count}");

        return resolved;
    }


    /// <summary>
    /// Compares every point of each line with every point of every other line, so cost grows with
    /// the square of the point count. Afterwards the lines are remapped, multi-pass partners are
    /// folded onto their lowest partner's number, and numbers are compressed to 1..n; the
    /// compressed list is sorted but assigned only locally, so the caller's list keeps its order
    /// while numbers change in place.
    /// </summary>
    public void AnalyzeConnectivity(List<DetectedLine> lines, ProjectLog projectLog)
    {
        if (lines == null || lines.Count == 0)
        {
            return;
        }

        for (int i = 0; i < lines.Count; i++)
        {
            var lineA = lines[i];
            foreach (var pA in lineA.Points)
            {
                for (int j = 0; j < lines.Count; j++)
                {
                    if (i == j) continue;
                    var lineB = lines[j];

                    foreach (var pB in lineB.Points)
                    {
                        if (IsWithinRadius(pA, pB, MaxRadiusMeters))
                        {
                            // Set for any close point pair, at either end or in the middle of the
                            // line.
                            lineA.HasSharedStartPointLocale = true;

                            // If directions match -> line partners
                            double delta = MathExtended.DeltaAngleDegrees(lineA.BearingAngle, lineB.BearingAngle);

                            // Same bearing or within 10° makes a pass partner; opposite bearing or
                            // at least 170° apart makes a terminal partner. Partner numbers are
                            // stored once each.
                            if (lineB.Bearing == lineA.Bearing || Math.Abs(delta) <= 10)
                            {
                                if (!lineA.PassPartners.Contains(lineB.Number))
                                {
                                    lineA.PassPartners.Add(lineB.Number);
                                }
                            }
                            // If directions are opposite -> terminal partners
                            else if (BearingCalculator.IsOpposite(lineB.Bearing, lineA.Bearing) || Math.Abs(delta) >= 170)
                            {
                                if (!lineA.TerminalPartners.Contains(lineB.Number))
                                {
                                    lineA.TerminalPartners.Add(lineB.Number);
                                }
                            }
                            else
                            {
                                Logger.LogDebug($"Lines {lineA.Number} ({lineA.Bearing}) and {lineB.Number} ({lineB.Bearing}) are crossing but not parallel. Angle {delta}");
                            }
                        }
                    }
                }
            }
        }

        // ===============================================================
        //  Grouping-aware line number update
        // ===============================================================

        DetectedLineNumberRemapper.Remap(lines);

        // Multi-pass normalization
        ReassignLineNumberingForMultiPassLines(lines);

        // Compress numbering to eliminate any "holes" in the numbering (e.g. 1, 2, 3, 4, 7, 10)
        lines = ReassignLineNumberingForContiguousAscent(lines);
    }
}
