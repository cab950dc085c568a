/*
 * Defines the tokens that can be used to build folder names from an image's flight plan name,
 * camera name and GPS date. Unlike the file name tokens, each segment sets a FallBackValue such as
 * "Unknown Camera".
 */
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using System;
using System.Collections.Generic;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    internal class FolderNameBuildingService : BaseTokenPathBuildingService<IProcessImageParams>
    {
        public FolderNameBuildingService()
        : base(nameof(FolderNameBuildingService))
        {
            // Folder names carry no file extension, so example names get none.
            ExampleFileNameExtension = "";

            // The same token can appear in both services; here [Cam Name] and [GPS Date] use the
            // same functions as the file name service but add fallback values.
            var s = new List<ISegment>
            {
                // Folder name components

                new Segment<IProcessImageParams>("[Plan Name]", t => t.ImageData.FlightPlanName, "Flight Plan")
                    { ToolTip = "Camera installation position. Center, Front, Left, etc.", FallBackValue = "Unknown Flight Plan"},

                new Segment<IProcessImageParams>("[Cam Name]", t => t.ImageData.LoggedImage.CameraConfiguration.Name ?? "", "C")
                    { ToolTip = "Camera name. C, F, L, etc.", FallBackValue = "Unknown Camera"},

                new Segment<IProcessImageParams>("[GPS Date]", t => FormatTime(t.ImageData.LoggedImage.Time, dateFormat), "2021-03-06", "XXXX-XX-XX")
                    { ToolTip = "Gps date from IIQ file", FallBackValue ="Unknown Date"},
            };

            SetTokens(s); // Has to be called after adding all the tokens.
        }

        /// <summary>
        /// Identical to FileNameBuildingService.FormatTime: reads the logged time as UTC and
        /// formats it with the given format string.
        /// </summary>
        internal static string FormatTime(BasicLogLineParser.Time param, string format)
            => param.ToDateTime(DateTimeKind.Utc).ToString(format);
    }
}
