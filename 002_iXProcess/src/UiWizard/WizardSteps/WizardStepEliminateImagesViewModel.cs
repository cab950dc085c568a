/*
 * Keeps the "Area of Interest" wizard step's summary and indicator current. Changes to the working
 * set or its images, and activation of the step, all lead to UpdateSummaryAndIndicator. That
 * method counts working-set images not flagged as inside the ROI. The two public methods forward
 * ActionIds to the owner's delegate.
 */
namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Eliminating outside ROI": counts the working-set images outside the area of
/// interest; the step is good when none is left.
/// </summary>
internal class WizardStepEliminateImagesViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepEliminateImagesViewModel(Action<ActionId> actionDelegate, ProjectManager projectManager, ProjectEventGroup projectEventGroup)
        : base("Area of Interest", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        // Both subscriptions carry an EventId that HandleDataEvent switches on; either one
        // recomputes the same summary.
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetImagesChanged);
        _projectEventGroup.WorkingSetUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetChanged);

        IndicatorToolTip = "Green if no image of the working set is outside the area of interest";
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch ((EventId) clientId)
        {
            case EventId.kWorkingSetImagesChanged:
            case EventId.kWorkingSetChanged:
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

    public void OnOpenRoiTab()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenRoiTab);
    }

    public void OnExcludeOutsideROI()
    {
        _actionDelegate?.Invoke(ActionId.kActionExcludeOutsideROI);
    }

    private void UpdateSummaryAndIndicator()
    {
        // Nothing is recomputed before a project is loaded, so earlier lines and colour stay.
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        var totalImages = _projectManager.WorkingSet.Images.Count;
        // Example: 120 images with 3 outside the ROI gives the red line "3 of 120 ..." and Bad; an
        // empty working set gives 0 of 0 and Good.
        var outsideRoi = _projectManager.WorkingSet.Images.Values.Count(i => !i.IsInROI);

        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = outsideRoi > 0 ? -1 : 1, TheText = $"{outsideRoi} of {totalImages} images in the working set are outside the area of interest" }
        };
        // Lines is swapped for a new collection and its auto-property raises nothing itself, so
        // without this call the view keeps the old list.
        NotifyOfPropertyChange(nameof(Lines));

        IndicatorColor = outsideRoi == 0 ? IndicatorColorType.Good : IndicatorColorType.Bad;
    }
}
