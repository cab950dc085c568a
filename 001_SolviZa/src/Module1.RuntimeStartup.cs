/*
 * Handles loading and unloading of the C++ module inside the managed runtime, and keeps managed
 * objects behind GC handles that native memory can hold. Each handle block stores a GCHandle value
 * in its first eight bytes: an Alloc helper creates an empty handle, Write sets the target, Read
 * casts it back, and Free releases it and zeroes the slot. LoadNativeModule records an error
 * message, increments cfh and calls ddi. OnDomainUnload and CleanupAfterFailure decrement cfh and
 * call ddl when it reaches zero. A depth count and a Monitor on ddz() guard the exit-list setup
 * routines.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using f;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address, so native code may hold
    /// pointers to them. UnloadGuard becomes 1 for the first OnDomainUnload call that passes its
    /// check.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadGuard;

    [FixedAddressValueType]
    internal static Progress ThreadProgress;

    [FixedAddressValueType]
    internal static Progress DomainProgress;

    [FixedAddressValueType]
    internal static int UnloadRegistered;

    [FixedAddressValueType]
    internal static bool NativeInitialized;

    [FixedAddressValueType]
    internal static Progress ModuleProgress;

    [FixedAddressValueType]
    internal static Progress RegistrationProgress;

    /// <summary>
    /// Begin and end start at the same encoded address, which marks an empty list; both hold
    /// EncodePointer results, not raw addresses.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [FixedAddressValueType]
    internal static unsafe void* ValueHandle;

    /// <summary>
    /// Nesting count for AcquireLock and ReleaseLock; when DecrementLockDepth brings it back to
    /// zero, it calls dea.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockDepth;

    /// <summary>
    /// Capacity in entries: 256 bytes divided by 8-byte function pointers gives 32.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// A Windows API that returns an encoded form of the pointer, which must go through
    /// DecodePointer before it is dereferenced.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "?_cexit@@YAXXZ", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [SecuritySafeCritical]
    internal static unsafe SolviZa.OpenGLAdapter.DoneCurrent ReadDoneCurrentHandle(NativeBlock8D* handle)
    {
        // The slot must have been set up by AllocEmptyHandle; the target is null until a write,
        // and the cast fails unless the target is a DoneCurrent or null.
        return (SolviZa.OpenGLAdapter.DoneCurrent)((GCHandle)new IntPtr(*(long*)handle)).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeBlock8D* WriteDoneCurrentHandle(NativeBlock8D* handle, SolviZa.OpenGLAdapter.DoneCurrent value)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)handle);
        gcHandle.Target = value;
        return handle;
    }

    /// <summary>
    /// After this the slot is zero and no longer holds a handle, so the block needs another Alloc
    /// before any read or write.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeDoneCurrentHandle(NativeBlock8D* handle)
    {
        ((GCHandle)new IntPtr(*(long*)handle)).Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Creates a normal handle with a null target and stores its value in the slot.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeBlock8D* AllocEmptyHandle(NativeBlock8D* handle)
    {
        *(long*)handle = (long)(IntPtr)GCHandle.Alloc(null);
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe SolviZa.OpenGLAdapter.MakeCurrent ReadMakeCurrentHandle(NativeBlock8E* handle)
    {
        return (SolviZa.OpenGLAdapter.MakeCurrent)((GCHandle)new IntPtr(*(long*)handle)).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeBlock8E* WriteMakeCurrentHandle(NativeBlock8E* handle, SolviZa.OpenGLAdapter.MakeCurrent value)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)handle);
        gcHandle.Target = value;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeMakeCurrentHandle(NativeBlock8E* handle)
    {
        ((GCHandle)new IntPtr(*(long*)handle)).Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Sets up the MakeCurrent block the same way; ReadMakeCurrentHandle casts the target, so only
    /// a MakeCurrent or null belongs there.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe NativeBlock8E* AllocEmptyMakeCurrentHandle(NativeBlock8E* handle)
    {
        *(long*)handle = (long)(IntPtr)GCHandle.Alloc(null);
        return handle;
    }

    internal static unsafe void delete(void* pointer, void* place, g.__clr_placement_new_t tag)
    {
    }

    internal static unsafe void ReleaseStateBuffer(NativeInterop.NativeBlock110Size24* buffer)
    {
        dci(buffer);
    }

    internal static unsafe void delete(void* pointer, void* place, l.__clr_placement_new_t tag)
    {
    }

    internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
    {
        // The exception carries both the original load failure and the exception raised while
        // cleaning it up.
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowLoadFailure(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowLoadFailure(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Reasons 0 and 1 give false; any other value gives true.
        switch (__scrt_native_dllmain_reason)
        {
            case 0u:
            case 1u:
                return false;
            default:
                return true;
        }
    }

    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunNativeStartup()
    {
        // True when dcq() holds and cfg is unset. Also true when dcr() holds, cfm is unset and the
        // native startup state is still uninitialized.
        return (dcq() && !cfg || (dcr() && !cfm && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeReady()
    {
        return cfe;
    }

    internal static void ResetUnloadRegistered()
    {
        // The Reset methods return each flag or progress value to its initial state.
        // ResetUnloadGuard lets the body of OnDomainUnload run once more.
        UnloadRegistered = 0;
    }

    internal static void ResetUnloadGuard()
    {
        UnloadGuard = 0;
    }

    internal static void ResetNativeInitialized()
    {
        NativeInitialized = false;
    }

    internal static void ResetModuleProgress()
    {
        ModuleProgress = Progress.NotStarted;
    }

    internal static void ResetThreadProgress()
    {
        ThreadProgress = Progress.NotStarted;
    }

    internal static void ResetRegistrationProgress()
    {
        RegistrationProgress = Progress.NotStarted;
    }

    internal static void ResetDomainProgress()
    {
        DomainProgress = Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* support)
    {
        // The message is stored before dcu runs, so a loader catch that reads the handle reports
        // this stage if dcu throws.
        WriteHandleString((StringHandleRef*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        dcu();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(LanguageSupport* support)
    {
        // The message is stored first in case RegisterUninitializer throws.
        WriteHandleString((StringHandleRef*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializer(OnDomainUnload);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal unsafe static int ExitNativeRuntime(void* cookie)
    {
        // The exit callbacks run first. _cexit runs only when cfj is set, and that path also
        // returns the startup state to uninitialized. cfg and cfm are cleared on either path.
        _exit_callback();
        cfg = false;
        if (cfj)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            cfj = false;
        }
        cfm = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // Exchange returns the previous value, so only the first caller sees 0 and runs the body.
        // The decrement result is taken before the callback, so ddl runs only for the caller that
        // brings cfh from 1 to 0.
        if (UnloadRegistered != 0 && Interlocked.Exchange(ref UnloadGuard, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref cfh) == 0;
            RunAppExitCallback();
            if (flag)
            {
                ddl();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void CleanupAfterFailure(LanguageSupport* support, Exception innerException)
    {
        try
        {
            // Undoes the increment from LoadNativeModule. The app exit callback runs in both
            // branches, and ddl runs only when the count reaches zero.
            if (Interlocked.Decrement(ref cfh) == 0)
            {
                RunAppExitCallback();
                ddl();
            }
            else
            {
                RunAppExitCallback();
            }
        }
        catch (Exception nestedException)
        {
            // If cleanup itself throws, the new exception carries both that error and the original
            // one.
            ThrowNestedLoadFailure(innerException, nestedException);
        }
        catch
        {
            ThrowNestedLoadFailure(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* AllocLanguageHandle(LanguageSupport* support)
    {
        AllocStringHandle((StringHandleRef*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void FreeLanguageHandle(LanguageSupport* support)
    {
        FreeStringHandle((StringHandleRef*)support);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void LoadNativeModule(LanguageSupport* support)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Later text written into this handle replaces this message, and the catch blocks
            // report whatever it holds at the time of failure.
            WriteHandleString((StringHandleRef*)support, "The C++ module failed to load.\n");
            // The increment sits in the finally block of a constrained region, so it and the flag
            // assignment happen together. The cleanup below therefore runs only when the count was
            // actually raised.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref cfh);
                flag = true;
            }
            ddi(support);
        }
        catch (Exception nestedException)
        {
            if (flag)
            {
                CleanupAfterFailure(support, nestedException);
            }
            // If CleanupAfterFailure throws its own nested-load exception, this line is not
            // reached.
            ThrowLoadFailure(ReadHandleString((StringHandleRef*)support), nestedException);
        }
        catch
        {
            if (flag)
            {
                CleanupAfterFailure(support, null);
            }
            ThrowLoadFailure(ReadHandleString((StringHandleRef*)support), null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string ReadHandleString(StringHandleRef* handle)
    {
        return (string)((GCHandle)new IntPtr(*(long*)handle)).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe StringHandleRef* WriteHandleString(StringHandleRef* handle, string value)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)handle);
        gcHandle.Target = value;
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeStringHandle(StringHandleRef* handle)
    {
        ((GCHandle)new IntPtr(*(long*)handle)).Free();
        *(long*)handle = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe StringHandleRef* AllocStringHandle(StringHandleRef* handle)
    {
        *(long*)handle = (long)(IntPtr)GCHandle.Alloc(null);
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType ReadValueHandle()
    {
        // Returns the GCHandle itself boxed as ValueType, not its target, and null when no handle
        // is stored.
        if (ValueHandle != null)
        {
            return (ValueType)GCHandle.FromIntPtr((IntPtr)ValueHandle);
        }
        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void WriteValueHandle(object value)
    {
        ValueHandle = (void*)(IntPtr)0L;
        ddy(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockTarget()
    {
        return (ddz() == null) ? false : true;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void IncrementLockDepth()
    {
        // With no lock target, a fresh object becomes the target and the depth restarts at 0, so
        // the first call leaves LockDepth at 1.
        if (!HasLockTarget())
        {
            WriteValueHandle(new object());
            LockDepth = 0;
        }
        LockDepth++;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void DecrementLockDepth()
    {
        // Each ReleaseLock undoes one AcquireLock.
        LockDepth--;
        if (LockDepth == 0)
        {
            dea();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        // Monitor.Enter throws on a null target, which is why the Try methods check HasLockTarget
        // first.
        Monitor.Enter(ddz());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(ddz());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (HasLockTarget())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (HasLockTarget())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLock()
    {
        // The depth is incremented even when no target results, so each call is paired with a
        // ReleaseLock.
        IncrementLockDepth();
        return HasLockTarget();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        DecrementLockDepth();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        // Returns 1 only when AcquireLock reports a lock target; otherwise nothing is allocated
        // and the result is 0.
        if (AcquireLock())
        {
            // 256 bytes holds 32 eight-byte function pointers; cgc starts equal to cfy, which
            // marks an empty list.
            cfy = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            cgc = cfy;
            cfz = 32uL;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_app_domain()
    {
        // Returns 1 even when AcquireLock finds no target and nothing is allocated.
        if (AcquireLock())
        {
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        // The pointer's value is taken as a metadata token, cut to 32 bits, resolved in this
        // module and turned into its entry-point address.
        return (delegate*<void*>)moduleHandle.ResolveMethodHandle((int)(long)methodToken).GetFunctionPointer().ToPointer();
    }
}
