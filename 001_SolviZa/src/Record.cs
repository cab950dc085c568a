/*
 * Turns native record and pick-result objects back into their managed peers. Each getter casts the
 * base pointer to the native type and reads a value. Where that value is a native object, the
 * getter fetches the peer pointer the object stores, treats it as a GCHandle and returns the
 * handle's target cast to the managed type. PickResult returns null when nothing was picked or the
 * native object has no peer.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    public class Record: BaseObject
    {
        public int Count
        {
            get
            {
                unsafe
                {
                    int value = (int)((InterMAPhics.Record*)base.getNativeObject())->size();
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public Map Parent
        {
            get
            {
                unsafe
                {
                    // The parent's stored peer pointer is taken as a GCHandle with no null check,
                    // so a record needs a parent with a registered peer; GCHandle.FromIntPtr
                    // throws on a zero pointer.
                    System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(
                        (IntPtr)((InterMAPhics.Object*)((InterMAPhics.Record*)base.getNativeObject())->getParent())->getMapObject(InterMAPhics.Object.PeerReference.POINTER));
                    // The cast throws InvalidCastException if the handle's target is not a Map.
                    Map value = (Map)handle.Target;
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        internal unsafe InterMAPhics.Record* getNativeObject()
        {
            return (InterMAPhics.Record*)base.getNativeObject();
        }
    }

    public class PickResult: BaseObject
    {
        public Primitive PickedPrimitive
        {
            get
            {
                unsafe
                {
                    InterMAPhics.Primitive* pPrim = ((InterMAPhics.PickResult*)base.getNativeObject())->getPickedPrimitive();

                    // Both checks matter: a null pointer means nothing was picked, and a primitive
                    // without a registered peer has nothing to convert. In either case the getter
                    // returns null instead of throwing.
                    if (pPrim != null && pPrim->getMapObject(InterMAPhics.Object.PeerReference.POINTER) != null)
                    {
                        IntPtr valuePtr = new IntPtr(pPrim->getMapObject(InterMAPhics.Object.PeerReference.POINTER));
                        GCHandle handle = GCHandle.FromIntPtr(valuePtr);
                        object result = handle.Target;
                        GC.KeepAlive(this);
                        return (Primitive)result;
                    }
                    GC.KeepAlive(this);
                    return null;
                }
            }
        }

        public Presentation PickedPresentation
        {
            get
            {
                unsafe
                {
                    InterMAPhics.Presentation* pNative = ((InterMAPhics.PickResult*)base.getNativeObject())->getPickedPresentation();

                    // Same two-step check as PickedPrimitive, applied to the picked presentation.
                    if (pNative != null && pNative->getMapObject(InterMAPhics.Object.PeerReference.POINTER) != null)
                    {
                        IntPtr valuePtr = new IntPtr(pNative->getMapObject(InterMAPhics.Object.PeerReference.POINTER));
                        GCHandle handle = GCHandle.FromIntPtr(valuePtr);
                        object result = handle.Target;
                        GC.KeepAlive(this);
                        return (Presentation)result;
                    }
                    GC.KeepAlive(this);
                    return null;
                }
            }
        }

        public int PickedIndex
        {
            get
            {
                unsafe
                {
                    int value = (int)((InterMAPhics.PickResult*)base.getNativeObject())->getPickedIndex();
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        internal unsafe InterMAPhics.PickResult* getNativeObject()
        {
            return (InterMAPhics.PickResult*)base.getNativeObject();
        }
    }
}
