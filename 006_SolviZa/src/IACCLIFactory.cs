/*
 * Maps a native object pointer to its managed wrapper, reusing the wrapper recorded as the
 * object's peer or creating one when no peer is set.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    public partial class IACCLIFactory
    {
        public static unsafe DisplayObject GetCLIDisplayObject(InterMAPhics.DisplayObject* pObject)
        {
            DisplayObject mapObject = null;

            // A null native pointer yields null rather than a wrapper.
            if (pObject == null) return mapObject;
            
            if(pObject->GetPeer() == null)
            {
                mapObject = CreateCLIDisplayObject(pObject);
            }
            else
            {
                // The peer holds a GCHandle stored as a raw pointer, and its Target is the
                // existing wrapper; the cast throws InvalidCastException if that wrapper is not a
                // DisplayObject.
                GCHandle handle = GCHandle.FromIntPtr((IntPtr)pObject->GetPeer());
                mapObject = (DisplayObject)handle.Target;
            }
            return mapObject;           
        }


        public static unsafe BaseObject GetCLIObject(InterMAPhics.Object* pObject)
        {
            BaseObject mapObject = null;

            if (pObject == null) return mapObject;

            if(pObject->GetPeer() == null)
            {
                mapObject = CreateCLIObject(pObject);
            }
            else
            {
                // Same peer lookup as above, cast to BaseObject instead.
                GCHandle handle = GCHandle.FromIntPtr((IntPtr)pObject->GetPeer());
                mapObject = (BaseObject)handle.Target;
            }
            
            return mapObject;
        }

    }
}
