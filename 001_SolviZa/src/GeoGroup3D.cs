/*
 * Exposes two settings of a native 3D geo group, terrain-relative placement and the screen
 * billboard mode, as properties. Each get and set goes straight to the native object, and nothing
 * is cached on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class GeoGroup3D : PrimitiveGroup3D
    {
        public unsafe Boolean TerrainRelative
        {
            // Marks the Boolean as a one-byte value wherever it is marshalled.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean result = InterMAPhics.GeoGroup3D.getTerrainRelative((InterMAPhics.GeoGroup3D*)base.getNativeObject());
                // Taken after the native read, so the wrapper, and with it the pointer just
                // passed, stays reachable until the read is done.
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoGroup3D.setTerrainRelative((InterMAPhics.GeoGroup3D*)base.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }


        public unsafe InterMAPhics.ScreenObjectBillboardMode ScreenBillboardMode
        {
            get
            {
                InterMAPhics.ScreenObjectBillboardMode result = InterMAPhics.GeoGroup3D.getScreenBillboardMode((InterMAPhics.GeoGroup3D *)base.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                InterMAPhics.GeoGroup3D.setScreenBillboardMode((InterMAPhics.GeoGroup3D*)base.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe InterMAPhics.GeoGroup3D * getNativeObject()
        {
            return (InterMAPhics.GeoGroup3D*)base.getNativeObject();
        }
    }
}
