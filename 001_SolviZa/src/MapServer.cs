/*
 * Extends WebServer with layer registration and its own lock calls. Each call forwards to a native
 * MapServer function through the pointer from getNativeObject.
 */
namespace SolviZa
{
	public partial class MapServer : WebServer
	{
		public unsafe void add(SolviZa.MapServerLayer layer)
		{
			InterMAPhics.MapServerLayer* tmp0 = layer.getNativeObject();
			InterMAPhics.NativeMethods.MapServer_add(getNativeObject(), tmp0);
		}


		/// <summary>
		/// These lock methods are declared new, not override, so a call made through a
		/// WebServer-typed reference runs the WebServer_ functions instead.
		/// </summary>
		public new unsafe void @lock()
		{
			InterMAPhics.NativeMethods.MapServer_lock(getNativeObject());
		}


		public new unsafe void unlock()
		{
			InterMAPhics.NativeMethods.MapServer_unlock(getNativeObject());
		}


		public new unsafe void kernelLock()
		{
			InterMAPhics.NativeMethods.MapServer_kernelLock(getNativeObject());
		}


		public new unsafe void kernelUnlock()
		{
			InterMAPhics.NativeMethods.MapServer_kernelUnlock(getNativeObject());
		}


		/// <summary>
		/// The cast to DisplayObject selects the base method; calling getNativeObject unqualified
		/// here would recurse into this hiding method.
		/// </summary>
		internal new unsafe InterMAPhics.MapServer* getNativeObject()
		{
			return (InterMAPhics.MapServer*)((SolviZa.DisplayObject)this).getNativeObject();
		}
	}
}
