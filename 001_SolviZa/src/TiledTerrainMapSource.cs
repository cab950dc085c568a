/*
 * Wraps a native tiled terrain map source and adds a read-only product level string and a 3D-model
 * build flag to TiledMapSource. Each accessor makes one native call through the narrowed pointer
 * from getNativeObject and then keeps this wrapper alive past the call.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class TiledTerrainMapSource : TiledMapSource
    {
        public unsafe string ProductLevel
        {
            get
            {
                InterMAPhics.TiledTerrainMapSource* pMyObject = ((InterMAPhics.TiledTerrainMapSource*)getNativeObject());
                string pyProductLevel = new string(CInvokes.etz(pMyObject));
                GC.KeepAlive(this);
                return pyProductLevel;
            }
        }

        public unsafe bool Build3DModel
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.TiledTerrainMapSource* pMyObject = ((InterMAPhics.TiledTerrainMapSource*)getNativeObject());
                bool val = CInvokes.eua(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.TiledTerrainMapSource* pMyObject = ((InterMAPhics.TiledTerrainMapSource*)getNativeObject());
                CInvokes.eub(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// A fixed tag identifying this source as a terrain map, independent of native state.
        /// </summary>
        public override MapType TypeOfMap { get { return MapType.TerrainMap; } }

        /// <summary>
        /// Narrows the base native pointer to the terrain type; the cast is not checked.
        /// </summary>
        public new unsafe InterMAPhics.TiledTerrainMapSource* getNativeObject()
        {
            return (InterMAPhics.TiledTerrainMapSource*)base.getNativeObject();
        }
    }
}
