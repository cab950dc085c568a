/*
 * Wraps a native marker label. Type always reports Marker, and the symbol and symbol size are read
 * from and written to the native object through InterMAPhicsSharp.MarkerLabel. Each accessor then
 * calls GC.KeepAlive so this wrapper stays reachable until the native call has returned.
 */
using System;
using InterMAPhicsSharp;

namespace SolviZa
{
	/// <summary>
	/// Concrete implementation of Label that will display a marker.
	/// </summary>
    public class MarkerLabel : Label
    {
        /// <summary>
		/// Returns the type as LabelType.
        /// </summary>
        /// <returns>LabelType</returns>
		public override LabelType Type
		{
			get
			{
				return LabelType.Marker;
			}
		}

		public unsafe Symbol SymbolStyle
		{
			set
			{
				unsafe
				{
					InterMAPhics.Symbol* nativeSymbol = value.getNativeObject();
					// A Symbol whose native pointer is null is skipped, so the label keeps its
					// current symbol instead of receiving a null pointer.
					if (nativeSymbol != null)
		                InterMAPhicsSharp.MarkerLabel.imMarkerLabelSetSymbolStyle((InterMAPhics.MarkerLabel*)base.getNativeObject(), nativeSymbol);
					GC.KeepAlive(this);
				}
			}
			get
			{
				unsafe
				{
					InterMAPhics.Symbol* s = InterMAPhicsSharp.MarkerLabel.imMarkerLabelGetSymbolStyle((InterMAPhics.MarkerLabel*)base.getNativeObject());
					Symbol newS;
					// A null native symbol becomes a null Symbol; otherwise Symbol.getSymbol
					// builds the managed wrapper from the pointer.
					if (s != null)
						newS = Symbol.getSymbol(s);
					else
						newS = null;
					GC.KeepAlive(this);
					return newS;
				}
			}
		}
		
		public unsafe int SymbolSize
		{
			get
			{
				int size = InterMAPhicsSharp.MarkerLabel.imMarkerLabelGetSymbolSize((InterMAPhics.MarkerLabel*)base.getNativeObject());
				GC.KeepAlive(this);
				return size;
			}
			set
			{
				InterMAPhicsSharp.MarkerLabel.imMarkerLabelSetSymbolSize((InterMAPhics.MarkerLabel*)base.getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		
		internal unsafe InterMAPhics.MarkerLabel *getNativeObject()
		{
			return (InterMAPhics.MarkerLabel *)base.getNativeObject();
		}
	}
}
