using System;
using System.Collections.Generic;

namespace SolviZa
{
	// The native calls and members of these classes that were not in their first halves. Values
	// set on the native objects are kept by the engine stand-in (stubs/InterMAPhics).

	public partial class UserLine
	{
		private static unsafe int getNumberEntires(InterMAPhics.UserLine* line)
		{
			return InterMAPhics.Native.Get<int>(line, "NumberEntries");
		}
	}

	public partial class BitmapFill
	{
		private static unsafe sbyte* getFileName(InterMAPhics.BitmapFill* fill)
		{
			return (sbyte*)InterMAPhics.Native.AnsiString(fill, "FileName");
		}
	}

	public partial class ImageFill
	{
		private static unsafe sbyte* getFileName(InterMAPhics.ImageFill* fill)
		{
			return (sbyte*)InterMAPhics.Native.AnsiString(fill, "FileName");
		}
	}

	public partial class FileSymbol
	{
		private static unsafe sbyte* getFileName(InterMAPhics.FileSymbol* symbol)
		{
			return (sbyte*)InterMAPhics.Native.AnsiString(symbol, "FileName");
		}
	}

	public partial class DynamicColor
	{
		/// <summary>The colour kept on the native object, packed in the format asked for.</summary>
		private static unsafe uint nat_getPackedValue(void* color, InterMAPhics.Color.ColorFormat format)
		{
			return Module1.dgq((InterMAPhics.Color*)color, format);
		}
	}

	public partial class SpheroidModel
	{
		internal SpheroidModel(SpheroidModelType type)
		{
			_type = type;
		}
	}

	public partial class MapSourceInfo
	{
		/// <summary>
		/// Meters per pixel of the source for the projection and spheroid; the stand-in reads no
		/// map data, so the source has no resolution (0 m).
		/// </summary>
		public Meter getResolution(Projection projection, SpheroidModel model, MapResolutionType type)
		{
			return new Meter(0);
		}
	}

	public partial class TerrainSource
	{
		public TerrainSource(string location) : base(location)
		{
		}
	}
}

namespace SolviZa
{
	public partial class MapSet
	{
		/// <summary>
		/// Brings the list of tiled maps up to date with the native set; the engine stand-in finds
		/// no maps under a path, so the maps already known stay.
		/// </summary>
		internal void updateTiledMapReferences()
		{
			if (tiledMapReferences == null)
				tiledMapReferences = new System.Collections.Generic.List<TiledMapSource>();
		}
	}
}
