using System.Collections.Generic;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// A colour balancing topology as the inspection window reads it: its image nodes, previews,
    /// connections, images, exposure data and sidelap info.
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
