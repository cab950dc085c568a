using System;

namespace SolviZa
{
	/// <summary>
	/// Equality of font styles: two nulls are equal; otherwise both must wrap the same native font.
	/// </summary>
	public abstract partial class FontStyle
	{
		public static unsafe bool operator ==(FontStyle first, FontStyle second)
		{
			if ((object)first == null || (object)second == null)
				return (object)first == null && (object)second == null;
			return first._fontType == second._fontType && first.getNativeObject() == second.getNativeObject();
		}
	}
}
