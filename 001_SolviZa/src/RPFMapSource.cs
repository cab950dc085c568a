/*
 * Wraps a native RPF map source; CADRGMapSource and CIBMapSource derive from it and override
 * TypeOfMap. Intensity reads one native integer, with GC.KeepAlive keeping the wrapper reachable
 * through the call.
 */
using System;

namespace SolviZa
{
    public class RPFMapSource : TiledMapSource
    {
        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.RPFMap;
            }
        }

        public int Intensity
        {
            get
            {
                unsafe
                {
                    InterMAPhics.RPFMapSource* NativeObject = (InterMAPhics.RPFMapSource*)this.getNativeObject();
                    int intensity = InterMAPhics.NativeMethods.RPFMapSource_getIntensity((InterMAPhics.RPFMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return intensity;
                }
            }
        }

       


        /// <summary>
        /// The two subclasses bypass this accessor by casting to TiledMapSource before asking for
        /// the pointer.
        /// </summary>
        public unsafe InterMAPhics.RPFMapSource* getNativeObject()
        {
            unsafe
            {
                return (InterMAPhics.RPFMapSource*)base.getNativeObject();
            }
        }
    }   
}
