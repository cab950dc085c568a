using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;

/// <summary>Progress that goes nowhere, for the calls that ask for one; linked into the test projects that need it.</summary>
internal sealed class NoProgress : IProgressBarJobGroup, IProgressBar
{
    public string Name { get; set; }
    public event EventHandler<JobProgressGroup.JobProgressGroupEventArgs> JobGroupDone { add { } remove { } }
    public IProgressBar AddJob(string jobName) => this;
    public void Cancel() { }
    public void Done(bool removeUnconditionally = false) { }
    public Task SetTextAndProgress(string stepText, int step) => Task.CompletedTask;
    public Task UpdateProgress(int deltaStep, string stepText = null) => Task.CompletedTask;
    public Task SetProgress(int step) => Task.CompletedTask;
    public Task IncrementProgress() => Task.CompletedTask;
    public Task SetMax(int max) => Task.CompletedTask;
    public int GetMax() => 0;
    public int GetProgress() => 0;
    public void Close() { }
}
