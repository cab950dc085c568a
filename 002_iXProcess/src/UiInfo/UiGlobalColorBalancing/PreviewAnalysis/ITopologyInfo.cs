using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// What the preview analysis steps share about one topology (TopologyInfo).
    /// </summary>
    internal interface ITopologyInfo
    {
        Dictionary<string, IImageNode> Topology { get; }
        Dictionary<string, Preview> PreviewList { get; }
        List<Connection> ConnectionList { get; }
        List<ImageData> ImageList { get; }
        Dictionary<string, ExposureData> ExposureDataList { get; }
        List<LineSidelapInfo> SidelapInfoList { get; }
    }
}
