/*
 * Navigation computes range and bearing, route points, arrival time and closest point of approach
 * between geographic positions, using great-circle, rhumb-line or geodesic formulas. Two
 * primitives carry everything else: getRangeAndBearing turns two positions into a polar offset
 * (azimuth, range and altitude difference), and getOffset applies such an offset to a position.
 * Route sampling, ETA and CPA are built from those two primitives. The spheroid values Module1.oj,
 * Module1.ok and Module1.oi are shared static state. They are written only by
 * setDefaultSpheroidModel and read at call time by the range scaling and the rhumb-line and
 * geodesic formulas, so every later call in the process sees the last spheroid set.
 */
using System.Collections.Generic;
using static System.Math;

namespace SolviZa;

public class Navigation
{

	/// <summary>
	/// Selects the formula family in getRangeAndBearing and getOffset; getClosestPointOfApproach
	/// handles RhumbLine itself and treats every other value as GreatCircle.
	/// </summary>
	public enum TravelPath
	{

		GreatCircle,

		RhumbLine,

		Geodesic
	}

    /**
	 * Gets the geographic points on a route between two positions. 
	 * 
	 * @param origin The origin.
	 * @param destination The destination.
	 * @param travelPath Indicator for the type of travel path.
	 * @param numberOfRoutePoints Number of route points between origin and destination.
	 * @return The points on the route.
	 */
    public static List<GeoPoint3D> getGeographicPath(PositionedModel origin, PositionedModel destination,
        TravelPath travelPath, uint numberOfRoutePoints)
    {
        // Delegates to the position overload using each model's Position3D, so the models' speed
        // and heading play no part in the path.
        var destPos = destination.Position3D;
        return getGeographicPath(origin.Position3D, destPos, travelPath, numberOfRoutePoints);
    }

    /**
	 * Gets the geographic points on a route between two positions.
	 *
	 * @param origin The origin position.
	 * @param destination The destination position.
	 * @param travelPath Indicator for the type of travel path.
	 * @param numberOfRoutePoints Number of route points between origin and destination.
	 * @return The points on the route.
	 */
    public static List<GeoPoint3D> getGeographicPath(GeoPoint3D origin, GeoPoint3D destination,
        TravelPath travelPath, uint numberOfRoutePoints)
    {
        // The list always starts with origin and ends with destination, so even a count of 0, 1 or
        // 2, or equal positions, gives exactly those two points.
        List<GeoPoint3D> geoPath = new List<GeoPoint3D>(1);
        geoPath.Add(origin);
        if (numberOfRoutePoints > 2 && origin != destination)
        {
            // Range and bearing are computed once from origin, and every intermediate point is an
            // offset from origin rather than from the previous point, so errors do not build up
            // along the route.
            var rangeAndBearing = getRangeAndBearing(origin, destination, travelPath);
            // Example: numberOfRoutePoints = 5 gives inverseScale 0.25, so the loop runs for i =
            // 1..3 and places points at 25%, 50% and 75% of the range; with origin and destination
            // that makes 5 points.
            double inverseScale = 1.0d / (numberOfRoutePoints - 1);
            Angle brg = rangeAndBearing.Azimuth;
            WorldDistance range = rangeAndBearing.Range;
            Angle elevation = rangeAndBearing.Elevation;
            for (uint i = 1; i < numberOfRoutePoints - 1; i++)
            {
                // The same PolarPoint3D is reused; only its range is replaced, so azimuth and
                // elevation stay as measured at origin for every point.
                rangeAndBearing.setCoordinates(brg, new Meter(range.MeterValue * (i * inverseScale)),
                    elevation);
                var routePos = getOffset(origin, rangeAndBearing, travelPath);
                geoPath.Add(routePos);
            }

            geoPath.Add(destination);
        }
        else
        {
            geoPath.Add(destination);
        }

        return geoPath;
    }

    /**
	 * Gets the estimated time of arrival for a moving model and a destination position.
	 *
	 * @param movingModel The moving model.
	 * @param destinationPosition The destination position.
	 * @param travelPath Travel path.
	 * @return The ETA in seconds. Zero if origin == destination.
	 */
    public static long getEstimatedTimeOfArrival(PositionedModel movingModel, GeoPoint3D destinationPosition,
        TravelPath travelPath)
    {
        long eta = 0;
        // Equal positions give 0. A zero horizontal speed never arrives and gives long.MaxValue.
        if (movingModel.Position3D != destinationPosition)
        {
            Speed sog = movingModel.HorizontalSpeed;
            // A horizontal speed at or below Module1.os counts as not moving and yields
            // long.MaxValue rather than a division by a tiny speed.
            if (sog.MetersPerSecondValue <= Module1.os)
            {
                eta = long.MaxValue;
            }
            else
            {
                // Range over speed, truncated toward zero by the int cast; for example, 10,000 m
                // at 3 m/s gives 3333.33, which becomes 3333 s.
                eta = (int) (getRangeAndBearing(movingModel.Position3D, destinationPosition, travelPath).Range.MeterValue /
                             sog.MetersPerSecondValue);
            }
        }
        return eta;
    }

