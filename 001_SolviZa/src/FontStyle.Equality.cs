using System;

namespace SolviZa
{
	/// <summary>
	/// Equality of font styles: two nulls are equal; otherwise both must wrap the same native font.
	/// </summary>
	public abstract partial class FontStyle
	{
		/// <summary>
		/// The wrapper of a native font: the one already attached to it, else a new basic font.
		/// </summary>
		internal static unsafe FontStyle getFontStyle(InterMAPhics.FontStyle* native)
		{
			if (native == null)
				return null;
			void* peer = InterMAPhics.Object.getPeerReference((InterMAPhics.Object*)native, InterMAPhics.Object.PeerReference.PeerRefInternal);
			if (peer != null && System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)peer).Target is FontStyle font)
				return font;
			return new BasicFont((InterMAPhics.BasicFont*)native);
		}

		public static unsafe bool operator ==(FontStyle first, FontStyle second)
		{
			if ((object)first == null || (object)second == null)
				return (object)first == null && (object)second == null;
			return first._fontType == second._fontType && first.getNativeObject() == second.getNativeObject();
		}
	}
}
