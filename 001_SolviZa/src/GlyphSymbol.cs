using System;
using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Basic symbol which is really a glyph from an SolviZa font
	/// </summary>
	public partial class GlyphSymbol : Symbol
	{
		#region Types
		public enum AlignmentType
		{
			Ascent,
			Glyph
		}

		#endregion

		/// <summary>
		/// Special constructor to create a glyph symbol from a native object.  Only available for internal
		/// CLI library usage
		/// </summary>
		/// <param name="glyphSymbolNative">Native object to use as symbol style</param>
		unsafe internal GlyphSymbol(InterMAPhics.GlyphSymbol* glyphSymbolNative)
			: base(Symbol.SymbolType.Glyph)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(glyphSymbolNative);
				success = true;
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}
		

		/// <summary>
		/// C# equality operator.
		/// </summary>
		/// <param name="first">First object to use in comparison.</param>

		/// <param name="second">Second object to use in comparison.</param>
		/// <returns>True if the objects are equal; false otherwise.</returns>
		unsafe public static bool operator ==(GlyphSymbol first, GlyphSymbol second)
		{
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Pointer identity: two wrappers are equal only when they share the same native glyph
			// object, even if their content is identical.
			return (first.getNativeObject() == second.getNativeObject());
		}

		unsafe public static bool operator !=(GlyphSymbol first, GlyphSymbol second)
		{
			// Written out separately instead of negating ==; it must stay the exact inverse of ==.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return true;
			}
			if ((object)first == null && (object)second == null)
			{
				return false;
			}
			return (first.getNativeObject() != second.getNativeObject());
		}

		/// <summary>
		/// Gets the font.
		/// </summary>
		unsafe public FontStyle Font
		{
			get
			{
				InterMAPhics.GlyphSymbol* native = (InterMAPhics.GlyphSymbol*)getNativeObject();
				// A new font wrapper is built on every read and cached in _fontStyle; the cached
				// value is not reused.
				_fontStyle = FontStyle.getFontStyle(getFontStyle(native));
				GC.KeepAlive(this);
				return _fontStyle;
			}
		}
		/// <summary>
		/// Gets the character for this glyph symbol
		/// </summary>
		unsafe public char Character
		{
			get
			{
				// The native character code is narrowed to a UTF-16 char; values above 0xFFFF
				// would be truncated.
				char ch = (char)getCharacter(getNativeObject());
				GC.KeepAlive(this);
				return ch;
			}
		}

		/// <summary>
		/// Gets or sets the outline size. A value of 0 means no outline.  A value larger than the symbol
		/// 'puffs out' the symbol and provides an outline around the symbol.  Outline size will be determined
		/// by the 'unit' value in pixels for fixed symbols and by a combination of 'unitting' and zoom level
		/// for zoomable symbols.
		/// </summary>
		unsafe public uint OutlineSize
		{
			get
			{
				uint size = getOutlineSize(getNativeObject());
				GC.KeepAlive(this);
				return size;
			}
			set
			{
				// Zero means no outline.
				setOutlineSize(getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		/// <summary>
		/// Gets or sets the outline fade.  Fade defines how the outline color fades between the symbol and
		/// the OutlineSize value.  A value of 0 means no fade; a value of 1 means the fade is linear.
		/// </summary>
		unsafe public float OutlineFade
		{
			get
			{
				float value = (float)getOutlineFade(getNativeObject());
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				// 0 means no fade and 1 means a linear fade; no range check is made here.
				setOutlineFade(getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		/// <summary>
		/// Gets the color of the outline.
		/// </summary>
		unsafe public Color OutlineColor
		{
			get
			{
				// A new Color is built on every read, so changing it does not alter the symbol.
				Color color = new Color(getOutlineColor(getNativeObject()));
				GC.KeepAlive(this);
				return color;
			}
		}
		/// <summary>
		/// Gets or sets the alignment style.  This is used to align glyph symbols.
		/// Glyph alignment style will use the bounding box excluding the ascent (the 
		/// normal case)  The ascent option uses the bounding box including the ascent which
		/// is useful for aligning glyphs which are normally aligned with lead-in/lead-out spaces,
		/// (e.g. music notes)
		/// </summary>
		unsafe public GlyphSymbol.AlignmentType AlignmentStyle
		{
			get
			{
				AlignmentType style;
				switch (getAlignmentStyle(getNativeObject()))
				{
					case InterMAPhics.GlyphSymbol.AlignmentStyle.Glyph:
						style = AlignmentType.Glyph; break;
					// Any native style other than Glyph reads as Ascent.
					default:
						style = AlignmentType.Ascent; break;
				}
				GC.KeepAlive(this);
				return style;
			}
			set
			{
				// Any value other than Glyph is stored as Ascent.
				setAlignmentStyle(getNativeObject(),
					(value == AlignmentType.Glyph) ? InterMAPhics.GlyphSymbol.AlignmentStyle.Glyph : InterMAPhics.GlyphSymbol.AlignmentStyle.Ascent);
				GC.KeepAlive(this);
			}
		}

		unsafe new public InterMAPhics.GlyphSymbol* getNativeObject()
		{
			return (InterMAPhics.GlyphSymbol*)base.getNativeObject();
		}
		#region External methods
		#endregion
		#region member data
		/// <summary>
		/// Holds only the wrapper returned by the latest Font read.
		/// </summary>
		private FontStyle _fontStyle;
		#endregion
	}
}
