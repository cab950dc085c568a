/*
 * Shows the recent-projects list held by the project event group as checkable items, in reverse of
 * the stored order. The user can clear all entries or only the checked ones. The view model
 * subscribes to the list through a dispatcher-bound handler, and each change notification rebuilds
 * the items. Both clear actions also rebuild the list directly after changing it.
 */
using System.Collections.Generic;

using Caliburn.Micro;

using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMainWindow;

using DalveRix.DataEvents;

using P1WindowsFoundation.Window;

using System.Windows.Threading;

namespace iXProcess.UiSettings.GlobalSettings
{
    class RecentProjectsViewModel : ClosableViewModel, IDataEventHandler
    {
        DataEventDispatcher _dataEventDispatcher;
        MainMenuViewModel _menu;
        ProjectEventGroup _projectEventGroup;


        private enum EventId
        {
            kProjectRecentListEvent
        }


        BindableCollection<RecentProjectItem> _recentProjects = new BindableCollection<RecentProjectItem>();


        public RecentProjectsViewModel(MainMenuViewModel menu, ProjectEventGroup projectEventGroup) : base("Close")
        {
            _menu = menu;
            _projectEventGroup = projectEventGroup;

            // Ties event delivery to the dispatcher of the thread that runs this constructor, at
            // Normal priority.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _projectEventGroup.RecentProjects.Subscribe(_dataEventDispatcher, (int)EventId.kProjectRecentListEvent);

            GetList();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only the recent-list subscription id is handled; any other id is ignored.
            if (clientId == (int)EventId.kProjectRecentListEvent)
            {
                GetList();

                NotifyOfPropertyChange(nameof(this.RecentProjects));
            }
        }


        private void GetList()
        {
            // A copy is reversed below, so the stored list keeps its order (most recent last).
            List<string> recentList = new List<string>(_projectEventGroup.RecentProjects.Data);
            // Items are rebuilt from scratch each time, so check marks on existing items are lost.
            RecentProjects.Clear();

            if (recentList.Count > 0)
            {
                recentList.Reverse();
                foreach (string s in recentList)
                {
                    RecentProjectItem item = new RecentProjectItem(s);
                    RecentProjects.Add(item);
                }

            }
            else
            {
                RecentProjects.Clear();
            }
            NotifyOfPropertyChange(nameof(this.RecentProjects));
        }


        public void OnClear()
        {
            // The menu does the clearing; the list is then re-read to show the result.
            _menu.ClearRecent();

            GetList();

            NotifyOfPropertyChange(nameof(this.RecentProjects));
        }

        public void OnClearSelected()
        {


            // Each checked item's path is removed from this list once, because List.Remove drops
            // only the first match. The list is then assigned back to Data.
            List<string> recentList = _projectEventGroup.RecentProjects.Data;

            foreach (RecentProjectItem item in RecentProjects)
            {
                if(item.IsChecked == true)
                {
                    string toDelete = item.RecentItem;

                    recentList.Remove(toDelete);
                }
            }

            _projectEventGroup.RecentProjects.Data = recentList;
            _menu.ClearSelected();

            GetList();

            NotifyOfPropertyChange(nameof(this.RecentProjects));
        }

        public BindableCollection<RecentProjectItem> RecentProjects
        { 
            get { return _recentProjects; }
            set { Set(ref _recentProjects, value); }
        }

    }
}
