/*
 * Holds a mutable X and Y pair of any type, set by the constructor or setters.
 */
namespace iXProcess.IIQViewer
{
    public class Point<T>
    {
        public T X { get; set; }
        public T Y { get; set; }

        public Point()
        {
        }

        public Point(T xx, T yy)
        {
            X = xx;
            Y = yy;
        }
    }
}
