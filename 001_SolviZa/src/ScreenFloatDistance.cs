/*
 * Adds a float value to a screen distance and keeps the inherited integer _pixelValue in step.
 * Every write goes through the FloatValue setter, which stores the float together with a rounded
 * integer copy. The constructors and op_Assign overloads copy from other distances, and the
 * arithmetic operators return new instances computed in double and narrowed to float. Comparisons
 * use only the float values. A null operand gives a null result for arithmetic and false for every
 * comparison.
 */
using System.Runtime.CompilerServices;

namespace SolviZa
{
    public class ScreenFloatDistance : ScreenDistance
    {
        /// <summary>
        /// Holds the exact value; the FloatValue setter keeps its rounded integer form in
        /// _pixelValue.
        /// </summary>
        internal float m_floatValue;

        /// <summary>
        /// Leaves m_floatValue at its default of 0 and does not go through FloatValue.
        /// </summary>
        public ScreenFloatDistance()
        {
        }

        public ScreenFloatDistance(float floatValue)
        {
            FloatValue = floatValue;
        }

        public ScreenFloatDistance(ScreenDistance source)
        {
            op_Assign(source);
        }

        public ScreenFloatDistance(ScreenFloatDistance source)
        {
            op_Assign(source);
        }
        public float FloatValue
        {
            get { return m_floatValue; }
            // The float and the pixel value change together here; writing m_floatValue alone would
            // leave _pixelValue stale.
            set
            {
                m_floatValue = value;
                // Rounds through the native round function, then converts the result to int.
                _pixelValue = (int)(InterMAPhics.NativeMethods.round(value));
            }
        }
        /// <summary>
        /// Behaves like the non-ref overload; source is taken by reference but never reassigned.
        /// </summary>
        public ScreenFloatDistance op_Assign(ref ScreenDistance source)
        {
            if ((object)source != null)
            {
                FloatValue = source._pixelValue;
            }
            else
            {
                FloatValue = 0.0F;
            }
            return this;
        }
        /// <summary>
        /// Copies only the integer pixel value, so a ScreenFloatDistance passed with static type
        /// ScreenDistance loses its fraction. A null source sets 0.
        /// </summary>
        public ScreenFloatDistance op_Assign(ScreenDistance source)
        {
            if ((object)source != null)
            {
                FloatValue = source._pixelValue;
            }
            else
            {
                FloatValue = 0.0F;
            }
            return this;
        }
        public ScreenFloatDistance op_Assign(ref ScreenFloatDistance source)
        {
            if ((object)source != null)
            {
                FloatValue = source.m_floatValue;
            }
            else
            {
                FloatValue = 0.0F;
            }
            return this;
        }
        /// <summary>
        /// Copies the exact float, and through FloatValue also recomputes the pixel value. A null
        /// source sets 0.
        /// </summary>
        public ScreenFloatDistance op_Assign(ScreenFloatDistance source)
        {
            if ((object)source != null)
            {
                FloatValue = source.m_floatValue;
            }
            else
            {
                FloatValue = 0.0F;
            }
            return this;
        }
        /// <summary>
        /// Adds in double and narrows to float, so 1.5 + 2.25 gives 3.75. A null on either side
        /// returns null rather than throwing.
        /// </summary>
        public static ScreenFloatDistance operator +(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                return new ScreenFloatDistance((float)((double)twoValue + oneValue));
            }
            return null;
        }
        /// <summary>
        /// Computes first minus second, so 5.5 - 2.25 gives 3.25. A null on either side gives null.
        /// </summary>
        public static ScreenFloatDistance operator -(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                return new ScreenFloatDistance((float)((double)oneValue - twoValue));
            }
            return null;
        }
        public static ScreenFloatDistance operator *(ScreenFloatDistance source, double multiplier)
        {
            if ((object)source == null)
                return null;
            float sourceVal = source.m_floatValue;
            return new ScreenFloatDistance((float)(sourceVal * multiplier));
        }
        /// <summary>
        /// Divides by a double; a zero divisor yields an infinite or NaN float instead of an
        /// exception. A null source gives null.
        /// </summary>
        public static ScreenFloatDistance operator /(ScreenFloatDistance source, double multiplier)
        {
            if ((object)source == null)
                return null;
            float sourceVal = source.m_floatValue;
            return new ScreenFloatDistance((float)(sourceVal / multiplier));
        }
        /// <summary>
        /// Compares float values only, so two distances with the same pixel value but different
        /// fractions are unequal. Any null, including two nulls, compares false.
        /// </summary>
        public static bool operator ==(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue == twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Also returns false when either side is null, so == and != can both be false for the same
        /// pair.
        /// </summary>
        public static bool operator !=(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue != twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Orders by float value; with a null on either side every relational operator returns
        /// false.
        /// </summary>
        public static bool operator <(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue < twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
        public static bool operator >(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue > twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
        public static bool operator <=(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue <= twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
        public static bool operator >=(ScreenFloatDistance first, ScreenFloatDistance second)
        {
            if ((object)first != null && (object)second != null)
            {
                float twoValue;
                float oneValue = first.m_floatValue;
                twoValue = second.m_floatValue;
                if ((double)oneValue >= twoValue)
                    return true;
                else
                    return false;
            }
            return false;
        }
    }
}
