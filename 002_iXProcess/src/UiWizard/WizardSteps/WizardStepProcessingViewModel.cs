/*
 * Keeps the "Process Images" wizard step's summary and indicator current. A change of the
 * job-running flag or of the working-set images, and activation of the step, call
 * UpdateSummaryAndIndicator. That method counts the processed working-set images and adds the
 * job's status text while a job runs. OnOpenProcessingTool only forwards an ActionId to the
 * owner's delegate.
 */
namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using EventGroups;
using Project;

// ------------------------------------------------------------------------------------------------
/// <summary>
/// Wizard step "Process images": counts the processed images of the working set and shows the
/// running job's status; the step is good when every image is processed.
/// </summary>
internal class WizardStepProcessingViewModel : WizardStepViewModel
{
    private readonly ProjectManager _projectManager;
    private readonly ProcessJobManagerEventGroup _processJobManagerEventGroup;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    public WizardStepProcessingViewModel(ProjectEventGroup projectEventGroup, ProjectManager projectManager,
        ProcessJobManagerEventGroup processJobManagerEventGroup, Action<ActionId> actionDelegate)
        : base("Process Images", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _processJobManagerEventGroup = processJobManagerEventGroup;

        // Only the running flag is subscribed, not CurrentProcessStatus, so the status line shows
        // the text read at the last refresh, not each status change.
        _processJobManagerEventGroup.IsJobRunning.Subscribe(_dataEventDispatcher, (int) EventId.kIsJobRunning);
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) EventId.kWorkingSetImagesChanged);

        IndicatorToolTip = "Green if every image of the working set has been processed";
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch ((EventId) clientId)
        {
            case EventId.kIsJobRunning:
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

    public void OnOpenProcessingTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenProcessingTool);
    }

    private void UpdateSummaryAndIndicator()
    {
        // With no project loaded the previous lines and colour are kept.
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        var images = _projectManager.WorkingSet.Images.Values;
        var processed = images.Count(i => i.IsProcessed);
        // Read at refresh time; the status text is shown only while this is true.
        var running = _processJobManagerEventGroup.IsJobRunning.Data;

        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = processed < images.Count ? -1 : 1, TheText = $"{processed} of {images.Count} images have been processed" },
            new TextLine { TheColour = 0, TheText = running ? $"Processing: {_processJobManagerEventGroup.CurrentProcessStatus.Data}" : "No job is running" }
        };
        NotifyOfPropertyChange(nameof(Lines));

        // Example: 80 of 100 processed gives a red count line and Bad; 100 of 100 gives Good, and
        // so does an empty working set, where 0 equals 0.
        IndicatorColor = processed == images.Count ? IndicatorColorType.Good : IndicatorColorType.Bad;
    }
}
