/*
 * Represents one sampled point: raw X and Y, identifiers, a timestamp and optional links to a
 * DataPoint, a Site and a CaptureInfo. A second class holds a latitude/longitude pair with fixed
 * whole-globe bounds. Every GeoPoint constructor ends by calling MapToGeoCoordinates, which copies
 * Y into LatitudeNorm and X into LongitudeNorm. Those two setters are private, so changing X or Y
 * later leaves the norms as they were. GeoPointCreator turns the norms into CaptureInfo latitude
 * and longitude, and the GeoRelative routines read only that CaptureInfo, so a point needs one
 * before it is sorted or measured.
 */
using ObvoNo.Model.Readers;

namespace ObvoNo.Model.Geo {
    public class GeoPoint {
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// -1 marks a normalised timestamp that has not been set; only the copy constructor assigns
        /// it here.
        /// </summary>
        public double TimestampNorm { get; set; } = -1;
        public double XScaled { get; set; }
        public double YScaled { get; set; }
        public double LatitudeNorm { get; private set; }
        public double LongitudeNorm { get; private set; }
        public double LatitudeAbs { get; set; }
        public double LongitudeAbs { get; set; }
        public long Timestamp { get; set; }
        public int Index { get; set; }
        public int EventId { get; set; }
        public int ImageID { get; set; }
        public string CameraSerialNo { get; set; }
        public int ClusterIndex { get; set; } = -1;
        public DataPoint DataPoint { get; set; }
        public GeoPosition Site { get; set; }
        public CaptureInfo CaptureInfo { get; set; }
        

        public GeoPoint(int pointIdx, int eventId, int imageId, string cameraSerialNo, double x, double y, long timestamp) {
            this.Index = pointIdx;
            this.EventId = eventId;
            this.ImageID = imageId;
            this.CameraSerialNo = cameraSerialNo;
            this.X = x;
            this.Y = y;

            this.Timestamp = timestamp;

            MapToGeoCoordinates();
        }

        /// <summary>
        /// Copies identity, position, timestamps, cluster index and references. DataPoint and Site
        /// are shared with the source, while CaptureInfo is a new instance built from the source's.
        /// XScaled, YScaled, LatitudeAbs and LongitudeAbs are not copied and stay at zero.
        /// </summary>
        public GeoPoint(GeoPoint other) {
            Index = other.Index;
            EventId = other.EventId;
            ImageID = other.ImageID;
            CameraSerialNo = other.CameraSerialNo;
            X = other.X;
            Y = other.Y;
            Timestamp = other.Timestamp;
            TimestampNorm = other.TimestampNorm;
            ClusterIndex = other.ClusterIndex;
            DataPoint = other.DataPoint;
            Site = other.Site;
            CaptureInfo = new CaptureInfo(other.CaptureInfo);

            MapToGeoCoordinates();

        }

        /// <summary>
        /// Builds a bare coordinate point with placeholder identity: Index -100, Timestamp 0 and
        /// serial "-". CaptureInfo stays null until the caller sets it.
        /// </summary>
        public GeoPoint(double x, double y) {
            X = x;
            Y = y;
            Index = -100;
            Timestamp = 0;
            CameraSerialNo = "-";

            MapToGeoCoordinates();
        }

        /// <summary>
        /// Both branches produce the same text, and the second appends Site.Tag when a Site is
        /// attached; Timestamp is padded to at least two digits.
        /// </summary>
        public override string ToString() {
            if (Site is null) {
                return $"Point {Index.ToString("00")} (x,y): ({X}, {Y}) "
                    + $"CameraSerialNo: {CameraSerialNo} "
                    + $"GeoRel: ({LatitudeNorm.ToString("0.000")}, {LongitudeNorm.ToString("0.000")}) "
                    + $"GeoAbs: ({LatitudeAbs.ToString("0.000")}, {LongitudeAbs.ToString("0.000")})"
                    + $" @ {Timestamp:D2}";
            }

            return $"Point {Index.ToString("00")} (x,y): ({X}, {Y}) "
                    + $"CameraSerialNo: {CameraSerialNo} "
                    + $"GeoRel: ({LatitudeNorm.ToString("0.000")}, {LongitudeNorm.ToString("0.000")}) "
                    + $"GeoAbs: ({LatitudeAbs.ToString("0.000")}, {LongitudeAbs.ToString("0.000")})"
                    + $" @ {Timestamp:D2} {Site.Tag}";
        }

        void MapToGeoCoordinates() {
            var lonScale = 1.0;
            var latScale = 1.0;
            var longitudeNorm = X * lonScale;
            var latitudeNorm = Y * latScale;

            LongitudeNorm = longitudeNorm;
            LatitudeNorm = latitudeNorm;
        }

    }

    /// <summary>
    /// Holds a latitude and longitude with bounds fixed in the constructor at -90..90 and
    /// -180..180, all read-only from outside.
    /// </summary>
    public class ObveTia {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double MinLatitude { get; private set; }
        public double MaxLatitude { get; private set; }
        public double MinLongitude { get; private set; }
        public double MaxLongitude { get; private set; }

        public ObveTia(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
            MinLatitude = -90;
            MaxLatitude = 90;
            MinLongitude = -180;
            MaxLongitude = 180;
        }


    }
}
