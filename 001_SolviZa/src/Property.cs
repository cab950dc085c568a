/*
 * Managed wrappers over native drawing objects: a vector line style, the abstract primitive chain
 * and a screen primitive. Each wrapper stores a native pointer through setNativeObject and reads
 * it back through getNativeObject, cast to the native type its own level needs. Properties forward
 * to Module1 native calls and then call GC.KeepAlive, so the wrapper stays reachable until the
 * call has returned. Primitive keeps any DynamicColor assigned to its fill or outline in a field
 * and returns that object from the getter; otherwise the getter reads the colour from native code.
 */
using System;

namespace SolviZa
{
    #region VectorLineStyle


    /// <summary>
    /// A linestyle defined by a vector linestyle file.
    /// </summary>
    public class VectorLineStyle : LineStyle
    {
        #region Platform generated
        /// <summary>
        /// Wraps an existing native vector line style. The flag is cleared only after
        /// setNativeObject returns. If setNativeObject throws, the finally block runs Dispose(true)
        /// on the half-built wrapper before the exception leaves the constructor.
        /// </summary>
        internal unsafe VectorLineStyle(InterMAPhics.VectorLineStyle* vectorLineNative) : base(LineStyleType.VectorLine)
        {
            bool rf_HasCLIException = true; try
            {
                setNativeObject((InterMAPhics.Object*)(vectorLineNative));
                rf_HasCLIException = false;
            }
            finally
            {
                if (rf_HasCLIException)
                {
                    Dispose(true);
                }
            }
        }



