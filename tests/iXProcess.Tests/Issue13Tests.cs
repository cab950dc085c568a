using System;
using System.IO;
using DalveRix.DataEvents;
using iXProcess.Export;
using iXProcess.ProcessingEngine;
using iXProcess.UiDiskManagement.TokenBuildingService;
using iXProcess.UiSettings.ImportExport;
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
}
