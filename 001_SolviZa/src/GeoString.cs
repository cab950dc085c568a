using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /// \ingroup CLI_Geometry
    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#Screen_Text">IVC Screen Text Geometry</A>
    /// </summary>
    public class GeoString : GeoPrimitive
    {
        //! The Axis enum specifies the axis that is used for the text starting position in 
        //! conjunction with the bearing angle.
        public enum Axis : int
        {
            XAxis = 0,
            YAxis = 1
        }

        //! The HorizontalAlignment enums specifies whether text should be aligned 
        //! to the left, center, or right of the specified base position.
        public enum HorizontalAlignment : int
        {
            Left = 0,
            Center = 1,
            Right = 2
        }
        //! The VerticalAlignment enums determines whether the text should be aligned 
        //! to the top, center, or bottom of the specified base position.
        public enum VerticalAlignment : int
        {
            Top = 0,
            Middle = 1,
            Bottom = 2
        }

        /// <summary>
        /// Caches the last font that was set or read, so the managed FontStyle stays referenced.
        /// </summary>
        private FontStyle _fontStyle;

        public unsafe String Text
        {
            get
            {
                // Builds the string from a native char pointer that must end in a null terminator;
                // a null pointer returns null.
                char *unmanagedText = Interop.GeoString_getText((InterMAPhics.GeoString *)getNativeObject());
                if (unmanagedText != null)
                {
                    GC.KeepAlive(this);
                    return new String(unmanagedText);
                }
                return null;
            }
        }

        //! Determines the length of this text
        /*!	\param length	the length, in meters, of this string
        */
        public unsafe UInt32 Length
        {
            get
            {
                UInt32 ret = Interop.GeoString_getLength((InterMAPhics.GeoString *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                Interop.GeoString_setLength((InterMAPhics.GeoString *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //! Specifies which axis that the bearing is measured from
        /*!	\param b	the bearing axis as defined in the Axis enum
        */
        public unsafe Axis BearingAxis
        {
            get
            {
                // Any nonzero native value reads as YAxis, so the result is always one of the two
                // defined values.
                int ret = (Interop.GeoString_getBearingAxis((InterMAPhics.GeoString *)getNativeObject()) != 0) ? 1 : 0;
                GC.KeepAlive(this);
                return (Axis)ret;
            }
            set
            {
                // Any value other than 0, including an undefined enum value, is sent as YAxis.
                if ((int)value == 0)
                    Interop.GeoString_bearingAxis((InterMAPhics.GeoString *)getNativeObject(), (InterMAPhics.GeoString.Axis)Axis.XAxis);
                else
                    Interop.GeoString_bearingAxis((InterMAPhics.GeoString *)getNativeObject(), (InterMAPhics.GeoString.Axis)Axis.YAxis);
                GC.KeepAlive(this);
            }
        }

        //! Sets the font style to use when rendering this text
        /*!	\param fontStyle	the font style to use when rendering this text
        *	\sa FontStyle
        *	\sa FontFace
        */
        public unsafe FontStyle Font
        {
            set
            {
                // Null is ignored and the current font is left in place.
                if (value != null)
                {
                    _fontStyle = value;
                    Interop.GeoString_setFont((InterMAPhics.GeoString *)getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }

            get
            {
                InterMAPhics.FontStyle *iFont = Interop.GeoString_getFont((InterMAPhics.GeoString *)getNativeObject());
                // Each read replaces the cached font with a wrapper for the native font, or with
                // null.
                _fontStyle = iFont != null ? FontStyle.getFontStyle(iFont) : null;
                return _fontStyle;
            }
        }

        //! Sets the amount to scale the base font size by when rendering this text
        /*! 
        *	\param fontSize		the amount to scale the base font size by when rendering this text
        */
        public unsafe UInt32 FontSize
        {
            get
            {
                UInt32 ret = Interop.GeoString_getFontSize((InterMAPhics.GeoString *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                Interop.GeoString_setFontSize((InterMAPhics.GeoString *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //! Specifies whether text should be aligned to the left, center, 
        //! or right of the specified base position
        /*!	\param align	the HorizontalAlignment enum specifying the type of horizontal alignment to use for this text
		*	\sa HorizontalAlignment
		*/
        public unsafe HorizontalAlignment HAlignment
        {
            get
            {
                // A native value outside the three cases falls back to Left.
                HorizontalAlignment h = HorizontalAlignment.Left;
                switch (Interop.GeoString_getHAlignment((InterMAPhics.GeoString*)getNativeObject()))
                {
                    case InterMAPhics.GeoString.HorizontalAlignment.LEFT:
                        h = HorizontalAlignment.Left;
                        break;
                    case InterMAPhics.GeoString.HorizontalAlignment.CENTER:
                        h = HorizontalAlignment.Center;
                        break;
                    case InterMAPhics.GeoString.HorizontalAlignment.RIGHT:
                        h = HorizontalAlignment.Right;
                        break;
                }
                GC.KeepAlive(this);
                return h;
            }

            set
            {
                // A value outside the enum matches no case, so nothing is sent to the native side.
                switch (value)
                {
                    case HorizontalAlignment.Left:
                        Interop.GeoString_setHAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.HorizontalAlignment.LEFT);
                        break;
                    case HorizontalAlignment.Center:
                        Interop.GeoString_setHAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.HorizontalAlignment.CENTER);
                        break;
                    case HorizontalAlignment.Right:
                        Interop.GeoString_setHAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.HorizontalAlignment.RIGHT);
                        break;
                }
                GC.KeepAlive(this);
            }
        }

        //! Specifies whether or not the text should be aligned to the top, center, 
        //! or bottom of the specified base position.
        /*!	\param align	the VerticalAlignment enum specifying the type of vertical alignment to use for this text
		*	\sa VerticalAlignment
		*/
        public unsafe VerticalAlignment VAlignment
        {
            get
            {
                // A native value outside the three cases falls back to Top.
                VerticalAlignment v = VerticalAlignment.Top;
                switch (Interop.GeoString_getVAlignment((InterMAPhics.GeoString*)getNativeObject()))
                {
                    case InterMAPhics.GeoString.VerticalAlignment.TOP:
                        v = VerticalAlignment.Top;
                        break;
                    case InterMAPhics.GeoString.VerticalAlignment.MIDDLE:
                        v = VerticalAlignment.Middle;
                        break;
                    case InterMAPhics.GeoString.VerticalAlignment.BOTTOM:
                        v = VerticalAlignment.Bottom;
                        break;
                }
                GC.KeepAlive(this);
                return v;
            }

            set
            {
                // An undefined value matches no case and is ignored.
                switch (value)
                {
                    case VerticalAlignment.Top:
                        Interop.GeoString_setVAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.VerticalAlignment.TOP);
                        break;
                    case VerticalAlignment.Middle:
                        Interop.GeoString_setVAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.VerticalAlignment.MIDDLE);
                        break;
                    case VerticalAlignment.Bottom:
                        Interop.GeoString_setVAlignment((InterMAPhics.GeoString*)getNativeObject(), InterMAPhics.GeoString.VerticalAlignment.BOTTOM);
                        break;
                }
                GC.KeepAlive(this);
            }
        }

        //! Checks whether or not the string contains wide characters
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean isUnicodeString()
        {
            Boolean ret = Interop.GeoString_isUnicodeString((InterMAPhics.GeoString *)getNativeObject());
            GC.KeepAlive(this);
            return ret;
        }

        //! Gets the background color of the text box that is rendered behind the text
        public unsafe Color BackgroundColor
        {
            get
            {
                // When _dynamicColor is set, it is returned instead of reading the native
                // background color.
                if (_dynamicColor != null)
                {
                    GC.KeepAlive(this);
                    return _dynamicColor;
                }
                InterMAPhics.Color *colorValue = Interop.GeoString_getBackgroundColor((InterMAPhics.GeoString *)getNativeObject());
                // Returns null before the KeepAlive call when there is no native background color.
                if (colorValue == null)
                    return null;
                UInt32 rgbavalue = Interop.Color_RGBA(colorValue, InterMAPhics.Color.ColorFormat.COLOR_RGB__A);
                GC.KeepAlive(this);
                return new Color(rgbavalue);
            }
        }
        /// <summary>
        /// Hides the base accessor with a pointer typed as a string geometry.
        /// </summary>
        public unsafe new InterMAPhics.GeoString *getNativeObject()
        {
                return (InterMAPhics.GeoString *)base.getNativeObject();
        }
    }

}
