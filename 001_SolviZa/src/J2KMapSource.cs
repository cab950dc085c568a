/*
 * Wraps a native JPEG 2000 map source as a TiledMapSource, reporting J2KMap as its type. Intensity
 * and J2KMapColorMode each take the typed pointer, make one native call and call GC.KeepAlive so
 * the wrapper outlives the call.
 */
using System;

namespace SolviZa
{
    public class J2KMapSource : TiledMapSource
    {
        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.J2KMap;
            }
        }

        public int Intensity
        {
            get
            {
                unsafe
                {
                    InterMAPhics.J2KMapSource* NativeObject = (InterMAPhics.J2KMapSource*)this.getNativeObject();
                    int intensity = InterMAPhics.NativeMethods.J2KMapSource_getIntensity((InterMAPhics.J2KMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return intensity;
                }
            }
        }

        public ColorMode J2KMapColorMode
        {
            get
            {
                unsafe
                {
                    InterMAPhics.J2KMapSource* NativeObject = (InterMAPhics.J2KMapSource*)this.getNativeObject();
                    InterMAPhics.ColorMode mode = InterMAPhics.NativeMethods.J2KMapSource_getColorMode((InterMAPhics.J2KMapSource*)NativeObject);
                    // Initialized to Day, so any native mode outside Day and Night reads as Day.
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

        public unsafe InterMAPhics.J2KMapSource* getNativeObject()
        {
            unsafe
            {
                // Returns the base pointer reinterpreted as a J2K source; no other work is done.
                return (InterMAPhics.J2KMapSource*)base.getNativeObject();
            }
        }
    }
}
