/*
 * Holds a speed in meters per second. Its arithmetic operators return a plain Speed, and its
 * comparisons use a 1e-6 tolerance. Unit subclasses convert to and from the same stored field.
 */
namespace SolviZa
{
    public class Speed
    {
        private const double tolerance = 1e-06;

        internal Speed(double metersPerSecondValue) {
            _metersPerSecondValue = metersPerSecondValue;
        }

        /// <summary>
        /// Parameterless construction leaves the value at 0.
        /// </summary>
        public Speed() { }

        public virtual double MetersPerSecondValue
        {
            get {
                return _metersPerSecondValue;
            }
            set
            {
                _metersPerSecondValue = value;
            }
        }

        /// <summary>
        /// Operators build a base Speed through the internal constructor, so adding two Knots
        /// yields a Speed, not a Knots.
        /// </summary>
        public static Speed operator +(Speed first, Speed second) {
            return new Speed(first._metersPerSecondValue + second._metersPerSecondValue);
        }

        public static Speed operator -(Speed first, Speed second) {
            return new Speed(first._metersPerSecondValue - second._metersPerSecondValue);
        }

        public static Speed operator *(Speed source, double x) {
            return new Speed(source._metersPerSecondValue * x);
        }

        public static Speed operator /(Speed source, double x) {
            return new Speed(source._metersPerSecondValue / x);
        }

        public static bool operator ==(Speed first, Speed second) {
            if ((object) first == null)
                return ((object) second) == null;

            if ((object) second == null)
                return false;

            // Two speeds are equal when their values differ by strictly less than tolerance. For
            // example, 1.0 and 1.0000005 are equal, but 1.0 and 1.000002 are not.
            return (first._metersPerSecondValue - tolerance) < second._metersPerSecondValue &&
                   second._metersPerSecondValue < (first._metersPerSecondValue + tolerance)
                ? true : false;
        }

        public static bool operator !=(Speed first, Speed second) {
            return !(first == second);
        }

        public static bool operator <(Speed first, Speed second) {
            // Strict comparisons first exclude tolerance-equal values. So 1.0 < 1.0000005 is
            // false, while 1.0 <= 1.0000005 is true.
            return (first != second && first._metersPerSecondValue < second._metersPerSecondValue )? true : false;
        }

        public static bool operator >(Speed first, Speed second) {
            return (first != second && first._metersPerSecondValue > second._metersPerSecondValue )? true : false;
        }

        public static bool operator <=(Speed first, Speed second) {
            return (first == second || first._metersPerSecondValue < second._metersPerSecondValue ) ? true : false;
        }

        public static bool operator >=(Speed first, Speed second) {
            return first == second || first._metersPerSecondValue > second._metersPerSecondValue ? true : false;
        }

        internal double _metersPerSecondValue;
    }
}
