/*
 * Groups a cluster index with its marker GeoPoint, member DataPoints, optional boundary, center
 * and a selection flag, as settable properties with no logic.
 */
using System.Collections.Generic;
using ObvoNo.Model.Geo;

namespace ObvoNo.Model
{
    public class ObveTiaCluster
    {
        public ObveTiaCluster()
        { 
        }
        public ObveTiaCluster(int clusterIndex, GeoPoint siteMarker, List<DataPoint> dataPoints)
        {
            ClusterIndex = clusterIndex;
            SiteMarker = siteMarker;
            // The list is stored by reference, so the caller's later changes show up here.
            DataPoints = dataPoints;
            // Center is not set by either constructor.
            SiteBoundary = null;
        }

        public int ClusterIndex { get; set; }
        public GeoPoint SiteMarker { get; set; }
        public List<DataPoint> DataPoints { get; set; }
        public ObveTiaBoundary SiteBoundary { get; set; }
        public GeoPoint Center { get; set; }

        public bool IsSelected { get; set; }
    }
}
