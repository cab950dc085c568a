/*
 * Wraps a native image map source as a TiledMapSource, reporting ImageMap as its type.
 * ImageMapColorMode and Intensity each fetch the typed pointer and make a single native call. Each
 * then calls GC.KeepAlive before returning, so the wrapper cannot be collected while its pointer
 * is in use.
 */
using System;

namespace SolviZa
{
    public class ImageMapSource : TiledMapSource
    {
        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.ImageMap;
            }
        }

        public ColorMode ImageMapColorMode
        {
            get
            {
                unsafe
                {
                    InterMAPhics.ImageMapSource* NativeObject = (InterMAPhics.ImageMapSource*)this.getNativeObject();
                    InterMAPhics.ColorMode mode = InterMAPhics.NativeMethods.ImageMapSource_getColorMode((InterMAPhics.ImageMapSource*)NativeObject);
                    // Day is the default, so native modes other than Day and Night read as Day.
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

        public int Intensity
        {
            get
            {
                unsafe
                {
                    InterMAPhics.ImageMapSource* NativeObject = (InterMAPhics.ImageMapSource*)this.getNativeObject();
                    int intensity = InterMAPhics.NativeMethods.ImageMapSource_getIntensity((InterMAPhics.ImageMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return intensity;
                }
            }
        }

        /// <summary>
        /// Hides the base accessor with one typed as the native image map source; it only
        /// reinterprets the base pointer.
        /// </summary>
        public unsafe InterMAPhics.ImageMapSource* getNativeObject()
        {
            unsafe
            {
                return (InterMAPhics.ImageMapSource*)base.getNativeObject();
            }
        }
    }
}