    /**
	 * Calculates the CPA of two moving objects with constant speed and direction.
	 *
	 * @param firstPosition Position of the first object.
	 * @param firstSpeed Speed of the first object.
	 * @param firstBearing Bearing of the first object.
	 * @param secondPosition Position of the second object.
	 * @param secondSpeed Speed of the second object.
	 * @param secondBearing Bearing of the second object.
	 * @param travelPath Kind of path in simulation plane.
	 * @return the CPA of two moving objects.
	 */
    public static CPAData getClosestPointOfApproach(GeoPoint3D firstPosition, Speed firstSpeed, Azimuth firstBearing,
        GeoPoint3D secondPosition, Speed secondSpeed, Azimuth secondBearing, TravelPath travelPath)
    {
        // These defaults are returned unchanged when the great-circle intersection is null, and
        // otherwise are overwritten by the branch that runs.
        WorldDistance minDistance = new Meter();
        GeoPoint3D firstCPA = new GeoPoint3D();
        GeoPoint3D secondCPA = new GeoPoint3D();
        double timeOfCPA = 0;


        // Rhumb lines are treated as straight lines on a flat plane: relative position and
        // velocity in x/y, then the classic t = -(r·v)/(v·v). Equal velocities give time zero.
        if (travelPath == TravelPath.RhumbLine)
        {
            // Rhumb branch: the rhumb range and bearing from first to second become a flat
            // relative position. The x parts use the cosine of the bearing and the y parts use the
            // sine, for positions and velocities alike.
            PolarPoint3D rangeAndBearing = getRangeAndBearing(firstPosition, secondPosition, TravelPath.RhumbLine);
            WorldDistance rng = rangeAndBearing.Range;
            Angle brg = rangeAndBearing.Azimuth;
            // x-component of the range between the two points
            double xr = rng.MeterValue * Cos(brg.Radians);
            // y-component of the range between the two points
            double yr = rng.MeterValue * Sin(brg.Radians);
            // 1st object x-velocity
            double xv = (firstSpeed.MetersPerSecondValue * Cos(firstBearing.AngleValue.Radians));
            // 2nd object x-velocity
            double xvv = (secondSpeed.MetersPerSecondValue * Cos(secondBearing.AngleValue.Radians));
            // 1st object y-velocity
            double yv = (firstSpeed.MetersPerSecondValue * Sin(firstBearing.AngleValue.Radians));
            // 2nd object y-velocity
            double yvv = (secondSpeed.MetersPerSecondValue * Sin(secondBearing.AngleValue.Radians));
            // Squared speed of the second object relative to the first; if it is at or below
            // Module1.os, the velocities are treated as equal and the time is zero.
            double relSpeedSq = (yvv - yv) * (yvv - yv) + (xvv - xv) * (xvv - xv);
            // Time of closest point of approach
            timeOfCPA = relSpeedSq <= Module1.os ? 0 : -((yvv - yv) * yr + (xvv - xv) * xr) * 2 / (((yvv - yv) * (yvv - yv) + (xvv - xv) * (
                xvv - xv)) * 2);
        }
        else
        {
            // Overwriting travelPath means Geodesic requests also use great-circle formulas for
            // the final offsets and the range at the end of the method.
            travelPath = TravelPath.GreatCircle;
            // Get the distance between first position and second position
            WorldDistance distanceBtwPositions =
                getRangeAndBearing(firstPosition, secondPosition, TravelPath.GreatCircle).Range;

            // if both speed are zero
            if (firstSpeed.MetersPerSecondValue <= Module1.os &&
                secondSpeed.MetersPerSecondValue <= Module1.os)
            {
                // With both models stationary, the current separation is the CPA at time zero.
                return new CPAData(distanceBtwPositions, 0, firstPosition, secondPosition);
            }

            // Calculate a point ahead of both models in their headings to define their great circles
            var offsetMod1 = new Meter(firstSpeed.MetersPerSecondValue *
                                       5000);
            // A point ahead on each heading, at speed × 5000, fixes each track's great circle. A
            // stationary model gets a zero offset, so its point equals its position.
            var movingPos1 = getOffset(firstPosition,
                new PolarPoint3D(firstBearing.AngleValue, offsetMod1,
                    new Angle()), TravelPath.GreatCircle);

            offsetMod1 = new Meter(secondSpeed.MetersPerSecondValue * 5000);
            GeoPoint3D movingPos2 = getOffset(secondPosition,
                new PolarPoint3D(secondBearing.AngleValue, offsetMod1,
                    new Angle()), TravelPath.GreatCircle);

            GeoPoint p1 = movingPos1.GeoPoint2D;
            // The plane of each track is taken as Module1.crossProduct of the position and its
            // point ahead, normalized to unit length so that dot products between planes fall in
            // [−1, 1].
            WorldPoint3D v1 = Module1.crossProduct(firstPosition.GeoPoint2D, p1);
            p1 = movingPos2.GeoPoint2D;
            WorldPoint3D v2 = Module1.crossProduct(secondPosition.GeoPoint2D, p1);
            v1 = Module1.normalize(v1, Module1.vectorLength(v1));
            v2 = Module1.normalize(v2, Module1.vectorLength(v2));
            // First model stationary: the plane through second and first is compared with second's
            // track plane. A dot product within Module1.os of +1 means first lies ahead on
            // second's circle, so they meet; within Module1.os of −1 means it lies behind, so the
            // current positions are the CPA at time zero.
            if (firstSpeed.MetersPerSecondValue <= Module1.os)
            {
                p1 = firstPosition.GeoPoint2D;
                WorldPoint3D tmpV = Module1.crossProduct(secondPosition.GeoPoint2D, p1);
                tmpV = Module1.normalize(tmpV, Module1.vectorLength(tmpV));
                double dp1 = Module1.dotProduct(tmpV, v2);
                if (dp1 <= Module1.os + 1 && dp1 >= 1 - Module1.os)
                {
                    minDistance = new Meter();
                    secondCPA = new GeoPoint3D(firstPosition.GeoPoint2D, secondPosition.Altitude);
                    // Time for the second model to reach the first; for example, 6000 m at 12 m/s
                    // gives 500 s. The CPA uses the first model's latitude and longitude with the
                    // second model's altitude.
                    double idTime = distanceBtwPositions.MeterValue /
                                    Abs(secondSpeed.MetersPerSecondValue);
                    return new CPAData(minDistance, (long) idTime, firstPosition, secondCPA);
                }

                if (dp1 <= Module1.os - 1 && dp1 >= -1 - Module1.os)
                {
                    return new CPAData(distanceBtwPositions, 0, firstPosition, secondPosition);
                }
            }

            // Mirror of the case above with the second model stationary and the first model moving
            // toward it.
            if (secondSpeed.MetersPerSecondValue <= Module1.os)
            {
                p1 = secondPosition.GeoPoint2D;
                WorldPoint3D tmpV = Module1.crossProduct(firstPosition.GeoPoint2D, p1);
                tmpV = Module1.normalize(tmpV, Module1.vectorLength(tmpV));
                double dp1 = Module1.dotProduct(tmpV, v1);
                if (dp1 <= Module1.os + 1 && dp1 >= 1 - Module1.os)
                {
                    minDistance = new Meter();
                    firstCPA = new GeoPoint3D(secondPosition.GeoPoint2D, firstPosition.Altitude);
                    double idTime = distanceBtwPositions.MeterValue / Abs(firstSpeed.MetersPerSecondValue);
                    return new CPAData(minDistance, (long) idTime, firstCPA, secondPosition);
                }

                if (dp1 <= Module1.os - 1 && dp1 >= -1 - Module1.os)
                {
                    return new CPAData(distanceBtwPositions, 0, firstPosition, secondPosition);
                }
            }

            // Compares the two track planes: a dot product near +1 means the same great circle in
            // the same direction, near −1 means the same circle in opposite directions, and
            // anything else means the circles cross and the flat-projection solution below is
            // used.
            double dp = Module1.dotProduct(v1, v2);
            bool v1TowardV2 = false;
            bool sameGreatCircle = true;
            if (dp <= Module1.os + 1 && dp >= 1 - Module1.os)
            {
                // great circles are identical
            }
            else if (dp <= Module1.os - 1 && dp >= -1 - Module1.os)
            {
                v1TowardV2 = true;
            }
            else
            {
                sameGreatCircle = false;
                // The two circles meet at two antipodal points; null is returned only when a
                // circle's two defining points are equal.
                var circleIntersection = getGreatCircleIntersection(firstPosition.GeoPoint2D,
                    movingPos1.GeoPoint2D,
                    secondPosition.GeoPoint2D, movingPos2.GeoPoint2D);
                if (circleIntersection == null)
                {
                    return new CPAData(minDistance, 0, firstCPA, secondCPA);
                }

                GeoPoint intersectionPoint;
                GeoPoint p = circleIntersection[0];
                var distance = Module1.clairautDistance(firstPosition.GeoPoint2D, p);
                p = circleIntersection[1];
                // Keeps point 0 when the first position's Module1.clairautDistance to it is
                // smaller than the second position's Module1.clairautDistance to point 1, and
                // keeps point 1 otherwise.
                if (distance < Module1.clairautDistance(secondPosition.GeoPoint2D,
                        p))
                {
                    intersectionPoint = circleIntersection[0];
                }
                else
                {
                    intersectionPoint = circleIntersection[1];
                }

                // Both positions are projected gnomonically about the chosen intersection point
                // with Module1.oj, which maps great circles through that point to straight lines,
                // so the straight-line CPA formula can be applied.
                double[] p0xy = Module1.gnomonicProject(firstPosition.GeoPoint2D,
                    intersectionPoint, Module1.oj);
                double[] v0xy = Module1.gnomonicProject(secondPosition.GeoPoint2D,
                    intersectionPoint, Module1.oj);
                double[] a = new double[2];
                // With π/2 − bearing, the cosine gives the sine of the bearing and the sine gives
                // the cosine, so index 0 is the east component and index 1 the north component of
                // each velocity.
                a[0] = Cos(Module1.HalfPi - firstBearing.AngleValue.Radians) *
                    firstSpeed.MetersPerSecondValue;
                a[1] = Sin(Module1.HalfPi - firstBearing.AngleValue.Radians) *
                       firstSpeed.MetersPerSecondValue;
                double[] b = new double[2];
                b[0] = Cos(Module1.HalfPi - secondBearing.AngleValue.Radians) *
                       secondSpeed.MetersPerSecondValue;
                b[1] = Sin(Module1.HalfPi - secondBearing.AngleValue.Radians) *
                       secondSpeed.MetersPerSecondValue;
                double[] ld = new double[2];
                ld[0] = a[0] - b[0];
                ld[1] = a[1] - b[1];
                // ld = v1 − v2 and r2 = p1 − p2, so t = −(r2·ld)/|ld|². Example: r2 = (−1000, 0)
                // and ld = (10, 0) give 100 s.
                double speedDifference = Module1.dotProduct(ld, ld);
                if (speedDifference <= Module1.os)
                {
                    // same vector for both objects, no approach
                    timeOfCPA = 0;
                }
                else
                {
                    double[] r2 = new double[2];
                    r2[0] = p0xy[0] - v0xy[0];
                    r2[1] = p0xy[1] - v0xy[1];
                    timeOfCPA = -Module1.dotProduct(r2, ld) / speedDifference;
                }
            }

            // Same great circle: moving each model by speed × 2 along its heading shows whether
            // they close. If the current distance does not exceed that later distance plus
            // Module1.os, they are not approaching, and the current positions are the CPA at time
            // zero.
            if (sameGreatCircle)
            {
                WorldDistance dist =
                    new Meter(firstSpeed.MetersPerSecondValue * 2);
                var dist2 =
                    new Meter(secondSpeed.MetersPerSecondValue * 2);
                var dCheck1 = getOffset(firstPosition,
                    new PolarPoint3D(firstBearing.AngleValue, dist, new Angle()),
                    TravelPath.GreatCircle);
                GeoPoint3D dCheck2 = getOffset(secondPosition,
                    new PolarPoint3D(secondBearing.AngleValue, dist2,
                        new Angle()), TravelPath.GreatCircle);
                dist = getRangeAndBearing(dCheck1, dCheck2,
                        TravelPath.GreatCircle)
                    .Range;

                double idTime;
                // if the models do not approach each other
                if (distanceBtwPositions.MeterValue <= (dist.MeterValue + Module1.os))
                {
                    idTime = 0;
                    minDistance = distanceBtwPositions;
                    firstCPA = firstPosition;
                    secondCPA = secondPosition;
                }
                else
                {
                    minDistance = new Meter();

                    // if headings are opposite
                    if (v1TowardV2)
                    {
                        // Opposite headings close at the sum of the speeds. Example: 9000 m at 5
                        // and 4 m/s gives 1000 s, and the models meet after 5000 m and 4000 m.
                        idTime = distanceBtwPositions.MeterValue / Abs(firstSpeed.MetersPerSecondValue +
                            secondSpeed.MetersPerSecondValue);
                    }
                    else
                    {
                        // Same direction closes at the difference of the speeds, so the same
                        // example gives 9000/(5 − 4) = 9000 s.
                        idTime = distanceBtwPositions.MeterValue / Abs(firstSpeed.MetersPerSecondValue -
                            secondSpeed.MetersPerSecondValue);
                    }

                    var dist3 = new Meter(firstSpeed.MetersPerSecondValue * idTime);
                    var dist4 =
                        new Meter(secondSpeed.MetersPerSecondValue * idTime);
                    var azi = firstBearing.AngleValue;
                    var offset = new WorldPoint3D(new PolarPoint(azi, dist3), new Meter());
                    // Each model is advanced along its own heading for idTime, giving the meeting
                    // positions that go with the zero minimum distance.
                    firstCPA = getOffset(firstPosition,
                        offset,
                        TravelPath.GreatCircle);
                    azi = secondBearing.AngleValue;
                    offset = new WorldPoint3D(new PolarPoint(azi, dist4), new Meter());
                    secondCPA = getOffset(secondPosition,
                        offset,
                        TravelPath.GreatCircle);
                }

                return new CPAData(minDistance, (long) idTime, firstCPA, secondCPA);
            }
        }

        // if time is zero, set the CPA's to the starting positions
        if (Abs(timeOfCPA) <= Module1.os)
        {
            // A time within Module1.os of zero leaves both CPA positions at the starting points.
            firstCPA = firstPosition;
            secondCPA = secondPosition;
        }
        else
        {
            WorldDistance v = new Meter(firstSpeed.MetersPerSecondValue * timeOfCPA);
            // A negative time gives a negative distance, so the position is moved backward:
            // bearing − π with the positive length. Example: 10 m/s and t = −30 s give 300 m on
            // the reverse bearing.
            if (v.MeterValue >= 0)
            {
                var brg = firstBearing.AngleValue;
                firstCPA = getOffset(firstPosition,
                    new WorldPoint3D(new PolarPoint(brg, v), new Meter()),
                    travelPath);
            }
            else
            {
                Angle brg = new Angle(firstBearing.AngleValue.Radians - Module1.Pi);
                firstCPA = getOffset(firstPosition, new PolarPoint3D(brg, new Meter(-v.MeterValue), new Angle()),
                    travelPath);
            }

            v = new Meter(secondSpeed.MetersPerSecondValue * timeOfCPA);
            if (v.MeterValue >= 0)
            {
                var brg = secondBearing.AngleValue;
                secondCPA = getOffset(secondPosition,
                    new WorldPoint3D(new PolarPoint(brg, v), new Meter()),
                    travelPath);
            }
            else
            {
                Angle brg = new Angle(secondBearing.AngleValue.Radians -
                                      Module1.Pi);
                secondCPA = getOffset(secondPosition, new WorldPoint3D(
                    new PolarPoint(brg, new Meter(-v.MeterValue)), new Meter()), travelPath);
            }
        }

        // The reported distance is measured between the two computed CPA positions with the path
        // actually used, and the time is truncated to whole seconds by the long cast.
        minDistance = getRangeAndBearing(firstCPA, secondCPA, travelPath).Range;
        return new CPAData(minDistance, (long) timeOfCPA, firstCPA, secondCPA);
    }

