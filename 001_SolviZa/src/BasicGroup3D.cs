/*
 * Lets a 3D basic group take 2D and 3D groups and primitives as children. Each add overload first
 * records the child on the managed side through addDisplayObject, then fetches both native
 * pointers and passes them to the matching native add. getNativeObject at the end narrows the
 * inherited native pointer to this class's native type, and every overload uses it to reach the
 * native group.
 */
using System;

namespace SolviZa
{
    public class BasicGroup3D : PrimitiveGroup3D
    {

        public unsafe void add(BasicGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            // Going through DisplayObject's getNativeObject and casting back yields the same
            // address container.getNativeObject would, because that method is only the same
            // pointer cast.
            InterMAPhics.DisplayObject* c = ((DisplayObject)container).getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, (InterMAPhics.BasicGroup3D*)c);
            // Keeps this wrapper reachable until the native add has returned, so it can't be
            // collected while its raw pointer g is still in use.
            GC.KeepAlive(this);
        }

        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            InterMAPhics.BasicGroup* c = container.getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, c);
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            InterMAPhics.GeoGroup* c = container.getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            InterMAPhics.GeoPrimitive* p = primitive.getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            InterMAPhics.GeoGroup3D* c = container.getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(GeoPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicGroup3D* g = (InterMAPhics.BasicGroup3D*)getNativeObject();
            InterMAPhics.GeoPrimitive3D* p = primitive.getNativeObject();
            InterMAPhics.BasicGroup3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe InterMAPhics.BasicGroup3D* getNativeObject()
        {
            return (InterMAPhics.BasicGroup3D*)base.getNativeObject();
        }

    }
}
