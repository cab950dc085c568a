/*
 * Exposes the cache settings of a native graphic symbol set. Each accessor casts the base class's
 * native pointer to the graphic type and passes it to one NativeMethods entry point.
 */
using System;

namespace SolviZa 
{
    public class GraphicSymbolSet : SymbolSet
    {
        public void setCacheSize(uint size) 
        {
            unsafe
            {
                NativeMethods.cli_GraphicSymbolSet_SetCacheSize( getNativeObject(), size );
            }
            // Keeps this wrapper reachable until the native call has returned, so the garbage
            // collector cannot reclaim it while its pointer is still in use.
            GC.KeepAlive(this);
        }
        public uint getCacheSize() 
        {
            uint result = 0;
            unsafe
            {
                result = NativeMethods.cli_GraphicSymbolSet_GetCacheSize( getNativeObject() );
            }
            GC.KeepAlive(this);
            return result;
        }
        public uint getUsedCacheSize() 
        {
            uint result = 0;
            unsafe
            {
                // Reads how much of the cache is in use, not its configured size.
                result = NativeMethods.cli_GraphicSymbolSet_GetUsedCacheSize( getNativeObject() );
            }
            GC.KeepAlive(this);
            return result;
        }

        unsafe internal InterMAPhics.GraphicSymbolSet* getNativeObject()
        {
            return (InterMAPhics.GraphicSymbolSet*)base.getNativeObject();
        }
    };
}
