using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using iXProcess.Export;
using iXProcess.ProcessingEngine;
using iXProcess.ProcessingEngine.TokenPathBuildingService;
using iXProcess.UiDiskManagement.TokenBuildingService;
using iXProcess.UiSettings.ImportExport;
using iXProcess.Utils;
using P1.ImageSdk;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;

namespace iXProcess.Tests;

public class Issue13Tests
{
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
        service.DeserializeBlocks("[Plan Name]|_|[Mission Name]|_|[GPS Date]|");
        var time = new BasicLogLineParser.Time { Year = 2026, Month = 5, Day = 4, GPSHours = 10 };

        Assert.Equal("Plan A_Mission 1_2026-05-04",
            service.GetResolvedString(new Flight { FlightPlanName = "Plan A", MissionName = "Mission 1", Time = time }));
        Assert.Equal("Unknown Flight Plan_Mission 1_2026-05-04",
            service.GetResolvedString(new Flight { FlightPlanName = null, MissionName = "Mission 1", Time = time }));
    }

    [Fact]
    public void AustralisCalibration_IsReadFromTheXmpPacket_AndItsAbsenceIsAnError()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var withCal = Path.Combine(folder, "a.IIQ");
        File.WriteAllText(withCal, "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C>" +
                                   "<metriccalibration:H>0.0046</metriccalibration:H></x:xmpmeta>");
        var withoutCal = Path.Combine(folder, "b.IIQ");
        File.WriteAllText(withoutCal, "II*\0<x:xmpmeta><metriccalibration:C>70.12</metriccalibration:C></x:xmpmeta>");

        using (var image = new RawImage(withCal))
            Assert.Equal((70.12, 0.0046), image.GetAustralisCAndH());
        using (var image = new RawImage(withoutCal))
            Assert.Throws<MissingAustralisCalibrationData>(() => image.GetAustralisCAndH());
    }

    [Fact]
    public void SettingsImportFolder_MirrorsItsFiles_AndAClickOnAMixedFolderSelectsAll()
    {
        var existing = Path.GetTempFileName();
        var folder = new ImportFolderItemViewModel(new ExportFolderDefinition("Config", "Configuration", true, false));
        var kept = new ImportFileItemViewModel("settings", true, false, new[] { new ImportArchiveEntry("Config/settings", existing) });
        var other = new ImportFileItemViewModel("ui", true, false, new[] { new ImportArchiveEntry("Config/ui.config", existing + ".none") });
        folder.AddFileItem(kept);
        folder.AddFileItem(other);
        Assert.True(folder.IsFolderSelected);
        Assert.True(folder.HasExistingTargets);

        other.IsSelected = false;
        Assert.Null(folder.IsFolderSelected);

        folder.IsFolderSelected = null; // the check box's click on a mixed folder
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
        var useGainMap = new DataEvent<bool>("Issue13GainMap" + Guid.NewGuid().ToString("N"), true);
        var preprocessor = new ConvertConfigPreprocessor(folder, useGainMap);
        var config = new ConvertConfig { GainMaskFileName = mask };

        using var image = new RawImage(iiq);
        Assert.Equal(mask, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
        config.GainMaskFileName = Path.Combine(folder, "missing.map");
        Assert.Equal(string.Empty, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
        Assert.Equal(Path.Combine(folder, "missing.map"), config.GainMaskFileName);

        useGainMap.Data = false;
        config.GainMaskFileName = mask;
        Assert.Equal(string.Empty, preprocessor.GetPreprocessedConvertConfig(image, config).GainMaskFileName);
    }

    private sealed class Item : IProcessItem
    {
        public Item(string id, string input, string destination)
        {
            ImageUniqueId = id;
            TypeConfig = new IProcessItem.SingleHeadConfig { InputImagePath = input, OutputGeneric = true };
            ImageDestinationPath = destination;
        }

        public string ImageUniqueId { get; }
        public IProcessItem.ConversionType Type => IProcessItem.ConversionType.SingleHead;
        public Variant4<IProcessItem.SingleHeadConfig, IProcessItem.DualHeadConfig, IProcessItem.TripleHeadConfig, IProcessItem.TripleHeadPanaConfig> TypeConfig { get; set; }
        public ConvertConfig ConvertConfig { get; } = new();
        public TiffConfig TiffConfig { get; } = new();
        public JpegConfig JpegConfig { get; } = new();
        public ProcessRecipe.FileType OutputType => ProcessRecipe.FileType.Tiff;
        public IProcessItem.ExportType ExportFormat => IProcessItem.ExportType.ExportTiff;
        public bool OnlyJpegs => false;
        public bool SplitStitchedImage => false;
        public bool IsCompound => false;
        public string CameraPosition => "C";
        public string ImageDestinationPath { get; }
        public Dictionary<string, string> Paths { get; } = new();
        public string State { get; private set; } = "Pending";
        public bool IsReadyForProcessing => State == "Pending";
        public bool HasErrorState => State == "Failed";
        public string ErrorStateMessageLong { get; private set; }
        public void BeginProcessing() => State = "InProcess";
        public void EndProcessingWithSuccess() => State = "Processed";
        public void EndProcessingWithError(string messageShort, string messageLong) => (State, ErrorStateMessageLong) = ("Failed", messageLong);
        public void ContinueProcessingWithIssue(string shortMessage, string longMessage) { }
        public void CancelProcessing() => State = "Cancelled";
    }

    [Fact]
    public void ProcessJob_WritesTwoTiffsNamedFromItsTokens_AndReportsCountsAndEta()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var names = new FileNameBuildingService();
        names.DeserializeBlocks("Area_|CNT_000007|");
        var items = new List<IProcessItem>();
        foreach (var id in new[] { "a", "b" })
        {
            var iiq = Path.Combine(folder, id + ".IIQ");
            File.WriteAllText(iiq, "II*");
            items.Add(new Item(id, iiq, Path.Combine(folder, "out", names.GetResolvedString(null) + ".tif")));
        }
        var converter = new TiffConversionSequential(items, CancellationToken.None, false);
        string eta = null;
        converter.Estimator.OnNewEstimate += (_, text) => eta = text;

        Assert.True(converter.Start());
        Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal(new[] { "Area_000007.tif", "Area_000008.tif" },
            Directory.GetFiles(Path.Combine(folder, "out")).Select(Path.GetFileName).OrderBy(n => n));
        Assert.All(items, i => Assert.Equal("Processed", ((Item)i).State));
        Assert.Equal(Path.Combine(folder, "out", "Area_000008.tif"), items[1].Paths["RGB"]);
        Assert.Equal((2u, 2u), (converter.Statistics.TotalImageInputCount, converter.Statistics.TotalWrittenFiles));
        Assert.Equal("less than 10 seconds...", eta);
    }

    [Fact]
    public void ProcessJob_AMissingInputStopsTheRun_UnlessContinueOnError()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var iiq = Path.Combine(folder, "b.IIQ");
        File.WriteAllText(iiq, "II*");
        foreach (var continueOnError in new[] { false, true })
        {
            var missing = new Item("a", Path.Combine(folder, "gone.IIQ"), Path.Combine(folder, "a.tif"));
            var present = new Item("b", iiq, Path.Combine(folder, "b.tif"));
            var converter = new TiffConversionSequential(new IProcessItem[] { missing, present }, CancellationToken.None, false)
                { ContinueOnError = continueOnError };
            converter.Start();
            Assert.True(converter.Ended.Wait(TimeSpan.FromSeconds(30)));

            Assert.Equal("Failed", missing.State);
            Assert.StartsWith("Input IIQ file (left) could not be found", missing.ErrorStateMessageLong);
            Assert.Equal(continueOnError ? "Processed" : "Pending", present.State);
        }
    }

    [Fact]
    public void SettingsFile_ExportedWithItsHandlersEntriesOnly_IsImportedBack_AndRefusedByAnotherBuild()
    {
        var name = "Issue13Setting" + Guid.NewGuid().ToString("N");
        var registered = new DataEvent<int>(name, 5);
        var unregistered = new DataEvent<int>(name, 9); // same name: the handler keeps the first
        var storage = new List<PersistentDataEventEntry>
        {
            new(registered, "Registered", "General", true, true),
            new(unregistered, "Unregistered", "General", true, true),
        };
        var groups = new Dictionary<string, bool> { ["General"] = true };
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".set");
        var file = new DataEventStorageFile("iXProcess", 1, 2, 3);

        Assert.True(file.Export(storage, path, DataEventStorageFile.VersionEnforcement.VersionAndBuild, groups,
            filterListedFilesByHandler: true));
        Assert.DoesNotContain("Unregistered", File.ReadAllText(path));

        registered.Data = 1;
        Assert.False(new DataEventStorageFile("iXProcess", 1, 2, 4).Import(storage, path, groups));
        Assert.Equal(1, registered.Data);
        Assert.True(file.Import(storage, path, groups));
        Assert.Equal(5, registered.Data);
    }
}
