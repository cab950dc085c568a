/*
 * Keeps the "Eliminating duplicates" wizard step's summary lines and indicator in step with the
 * project. The constructor subscribes three project data events, each tagged with an EventId.
 * HandleDataEvent routes each of them, and OnStepActiveChanged routes activation, to
 * UpdateSummaryAndIndicator, which reads the duplicate flags of the working-set images from the
 * ProjectManager. The tool-opening methods only forward an ActionId to the owner's delegate.
 */
namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Eliminating duplicates": counts the duplicate images and those still standing
/// twice in the working set; the step is good once duplicates are analysed and none stands twice.
/// </summary>
internal class WizardStepDuplicatesViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepDuplicatesViewModel(Action<ActionId> actionDelegate, ProjectManager projectManager, ProjectEventGroup projectEventGroup)
        : base("Eliminating Duplicates", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        // The int passed here is the client id HandleDataEvent later receives, so a new
        // subscription needs a matching case there.
        _projectEventGroup.DuplicatesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kCalculateDuplicates);
        _projectEventGroup.IsDuplicatesAnalyzed.Subscribe(_dataEventDispatcher, (int) EventId.kIsProjectAnalysed);
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetImagesChanged);

        IndicatorToolTip = "Green if no duplicate image is left in the working set";
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch ((EventId) clientId)
        {
            case EventId.kCalculateDuplicates:
            case EventId.kIsProjectAnalysed:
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

    public void OnOpenRequirementsTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenRequirementsTool);
    }

    public void OnOpenDuplicateTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenDuplicateTool);
    }

    public void OnOpenLineTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenLineInfoTool);
    }

    private void UpdateSummaryAndIndicator()
    {
        // Without a loaded project the working set is not read, and Lines and IndicatorColor keep
        // their last values.
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        var analyzed = _projectEventGroup.IsDuplicatesAnalyzed.Data;
        var duplicates = _projectManager.WorkingSet.Images.Values.Count(i => i.IsDuplicate);
        // A duplicate counts here only if it is still flagged as standing twice in the working
        // set; this count, not the total, decides the indicator.
        var inWorkingSet = _projectManager.WorkingSet.Images.Values.Count(i => i.IsDuplicateInWorkingSet);

        // TheColour is 1 where the line's condition holds, -1 where it fails, and 0 for a plain
        // count.
        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = analyzed ? 1 : -1, TheText = analyzed ? "Duplicates have been analyzed" : "Duplicates have not been analyzed" },
            new TextLine { TheColour = 0, TheText = $"{duplicates} images are duplicates" },
            new TextLine { TheColour = inWorkingSet > 0 ? -1 : 1, TheText = $"{inWorkingSet} duplicates are still in the working set" }
        };
        NotifyOfPropertyChange(nameof(Lines));

        // Example: analysed, with 5 duplicates of which 2 are still in the working set, gives Bad;
        // once those 2 leave, Good. Not analysed is Bad whatever the counts.
        IndicatorColor = analyzed && inWorkingSet == 0 ? IndicatorColorType.Good : IndicatorColorType.Bad;
    }
}
