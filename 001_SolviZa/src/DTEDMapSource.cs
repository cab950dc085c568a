/*
 * Exposes a DTED tiled map source: it reads the product level from the native object and always
 * reports the map type as DTED.
 */
using System;
using SolviZa;

namespace SolviZa
{
    /// <summary>
    ///    This class provides a container for DTED maps spatial source files.
    /// </summary>
    public class DTEDMapSource : TiledMapSource
    {
        public unsafe string ProductLevel
        {
            get
            {
                string productlevel_ReturnValue = new string(Module1.elf(getNativeObject()));
                // Keeps this wrapper reachable until the native string has been copied, so it is
                // not collected during the native call.
                GC.KeepAlive(this);
                return productlevel_ReturnValue;
            }
        }

        public override MapType TypeOfMap
        {
            get { return MapType.DTEDMap; }
        }

        public unsafe InterMAPhics.DTEDMapSource* getNativeObject()
        {
            return (InterMAPhics.DTEDMapSource*)base.getNativeObject();
        }
    }
}
