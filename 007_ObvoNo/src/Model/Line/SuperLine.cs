/*
 * Groups data points under one representative point and collects such points, together with their
 * source detected lines, into one combined line.
 */
using System.Collections.Generic;

namespace ObvoNo.Model.Line;

internal class SuperLinePoint
{
    public int Number { get; set; }
    public DataPoint RepresentativePoint { get; set; }
    /// <summary>
    /// Both lists are get-only, so callers fill them but cannot replace them.
    /// </summary>
    public List<DataPoint> OriginalPoints { get; } = new();
}

internal class SuperLine
{
    public List<DetectedLine> SourceLines { get; } = new();
    public List<SuperLinePoint> Points { get; } = new();
}
