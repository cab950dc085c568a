/*
 * Keeps the comments tab's list of comment view models in step with the project manager. Each new
 * comment from the manager gets a view model wired for delete and show-on-map, and each removal
 * notice drops the matching entry by Id. Deleting from the UI unhooks that row's handlers, removes
 * the row, then asks the manager to remove the comment. Project-loaded notices arrive through a
 * data event dispatcher. An unload clears the list, and a load turns ShowContent on.
 */
using System;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Linq;
using DalveRix.DataEvents;
using iXProcess.Project;
using iXProcess.EventGroups;
using iXProcess.Resources.UserControls;
using VelvaTo;

namespace iXProcess.UiInfo.UiCommentsInfo 
{
	internal class UiCommentsInfoViewModel : Caliburn.Micro.PropertyChangedBase, IDataEventHandler, ITabViewModel
	{
		public ObservableCollection<GeoCommentViewModel> Comments { get; } = new ObservableCollection<GeoCommentViewModel>();

		ProjectManager _projectManager;
		ProjectEventGroup _projectEventGroup;
		UiConfigurationEventGroup _uiConfigurationEventGroup;
		DataEventDispatcher _dataEventDispatcher;
		private bool _showContent;

		public event Action OnShowComments;
		/// <summary>
		/// Client id given with the subscription and checked in HandleDataEvent to tell which event
		/// arrived.
		/// </summary>
		private readonly int kIsProjectLoaded = 1;

		public UiCommentsInfoViewModel(
			ProjectManager projectManager,
			ProjectEventGroup projectEventGroup,
			UiConfigurationEventGroup uiConfigurationEventGroup)
		{
			_projectManager = projectManager;
			_projectEventGroup = projectEventGroup;
			_uiConfigurationEventGroup = uiConfigurationEventGroup;
			ShowContent = false;

			// Hands over the dispatcher of the thread running the constructor, so this should be
			// built on the thread that owns the bound collection.
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			_projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, kIsProjectLoaded);

			_projectManager.OnNewGeoComment += OnNewGeoComment;
			_projectManager.OnRemovedGeoComment += OnRemovedGeoComment;
		}

		public void OnVisible()
		{

		}

		public void OnInvisible()
		{

		}

		/// <summary>
		/// If the entry is already gone, for example because OnCommentDelete removed it before
		/// asking the manager, the lookup finds nothing and nothing changes.
		/// </summary>
		private void OnRemovedGeoComment(
			int id)
		{
			// Remove the comment from the UI.
			GeoCommentViewModel geoCommentViewModel = Comments.FirstOrDefault(gcvm => gcvm.Id == id);
			if (geoCommentViewModel != null)
			{
				Comments.Remove(geoCommentViewModel);
			}
		}

		private void OnNewGeoComment(GeoComment geoComment)
		{
			GeoCommentViewModel geoCommentViewModel = new GeoCommentViewModel(geoComment, _uiConfigurationEventGroup);
			geoCommentViewModel.Delete += OnCommentDelete;
			geoCommentViewModel.ShowOnMap += OnShowOnMap;
			Comments.Add(geoCommentViewModel);

			// Raised on every new comment so the owner can bring the comments tab forward.
			OnShowComments?.Invoke();
			NotifyOfPropertyChange(() => AnyComments);
		}

		private void OnShowOnMap(
			GeoCommentViewModel geoCommentViewModel)
		{
			_projectManager.ShowGeoCommentOnMap(geoCommentViewModel.Id);
		}

		private void OnCommentDelete(
			GeoCommentViewModel geoCommentViewModel)
		{
			geoCommentViewModel.Delete -= OnCommentDelete;
			geoCommentViewModel.ShowOnMap -= OnShowOnMap;
			Comments.Remove(geoCommentViewModel);
			// The row leaves the list before the manager is told, so any removal notice that
			// follows finds no match.
			_projectManager.RemoveGeoComment(geoCommentViewModel.Id);

			NotifyOfPropertyChange(() => AnyComments);
		}
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == kIsProjectLoaded)
			{
				if (!_projectEventGroup.IsProjectLoaded.Data)
				{
					// An unload clears the list and returns without changing ShowContent or
					// notifying AnyComments.
					Comments.Clear();
					return;
				}
				ShowContent = true;
			}
		}

		public bool ShowContent 
		{ 
			get => _showContent; 
			set => Set(ref _showContent, value); 
		}

		public bool AnyComments
		{
			// Computed from Comments. Code that changes the list must raise this change itself, as
			// the add and delete paths do.
			get => Comments.Any();
		}
	}
}
