/*
 * Groups connections between images on different LineNo values by line pair and accumulates
 * luminosity totals and a summed luminosity ratio for each pair into SidelapInfoList. It then
 * writes one report line per pair to Info. Each pair is stored with the lower line number as
 * ThisLineNo, whichever image of the connection sits on that line. Connections within one line are
 * ignored throughout, and connections whose two lines do not both appear among the image nodes are
 * skipped.
 */
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using iXProcess.ColorBalancing;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;

// ReSharper disable once CheckNamespace
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class SidelapAnalysisJob : AnalysisJob
{
    private readonly Dictionary<string, Preview> _previewList;
    private readonly List<Connection> _connectionList;
    private readonly Dictionary<string, IImageNode> _imageNodeList;
    public List<LineSidelapInfo> SidelapInfoList = new();

    public SidelapAnalysisJob(Dictionary<string, IImageNode> imageNodeList, Dictionary<string, Preview> previewList,
        List<Connection> connectionList, Dictionary<string, ImageData> imageList) : base(imageList.Values.ToList())
    {
        Name = "Analyzing Side Lap";
        _previewList = previewList;
        _connectionList = connectionList;
        _imageNodeList = imageNodeList;
    }

    protected override void OnRun()
    {
        CancellationToken.ThrowIfCancellationRequested();
        var noOfPreviews = _previewList.Count;

        var noOfConnections = _connectionList.Count(connection => connection.LeftImage.ImageData.LineNo != connection.RightImage.ImageData.LineNo);

        // Progress advances once every update connections. For example, 250 cross-line connections
        // give update 2 and a maximum of 126, with increments at i = 0, 2 and so on up to 248.
        // Below 200 connections, update stays at 1.
        var update = Math.Max((noOfConnections) / 100, 1);
        var task = noOfConnections / update + 1;
        var jobName = $"{Name}: Analyzing {noOfPreviews} images";
        Progress?.SetMax(task);
        Progress?.SetTextAndProgress(jobName, 0);

        // Distinct line numbers over all image nodes; a connection counts only if both of its
        // lines appear here.
        var imageLines = new List<int>();

        foreach (var imageNode in _imageNodeList.Values)
        {
            var lineNo = imageNode.ImageData.LineNo;
            if (!imageLines.Contains(lineNo)) imageLines.Add(lineNo);
        }

        imageLines.Sort();

        // Counted only for the warning. Connections with the higher line on the left are still
        // accepted and handled by the second branch below.
        var swap = 0;
        foreach (var connection in _connectionList.Where(connection => connection.LeftImage.ImageData.LineNo > connection.RightImage.ImageData.LineNo))
        {
            swap++;
        }

        if (swap > 0)
        {
            Logger.LogWarning($"{swap} connections have left line larger than right line - we assume the opposite");
        }

        var i = 0;
        foreach (var connection in _connectionList.Where(connection => connection.LeftImage.ImageData.LineNo != connection.RightImage.ImageData.LineNo))
        {
            if (imageLines.Contains(connection.LeftImage.ImageData.LineNo) && imageLines.Contains(connection.RightImage.ImageData.LineNo))
            {
                if (connection.LeftImage.ImageData.LineNo < connection.RightImage.ImageData.LineNo)
                {
                    // A linear Find per connection keeps pairs in first-seen order. With L pairs
                    // and C connections, the search costs up to C×L comparisons.
                    var lineInfo = SidelapInfoList.Find(sidelapInfo =>
                            sidelapInfo.ThisLineNo == connection.LeftImage.ImageData.LineNo && sidelapInfo.OtherLineNo == connection.RightImage.ImageData.LineNo);

                    if (lineInfo == null)
                    {
                        lineInfo = new LineSidelapInfo(connection.LeftImage.ImageData.LineNo, connection.RightImage.ImageData.LineNo);
                        SidelapInfoList.Add(lineInfo);
                    }

                    lineInfo.ThisLuminosity += connection.LeftImage.Luminosity;
                    lineInfo.OtherLuminosity += connection.RightImage.Luminosity;
                    lineInfo.ThisSidelap += connection.LeftLuminosity;
                    lineInfo.OtherSidelap += connection.RightLuminosity;
                    lineInfo.SidelapDifferenceFactor += connection.LeftLuminosity / connection.RightLuminosity;
                    lineInfo.Count++;
                }
                else
                {
                    var lineInfo = SidelapInfoList.Find(sidelapInfo =>
                        sidelapInfo.ThisLineNo == connection.RightImage.ImageData.LineNo && sidelapInfo.OtherLineNo == connection.LeftImage.ImageData.LineNo);

                    if (lineInfo == null)
                    {
                        lineInfo = new LineSidelapInfo(connection.RightImage.ImageData.LineNo, connection.LeftImage.ImageData.LineNo);
                        SidelapInfoList.Add(lineInfo);
                    }

                    lineInfo.ThisLuminosity += connection.RightImage.Luminosity;
                    lineInfo.OtherLuminosity += connection.LeftImage.Luminosity;
                    lineInfo.ThisSidelap += connection.RightLuminosity;
                    lineInfo.OtherSidelap += connection.LeftLuminosity;
                    lineInfo.SidelapDifferenceFactor += connection.RightLuminosity / connection.LeftLuminosity;
                    lineInfo.Count++;
                }
            }

            if (i++ % update == 0)
            {
                Progress?.IncrementProgress();
            }
        }

        // Every pair goes through CalculateAverages once, after all connections are added and
        // before the report is built.
        foreach (var sidelapInfo in SidelapInfoList)
        {
            sidelapInfo.CalculateAverages();
        }

        var textBuilder = new System.Text.StringBuilder();
        foreach (var lineSidelapInfo in SidelapInfoList)
        {
            // Each line reads as lower line, higher line, ThisSidelap, OtherSidelap and
            // SidelapDifferenceFactor, all with two decimals.
            textBuilder.AppendLine($"{lineSidelapInfo.ThisLineNo}-{lineSidelapInfo.OtherLineNo} {lineSidelapInfo.ThisSidelap:F2} {lineSidelapInfo.OtherSidelap:F2} {lineSidelapInfo.SidelapDifferenceFactor:F2}");
        }

        Info = textBuilder.ToString();

        Progress?.SetProgress(task);
    }
}
