/*
 * Wraps a pointer to a native InterMAPhics object and ties its lifetime to IDisposable. The
 * pointer starts null, and getNativeObject throws until setNativeObject has attached one.
 * Attaching may also register a weak GC handle to the managed wrapper with the native side.
 * Dispose(true) and the finalization path both end in the virtual cleanUp, so subclasses put their
 * teardown in a cleanUp override that calls the base.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa;

public abstract partial class BaseObject : IDisposable
{
    public enum MeasurementTag
    {
        Measurement_All = 0,
        Measurement_Depth = 1,
        Measurement_Units = 2
    }

    public enum UnitsOfMeasure
    {
        Unit_None = 0,
        Unit_SI_Meters = 1,
        Unit_SI_Kilometers = 2,
        Unit_US_Inches = 3,
        Unit_US_Feet = 4,
        Unit_US_Yards = 5,
        Unit_US_Miles = 6,
        Unit_NauticalMiles = 7,
        Unit_Fathom = 8,
        Unit_Fathom_Feet = 9,
        Meters = 10,
        Feet = 11,
        Fathoms = 12,
        Statute_Miles = 13,
        Nautical_Miles = 14,
        U_S__Nautical_Miles = 15,
        Arc_Seconds = 16,
        Arc_Minutes = 17
    }

    internal BaseObject native_owner;

    private string nativeName;

    /// <summary>
    /// Null until setNativeObject attaches a pointer; getNativeObject reads it and throws while it
    /// is still null.
    /// </summary>
    private unsafe InterMAPhics.Object* @native;

    private void Destruct()
    {
        cleanUp();
    }

    public unsafe InterMAPhics.Object* getNativeObject()
    {
        InterMAPhics.Object* result = native;
        if (result == null)
        {
            throw new Exception("Null pointer exception");
        }
        return result;
    }

    /// <summary>
    /// Registration runs only when setupNativeObject accepts obj and Module1.dhb(obj, true) returns
    /// false. The handle is weak, so it does not keep this wrapper alive, and GC.KeepAlive keeps
    /// this reachable until evp has the pointer.
    /// </summary>
    public virtual unsafe void setNativeObject(InterMAPhics.Object* obj)
    {
        if (setupNativeObject(obj))
        {
            if (!Module1.dhb(obj, true))
            {
                InterMAPhics.Object* nativeObject = getNativeObject();
                IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(this,GCHandleType.Weak));
                void* ptr = (void*)intPtr;
                GC.KeepAlive(this);
                Module1.evp(nativeObject, ptr, InterMAPhics.Object.PeerReference.PeerRefInternal);
            }
            GC.KeepAlive(this);
        }
    }

    protected unsafe BaseObject()
    {
        native_owner = null;
        @native = (InterMAPhics.Object*)(void*)(IntPtr)0L;
    }

    private void FinalizeNative()
    {
        cleanUp();
    }

    protected unsafe void* generateInternalReference()
    {
        IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
        void* result = (void*)intPtr;
        GC.KeepAlive(this);
        return result;
    }

    protected virtual void cleanUp()
    {
        cleanUpNativeObject();
    }

    internal void internalCleanUp()
    {
        cleanUp();
    }

    internal unsafe void setNativeObjectInternal(InterMAPhics.Object* obj)
    {
        setNativeObject(obj);
    }

    /// <summary>
    /// Either branch ends in exactly one cleanUp call, so overrides run once per Dispose call
    /// whichever flag is passed.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Destruct();
            return;
        }
        FinalizeNative();
    }

    public void Dispose()
    {
        Dispose(true);
        // Finalization is suppressed only after cleanUp has finished, so a disposed wrapper is not
        // cleaned up again by the finalizer.
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
