using SolviZa;
using DalveRix.DataEvents;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Event group containing data events necessary to view images at a specific geo point.
    /// </summary>
    class ImagesOfPointEventGroup
    {
        #region Public

        /// <summary>
        /// Data event containing the camera selected via the map toolbar.
        /// </summary>
        public DataEvent<int> SelectedCamera { get; set; }
        
        /// <summary>
        /// Data event containing a filter to show respective flight lines only.
        /// </summary>
        public DataEvent<string> ImagesOfPointLineFilter { get; set; }
        
        /// <summary>
        /// Data event conatining the position of the image to be viewed.
        /// </summary>
        public DataEvent<GeoPoint> GeoPoint { get; }
        
        /// <summary>
        /// Distance threshold defining the tolerance between the desired start point selected on the map and the respective images to be shown.
        /// </summary>
        public DataEvent<double> DistanceThreshold { get; set; }

        #endregion

        #region Protected

        /// <summary>
        /// Public class constructor
        /// </summary>
        public ImagesOfPointEventGroup()
        {
            // The key "ZoomToPointGeoPoint" does not follow the property name. It is most likely
            // shared with zoom-to-point code, so keep it unchanged.
            GeoPoint = new DataEvent<GeoPoint>("ZoomToPointGeoPoint", new GeoPoint());
            // Defaults to 50 in stored distance units, with the range 0 to 100. SelectedCamera and
            // ImagesOfPointLineFilter are never assigned here and remain null.
            DistanceThreshold = new DataEvent<double>(nameof(DistanceThreshold), 50, 0, 100);
        }

        #endregion
    }
}
