using System;
using System.Collections.Generic;
using System.Threading;
using iXProcess.Project;
using P1WindowsFoundation.UiProgressBar;

namespace iXProcess.ColorBalancing;

/// <summary>
/// A colour balancing job as ColorBalanceJobManager queues and runs it: it runs once, reports
/// progress, errors and problem images, and calls OnCompletion when done.
/// </summary>
internal interface IColorBalanceJob
{
    string Name { get; set; }
    CancellationToken CancellationToken { get; set; }
    IProgressBar Progress { get; set; }
    IProgressBarJobGroup JobGroup { get; set; }
    Action<IColorBalanceJob, bool> OnCompletion { get; set; }
    ColorBalancingError ColorBalancingError { get; set; }
    string ErrorMessage { get; set; }
    string WarningMessage { get; set; }
    string Info { get; set; }
    List<ImageData> ImageProblemsList { get; set; }
    void Run();
}
