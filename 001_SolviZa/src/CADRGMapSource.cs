/*
 * Wraps a native CADRG map source as a subtype of RPFMapSource. An internal constructor attaches
 * an existing native pointer and disposes the wrapper if attaching throws. The two getters read
 * color mode and category with one native call each. They convert the native enum to the managed
 * ColorMode and the returned C string to a managed string, then call GC.KeepAlive so the wrapper
 * is not collected mid-call.
 */
using System;

namespace SolviZa
{
    public class CADRGMapSource:RPFMapSource
    {
        /// <summary>
        /// Internal, so only this assembly can wrap a native pointer; the try/finally makes a
        /// failed setNativeObject dispose the wrapper before the exception propagates.
        /// </summary>
        internal unsafe CADRGMapSource(InterMAPhics.CADRGMapSource* nativeMapSource)
        {
            bool attached = false;
            try
            {
                unsafe
                {
                    this.setNativeObject((InterMAPhics.Object*)nativeMapSource);
                    // Set only after a successful attach, so the finally block treats reaching
                    // here as success.
                    attached = true;
                }
            }
            finally
            {
                if (!attached)
                {
                    Dispose(true);
                }
            }
        }

        public ColorMode CADRGColorMode
        {
            get
            {
                unsafe 
                {
                    InterMAPhics.CADRGMapSource* NativeObject = (InterMAPhics.CADRGMapSource*)this.getNativeObject();
                    InterMAPhics.ColorMode mode = InterMAPhics.NativeMethods.CADRGMapSource_getColorMode((InterMAPhics.CADRGMapSource*)NativeObject);
                    // Starts at Day, so any native mode other than Day or Night reads as Day.
                    ColorMode retValue = ColorMode.Day;
                    if (mode == InterMAPhics.ColorMode.Day)
                    {
                        retValue = ColorMode.Day;
                    }
                    else if (mode == InterMAPhics.ColorMode.Night)
                    {
                        retValue = ColorMode.Night;
                    }

                    GC.KeepAlive(this);
                    return retValue;
                }
            }
        }

        public string CADRGCategory
        {
            get
            {
                unsafe 
                {
                    InterMAPhics.CADRGMapSource* NativeObject = (InterMAPhics.CADRGMapSource*)this.getNativeObject();
                    string retValue = new string(InterMAPhics.NativeMethods.CADRGMapSource_getCategory((InterMAPhics.CADRGMapSource*)NativeObject));
                    GC.KeepAlive(this);
                    return retValue;
                }
            }
        }

        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.CADRGMap;
            }
        }

        public unsafe InterMAPhics.CADRGMapSource* getNativeObject()
        {
            unsafe
            {
                // Casting to TiledMapSource selects its accessor and skips the hiding version in
                // RPFMapSource; the result is then reinterpreted as a CADRG pointer.
                return (InterMAPhics.CADRGMapSource*)((TiledMapSource)this).getNativeObject();
            }
        }
    };
}
