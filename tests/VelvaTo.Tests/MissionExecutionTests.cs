/*
 * Builds mission folders under the temporary directory, each named in the Mission date-time form.
 * A folder holds an execution log of semicolon-separated events and an image log of time-prefixed
 * JSON lines. The tests check what MissionExecution makes of them: logged lines with their images
 * and events, the execution start, the camera system configuration, and error entries for lines
 * that do not parse. A last test round-trips the estimated-speed flags of a logged image through
 * System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace VelvaTo.Tests;

public class MissionExecutionTests
{
    private const string Camera = "\"CameraConfiguration\":{\"Id\":1,\"Name\":\"ND\",\"Position\":\"Center\",\"ColorType\":\"RGB\",\"Orientation\":\"Rotate0\",\"Yaw\":0,\"Pitch\":90,\"Roll\":0}";

    private static string ImageLine(int numInLine, int weekSeconds, string lat) =>
        "10:20:35.000 {\"NumInLine\":" + numInLine + ",\"LineNum\":3,\"Position\":{\"Latitude\":" + lat + ",\"Longitude\":9.5,\"Altitude\":1000,\"Pitch\":1,\"Roll\":2,\"Yaw\":90}," +
        "\"ImageID\":" + numInLine + ",\"State\":\"Good\",\"Time\":{\"GpsWeeks\":2417,\"GPSWeekSeconds\":" + weekSeconds + "}," +
        "\"RawFilePath\":\"a.iiq\",\"CameraModel\":\"iXM\",\"CameraSerialNo\":\"S1\",\"ImageCollectionIndex\":1," + Camera + "}";

    [Fact]
    public void MissionFolderBecomesLineWithImagesAtGpsTimes_BrokenLineIsReported()
    {
        // Each test uses a fresh folder under its own GUID directory.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Mission 2026-05-04 10.20.00");
        Directory.CreateDirectory(folder);
        // Event lines read time, event name and arguments; start and end events also carry a
        // 2417:seconds GPS time and a quoted clock time.
        File.WriteAllLines(Path.Combine(folder, "ExecutionLog.txt"), new[]
        {
            "2026-05-04 10:20:30.000 +00:00 ;Start Mission;Plan A;2417:123612;\"10:20:12\"",
            "2026-05-04 10:20:31.000 +00:00 ;Start Line;3;2417:123613;\"10:20:13\"",
            "2026-05-04 10:20:32.000 +00:00 ;Pitch;1.5",
            "2026-05-04 10:20:40.000 +00:00 ;End Line;3;2417:123622;\"10:20:22\"",
            "2026-05-04 10:20:50.000 +00:00 ;End Mission;Plan A;2417:123632;\"10:20:32\"",
        });
        // The first image line is cut off mid-JSON, and the two complete lines after it must still
        // be read.
        File.WriteAllLines(Path.Combine(folder, "ImageLog.txt"), new[]
        {
            "10:20:34.000 {\"NumInLine\":",
            ImageLine(1, 123635, "55.1"),
            ImageLine(2, 123637, "55.2"),
        });

        var execution = new MissionExecution("Plan A", new List<string> { folder });

        var line = Assert.Single(execution.LoggedLines);
        Assert.Equal(3, line.LineNumber);
        // The Pitch event between Start Line and End Line is collected into that line's info.
        Assert.Equal(new[] { 1.5 }, line.Info.Pitch);
        // GPS time of the mission start plus the 18 leap seconds
        Assert.Equal(new DateTime(2026, 5, 4, 10, 20, 30), execution.ExecutionStart.ToDateTime(DateTimeKind.Unspecified));
        var images = line.Images.Values.OrderBy(i => i.NumInLine).ToList();
        // 123637 week seconds is one day plus 37237 s, which is 10:20:37, the expected time with
        // no leap-second shift applied.
        Assert.Equal(new DateTime(2026, 5, 4, 10, 20, 37), images[1].Time.ToDateTime(DateTimeKind.Unspecified));
        Assert.Equal(55.2, images[1].Position.Latitude);
        Assert.Equal(90, images[1].Position.Yaw);
        // Both images, written with identical camera JSON, share one CameraConfiguration instance.
        Assert.Same(images[0].CameraConfiguration, images[1].CameraConfiguration);
        Assert.Equal("ND", Assert.Single(execution.CameraSystemConfiguration.Cameras).Name);
        // the broken first line is reported and the lines after it are still read
        Assert.Contains(execution.LogList, e => e.Type == "E" && e.Message.Contains("{\"NumInLine\":"));
        Assert.Equal(2, images.Count);
    }

    [Fact]
    public void CutImageLineAfterGoodOneIsReportedAsItself()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Mission 2026-05-04 10.20.00");
        Directory.CreateDirectory(folder);
        // A good line is followed by a cut one, and the error must quote the cut line, not the
        // good one before it.
        File.WriteAllLines(Path.Combine(folder, "ImageLog.txt"), new[] { ImageLine(1, 123635, "55.1"), "10:20:36.000 {\"NumInLine\":2" });

        var execution = new MissionExecution("Plan A", new List<string> { folder });

        Assert.Contains(execution.LogList, e => e.Type == "E" && e.Message.Contains("{\"NumInLine\":2"));
    }

    [Fact]
    public void UnlistedEventLineDoesNotRepeatThePreviousValue()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Mission 2026-05-04 10.20.00");
        Directory.CreateDirectory(folder);
        // Heading Mode is an event the line info does not list; Pitch must still hold just 1.5,
        // without a repeat of it.
        File.WriteAllLines(Path.Combine(folder, "ExecutionLog.txt"), new[]
        {
            "2026-05-04 10:20:31.000 +00:00 ;Start Line;3;2417:123613;\"10:20:13\"",
            "2026-05-04 10:20:32.000 +00:00 ;Pitch;1.5",
            "2026-05-04 10:20:33.000 +00:00 ;Heading Mode;Auto",
            "2026-05-04 10:20:50.000 +00:00 ;End Mission;Plan A;2417:123632;\"10:20:32\"",
        });
        File.WriteAllLines(Path.Combine(folder, "ImageLog.txt"), new[] { ImageLine(1, 123635, "55.1") });

        var execution = new MissionExecution("Plan A", new List<string> { folder });

        Assert.Equal(new[] { 1.5 }, Assert.Single(execution.LoggedLines).Info.Pitch);
    }

    [Fact]
    public void RemovingOneFolderKeepsTheCameraTheOtherFolderStillUses()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var first = Path.Combine(root, "Mission 2026-05-04 10.20.00");
        var second = Path.Combine(root, "Mission 2026-05-04 11.20.00");
        Directory.CreateDirectory(first);
        Directory.CreateDirectory(second);
        // Both folders hold an image with the same camera, ImageLine's fixed CameraConfiguration.
        File.WriteAllLines(Path.Combine(first, "ImageLog.txt"), new[] { ImageLine(1, 123635, "55.1") });
        File.WriteAllLines(Path.Combine(second, "ImageLog.txt"), new[] { ImageLine(2, 127235, "55.2") });
        var execution = new MissionExecution("Plan A", new List<string> { first, second });

        // Dropping the second folder must not remove a camera the first folder still uses.
        execution.UpdateExecutionsList(new List<string> { first });

        Assert.Equal("ND", Assert.Single(execution.CameraSystemConfiguration.Cameras).Name);
    }

    [Fact]
    public void EstimatedSpeedMarkersSurviveSaveAndReload()
    {
        // GsEst and VsEst mark ground and vertical speed as estimated, and both must survive
        // serialization and deserialization.
        var image = JsonSerializer.Deserialize<BasicLogLineParser.LoggedImage>("{\"GroundSpeed\":60,\"GsEst\":true,\"GroundTrack\":90,\"VerticalSpeed\":1,\"VsEst\":true,\"ShutterSpeed\":0.001,\"Aperture\":5.6}");

        var read = JsonSerializer.Deserialize<BasicLogLineParser.LoggedImage>(JsonSerializer.Serialize(image));

        Assert.Equal((true, true), (read.GsEst, read.VsEst));
    }
}
