/*
 * Mirrors project state flags from a ProjectEventGroup for a status view. The constructor
 * subscribes one DataEventDispatcher, built with the current thread's Dispatcher at Normal
 * priority, to eight events. Any event that arrives re-raises notification for every bound
 * property, whichever event fired. The properties read each event's current Data directly; the
 * process-indicator flag is the only state kept here.
 */
using System.Windows.Threading;

using Caliburn.Micro;

using iXProcess.EventGroups;
using iXProcess.Properties;

using DalveRix.DataEvents;

namespace iXProcess.UiMainWindow
{
	internal class UiStatusViewModel : PropertyChangedBase, IDataEventHandler
	{
		private DataEventDispatcher _dataEventDispatcher;
		private ProjectEventGroup _projectEventGroup;

		/// <summary>
		/// Latched: it becomes true once processing is seen and is cleared only when the project is
		/// unloaded, so the end of processing alone leaves it true.
		/// </summary>
		private bool _showProcessIndicator;

		public UiStatusViewModel(
			ProjectEventGroup projectEventGroup)
		{
			_projectEventGroup = projectEventGroup;

			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

			_projectEventGroup.IsProjectLoaded       .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsImagesLoadedOnMap  .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsProjectAnalyzed    .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsDuplicatesAnalyzed .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsOverlapsLoaded     .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsMapsLoaded         .Subscribe(_dataEventDispatcher);
			_projectEventGroup.IsProcessingInProgress.Subscribe(_dataEventDispatcher);
			_projectEventGroup.ThumbnailProcessingState.Subscribe(_dataEventDispatcher);
		}

		// handlers
		public void HandleDataEvent(
			int             clientId,
			DataEventBase   dataEvent)
		{
			// The unload check runs second, so it wins. Processing in progress with no project
			// loaded gives false.
			if(_projectEventGroup.IsProcessingInProgress.Data){     _showProcessIndicator = true;  }
			if(!_projectEventGroup.IsProjectLoaded      .Data){     _showProcessIndicator = false; }

			NotifyOfPropertyChange(nameof(IsProjectLoaded));

			NotifyOfPropertyChange(nameof(IsImagesLoadedOnMap));
			NotifyOfPropertyChange(nameof(IsProjectAnalyzed));
			NotifyOfPropertyChange(nameof(IsProjectAnalyzedForDuplicates));
			NotifyOfPropertyChange(nameof(IsProjectAnalyzedForOverlaps));
			NotifyOfPropertyChange(nameof(IsMapsLoaded));

			NotifyOfPropertyChange(nameof(IsThumbnailProcessingVisible));
			NotifyOfPropertyChange(nameof(ThumbnailProcessingState));

			NotifyOfPropertyChange(nameof(IsProjectProcessing));
			NotifyOfPropertyChange(nameof(IsProjectProcessingVisible));
		}

		// properties
		public bool IsProjectLoaded => _projectEventGroup.IsProjectLoaded.Data;
		public bool IsImagesLoadedOnMap => _projectEventGroup.IsImagesLoadedOnMap.Data;
		public bool IsProjectAnalyzed => _projectEventGroup.IsProjectAnalyzed.Data;
		public bool IsMapsLoaded => _projectEventGroup.IsMapsLoaded.Data;

		public bool IsProjectAnalyzedForDuplicates => _projectEventGroup.IsDuplicatesAnalyzed.Data;
		public bool IsProjectAnalyzedForOverlaps => _projectEventGroup.IsOverlapsLoaded.Data;

		/// <summary>
		/// Inverse of IsProcessingInProgress: true while no processing runs.
		/// </summary>
		public bool IsProjectProcessing => !_projectEventGroup.IsProcessingInProgress.Data;
		public bool IsProjectProcessingVisible => _showProcessIndicator;

		/// <summary>
		/// Visibility follows only IsProjectLoaded; the thumbnail state value plays no part in it.
		/// </summary>
		public bool IsThumbnailProcessingVisible   => _projectEventGroup.IsProjectLoaded           .Data;
		public int  ThumbnailProcessingState       => _projectEventGroup.ThumbnailProcessingState .Data;

	}
}