    /**
	 * Calculate the CPA of two moving objects with constant speed and direction.
	 *
	 * @param firstModel First object
	 * @param secondModel Second object
	 * @param travelPath Kind of path in simulation plane
	 * @return the CPA of two moving objects
	 */
    public static CPAData getClosestPointOfApproach(PositionedModel firstModel, PositionedModel secondModel,
        TravelPath travelPath)
    {
        // Reads speed, heading and position from both models, then uses the explicit-values
        // overload with the same path type.
        Speed secondModelHorizontalSpeed = secondModel.HorizontalSpeed;
        Azimuth secondModelHeading = secondModel.Heading;
        GeoPoint3D secondModelPosition3D = secondModel.Position3D;
        

        Azimuth firstModelHeading = firstModel.Heading;
        Speed firstModelHorizontalSpeed = firstModel.HorizontalSpeed;
        GeoPoint3D firstModelPosition3D = firstModel.Position3D;
        return getClosestPointOfApproach(firstModelPosition3D,
            firstModelHorizontalSpeed, firstModelHeading,
            secondModelPosition3D,
            secondModelHorizontalSpeed,
            secondModelHeading, travelPath);
    }

    /**
	 * Calculates range and bearing between two geographic points.
	 * 
	 * @param origin Origin position
	 * @param destination Destination position
	 * @param travelPath Kind of path in simulation plane
	 * @return The polar offset from origin to destination
	 */
    public static PolarPoint3D getRangeAndBearing(GeoPoint origin, GeoPoint destination, TravelPath travelPath)
    {
        // Both points are given altitude zero, so the returned altitude difference is zero.
        GeoPoint3D dest = new GeoPoint3D(destination, new Meter());
        return getRangeAndBearing(new GeoPoint3D(origin, new Meter()), dest, travelPath);
    }

