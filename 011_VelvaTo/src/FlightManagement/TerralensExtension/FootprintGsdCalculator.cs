/*
 * Turns the four ground corners of an image footprint into a ground sample distance. CalculateGsd
 * checks that the corners run clockwise around the center and re-sorts them with the ground track
 * when they do not. It then rotates the list to start at the northwest-most point, measures the
 * four edges, and divides a footprint length by the larger image pixel dimension. A debug flag
 * adds comparisons between sorting with and without the ground track. Counters, kept across calls
 * on the singleton, cap how often some warnings repeat.
 */
using SolviZa;
using VelvaTo.Utils;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvaTo.FlightManagement.TerralensExtension;

public class FootprintGsdCalculator
{
    /// <summary>
    /// Caps the two debug-only clockwise warnings; kResequenceIssueCountMax caps the resequence
    /// warning in the same way.
    /// </summary>
    private const int kClockwiseIssueCountMax = 5;
    
    /// <summary>
    /// Selects the diagnostic branch of CalculateGsd, which logs sorting and oblique comparisons.
    /// </summary>
    private bool _debug = false;
    
    /// <summary>
    /// While true, the method is picked per call from isOblique and _defaultCalculationMethod is
    /// ignored.
    /// </summary>
    private bool _autoSelectGsdFootprintCalcType = true;
    private GsdFromFootprintMethod _defaultCalculationMethod = GsdFromFootprintMethod.MaxFootprintSpan;
    
    private static FootprintGsdCalculator? _instance = null;
    
    private const int kResequenceIssueCountMax = 5;
    private int _clockwiseIssueCount = 0;
    private int _clockwiseIssueCount2 = 0;
    private int _resequenceIssueCount = 0;

    /// <summary>
    /// Returns (0, null) for null or fewer than four corners; only the first four corners after
    /// sorting and resequencing are measured. isOblique selects the GSD method.
    /// </summary>
    public (double, FootprintEdges) CalculateGsd(double pixelWidth, double pixelHeight, List<GeoPoint> corners, GeoPoint center, 
        double cameraPitch, double cameraRoll, double cameraYaw, double groundTrack, bool isOblique, bool traceInfo = false)
    {
        var gsd = 0.0;
        FootprintEdges edges;

        if (corners == null || corners.Count < 4)
        {
            Logger.LogDebug("FootprintGsdCalculator.CalculateGsd: too few corners to calculate from!");
            return (0.0, null!);
        }

        var isSortedClockwise = MathExtended.IsSortedClockwise(corners, center);
        
        var cornersSortedGroundTrack = new List<GeoPoint>();
        
        if (_debug)
        {
            var cornersSortedWithoutGroundTrack = new List<GeoPoint>();
            
            if (!isSortedClockwise)
            {
                Logger.LogDebug($"Corner sorting required...");
                cornersSortedGroundTrack = MathExtended.SortPointsClockwise(corners, center, groundTrack);
                cornersSortedWithoutGroundTrack = MathExtended.SortPointsClockwise(corners, center);

                if (!MathExtended.ArePointListsSame(cornersSortedGroundTrack, cornersSortedWithoutGroundTrack))
                {
                    Logger.LogDebug("GeoPoint list order is different!");
                }
            }

            if (cornersSortedGroundTrack.Count == 0)
            {
                // Already-clockwise corners skip sorting and leave the sorted list empty, so the
                // original list is used from here.
                cornersSortedGroundTrack = corners;
            }

            if (cornersSortedWithoutGroundTrack.Count == 0)
            {
                cornersSortedWithoutGroundTrack = corners;
            }
            
            var isSorted = MathExtended.IsSortedClockwise(cornersSortedGroundTrack, center);
             
            if (!isSorted && _clockwiseIssueCount < kClockwiseIssueCountMax)
            {
                _clockwiseIssueCount++;
                Logger.LogDebug("Did SortPointsClockwise(corners, center, groundTrack) fail to sort corners #1?");
            }

            var isSorted2 = MathExtended.IsSortedClockwise(cornersSortedWithoutGroundTrack, center);

            if (!isSorted2 && _clockwiseIssueCount2 < kClockwiseIssueCountMax)
            {
                _clockwiseIssueCount2++;
                Logger.LogDebug("Did SortPointsClockwise(corners, center) fail to sort corners #2?");
            }

            var xMax = Double.MinValue;
            var yMax = Double.MinValue;

            for (var index = 0; index < cornersSortedGroundTrack.Count; index++)
            {
                var actualDegX = Math.Abs(cornersSortedGroundTrack[index].Latitude.Degrees - cornersSortedWithoutGroundTrack[index].Latitude.Degrees);
                var actualDegY = Math.Abs(cornersSortedGroundTrack[index].Longitude.Degrees - cornersSortedWithoutGroundTrack[index].Longitude.Degrees);
                if (actualDegX > xMax){xMax = actualDegX;}
                if (actualDegY > yMax){yMax = actualDegY;}

                Logger.LogDebug($"cornersSorted[{index}] {cornersSortedGroundTrack[index].Latitude.Degrees} / {cornersSortedGroundTrack[index].Longitude.Degrees} vs {cornersSortedWithoutGroundTrack[index].Latitude.Degrees} / {cornersSortedWithoutGroundTrack[index].Longitude.Degrees} " +
                                $"Diff: {actualDegX} / {actualDegY} Max: {xMax} / {yMax}");
            }
        }
        else
        {
            if (!isSortedClockwise)
            {
                Logger.LogWarning($"Corner sorting required...");
                cornersSortedGroundTrack = MathExtended.SortPointsClockwise(corners, center, groundTrack);
                MathExtended.IsSortedClockwise(cornersSortedGroundTrack, center);

                if (!MathExtended.IsSortedClockwise(cornersSortedGroundTrack, center))
                {
                    Logger.LogWarning("Did SortPointsClockwise(corners, center, groundTrack) fail to sort corners?");
                }
            }

            // Same fallback as the debug branch: unsorted input is used as is when no sort was
            // needed.
            if (cornersSortedGroundTrack.Count == 0)
            {
                cornersSortedGroundTrack = corners;
            }
        }
        
        (List<GeoPoint> resequenceResult, int hasResequenced) = MathExtended.ResequencePointsFromNorthwestMostPoint(cornersSortedGroundTrack);
        List<GeoPoint> resequencedGeoPoints = resequenceResult;
        
        if (hasResequenced > 0 && _resequenceIssueCount < kResequenceIssueCountMax)
        {
            _resequenceIssueCount++;
            Logger.LogWarning("ResequencePointsFromNorthwestMostPoint did resequence cornersSorted");
        }

        if (_debug)
        {
            var isObliqueCy = ObliqueDetector.IsOblique(cameraPitch, cameraRoll, cameraYaw);
            var isObliqueGt = ObliqueDetector.IsOblique(cameraPitch, cameraRoll, groundTrack);
            
            Logger.LogDebug($"ObliqueDetector.IsOblique using: cameraYaw {cameraYaw} => {isObliqueCy} groundTrack {groundTrack} => {isObliqueGt}");
        }
        
        edges = this.CalculateEdges(resequencedGeoPoints, traceInfo);
        gsd = CalculateGsdFromFootprint(edges, pixelWidth, pixelHeight, cameraPitch, cameraRoll, cameraYaw, isOblique);
        
        return (gsd, edges);
    }

