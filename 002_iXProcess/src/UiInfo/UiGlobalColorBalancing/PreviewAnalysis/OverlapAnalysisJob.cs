/*
 * Measures how well the brightness of neighbouring images agrees, as input for colour balancing.
 * OnRun first sizes the progress bar. It then optionally analyzes every connection's overlap in
 * OverlapAnalysis, and optionally, in SidelapAnalysis, folds the connections that join two
 * different lines into one LineSidelapInfo per pair of lines. SidelapAnalysis analyzes nothing
 * itself: it only reads the luminosity values already held on the connections and their images.
 * Its per-pair results stay in the public SidelapInfoList and are also summarised as text in Info.
 */
using DalveRix.Logging;
using System.Text;
using Project = iXProcess.Project;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class OverlapAnalysisJob : AnalysisJob
{
    public bool AnalyzeOverlaps { get; set; } = true;
    public bool AnalyzeSidelaps { get; set; } = true;
    /// <summary>
    /// Holds one entry per pair of lines, with the lower line number as ThisLineNo. The list is
    /// never cleared here, so entries and sums left from an earlier run are found and added onto.
    /// </summary>
    public List<LineSidelapInfo> SidelapInfoList = new List<LineSidelapInfo>();

    private readonly Dictionary<string, IImageNode> _imageNodeList;
    private readonly Dictionary<string, Preview> _previewList;
    private readonly List<Connection> _connectionList;

    /// <summary>
    /// Passed unchanged to every AnalyzeConnection call.
    /// </summary>
    private readonly bool _isPasPana;

    /// <summary>
    /// The base job gets only the image data values. The node, preview and connection collections
    /// are kept by reference, not copied.
    /// </summary>
    public OverlapAnalysisJob(
        bool isPasPana,
        Dictionary<string, Project.ImageData> imageList,
        Dictionary<string, IImageNode> imageNodeList,
        List<Connection> connectionList,
        Dictionary<string, Preview> previewList)
        : base(imageList.Values.ToList())
    {
        Name = "Overlap Analysis";
        _imageNodeList = imageNodeList;
        _previewList = previewList;
        _connectionList = connectionList;
        _isPasPana = isPasPana;
    }

    protected override void OnRun()
    {
        CancellationToken.ThrowIfCancellationRequested();
        
        // The progress total is one tick per connection for the overlap pass, plus one tick per
        // increment cross-line connections, plus one, for the sidelap pass. For example, 250
        // cross-line connections give increment 2 and 126 slots; SidelapAnalysis ticks at counts
        // 0, 2, …, 248, which is 125 ticks, and the final SetProgress fills the rest.
        int maxNum = 0;
        if (AnalyzeOverlaps)
        {
            maxNum += _connectionList.Count;
        }
        if (AnalyzeSidelaps)
        {
            var numPreviews = _previewList.Count;
            // Counts only connections whose two images lie on different lines, with the same
            // filter SidelapAnalysis loops over, so the planned ticks match the loop.
            var totalConnectionCount = _connectionList.Count(connection => connection.LeftImage.ImageData.LineNo != connection.RightImage.ImageData.LineNo);
            var increment = Math.Max(totalConnectionCount / 100, 1); // increment only 100 times per preview
            maxNum += totalConnectionCount / increment + 1;
        }
        Progress?.SetMax(maxNum);

        if (AnalyzeOverlaps)
        {
            OverlapAnalysis();
        }
        if (AnalyzeSidelaps)
        {
            SidelapAnalysis();
        }
        // Forces the bar to full whatever number of ticks actually happened.
        Progress?.SetProgress(Progress.GetMax());
    }

    private void OverlapAnalysis()
    {
        var count = _connectionList.Count;
        Progress?.SetTextAndProgress($"{Name}: Analyzing {count} overlaps...",
            Progress.GetProgress());

        double luminanceDifferenceAverage = 0d;
        // Every connection is analyzed before any is averaged, so the mean below uses only
        // analyzed values.
        foreach (var connection in _connectionList)
        {
            AnalysisUtilities.AnalyzeConnection(_isPasPana, _previewList, connection, UseMidTones);
            Progress?.IncrementProgress();
        }
        foreach (var connection in _connectionList)
        {
            luminanceDifferenceAverage += Math.Abs(connection.LeftLuminosity - connection.RightLuminosity);
        }

        // With an empty connection list this is 0/0 in double arithmetic and logs NaN. The mean is
        // only logged, never stored.
        luminanceDifferenceAverage = luminanceDifferenceAverage / _connectionList.Count;
        Logger.LogDebug($"Luminance average difference: {luminanceDifferenceAverage:F2}");
    }

    private void SidelapAnalysis()
    {
        var numPreviews = _previewList.Count;

        var totalConnectionCount = _connectionList.Count(connection => connection.LeftImage.ImageData.LineNo != connection.RightImage.ImageData.LineNo);
        var increment = Math.Max(totalConnectionCount / 100, 1); // increment only 100 times per preview

        var message = $"{Name}: Analyzing {numPreviews} images";
        Progress?.SetTextAndProgress(message, Progress.GetProgress());

        // Collects the distinct line numbers of the image nodes. Connections touching a line
        // outside this set are not summed, but they still count toward progress.
        var lineNumberList = new List<int>();
        foreach (var imageEntry in _imageNodeList.Values)
        {
            var lineNumber = imageEntry.ImageData.LineNo;
            if (!lineNumberList.Contains(lineNumber))
            {
                lineNumberList.Add(lineNumber);
            }
        }

        lineNumberList.Sort();
        
        // Check and log if any connection has left line larger than right line
        var largerLeftLineCount = _connectionList.Count(
            connection => connection.LeftImage.ImageData.LineNo > connection.RightImage.ImageData.LineNo);
        if (largerLeftLineCount > 0 ) Logger.LogWarning($"{largerLeftLineCount} connections have left line larger than right line - we assume the opposite");

        var connectCount = 0;
        // Same-line connections are excluded here, as in the progress estimate.
        foreach (var connection in _connectionList.Where(connection => connection.LeftImage.ImageData.LineNo != connection.RightImage.ImageData.LineNo))
        {
            if (lineNumberList.Contains(connection.LeftImage.ImageData.LineNo) && lineNumberList.Contains(connection.RightImage.ImageData.LineNo))
            {
                // Normalises the pair so the lower line is always ThisLineNo. A 2→3 connection and
                // a 3→2 connection therefore both add to the (2,3) entry, with the line-2 side as
                // "this".
                if (connection.LeftImage.ImageData.LineNo < connection.RightImage.ImageData.LineNo)
                {
                    var sidelapInfo = SidelapInfoList.Find(sidelapInfo =>
                        sidelapInfo.ThisLineNo == connection.LeftImage.ImageData.LineNo
                        && sidelapInfo.OtherLineNo == connection.RightImage.ImageData.LineNo);
                    if (sidelapInfo == null)
                    {
                        sidelapInfo = new LineSidelapInfo(connection.LeftImage.ImageData.LineNo,
                            connection.RightImage.ImageData.LineNo);
                        SidelapInfoList.Add(sidelapInfo);
                    }

                    // Only sums and Count are accumulated per connection. SidelapDifferenceFactor
                    // adds the lower-line over higher-line sidelap ratio, so 90 against 100 adds
                    // 0.9.
                    sidelapInfo.ThisLuminosity += connection.LeftImage.Luminosity;
                    sidelapInfo.OtherLuminosity += connection.RightImage.Luminosity;
                    sidelapInfo.ThisSidelap += connection.LeftLuminosity;
                    sidelapInfo.OtherSidelap += connection.RightLuminosity;
                    sidelapInfo.SidelapDifferenceFactor += connection.LeftLuminosity / connection.RightLuminosity;
                    sidelapInfo.Count++;
                }
                else
                {
                    var sidelapInfo = SidelapInfoList.Find(sidelapInfo =>
                        sidelapInfo.ThisLineNo == connection.RightImage.ImageData.LineNo
                        && sidelapInfo.OtherLineNo == connection.LeftImage.ImageData.LineNo);
                    if (sidelapInfo == null)
                    {
                        sidelapInfo = new LineSidelapInfo(connection.RightImage.ImageData.LineNo,
                            connection.LeftImage.ImageData.LineNo);
                        SidelapInfoList.Add(sidelapInfo);
                    }

                    // Mirror of the branch above with the sides swapped, so "this" stays the lower
                    // line.
                    sidelapInfo.ThisLuminosity += connection.RightImage.Luminosity;
                    sidelapInfo.OtherLuminosity += connection.LeftImage.Luminosity;
                    sidelapInfo.ThisSidelap += connection.RightLuminosity;
                    sidelapInfo.OtherSidelap += connection.LeftLuminosity;
                    sidelapInfo.SidelapDifferenceFactor += connection.RightLuminosity / connection.LeftLuminosity;
                    sidelapInfo.Count++;
                }
            }
            // Post-increment makes the very first connection tick, then every increment-th one
            // after it.
            if (connectCount++ % increment == 0)
            {
                Progress?.IncrementProgress();
            }
        }

        // Runs only after every connection has been summed, since one entry gathers many
        // connections.
        foreach (var lineSidelapInfo in SidelapInfoList)
        {
            lineSidelapInfo.CalculateAverages();
        }
        
        // Writes one text line per pair: both line numbers, ThisSidelap, OtherSidelap and
        // SidelapDifferenceFactor as left by CalculateAverages, each to two decimals.
        var sidelapSb = new StringBuilder();
        foreach (var lineSidelapInfo in SidelapInfoList)
        {
            sidelapSb.AppendLine($"{lineSidelapInfo.ThisLineNo}-{lineSidelapInfo.OtherLineNo} {lineSidelapInfo.ThisSidelap:F2} {lineSidelapInfo.OtherSidelap:F2} {lineSidelapInfo.SidelapDifferenceFactor:F2}");
        }
        Info = sidelapSb.ToString();
    }
    /// <summary>
    /// Forwarded to AnalyzeConnection; it must be set before the job runs.
    /// </summary>
    public bool UseMidTones { get; set; }
}
