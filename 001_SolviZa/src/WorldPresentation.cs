/*
 * Wraps a native 2D world presentation: each add registers the child as a managed display object
 * through the base, then passes its native pointer to the native presentation's add, and keeps
 * this wrapper alive until the native call returns.
 */
using System;

namespace SolviZa
{
	public class WorldPresentation : Presentation2D
	{
		public void AddWorldGroup(WorldGroup container)
		{
			unsafe
			{
				// The managed registration comes first, so it has already happened if the native
				// add throws.
				base.addDisplayObject(container);
				InterMAPhics.DisplayObject* presentationJNI = (InterMAPhics.DisplayObject*)
				                                               this.getNativeObject();

				InterMAPhics.WorldGroup* containerJNI = container.getNativeObject();
				InterMAPhics.WorldPresentation.add((InterMAPhics.WorldPresentation*)
				                                   presentationJNI, containerJNI);
				GC.KeepAlive(this);
			}
		}

		public void AddWorldPrimitive(WorldPrimitive primitive)
		{
			unsafe
			{
				base.addDisplayObject(primitive);
				InterMAPhics.DisplayObject* presentationJNI = (InterMAPhics.DisplayObject*)
                                                               this.getNativeObject();

				InterMAPhics.WorldPrimitive* primitiveJNI = primitive.getNativeObject();
				InterMAPhics.WorldPresentation.add((InterMAPhics.WorldPresentation*)
				                                   presentationJNI, primitiveJNI);
				GC.KeepAlive(this);
			}
		}

		public unsafe InterMAPhics.WorldPresentation* getNativeObject()
		{
			return (InterMAPhics.WorldPresentation*) base.getNativeObject();
		}
	}
}
