using System;

namespace SolviZa
{
	public partial class BasicFont : FontStyle
	{
		

		/// <summary>
		/// Enumerated values of the possible basic font styles
		/// </summary>
		public enum BasicFontStyle
		{
			Normal,
			Bold,
			Italic,
			BoldItalic
		}
		/// <summary>
		/// Equal when both are null or when their styles match; font names are not compared, so two
		/// fonts with different names but the same style compare equal.
		/// </summary>
		/// <summary>
		/// A normal font of the given face name.
		/// </summary>
		public unsafe BasicFont(string fontName)
			: base(FontType.Basic)
		{
			InterMAPhics.BasicFont* native = (InterMAPhics.BasicFont*)InterMAPhics.Native.Create();
			InterMAPhics.Native.Set(native, "FontName", fontName);
			setNativeObject(native);
		}

		unsafe internal BasicFont(InterMAPhics.BasicFont* basicFontNative)
			: base(FontType.Basic)
		{
			setNativeObject(basicFontNative);
		}

		public static bool operator ==(BasicFont first, BasicFont second)
		{
			bool retVal = false;

			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;

			if (first._basicFontStyle == second._basicFontStyle)
				return true;

			return retVal;
		}

		public static bool operator !=(BasicFont first, BasicFont second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Gets the font name
		/// </summary>
		unsafe public string FontName
		{
			get
			{
				// The native string is copied into a managed string before the object may be
				// collected.
				string str = new string(getFontName(getNativeObject()));
				// Keeps this wrapper, and therefore its native object, alive until the native call
				// has returned.
				GC.KeepAlive(this);
				return str;
			}
		}

		/// <summary>
		/// Gets the font style
		/// </summary>
		public BasicFont.BasicFontStyle Style
		{
			get
			{
				return _basicFontStyle;
			}
		}

		internal BasicFontStyle _basicFontStyle;

		#region External methods
		
		unsafe new public InterMAPhics.BasicFont* getNativeObject()
		{
			return (InterMAPhics.BasicFont*)base.getNativeObject();
		}
		#endregion
	}
}
