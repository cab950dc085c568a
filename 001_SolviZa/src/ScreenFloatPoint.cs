/*
 * Extends a screen point with float coordinates held in m_xFloat and m_yFloat, which the hiding X
 * and Y properties expose. Copying from a plain ScreenPoint builds new distances from integer
 * pixel values, while copying from another ScreenFloatPoint shares that point's distance objects.
 * The op_Assign paths also install those objects as the base X and Y. Sums, differences and
 * equality work on the float values.
 */
using System;

namespace SolviZa
{
    public class ScreenFloatPoint : ScreenPoint
    {
        internal ScreenFloatDistance m_xFloat;
        internal ScreenFloatDistance m_yFloat;
        /// <summary>
        /// Builds new float distances from the source's coordinates, or default ones for a null
        /// source. The base X and Y are then pointed at the same objects.
        /// </summary>
        public ScreenFloatPoint(ref ScreenPoint source)
        {
            if ((object)source != null)
            {
                m_xFloat = new ScreenFloatDistance(source._x);
                m_yFloat = new ScreenFloatDistance(source._y);
            }
            else
            {
                m_xFloat = new ScreenFloatDistance();
                m_yFloat = new ScreenFloatDistance();
            }
            base.X = m_xFloat;
            base.Y = m_yFloat;
        }
        /// <summary>
        /// Binds to op_Assign(ref ScreenPoint) by the parameter's static type, even when the
        /// argument is a ScreenFloatPoint.
        /// </summary>
        public ScreenFloatPoint(ScreenPoint source)
        {
            op_Assign(ref source);
            GC.KeepAlive(this);
            GC.KeepAlive(this);
        }
        public ScreenFloatPoint(ref ScreenFloatPoint source)
        {
            op_Assign(ref source);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Binds to op_Assign(ref ScreenFloatPoint), so the new point shares source's distance
        /// objects instead of copying them.
        /// </summary>
        public ScreenFloatPoint(ScreenFloatPoint source)
        {
            op_Assign(ref source);
            GC.KeepAlive(this);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Both arguments must be non-null, because their pixel values are read in the base
        /// constructor call. The float coordinates are new distances built from those integers, and
        /// this constructor does not point the base X and Y at them.
        /// </summary>
        public ScreenFloatPoint(ScreenDistance x, ScreenDistance y) : base(x._pixelValue, y._pixelValue)
        { 
            int yVal;
            int xVal = x._pixelValue;
            m_xFloat = new ScreenFloatDistance(xVal);
            yVal = y._pixelValue;
            m_yFloat = new ScreenFloatDistance(yVal);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Copies the exact float values into new distances, while the base constructor receives
        /// only their integer pixel values.
        /// </summary>
        public ScreenFloatPoint(ScreenFloatDistance x, ScreenFloatDistance y) :base (x._pixelValue,y._pixelValue)
        {
            
            m_xFloat = new ScreenFloatDistance(x);
            m_yFloat = new ScreenFloatDistance(y);
        }
        public ScreenFloatPoint()
        {
            m_xFloat = new ScreenFloatDistance();
            m_yFloat = new ScreenFloatDistance();
        }
        /// <summary>
        /// Hides the base X: through a ScreenFloatPoint reference it returns m_xFloat, and through
        /// a ScreenPoint reference it returns the base value. The setter stores the same object in
        /// both, so the two views stay in step.
        /// </summary>
        public ScreenFloatDistance X
        {
            get { return m_xFloat; }
            set
            {
                base.X = value;
                m_xFloat = value; 
            }
        }
        public ScreenFloatDistance Y
        {
            get { return m_yFloat; }
            set
            {
                base.Y = value;
                m_yFloat = value;
            }
        }
        public ScreenFloatPoint op_Assign(ref ScreenPoint source)
        {
            if ((object)source != null)
            {
                m_xFloat = new ScreenFloatDistance(source._x);
                m_yFloat = new ScreenFloatDistance(source._y);
            }
            else
            {
                m_xFloat = new ScreenFloatDistance();
                m_yFloat = new ScreenFloatDistance();
            }
            base.X = m_xFloat;
            base.Y = m_yFloat;
            return this;
        }
        public ScreenFloatPoint op_Assign(ScreenPoint source)
        {
            op_Assign(ref source);
            GC.KeepAlive(this);
            return this;
        }
        /// <summary>
        /// Shares the source's distance objects instead of copying them, so changing a coordinate's
        /// FloatValue afterwards affects both points. A null source gives default distances.
        /// </summary>
        public ScreenFloatPoint op_Assign(ref ScreenFloatPoint source)
        {
            if ((object)source != null)
            {
                m_xFloat = source.m_xFloat;
                m_yFloat = source.m_yFloat;
            }
            else
            {
                m_xFloat = new ScreenFloatDistance();
                m_yFloat = new ScreenFloatDistance();
            }
            base.X = m_xFloat;
            base.Y = m_yFloat;
            return this;
        }
        public ScreenFloatPoint op_Assign(ScreenFloatPoint source)
        {
            op_Assign(ref source);
            GC.KeepAlive(this);
            return this;
        }
        /// <summary>
        /// Adds coordinate by coordinate through ScreenFloatDistance +, so (1.5, 2) + (0.25, 3)
        /// gives (1.75, 5). A null point gives null.
        /// </summary>
        public static ScreenFloatPoint operator +(ScreenFloatPoint first, ScreenFloatPoint second)
        {
            if (!(first == null) && !(second == null))
            {

                ScreenFloatDistance twoY;
                ScreenFloatDistance twoXPixel;
                twoY = second.m_yFloat;
                ScreenFloatDistance oneY = first.m_yFloat;
                twoXPixel = second.m_xFloat;

                return new ScreenFloatPoint(first.m_xFloat + twoXPixel, oneY + twoY);
            }
            return null;
        }
        public static ScreenFloatPoint operator -(ScreenFloatPoint first, ScreenFloatPoint second)
        {
            if (!(first == null) && !(second == null))
            {

                ScreenFloatDistance twoY;
                ScreenFloatDistance twoXPixel;
                twoY = second.m_yFloat;
                ScreenFloatDistance oneY = first.m_yFloat;
                twoXPixel = second.m_xFloat;

                return new ScreenFloatPoint(first.m_xFloat - twoXPixel, oneY - twoY);
            }
            return null;
        }
        /// <summary>
        /// Two nulls are equal and one null is unequal. Otherwise both float coordinates must
        /// compare equal, which is false if either point holds a null distance.
        /// </summary>
        public static bool operator == (ScreenFloatPoint first, ScreenFloatPoint second)
        {
            if ((object)first == null)
            {
                return (object)second == null;
            }
            if ((object)second != null)
            {
                bool result;
                ScreenFloatDistance xDistance = second.m_xFloat;
                ScreenFloatDistance yDistance;
                if (first.m_xFloat == xDistance)
                {
                    yDistance = second.m_yFloat;
                    if (first.m_yFloat == yDistance)
                        result = true;
                    else
                        result = false;
                }
                else
                    result = false;
                return result;
            }
            return false;
        }
        public static bool operator != (ScreenFloatPoint first, ScreenFloatPoint second)
        {
            return !(first == second);
        }
        /// <summary>
        /// A plain static method rather than a C# operator, so callers must invoke it by name. It
        /// returns true when either coordinate of first is smaller, so for (1,5) and (2,0) it is
        /// true in both orders.
        /// </summary>
        public static bool op_LessThan(ScreenFloatPoint first, ScreenFloatPoint second)
        {
            if (!(first == null) && !(second == null))
            {
                bool result;
                ScreenFloatDistance xDistance = second.m_xFloat;
                ScreenFloatDistance yDistance;

                if (!(first.m_xFloat < xDistance))
                {
                    yDistance = second.m_yFloat;
                    if (!(first.m_yFloat < yDistance))
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
                return result; 
            }
            return false;
        }
    }
}
