using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// What the preview analysis steps share about one topology (TopologyInfo).
    /// </summary>
    internal interface ITopologyInfo
    {
        Dictionary<string, IImageNode> Topology { get; set; }
        Dictionary<string, Preview> PreviewList { get; set; }
        List<Connection> ConnectionList { get; set; }
        List<ImageData> ImageList { get; set; }
        Dictionary<string, ExposureData> ExposureDataList { get; set; }
        List<LineSidelapInfo> SidelapInfoList { get; set; }
    }
}
