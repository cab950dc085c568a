/*
 * Gives Symbol and its subclasses static helpers that read and write engine values of a native
 * object by name through InterMAPhics.Native, plus getSymbol, which maps a native symbol pointer
 * back to its managed wrapper. Each nat_areEqual helper compares pointer addresses only, so two
 * distinct native objects with identical settings count as different.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	/// <summary>
	/// The native calls of Symbol and the wrapper lookup for a native symbol.
	/// </summary>
	public partial class Symbol
	{
		/// <summary>
		/// The wrapper of a native symbol: the one already attached to it, else a new basic symbol.
		/// </summary>
		internal static unsafe Symbol getSymbol(InterMAPhics.Symbol* native)
		{
			// A null native pointer has no wrapper, so null is returned before any peer lookup is
			// made.
			if (native == null)
				return null;
			// The internal peer reference, when set, holds a GCHandle stored as a pointer;
			// GCHandle.FromIntPtr turns it back, and the type test accepts the target only if it
			// is a Symbol.
			void* peer = InterMAPhics.Object.getPeerReference((InterMAPhics.Object*)native, InterMAPhics.Object.PeerReference.PeerRefInternal);
			if (peer != null && GCHandle.FromIntPtr((IntPtr)peer).Target is Symbol symbol)
				return symbol;
			// Without a usable peer, the pointer is wrapped in a new BasicSymbol; the cast does
			// not check what kind of symbol the native object is.
			return new BasicSymbol((InterMAPhics.BasicSymbol*)native);
		}

		/// <summary>Two native symbols are equal when they are the same object.</summary>
		private static unsafe bool nat_areEqual(void* first, void* second)
		{
			return first == second;
		}

		/// <summary>
		/// Horizontal alignment is read and written under the key HAlignment, and the vertical pair
		/// below uses VAlignment, so each getter and setter pair shares one key.
		/// </summary>
		private static unsafe InterMAPhics.Symbol.HorizontalAlignment nat_getHAlignment(InterMAPhics.Symbol* symbol)
		{
			return InterMAPhics.Native.Get<InterMAPhics.Symbol.HorizontalAlignment>(symbol, "HAlignment");
		}

		private static unsafe void nat_setHAlignment(InterMAPhics.Symbol* symbol, InterMAPhics.Symbol.HorizontalAlignment alignment)
		{
			InterMAPhics.Native.Set(symbol, "HAlignment", alignment);
		}

		private static unsafe InterMAPhics.Symbol.VerticalAlignment nat_getVAlignment(InterMAPhics.Symbol* symbol)
		{
			return InterMAPhics.Native.Get<InterMAPhics.Symbol.VerticalAlignment>(symbol, "VAlignment");
		}

		private static unsafe void nat_setVAlignment(InterMAPhics.Symbol* symbol, InterMAPhics.Symbol.VerticalAlignment alignment)
		{
			InterMAPhics.Native.Set(symbol, "VAlignment", alignment);
		}
	}

	public partial class BasicSymbol
	{
		private static unsafe InterMAPhics.BasicSymbol.BasicSymbolType nat_getSymbolType(InterMAPhics.BasicSymbol* symbol)
		{
			return InterMAPhics.Native.Get<InterMAPhics.BasicSymbol.BasicSymbolType>(symbol, "SymbolType");
		}

		private static unsafe bool nat_areEqual(void* first, void* second)
		{
			return first == second;
		}
	}

	public partial class BasicLine
	{
		/// <summary>
		/// The line type is only read here; cap and join styles below have both a getter and a
		/// setter, under the keys CapStyle and JoinStyle.
		/// </summary>
		private static unsafe InterMAPhics.BasicLine.BasicLineType nat_getLineType(InterMAPhics.BasicLine* line)
		{
			return InterMAPhics.Native.Get<InterMAPhics.BasicLine.BasicLineType>(line, "LineType");
		}

		private static unsafe InterMAPhics.LineStyle.CapStyleType nat_getCapStyle(InterMAPhics.BasicLine* line)
		{
			return InterMAPhics.Native.Get<InterMAPhics.LineStyle.CapStyleType>(line, "CapStyle");
		}

		private static unsafe void nat_setCapStyle(InterMAPhics.BasicLine* line, InterMAPhics.LineStyle.CapStyleType cap)
		{
			InterMAPhics.Native.Set(line, "CapStyle", cap);
		}

		private static unsafe InterMAPhics.LineStyle.JoinStyleType nat_getJoinStyle(InterMAPhics.BasicLine* line)
		{
			return InterMAPhics.Native.Get<InterMAPhics.LineStyle.JoinStyleType>(line, "JoinStyle");
		}

		private static unsafe void nat_setJoinStyle(InterMAPhics.BasicLine* line, InterMAPhics.LineStyle.JoinStyleType join)
		{
			InterMAPhics.Native.Set(line, "JoinStyle", join);
		}
	}

	public partial class ElevationFill
	{
		private static unsafe bool nat_areEqual(void* first, void* second)
		{
			return first == second;
		}
	}

	public partial class ElevationLine
	{
		private static unsafe bool nat_areEqual(void* first, void* second)
		{
			return first == second;
		}
	}

	public partial class BasicFont
	{
		private static unsafe sbyte* getFontName(InterMAPhics.BasicFont* font)
		{
			// Cast to sbyte* so the caller can read the engine's ANSI text under FontName as
			// narrow characters.
			return (sbyte*)InterMAPhics.Native.AnsiString(font, "FontName");
		}
	}
}
