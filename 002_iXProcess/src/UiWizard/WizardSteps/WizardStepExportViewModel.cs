namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Report and export": opens the report tool and the refly tab, and shows how many
/// images the working set hands on. It has no good or bad state.
/// </summary>
internal class WizardStepExportViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepExportViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, Action<ActionId> actionDelegate)
        : base("Report and Export", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetImagesChanged);

        ShowIndicator = false;
    }

    protected override void HandleDataEvent(int clientId)
    {
        if ((EventId) clientId == EventId.kWorkingSetImagesChanged)
        {
            UpdateSummary();
        }
    }

    protected override void OnStepActiveChanged(bool isActive)
    {
        base.OnStepActiveChanged(isActive);

        if (isActive)
        {
            UpdateSummary();
        }
    }

    public void OnOpenReportTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenReportTool);
    }

    public void OnOpenReflyTab()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenReflyTab);
    }

    private void UpdateSummary()
    {
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = 0, TheText = $"{_projectManager.WorkingSet.Images.Count} of {_projectManager.FullSet.Images.Count} images are in the working set" }
        };
        NotifyOfPropertyChange(nameof(Lines));
    }
}
