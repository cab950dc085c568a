using System.Linq;

using ObvoNo.Model.Geo;
using ObvoNo.Utility;
using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Line;

/// <summary>
/// One flight line found by the LineDetector: its points in capture order, its bearing, the
/// averages the detector breaks lines on, and the lines it overlaps or shares a start with.
/// </summary>
public class DetectedLine
{
    public DetectedLine(int number)
    {
        Number = number;
    }

    public int Number { get; set; }
    public int Pass { get; set; } = 1;
    public List<DataPoint> Points { get; set; } = new();

    public Bearing Bearing { get; private set; } = Bearing.None;
    /// <summary>Mean of the point-to-point bearings inside the line, in degrees 0..360.</summary>
    public double BearingAngle { get; private set; }
    /// <summary>Angle from the first to the last point in X/Y, north 0 and clockwise.</summary>
    public double StartToEndAngle { get; private set; }

    public double MinAngle { get; private set; }
    public double MaxAngle { get; private set; }
    public double AngleRange => MaxAngle - MinAngle;
    public TimeSpan MinTimeInterval { get; private set; }
    public TimeSpan MaxTimeInterval { get; private set; }
    public TimeSpan TimeIntervalRange => MaxTimeInterval - MinTimeInterval;

    public double OverallAverageAngleDelta { get; private set; }
    public double OverallAverageDistanceDelta { get; private set; }
    public TimeSpan OverallAverageTimeInterval { get; private set; }

    public double RunningAverageAngleDelta { get; private set; }
    public double RunningAverageDistanceDelta { get; private set; }
    public double RunningAverageTimeDelta { get; private set; }
    public double RunningAverageSpeedHorizontal { get; private set; }

    public double AverageSpeedHorizontal { get; private set; }
    public double AverageSpeedVertical { get; private set; }
    public double AverageCaptureCount => Points.Count == 0 ? 0 : Points.Average(p => p.CaptureCount);

    public LineBreakFlags LineBreakInfo { get; set; }
    public List<DetectedLine> OverlappingLines { get; } = new();
    public List<int> PassPartners { get; } = new();
    public List<int> TerminalPartners { get; } = new();
    public bool HasSharedStartPointLocale { get; set; }
    /// <summary>Kept as two numbers, so the line loads where WPF does not.</summary>
    public System.Windows.Point InfoPoint { get => new(_infoX, _infoY); set { _infoX = value.X; _infoY = value.Y; } }
    private double _infoX, _infoY;

    public bool HasContiguousEventIds
    {
        get
        {
            for (int i = 1; i < Points.Count; i++)
            {
                if (Points[i].EventId != Points[i - 1].EventId + 1) return false;
            }
            return true;
        }
    }

    public void AddPoint(DataPoint point)
    {
        point.LineNumber = Number;
        point.Pass = Pass;
        Points.Add(point);
    }

    /// <summary>
    /// The last point's values lead to the next line, so they count only for a one-point line.
    /// </summary>
    private List<DataPoint> InnerPoints => Points.Count > 1 ? Points.Take(Points.Count - 1).ToList() : Points;

    public void CalculateBearing()
    {
        if (Points.Count == 0) return;

        List<double> angles = InnerPoints.Select(p => p.AngleToNextPoint).ToList();
        BearingAngle = MeanAngle(angles);
        Bearing = BearingCalculator.GetBearingFromAngle(BearingAngle);
        OverallAverageAngleDelta = BearingAngle;
        MinAngle = angles.Min();
        MaxAngle = angles.Max();

        List<double> times = InnerPoints.Select(p => p.TimeToNextPoint).ToList();
        OverallAverageTimeInterval = TimeSpan.FromSeconds(times.Average());
        MinTimeInterval = TimeSpan.FromSeconds(times.Min());
        MaxTimeInterval = TimeSpan.FromSeconds(times.Max());
        OverallAverageDistanceDelta = InnerPoints.Average(p => p.DistanceToNextPoint);

        DataPoint first = Points[0];
        DataPoint last = Points[Points.Count - 1];
        StartToEndAngle = AngleCalculator.CalculateAngleCounterClockwiseNorth0(first.X, first.Y, last.X, last.Y);
    }

