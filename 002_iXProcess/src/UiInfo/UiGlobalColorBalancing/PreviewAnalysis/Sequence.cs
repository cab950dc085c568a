/*
 * Base for a chain of colour-balancing jobs run under one progress-bar job group. Start creates
 * the group and hands control to OnNextJob, which as written here ends the sequence at once as
 * unsuccessful. FinishSequence resets the state, records the outcome and raises DoneEvent with the
 * success and cancel flags. Close marks the group done and needs Start to have run first, since
 * the group is null until then.
 */
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix;
using P1WindowsFoundation.UiProgressBar;
using System;

// ReSharper disable once CheckNamespace
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class Sequence
{
    protected readonly PreviewAnalysisManager _analysisManager;
    protected readonly ColorBalanceJobManager _jobManager;
    protected readonly ProjectManager _projectManager;
    protected readonly ColorBalancingEventGroup _colorBalancingEventGroup;
    protected readonly ProjectEventGroup _projectEventGroup;
    protected readonly OverlapEventGroup _overlapEventGroup;
    protected bool _inProgress = false;

    protected int _jobNo;
    protected IProgressBarJobGroup _progressBarJobGroup;
    protected string _jobGroupName = "Color Balancing";
    protected string _messageTitle = "Color Balancing";

    public Sequence(PreviewAnalysisManager analysisManager, ProjectManager projectManager, ColorBalanceJobManager jobManager,
        ProjectEventGroup projectEventGroup, OverlapEventGroup overlapEventGroup, ColorBalancingEventGroup colorBalancingEventGroup)
    {
        _analysisManager = analysisManager;
        _projectManager = projectManager;
        _jobManager = jobManager;
        _projectEventGroup = projectEventGroup;
        _overlapEventGroup = overlapEventGroup;
        _colorBalancingEventGroup = colorBalancingEventGroup;
    }

    /// <summary>
    /// Raised by FinishSequence with (success, isCancelled) after IsSuccessful and IsCancelled are
    /// already set.
    /// </summary>
    public event Action<bool, bool> DoneEvent;
    public IProgressBarJobGroup ProgressBarJobGroup => _progressBarJobGroup;
    public bool IsSuccessful { get; protected set; }
    public bool IsCancelled { get; protected set; }

    public virtual void Start()
    {
        _jobNo = 0;
        _progressBarJobGroup = _jobManager.AddJobGroup(_jobGroupName, true, true);
        _inProgress = true;
        OnNextJob(null, true);
    }

    public virtual void Close()
    {
        _progressBarJobGroup.Done(true);
    }

    protected virtual void OnNextJob(IColorBalanceJob job, bool success)
    {
        FinishSequence(false, false);
    }

    /// <summary>
    /// The job group is marked done here only on plain failure. After success or cancellation it
    /// stays open until Close is called.
    /// </summary>
    protected virtual void FinishSequence(bool success = true, bool isCancelled = false)
    {
        if (!success && !isCancelled)
        {
            _progressBarJobGroup.Done(true);
        }
        _jobNo = 0;
        _inProgress = false;
        IsSuccessful = success;
        IsCancelled = isCancelled;
        DoneEvent?.Invoke(success, isCancelled);
    }
}
