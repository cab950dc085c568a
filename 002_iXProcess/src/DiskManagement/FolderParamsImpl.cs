using iXProcess.ProcessingEngine.TokenPathBuildingService;
using iXProcess.Project;
using iXProcess.UiDiskManagement.TokenBuildingService;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.DiskManagement
{
    /// <summary>
    /// Defines the <see cref="FolderParamsImpl" />
    /// </summary>
    internal class FolderParamsImpl : IDiskManagementParams, IProcessImageParams
    {
        /// <summary>
        /// Gets the FlightPlanName
        /// </summary>
        public string FlightPlanName { get; }

        /// <summary>
        /// Gets the MissionName
        /// </summary>
        public string MissionName { get; }

        /// <summary>
        /// Gets the Time
        /// </summary>
        public BasicLogLineParser.Time Time { get; }

        /// <summary>
        /// Gets the ImageData
        /// </summary>
        public ImageData ImageData { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderParamsImpl"/> class.
        /// </summary>
        /// <param name="flightName">The flightName<see cref="string"/></param>
        /// <param name="mission">The mission<see cref="string"/></param>
        /// <param name="time">The time<see cref="BasicLogLineParser.Time"/></param>
        public FolderParamsImpl(string flightName, string mission, BasicLogLineParser.Time time)
        {
            // ImageData is never set here, so it remains null on every instance made by this
            // constructor.
            FlightPlanName = flightName;
            MissionName = mission;
            Time = time;
        }

    }
}
