// Stand-in for the native map engine's ground picking: the point where a camera's ray through a
// screen pixel meets the WGS84 ellipsoid (no terrain data). Yaw is the heading from north,
// clockwise; pitch is the tilt below the horizon (90 degrees looks straight down, as the camera
// configurations of the footprint calculation give a nadir camera); roll turns the
// view about its line of sight. Screen x grows to the right and y downwards; the ray passes through
// the pixel's centre, so the middle pixel of an odd-sized view looks along the line of sight.
using System;

namespace InterMAPhics
{
    public static unsafe class Ellipsoid
    {
        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;
        private const double B = A * (1.0 - F);
        private const double E2 = F * (2.0 - F);

        public static bool groundPointOfRay(double latitude, double longitude, double altitude,
            double yaw, double pitch, double roll, double fieldOfViewX, double fieldOfViewY,
            int width, int height, double x, double y, double* groundLatitude, double* groundLongitude)
        {
            // Camera axes in east/north/up at the camera.
            double[] forward = { Math.Sin(yaw) * Math.Cos(pitch), Math.Cos(yaw) * Math.Cos(pitch), -Math.Sin(pitch) };
            double[] right = { Math.Cos(yaw), -Math.Sin(yaw), 0.0 };
            double[] up = Cross(right, forward);
            double[] rolledRight = Add(Scale(right, Math.Cos(roll)), Scale(up, Math.Sin(roll)));
            double[] rolledUp = Add(Scale(up, Math.Cos(roll)), Scale(right, -Math.Sin(roll)));

            double u = (width > 0 ? (x + 0.5) / width - 0.5 : 0.0) * 2.0 * Math.Tan(fieldOfViewX / 2.0);
            double v = (height > 0 ? (y + 0.5) / height - 0.5 : 0.0) * 2.0 * Math.Tan(fieldOfViewY / 2.0);
            double[] enu = Add(Add(forward, Scale(rolledRight, u)), Scale(rolledUp, -v));

            // East/north/up to earth-centred coordinates.
            double sinLat = Math.Sin(latitude), cosLat = Math.Cos(latitude), sinLon = Math.Sin(longitude), cosLon = Math.Cos(longitude);
            double[] direction =
            {
                -sinLon * enu[0] - sinLat * cosLon * enu[1] + cosLat * cosLon * enu[2],
                cosLon * enu[0] - sinLat * sinLon * enu[1] + cosLat * sinLon * enu[2],
                cosLat * enu[1] + sinLat * enu[2]
            };
            double n = A / Math.Sqrt(1.0 - E2 * sinLat * sinLat);
            double[] origin = { (n + altitude) * cosLat * cosLon, (n + altitude) * cosLat * sinLon, (n * (1.0 - E2) + altitude) * sinLat };

            // Ray against the ellipsoid, scaled to a unit sphere.
            double[] o = { origin[0] / A, origin[1] / A, origin[2] / B };
            double[] d = { direction[0] / A, direction[1] / A, direction[2] / B };
            double qa = Dot(d, d), qb = 2.0 * Dot(o, d), qc = Dot(o, o) - 1.0;
            double discriminant = qb * qb - 4.0 * qa * qc;
            if (discriminant < 0.0)
                return false;
            double t = (-qb - Math.Sqrt(discriminant)) / (2.0 * qa);
            if (t < 0.0)
                return false;
            double px = origin[0] + t * direction[0], py = origin[1] + t * direction[1], pz = origin[2] + t * direction[2];

            // Earth-centred coordinates to latitude and longitude (Bowring).
            double p = Math.Sqrt(px * px + py * py);
            double theta = Math.Atan2(pz * A, p * B);
            double ep2 = (A * A - B * B) / (B * B);
            *groundLatitude = Math.Atan2(pz + ep2 * B * Math.Pow(Math.Sin(theta), 3), p - E2 * A * Math.Pow(Math.Cos(theta), 3));
            *groundLongitude = Math.Atan2(py, px);
            return true;
        }

        private static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        private static double[] Add(double[] a, double[] b) => new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        private static double[] Scale(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };
        private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    }
}
