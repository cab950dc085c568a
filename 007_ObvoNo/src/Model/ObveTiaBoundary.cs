/*
 * Describes a cluster's extent by its four extreme DataPoints, derives a center point as their
 * average, and builds an axis-aligned WPF Rect between them.
 */
using System.Windows;

namespace ObvoNo.Model
{
    public class ObveTiaBoundary
    {
        public ObveTiaBoundary(int clusterIndex, DataPoint mostNortherly, DataPoint mostSoutherly, DataPoint mostEasterly, DataPoint mostWesterly)
        {
            ClusterIndex = clusterIndex;
            MostNortherly = mostNortherly;
            MostSoutherly = mostSoutherly;
            MostEasterly = mostEasterly;
            MostWesterly = mostWesterly;

            double cX = 0;
            cX += mostNortherly.X;
            cX += mostSoutherly.X;
            cX += mostEasterly.X;
            cX += mostWesterly.X;

            double cY = 0;
            cY += mostNortherly.Y;
            cY += mostSoutherly.Y;
            cY += mostEasterly.Y;
            cY += mostWesterly.Y;

            double cTimestamp = 0;
            cTimestamp += mostNortherly.Timestamp;
            cTimestamp += mostSoutherly.Timestamp;
            cTimestamp += mostEasterly.Timestamp;
            cTimestamp += mostWesterly.Timestamp;

            // The center is the plain average of the four extremes, not of every point in the
            // cluster; for example, X values 0, 2, 4 and 2 give 2. It is built from raw values, so
            // it has no GeoPoint.
            Center = new DataPoint(-100, cX / 4, cY / 4, cTimestamp / 4, -200);

            // Rect(Point, Point) builds the smallest rectangle containing both points, so corner
            // order does not matter. Example: east X 10, west X 2, north Y 1 and south Y 7 give
            // width 8, height 6 and Area 48.
            Point topLeft = new Point(MostEasterly.X, MostNortherly.Y);
            Point bottomRight = new Point(MostWesterly.X, MostSoutherly.Y);
            Box = new Rect(topLeft, bottomRight);

        }
        /// <summary>
        /// ClusterIndex and BoxScaled are not copied, so ClusterIndex stays 0. Each extreme point
        /// is copied through DataPoint's copy constructor, which moves that point's primary
        /// GeoPoint back reference to the copy.
        /// </summary>
        public ObveTiaBoundary(ObveTiaBoundary other)
        {
            MostNortherly = new DataPoint(other.MostNortherly);
            MostSoutherly = new DataPoint(other.MostSoutherly);
            MostEasterly = new DataPoint(other.MostEasterly);
            MostWesterly = new DataPoint(other.MostWesterly);
            Center = new DataPoint(other.Center);
            Box = new Rect(other.Box.TopLeft, other.Box.BottomRight);
        }
        public int ClusterIndex { get; private set; }
        public DataPoint MostNortherly { get; private set; }
        public DataPoint MostSoutherly { get; private set; }
        public DataPoint MostEasterly { get; private set; }
        public DataPoint MostWesterly { get; private set; }
        public DataPoint Center { get; private set; }

        public Rect Box { get; set; }
        public Rect BoxScaled { get; set; }

        public double Area
        { 
            get
            { return Box.Width * Box.Height; }
        }
    }
}
