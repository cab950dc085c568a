/*
 * Holds a mutable width and height of any type and can scale both by one factor.
 */
namespace iXProcess.IIQViewer
{
    public class Size<T>
    {
        public T Width { get; set; }

        public T Height { get; set; }

        public Size()
        {
        }

        public Size(T w, T h)
        {
            Width = w;
            Height = h;
        }

        public static Size<T> operator *(Size<T> lhs, T rhs)
        {
            // The product is bound at run time through dynamic and cast back to T, so (3, 4) * 2
            // gives (6, 8) in a new Size, leaving lhs unchanged.
            return new Size<T>((T)((dynamic)lhs.Width * rhs), (T)((dynamic)lhs.Height * rhs));
        }
    }
}
