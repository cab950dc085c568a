/*
 * A 2D world group that takes other world groups and world primitives, so groups can nest. Each
 * child is recorded through addDisplayObject before the native WorldGroup add is called.
 */
using System;


namespace SolviZa
{
    public class WorldGroup : PrimitiveGroup
    {

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.WorldGroup * g = (InterMAPhics.WorldGroup *)getNativeObject();
            // Read through DisplayObject's getNativeObject and cast back to the world group type;
            // the address matches what container.getNativeObject returns.
            InterMAPhics.DisplayObject * c = ((DisplayObject)container).getNativeObject();
            InterMAPhics.WorldGroup.add(g, (InterMAPhics.WorldGroup *)c);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.WorldGroup *g = (InterMAPhics.WorldGroup*) getNativeObject();
            InterMAPhics.WorldPrimitive *p = primitive.getNativeObject();
            InterMAPhics.WorldGroup.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe InterMAPhics.WorldGroup * getNativeObject()
        {
            return (InterMAPhics.WorldGroup *)base.getNativeObject();
        }
    }
}
