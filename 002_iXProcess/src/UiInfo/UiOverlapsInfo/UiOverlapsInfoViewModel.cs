/*
 * Keeps a filterable list of image overlaps for a tab and builds the settings panel that drives
 * it. When overlaps are loaded, it wraps each project overlap in a view model and sorts the list
 * by line and position in line. Filter and tolerance events build a Filter snapshot, then a
 * thread-pool pass writes the matching view models into a staging list. That list reaches the
 * bound Overlaps collection and the map only when ApplyOverlaps runs, through Apply or Show All.
 * Both steps take _filterListLock. HandleDataEvent receives every subscribed event by its EventId,
 * and a flag lets it skip one approve-all event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.Window;

namespace iXProcess.UiInfo.UiOverlapsInfo
{
    /// <summary>
    /// Implements IDataEventHandler, so every subscription made in the constructor comes back
    /// through HandleDataEvent with its EventId cast to int.
    /// </summary>
    internal class UiOverlapsInfoViewModel : ClosableViewModel, IDataEventHandler, ITabViewModel
    {
        /// <summary>
        /// Client ids for the subscriptions, numbered from 1. Several sources share one id: all
        /// filter and tolerance events map to kUpdateList, the three expander events map to
        /// kExpand, and camera system and analysis state map to kRequiredSystem. The handler
        /// therefore reacts to the kind of change, not to its source.
        /// </summary>
        private enum EventId
        {
            kIsProjectLoaded = 1,
            kShowAll,
            kHideAll,
            kUpdateList,
            kOnOverlapLoaded,
            kApproveAll,
            kResetTolerances,
            kSelectedCamera,
            kRequiredSystem,
            kApplySelection,
            kExpand,
            kWorkingSetImagesUpdated
        }

        /// <summary>
        /// Index into Overlaps as selected in the list, where -1 means no selection. The map
        /// actions check it against Overlaps.Count before use.
        /// </summary>
        private int _selectedIndex;
        private readonly ProjectManager _projectManager;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly OverlapEventGroup _overlapEventGroup;
        private readonly DataEventDispatcher _dataEventDispatcher;
        private BindableCollection<OverlapViewModel> _overlaps = new BindableCollection<OverlapViewModel>();
        /// <summary>
        /// Every overlap view model of the project, sorted by line and then by number in line. Each
        /// filter pass reads it, and the line drop-down is built from it.
        /// </summary>
        private readonly List<OverlapViewModel> _overlapViewModels;
        private readonly object _filterListLock = new object();
        /// <summary>
        /// Result of the last filter pass. It appears in Overlaps only after ApplyOverlaps copies
        /// it.
        /// </summary>
        private readonly List<OverlapViewModel> _selectionToolImageList = new List<OverlapViewModel>();
        /// <summary>
        /// Snapshot that IsConform tests against. It is null until the first pass, and it is
        /// compared with each new snapshot so that unchanged filters do not run again.
        /// </summary>
        private Filter _lastFilter;
        /// <summary>
        /// Set just before the Approve List toggle is reset, so that the resulting kApproveAll
        /// event is swallowed once.
        /// </summary>
        private bool _skipApproval;
        private readonly SettingsBoolViewModel _approveListSetting;
        private readonly SettingsGroupViewModel _obliqueToleranceGroup;
        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        private readonly ImageSelection _imageSelection;
        private readonly StringDataObject _lineFilterDataObject;
        private double _height;
        /// <summary>
        /// Makes the next UpdateListWithTolerances run even when the filter values are unchanged.
        /// It is set after a project load change and after the working set images change, when the
        /// overlaps may differ under the same filter.
        /// </summary>
        private bool _forceUpdateFilters;
        /// <summary>
        /// Captured at the end of the constructor. ApplyOverlaps uses it to change the bound
        /// Overlaps collection from a thread-pool task.
        /// </summary>
        private System.Windows.Threading.Dispatcher _uiDispatcher;
        private SettingsBoolViewModel _showAllCamerasSetting;
        private System.Windows.GridLength _settingsViewHeight = new GridLength(600);
        /// <summary>
        /// Last ActualHeight of the hosting grid. It stays 0 until OnLoaded runs, which
        /// SetSettingsHeight treats as a window below 800.
        /// </summary>
        private double _windowHeight;

        public BindableCollection<OverlapViewModel> Overlaps
        {
            get => _overlaps;
            set => _overlaps = value;
        }


        public UiOverlapsInfoViewModel(
            ProjectManager projectManager,
            ProjectEventGroup projectEventGroup,
            OverlapEventGroup overlapEventGroup,
            UiConfigurationEventGroup uiConfigurationEventGroup,
            ImageSelection imageSelection
        ) : base( "Close" )
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _overlapEventGroup = overlapEventGroup;
            _overlapViewModels = new List<OverlapViewModel>();
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _imageSelection = imageSelection;
            // Starts the line filter at "All lines", which is also the first entry of
            // AvailableLines. int.TryParse fails on that text, so the line filter becomes 0 and
            // IsConform skips it.
            _overlapEventGroup.OverlapLineFilter = new DataEvent<string>( "OverlapLineFilter", "All lines" );

            // Each subscription below passes this dispatcher and an EventId, and that id returns
            // as clientId in HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher(
                this,
                System.Windows.Threading.Dispatcher.CurrentDispatcher,
                System.Windows.Threading.DispatcherPriority.Normal
            );
            _projectEventGroup.IsProjectLoaded.Subscribe( _dataEventDispatcher, (int)EventId.kIsProjectLoaded );
            _projectEventGroup.SelectedCamera.Subscribe( _dataEventDispatcher, (int)EventId.kSelectedCamera );
            _projectEventGroup.RequiredCameraSystem.Subscribe( _dataEventDispatcher, (int)EventId.kRequiredSystem );
            // Analysis state shares kRequiredSystem, so oblique tolerance visibility is checked
            // again both when the project is analyzed and when the camera system changes.
            _projectEventGroup.IsProjectAnalyzed.Subscribe( _dataEventDispatcher, (int)EventId.kRequiredSystem );
            _projectEventGroup.WorkingSetImagesUpdated.Subscribe( _dataEventDispatcher, (int)EventId.kWorkingSetImagesUpdated );
            _overlapEventGroup.OverlapStatusFilter.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapTypeFilter.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapLineFilter.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapAllCamerasFilter.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapOnlyUnapprovedFilter.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapNadirTolerance.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.OverlapObliqueTolerance.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.SidelapNadirTolerance.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.SidelapObliqueTolerance.Subscribe( _dataEventDispatcher, (int)EventId.kUpdateList );
            _overlapEventGroup.ResetTolerances.Subscribe( _dataEventDispatcher, (int)EventId.kResetTolerances );
            _overlapEventGroup.IsOverlapsLoaded.Subscribe( _dataEventDispatcher, (int)EventId.kOnOverlapLoaded );
            _overlapEventGroup.ShowAllOverlapsFromList.Subscribe( _dataEventDispatcher, (int)EventId.kShowAll );
            _overlapEventGroup.HideAllOverlaps.Subscribe( _dataEventDispatcher, (int)EventId.kHideAll );
            _overlapEventGroup.ApproveAllOverlapsInList.Subscribe( _dataEventDispatcher, (int)EventId.kApproveAll );
            _overlapEventGroup.ApplySelection.Subscribe( _dataEventDispatcher, (int)EventId.kApplySelection );
            uiConfigurationEventGroup.ExpandOverlapFilters.Subscribe( _dataEventDispatcher, (int)EventId.kExpand );
            uiConfigurationEventGroup.ExpandOverlapTolerances.Subscribe( _dataEventDispatcher, (int)EventId.kExpand );
            uiConfigurationEventGroup.ExpandOverlapActions.Subscribe( _dataEventDispatcher, (int)EventId.kExpand );

            // Three sections, Tolerances, Filters and Actions, each tied to its expand event.
            // Every widget wraps a data event from the event groups, so editing a value raises the
            // same events subscribed above.
            var settingsViewModel = new SettingsViewModel("Settings");
            var tolerancesSection = new SettingsSectionViewModel("Tolerances", uiConfigurationEventGroup.ExpandOverlapTolerances);
            settingsViewModel.AddSection(tolerancesSection);
            var nadirToleranceGroup = new SettingsGroupViewModel("Nadir");
            tolerancesSection.AddGroup(nadirToleranceGroup);
            // Tolerance sliders run from 0 to 95 in steps of 5, giving 20 positions. A change
            // raises kUpdateList, and because Filter compares the tolerances, a new value starts a
            // new filter pass.
            nadirToleranceGroup.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Overlap", _overlapEventGroup.OverlapNadirTolerance )
            {
                MinValue = 0,
                MaxValue = 95,
                StepValue = 5
            } )
            {
                ShowSlider = true
            });
            nadirToleranceGroup.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Side-lap", _overlapEventGroup.SidelapNadirTolerance)
            {
                MinValue = 0,
                MaxValue = 95,
                StepValue = 5
            } )
            {
                ShowSlider = true
            });
            // Kept in a field so that the kRequiredSystem branch can hide the oblique tolerances
            // when _projectManager.AnyOblique is false.
            _obliqueToleranceGroup = new SettingsGroupViewModel("Oblique");
            tolerancesSection.AddGroup(_obliqueToleranceGroup);
            _obliqueToleranceGroup.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Overlap", _overlapEventGroup.OverlapObliqueTolerance)
            {
                MinValue = 0,
                MaxValue = 95,
                StepValue = 5
            } )
            {
                ShowSlider = true
            });
            _obliqueToleranceGroup.AddSetting(new SettingsNumericViewModel<int>(new NumericDataObject<int>("Side-lap", _overlapEventGroup.SidelapObliqueTolerance)
            {
                MinValue = 0,
                MaxValue = 95,
                StepValue = 5
            } )
            {
                ShowSlider = true
            });
            
            var filtersSection = new SettingsSectionViewModel("Filters", uiConfigurationEventGroup.ExpandOverlapFilters);
            settingsViewModel.AddSection(filtersSection);
            var filtersGroup = new SettingsGroupViewModel("Options");
            filtersSection.AddGroup(filtersGroup);
            filtersGroup.AddSetting(new SettingsDropDownViewModel(new StringDataObject("Type", _overlapEventGroup.OverlapTypeFilter)));
            filtersGroup.AddSetting(new SettingsDropDownViewModel(new EnumListDataObject<OverlapStatus>("Criteria", _overlapEventGroup.OverlapStatusFilter)));
            // Kept in a field because its options are rebuilt whenever the view models are created
            // or cleared. At this point _overlapViewModels is empty, so the list holds only "All
            // lines".
            _lineFilterDataObject = new StringDataObject("Line", _overlapEventGroup.OverlapLineFilter);
            _lineFilterDataObject.ValueAsStringList = AvailableLines();
            filtersGroup.AddSetting(new SettingsDropDownViewModel(_lineFilterDataObject));
            _showAllCamerasSetting = new SettingsBoolViewModel(new BoolDataObject("Show All Cameras", _overlapEventGroup.OverlapAllCamerasFilter))
            {
                ToolTip = "Will show overlaps from all the cameras or only the selected by the camera selector"
            };
            // Runs before the setting is added. With no project loaded, it leaves the visibility
            // unchanged.
            UpdateShowAllCamerasVisibility();
            filtersGroup.AddSetting(_showAllCamerasSetting);
            filtersGroup.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Show Only Overlap", _overlapEventGroup.ShowOnlyOverlapPolygon))
            {
                ToolTip = "Will show on the map only the overlap polygon with the related images"
            });
            
            var actionsSection = new SettingsSectionViewModel("Actions", uiConfigurationEventGroup.ExpandOverlapActions);
            settingsViewModel.AddSection(actionsSection);
            var actionGroup = new SettingsGroupViewModel("Actions");
            actionsSection.AddGroup(actionGroup);
            // Each button raises its data event: Apply leads to kApplySelection and ApplyOverlaps,
            // Required to kResetTolerances, Show All to kShowAll and Hide All to kHideAll.
            actionGroup.AddSetting(new SettingsButtonViewModel(
                new EmptyDataObject("Apply Filters", _overlapEventGroup.ApplySelection)
                ,false
                )
                {
                    ButtonContent = "Apply",
                    ToolTip = "Apply filters and tolerances"
                }
            );
            actionGroup.AddSetting(new SettingsButtonViewModel(
                new EmptyDataObject("Set To Required", _overlapEventGroup.ResetTolerances)
                ,false
                )
                {
                    ButtonContent = "Required",
                    ToolTip = "Set all the overlap and side-lap tolerances to the project's requirement"                 
                }
            );
            actionGroup.AddSetting(new SettingsButtonViewModel(
                new EmptyDataObject("Show All", _overlapEventGroup.ShowAllOverlapsFromList)
                ,false
                )
                {
                    ButtonContent = "Show All",
                    ToolTip = "Show all the overlaps from the list on the map"
                }
            );
            actionGroup.AddSetting(new SettingsButtonViewModel(
                new EmptyDataObject("Hide All", _overlapEventGroup.HideAllOverlaps)
                ,false
                )
                {
                    ButtonContent = "Hide All",
                    ToolTip = "Hide all overlaps from the map"
                }
            );
            
            // Approve List is a toggle and not a button. Its value is the approve or unapprove
            // state applied to every listed overlap, and UpdateApproveListSettingTitle rewrites
            // its label.
            _approveListSetting = new SettingsBoolViewModel(new BoolDataObject("Approve List", _overlapEventGroup.ApproveAllOverlapsInList))
            {
                ToolTip = "Approve all overlaps on the list"
            };
            actionGroup.AddSetting( _approveListSetting);
            
            SettingsViewModel = settingsViewModel;
            // Any change in a section's expander size recomputes the settings panel height.
            foreach( var section in SettingsViewModel.Sections ) {
                section.OnExpanderSizeChangedEvent += OnExpanderChanged;
            }

            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Acts only while a project is loaded. It hides Show All Cameras when
        /// _projectManager.IsPasPana is true and shows it otherwise.
        /// </summary>
        private void UpdateShowAllCamerasVisibility()
        {
            if (_projectEventGroup.IsProjectLoaded.Data)
            {
                if (_projectManager.IsPasPana)
                {
                    _showAllCamerasSetting.IsVisible = false;
                }
                else
                {
                    _showAllCamerasSetting.IsVisible = true;
                }
            }
        }

        private List<string> AvailableLines()
        {
            var allLines = new List<string>
            {
                "All lines"
            };
            var lineNumbers = _overlapViewModels.Select( vm => $"{vm.Overlap.FromImage.LineNumber}" ).Distinct().ToList();
            allLines.AddRange( lineNumbers );

            return allLines;
        }

        public void OnVisible()
        {
        }


        public void OnInvisible()
        {
        }

        
        /// <summary>
        /// The bounds check covers -1 (no selection) and an index that is past the end of a shorter
        /// list.
        /// </summary>
        public void OnZoomToOverlap( object sender, RoutedEventArgs e )
        {
            if ( SelectedIndex > -1  && SelectedIndex < _overlaps.Count )
            {
                _projectManager.ShowOverlapOnMap( _overlaps[SelectedIndex].Overlap.UniqueId );
            }
        }


        /// <summary>
        /// Puts the related images of the selected overlap into the image selection, then calls
        /// SetFocusedImage.
        /// </summary>
        public void OnSelectRelatedImages( object sender, RoutedEventArgs e )
        {
            if ( SelectedIndex > -1  && SelectedIndex < _overlaps.Count )
            {
                var images = _overlaps[SelectedIndex].GetRelatedImagesList();
                
                _imageSelection.SelectImages( images );
                _imageSelection.SetFocusedImage( "" );
            }
        }


        /// <summary>
        /// PasPana projects use the related pana image list and others use the regular one. The
        /// images are shown on the map under the name "Selected Overlap".
        /// </summary>
        public void OnShowRelatedImages( object sender, RoutedEventArgs e )
        {
            if ( SelectedIndex > -1  && SelectedIndex < _overlaps.Count )
            {
                var vm = _overlaps[SelectedIndex];
                List<string> images = null;

                if ( _projectManager.IsPasPana )
                {
                    images = vm.GetRelatedPanaImagesList();
                }
                else
                {
                    images = vm.GetRelatedImagesList();
                }

                _projectManager.ShowImagesOnMap( images, "Selected Overlap" );
                _imageSelection.SetFocusedImage( "" );
            }
        }

        
        private void OnHighlightOverlapOnMap( OverlapViewModel vm )
        {
            _projectManager.HighlightOverlapOnMap( vm.Overlap.UniqueId );
        }

        /// <summary>
        /// Builds a Filter from the current event values and starts a background pass unless
        /// nothing changed. With no view models it returns at once and keeps _lastFilter as it was.
        /// </summary>
        private void UpdateListWithTolerances()
        {
            if ( _overlapViewModels.Count == 0 )
            {
                return;
            }
            var curVisibleLine = -1;
            int.TryParse(_overlapEventGroup.OverlapLineFilter.Data, out curVisibleLine );
            var curFilter = new Filter(
                _overlapEventGroup.OverlapStatusFilter.Data,
                curVisibleLine,
                _projectEventGroup.SelectedCamera.Data,
                _overlapEventGroup.OverlapTypeFilter.Data,
                _overlapEventGroup.OverlapOnlyUnapprovedFilter.Data,
                _overlapEventGroup.OverlapNadirTolerance.Data,
                _overlapEventGroup.OverlapObliqueTolerance.Data,
                _overlapEventGroup.SidelapNadirTolerance.Data,
                _overlapEventGroup.SidelapObliqueTolerance.Data,
                _overlapEventGroup.OverlapAllCamerasFilter.Data
            );
            // Equals(null) is false, so the first call always runs. A repeated camera or filter
            // event with identical values returns here unless a refresh is forced.
            if ( curFilter.Equals(_lastFilter) && !_forceUpdateFilters )
            {
                return;
            }
            _lastFilter = curFilter;
            _forceUpdateFilters = false;

            // Filtering runs on the thread pool under _filterListLock. ApplyOverlaps takes the
            // same lock, so Apply waits for a running filter pass to finish before it copies
            // _selectionToolImageList. The list is cleared under the lock too, so a new pass
            // never clears it while an earlier pass is still adding.
            Task.Run(() =>
            {
                lock (_filterListLock)
                {
                    _selectionToolImageList.Clear();
                    // ActivityMonitor.Start and ActivityMonitor.Done bracket the pass.
                    // CreateInfoText then refreshes the count text while the lock is still held.
                    var a = ActivityMonitor.Start("Filtering overlaps list...");
                    foreach (var vm in _overlapViewModels)
                    {
                        //Filtering
                        if (IsConform(vm.Overlap))
                        {
                            _selectionToolImageList.Add(vm);
                        }
                    }

                    ActivityMonitor.Done(a);
                    CreateInfoText();
                }
            });
        }
        


        /// <summary>
        /// Publishes the last filter result to the bound list and, by default, to the map.
        /// UpdateDescriptions passes false to refresh the list text without redrawing the map.
        /// </summary>
        public void ApplyOverlaps(bool updateMap = true)
        {
            // Overlaps is cleared and refilled in one UI dispatcher call while the lock is held,
            // so two queued passes cannot both clear before either refills.
            Task.Run(() =>
            {

                lock (_filterListLock)
                {
                    var a = ActivityMonitor.Start("Updating overlaps list...");
                    // Dispatcher.Invoke blocks until the UI thread has copied the list, so the
                    // lock stays held for the whole copy.
                    _uiDispatcher.Invoke( () => {
                        Overlaps.Clear();
                        Overlaps.AddRange( _selectionToolImageList );
                    }, System.Windows.Threading.DispatcherPriority.Background );
                    ActivityMonitor.Done(a);

                    // Resets the toggle label to the approve wording with the new count of
                    // Overlaps.
                    UpdateApproveListSettingTitle(false);
                    if (updateMap)
                    {
                        try
                        {
                            // The map receives the unique ids of the filtered overlaps. A failure
                            // is logged as a warning here instead of escaping a task that nothing
                            // awaits.
                            _projectManager.ShowOverlapsOnMap(_selectionToolImageList.Select(o => o.Overlap.UniqueId).ToList());
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning("Could not show overlaps on map. " + ex.Message);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reports the filter result against the full list. For example, 12 matches out of 40 view
        /// models give "Overlaps will select 12 of 40 overlaps".
        /// </summary>
        public void CreateInfoText()
        {
            var allImagesCount = _projectManager.WorkingSet.Images.Values.Count;
            InfoText = $"Overlaps will select {_selectionToolImageList.Count} of {_overlapViewModels.Count} overlaps";
            NotifyOfPropertyChange(() => InfoText);
        }

        private void ClearInfoText()
        {
            InfoText = "";
            NotifyOfPropertyChange(() => InfoText);
        }
        
        /// <summary>
        /// Dispatches on the id given at subscription. kResetTolerances also calls this method
        /// directly with a null event, which works because no branch reads dataEvent.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            EventId id = (EventId)clientId;
            switch (id)
            {
                // Unloading drops all view models. Any load change forces the next filter pass and
                // refreshes ShowContent and the camera toggle visibility.
                case EventId.kIsProjectLoaded:
                    if (_projectEventGroup.IsProjectLoaded.Data == false)
                    {
                        ClearOverlapViewModels();
                    }

                    _forceUpdateFilters = true;

                    NotifyOfPropertyChange("ShowContent");
                    UpdateShowAllCamerasVisibility();
                    break;

                // Show All publishes the current filter result both to the list and to the map.
                case EventId.kShowAll:
                    ApplyOverlaps();
                    break;

                case EventId.kHideAll:
                    _projectManager.HideAllOverlaps();
                    break;

                case EventId.kUpdateList:
                case EventId.kSelectedCamera:
                    // Camera changes matter only when the all-cameras filter is off and the
                    // workflow step is CheckingOverlap. Otherwise IsConform would not use the
                    // camera, or the view is idle, so the event is dropped.
                    if ( clientId == (int)EventId.kSelectedCamera 
                         && (_overlapEventGroup.OverlapAllCamerasFilter.Data
                            || !( _projectEventGroup.WorkflowStep.Data == WorkflowStepType.CheckingOverlap ) ) )
                    {
                        break;
                    }
                    // Resetting the Approve List toggle raises kApproveAll once: by the change when
                    // it was on, by a signal when it was already off. _skipApproval makes that
                    // handler consume this one event instead of unapproving every listed overlap.
                    _skipApproval = true;
                    if (_overlapEventGroup.ApproveAllOverlapsInList.Data)
                        _overlapEventGroup.ApproveAllOverlapsInList.Data = false;
                    else
                        _overlapEventGroup.ApproveAllOverlapsInList.Signal();
                    // Runs a new filter pass. The visible list changes only after Apply or Show
                    // All.
                    UpdateListWithTolerances();
                    break;

                case EventId.kApplySelection:
                    ApplyOverlaps();
                    break;

                // A load builds and sorts the view models, then filters them. An unload clears the
                // view models, the list and the info text.
                case EventId.kOnOverlapLoaded:
                    if (_projectEventGroup.IsOverlapsLoaded.Data == true)
                    {
                        CreateOverlapViewModels();
                        UpdateListWithTolerances();
                    }
                    else
                    {
                        ClearOverlapViewModels();
                    }
                    break;

                // Sets Approved to the toggle value on each listed overlap whose approve box is
                // visible. For example, with the toggle on, 10 listed overlaps of which 8 show the
                // box, and type "Overlap", 8 are approved and the label reads "Unapprove List (10
                // Overlaps)".
                case EventId.kApproveAll:
                    lock (this)
                    {
                        if (_skipApproval)
                        {
                            _skipApproval = false;
                            break;
                        }
                        bool approve = _overlapEventGroup.ApproveAllOverlapsInList.Data;
                        foreach (var vm in _overlaps)
                        {
                            if (vm.ApproveBoxVisibility == System.Windows.Visibility.Visible)
                            {
                                vm.Approved = approve;
                            }
                        }

                    UpdateApproveListSettingTitle(approve);
                    }
                    break;
            

                // Copies the project's required values into the four tolerances, then runs the
                // kUpdateList branch at once. Any kUpdateList events the assignments raise later
                // find an equal Filter and return early unless a refresh is forced.
                case EventId.kResetTolerances:
                    _overlapEventGroup.OverlapNadirTolerance.Data = _projectEventGroup.RequiredNadirOverlap.Data;
                    _overlapEventGroup.OverlapObliqueTolerance.Data = _projectEventGroup.RequiredObliqueOverlap.Data;
                    _overlapEventGroup.SidelapNadirTolerance.Data = _projectEventGroup.RequiredNadirSidelap.Data;
                    _overlapEventGroup.SidelapObliqueTolerance.Data = _projectEventGroup.RequiredObliqueSidelap.Data;
                    HandleDataEvent((int)EventId.kUpdateList, null );
                    break;
                
                // Shows the oblique tolerance group only when the project has any oblique camera.
                case EventId.kRequiredSystem:
                    _obliqueToleranceGroup.IsVisible = _projectManager.AnyOblique;
                    break;

                // Only marks the filters as stale. The next filter event then runs a pass even if
                // its values are unchanged.
                case EventId.kWorkingSetImagesUpdated:
                    _forceUpdateFilters = true;
                    break;

                // Expander events need no action in this handler.
                case EventId.kExpand:
                
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sums the section heights and adds 5. For example, sections of 200, 150 and 120 give 475.
        /// </summary>
        private void UpdateHeight()
        {
            _height = 0;
            foreach(var section in SettingsViewModel.Sections )
            {
                _height += section.Height;
            }

            _height += 5;
        }

        /// <summary>
        /// Records the grid height on each resize so that the panel height follows the window.
        /// </summary>
        public void OnSizeChanged( object sender, EventArgs e )
        {
            if (sender is Grid grid)
            {
                _windowHeight = grid.ActualHeight;
            }
            SetSettingsHeight();
            
        }
        
        /// <summary>
        /// Records the initial grid height. Before this call _windowHeight is 0.
        /// </summary>
        public void OnLoaded( object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                _windowHeight = grid.ActualHeight;
            }

            SetSettingsHeight();
        }

        private void OnExpanderChanged( object sender, EventArgs e )
        {
            SetSettingsHeight();
        }

        /// <summary>
        /// With a window of 800 or more the panel uses Auto height. Below 800, a sum under 50 or
        /// over 600 falls back to a fixed 600, a collapsed section gives Auto, and all sections
        /// expanded fix the height to the sum. For example, a 700 window with all sections open and
        /// a sum of 475 gives a fixed 475, while a sum of 700 gives 600.
        /// </summary>
        private void SetSettingsHeight()
        {
            UpdateHeight();
            if (_windowHeight < 800)
            {

                if ( _height < 50 || _height > 600 )
                {
                    SettingsViewHeight = new GridLength(600);
                    return;
                }
                if( !_uiConfigurationEventGroup.ExpandOverlapTolerances.Data || !_uiConfigurationEventGroup.ExpandOverlapFilters.Data || !_uiConfigurationEventGroup.ExpandOverlapActions.Data )
                {
                    SettingsViewHeight = new GridLength( _height, GridUnitType.Auto );
                }
                else
                {
                    SettingsViewHeight = new GridLength( _height );
                }
            }
            else
            {
                SettingsViewHeight = new GridLength( _height, GridUnitType.Auto );
            }
        }

        /// <summary>
        /// Clears and destructs the old view models first, then wraps each project overlap with
        /// flags for PasPana, multi-mission (more than one mission) and physical camera
        /// orientation. Sorting by line and then by number in line turns (2,5), (1,9), (2,1) into
        /// (1,9), (2,1), (2,5).
        /// </summary>
        private void CreateOverlapViewModels()
        {
            var a = ActivityMonitor.Start("Creating overlaps list objects...");
            ClearOverlapViewModels();

            var tempList = new List<OverlapViewModel>();

            foreach (var overlap in _projectManager.Overlaps)
            {
                var vm = new OverlapViewModel(overlap, _projectManager.IsPasPana, (_projectManager.WorkingSet.Missions.Count > 1), _projectEventGroup.UsePhysicalCameraOrientation.Data);
                tempList.Add(vm);
            }

            _overlapViewModels.AddRange( tempList.OrderBy( ovm => ovm.Overlap.FromImage.LineNumber ).ThenBy( ovm => ovm.Overlap.FromImage.NumberInLine ) );
            _lineFilterDataObject.ValueAsStringList = AvailableLines();
            ActivityMonitor.Done(a);
        }

        /// <summary>
        /// Rewrites each description with the new flags, then republishes the last filter result
        /// without touching the map so that the bound rows show the new text.
        /// </summary>
        public void UpdateDescriptions(bool isPasPana, bool isMultiMission, bool isPhysicalCameraOrientation)
        {
            foreach (var vm in _overlapViewModels)
            {
                vm.UpdateDescription(isPasPana, isMultiMission, isPhysicalCameraOrientation);
            }
            ApplyOverlaps(false);
        }

        /// <summary>
        /// Destruct runs on each view model before the list is emptied. The line drop-down falls
        /// back to "All lines" alone and the info text is blanked.
        /// </summary>
        private void ClearOverlapViewModels()
        {
            _selectionToolImageList.Clear();
            Overlaps.Clear();
            foreach (OverlapViewModel viewModel in _overlapViewModels)
            {
                viewModel.Destruct();
            }
            _overlapViewModels.Clear();
            _lineFilterDataObject.ValueAsStringList = AvailableLines();

            ClearInfoText();
        }





        /// <summary>
        /// Bound visibility of the tab content. The kIsProjectLoaded branch raises its change
        /// notice.
        /// </summary>
        public bool ShowContent => _projectEventGroup.IsProjectLoaded.Data == true;
       
        /// <summary>
        /// For example, approve set to true with type "Side-lap" and 4 listed overlaps gives
        /// "Unapprove List (4 Side-laps)". "Both" gives "Overlaps and Side-laps", and any other
        /// type text adds no type word.
        /// </summary>
        private void UpdateApproveListSettingTitle(bool approve)
        {
            string approvalText = approve ? "Unapprove" : "Approve";
            string type = "";
            switch (_overlapEventGroup.OverlapTypeFilter.Data)
            {
                case "Overlap":
                case "Side-lap":
                    type = _overlapEventGroup.OverlapTypeFilter.Data + "s";
                    break;
                case "Both":
                    type = "Overlaps and Side-laps";
                    break;
            }
            _approveListSetting.SettingsName = $"{approvalText} List ({_overlaps.Count} {type})"; 
        }

        /// <summary>
        /// Immutable snapshot of all filter inputs. Equals compares all ten values, so a change in
        /// any status, line, camera, type, flag or tolerance counts as a new filter.
        /// </summary>
        internal class Filter: IEquatable<Filter>
        {
            /// <summary>
            /// visibleLine is nullable, but UpdateListWithTolerances always passes the parsed int.
            /// </summary>
            public Filter(OverlapStatus status, int? visibleLine, int visibleCamera, string type, bool onlyUnapproved, int overlapNadirTolerance, int overlapObliqueTolerance, int sidelapNadirTolerance, int sidelapObliqueTolerance, bool allCameras)
            {
                Status = status;
                VisibleLine = visibleLine;
                VisibleCamera = visibleCamera;
                Type = type;
                OnlyUnapproved = onlyUnapproved;
                OverlapNadirTolerance = overlapNadirTolerance;
                OverlapObliqueTolerance = overlapObliqueTolerance;
                SidelapNadirTolerance = sidelapNadirTolerance;
                SidelapObliqueTolerance = sidelapObliqueTolerance;
                AllCameras = allCameras;
            }

            internal OverlapStatus Status { get; }
            internal int? VisibleLine { get; }
            internal int VisibleCamera { get; }
            internal string Type { get; }
            internal bool OnlyUnapproved { get; }
            internal int OverlapNadirTolerance { get; }
            internal int OverlapObliqueTolerance { get; }
            internal int SidelapNadirTolerance { get; }
            internal int SidelapObliqueTolerance { get; }
            internal bool AllCameras { get; }

            public bool Equals(Filter other)
            {
                return other != null
                       && Status == other.Status 
                       && VisibleLine == other.VisibleLine 
                       && VisibleCamera == other.VisibleCamera
                       && Type == other.Type
                       && OnlyUnapproved == other.OnlyUnapproved
                       && OverlapNadirTolerance == other.OverlapNadirTolerance
                       && OverlapObliqueTolerance == other.OverlapObliqueTolerance
                       && SidelapNadirTolerance == other.SidelapNadirTolerance
                       && SidelapObliqueTolerance == other.SidelapObliqueTolerance
                       && AllCameras == other.AllCameras;
            }
        }

 
        /// <summary>
        /// Tests an overlap against _lastFilter in a fixed order and stops at the first failing
        /// test. Type values other than "Side-lap" or "Overlap", such as "Both", pass both type
        /// tests.
        /// </summary>
        private bool IsConform(Overlap overlap)
        {
            //Show sidelap (not overlap)
            if ( _lastFilter.Type == "Side-lap" && !overlap.IsSidelap )
            {
                return false;
            }
            //Show overlap (not sidelap)
            if ( _lastFilter.Type == "Overlap" && overlap.IsSidelap )
            {
                return false;
            }

            //Only unapproved filter
            if ( _lastFilter.OnlyUnapproved == true && overlap.Approved == true )
            {
                return false;
            }

            //All cameras filter
            if ( _lastFilter.AllCameras == false && _lastFilter.VisibleCamera != overlap.FromImage.GetCorrectedCameraOrientation() )
            {
                // The camera is compared with the from image's corrected camera orientation only
                // when AllCameras is false.
                return false;
            }

            //Lines filter
            if ( _lastFilter.VisibleLine > 0 && overlap.FromImage.LineNumber != _lastFilter.VisibleLine )
            {
                return false;
            }

            //Show approved overlaps only
            if ( _lastFilter.Status == OverlapStatus.Approved )
            {
                // The Approved status filter ignores the overlap's own status and keeps exactly
                // the approved overlaps.
                return overlap.Approved;
            }
            //Status filter
            if( _lastFilter.Status != OverlapStatus.Undefined && overlap.Status != _lastFilter.Status )
            {
                return false;
            }
            //Hide approved overlaps without status
            if ( overlap.Status == OverlapStatus.Undefined && overlap.Approved )
            {
                return false;
            }

            // Reached when the status filter is Undefined or matches the overlap's status, and the
            // overlap is not an approved one without status.
            return true;
        }

        
        public SettingsViewModel SettingsViewModel { get; }

        /// <summary>
        /// Set returns true only on a real change, and only a non-negative index then highlights
        /// that overlap on the map. Setting -1 clears the selection without a highlight.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (Set(ref _selectedIndex, value, nameof(SelectedIndex)) && value > -1)
                {
                    OnHighlightOverlapOnMap( _overlaps[ _selectedIndex ] );
                }
            }
        }

        /// <summary>
        /// Written by CreateInfoText, which also runs from the background filter pass.
        /// </summary>
        public string InfoText { get; private set; }


        /// <summary>
        /// Set raises the change notice that the bound row height follows.
        /// </summary>
        public GridLength SettingsViewHeight
        {
            get => _settingsViewHeight;
            set => Set( ref _settingsViewHeight, value );
        }
    }
}
