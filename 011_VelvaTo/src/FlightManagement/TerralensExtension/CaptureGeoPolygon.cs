/*
 * Extends GeoPolygon with an image ID fixed at construction, plus settable flags for bad marking
 * and region-of-interest membership and the camera configuration used.
 */
using SolviZa;
using VelvaTo.CameraSystem;
using System.Collections.Generic;

namespace VelvaTo.FlightManagement.TerralensExtension
{
    public sealed class CaptureGeoPolygon : GeoPolygon
    {
        public CaptureGeoPolygon(List<GeoPoint> points, ulong imageID) : base(points)
        {
            ImageID = imageID;
        }

        public bool MarkedBad { get; set; }
        public CameraConfiguration CameraConfiguration { get; set; }
        public ulong ImageID { get; }
        public bool IsInROI { get; set; }
    }
}
