/*
 * Static geometry and geodesy helpers, sharing no state except the Earth radius constant. They
 * convert angles and measure distances between lat/lon points three ways: the library's
 * range-and-bearing, an equirectangular approximation and haversine. They also order polygon
 * vertices around a center and test their orientation, project a position onto a line, move a
 * point by bearing and distance, and build rotation matrices and direction vectors from roll,
 * pitch and yaw. The rotation, direction, intersection and frustum methods use a Position's
 * Latitude, Longitude and Altitude as the x, y and z parts of a 3D vector, and TestFrustum chains
 * the direction-vector and frustum methods.
 */
using SolviZa;
using DalveRix.Logging;
using VelvaTo.FlightManagement.Helpers;

namespace VelvaTo.Utils;

/// <summary>
/// Every member is static, so the class carries no instance state between calls.
/// </summary>
public class MathExtended
{
	#region Constants
	/// <summary>
	/// Mean Earth radius in meters for a spherical model; the equirectangular, haversine and
	/// displacement formulas divide or multiply by it.
	/// </summary>
	public const double cEarthRadius = 6371000;
	#endregion

	public static double ConvertToRadians(double angle) => (Math.PI / 180) * angle;

	public static double ConvertToDegrees(double angle) => angle / Math.PI * 180.0;

	/// <summary>
	/// Truncates toward zero at each stage, so a negative input gives negative parts: -12.5 yields
	/// (-12, -30, 0). Example: 12.5125 gives degrees 12, minutes (0.5125·60 = 30.75) → 30, seconds
	/// (0.5125 − 0.5)·3600 = 45.
	/// </summary>
	public static (int decimal_degrees, int decimal_minutes, int decimal_seconds) ConvertToDegMinSec(double decimalDegrees)
	{
		int degrees = (int)decimalDegrees;
		int minutes = (int)((decimalDegrees - degrees) * 60);
		// Seconds are rounded while degrees and minutes are truncated, and no carry is applied, so
		// 0.99999 gives (0, 59, 60).
		int seconds = (int)Math.Round((decimalDegrees - degrees - minutes / 60.0) * 3600, 0);
		return (degrees, minutes, seconds);
	}


	/// <summary>
	/// Wraps both positions as degree-based LatLongPoints and takes the range in meters from the
	/// library's range-and-bearing result; altitude plays no part.
	/// </summary>
	public static double FindDistanceBetweenPositions(Position fromPos, Position toPos)
	{
		LatLongPoint fromPoint = new(new DegreeAngle(fromPos.Latitude), new DegreeAngle(fromPos.Longitude));
		LatLongPoint toPoint = new(new DegreeAngle(toPos.Latitude), new DegreeAngle(toPos.Longitude));
		return new PolarPoint(fromPoint.getRangeAndBearing(toPoint)).Range.MeterValue;
	}
	/// <summary>
	/// Same library range-and-bearing route as FindDistanceBetweenPositions, for points that are
	/// already GeoPoints.
	/// </summary>
	public static double CalculateDistanceBetweenPoints(GeoPoint p1, GeoPoint p2)
	{
		return new PolarPoint(p1.getRangeAndBearing(p2)).Range.MeterValue;
	}

	/// <summary>
	/// Equirectangular approximation: the longitude difference is shrunk by the cosine of the mean
	/// latitude, then Pythagoras is applied and the result scaled by cEarthRadius. Example: two
	/// equator points 1° apart in longitude give 0.017453 rad · 6371000 ≈ 111195 m. Its accuracy
	/// falls off as the points move apart or approach the poles.
	/// </summary>
	public static double CalculateEuclideanDistance(GeoPoint point1, GeoPoint point2, bool compareWithHaversineFromDegrees = false)
	{
		// Convert Angle objects to radians

		double lat1 = point1.Latitude.Radians;
		double lon1 = point1.Longitude.Radians;
		double lat2 = point2.Latitude.Radians;
		double lon2 = point2.Longitude.Radians;

		// Calculate differences
		double deltaLon = lon2 - lon1;
		double deltaLat = lat2 - lat1;

		// Apply Pythagorean theorem
		double x = deltaLon * Math.Cos((lat1 + lat2) / 2);
		double y = deltaLat;

		// Calculate distance in meters
		double distance = Math.Sqrt(x * x + y * y) * cEarthRadius;


		if (compareWithHaversineFromDegrees)
		{
			double heLat1 = (point2.Latitude.Degrees - point1.Latitude.Degrees) * Math.PI / 180.0;
			double heLon1 = (point2.Longitude.Degrees - point1.Longitude.Degrees) * Math.PI / 180.0;

			double a = Math.Sin(heLat1 / 2) * Math.Sin(heLat1 / 2) +
					Math.Cos(point1.Latitude.Degrees * Math.PI / 180.0) * Math.Cos(point2.Latitude.Degrees * Math.PI / 180.0) * Math.Sin(heLon1 / 2) * Math.Sin(heLon1 / 2);
			double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

			double dist3 = cEarthRadius * c;

			if (dist3 != distance)
			{
				double diff = Math.Abs(dist3 - distance);
			}
		}

		return distance;
	}

