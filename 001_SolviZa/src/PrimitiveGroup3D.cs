/*
 * Base for 3D groups. It accepts world primitives and world groups in 2D and 3D forms, as well as
 * screen primitives and groups, each recorded through addDisplayObject and then passed to the
 * native group's add. ParentPresentation climbs the Parent chain to the nearest container whose
 * isPresentation returns true.
 */
using System;

namespace SolviZa
{
    public class PrimitiveGroup3D : Container
    {
        /// <summary>
        /// Protected, so only subclasses such as BasicGroup3D and GeoGroup3D can construct it.
        /// </summary>
        protected PrimitiveGroup3D()
        {
        }

        public unsafe void add(WorldPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.WorldPrimitive3D* p = primitive.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup3D container)
        {
            base.addDisplayObject(container);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.WorldGroup3D* c = container.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, c);
            GC.KeepAlive(this);

        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.WorldPrimitive* p = primitive.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.WorldGroup* c = container.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, c);
            GC.KeepAlive(this);

        }

        /// <summary>
        /// Screen primitives and groups can sit in a 3D group as well as directly in a
        /// Presentation.
        /// </summary>
        public unsafe void add(ScreenPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.ScreenPrimitive* p = primitive.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, p);
            GC.KeepAlive(this);
        }

        public unsafe void add(ScreenGroup container)
        {
            base.addDisplayObject(container);
            InterMAPhics.PrimitiveGroup3D* g = (InterMAPhics.PrimitiveGroup3D*)getNativeObject();
            InterMAPhics.ScreenGroup* c = container.getNativeObject();
            InterMAPhics.PrimitiveGroup3D.add(g, c);
            GC.KeepAlive(this);
        }

        public Presentation3D ParentPresentation
        {
            get
            {
                Container parent = Parent;
                // Stops at the first presentation found, or at the top, where parent becomes null.
                // For example, a group inside a group inside a presentation checks the inner
                // parent, then stops at the presentation.
                while(parent != null)
                {
                    if(parent.isPresentation())
                    {
                        break;
                    }

                    parent = parent.Parent;
                }

                GC.KeepAlive(this);
                // Returns null when no presentation is found. The cast requires the presentation
                // it finds to be a Presentation3D and throws InvalidCastException otherwise.
                return (Presentation3D)parent;
            }
        }

        public unsafe InterMAPhics.PrimitiveGroup3D *getNativeObject()
        {
            return (InterMAPhics.PrimitiveGroup3D*)base.getNativeObject();
        }

    }
}
