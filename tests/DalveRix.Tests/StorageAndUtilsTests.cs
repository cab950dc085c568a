using System.Resources;
using DalveRix.DataEvents;
using DalveRix.DataEventStorage;
using DalveRix.Localization;
using DalveRix.Logging;
using DalveRix.Utils;

namespace DalveRix.Tests;

public sealed class SettingsFileTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("settings").FullName;
    static string Unique(string name) => name + Guid.NewGuid().ToString("N");

    public void Dispose() => Directory.Delete(_dir, true);

    static List<PersistentDataEventEntry> Storage(DataEvent<int> overlap, DataEvent<string> folder) => new()
    {
        new PersistentDataEventEntry(overlap, "Overlap", "Project", true, true),
        new PersistentDataEventEntry(folder, "Folder", "General", false, true),
    };

    [Fact]
    public void ExportedSettingsImportBack()
    {
        var overlap = new DataEvent<int>(Unique("Overlap"), 60);
        var folder = new DataEvent<string>(Unique("Folder"), "C:/out");
        var storage = Storage(overlap, folder);
        var file = Path.Combine(_dir, "a.set");
        var exporter = new DataEventStorageFile("iX Process", 3, 2, 100);

        Assert.True(exporter.Export(storage, file, DataEventStorageFile.VersionEnforcement.Version, null));
        overlap.Data = 80;
        folder.Data = "D:/other";

        Assert.True(exporter.Import(storage, file, null));
        Assert.Equal(60, overlap.Data);
        Assert.Equal("C:/out", folder.Data);
    }

    [Fact]
    public void TamperedFileIsRejected()
    {
        var overlap = new DataEvent<int>(Unique("Overlap"), 60);
        var storage = Storage(overlap, new DataEvent<string>(Unique("Folder"), "x"));
        var file = Path.Combine(_dir, "b.set");
        var exporter = new DataEventStorageFile("App", 1, 0, 1);
        exporter.Export(storage, file, DataEventStorageFile.VersionEnforcement.None, null);
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"60\"", "\"99\""));
        overlap.Data = 70;

        Assert.False(exporter.Import(storage, file, null));
        Assert.Equal(70, overlap.Data);
        Assert.False(exporter.Import(storage, Path.Combine(_dir, "missing.set"), null));
    }

    [Fact]
    public void VersionEnforcementRejectsNewerVersionAndOtherBuild()
    {
        var storage = Storage(new DataEvent<int>(Unique("Overlap"), 60), new DataEvent<string>(Unique("Folder"), "x"));
        var newer = Path.Combine(_dir, "newer.set");
        var build = Path.Combine(_dir, "build.set");
        new DataEventStorageFile("App", 2, 0, 5).Export(storage, newer, DataEventStorageFile.VersionEnforcement.Version, null);
        new DataEventStorageFile("App", 1, 0, 5).Export(storage, build, DataEventStorageFile.VersionEnforcement.VersionAndBuild, null);
        var ours = new DataEventStorageFile("App", 1, 0, 6);

        Assert.False(ours.Import(storage, newer, null));
        Assert.True(ours.Import(storage, newer, null, bypassVersionCheck: true));
        Assert.False(ours.Import(storage, build, null));
    }

    [Fact]
    public void SettingsOfMinorVersionNineImportIntoMinorVersionTen()
    {
        var overlap = new DataEvent<int>(Unique("Overlap"), 60);
        var storage = Storage(overlap, new DataEvent<string>(Unique("Folder"), "x"));
        var file = Path.Combine(_dir, "older.set");
        new DataEventStorageFile("App", 1, 9, 5).Export(storage, file, DataEventStorageFile.VersionEnforcement.Version, null);
        overlap.Data = 80;

        Assert.True(new DataEventStorageFile("App", 1, 10, 5).Import(storage, file, null));
        Assert.Equal(60, overlap.Data);
    }

    [Fact]
    public void OnlyChosenGroupsAreExportedAndRestored()
    {
        var overlap = new DataEvent<int>(Unique("Overlap"), 60);
        var folder = new DataEvent<string>(Unique("Folder"), "x");
        var storage = Storage(overlap, folder);
        var file = Path.Combine(_dir, "c.set");
        var groups = new Dictionary<string, bool> { { "Project", true }, { "General", true } };
        var tool = new DataEventStorageFile("App", 1, 0, 1);

        tool.Export(storage, file, DataEventStorageFile.VersionEnforcement.None, new Dictionary<string, bool> { { "Project", true } });
        Assert.DoesNotContain("Folder", File.ReadAllText(file));

        overlap.Data = 10;
        folder.Data = "y";
        tool.RestoreToDefault(storage, groups);
        Assert.Equal(60, overlap.Data);
        Assert.Equal("y", folder.Data);
    }
}

