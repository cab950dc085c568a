/*
 * Builds the connectivity of a set of images for colour-balancing preview analysis. OnRun first
 * checks for previews and orders the lines. It then loads previews in parallel into PreviewList
 * and creates one node per image, or one per PasPana capture point pass. Next it links the nodes
 * through Connection objects built from forward, backward and side overlaps. Finally it splits the
 * node graph into connected components stored in TopologyList. The node dictionary and connection
 * list are shared state, so node creation must run before CreateConnections, and connections must
 * exist before FindIsolatedTopologies.
 */
using System.IO;
using System.Text;

using iXProcess.Project;

using VelvaTo.Utils;


namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

using iXProcess.MapManagement.Overlaps;
using iXProcess.Utils;

using DalveRix.Logging;

using PreviewsManagement;

using static ThumbnailOrder;

internal class TopologyJob : AnalysisJob
{
    /// <summary>
    /// Selects which slot on the other node receives the reverse link of a new connection; NextLine
    /// and PreviousLine each have two slots.
    /// </summary>
    private enum Direction
    {
        NextInLine,
        PreviousInLine,
        NextLine,
        PreviousLine
    }

    /// <summary>
    /// Overlaps scoring below this are logged and skipped, so they never link two nodes; a score of
    /// exactly 0 is already rejected in GetOtherImageNode.
    /// </summary>
    private const double MinimumScore = 5.0;
    
    private readonly ProjectManager _projectManager;
    /// <summary>
    /// Keyed by image UniqueID; an image without an entry falls back to using its own ImageData as
    /// overlap info when nodes are created.
    /// </summary>
    private Dictionary<string, IOverlapInfo> _overlapInfoList;
    private Preview.Options _previewOptions;
    private string _setId;
    private bool _generatePreviewsAutomatically;
    /// <summary>
    /// One dictionary per connected component, keyed by UniqueID; FindIsolatedTopologies appends
    /// here without clearing.
    /// </summary>
    public List<Dictionary<string, IImageNode>> TopologyList = new();
    /// <summary>
    /// Filled concurrently under a lock in LoadPreviews; holds only previews that reported IsValid,
    /// so lookups by UniqueID may miss.
    /// </summary>
    public Dictionary<string, Preview> PreviewList = new();
    public List<Connection> ConnectionList = new();
    /// <summary>
    /// Keyed by UniqueID; in PasPana mode it holds only the one selected image of each capture
    /// point pass, which GetOtherImageNode relies on.
    /// </summary>
    private Dictionary<string, IImageNode> _imageNodeList = new();
    /// <summary>
    /// Collects images without a preview for the set, but only when automatic generation is
    /// enabled; otherwise a warning is set instead.
    /// </summary>
    public List<ImageData> ImageWithoutPreviewList = new();

    public TopologyJob(ProjectManager projectManager, List<ImageData> imageList,
        Dictionary<string, IOverlapInfo> overlapInfoList, string setId, Preview.Options previewOptions,
        bool generatePreviewsAutomatically)
        : base(imageList)
    {
        Name = "Topology Job";
        _projectManager = projectManager;
        _overlapInfoList = overlapInfoList;
        _setId = setId;
        _previewOptions = previewOptions;
        _generatePreviewsAutomatically = generatePreviewsAutomatically;
    }

    /// <summary>
    /// Resolves the node on the far side of an overlap. The far image is ToImage when FromImage
    /// shares this node's parent, otherwise FromImage. Returns null for a null overlap, a zero
    /// score, or an image with no node.
    /// </summary>
    private IImageNode? GetOtherImageNode(Overlap overlap, IImageNode me)
    {
        if (overlap == null) return null;
        if (overlap.OverlapScore == 0) return null;
        var other = overlap.FromImage.Parent == me.ImageData.Parent ? overlap.ToImage : overlap.FromImage;
        if (other == null) return null;

        if (_projectManager.IsPasPana)
        {
            // other can be an image from ND pair or IL pair. And IL Pair could have been excluded..
            if (other.Parent is PasPanaCapturePointPass parentPair)
            {
                // The pass's node is keyed by either its ND or its IL image, depending on which
                // one was selected, so both keys are tried in that order.
                var key = parentPair.ND.UniqueID;
                if (_imageNodeList.TryGetValue(key, out var imageNode)) return imageNode;
                key = parentPair.IL.UniqueID;
                if (_imageNodeList.TryGetValue(key, out imageNode)) return imageNode;
            }

            // In PasPana mode, a far image whose parent is not a capture point pass never yields a
            // node.
            return null;
        }

        _imageNodeList.TryGetValue(other.UniqueID, out var imageNode2);
        return imageNode2;
    }

