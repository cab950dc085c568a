/*
 * Turns the per-line-pair luminosity ratios from side-lap analysis into one gain factor per line
 * and can optionally remove a drift between the first and last lines. It then gains the previews
 * of each line by its factor and saves them when SaveImage is set. With no pairs it only sets
 * WarningMessage and returns, leaving previews untouched. Cancellation is checked between lines
 * and between previews, so a cancelled run can leave some lines gained and others not.
 */
using DalveRix;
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

internal class SidelapJob : AnalysisJob
{
    private List<LineSidelapInfo> _sidelapInfoList;
    private ProjectManager _projectManager;
    private Dictionary<string, Preview> _previewList;
    private Dictionary<string, IImageNode> _imageNodeList;
    private List<Connection> _connectionList;

    public SidelapJob(ProjectManager projectManager, Dictionary<string, IImageNode> imageNodeList, Dictionary<string, Preview> previewList,
        List<Connection> connectionList, List<LineSidelapInfo> sidelapInfoList, Dictionary<string, ImageData> imageList) : base(imageList.Values.ToList())
    {
        Name = "Applying Side Lap";
        _projectManager = projectManager;
        _imageNodeList = imageNodeList;
        _previewList = previewList;
        _connectionList = connectionList;
        _sidelapInfoList = sidelapInfoList;
    }

    public bool SaveImage { get; set; } = true;
    public bool FixBias { get; set; } = true;

    protected override void OnRun()
    {
        if (_sidelapInfoList == null || _sidelapInfoList.Count == 0)
        {
            WarningMessage = "No side laps to apply.\n\nContinue anyway?";
            return;
        }

        var noOfPreviews = _previewList.Count;
        Progress?.SetMax(noOfPreviews);
        Progress?.SetTextAndProgress($"{Name}: Applying side laps for {noOfPreviews} images", 0);

        var sidelapFactor = 1.0;
        var lineFactors = new Dictionary<int, double>();

        // Factors chain in line order: pairs 1-2 at 1.1 and 2-3 at 0.9 give line 1 = 1, line 2 =
        // 1.1, line 3 = 0.99. A second pair sharing the same OtherLineNo keeps the factor already
        // stored for that line.
        foreach (var sidelap in _sidelapInfoList.OrderBy(sidelap => sidelap.ThisLineNo))
        {
            // Seeds the first line, the lowest ThisLineNo, with factor 1 as the reference before
            // its first ratio is applied.
            if (lineFactors.Count == 0)
            {
                lineFactors.Add(sidelap.ThisLineNo, 1);
            }

            sidelapFactor *= sidelap.SidelapDifferenceFactor;
            var lineNo = sidelap.OtherLineNo;
            lineFactors.TryAdd(lineNo, sidelapFactor);
        }

        if (CancellationToken.IsCancellationRequested) return;

        // Needs three lines so that lastIndex is at least 2. valueList and Keys are read in the
        // same enumeration order, so index i is the i-th line added.
        if (lineFactors.Count >= 3 && FixBias)
        {
            var lastIndex = lineFactors.Count - 1;
            var noOfFactors = Math.Min(lineFactors.Count / 2, 4);
            var valueList = lineFactors.Values.ToList();
            var start = 0.0;
            var end = 0.0;
            for (var i = 0; i < noOfFactors; i++)
            {
                start += valueList[i];
                end += valueList[lastIndex - i];
            }

            start /= noOfFactors;
            end /= noOfFactors;

            // Both branches divide line k by f^(k/lastIndex), where f is end - start + 1, taking
            // the root of the inverse when f < 1. For factors 1, 1.1, 0.99 and 1.2, two factors
            // per end give start 1.05, end 1.095, f 1.045 and a step of about 1.0148. The last
            // line ends near 1.2/1.045 ≈ 1.148, while the first stays at 1.
            var factor = end - start + 1;
            var invert = factor < 1;
            if (invert) factor = 1 / factor;
            factor = Math.Pow(factor, 1.0 / lastIndex);
            Logger.LogDebug($"Start: {start:F3} End: {end:F3}");
            var index = 0;
            foreach (var lineNo in lineFactors.Keys)
            {
                var oldValue = lineFactors[lineNo];
                if (invert)
                    lineFactors[lineNo] *= Math.Pow(factor, index);
                else
                    lineFactors[lineNo] /= Math.Pow(factor, index);
                Logger.LogDebug($"{oldValue:F3}->{lineFactors[lineNo]:F3}");
                index++;
            }
        }

        // Only the OtherLineNo lines are visited, each once, so previews on the first reference
        // line are never gained, saved or counted in progress.
        foreach (var lineNo in _sidelapInfoList.OrderBy(sidelap => sidelap.ThisLineNo).Select(sidelap => sidelap.OtherLineNo).Distinct())
        {
            if (CancellationToken.IsCancellationRequested) return;

            // Always present, since every OtherLineNo was added to lineFactors above.
            sidelapFactor = lineFactors[lineNo];

            foreach (var preview in _previewList.Values.Where(preview => preview.ImageData.LineNo == lineNo))
            {
                if (CancellationToken.IsCancellationRequested) return;
                preview.Gain(sidelapFactor);
                if (SaveImage) preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId, false);
                Progress?.IncrementProgress();
            }
        }

        // Reached only without cancellation; fills the bar to noOfPreviews whatever the loop
        // advanced.
        Progress?.SetTextAndProgress($"{Name}: Applying side laps for {noOfPreviews} images", noOfPreviews);
    }
}
