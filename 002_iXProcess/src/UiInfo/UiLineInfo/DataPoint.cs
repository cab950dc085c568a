/*
 * Holds one plotted point as a mutable pair of double X and Y coordinates.
 */
namespace iXProcess.UiInfo.UiLineInfo
{
    internal class DataPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public DataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