public class LoggingTests
{
    [Fact]
    public void MainLogReceivesLoggedMessages()
    {
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        Logger.MainLogSetup(dir, "", "MainLog.txt");

        Logger.LogInformation("Project {0} opened", "Survey1");
        Logger.LogWarning("Low disk");
        ApplicationLog.Get("Main")._log.Dispose();

        var text = File.ReadAllText(Path.Combine(dir, "MainLog.txt"));
        Assert.Contains("[I] Project \"Survey1\" opened", text);
        Assert.Contains("[W] Low disk", text);
    }

    [Fact]
    public void NamedLogWritesItsFileAndFeedsItsSink()
    {
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        var sink = new BufferSink(null, 10, a => a());
        var log = new ApplicationLog("Copy" + Guid.NewGuid(), dir, "copy.txt", withoutTimestamp: true, sink: sink);

        log.LogError("Copy of {0} failed", "a.iiq");
        log._log.Dispose();

        Assert.Equal("Copy of \"a.iiq\" failed" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "copy.txt")));
        Assert.Single(sink.Buffer);
    }
}

public class UtilsTests
{
    [Fact]
    public void JobQueueRunsJobsInOrderAndCancelsQueuedOnes()
    {
        var queue = new JobQueue();
        var done = new List<int>();
        var gate = new ManualResetEventSlim();
        var running = new ManualResetEventSlim();
        Action second = () => done.Add(2);
        queue.Add(() => { running.Set(); gate.Wait(); });
        running.Wait();
        queue.Add(() => done.Add(1));
        queue.Add(second);
        queue.Add(() => done.Add(3));

        queue.Cancel(second);
        gate.Set();
        queue.Flush();
        queue.Terminate();

        Assert.Equal(new[] { 1, 3 }, done);
    }

    [Fact]
    public void TerminationRunsBeginHandlersFirst()
    {
        var order = new List<string>();
        Termination.PostTerminate post = () => order.Add("end");
        Termination.PreTerminate pre = () => order.Add("begin");
        Termination.OnTerminate += post;
        Termination.OnBeginTerminate += pre;

        Termination.Terminate();
        Termination.OnTerminate -= post;
        Termination.OnBeginTerminate -= pre;

        Assert.Equal(new[] { "begin", "end" }, order);
    }

    [Fact]
    public void VersionKeepsMajorMinorBuild()
    {
        SemanticVersion.InitVersion(new Version(3, 4, 5, 6789));
        Assert.Equal(new Version(3, 4, 5), SemanticVersion.Version);
    }

    [Fact]
    public void CopyDirectoryContentCopiesTreeExceptOmitted()
    {
        var source = Directory.CreateTempSubdirectory("src").FullName;
        var dest = Path.Combine(Directory.CreateTempSubdirectory("dst").FullName, "copy");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "a");
        File.WriteAllText(Path.Combine(source, "skip.log"), "s");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

        FileUtil.CopyDirectoryContent(source, dest, new[] { "skip.log" });

        Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
        Assert.False(File.Exists(Path.Combine(dest, "skip.log")));
    }

    [Fact]
    public void MoveThatCannotCopyAFileKeepsTheSource()
    {
        var source = Directory.CreateTempSubdirectory("src").FullName;
        var dest = Path.Combine(Directory.CreateTempSubdirectory("dst").FullName, "moved");
        var image = Path.Combine(source, "a.iiq");
        File.WriteAllText(image, "a");

        // Relative paths take the copy path, as a move to another volume does.
        using (File.Open(image, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.ThrowsAny<IOException>(() => FileUtil.MoveDirectory(
                Path.GetRelativePath(Environment.CurrentDirectory, source), Path.GetRelativePath(Environment.CurrentDirectory, dest)));

        Assert.Equal("a", File.ReadAllText(image));
    }

    class Texts : ResourceManager
    {
        public override string GetString(string name) => name == "Settings.Name: Overlap" ? "Overlap (%)" : null;
    }

    [Fact]
    public void StringsLookupTranslatesAndRecordsMissingKeys()
    {
        Strings.StringResourceManager = new Texts();

        Assert.Equal("Overlap (%)", Strings.Lookup("Settings.Name", "Overlap"));
        Assert.Equal("Sidelap", Strings.Lookup("Settings.Name", "Sidelap"));
        Assert.Contains("Settings.Name: Sidelap", Strings.MissingKeys);
    }
}
