/*
 * Defines the managed presentation wrappers. The abstract Presentation takes screen primitives and
 * groups and exposes Pickability, and Presentation2D narrows it to 2D. BasicPresentation adds geo
 * and world groups and primitives and basic groups. Each add records the child through
 * addDisplayObject, then hands both native pointers to the native add of the class that declares
 * it. Each level hides getNativeObject with new, so callers get the native type matching the class
 * they hold.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public abstract class Presentation : Container
    {
        protected Presentation()
        {
        }

        public unsafe void add(ScreenPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.Presentation* g = (InterMAPhics.Presentation*)getNativeObject();
            InterMAPhics.ScreenPrimitive* p = primitive.getNativeObject();
            InterMAPhics.Presentation.add(g, p);
            // Keeps this wrapper alive until the native add returns, since only the raw pointer g
            // is used after the managed call.
            GC.KeepAlive(this);
        }

        public unsafe void add(ScreenGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.Presentation* g = (InterMAPhics.Presentation*)getNativeObject();
            InterMAPhics.ScreenGroup* c = container.getNativeObject();
            InterMAPhics.Presentation.add(g, c);
            GC.KeepAlive(this);

        }
        /// <summary>
        /// The value is kept on and read from the native object on every access.
        /// </summary>
        public unsafe Boolean Pickability
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The setter goes through the generic Native.Set, keyed by the name "Pickability",
                // while the getter calls the typed getPickability. Both act on the same native
                // object that base.getNativeObject returns.
                InterMAPhics.Native.Set(base.getNativeObject(), "Pickability", value);
                GC.KeepAlive(this);
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean result = InterMAPhics.Presentation.getPickability((InterMAPhics.Presentation*)base.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
        }

        public unsafe new InterMAPhics.Presentation* getNativeObject()
        {
            return (InterMAPhics.Presentation*)base.getNativeObject();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        override internal Boolean isPresentation()
        {
            // Returning true makes a parent-chain walk, such as
            // PrimitiveGroup3D.ParentPresentation, stop at this object.
            return true;
        }
    }

    public abstract class Presentation2D : Presentation
    {
        /// <summary>
        /// Hides the base method with the 2D native type; the address itself is unchanged.
        /// </summary>
        public unsafe new InterMAPhics.Presentation2D * getNativeObject()
        {
            return (InterMAPhics.Presentation2D*)base.getNativeObject();
        }
    }

    public partial class BasicPresentation : Presentation2D
    {
        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            // BasicPresentation's getNativeObject already returns this type, so the cast only
            // restates it.
            InterMAPhics.BasicPresentation* g = (InterMAPhics.BasicPresentation*)getNativeObject();
            InterMAPhics.GeoGroup* c = container.getNativeObject();
            InterMAPhics.BasicPresentation.add(g, c);
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicPresentation* g = (InterMAPhics.BasicPresentation*)getNativeObject();
            InterMAPhics.GeoPrimitive* p = primitive.getNativeObject();
            InterMAPhics.BasicPresentation.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation* g = (InterMAPhics.BasicPresentation*)getNativeObject();
            InterMAPhics.WorldGroup* c = container.getNativeObject();
            InterMAPhics.BasicPresentation.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.BasicPresentation* g = (InterMAPhics.BasicPresentation*)getNativeObject();
            InterMAPhics.WorldPrimitive* p = primitive.getNativeObject();
            InterMAPhics.BasicPresentation.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.BasicPresentation* g = (InterMAPhics.BasicPresentation*)getNativeObject();
            InterMAPhics.BasicGroup* c = container.getNativeObject();
            InterMAPhics.BasicPresentation.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe new InterMAPhics.BasicPresentation* getNativeObject()
        {
            return (InterMAPhics.BasicPresentation*)base.getNativeObject();
        }

    }
}
