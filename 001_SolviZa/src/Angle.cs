using System;
using System.Collections.Generic;

namespace SolviZa
{
    #region Angle
    /// <summary>
    /// A measure of angle.
    /// </summary>
    public class Angle
    {
        #region Platform generated
        internal unsafe Angle(InterMAPhics.Angle* nativeAngle)
        {
            // System.Double
            this._radianValue = Module1.dut(nativeAngle);
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Initialize a new Angle.
        /// <param name="radians">the angle expressed in radians</param>
        /// </summary>
        public Angle(double radians)
        {
            this._radianValue = radians;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Initialize a new Angle.
        /// </summary>
        public Angle()
        {
            this._radianValue = 0.0;
        }
        #endregion

        #region Platform generated
        // The angle expressed in radians.
        public double Radians
        {
            set
            {
                _radianValue = value;
            }
            get
            {
                // System.Double
                return _radianValue;
            }
        }

        // The angle expressed in degrees.
        public double Degrees
        {
            set
            {
                // Degrees are converted on write and on read and only radians are stored; for
                // example, 180 degrees is stored as π.
                this._radianValue = value * System.Math.PI / 180.0;
            }
            get
            {
                // System.Double
                return this._radianValue * 180.0 / System.Math.PI;
            }
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Add the second Angle to the first.
        /// </summary>
        public static Angle operator +(Angle first, Angle second)
        {
            // Any arithmetic with a null operand gives null rather than throwing; the same rule
            // holds for -, * and /.
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    // System.Double
                    return new Angle(first._radianValue + second._radianValue);
                };
            };
            return null;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Negate the value of the Angle.
        /// </summary>
        public static Angle operator -(Angle source)
        {
            if ((object)source == null)
            {
                return null;
            };
            // System.Double
            return new Angle(-source._radianValue);
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Subtract the second Angle from the first.
        /// </summary>
        public static Angle operator -(Angle first, Angle second)
        {
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    // System.Double
                    return new Angle(first._radianValue - second._radianValue);
                };
            };
            return null;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Multiply the angle by the specified scale.
        /// <param name="x">amount to multiply the angle by</param>
        /// </summary>
        public static Angle operator *(Angle source, double x)
        {
            if (source == null)
            {
                return null;
            };
            // System.Double
            return new Angle(source._radianValue * x);
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Divide the angle by the specified factor.
        /// <param name="x">amount to divide the angle by</param>
        /// </summary>
        public static Angle operator /(Angle source, double x)
        {
            if (source == null)
            {
                return null;
            };
            // System.Double
            return new Angle(source._radianValue / x);
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is equal to the second.
        /// <param name="first">operand on left side of equality operator</param>
        /// <param name="second">operand on right side of equality operator</param>
        /// </summary>
        public static bool operator ==(Angle first, Angle second)
        {
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                };
            }
            else
            {
                if ((object)second != null)
                {
                    // This is an exact floating-point compare, so 2π and 0 are not equal, and a
                    // value that went through degrees may not match the original.
                    return first._radianValue == second._radianValue;
                };
            };
            return false;
        }
        #endregion
        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is not equal to the second.
        /// <param name="first">operand on left side of not equal operator</param>
        /// <param name="second">operand on right side of not equal operator</param>
        /// </summary>
        public static bool operator !=(Angle first, Angle second)
        {
            return !(first == second);
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is less than the second.
        /// <param name="first">operand on left side of less than operator</param>
        /// <param name="second">operand on right side of less than operator</param>
        /// </summary>
        public static bool operator <(Angle first, Angle second)
        {
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    // Every ordering operator returns false when either side is null.
                    return first._radianValue < second._radianValue;
                };
            };
            return false;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is greater than the second.
        /// <param name="first">operand on left side of greater than operator</param>
        /// <param name="second">operand on right side of greater than operator</param>
        /// </summary>
        public static bool operator >(Angle first, Angle second)
        {
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    return first._radianValue > second._radianValue;
                };
            };
            return false;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is less than or equal to the second.
        /// <param name="first">operand on left side of less than or equal operator</param>
        /// <param name="second">operand on right side of less than or equal operator</param>
        /// </summary>
        public static bool operator <=(Angle first, Angle second)
        {
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    return first._radianValue <= second._radianValue;
                };
            };
            return false;
        }
        #endregion

        #region Platform generated
        /// <summary >
        /// Determine if the first Angle is greater than or equal to the second.
        /// <param name="first">operand on left side of greater than or equal operator</param>
        /// <param name="second">operand on right side of greater than or equal operator</param>
        /// </summary>
        public static bool operator >=(Angle first, Angle second)
        {
            if ((object)first != null)
            {
                if ((object)second != null)
                {
                    return first._radianValue >= second._radianValue;
                };
            };
            return false;
        }
        #endregion

        #region Platform generated
        internal double _radianValue;
        #endregion
    }
    #endregion

    #region DegreeAngle
    /// <summary>
    /// Angle equal to the specified degrees.
    /// </summary>
    public class DegreeAngle : Angle
    {
        #region Platform generated
        internal DegreeAngle() : base()
        {
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Converts at construction; for example, 90 becomes π/2, about 1.5708 radians.
        /// </summary>
        public DegreeAngle(double degrees) : base(degrees * System.Math.PI / 180.0)
        {
        }
        #endregion
    }
    #endregion
}
