/*
 * Adds a display order, a link to the parent container and a lazily found owning viewport to the
 * native-object wrapper. Native calls go through a getNativeObject that casts the base pointer to
 * the display type. Cleanup detaches the object from its parent before the base teardown runs.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa;

public partial class DisplayObject : BaseObject
{
    internal Container _parent;

    internal Viewport _viewport;

    public unsafe int DisplayOrder
    {
        get
        {
            int result = Module1.exx(getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        set
        {
            Module1.exw(getNativeObject(), value);
            GC.KeepAlive(this);
        }
    }

    public Container Parent => _parent;

    public Viewport OwnerViewport
    {
        get
        {
            // When nothing is cached, the parent is asked for its viewport, and that request
            // repeats up the chain. A non-null answer is kept until cleanUp clears it, and the
            // result stays null when no ancestor has a viewport.
            if (_viewport == null)
            {
                Container parent = _parent;
                if (parent != null)
                {
                    _viewport = parent.OwnerViewport;
                }
            }
            GC.KeepAlive(this);
            return _viewport;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual unsafe bool isPrimitive()
    {
        bool result = Module1.exy(getNativeObject());
        GC.KeepAlive(this);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool isContainer()
    {
        return false;
    }

    public unsafe string PrimitiveID
    {
        get
        {
            sbyte* ptr = Module1.exz(getNativeObject());
            if (ptr != null)
            {
                GC.KeepAlive(this);
                return new string(ptr);
            }
            return null;
        }
    }

    public unsafe new InterMAPhics.DisplayObject* getNativeObject()
    {
        return (InterMAPhics.DisplayObject*)base.getNativeObject();
    }

    internal unsafe DisplayObject(InterMAPhics.DisplayObject* @object)
    {
        // If setNativeObject throws, attached stays false, the finally disposes the half-built
        // wrapper and the exception still propagates.
        bool attached = false;
        try
        {
            setNativeObject((InterMAPhics.Object*)@object);
            attached = true;
        }
        finally
        {
            if (!attached)
            {
                Dispose(true);
            }
        }
    }

    protected DisplayObject()
    {
    }

    protected override void cleanUp()
    {
        // Removal from the parent happens before the fields are cleared and before base.cleanUp
        // runs.
        Container parent = _parent;
        if (parent != null)
        {
            parent.remove(this);
        }
        _parent = null;
        _viewport = null;
        base.cleanUp();
    }
}
