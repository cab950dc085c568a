/*
 * Checks the static Terminator shutdown registry and how ProjectType is written to and read from
 * JSON.
 */
using System.Text.Json;
using iXProcess.Project;

namespace iXProcess.Tests;

public class StartAndShutdownTests
{
    [Fact]
    public void Terminate_CancelsTokensBeforeRunningJobs_AndSkipsRemovedJobs()
    {
        var cancel = new CancellationTokenSource();
        bool sawCancelled = false, removedRan = false;
        // The job records whether the token was already cancelled when it ran.
        Action job = () => sawCancelled = cancel.IsCancellationRequested;
        Action removed = () => removedRan = true;
        Terminator.AddCancelJob(cancel);
        Terminator.AddJob(job);
        Terminator.AddJob(removed);
        Terminator.RemoveJob(removed);

        Terminator.OnTerminate();

        Assert.True(sawCancelled);
        Assert.False(removedRan);
        // Terminator is static, so the test removes its registrations to keep them out of later
        // terminations.
        Terminator.RemoveJob(job);
        Terminator.RemoveCancelJob(cancel);
    }

    [Fact]
    public void ProjectType_IsStoredByName_AndUnknownNamesAreRejected()
    {
        Assert.Equal("\"ImageProject\"", JsonSerializer.Serialize(ProjectType.ImageProject));
        Assert.Equal(ProjectType.StandardProject, JsonSerializer.Deserialize<ProjectType>("\"StandardProject\""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<ProjectType>("1"));
        // Names must match exactly: a lowercase name fails just as a number does.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<ProjectType>("\"imageproject\""));
    }
}
