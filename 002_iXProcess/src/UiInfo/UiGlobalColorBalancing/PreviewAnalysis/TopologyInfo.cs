/*
 * Plain property bag implementing ITopologyInfo that holds the image-node topology, previews,
 * connections, images, exposure data and sidelap info, with no logic of its own.
 */
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
  internal class TopologyInfo : ITopologyInfo
  {
    public Dictionary<string, IImageNode> Topology { get; set; }
    public Dictionary<string, Preview> PreviewList { get; set; }
    public List<Connection> ConnectionList { get; set; }
    public List<ImageData> ImageList { get; set; }
    public Dictionary<string, ExposureData> ExposureDataList { get; set; }
    public List<LineSidelapInfo> SidelapInfoList { get; set; }
  }
}