	/// <summary>
	/// Great-circle distance on a sphere of radius cEarthRadius using the haversine formula; for
	/// the 1° equator example it also gives about 111195 m.
	/// </summary>
	public static double CalculateHaversineDistance(GeoPoint point1, GeoPoint point2)
	{
		double lat1 = point1.Latitude.Radians;
		double lon1 = point1.Longitude.Radians;
		double lat2 = point2.Latitude.Radians;
		double lon2 = point2.Longitude.Radians;

		double r = cEarthRadius; // Radius of the Earth in meters
		double lat = lat2 - lat1;
		double lon = lon2 - lon1;
		// d is the squared half-chord between the points, in [0, 1]; 2·asin(√d) turns it into the
		// central angle in radians.
		double d = Math.Pow((Math.Sin(lat / 2)), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow((Math.Sin(lon / 2)), 2);
		double distance = 2 * r * Math.Asin(Math.Sqrt(d));

		return distance;
	}

	/// <summary>
	/// Orders points by their bearing from center relative to yaw. It runs the area-based
	/// orientation test on the result, but only logs a debug line when that test fails, and returns
	/// the ordering anyway.
	/// </summary>
	public static List<GeoPoint> SortPointsClockwise(List<GeoPoint> points, GeoPoint center, double yaw, bool print = false)
	{
		var angles = points.Select(point => RelativeAngleBetweenGeoPoints(center, point, yaw)).ToList();

		// ToDictionary throws ArgumentException if two entries are equal under GeoPoint's
		// equality, so the input must not repeat a point.
		var pointsWithAngles = points.Zip(angles, (x, y) => new { x, y }).ToDictionary(x => x.x, x => x.y);

		// Adding 90 before the modulo moves a relative angle of 270° to key 0, so the order starts
		// at the point 90° to the left of yaw. Example: relative angles 0, 90, 180, 270 get keys
		// 90, 180, 270, 0 and come out as 270, 0, 90, 180.
		var sortedPoints = pointsWithAngles.OrderBy(x => (x.Value + 90) % 360);

		if (print)
		{
			var centerLat = center.Latitude.Degrees;
			var centerLon = center.Longitude.Degrees;
			
			foreach (var point in sortedPoints)
			{
				var curPointLat = point.Key;
				var curPointAngle = (point.Value + yaw) % 360;
			}
		}

		var result = pointsWithAngles.OrderBy(x => (x.Value + 90) % 360).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();

		if (!IsSortedClockwise(result, center))
		{
			Logger.LogDebug("SortPointsClockwise failed!");
		}

		return  result;
	}


	public static List<GeoPoint> SortPointsClockwise(List<GeoPoint> points, GeoPoint center, bool print = false)
	{
		// Rejects null and any list of fewer than three points, since orientation is undefined
		// below a triangle.
		if (points == null || points.Count < 3)
			throw new ArgumentException("The list of points cannot be null or empty.");

		// When the area test already reports clockwise, the caller's own list instance is
		// returned, not a copy.
		if(IsSortedClockwise(points, center))
		{
			return points;
		}

		// Bearings come from the public overload, which returns values in [180, 540]; the constant
		// offset does not change their relative order.
		var angles = points.Select(point => (point, angle: RelativeAngleBetweenGeoPoints(center, point))).ToList();

		if (print)
		{
			Logger.LogDebug("SortPointsClockwise():");
			foreach (var (point, angle) in angles)
				Logger.LogDebug($"   Lat={point.Latitude:F4} Lon={point.Longitude:F4} Angle={angle:F2}");
		}
	


		// Ascending bearing order runs clockwise starting from due south, because the underlying
		// atan2 value starts at -180°.
		var ret = angles.OrderBy(x => x.Item2).Select(x => x.point).ToList();

		

		return ret;
	}



	/// <summary>
	/// Library azimuth from p1 to p2, minus yaw, wrapped into [0, 360) for azimuths in [0, 360) and
	/// yaw from -360 upward.
	/// </summary>
	private static double RelativeAngleBetweenGeoPoints(GeoPoint p1, GeoPoint p2, double yaw)
	{
		var angle = new PolarPoint(p1.getRangeAndBearing(p2)).Azimuth.Degrees;

		// Example: azimuth 30, yaw 350 gives (30 − 350 + 360) % 360 = 40; yaw -10 normalizes to
		// 350 first and gives the same result.
		return (((angle - ((yaw + 360) % 360)) + 360) % 360);
	}

	/// <summary>
	/// Initial great-circle bearing from p1 to p2, measured clockwise from north: y is the east
	/// component and x the north component of the direction.
	/// </summary>
	public static double RelativeAngleBetweenGeoPoints(GeoPoint p1, GeoPoint p2)
	{
		double deltaLon = p2.Longitude.Degrees - p1.Longitude.Degrees;
		deltaLon = ConvertToRadians(deltaLon);
		double y = Math.Sin(deltaLon) * Math.Cos(p2.Latitude.Radians);
		double x = Math.Cos(p1.Latitude.Radians) * Math.Sin(p2.Latitude.Radians) - Math.Sin(p1.Latitude.Radians) * Math.Cos(p2.Latitude.Radians) * Math.Cos(deltaLon);
		double angle = Math.Atan2(y, x) * (180 / Math.PI);
		// The +360 is applied without a modulo, so results lie in [180, 540]. Example: due north
		// gives 360 and due east on the equator gives 450.
		angle += 360;
		return angle;
	}



	/// <summary>
	/// Compares the lists pairwise by index, so the same points in a different order or rotation
	/// count as different. A count mismatch returns false before any element is read.
	/// </summary>
	public static bool ArePointListsSame(List<GeoPoint> list1, List<GeoPoint> list2)
	{
		if (list1.Count != list2.Count)
		{
			return false;
		}

		for (int i = 0; i < list1.Count; i++)
		{
			GeoPoint point1 = list1[i];
			GeoPoint point2 = list2[i];

			if (Math.Abs(point1.Latitude.Degrees - point2.Latitude.Degrees) > double.Epsilon ||
				Math.Abs(point1.Longitude.Degrees - point2.Longitude.Degrees) > double.Epsilon)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Shoelace test with longitude as x and latitude as y: a negative signed-area sum means
	/// clockwise on a north-up map. Example: (0,0) → (1,0) → (1,1) → (0,1) as (lat, lon) sums to
	/// −2, so it counts as clockwise. The center argument is not read.
	/// </summary>
	public static bool IsSortedClockwise(List<GeoPoint> points, GeoPoint center)
	{
		if (points.Count < 3)
		{
			Logger.LogDebug("IsSortedClockwise: too few points to determine orientation.");
			return false;
		}

		// Convert to (lat, lon) in degrees
		var coords = points.Select(p => (lat: p.Latitude.Degrees, lon: p.Longitude.Degrees)).ToList();

		// Normalize longitudes to avoid dateline splitting (~±180)
		double minLon = coords.Min(c => c.lon);
		// A longitude spread over 180° is treated as a dateline crossing, and negative longitudes
		// are shifted by +360 so the polygon is contiguous before the area is summed.
		if (coords.Max(c => c.lon) - minLon > 180)
		{
			// If your geography crosses the dateline, unwrap:
			coords = coords.Select(c => (c.lat, lon: c.lon < 0 ? c.lon + 360 : c.lon)).ToList();
		}

		// Accumulate signed area
		double area = 0.0;
		int n = coords.Count;
		for (int i = 0; i < n; i++)
		{
			// Tuples are (lat, lon), so deconstruction binds y to latitude and x to longitude.
			var (y1, x1) = coords[i];
			var (y2, x2) = coords[(i + 1) % n];
			area += (x1 * y2) - (x2 * y1);
		}

		// In a standard lat/lon system with x=lon, y=lat:
		// clockwise ⇒ negative area, ccw ⇒ positive area
		return area < 0;
	}



	/// <summary>
	/// Plain arithmetic mean of the degree values, with no dateline handling; an empty list makes
	/// Average throw InvalidOperationException.
	/// </summary>
	public static GeoPoint FindCenterPoint(List<GeoPoint> points)
	{
		var avgLongitude = points.Average(p => p.Longitude.Degrees);
		var avgLatitude = points.Average(p => p.Latitude.Degrees);
		// The nested initializers set Degrees on the angle objects that the new GeoPoint already
		// holds; they do not create new angle instances.
		return new GeoPoint()
		{
			Longitude = { Degrees = avgLongitude },
			Latitude = { Degrees = avgLatitude } 
		};
	}

	/// <summary>
	/// Chooses the greatest latitude and breaks ties by the smaller longitude. Strict comparisons
	/// keep the first index on a full tie, and an empty list throws at points[0].
	/// </summary>
	public static int FindNorthwestMostIndex(List<GeoPoint> points)
	{
		var northwestMost = points[0];
		var index = 0;
		for (var i = 1; i < points.Count; i++)
			if (points[i].Latitude > northwestMost.Latitude || points[i].Latitude == northwestMost.Latitude && points[i].Longitude < northwestMost.Longitude)
			{
				northwestMost = points[i];
				index = i;
			}

		return index;
	}

	/// <summary>
	/// Rotates the list so the northwest-most point comes first while keeping the cyclic order, and
	/// returns the original index as the offset. Example: five points with the northwest one at
	/// index 3 give order 3, 4, 0, 1, 2 and offset 3.
	/// </summary>
	public static (List<GeoPoint> pts, int offset) ResequencePointsFromNorthwestMostPoint(List<GeoPoint> points)
	{
		var index = FindNorthwestMostIndex(points);
		return (points.GetRange(index, points.Count - index).Concat(points.Take(index)).ToList(), index);
	}

	private static double GetAngle(GeoPoint center, GeoPoint point)
	{
		var deltaX = point.Longitude.Radians - center.Longitude.Radians;
		var angle = Math.Atan2(point.Latitude.Radians - center.Latitude.Radians, deltaX);
		if (angle < 0) angle += 2 * Math.PI;
		return angle * (180 / Math.PI); // Convert from radians to degrees
	}


	/// <summary>
	/// Checks that bearings relative to yaw never jump by more than 180° between neighbours, and
	/// that the closing span from the last point back to the first is just over 180° or more. Lists
	/// that are null or have fewer than three points return false.
	/// </summary>
	public static bool IsSortedClockwise(List<GeoPoint> points, GeoPoint center, double yaw)
	{
		if (points == null || points.Count < 3)
		{
			return false;
		}

		var angles = points.Select(point => RelativeAngleBetweenGeoPoints(center, point, yaw)).ToList();

		for (int i = 0; i < angles.Count - 1; i++)
		{
			// A jump over 180° in either direction is read as the sequence wrapping around or
			// reversing.
			if (Math.Abs(angles[i + 1] - angles[i]) > 180)
				return false;
		}

		double tolerance = 0.000001; // Some GIS software do not integrate last point in complex polygon, so we have to do this...
		// Example: angles 10, 100, 190 give a closing span of (360 − 190 + 10) % 360 = 180, which
		// passes the 180 − tolerance threshold.
		var lastSpan = (360 - angles[angles.Count - 1] + angles[0]) % 360;

		if (lastSpan > (180 - tolerance))
		{
			return true;
		}

		return false;


	}

	/// <summary>
	/// Projects P onto the infinite line through A and B, treating latitude as x and longitude as y
	/// in a flat plane. The result can lie beyond A or B, and only Latitude and Longitude are set
	/// on it.
	/// </summary>
	public static Position GetClosestPointOnLine(Position A, Position B, Position P)
	{
		// Equal latitudes or equal longitudes would give a zero or infinite slope, so these
		// axis-aligned cases are answered directly.
		if (B.Latitude == A.Latitude)
			return new Position { Latitude = A.Latitude, Longitude = P.Longitude };
		if (B.Longitude == A.Longitude)
			return new Position { Latitude = P.Latitude, Longitude = A.Longitude };
		var slope = (B.Longitude - A.Longitude) / (B.Latitude - A.Latitude);
		var intercept = -slope * A.Latitude + A.Longitude;

		var slope2 = -1 / slope;
		var intercept2 = -slope2 * P.Latitude + P.Longitude;

		var denominator = slope - slope2;

		// Intersection of the line with its perpendicular through P. Example: A(0,0), B(1,1),
		// P(1,0) give slope 1, perpendicular slope −1 with intercept 1, so x = 1/2 = 0.5 and y =
		// 0.5.
		var x = (intercept2 - intercept) / denominator;
		var y = slope * x + intercept;

		var ret = new Position
		{
			Latitude = x,
			Longitude = y
		};

		return ret;
	}
	
	/// <summary>
	/// Measures the distance in meters from pos to a capture line and returns the projected point
	/// through closestOnLine. With several captures it projects onto the line through the nearest
	/// capture and one of its neighbours; with one capture it uses the two extension positions.
	/// </summary>
	public static double FindDistanceBetweenLineAndPosition(int lineCaptureCount, Position extensionToStart, Position extensionFromEnd, Position pos, Func<int, Position> getPlannedPositionOfCaptureByIndex, out Position closestOnLine)
	{
		static double compute(Position start, Position end, Position position, out Position closestOnLine)
		{
			closestOnLine = GetClosestPointOnLine(start, end, position);
			return FindDistanceBetweenPositions(closestOnLine, position);
		}

		// A single capture cannot define a direction, so the supplied extension positions form the
		// line instead.
		if (lineCaptureCount == 1)
		{
			return compute(extensionToStart, extensionFromEnd, pos, out closestOnLine);
		}

		var minDistance = double.MaxValue;
		var indexOfNearestCapture = -1;
		for (var i = 0; i < lineCaptureCount; i++)
		{
			var distance = FindDistanceBetweenPositions(pos, getPlannedPositionOfCaptureByIndex(i));
			if (distance < minDistance)
			{
				minDistance = distance;
				indexOfNearestCapture = i;
			}
		}

		// The neighbour is the next capture, or the previous one when the nearest is last.
		// Example: with four captures and index 3 nearest, captures 3 and 2 form the line. With
		// zero captures the callback receives -1 and -2.
		var otherIndex = indexOfNearestCapture + 1 < lineCaptureCount ? indexOfNearestCapture + 1 : indexOfNearestCapture - 1;

		return compute(getPlannedPositionOfCaptureByIndex(indexOfNearestCapture), getPlannedPositionOfCaptureByIndex(otherIndex), pos, out closestOnLine);
	}

	/// <summary>
	/// Smallest distance from pos to the infinite lines through consecutive point pairs; each pair
	/// is projected with GetClosestPointOnLine.
	/// </summary>
	public static double FindDistanceBetweenLineAndPosition(List<Position> linePoints, Position pos)
	{
		// With fewer than two points the loop never runs and this 1e11 sentinel is returned.
		double ret = 1e11;

		for (int i = 1; i < linePoints.Count; i++)
		{
			var closestOnLine = GetClosestPointOnLine(linePoints[i-1], linePoints[i], pos);

			var dist = FindDistanceBetweenPositions(closestOnLine, pos);

			if (dist < ret)
			{
				ret = dist;
			}

		}

		return ret;
	}

	/// <summary>
	/// Spherical destination-point formula: starts at pos, heads along a bearing in degrees
	/// clockwise from north and travels distance meters, using the angular distance distance /
	/// cEarthRadius. Altitude and the attitude angles are copied unchanged. Example: from (0,0) at
	/// bearing 90 for 111195 m gives (0, 1°).
	/// </summary>
	public static Position CalculatePointWithDisplacement(Position pos, double angleInDegrees, double distance)
	{
		var radianAngle = MathExtended.ConvertToRadians(angleInDegrees);
		var ret = new Position();

		var latRad = Math.Asin(
				Math.Sin(MathExtended.ConvertToRadians(pos.Latitude)) * Math.Cos(distance / MathExtended.cEarthRadius) +
				Math.Cos(MathExtended.ConvertToRadians(pos.Latitude)) * Math.Sin(distance / MathExtended.cEarthRadius) * Math.Cos(radianAngle)
			);

		// The longitude is not wrapped, so a result past the antimeridian can exceed ±180°.
		var lonRad = MathExtended.ConvertToRadians(pos.Longitude) + Math.Atan2(
				Math.Sin(radianAngle) * Math.Sin(distance / MathExtended.cEarthRadius) * Math.Cos(MathExtended.ConvertToRadians(pos.Latitude)),
				Math.Cos(distance / MathExtended.cEarthRadius) - Math.Sin(MathExtended.ConvertToRadians(pos.Latitude)) * Math.Sin(latRad)
			);

		ret.Latitude = MathExtended.ConvertToDegrees(latRad);
		ret.Longitude = MathExtended.ConvertToDegrees(lonRad);
		ret.Altitude = pos.Altitude;
		ret.Pitch = pos.Pitch;
		ret.Roll = pos.Roll;
		ret.Yaw = pos.Yaw;

		return ret;
	}

	/// <summary>
	/// Multiplies the vector, held in Latitude/Longitude/Altitude as x/y/z, by the direction cosine
	/// matrix built from the roll, pitch and yaw of angles, and copies those angles onto the
	/// result.
	/// </summary>
	public static Position Rotate(Position angles, Position vector)
	{
		Position ret = new Position();
		var rollRadian = ConvertToRadians(angles.Roll);
		var pitchRadian = ConvertToRadians(angles.Pitch);
		var yawRadian = ConvertToRadians(angles.Yaw);

		var cosRoll = Math.Cos(rollRadian);
		var sinRoll = Math.Sin(rollRadian);
		var cosPitch = Math.Cos(pitchRadian);
		var sinPitch = Math.Sin(pitchRadian);
		var cosYaw = Math.Cos(yawRadian);
		var sinYaw = Math.Sin(yawRadian);

		// Yaw-pitch-roll direction cosine matrix: each row is a body axis expressed in the
		// reference frame, so applying it maps reference-frame vectors into the body frame.
		var DCM = new double[,] // 3x3 direction cosine matrix
		{
			{cosYaw * cosPitch, cosPitch * sinYaw, -sinPitch },
			{cosYaw * sinRoll * sinPitch - cosRoll * sinYaw , cosRoll * cosYaw + sinRoll * sinYaw * sinPitch, cosPitch * sinRoll },
			{sinRoll * sinYaw + cosRoll * cosYaw * sinPitch , cosRoll * sinYaw * sinPitch - cosYaw * sinRoll, cosRoll * cosPitch }
		};

		var pos = new double[] { vector.Latitude, vector.Longitude, vector.Altitude };

		var result = MatrixVectorMultiply(DCM, pos);

		ret.Latitude = result[0];
		ret.Longitude = result[1];
		ret.Altitude = result[2];

		ret.Yaw = angles.Yaw;
		ret.Roll = angles.Roll;
		ret.Pitch = angles.Pitch;

		return ret;
	}

	/// <summary>
	/// Builds Rr·(Rp·Ry) from separate axis rotations and applies it to the unit X vector; unlike
	/// the Fast variant it leaves the result's angle fields at their defaults.
	/// </summary>
	public static Position CalculateDirectionVectorFromDirectionAngles(Position angles)
	{
		Position ret = new Position();


		var rollRadian = ConvertToRadians(angles.Roll);
		var pitchRadian = ConvertToRadians(angles.Pitch);
		var yawRadian = ConvertToRadians(angles.Yaw);

		var cosRoll = Math.Cos(rollRadian);
		var sinRoll = Math.Sin(rollRadian);
		var cosPitch = Math.Cos(pitchRadian);
		var sinPitch = Math.Sin(pitchRadian);
		var cosYaw = Math.Cos(yawRadian);
		var sinYaw = Math.Sin(yawRadian);

		var Rp = new double[,] // 3x3 Y axis rotation matrix
		{
			{cosPitch, 0, -sinPitch },
			{ 0, 1, 0},
			{sinPitch, 0, cosPitch },
		};

		var Rr = new double[,] // 3x3 X axis rotation matrix
		{
		{ 1, 0, 0 },
		{ 0, cosRoll, -sinRoll },
		{ 0, sinRoll, cosRoll }
		};

		var Ry = new double[,] // 3x3 Z axis rotation matrix
		{
			{cosYaw, sinYaw, 0},
			{ -sinYaw, cosYaw, 0 },
			{ 0, 0 , 1}
		};

		// Yaw is applied first, then pitch, then roll; changing the multiplication order changes
		// the result whenever more than one angle is non-zero.
		var DCM = MatrixMatrixMultiply(Rp, Ry);
		var DCM2 = MatrixMatrixMultiply(Rr, DCM);


		// Unit vector along the X axis
		var pos = new double[] { 1, 0, 0 };

		var result = MatrixVectorMultiply(DCM2, pos);

		ret.Latitude = result[0];
		ret.Longitude = result[1];
		ret.Altitude = result[2];


		return ret;

	}

	/// <summary>
	/// Applies the single combined matrix from Rotate to the unit X vector, so the result is that
	/// matrix's first column, and copies the input angles. With zero roll it matches the
	/// three-matrix version: (cos pitch·cos yaw, −sin yaw, sin pitch·cos yaw).
	/// </summary>
	public static Position CalculateDirectionVectorFromDirectionAnglesFast(Position angles)
	{
		Position ret = new Position();


		var rollRadian = ConvertToRadians(angles.Roll);
		var pitchRadian = ConvertToRadians(angles.Pitch);
		var yawRadian = ConvertToRadians(angles.Yaw);

		var cosRoll = Math.Cos(rollRadian);
		var sinRoll = Math.Sin(rollRadian);
		var cosPitch = Math.Cos(pitchRadian);
		var sinPitch = Math.Sin(pitchRadian);
		var cosYaw = Math.Cos(yawRadian);
		var sinYaw = Math.Sin(yawRadian);

		var DCM = new double[,] // 3x3 direction cosine matrix
		{
			{cosYaw * cosPitch, cosPitch * sinYaw, -sinPitch },
			{cosYaw * sinRoll * sinPitch - cosRoll * sinYaw , cosRoll * cosYaw + sinRoll * sinYaw * sinPitch, cosPitch * sinRoll },
			{sinRoll * sinYaw + cosRoll * cosYaw * sinPitch , cosRoll * sinYaw * sinPitch - cosYaw * sinRoll, cosRoll * cosPitch }
		};

		// Unit vector along the X axis
		var pos = new double[] { 1, 0, 0 };

		// Example: all angles zero give (1, 0, 0); pitch −90 with zero yaw and roll gives about
		// (0, 0, −1), pointing down the altitude axis.
		var result = MatrixVectorMultiply(DCM, pos);

		ret.Latitude = result[0];
		ret.Longitude = result[1];
		ret.Altitude = result[2];
		ret.Yaw = angles.Yaw;
		ret.Roll = angles.Roll;
		ret.Pitch = angles.Pitch;

		return ret;

	}

	public static Position CalculateDirectionVectorFromDirectionAngles2(Position angles)
	{
		Position ret = new Position();


		var rollRadian = ConvertToRadians(angles.Roll);
		var pitchRadian = ConvertToRadians(angles.Pitch);
		var yawRadian = ConvertToRadians(angles.Yaw);

		ret.Latitude = Math.Cos(rollRadian);
		ret.Longitude = Math.Cos(pitchRadian);
		ret.Altitude = Math.Cos(yawRadian);


		return ret;

	}


	/// <summary>
	/// Follows the line from pos0 through pos1 to the altitude-zero plane. Only a downward
	/// direction can meet it; any other direction is logged and pos1 is returned unchanged.
	/// </summary>
	public static Position Intersect(Position pos0, Position pos1)
	{
		double[] direction = { pos1.Latitude - pos0.Latitude, pos1.Longitude - pos0.Longitude, pos1.Altitude - pos0.Altitude };
		//Calculate the parameter t at the point where the line 
		//crosses a horizontal plane
		if (direction[2] < 0) // if the altitude component of the direction is less than 0, the direction vector is pointing downwards and thus intersects
		{
			// Parameter where altitude reaches zero. Example: pos0 at altitude 100 and pos1 at 90
			// give t = 10, ten times the pos0→pos1 step. When pos0 is already below zero, t is
			// negative and the point lies behind pos0.
			double t = -pos0.Altitude / direction[2];
			Position ret = new Position();
			ret.Latitude = pos0.Latitude + t * direction[0];
			ret.Longitude = pos0.Longitude + t * direction[1];
			ret.Altitude = pos0.Altitude + t * direction[2];

			return ret;
		}
		ApplicationLog.Logs["FlightPlanLog"]?.LogInformation("Not pointing downwards");

		return pos1;

	}

	/// <summary>
	/// Lat/lon degrees become a library point; altitude and attitude are dropped.
	/// </summary>
	public static GeoPoint PositionToGeoPoint(Position position)
	{
		return new LatLongPoint(new DegreeAngle(position.Latitude), new DegreeAngle(position.Longitude));
	}

	/// <summary>
	/// Same conversion with the altitude kept as a Meter value.
	/// </summary>
	public static GeoPoint3D PositionToGeoPoint3D(Position position)
	{
		return new GeoPoint3D(PositionToGeoPoint(position), new Meter(position.Altitude));
	}

	/// <summary>
	/// Only latitude and longitude carry over; every other Position field keeps its default.
	/// </summary>
	public static Position GeoPointToPosition(GeoPoint geoPoint)
	{
		return new Position()
		{
			Latitude = geoPoint.Latitude.Degrees,
			Longitude = geoPoint.Longitude.Degrees,
		};
	}

	/// <summary>
	/// Library azimuth in degrees from startPos to endPos; no further normalization is applied
	/// here.
	/// </summary>
	public static double CalculateBearing(Position startPos, Position endPos)
	//Calculates the angle between a startPos and endPos
	{
		LatLongPoint FromPoint = new(new DegreeAngle(startPos.Latitude), new DegreeAngle(startPos.Longitude));
		LatLongPoint ToPoint = new(new DegreeAngle(endPos.Latitude), new DegreeAngle(endPos.Longitude));
		return new PolarPoint(FromPoint.getRangeAndBearing(ToPoint)).Azimuth.Degrees;
	}

	//Normalizes the angle a to the range [0, 360[
	public static double AbsAngleDegrees(double a)
	{
		// The inner modulo can stay negative in C#, so 360 is added before the final modulo.
		// Example: -30 → 330, 725 → 5, -725 → 355.
		return (360 + (a % 360)) % 360;
	}

	//Calculates the signed angle between a and b
	public static double DeltaAngleDegrees(double a, double b)
	{
		// Gives the shortest signed rotation from a to b: a=30, b=10 → −20; a=10, b=350 → −20;
		// a=350, b=10 → +20.
		double delta = Math.Abs(AbsAngleDegrees(a) - AbsAngleDegrees(b));

		// The sign flips when the raw difference is 180 or more, because the short way round then
		// runs the other direction; an exact 180 gives −180 when a < b and +180 when a > b.
		int sign = (AbsAngleDegrees(a) > AbsAngleDegrees(b)) ^ (delta >= 180.0) ? -1 : 1;

		return ((180 - Math.Abs(delta - 180)) * sign);
	}

	public static double NormalizeAngleTo180Degrees(double angle)
	{
		// Maps into [-180, 180): 190 → −170, 180 → −180, −190 → 170.
		return (((angle + 180) % 360) + 360) % 360 - 180;
	}

	/// <summary>
	/// Fixed 3×3 product: larger arrays are read only in their top-left 3×3 block, and smaller ones
	/// throw IndexOutOfRangeException.
	/// </summary>
	public static double[,] MatrixMatrixMultiply(double[,] a, double[,] b)
	{
		double[,] ret = new double[3, 3];

		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				ret[i, j] = 0.0f;
				for (int k = 0; k < 3; k++)
				{
					ret[i, j] += a[i, k] * b[k, j];
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Fixed 3×3 matrix times 3-vector, with the same size assumptions as MatrixMatrixMultiply.
	/// </summary>
	public static double[] MatrixVectorMultiply(double[,] a, double[] b)
	{
		double[] ret = new double[3];

		for (int i = 0; i < 3; i++)
		{
			ret[i] = 0.0f;
			for (int j = 0; j < 3; j++)
			{
				ret[i] += a[i, j] * b[j];
			}
		}
		return ret;
	}

	/// <summary>
	/// Cross product a × b; swapping the arguments negates the result.
	/// </summary>
	public static double[] VectorVectorCross(double[] a, double[] b)
	{
		return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
	}


	/// <summary>
	/// Computes the eight corners of a view frustum. viewDirection sets the plane centers,
	/// forwardDirection sets the height axis and their cross product sets the width axis. fov is in
	/// radians because it goes straight into Math.Tan. Corners land at the intended size only when
	/// both directions are perpendicular unit vectors.
	/// </summary>
	public static Position[] CalculateFrustum(Position viewer, Position viewDirection, Position forwardDirection, double fov, double nearDistance, double farDistance, double aspectRatio)
	{
		ApplicationLog.Logs["FlightPlanLog"]?.LogInformation("CalcFrustrum: Fov={0}   Near={1}    Far={2}   Ratio={3}", fov, nearDistance, farDistance, aspectRatio);
		// Plane size grows linearly with distance. Example: fov π/2 at distance 2000 gives height
		// 2·tan(π/4)·2000 = 4000, and width 4000 at aspect ratio 1.
		var nearPlaneHeight = 2 * Math.Tan(fov / 2) * nearDistance;
		var nearPlaneWidth = nearPlaneHeight * aspectRatio;
		var farPlaneHeight = 2 * Math.Tan(fov / 2) * farDistance;
		var farPlaneWidth = farPlaneHeight * aspectRatio;


		Position nearPlaneCenter = new Position();
		Position farPlaneCenter = new Position();


		// Plane centers lie along viewDirection scaled by each distance, so its length scales the
		// distances too.
		nearPlaneCenter.Latitude = viewer.Latitude + (viewDirection.Latitude * nearDistance);
		nearPlaneCenter.Longitude = viewer.Longitude + (viewDirection.Longitude * nearDistance);
		nearPlaneCenter.Altitude = viewer.Altitude + (viewDirection.Altitude * nearDistance);
		farPlaneCenter.Latitude = viewer.Latitude + (viewDirection.Latitude * farDistance);
		farPlaneCenter.Longitude = viewer.Longitude + (viewDirection.Longitude * farDistance);
		farPlaneCenter.Altitude = viewer.Altitude + (viewDirection.Altitude * farDistance);

		Position nearTopLeft = new Position();
		Position nearTopRight = new Position();
		Position nearBottomLeft = new Position();
		Position nearBottomRight = new Position();
		Position farTopLeft = new Position();
		Position farTopRight = new Position();
		Position farBottomLeft = new Position();
		Position farBottomRight = new Position();


		double[] crossProduct = { forwardDirection.Latitude, forwardDirection.Longitude, forwardDirection.Altitude };
		double[] viewDirectionArray = { viewDirection.Latitude, viewDirection.Longitude, viewDirection.Altitude };

		// forward × view gives the sideways width axis; if the two are parallel it is zero and
		// every plane collapses to a line.
		var cross = VectorVectorCross(crossProduct, viewDirectionArray);

		Position planeDirection = new Position();
		planeDirection.Latitude = cross[0];
		planeDirection.Longitude = cross[1];
		planeDirection.Altitude = cross[2];

		nearTopLeft.Latitude = nearPlaneCenter.Latitude + ((forwardDirection.Latitude * nearPlaneHeight / 2)) - ((planeDirection.Latitude) * nearPlaneWidth / 2);
		nearTopLeft.Longitude = nearPlaneCenter.Longitude + ((forwardDirection.Longitude * nearPlaneHeight / 2)) - ((planeDirection.Longitude) * nearPlaneWidth / 2);
		nearTopLeft.Altitude = nearPlaneCenter.Altitude + ((forwardDirection.Altitude * nearPlaneHeight / 2)) - ((planeDirection.Altitude) * nearPlaneWidth / 2);

		nearTopRight.Latitude = nearPlaneCenter.Latitude + ((forwardDirection.Latitude * nearPlaneHeight / 2)) + ((planeDirection.Latitude) * nearPlaneWidth / 2);
		nearTopRight.Longitude = nearPlaneCenter.Longitude + ((forwardDirection.Longitude * nearPlaneHeight / 2)) + ((planeDirection.Longitude) * nearPlaneWidth / 2);
		nearTopRight.Altitude = nearPlaneCenter.Altitude + ((forwardDirection.Altitude * nearPlaneHeight / 2)) + ((planeDirection.Altitude) * nearPlaneWidth / 2);

		nearBottomLeft.Latitude = nearPlaneCenter.Latitude - ((forwardDirection.Latitude * nearPlaneHeight / 2)) - ((planeDirection.Latitude) * nearPlaneWidth / 2);
		nearBottomLeft.Longitude = nearPlaneCenter.Longitude - ((forwardDirection.Longitude * nearPlaneHeight / 2)) - ((planeDirection.Longitude) * nearPlaneWidth / 2);
		nearBottomLeft.Altitude = nearPlaneCenter.Altitude - ((forwardDirection.Altitude * nearPlaneHeight / 2)) - ((planeDirection.Altitude) * nearPlaneWidth / 2);

		nearBottomRight.Latitude = nearPlaneCenter.Latitude - ((forwardDirection.Latitude * nearPlaneHeight / 2)) + ((planeDirection.Latitude) * nearPlaneWidth / 2);
		nearBottomRight.Longitude = nearPlaneCenter.Longitude - ((forwardDirection.Longitude * nearPlaneHeight / 2)) + ((planeDirection.Longitude) * nearPlaneWidth / 2);
		nearBottomRight.Altitude = nearPlaneCenter.Altitude - ((forwardDirection.Altitude * nearPlaneHeight / 2)) + ((planeDirection.Altitude) * nearPlaneWidth / 2);



		farTopLeft.Latitude = farPlaneCenter.Latitude + ((forwardDirection.Latitude * farPlaneHeight / 2)) - ((planeDirection.Latitude) * farPlaneWidth / 2);
		farTopLeft.Longitude = farPlaneCenter.Longitude + ((forwardDirection.Longitude * farPlaneHeight / 2)) - ((planeDirection.Longitude) * farPlaneWidth / 2);
		farTopLeft.Altitude = farPlaneCenter.Altitude + ((forwardDirection.Altitude * farPlaneHeight / 2)) - ((planeDirection.Altitude) * farPlaneWidth / 2);

		farTopRight.Latitude = farPlaneCenter.Latitude + ((forwardDirection.Latitude * farPlaneHeight / 2)) + ((planeDirection.Latitude) * farPlaneWidth / 2);
		farTopRight.Longitude = farPlaneCenter.Longitude + ((forwardDirection.Longitude * farPlaneHeight / 2)) + ((planeDirection.Longitude) * farPlaneWidth / 2);
		farTopRight.Altitude = farPlaneCenter.Altitude + ((forwardDirection.Altitude * farPlaneHeight / 2)) + ((planeDirection.Altitude) * farPlaneWidth / 2);

		farBottomLeft.Latitude = farPlaneCenter.Latitude - ((forwardDirection.Latitude * farPlaneHeight / 2)) - ((planeDirection.Latitude) * farPlaneWidth / 2);
		farBottomLeft.Longitude = farPlaneCenter.Longitude - ((forwardDirection.Longitude * farPlaneHeight / 2)) - ((planeDirection.Longitude) * farPlaneWidth / 2);
		farBottomLeft.Altitude = farPlaneCenter.Altitude - ((forwardDirection.Altitude * farPlaneHeight / 2)) - ((planeDirection.Altitude) * farPlaneWidth / 2);

		farBottomRight.Latitude = farPlaneCenter.Latitude - ((forwardDirection.Latitude * farPlaneHeight / 2)) + ((planeDirection.Latitude) * farPlaneWidth / 2);
		farBottomRight.Longitude = farPlaneCenter.Longitude - ((forwardDirection.Longitude * farPlaneHeight / 2)) + ((planeDirection.Longitude) * farPlaneWidth / 2);
		farBottomRight.Altitude = farPlaneCenter.Altitude - ((forwardDirection.Altitude * farPlaneHeight / 2)) + ((planeDirection.Altitude) * farPlaneWidth / 2);

		// Index order matters to callers: far BL, far TL, far BR, far TR, then near TL, near TR,
		// near BL, near BR. This differs from the far-plane-only method.
		return new Position[] { farBottomLeft, farTopLeft, farBottomRight, farTopRight, nearTopLeft, nearTopRight, nearBottomLeft, nearBottomRight };
	}

	/// <summary>
	/// Far-plane half of CalculateFrustum with the same geometry, returning corners in the order
	/// TL, TR, BL, BR.
	/// </summary>
	public static Position[] CalculateFrustumOnlyFarPlane(Position viewer, Position viewDirection, Position forwardDirection, double fov, double farDistance, double aspectRatio)
	{
		var farPlaneHeight = 2 * Math.Tan(fov / 2) * farDistance;
		var farPlaneWidth = farPlaneHeight * aspectRatio;

		Position farPlaneCenter = new Position();
		farPlaneCenter.Latitude = viewer.Latitude + viewDirection.Latitude * farDistance;
		farPlaneCenter.Longitude = viewer.Longitude + viewDirection.Longitude * farDistance;
		farPlaneCenter.Altitude = viewer.Altitude + viewDirection.Altitude * farDistance;

		Position farTopLeft = new Position();
		Position farTopRight = new Position();
		Position farBottomLeft = new Position();
		Position farBottomRight = new Position();

		double[] crossProduct = { forwardDirection.Latitude, forwardDirection.Longitude, forwardDirection.Altitude };
		double[] viewDirectionArray = { viewDirection.Latitude, viewDirection.Longitude, viewDirection.Altitude };

		var cross = VectorVectorCross(crossProduct, viewDirectionArray);

		Position planeDirection = new Position();
		planeDirection.Latitude = cross[0];
		planeDirection.Longitude = cross[1];
		planeDirection.Altitude = cross[2];

		farTopLeft.Latitude = farPlaneCenter.Latitude + ((forwardDirection.Latitude * farPlaneHeight / 2)) - ((planeDirection.Latitude) * farPlaneWidth / 2);
		farTopLeft.Longitude = farPlaneCenter.Longitude + ((forwardDirection.Longitude * farPlaneHeight / 2)) - ((planeDirection.Longitude) * farPlaneWidth / 2);
		farTopLeft.Altitude = farPlaneCenter.Altitude + ((forwardDirection.Altitude * farPlaneHeight / 2)) - ((planeDirection.Altitude) * farPlaneWidth / 2);

		farTopRight.Latitude = farPlaneCenter.Latitude + ((forwardDirection.Latitude * farPlaneHeight / 2)) + ((planeDirection.Latitude) * farPlaneWidth / 2);
		farTopRight.Longitude = farPlaneCenter.Longitude + ((forwardDirection.Longitude * farPlaneHeight / 2)) + ((planeDirection.Longitude) * farPlaneWidth / 2);
		farTopRight.Altitude = farPlaneCenter.Altitude + ((forwardDirection.Altitude * farPlaneHeight / 2)) + ((planeDirection.Altitude) * farPlaneWidth / 2);

		farBottomLeft.Latitude = farPlaneCenter.Latitude - ((forwardDirection.Latitude * farPlaneHeight / 2)) - ((planeDirection.Latitude) * farPlaneWidth / 2);
		farBottomLeft.Longitude = farPlaneCenter.Longitude - ((forwardDirection.Longitude * farPlaneHeight / 2)) - ((planeDirection.Longitude) * farPlaneWidth / 2);
		farBottomLeft.Altitude = farPlaneCenter.Altitude - ((forwardDirection.Altitude * farPlaneHeight / 2)) - ((planeDirection.Altitude) * farPlaneWidth / 2);

		farBottomRight.Latitude = farPlaneCenter.Latitude - ((forwardDirection.Latitude * farPlaneHeight / 2)) + ((planeDirection.Latitude) * farPlaneWidth / 2);
		farBottomRight.Longitude = farPlaneCenter.Longitude - ((forwardDirection.Longitude * farPlaneHeight / 2)) + ((planeDirection.Longitude) * farPlaneWidth / 2);
		farBottomRight.Altitude = farPlaneCenter.Altitude - ((forwardDirection.Altitude * farPlaneHeight / 2)) + ((planeDirection.Altitude) * farPlaneWidth / 2);

		return new Position[] { farTopLeft, farTopRight, farBottomLeft, farBottomRight };
	}


	/// <summary>
	/// Builds a level attitude and a straight-down view 2000 above the origin, then computes the
	/// far plane with a 90° field of view.
	/// </summary>
	public static void TestFrustum()
	{
		Position p = new Position();

		p.Latitude = 0.0;
		p.Longitude = 0.0;
		p.Altitude = 2000;
		p.Pitch = 0.0;
		p.Roll = 0.0;
		p.Yaw = 0.0;


		var dir = CalculateDirectionVectorFromDirectionAnglesFast(p);

		Logger.LogInformation("Direction: {0}, {1}, {2}", dir.Latitude, dir.Longitude, dir.Altitude);


		p.Latitude = 0.0;
		p.Longitude = 0.0;
		p.Altitude = 2000;
		p.Pitch = 0.0;
		p.Roll = 0.0;
		p.Yaw = 0.0;

		var posDir = CalculateDirectionVectorFromDirectionAnglesFast(p);

		Position viewDir = new Position();
		viewDir.Yaw = 0.0;
		viewDir.Roll = 0.0;
		viewDir.Pitch = -90.0;

		// Pitch −90 turns the view vector to about (0, 0, −1), while posDir stays (1, 0, 0).
		viewDir = CalculateDirectionVectorFromDirectionAnglesFast(viewDir);

		// Tracing this call: the far center is at about (0, 0, 0), the cross product (1,0,0) ×
		// (0,0,−1) is (0, 1, 0), and the 4000-wide plane gives corners of about TL (2000, −2000,
		// 0), TR (2000, 2000, 0), BL (−2000, −2000, 0) and BR (−2000, 2000, 0).
		var frustrum = CalculateFrustumOnlyFarPlane(p, viewDir, posDir, ConvertToRadians(90.0), p.Altitude, 1.0);
	}
}
