using System;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AI;

/// <summary>
/// This represents the data set that the machine learning works on
/// </summary>
internal class AIDataSet
{
    // public:
    public List<AIImage> Images { get; }
    
    /// <summary>
    /// Each overlap appears in the Overlaps lists of both images it joins.
    /// </summary>
    public List<AIOverlap> Overlaps { get; }

    public AIDataSet(List<AIImage> images, List<AIOverlap> overlaps)
    {
        Images = images;
        Overlaps = overlaps;
    }

    // calculate the total error of the overlaps
    public double CalculateError()
    {
        double num = 0.0;
        foreach (AIOverlap overlap in Overlaps)
        {
            num += overlap.Error;
        }
        num /= (double)Overlaps.Count;
        return num;
    }
    
    // returns the arithmetic mean
    public double CalculateAverage(out double variance)
    {
        List<double> values = new List<double>();
        foreach (AIImage image in Images)
        {
            values.Add(image.Value);
        }
        double average = values.Average();
        variance = values.Sum((double num) => Math.Pow(num - average, 2.0)) / (double)values.Count;
        return average;
    }
}