    /**
	 * Calculates range and bearing between two geographic points with altitude.
	 *
	 * @param origin Origin position
	 * @param destination Destination position
	 * @param travelPath Kind of path in simulation plane
	 * @return The polar offset from origin to destination, including the altitude difference
	 */
    public static PolarPoint3D getRangeAndBearing(GeoPoint3D origin, GeoPoint3D destination,
        TravelPath travelPath)
    {
        double deltaLong;
        double theta;
        double gc, meru, elevationInMeters;
        double x, deltaLat, distance;
        double element, inv, tx, stepqv, multp, z, rLat, vx, cosc, cosd, sind, kz, dx, sl, omega, si, dis, alpha,
            cosu, cw, stepres;
        double e1, go, sy, cq, c, ap, bcr, d;
        PolarPoint3D result = new PolarPoint3D();
        var latOrigin = origin.Latitude;
        var lonOrigin = origin.Longitude;
        elevationInMeters = origin.Altitude.MeterValue;

        x = latOrigin.Radians;
        element = lonOrigin.Radians;
        var latDest = destination.Latitude;
        var lonDest = destination.Longitude;
        var elevation = destination.Altitude;
        rLat = latDest.Radians;
        deltaLong = lonDest.Radians;


        // Exact equality of latitude and longitude in radians: the result has zero bearing and
        // zero range, with only the vertical difference set when the altitudes differ.
        if (x == rLat && element == deltaLong)
        {
            if (elevationInMeters == elevation.MeterValue)
            {
                Angle elev = new Angle();
                WorldDistance dist2 = new Meter();
                Angle brg = new Angle();
                result.setCoordinates(brg, dist2, elev);
            }
            else
            {
                result = new PolarPoint3D(new WorldPoint3D(new PolarPoint(new Angle(), new Meter()),
                    new Meter(elevation.MeterValue - elevationInMeters)));
                // are different 
            }
        }
        else
        {
            cosd = Cos(x);
            sind = Sin(x);
            sl = Cos(rLat);
            dis = Sin(rLat);
            alpha = deltaLong - element;
            gc = rLat - x;
            // Longitude difference is wrapped into (−π, π]; for example, +350° becomes −10°, so
            // the shorter way around the globe is measured.
            if (travelPath == TravelPath.GreatCircle)
            {
                if (alpha > Module1.Pi)
                {
                    alpha -= Module1.TwoPi;
                }

                if (alpha <= -Module1.Pi)
                {
                    alpha = Module1.TwoPi + alpha;
                }

                // For separations under π/4 in |Δlat| + |Δlon|, the haversine form is used,
                // because the arccos form loses precision for small angles; larger separations use
                // the spherical law of cosines.
                if (Abs(gc) + Abs(alpha) < Module1.Pi * .25)
                {
                    cosu = Sin(gc * .5);
                    vx = Sin(alpha * .5);
                    theta = Asin(Sqrt(vx * vx * (sl * cosd) + cosu * cosu)) * 2;
                }
                else
                {
                    theta = Acos(Cos(alpha) * (sl * cosd) + dis * sind);
                }

                // Initial great-circle bearing via atan2, shifted from (−π, π] into [0, 2π).
                var azimuth = Atan2(Sin(alpha) * sl, dis * cosd - Cos(alpha) * (sl * sind));
                if (azimuth < 0.0)
                {
                    azimuth = Module1.TwoPi + azimuth;
                }

                // Angular distance times Module1.oj, the major axis set by
                // setDefaultSpheroidModel, gives the range.
                theta = Module1.oj * theta;
                result = new PolarPoint3D(new WorldPoint3D(new PolarPoint(
                    new Angle(azimuth), new Meter(theta)), new Meter(elevation.MeterValue - elevationInMeters)));
            }
            else if (travelPath == TravelPath.RhumbLine)
            {
                // meru is the difference between the two latitudes' terms, each Log(Tan((π/2 +
                // φ)/2)) plus a log correction weighted by multp (built from Module1.oj and
                // Module1.ok). It is the north-south measure against which the longitude change
                // sets the rhumb course.
                multp = 1.0 - Pow(Module1.oj / Module1.ok, 2.0);
                kz = Sin(rLat) * multp;
                dx = multp * .5;
                sl = Sin(x) * multp;
                meru = Log(Tan((Module1.HalfPi + rLat) * .5)) + Log((1.0 - kz) / (kz + 1.0)) * dx -
                       (Log(Tan((Module1.HalfPi + x) * .5)) + Log((1.0 - sl) / (sl + 1.0)) * dx);
                // The loops wrap alpha into [−π, π] even when it lies more than one turn out of
                // range.
                if (alpha > Module1.Pi)
                {
                    do
                    {
                        alpha -= Module1.TwoPi;
                    } while (alpha > Module1.Pi);
                }

                var piv = -Module1.Pi;
                if (alpha < piv)
                {
                    do
                    {
                        alpha = Module1.TwoPi + alpha;
                    } while (alpha < piv);
                }

                if (alpha == 0 && meru == 0)
                {
                    tx = 0.0;
                }
                else
                {
                    // Rhumb course is atan2(Δlon, meru); for example, Δlon = 0 with meru > 0 gives
                    // 0, due north. Both being zero is handled first and gives course 0.
                    tx = Atan2(alpha, meru);
                }

                // Normally the distance is Module1.oj × Δlat / cos(course). For a course close to
                // east-west, where meru is near zero, that would divide by nearly zero, so the
                // distance is taken along the parallel as |Δlon| × Module1.oj × cos(origin
                // latitude).
                if (Abs(meru) > Module1.os)
                {
                    stepqv = Module1.oj * gc / Cos(tx);
                }
                else
                {
                    stepqv = Abs(alpha) * Module1.oj * cosd;
                }

                if (tx < 0.0)
                {
                    tx = Module1.TwoPi + tx;
                }

                result = new PolarPoint3D(new WorldPoint3D(new PolarPoint(
                    new Angle(tx), new Meter(stepqv)), new Meter(elevation.MeterValue - elevationInMeters)));
            }
            else if (travelPath == TravelPath.Geodesic)
            {
                // Points on the equator exactly π apart in longitude have no single geodesic, so
                // the origin latitude is nudged by 0.00001 to let the iteration below settle.
                if (rLat + x == 0.0 && Abs(element - deltaLong) == Module1.Pi)
                {
                    x += 0.00001;
                }

                if (x == rLat)
                {
                    if (element == deltaLong || Abs(Abs(element - deltaLong) - Module1.Pi * 2.0) < Module1.os)
                    {
                        Angle elev = new Angle();
                        WorldDistance dist2 = new Meter();
                        Angle brg = new Angle();
                        result.setCoordinates(brg, dist2, elev);
                    }
                }

                // Module1.oi is a/(a − b) from setDefaultSpheroidModel, so inv is the flattening f
                // and stepres is 1 − f. The tangents of the reduced latitudes are (1 − f)·tan φ
                // for both points.
                inv = 1 / Module1.oi;
                stepres = 1 - inv;
                rLat = Sin(x) * stepres / Cos(x);
                gc = dis * stepres / sl;
                cosc = 1 / Sqrt(rLat * rLat + 1);
                cosu = 1 / Sqrt(gc * gc + 1);
                z = cosc * rLat;
                si = cosu * cosc;
                cw = si * gc;
                omega = cw * rLat;
                distance = alpha;
                int cnt = 0;
                var sg = z * cosu;
                var hav = omega + omega;
                // Vincenty-style iteration on the auxiliary sphere: it starts from the plain
                // longitude difference and recomputes it from σ, sin α and cos 2σm. It stops once
                // a step changes by at most Module1.os, or after 100 passes.
                do
                {
                    deltaLat = Sin(distance);
                    deltaLong = Cos(distance);
                    rLat = deltaLat * cosu;
                    gc = cw - sg * deltaLong;
                    e1 = Sqrt(gc * gc + rLat * rLat);
                    go = deltaLong * si + omega;
                    theta = Atan2(e1, go);
                    sy = deltaLat * si / e1;
                    cq = 1 - sy * sy;
                    c = hav;
                    // When cq (cos² of the equatorial azimuth) is zero, as for a path along the
                    // equator, the division is skipped and c keeps the value of hav.
                    if (cq > 0)
                    {
                        c = go - c / cq;
                    }

                    ap = c * c * 2 - 1;
                    multp = ((4 - cq * 3) * inv + 4) * cq * inv * .0625;
                    bcr = distance;
                    distance = ((ap * go * multp + c) * e1 * multp + theta) * sy * (1 - multp) * inv + lonDest.Radians -
                               element;
                    if (Abs(bcr - distance) <= Module1.os)
                    {
                        break;
                    }

                    cnt++;
                } while (cnt < 100);

                // Series step for the distance: d gives the parameter `distance` from cq and the
                // second eccentricity term 1/(1 − f)² − 1, and bcr is the Δσ coefficient. The
                // range is b·A·(σ − Δσ), where b = (1 − f)·Module1.oj.
                d = Sqrt((1.0 / (stepres * stepres) - 1.0) * cq + 1.0) + 1.0;
                distance = (d - 2.0) / d;
                bcr = (distance * .375 * distance - 1.0) * distance;
                cosc = ((((1.0 - ap * 2.0) * (e1 * e1 * 4.0 - 3.0) * c * bcr / 6.0 - ap * go) * bcr * .25 + c) *
                        e1 * bcr + theta) * ((distance * distance * .25 + 1.0) / (1.0 - distance)) * stepres *
                    Module1.oj;
                // Forward azimuth at the origin is atan2 of sinλ·cosU2 and the cosU1·sinU2 −
                // sinU1·cosU2·cosλ term left from the last iteration.
                result = new PolarPoint3D(new WorldPoint3D(new PolarPoint(
                    new Angle(Atan2(rLat, gc)), new Meter(cosc)), new Meter(elevation.MeterValue - elevationInMeters)));
            }
        }

        return result;
    }

