/*
 * Exposes a 2D world marker's symbol and symbol size through the native marker. The symbol getter
 * rebuilds the managed Symbol from the native pointer each time it is read.
 */
using System;

namespace SolviZa
{
	public class WorldMarker : WorldPrimitive
	{
		private Symbol _symbol;

		public Symbol MarkerSymbol
		{
			set
			{
				unsafe
				{
					// Null is ignored, so the previous symbol stays set on both the managed and
					// native sides.
					if (value != null)
					{
					    _symbol = value;
					    getNativeObject()->SetMarkerSymbol(value.getNativeObject());
					}
				}
				GC.KeepAlive(this);
			}
			get
			{
				unsafe
				{
					InterMAPhics.Symbol* P = getNativeObject()->GetMarkerSymbol();
					if (P != null)
					{
						_symbol = Symbol.getSymbol(P);
					}
					else
					{
						_symbol = null;
					}
				}
				return _symbol;
			}
		}

		public uint SymbolSize
		{
			set
			{
				unsafe
				{
					getNativeObject()->SetSymbolSize(value);
				}
				GC.KeepAlive(this);
			}
			get
			{
				unsafe
				{
					// A native size equal to uint.MaxValue is handled apart. If no marker symbol
					// is set, the getter returns 0; otherwise it returns a second reading of the
					// native size.
					if (getNativeObject()->GetSymbolSize() != uint.MaxValue)
					{
						uint symbolSize = getNativeObject()->GetSymbolSize();
						GC.KeepAlive(this);
						return symbolSize;
					}
					else if (getNativeObject()->GetMarkerSymbol() != null)
					{
						uint symbolSize = getNativeObject()->GetSymbolSize();
						GC.KeepAlive(this);
						return symbolSize;
					}
				}
				GC.KeepAlive(this);
				return 0;
			}
		}

		unsafe public InterMAPhics.WorldMarker* getNativeObject()
        {
			return (InterMAPhics.WorldMarker*)base.getNativeObject();
		}
	}
}
