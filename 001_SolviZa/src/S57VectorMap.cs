/*
 * Wraps a native S57 vector map as a VectorMap and forwards its map source, color table, S52
 * visibility flag and name to native calls. Each property and both setMapSource overloads
 * reinterpret the DisplayObject native pointer and call GC.KeepAlive after the native call. The
 * color table crosses as a boxed S57MapLayer.ColorType typed as Enum. The name is marshaled as an
 * ANSI string whose buffer is freed straight after use.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class S57VectorMap : VectorMap
    {
        /// <summary>
        /// Marked obsolete with a warning, not an error; id and expression are ignored and the
        /// native call matches the single-argument overload.
        /// </summary>
        [Obsolete("Please use setMapSource", false)]
        public void setMapSource(MapSource newSource, int id, string expression)
        {
            unsafe
            {
                InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                InterMAPhics.MapSource* pSource = newSource.getNativeObject();
                InterMAPhics.NativeMethods.S57VectorMap_setMapSource(nativeMapObj, pSource);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Only the source's native pointer is passed on; this wrapper keeps no reference to the
        /// managed source.
        /// </summary>
        public void setMapSource(MapSource newSource)
        {
            unsafe
            {
                InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                InterMAPhics.MapSource* pSource = newSource.getNativeObject();
                InterMAPhics.NativeMethods.S57VectorMap_setMapSource(nativeMapObj, pSource);
                GC.KeepAlive(this);
            }
        }
        

        public Enum ColorTable
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57VectorMap* pNativeMap = null;
                    InterMAPhics.S57MapLayer.ColorType nCol;
                    pNativeMap = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    nCol = InterMAPhics.NativeMethods.S57VectorMap_getColorTable(pNativeMap);
                    // Only DAY, NIGHT and DUSK are mapped; any other native value, CUSTOM
                    // included, reads back as DAY.
                    switch (nCol)
                    {
                        case InterMAPhics.S57MapLayer.ColorType.DAY:
                            {
                                GC.KeepAlive(this);
                                return S57MapLayer.ColorType.DAY;
                            }
                        case InterMAPhics.S57MapLayer.ColorType.NIGHT:
                            {
                                GC.KeepAlive(this);
                                return S57MapLayer.ColorType.NIGHT;
                            }
                        case InterMAPhics.S57MapLayer.ColorType.DUSK:
                            {
                                GC.KeepAlive(this);
                                return S57MapLayer.ColorType.DUSK;
                            }
                    }
                    GC.KeepAlive(this);
                    return S57MapLayer.ColorType.DAY;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57VectorMap* pNativeMap = null;
                    pNativeMap = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    // Same Enum.Equals matching as in S57MapGroup: a value that is not a boxed
                    // DAY, NIGHT or DUSK of S57MapLayer.ColorType skips the native call.
                    if (S57MapLayer.ColorType.DAY.Equals(value))
                        InterMAPhics.NativeMethods.S57VectorMap_setColorTable(pNativeMap, InterMAPhics.S57MapLayer.ColorType.DAY);
                    else if (S57MapLayer.ColorType.NIGHT.Equals(value))
                        InterMAPhics.NativeMethods.S57VectorMap_setColorTable(pNativeMap, InterMAPhics.S57MapLayer.ColorType.NIGHT);
                    else if (S57MapLayer.ColorType.DUSK.Equals(value))
                        InterMAPhics.NativeMethods.S57VectorMap_setColorTable(pNativeMap, InterMAPhics.S57MapLayer.ColorType.DUSK);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// The attribute raises a compile-time warning only; the flag still passes straight through
        /// to native code.
        /// </summary>
        [Obsolete("Please use style sheets", false)]
        public bool S52VisibilityState
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    bool bRetVal = InterMAPhics.NativeMethods.S57VectorMap_getS52VisibilityState(nativeMapObj);
                    GC.KeepAlive(this);
                    return bRetVal;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    InterMAPhics.NativeMethods.S57VectorMap_setS52VisibilityState(nativeMapObj, value);
                    GC.KeepAlive(this);
                }
            }
        }

        public string MapName
        {
            set
            {
                unsafe
                {
                    // The ANSI buffer lives only for the native call and is freed before the
                    // setter returns.
                    sbyte* sName = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
                    InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    InterMAPhics.NativeMethods.S57VectorMap_setMapName(nativeMapObj, sName);
                    IntPtr p0 = (IntPtr)sName;
                    Marshal.FreeHGlobal(p0);
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    sbyte* strbuffer;
                    InterMAPhics.S57VectorMap* nativeMapObj = (InterMAPhics.S57VectorMap*)this.getNativeObject();
                    strbuffer = InterMAPhics.NativeMethods.S57VectorMap_getMapName(nativeMapObj);
                    GC.KeepAlive(this);
                    // new string copies the native null-terminated bytes into a managed string.
                    return new string(strbuffer);
                }
            }
        }

        public unsafe InterMAPhics.S57VectorMap* getNativeObject()
        {
            unsafe
            {
                // The cast through DisplayObject selects that class's accessor; its pointer is
                // then reinterpreted as an S57 vector map.
                return (InterMAPhics.S57VectorMap*)((DisplayObject)this).getNativeObject();
            }
        }
    }
}
