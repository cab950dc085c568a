/*
 * Drives a WPF tab that lists each flight line and its capture points with image, missing and bad
 * counts, lets the user mark points for a refly, and exports the marked points. Project event
 * group members are subscribed through a DataEventDispatcher under EventId client ids, and
 * HandleDataEvent routes them to private handlers. Assigning FlightPlan (or an analysis event)
 * rebuilds the LineList tree. "Add" marks points automatically from missing, bad and excluded
 * images plus their neighbours, and "Create" collects marked points by line number for
 * ReflyOutputCreator. Every change to a refly flag in this file goes through SetMarkForRefly,
 * which ties line and point flags together; mouse handlers let a held F5 or F6 drag one value
 * across items.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.Project;
using iXProcess.UiImageTree;
using static iXProcess.UiImageTree.FlightItem;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace iXProcess.UiInfo.UiReflyInfo;

/// <summary>
/// Simple pair of a text and a problem flag; it is not referenced elsewhere in this file.
/// </summary>
internal struct LineStatus{
    public LineStatus(string info = "", bool isProblematic = false)
    {
        IsProblematic= isProblematic;
        Info = info;
    }

    public bool IsProblematic { get; set; }
    public string Info { get; set; }

}

internal class UiReflyInfoViewModel : PropertyChangedBase, IDataEventHandler, ITabViewModel
{
    /// <summary>
    /// Client ids passed to Subscribe; HandleDataEvent casts the int back to this enum to choose a
    /// handler.
    /// </summary>
    enum EventId
    {
        kExtraPoints = 1,
        kAddMissing = 2,
        kCreatePlan = 3,
        kProjectLoaded = 4,
        kBuildList = 5
    }

    bool _showTree;
    ProjectManager _projectManager;

    protected ProjectEventGroup _projectEventGroup;
    private FlightPlanAnalyzer? _flightPlanAnalyzer;
    /// <summary>
    /// Starts true, so the tree area is not treated as unanalyzed until a null FlightPlan clears
    /// it.
    /// </summary>
    private bool _isProjectAnalyzed = true;
    private bool _showInfo = true;
    private string _info;

    /// <summary>
    /// Value to paint onto items while dragging with F5 or F6 held; taken from the item under the
    /// mouse-down.
    /// </summary>
    private bool _newReflyValue = true;
    /// <summary>
    /// True only between a mouse-down with F5 or F6 held and the next mouse-up or plain mouse-down;
    /// OnMouseEnter paints only while this is set.
    /// </summary>
    private bool _newReflyValueValid = false;

    private readonly DataEventDispatcher _dataEventDispatcher;

    public BindableCollection<PropertyChangedBase> ReflyList { get; set; } = new BindableCollection<PropertyChangedBase>();

    /// <summary>
    /// Root items of the tree: one ReflyItem per flight line, each holding its capture point
    /// ReflyItems as Children.
    /// </summary>
    public BindableCollection<PropertyChangedBase> LineList { get; set; } = new BindableCollection<PropertyChangedBase>();

    public UiReflyInfoViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup)
    {
        _projectManager = projectManager;
        _projectEventGroup = projectEventGroup;

        // Handlers are invoked through this dispatcher, which is created with the constructing
        // thread's Dispatcher at Loaded priority.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Loaded);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kProjectLoaded);
        _projectEventGroup.IsProjectAnalyzed.Subscribe(_dataEventDispatcher, (int)EventId.kBuildList);
        // kExtraPoints has no case in HandleDataEvent, so a new extra-point count is only read
        // when AddExcludedImages next runs.
        _projectEventGroup.ExtraPoints.Subscribe(_dataEventDispatcher, (int)EventId.kExtraPoints);
        _projectEventGroup.AddMissingImages.Subscribe(_dataEventDispatcher, (int)EventId.kAddMissing);
        _projectEventGroup.CreatePlan.Subscribe(_dataEventDispatcher, (int)EventId.kCreatePlan);

        // Refly
        SettingsViewModel = new SettingsViewModel("Settings");
        SettingsSectionViewModel sReflySection = new SettingsSectionViewModel("Refly");
        SettingsViewModel.AddSection(sReflySection);

        // Settings tree is Settings > Refly > Actions; each control wraps a data object bound to
        // an event group member.
        SettingsGroupViewModel sReflyGroup = new SettingsGroupViewModel("Actions");
        sReflySection.AddGroup(sReflyGroup);

        var sReflyNum = new NumericDataObject<int>("Extra Points for Replanning", _projectEventGroup.ExtraPoints);
        sReflyNum.StepValue = 1;
        sReflyGroup.AddSetting(new SettingsNumericViewModel<int>(sReflyNum) { ShowSlider = true, ToolTip= "Add extra points on each end of replanned capture points" });
        sReflyGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Include Bad Images", _projectEventGroup.AddBadImages)) { ToolTip = "Adds entire capture point even if only one or more cameras are marked as bad" });
        sReflyGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Include Excluded Images", _projectEventGroup.AddExcludedImages)) { ToolTip = "Adds entire capture point even if only one or more cameras are excluded" });
        // The two buttons wrap AddMissingImages and CreatePlan, the same members subscribed above
        // under kAddMissing and kCreatePlan, so pressing them reaches OnAddExcluded and
        // OnGenerateFlightPlan via HandleDataEvent.
        sReflyGroup.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Add Images", _projectEventGroup.AddMissingImages)) { ButtonContent = "Add", ToolTip = "Add missing images along with bad and excluded images if checkboxes are checked" });
        sReflyGroup.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Create Plan", _projectEventGroup.CreatePlan)) { ButtonContent = "Create", ToolTip = "Create json file with plan" });

        Info = "Project is not analyzed";
    }

    public void OnVisible()
    {
    }

    public void OnInvisible()
    {
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kProjectLoaded:
                OnProjectLoaded();
                break;

            case EventId.kBuildList:
                BuildReflyList();
                break;

            case EventId.kAddMissing:
                OnAddExcluded();
                break;

            case EventId.kCreatePlan:
                OnGenerateFlightPlan();
                break;

        }

    }

    /// <summary>
    /// Resets the info text when the project is unloaded and refreshes ShowContent.
    /// </summary>
    private void OnProjectLoaded()
    {
        if(!_projectEventGroup.IsProjectLoaded.Data)
        {
            Info = "Project is not analyzed";
        }
        // ShowContent has no setter and reads the event data directly, so the binding must be told
        // explicitly to re-read it.
        NotifyOfPropertyChange("ShowContent");
    }

    /// <summary>
    /// Rebuilds LineList from the analyzer's planned lines; it returns early without clearing when
    /// the project is not marked analyzed.
    /// </summary>
    private void BuildReflyList()
    {
        if (!_projectEventGroup.IsProjectAnalyzed.Data)
        {
            return;
        }

        LineList.Clear();
        StringBuilder builder = new StringBuilder();

        foreach (var line in _flightPlanAnalyzer.PlannedItems)
        {
            ReflyItem lineReflyItem = new ReflyItem($"Line {line.No}", line.No);
            lineReflyItem.HasMissedImages = line.NoOfMissingImages > 0;
            lineReflyItem.HasBadImages = line.NoOfBadImages > 0;
            LineList.Add(lineReflyItem);

            // Line summary, e.g. 12 images with 2 missing and 1 bad gives "Images: 12, Missing: 2,
            // Bad: 1"; with no images it shows only the missing count, or nothing.
            if (line.NoOfImages > 0)
            {
                lineReflyItem.Info = $"Images: {line.NoOfImages}";
                if (line.NoOfMissingImages > 0)
                {
                    lineReflyItem.Info = lineReflyItem.Info + $", Missing: {line.NoOfMissingImages}";
                }
                if (line.NoOfBadImages > 0)
                {
                    lineReflyItem.Info = lineReflyItem.Info + $", Bad: {line.NoOfBadImages}";
                }
            }
            else
            {
                if (line.NoOfMissingImages > 0)
                {
                    lineReflyItem.Info = $"Missing: {line.NoOfMissingImages}";
                }
                else
                {
                    lineReflyItem.Info = "";
                }
            }

            foreach (var cp in line.Children)
            {
                ReflyItem cpItem = new ReflyItem($"Point {cp.No}", cp.No, lineReflyItem);
                cpItem.HasMissedImages = cp.NoOfMissingImages > 0;
                // A point whose images are all bad is not flagged as having bad images, so
                // "Include Bad Images" does not select it.
                cpItem.HasBadImages = cp.NoOfBadImages > 0 && cp.NoOfBadImages != cp.NoOfImages;
                // One builder is reused for every point, so it must be cleared before each point's
                // text is assembled.
                builder.Clear();

                if (cp.NoOfImages > 0)
                {
                    string delimiter = string.Empty;
                    // Lists cameras in configuration order; a camera without data at this point
                    // shows as " -". The delimiter is set only after a camera that has data.
                    foreach(var camera in FlightItem.CameraSystemConfiguration.Cameras)
                    {
                        string camName = camera.Name;
                        if (cp.CameraChildren.ContainsKey(camera.Id))
                        {
                            builder.Append($"{delimiter}{camName}: {cp.CameraChildren[camera.Id].NoOfImages}");
                            delimiter = ", ";
                        }
                        else 
                        {
                            builder.Append($"{delimiter}{camName}:  -");
                        }
                    }
                }
                else
                {
                    // With no images the text is "Bad", "Missed", or both joined as "BadMissed".
                    if (cp.NoOfBadImages > 0)
                    {
                        builder.Append("Bad");
                    }
                    if (cp.NoOfMissingImages > 0)
                    {
                        builder.Append("Missed");
                    }
                }
                cpItem.Info = builder.ToString();

                lineReflyItem.Children.Add(cpItem);
            }
        }

        // Set after the tree is filled so the view shows a complete list.
        ShowTree = true;
        IsProjectAnalyzed = true;
    }

    /// <summary>
    /// Marks points for refly from the current LineList and the Extra Points, Include Bad and
    /// Include Excluded settings; manual marks on each line are cleared first.
    /// </summary>
    private void AddExcludedImages()
    {
        int extraPoints = _projectEventGroup.ExtraPoints.Data;
        bool keepBad = _projectEventGroup.AddBadImages.Data;
        bool keepExcluded = _projectEventGroup.AddExcludedImages.Data;


        var missions = _projectManager.FullSet.Missions;
        // Both maps are keyed "LineNo-NoInLine" from a point's first image, e.g. "7-15"; for each
        // key only the first pass met is kept, and both stay empty when excluded images are not
        // wanted.
        Dictionary<string, CapturePointPass> excludedCapturePoints = new Dictionary<string, CapturePointPass>();
        Dictionary<string, CapturePointPass> includedCapturePoints = new Dictionary<string, CapturePointPass>();
        if (keepExcluded)
        {
            foreach (var mission in missions)
            {
                foreach (var ln in mission.Lines.Values)
                {
                    foreach (var cp in ln.CapturePoints.Values)
                    {
                        ImageData image = cp.Images.Values.ElementAt(0);
                        string key = $"{image.LineNo}-{image.NoInLine}";
                      
                        // A pass counts as excluded as soon as any one of its camera images is
                        // excluded.
                        if (cp.Images.Values.Any(c => c.IncludedState == IncludedType.Excluded))
                        {
                            if (!excludedCapturePoints.ContainsKey(key))
                            {
                                excludedCapturePoints.Add(key, cp);
                            }
                        }
                        else
                        {
                            if (!includedCapturePoints.ContainsKey(key))
                            {
                                includedCapturePoints.Add(key, cp);
                            }
                        }
                    }
                }
            }
        }

        // A point counts as excluded only if no pass with the same key was fully included; e.g.
        // "7-15" excluded in one mission but clean in another is dropped.
        foreach(var keyValuePair in includedCapturePoints)
        {
            if(excludedCapturePoints.ContainsKey(keyValuePair.Key))
            {
                excludedCapturePoints.Remove(keyValuePair.Key);
            }
        }

        foreach (var item in LineList)
        {
            if (item is ReflyItem line)
            {
                // Clearing the line also clears all of its points, so each run starts from no
                // marks on that line.
                SetMarkForRefly(line, false);
                foreach (var item2 in line.Children)
                {
                    if (item2 is ReflyItem capturePoint)
                    {
                        // A point is selected if it has missing images, or bad images with Include
                        // Bad set, or an excluded pass matching its number and its line's number
                        // with Include Excluded set.
                        if (capturePoint.HasMissedImages || 
                            (keepBad && capturePoint.HasBadImages) || 
                            (keepExcluded && excludedCapturePoints.Values.Any(c=> c.ImageNo == capturePoint.Number && c.Parent.Number==line.Number)))
                        {
                            SetMarkForRefly(capturePoint, true);
                            // Neighbours are found by position in the line, not by point number;
                            // e.g. with 2 extra points and index 5 of 10, indices 3, 4, 6 and 7
                            // are marked.
                            int index = line.Children.IndexOf(capturePoint);
                            if (index > 0)
                            {
                                for (int i = 1; i <= extraPoints; i++)
                                {
                                    if (index - i >= 0)
                                    {
                                        try
                                        {
                                            ReflyItem cp2 = line.Children.ElementAt(index - i);
                                            // Neighbours with missing images are skipped here
                                            // because the outer loop marks them on their own turn.
                                            if (!cp2.HasMissedImages)
                                            {
                                                SetMarkForRefly(cp2, true);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            // A failed lookup is only logged at debug level, and
                                            // the remaining neighbours are still processed.
                                            Logger.LogDebug($"Refly: Could not select capture point, {ex.Message}");
                                        }

                                    }
                                }
                            }
                            if (index < line.Children.Count - 1)
                            {
                                for (int i = 1; i <= extraPoints; i++)
                                {
                                    if (index + i < line.Children.Count)
                                    {
                                        try
                                        {
                                            ReflyItem cp2 = line.Children.ElementAt(index + i);
                                            if (!cp2.HasMissedImages)
                                            {
                                                SetMarkForRefly(cp2, true);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            Logger.LogDebug($"Refly: Could not select capture point, {ex.Message}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets the flag on the item and its direct children. Marking also marks the parent; unmarking
    /// clears the parent only when none of its children is still marked.
    /// </summary>
    private void SetMarkForRefly(ReflyItem reflyItem, bool value)
    {
        reflyItem.IsMarkedForRefly = value;
        foreach (var item in reflyItem.Children)
        {
            if (item is ReflyItem child)
            {
                child.IsMarkedForRefly = value;
            }
        }
        if (reflyItem.Parent != null)
        {
            if (value)
            {
                reflyItem.Parent.IsMarkedForRefly = value;
            }
            else
            {
                foreach (var item in reflyItem.Parent.Children)
                {
                    // Leaves the parent marked and exits because a sibling still needs the refly.
                    if (item.IsMarkedForRefly) return;
                }
                reflyItem.Parent.IsMarkedForRefly = false;
            }
        }
    }

    public void OnAddExcluded()
    {
        AddExcludedImages();
    }
    public void OnGenerateFlightPlan()
    {
        // Maps line number to the numbers of its marked points; a marked line is added even when
        // none of its points is marked.
        Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();

        foreach (var item in LineList)
        {
            if (item is ReflyItem lineItem)
            {
                if (lineItem.IsMarkedForRefly)
                {
                    List<int> capturePoints;
                    bool lineExist = false;
                    if (dict.ContainsKey(lineItem.Number))
                    {
                        capturePoints = dict[lineItem.Number];
                        lineExist = true;
                    }
                    else 
                    {
                        capturePoints = new List<int>();
                        dict.Add(lineItem.Number, capturePoints);
                    }

                    foreach (var item1 in lineItem.Children)
                    {
                        if (item1.IsMarkedForRefly)
                        {
                            capturePoints.Add(item1.Number);
                        }
                    }
                    // Duplicates can only arise when two line items share a number, so
                    // deduplication is done only for a merged line.
                    if (lineExist)
                    {
                        dict[lineItem.Number] = capturePoints.Distinct().ToList();
                    }
                }
            }
        }
        // The message appears only when no line at all is marked.
        if (dict.Count < 1)
        {
            PopupMessage.Show(-1, "Refly", "No images selected");
            return;
        }


        ReflyOutputCreator.CreateReflyJson(_projectManager, dict);
    }

    /// <summary>
    /// With F5 or F6 held, the click records the item's current state as the drag value without
    /// changing it; otherwise the click toggles the item and any drag is cancelled.
    /// </summary>
    public void OnMouseDown(object sender)
    {
        _newReflyValueValid = false;
        if ((sender is StackPanel sp) == false)
        {
            return;
        }
        if ((sp!.DataContext is ReflyItem ri) == false)
        {
            return;
        }

        if (Keyboard.IsKeyDown(Key.F5) || Keyboard.IsKeyDown(Key.F6))
        {
            _newReflyValue = ri.IsMarkedForRefly;
            _newReflyValueValid = true;
        }
        else
        {
            _newReflyValue = !ri.IsMarkedForRefly;
            SetMarkForRefly(ri, _newReflyValue);
            _newReflyValueValid = false;
        }
    }

    public void OnMouseEnter(object sender)
    {
        if ((sender is StackPanel sp) == false)
        {
            return;
        }
        if ((sp!.DataContext is ReflyItem ri) == false)
        {
            return;
        }

        // Painting needs the left button still down, F5 or F6 held, and a value recorded by a
        // mouse-down started with one of those keys.
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            if (Keyboard.IsKeyDown(Key.F5) || Keyboard.IsKeyDown(Key.F6))
            {
                if (_newReflyValueValid)
                {
                    SetMarkForRefly(ri, _newReflyValue);
                }
            }
        }
    }

    public void OnMouseLeave(object sender)
    {
    }

    /// <summary>
    /// Ends any drag so later mouse-enters paint nothing until a new F5 or F6 mouse-down.
    /// </summary>
    public void OnMouseUp(object sender)
    {
        _newReflyValueValid = false;
    }

    public bool IsProjectAnalyzed
    {
        get => _isProjectAnalyzed;
        set => Set(ref _isProjectAnalyzed, value);
    }
    public bool ShowTree
    {
        get => _showTree;
        set => Set(ref _showTree, value);
    }


    /// <summary>
    /// Read-only view of the event group's project-loaded flag; changes are announced by
    /// OnProjectLoaded.
    /// </summary>
    public bool ShowContent
    {
        get => _projectEventGroup.IsProjectLoaded.Data;
    }
    public bool ShowInfo
    {
        get => _showInfo;
        set => Set(ref _showInfo, value);
    }

    public string Info
    {
        get => _info;
        set => Set(ref _info, value);
    }

    public FlightPlanAnalyzer FlightPlan
    {
        get => _flightPlanAnalyzer;
        set
        {
            _flightPlanAnalyzer = value;
            // A null analyzer resets the tab to the unanalyzed state instead of building the list.
            if (_flightPlanAnalyzer == null)
            {
                Info = "Project is not analyzed";
                IsProjectAnalyzed = false;
                return;
            }
            // BuildReflyList still requires the event group's analyzed flag, so setting an
            // analyzer before analysis leaves LineList unchanged.
            BuildReflyList();
        }
    }

    public SettingsViewModel SettingsViewModel { get; set; }
}
