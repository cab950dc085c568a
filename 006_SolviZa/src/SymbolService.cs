/*
 * Registers a managed symbol set with a native symbol service by passing both native pointers to
 * NativeMethods. It returns the native boolean result, marshalled as a one-byte value.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class SymbolService : WebService
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public bool addSymbolSet(SymbolSet set) 
        {
            bool retval;
            unsafe
            {
                InterMAPhics.SymbolSet* nset = set.getNativeObject();
                retval = NativeMethods.cli_SymbolService_AddSymbolSet( getNativeObject(), nset );
                
            }
            GC.KeepAlive(this);
            // Both wrappers stay reachable until the native call is done.
            GC.KeepAlive(set);
            return retval;
        }

        unsafe internal InterMAPhics.SymbolService* getNativeObject()
        {
            return (InterMAPhics.SymbolService*)base.getNativeObject();
        }
    };
}
