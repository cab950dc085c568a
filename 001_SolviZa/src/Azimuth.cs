/*
 * Wraps an Angle as a compass direction and gives it arithmetic and comparison operators. Only the
 * AngleValue setter wraps a value into the range [0, 2π). The constructors and every operator
 * build a new Azimuth straight from the raw Angle result, so operator results are not wrapped.
 * Comparisons act on the stored angles as they are.
 */
using System;

namespace SolviZa {
    public class Azimuth {
        /// <summary>
        /// This field is internal, so the operators and other code in the assembly read it directly
        /// and skip the setter's wrapping.
        /// </summary>
        internal Angle _angle;

        public Azimuth( Angle angleValue){
            _angle = angleValue;
        }

        public Azimuth(){
            _angle = new Angle();
        }

        public Angle AngleValue {
            get {
                return _angle;
            }
            set {
                Angle temp;
                _angle = value;
                // The first test picks the direction. A value below 2π is raised in 2π steps only
                // if it is negative. A value at or above 2π is lowered until it falls below 2π, so
                // 2π itself becomes 0. For example, −1 rad takes one pass and ends near 5.283, and
                // 7 rad takes one pass and ends near 0.717.
                if( value.Radians < (2 * Math.PI))
                {
                    if( _angle.Radians < 0 )
                    {
                        do
                        {
                            temp = new Angle(2 * Math.PI);
                            _angle = _angle + temp;
                        }while( _angle.Radians < 0 );
                    }
                }
                else
                {
                    if( _angle.Radians >= (2 * Math.PI) )
                    {
                        do
                        {
                            temp = new Angle(2 * Math.PI);
                            _angle = _angle - temp;
                        }while( _angle.Radians >= (2 * Math.PI) );
                    }
                }
                GC.KeepAlive(this);
            }
        }

        public static Azimuth operator +( Azimuth first, Azimuth second){
            return new Azimuth(first._angle + second._angle);
        }

        public static Azimuth operator -( Azimuth source){
            return new Azimuth(-source._angle);
        }

        public static Azimuth operator -( Azimuth first,  Azimuth second){
            return new Azimuth(first._angle - second._angle);
        }

        public static Azimuth operator *( Azimuth source, double x){
            return new Azimuth(source._angle * x);
        }

        public static Azimuth operator /( Azimuth source, double x){
            return new Azimuth(source._angle / x);
        }

        /// <summary>
        /// Two null references are equal, and one null is not. The casts to object keep these null
        /// checks from calling this operator again.
        /// </summary>
        public static bool operator ==( Azimuth first,  Azimuth second){
            if ((object) first == null)
                return ((object) second) == null;

            if ((object) second == null)
                return false;

            return first._angle == second._angle;
        }

        public static bool operator !=( Azimuth first,  Azimuth second){
            return !( first == second);
        }

        public static bool operator <( Azimuth first, Azimuth second){
            return first._angle < second._angle;
        }

        public static bool operator >( Azimuth first, Azimuth second){
            return first._angle > second._angle;
        }

        public static bool operator <=( Azimuth first, Azimuth second){
            return !(first._angle > second._angle);
        }

        public static bool operator >=( Azimuth first, Azimuth second){
            return !(first._angle < second._angle);
        }
    }
}
