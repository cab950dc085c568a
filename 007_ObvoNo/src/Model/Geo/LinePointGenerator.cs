using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Model.Geo
{
    /// <summary>
    /// Builds two guide lines across a zone and joins their matching points into base lines.
    /// </summary>
    public class LinePointGenerator
    {
        public List<BaseLine> BaseLines { get; private set; } = new List<BaseLine>();

        private List<Point2D> _guideLine1Points = new List<Point2D>();
        private List<Point2D> _guideLine2Points = new List<Point2D>();

        public BaseLine GuideLine1;
        public BaseLine GuideLine2;

        private int _seed;
        private Random _rand;

        private double _maxRandGuideLinePointOffset;
        private double _maxRandLinePointOffset;

        /// <summary>
        /// A seed of -1 picks and logs a random seed in [0, 100).
        /// </summary>
        public LinePointGenerator(int seed, double maxRandGuideLinePointOffset, double maxRandLinePointOffset)
        {
            if (seed == -1)
            {
                var rng = new Random();
                _seed = rng.Next(0, 100);
                System.Diagnostics.Trace.WriteLine($"Seed generated {_seed}");
            }
            else
            {
                _seed = seed;
            }

            _rand = new Random(_seed);

            _maxRandGuideLinePointOffset = maxRandGuideLinePointOffset;
            _maxRandLinePointOffset = maxRandLinePointOffset;
        }

        /// <summary>
        /// Uses the caller's Random, so the draw sequence is shared with the caller.
        /// </summary>
        public LinePointGenerator(Random rand, double maxRandGuideLinePointOffset, double maxRandLinePointOffset)
        {
            _rand = rand;

            _maxRandGuideLinePointOffset = maxRandGuideLinePointOffset;
            _maxRandLinePointOffset = maxRandLinePointOffset;
        }

        /// <summary>
        /// Generate two parallel BaseLines within the zone, ensuring they are at least 'minDistanceApart'.
        /// We then generate points along these BaseLines, optionally adding random offsets to their coordinates.
        /// </summary>
        /// <param name="zoneMin">Minimum corner of the zone.</param>
        /// <param name="zoneMax">Maximum corner of the zone.</param>
        /// <param name="angleDegrees">Direction of the lines in degrees.</param>
        /// <param name="minDistanceApart">Required minimum distance between the two final BaseLines.</param>
        public void GenerateGuideLines(Point2D zoneMin, Point2D zoneMax, double angleDegrees, double minDistanceApart)
        {
            // Helper function to create a single BaseLine with the given angle within the rectangle
            BaseLine CreateBaseLine(char marker)
            {
                // Convert angle to radians, building on the compass-like convention:
                //   sin(angle) -> x
                //  -cos(angle) -> y
                double angleRad = angleDegrees * Math.PI / 180.0;
                // Angle 0 points toward negative y and 90 toward positive x.
                double dirX = Math.Sin(angleRad);
                double dirY = -Math.Cos(angleRad);

                // Normalize the direction in case cos/sin produce rounding errors (often already normalized).
                double dirLen = Math.Sqrt(dirX * dirX + dirY * dirY);
                if (dirLen > 1e-12)
                {
                    dirX /= dirLen;
                    dirY /= dirLen;
                }
                else
                {
                    // Fall back to a default direction
                    dirX = 1;
                    dirY = 0;
                }

                // Compute rectangle dimensions
                double zoneWidth = zoneMax.X - zoneMin.X;
                double zoneHeight = zoneMax.Y - zoneMin.Y;

                // A bit of padding so lines aren't too close to squeeze.
                double padding = 0.5 * Math.Min(zoneWidth, zoneHeight);

                // Figure out the valid "start" range in X by checking if dirX is positive, negative, or zero.
                double startMinX, startMaxX;
                // Keeps the start far enough from the edge it moves toward that the end stays
                // inside the zone on that axis.
                if (dirX >= 0)
                {
                    startMinX = zoneMin.X;
                    startMaxX = zoneMax.X - dirX * padding;
                }
                else
                {
                    startMinX = zoneMin.X - dirX * padding;
                    startMaxX = zoneMax.X;
                }

                // The same reasoning for Y based on sign of dirY:
                double startMinY, startMaxY;
                if (dirY >= 0)
                {
                    startMinY = zoneMin.Y;
                    startMaxY = zoneMax.Y - dirY * padding;
                }
                else
                {
                    startMinY = zoneMin.Y - dirY * padding;
                    startMaxY = zoneMax.Y;
                }

                // Sort them so we always get start <= end, so _rand.NextDouble() works properly
                if (startMinX > startMaxX) (startMaxX, startMinX) = (startMinX, startMaxX);
                if (startMinY > startMaxY) (startMaxY, startMinY) = (startMinY, startMaxY);

                // Randomly place the line's start within that valid region
                double sx = startMinX + _rand.NextDouble() * (startMaxX - startMinX);
                double sy = startMinY + _rand.NextDouble() * (startMaxY - startMinY);

                // Construct the line from (sx, sy) by moving 'padding' units along the chosen direction
                double ex = sx + dirX * padding;
                double ey = sy + dirY * padding;

                // Clamp the points to [0..1] and build BaseLine
                var (clampedStart, clampedEnd) = UnitSquare.CoordinatesToClampedPoints(sx, sy, ex, ey, 1e-9);

                return new BaseLine(clampedStart, clampedEnd, marker);
            }
            // End of function CreateBaseLine()

            double zoneWidth = zoneMax.X - zoneMin.X;
            double zoneHeight = zoneMax.Y - zoneMin.Y;
            double maxPossibleDistance = Math.Sqrt(zoneWidth * zoneWidth + zoneHeight * zoneHeight);

            // Caps the required spacing at half the zone diagonal. The midpoints lie padding/2
            // inside the zone, so they never reach the full diagonal and the loop would not end.
            if (minDistanceApart > maxPossibleDistance * 0.5)
            {
                System.Diagnostics.Trace.WriteLine($"minDistanceApart {minDistanceApart:N2} > maxPossibleDistance {maxPossibleDistance:N2} / 2 Auto-adjusting!");
                minDistanceApart = maxPossibleDistance * 0.5;
            }

            // Now repeatedly generate two BaseLines until they're at least minDistanceApart apart.
            BaseLine line1, line2;
            double centerDist;
            // Regenerates both lines until their midpoints are far enough apart; each attempt uses
            // up random draws.
            do
            {
                line1 = CreateBaseLine('A');
                line2 = CreateBaseLine('B');

                // Compute distance between their midpoints
                var mid1 = new Point2D(
                    (line1.Start.X + line1.End.X) / 2.0,
                    (line1.Start.Y + line1.End.Y) / 2.0
                );
                var mid2 = new Point2D(
                    (line2.Start.X + line2.End.X) / 2.0,
                    (line2.Start.Y + line2.End.Y) / 2.0
                );

                double dx = mid1.X - mid2.X;
                double dy = mid1.Y - mid2.Y;
                centerDist = Math.Sqrt(dx * dx + dy * dy);
            }
            while (centerDist < minDistanceApart);

            GuideLine1 = line1;
            GuideLine2 = line2;

            GuideLine1 = ModifyLinePositions(GuideLine1, _maxRandGuideLinePointOffset);
            GuideLine2 = ModifyLinePositions(GuideLine2, _maxRandGuideLinePointOffset);

            // Generate a bunch of points along basePoints
            int numLinePoints = _rand.Next(5, 10);

            // Build lists of random points along guidePoints, then offset them
            _guideLine1Points = GenerateEquidistantPointsOnLine(GuideLine1, numLinePoints);
            _guideLine2Points = GenerateEquidistantPointsOnLine(GuideLine2, numLinePoints);

            _guideLine1Points = ModifyPointsOnLine(_guideLine1Points, _maxRandLinePointOffset);
            _guideLine2Points = ModifyPointsOnLine(_guideLine2Points, _maxRandLinePointOffset);
        }

        // A helper method to randomly shift only the givenBaseLine's Start/End
        // after the line has already been created via the new (start + angle) approach.
        private BaseLine ModifyLinePositions(BaseLine line, double maxRandOffset)
        {
            // If maxRandOffset is 0, no change needed
            if (maxRandOffset <= 0) return line;

            // Slightly move start and end points. Keep them in range [0..1].
            double sx = RandomOffset(maxRandOffset);
            double sy = RandomOffset(maxRandOffset);
            double ex = RandomOffset(maxRandOffset);
            double ey = RandomOffset(maxRandOffset);

            var startPt = new Point2D(line.Start.X + sx, line.Start.Y + sy);
            var endPt = new Point2D(line.End.X + ex, line.End.Y + ey);

            // Clamp to the unit square
            var (clampedStart, clampedEnd) = UnitSquare.ClampPoints(startPt, endPt, 1e-9);

            line = new BaseLine(clampedStart, clampedEnd, line.Marker);
            return line;
        }

        private static List<Point2D> GenerateEquidistantPointsOnLine(BaseLine line, int numPoints)
        {
            var result = new List<Point2D>(numPoints);
            // Fewer than two points would divide by zero in t, so an empty list is returned.
            if (numPoints < 2)
            {
                // Directly returns an empty list
                return result;
            }

            double dx = line.End.X - line.Start.X;
            double dy = line.End.Y - line.Start.Y;

            for (int i = 0; i < numPoints; i++)
            {
                // t goes from 0..1
                double t = (double)i / (numPoints - 1);

                // Lerp from Start to End
                double rawX = line.Start.X + dx * t;
                double rawY = line.Start.Y + dy * t;

                // Clamp to [0,1] unit square
                var clamped = UnitSquare.CoordinatesToClampedPoint(rawX, rawY, 1e-9);
                result.Add(clamped);
            }
            return result;
        }

        /// <summary>
        /// Modify each provided point by a small random offset, clamping afterwards.
        /// </summary>
        private List<Point2D> ModifyPointsOnLine(List<Point2D> points, double maxRandOffset)
        {
            if (maxRandOffset <= 0 || points == null) return points;

            var result = new List<Point2D>(points.Count);

            foreach (var p in points)
            {
                // Slight random offset in x/y
                double rx = RandomOffset(maxRandOffset);
                double ry = RandomOffset(maxRandOffset);

                var clampedP = UnitSquare.CoordinatesToClampedPoint(p.X + rx, p.Y + ry, 1e-9);
                result.Add(clampedP);
            }
            return result;
        }

        /// <summary>
        /// Returns a random offset in [-max, +max].  
        /// </summary>
        private double RandomOffset(double max)
        {
            // NextDouble() => [0..1]
            // => (NextDouble()*2 - 1) => [-1..1]
            return (_rand.NextDouble() * 2.0 - 1.0) * max;
        }

        /// <summary>
        /// Takes the respective guide points and creates base points that extend between them.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void CreateBaseLinesBetweenGuideLinePoints(int startIndex = 0)
        {
            // Base lines pair point i of each guide line, so the counts must match.
            if (_guideLine1Points.Count != _guideLine2Points.Count)
            {
                throw new InvalidOperationException("GuideLine point counts do not match!");
            }

            BaseLines.Clear();

            for (int i = 0; i < _guideLine1Points.Count; i++)
            {
                // Modulo applies only to i, so a large startIndex yields characters past 'Z'.
                char marker = (char)('A' + ((startIndex + (i % 26)))); // 'A' + i for each point index pair

                var baseLine = new BaseLine(_guideLine1Points[i], _guideLine2Points[i], marker);
                // Numbers are 1-based and continue from startIndex.
                baseLine.Number = startIndex + i + 1;
                BaseLines.Add(baseLine);
            }
        }
    }
}
