/*
 * Checks settings-side behaviour: a distance converter that follows a live unit setting, the
 * licence view model's report when no licence exists, and settings round trips through
 * DataEventStorageFile and ImportExportSettings. The licence test runs on an instance made without
 * its constructor. The export-import test registers both its original and its fresh event groups
 * through RegisterAsTheConfiguratorDoes, so entries are matched by key and each value lands back
 * on the property stored under that key.
 */
using System.Runtime.CompilerServices;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using iXProcess.EventGroups;
using iXProcess.EventHandlers.Settings;
using iXProcess.UiLicense;
using iXProcess.UiSettings.ImportExport;
using iXProcess.Utils;

namespace iXProcess.Tests;

public class SettingsAndLicenceTests
{
    [Fact]
    public void DistanceSettingConverter_FollowsTheUnitSetting_AndClampsInfinity()
    {
        var unit = new DataEvent<DistanceUnit>("AltitudeUnit", DistanceUnit.Meter);
        var converter = DistanceUnitTextEventHandler.CreateUnitConverter(unit);

        Assert.Equal(120.0, converter.ToPresentation(120.0));
        // Infinities are clamped to the finite extremes of double.
        Assert.Equal(double.MaxValue, converter.ToPresentation(double.PositiveInfinity));
        Assert.Equal(double.MinValue, converter.ToPresentation(double.NegativeInfinity));

        // made once, the converter reads the unit on every call
        unit.Data = DistanceUnit.Foot;
        // With feet selected, 120 m becomes 120 / 0.3048 = 393.70, checked to one decimal.
        Assert.Equal(393.7, converter.ToPresentation(120.0), 1);
        // ToUnderlying undoes ToPresentation, checked to nine decimals.
        Assert.Equal(120.0, converter.ToUnderlying(converter.ToPresentation(120.0)), 9);
    }

    [Fact]
    public void LicenceWindow_WithNoLicence_ReportsNoneAndOffersOnlyToReceiveOne()
    {
        // the start's licence gate shows this window when the licence manager refuses. The window
        // base's constructor loads WPF, so the licence report is run on an instance made without it.
        var licence = (LicenseViewModel)RuntimeHelpers.GetUninitializedObject(typeof(LicenseViewModel));
        licence.ShowLicenseInfo();

        // The report opens with the no-licence text and shows the licence as Disabled.
        Assert.StartsWith("No iX Process license found", licence.LicenseInfo);
        Assert.Contains("Disabled", licence.LicenseInfo);
        // With no licence, requesting and installing from another PC stay enabled, while
        // transferring away is not.
        Assert.True(licence.IsRequestFromOtherPcEnabled);
        Assert.True(licence.IsInstallFromOtherPcEnabled);
        Assert.False(licence.IsTransferToOtherPcEnabled);
    }

    /// <summary>
    /// The two DistanceThreshold properties are stored under different keys, DistanceMarquee and
    /// DistanceThreshold.
    /// </summary>
    static List<PersistentDataEventEntry> RegisterAsTheConfiguratorDoes(ProjectEventGroup project, ImagesOfPointEventGroup imagesOfPoint) => new()
    {
        new(project.RecentProjects, "RecentProjects", "General", true, true),
        new(project.WorkflowStep, "WorkflowStep", "General", true, true),
        new(project.DistanceThreshold, "DistanceMarquee", "General", true, true),
        new(imagesOfPoint.DistanceThreshold, "DistanceThreshold", "General", true, true),
    };

    [Fact]
    public void Settings_StoredUnderTheConfiguratorsKeys_ReadBackIntoANewStart_EachUnderItsOwnKey()
    {
        // A unique temp folder, deleted at the end of the test.
        var folder = Directory.CreateTempSubdirectory("ixsettings").FullName;
        var file = Path.Combine(folder, "settings.set");
        var project = new ProjectEventGroup();
        var imagesOfPoint = new ImagesOfPointEventGroup();
        var settingsFile = new DataEventStorageFile("iXProcess", 1, 0, 0);
        project.RecentProjects.Data = new() { @"C:\a.ixproject", @"C:\b.ixproject" };
        project.WorkflowStep.Data = WorkflowStepType.ColorBalancing;
        project.DistanceThreshold.Data = 20;
        imagesOfPoint.DistanceThreshold.Data = 70;
        Assert.True(settingsFile.Export(RegisterAsTheConfiguratorDoes(project, imagesOfPoint), file, DataEventStorageFile.VersionEnforcement.None, null));

        // the next start builds its groups afresh, at their defaults
        var nextProject = new ProjectEventGroup();
        var nextImagesOfPoint = new ImagesOfPointEventGroup();
        // Fresh groups at their defaults are filled only by this import.
        Assert.True(settingsFile.Import(RegisterAsTheConfiguratorDoes(nextProject, nextImagesOfPoint), file, null));

        Assert.Equal(new List<string> { @"C:\a.ixproject", @"C:\b.ixproject" }, nextProject.RecentProjects.Data);
        Assert.Equal(WorkflowStepType.ColorBalancing, nextProject.WorkflowStep.Data);
        // the two DistanceThreshold properties are kept apart by their keys
        Assert.Equal(20, nextProject.DistanceThreshold.Data);
        Assert.Equal(70, nextImagesOfPoint.DistanceThreshold.Data);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SettingsImport_FromAMissingOrBrokenFile_FailsAndKeepsTheCurrentSettings()
    {
        var folder = Directory.CreateTempSubdirectory("iximport").FullName;
        var broken = Path.Combine(folder, "broken.json");
        File.WriteAllText(broken, "not settings");
        var importExport = new ImportExportSettings();
        var current = new Dictionary<string, string> { ["Exposure"] = "0.5", ["Contrast"] = "10" };

        // Read returns false for a missing file and for content that is not settings, and in both
        // cases the dictionary passed by ref keeps its entries.
        Assert.False(importExport.Read(ref current, Path.Combine(folder, "missing.json")));
        Assert.False(importExport.Read(ref current, broken));

        Assert.Equal(new Dictionary<string, string> { ["Exposure"] = "0.5", ["Contrast"] = "10" }, current);
        Directory.Delete(folder, true);
    }
}
