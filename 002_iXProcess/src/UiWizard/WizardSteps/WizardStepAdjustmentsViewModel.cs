namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EventGroups;
using DalveRix.DataEvents;
using Project;
using DalveRix.Logging;


// ------------------------------------------------------------------------------------------------
internal class WizardStepAdjustmentsViewModel : WizardStepViewModel, IViewAware
{
    private object? _view;

    /// <summary>
    /// Client ids passed to the dispatcher; each subscription below uses one and HandleDataEvent
    /// switches on the same values.
    /// </summary>
    enum MyEventId
    {
        kImagesUpdated = 2,
        kIsImageAdjustmentsInProgressUpdated = 4,
    }

    /// <summary>Gets the collection of text lines displayed in the step summary panel.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    private ProjectManager _projectManager;
    private ImageAdjustmentsListEventGroup _imageAdjustmentsListEventGroup;

    /// <summary>Initializes a new instance of the <see cref="WizardStepAdjustmentsViewModel" /> class.</summary>
    /// <param name="projectEventGroup">Shared project event group.</param>
    /// <param name="projectManager">Reference to the active project manager.</param>
    /// <param name="imageAdjustmentsListEventGroup">Image adjustments list event group.</param>
    /// <param name="actionDelegate">Wizard step action delegate.</param>
    public WizardStepAdjustmentsViewModel(ProjectEventGroup projectEventGroup, ProjectManager projectManager, ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup,
        Action<ActionId> actionDelegate)
        : base("Adjustments", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _imageAdjustmentsListEventGroup = imageAdjustmentsListEventGroup;

        // Both subscriptions route through the base dispatcher, so handling happens in
        // HandleDataEvent rather than in a callback here.
        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) MyEventId.kImagesUpdated);
        _projectEventGroup.AdjustmentsUpdated.Subscribe(_dataEventDispatcher, (int) MyEventId.kIsImageAdjustmentsInProgressUpdated);

        IndicatorToolTip = "Green if all images have adjustments";
    }

    /// <summary>
    /// Attaches the view instance and raises <see cref="ViewAttached"/>.
    /// </summary>
    /// <param name="view">The view to attach.</param>
    /// <param name="context">Optional context.</param>
    public void AttachView(object view, object? context = null)
    {
        _view = view;
        ViewAttached?.Invoke(this, null);
    }

    /// <summary>
    /// Returns the currently attached view instance.
    /// </summary>
    /// <param name="context">Optional context.</param>
    /// <returns>The attached view.</returns>
    public object? GetView(object? context = null)
    {
        return _view;
    }

    /// <summary>
    /// Raised when <see cref="AttachView(object, object?)"/> completes.
    /// </summary>
    public event EventHandler<ViewAttachedEventArgs>? ViewAttached;

    /// <summary>
    /// Ids not in MyEventId fall through the switch and are ignored.
    /// </summary>
    protected override void HandleDataEvent(int clientId)
    {
        switch ((MyEventId) clientId)
        {
            case MyEventId.kImagesUpdated:
                WorkingSetChanged();
                break;

            case MyEventId.kIsImageAdjustmentsInProgressUpdated:
                UpdateSummaryAndIndicator();
                break;
        }
    }

    /// <summary>Opens the image adjustments toolkit window.</summary>
    public void OnOpenAdjustmentTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenAdjustmentsTool);
    }

    /// <summary>
    /// Recomputing on activation keeps the summary current even if events arrived while the step
    /// was inactive.
    /// </summary>
    protected override void OnStepActiveChanged(bool isActive)
    {
        base.OnStepActiveChanged(isActive);

        if (isActive)
        {
            UpdateSummaryAndIndicator();
        }
    }

    /// <summary>
    /// Updates the summary labels and colored indicator based on adjusted and unadjusted image counts.
    /// </summary>
    private void UpdateSummaryAndIndicator()
    {
        // With no project loaded the previous lines and indicator stay as they were.
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        var totalImages = _projectManager.WorkingSet.Images.Count;

        // An image counts as adjusted when IsColorAdjusted is set; for example 7 of 10 gives a red
        // line and a Bad indicator.
        var processedImagesCount = _projectManager.WorkingSet.Images.Values.Count(i => i.IsColorAdjusted);

        Lines.Clear();
        // A new collection replaces the old one, so the view only sees it after the property
        // change notification below.
        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = processedImagesCount < totalImages ? -1 : 1, TheText = $"{processedImagesCount} of {totalImages} have adjustments" }
        };

        NotifyOfPropertyChange("Lines");

        // Equal counts, including zero images, give Good.
        if (processedImagesCount == totalImages)
        {
            IndicatorColor = IndicatorColorType.Good;
        }
        else
        {
            IndicatorColor = IndicatorColorType.Bad;
        }
    }

    /// <summary>
    /// Handles working set document updates.
    /// </summary>
    private void WorkingSetChanged()
    {
        UpdateSummaryAndIndicator();
    }

    /// <summary>
    /// Shows the context popup menu.
    /// </summary>
    /// <param name="sender">The UI element requesting the menu.</param>
    public void OnPopup(object sender)
    {
        if (GetView() is not FrameworkElement view)
            return;

        // The menu must be a resource named PopupMenu reachable from the view; otherwise nothing
        // opens.
        if (view.FindResource("PopupMenu") is ContextMenu popupMenu)
        {
            popupMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popupMenu.PlacementTarget = sender as UIElement;
            popupMenu.IsOpen = true;
        }
    }

    /// <summary>
    /// Copies the current summary lines to the clipboard.
    /// </summary>
    public void OnCopyText()
    {
        // Each summary line goes on its own line under a fixed heading.
        var message = "Summary: \n";
        foreach (TextLine line in Lines)
            message += line.TheText + "\n";

        Clipboard.SetText(message);
    }
}
