/*
 * Drives the area-of-interest panel. Depending on project events it shows either a "No Project
 * Loaded" message or the help text, and it mirrors the project manager's polygon list as item
 * models. A project-loaded event, like a list-changed event, rebuilds that list; both arrive
 * through a data event dispatcher. Each item's Delete, ShowOnMap and Highlighted events are wired
 * back here and turned into project manager calls. A lock guards the item collection across
 * rebuild, delete, unhighlight and the AnyROI check, and each AnyROI read also reports its result
 * through OnRoiAction.
 */
using Caliburn.Micro;
using SolviZa;
using DalveRix.DataEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iXProcess.Project;
using iXProcess.EventGroups;
using iXProcess.UiImageTree;
using System.Windows.Threading;

namespace iXProcess.UiInfo.UiRegionOfInterest
{
    internal class UiRoiInfoViewModel : PropertyChangedBase, IDataEventHandler, ITabViewModel
    {
        /// <summary>
        /// Receives the current AnyROI result on every read of that property.
        /// </summary>
        public Action<bool> OnRoiAction;
        private enum EventId
        {
            kProjectLoaded,
            kRoiListChanged
        }
        /// <summary>
        /// Guards RegionsOfInterest. Monitor locks are reentrant, so code holding this lock can
        /// raise the AnyROI change, whose getter may lock again on the same thread.
        /// </summary>
        private readonly object _regionsOfInterestLock = new();
        private string _info;
        private string _helpText;
        private bool _showInfo;
        private bool _showHelpText;

        private readonly ProjectManager _projectManager;
        private readonly ProjectEventGroup _projectEventGroup;
        private readonly DataEventDispatcher _dispatcher;

        public UiRoiInfoViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;

            RegionsOfInterest = new BindableCollection<RegionOfInterestViewModel>();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("While in \"Area\" Workflow Step use the polygon tool to draw a new Area of Interest");
            sb.AppendLine("- While drawing, hold Ctrl to delete a point");
            sb.AppendLine("- While not drawing, hold Ctrl to delete a polygon / area");
            sb.AppendLine("- Removing a Area of Interest can also be done from the list below");
            sb.AppendLine("- Sync Area of Interest and working set will include");
            sb.Append("  all the images that are in the AOI and exclude all the others");
            HelpText = sb.ToString();            

            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kProjectLoaded);
            _projectEventGroup.RegionsOfInterestListUpdated.Subscribe(_dispatcher, (int)EventId.kRoiListChanged);
            // Starts in the unloaded state so the panel shows the message until the first
            // project-loaded event arrives.
            OnProjectUnloaded();
        }

        public void OnVisible()
        {
        }

        public void OnInvisible()
        {
            // Leaving the tab clears every item's highlight and the map highlight, so nothing
            // stays highlighted while hidden.
            UnHighlightAll();
            _projectManager.HighlightRoiOnMap(null, false);
        }

        /// <summary>
        /// Marks every image in the full set included when it lies in an area of interest and
        /// excluded otherwise; the area list itself is not changed.
        /// </summary>
        public void OnSyncRoisAndWorkingSet()
        {
            foreach (var item in _projectManager.FullSet.Images.Values)
            {
                item.IncludedState = item.IsInROI ? FlightItem.IncludedType.Included : FlightItem.IncludedType.Excluded;
            }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kProjectLoaded:
                    // The same event signals both load and unload; the event group's current data
                    // tells which.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        OnProjectLoaded();
                    }
                    else
                    {
                        OnProjectUnloaded();
                    }
                    break;
                case EventId.kRoiListChanged:
                    UpdateRoiList();
                    break;
            }
        }

        private void OnProjectLoaded()
        {
            ShowInfo = false;
            ShowHelpText = true;

            UpdateRoiList();
        }

        private void OnProjectUnloaded()
        {
            Info = "No Project Loaded";
            ShowInfo = true;
            ShowHelpText = false;
        }

        private void UpdateRoiList()
        {
            // Clearing first unsubscribes the old item models, so a stale item cannot call back
            // into this model after the rebuild.
            ClearRoiList();

            lock (_regionsOfInterestLock)
            {
                // Iterates a snapshot copy of the project manager's polygons.
                foreach (GeoPolygon item in _projectManager.RegionsOfInterest.ToList())
                {
                    RegionOfInterestViewModel vm = new(item);
                    vm.Delete += OnRoiDeleted;
                    vm.ShowOnMap += OnRoiShowOnMap;
                    vm.Highlighted += OnRoiHighlighted;

                    RegionsOfInterest.Add(vm);
                }
                // Raising the change lets bound views read AnyROI again, which also pushes the new
                // result to OnRoiAction.
                NotifyOfPropertyChange(() => AnyROI);
            }
        }

        private void ClearRoiList()
        {
            lock (_regionsOfInterestLock)
            {
                foreach (RegionOfInterestViewModel item in RegionsOfInterest)
                {
                    UnsubscribeToRoiVm(item);
                }

                RegionsOfInterest.Clear();
            }
        }

        private void OnRoiDeleted(RegionOfInterestViewModel deletedRoi)
        {
            lock (_regionsOfInterestLock)
            {
                // The item is unhooked before it is removed, and its polygon is then removed from
                // the map too.
                UnsubscribeToRoiVm(deletedRoi);
                RegionsOfInterest.Remove(deletedRoi);
                _projectManager.RemoveRoiFromMap(deletedRoi.Polygon);
                NotifyOfPropertyChange(() => AnyROI);
            }
        }

        private void OnRoiShowOnMap(RegionOfInterestViewModel roi)
        {
            _projectManager.ShowRoiOnMap(roi.Polygon);
        }

        private void OnRoiHighlighted(RegionOfInterestViewModel roi)
        {
            // The item has already toggled IsHighlighted, and that value is kept here because
            // UnHighlightAll resets it. Example: A is highlighted and B is clicked, so B turns
            // true, all are cleared, then B alone is set true and shown on the map. Clicking B
            // again clears everything and unhighlights it on the map, so at most one item stays
            // highlighted.
            var highlighted = roi.IsHighlighted;

            UnHighlightAll();

            roi.Highlight = highlighted;
            roi.IsHighlighted = highlighted;
            _projectManager.HighlightRoiOnMap(roi.Polygon, highlighted);
        }

        private void UnHighlightAll()
        {
            lock (_regionsOfInterestLock)
            {
                foreach (RegionOfInterestViewModel item in RegionsOfInterest)
                {
                    item.Highlight = false;
                    item.IsHighlighted = false;
                }
            }
        }

        private void UnsubscribeToRoiVm(RegionOfInterestViewModel vm)
        {
            vm.Delete -= OnRoiDeleted;
            vm.ShowOnMap -= OnRoiShowOnMap;
            vm.Highlighted -= OnRoiHighlighted;
        }

        public BindableCollection<RegionOfInterestViewModel> RegionsOfInterest { get; private set; }

        public string Info
        {
            get => _info;
            set => Set(ref _info, value, nameof(Info));
        }

        public string HelpText
        {
            get => _helpText;
            set => Set(ref _helpText, value, nameof(HelpText));
        }

        public bool ShowInfo
        {
            get => _showInfo;
            set => Set(ref _showInfo, value, nameof(ShowInfo));
        }

        public bool ShowHelpText
        {
            get => _showHelpText;
            set => Set(ref _showHelpText, value, nameof(ShowHelpText));
        }
        

        public bool AnyROI
        {
            get
            {
                bool any;
                lock (_regionsOfInterestLock)
                {
                    any = RegionsOfInterest.Any();
                }

                OnRoiAction.Invoke(any);
                return any;
            }
        }
    }
}
