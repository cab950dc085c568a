/*
 * Wraps a native S57 map group and passes display settings between managed code and the native
 * object: color table, S52 visibility, symbol, line, fill, text size and font. Members reach the
 * native group through getNativeObject, which reinterprets the DisplayObject pointer, and most
 * call GC.KeepAlive after the native call. The style properties keep the last managed object in a
 * private field. Setters store a non-null value and push its native pointer, while getters re-read
 * the native pointer and rebuild the field. Sizes are int natively and uint here, with unchecked
 * casts both ways.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class S57MapGroup : MapGroup
    {
        /// <summary>
        /// Only the source's native pointer is handed over; the managed source object is not kept
        /// by this wrapper.
        /// </summary>
        public void setMapSource(MapSource source)
        {
            unsafe
            {
                InterMAPhics.S57MapGroup* nativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                InterMAPhics.MapSource* pSource = source.getNativeObject();
                InterMAPhics.NativeMethods.S57MapGroup_setMapSource(nativeObj, pSource);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Exposed as the general Enum type, holding a boxed S57MapLayer.ColorType.
        /// </summary>
        public Enum ColorTable
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* pNativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.S57MapLayer.ColorType nCol = InterMAPhics.NativeMethods.S57MapGroup_getColorTable(pNativeObj);
                    // Native DAY, NIGHT and DUSK map across by name; any other native value, such
                    // as CUSTOM, falls through to DAY below.
                    switch (nCol)
                    {
                        case InterMAPhics.S57MapLayer.ColorType.DAY:
                            GC.KeepAlive(this);
                            return S57MapLayer.ColorType.DAY;
                        case InterMAPhics.S57MapLayer.ColorType.NIGHT:
                            GC.KeepAlive(this);
                            return S57MapLayer.ColorType.NIGHT;
                        case InterMAPhics.S57MapLayer.ColorType.DUSK:
                            GC.KeepAlive(this);
                            return S57MapLayer.ColorType.DUSK;
                    }
                    GC.KeepAlive(this);
                    return S57MapLayer.ColorType.DAY;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // Enum.Equals compares both type and value, so only a boxed
                    // S57MapLayer.ColorType of DAY, NIGHT or DUSK reaches native code; CUSTOM,
                    // null or a value of another enum type makes no call and leaves the table as
                    // it was.
                    if (S57MapLayer.ColorType.DAY.Equals(value))
                        InterMAPhics.NativeMethods.S57MapGroup_setColorTable(NativeObj, InterMAPhics.S57MapLayer.ColorType.DAY);
                    else if (S57MapLayer.ColorType.NIGHT.Equals(value))
                        InterMAPhics.NativeMethods.S57MapGroup_setColorTable(NativeObj, InterMAPhics.S57MapLayer.ColorType.NIGHT);
                    else if (S57MapLayer.ColorType.DUSK.Equals(value))
                        InterMAPhics.NativeMethods.S57MapGroup_setColorTable(NativeObj, InterMAPhics.S57MapLayer.ColorType.DUSK);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads and writes the native flag directly, with no managed copy kept.
        /// </summary>
        public bool S52VisibilityState
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    bool bRetVal = InterMAPhics.NativeMethods.S57MapGroup_getS52VisibilityState(NativeObj);
                    GC.KeepAlive(this);
                    return bRetVal;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.NativeMethods.S57MapGroup_setS52VisibilityState(NativeObj, value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Backing field for LineFeaturesStyle; replaced on every read from the native pointer, so
        /// it follows native state rather than the last assignment.
        /// </summary>
        private LineStyle _lineStyle;

        public Symbol PointSymbol
        {
            set
            {
                unsafe
                {
                    // A null symbol is ignored: neither the cached field nor the native group
                    // changes.
                    if (value != null)
                    {
                        _symbol = value;
                        InterMAPhics.S57MapGroup* this_ = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                        InterMAPhics.Symbol* symbol = value.getNativeObject();
                        InterMAPhics.NativeMethods.S57MapGroup_setPointSymbol(this_, symbol);
                    }
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* pNativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.Symbol* pSym = InterMAPhics.NativeMethods.S57MapGroup_getPointSymbol(pNativeObj);
                    // Each read wraps the native symbol through Symbol.getSymbol and overwrites
                    // _symbol, so a null native symbol also clears the cached one.
                    if (pSym != null)
                    {
                        _symbol = Symbol.getSymbol(pSym);
                    }
                    else {
                        _symbol = null;
                    }

                    return _symbol;
                }
            }
        }

        public uint SymbolSize
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // The native int is cast unchecked, so a native -1 would read as 4294967295.
                    int val = InterMAPhics.NativeMethods.S57MapGroup_getSymbolSize(NativeObj);
                    GC.KeepAlive(this);
                    return (uint)val;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // Values above int.MaxValue wrap negative, for example 3000000000 is sent as
                    // -1294967296.
                    InterMAPhics.NativeMethods.S57MapGroup_setSymbolSize(NativeObj, (int)value);
                    GC.KeepAlive(this);
                }
            }
        }

        public LineStyle LineFeaturesStyle
        {
            set
            {
                unsafe
                {
                    // A null style is skipped entirely, so assigning null cannot clear the native
                    // line style.
                    if (value != null)
                    {
                        _lineStyle = value;
                        InterMAPhics.S57MapGroup* lhs = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                        InterMAPhics.LineStyle* lineStyle = value.getNativeObject();
                        InterMAPhics.NativeMethods.S57MapGroup_setLineFeaturesStyle(lhs, lineStyle);
                    }
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* pNativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.LineStyle* pLineStyle = InterMAPhics.NativeMethods.S57MapGroup_getLineFeaturesStyle(pNativeObj);
                    // A null native pointer returns null and drops the cached style.
                    if (pLineStyle != null)
                    {
                        _lineStyle = LineStyle.getLineStyle(pLineStyle);
                    }
                    else {
                        _lineStyle = null;
                    }

                    return _lineStyle;
                }
            }
        }

        public uint LineWidth
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // Same unchecked int-to-uint conversion as SymbolSize.
                    int val = InterMAPhics.NativeMethods.S57MapGroup_getLineWidth(NativeObj);
                    GC.KeepAlive(this);
                    return (uint)val;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.NativeMethods.S57MapGroup_setLineWidth(NativeObj, (int)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Backing field for Fill, refreshed from the native pointer on each read.
        /// </summary>
        private FillStyle _fillStyle;

        public FillStyle Fill
        {
            set
            {
                unsafe
                {
                    // Null is ignored here as well; only a real FillStyle updates the cache and
                    // the native group.
                    if (value != null)
                    {
                        _fillStyle = value;
                        InterMAPhics.S57MapGroup* lhs = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                        InterMAPhics.FillStyle* fillStyle = value.getNativeObject();
                        InterMAPhics.NativeMethods.S57MapGroup_setFill(lhs, fillStyle);
                    }
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* pNativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.FillStyle* pFill = InterMAPhics.NativeMethods.S57MapGroup_getFill(pNativeObj);
                    if (pFill != null)
                    {
                        _fillStyle = FillStyle.getFillStyle(pFill);
                    }
                    else {
                        _fillStyle = null;
                    }

                    return _fillStyle;
                }
            }
        }

        public uint TextSize
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // Same unchecked int-to-uint conversion as SymbolSize.
                    int val = InterMAPhics.NativeMethods.S57MapGroup_getTextSize(NativeObj);
                    GC.KeepAlive(this);
                    return (uint)val;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* NativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.NativeMethods.S57MapGroup_setTextSize(NativeObj, (int)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Write-only; _basicFont is updated only when the font is not null.
        /// </summary>
        public BasicFont Font
        {
            set
            {
                unsafe
                {
                    if (value != null)
                    {
                        _basicFont = value;
                    }
                    InterMAPhics.S57MapGroup* lhs = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    InterMAPhics.BasicFont* basicFont = value.getNativeObject();
                    InterMAPhics.NativeMethods.S57MapGroup_setFont(lhs, basicFont);
                    GC.KeepAlive(this);
                }
            }
        }
        public Color MapColor
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapGroup* pNativeObj = (InterMAPhics.S57MapGroup*)this.getNativeObject();
                    // Each read builds a new Color from the native color value.
                    Color retVal = new Color(InterMAPhics.NativeMethods.S57MapGroup_getMapColor(pNativeObj));
                    GC.KeepAlive(this);
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Backing field for PointSymbol.
        /// </summary>
        private Symbol _symbol;

        private BasicFont _basicFont;

        /// <summary>
        /// Looks up a child vector map by name and returns the raw native pointer, or null when
        /// none is returned.
        /// </summary>
        public unsafe InterMAPhics.S57VectorMap* getS57Map(string mapName)
        {
            InterMAPhics.S57VectorMap* s57Map;

            unsafe
            {
                // The name is copied into an ANSI HGlobal buffer and freed right after the lookup,
                // so the buffer lives only for the native call.
                sbyte* s57mapName = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(mapName);
                s57Map = InterMAPhics.NativeMethods.S57MapGroup_getS57Map((InterMAPhics.S57MapGroup*)getNativeObject(), s57mapName);
                IntPtr p0 = (IntPtr)s57mapName;
                Marshal.FreeHGlobal(p0);
                if (s57Map != null)
                {
                    GC.KeepAlive(this);
                    return s57Map;
                }

                return null;
            }
        }

        public unsafe InterMAPhics.S57MapGroup* getNativeObject()
        {
            unsafe
            {
                // The cast through DisplayObject selects that class's accessor, whose pointer is
                // then reinterpreted as an S57 map group.
                return (InterMAPhics.S57MapGroup*)((DisplayObject)this).getNativeObject();
            }
        }


        /// <summary>
        /// Overrides the base cleanup hook with no extra work for this type.
        /// </summary>
        protected override void cleanUp()
        {
        }

    };
}
