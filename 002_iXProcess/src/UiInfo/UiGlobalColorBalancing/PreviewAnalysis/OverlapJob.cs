/*
 * Applies brightness gains to preview images line by line, then measures them again. Lines are
 * handled in ascending line number. Within a line, images in NoInLine order are chained through
 * their in-line overlaps into a running normalisation factor. Sidelap gains against earlier lines
 * come from GetSideLapGain. Both are smoothed with a forward rolling window and combined,
 * according to Algorithm, into one gain per preview. After a line is gained, every connection of
 * its nodes is analyzed again, so the next line's sidelap gains are read after this correction.
 * GetSideLapGain also logs each sidelap it uses into _info, which becomes Info. Lines with fewer
 * than three previews produce a WarningMessage.
 */
using System.Text;
using DalveRix.Logging;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class OverlapJob : AnalysisJob
{
    public bool SaveImage { get; set; } = true;
    public bool UseMidTones { get; set; }
    public bool FixBias { get; set; } = true;
    /// <summary>
    /// 0 multiplies the overlap factor by the smoothed sidelap ratio, 1 uses the overlap factor
    /// alone, 2 the raw averaged sidelap gain, 3 the smoothed ratio alone; any other value leaves
    /// the gain at 1.
    /// </summary>
    public int Algorithm { get; set; }

    private ProjectManager _projectManager;
    private Dictionary<string, Preview> _previewList;
    private Dictionary<string, IImageNode> _imageNodeList;

    public OverlapJob(
        ProjectManager projectManager,
        Dictionary<string, IImageNode> imageNodeList,
        Dictionary<string, Preview> previewList,
        Dictionary<string, ImageData> imageList)
        : base(imageList.Values.ToList())
    {
        Name = "Applying Overlap";
        _projectManager = projectManager;
        _imageNodeList = imageNodeList;
        _previewList = previewList;
    }

    /// <summary>
    /// Filled only by GetSideLapGain and never cleared, so Info from a second run still holds the
    /// first run's lines.
    /// </summary>
    private StringBuilder _info = new StringBuilder();

    protected override void OnRun()
    {
        // This counts image nodes, not lines. Each node that has a preview ticks once in each of
        // the two parallel passes, hence twice the count.
        var lineCount = _imageNodeList.Count;

        var warningSb = new StringBuilder();

        Progress?.SetMax(lineCount * 2);

        Progress?.SetTextAndProgress($"{Name}: Applying overlaps for {lineCount} images",
            0);

        // Create list of lines
        var lineNumberList = new List<int>();
        // Ascending order matters: GetSideLapGain ignores connections to higher lines, so each
        // line is matched only against lines already corrected and analyzed again.
        foreach (var imageEntry in _imageNodeList.Values)
        {
            var lineNumber = imageEntry.ImageData.LineNo;
            if (!lineNumberList.Contains(lineNumber))
            {
                lineNumberList.Add(lineNumber);
            }
        }

        lineNumberList.Sort();

        foreach (var lineNo in lineNumberList)
        {
            Progress?.UpdateProgress(0, $"Applying overlap correction for line {lineNo}");
            var overlapList = new Dictionary<Preview, double>();
            var sideGainList = new Dictionary<Preview, double>();

            double lastOverlapValue = 0;
            // split by line

            foreach (var imageNode in _imageNodeList.Values
                         .Where(imageNode => imageNode.ImageData.LineNo == lineNo)
                         .OrderBy(imageNode => imageNode.ImageData.NoInLine))
            {

                // The first image of a line has lastOverlapValue 0 and keeps factor 1. For
                // example, if A's NextInLine is 100 and B's PreviousInLine is 80, B gets 1.25 and
                // carries 90 × 1.25 = 112.5 forward; if C's PreviousInLine is 100, C gets 1.125. A
                // zero on either side resets that image to 1.
                double selfNormFactor = 1;
                // calculate self normalization factor to ensure all images are same level
                double thisMapOverlapValue = imageNode.PreviousInLineOverlapLuminosity;
                if (lastOverlapValue != 0 && thisMapOverlapValue != 0)
                {
                    selfNormFactor = lastOverlapValue / thisMapOverlapValue;
                }

                // Sidelap corrections
                var sideGainNumberList = new List<double>();
                double sideGain = 1; // default to 1

                double relativeGain = 1; // default 1
                
                // sideGain is overwritten by each call, but only calls that return true are kept.
                // relativeGain is always 1 here.
                if (GetSideLapGain(imageNode.PreviousLine0,imageNode.ImageData, relativeGain, out sideGain))
                {
                    sideGainNumberList.Add(sideGain);
                }
                if (GetSideLapGain(imageNode.PreviousLine1,imageNode.ImageData, relativeGain, out sideGain))
                {
                    sideGainNumberList.Add(sideGain);
                }

                // Averages zero, one or two sidelap gains; with none usable the gain stays 1.
                if (sideGainNumberList.Count > 0)
                {
                    sideGain = sideGainNumberList.Average();
                }
                else
                {
                    sideGain = 1;
                }

                lastOverlapValue = imageNode.NextInLineOverlapLuminosity * selfNormFactor;

                // A node without a preview drops out of both dictionaries. It gets no gain and
                // does not count toward the three-image minimum.
                if (_previewList.TryGetValue(imageNode.ImageData.UniqueID, out Preview imagePreview))
                {
                    overlapList.Add(imagePreview, selfNormFactor);
                    sideGainList.Add(imagePreview, sideGain);
                }
            }

            // Short lines only get a warning and skip FixBias; their gains are still applied
            // below.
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
                    // The last factor is the drift accumulated across the line. Each entry i is
                    // divided by the (n-1)-th root of that drift raised to i. For n=3 and a last
                    // factor of 1.21, the root is 1.1 and the factors are divided by 1, 1.1 and
                    // 1.21, so the first stays and the last becomes 1.0. This takes the
                    // dictionary's enumeration order to be the NoInLine order the entries were
                    // added in.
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

            // The window starts on entries 0–3, and entry k averages k..k+3 until the window hits
            // the end, after which it keeps the last four. For n=6 this gives 0→0..3, 1→1..4,
            // 2→2..5 and 3–5→2..5. Below four entries, every entry gets the whole-line average.
            // The stored value is the mean side gain divided by the mean overlap factor.
            var maxCount = 0;
            var sideGainQueue = new Queue<double>();
            var overlapGainQueue = new Queue<double>();

            // compute rolling average across line to spread SL balance out across the line
            var sideGainArray = sideGainList.Values.ToArray();
            var overlapGainList = overlapList.Values.ToArray();

            var lowPassSideLapList = new Dictionary<Preview, double>();
            if (sideGainArray.Length != overlapGainList.Length)
            {
                Logger.LogError("Sidelap and overlap lists are not the same length!!");
            }
            for (var i = 0; i < 4; i++)
            {
                if (i < sideGainArray.Length)
                {
                    sideGainQueue.Enqueue(sideGainArray[i]);
                    overlapGainQueue.Enqueue(overlapGainList[i]);
                    maxCount++;
                }
            }

            foreach(var overlapEntry in sideGainList)
            {
                var sideGainAverage = sideGainQueue.Average();
                var overlapGainAverage = overlapGainQueue.Average();
                lowPassSideLapList.Add(overlapEntry.Key, sideGainAverage / overlapGainAverage);
                maxCount++;
                // maxCount begins at the window size, so maxCount-1 is the index of the next entry
                // not yet in the window. The window only advances while such an entry exists.
                if (maxCount <= sideGainList.Count)
                {
                    sideGainQueue.Dequeue();//remove first entry
                    // The window refills from the next entry ahead of it.
                    sideGainQueue.Enqueue(sideGainArray[maxCount - 1]);//add new second entry
                    overlapGainQueue.Dequeue();//remove first entry
                    overlapGainQueue.Enqueue(overlapGainList[maxCount - 1]);//add new second entry
                }
            }

            // Each preview appears once, so every Gain and SaveImage call in this pass acts on a
            // different preview.
            Parallel.ForEach(overlapList, keyValuePair =>
            {
                var averageOverlapAndSl = keyValuePair.Value;
                var sideGain = sideGainList[keyValuePair.Key];
                var lowPassSl = lowPassSideLapList[keyValuePair.Key];

                double correctionGain = 1.0;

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
                preview.Gain(correctionGain);
                if (SaveImage)
                {
                    preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId);
                }
                Progress?.IncrementProgress();
            });
            // Reanalyze the Overlap and Sidelap with the new corrected values
            Parallel.ForEach(overlapList, keyValuePair =>
            {
                var preview = keyValuePair.Key;
                // Nodes are found through the preview's UniqueID, and all six connections of each
                // such node are analyzed again from the gained previews.
                if (_imageNodeList.TryGetValue(preview.ImageData.UniqueID, out var imageNode))
                {
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Front, UseMidTones);
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Back, UseMidTones);
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine0, UseMidTones);
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine1, UseMidTones);
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine0, UseMidTones);
                    AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine1, UseMidTones);
                }
                Progress?.IncrementProgress();
            });
        }

        // Building the message only sets WarningMessage; the gains above have already been applied
        // either way.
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
    /// Returns false with gain 1 when the connection is null or the other image lies on a higher
    /// line. Otherwise gain is the other image's overlap luminosity over this image's (times
    /// relativeGain), so this 80 against other 100 gives 1.25.
    /// </summary>
    private bool GetSideLapGain(Connection connection, ImageData thisImageData, double relativeGain, out double gain)
    {
        gain = 1;
        if (connection != null)
        {
            double leftGain = 0;
            double rightGain = 0;
            string otherImageName = "?";

            // The side is decided by UniqueID alone: any connection where this image is not left
            // is treated as having it on the right.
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

            // Logs "this-other other/this G=relativeGain" for each sidelap that yields a gain.
            _info.AppendLine($"{thisImageData.NiceName}-{otherImageName} {rightGain:F1}/{leftGain:F1} G={relativeGain:F2}");

            gain = rightGain / (leftGain * relativeGain);
            return true;
        }
        return false;
    }
}
