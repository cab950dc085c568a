/*
 * Maps a native object pointer to its managed wrapper. A null pointer gives null. A stored peer
 * reference is turned back into a GCHandle, and the object it points to is returned rather than a
 * new one. Otherwise CreateCLIDisplayObject or CreateCLIObject is called to make the wrapper. For
 * display objects, the peer is looked up on the embedded base Object.
 */
using System;
using InterMAPhics;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public partial class IVCCLIFactory
    {
        public static unsafe DisplayObject GetCLIDisplayObject(InterMAPhics.DisplayObject* pObject)
        {
            DisplayObject pThis = null;
            if (pObject == null)
            {
                return pThis;
            }

            //get the peer reference
            if (InterMAPhics.Object.getPeerReference(&pObject->_base, InterMAPhics.Object.PeerReference.Cpp) == (void *)0)
            {
                // must create one
                pThis = CreateCLIDisplayObject(pObject);
            }
            else
            {
                //peer already created
                GCHandle handle = GCHandle.FromIntPtr((IntPtr)(InterMAPhics.Object.getPeerReference(&pObject->_base, InterMAPhics.Object.PeerReference.Cpp)));
                // The stored peer value is a GCHandle held as a pointer, which FromIntPtr
                // rebuilds. The cast throws InvalidCastException if the handle's target isn't a
                // DisplayObject.
                pThis = (DisplayObject)handle.Target;
            }

            return pThis;
        }

        public static unsafe BaseObject GetCLIObject(InterMAPhics.Object* pObject)
        {
            BaseObject pThis = null;
            if (pObject == null)
            {
                return pThis;
            }

            //get the peer reference
            if (InterMAPhics.Object.getPeerReference(pObject, InterMAPhics.Object.PeerReference.Cpp) == (void *)0)
            {
                // must create one
                pThis = CreateCLIObject(pObject);
            }
            else
            {
                //peer already created
                GCHandle handle = GCHandle.FromIntPtr((IntPtr)(InterMAPhics.Object.getPeerReference(pObject, InterMAPhics.Object.PeerReference.Cpp)));
                // Same lookup as above, but any BaseObject target is accepted.
                pThis = (BaseObject)handle.Target;
            }

            return pThis;
        }

    }
}
