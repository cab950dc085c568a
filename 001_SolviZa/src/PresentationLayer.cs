/*
 * Defines the presentation-layer wrappers for 2D and 3D scenes. Each add first registers the child
 * with the managed container through addDisplayObject, then links the matching native objects, so
 * the managed and native trees grow together. A layer's own pointer is always taken through
 * DisplayObject's getNativeObject and cast to the specific layer type, which keeps the hiding
 * getNativeObject methods from calling themselves. Update and data locking forward directly to
 * native functions.
 */
namespace SolviZa
{
	public abstract class PresentationLayer : Container
	{
		public unsafe void add(SolviZa.Presentation2D presentation)
		{
			// Managed registration happens before the native add, so the container already lists
			// the presentation when the native side links it.
			base.addDisplayObject(presentation);
			InterMAPhics.DisplayObject* tmp0 = ((SolviZa.DisplayObject)(this)).getNativeObject();
			InterMAPhics.Presentation2D* tmp1 = presentation.getNativeObject();
			InterMAPhics.NativeMethods.PresentationLayer_add((InterMAPhics.PresentationLayer*)tmp0, tmp1);
			System.GC.KeepAlive(this);
		}


		public unsafe void update()
		{
			InterMAPhics.NativeMethods.PresentationLayer_update((InterMAPhics.PresentationLayer*)((SolviZa.DisplayObject)(this)).getNativeObject());
			System.GC.KeepAlive(this);
		}


		public unsafe void lockData()
		{
			// The wrapper keeps no lock state; pairing lockData with unlockData is left to the
			// caller.
			InterMAPhics.NativeMethods.PresentationLayer_lockData((InterMAPhics.PresentationLayer*)((SolviZa.DisplayObject)(this)).getNativeObject());
			System.GC.KeepAlive(this);
		}


		public unsafe void unlockData()
		{
			InterMAPhics.NativeMethods.PresentationLayer_unlockData((InterMAPhics.PresentationLayer*)((SolviZa.DisplayObject)(this)).getNativeObject());
			System.GC.KeepAlive(this);
		}


		protected PresentationLayer()
		{
		}


		protected new unsafe InterMAPhics.PresentationLayer* getNativeObject()
		{
			return (InterMAPhics.PresentationLayer*)((SolviZa.DisplayObject)(this)).getNativeObject();
		}
	}

	public partial class PresentationLayer2D : PresentationLayer
	{
		/// <summary>
		/// Nests a 2D layer inside this one. Managed registration comes first, then the native add,
		/// with both pointers cast to PresentationLayer2D.
		/// </summary>
		public unsafe void add(SolviZa.PresentationLayer2D layer)
		{
			base.addDisplayObject(layer);
			InterMAPhics.PresentationLayer2D* tmp0 = (InterMAPhics.PresentationLayer2D*)((SolviZa.DisplayObject)(this)).getNativeObject();
			InterMAPhics.PresentationLayer2D* tmp1 = (InterMAPhics.PresentationLayer2D*)((SolviZa.DisplayObject)(layer)).getNativeObject();
			InterMAPhics.NativeMethods.PresentationLayer2D_add(tmp0, tmp1);
			System.GC.KeepAlive(this);
		}


		public new unsafe InterMAPhics.PresentationLayer2D* getNativeObject()
		{
			return (InterMAPhics.PresentationLayer2D*)((SolviZa.DisplayObject)(this)).getNativeObject();
		}
	}

	public class PresentationLayer3D : PresentationLayer
	{
		/// <summary>
		/// The two add overloads accept either a 3D presentation or a nested 3D layer. Both reach
		/// PresentationLayer3D_add, with the native overload chosen by argument type.
		/// </summary>
		public unsafe void add(SolviZa.Presentation3D presentation)
		{
			base.addDisplayObject(presentation);
			InterMAPhics.DisplayObject* tmp0 = ((SolviZa.DisplayObject)(this)).getNativeObject();
			InterMAPhics.Presentation3D* tmp1 = presentation.getNativeObject();
			InterMAPhics.NativeMethods.PresentationLayer3D_add((InterMAPhics.PresentationLayer3D*)tmp0, tmp1);
			System.GC.KeepAlive(this);
		}


		public unsafe void add(SolviZa.PresentationLayer3D layer)
		{
			base.addDisplayObject(layer);
			InterMAPhics.PresentationLayer3D* tmp0 = (InterMAPhics.PresentationLayer3D*)((SolviZa.DisplayObject)(this)).getNativeObject();
			InterMAPhics.PresentationLayer3D* tmp1 = (InterMAPhics.PresentationLayer3D*)((SolviZa.DisplayObject)(layer)).getNativeObject();
			InterMAPhics.NativeMethods.PresentationLayer3D_add(tmp0, tmp1);
			System.GC.KeepAlive(this);
		}


		public new unsafe InterMAPhics.PresentationLayer3D* getNativeObject()
		{
			return (InterMAPhics.PresentationLayer3D*)((SolviZa.DisplayObject)(this)).getNativeObject();
		}
	}
}
