/*
 * Obsolete map source wrapper that exposes a theme name and forwards the static default cache size
 * to the native map source.
 */
using System;

namespace SolviZa
{
	[Obsolete("Use MapSource")]
	public partial class TerrainSource : MapSource
	{
		internal MapSource source;

		public unsafe string ThemeName
		{
			get
			{
				sbyte* themeName = this.getNativeObject()->getThemeName();
				// A null native name yields null instead of an empty string.
				if (themeName != null)
				{
					GC.KeepAlive(this);
					return new string(themeName);
				}
				return null;
			}
		}

		public static void setDefaultCacheSize(uint cacheSize)
		{
			InterMAPhics.MapSource.setDefaultCacheSize(cacheSize);
		}

		public static uint getDefaultCacheSize()
		{
			return InterMAPhics.MapSource.getDefaultCacheSize();
		}

		/// <summary>Creates a TerrainSource for the path of the given map source.</summary>
		public static TerrainSource FromMapSource(MapSource mapSource)
		{
			// Only the given source's Path is carried over to the new TerrainSource.
			return new TerrainSource(mapSource.Path);
		}

		new public unsafe InterMAPhics.MapSource* getNativeObject()
		{
			return (InterMAPhics.MapSource*)((BaseObject)this).getNativeObject();
		}
	}
}
