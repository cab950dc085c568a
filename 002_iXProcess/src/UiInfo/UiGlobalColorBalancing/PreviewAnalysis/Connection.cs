namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using DalveRix.Logging;
    using iXProcess.MapManagement.Overlaps;
    using iXProcess.Project;
    using System.Collections.Generic;
    using System;
    using VelvaTo.Utils;
    using SolviZa;
    using iXProcess.ColorBalancing;

    /// <summary>
    /// Data structure holding two overlapping <see cref="IImageNode"/> overlaps along with
    /// the calculate luminosity for each.
    /// </summary>
    internal class Connection
    {
        /// <summary>
        /// Create an instance Connection.
        /// </summary>
        /// <param name="overlap">The overlapping image information.</param>
        /// <param name="left">The left image node.</param>
        /// <param name="leftLuminosity">The left luminosity.</param>
        /// <param name="right">The right image node.</param>
        /// <param name="rightLuminosity">he right luminosity.</param>
        public Connection(Overlap overlap, IImageNode left, double leftLuminosity, IImageNode right, double rightLuminosity)
        {
            this.Overlap = overlap;
            this.LeftImage = left;
            this.LeftLuminosity = leftLuminosity;
            this.RightImage = right;
            this.RightLuminosity = rightLuminosity;
        }

        /// <summary>
        /// Create a mappings utility, and associate the current overlap, so
        /// we can see what the information looks like.
        /// </summary>
        /// <remarks>It is pretty rough, and we could better control how we build
        /// the Utils class, to point to a particular overlap, or localized location.</remarks>
        private void PrintOverlap ()
        {
            // Without a polygon nothing is printed.
            if (Overlap.OverlapPolygon == null)
            {
                return;
            }

            // create the utility class with the overlap polygon.
            List<GeoPoint> overlapPolyPoints = Overlap.OverlapPolygon.getPoints();
            MappingUtils mapUtils = new MappingUtils();
            GeoPoint center = Overlap.OverlapPolygon.Extent.Center;
            // Coordinates are printed relative to the overlap centre and multiplied by 10,000, so
            // small offsets in degrees stay readable.
            mapUtils.Viewport.WorldOrigin = center;
            mapUtils.Viewport.Camera.Center = center;

            double lonDegOffset = 0;
            double latDegOffset = 0;
            lonDegOffset = center.Longitude.Degrees;
            latDegOffset = center.Latitude.Degrees;
            // The first loop pass asks for one side of the overlap and the second for the other,
            // as the flag is cleared at the end of the loop.
            bool biOrOnly = true;

            // Print the polygon
            Logger.LogDebug("Polygon:");
            foreach (var p in overlapPolyPoints)
            {
                Logger.LogDebug($"    Lon={10000 * (p.Longitude.Degrees - lonDegOffset):F4} Lat={10000 * (p.Latitude.Degrees - latDegOffset):F4}");
            }

            // Print the two side's of the overlap (the entire image in each half of the overlap.
            for (int i = 0; i < 2; i++)
            {
                mapUtils.GetVariablesForConversion(
                    Overlap,
                    biOrOnly,
                    out ImageData image,
                    out List<GeoPoint> footPrintPoints,
                    out GeoPoint imageCenterPoint,
                    false
                );

                Logger.LogDebug($"{image.NiceName}:");
                Logger.LogDebug(" Center:");
                Logger.LogDebug($"    x={10000 * (imageCenterPoint.Longitude.Degrees - lonDegOffset),4:F2} y={10000 * (imageCenterPoint.Latitude.Degrees - latDegOffset),4:F2}");
                Logger.LogDebug(" Corners:");

                // Sort the corners in a predictable order so they sort of match 
                // the order they are in the polygon
                List<GeoPoint> sortedFootPrintPoints = MathExtended.SortPointsClockwise(footPrintPoints, center, image.GetGroundTrack(), false);

                foreach (var p in sortedFootPrintPoints)
                {
                    Logger.LogDebug($"     x={10000 * (p.Longitude.Degrees - lonDegOffset),4:F2} y={10000 * (p.Latitude.Degrees - latDegOffset),4:F2}");
                }

                // Now print the overlaps points, and the edges and their relative distance.
                Logger.LogDebug(" Overlap:");
                int overlapIdx = 0;
                foreach (var overlap_p in overlapPolyPoints)
                {
                    Logger.LogDebug($"    [{overlapIdx++}] x={10000 * (overlap_p.Longitude.Degrees - lonDegOffset),4:F2} y={10000 * (overlap_p.Latitude.Degrees - latDegOffset),4:F2}");
                }

                // Edge and distance output needs exactly four corners; any other count only logs
                // the number of corners.
                if (footPrintPoints.Count == 4)
                {
                    // For the print
                    double ax = 10000 * FindDistanceBetweenGeoPoints(sortedFootPrintPoints[0], sortedFootPrintPoints[1]); // top
                    double bx = 10000 * FindDistanceBetweenGeoPoints(sortedFootPrintPoints[2], sortedFootPrintPoints[3]); // bottom
                    double ay = 10000 * FindDistanceBetweenGeoPoints(sortedFootPrintPoints[0], sortedFootPrintPoints[3]); // left
                    double by = 10000 * FindDistanceBetweenGeoPoints(sortedFootPrintPoints[1], sortedFootPrintPoints[2]); // right

                    Logger.LogDebug($"Edges: X={ax,3:F0}-{bx,2:F0} Y={ay,2:F0}-{by,2:F0}");

                    // Now print the lines of the overlap (top and bottom).
                    overlapIdx = 0;
                    foreach (var overlap_p in overlapPolyPoints)
                    {
                        // FindDistanceToLine expects points in the order (x,y)
                        // top line
                        double d_topLine = 10000 * FindDistanceToLine(
                            sortedFootPrintPoints[0],
                            sortedFootPrintPoints[1],
                            overlap_p);

                        // bottom line
                        double d_bottomLine = 10000 * FindDistanceToLine(
                            sortedFootPrintPoints[2],
                            sortedFootPrintPoints[3],
                            overlap_p);

                        // left line
                        double d_leftLine = 10000 * FindDistanceToLine(
                            sortedFootPrintPoints[0],
                            sortedFootPrintPoints[3],
                            overlap_p);

                        // right line
                        double d_rightLine = 10000 * FindDistanceToLine(
                            sortedFootPrintPoints[1],
                            sortedFootPrintPoints[2],
                            overlap_p);

                        // Line distances from left | top line
                        double dx = d_leftLine / (d_leftLine + d_rightLine);
                        // A ratio near 0 lies close to the left or top edge and near 1 close to
                        // the right or bottom; two lines that both pass through the point make it
                        // NaN.
                        double dy = d_topLine / (d_topLine + d_bottomLine);
                        Logger.LogDebug($"   [{overlapIdx++}] x: {d_leftLine,2:F0} y: {d_topLine,2:F0}  Relative: x: {dx,2:F2} y: {dy,2:F2}");

                        // The relative values can be used to build a mapping for the overlap image
                        // so you can easily predict where an overlap polygon intersects any position
                        // in the overlap image.
                    }
                }
                else
                {
                    Logger.LogDebug($"FOOTPRINT HAS {footPrintPoints.Count} CORNERS!!!");
                }

                biOrOnly = false;
            }
        }

        /// <summary>
        /// Return the distance between two geo points.
        /// </summary>
        /// <param name="A">First geo point.</param>
        /// <param name="B">Second goe point.</param>
        /// <returns>The distance between two geo points.</returns>
        /// <remarks>we could have used the <see cref="GeoPoint.DistanceTo(GeoPoint)"/>
        /// easily, and verified it with the (Pytagorean theorem of square root of 
        /// the sum of the squares since it is a 90 degree angle triangle</remarks>
        public double FindDistanceBetweenGeoPoints (GeoPoint A, GeoPoint B)
        {
            // This is a flat distance in degrees, not a ground distance; one degree of longitude
            // is counted the same as one degree of latitude.
            return Math.Sqrt (
                Math.Pow (A.Longitude.Degrees - B.Longitude.Degrees, 2) + 
                Math.Pow (A.Latitude.Degrees  - B.Latitude.Degrees,  2));
        }

        /// <summary>
        /// Given two points defining a line and a third point, this method
        /// calculates the distance between the line and the point.
        /// </summary>
        /// <param name="p0">The first point on the line.</param>
        /// <param name="p1">The second point on the line.</param>
        /// <param name="point">The point off the line</param>
        /// <returns>The distance.</returns>
        private double FindDistanceToLine (GeoPoint p0, GeoPoint p1, GeoPoint point)
        {
            // Line is Ax + By + C = 0
            // Scale: Longitude values are think of as an X axis, and Latitude values are the Y Axis
            double p0_Long =        p0.Longitude.Degrees;
            double p0_Lat = p0.Latitude. Degrees;

            double p1_Long =        p1.Longitude.Degrees;
            double p1_Lat = p1.Latitude. Degrees;

            double point_Long =        point.Longitude.Degrees;

            double point_Lat = point.Latitude.Degrees;

            // A, B and C come from the two points so that both lie on Ax + By + C = 0.
            double A = (p1_Lat - p0_Lat); 
            double B = -(p1_Long - p0_Long);
            double C =  p1_Long * p0_Lat -    p1_Lat * p0_Long;

            // compute the denominator for the point-to-line distance calculation:
            double denominator = Math.Sqrt (Math.Pow (p1_Lat - p0_Lat, 2) + Math.Pow (p1_Long - p0_Long, 2));
            // Two equal points make the denominator 0, and the result is then NaN or infinity.
            return Math.Abs ((A * point_Long +    B * point_Lat +    C) / denominator);
        }

        /// <summary>
        /// Intended for finding the coordinates of intersection of two lines;
        /// not implemented, it always returns null.
        /// </summary>
        /// <param name="referenceStart"></param>
        /// <param name="referenceEnd"></param>
        /// <param name="lineStart"></param>
        /// <param name="lineEnd"></param>
        /// <returns>Always null.</returns>
        private GeoPoint FindIntersection (GeoPoint referenceStart, GeoPoint referenceEnd, GeoPoint lineStart, GeoPoint lineEnd)
        {
            return null;
        }

        /// <summary>
        /// Given an image node get the other image in the overlap.
        /// </summary>
        /// <param name="imageNode">The image node in the overlap.</param>
        /// <returns>The other image.</returns>
        public IImageNode GetOtherImageNode(IImageNode imageNode)
        {
            // Reference comparison: a node that is neither side returns the left image.
            return (imageNode == LeftImage) ? RightImage : LeftImage;
        }

        /// <summary>
        /// Gets the overlap.
        /// </summary>
        public Overlap Overlap { get; }

        /// <summary>
        /// Gets the left image <see cref="IImageNode"/>
        /// </summary>
        public IImageNode LeftImage { get; }

        /// <summary>
        /// Gets the right image <see cref="IImageNode"/>
        /// </summary>
        public IImageNode RightImage { get; }

        /// <summary>
        /// Gets or sets the right luminosity value.
        /// </summary>
        public double RightLuminosity { get; set; }

        /// <summary>
        /// Gets or sets the left luminosity value.
        /// </summary>
        public double LeftLuminosity { get; set; }
    }
}
