namespace SolviZa
{
	/// <summary>
	/// New terrains, map presentations, layers of a source and map source information, each on a
	/// new native object.
	/// </summary>
	public partial class Terrain
	{
		public unsafe Terrain()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}
	}

	public partial class MapPresentation
	{
		public unsafe MapPresentation()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}
	}

	public partial class MapLayer
	{
		/// <summary>
		/// A layer that shows the map source.
		/// </summary>
		public unsafe MapLayer(MapSource source)
			: this()
		{
			currentMapSource = source;
			InterMAPhics.Native.Set(getNativeObject(), "Source", (System.IntPtr)source.getNativeObject());
		}
	}

	public partial class MapSourceInfo
	{
		public unsafe MapSourceInfo()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}

		/// <summary>
		/// Where tiles fetched for the source are kept, and how (a bit set of LocalCacheMode values).
		/// </summary>
		public unsafe void setLocalCache(string path, int mode)
		{
			InterMAPhics.Native.Set(getNativeObject(), "LocalCache", path);
			InterMAPhics.Native.Set(getNativeObject(), "LocalCacheMode", mode);
			System.GC.KeepAlive(this);
		}

		/// <summary>
		/// The areas the source covers, as the engine holds them (none when it holds nothing).
		/// </summary>
		public unsafe System.Collections.Generic.List<GeoExtent> Extents
		{
			get { return InterMAPhics.Native.Get<System.Collections.Generic.List<GeoExtent>>(getNativeObject(), "Extents") ?? new System.Collections.Generic.List<GeoExtent>(); }
		}
	}
}
