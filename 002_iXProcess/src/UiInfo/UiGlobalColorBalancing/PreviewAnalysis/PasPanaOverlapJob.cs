/*
 * Runs the same line-by-line gain pipeline as the preview-keyed overlap job, but keyed by
 * IImageNode, with a 20-wide rolling window. Each node's combined gain goes through ApplyGain to
 * all five previews of its PasPana capture point. Every node of a line enters the dictionaries
 * whether or not its previews exist. So each node counts toward the three-image minimum, ticks
 * progress and is analyzed again. GetSideLapGain feeds _info, which ends up in Info, and short
 * lines produce a WarningMessage.
 */
using System.Text;
using DalveRix.Logging;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class PasPanaOverlapJob : AnalysisJob
{
    public bool SaveImage { get; set; } = true;
    public bool UseMidTones { get; set; }
    public bool FixBias { get; set; } = true;
    public int Algorithm { get; set; }

    private ProjectManager _projectManager;
    private Dictionary<string, Preview> _previewList;
    private Dictionary<string, IImageNode> _imageNodeList;

    public PasPanaOverlapJob(ProjectManager projectManager, Dictionary<string, IImageNode> imageNodeList, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList)
        : base(imageList.Values.ToList())
    {
        Name = "Applying Overlap";
        _projectManager = projectManager;
        _imageNodeList = imageNodeList;
        _previewList = previewList;
    }

    private StringBuilder _info = new StringBuilder();

    protected override void OnRun()
    {
        int lineCount = _imageNodeList.Count;

        StringBuilder warningSb = new StringBuilder();

        // Every node ticks exactly once in each of the two parallel passes, so twice the node
        // count fills the bar.
        Progress?.SetMax(lineCount * 2);

        Progress?.SetTextAndProgress($"{Name}: Applying overlaps for {lineCount} images",
            0);

        // Create list of lines
        var lineNumberList = new List<int>();
        foreach (var imageEntry in _imageNodeList.Values)
        {
            var lineNumber = imageEntry.ImageData.LineNo;
            if (!lineNumberList.Contains(lineNumber))
            {
                lineNumberList.Add(lineNumber);
            }
        }

        // Sorted ascending so that the higher-line skip in GetSideLapGain leaves only lines
        // already gained and analyzed again.
        lineNumberList.Sort();

        foreach (var lineNo in lineNumberList)
        {
            Progress?.UpdateProgress(0, $"Applying overlap correction for line {lineNo}");
            var overlapList = new Dictionary<IImageNode, double>();
            var sideGainList = new Dictionary<IImageNode, double>();

            double lastOverlapValue = 0;
            // split by line

            foreach (var imageNode in _imageNodeList.Values
                         .Where(imageNode => imageNode.ImageData.LineNo == lineNo)
                         .OrderBy(imageNode => imageNode.ImageData.NoInLine))
            {
                // A chain of overlap ratios: a node whose previous-overlap is 50 after a carried
                // value of 60 gets 1.2. A zero on either side resets that node to 1.
                double selfNormFactor = 1;
                // calculate self normalization factor to ensure all images are same level
                var thisMapOverlapValue =
                    imageNode.PreviousInLineOverlapLuminosity;
                if (lastOverlapValue != 0 && thisMapOverlapValue != 0)
                {
                    selfNormFactor = lastOverlapValue / thisMapOverlapValue;
                }

                // Sidelap corrections
                var sideGainNumberList = new List<double>();
                double sideGain = 1; // default to 1

                double relativeGain = 1; // default 1

                if (GetSideLapGain(imageNode.PreviousLine0, imageNode.ImageData, relativeGain, out sideGain))
                {
                    sideGainNumberList.Add(sideGain);
                }

                if (GetSideLapGain(imageNode.PreviousLine1, imageNode.ImageData, relativeGain, out sideGain))
                {
                    sideGainNumberList.Add(sideGain);
                }

                if (sideGainNumberList.Count > 0)
                {
                    sideGain = sideGainNumberList.Average();
                }
                else
                {
                    sideGain = 1;
                }

                lastOverlapValue = imageNode.NextInLineOverlapLuminosity * selfNormFactor;
                // Added unconditionally, so both dictionaries always hold the same nodes in the
                // same NoInLine order.
                overlapList.Add(imageNode, selfNormFactor);
                sideGainList.Add(imageNode, sideGain);
            }

            if (overlapList.Count < 3)
            {
                warningSb.AppendLine($"Line {lineNo} only has {overlapList.Count}");
            }
            else
            {
                if (FixBias)
                {
                    // Remap differences back to the middle of the line
                    var numberPower = (double)(overlapList.Count - 1);
                    // For n=5 and a last factor of 1.4641, the root is 1.1, and the factors are
                    // divided by 1, 1.1, 1.21, 1.331 and 1.4641, leaving the last at 1.0.
                    var leftOverlapValue = overlapList.Values.Last();
                    var remappedOverlapMatchValue = Math.Pow(leftOverlapValue, 1.0 / numberPower);
                    var i = 0;

                    foreach (var imagePreview in overlapList.Keys)
                    {
                        _ = overlapList[imagePreview];
                        overlapList[imagePreview] = overlapList[imagePreview] / Math.Pow(remappedOverlapMatchValue, i);

                        i++;
                    }
                }
            }

            var maxCount = 0;
            var sideGainQueue = new Queue<double>();
            var overlapGainQueue = new Queue<double>();

            // compute rolling average across line to spread SL balance out across the line
            var sideGainArray = sideGainList.Values.ToArray();
            var overlapGainList = overlapList.Values.ToArray();

            var lowPassSideLapList = new Dictionary<IImageNode, double>();
            if (sideGainArray.Length != overlapGainList.Length)
            {
                Logger.LogError("Sidelap and overlap lists are not the same length!!");
            }

            // For a line of 25 nodes, entry k averages k..k+19 up to k=5, and entries 5–24 all
            // average 5..24. Any line of 20 or fewer nodes gets a single whole-line value.
            for (var i = 0; i < 20; i++) // 20 instead of 4, otherwise not enough images
            {
                if (i < sideGainArray.Length)
                {
                    sideGainQueue.Enqueue(sideGainArray[i]);
                    overlapGainQueue.Enqueue(overlapGainList[i]);
                    maxCount++;
                }
            }

            foreach (var overlapEntry in sideGainList)
            {
                var sideGainAverage = sideGainQueue.Average();
                var overlapGainAverage = overlapGainQueue.Average();
                lowPassSideLapList.Add(overlapEntry.Key, sideGainAverage / overlapGainAverage);
                maxCount++;
                // maxCount-1 indexes the next entry beyond the window; once it passes the last
                // entry, the window stops moving.
                if (maxCount <= sideGainList.Count)
                {
                    sideGainQueue.Dequeue(); //remove first entry
                    sideGainQueue.Enqueue(sideGainArray[maxCount - 1]); //add new second entry
                    overlapGainQueue.Dequeue(); //remove first entry
                    overlapGainQueue.Enqueue(overlapGainList[maxCount - 1]); //add new second entry
                }
            }

            Parallel.ForEach(overlapList, keyValuePair =>
            {
                var averageOverlapAndSl = keyValuePair.Value;
                var sideGain = sideGainList[keyValuePair.Key];
                var lowPassSl = lowPassSideLapList[keyValuePair.Key];

                double correctionGain = 1.0;

                // An Algorithm outside 0–3 leaves correctionGain at 1.
                switch (Algorithm)
                {
                    case 0:
                        correctionGain = averageOverlapAndSl * lowPassSl;
                        break;
                    case 1:
                        correctionGain = averageOverlapAndSl;
                        break;
                    case 2:
                        correctionGain = sideGain;
                        break;
                    case 3:
                        correctionGain = lowPassSl;
                        break;
                }

                var preview = keyValuePair.Key;
                // The gain goes to every capture-point preview at once, so all five views of a
                // node move together.
                ApplyGain(preview, correctionGain);
                Progress?.IncrementProgress();
            });
            // Reanalyze the Overlap and Sidelap with the new corrected values
            Parallel.ForEach(overlapList, keyValuePair =>
            {
                var imageNode = keyValuePair.Key;
                
                // Analyzed per node, not per preview, so each connection of every node in the line
                // is measured again after the gain.
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Front, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Back, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine0, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine1, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine0, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine1, UseMidTones);
                Progress?.IncrementProgress();
            });
        }

        if (warningSb.Length > 0)
        {
            WarningMessage = "Each line requires at least 3 images to do full overlap analysis." +
                             "\n\n" +
                             warningSb +
                             "\n\n" +
                             "Continue anyway?";
        }

        Info = _info.ToString();
    }

    /// <summary>
    /// Only a PasPanaImageNode gets a gain; any other node type passes through unchanged. Its L2,
    /// L1, ND, R1 and R2 previews are looked up by UniqueID, and any missing from _previewList are
    /// skipped.
    /// </summary>
    private void ApplyGain(IImageNode imageNode,
        double gain)
    {
        void SetGain(string key,
            double gain)
        {
            if (_previewList.TryGetValue(key,
                    out var preview))
            {
                preview.Gain(gain);
                if (SaveImage)
                {
                    preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId);
                }
            }
        }

        var pasPana = imageNode as PasPanaImageNode;

        if (pasPana != null)
        {
            SetGain(pasPana.CapturePoint.L2.UniqueID, gain);
            SetGain(pasPana.CapturePoint.L1.UniqueID, gain);
            SetGain(pasPana.CapturePoint.ND.UniqueID, gain);
            SetGain(pasPana.CapturePoint.R1.UniqueID, gain);
            SetGain(pasPana.CapturePoint.R2.UniqueID, gain);
        }
    }

    /// <summary>
    /// Returns false with gain 1 for a null connection or one reaching a higher line. Otherwise the
    /// gain is the other side's luminosity over this side's, so 120 against 100 gives 1.2.
    /// </summary>
    private bool GetSideLapGain(
        Connection connection,
        ImageData thisImageData,
        double relativeGain,
        out double gain)
    {
        gain = 1;
        if (connection != null)
        {
            double leftGain = 0;
            double rightGain = 0;
            string otherImageName = "?";

            if (connection.LeftImage.ImageData.UniqueID == thisImageData.UniqueID)
            {
                // this image is left
                if (connection.RightImage.ImageData.LineNo > thisImageData.LineNo)
                {
                    return false; // image 2 lines later has already been corrected, so skip
                }

                otherImageName = connection.RightImage.ImageData.NiceName;
                leftGain = connection.LeftLuminosity;
                rightGain = connection.RightLuminosity;
            }
            else
            {
                // this image is right
                if (connection.LeftImage.ImageData.LineNo > thisImageData.LineNo)
                {
                    return false; // image 2 lines later has already been corrected, so skip
                }

                otherImageName = connection.LeftImage.ImageData.NiceName;
                leftGain = connection.RightLuminosity;
                rightGain = connection.LeftLuminosity;
            }

            // One entry per used sidelap, in the same "this-other other/this G=" form as the
            // sibling job.
            _info.AppendLine(
                $"{thisImageData.NiceName}-{otherImageName} {rightGain:F1}/{leftGain:F1} G={relativeGain:F2}");

            gain = rightGain / (leftGain * relativeGain);
            return true;
        }

        return false;
    }
}
