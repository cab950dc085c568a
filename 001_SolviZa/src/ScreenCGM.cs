/*
 * Read-only view of a native CGM screen primitive: each getter fetches the typed native pointer
 * through getNativeObject, queries the native object and returns a managed result.
 */
using System;
using System.Runtime.CompilerServices;

namespace SolviZa
{
    public class ScreenCGM : ScreenPrimitive
    {
        public unsafe bool GraphicExtentIsSet
        {
            get
            {
                bool result = InterMAPhics.ScreenCGM.isGraphicExtentSet(getNativeObject());
                // Keeps this wrapper reachable until the native call has returned, so it is not
                // collected while only its raw pointer is in use.
                GC.KeepAlive(this);
                return result;
            }
        }

        public unsafe string FileName
        {
            get
            {
                string result = new string(InterMAPhics.ScreenCGM.getFileName(getNativeObject()));
                GC.KeepAlive(this);
                return result;
            }
        }

        public unsafe InterMAPhics.ScreenCGM* getNativeObject()
        {
            return (InterMAPhics.ScreenCGM*)((DisplayObject)this).getNativeObject();
        }
    }
}
