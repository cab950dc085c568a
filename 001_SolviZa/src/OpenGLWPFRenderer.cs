/*
 * Controls an OpenGL renderer's WPF interop. tryEnableInterop reports whether interop could be
 * switched on, disableInterop switches it off, and getBackBuffer returns the native back-buffer
 * address.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhicsSharp;

namespace SolviZa
{
    public class OpenGLWPFRenderer : OpenGLRenderer
    {
		[return: MarshalAs (UnmanagedType.U1)]
		unsafe public bool tryEnableInterop()
		{
			bool result = InterMAPhicsSharp.OpenGLWPFRenderer.imOpenGLWPFRendererTryEnableInterop(getNativeObject ());
			GC.KeepAlive(this);
			return result;
		}

		unsafe public void disableInterop()
		{
			InterMAPhicsSharp.OpenGLWPFRenderer.imOpenGLWPFRendererDisableInterop(getNativeObject ());
			GC.KeepAlive(this);
		}
		
		unsafe public System.IntPtr getBackBuffer()
		{
			System.IntPtr result;
			InterMAPhics.OpenGLWPFRenderer* me = (InterMAPhics.OpenGLWPFRenderer*)getNativeObject();
			// The native pointer is wrapped in an IntPtr without copying anything, so the caller
			// receives the buffer address itself.
			result = (new System.IntPtr(InterMAPhicsSharp.OpenGLWPFRenderer.imOpenGLWPFRendererGetBackBuffer(me)));
			GC.KeepAlive(this);
			return result;
		}
		
		internal unsafe InterMAPhics.OpenGLWPFRenderer *getNativeObject()
		{
			return (InterMAPhics.OpenGLWPFRenderer *)base.getNativeObject();
		}
    }
}
