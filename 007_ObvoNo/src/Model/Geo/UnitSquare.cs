/*
 * Clamps one or two points, given as coordinates or as Point2D values, either to the unit square
 * or to a rectangular zone. Every method uses Math.Clamp with bounds widened by epsilon, 1e-9 by
 * default, so results may sit that far outside the box. The two zone methods first sort the zone
 * corners, so the corners can be passed in any order.
 */
using System;
using System.Linq;
using System.Windows;

namespace ObvoNo.Model.Geo {
	public static class UnitSquare {
		public static (Point2D, Point2D) CoordinatesToClampedPoints(
			double startX, double startY, double endX, double endY, double epsilon = 1e-9) {
			// Example: startX = 1.2 becomes 1.000000001 and -0.3 becomes -0.000000001; values
			// inside the range are unchanged.
			double sx = Math.Clamp(startX, 0.0 - epsilon, 1.0 + epsilon);
			double sy = Math.Clamp(startY, 0.0 - epsilon, 1.0 + epsilon);
			double ex = Math.Clamp(endX, 0.0 - epsilon, 1.0 + epsilon);
			double ey = Math.Clamp(endY, 0.0 - epsilon, 1.0 + epsilon);
			var start = new Point2D(sx, sy);
			var end = new Point2D(ex, ey);
			return (start, end);
		}

		public static Point2D CoordinatesToClampedPoint(
			double x, double y, double epsilon = 1e-9) {
			double xc = Math.Clamp(x, 0.0 - epsilon, 1.0 + epsilon);
			double yc = Math.Clamp(y, 0.0 - epsilon, 1.0 + epsilon);
			return new Point2D(xc, yc);
		}

		public static (Point2D, Point2D) ClampPoints(
			Point2D start, Point2D end, double epsilon = 1e-9) {
			double sx = Math.Clamp(start.X, 0.0 - epsilon, 1.0 + epsilon);
			double sy = Math.Clamp(start.Y, 0.0 - epsilon, 1.0 + epsilon);
			double ex = Math.Clamp(end.X, 0.0 - epsilon, 1.0 + epsilon);
			double ey = Math.Clamp(end.Y, 0.0 - epsilon, 1.0 + epsilon);
			var startRes = new Point2D(sx, sy);
			var endRes = new Point2D(ex, ey);
			return (startRes, endRes);
		}

		public static (Point2D, Point2D) ClampPointsToZone(
			Point2D start, Point2D end, Point2D zoneMin, Point2D zoneMax, double epsilon = 1e-9) {
			// Ensure zoneMin and zoneMax are correctly sorted
			double zoneMinX = Math.Min(zoneMin.X, zoneMax.X);
			// Sorting lets corners be passed swapped: zoneMin (0.8, 0.2) and zoneMax (0.2, 0.8)
			// still give the box 0.2 to 0.8 on both axes.
			double zoneMaxX = Math.Max(zoneMin.X, zoneMax.X);
			double zoneMinY = Math.Min(zoneMin.Y, zoneMax.Y);
			double zoneMaxY = Math.Max(zoneMin.Y, zoneMax.Y);

			// Clamp start point to the defined zone
			double sx = Math.Clamp(start.X, zoneMinX - epsilon, zoneMaxX + epsilon);
			// Math.Clamp throws ArgumentException when its lower bound exceeds the upper. That
			// happens here only for a negative epsilon larger in magnitude than half the zone's
			// width or height.
			double sy = Math.Clamp(start.Y, zoneMinY - epsilon, zoneMaxY + epsilon);

			// Clamp end point to the defined zone
			double ex = Math.Clamp(end.X, zoneMinX - epsilon, zoneMaxX + epsilon);
			double ey = Math.Clamp(end.Y, zoneMinY - epsilon, zoneMaxY + epsilon);

			var startRes = new Point2D(sx, sy);
			var endRes = new Point2D(ex, ey);
			return (startRes, endRes);
		}

		public static (Point2D, Point2D) CoordinatesToClampedZonePoints(
			double startX, double startY, double endX, double endY,
			Point2D zoneMin, Point2D zoneMax, double epsilon = 1e-9) {
			// Ensure zoneMin and zoneMax are correctly sorted
			double zoneMinX = Math.Min(zoneMin.X, zoneMax.X);
			// Same sorting as ClampPointsToZone; this overload takes raw coordinates for the two
			// points.
			double zoneMaxX = Math.Max(zoneMin.X, zoneMax.X);
			double zoneMinY = Math.Min(zoneMin.Y, zoneMax.Y);
			double zoneMaxY = Math.Max(zoneMin.Y, zoneMax.Y);

			// Clamp start coordinates to the defined zone
			double sx = Math.Clamp(startX, zoneMinX - epsilon, zoneMaxX + epsilon);
			double sy = Math.Clamp(startY, zoneMinY - epsilon, zoneMaxY + epsilon);

			// Clamp end coordinates to the defined zone
			double ex = Math.Clamp(endX, zoneMinX - epsilon, zoneMaxX + epsilon);
			double ey = Math.Clamp(endY, zoneMinY - epsilon, zoneMaxY + epsilon);

			var startRes = new Point2D(sx, sy);
			var endRes = new Point2D(ex, ey);
			return (startRes, endRes);
		}
	}
}
