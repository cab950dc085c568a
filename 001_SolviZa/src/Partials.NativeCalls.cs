using System;
using System.Collections.Generic;

namespace SolviZa
{
	// The native calls and members of these classes that were not in their first halves. Values
	// set on the native objects are kept by the engine stand-in (stubs/InterMAPhics).

	public partial class UserLine
	{
		private static unsafe int getNumberEntries(InterMAPhics.UserLine* line)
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

namespace SolviZa
{
	public partial class GlyphSymbol
	{
		private static unsafe InterMAPhics.FontStyle* getFontStyle(InterMAPhics.GlyphSymbol* glyph)
		{
			return (InterMAPhics.FontStyle*)InterMAPhics.Native.Get<IntPtr>(glyph, "FontStyle");
		}

		private static unsafe int getCharacter(InterMAPhics.GlyphSymbol* glyph)
		{
			return InterMAPhics.Native.Get<int>(glyph, "Character");
		}

		private static unsafe uint getOutlineSize(InterMAPhics.GlyphSymbol* glyph)
		{
			return InterMAPhics.Native.Get<uint>(glyph, "OutlineSize");
		}

		private static unsafe void setOutlineSize(InterMAPhics.GlyphSymbol* glyph, uint size)
		{
			InterMAPhics.Native.Set(glyph, "OutlineSize", size);
		}

		private static unsafe float getOutlineFade(InterMAPhics.GlyphSymbol* glyph)
		{
			return InterMAPhics.Native.Get<float>(glyph, "OutlineFade");
		}

		private static unsafe void setOutlineFade(InterMAPhics.GlyphSymbol* glyph, float fade)
		{
			InterMAPhics.Native.Set(glyph, "OutlineFade", fade);
		}

		private static unsafe uint getOutlineColor(InterMAPhics.GlyphSymbol* glyph)
		{
			return InterMAPhics.Native.Get<uint>(glyph, "OutlineColor");
		}

		private static unsafe InterMAPhics.GlyphSymbol.AlignmentStyle getAlignmentStyle(InterMAPhics.GlyphSymbol* glyph)
		{
			return InterMAPhics.Native.Get<InterMAPhics.GlyphSymbol.AlignmentStyle>(glyph, "AlignmentStyle");
		}

		private static unsafe void setAlignmentStyle(InterMAPhics.GlyphSymbol* glyph, InterMAPhics.GlyphSymbol.AlignmentStyle style)
		{
			InterMAPhics.Native.Set(glyph, "AlignmentStyle", style);
		}
	}
}
