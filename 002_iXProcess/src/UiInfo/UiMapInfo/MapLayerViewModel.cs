/*
 * Represents one map layer row. Its visibility is not stored locally; it is derived from whether
 * the row's title is in the shared VisibleMapLayers collection. Setting Visibility adds or removes
 * the title only when membership actually changes, so this setter never adds a title twice. Each
 * instance subscribes to that collection's changes and raises a Visibility change whenever the
 * collection changes, which keeps every row in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiMap.Managers;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiMapInfo
{
    internal class MapLayerViewModel : PropertyChangedBase
    {
        MapEventGroup _mapEventGroup;
        public MapLayerViewModel(string title, bool visibility, MapEventGroup mapEventGroup)
        {
            _mapEventGroup = mapEventGroup;
            Title = title;
            // Title must be assigned first because the Visibility setter looks it up. The
            // assignment writes to the shared collection, so constructing with true adds the title
            // and constructing with false removes it.
            Visibility = visibility;

            _mapEventGroup.VisibleMapLayers.CollectionChanged += NotifyMapLayersChanged;
        }

        ~MapLayerViewModel()
        {
            MoveLayer = null;
        }

        public string Title { get; }

        public bool Visibility
        {
            get
            {
                // Example: with VisibleMapLayers holding only "Roads", a row titled "Roads" reads
                // true and any other title reads false.
                return _mapEventGroup.VisibleMapLayers.Contains(Title);
            }
            set
            {
                if (value)
                {
                    if (!_mapEventGroup.VisibleMapLayers.Contains(Title))
                    {
                        _mapEventGroup.VisibleMapLayers.Add(Title);
                    }
                }
                else if (_mapEventGroup.VisibleMapLayers.Contains(Title))
                {
                    _mapEventGroup.VisibleMapLayers.Remove(Title);
                }
            }
        }

        /// <summary>
        /// Function reference to set the layer index when move in layers.
        /// </summary>
        public Func<MapLayerViewModel, MapLayersManager.LayersMoveActions, int> MoveLayer { get; set; }

        /// <summary>
        /// Notifies whether the map layers collection has change
        /// </summary>
        private void NotifyMapLayersChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Notification is raised for any change to the collection, even when this row's own
            // title was not affected.
            NotifyOfPropertyChange(nameof(Visibility));
        }
    }

}