    /// <summary>
    /// A and C are opposite edges, as are B and D. MaxFootprintSpan averages each pair and divides
    /// the larger average by the larger pixel dimension. Example: A = 120, C = 100, B = 80, D = 90
    /// with 4000 × 3000 pixels gives 220 / 8000 = 0.0275, which becomes 2.75 after scaling by 100.
    /// MaxEdgeLength uses the longest edge; any other method uses the average edge.
    /// </summary>
    private double CalculateGsdFromFootprint(FootprintEdges edges, double pixelWidth, double pixelHeight, double cameraPitch, double cameraRoll, double cameraYaw, bool isOblique)
    {
        double gsd = 0.0;
        var pixelDimMax = Math.Max(pixelWidth, pixelHeight);
        
        var method = _defaultCalculationMethod;

        if (_autoSelectGsdFootprintCalcType)
        {
            method = isOblique ? GsdFromFootprintMethod.MaxEdgeLength : GsdFromFootprintMethod.MaxFootprintSpan;
        }
        
        if (method == GsdFromFootprintMethod.MaxFootprintSpan)
        {
            var footprintWidth = edges.A + edges.C;
            var footprintHeight = edges.B + edges.D;
            gsd = Math.Max(footprintWidth, footprintHeight) / (2.0 * pixelDimMax);
        }
        else if (method == GsdFromFootprintMethod.MaxEdgeLength)
        {
            gsd = edges.Max / pixelDimMax;
        }
        else
        {
            gsd = edges.Avg / pixelDimMax;
        }

        gsd = gsd * 100;

        return gsd;
    }

