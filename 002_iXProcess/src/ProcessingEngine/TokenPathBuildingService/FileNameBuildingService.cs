/*
 * Defines the tokens that can be used to build image file names. Each segment maps a bracketed
 * token such as [Line Num] to a function that reads the image's logged data from
 * IProcessImageParams. The constructor first declares local helper functions, then builds the
 * segment list including a counter segment. It then registers the whole list with the base service
 * through SetTokens.
 */
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using System;
using System.Collections.Generic;
using System.IO;
using EngineUtils;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    internal class FileNameBuildingService : BaseTokenPathBuildingService<IProcessImageParams>
    {
        public FileNameBuildingService()
        : base("FileNameBuildingService")
        {
            // Converts the logged image time to a UTC DateTime and formats it as GPS weeks and
            // seconds, using the path-specific format.
            string GpsWeekSecTimeFunc(IProcessImageParams param)
            => param.ImageData.LoggedImage.Time
                .ToDateTime(DateTimeKind.Utc)
                .FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.WeeksAndSecondsForPath);

            // Returns the raw file name without its extension. For compound images a trailing L or
            // R is removed, so "cap56L" becomes "cap56"; TrimEnd drops every trailing copy, so
            // "cap56LL" also becomes "cap56", while non-compound names are returned unchanged.
            string GetFileName(IProcessImageParams param)
            {
                var fileName = Path.GetFileNameWithoutExtension(param.ImageData.RawFilePath);
                if (!param.ImageData.IsCompoundImage) return fileName;
                if (fileName.EndsWith('L')) fileName = fileName.TrimEnd('L');
                else if (fileName.EndsWith('R')) fileName = fileName.TrimEnd('R');
                return fileName;
            }

            // Extension used for example names built from the segments' sample values; the folder
            // service sets it to an empty string.
            this.ExampleFileNameExtension = ".tiff";

            // Numeric tokens are zero-padded with D4 or D6, so line number 7 gives "0007" and
            // image number 13 gives "000013"; a null camera serial or camera name becomes an empty
            // string.
            var s = new List<ISegment>
            {
                new Segment<IProcessImageParams>("[Img Name]", GetFileName, "MM012345_L-1-2_G-34_cap56") { ToolTip = "The original IIQ filename" },
                new Segment<IProcessImageParams>("[Line Num]", t => $"{t.ImageData.LineNo:D4}", "0007") { ToolTip = "Image line number" },
                new Segment<IProcessImageParams>("[Num In Line]", t => $"{t.ImageData.NumberInLine:D6}", "0013") { ToolTip = "Image number in line" },
                new Segment<IProcessImageParams>("[Cam Id]", t => t.ImageData.CameraSerialNo ?? "", "MM010001") { ToolTip = "Camera serial number" },
                new Segment<IProcessImageParams>("[Cap Num]", t => $"{t.ImageData.LoggedImage.ImageID:D6}", "060321") { ToolTip = "Capture number" },
                new Segment<IProcessImageParams>("[Cam Name]", t => t.ImageData.LoggedImage.CameraConfiguration.Name ?? "", "C") { ToolTip = "Camera name. C, F, L, etc." },
                new Segment<IProcessImageParams>("[GPS Date]", t => FormatTime(t.ImageData.LoggedImage.Time, dateFormat), "2021-03-06", "XXXX-XX-XX") { ToolTip = "Gps date from IIQ file" },
                new Segment<IProcessImageParams>("[GPS Time]", t => FormatTime(t.ImageData.LoggedImage.Time, timeFormat), "07-42-21.153", "XX-XX-XX.XXX") { ToolTip = "Gps time from IIQ file" },
                new Segment<IProcessImageParams>("[GPS Week.Sec]", GpsWeekSecTimeFunc, "07-42-21.153", "XX-XX-XX.XXX") { ToolTip = "Gps week:seconds from IIQ file" },
                new Segment<IProcessImageParams>("[GPS Event]", t => $"{t.ImageData.LoggedImage.EventId:D4}", "0009") {ToolTip = "Gps event Id from IIQ file"},

                // Add Counter as token segment.
                new CounterSegment<IProcessImageParams>("[Counter]", this) { ToolTip = "ENTER: start/stop edit the block; ESC: stop edit the block" },
            };
            // Registers the completed list, including the counter segment that receives this
            // service instance.
            this.SetTokens(s);
        }

        /// <summary>
        /// Reads the logged GPS time as UTC and applies a .NET format string; the [GPS Date] and
        /// [GPS Time] tokens pass dateFormat and timeFormat here.
        /// </summary>
        internal static string FormatTime(BasicLogLineParser.Time param, string format)
            => param.ToDateTime(DateTimeKind.Utc).ToString(format);
    }
}
