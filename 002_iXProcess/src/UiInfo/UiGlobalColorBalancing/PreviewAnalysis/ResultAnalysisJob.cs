/*
 * Builds a luminosity difference record for each image node from its six neighbour connections,
 * gathers every signed difference into one list, and shows a popup with statistics on preview
 * exposure deviation and those differences. OnRun first walks the previews for their exposure
 * values, then walks the image nodes, calling FillInConnectionDifference once per neighbour. The
 * resulting ImageLuminosityDifferenceDictionary stays available to callers after the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iXProcess.ColorBalancing;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using P1WindowsFoundation.UiMessageBox;

// ReSharper disable once CheckNamespace
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class ResultAnalysisJob : AnalysisJob
{
    private readonly ProjectManager _projectManager;
    private readonly Dictionary<string, Preview> _previewList;
    private readonly List<LineSidelapInfo> _sidelapList;
    private readonly Dictionary<string, IOverlapInfo> _overlapInfoList;
    private readonly Dictionary<string, IImageNode> _imageNodeList;
    /// <summary>
    /// Gets one entry per image node key on each run. Entries are never cleared, so running OnRun
    /// twice on the same instance makes Add throw on the repeated keys.
    /// </summary>
    public Dictionary<string, ImageLuminosityDifferenceInfo> ImageLuminosityDifferenceDictionary { get; private set; } = new();

    public ResultAnalysisJob(ProjectManager projectManager, Dictionary<string, ImageData> imageList, Dictionary<string, IImageNode> imageNodeList, Dictionary<string, Preview> previewList, List<LineSidelapInfo> sidelapList, Dictionary<string, IOverlapInfo> overlapInfoList) : base(imageList.Values.ToList())
    {
        Name = "Analyze Results";
        _projectManager = projectManager;
        _previewList = previewList;
        _overlapInfoList = overlapInfoList;
        _sidelapList = sidelapList;
        _imageNodeList = imageNodeList;
    }

    protected override void OnRun()
    {
        CancellationToken.ThrowIfCancellationRequested();
        // Progress advances once per ten items across both loops. For example, 250 previews and
        // 250 nodes give a maximum of 50, with 25 increments from each loop.
        var task = _previewList.Count + _imageNodeList.Count;
        Progress?.SetMax(task / 10);
        Progress?.SetTextAndProgress(Name + ": Analyzing", 1);

        var differenceList = new List<double>();

        var exposureList = new List<float>();
        var i = 0;
        foreach (var preview in _previewList.Values)
        {
            exposureList.Add(preview.ExposureDeviation);
            i++;
            if (i % 10 == 0) Progress?.IncrementProgress();
        }

        var sumList = new Dictionary<string, double>();
        var absSumList = new Dictionary<string, double>();
        i = 0;
        foreach (var (key, imageNode) in _imageNodeList)
        {
            double sum = 0;
            double absSum = 0;
            var imageDifference = new ImageLuminosityDifferenceInfo(imageNode.Luminosity);
            // Each slot gets the connection's left minus right luminosity as stored, not turned
            // toward this node. A slot gets 0 where the neighbour connection is null.
            imageDifference.Forward = FillInConnectionDifference(imageNode, imageNode.NextInLine, ref absSum, ref sum, ref differenceList);
            imageDifference.Backward = FillInConnectionDifference(imageNode, imageNode.PreviousInLine, ref absSum, ref sum, ref differenceList);
            imageDifference.Right0 = FillInConnectionDifference(imageNode, imageNode.NextLine0, ref absSum, ref sum, ref differenceList);
            imageDifference.Right1 = FillInConnectionDifference(imageNode, imageNode.NextLine1, ref absSum, ref sum, ref differenceList);
            imageDifference.Left0 = FillInConnectionDifference(imageNode, imageNode.PreviousLine0, ref absSum, ref sum, ref differenceList);
            imageDifference.Left1 = FillInConnectionDifference(imageNode, imageNode.PreviousLine1, ref absSum, ref sum, ref differenceList);
            sumList.Add(key, sum);
            absSumList.Add(key, absSum);
            ImageLuminosityDifferenceDictionary.Add(key, imageDifference);
            i++;
            if (i % 10 == 0) Progress?.IncrementProgress();
        }

        double deltaSum = 0;
        for (i = 0; i < differenceList.Count; i++)
        {
            deltaSum += Math.Abs(differenceList[i]);
        }
        // Halved because a connection reached from both of its images adds its difference once
        // from each side.
        deltaSum /= 2;

        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine($"{_imageList.Count} Images Analyzed");
        stringBuilder.AppendLine("");
        // Average throws on an empty list, so this report needs at least one preview and one
        // recorded connection.
        stringBuilder.AppendLine($" Exposure Deviation Avg: {exposureList.Average():F2} Dev: {MathNet.Numerics.Statistics.Statistics.StandardDeviation(exposureList):F2}");
        stringBuilder.AppendLine($" Delta Avg: {differenceList.Average():F2} Dev: {MathNet.Numerics.Statistics.Statistics.StandardDeviation(differenceList):F2}");
        stringBuilder.AppendLine($" Delta Sum: {deltaSum:F2} Overlaps: {differenceList.Count} Images: {_imageNodeList.Count}");

        PopupMessage.Show(15, "Color Balancing Result", stringBuilder.ToString(), null, true);
    }

    /// <summary>
    /// Returns left minus right luminosity for a non-null connection. The list entry and the
    /// running totals use that value signed from this node's side, negated when the node is the
    /// right image. As a result, a node brighter than its neighbour always adds a positive list
    /// entry.
    /// </summary>
    private static double FillInConnectionDifference(IImageNode node, Connection? connection, ref double sum, ref double absSum, ref List<double> differenceList)
    {
        double difference = 0;
        if (connection != null)
        {
            difference = connection.LeftLuminosity - connection.RightLuminosity;
            if (connection.LeftImage == node)
            {
                differenceList.Add(difference);
                sum += difference;
                absSum += Math.Abs(difference);
            }
            else
            {
                differenceList.Add(-difference);
                sum -= difference;
                absSum += Math.Abs(difference);
            }
        }
        return difference;
    }
}
