namespace iXProcess.UiWizard.WizardSteps;

using Caliburn.Micro;
using EventGroups;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Project;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

// ------------------------------------------------------------------------------------------------
internal class WizardStepColorBalancingViewModel : WizardStepViewModel, IDataEventHandler, IViewAware
{
    private object? _view;

    /// <summary>
    /// kColorBalancingDone takes the value 1 implicitly after kImagesUpdated.
    /// </summary>
    private enum MyEventId
    {
        kImagesUpdated = 0,
        kColorBalancingDone,
    }

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    private ProjectManager _projectManager;
    private ColorBalancingEventGroup _colorBalancingEventGroup;

    /// <summary>Initializes a new instance of the <see cref="WizardStepColorBalancingViewModel" /> class.</summary>
    /// <param name="projectManager">Reference to the current project manager.</param>
    /// <param name="projectEventGroup">Shared project event group.</param>
    /// <param name="colorBalancingEventGroup">Color balancing subsystem event group.</param>
    /// <param name="actionDelegate">Wizard step action delegate.</param>
    public WizardStepColorBalancingViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, ColorBalancingEventGroup colorBalancingEventGroup,
        Action<ActionId> actionDelegate)
        : base("Color Balancing", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _projectEventGroup = projectEventGroup;
        _colorBalancingEventGroup = colorBalancingEventGroup;

        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) MyEventId.kImagesUpdated);
        // This fires on any change of the in-progress flag; HandleDataEvent acts only when it
        // turns false.
        _projectEventGroup.IsColorBalancingInProgress.Subscribe(_dataEventDispatcher, (int) MyEventId.kColorBalancingDone);

        IndicatorToolTip = "Green if all nadir images has been color balanced";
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

    protected override void HandleDataEvent(int clientId)
    {
        switch ((MyEventId) clientId)
        {
            case MyEventId.kImagesUpdated:
                WorkingSetChanged();
                break;
            case MyEventId.kColorBalancingDone:
                // Skips refreshing while balancing is still running, so partial counts are never
                // shown.
                if (_projectEventGroup.IsColorBalancingInProgress.Data == false)
                {
                    UpdateSummaryAndIndicator();
                }
                break;
        }
    }


    /// <summary>Opens the color balancing toolkit window.</summary>
    public void OnOpenColorBalancing()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenColorBalancingTool);
    }

    protected override void OnStepActiveChanged(bool isActive)
    {
        base.OnStepActiveChanged(isActive);

        if (isActive)
        {
            UpdateSummaryAndIndicator();
        }
    }


    /// <summary>
    /// Updates the summary labels and colored indicator based on balancing status for the active project camera profile.
    /// </summary>
    private void UpdateSummaryAndIndicator()
    {
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        // hack to fix pas photogrammetry
        int numberOfPhotos = 0;
        int colorBalanceApplied = 0;
        // In this mode every working set image is counted; otherwise only nadir images count
        // toward the total.
        if (_projectManager.IsPasPana)
        {
            numberOfPhotos = _projectManager.WorkingSet.Images.Values.Count();
            colorBalanceApplied = _projectManager.WorkingSet.Images.Values.Count(i => i.IsColorBalanced);
        }
        else
        {
            // For example 12 images of which 8 are nadir and 6 of those balanced give "6 of 8",
            // and balanced oblique images are ignored.
            numberOfPhotos = _projectManager.WorkingSet.Images.Values.Count(i => i.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Center);
            colorBalanceApplied = _projectManager.WorkingSet.Images.Values.Count(i => i.IsColorBalanced && i.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Center);
        }

        Lines.Clear();
        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = colorBalanceApplied < numberOfPhotos ? -1 : 1, TheText = $"{colorBalanceApplied} of {numberOfPhotos} have been color balanced" },
        };

        NotifyOfPropertyChange("Lines");

        // Equal counts, including zero counted images, give Good.
        if (colorBalanceApplied == numberOfPhotos)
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
        var message = "Summary: \n";
        foreach (TextLine line in Lines)
            message += line.TheText + "\n";

        Clipboard.SetText(message);
    }
}
