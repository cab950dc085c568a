/*
 * Backs the main window's menu bar. Most menu handlers only forward a MenuId, plus a string
 * argument where one is needed, to the single delegate given at construction, so the work behind a
 * menu choice happens elsewhere. Menu state comes from a project event group and a
 * UI-configuration event group. The constructor subscribes to each with an EventId as client id,
 * and HandleDataEvent maps that id back to property-change notices or to a rebuild of the
 * recent-projects, tag or workflow menus. The recent-projects submenu is built directly on
 * MainMenuView controls, so AttachView must supply the view before that submenu is rebuilt from a
 * non-empty list. Tag menus are exposed as TagObject collections for binding and are routed back
 * through OnSetTag.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using MenuItem = System.Windows.Controls.MenuItem;
using Logger = DalveRix.Logging.Logger;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalveRix.Diagnostics;
using System.Windows;

namespace iXProcess.UiMainWindow
{
    /// <summary>
    /// Acts both as a Caliburn view-aware view model and as the handler for data events delivered
    /// through its own DataEventDispatcher. Menu enablement properties are mostly computed on read
    /// from event-group data, so this class raises change notices when that data changes instead of
    /// storing copies.
    /// </summary>
    internal class MainMenuViewModel : PropertyChangedBase, IViewAware, IDataEventHandler
    {
        /// <summary>
        /// Identifies each request sent through the menu delegate. The values have no explicit
        /// numbers, so each one's integer follows declaration order. Most requests carry an empty
        /// string, but some carry an argument: kMenuRecentProject gets a file path, the tag
        /// requests get the tag text, kGoToWindow gets a window title, the line-order requests get
        /// "True" or "False", and kMenuTest2 gets a number as text.
        /// </summary>
        public enum MenuId
        {
            kMenuExit,

            kMenuCreateProject,
            kMenuOpenProject,
            kMenuRecentProject,
            kMenuCloseProject,
            kMenuSaveProject,
            kMenuSaveAsProject,

            kMenuFindIIQFilesStart,
            kMenuRecalculateFootprints,
            kMenuFindIIQFilesStop,
            kMenuMoveUnusedIIQFilesStart,
            kMenuOpenGainMapWindow,
            kMenuCreateImageIdLogs,
            kMenuCreateListOfSelecteImages2,
            kMenuAnalyzeFlightPlan,
            kMenuRefreshWorkingSet,
            kMenuCalculateOverlap,
            kMenuCheckImages,
            kMenuOpenSelectedImage,
            kMenuOpenLineInfoWindow,
            kMenuOpenImageWindow,
            kMenuOpenWizardWindow,
            kMenuOpenActivityWindow,
            kMenuOpenImageAnalysisWindow,
            kMenuDiskManagement,
            kMenuCloseWindows,
            kGoToWindow,

            kMenuIncludeAll,
            kMenuExcludeAll,
            kMenuIncludeSelected,
            kMenuExcludeSelected,
            kMenuIncludeInsideROI,
            kMenuExcludeOutsideROI,
            kMenuExcludeBad,
            kMenuClearDuplicates,
            kMenuClearPositionApprovals,
            kMenuSelectNone,
            kMenuSelectAll,
            kMenuSelectBad,
            kMenuSelectTag,
            kMenuSelectNotTag,
            kMenuExcludeTag,
            kMenuExcludeNotTag,

            kMenuClearTags,
            kMenuClearTagsFromAll,
            kMenuSetTag,
            kMenuClearTag,

            kMenuSettings,

            kMenuHelp,
            kMenuAbout,
            kMenuLicense,

            kMenuDebug1,
            kMenuDebug2,

            kMenuProperties,

            kMenuGoToTabReflyTab,
            kMenuCreateListOfSelecteImages,

            kCreateNewThumbnails,
            kStopNewThumbnails,

            kOrderImage,
            kOrderLineFront,
            kOrderLineBack,
            kOrderAllLines,
            kMenuAddWithTag,

            kAutoTestProcessing,

            kTestPerformance,
            kTestPerformance1Percent,
            kTestColorBalancing,
            kCreateMapScreenShot,
            kCreateMapScreenShotAndOpenExplorer,


            kMenuTest1,
            kMenuTest2,
            kResetZoom,
            kResetRotation,
            kEditMaps,

            kMenuExcludeSelectedPoint,
            kMenuIncludeSelectedPoint,
            kMenuProjectLog
        }

        /// <summary>
        /// Client ids handed to each subscription and switched on in HandleDataEvent. The implicit
        /// numbering keeps every id distinct, which the switch depends on to tell the sources
        /// apart.
        /// </summary>
        private enum EventId
        {
            kProjectLoadedEvent,
            kProjectRecentListEvent,
            kProjectStoredInFileEvent,
            kTagListEvent,
            kWorkflowStepEvent,
            kIsImagesLoaded,
            kThumbnailGenerationEvent,
            kEnableMoveUpDownEvent
        }

        /// <summary>
        /// Filled by SetUpOpenWindows with one entry for each other titled window; IsWindowsOpen is
        /// derived from its count.
        /// </summary>
        private ObservableCollection<WindowsObjects> _windows = new();

        /// <summary>
        /// Title of the main window, used to leave that window out of the open-windows list.
        /// </summary>
        private string _windowTitle;
        /// <summary>
        /// Passed to every subscription in the constructor, so all event groups report back through
        /// the single HandleDataEvent method.
        /// </summary>
        private DataEventDispatcher _dispatcher;
        /// <summary>
        /// Receives every menu request as a MenuId plus a string argument; it is set once here and
        /// never replaced.
        /// </summary>
        private readonly Action<MenuId, string> _menuDelegate;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
        /// <summary>
        /// Null until AttachView runs, or if the attached view is not a MainMenuView, because the
        /// assignment uses an "as" cast.
        /// </summary>
        private MainMenuView _view;
        /// <summary>
        /// Stays null until SetupDynamicMenus runs with a non-empty recent list.
        /// IsRecentProjectsEnabled treats null as disabled, and ClearRecent reads it without a null
        /// check.
        /// </summary>
        private MenuItem _recentProjectsMenu;
        private bool _enableWorkingSetMenu;
        private bool _enableAllWorkingSetMenu;
        private bool _isColorBalancingStep;

        /// <summary>
        /// Starts true, so the start item is enabled and the derived stop item is disabled before
        /// any search.
        /// </summary>
        private bool _enableSearchForIIQFilesStartMenu = true;
        private bool _enableMoveUnusedIIQFilesStartMenu = true;

        #region Tags

        /// <summary>
        /// One collection per tag action. SetupTagMenus clears and refills all seven from the same
        /// tag list, so each has one entry per tag, in the same order.
        /// </summary>
        private ObservableCollection<TagObject> _setTags = new();
        private ObservableCollection<TagObject> _clearTags = new();
        private ObservableCollection<TagObject> _selectWithTags = new();
        private ObservableCollection<TagObject> _selectWithoutTags = new();
        private ObservableCollection<TagObject> _excludeWithTags = new();
        private ObservableCollection<TagObject> _excludeWithoutTags = new();
        private ObservableCollection<TagObject> _addWithTags = new();


        #endregion

        public ObservableCollection<WindowsObjects> Windows
        {
            get => _windows;
            set => _windows = value;
        }

        public ObservableCollection<TagObject> ClearTags
        {
            get => _clearTags;
            set => _clearTags = value;
        }

        public ObservableCollection<TagObject> SetTags
        {
            get => _setTags;
            set => _setTags = value;
        }

        public ObservableCollection<TagObject> SelectWithTags
        {
            get => _selectWithTags;
            set => _selectWithTags = value;
        }

        public ObservableCollection<TagObject> SelectWithoutTags
        {
            get => _selectWithoutTags;
            set => _selectWithoutTags = value;
        }

        public ObservableCollection<TagObject> ExcludeWithTags
        {
            get => _excludeWithTags;
            set => _excludeWithTags = value;
        }

        public ObservableCollection<TagObject> ExcludeWithoutTags
        {
            get => _excludeWithoutTags;
            set => _excludeWithoutTags = value;
        }

        public ObservableCollection<TagObject> AddWithTags
        {
            get => _addWithTags;
            set => _addWithTags = value;
        }

        /// <summary>
        /// Subscribes to the event groups before the property values are read, so later changes
        /// reach HandleDataEvent. The debug, image and gain-map flags are read only once, here, and
        /// their get-only properties never change afterwards.
        /// </summary>
        public MainMenuViewModel(Action<MenuId, string> menuDelegate, ProgramOptions programOptions,
            ProjectEventGroup projectEventGroup, MapEventGroup mapEventGroup,
            UiConfigurationEventGroup uiConfigurationEventGroup, string windowTitle, bool licenseToProcess)
        {
            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _menuDelegate = menuDelegate;
            // The dispatcher is created on whichever thread constructs this view model, taken from
            // Dispatcher.CurrentDispatcher, at Normal priority.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int) EventId.kProjectLoadedEvent);
            _projectEventGroup.IsProjectStoredInFile.Subscribe(_dispatcher, (int) EventId.kProjectStoredInFileEvent);
            _projectEventGroup.RecentProjects.Subscribe(_dispatcher, (int) EventId.kProjectRecentListEvent);
            _projectEventGroup.WorkflowStep.Subscribe(_dispatcher, (int) EventId.kWorkflowStepEvent);
            _projectEventGroup.IsImagesLoadedOnMap.Subscribe(_dispatcher, (int) EventId.kIsImagesLoaded);
            _projectEventGroup.ThumbnailProcessingState.Subscribe(_dispatcher, (int) EventId.kThumbnailGenerationEvent);
            // ShowAllImagesOfSameColorTypeOnMap drives IsMoveUpDownEnabled, which is its inverse.
            _projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Subscribe(_dispatcher,
                (int) EventId.kEnableMoveUpDownEvent);

            _uiConfigurationEventGroup.TagList.Subscribe(_dispatcher, (int) EventId.kTagListEvent);

            _windowTitle = windowTitle;
            // Read once here, with no subscription, so the debug menu keeps the setting it had at
            // construction.
            EnableDebugMenu = _uiConfigurationEventGroup.IsDebugMode.Data;
            EnableImageMenu = licenseToProcess;
            EnableGainMapMenu = programOptions.EnableGainMaps;
        }

        /// <summary>
        /// Turns each event into UI updates by client id. Property notices cause bindings to
        /// re-read the computed properties, which pull fresh values from the event groups. Ids with
        /// no case are ignored.
        /// </summary>
        void IDataEventHandler.HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                // Both events share one case because IsSaveEnabled reads both flags.
                // IsRecentProjectsEnabled also depends on IsProjectOpen, so it must be refreshed
                // whenever the loaded state changes.
                case (int) EventId.kProjectLoadedEvent:
                case (int) EventId.kProjectStoredInFileEvent:
                    NotifyOfPropertyChange(nameof(IsProjectOpen));
                    NotifyOfPropertyChange(nameof(IsRecentProjectsEnabled));
                    NotifyOfPropertyChange(nameof(IsSaveEnabled));
                    NotifyOfPropertyChange(nameof(IsImagesLoaded));
                    break;

                case (int) EventId.kProjectRecentListEvent:
                    // Rebuilding reads _view, so this depends on AttachView having supplied the
                    // view whenever the new list is non-empty.
                    SetupDynamicMenus();
                    break;

                case (int) EventId.kTagListEvent:
                    SetupTagMenus();
                    break;

                case (int) EventId.kWorkflowStepEvent:
                    SetupWorkflowMenus();
                    break;

                case (int) EventId.kIsImagesLoaded:
                    NotifyOfPropertyChange(nameof(IsImagesLoaded));
                    break;

                case (int) EventId.kThumbnailGenerationEvent:
                    NotifyOfPropertyChange(() => IsCreatingPreview);
                    break;

                case (int) EventId.kEnableMoveUpDownEvent:
                    NotifyOfPropertyChange(() => IsMoveUpDownEnabled);
                    break;
            }
        }


        /// <summary>
        /// Stores the view first and then builds the menus, because SetupDynamicMenus takes the
        /// recent-projects submenu and its template from the view. ViewAttached is raised with null
        /// arguments and before the menus are filled.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _view = view as MainMenuView;
            ViewAttached?.Invoke(this, null);
            SetupDynamicMenus();
            SetupTagMenus();
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// Rebuilds the recent-projects submenu from RecentProjects.Data. When that list is empty,
        /// nothing in the submenu is touched and only IsRecentProjectsEnabled is re-notified;
        /// ClearSelected sends that case to ClearRecent instead.
        /// </summary>
        private void SetupDynamicMenus()
        {
            // A new list is made here, so the reversal below does not affect the event group's
            // data.
            List<string> menu = new List<string>(_projectEventGroup.RecentProjects.Data);
            if (menu.Count > 0)
            {
                // A copy of the list is reversed before the items are built, so the last entry in
                // RecentProjects.Data is listed first and the stored order stays as it is.
                menu.Reverse();
                // The submenu is cached so that ClearRecent and IsRecentProjectsEnabled can reach
                // it without going back to the view.
                _recentProjectsMenu = _view.RecentProjects;
                MenuItem itemTemplate = _view.RecentProjectTemplate;
                _recentProjectsMenu.Items.Clear();
                // The template is put back as the first item after clearing and is collapsed at
                // the end. It therefore always counts among the items while staying out of sight,
                // which is why IsRecentProjectsEnabled sees a count above zero after any non-empty
                // rebuild.
                _recentProjectsMenu.Items.Add(itemTemplate);
                foreach (string path in menu)
                {
                    // A failure for one path is logged, and the loop continues with the next path,
                    // so one bad entry does not stop the rest of the list from being built.
                    try
                    {
                        string fileNamePart = Path.GetFileName(path);
                        if (fileNamePart.Contains('_'))
                        {
                            // WPF menu headers treat a single underscore as an access-key marker.
                            // Doubling it shows a literal underscore: for example, "site_a.proj"
                            // becomes "site__a.proj" and is displayed as "site_a.proj".
                            fileNamePart = fileNamePart.Replace("_", "__");
                        }

                        MenuItem item = new MenuItem();
                        item.Header = fileNamePart;
                        item.Style = itemTemplate.Style;
                        // The full path travels in Tag for OnMenuOpenRecent, while the header
                        // holds only the escaped file name.
                        item.Tag = path;
                        item.ToolTip = path;
                        item.Click += OnMenuOpenRecent;
                        _recentProjectsMenu.Items.Add(item);
                        // Missing files still get an entry but it is disabled. The check happens
                        // on each rebuild, not when the item is clicked.
                        item.IsEnabled = File.Exists(path);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Error in dynamic menu with item " + path + ". " + e.Message);
                    }
                }

                itemTemplate.Visibility = Visibility.Collapsed;
            }

            NotifyOfPropertyChange(nameof(IsRecentProjectsEnabled));
        }

        /// <summary>
        /// Maps the current workflow step to the three menu flags: outside-ROI elimination enables
        /// both working-set menus, duplicate elimination enables only the working-set menu, colour
        /// balancing sets only IsColorBalancingStep, and any other step clears all three. Every
        /// branch assigns all three flags, so no value survives from an earlier step.
        /// </summary>
        private void SetupWorkflowMenus()
        {
            switch (_projectEventGroup.WorkflowStep.Data)
            {
                case WorkflowStepType.EliminatingOutsideROI:
                    EnableAllWorkingSetMenu = true;
                    EnableWorkingSetMenu = true;
                    IsColorBalancingStep = false;
                    break;

                case WorkflowStepType.EliminatingDuplicates:
                    EnableAllWorkingSetMenu = false;
                    EnableWorkingSetMenu = true;
                    IsColorBalancingStep = false;
                    break;

                case WorkflowStepType.ColorBalancing:
                    EnableAllWorkingSetMenu = false;
                    EnableWorkingSetMenu = false;
                    IsColorBalancingStep = true;
                    break;

                default:
                    EnableAllWorkingSetMenu = false;
                    EnableWorkingSetMenu = false;
                    IsColorBalancingStep = false;
                    break;
            }
        }

        /// <summary>
        /// Empties both the submenu, template included, and the stored recent list. With zero items
        /// left, IsRecentProjectsEnabled reports false. It needs _recentProjectsMenu to have been
        /// set by an earlier non-empty rebuild.
        /// </summary>
        public void ClearRecent()
        {
            _recentProjectsMenu.Items.Clear();
            _projectEventGroup.RecentProjects.Data = new List<string>();
            NotifyOfPropertyChange(nameof(IsRecentProjectsEnabled));
        }


        /// <summary>
        /// Rebuilds the submenu when recent entries remain, otherwise clears it, since a rebuild
        /// from an empty list would leave the old items in place.
        /// </summary>
        public void ClearSelected()
        {
            if (_projectEventGroup.RecentProjects.Data.Count > 0)
            {
                SetupDynamicMenus();
            }
            else
            {
                ClearRecent();
            }
        }

        /// <summary>
        /// Called from OnClick, so the list is rebuilt from the windows open at the moment of the
        /// click instead of being kept up to date.
        /// </summary>
        public void SetUpOpenWindows()
        {
            Windows.Clear();

            foreach (Window window in Application.Current.Windows)
            {
                // Windows with an empty title and the main window are skipped, so the list holds
                // only the other titled windows.
                if (window.Title != "" && window.Title != _windowTitle)
                {
                    Windows.Add(new WindowsObjects
                    {
                        Title = window.Title, ToolTip = @$"Go to {window.Title} Window"
                    });
                }
            }

            NotifyOfPropertyChange(nameof(IsWindowsOpen));
        }

        /// <summary>
        /// Rebuilds all seven tag collections from TagList.Data. Shortcut labels use the tag's
        /// 1-based position with a different modifier per action: with tags ["A", "B"], setting
        /// gets "1" and "2", clearing gets "Shift+1" and "Shift+2", selecting with a tag gets
        /// "Ctrl+1" and "Ctrl+2", and selecting without a tag gets "Ctrl+Shift+1" and
        /// "Ctrl+Shift+2". The exclude and add entries have no Key.
        /// </summary>
        public void SetupTagMenus()
        {
            // Clearing first keeps each collection at exactly one entry per tag on every rebuild,
            // instead of adding to the old entries.
            SetTags.Clear();
            ClearTags.Clear();
            SelectWithTags.Clear();
            SelectWithoutTags.Clear();
            ExcludeWithTags.Clear();
            ExcludeWithoutTags.Clear();
            AddWithTags.Clear();

            List<string> tagList = _uiConfigurationEventGroup.TagList.Data;

            int counter = 1;
            foreach (string tag in tagList)
            {
                SetTags.Add(new TagObject
                {
                    Title = $"Set Tag '{tag}'", ToolTip = $"Set tag '{tag}' on all selected images", Tag = tag,
                    Type = TagObject.MenuType.SetTag, Key = $"{counter}"
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                ClearTags.Add(new TagObject
                {
                    Title = $"Clear Tag '{tag}'", ToolTip = $"Clear tag '{tag}' on all selected images", Tag = tag,
                    Type = TagObject.MenuType.ClearTag, Key = $"Shift+{counter}"
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                SelectWithTags.Add(new TagObject
                {
                    Title = $"Select Images With Tag '{tag}'", ToolTip = $"Add images with tag '{tag}' to selection",
                    Tag = tag, Type = TagObject.MenuType.SelectTag, Key = $"Ctrl+{counter}"
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                SelectWithoutTags.Add(new TagObject
                {
                    Title = $"Select Images Without Tag '{tag}'", ToolTip = $"Add images without tag '{tag}' to selection",
                    Tag = tag, Type = TagObject.MenuType.SelectNotTag, Key = $"Ctrl+Shift+{counter}"
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                ExcludeWithTags.Add(new TagObject
                {
                    Title = $"Exclude Images With Tag '{tag}'", ToolTip = $"Exclude images for all cameras with tag '{tag}'",
                    Tag = tag, Type = TagObject.MenuType.ExcludeTag
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                ExcludeWithoutTags.Add(new TagObject
                {
                    Title = $"Exclude Images Without Tag '{tag}'", ToolTip = $"Exclude images for all cameras without tag '{tag}' to selection",
                    Tag = tag, Type = TagObject.MenuType.ExcludeNotTag
                });
                counter++;
            }

            counter = 1;
            foreach (string tag in tagList)
            {
                AddWithTags.Add(new TagObject
                {
                    Title = $"Add Images With Tag '{tag}'", ToolTip = $"Add images with tag '{tag}' to color balancing",
                    Tag = tag, Type = TagObject.MenuType.AddTag
                });
                counter++;
            }

            // The notices are raised even though the same collection objects were changed in
            // place, so bindings read each collection again.
            NotifyOfPropertyChange(nameof(SetTags));
            NotifyOfPropertyChange(nameof(ClearTags));
            NotifyOfPropertyChange(nameof(SelectWithTags));
            NotifyOfPropertyChange(nameof(SelectWithoutTags));
            NotifyOfPropertyChange(nameof(ExcludeWithTags));
            NotifyOfPropertyChange(nameof(ExcludeWithoutTags));
            NotifyOfPropertyChange(nameof(AddWithTags));
        }

        /// <summary>
        /// Like the other parameterless handlers below, this only forwards its MenuId with an empty
        /// argument. The delegate decides what happens.
        /// </summary>
        public void OnMenuItemExit()
        {
            _menuDelegate.Invoke(MenuId.kMenuExit, "");
        }

        /// <summary>
        /// Only writes a log line and sends nothing to the delegate.
        /// </summary>
        public void OnMenuItemClose()
        {
            Logger.LogInformation("MenuItem_Close");
        }

        public void OnMenuItemCreateProject()
        {
            _menuDelegate.Invoke(MenuId.kMenuCreateProject, "");
        }

        public void OnMenuItemOpenProject()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenProject, "");
        }

        public void OnMenuItemCloseProject()
        {
            _menuDelegate.Invoke(MenuId.kMenuCloseProject, "");
        }

        public void OnMenuItemSaveProject()
        {
            _menuDelegate.Invoke(MenuId.kMenuSaveProject, "");
        }

        public void OnMenuItemSaveAsProject()
        {
            _menuDelegate.Invoke(MenuId.kMenuSaveAsProject, "");
        }

        /// <summary>
        /// Reads the path stored in Tag by SetupDynamicMenus. The log line uses the header, so it
        /// shows the escaped name with doubled underscores.
        /// </summary>
        private void OnMenuOpenRecent(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem item)
            {
                _menuDelegate.Invoke(MenuId.kMenuRecentProject, item.Tag.ToString());
                Logger.LogInformation($"Open recent {item.Header}");
            }
        }

        /// <summary>
        /// Sends the same request as a click on a recent item, for callers that already have the
        /// path.
        /// </summary>
        public void OpenRecentProject(string path)
        {
            _menuDelegate.Invoke(MenuId.kMenuRecentProject, path);
        }

        public void OnMenuItemRecalculateFootprints()
        {
            _menuDelegate.Invoke(MenuId.kMenuRecalculateFootprints, "");
        }

        public void OnMenuItemFindIIQFilesStart()
        {
            _menuDelegate.Invoke(MenuId.kMenuFindIIQFilesStart, "");
        }

        public void OnMenuItemFindIIQFilesStop()
        {
            _menuDelegate.Invoke(MenuId.kMenuFindIIQFilesStop, "");
        }

        public void OnMenuItemMoveUnusedIIQFiles()
        {
            _menuDelegate.Invoke(MenuId.kMenuMoveUnusedIIQFilesStart, "");
        }

        public void OnOpenGainMapWindow()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenGainMapWindow, "");
        }
        
        public void OnMenuItemImageIdLogs()
        {
            _menuDelegate.Invoke(MenuId.kMenuCreateImageIdLogs, "");
        }
        public void OnMenuItemListOfImages()
        {
            _menuDelegate.Invoke(MenuId.kMenuCreateListOfSelecteImages2, "");
        }
        public void OnMenuItemAnalyzeFlightPlan()
        {
            _menuDelegate.Invoke(MenuId.kMenuAnalyzeFlightPlan, "");
        }

        public void OnMenuItemRefreshWorkingSet()
        {
            _menuDelegate.Invoke(MenuId.kMenuRefreshWorkingSet, "");
        }

        public void OnMenuItemCalculateOverlap()
        {
            _menuDelegate.Invoke(MenuId.kMenuCalculateOverlap, "");
        }

        public void OnMenuItemDiskManagement()
        {
            _menuDelegate.Invoke(MenuId.kMenuDiskManagement, "");
        }

        public void OnMenuItemProperties()
        {
            _menuDelegate.Invoke(MenuId.kMenuProperties, "");
        }

        public void OnMenuItemProjectLog()
        {
            _menuDelegate.Invoke(MenuId.kMenuProjectLog, "");
        }

        public void OnMenuItemCheckImages()
        {
            _menuDelegate.Invoke(MenuId.kMenuCheckImages, "");
        }

        public void OnMenuItemOpenSelectedImage()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenSelectedImage, "");
        }

        public void OnMenuItemIncludeAll()
        {
            _menuDelegate.Invoke(MenuId.kMenuIncludeAll, "");
        }

        public void OnMenuItemExcludeAll()
        {
            _menuDelegate.Invoke(MenuId.kMenuExcludeAll, "");
        }

        public void OnMenuItemIncludeSelected()
        {
            _menuDelegate.Invoke(MenuId.kMenuIncludeSelected, "");
        }

        public void OnMenuItemExcludeSelected()
        {
            _menuDelegate.Invoke(MenuId.kMenuExcludeSelected, "");
        }
        public void OnMenuItemIncludeSelectedPoint()
        {
            _menuDelegate.Invoke(MenuId.kMenuIncludeSelectedPoint, "");
        }

        public void OnMenuItemExcludeSelectedPoint()
        {
            _menuDelegate.Invoke(MenuId.kMenuExcludeSelectedPoint, "");
        }


        public void OnMenuItemIncludeInsideROI()
        {
            _menuDelegate.Invoke(MenuId.kMenuIncludeInsideROI, "");
        }

        public void OnMenuItemExcludeOutsideROI()
        {
            _menuDelegate.Invoke(MenuId.kMenuExcludeOutsideROI, "");
        }

        public void OnMenuItemExcludeBad()
        {
            _menuDelegate.Invoke(MenuId.kMenuExcludeBad, "");
        }

        public void OnMenuItemSelectNone()
        {
            _menuDelegate.Invoke(MenuId.kMenuSelectNone, "");
        }

        public void OnMenuItemSelectAll()
        {
            _menuDelegate.Invoke(MenuId.kMenuSelectAll, "");
        }

        public void OnMenuItemSelectBad()
        {
            _menuDelegate.Invoke(MenuId.kMenuSelectBad, "");
        }

        public void OnMenuItemClearDuplicates()
        {
            _menuDelegate.Invoke(MenuId.kMenuClearDuplicates, "");
        }

        public void OnMenuItemClearPositionApprovals()
        {
            _menuDelegate.Invoke(MenuId.kMenuClearPositionApprovals, "");
        }

        public void OnMenuItemClearTags()
        {
            _menuDelegate.Invoke(MenuId.kMenuClearTags, "");
        }

        public void OnMenuItemClearTagsFromAll()
        {
            _menuDelegate.Invoke(MenuId.kMenuClearTagsFromAll, "");
        }

        /// <summary>
        /// Reads the tag text from the MenuItem's Tag property, unlike OnSetTag, which reads it
        /// from a bound TagObject.
        /// </summary>
        private void OnMenuClearTag(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem item)
            {
                _menuDelegate.Invoke(MenuId.kMenuClearTag, item.Tag.ToString());
            }
        }

        private void OnMenuSetTag(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem item)
            {
                _menuDelegate.Invoke(MenuId.kMenuSetTag, item.Tag.ToString());
            }
        }

        public void OnMenuItemSettings()
        {
            _menuDelegate.Invoke(MenuId.kMenuSettings, "");
        }

        public void OnMenuItemOpenLineInfoWindow()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenLineInfoWindow, "");
        }

        public void OnMenuItemOpenImageWindow()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenImageWindow, "");
        }

        public void OnMenuItemOpenWizardWindow()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenWizardWindow, "");
        }

        public void OnMenuItemOpenActivityWindow()
        {
            _menuDelegate.Invoke(MenuId.kMenuOpenActivityWindow, "");
        }

        public void OnMenuItemDebug1()
        {
            _menuDelegate.Invoke(MenuId.kMenuDebug1, "");
        }

        public void OnMenuItemDebug2()
        {
            _menuDelegate.Invoke(MenuId.kMenuDebug2, "");
        }

        public void OnMenuItemCreateListOfSelecteImages()
        {
            _menuDelegate.Invoke(MenuId.kMenuCreateListOfSelecteImages, "");
        }

        // WINDOWS
        public void OnClick(object sender, RoutedEventArgs e)
        {
            SetUpOpenWindows();
        }

        /// <summary>
        /// Sends kMenuCloseWindows only when the routed event comes from a MenuItem.
        /// </summary>
        public void OnMenuCloseWindows(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem)
            {
                _menuDelegate.Invoke(MenuId.kMenuCloseWindows, "");
                Logger.LogInformation("Close windows");
            }
        }

        /// <summary>
        /// Marks the routed event as handled so it stops bubbling to parent elements. The window is
        /// identified only by the clicked item's header text, which SetUpOpenWindows filled from
        /// the window title.
        /// </summary>
        public void OnGoToWindow(ActionExecutionContext context)
        {
            if (context.EventArgs is RoutedEventArgs eventArgs)
            {
                eventArgs.Handled = true;
            }

            if (context.Source is MenuItem item)
            {
                _menuDelegate.Invoke(MenuId.kGoToWindow, item.Header.ToString());
                Logger.LogInformation($"Go to window {item.Header}");
            }
        }


        /// <summary>
        /// Works out the action from the TagObject bound as the clicked item's DataContext, using
        /// the Type set in SetupTagMenus, and sends the tag text with the matching MenuId. A menu
        /// type with no case here sends nothing.
        /// </summary>
        public void OnSetTag(ActionExecutionContext context)
        {
            if (context.EventArgs is RoutedEventArgs eventArgs)
            {
                eventArgs.Handled = true;
            }

            if (context.Source is MenuItem item)
            {
                if (item.DataContext is TagObject tagObject)
                {
                    switch (tagObject.Type)
                    {
                        case TagObject.MenuType.ClearTag:
                            _menuDelegate.Invoke(MenuId.kMenuClearTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.SetTag:
                            _menuDelegate.Invoke(MenuId.kMenuSetTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.SelectTag:
                            _menuDelegate.Invoke(MenuId.kMenuSelectTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.SelectNotTag:
                            _menuDelegate.Invoke(MenuId.kMenuSelectNotTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.ExcludeTag:
                            _menuDelegate.Invoke(MenuId.kMenuExcludeTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.ExcludeNotTag:
                            _menuDelegate.Invoke(MenuId.kMenuExcludeNotTag, tagObject.Tag);
                            break;

                        case TagObject.MenuType.AddTag:
                            // AddTag maps to kMenuAddWithTag, the only case whose MenuId name does
                            // not follow the TagObject type name.
                            _menuDelegate.Invoke(MenuId.kMenuAddWithTag, tagObject.Tag);
                            break;
                    }
                }
            }
        }

        public void OnMenuHelp()
        {
            _menuDelegate.Invoke(MenuId.kMenuHelp, "");
        }

        public void OnMenuAbout()
        {
            _menuDelegate.Invoke(MenuId.kMenuAbout, "");
        }

        public void OnMenuLicense()
        {
            _menuDelegate.Invoke(MenuId.kMenuLicense, "");
        }

        /// <summary>
        /// Exports the logs directly instead of going through the delegate. The cast requires
        /// Application.Current to be the App class and throws otherwise.
        /// </summary>
        public void OnDiagnosticsLogs()
        {
            var app = (App)Application.Current;
            DiagnosticLogsExport.ExportLogs(app.DebugLogFolder, app.ConfigFolder, app.Diagnostics);
        }

        public bool IsWindowsOpen => Windows.Count > 0;

        public bool IsProjectOpen => _projectEventGroup.IsProjectLoaded.Data;

        public bool IsImagesLoaded => _projectEventGroup.IsImagesLoadedOnMap.Data;

        /// <summary>
        /// Save is enabled only when a project is loaded and is already stored in a file. Both
        /// flags notify through the same HandleDataEvent case.
        /// </summary>
        public bool IsSaveEnabled => _projectEventGroup.IsProjectStoredInFile.Data && _projectEventGroup.IsProjectLoaded.Data;

        /// <summary>
        /// True only when the submenu exists, has at least one item and no project is open. After
        /// ClearRecent the count is zero, so it stays false until a non-empty rebuild.
        /// </summary>
        public bool IsRecentProjectsEnabled
        {
            get
            {
                if (_recentProjectsMenu == null)
                {
                    return false;
                }

                if (_recentProjectsMenu.Items.Count > 0 && IsProjectOpen == false)
                {
                    return true;
                }

                return false;
            }
        }

        public bool EnableDebugMenu { get; }

        public bool EnableImageMenu { get; }

        public bool EnableWorkingSetMenu
        {
            get => _enableWorkingSetMenu;
            set => Set(ref _enableWorkingSetMenu, value);
        }

        public bool IsColorBalancingStep
        {
            get => _isColorBalancingStep;
            set => Set(ref _isColorBalancingStep, value);
        }

        public bool EnableAllWorkingSetMenu
        {
            get => _enableAllWorkingSetMenu;
            set => Set(ref _enableAllWorkingSetMenu, value);
        }

        /// <summary>
        /// The stop item is the inverse of this flag, so its notice is raised here too: setting
        /// true disables stop, and setting false enables it.
        /// </summary>
        public bool EnableSearchForIIQFilesStartMenu
        {
            get => _enableSearchForIIQFilesStartMenu;
            set
            {
                Set(ref _enableSearchForIIQFilesStartMenu, value);
                NotifyOfPropertyChange(nameof(EnableSearchForIIQFilesStopMenu));
            }
        }

        public bool EnableSearchForIIQFilesStopMenu => !_enableSearchForIIQFilesStartMenu;

        /// <summary>
        /// Backed by a field set only at declaration, so this reports true unless that field is
        /// changed.
        /// </summary>
        public bool EnableMoveUnusedIIQFilesStartMenu => _enableMoveUnusedIIQFilesStartMenu;

        private bool _isROIEnabled = true;

        /// <summary>
        /// The stored value is ANDed with EnableAllWorkingSetMenu at the moment of assignment. For
        /// example, assigning true while only duplicate elimination is active stores false. It is
        /// not recomputed when the workflow flags change later.
        /// </summary>
        public bool IsROIEnabled
        {
            get => _isROIEnabled;
            set
            {
                _isROIEnabled = (value && EnableAllWorkingSetMenu);
                NotifyOfPropertyChange(() => IsROIEnabled);
            }
        }

        public bool EnableGainMapMenu { get; }

        /// <summary>
        /// True only while the thumbnail generator state is Running. Every other state reads as
        /// false.
        /// </summary>
        public bool IsCreatingPreview => _projectEventGroup.ThumbnailProcessingState.Data == ThumbnailBatchEngine.ThumbnailGeneratorState.Running;

        public bool IsMoveUpDownEnabled => !_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data;

        public void OnOrderImage(string order)
        {
            _menuDelegate.Invoke(MenuId.kOrderImage, order);
        }

        /// <summary>
        /// The flag is sent as bool.ToString text, "True" or "False", so the receiver must parse
        /// that form.
        /// </summary>
        public void OnOrderLineFront(bool ascending)
        {
            _menuDelegate.Invoke(MenuId.kOrderLineFront, ascending.ToString());
        }

        public void OnOrderLineBack(bool ascending)
        {
            _menuDelegate.Invoke(MenuId.kOrderLineBack, ascending.ToString());
        }

        public void OnOrderAllLines(bool ascending)
        {
            _menuDelegate.Invoke(MenuId.kOrderAllLines, ascending.ToString());
        }

        public void OnCreateNewThumbnails()
        {
            _menuDelegate.Invoke(MenuId.kCreateNewThumbnails, "");
        }

        public void OnStopNewThumbnails()
        {
            _menuDelegate.Invoke(MenuId.kStopNewThumbnails, "");
        }

        public void OnResetZoom()
        {
            _menuDelegate.Invoke(MenuId.kResetZoom, "");
        }

        public void OnResetRotation()
        {
            _menuDelegate.Invoke(MenuId.kResetRotation, "");
        }

        public void OnEditMaps()
        {
            _menuDelegate.Invoke(MenuId.kEditMaps, "");
        }

        public void OnMenuTestProcessing()
        {
            _menuDelegate.Invoke(MenuId.kAutoTestProcessing, "");
        }

        public void OnMenuTestPerformance()
        {
            _menuDelegate.Invoke(MenuId.kTestPerformance, "");
        }

        public void OnMenuTestPerformance1Percent()
        {
            _menuDelegate.Invoke(MenuId.kTestPerformance1Percent, "");
        }

        public void OnMenuTestColorBalancing()
        {
            _menuDelegate.Invoke(MenuId.kTestColorBalancing, "");
        }

        public void OnMenuCreateMapScreenShot()
        {
            _menuDelegate.Invoke(MenuId.kCreateMapScreenShot, "");
        }

        public void OnMenuCreateMapScreenShotAndOpenExplorer()
        {
            _menuDelegate.Invoke(MenuId.kCreateMapScreenShotAndOpenExplorer, "");
        }


        public void OnMenuTest1()
        {
            _menuDelegate.Invoke(MenuId.kMenuTest1, "");
        }

        /// <summary>
        /// The number is sent as its decimal string form.
        /// </summary>
        public void OnMenuTest2(int test)
        {
            _menuDelegate.Invoke(MenuId.kMenuTest2, test.ToString());
        }
    }
}
