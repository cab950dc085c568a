using System;
using System.Threading.Tasks;
using P1WindowsFoundation.UiProgressBarDialog;

namespace P1WindowsFoundation.UiProgressBar
{
    /// <summary>One job's bar in the progress window; the calls return once the window has taken them.</summary>
    public interface IProgressBar
    {
        Task SetTextAndProgress(string stepText, int step);
        Task UpdateProgress(int deltaStep, string? stepText = null);
        Task SetProgress(int step);
        Task IncrementProgress();
        Task SetMax(int max);
        int GetMax();
        int GetProgress();
        void Close();
    }

    /// <summary>A titled group of jobs in the progress window, cancelled and closed together.</summary>
    public interface IProgressBarJobGroup
    {
        string Name { get; set; }

        event EventHandler<JobProgressGroup.JobProgressGroupEventArgs>? JobGroupDone;

        IProgressBar AddJob(string jobName);
        void Cancel();
        void Done(bool removeUnconditionally = false);
    }
}
