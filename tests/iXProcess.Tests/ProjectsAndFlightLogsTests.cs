/*
 * Covers flight plan folders, import formats, the image project input and undo replay, all on
 * files in fresh temporary folders. FlightPlanReader scans the Missions subfolder of a plan folder
 * and builds an execution from each mission's ExecutionLog.txt and ImageLog.txt. User import
 * formats are EoFormat objects whose Columns map a column name to its index. They are saved as
 * JSON, and one is passed through ImageLogFormat into ValidateEOFile. The undo tests write JSON
 * LogEntry lines and replay them with DataEventPlayer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using iXProcess.FlightPlanUtils;
using iXProcess.ImportFormats;
using iXProcess.OrganizeImages;
using iXProcess.UndoRedo;
using DalveRix.DataEvents;
using ObvoNo.Model;

namespace iXProcess.Tests;

public class ProjectsAndFlightLogsTests
{
    private static string TempFolder()
    {
        // A GUID name keeps repeated or parallel runs from sharing a folder.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void FlightPlanFolder_MissionsWithLogsAreReadAndEmptyMissionFoldersSkipped()
    {
        var plan = TempFolder();
        var mission = Path.Combine(plan, "Missions", "Mission 1");
        Directory.CreateDirectory(mission);
        // Mission 2 stays empty and is expected to be skipped.
        Directory.CreateDirectory(Path.Combine(plan, "Missions", "Mission 2"));
        // Each line holds a timestamp, the event, a plan or line name, the GPS week:seconds and a
        // quoted time, separated by semicolons.
        File.WriteAllLines(Path.Combine(mission, "ExecutionLog.txt"), new[]
        {
            "2026-05-04 10:20:30.000 +00:00 ;Start Mission;Plan A;2417:123612;\"10:20:12\"",
            "2026-05-04 10:20:31.000 +00:00 ;Start Line;3;2417:123613;\"10:20:13\"",
            "2026-05-04 10:20:40.000 +00:00 ;End Line;3;2417:123622;\"10:20:22\"",
            "2026-05-04 10:20:50.000 +00:00 ;End Mission;Plan A;2417:123632;\"10:20:32\"",
        });
        // One image record: a time prefix, then a JSON object with LineNum 3 and an inline camera
        // configuration.
        File.WriteAllText(Path.Combine(mission, "ImageLog.txt"),
            "10:20:35.000 {\"NumInLine\":1,\"LineNum\":3,\"Position\":{\"Latitude\":55.1,\"Longitude\":9.5,\"Altitude\":1000,\"Pitch\":1,\"Roll\":2,\"Yaw\":90}," +
            "\"ImageID\":1,\"State\":\"Good\",\"Time\":{\"GpsWeeks\":2417,\"GPSWeekSeconds\":123635},\"RawFilePath\":\"a.iiq\",\"CameraModel\":\"iXM\"," +
            "\"CameraSerialNo\":\"S1\",\"ImageCollectionIndex\":1,\"CameraConfiguration\":{\"Id\":1,\"Name\":\"ND\",\"Position\":\"Center\"," +
            "\"ColorType\":\"RGB\",\"Orientation\":\"Rotate0\",\"Yaw\":0,\"Pitch\":90,\"Roll\":0}}\n");

        var execution = Assert.Single(FlightPlanReader.FindMissionsForFlightPlan(plan));

        // PlanName comes from the mission folder name, not from the Plan A written in the log.
        Assert.Equal("Mission 1", execution.PlanName);
        var line = Assert.Single(execution.LoggedLines);
        Assert.Equal(55.1, Assert.Single(line.Images.Values).Position.Latitude);
        Assert.Equal(new[] { mission }, FlightPlanReader.FindMissionFoldersForFlightPlan(plan));
    }

    [Fact]
    public void FlightPlanFolder_MissingFolderGivesNoMissions()
    {
        var missing = Path.Combine(TempFolder(), "gone");

        Assert.Empty(FlightPlanReader.FindMissionsForFlightPlan(missing));
    }

    [Fact]
    public void UserImportFormat_WrittenAndReadBackWithItsColumns()
    {
        var format = new EoFormat { Name = "My EO", ReadFromHeadLine = false };
        format.Columns.Add("FileName", 0);
        format.Columns.Add("Roll", 4);

        var read = JsonSerializer.Deserialize<EoFormat>(JsonSerializer.Serialize(format))!;

        Assert.Equal("My EO", read.Name);
        Assert.Equal(format.Columns, read.Columns);
        // A format built in code is not a factory format.
        Assert.False(read.IsFactory);
    }

    // The whole project file (ProjectData through ProjectDataSerializer) cannot be built here:
    // ProjectData holds GeoComment (a WPF Color field) and StoredImageData (FlightItem's WPF
    // statics), so only the image project's own input part is saved and read back.
    [Fact]
    public void ImageProjectInput_SavedAndReadBack_KeepsItsFilesAndFolders()
    {
        var root = TempFolder();
        var input = new ImageProjectInput
        {
            ProjectFile = Path.Combine(root, "images.ixproject"),
            ImageFolders = new List<string> { Path.Combine(root, "IIQ 1"), Path.Combine(root, "IIQ 2") },
            EOFiles = new List<string> { Path.Combine(root, "eo.txt") },
            MapFiles = new List<string> { Path.Combine(root, "area.shp") },
            FlightPlanFile = Path.Combine(root, "FlightPlan.json"),
        };

        var json = JsonSerializer.Serialize(input);
        var read = JsonSerializer.Deserialize<ImageProjectInput>(json)!;

        // Serialising the read object again gives identical JSON, so every property survives the
        // trip, not only the lists checked below.
        Assert.Equal(json, JsonSerializer.Serialize(read));
        Assert.Equal(input.ImageFolders, read.ImageFolders);
        Assert.Equal(input.EOFiles, read.EOFiles);
    }

    [Fact]
    public void EoFile_ReadThroughAUserImportFormat_TakesItsColumns()
    {
        var root = TempFolder();
        var format = new EoFormat { Name = "Lat first", ReadFromHeadLine = false };
        // Ten columns in file order, matched by the ten semicolon-separated values of the EO line
        // below.
        string[] order = { "Latitude", "Longitude", "Altitude", "FileName", "WeekNo", "WeekSeconds", "Roll", "Pitch", "Yaw", "Not Used 1" };
        for (int i = 0; i < order.Length; i++)
            format.Columns.Add(order[i], i);
        var formatFile = Path.Combine(root, "Lat first.json");
        File.WriteAllText(formatFile, JsonSerializer.Serialize(format));
        var eo = Path.Combine(root, "eo.csv");
        File.WriteAllText(eo, "55.25;9.5;1200;a.iiq;2417;123456.5;1.5;-2;91;x\n");

        // The format is read back from its file, as a saved user format would be.
        var userFormat = JsonSerializer.Deserialize<EoFormat>(File.ReadAllText(formatFile))!;
        var result = new TimeAndPlaceViewModel().ValidateEOFile(eo,
            new ImageLogFormat(userFormat.Columns, userFormat.ReadFromHeadLine), out var type, null);

        Assert.True(result.IsValid, result.Info);
        Assert.Equal(IProjectFileValidator.EOType.CsvFile, type);
        // Data holds one entry per column with its raw text, so 55.25 stays the string written in
        // the file.
        Assert.Equal("55.25", result.Data.Single(d => d.Name == "Latitude").Info);
        Assert.Equal("1200", result.Data.Single(d => d.Name == "Altitude").Info);
    }

    [Fact]
    public void UndoFile_ReplayingOneRecordedEntry_RestoresThatValueOnly()
    {
        // The unique name keeps this event apart from any other DataEvent that carries the same
        // name as the entries.
        var gamma = new DataEvent<double>("Gamma" + Guid.NewGuid().ToString("N"), 0);
        var file = Path.Combine(TempFolder(), "undo.txt");
        // Writes the values 1, 2 and 3 as three JSON lines, at indices 0, 1 and 2.
        File.WriteAllLines(file, new[] { "1", "2", "3" }.Select(v => JsonSerializer.Serialize(
            new iXProcess.UndoRedo.LogEntry { Type = LogType.DataEvent, Name = gamma.Name, Data = v })));
        var player = new DataEventPlayer(file);

        // As the image inspector's undo replays the entry at index 1: Start(1), Play(1 + 1).
        player.Start(1);
        // Play(2) stops before index 2, so the value 3 is not applied and gamma ends at 2.
        player.Play(2);

        Assert.Equal(2.0, gamma.Data);
    }

    [Fact]
    public void UndoFile_PlayingAgainAfterTheEnd_DoesNotReplayTheLastEntry()
    {
        var gamma = new DataEvent<double>("Gamma" + Guid.NewGuid().ToString("N"), 0);
        var file = Path.Combine(TempFolder(), "undo.txt");
        File.WriteAllLines(file, new[] { "1", "2" }.Select(v => JsonSerializer.Serialize(
            new iXProcess.UndoRedo.LogEntry { Type = LogType.DataEvent, Name = gamma.Name, Data = v })));
        var player = new DataEventPlayer(file);

        player.Start();
        // Plays both entries, leaving gamma at 2; the later Play(1) starts past the end and must
        // not put 2 back over the 5.
        player.Play();
        gamma.Data = 5;
        player.Play(1);

        Assert.Equal(5.0, gamma.Data);
    }
}
