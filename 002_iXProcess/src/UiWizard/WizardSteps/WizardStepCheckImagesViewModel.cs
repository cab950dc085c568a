namespace iXProcess.UiWizard.WizardSteps;

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EventGroups;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Project;


// ------------------------------------------------------------------------------------------------
internal class WizardStepCheckImagesViewModel : WizardStepViewModel, IViewAware
{
    private object? _view;

    /// <summary>Gets the summary lines shown next to the wizard step.</summary>
    public ObservableCollection<TextLine> Lines { get; private set; } = new ObservableCollection<TextLine>();

    private ProjectManager _projectManager;
    private readonly CheckImagesEventGroup _checkImagesEventGroup;

    /// <summary>Initializes a new instance of the <see cref="WizardStepCheckImagesViewModel" /> class.</summary>
    /// <param name="projectEventGroup">Shared project event group.</param>
    /// <param name="projectManager">Reference to the current project manager.</param>
    /// <param name="checkImagesEventGroup">Check images subsystem event group.</param>
    /// <param name="actionDelegate">Wizard step action delegate.</param>
    public WizardStepCheckImagesViewModel(ProjectEventGroup projectEventGroup, ProjectManager projectManager, CheckImagesEventGroup checkImagesEventGroup,
        Action<ActionId> actionDelegate)
        : base("Check Images", projectEventGroup, actionDelegate)
    {
        _projectManager = projectManager;
        _checkImagesEventGroup = checkImagesEventGroup;

        _projectEventGroup.WorkingSetImagesUpdated.Subscribe(_dataEventDispatcher, (int) MyEventId.kImagesUpdated);

        // Finishing checks and changing exclusions both refresh the summary, because either can
        // change the counts and colours.
        _checkImagesEventGroup.ChecksDone.Subscribe(_dataEventDispatcher, (int) MyEventId.kChecksDone);
        _checkImagesEventGroup.ExcludeCheckedImagesChanged.Subscribe(_dataEventDispatcher, (int) MyEventId.kExcludedOrIncludedChanged);

        IndicatorToolTip = "Green if no images have problems";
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
            case MyEventId.kChecksDone:
            case MyEventId.kExcludedOrIncludedChanged:
                UpdateSummaryAndIndicator();
                break;
        }
    }

    /// <summary>Opens the check images toolkit window.</summary>
    public void OnOpenCheckImagesTool()
    {
        _actionDelegate?.Invoke(ActionId.kActionOpenCheckImagesTool);
    }

    /// <summary>Excludes all images that currently have problems.</summary>
    public void OnExcludeAll()
    {
        // Walks the full set rather than the working set, so images already outside the working
        // set are reset too.
        foreach (var OriginalImage in _projectManager.FullSet.Images)
        {
            // An image with problem tags becomes or stays excluded; every other image is set to
            // included.
            if (OriginalImage.Value.ProblemTags.Any())
            {
                OriginalImage.Value.IsCheckImageExcluded = true;
            }
            else
            {
                OriginalImage.Value.IsCheckImageExcluded = false;
            }
        }

        // Setting this flag tells the check images subsystem to apply the exclusions.
        _checkImagesEventGroup.ExcludeCheckedImages.Data = true;
    }

    /// <summary>Re-includes all images that are currently excluded from the working set.</summary>
    public void OnIncludeAll()
    {
        // Clears the exclusion on every image in the full set before the flag is lowered.
        foreach (var OriginalImage in _projectManager.FullSet.Images)
        {
            if (OriginalImage.Value.IsCheckImageExcluded)
            {
                OriginalImage.Value.IsCheckImageExcluded = false;
            }
        }

        _checkImagesEventGroup.ExcludeCheckedImages.Data = false;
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
    /// Refreshes image, check, and exclusion statistics used by the step UI.
    /// </summary>
    private void UpdateSummaryAndIndicator()
    {
        if (!_projectEventGroup.IsProjectLoaded.Data)
        {
            return;
        }

        // Problem images are those with any problem tag; the two filtered counts below split them
        // by exclusion state.
        var imagesWithProblems = _projectManager.WorkingSet.Images.Values.Count(i => i.ProblemTags.Any());
        var totalImages = _projectManager.WorkingSet.Images.Values.Count();

        // Counts problem images that are still included; any such image keeps the indicator Bad.
        var includedImages = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any()).Count(i => !i.IsCheckImageExcluded); //filter here

        // NumberOfRunTests maps each check to whether it has run, so the done count is the true
        // values and the total is the entry count.
        var checksDone = _projectManager.NumberOfRunTests.Count(i => i.Value == true);
        var checksTotal = _projectManager.NumberOfRunTests.Count;
        var excludedCount = _projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any()).Count(i => i.IsCheckImageExcluded); //filter here

        Lines.Clear();
        Lines = new ObservableCollection<TextLine>
        {
            new TextLine { TheColour = checksDone == 0 || checksDone < checksTotal ? -1 : 1, TheText = $"{checksDone} of {checksTotal} checks have been run" },
            new TextLine { TheColour = includedImages > 0 ? -1 : 1, TheText = $"{imagesWithProblems} of {totalImages} images in the working set have problems" },
            new TextLine { TheColour = 0, TheText = excludedCount > 1 ? $"{excludedCount} are excluded from the working set" : $"{excludedCount} is excluded from the working set" }
        };

        NotifyOfPropertyChange("Lines");

        // Good needs at least one run check and no included problem image; 3 checks run with 2
        // problem images, both excluded, gives Good.
        if (includedImages == 0 && checksDone != 0)
        {
            IndicatorColor = IndicatorColorType.Good;
        }
        else
        {
            IndicatorColor = IndicatorColorType.Bad;
        }
    }

    /// <summary>
    /// Handles working set document updates by resetting and refreshing the indicator state.
    /// </summary>
    private void WorkingSetChanged()
    {
        // Resets to Neutral first, so it stays Neutral if no project is loaded and the update
        // returns early.
        IndicatorColor = IndicatorColorType.Neutral;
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

    // ------------------------------------------------------------------------------------------------
    private enum MyEventId
    {
        /// <summary>
        /// Values must match the ids used in the constructor subscriptions and in HandleDataEvent.
        /// </summary>
        kImagesUpdated = 2,
        kChecksDone = 13,
        kExcludedOrIncludedChanged = 14,
    }
}
