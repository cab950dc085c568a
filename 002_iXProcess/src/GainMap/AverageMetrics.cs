using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;

namespace iXProcess.GainMap
{
    /// <summary>
    /// Scores the brightness curvature of an averaged calibration image, from where its extremes
    /// lie and how the row and column means vary.
    /// </summary>
    internal class AverageMetrics
    {
        public AverageMetrics(Image<Gray, float> averageImage)
        {
            double Distance(Point i, Point j)
            {
                var deltaX = i.X - j.X;
                var deltaY = i.Y - j.Y;
                return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            }

            // With a null image the values stay at their defaults: curvature 0 and -1 for the
            // minimum and maximum.
            if (averageImage == null)
            {
                return;
            }

            // Get the max and min pixel values and locations
            double minPixelValue = 0;
            double maxPixelValue = 0;
            Point minPixelLocation = Point.Empty;
            Point maxPixelLocation = Point.Empty;
            CvInvoke.MinMaxLoc(averageImage, ref minPixelValue, ref maxPixelValue, ref minPixelLocation, ref maxPixelLocation, null);

            // Determine the center of the image.
            Point mapCenter = new Point(averageImage.Width / 2, averageImage.Height / 2);

            // Determine the distance between the center of the image and the min point
            double distanceError = Distance(minPixelLocation, mapCenter);
            // When the brightest pixel is farther from the center than the darkest one, the image
            // is concave (+1); otherwise convex (-1). Equal distances count as convex.
            if (Distance(maxPixelLocation, mapCenter) > distanceError)
            {
                Curvature = -1;
            }
            else
            {
                Curvature = 1;
            }

            // Calculate the max and min pixel values for each pixel column
            var colSum = new Mat();
            var rowSum = new Mat();
            // Averages every column into one row and every row into one column, so that the X and
            // Y profiles ignore pixel noise.
            CvInvoke.Reduce(averageImage, colSum, ReduceDimension.SingleRow, ReduceType.ReduceAvg, DepthType.Default);
            CvInvoke.Reduce(averageImage, rowSum, ReduceDimension.SingleCol, ReduceType.ReduceAvg, DepthType.Default);
            CvInvoke.MinMaxLoc(colSum, ref minPixelValue, ref maxPixelValue, ref minPixelLocation, ref maxPixelLocation, null);
            MaxX = maxPixelValue;
            MinX = minPixelValue;

            // Calculate the max and min pixel values for each pixel row
            CvInvoke.MinMaxLoc(rowSum, ref minPixelValue, ref maxPixelValue, ref minPixelLocation, ref maxPixelLocation, null);
            MaxY = maxPixelValue;
            MinY = minPixelValue;

            // Calculate the Score for this map
            ScoreX = MaxX - MinX;
            ScoreY = MaxY - MinY;
            Score = Math.Max(ScoreX, ScoreY);

            // A spread of the profile means below 10 counts as flat, whatever the extremes
            // suggested.
            if (Score < 10)
            {
                Curvature = 0;
            }
        }

        // Empty constructor for JSON Serializer
        public AverageMetrics()
        {
        }

        // +1 for a valid concave. -1 for a valid convex. 0 for a flat.
        public int Curvature { get; set; }

        // The max (Height or Width) difference between min and max light values in the average image.
        public double Score { get; set; }

        public double ScoreX { get; set; }
        public double ScoreY { get; set; }

        /// <summary>
        /// The -1 defaults tell apart metrics that were never computed.
        /// </summary>
        public double MaxX { get; set; } = -1;
        public double MinX { get; set; } = -1;
        public double MaxY { get; set; } = -1;
        public double MinY { get; set; } = -1;
    }
}
