/*
 * Compares a camera-derived GSD with a footprint-derived GSD and measures how unevenly the four
 * footprint edges vary, returning the outcome as a GsdCheckResult and logging any flagged case.
 * FootprintEdges holds the edge lengths A to D that the check reads. It also keeps an average and
 * a maximum that are filled only when Calculate, CalcAverageLength or FindMaximumLength run. Avg
 * and Max have their own setters too, so they can disagree with the edges. FootprintEdges is
 * serialized to and from JSON through a custom converter.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.FlightManagement.TerralensExtension;

///<summary>
/// 
/// Results from <see cref="GsdValidator.CheckForGsdMismatchAndEdgeVariance(double, double, FootprintEdges, double, double, double)"> 
/// GSD Validation method
/// </see>
///</summary>
public class GsdCheckResult
{
    public double GsdFromCameraCm;
    public double GsdFromFootprintCm;
    public double DeltaCm;
    public bool IsMismatch;
    public double EdgeLengthVariance;
    public string? FlagReason;
}

/// <summary>
/// 
/// A helper class to detect GSD mismatch issues and potential distortions.
/// 
/// <para>
///     Use the method <see cref="CheckForGsdMismatchAndEdgeVariance(double, double, FootprintEdges, double, double, double)">
///     <c>CheckForGsdMismatchAndEdgeVariance(
///     double, double, FootprintEdges, double = 0.5, double = 0.25, double = 100.0)</c></see> to check for GSD mismatch issues 
///     and potential distortions. 
/// </para>
/// 
/// <para>
///    The method above returns its results wrapped in a <c>GsdCheckResult</c>. 
/// </para>
///</summary>
public static class GsdValidator
{
    /// <summary>
    /// Gate for the whole check: while false, CheckForGsdMismatchAndEdgeVariance returns null
    /// before computing anything, so callers must handle a null result.
    /// </summary>
    static private bool _debug = false;
    static public GsdCheckResult? CheckForGsdMismatchAndEdgeVariance(
    double focalLengthGsd, double footprintGsd,
    FootprintEdges footprintEdges,
    double mismatchThresholdCm = 0.5,
    double maxMismatchRatio = 0.25,
    double edgeVarianceThreshold = 100.0)
    {
        if (!_debug)
            return default;

        // Absolute difference between the two GSD values; for example, 2.0 and 2.6 give 0.6.
        double deltaGsd = (focalLengthGsd >= footprintGsd) ? focalLengthGsd - footprintGsd : footprintGsd - focalLengthGsd;
        // The difference is taken relative to the camera GSD, so 0.6 / 2.0 = 0.3; a focalLengthGsd
        // of zero makes this infinity or NaN.
        double gsdMismatchRatio = deltaGsd / focalLengthGsd;

        var footprintEdgesArray = new double[] { footprintEdges.A, footprintEdges.B, footprintEdges.C, footprintEdges.D };
        // Edge length variance
        double mean = footprintEdgesArray.Average();
        // Population variance, dividing by four rather than three: edges 10, 10, 30 and 30 have
        // mean 20 and variance 100, which is not above the default threshold.
        double edgeVariance = footprintEdgesArray.Select(e => Math.Pow(e - mean, 2)).Average();

        var result = new GsdCheckResult
        {
            GsdFromCameraCm = focalLengthGsd,
            GsdFromFootprintCm = footprintGsd,
            DeltaCm = deltaGsd,
            EdgeLengthVariance = edgeVariance,
            IsMismatch = false,
            FlagReason = "OK"
        };
        // Both limits must be exceeded: with the defaults, 0.6 cm against 2.0 cm (ratio 0.3) is
        // flagged, while 0.6 against 4.0 (ratio 0.15) is not.
        if (deltaGsd > mismatchThresholdCm && gsdMismatchRatio > maxMismatchRatio)
        {
            result.IsMismatch = true;
            if (footprintGsd > focalLengthGsd)
                result.FlagReason = "Footprint GSD significantly higher – likely tilt, elevation, or metadata error.";
            else
                result.FlagReason = "Footprint GSD significantly lower – possible compression or overestimated camera altitude.";
        }
        if (edgeVariance > edgeVarianceThreshold)
        {
            result.IsMismatch = true;
            // Appends to the existing reason, so this text follows either "OK" or the GSD message
            // when both checks trip.
            result.FlagReason += " High edge length variance – irregular footprint shape may indicate oblique capture or warped projection.";
        }
        if (result.IsMismatch)
        {
            // Only flagged results are logged; an OK result returns silently.
            DalveRix.Logging.Logger.LogDebug("GSD mismatch or distortion detected!");
            DalveRix.Logging.Logger.LogDebug($"Camera GSD: {result.GsdFromCameraCm:F2} cm/pixel");
            DalveRix.Logging.Logger.LogDebug($"Footprint GSD: {result.GsdFromFootprintCm:F2} cm/pixel");
            DalveRix.Logging.Logger.LogDebug($"Edge Variance: {result.EdgeLengthVariance:F2} m²");
            DalveRix.Logging.Logger.LogDebug("Reason: " + result.FlagReason);
        }

        return result;
    }
}
[JsonConverter(typeof(FootprintEdgesJsonConverter))]
public class FootprintEdges
{
    private double _a;
    private double _b;
    private double _c;
    private double _d;
    private double _avg;
    private double _max;
    public double A { get => _a; set { _a = value; } }
    public double B { get => _b; set { _b = value; } }
    public double C { get => _c; set { _c = value; } }
    public double D { get => _d; set { _d = value; } }
    public double Avg { get => _avg; set { _avg = value; } }
    public double Max { get => _max; set { _max = value; } }

    /// <summary>
    /// Refreshes Avg and Max from the current edges; run it after setting A to D.
    /// </summary>
    public void Calculate()
    {
        CalcAverageLength();
        FindMaximumLength();
    }
    public double CalcAverageLength()
    {
        _avg = (_a + _b + _c + _d) / 4.0;
        return _avg;
    }

    public double FindMaximumLength()
    {
        // Nested Math.Max picks the largest of the four edges; a NaN edge makes the result NaN.
        _max = Math.Max(_a, Math.Max(_b, Math.Max(_c, _d)));
        return _max;
    }

    /// <summary>
    /// Prints the stored Avg and Max, which are out of date unless Calculate ran after the last
    /// edge change.
    /// </summary>
    public override string ToString() => $"a: {A.ToString("0.00")} " +
                                         $"b: {B.ToString("0.00")} " +
                                         $"c: {C.ToString("0.00")} " +
                                         $"d: {D.ToString("0.00")} " +
                                         $"avg: {Avg.ToString("0.00")} " +
                                         $"max: {Max.ToString("0.00")}";
}
