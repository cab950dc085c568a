/*
 * Pairs two ScreenDistance objects into a pixel position and lifts their addition and subtraction
 * to whole points; these operators return null for a null operand instead of throwing.
 */
namespace SolviZa
{
    public class ScreenPoint 
    {
        internal ScreenDistance _x;
        internal ScreenDistance _y;

        public ScreenPoint(int x, int y)
        {
            _x = new ScreenDistance(x);
            _y = new ScreenDistance(y);
        }

        /// <summary>
        /// Keeps the given ScreenDistance objects themselves, not copies, so setting PixelValue on
        /// them later moves this point as well.
        /// </summary>
        public ScreenPoint(ScreenDistance x, ScreenDistance y)
        {
            _x = x;
            _y = y;
        }

        public ScreenPoint()
        {
            _x = new ScreenDistance();
            _y = new ScreenDistance();
        }

        public ScreenDistance X
        {
            get
            {
                return _x;
            }

            set
            {
                _x = value;
            }
        }

        public ScreenDistance Y
        {
            get
            {
                return _y;
            }

            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// Adds each coordinate separately into fresh ScreenDistance objects, so (10, 4) + (2, -1)
        /// gives (12, 3); a null operand gives null rather than an exception.
        /// </summary>
        public static ScreenPoint operator +(ScreenPoint first, ScreenPoint second)
        {
            if (first != null && second != null)
            {
                return new ScreenPoint((first._x + second._x), (first._y + second._y));
            }
            return null;
        }

        public static ScreenPoint operator -(ScreenPoint first, ScreenPoint second)
        {
            if (first != null && second != null)
            {
                return new ScreenPoint((first._x - second._x), (first._y - second._y));
            }
            return null;
        }

        /// <summary>
        /// Two null points are equal, and one null point is unequal to any point; the is null tests
        /// do not call this operator again, so they cannot recurse.
        /// </summary>
        public static bool operator ==(ScreenPoint first, ScreenPoint second)
        {
            if (first is null && second is null)
                return true;

            if (!(first is null) && !(second is null))
            {
                return first._x == second._x && first._y == second._y;
            }
            return false;
        }

        public static bool operator !=(ScreenPoint first, ScreenPoint second)
        {
            return !(first == second);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static bool op_LessThan(ScreenPoint first, ScreenPoint second)
        {
          if (first != null && second != null)
          {
            return (first._x < second._x || first._y < second._y);
          }
          return false;
        }
        
    }
}
