/*
 * Holds a named latitude/longitude position with display fields and maps it onto 0..1, either with
 * fixed north-up globe bounds for UI use or with bounds the caller supplies.
 */
namespace ObvoNo.Model.Geo {
    public class GeoPosition {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Tag { get; set; }
        public double Distance { get; set; }
        public double Angle { get; set; }
        public int Quadrant { get; set; }
        public GeoVector GeoVector { get; set; }

        public GeoPosition(double latitude, double longitude, string tag = "") {
            Latitude = latitude;
            Longitude = longitude;
            Tag = tag;
        }

        public (double normalizedLat, double normalizedLon) NormalizeForUI() {
            // Latitude maps 90..-90 onto 0..1, north at the top as in the map's normalised square:
            // 90 gives 0, 0 gives 0.5, -90 gives 1. Longitude maps -180..180 onto 0..1.
            var normalizedLat = (90.0 - Latitude) / 180.0;
            var normalizedLon = (Longitude + 180.0) / 360.0;
            return (normalizedLat, normalizedLon);
        }

        /// <summary>
        /// Maps the minimum to 0 and the maximum to 1, with latitude increasing upward, unlike
        /// NormalizeForUI. With bounds -90..90, latitude 45 gives 135/180 = 0.75, where
        /// NormalizeForUI gives 0.25. Equal bounds divide by zero and yield infinity or NaN.
        /// </summary>
        public (double normalizedLat, double normalizedLon) Normalize(double minLatitude, double maxLatitude, double minLongitude, double maxLongitude) {
            var normalizedLat = (Latitude - minLatitude) / (maxLatitude - minLatitude);
            var normalizedLon = (Longitude - minLongitude) / (maxLongitude - minLongitude);
            return (normalizedLat, normalizedLon);
        }

        public override string ToString() {
            var normalized = NormalizeForUI();
            // " 0.00;-0.00" puts a space where a minus sign would go so that columns line up.
            // PadLeft(0) leaves the text unchanged, the angle is padded to seven characters and
            // the tag is left-aligned in twelve.
            var str = $"({Latitude.ToString(" 0.00;-0.00").PadLeft(0)} {Longitude.ToString(" 000.00;-000.00").PadLeft(0)}) "
                    + $"({normalized.normalizedLat:0.00} {normalized.normalizedLon:0.00}) "
                    + $"\"{Tag,-12}\" [q:{Quadrant} a:{Angle.ToString(" 0.00;-0.00").PadLeft(7)} d:{Distance:000.00} v:{GeoVector}]";
            return str;
        }
    }
}