    public void CalculateRunningAverageAngle(int windowSize)
    {
        RunningAverageAngleDelta = MeanAngle(Window(windowSize).Select(p => p.AngleToNextPoint));
    }

    public void CalculateRunningAverageTime(int windowSize)
    {
        RunningAverageTimeDelta = Window(windowSize).Select(p => p.TimeToNextPoint).DefaultIfEmpty().Average();
    }

    public void CalculateRunningAverageDistance(int windowSize)
    {
        RunningAverageDistanceDelta = Window(windowSize).Select(p => p.DistanceToNextPoint).DefaultIfEmpty().Average();
    }

    public void CalculateRunningAverageSpeedHorizontal(int windowSize)
    {
        RunningAverageSpeedHorizontal = Window(windowSize).Select(p => p.SpeedToNextPointHorizontal).DefaultIfEmpty().Average();
    }

    public void CalculateAverageSpeeds()
    {
        List<DataPoint> moving = InnerPoints.Where(p => p.SpeedToNextPointHorizontal > 0).ToList();
        AverageSpeedHorizontal = moving.Select(p => p.SpeedToNextPointHorizontal).DefaultIfEmpty().Average();
        AverageSpeedVertical = moving.Select(p => p.SpeedToNextPointVertical).DefaultIfEmpty().Average();
    }

    /// <summary>
    /// Points without a speed (the line's last point, or captures at one time) get the line's average.
    /// </summary>
    public void AssignEstimatedSpeeds()
    {
        foreach (DataPoint p in Points.Where(p => p.SpeedToNextPointHorizontal <= 0))
        {
            p.SpeedToNextPointHorizontal = AverageSpeedHorizontal;
            p.SpeedToNextPointVertical = AverageSpeedVertical;
        }
    }

    /// <summary>
    /// Numbers the points 1..n in capture order. A spacing of more than one and a half times the
    /// average is counted as missed captures on the point before the gap.
    /// </summary>
    public void AssignNumberInLine(Bearing bearing, ProjectLog projectLog, double averageDistance)
    {
        for (int i = 0; i < Points.Count; i++)
        {
            DataPoint p = Points[i];
            p.NumberInLine = i + 1;
            p.MissingPointsCount = 0;
            if (i < Points.Count - 1 && averageDistance > 0 && p.DistanceToNextPoint > 1.5 * averageDistance)
            {
                p.MissingPointsCount = (int)Math.Round(p.DistanceToNextPoint / averageDistance) - 1;
                projectLog?.Add(LogEntry.Warning("Line Detection", $"Line {Number}.{Pass} ({bearing}): gap after point {p.NumberInLine}",
                    $"About {p.MissingPointsCount} capture(s) missing after event {p.EventId}"));
            }
        }
    }

    public (double X, double Y) GetCentroid()
    {
        return Points.Count == 0 ? (0, 0) : (Points.Average(p => p.X), Points.Average(p => p.Y));
    }

    private IEnumerable<DataPoint> Window(int windowSize) => Points.Skip(Math.Max(0, Points.Count - windowSize));

    /// <summary>Circular mean in degrees 0..360, so 350 and 10 give 0.</summary>
    private static double MeanAngle(IEnumerable<double> degrees)
    {
        double sin = 0, cos = 0;
        foreach (double d in degrees)
        {
            sin += Math.Sin(d * Math.PI / 180.0);
            cos += Math.Cos(d * Math.PI / 180.0);
        }
        double mean = Math.Atan2(sin, cos) * 180.0 / Math.PI;
        return mean < 0 ? mean + 360.0 : mean;
    }
}
