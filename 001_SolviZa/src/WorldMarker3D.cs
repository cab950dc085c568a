/*
 * Gives the same symbol and size access as the 2D marker, against the native 3D marker. Here the
 * size getter returns the native value unchanged, including uint.MaxValue.
 */
using System;

namespace SolviZa
{
	public class WorldMarker3D : WorldPrimitive3D
	{
		private Symbol _symbol;

		public Symbol MarkerSymbol
		{
			set
			{
				unsafe
				{
					// Null is ignored, so the current symbol is kept.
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
					InterMAPhics.Symbol* symbolNative 
						= getNativeObject()->GetMarkerSymbol();
					// A null native pointer clears the cached field, and the getter returns null.
					if (symbolNative != null)
						_symbol = Symbol.getSymbol(symbolNative);
					else
						_symbol = null;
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
				uint symbolSize;
				unsafe
				{
					symbolSize = getNativeObject()->GetSymbolSize();
				}
				GC.KeepAlive(this);
				return symbolSize;
			}
		}

		unsafe public InterMAPhics.WorldMarker3D* getNativeObject()
        {
            return (InterMAPhics.WorldMarker3D*)base.getNativeObject();
        }
	}
}