        /// <summary>
        /// Compare two VectorLineStyles for equality. 
        /// </summary>
        /// <param name="first">The first VectorLineStyle</param>
        /// <param name="second">The second VectorLineStyle</param>
        /// <returns>True if they are equal</returns>
        public static unsafe bool operator ==(VectorLineStyle first, VectorLineStyle second)
        {
            // Equality is identity of the native object: two wrappers around the same native
            // pointer are equal, and two null references are equal. A null against a non-null is
            // not equal.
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
                    return (nint)first.getNativeObject() == (nint)second.getNativeObject();
                };
            };
            return false;
        }
        /// <summary>
        /// Compare two VectorLineStyles for equality. 
        /// </summary>
        /// <param name="first">The first VectorLineStyle</param>
        /// <param name="second">The second VectorLineStyle</param>
        /// <returns>True if they are NOT equal</returns>
        public static unsafe bool operator !=(VectorLineStyle first, VectorLineStyle second)
        {
            return !(first == second);
        }
        /// <summary>
        /// Retrieve the filename of the specified VectorLineStyle.
        /// </summary>
        /// <returns>A string containing the filename of the VectorLineStyle</returns>
        public unsafe string getFileName()
        {
            string __ret;
            // System.Char*
            sbyte* _tmp_ret = Module1.djc((InterMAPhics.VectorLineStyle*)this.getNativeObject());
            // Copies the native text, up to its first zero byte, into a managed string.
            // GC.KeepAlive then keeps this wrapper reachable until the copy is done, since the
            // bytes were read through its native object.
            __ret = new string(_tmp_ret);
            GC.KeepAlive(this);
            return __ret;
        }

        
        /// <summary>
        /// Narrows the base pointer to the vector line style type; each level of the hierarchy
        /// shown here declares its own getNativeObject in this way.
        /// </summary>
        public unsafe InterMAPhics.VectorLineStyle* getNativeObject()
        {
            return (InterMAPhics.VectorLineStyle*)(base.getNativeObject());
        }

    #endregion
    }
    #endregion

    /// <summary>
    /// Abstract Primitive class.
    /// </summary>
    public abstract partial class Primitive : DisplayObject
    {
        #region Platform generated
        /// <summary>
        /// Set only when PrimitiveColor is given a DynamicColor. While it is non-null, the getter
        /// returns it instead of reading native code.
        /// </summary>
        protected DynamicColor _dynamicColor;

        /// <summary>
        /// Same role for PrimitiveOutlineColor.
        /// </summary>
        protected DynamicColor _dynamicOutlineColor;
        #endregion

        #region Platform generated
        public unsafe Color PrimitiveColor
        {
            set
            {
                // Only the exact type DynamicColor takes this path, because GetType is compared
                // rather than tested with is. A subclass is sent as a plain RGBA value, and native
                // code receives the dynamic colour's own native pointer through its internal peer.
                if (value.GetType() == typeof(DynamicColor))
                {
                    this._dynamicColor = (DynamicColor)((object)(Color)(value));
                    // InterMAPhics.DynamicColor*
                    InterMAPhics.DynamicColor* __arg0 = this._dynamicColor.internalPeer.getNativeObject();
                    Module1.flp((InterMAPhics.Primitive*)(base.getNativeObject()), (InterMAPhics.Color*)(__arg0));
                }
                else
                {
                    // Clearing the cached dynamic colour here makes the getter fall back to the
                    // native RGBA value.
                    this._dynamicColor = null;

                    // System.UInt32
                    uint __arg0 = value.RGBA;
                    Module1.flp((InterMAPhics.Primitive*)(base.getNativeObject()), __arg0, InterMAPhics.Color.ColorFormat.CF_RGBA);
                }
                GC.KeepAlive(this);
            }
            get
            {
                Color __ret;
                // For example, after a plain colour has been set the cache is null, so each read
                // asks native code for a CF_RGBA value and wraps it in a new Color.
                if ((Color)(object)this._dynamicColor != (Color)(object)null)
                {
                    __ret = this._dynamicColor;
                    GC.KeepAlive(this);
                    return __ret;
                }
                // System.UInt32
                uint _tmp_ret = Module1.flq((InterMAPhics.Primitive*)base.getNativeObject(), InterMAPhics.Color.ColorFormat.CF_RGBA);
                __ret = new Color(_tmp_ret);
                GC.KeepAlive(this);
                return __ret;
            }
        }

        public unsafe float PrimitiveOutlineFade
        {
            set
            {
                // System.Single
                float __arg0 = value;
                // The fade is passed straight through with no range check on this side.
                Module1.flr((InterMAPhics.Primitive*)(base.getNativeObject()), __arg0);
                GC.KeepAlive(this);
            }
            get
            {
                float __ret;
                float __result0 = Module1.fls((InterMAPhics.Primitive*)base.getNativeObject());
                __ret = __result0;
                GC.KeepAlive(this);
                return __ret;
            }
        }

        /// <summary>
        /// A dynamic outline colour is kept and read back as it is, like PrimitiveColor.
        /// </summary>
        public unsafe Color PrimitiveOutlineColor
        {
            set
            {
                // Unlike PrimitiveColor, the native outline colour always receives the RGBA value,
                // even for a DynamicColor; the DynamicColor is only kept in the field for the
                // getter.
                this._dynamicOutlineColor = value.GetType() == typeof(DynamicColor) ? (DynamicColor)value : null;
                InterMAPhics.Color* outline = Module1.flu((InterMAPhics.Primitive*)base.getNativeObject());
                // Writes the value by field name into the native outline colour that Module1.flu
                // returns.
                InterMAPhics.Native.Set(outline, "RGBA", value.RGBA);
                GC.KeepAlive(this);
            }
            get
            {
                Color __ret;
                if ((Color)(object)this._dynamicOutlineColor != (Color)(object)null)
                {
                    __ret = this._dynamicOutlineColor;
                    GC.KeepAlive(this);
                    return __ret;
                }
                // InterMAPhics.Color*
                InterMAPhics.Color* _tmp_ret = Module1.flu((InterMAPhics.Primitive*)base.getNativeObject());
                // If the outline pointer is null, the getter returns null rather than a Color.
                if (_tmp_ret != null)
                {
                    // InterMAPhics.Color.ColorFormat
                    InterMAPhics.Color.ColorFormat __arg0 = InterMAPhics.Color.ColorFormat.CF_RGBA;
                    // System.UInt32
                    uint _tmp_ret0 = Module1.dgq((InterMAPhics.Color*)_tmp_ret, __arg0);
                    __ret = new Color(_tmp_ret0);
                    GC.KeepAlive(this);
                    return __ret;
                }
                GC.KeepAlive(this);
                return null;
            }
        }
        #endregion

        #region Platform generated
        public unsafe InterMAPhics.Primitive* getNativeObject()
        {
            return (InterMAPhics.Primitive*)(base.getNativeObject());
        }
        #endregion
    }

    /// <summary>
    /// Abstract Primitive2D class.
    /// </summary>
    public abstract class Primitive2D : Primitive
    {
        #region Platform generated
        protected Primitive2D()
        {
        }

        protected unsafe InterMAPhics.Primitive2D* getNativeObject()
        {
            // The cast to DisplayObject picks the base accessor. This accessor is protected, and
            // ScreenPrimitive declares its own public one.
            return (InterMAPhics.Primitive2D*)(((DisplayObject)(this)).getNativeObject());
        }
        #endregion
    }

    /// <summary>
    /// Abstract ScreenPrimitive class.
    /// </summary>
    public abstract class ScreenPrimitive : Primitive2D
    {

        public unsafe InterMAPhics.ScreenPrimitive* getNativeObject()
        {
            return (InterMAPhics.ScreenPrimitive*)(((DisplayObject)(this)).getNativeObject());
        }

        #region Platform generated
        /// <summary>
        /// The extent on screen, which the native engine knows once the primitive has been drawn.
        /// </summary>
        public virtual unsafe ScreenExtent Extent
        {
            get
            {
                int left = 0, top = 0, right = 0, bottom = 0;
                // The four values start at 0 and are filled in through their addresses by the
                // native call.
                getNativeObject()->getScreenExtent(&left, &top, &right, &bottom);
                GC.KeepAlive(this);
                // The points pair left with bottom and right with top. With left 10, top 20, right
                // 50 and bottom 80, the extent runs from (10, 80) to (50, 20).
                return new ScreenExtent(new ScreenPoint(left, bottom), new ScreenPoint(right, top));
            }
        }
        #endregion
    }
}
