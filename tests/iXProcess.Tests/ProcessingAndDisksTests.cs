/*
 * Exercises the processing and disk-management code through its public entry points: token-built
 * folder and file names, reading calibration from raw images, the settings-import selection tree,
 * gain-mask preprocessing, sequential TIFF conversion of single, dual and pana items,
 * settings-file export and import, list serialization, drive scanning and the file-copy manager.
 * Most tests build their inputs in a GUID-named temp folder so that parallel or repeated runs
 * never share files. Conversion tests call Start and then wait on the converter's Ended handle
 * before reading the states that the converter recorded on the test's own IProcessItem.
 * Copy-manager tests share the empty `none` list and a helper that sets up a copy job with no
 * files, and they poll job state with SpinWait because copying runs on another task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using iXProcess.DiskManagement;
using iXProcess.EventGroups;
using iXProcess.Export;
using iXProcess.Export.SideCar;
using iXProcess.ProcessingEngine;
using iXProcess.ProcessingEngine.TokenPathBuildingService;
using iXProcess.UiDiskManagement;
using iXProcess.UiDiskManagement.TokenBuildingService;
using iXProcess.UiSettings.ImportExport;
using iXProcess.Utils;
using P1.ImageSdk;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.Tests;

public class ProcessingAndDisksTests
{
    /// <summary>
    /// A minimal IDiskManagementParams whose values are set per case through init accessors, so one
    /// case can pass a null FlightPlanName.
    /// </summary>
    private sealed class Flight : IDiskManagementParams
    {
        public string FlightPlanName { get; init; }
        public string MissionName { get; init; }
        public BasicLogLineParser.Time Time { get; init; }
    }

    [Fact]
    public void DiskManagementFolderName_IsBuiltFromStoredTokens_AndAMissingPlanFallsBack()
    {
        var service = new DiskManagementBuildingService();
        // Blocks are split on '|'; bracketed blocks resolve from the params while the others are
        // copied as literal text, which is why the "_" separators appear in the expected results.
        service.DeserializeBlocks("[Plan Name]|_|[Mission Name]|_|[GPS Date]|");
        // Only the date fields and GPSHours are set; the expected strings show the GPS Date token
        // written as year-month-day with dashes, month and day padded to two digits.
        var time = new BasicLogLineParser.Time { Year = 2026, Month = 5, Day = 4, GPSHours = 10 };

        Assert.Equal("Plan A_Mission 1_2026-05-04",
            service.GetResolvedString(new Flight { FlightPlanName = "Plan A", MissionName = "Mission 1", Time = time }));
        // A null plan name resolves to the fixed text "Unknown Flight Plan" rather than an empty
        // block, and the rest of the name is unchanged.
        Assert.Equal("Unknown Flight Plan_Mission 1_2026-05-04",
            service.GetResolvedString(new Flight { FlightPlanName = null, MissionName = "Mission 1", Time = time }));
    }

    [Fact]
    public void AustralisCalibration_IsReadFromTheXmpPacket_AndItsAbsenceIsAnError()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var withCal = Path.Combine(folder, "a.IIQ");
        // The file is only a little-endian TIFF magic followed by an XMP packet, which is enough
        // for RawImage to open it and read the metriccalibration C and H elements as doubles.
        File.WriteAllText(withCal, "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C>" +
                                   "<metriccalibration:H>0.0046</metriccalibration:H></x:xmpmeta>");
        var withoutCal = Path.Combine(folder, "b.IIQ");
        // The same packet without the H element; a single missing element makes GetAustralisCAndH
        // throw instead of returning a partial pair.
        File.WriteAllText(withoutCal, "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C></x:xmpmeta>");

        // Each RawImage is disposed before the next case so the file handle is released.
        using (var image = new RawImage(withCal))
            Assert.Equal((70.12, 0.0046), image.GetAustralisCAndH());
        using (var image = new RawImage(withoutCal))
            Assert.Throws<MissingAustralisCalibrationData>(() => image.GetAustralisCAndH());
    }

    [Fact]
    public void SettingsImportFolder_MirrorsItsFiles_AndAClickOnAMixedFolderSelectsAll()
    {
        // GetTempFileName creates the file, so `existing` is a target that exists and `existing +
        // ".none"` is one that does not; with one of the two present, HasExistingTargets is true.
        var existing = Path.GetTempFileName();
        var folder = new ImportFolderItemViewModel(new ExportFolderDefinition("Config", "Configuration", true, false));
        var kept = new ImportFileItemViewModel("settings", true, false, new[] { new ImportArchiveEntry("Config/settings", existing) });
        var other = new ImportFileItemViewModel("ui", true, false, new[] { new ImportArchiveEntry("Config/ui.config", existing + ".none") });
        // Once both files are added and selected, the folder reports true.
        folder.AddFileItem(kept);
        folder.AddFileItem(other);
        Assert.True(folder.IsFolderSelected);
        Assert.True(folder.HasExistingTargets);

        // Deselecting one of the two files puts the folder in the mixed state, reported as null.
        other.IsSelected = false;
        Assert.Null(folder.IsFolderSelected);

        folder.IsFolderSelected = null; // the check box's click on a mixed folder
        // Setting null, as a three-state check box does when clicked while mixed, is taken as
        // select-all, and the folder pushes that down to each of its file items.
        Assert.True(folder.IsFolderSelected);
        Assert.True(other.IsSelected);
    }

    [Fact]
    public void GainMask_IsKeptOnlyWhenGainMapsAreOnAndTheFileExists_OnAClone()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var iiq = Path.Combine(folder, "a.IIQ");
        var mask = Path.Combine(folder, "1234.map");
        File.WriteAllText(iiq, "II*");
        File.WriteAllText(mask, "gain");
        // The GUID suffix gives this event a name no other test uses.
        var useGainMap = new DataEvent<bool>("UseGainMap" + Guid.NewGuid().ToString("N"), true);
        // The preprocessor reads the switch's current Data on each call, as flipping it after
        // construction shows.
        var preprocessor = new ConvertConfigPreprocessor(folder, useGainMap);
        var config = new ConvertConfig { GainMaskFileName = mask };

        using var image = new RawImage(iiq);
        // With gain maps on and the mask file present, the name passes through unchanged.
        Assert.Equal(mask, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
        config.GainMaskFileName = Path.Combine(folder, "missing.map");
        // A mask path that does not exist is replaced by an empty string in the returned config.
        Assert.Equal(string.Empty, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
        // The caller's config keeps the missing path, so the preprocessor returns a separate
        // config instead of editing the one passed in.
        Assert.Equal(Path.Combine(folder, "missing.map"), config.GainMaskFileName);

        useGainMap.Data = false;
        config.GainMaskFileName = mask;
        // With the switch off, even an existing mask file is dropped.
        Assert.Equal(string.Empty, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
    }

    /// <summary>
    /// An in-memory IProcessItem that records each state change as a string for the tests to check:
    /// it starts Pending, BeginProcessing moves it to InProcess, and the run ends it as Processed,
    /// Failed or Cancelled.
    /// </summary>
    private sealed class Item : IProcessItem
    {
        public Item(string id, string input, string destination)
        {
            ImageUniqueId = id;
            TypeConfig = new IProcessItem.SingleHeadConfig { InputImagePath = input, OutputGeneric = true };
            ImageDestinationPath = destination;
        }

        public string ImageUniqueId { get; }
        public IProcessItem.ConversionType Type { get; init; } = IProcessItem.ConversionType.SingleHead;
        public Variant4<IProcessItem.SingleHeadConfig, IProcessItem.DualHeadConfig, IProcessItem.TripleHeadConfig, IProcessItem.TripleHeadPanaConfig> TypeConfig { get; set; }
        public ConvertConfig ConvertConfig { get; } = new();
        public TiffConfig TiffConfig { get; } = new();
        public JpegConfig JpegConfig { get; } = new();
        public ProcessRecipe.FileType OutputType => ProcessRecipe.FileType.Tiff;
        public IProcessItem.ExportType ExportFormat => IProcessItem.ExportType.ExportTiff;
        public bool OnlyJpegs => false;
        public bool SplitStitchedImage { get; init; }
        public bool IsCompound { get; init; }
        public string CameraPosition { get; init; } = "C";
        public string ImageDestinationPath { get; }
        /// <summary>
        /// Filled by the converter with one entry per written file, under keys such as "RGB",
        /// "LEFT", "RIGHT" and "stitch" in the tests below.
        /// </summary>
        public Dictionary<string, string> Paths { get; } = new();
        public string State { get; private set; } = "Pending";
        /// <summary>
        /// Only a Pending item is ready; the missing-input test relies on an item that was never
        /// begun staying Pending.
        /// </summary>
        public bool IsReadyForProcessing => State == "Pending";
        public bool HasErrorState => State == "Failed";
        public string ErrorStateMessageLong { get; private set; }
        public void BeginProcessing() => State = "InProcess";
        public void EndProcessingWithSuccess() => State = "Processed";
        /// <summary>
        /// Only the long message is kept, since that is the one the missing-input test checks.
        /// </summary>
        public void EndProcessingWithError(string messageShort, string messageLong) => (State, ErrorStateMessageLong) = ("Failed", messageLong);
        public void ContinueProcessingWithIssue(string shortMessage, string longMessage) { }
        public void CancelProcessing() => State = "Cancelled";
    }

    [Fact]
    public void ProcessJob_WritesTwoWholeFrameTiffsNamedFromItsTokens_AndReportsCountsAndEta()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var names = new FileNameBuildingService();
        // The counter block starts at 000007 with six digits and each GetResolvedString call
        // advances it, so the two items get 000007 and 000008.
        names.DeserializeBlocks("Area_|CNT_000007|");
        var items = new List<IProcessItem>();
        // TIFF-structured inputs naming their size, 64 x 48, in their first directory.
        var tiff = new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 2, 0,
            0, 1, 3, 0, 1, 0, 0, 0, 64, 0, 0, 0, 1, 1, 3, 0, 1, 0, 0, 0, 48, 0, 0, 0, 0, 0, 0, 0 };
        foreach (var id in new[] { "a", "b" })
        {
            var iiq = Path.Combine(folder, id + ".IIQ");
            File.WriteAllBytes(iiq, tiff);
            // The null argument is passed because a literal and a counter need no flight values.
            items.Add(new Item(id, iiq, Path.Combine(folder, "out", names.GetResolvedString(null) + ".tif")));
        }
        var converter = new TiffConversionSequential(items, CancellationToken.None, false);
        string eta = null;
        // Only the last estimate raised is kept for the final check.
        converter.Estimator.OnNewEstimate += (_, text) => eta = text;

        // Start returns while the work continues in the background; the timed wait on Ended turns
        // a hang into a failure instead of a blocked run.
        Assert.True(converter.Start());
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        // The "out" folder is never created by the test, so the converter creates it before
        // writing.
        Assert.Equal(new[] { "Area_000007.tif", "Area_000008.tif" },
            Directory.GetFiles(Path.Combine(folder, "out")).Select(Path.GetFileName).OrderBy(n => n));
        // With no crop set, the whole frame is converted and written.
        Assert.All(Directory.GetFiles(Path.Combine(folder, "out")), path =>
        {
            using var written = new RawImage(path);
            Assert.Equal((64, 48), (written.Width, written.Height));
        });
        Assert.All(items, i => Assert.Equal("Processed", ((Item)i).State));
        // The second item's RGB entry is its own destination path.
        Assert.Equal(Path.Combine(folder, "out", "Area_000008.tif"), items[1].Paths["RGB"]);
        // One input read and one file written per single-head item, two of each.
        Assert.Equal((2u, 2u), (converter.Statistics.TotalImageInputCount, converter.Statistics.TotalWrittenFiles));
        // The last estimate for a run of two tiny images is the shortest text the estimator gives.
        Assert.Equal("less than 10 seconds...", eta);
    }

    [Fact]
    public void SplitStitchedImage_RecordsTheLeftAndRightFilesItWrites()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Both heads get the same minimal TIFF header plus calibration packet.
        const string iiq = "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C>" +
                           "<metriccalibration:H>0.0046</metriccalibration:H></x:xmpmeta>";
        File.WriteAllText(Path.Combine(folder, "l.IIQ"), iiq);
        File.WriteAllText(Path.Combine(folder, "r.IIQ"), iiq);
        // The input path is null because a dual-head item takes its left and right paths from
        // DualHeadConfig.
        var item = new Item("a", null, Path.Combine(folder, "out", "Area_000004.tif"))
        {
            Type = IProcessItem.ConversionType.DualHead, SplitStitchedImage = true, IsCompound = true,
            TypeConfig = new IProcessItem.DualHeadConfig
                { LeftInputImagePath = Path.Combine(folder, "l.IIQ"), RightInputImagePath = Path.Combine(folder, "r.IIQ") }
        };
        var converter = new TiffConversionSequential(new IProcessItem[] { item }, CancellationToken.None, false);

        Assert.True(converter.Start());
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal("Processed", item.State);
        // Splitting writes the halves beside the destination, with _L and _R added before the
        // extension, and records them under LEFT and RIGHT.
        Assert.Equal(Path.Combine(folder, "out", "Area_000004_L.tif"), item.Paths["LEFT"]);
        Assert.Equal(Path.Combine(folder, "out", "Area_000004_R.tif"), item.Paths["RIGHT"]);
        // Every recorded path must exist on disk, not only be named.
        Assert.All(item.Paths.Values, path => Assert.True(File.Exists(path), path));
    }

    [Fact]
    public void PanaNadirImage_StitchesItsTwoNirImages_AndWritesTheStitchTiff()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (var name in new[] { "rgb", "l", "r" })
            File.WriteAllText(Path.Combine(folder, name + ".IIQ"), "II*");
        // Its constructor reads the centre ImageJob's ImageData (WPF), so the config is made bare.
        var config = (IProcessItem.TripleHeadPanaConfig)RuntimeHelpers.GetUninitializedObject(typeof(IProcessItem.TripleHeadPanaConfig));
        // No constructor ran, so each field not set here keeps its default value.
        config.RgbInputImagePath = Path.Combine(folder, "rgb.IIQ");
        (config.LeftNirInputImagePath, config.LeftNirImageConvertConfig) = (Path.Combine(folder, "l.IIQ"), new ConvertConfig());
        (config.RightNirInputImagePath, config.RightNirImageConvertConfig) = (Path.Combine(folder, "r.IIQ"), new ConvertConfig());
        var item = new Item("a", null, Path.Combine(folder, "out", "Area_000005.tif"))
        {
            Type = IProcessItem.ConversionType.TripleHeadPana, SplitStitchedImage = true, CameraPosition = "ND",
            TypeConfig = config
        };
        var converter = new TiffConversionSequential(new IProcessItem[] { item }, CancellationToken.None, true);

        Assert.True(converter.Start());
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal("Processed", item.State);
        // The stitched output takes a _stitch suffix and is recorded under "stitch".
        Assert.Equal(Path.Combine(folder, "out", "Area_000005_stitch.tif"), item.Paths["stitch"]);
        Assert.True(File.Exists(item.Paths["stitch"]));
    }

    [Fact]
    public void ProcessJob_AMissingInputStopsTheRun_UnlessContinueOnError()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var iiq = Path.Combine(folder, "b.IIQ");
        File.WriteAllText(iiq, "II*");
        // Fresh items and a fresh converter are made for each mode because the previous round
        // changed the items' states.
        foreach (var continueOnError in new[] { false, true })
        {
            var missing = new Item("a", Path.Combine(folder, "gone.IIQ"), Path.Combine(folder, "a.tif"));
            var present = new Item("b", iiq, Path.Combine(folder, "b.tif"));
            var converter = new TiffConversionSequential(new IProcessItem[] { missing, present }, CancellationToken.None, false)
                { ContinueOnError = continueOnError };
            converter.Start();
            Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

            // The missing input fails its own item in both modes, and the message names the left
            // input even for a single-head item.
            Assert.Equal("Failed", missing.State);
            Assert.StartsWith("Input IIQ file (left) could not be found", missing.ErrorStateMessageLong);
            // Without ContinueOnError the run stops at the failure, so the second item is never
            // begun and stays Pending; with it, the second item is processed.
            Assert.Equal(continueOnError ? "Processed" : "Pending", present.State);
        }
    }

    [Fact]
    public void ProcessJob_ATiffThatCannotBeWritten_FailsTheJob()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var iiq = Path.Combine(folder, "a.IIQ");
        var destination = Path.Combine(folder, "a.tif");
        Directory.CreateDirectory(destination); // a folder holds the output name, so the file cannot be written
        File.WriteAllText(iiq, "II*");
        var item = new Item("a", iiq, destination);
        var converter = new TiffConversionSequential(new IProcessItem[] { item }, CancellationToken.None, false);

        converter.Start();
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        // The write failure is recorded as the item's Failed state rather than ending the run with
        // an exception.
        Assert.Equal("Failed", item.State);
    }

    [Fact]
    public void SettingsFile_ExportedWithItsHandlersEntriesOnly_IsImportedBack_AndRefusedByAnotherBuild()
    {
        var name = "Setting" + Guid.NewGuid().ToString("N");
        var registered = new DataEvent<int>(name, 5);
        var unregistered = new DataEvent<int>(name, 9); // same name: the handler keeps the first
        var storage = new List<PersistentDataEventEntry>
        {
            new(registered, "Registered", "General", true, true),
            new(unregistered, "Unregistered", "General", true, true),
        };
        var groups = new Dictionary<string, bool> { ["General"] = true };
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".set");
        // The import at 291 uses an identity that differs only in its last number, which
        // VersionAndBuild enforcement refuses.
        var file = new DataEventStorageFile("iXProcess", 1, 2, 3);

        // With filterListedFilesByHandler, only the entry the handler kept is written, so the
        // second same-named entry's key is absent from the file.
        Assert.True(file.Export(storage, path, DataEventStorageFile.VersionEnforcement.VersionAndBuild, groups,
            filterListedFilesByHandler: true));
        Assert.DoesNotContain("Unregistered", File.ReadAllText(path));

        // The value is changed so that a successful import can be seen restoring 5.
        registered.Data = 1;
        // A refused import leaves the setting at the value it already had.
        Assert.False(new DataEventStorageFile("iXProcess", 1, 2, 4).Import(storage, path, groups));
        Assert.Equal(1, registered.Data);
        Assert.True(file.Import(storage, path, groups));
        Assert.Equal(5, registered.Data);
    }

    [Fact]
    public void IIQList_JsonKeepsCapturePointsFilesAndOutputs_AndProfilesAreListedOnceByBareName()
    {
        var list = new IIQFileList { iXProcessVersion = "1.2.3", IsStitchingImagesLeveled = true };
        list.CapturePoints.Add(new CapturePoint { Line = 3, Number = 7, IIQFiles =
        {
            new IIQFile { ColorType = IIQFile.kNIR, Position = IIQFile.kCenter, IsNadir = true, HeadNo = 1, StitchingGroup = 1,
                          StackingGroup = { 3 }, FileName = "a.IIQ", UniqueId = "u1", SerializedConvertConfig = "{}" }
        } });
        list.OutputFiles.Add(new OutputFile { OutputPath = "out/a.tif", CapturePointLine = 3, SourceImageUniqueIds = { "u1" }, JpegQuality = 80 });

        // Round trip through the serialized string, so every check below reads values that
        // survived it.
        var read = IIQFileList.Deserialize(list.Serialize());

        Assert.Equal(("1.2.3", true), (read.iXProcessVersion, read.IsStitchingImagesLeveled));
        var point = Assert.Single(read.CapturePoints);
        var file = Assert.Single(point.IIQFiles);
        Assert.Equal((3, 7, IIQFile.kNIR, 1, 1, "u1", "{}"), (point.Line, point.Number, file.ColorType, file.HeadNo, file.StitchingGroup, file.UniqueId, file.SerializedConvertConfig));
        // The added 3 comes back after a leading 0, so the read list holds one more element than
        // was added.
        Assert.Equal(new[] { 0, 3 }, file.StackingGroup);
        var output = Assert.Single(read.OutputFiles);
        // BitDepth was never set and comes back as null.
        Assert.Equal(("out/a.tif", 80, (int?)null, "u1"), (output.OutputPath, output.JpegQuality, output.BitDepth, Assert.Single(output.SourceImageUniqueIds)));

        var files = new List<string>();
        var profile = Path.Combine(Path.GetTempPath(), "curve.fcv");
        // The full path is reduced to its file name and appended to the list the first time it is
        // seen.
        Assert.Equal("curve.fcv", IIQListExport.RemovePathConvertConfig(profile, ref files));
        // A second call with the same path returns the same name without adding it again, so each
        // profile is listed once.
        Assert.Equal("curve.fcv", IIQListExport.RemovePathConvertConfig(profile, ref files));
        // An empty path gives an empty name and adds nothing.
        Assert.Equal("", IIQListExport.RemovePathConvertConfig("", ref files));
        Assert.Equal(new[] { profile }, files);
    }

    [Fact]
    public void DriveScan_TellsFlightFromPlanFolders_AndAPlanFolderListsEveryFileToCopy()
    {
        // Creates any nested folders a file path needs and writes "x" to each file; the returned
        // root is unique per call.
        string Folder(params string[] files)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file))!);
                File.WriteAllText(Path.Combine(folder, file), "x");
            }
            return folder;
        }
        var flight = new DirectoryInfo(Folder("a.IIQ", "b.iiq", Path.Combine("Logs", "ImageLog.txt")));
        var plan = new DirectoryInfo(Folder("FlightLines.kml", Path.Combine("Missions", "Mission 1", "ExecutionLog.txt")));
        var other = new DirectoryInfo(Folder("c.Iiq", "notes.txt"));

        // The other folder also holds an IIQ file but has no Logs/ImageLog.txt, and it is neither
        // an image folder nor a plan folder.
        Assert.Equal((true, false), (DiskDrive.IsImageDir(flight), DiskDrive.IsPlanDir(flight)));
        Assert.Equal((false, true), (DiskDrive.IsImageDir(plan), DiskDrive.IsPlanDir(plan)));
        Assert.Equal((false, false), (DiskDrive.IsImageDir(other), DiskDrive.IsPlanDir(other)));
        // The file list includes the nested execution log, so the plan folder is walked below its
        // top level.
        var planFiles = new PlanDirectory(plan, _ => { }, new DiskManagementEventGroup());
        Assert.Equal(2, planFiles.Files.Count);
        Assert.Equal("Flight Plan - 2 files", planFiles.Info);
    }

    [Fact]
    public void CopyJobSummary_CountsCopiedExistingAndFailedFiles_AndListsFailedChecks()
    {
        FileCopyJob Job(FileCopyJob.Type type, string to, FileCopyJob.CopyResult result) => new(type, "from", to) { Result = result };
        // Start and end are 65 seconds apart, shown in the summary as 00:01:05.
        var copyJob = new CopyJob { StartTime = new DateTime(2026, 1, 1, 10, 0, 0), EndTime = new DateTime(2026, 1, 1, 10, 1, 5) };
        var checkedImage = Job(FileCopyJob.Type.Image, "a.IIQ", FileCopyJob.CopyResult.kFileCopied);
        // A copied image with a failed hash check still counts as copied and is also listed under
        // failed tests.
        checkedImage.AddTestResult("Check File Hash", new ImageChecks.ImageCheck.ImageCheckResult(false, "differs"));
        copyJob.FileCopyJobs.AddRange(new[]
        {
            checkedImage,
            Job(FileCopyJob.Type.Other, "plan.kml", FileCopyJob.CopyResult.kFileCopied),
            Job(FileCopyJob.Type.Image, "b.IIQ", FileCopyJob.CopyResult.kFileCopyNotNeeded),
            Job(FileCopyJob.Type.Image, "c.IIQ", FileCopyJob.CopyResult.kFileCopyFailed),
        });
        // The Done state gives the "ran to completion" first line.
        copyJob.CurrentState = CopyJob.State.Done;

        // Four jobs found; two copied (one image, one other), of which only the Image-type one
        // counts as an image; one already present; one failed. Labels are padded so the counts
        // line up.
        Assert.Equal(new[]
        {
            "Copy job ran to completion", "Run time: 00:01:05", "Files found:          4", "Files copied:         2",
            "Images copied:        1", "Files already exists: 1", "Files failed copy:    1", "Files failed tests:", "a.IIQ failed Check File Hash",
        }, copyJob.GetSummary());
    }

    static readonly List<DestinationViewModel> none = new();

    // A manager over a fresh destination root, with one copy job of no files set up.
    static (FilesCopyManager, CopyJob) ManagerWithAnEmptyCopy()
    {
        var events = new DiskManagementEventGroup();
        // A fresh destination root keeps each manager's copies apart.
        events.DestinationRoot.Data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var manager = new FilesCopyManager(events);
        return (manager, manager.SetupCopy(none, none, null, new List<string>(), new NoProgress()));
    }

    [Fact]
    public void CopySetUpWhileTheLastCopyRuns_IsLeftAlone_AndTheLastCopyEndsItsOwnJob()
    {
        var (manager, first) = ManagerWithAnEmptyCopy();
        CopyJob second = null;
        // StartTime changes when the copy begins, so the second job is set up while the first is
        // running.
        first.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CopyJob.StartTime))
                second = manager.SetupCopy(none, none, null, new List<string>(), new NoProgress());
        };

        manager.StartCopying(none, none);
        // The wait also ends if the second job finishes, so a run that wrongly takes it over fails
        // the check below instead of timing out.
        SpinWait.SpinUntil(() => first.CurrentState != CopyJob.State.Created || second?.CurrentState == CopyJob.State.Done,
            TimeSpan.FromSeconds(10));

        // The running copy ends only its own job; the one set up meanwhile stays Created with no
        // end time.
        Assert.Equal((CopyJob.State.Done, CopyJob.State.Created, default(DateTime)),
            (first.CurrentState, second.CurrentState, second.EndTime));
        // The second job runs only when it is started itself.
        manager.StartCopying(none, none);
        Assert.True(SpinWait.SpinUntil(() => second.CurrentState == CopyJob.State.Done, TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void CopyCancelledBeforeItsTaskStarts_EndsAsCancelled()
    {
        var (manager, job) = ManagerWithAnEmptyCopy();

        // Cancelling before the copy task starts still ends the job as Cancelled rather than Done.
        manager.CancelCurrentJob();
        manager.StartCopying(none, none);

        Assert.True(SpinWait.SpinUntil(() => job.CurrentState == CopyJob.State.Cancelled, TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void CancelAfterTheCopyEnded_DoesNotThrow()
    {
        var (manager, job) = ManagerWithAnEmptyCopy();
        manager.StartCopying(none, none);
        Assert.True(SpinWait.SpinUntil(() => job.CurrentState == CopyJob.State.Done, TimeSpan.FromSeconds(10)));

        // The job's token source is disposed right after its Done state is set.
        Thread.Sleep(200);
        manager.CancelCurrentJob();
    }

    [Fact]
    public void ByteCompare_OfASourceHeldOpenForReading_PassesForAnEqualCopy()
    {
        var source = Path.GetTempFileName();
        var copy = Path.GetTempFileName();
        File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
        File.Copy(source, copy, true);
        // The private compare takes source, copy and an out message, and returns whether the bytes
        // match.
        var compare = typeof(FilesCopyManager).GetMethod("CheckFilesBytes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        // The source stays open for reading during the compare, which must still be able to read
        // it.
        using (File.OpenRead(source))
        {
            var arguments = new object[] { source, copy, null };
            // The out message is read back from the argument array after Invoke; equal files give
            // true and an empty message.
            Assert.Equal((true, ""), ((bool)compare.Invoke(new FilesCopyManager(new DiskManagementEventGroup()), arguments), (string)arguments[2]));
        }
    }
}