    /**
	 * Calculates the geographic position of offset in the plane given by position. The offset is calculated depending
	 * on the simulation path.
	 *
	 * @param origin The base position
	 * @param offset The offset
	 * @param travelPath the sim plane
	 * @return The geographic position
	 */
    public static GeoPoint3D getOffset(GeoPoint3D origin, WorldPoint offset, TravelPath travelPath)
    {
        // Lifts a 2D offset into 3D with zero height, so the altitude is unchanged by the offset.
        WorldPoint3D off = new WorldPoint3D(offset, new Meter());
        return getOffset(origin, off, travelPath);
    }

    /**
	 * Calculates the geographic position of offset in the plane given by position. The offset is calculated depending on
	 * the simulation path.
	 *
	 * @param origin The base position
	 * @param offset The offset
	 * @param travelPath The sim plane
	 * @return The geographic position
	 */
    public static GeoPoint3D getOffset(GeoPoint3D origin, WorldPoint3D offset,
        TravelPath travelPath)
    {
        GeoPoint3D result = new GeoPoint3D();
        PolarPoint polarOffset = new PolarPoint(offset);
        var latOrigin = origin.Latitude;
        var lonOrigin = origin.Longitude;
        var elevationOrigin = origin.Altitude;
        var azimuth = polarOffset.Azimuth;
        var range = polarOffset.Range;
        // offset.Y in metres is added to the origin altitude, and this new altitude is used in
        // every branch below.
        elevationOrigin = new Meter(offset.Y.MeterValue + elevationOrigin.MeterValue);
        // A horizontal range below Module1.os returns the origin position carrying only the
        // altitude change.
        if (Abs(range.MeterValue) < Module1.os)
        {
            result.Latitude = latOrigin;
            result.Longitude = lonOrigin;
            result.Altitude = elevationOrigin;
        }
        else
        {
            double cosd = Cos(latOrigin.Radians);
            double sind = Sin(latOrigin.Radians);
            // Range divided by Module1.oj gives the angular distance used by the great-circle and
            // rhumb formulas; the geodesic branch uses the metre range directly.
            var distance = range.MeterValue / Module1.oj;
            double cosdo = Cos(distance);
            var sdos = Sin(distance);
            double costh = Cos(azimuth.Radians);
            var sinth = Sin(azimuth.Radians);

            switch (travelPath)
            {
                case TravelPath.GreatCircle:
                    // Within Module1.os of either pole, the origin latitude and longitude are
                    // returned unchanged, because bearing is undefined there.
                    if (latOrigin.Radians > Module1.HalfPi - Module1.os ||
                        latOrigin.Radians < Module1.os - Module1.HalfPi)
                    {
                        result.Latitude = latOrigin;
                        result.Longitude = lonOrigin;
                        result.Altitude = elevationOrigin;
                        break;
                    }

                    // Destination latitude on the sphere: asin(sinφ1·cosδ + cosφ1·sinδ·cosθ).
                    double newLat = Asin(sdos * cosd * costh + cosdo * sind);
                    double newLon;
                    // If the new latitude is at a pole, its longitude is undefined, so the origin
                    // longitude is kept.
                    if (Abs(Cos(newLat)) < Module1.os)
                    {
                        newLon = lonOrigin.Radians;
                    }
                    else
                    {
                        newLon = lonOrigin.Radians +
                                 Atan2(sinth * sdos,
                                     cosdo * cosd - sdos * sind * costh);
                    }

                    result.Latitude = new Angle(newLat);
                    result.Longitude = new Angle(newLon);
                    result.Altitude = elevationOrigin;
                    break;
                case TravelPath.RhumbLine:
                    // Negative azimuths are shifted into [0, 2π) so the pole and east/west tests
                    // below can use fixed ranges. Only the cosine needs recomputing, because the
                    // sine is unchanged by a full turn.
                    if (azimuth.Radians < 0.0)
                    {
                        azimuth = new Angle(azimuth.Radians + Module1.TwoPi);
                        costh = Cos(azimuth.Radians);
                    }

                    // At the north pole, a course with a northward part (azimuth ≤ π/2 or ≥ 3π/2)
                    // cannot move further, so the origin is returned. The next check does the same
                    // at the south pole for southward courses.
                    if (latOrigin.Radians > Module1.HalfPi - Module1.os &&
                        (azimuth.Radians <= Module1.HalfPi || azimuth.Radians >= Module1.HalfPi * 3))
                    {
                        result.Latitude = latOrigin;
                        result.Longitude = lonOrigin;
                        result.Altitude = elevationOrigin;
                        break;
                    }

                    if (latOrigin.Radians < Module1.os - Module1.HalfPi && azimuth.Radians >= Module1.HalfPi &&
                        azimuth.Radians <= Module1.HalfPi * 3)
                    {
                        result.Latitude = latOrigin;
                        result.Longitude = lonOrigin;
                        result.Altitude = elevationOrigin;
                        break;
                    }

                    var phi1 = latOrigin.Radians;
                    var lam1 = lonOrigin.Radians;
                    bool convergence = false;
                    double phi2, lam2;
                    double q;
                    // Course close to due east or west: latitude is held and longitude moves by
                    // distance / cos φ, eastward when azimuth < π. Example: 0.01 rad at 60°
                    // latitude moves 0.02 rad.
                    if (costh > -Module1.os && costh < Module1.os)
                    {
                        phi2 = phi1;
                        if (azimuth.Radians < Module1.Pi)
                        {
                            lam2 = distance / Cos(phi1) + lam1;
                        }
                        else
                        {
                            lam2 = lam1 - distance / Cos(phi1);
                        }
                    }
                    else
                    {
                        // Latitude changes by cos(course) × angular distance, is wrapped into (−π,
                        // π], and if it passes a pole it is reflected back and convergence is set.
                        phi2 = costh * distance + phi1;
                        if (phi2 > Module1.Pi)
                        {
                            do
                            {
                                phi2 -= Module1.TwoPi;
                            } while (phi2 > Module1.Pi);
                        }

                        var pblt = -Module1.Pi;
                        if (phi2 <= pblt)
                        {
                            do
                            {
                                phi2 = Module1.TwoPi + phi2;
                            } while (phi2 <= pblt);
                        }

                        if (phi2 > Module1.HalfPi)
                        {
                            phi2 = Module1.Pi - phi2;
                            convergence = true;
                        }

                        if (phi2 < -Module1.HalfPi)
                        {
                            phi2 = pblt - phi2;
                            convergence = true;
                        }

                        q = 1.0 - Pow(Module1.oj / Module1.ok, 2.0);
                        var sne2 = Sin(phi2) * q;
                        var ata = q * .5;
                        var atay = Sin(phi1) * q;
                        var meru = Log(Tan((Module1.HalfPi + phi2) * .5)) + Log((1.0 - sne2) / (sne2 + 1.0)) * ata -
                                   (Log(Tan((Module1.HalfPi + phi1) * .5)) +
                                       Log((1.0 - atay) / (atay + 1.0)) * ata);
                        // Longitude change is tan(course) × meru, the same latitude term as in
                        // getRangeAndBearing; after a pole crossing, π is added to it.
                        lam2 = Tan(azimuth.Radians) * meru + lam1;
                        if (convergence)
                        {
                            lam2 = Module1.Pi + lam2;
                        }
                    }

                    result.Latitude = new Angle(phi2);
                    result.Longitude = new Angle(lam2);
                    result.Altitude = elevationOrigin;
                    break;

                case TravelPath.Geodesic:
                    double dis = range.MeterValue;
                    var placesH = Module1.oj;

                    // Geodesic direct: inv is the flattening and tx is the tangent of the reduced
                    // origin latitude. wap is twice Module1.atan2Pi of tx and cos(azimuth), or
                    // zero for an azimuth whose cosine is exactly zero.
                    var inv = 1 / Module1.oi;
                    var stepres = 1 - inv;
                    var wap = 0.0;
                    var tx = Tan(latOrigin.Radians) * stepres;
                    if (costh == 0.0)
                    {
                        wap = 0.0;
                    }
                    else
                    {
                        wap = Module1.atan2Pi(tx, costh) * 2;
                    }

                    var cosc = 1 / Sqrt(tx * tx + 1);
                    var rLat = cosc * tx;
                    // sg is the sine of the equatorial azimuth (cosU1·sinθ), d its square and
                    // cosSqAlpha = 1 − d. These drive the series coefficient dis2 and bcoef, and
                    // sigma0, the range divided by b·A.
                    var sg = cosc * sinth;
                    var d = sg * sg;
                    var cosSqAlpha = 1 - d;
                    var c = Sqrt((1.0 / (stepres * stepres) - 1) * cosSqAlpha + 1) + 1;
                    var dis2 = (c - 2) / c;
                    var bcoef = (dis2 * .375 * dis2 - 1.0) * dis2;
                    var sigma0 = dis / ((dis2 * dis2 * .25 + 1.0) / (1.0 - dis2) * (stepres * placesH));
                    var gc = sigma0;
                    double sinDis = 0, n = 0, gp = 0, ln = 0;
                    if (Abs(sigma0 - (sigma0 + 1.0)) > Module1.os)
                    {
                        double bc;
                        // Iterates σ = sigma0 + Δσ(σ), with gp as cos(2σm) taken from gc + wap,
                        // until successive values differ by at most Module1.os.
                        do
                        {
                            sinDis = Sin(gc);
                            n = Cos(gc);
                            gp = Cos(gc + wap);
                            ln = gp * 2 * gp - 1;
                            bc = gc;
                            gc = (((ln + ln - 1) * (sinDis * sinDis * 4 - 3) * gp * bcoef / 6.0 + ln * n) * bcoef * .25 -
                                  gp) *
                                 sinDis * bcoef + sigma0;
                        } while (Abs((gc - bc)) > Module1.os);
                    }

                    var xx = n * cosc;
                    var yy = sinDis * rLat;
                    var st = xx * costh - yy;
                    c = (4.0 - cosSqAlpha * 3.0) * inv + 4.0;
                    c = c * cosSqAlpha * inv * 0.0625;
                    // Longitude is the origin longitude plus the auxiliary-sphere angle, minus the
                    // correction weighted by c, sin α and the flattening.
                    var go = origin.Longitude.Radians +
                         Atan2(sinDis * sinth, xx - yy * costh) - ((ln * n * c + gp) * sinDis * c + gc) * sg *
                         (1.0 - c) * inv;

                    // Latitude is atan2 of sinU2 and (1 − f)·√(sin²α + st²), where st is
                    // cosU1·cosσ·cosθ − sinU1·sinσ.
                    result.Latitude = new Angle(Atan2(sinDis * cosc * costh + n * rLat,
                        Sqrt(st * st + d) * stepres));
                    result.Longitude = new Angle(go);
                    result.Altitude = elevationOrigin;
                    break;
            }
        }

        return result;
    }

