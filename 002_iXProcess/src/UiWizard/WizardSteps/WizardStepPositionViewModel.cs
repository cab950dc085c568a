/*
 * Keeps the "Checking Attitude" wizard step's summary and indicator current from the attitude
 * flags of working-set images. Image, approval, limit and working-set events, plus activation, all
 * call UpdateSummaryAndIndicator. That method counts the images outside the limits and, among
 * them, those not approved. OnOpenPositionTool only forwards an ActionId to the owner's delegate.
 */
namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using System.Windows;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Checking roll and pitch": counts the working-set images whose attitude is outside
/// the limits and not approved; the step is good when none is left.
/// </summary>
internal class WizardStepPositionViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;
    private readonly PositionEventGroup _positionEventGroup;
    /// <summary>The wizard window the step is shown in.</summary>
    private readonly Window _window;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepPositionViewModel(Action<ActionId> actionDelegate, ProjectManager projectManager, ProjectEventGroup projectEventGroup,
        PositionEventGroup positionEventGroup, Window window)
        : base("Checking Attitude", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _positionEventGroup = positionEventGroup;
        _window = window;

        // ImagesChanged and ImageApprovedChanged share one EventId, so HandleDataEvent cannot tell
        // them apart; both recompute the summary.
        _positionEventGroup.ImagesChanged.Subscribe(_dataEventDispatcher, (int) EventId.kCalculatePosition);
        _positionEventGroup.ImageApprovedChanged.Subscribe(_dataEventDispatcher, (int) EventId.kCalculatePosition);
        _projectEventGroup.PositionLimitsUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kUpdateRequirements);
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetImagesChanged);

        IndicatorToolTip = "Green if every image is within the attitude limits or approved";
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch ((EventId) clientId)
        {
            case EventId.kCalculatePosition:
            case EventId.kUpdateRequirements:
            case EventId.kWorkingSetImagesChanged:
                UpdateSummaryAndIndicator();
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

    public void OnOpenPositionTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenPositionTool);
    }

    private void UpdateSummaryAndIndicator()
    {
        // Before a project is loaded the previous lines and colour are kept.
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        var images = _projectManager.WorkingSet.Images.Values;
        var outside = images.Count(i => !i.IsPositionOK);
        // An approved image stays in the outside count but leaves this one, and only this count
        // decides the indicator.
        var notApproved = images.Count(i => !i.IsPositionOK && !i.IsPositionApproved);

        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = 0, TheText = $"{outside} of {images.Count} images are outside the attitude limits" },
            new TextLine { TheColour = notApproved > 0 ? -1 : 1, TheText = $"{notApproved} of them are not approved" }
        };
        // Needed because Lines was replaced, not edited, and its auto-property raises no change.
        NotifyOfPropertyChange(nameof(Lines));

        // Example: 100 images, with 4 outside the limits and 3 of those approved, gives 1 not
        // approved and Bad; approving the last gives Good. An empty working set counts 0 and is
        // Good.
        IndicatorColor = notApproved == 0 ? IndicatorColorType.Good : IndicatorColorType.Bad;
    }
}
