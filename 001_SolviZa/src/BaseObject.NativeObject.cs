using System;
using System.Runtime.InteropServices;

namespace SolviZa;

/// <summary>
/// Attaching and releasing the native object behind a wrapper.
/// </summary>
public abstract partial class BaseObject
{
    /// <summary>
    /// Keeps the native object; false when there is none, so no peer reference is made.
    /// </summary>
    private unsafe bool setupNativeObject(InterMAPhics.Object* obj)
    {
        @native = obj;
        return obj != null;
    }

    /// <summary>
    /// Frees the weak peer handle and forgets the native object.
    /// </summary>
    private unsafe void cleanUpNativeObject()
    {
        if (@native == null)
            return;
        void* peer = InterMAPhics.Object.getPeerReference(@native, InterMAPhics.Object.PeerReference.PeerRefInternal);
        if (peer != null)
        {
            GCHandle.FromIntPtr((IntPtr)peer).Free();
            InterMAPhics.Object.setPeerReference(@native, null, InterMAPhics.Object.PeerReference.PeerRefInternal);
        }
        @native = null;
    }
}

public abstract partial class BaseObject
{
    /// <summary>
    /// Attaches a native object given as a pointer to one of the engine's object types, all of
    /// which start with the engine's base object.
    /// </summary>
    internal unsafe void setNativeObject(void* obj)
    {
        setNativeObject((InterMAPhics.Object*)obj);
    }
}
