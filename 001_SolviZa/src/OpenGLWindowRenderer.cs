using System;
using System.Runtime.InteropServices;
using InterMAPhicsSharp;

namespace SolviZa
{
	/// <summary>
	/// Renderer that uses OpenGL in form of a window.
	/// </summary>
	public class OpenGLWindowRenderer : OpenGLRenderer
	{
        /// <summary>
		/// Set system window to be render into.
        /// </summary>
		/// <param name="systemWindow">System window, where Windows platform it's HWND</param>
		unsafe public void setWindow(System.IntPtr systemWindow)
		{
			// The handle is only reinterpreted as a pointer here, never dereferenced.
			ulong* p = (ulong*)systemWindow; 
			InterMAPhicsSharp.OpenGLWindowRenderer.imOpenGLWindowRendererSetWindow (getNativeObject(), p);
		}

        /// <summary>
		/// Set depended window's display.
        /// </summary>
		/// <param name="display">XDisplay*, relevant in if A_GRAPHICS_OPENGL_USE_X only</param>
        public unsafe void setDisplay(System.IntPtr display)
        {
            // Passed through as an opaque pointer. This method neither owns nor closes the
            // display.
            void* p = (void*)display;
            InterMAPhicsSharp.OpenGLWindowRenderer.imOpenGLWindowRendererSetDisplay (getNativeObject(), p);
        }

 		/// <summary>
        /// Set window's display name, we can't pass XDisplay*, 
		/// cause it may cause Display disconnection in the other place
        /// </summary>
		/// <param name="name">Display name.</param>
        public unsafe void setDisplayName(string name)
        {
            // The ANSI copy is freed right after the call, so it is only valid while the native
            // call runs.
            IntPtr pName = Marshal.StringToHGlobalAnsi(name);
            sbyte* pch = (sbyte*)(void*)pName;
            InterMAPhicsSharp.OpenGLWindowRenderer.imOpenGLWindowRendererSetDisplayName (getNativeObject(), pch);
            Marshal.FreeHGlobal (pName);
            GC.KeepAlive(this);
        }

		internal unsafe InterMAPhics.OpenGLWindowRenderer *getNativeObject()
		{
			return (InterMAPhics.OpenGLWindowRenderer *)base.getNativeObject();
		}
	}
}
