/*
 * Exposes read-only properties of a native ADRG map source through a managed wrapper derived from
 * TiledMapSource. Each native-backed getter gets the typed pointer from getNativeObject and makes
 * one native call. It converts the result to a managed value and then calls GC.KeepAlive, so the
 * wrapper stays reachable until the native call has returned. TypeOfMap alone answers without
 * touching native code.
 */
using System;

namespace SolviZa
{
    public class ADRGMapSource : TiledMapSource
    {
        public ColorMode ADRGColorMode
        {
            get
            {
                unsafe
                {
                    InterMAPhics.ADRGMapSource* NativeObject = (InterMAPhics.ADRGMapSource*)this.getNativeObject();
                    InterMAPhics.ColorMode mode = InterMAPhics.NativeMethods.ADRGMapSource_getColorMode((InterMAPhics.ADRGMapSource*)NativeObject);
                    ColorMode retValue;
                    // Native Day maps to Day and Night to Night; any other native mode falls back
                    // to Day instead of throwing.
                    if (mode == InterMAPhics.ColorMode.Day)
                    {
                        retValue = ColorMode.Day;
                    }
                    else if (mode == InterMAPhics.ColorMode.Night)
                    {
                        retValue = ColorMode.Night;
                    }
                    else
                    {
                        retValue = ColorMode.Day;
                    }

                    // Keeps this wrapper reachable past the native call; without it the collector
                    // could reclaim the wrapper while only the raw pointer is still in use.
                    GC.KeepAlive(this);
                    return retValue;
                }
            }
        }

        public string ADRGCategory
        {
            get
            {
                unsafe
                {
                    InterMAPhics.ADRGMapSource* NativeObject = (InterMAPhics.ADRGMapSource*)this.getNativeObject();
                    // new string copies the returned null-terminated native bytes into a fresh
                    // managed string.
                    string retValue = new string(InterMAPhics.NativeMethods.ADRGMapSource_getCategory((InterMAPhics.ADRGMapSource*)NativeObject));
                    GC.KeepAlive(this);
                    return retValue;
                }
            }
        }

        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.ADRGMap;
            }
        }

        public int Intensity
        {
            get
            {
                unsafe
                {
                    InterMAPhics.ADRGMapSource* NativeObject = (InterMAPhics.ADRGMapSource*)this.getNativeObject();
                    int intensity = InterMAPhics.NativeMethods.ADRGMapSource_getIntensity((InterMAPhics.ADRGMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return intensity;
                }
            }
        }

        /// <summary>
        /// Hides the base accessor with one typed as the ADRG source; it only reinterprets the
        /// pointer the base returns.
        /// </summary>
        public unsafe InterMAPhics.ADRGMapSource* getNativeObject()
        {
            unsafe
            {
                return (InterMAPhics.ADRGMapSource*)base.getNativeObject();
            }
           
        }
      
    };
}
