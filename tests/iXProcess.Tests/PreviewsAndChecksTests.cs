/*
 * Covers the preview databases, the per-image checks and the sun position calculation. Each
 * database test opens a fresh context for every step, so reads come from the stored data rather
 * than from a context that still tracks the added entity. The check tests pass a file path and a
 * CancellationTokenSource to RunTest and read Succeed and Error from its result.
 */
using iXProcess.Database;
using iXProcess.ImageChecks;
using iXProcess.PreviewsManagement;
using iXProcess.SunAngle;

namespace iXProcess.Tests;

public class PreviewsAndChecksTests
{
    [Fact]
    public void PreviewSet_IsFoundByNameAfterReopening_AndRemoved()
    {
        // A Previews path inside the fresh temp directory; the test does not create it and only
        // passes it to the factory.
        string folder = Path.Combine(Directory.CreateTempSubdirectory("previews").FullName, "Previews");
        var factory = new PreviewSetsDbContextFactory();
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            db.PreviewSets.Add(new PersistentPreviewSet("P1", "Previews/P1") { Name = "Balanced" });
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            // AsEnumerable loads the stored sets, and the Name filter then runs in memory.
            var set = db.PreviewSets.AsEnumerable().Single(s => s.Name == "Balanced");
            Assert.Equal(("P1", "Previews/P1"), (set.SetId, set.FolderPath));
            db.PreviewSets.Remove(set);
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
            Assert.Null(db.PreviewSets.Find("P1"));
    }

    [Fact]
    public void ImagePreviews_MigrateOnThisEfCore_AndKeepTheirRecords()
    {
        string folder = Path.Combine(Directory.CreateTempSubdirectory("previews").FullName, "Previews");
        var factory = new ImagePreviewDbContextFactory();
        var time = new DateTime(2026, 1, 2, 3, 4, 5);
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            db.ImagePreviews.Add(new ImagePreview("img1", "P1", "P1/img1.jpg", null, "{}", time));
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
            Assert.Equal(time, db.ImagePreviews.Find("img1")!.CreationTime);
    }
    [Fact]
    public void ImageChecks_MissingFileFails_CancelledRunFails_AndMissingIsReportedBeforeCancel()
    {
        string existing = Path.GetTempFileName();
        string missing = existing + ".gone";
        var findFile = new FindIIQImageCheck();
        var cancelled = new CancellationTokenSource();
        // Cancelled before any check runs, for the cancellation cases below.
        cancelled.Cancel();

        Assert.True(findFile.RunTest(existing, new CancellationTokenSource()).Succeed);
        Assert.False(findFile.RunTest(missing, new CancellationTokenSource()).Succeed);
        var stopped = findFile.RunTest(existing, cancelled);
        Assert.False(stopped.Succeed);
        Assert.Contains("was cancelled", stopped.Error);
        // The missing-file error comes first even with a cancelled source, so FrameSizeImageCheck
        // looks for the file before it looks at cancellation.
        Assert.Equal($"{missing} - file do not exists", new FrameSizeImageCheck().RunTest(missing, cancelled).Error);
        File.Delete(existing);
    }

    [Fact]
    public void VerifyCompoundCheck_PassesOnlyALeftAndRightPair()
    {
        var check = new VerifyCompoundCheck();

        Assert.True(check.RunTest("L.IIQ|R.IIQ", new CancellationTokenSource()).Succeed);
        Assert.False(check.RunTest("L.IIQ", new CancellationTokenSource()).Succeed);
        Assert.False(check.RunTest("L.IIQ|R.IIQ|X.IIQ", new CancellationTokenSource()).Succeed);
    }

    [Fact]
    public void SunPosition_AtNoonAndMidnight_MatchesTheSolarAlmanac()
    {
        // The same day and place, once at 12:00 and once at 00:00; each result is checked to
        // within half a degree.
        SunAngleCalculator.GetSunPosition(12, 0, 0, 2020, 4, 1, 55, 12, out double noonAltitude, out double noonAzimuth);
        SunAngleCalculator.GetSunPosition(0, 0, 0, 2020, 4, 1, 55, 12, out double nightAltitude, out double nightAzimuth);

        Assert.InRange(noonAltitude, 38.5, 39.5);
        Assert.InRange(noonAzimuth, 193.8, 194.8);
        Assert.InRange(nightAltitude, -30.2, -29.2);
        Assert.InRange(nightAzimuth, 12.2, 13.2);
    }
}
