/*
 * Backs the tree view's display toggles with seven boolean properties, each a pass-through to the
 * Data of one event in the shared UiConfigurationEventGroup. Setters write straight into that
 * shared data, and each event is subscribed under its own client id through a DataEventDispatcher.
 * HandleDataEvent then raises the matching property change, so bound controls refresh whichever
 * component changed the value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;

namespace iXProcess.UiImageTree
{
	[SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "This property is used by Caliburn.Micro.")]
	class ShowTagsViewModel : PropertyChangedBase, IDataEventHandler
	{
		/// <summary>
		/// Each value is passed as the client id at Subscribe and decoded again in HandleDataEvent,
		/// so an event and its property must keep the same value in both places.
		/// </summary>
		private enum EventId
		{
			kShowMoreCameraInfoInTreeViewEvent,
			kShowNotesInfoInTreeViewEvent,
			kShowTagInfoInTreeViewEvent,
			kShowLineInfoInTreeViewEvent,
			kShowTreeViewLegendEvent,
			kShowGuideEvent,
			kShowMarkedAsBadEvent
		}

		private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
		private readonly DataEventDispatcher _dataEventDispatcher;

		public ShowTagsViewModel(UiConfigurationEventGroup uiConfigurationEventGroup)
		{
			_uiConfigurationEventGroup = uiConfigurationEventGroup;
			// Dispatcher.CurrentDispatcher belongs to the thread running this constructor, so that
			// is the dispatcher handed to DataEventDispatcher.
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			_uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowMoreCameraInfoInTreeViewEvent);
			_uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowNotesInfoInTreeViewEvent);
			_uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowTagInfoInTreeViewEvent);
			_uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowLineInfoInTreeViewEvent);
			_uiConfigurationEventGroup.ShowTreeViewLegendEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowTreeViewLegendEvent);
			_uiConfigurationEventGroup.ShowGuideEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowGuideEvent);
			_uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Subscribe(_dataEventDispatcher, (int)EventId.kShowMarkedAsBadEvent);
		}

		/// <summary>
		/// The setter raises no notification itself; the change notice comes back through
		/// HandleDataEvent once the subscribed event arrives.
		/// </summary>
		public bool ShowLineInfo
		{
			get => _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Data;
			set => _uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent.Data = value;
		}

		public bool ShowNotesInfo
		{
			get => _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Data;
			set => _uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent.Data = value;
		}

		public bool ShowTagInfo
		{
			get => _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Data;
			set => _uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent.Data = value;
        }
        
        public bool ShowCameraInfo
        {
			get => _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Data;
			set => _uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent.Data = value;
        }

		public bool ShowMarkedAsBad
		{
			get => _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Data;
			set => _uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent.Data = value;
		}

		public bool ShowLegend
		{
			get => _uiConfigurationEventGroup.ShowTreeViewLegendEvent.Data;
			set => _uiConfigurationEventGroup.ShowTreeViewLegendEvent.Data = value;
		}

		public bool ShowGuide
		{
			get => _uiConfigurationEventGroup.ShowGuideEvent.Data;
			set => _uiConfigurationEventGroup.ShowGuideEvent.Data = value;
		}

		/// <summary>
		/// clientId is the enum value given at subscription; the payload is not read, since each
		/// property re-reads its Data. Unknown ids have no effect. The more-camera-info event maps
		/// to ShowCameraInfo and the marked-bad event to ShowMarkedAsBad.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch ((EventId)clientId)
			{
				case EventId.kShowNotesInfoInTreeViewEvent:
					NotifyOfPropertyChange("ShowNotesInfo");
					break;
				case EventId.kShowTagInfoInTreeViewEvent:
					NotifyOfPropertyChange("ShowTagInfo");
					break;
				case EventId.kShowMoreCameraInfoInTreeViewEvent:
					NotifyOfPropertyChange("ShowCameraInfo");
					break;
				case EventId.kShowLineInfoInTreeViewEvent:
					NotifyOfPropertyChange("ShowLineInfo");
					break;
				case EventId.kShowTreeViewLegendEvent:
					NotifyOfPropertyChange("ShowLegend");
					break;
				case EventId.kShowGuideEvent:
					NotifyOfPropertyChange("ShowGuide");
					break;
				case EventId.kShowMarkedAsBadEvent:
					NotifyOfPropertyChange("ShowMarkedAsBad");
					break;
			}
		}
	}
}