    /// <summary>
    /// Stores the connection in the first free slot for the given direction; NextLine and
    /// PreviousLine fill slot 0 before slot 1. Returns false, leaving the node unchanged, when
    /// every slot for that direction is taken.
    /// </summary>
    private bool SetOtherConnection(IImageNode imageNode, Overlap overlap, Connection connection, Direction direction)
    {
        var thisImage = imageNode.ImageData;
        var thisOverlapInfo = imageNode.OverlapInfo;
        switch (direction)
        {
            case Direction.NextInLine :
                if (imageNode.NextInLine == null)
                {
                    imageNode.NextInLine = connection;
                    return true;
                }

                break;
            case Direction.PreviousInLine :
                if (imageNode.PreviousInLine == null)
                {
                    imageNode.PreviousInLine = connection;
                    return true;
                }

                break;
            case Direction.NextLine :
                if (imageNode.NextLine0 == null)
                {
                    imageNode.NextLine0 = connection;
                    return true;
                }

                if (imageNode.NextLine1 == null)
                {
                    imageNode.NextLine1 = connection;
                    return true;
                }

                break;
            case Direction.PreviousLine :
                if (imageNode.PreviousLine0 == null)
                {
                    imageNode.PreviousLine0 = connection;

                    return true;
                }

                if (imageNode.PreviousLine1 == null)
                {
                    imageNode.PreviousLine1 = connection;

                    return true;
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Runs the whole analysis and reports results through WarningMessage, ErrorMessage, Info and
    /// the public lists rather than a return value.
    /// </summary>
    protected override void OnRun()
    {
        CancellationToken.ThrowIfCancellationRequested();

        // Example: 1000 images give a step of max(10, 20) = 20 and a maximum of 6*20 + 1000 =
        // 1120; the per-image part comes from LoadPreviews incrementing once per image.
        var progressStep = Math.Max(10, _imageList.Count / 50);
        var totalCount = 6 * progressStep + _imageList.Count;
        Progress?.SetMax(totalCount);

        Progress?.UpdateProgress(progressStep, Name + ": Check for light fall-off");

        foreach (var imageData in _imageList)
        {
            // Every image lacking a preview sets the same WarningMessage text, so the message
            // reflects whether any preview is missing, not how many.
            if (_projectManager.PreviewsManager.HasPreview(imageData.UniqueID, _setId)) continue;

            if (_generatePreviewsAutomatically)
            {
                ImageWithoutPreviewList.Add(imageData);
                continue;
            }

            var msg = new StringBuilder();
            msg.AppendLine("Not all images have a preview with light falloff calibration.");
            msg.AppendLine("");
            msg.AppendLine("Please generate new previews from the IIQ files.");
            msg.AppendLine("(Takes a while)");
            msg.AppendLine("");
            msg.AppendLine("Color Balance can work on previews from flight,");
            msg.AppendLine("but the result could be unsatisfactory.");
            msg.AppendLine("");
            msg.AppendLine("Continue with previews from flight?");
            WarningMessage = msg.ToString();
        }

        Progress?.UpdateProgress(progressStep, Name + ": Running (order images)");
        // Ordering runs before node creation and connection building, which compare LineNo and
        // NoInLine.
        OnOrderAllLines(_imageList, true);
        Progress?.UpdateProgress(progressStep, Name + ": Load Previews");
        LoadPreviews(_imageList);
        Progress?.IncrementProgress();
        Progress?.UpdateProgress(progressStep, Name + ": Find Topologies");

        // PasPana builds nodes per capture point pass and must follow LoadPreviews, because it
        // chooses between the ND and IL image by whether a preview was loaded.
        if (_projectManager.IsPasPana)
        {
            CreatePasPanaImageNodes(progressStep);
        }
        else
        {
            CreateImageNodes(progressStep);
        }

        CreateConnections();
        FindIsolatedTopologies();

        // Consistency check only: it logs when a NextLine neighbour has a lower line number or a
        // PreviousLine neighbour a higher one, and changes nothing.
        foreach (var imageNode in _imageNodeList.Values)
        {
            var lineNo = imageNode.ImageData.LineNo;

            if (_overlapInfoList.TryGetValue(imageNode.ImageData.UniqueID, out var overlapInfo0))
            {
                if (imageNode.NextLine0 != null)
                {
                    var otherImageNode = imageNode.NextLine0.GetOtherImageNode(imageNode);
                    if (otherImageNode.ImageData.LineNo < lineNo) Logger.LogDebug("NextLine0 is wrong: " + imageNode.ImageData.NiceName);
                }

                if (imageNode.NextLine1 != null)
                {
                    var otherImageNode = imageNode.NextLine1.GetOtherImageNode(imageNode);
                    if (otherImageNode.ImageData.LineNo < lineNo) Logger.LogDebug("NextLine1 is wrong: " + imageNode.ImageData.NiceName);
                }

                if (imageNode.PreviousLine0 != null)
                {
                    var otherImageNode = imageNode.PreviousLine0.GetOtherImageNode(imageNode);
                    if (otherImageNode.ImageData.LineNo > lineNo) Logger.LogDebug("PreviousLine0 is wrong: " + imageNode.ImageData.NiceName);
                }

                if (imageNode.PreviousLine1 != null)
                {
                    var otherImageNode = imageNode.PreviousLine1.GetOtherImageNode(imageNode);
                    if (otherImageNode.ImageData.LineNo > lineNo) Logger.LogDebug("PreviousLine1 is wrong: " + imageNode.ImageData.NiceName);
                }
            }
        }

        Progress?.SetTextAndProgress(Name + ": Done", totalCount);
        var lines = TopologyList.Count;

        var sb = new StringBuilder();
        // Starts at 100 so that an empty TopologyList leaves it above 3 and sets no error.
        var minImagesInTopology = 100;
        var topologyCount = 1;
        foreach (var topology in TopologyList)
        {
            minImagesInTopology = Math.Min(minImagesInTopology, topology.Count);
            var sb2 = new StringBuilder();
            // Image names are listed only for small components. Example: sizes 12 and 2 yield
            // "Topology 1 has 12 images: .." and "Topology 2 has 2 images: A B", and since the
            // minimum is 2 the ErrorMessage is set.
            if (topology.Count < 3)
            {
                foreach (var imageNode in topology.Values)
                {
                    sb2.Append($" {imageNode.ImageData.NiceName}");
                }
            }
            else
            {
                sb2.Append("..");
            }

            if (topology.Count == 1)
                sb.AppendLine($"Topology {topologyCount++} has {topology.Count} image: {sb2.ToString()}");
            else
                sb.AppendLine($"Topology {topologyCount++} has {topology.Count} images: {sb2.ToString()}");
        }

        if (minImagesInTopology < 3)
        {
            ErrorMessage = "Color balancing requires at least 3 images, otherwise it will not work.\n\n" + sb.ToString();
        }
    }

    /// <summary>
    /// Returns the images whose left raw file path is empty; for compound images, a missing right
    /// raw file path also counts.
    /// </summary>
    private List<ImageData> HasIIQFiles()
    {
        var missing = new List<ImageData>();
        foreach (var imageData in _imageList)
        {
            var hasIIQFiles = false;

            hasIIQFiles = !string.IsNullOrEmpty(_projectManager.PathAnalyzer.PathToLeftRawFile(imageData.UniqueID));

            if (imageData.IsCompoundImage)
            {
                hasIIQFiles &=
                    !string.IsNullOrEmpty(_projectManager.PathAnalyzer.PathToRightRawFile(imageData.UniqueID));
            }

            if (!hasIIQFiles)
            {
                missing.Add(imageData);
            }
        }

        return missing;
    }

    /// <summary>
    /// Returns every image after the first that repeats a NiceName. A null name counts as empty, so
    /// all null-named images after the first are returned.
    /// </summary>
    private List<ImageData> FindDuplicates()
    {
        var missing = new List<ImageData>();
        var dictNiceName = new HashSet<string>();

        foreach (var imageData in _imageList)
        {
            var niceName = imageData.NiceName ?? "";
            if (dictNiceName.Contains(niceName))
            {
                missing.Add(imageData);
                continue;
            }

            dictNiceName.Add(niceName);
        }

        return missing;
    }

    /// <summary>
    /// Iterative depth-first search over all six connection slots; each unvisited start node begins
    /// a new component. A node can be pushed more than once before it is popped, so the visited
    /// check at pop time keeps the Dictionary.Add from seeing a duplicate key.
    /// </summary>
    public void FindIsolatedTopologies()
    {
        HashSet<IImageNode> visited = new HashSet<IImageNode>();
        Stack<IImageNode> stack = new Stack<IImageNode>();
        foreach (var kvp in _imageNodeList)
        {
            var imageNode = kvp.Value;
            if (!visited.Contains(imageNode))
            {
                var isolatedList = new Dictionary<string, IImageNode>();
                stack.Push(imageNode);
                while (stack.Count > 0)
                {
                    var item = stack.Pop();
                    if (!visited.Contains(item))
                    {
                        visited.Add(item);
                        isolatedList.Add(item.ImageData.UniqueID, item);

                        PushOtherImageNode(item.NextInLine, item, ref visited, ref stack);
                        PushOtherImageNode(item.PreviousInLine, item, ref visited, ref stack);
                        PushOtherImageNode(item.NextLine0, item, ref visited, ref stack);
                        PushOtherImageNode(item.NextLine1, item, ref visited, ref stack);
                        PushOtherImageNode(item.PreviousLine0, item, ref visited, ref stack);
                        PushOtherImageNode(item.PreviousLine1, item, ref visited, ref stack);
                    }
                }

                TopologyList.Add(isolatedList);
            }
        }
    }

    /// <summary>
    /// Collects each distinct capture point pass among the images' parents; images whose parent is
    /// not a pass are ignored. Each pass then gets one node keyed by its chosen image.
    /// </summary>
    private void CreatePasPanaImageNodes(int progressStep)
    {
        _imageNodeList.Clear();
        ConnectionList.Clear();

        var captPointPassList = new HashSet<PasPanaCapturePointPass>();

        foreach (var imageData in _imageList)
        {
            if (imageData.Parent is not PasPanaCapturePointPass parent) continue;
            if (captPointPassList.Contains(parent)) continue;
            captPointPassList.Add(parent);
        }

        foreach (var capturePointPass in captPointPassList)
        {
            // Prefers the ND image when it has a loaded preview, otherwise takes the IL image even
            // if that one has no preview either, so imagePreview may be null.
            var imageData = capturePointPass.ND;
            if (!PreviewList.TryGetValue(imageData.UniqueID, out var imagePreview))
            {
                imageData = capturePointPass.IL;
                PreviewList.TryGetValue(imageData.UniqueID, out imagePreview);
            }

            if (!_overlapInfoList.TryGetValue(imageData.UniqueID, out var overlapInfo))
            {
                overlapInfo = imageData;
                Logger.LogWarning("No overlap for image " + imageData.NiceName);
            }

            var imageNode = new PasPana.PasPanaImageNode(imageData, overlapInfo, imagePreview, capturePointPass);
            _imageNodeList.Add(imageData.UniqueID, imageNode);
        }

        Logger.LogDebug($"We have selected {captPointPassList.Count} capture points");
    }

    /// <summary>
    /// One node per image, keyed by UniqueID; a repeated UniqueID would make Add throw. The preview
    /// is null when LoadPreviews found none valid.
    /// </summary>
    private void CreateImageNodes(int progressStep)
    {
        _imageNodeList.Clear();
        ConnectionList.Clear();

        foreach (var imageData in _imageList)
        {
            if (!_overlapInfoList.TryGetValue(imageData.UniqueID, out var overlapInfo))
            {
                overlapInfo = imageData;
                Logger.LogWarning("No overlap for image " + imageData.NiceName);
            }

            PreviewList.TryGetValue(imageData.UniqueID, out var imagePreview);
            _imageNodeList.Add(imageData.UniqueID, new ImageNode(imageData, overlapInfo, imagePreview));
        }

        Progress?.UpdateProgress(progressStep);
    }

    /// <summary>
    /// Links nodes using the overlap info of each image. If no flight direction is found it returns
    /// before creating any connection, every node then forms its own one-image topology, and OnRun
    /// reports the error.
    /// </summary>
    private void CreateConnections()
    {
        var lineDirs = FlightDirection.FindFlightDirections(_imageList);
        if (lineDirs.Count == 0)
        {
            return;
        }
        // The first line's direction is the reference. Example: reference 90 and another line at
        // 270 differ by 180, which counts as parallel; a line at 120 differs by 30 and triggers
        // the warning.
        var lineDir = lineDirs.First().Value;
        foreach (var lineDir2 in lineDirs)
        {
            var diffAngle = Math.Abs(MathExtended.DeltaAngleDegrees(lineDir, lineDir2.Value));
            if (diffAngle >= 20.0 && (diffAngle <= 170.0 || diffAngle >= 190.0))
            {
                Logger.LogWarning("Lines a re not parallel - SunAngle compensation will not work");
            }
        }
        
        foreach(var imageData in _imageList)
        {
            if (!_imageNodeList.ContainsKey(imageData.UniqueID))
            {
                // Happens with PasPana, as some of the images are not selected
                continue;
            }
            var imageNode = _imageNodeList[imageData.UniqueID];
            var overlapInfo = imageNode.OverlapInfo;
            var groundTrack = imageData.GetGroundTrack();
            var diffAngle = Math.Abs(MathExtended.DeltaAngleDegrees(lineDir, groundTrack));
            // Marks the image as flown backwards when its ground track differs from the reference
            // line by more than 90 degrees, such as 90 against 270.
            imageNode.IsLineFlownBackwards = diffAngle > 90.0;

            AddConnection(imageNode, overlapInfo.ForwardOverlap);
            AddConnection(imageNode, overlapInfo.BackwardOverlap);

            if (overlapInfo.LeftSidelap != null)
            {
                foreach (var overlap in overlapInfo.LeftSidelap.Overlaps)
                {

                    AddSideConnection(imageNode, overlap);
                }
            }

            if (overlapInfo.RightSidelap != null)
            {
                foreach (var overlap in overlapInfo.RightSidelap.Overlaps)
                {

                    AddSideConnection(imageNode, overlap);
                }
            }
        }
    }

    /// <summary>
    /// Adds an in-line link. The other image's NoInLine decides between NextInLine and
    /// PreviousInLine; an equal number goes to PreviousInLine. A slot that is already filled is
    /// left as is. So when A's forward overlap has set A.NextInLine and B.PreviousInLine, B's
    /// backward overlap back to A adds nothing.
    /// </summary>
    private void AddConnection(IImageNode imageNode, Overlap? overlap)
    {

        // A null overlap passes this check and is then rejected by GetOtherImageNode, so the later
        // dereferences only see non-null overlaps.
        if (overlap != null && overlap.IsPanaOverlap) return;

        var other = GetOtherImageNode(overlap, imageNode);
        if (other != null)
        {
            if (overlap.OverlapScore < MinimumScore)
            {
                Logger.LogDebug(
                    $"Overlap score is too low to add connection: {overlap.OverlapScore:F2}, {overlap.FromImage.NiceName}->{overlap.ToImage.NiceName}");
                return;
            }

            if (other.ImageData.NoInLine > imageNode.ImageData.NoInLine)
            {
                if (imageNode.NextInLine == null)
                {
                    var connection = new Connection(overlap, imageNode, 0.0, other, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.NextInLine = connection;
                    SetOtherConnection(other, overlap, connection, Direction.PreviousInLine);
                }
            }
            else
            {
                if (imageNode.PreviousInLine == null)
                {
                    var connection = new Connection(overlap, imageNode, 0.0, other, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.PreviousInLine = connection;
                    SetOtherConnection(other, overlap, connection, Direction.NextInLine);
                }
            }
        }
    }


    /// <summary>
    /// Adds a cross-line link with at most two slots per direction; further overlaps toward the
    /// same side are dropped. The connection always lists the node with the lower or equal line
    /// number first.
    /// </summary>
    private void AddSideConnection(IImageNode imageNode, Overlap? overlap)
    {
        if (overlap != null && overlap.IsPanaOverlap) return;
        
        var other = GetOtherImageNode(overlap, imageNode);
        if (other != null)
        {
            if (overlap.OverlapScore < MinimumScore)
            {
                Logger.LogDebug(
                    $"Overlap score is too low to add connection: {overlap.OverlapScore:F2}, {overlap.FromImage.NiceName}->{overlap.ToImage.NiceName}");
                return;
            }

            if (other.ImageData.LineNo > imageNode.ImageData.LineNo)
            {
                if (imageNode.NextLine0 == null)
                {
                    var connection = new Connection(overlap, imageNode, 0.0, other, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.NextLine0 = connection;
                    // In PasPana mode the other node's reverse slot is not filled here, so it
                    // receives a link only from its own sidelap overlaps.
                    if (!_projectManager.IsPasPana)
                    {
                        SetOtherConnection(other, overlap, connection, Direction.PreviousLine);
                    }
                }
                else if (imageNode.NextLine1 == null)
                {
                    var connection = new Connection(overlap, imageNode, 0.0, other, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.NextLine1 = connection;
                    if (!_projectManager.IsPasPana)
                    {
                        SetOtherConnection(other, overlap, connection, Direction.PreviousLine);
                    }
                }
            }
            else
            {
                if (imageNode.PreviousLine0 == null)
                {
                    var connection = new Connection(overlap, other, 0.0, imageNode, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.PreviousLine0 = connection;
                    if (!_projectManager.IsPasPana)
                    {
                        SetOtherConnection(other, overlap, connection, Direction.NextLine);
                    }
                }
                else if (imageNode.PreviousLine1 == null)
                {
                    var connection = new Connection(overlap, other, 0.0, imageNode, 0.0);
                    ConnectionList.Add(connection);

                    imageNode.PreviousLine1 = connection;
                    if (!_projectManager.IsPasPana)
                    {
                        SetOtherConnection(other, overlap, connection, Direction.NextLine);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pushes the far node of a connection only when it exists and has not been visited yet.
    /// </summary>
    private void PushOtherImageNode(Connection? connection, IImageNode imageNode, ref HashSet<IImageNode> visited,
        ref Stack<IImageNode> stack)
    {
        if (connection == null) return;
        var other = connection.GetOtherImageNode(imageNode);
        if (other == null) return;
        if (visited.Contains(other)) return;

        stack.Push(other);
    }

    /// <summary>
    /// Recursive variant of the component search, keyed by UniqueID; it also appends to
    /// TopologyList without clearing it.
    /// </summary>
    private void FindIsolatedTopologiesRecursive()
    {
        var visited = new HashSet<string>();
        foreach (var kvp in _imageNodeList)
        {
            var imageNode = kvp.Value;
            if (!visited.Contains(kvp.Key))
            {
                var isolatedList = new Dictionary<string, IImageNode>();
                Search(kvp.Key, imageNode, ref visited, ref isolatedList);
                TopologyList.Add(isolatedList);
            }
        }
    }

    /// <summary>
    /// Marks the node visited before following its links, so each node is entered once; recursion
    /// depth grows with the path length through the component.
    /// </summary>
    private void Search(string key, IImageNode imageNode, ref HashSet<string> visited, ref Dictionary<string, IImageNode> isolatedList)
    {
        visited.Add(key);
        isolatedList.Add(key, imageNode);
        CheckConnection(imageNode.NextInLine, imageNode, ref visited, ref isolatedList);
        CheckConnection(imageNode.PreviousInLine, imageNode, ref visited, ref isolatedList);
        CheckConnection(imageNode.NextLine0, imageNode, ref visited, ref isolatedList);
        CheckConnection(imageNode.NextLine1, imageNode, ref visited, ref isolatedList);
        CheckConnection(imageNode.PreviousLine0, imageNode, ref visited, ref isolatedList);
        CheckConnection(imageNode.PreviousLine1, imageNode, ref visited, ref isolatedList);
    }

    private void CheckConnection(Connection? connection, IImageNode imageNode, ref HashSet<string> visited,
        ref Dictionary<string, IImageNode> isolatedList)
    {
        if (connection == null) return;
        var other = connection.GetOtherImageNode(imageNode);
        if (other == null) return;

        var key = other.ImageData.UniqueID;
        if (visited.Contains(key)) return;
        Search(key, other, ref visited, ref isolatedList);
    }

    /// <summary>
    /// Each image uses the high-resolution preview of the set when its path is non-empty, otherwise
    /// the original preview file resolved against the flight plan folder. Invalid previews are
    /// skipped, and progress advances once per image from worker threads.
    /// </summary>
    private void LoadPreviews(List<ImageData> imageList)
    {
        Parallel.ForEach(imageList, (imageData =>
        {
            var pvm = _projectManager.PreviewsManager;
            var previewPath = pvm.GetPreviewPath(imageData.UniqueID, _setId);

            string imagePath;
            if (string.IsNullOrEmpty(previewPath.HighRes))
            {
                imagePath = GetFullyQualifiedPath(imageData.OriginalPreviewFilePath);
            }
            else
            {
                imagePath = previewPath.HighRes;
            }

            var imagePreview = new Preview(_projectManager, imageData, imagePath, _previewOptions);
            if (imagePreview.IsValid)
            {
                lock (PreviewList)
                {
                    // Note: at this point we might not know the ImageSetID => use UniqueId
                    PreviewList.Add(imageData.UniqueID, imagePreview);
                }
            }

            Progress?.IncrementProgress();
        }));
        
        using var scopedActivity = new ScopedActivity("Finding max pixel..");
        var maxValue = 0.0;
        // Scans the loaded previews for the largest pixel value and publishes it in Info with two
        // decimals.
        foreach (var preview in PreviewList.Values)
        {
            maxValue = Math.Max(maxValue, preview.GetMaxValue());
            if (maxValue > 254)
            {
                // JPG format has 8 bits for each color - the maximum is reached, skip searching more..
                break;
            }
        }

        Info = $"Max={maxValue:F2}";
    }

    /// <summary>
    /// Rooted, fully qualified paths are normalised with GetFullPath; anything else, such as
    /// "previews/a.jpg", is joined to FullFlightPlanPath without normalisation.
    /// </summary>
    private string GetFullyQualifiedPath(string path)
    {
        if (Path.IsPathFullyQualified(path) && Path.IsPathRooted(path))
        {
            return Path.GetFullPath(path);
        }

        return Path.Join(_projectManager.FullFlightPlanPath, path);
    }

    /// <summary>
    /// Gives the line number and in-line number of the node across a connection. Returns false with
    /// both set to 0 when the connection or the far node is missing.
    /// </summary>
    private bool GetOtherLineAndImageNo(Connection? connection, IImageNode me, out int lineNo, out int noInLine)
    {
        if (connection == null)
        {
            lineNo = 0;
            noInLine = 0;
            return false;
        }

        var other = connection.GetOtherImageNode(me);
        if (other == null)
        {
            lineNo = 0;
            noInLine = 0;
            return false;
        }

        lineNo = other.ImageData.LineNo;
        noInLine = other.ImageData.NoInLine;
        return true;
    }

    /// <summary>
    /// Treats two angles as the same direction when they differ by under 30 degrees, including
    /// across the wrap. Example: 350 and 10 differ by 340, which is above 330, so the result is
    /// true.
    /// </summary>
    private bool IsSameAngle(double a1, double a2)
    {
        var angle = Math.Max(a1, a2) - Math.Min(a1, a2);
        return angle < 30 || angle > (360 - 30);
    }
}
