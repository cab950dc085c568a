/*
 * Wraps a pixel count in a mutable object so screen distances can be added, subtracted and
 * compared; each arithmetic operator returns a new object and leaves both operands unchanged.
 */
namespace SolviZa
{
    /// <summary>
    /// Distance on the screen in whole pixels.
    /// </summary>
    public class ScreenDistance
    {
        /// <summary>
        /// No range is enforced: negative pixel counts, such as those from subtraction, are kept as
        /// given.
        /// </summary>
        internal int _pixelValue;

        public ScreenDistance()
        {
        }

        public ScreenDistance(int pixelValue)
        {
            _pixelValue = pixelValue;
        }

        public int PixelValue
        {
            get
            {
                return _pixelValue;
            }
            set
            {
                _pixelValue = value;
            }
        }

        /// <summary>
        /// Both operands must be non-null, or reading _pixelValue throws NullReferenceException;
        /// for example, 5 px + 3 px gives a new object of 8 px, and int overflow wraps unless the
        /// build turns on checked arithmetic.
        /// </summary>
        public static ScreenDistance operator +(ScreenDistance first, ScreenDistance second)
        {
            return new ScreenDistance(first._pixelValue + second._pixelValue);
        }

        public static ScreenDistance operator -(ScreenDistance first, ScreenDistance second)
        {
            return new ScreenDistance(first._pixelValue - second._pixelValue);
        }

        public static bool operator <(ScreenDistance first, ScreenDistance second)
        {
            return first._pixelValue < second._pixelValue;
        }

        public static bool operator >(ScreenDistance first, ScreenDistance second)
        {
            return first._pixelValue > second._pixelValue;
        }

        public static bool operator <=(ScreenDistance first, ScreenDistance second)
        {
            return first._pixelValue <= second._pixelValue;
        }

        public static bool operator >=(ScreenDistance first, ScreenDistance second)
        {
            return first._pixelValue >= second._pixelValue;
        }
    }
}
