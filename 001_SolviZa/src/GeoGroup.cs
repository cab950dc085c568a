/*
 * Wraps a native geo group, which the constructor creates. It takes world groups and world
 * primitives as children, each recorded through addDisplayObject before the native GeoGroup add is
 * called.
 */
using System;

namespace SolviZa
{
    public partial class GeoGroup : PrimitiveGroup
    {
		public unsafe GeoGroup()
		{
			// The native object is created and attached here, before any add can fetch it through
			// getNativeObject.
			setNativeObject(InterMAPhics.Native.Create());
		}

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.GeoGroup* g = (InterMAPhics.GeoGroup*)getNativeObject();
            InterMAPhics.WorldGroup* c = container.getNativeObject();
            InterMAPhics.GeoGroup.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.GeoGroup* g = (InterMAPhics.GeoGroup*)getNativeObject();
            InterMAPhics.WorldPrimitive* p = primitive.getNativeObject();
            InterMAPhics.GeoGroup.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe InterMAPhics.GeoGroup* getNativeObject()
        {
            return (InterMAPhics.GeoGroup*)base.getNativeObject();
        }
    }
}
