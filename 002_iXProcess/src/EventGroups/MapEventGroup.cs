using DalveRix.DataEvents;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Event group of events needed to controll the maps functionality
    /// </summary>
    class MapEventGroup
    {
        /// <summary>
        /// Data event holding all available map layers
        /// </summary>
        public DataEvent<List<string>> AvailableMapLayers { get; }
        
        /// <summary>
        /// Observable collection of visible map layers.
        /// </summary>
        public ObservableCollection<string> VisibleMapLayers { get; set; }
        
        /// <summary>
        /// Observable collection of enabled map layers.
        /// </summary>
        public ObservableCollection<string> EnabledMapLayers { get; set; }
        
        /// <summary>
        /// Data event holding which tool on the toolbar of the map view is currently active
        /// </summary>
        public DataEvent<ToolbarTools> ActiveToolbarTool { get; set; }
        
        /// <summary>
        /// Trigger event for showing highlighted points on the map.
        /// </summary>
        public TriggerEvent HiglightedPointsChanged { get; set; }
        
        /// <summary>
        /// Trigger event for showing export points on the map.
        /// </summary>
        public TriggerEvent MarkExportPointsChanged { get; set; }
        
        /// <summary>
        /// Event to fire rerendering map data (eg. if the filter of the image adjustments list changed).
        /// </summary>
        public TriggerEvent ImagesChanged { get; set; }
        
        /// <summary>
        /// Event to fire undo (in color balancing toolbox section).
        /// </summary>
        public TriggerEvent UndoEvent { get; set; }
        
        /// <summary>
        /// Event to fire redo (in color balancing toolbox section).
        /// </summary>
        public TriggerEvent RedoEvent { get; set; }
        
        /// <summary>
        /// Event if fired to reset the zoom
        /// </summary>
        public TriggerEvent ResetZoomEvent { get; set; }
        
        /// <summary>
        /// Event to indicate rotation of map has changed.
        /// </summary>
        public TriggerEvent ResetRotationEvent { get; set; }
        
        /// <summary>
        /// Event to indicate that created map layers are available for display purpose.
        /// </summary>
        public TriggerEvent MapLayersCreatedEvent { get; set; }
        
        /// <summary>
        /// Data event dfining the rotation angle of the current map.
        /// </summary>
        public DataEvent<double> MapRotationAngle { get; set; }

        /// <summary>
        /// Whether to render all flight lines or only those which have not been color balanced yet.
        /// </summary>
        public DataEvent<bool> ShowAllFlightLines { get; set; } 
        /// <summary>
        /// These flags control whether capture points and line numbers are drawn. By default points
        /// are shown and numbers are hidden.
        /// </summary>
        public DataEvent<bool> ShowCapturePoints { get; set; }
        public DataEvent<bool> ShowLineNumbers { get; set; }
        /// <summary>
        /// A counter event whose value starts at 0.
        /// </summary>
        public CounterDataEvent MapRendering { get; set; }
        public DataEvent<bool> ShowHighResolutionThumbnails { get; set; }


        /// <summary>
        /// Public class constructor
        /// </summary>
        public MapEventGroup()
        {
            // The comparer always returns false, so every assignment counts as a change. The copy
            // function clones the list, so a stored value is never the caller's instance.
            AvailableMapLayers = new DataEvent<List<string>>("AvailableMaps", new List<string>(), (_, __) => { return false; }, (x) => { return new List<string>(x); });
            // Layer visibility is held in plain observable collections, not data events, so it is
            // not stored under any key.
            VisibleMapLayers = new ObservableCollection<string>();
            EnabledMapLayers = new ObservableCollection<string>();
            ActiveToolbarTool = new DataEvent<ToolbarTools>(nameof(ActiveToolbarTool), ToolbarTools.ZoomAndPan);
            HiglightedPointsChanged = new TriggerEvent(nameof(HiglightedPointsChanged));
            MarkExportPointsChanged = new TriggerEvent(nameof(MarkExportPointsChanged));
            ImagesChanged = new TriggerEvent(nameof(ImagesChanged));
            UndoEvent = new TriggerEvent(nameof(UndoEvent));
            RedoEvent = new TriggerEvent(nameof(RedoEvent));
            ResetZoomEvent = new TriggerEvent(nameof(ResetZoomEvent));
            ResetRotationEvent = new TriggerEvent(nameof(ResetRotationEvent));
            MapLayersCreatedEvent = new TriggerEvent(nameof(MapLayersCreatedEvent));
            // The key string differs from the property name. Keep it unchanged so existing values
            // still match.
            MapRotationAngle = new DataEvent<double>("MapRotationAngleEvent", 0);
            // False means only flight lines that have not yet been colour balanced are drawn.
            ShowAllFlightLines = new DataEvent<bool>(nameof(ShowAllFlightLines), false);
            ShowCapturePoints = new DataEvent<bool>(nameof(ShowCapturePoints), true); 
            ShowLineNumbers = new DataEvent<bool>(nameof(ShowLineNumbers), false);
            MapRendering = new CounterDataEvent(nameof(MapRendering), 0);
            ShowHighResolutionThumbnails = new DataEvent<bool>(nameof(ShowHighResolutionThumbnails), false);
        }
    }
}
