/*
 * Keeps the "Checking Overlaps" wizard step's summary and indicator current from the overlap list
 * held by the ProjectManager. Overlap load, approval and requirement events, plus activation, call
 * UpdateSummaryAndIndicator. The approval-in-progress event does so only when its flag is back to
 * false. The summary needs both a loaded project and a non-null overlap list, and
 * OnOpenOverlapTool only forwards an ActionId.
 */
namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using System.Windows;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Checking overlaps": counts the overlaps and sidelaps below tolerance (or with no
/// overlap) that are not approved; the step is good once overlaps are loaded and none is left.
/// </summary>
internal class WizardStepOverlapsViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;
    private readonly OverlapEventGroup _overlapEventGroup;
    /// <summary>The wizard window the step is shown in.</summary>
    private readonly Window _window;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepOverlapsViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, OverlapEventGroup overlapEventGroup,
        Action<ActionId> actionDelegate, Window window)
        : base("Checking Overlaps", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _overlapEventGroup = overlapEventGroup;
        _window = window;

        // Each overlap subscription and the requirement subscription carry their own EventId,
        // which HandleDataEvent switches on.
        _overlapEventGroup.IsOverlapsLoaded.Subscribe(_dataEventDispatcher, (int) EventId.kIsOverlapsLoaded);
        _overlapEventGroup.OverlapApprovedChanged.Subscribe(_dataEventDispatcher, (int) EventId.kOverlapsApproved);
        _overlapEventGroup.ApproveOverlapsInProgress.Subscribe(_dataEventDispatcher, (int) EventId.kOverlapsApprovalInProgress);
        _projectEventGroup.OverlapRequirementUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kOverlapRequirements);

        IndicatorToolTip = "Green if every overlap and sidelap is above tolerance or approved";
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch ((EventId) clientId)
        {
            case EventId.kIsOverlapsLoaded:
            case EventId.kOverlapsApproved:
            case EventId.kOverlapRequirements:
                UpdateSummaryAndIndicator();
                break;
            case EventId.kOverlapsApprovalInProgress:
                // Approving a whole list signals each overlap; the summary waits for the end.
                if (!_overlapEventGroup.ApproveOverlapsInProgress.Data)
                {
                    UpdateSummaryAndIndicator();
                }
                break;
        }
    }

    protected override void OnStepActiveChanged(bool isActive)
    {
        base.OnStepActiveChanged(isActive);

        if (isActive)
        {
            UpdateSummaryAndIndicator();
        }
    }

    public void OnOpenOverlapTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenOverlapTool);
    }

    private void UpdateSummaryAndIndicator()
    {
        // A null overlap list would break the counts below, so the method leaves the previous
        // summary and colour in place until one exists.
        if (!_projectEventGroup.IsProjectLoaded.Data || _projectManager.Overlaps == null)
        {
            return;
        }

        // The loaded state comes from the event group's flag, not from the list, so a non-null
        // list can still show as not calculated.
        var loaded = _overlapEventGroup.IsOverlapsLoaded.Data;
        var overlaps = _projectManager.Overlaps;
        var approved = overlaps.Count(o => o.Approved);
        // Only BelowTolerance and NoOverlap count as problems, and an approval removes an overlap
        // from them whatever its status. Example: 10 overlaps, 3 below tolerance of which 1 is
        // approved, gives 2 problems.
        var problems = overlaps.Count(o => !o.Approved && (o.Status == OverlapStatus.BelowTolerance || o.Status == OverlapStatus.NoOverlap));

        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = loaded ? 1 : -1, TheText = loaded ? $"{overlaps.Count} overlaps and sidelaps have been calculated" : "Overlaps have not been calculated" },
            new TextLine { TheColour = problems > 0 ? -1 : 1, TheText = $"{problems} are below tolerance and not approved" },
            new TextLine { TheColour = 0, TheText = $"{approved} are approved" }
        };
        NotifyOfPropertyChange(nameof(Lines));

        // Both conditions must hold: overlaps not loaded stay Bad even with zero problems, and any
        // unapproved problem is Bad as well.
        IndicatorColor = loaded && problems == 0 ? IndicatorColorType.Good : IndicatorColorType.Bad;
    }
}
