/*
 * Wraps a native custom map source. It can adopt an existing native pointer, initialise the source
 * with optional information, lock and unlock it, and set a default style sheet. Each call goes
 * through getNativeObject, which casts the stored pointer to the native custom source type.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public partial class CustomSource : MapSource
	{
		protected CustomSource()
		{
		}

		internal unsafe CustomSource(InterMAPhics.CustomSource* source)
		{
			// If setNativeObject throws, returnNormally stays false and the finally block disposes
			// the partly built wrapper before the exception propagates.
			bool returnNormally = false;
			try
			{
				setNativeObject((InterMAPhics.Object*)source);
				returnNormally = true;
			}
			finally
			{
				if (!returnNormally)
				{
					base.Dispose(true);
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool initialSourceObject()
		{
			return initialSourceObject(null);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool initialSourceObject(MapSourceInfo information)
		{
			// A null information object becomes a null native pointer, which is also what the
			// parameterless overload sends.
			InterMAPhics.MapSourceInfo* nativeInformation = null;
			if (information != null)
				nativeInformation = information.getNativeObject();

			bool retVal = this.getNativeObject()->initialSourceObject(nativeInformation);
			GC.KeepAlive(this);
			return retVal;
		}

		public unsafe void @lock()
		{
			this.getNativeObject()->@lock();
			GC.KeepAlive(this);
		}

		public unsafe void unlock()
		{
			this.getNativeObject()->unlock();
			GC.KeepAlive(this);
		}

		public unsafe void setDefaultStyleSheet(MapStyleSheet sheet)
		{
			// A null sheet makes no native call, so any default style sheet already set stays as
			// it was.
			if (sheet != null)
			{
				InterMAPhics.MapStyleSheet* sheetNative = sheet.getNativeObject();
				this.getNativeObject()->setDefaultStyleSheet(sheetNative);
			}
			GC.KeepAlive(this);
		}

		new public unsafe InterMAPhics.CustomSource* getNativeObject()
		{
			return (InterMAPhics.CustomSource*)((BaseObject)this).getNativeObject();
		}
	}
}
