/*
 * Wraps a native 3D world string, reading its text and forwarding length, font, font size and
 * alignment to the native object. Text is read-only and is copied into a new managed string on
 * each get. Font is the only property with managed state, since both its getter and setter update
 * _fontStyle. The alignment properties translate case by case between this class's enums and the
 * native halX and valX values. Most accessors end with GC.KeepAlive so the wrapper stays reachable
 * until the native call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class WorldString3D : WorldPrimitive3D
    {
        /// <summary>
        /// Holds the FontStyle last returned or assigned through Font, so that managed wrapper
        /// stays referenced by this object.
        /// </summary>
        private FontStyle _fontStyle;

        public string? Text
        {
            get
            {
                unsafe
                {
                    char* cstring_result = InterMAPhicsSharp.WorldString3D.imWorldString3DGetText(getNativeObject());
                    // The native text is read as 16-bit characters up to the null terminator, and
                    // String(char*) copies them, so the result no longer depends on the native
                    // buffer. A null pointer yields a null Text.
                    if (cstring_result != null)
                    {
                        GC.KeepAlive(this);
                        return new String(cstring_result);
                    }
                    else
                    {

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public uint Length
        {
            get
            {
                unsafe
                {
                    uint result = InterMAPhicsSharp.WorldString3D.imWorldString3DGetLength(getNativeObject());
                    GC.KeepAlive(this);
                    return result;
                }
            }
            set
            {
                unsafe
                {
                    // The value goes to the native string as is; the managed side neither checks
                    // it against Text nor changes Text.
                    InterMAPhicsSharp.WorldString3D.imWorldString3DSetLength(getNativeObject(), value);
                    GC.KeepAlive(this);
                }
            }
        }

        public FontStyle Font
        {
            get
            {
                unsafe
                {
                    // Each get fetches the native font again and rebuilds _fontStyle with
                    // FontStyle.getFontStyle, overwriting the cached value. A null native font
                    // clears the cache and returns null.
                    InterMAPhics.FontStyle* fs = InterMAPhicsSharp.WorldString3D.imWorldString3DGetFont(getNativeObject());
                    if (fs != null)
                        _fontStyle = FontStyle.getFontStyle(fs);
                    else
                        _fontStyle = null;
                    return _fontStyle;
                }
            }

            set
            {
                unsafe
                {
                    // A null value is ignored, leaving both the cache and the native font
                    // unchanged. Otherwise the cache is updated before the native call, keeping
                    // the assigned FontStyle referenced by this wrapper.
                    if (value != null)
                    {
                        _fontStyle = value;
                        InterMAPhics.FontStyle* fontstyle = value.getNativeObject();
                        InterMAPhicsSharp.WorldString3D.imWorldString3DSetFont(getNativeObject(), fontstyle);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public uint FontSize
        {
            get
            {
                unsafe
                {
                    // Font size here is unsigned, unlike StringLabel.FontSize, so negative values
                    // cannot be passed.
                    uint result = InterMAPhicsSharp.WorldString3D.imWorldString3DGetFontSize(getNativeObject());
                    GC.KeepAlive(this);
                    return result;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhicsSharp.WorldString3D.imWorldString3DSetFontSize(getNativeObject(), value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// These enums are numbered 0 to 2 like the native ones, but the accessors below convert
        /// through switches rather than casts.
        /// </summary>
        public enum HorizontalAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        public enum VerticalAlignment
        {
            Top = 0,
            Middle = 1,
            Bottom = 2
        }

        public HorizontalAlignment HAlignment
        {
            get
            {
                unsafe
                {
                    // Starts at Left, so a native value outside the three handled cases reads back
                    // as Left.
                    HorizontalAlignment hal = HorizontalAlignment.Left;
                    InterMAPhics.WorldString3D.HorizontalAlignment result = InterMAPhicsSharp.WorldString3D.imWorldString3DGetHAlignment(getNativeObject());
                    switch (result)
                    {
                        case InterMAPhics.WorldString3D.HorizontalAlignment.halLeft:
                            hal = HorizontalAlignment.Left;
                            break;
                        case InterMAPhics.WorldString3D.HorizontalAlignment.halCenter:
                            hal = HorizontalAlignment.Center;
                            break;
                        case InterMAPhics.WorldString3D.HorizontalAlignment.halRight:
                            hal = HorizontalAlignment.Right;
                            break;
                    }

                    GC.KeepAlive(this);
                    return hal;
                }
            }
            set
            {
                unsafe
                {
                    // An out-of-range enum value matches no case, so no native call is made and
                    // the alignment is left unchanged.
                    switch (value)
                    {
                        case HorizontalAlignment.Left:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetHAlignment(getNativeObject(), InterMAPhics.WorldString3D.HorizontalAlignment.halLeft);
                            break;
                        case HorizontalAlignment.Center:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetHAlignment(getNativeObject(), InterMAPhics.WorldString3D.HorizontalAlignment.halCenter);
                            break;
                        case HorizontalAlignment.Right:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetHAlignment(getNativeObject(), InterMAPhics.WorldString3D.HorizontalAlignment.halRight);
                            break;
                    }

                    GC.KeepAlive(this);
                }
            }
        }

        public VerticalAlignment VAlignment
        {
            get
            {
                unsafe
                {
                    // Starts at Top, so an unrecognised native value reads back as Top.
                    VerticalAlignment val = VerticalAlignment.Top;
                    InterMAPhics.WorldString3D.VerticalAlignment result = InterMAPhicsSharp.WorldString3D.imWorldString3DGetVAlignment(getNativeObject());
                    switch (result)
                    {
                        case InterMAPhics.WorldString3D.VerticalAlignment.valTop:
                            val = VerticalAlignment.Top;
                            break;
                        case InterMAPhics.WorldString3D.VerticalAlignment.valMiddle:
                            val = VerticalAlignment.Middle;
                            break;
                        case InterMAPhics.WorldString3D.VerticalAlignment.valBottom:
                            val = VerticalAlignment.Bottom;
                            break;
                    }

                    GC.KeepAlive(this);
                    return val;
                }
            }
            set
            {
                unsafe
                {
                    // As with HAlignment, a value outside Top, Middle and Bottom sends nothing to
                    // the native string.
                    switch (value)
                    {
                        case VerticalAlignment.Top:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetVAlignment(getNativeObject(), InterMAPhics.WorldString3D.VerticalAlignment.valTop);
                            break;
                        case VerticalAlignment.Middle:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetVAlignment(getNativeObject(), InterMAPhics.WorldString3D.VerticalAlignment.valMiddle);
                            break;
                        case VerticalAlignment.Bottom:
                            InterMAPhicsSharp.WorldString3D.imWorldString3DSetVAlignment(getNativeObject(), InterMAPhics.WorldString3D.VerticalAlignment.valBottom);
                            break;
                    }

                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Determines whether [is unicode string].
        /// </summary>
        /// <returns><c>true</c> if [is unicode string]; otherwise, <c>false</c>.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isUnicodeString()
        {
            unsafe
            {
                // The answer comes from the native string on every call; nothing is cached here.
                bool result = InterMAPhicsSharp.WorldString3D.imWorldString3DIsUnicodeString(getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Gets the native object.
        /// </summary>
        /// <returns>A pointer to a InterMAPhics.WorldString3D.</returns>
        public unsafe InterMAPhics.WorldString3D* getNativeObject()
        {
            // Public, unlike most getNativeObject methods in this document, so the native pointer
            // is reachable from outside the assembly.
            return (InterMAPhics.WorldString3D*)base.getNativeObject();
        }
    }
}