    /**
	 * Calculates the points where two great circles intersect on a spheroid.
	 *
	 * @param greatCircle1Point1 First boundary point of first great circle
	 * @param greatCircle1Point2 Second boundary point of first great circle
	 * @param greatCircle2Point1 First boundary point of second great circle
	 * @param greatCircle2Point2 Second boundary point of second great circle
	 * @return <code>null</code> if a great circle is undefined, otherwise the two intersection points
	 */
    public static GeoPoint[] getGreatCircleIntersection(GeoPoint greatCircle1Point1, GeoPoint greatCircle1Point2,
        GeoPoint greatCircle2Point1, GeoPoint greatCircle2Point2)
    {
        // A circle defined by two equal points has no plane, so null is returned for either
        // circle.
        if (greatCircle1Point1 == greatCircle1Point2)
        {
            return null;
        }

        if (greatCircle2Point1 == greatCircle2Point2)
        {
            return null;
        }

        // Each circle's plane normal is the normalized Module1.crossProduct of its two points. The
        // cross product of the two normals lies along the line shared by both planes, which meets
        // the globe at the intersection points.
        var normalVectorPlane1 = Module1.crossProduct(greatCircle1Point1, greatCircle1Point2);
        var normalVectorPlane2 = Module1.crossProduct(greatCircle2Point1, greatCircle2Point2);

        normalVectorPlane1 = Module1.normalize(normalVectorPlane1, Module1.vectorLength(normalVectorPlane1));
        normalVectorPlane2 = Module1.normalize(normalVectorPlane2, Module1.vectorLength(normalVectorPlane2));
        var intersection =
            Module1.convertCartesianToGeo(
                Module1.crossProduct(normalVectorPlane1, normalVectorPlane2));
        GeoPoint[] result = new GeoPoint[2];
        result[0] = new LatLongPoint(new Angle(intersection[0]), new Angle(intersection[1]));
        // The second point is the antipode of the first: latitude negated and π added to
        // longitude, with no wrapping. Example: (10°, 20°) gives (−10°, 200°).
        result[1] = new LatLongPoint(new Angle(-intersection[0]), new Angle(intersection[1] + Module1.Pi));
        return result;
    }

    /**
	 * Sets default spheroid model for range and bearing calculations.
	 *
	 * @param spheroidModel Spheroid model
	 */
    public static void setDefaultSpheroidModel(SpheroidModel spheroidModel)
    {
        // These writes change shared static state that every later range, offset and CPA call
        // reads, regardless of which caller set it.
        Module1.oj =
            SpheroidModel.getMajorAxis(spheroidModel.TypeOfSpheroidModel);
        Module1.ok =
            SpheroidModel.getMinorAxis(spheroidModel.TypeOfSpheroidModel);
        var majorAxis = Module1.oj;
        // oi = a/(a − b), the inverse flattening, whose reciprocal the geodesic code uses as f.
        // For equal axes, the double division yields infinity, so 1/Module1.oi becomes zero
        // flattening.
        Module1.oi =
            majorAxis / (majorAxis - Module1.ok);
    }
}
