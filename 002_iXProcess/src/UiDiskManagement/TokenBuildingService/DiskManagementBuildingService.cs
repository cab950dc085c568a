/*
 * Configures the token path building service for disk management with three segments that turn an
 * IDiskManagementParams into a flight plan name, a mission name and a date. Each segment pairs a
 * bracketed token with a value selector, an example value and a pattern string, plus a tooltip and
 * a fallback text. The finished list is handed to the base class through SetTokens.
 */
using System;
using System.Collections.Generic;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.UiDiskManagement.TokenBuildingService
{
    /// <summary>
    /// The specific token path building service instance (singleton).
    /// </summary>
    public class DiskManagementBuildingService : BaseTokenPathBuildingService<IDiskManagementParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiskManagementBuildingService"/> class.
        /// </summary>
        public DiskManagementBuildingService() : base("DiskManagementBuildingService")
        {
            ExampleFileNameExtension = "";
            var segments = new List<ISegment>();
            segments.Add(new Segment<IDiskManagementParams>("[Plan Name]",
                t => t.FlightPlanName,
                "Flight Plan",
                "X")
                {
                    ToolTip = "Flight plan name",
                    FallBackValue = "Unknown Flight Plan",
                });
            segments.Add(new Segment<IDiskManagementParams>("[Mission Name]",
                t => t.MissionName,
                "Mission",
                "X")
                {
                    ToolTip = "Mission name",
                    FallBackValue = "Unknown Mission",
                });
            // The time is read as UTC and formatted with the inherited dateFormat; the example
            // "2021-03-06" matches the "XXXX-XX-XX" pattern in length.
            segments.Add(new Segment<IDiskManagementParams>("[GPS Date]",
                t => t.Time.ToDateTime(DateTimeKind.Utc).ToString(dateFormat),
                "2021-03-06",
                "XXXX-XX-XX") { ToolTip = "Gps date from IIQ file", FallBackValue = "Unknown Date" });
            // The segments are passed in the order they were added.
            SetTokens(segments);
        }
    }
}
