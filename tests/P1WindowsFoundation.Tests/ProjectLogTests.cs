/*
 * Round-trips a warning LogEntry through System.Text.Json; Time is set to a fixed value with no
 * fractional seconds, so it can be compared exactly after reading back.
 */
using System.Text.Json;
using P1WindowsFoundation.ProjectLog;

namespace P1WindowsFoundation.Tests;

public class ProjectLogTests
{
    [Fact]
    public void LogEntryIsWrittenToJsonAndReadBack()
    {
        var entry = LogEntry.Warning("Importer", "Missing image", "IMG_0001 not found");
        entry.Time = new DateTime(2024, 5, 17, 10, 20, 30);

        var back = JsonSerializer.Deserialize<LogEntry>(JsonSerializer.Serialize(entry))!;

        Assert.Equal(("Importer", "Missing image", "IMG_0001 not found", LogEntry.SeverityType.Warning, entry.Time),
                     (back.Src, back.Title, back.Notes, back.Severity, back.Time));
    }
}
