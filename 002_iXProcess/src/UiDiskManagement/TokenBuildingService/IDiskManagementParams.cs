using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.UiDiskManagement.TokenBuildingService
{
    /// <summary>
    /// What the disk management tokens read from a copied flight: its plan name, mission name and
    /// capture time (DiskManagementBuildingService; implemented by FolderParamsImpl).
    /// </summary>
    public interface IDiskManagementParams
    {
        string FlightPlanName { get; }
        string MissionName { get; }
        BasicLogLineParser.Time Time { get; }
    }
}
