/*
 * Wraps a native web server. Services are attached with add, and update, lock, unlock, kernelLock
 * and kernelUnlock each forward to the native function of the same name, with no state kept here.
 */
namespace SolviZa
{
	public class WebServer : Container
	{
		protected WebServer()
		{
		}

		/// <summary>
		/// This pointer-adopting constructor is public, unlike the others, and it disposes the base
		/// when setNativeObject throws.
		/// </summary>
		public unsafe WebServer(InterMAPhics.WebServer* source)
		{
			bool _flag_Created = false;
			try
			{
				this.setNativeObject((InterMAPhics.Object*)source);
				_flag_Created = true;
			}
			finally
			{
				if (!_flag_Created)
				{
					base.Dispose(true);
				}
			}
		}


		/// <summary>
		/// Only the native add is done; the service is not registered with the managed container.
		/// </summary>
		public unsafe void add(SolviZa.WebService service)
		{
			InterMAPhics.WebService* tmp0 = service.getNativeObject();
			InterMAPhics.NativeMethods.WebServer_add(getNativeObject(), tmp0);
		}


		public unsafe void update()
		{
			InterMAPhics.NativeMethods.WebServer_update(getNativeObject());
		}


		public unsafe void @lock()
		{
			InterMAPhics.NativeMethods.WebServer_lock(getNativeObject());
		}


		public unsafe void unlock()
		{
			InterMAPhics.NativeMethods.WebServer_unlock(getNativeObject());
		}


		public unsafe void kernelLock()
		{
			InterMAPhics.NativeMethods.WebServer_kernelLock(getNativeObject());
		}


		public unsafe void kernelUnlock()
		{
			InterMAPhics.NativeMethods.WebServer_kernelUnlock(getNativeObject());
		}


		public new unsafe InterMAPhics.WebServer* getNativeObject()
		{
			return (InterMAPhics.WebServer*)((SolviZa.BaseObject)this).getNativeObject();
		}
	}
}
