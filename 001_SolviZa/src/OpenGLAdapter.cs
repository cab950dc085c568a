/*
 * Bridges an OpenGL context and the native renderer. It either wraps an existing native adapter,
 * or, from a subclass, builds a native interface whose two callbacks are delegates bound to the
 * virtual makeCurrent and doneCurrent, which subclasses override.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhicsSharp;

namespace SolviZa
{
    public class OpenGLAdapter
    {
	    internal unsafe InterMAPhics.OpenGLAdapter* @internal = null;
	    
	    [return: MarshalAs(UnmanagedType.U1)]
	    public delegate bool MakeCurrent();
	    
	    public delegate void DoneCurrent();

	    [return: MarshalAs (UnmanagedType.U1)]
	    public virtual bool makeCurrent()
	    {
		    return false;
	    }

	    public virtual void doneCurrent()
	    {
	    }

	    internal unsafe OpenGLAdapter(InterMAPhics.OpenGLAdapter* source)
	    {
		    @internal = source;
	    }

        protected unsafe OpenGLAdapter()
        {
	        MakeCurrent makeCurrentDelegate = new MakeCurrent(makeCurrent);
	        DoneCurrent doneCurrentDelegate = new DoneCurrent(doneCurrent);

	        // Allocates 24 bytes of native memory and constructs the interface in place. If
	        // construction throws, the block is deleted with the same size and the exception is
	        // rethrown.
	        OpenGLAdapterCLIInterface* ptr = (OpenGLAdapterCLIInterface*) CppMethods.@new (24UL);
	        OpenGLAdapterCLIInterface* created = null;
	        try {
		        if (ptr != null)
			        created = CppMethods.constructOpenGLAdapterCLIInterface (ptr, makeCurrentDelegate, doneCurrentDelegate);
	        }
	        catch
	        {
		        CppMethods.delete (ptr, 24UL);
		        throw;
	        }
	        @internal = (InterMAPhics.OpenGLAdapter *) created;
            // This is necessary to prevent mscorlib.dll'sSystem.GC from collecting this object
            GC.KeepAlive(this);
        }

        internal unsafe InterMAPhics.OpenGLAdapter* getNativeObject()
        {
	        return @internal;
        }
    }
}
