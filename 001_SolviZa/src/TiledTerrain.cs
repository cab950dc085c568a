/*
 * Wraps a native tiled terrain pointer and lets a TiledTerrainMapSource be attached to it.
 */
using System;

namespace SolviZa{
	public class TiledTerrain : Terrain
	{
		internal unsafe TiledTerrain( InterMAPhics.TiledTerrain *nativeTiledTerrain){
			bool success = false;
			try
			{
				setNativeObject( (InterMAPhics.Object*) nativeTiledTerrain);
				success = true;
			}
			finally
			{
				// If setNativeObject fails, Dispose(true) runs before the exception leaves the
				// constructor.
				if (!success)
					Dispose( true);
			}
		}

		public unsafe TiledTerrainMapSource TerrainSource
		{
			set {
				// A null source is ignored, so the current native source stays.
				if( value == null){
					GC.KeepAlive(this);
					return;
				}

				getNativeObject()->setTerrainSource( value.getNativeObject());

				GC.KeepAlive(this);
			}
		}

		public unsafe InterMAPhics.TiledTerrain* getNativeObject(){
			return (InterMAPhics.TiledTerrain*) base.getNativeObject();
		}

		protected override void cleanUp(){
		}
	}
} // SolviZa
