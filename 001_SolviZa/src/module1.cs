internal unsafe partial class Module1
{
    /// <summary>
    /// Reinterprets the 16-byte native block as an InterMAPhics.WorldDistance and hands it to det.
    /// The cast only makes sense when the block really holds that object's layout, because no
    /// conversion or check happens here.
    /// </summary>
    internal static void DestroyWorldDistance(NativeInterop.NativeBlock67Size16* distance)
    {
        det((InterMAPhics.WorldDistance*)distance);
        return;
    }

    /// <summary>
    /// Empty body: the state pointer is accepted and ignored, so calling this changes nothing in
    /// memory.
    /// </summary>
    internal static void ReleaseAlState(NativeInterop.al* state)
    {
        return;
    }

    /// <summary>
    /// Same as ReleaseAlState: the argument is ignored and nothing is released.
    /// </summary>
    internal static void ReleaseBxtyState(NativeInterop.am._Bxty* state)
    {
        return;
    }

    /// <summary>
    /// Returns 9223372036854775807 (2^63 − 1) whatever allocator is passed, and the allocator is
    /// never read. This is the same value AllocateUshortArray uses as its count bound, where (2^63
    /// − 1) × 2 bytes is still below 2^64.
    /// </summary>
    internal static unsafe ulong GetMaxElementCount(NativeInterop.NativeBlock63Size32* allocator)
    {
        return 9223372036854775807UL;
    }

    /// <summary>
    /// Empty body; none of the three arguments is read or written.
    /// </summary>
    internal static void @delete(void* A_0, void* A_1, n.__clr_placement_new_t A_2)
    {
        return;
    }

    /// <summary>
    /// Forwards the block pointer to chc with no test of its own. ReleaseDiStorage, by contrast,
    /// checks the stored address before calling chc.
    /// </summary>
    internal static void ReleaseDgStorage(NativeInterop.NativeBlock105Size24* storage)
    {
        chc(storage);
        return;
    }

    /// <summary>
    /// Treats the first eight bytes of storage as an address and releases only that address, not
    /// the holder itself.
    /// </summary>
    internal static void ReleaseDiStorage(NativeInterop.di* storage)
    {
        var pointer = (ulong)(*(long*)storage);
        // A zero first field marks an empty holder, and in that case chc is skipped entirely. A
        // zero-initialised block can therefore go through this method without a null address being
        // passed on.
        if (pointer != 0UL)
        {
            chc(pointer);
        }

        return;
    }

    /// <summary>
    /// Reserves raw room for _Count S57 attributes of 104 bytes each. The allocator argument is
    /// never read, and no attribute is constructed in the returned memory.
    /// </summary>
    internal static unsafe InterMAPhics.S57Record.S57Attribute* AllocateS57Attributes(NativeInterop.dh* allocator, ulong _Count)
    {
        // 177372539170284150 is floor((2^64 − 1) / 104), the largest count whose byte size still
        // fits in a ulong. Any larger count is routed to cgn before the multiplication could wrap
        // around.
        if (_Count > 177372539170284150UL)
        {
            cgn();
        }

        // Example: 39 attributes need 39 × 104 = 4056 bytes and take the small path through @new.
        // 40 attributes need 4160 bytes and go to cgz.
        var byteCount = _Count * 104UL;
        void* memory;
        // The 4096-byte threshold splits large requests (cgz) from small ones (@new). Both paths
        // yield untyped memory that is only cast to the element type at the end.
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            // A zero count gives zero bytes, and null is returned without any allocation, so an
            // empty array comes back as null.
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.S57Record.S57Attribute*)memory;
    }

    /// <summary>
    /// Empty body; the arguments are unused.
    /// </summary>
    internal static void @delete(void* A_0, void* A_1, k.__clr_placement_new_t A_2)
    {
        return;
    }

    /// <summary>
    /// Forwards the block to chr unconditionally.
    /// </summary>
    internal static void ReleaseDtStorage(NativeInterop.NativeBlock100Size24* storage)
    {
        chr(storage);
        return;
    }

    /// <summary>
    /// Forwards the block to chs unconditionally.
    /// </summary>
    internal static void ReleaseDuStorage(NativeInterop.NativeBlock127Size24* storage)
    {
        chs(storage);
        return;
    }

    /// <summary>
    /// Follows the same allocation scheme as AllocateS57Attributes, but for 40-byte elements. The
    /// allocator is unused.
    /// </summary>
    internal static unsafe NativeInterop.NativeBlock74Size40* AllocateDqArray(NativeInterop.dw* allocator, ulong _Count)
    {
        // 461168601842738790 is floor((2^64 − 1) / 40). A count one higher would need more than
        // 2^64 − 1 bytes, so it is sent to cgn.
        if (_Count > 461168601842738790UL)
        {
            cgn();
        }

        // Example: 102 elements × 40 = 4080 bytes stay under 4096 and use @new. 103 elements × 40
        // = 4120 bytes use cgz.
        var byteCount = _Count * 40UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                // Zero elements give a null result with no allocation.
                memory = null;
            }
        }
        return (NativeInterop.NativeBlock74Size40*)memory;
    }

    /// <summary>
    /// Each Release…Storage method from here through ReleaseFhStorage passes its block pointer
    /// unchanged to one helper, with no null test of its own. Only the block type decides which
    /// helper is called.
    /// </summary>
    internal static void ReleaseEdStorage(NativeInterop.NativeBlock89Size24* storage)
    {
        cik(storage);
        return;
    }

    internal static void ReleaseEeStorage(NativeInterop.NativeBlock99Size24* storage)
    {
        cil(storage);
        return;
    }

    internal static void ReleaseEhStorage(NativeInterop.NativeBlock95Size24* storage)
    {
        cim(storage);
        return;
    }

    internal static void ReleaseElStorage(NativeInterop.NativeBlock87Size24* storage)
    {
        cio(storage);
        return;
    }

    internal static void ReleaseErStorage(NativeInterop.NativeBlock120Size24* storage)
    {
        cjb(storage);
        return;
    }

    internal static void ReleaseEsStorage(NativeInterop.NativeBlock119Size24* storage)
    {
        cjd(storage);
        return;
    }

    internal static void ReleaseEtStorage(NativeInterop.NativeBlock129Size24* storage)
    {
        cje(storage);
        return;
    }

    internal static void ReleaseEuStorage(NativeInterop.NativeBlock117Size24* storage)
    {
        cjg(storage);
        return;
    }

    internal static void ReleaseEwStorage(NativeInterop.NativeBlock126Size24* storage)
    {
        cji(storage);
        return;
    }

    /// <summary>
    /// cjk is also called by ReleaseGzStorage. There it receives the address read from the holder's
    /// first field, and only when that address is nonzero; here it receives the holder itself.
    /// </summary>
    internal static void ReleaseCwStorage(NativeInterop.cw* storage)
    {
        cjk(storage);
        return;
    }

    internal static void ReleaseEyStorage(NativeInterop.NativeBlock128Size24* storage)
    {
        cjm(storage);
        return;
    }

    internal static void ReleaseFhStorage(NativeInterop.NativeSegment* storage)
    {
        ckb(storage);
        return;
    }

    /// <summary>
    /// Leaves the uint elements between _First and _Last untouched, so integers in this range get
    /// no per-element teardown. The allocator is ignored.
    /// </summary>
    internal static void DestroyUintRange(uint* _First, uint* _Last, NativeInterop.fj* _Al)
    {
        return;
    }

    internal static unsafe uint* AllocateUintArray(NativeInterop.fj* allocator, ulong _Count)
    {
        if (_Count > 4611686018427387903UL)
        {
            cgn();
        }

        var byteCount = _Count * 4UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (uint*)memory;
    }

    /// <summary>
    /// NativeSegment elements are 24 bytes. The bound 768614336404564650 is floor((2^64 − 1) / 24),
    /// the same bound AllocateGeoPoint3Ds, AllocateTraceEventArgs and AllocateGeoPolygons use.
    /// </summary>
    internal static unsafe NativeInterop.NativeSegment* AllocateFhArray(NativeInterop.fg* allocator, ulong _Count)
    {
        if (_Count > 768614336404564650UL)
        {
            cgn();
        }

        // Example: 170 segments = 4080 bytes use @new; 171 segments = 4104 bytes use cgz.
        var byteCount = _Count * 24UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (NativeInterop.NativeSegment*)memory;
    }

    /// <summary>
    /// Forwards to clf with no null test.
    /// </summary>
    internal static void ReleaseFoStorage(NativeInterop.NativeBlock79Size24* storage)
    {
        clf(storage);
        return;
    }

    /// <summary>
    /// clg gets the holder pointer itself here. ReleaseGoStorage instead gives clg the address
    /// stored in its first field.
    /// </summary>
    internal static void ReleaseFpStorage(NativeInterop.NativeSharedHandle* storage)
    {
        clg(storage);
        return;
    }

    internal static void ReleaseFqStorage(NativeInterop.NativeBlock80Size24* storage)
    {
        clh(storage);
        return;
    }

    /// <summary>
    /// Passes the holder and the point to clr by address, so both pointers must stay valid for the
    /// length of the call.
    /// </summary>
    internal static void AddGeoPoint(NativeInterop.NativeBlock85Size24* storage, InterMAPhics.GeoPoint* _Val)
    {
        clr(storage, _Val);
        return;
    }

    /// <summary>
    /// Works on the same block type, NativeBlock85Size24, that AddGeoPoint fills.
    /// </summary>
    internal static void ReleaseFlStorage(NativeInterop.NativeBlock85Size24* storage)
    {
        cli(storage);
        return;
    }

    internal static void ReleaseFrStorage(NativeInterop.NativeBlock98Size24* storage)
    {
        clj(storage);
        return;
    }

    /// <summary>
    /// The 3D counterpart of AddGeoPoint. Its holder type, NativeBlock86Size24, is the one
    /// ReleaseEzStorage releases.
    /// </summary>
    internal static void AddGeoPoint3D(NativeInterop.NativeBlock86Size24* storage, InterMAPhics.GeoPoint3D* _Val)
    {
        clt(storage, _Val);
        return;
    }

    internal static void ReleaseEzStorage(NativeInterop.NativeBlock86Size24* storage)
    {
        clk(storage);
        return;
    }

    /// <summary>
    /// Empty body: neither the pointer slots in the range nor the DisplayObjects they point to are
    /// touched. The allocator is ignored.
    /// </summary>
    internal static unsafe void DestroyDisplayObjectRange(InterMAPhics.DisplayObject** _First, InterMAPhics.DisplayObject** _Last, NativeInterop.ft* _Al)
    {
        return;
    }

    /// <summary>
    /// Empty body: neither the Field pointer slots nor their targets are touched.
    /// </summary>
    internal static unsafe void DestroyFieldRange(InterMAPhics.Field** _First, InterMAPhics.Field** _Last, NativeInterop.fu* _Al)
    {
        return;
    }

    /// <summary>
    /// Empty body: neither the Primitive pointer slots nor their targets are touched.
    /// </summary>
    internal static unsafe void DestroyPrimitiveRange(InterMAPhics.Primitive** _First, InterMAPhics.Primitive** _Last, NativeInterop.fv* _Al)
    {
        return;
    }

    internal static unsafe InterMAPhics.Field** AllocateFieldPointers(NativeInterop.fu* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.Field**)memory;
    }

    internal static unsafe InterMAPhics.GeoPoint* AllocateGeoPoints(NativeInterop.fs* allocator, ulong _Count)
    {
        if (_Count > 1152921504606846975UL)
        {
            cgn();
        }

        var byteCount = _Count * 16UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.GeoPoint*)memory;
    }

    /// <summary>
    /// Uses the same sizes and thresholds as AllocateFieldPointers, with 8-byte slots holding
    /// Primitive pointers.
    /// </summary>
    internal static unsafe InterMAPhics.Primitive** AllocatePrimitivePointers(NativeInterop.fv* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.Primitive**)memory;
    }

    internal static unsafe InterMAPhics.GeoPoint3D* AllocateGeoPoint3Ds(NativeInterop.ff* allocator, ulong _Count)
    {
        if (_Count > 768614336404564650UL)
        {
            cgn();
        }

        var byteCount = _Count * 24UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.GeoPoint3D*)memory;
    }

    /// <summary>
    /// The allocator is not read. The work goes to ebw with the target slot first and the source
    /// second, and nothing is returned.
    /// </summary>
    internal static unsafe void CopyGeoPoint(NativeInterop.fs* allocator, InterMAPhics.GeoPoint* _Ptr, InterMAPhics.GeoPoint* source)
    {
        ebw(_Ptr, source);
        return;
    }

    /// <summary>
    /// The 3D counterpart of CopyGeoPoint: the allocator is unused, and dyg receives the target
    /// first and the source second.
    /// </summary>
    internal static unsafe void CopyGeoPoint3D(NativeInterop.ff* allocator, InterMAPhics.GeoPoint3D* _Ptr, InterMAPhics.GeoPoint3D* source)
    {
        dyg(_Ptr, source);
        return;
    }

    /// <summary>
    /// Forwards to cnw unconditionally.
    /// </summary>
    internal static void ReleaseGaStorage(NativeInterop.NativeBlock91Size24* storage)
    {
        cnw(storage);
        return;
    }

    internal static void ReleaseGbStorage(NativeInterop.NativeBlock93Size24* storage)
    {
        cnx(storage);
        return;
    }

    internal static void ReleaseGeStorage(NativeInterop.NativeBlock92Size24* storage)
    {
        cny(storage);
        return;
    }

    /// <summary>
    /// Reads the GCHandle stored as a 64-bit value in the block's first field and returns its
    /// target. A zeroed slot, as left by FreeExtractionFeedbackHandle, converts to IntPtr.Zero, and
    /// turning that into a GCHandle throws InvalidOperationException. A target of another type
    /// makes the cast throw InvalidCastException, and a handle with no target returns null.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.MapSource.ExtractionProgressFeedback GetExtractionProgressFeedback(NativeBlock8B* handle)
    {
        nint handlePtr;
        // The slot is read as a long and widened into an IntPtr, so this code depends on the
        // handle value sitting at offset zero as 64 bits.
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.MapSource.ExtractionProgressFeedback)gcHandle.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle in place. No handle is allocated, so the slot
    /// value stays the same and only the object it keeps alive changes. Returning the same block
    /// lets calls be chained.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8B* SetExtractionProgressFeedback(NativeBlock8B* handle, SolviZa.MapSource.ExtractionProgressFeedback t)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Frees the handle, which ends its reference to the target, and then clears the slot.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe void FreeExtractionFeedbackHandle(NativeBlock8B* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        // Order matters here: Free needs the handle value still held in the slot. Zeroing
        // afterwards means a later Get or Set on this block fails on a zero value instead of
        // reusing a freed one.
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Allocates a Normal GCHandle with no target and stores its value in the slot. This must run
    /// before Get or Set on the block and be balanced by one Free. Until the first Set, Get returns
    /// null.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8B* CreateExtractionFeedbackHandle(NativeBlock8B* handle)
    {
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        // Reserving the handle up front lets SetExtractionProgressFeedback change the target later
        // without allocating again.
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Has the same body as ReadMapSourceMonitor: both return the target of the handle kept in the
    /// block's first field and throw on a zeroed slot or a non-MapSourceMonitor target.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.MapSourceMonitor GetMapSourceMonitor(NativeBlock8C* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.MapSourceMonitor)gcHandle.Target;
    }

    /// <summary>
    /// Frees the monitor handle and then zeroes the slot, in the same order and for the same reason
    /// as FreeExtractionFeedbackHandle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static unsafe void FreeMapSourceMonitorHandle(NativeBlock8C* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Copy-assigns from r by allocating a fresh handle to the same target and writing it into
    /// handle. Each block then owns its own handle, so freeing one leaves the other valid. A zero
    /// slot in r throws on the conversion.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe NativeBlock8C* AssignMapSourceMonitorHandle(NativeBlock8C* handle, NativeBlock8C* r)
    {
        nint sourcePtr;
        sourcePtr = new System.IntPtr(*(long*)r);
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle sourceHandle;
        sourceHandle = (System.Runtime.InteropServices.GCHandle)sourcePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        // The target object is shared, not copied: both handles keep the same instance alive
        // independently.
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(sourceHandle.Target);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    internal static unsafe InterMAPhics.MapSourceInfo.MapUpdate* AllocateMapUpdates(NativeInterop.gj* allocator, ulong _Count)
    {
        if (_Count > 461168601842738790UL)
        {
            cgn();
        }

        var byteCount = _Count * 40UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.MapSourceInfo.MapUpdate*)memory;
    }

    internal static unsafe NativeInterop.NativeBlock63Size32* AllocateAiArray(NativeInterop.cx* allocator, ulong _Count)
    {
        if (_Count > 576460752303423487UL)
        {
            cgn();
        }

        var byteCount = _Count * 32UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (NativeInterop.NativeBlock63Size32*)memory;
    }

    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.MapSourceMonitor ReadMapSourceMonitor(NativeBlock8C* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.MapSourceMonitor)gcHandle.Target;
    }

    /// <summary>
    /// Retargets the existing monitor handle without allocating a new one, and returns the same
    /// block.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8C* WriteMapSourceMonitor(NativeBlock8C* handle, SolviZa.MapSourceMonitor t)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Creates an empty Normal handle for a monitor. Pair it with exactly one
    /// FreeMapSourceMonitorHandle.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8C* CreateMapSourceMonitorHandle(NativeBlock8C* handle)
    {
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Copies only the first eight bytes of the 24-byte source into the 8-byte destination and
    /// returns destination. The other 16 bytes of source are never read.
    /// </summary>
    internal static unsafe NativeInterop.NativeBlock43Size8* CopyHandleValue(NativeInterop.NativeBlock97Size24* source, NativeInterop.NativeBlock43Size8* destination)
    {
        *(long*)destination = *(long*)source;
        return destination;
    }

    /// <summary>
    /// Forwards the block to cpe unconditionally.
    /// </summary>
    internal static unsafe void ReleaseEiStorage(NativeInterop.NativeBlock97Size24* storage)
    {
        cpe(storage);
        return;
    }

    /// <summary>
    /// clg is called with the address read from the first field, and only when that address is
    /// nonzero. An empty holder is skipped.
    /// </summary>
    internal static unsafe void ReleaseGoStorage(NativeInterop.go* storage)
    {
        var pointer = (ulong)(*(long*)storage);
        if (pointer != 0UL)
        {
            clg(pointer);
        }

        return;
    }

    internal static unsafe InterMAPhics.DisplayObject** AllocateDisplayObjectPointers(NativeInterop.ft* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.DisplayObject**)memory;
    }

    /// <summary>
    /// Entry point for a native callback: eventForwarder must point to a block whose first field
    /// holds a live GCHandle to a MapSet. The percentage and the mapName pointer are passed through
    /// unchanged, and the MapSet's int result goes straight back to the caller.
    /// </summary>
    internal static unsafe int ForwardCopyProgress(void* eventForwarder, double percentage, void* mapName)
    {
        var forwarderHandle = (NativeBlock8A*)eventForwarder;
        var mapSet = GetMapSet(forwarderHandle);
        return mapSet.HandleCopyProgressEvent(percentage, mapName);
    }

    /// <summary>
    /// Reinterprets the proxy pointer as an InterMAPhics.BasicMapSet for egn; the two types must
    /// share a layout at that address.
    /// </summary>
    internal static unsafe void DestroyBasicMapSet(SolviZa.BasicMapSetProxy* proxy)
    {
        egn((InterMAPhics.BasicMapSet*)proxy);
        return;
    }

    internal static unsafe void ReleaseCtStorage(NativeInterop.ct* storage)
    {
        cpy(storage);
        return;
    }

    /// <summary>
    /// Follows the same GCHandle pattern as the other getters. The cast throws InvalidCastException
    /// if the target is not a MapSet, and a zeroed slot throws on conversion.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.MapSet GetMapSet(NativeBlock8A* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.MapSet)gcHandle.Target;
    }

    /// <summary>
    /// cpy receives the stored address, and only when it is nonzero. ReleaseCtStorage, by contrast,
    /// hands cpy the holder itself.
    /// </summary>
    internal static unsafe void ReleaseGtStorage(NativeInterop.gt* storage)
    {
        var pointer = (ulong)(*(long*)storage);
        if (pointer != 0UL)
        {
            cpy(pointer);
        }

        return;
    }

    /// <summary>
    /// Allocates 8-byte MapSection pointer slots with the same 2^61 − 1 bound and the same 512-slot
    /// switch to cgz.
    /// </summary>
    internal static unsafe InterMAPhics.MapSection** AllocateMapSectionPointers(NativeInterop.cy* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.MapSection**)memory;
    }

    /// <summary>
    /// Skips cjk when the stored address is zero, otherwise passes that address on.
    /// </summary>
    internal static unsafe void ReleaseGzStorage(NativeInterop.gz* storage)
    {
        var pointer = (ulong)(*(long*)storage);
        if (pointer != 0UL)
        {
            cjk(pointer);
        }

        return;
    }

    internal static unsafe void ReleaseHbStorage(NativeInterop.NativeBlock125Size24* storage)
    {
        cqv(storage);
        return;
    }

    internal static unsafe void ReleaseGpStorage(NativeInterop.NativeBlock77Size24* storage)
    {
        crh(storage);
        return;
    }

    /// <summary>
    /// Maps each of the fifteen listed native shape values to the managed member with the same
    /// name; the match is made case by case, not by numeric value.
    /// </summary>
    internal static SolviZa.ESRIMapSource.ESRIShapeType ConvertEsriShapeType(InterMAPhics.ESRIShapeType nativeShapeType)
    {
        // Pre-set to ESRINullshape, so any native value without a case, such as an out-of-range
        // integer cast to the enum, comes back as ESRINullshape and not as ESRIUnknown.
        var managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRINullshape;
        switch (nativeShapeType)
        {
            case InterMAPhics.ESRIShapeType.ESRINullshape:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRINullshape;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPoint:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPoint;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolyline:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolyline;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolygon:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolygon;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIMultipoint:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIMultipoint;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPointZ:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPointZ;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolylineZ:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolylineZ;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolygonZ:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolygonZ;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIMultipointZ:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIMultipointZ;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPointM:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPointM;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolylineM:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolylineM;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIPolygonM:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIPolygonM;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIMultipointM:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIMultipointM;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIMultipatch:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIMultipatch;
                break;
            }
            case InterMAPhics.ESRIShapeType.ESRIUnknown:
            {
                managedShapeType = SolviZa.ESRIMapSource.ESRIShapeType.ESRIUnknown;
                break;
            }
        }
        return managedShapeType;
    }

    /// <summary>
    /// Passes one address twice, viewed once as NativeBlock09Size16 and once as ht, so cry receives
    /// two typed views of the same 16-byte block.
    /// </summary>
    internal static unsafe void ReleaseHkStorage(NativeInterop.NativeBlock64Size16* storage)
    {
        cry((NativeInterop.NativeBlock09Size16*)storage, (NativeInterop.ht*)storage);
        return;
    }

    internal static unsafe void ReleaseHmStorage(NativeInterop.NativeBlock121Size24* storage)
    {
        crs(storage);
        return;
    }

    internal static unsafe void ReleaseHoStorage(NativeInterop.NativeBlock83Size24* storage)
    {
        crt(storage);
        return;
    }

    internal static unsafe NativeInterop.NativeBlock66Size64* AllocateHlArray(NativeInterop.hu* allocator, ulong _Count)
    {
        if (_Count > 288230376151711743UL)
        {
            cgn();
        }

        var byteCount = _Count * 64UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (NativeInterop.NativeBlock66Size64*)memory;
    }

    internal static unsafe InterMAPhics.GeoExtent* AllocateGeoExtents(NativeInterop.hv* allocator, ulong _Count)
    {
        if (_Count > 461168601842738790UL)
        {
            cgn();
        }

        var byteCount = _Count * 40UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.GeoExtent*)memory;
    }

    /// <summary>
    /// The allocator is unused; dtd gets the target first and the source second.
    /// </summary>
    internal static unsafe void CopyGeoExtent(NativeInterop.hv* allocator, InterMAPhics.GeoExtent* _Ptr, InterMAPhics.GeoExtent* source)
    {
        dtd(_Ptr, source);
        return;
    }

    internal static void @delete(void* A_0, void* A_1, q.__clr_placement_new_t A_2)
    {
        return;
    }

    /// <summary>
    /// Passes one fixed memory-type value to evx and discards any result.
    /// </summary>
    internal static void InitializeMemoryManager()
    {
        evx(InterMAPhics.InternalBridge.ManagedMemoryTypes.Type_QUAVOMEXManagedArray);
        return;
    }

    /// <summary>
    /// Frees the unmanaged memory whose address sits in the first field. That memory must have come
    /// from the HGlobal allocator, such as Marshal.AllocHGlobal or Marshal.StringToHGlobalAnsi. The
    /// field itself is left unchanged.
    /// </summary>
    internal static unsafe void FreeNativeAnsiString(SolviZa.NativeAnsiString* nativeString)
    {
        System.Runtime.InteropServices.Marshal.FreeHGlobal(*(nint*)nativeString);
        return;
    }

    internal static void @delete(void* A_0, void* A_1, m.__clr_placement_new_t A_2)
    {
        return;
    }

    /// <summary>
    /// Taking ctt's address as a delegate*&lt;void&gt; requires ctt to be static, parameterless and
    /// void-returning. The function pointer is what _atexit_m receives.
    /// </summary>
    internal static void RegisterShutdownHandler()
    {
        _atexit_m((delegate*<void>)(&ctt));
        return;
    }

    internal static void ReleaseIoStorage(NativeInterop.NativeBlock116Size24* storage)
    {
        cue(storage);
        return;
    }

    /// <summary>
    /// Has the same body as ReadLogOutput. Both return the LogOutput target of the handle in the
    /// first field and throw on a zero slot or a wrong target type.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.LogOutput GetLogOutput(NativeHandle* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.LogOutput)gcHandle.Target;
    }

    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.LogOutput ReadLogOutput(NativeHandle* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.LogOutput)gcHandle.Target;
    }

    /// <summary>
    /// Frees the handle before zeroing the slot, because Free needs the handle value still present.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static unsafe void FreeLogOutputHandle(NativeHandle* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Gives handle its own new GCHandle to r's target, so the two blocks can later be freed
    /// independently while sharing one LogOutput.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe NativeHandle* AssignLogOutputHandle(NativeHandle* handle, NativeHandle* r)
    {
        nint sourcePtr;
        sourcePtr = new System.IntPtr(*(long*)r);
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle sourceHandle;
        sourceHandle = (System.Runtime.InteropServices.GCHandle)sourcePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(sourceHandle.Target);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Same pattern as GetLogOutput, but the target is cast to SolviZa.Log.Output.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.Log.Output GetLogOutputSink(NativeRecord* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.Log.Output)gcHandle.Target;
    }

    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.Log.Output ReadLogOutputSink(NativeRecord* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.Log.Output)gcHandle.Target;
    }

    /// <summary>
    /// Frees and then zeroes the slot; a later Get on this block throws instead of reading a freed
    /// handle.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe void FreeLogOutputSinkHandle(NativeRecord* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Allocates a separate handle to r's target. The Log.Output instance is shared, not copied.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe NativeRecord* AssignLogOutputSinkHandle(NativeRecord* handle, NativeRecord* r)
    {
        nint sourcePtr;
        sourcePtr = new System.IntPtr(*(long*)r);
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle sourceHandle;
        sourceHandle = (System.Runtime.InteropServices.GCHandle)sourcePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(sourceHandle.Target);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Empty body; neither the adapter pointer slots nor their targets are touched.
    /// </summary>
    internal static unsafe void DestroyLogOutputAdapterRange(LogOutputAdapter** _First, LogOutputAdapter** _Last, NativeInterop.iq* _Al)
    {
        return;
    }

    internal static unsafe LogOutputAdapter** AllocateLogOutputAdapterPointers(NativeInterop.iq* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (LogOutputAdapter**)memory;
    }

    /// <summary>
    /// Forwards to cut unconditionally.
    /// </summary>
    internal static void ReleaseIrStorage(NativeInterop.NativeBlock130Size24* storage)
    {
        cut(storage);
        return;
    }

    /// <summary>
    /// Empty body for a uint range; the allocator is ignored.
    /// </summary>
    internal static unsafe void DestroyUintRange(uint* _First, uint* _Last, NativeInterop.it* _Al)
    {
        return;
    }

    internal static unsafe uint* AllocateUintArray(NativeInterop.it* allocator, ulong _Count)
    {
        if (_Count > 4611686018427387903UL)
        {
            cgn();
        }

        var byteCount = _Count * 4UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (uint*)memory;
    }

    /// <summary>
    /// Reads the TraceCounter target from the first-field handle; a zeroed slot or a target of
    /// another type throws.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.TraceListener.TraceCounter GetTraceCounter(NativeBlock8F* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.TraceListener.TraceCounter)gcHandle.Target;
    }

    /// <summary>
    /// Retargets the existing handle; the slot value is unchanged, so other code holding this block
    /// sees the new counter.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8F* SetTraceCounter(NativeBlock8F* handle, SolviZa.TraceListener.TraceCounter t)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Frees the handle and then clears the slot.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static unsafe void FreeTraceCounterHandle(NativeBlock8F* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Must precede SetTraceCounter and GetTraceCounter on this block. Until the first set, the
    /// target is null.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe NativeBlock8F* CreateTraceCounterHandle(NativeBlock8F* handle)
    {
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Reads the TraceEvent target of the handle stored in iv's first field.
    /// </summary>
    [System.Security.SecuritySafeCritical()]
    internal static unsafe SolviZa.TraceListener.TraceEvent GetTraceEvent(iv* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (SolviZa.TraceListener.TraceEvent)gcHandle.Target;
    }

    /// <summary>
    /// Changes the target in place without allocating, and returns the same pointer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static unsafe iv* SetTraceEvent(iv* handle, SolviZa.TraceListener.TraceEvent t)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Frees the handle and then zeroes the slot, in that order.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThrough()]
    internal static unsafe void FreeTraceEventHandle(iv* handle)
    {
        nint handlePtr;
        handlePtr = new System.IntPtr(*(long*)handle);
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        gcHandle.Free();
        *(long*)handle = 0L;
        return;
    }

    /// <summary>
    /// Creates an empty handle; balance it with a single FreeTraceEventHandle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.Security.SecuritySafeCritical()]
    internal static unsafe iv* CreateTraceEventHandle(iv* handle)
    {
        nint handlePtr;
        System.Runtime.InteropServices.GCHandle gcHandle;
        gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
        handlePtr = (nint)gcHandle;
        *(long*)handle = (long)handlePtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Empty body; the TraceEventArg elements in the range get no teardown here.
    /// </summary>
    internal static unsafe void DestroyTraceEventArgRange(InterMAPhics.TraceListener.TraceEventArg* _First, InterMAPhics.TraceListener.TraceEventArg* _Last, NativeInterop.iy* _Al)
    {
        return;
    }

    /// <summary>
    /// cvt receives the stored address, and only when it is nonzero.
    /// </summary>
    internal static unsafe void ReleaseJaStorage(NativeInterop.ja* storage)
    {
        var pointer = (ulong)(*(long*)storage);
        if (pointer != 0UL)
        {
            cvt(pointer);
        }

        return;
    }

    internal static unsafe InterMAPhics.TraceListener.TraceEventArg* AllocateTraceEventArgs(NativeInterop.iy* allocator, ulong _Count)
    {
        if (_Count > 768614336404564650UL)
        {
            cgn();
        }

        var byteCount = _Count * 24UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.TraceListener.TraceEventArg*)memory;
    }

    internal static unsafe InterMAPhics.GeoPolygon* AllocateGeoPolygons(NativeInterop.em* allocator, ulong _Count)
    {
        if (_Count > 768614336404564650UL)
        {
            cgn();
        }

        var byteCount = _Count * 24UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.GeoPolygon*)memory;
    }

    internal static void @delete(void* A_0, void* A_1, j.__clr_placement_new_t A_2)
    {
        return;
    }

    /// <summary>
    /// Forwards to cwz unconditionally.
    /// </summary>
    internal static void ReleaseJcStorage(NativeInterop.NativeBlock82Size24* storage)
    {
        cwz(storage);
        return;
    }

    internal static unsafe InterMAPhics.GeoCorridor.GeoCorridorPoint* AllocateGeoCorridorPoints(NativeInterop.jd* allocator, ulong _Count)
    {
        if (_Count > 461168601842738790UL)
        {
            cgn();
        }

        var byteCount = _Count * 40UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.GeoCorridor.GeoCorridorPoint*)memory;
    }

    internal static void @delete(void* A_0, void* A_1, o.__clr_placement_new_t A_2)
    {
        return;
    }

    internal static void ReleaseJfStorage(NativeInterop.NativeCursor* storage)
    {
        cxq(storage);
        return;
    }

    /// <summary>
    /// Empty body for a ushort range; the allocator is ignored.
    /// </summary>
    internal static unsafe void DestroyUshortRange(ushort* _First, ushort* _Last, NativeInterop.jg* _Al)
    {
        return;
    }

    internal static unsafe ushort* AllocateUshortArray(NativeInterop.jg* allocator, ulong _Count)
    {
        if (_Count > 9223372036854775807UL)
        {
            cgn();
        }

        var byteCount = _Count * 2UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (ushort*)memory;
    }

    internal static void ReleaseJiStorage(NativeInterop.NativeBlock94Size24* storage)
    {
        cyk(storage);
        return;
    }

    internal static unsafe void DestroyMeshGroupRange(InterMAPhics.MeshGroup** _First, InterMAPhics.MeshGroup** _Last, NativeInterop.jj* _Al)
    {
        return;
    }

    /// <summary>
    /// MeshGroup pointer slots are 8 bytes, with the same 2^61 − 1 bound and the same switch to cgz
    /// at 512 slots.
    /// </summary>
    internal static unsafe InterMAPhics.MeshGroup** AllocateMeshGroupPointers(NativeInterop.jj* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (InterMAPhics.MeshGroup**)memory;
    }

    /// <summary>
    /// Like ReleaseHkStorage, passes one address twice under two types; the second type, kd, is
    /// also AllocateKbArray's allocator type.
    /// </summary>
    internal static unsafe void ReleaseJtStorage(NativeInterop.NativeBlock65Size16* storage)
    {
        dav((NativeInterop.NativeBlock10Size16*)storage, (NativeInterop.kd*)storage);
        return;
    }

    internal static unsafe void ReleaseJxStorage(NativeInterop.NativeBlock124Size24* storage)
    {
        dap(storage);
        return;
    }

    /// <summary>
    /// Empty body; the 8-byte elements between _First and _Last are left as they are.
    /// </summary>
    internal static unsafe void DestroyJwRange(NativeInterop.NativeBlock69Size8* _First, NativeInterop.NativeBlock69Size8* _Last, NativeInterop.kf* _Al)
    {
        return;
    }

    internal static unsafe NativeInterop.NativeBlock04Size72* AllocateKbArray(NativeInterop.kd* allocator, ulong _Count)
    {
        if (_Count > 256204778801521550UL)
        {
            cgn();
        }

        var byteCount = _Count * 72UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (NativeInterop.NativeBlock04Size72*)memory;
    }

    /// <summary>
    /// Reinterprets the 16-byte block as ki for dbc, without any null test.
    /// </summary>
    internal static unsafe void ReleaseKjStorage(NativeInterop.NativeBlock06Size16* storage)
    {
        dbc((NativeInterop.ki*)storage);
        return;
    }

    internal static unsafe NativeInterop.NativeBlock69Size8* AllocateJwArray(NativeInterop.kf* allocator, ulong _Count)
    {
        if (_Count > 2305843009213693951UL)
        {
            cgn();
        }

        var byteCount = _Count * 8UL;
        void* memory;
        if (byteCount >= 4096UL)
        {
            memory = cgz(byteCount);
        }
        else
        {
            if (byteCount != 0UL)
            {
                memory = @new(byteCount);
            }
            else
            {
                memory = null;
            }
        }
        return (NativeInterop.NativeBlock69Size8*)memory;
    }
}
