/*
 * Drives the welcome window. It keeps a bindable list of up to five recent projects, built from
 * the project event group's RecentProjects data and rebuilt whenever that data raises an event.
 * The button and selection handlers do no work of their own; they forward to the public Action
 * fields, which the owner assigns. The title bar is created only after the view has loaded, and
 * its close action calls the terminate callback.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iXProcess.UiWelcomeScreen
{
    internal class UiWelcomeViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// The owner must assign each of these before the matching button or selection is used,
        /// because the handlers invoke them directly.
        /// </summary>
        public Action<string> OnOpenProject;
		public Action         OnOpenNoProject;
		public Action		  OnBrowseProject;
		public Action		  OnCreateProject;
        
        private readonly Action _terminate;
        private BindableCollection<RecentProjectItem> _recentProjects = new BindableCollection<RecentProjectItem>();
        private ProjectEventGroup _projectEventGroup;
        private DataEventDispatcher _dataEventDispatcher;

        public UiWelcomeViewModel(IPreviewKeyboardHandler keyboardHandler, Action Terminate, ProjectEventGroup projectEventGroup) : base("Welcome", "Welcome", keyboardHandler)
        {
	        _terminate = Terminate;
            _projectEventGroup = projectEventGroup;

            // Events from the RecentProjects subscription are routed back to HandleDataEvent on
            // this object, along with the constructing thread's dispatcher. The list is then
            // filled once, so it has content before any event arrives.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
			_projectEventGroup.RecentProjects.Subscribe(_dataEventDispatcher);
            GetList();
        }

        protected override void OnViewLoaded(object view)
		{
			TitleBar = new TitleBarViewModel(this, () => {_terminate.Invoke();});
			// TitleBar has a private auto setter that raises nothing, so the change is announced
			// by hand.
			NotifyOfPropertyChange( () => TitleBar);

			base.OnViewLoaded(view);
		}

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0 triggers a rebuild; any other id is ignored.
            if (clientId == 0) //update project manager list
            {
                GetList();
                NotifyOfPropertyChange(() => RecentProjects);
            }
        }

        private void GetList()
        {
            var list = _projectEventGroup.RecentProjects.Data;

            RecentProjects.Clear();

            if (list.Count > 0)
            {
                // The list is reversed and then cut to five. For entries a through g, the items
                // shown are g, f, e, d and c. An entry whose file no longer exists stays listed
                // but is disabled.
                list.Reverse();

                int i = 0;

                foreach (var item in list)
                {
                    if (i == 5)  //show max 5 items
                    {
                        break;
                    }

                    var projectItem = new RecentProjectItem(item);
                    projectItem.IsEnabled = File.Exists(item);

                    RecentProjects.Add(projectItem);

                    i++;
                }
            }
			else
			{
				RecentProjects.Clear();
			}

			NotifyOfPropertyChange(() => RecentProjects);
        }

        #region Button Clicks

        public void OnCreate()
		{
			OnCreateProject.Invoke();
		}

		public void OnBrowse()
		{
			OnBrowseProject.Invoke();
		}

		public void OnNoProject()
		{
			OnOpenNoProject.Invoke();
		}
		#endregion

		//listen to any dataitem being clicked
		public void OnChangedEvent(object sender, SelectionChangedEventArgs e)
		{
			// Several items may be checked, but only the first in list order is opened.
			var list = RecentProjects.Where(x => x.IsChecked);
			if (list.Any())
			{
				//open only the first item in the list
				OnOpenProject.Invoke(list.ElementAt(0).RecentItem);
			}
            else
            {
                Logger.LogDebug("No project selected in welcome screen");
            }
        }

        #region PROPERTIES

        /// <summary>
        /// Title bar view model.
        /// </summary>
        public TitleBarViewModel TitleBar { get; private set; }

		public BindableCollection<RecentProjectItem> RecentProjects
        {
            get { return _recentProjects; }
            set { Set(ref _recentProjects, value); }
        }

        #endregion
	}
}
