/*
 * Computes distances in kilometres between two latitude/longitude pairs given in degrees, on a
 * sphere of radius 6371 km: a haversine great-circle distance and a faster flat approximation for
 * nearby points.
 */
using System;

namespace ObvoNo.Model.Geo {
    public static class DistanceCalculator {
        private const double kEarthRadiusKm = 6371.0;

        public static double CalculateDistance(double lat1, double lon1, 
                                               double lat2, double lon2) {
            // Convert degrees to radians
            double lat1Rad = DegreesToRadians(lat1);
            double lon1Rad = DegreesToRadians(lon1);
            double lat2Rad = DegreesToRadians(lat2);
            double lon2Rad = DegreesToRadians(lon2);

            // Difference in coordinates
            double dLat = lat2Rad - lat1Rad;
            double dLon = lon2Rad - lon1Rad;

            // Haversine formula
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1Rad) * Math.Cos(lat2Rad) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);

            // c is the central angle in radians. Example: points one degree of latitude apart give
            // c ≈ 0.01745, and 6371 × c ≈ 111.2 km.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return kEarthRadiusKm * c; // Distance in kilometers
        }
        public static double CalculateLocalDistance(double lat1, double lon1, double lat2, double lon2) {
            // Convert degrees to radians
            double lat1Rad = DegreesToRadians(lat1);
            double lon1Rad = DegreesToRadians(lon1);
            double lat2Rad = DegreesToRadians(lat2);
            double lon2Rad = DegreesToRadians(lon2);

            // Difference in coordinates
            double dLat = lat2Rad - lat1Rad;
            // The longitude difference is scaled by the cosine of the mean latitude because
            // meridians converge: at 60 degrees, one degree of longitude counts half as much as at
            // the equator.
            double dLon = (lon2Rad - lon1Rad) * Math.Cos((lat1Rad + lat2Rad) / 2.0);

            // Use Euclidean formula for local distance (faster, less accurate for large distances)
            return kEarthRadiusKm * Math.Sqrt(dLat * dLat + dLon * dLon);
        }

        private static double DegreesToRadians(double degrees) {
            return degrees * Math.PI / 180.0;
        }
    }
}
