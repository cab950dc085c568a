/*
 * Exposes three boolean map display toggles (all flight lines, capture points and line numbers) to
 * bindings. Each property reads and writes the matching data item in the shared MapEventGroup and
 * holds no state of its own. The constructor subscribes a DataEventDispatcher to each item under a
 * client id from the private enum, and HandleDataEvent receives those ids and raises change
 * notification for the matching property. Changes made elsewhere in the group therefore refresh
 * the view, and the setters also notify directly.
 */
using System;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;

namespace iXProcess.UiInfo.UiMapInfo
{
    internal class FlightLinesViewModel : PropertyChangedBase, IDataEventHandler
    {
        MapEventGroup _mapEventGroup;

        DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Client ids passed at subscription; HandleDataEvent casts the incoming id back to this
        /// enum to pick which property to refresh.
        /// </summary>
        enum EventId
        {
            kShowAllFlightLines,
            kShowCapturePoints,
            kShowLineNumbers,
        }

        public FlightLinesViewModel(MapEventGroup mapEventGroup)
        {
            _mapEventGroup = mapEventGroup;

            // Created before the subscriptions below, because each Subscribe call is given this
            // dispatcher as its target.
            _dataEventDispatcher = new DataEventDispatcher(this,
                System.Windows.Threading.Dispatcher.CurrentDispatcher,
                System.Windows.Threading.DispatcherPriority.Normal);

            _mapEventGroup.ShowAllFlightLines.Subscribe(_dataEventDispatcher, (int)EventId.kShowAllFlightLines);
            _mapEventGroup.ShowCapturePoints.Subscribe(_dataEventDispatcher, (int)EventId.kShowCapturePoints);
            _mapEventGroup.ShowLineNumbers.Subscribe(_dataEventDispatcher, (int)EventId.kShowLineNumbers);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                // The ShowAllFlightLines item is bound through the ToggleFlightLines property, so
                // the two names differ.
                case EventId.kShowAllFlightLines:
                    NotifyOfPropertyChange(nameof(ToggleFlightLines));
                    break;

                case EventId.kShowCapturePoints:
                    NotifyOfPropertyChange(nameof(ShowCapturePoints));
                    break;

                case EventId.kShowLineNumbers:
                    NotifyOfPropertyChange(nameof(ShowLineNumbers));
                    break;
                // Ids outside the enum are ignored.
                default:
                    break;
            }
        }

        #region Modifiable Properties
        public bool ToggleFlightLines
        {
            get => _mapEventGroup.ShowAllFlightLines.Data;
            set
            {
                _mapEventGroup.ShowAllFlightLines.Data = value;
                NotifyOfPropertyChange(nameof(ToggleFlightLines));
            }
        }

        public bool ShowCapturePoints
        {
            get => _mapEventGroup.ShowCapturePoints.Data;
            set
            {
                _mapEventGroup.ShowCapturePoints.Data = value;
                NotifyOfPropertyChange(nameof(ShowCapturePoints));
            }
        }

        public bool ShowLineNumbers
        {
            get => _mapEventGroup.ShowLineNumbers.Data;
            set
            {
                _mapEventGroup.ShowLineNumbers.Data = value;
                NotifyOfPropertyChange(nameof(ShowLineNumbers));
            }
        }
        #endregion
    }
}
