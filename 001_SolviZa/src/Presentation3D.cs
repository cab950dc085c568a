/*
 * Defines the 3D presentations. Presentation3D accepts world primitives and world groups in both
 * 2D and 3D forms, on top of the screen children it inherits from Presentation.
 * BasicPresentation3D also accepts basic groups, geo groups and geo primitives, in 2D and 3D
 * forms. Every add follows one order: the managed record through addDisplayObject, then the native
 * pointers, then the native add of the declaring class, then GC.KeepAlive on this wrapper.
 */
using System;

namespace SolviZa
{
    public abstract class Presentation3D : Presentation
    {
        /// <summary>
        /// 2D world primitives here and 3D ones below go to separate native overloads, chosen by
        /// the argument's type.
        /// </summary>
        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.Presentation3D* g = (InterMAPhics.Presentation3D*)getNativeObject();
            InterMAPhics.WorldPrimitive* p = primitive.getNativeObject();
            InterMAPhics.Presentation3D.add(g, p);
            // Holds this wrapper live until the native add returns.
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.Presentation3D* g = (InterMAPhics.Presentation3D*)getNativeObject();
            InterMAPhics.WorldGroup* c = container.getNativeObject();
            InterMAPhics.Presentation3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(WorldPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.Presentation3D* g = (InterMAPhics.Presentation3D*)getNativeObject();
            InterMAPhics.WorldPrimitive3D* p = primitive.getNativeObject();
            InterMAPhics.Presentation3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.Presentation3D* g = (InterMAPhics.Presentation3D*)getNativeObject();
            InterMAPhics.WorldGroup3D* c = container.getNativeObject();
            InterMAPhics.Presentation3D.add(g, c);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Hides Presentation's version with the 3D native type; the address is the same.
        /// </summary>
        public unsafe new InterMAPhics.Presentation3D *getNativeObject()
        {
            return (InterMAPhics.Presentation3D*)base.getNativeObject();
        }
    }

    /// <summary>
    /// A concrete 3D presentation. Its adds call the BasicPresentation3D native functions on the
    /// same native object the inherited Presentation3D adds reach under a narrower type.
    /// </summary>
    public class BasicPresentation3D : Presentation3D
    {

        public unsafe void add(BasicGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            // Taken straight from BasicGroup3D.getNativeObject, while BasicGroup3D's own add of a
            // BasicGroup3D goes through DisplayObject; both give the same address.
            InterMAPhics.BasicGroup3D* c = container.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, c);
            GC.KeepAlive(this);
        }

        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            InterMAPhics.BasicGroup* c = container.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            InterMAPhics.GeoGroup* c = container.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            InterMAPhics.GeoPrimitive* p = primitive.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            InterMAPhics.GeoGroup3D* c = container.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(GeoPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicPresentation3D* g = (InterMAPhics.BasicPresentation3D*)getNativeObject();
            InterMAPhics.GeoPrimitive3D* p = primitive.getNativeObject();
            InterMAPhics.BasicPresentation3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe new InterMAPhics.BasicPresentation3D *getNativeObject()
        {
            return (InterMAPhics.BasicPresentation3D*)base.getNativeObject();
        }

    }
}
