/*
 * Holds the six luminosity differences measured between one image and its neighbours, along its
 * own line and in the lines beside it, together with the image's own luminosity. The named
 * properties read and write fixed slots of Differences, so callers can fill them by name while the
 * aggregates loop over the array.
 */
using System;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class ImageLuminosityDifferenceInfo
{
    public double[] Differences = new double[6];

    public ImageLuminosityDifferenceInfo(double imageLuminosity)
    {
        ImageLuminosity = imageLuminosity;
    }

    public double ImageLuminosity { get; }

    public double Forward
    {
        get => Differences[0];
        set => Differences[0] = value;
    }

    public double Backward
    {
        get => Differences[1];
        set => Differences[1] = value;
    }

    public double Left0
    {
        get => Differences[2];
        set => Differences[2] = value;
    }

    public double Left1
    {
        get => Differences[3];
        set => Differences[3] = value;
    }

    public double Right0
    {
        get => Differences[4];
        set => Differences[4] = value;
    }

    public double Right1
    {
        get => Differences[5];
        set => Differences[5] = value;
    }

    public double LeftLevel => (Left0 + Left1) / 2;

    public double RightLevel => (Right0 + Right1) / 2;

    public double Sum => Differences.Sum();

    public double AbsSum
    {
        get
        {
            var sum = 0.0;
            foreach (var difference in Differences)
            {
                sum += Math.Abs(difference);
            }
            return sum;
        }
    }

    /// <summary>
    /// Averages only the non-zero slots, because a missing neighbour leaves its slot at 0. For
    /// example, slots 10 and -20 with four zeros give AbsSum 30 over 2 entries, so 15. If every
    /// slot is zero it returns 0 instead of dividing by zero.
    /// </summary>
    public double AbsAverage
    {
        get
        {
            var count = 0;
            foreach (var difference in Differences)
            {
                if (difference != 0) count++;
            }
            if (count == 0) return 0;
            return AbsSum / count;
        }
    }

    public string Info => $"S={Sum:F0} F={Forward:F0} B={Backward:F0} L={Left0:F0},{Left1:F0} R={Right0:F0},{Right1:F0}";
}
