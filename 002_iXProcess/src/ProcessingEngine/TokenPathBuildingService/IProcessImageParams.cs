using iXProcess.Project;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    /// <summary>
    /// What the output file and folder name tokens read from one image: its project data (file
    /// path, line and number in line, camera, logged capture time, flight plan). Implemented by
    /// ImageJob and FolderParamsImpl.
    /// </summary>
    internal interface IProcessImageParams
    {
        ImageData ImageData { get; }
    }
}