    /// <summary>
    /// Requires at least four corners. Edges run A = 0→1, B = 1→2, C = 2→3 and D = 3→0, and
    /// Calculate is called after all four are set, before Max or Avg is read. The haversine edges
    /// are computed only for the trace log; the Euclidean edges are returned.
    /// </summary>
    private FootprintEdges CalculateEdges(List<GeoPoint> corners, bool traceInfo = false)
    {
        var edges = new FootprintEdges();
        //Position calcs
        edges.A = MathExtended.CalculateEuclideanDistance(corners[0], corners[1]);
        edges.B = MathExtended.CalculateEuclideanDistance(corners[1], corners[2]);
        edges.C = MathExtended.CalculateEuclideanDistance(corners[2], corners[3]);
        edges.D = MathExtended.CalculateEuclideanDistance(corners[3], corners[0]);
        edges.Calculate();

        if (traceInfo) 
        {
            var haversineEdges = new FootprintEdges();
            haversineEdges.A = MathExtended.CalculateHaversineDistance(corners[0], corners[1]);
            haversineEdges.B = MathExtended.CalculateHaversineDistance(corners[1], corners[2]);
            haversineEdges.C = MathExtended.CalculateHaversineDistance(corners[2], corners[3]);
            haversineEdges.D = MathExtended.CalculateHaversineDistance(corners[3], corners[0]);
            haversineEdges.Calculate();

            Logger.LogDebug($"\n" +
                            $"edgesE: (a:{edges.A.ToString("0.0000")} b:{edges.B.ToString("0.0000")} c:{edges.C.ToString("0.0000")} d:{edges.D.ToString("0.0000")})\n" +
                            $"edgesH: (a:{haversineEdges.A.ToString("0.0000")} b:{haversineEdges.B.ToString("0.0000")} c:{haversineEdges.C.ToString("0.0000")} d:{haversineEdges.D.ToString("0.0000")})\n");
        }

        return edges;
    }

    private double[] CalculateRatios(double maxSensorDimPixels, FootprintEdges edges)
    {
        // The square root of a square yields the absolute value of each opposite-edge sum, which
        // is divided by the sensor dimension.
        var xRatio = Math.Sqrt(Math.Pow(edges.A + edges.C, 2)) / maxSensorDimPixels;
        var yRatio = Math.Sqrt(Math.Pow(edges.B + edges.D, 2)) / maxSensorDimPixels;
        return new double[] { xRatio, yRatio };
    }

    private double GetMinGsd(double[] ratios)
    {
        // Min and Max on an empty array throw InvalidOperationException; the average of an empty
        // array is 0.0 / 0, i.e. NaN.
        return ratios.Min();
    }

    private double GetMaxGsd(double[] ratios)
    {
        return ratios.Max();
    }

    private double GetAvgGsd(double[] ratios)
    {
        return ratios.Sum() / ratios.Length;
    }

    #region Singleton

    /// <summary>
    /// Created on first access; DisposeInstance drops it, and the next access starts with reset
    /// warning counters.
    /// </summary>
    public static FootprintGsdCalculator Instance => _instance ??= new FootprintGsdCalculator();

    public static void DisposeInstance()
    {
        _instance = null;
    }

    #endregion

    /// <summary>
    /// Computes acos(sin pitch · sin roll / cos yaw) in degrees and reports oblique above 60°.
    /// Example: pitch 90, roll 90, yaw 0 gives acos(1) = 0°, which is not oblique. When the ratio
    /// falls outside [−1, 1], Math.Acos returns NaN and the comparison yields false.
    /// </summary>
    public static class ObliqueDetector
    {
        //Args are in Degrees, but they are converted to radians for the calculations
        private const double ThresholdTiltAngleDegrees = 60.0;

        public static bool IsOblique(double pitch, double roll, double yaw)
        {
            var pitchRadians = DegreeToRadian(pitch);
            var rollRadians = DegreeToRadian(roll);
            var yawRadians = DegreeToRadian(yaw);
            
            var tiltAngleInRadians = Math.Acos((Math.Sin(pitchRadians) * Math.Sin(rollRadians)) / Math.Cos(yawRadians));
            
            var tiltAngleInDegrees = RadianToDegree(tiltAngleInRadians);
            return (tiltAngleInDegrees > ThresholdTiltAngleDegrees);
        }
        
        private static double DegreeToRadian(double degree)
        {
            return degree * (Math.PI / 180.0);
        }
        
        private static double RadianToDegree(double radian)
        {
            return radian * (180.0 / Math.PI);
        }
    }

    /// <summary>
    /// AvgEdgeLength is reached only when auto-selection is off and it is set as the default.
    /// </summary>
    private enum GsdFromFootprintMethod
    {
        AvgEdgeLength = 0,
        MaxEdgeLength = 1,
        MaxFootprintSpan = 2
    }
}
