using System;

namespace SolviZa
{
	/// <summary>
	/// Base class representing the common interface of symbol styles
	/// </summary>
	public partial class Symbol : BaseObject
	{
		#region Types
		/// <summary>
		/// Enumerated values of the possible symbol styles
		/// </summary>
		public enum SymbolType
		{
			Basic,
			Glyph,
			File,
			SymbolScreenGroup
		}

		/// <summary>
		/// The horizontal alignment values.
		/// </summary>
		public enum HorizontalAlignment
		{
			Left,
			Center,
			Right
		}
		/// <summary>
		/// The vertical alignment values.
		/// </summary>
		public enum VerticalAlignment
		{
			Top,
			Middle,
			Bottom
		}
		
		#endregion

		
		/// <summary>
		/// Equality operator.
		/// </summary>
		/// <param name="first">First item to compare.</param>
		/// <param name="second">Second value to compare.</param>
		/// <returns>True if the values are the same; false otherwise.</returns>
		unsafe public static bool operator ==(Symbol first, Symbol second)
		{
			// A null and a non-null symbol are unequal, and two nulls are equal.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;


			// A symbol screen group never compares equal to anything, not even to itself; every
			// other pair is compared by the native engine.
			if (first._symbolType != SymbolType.SymbolScreenGroup && second._symbolType != SymbolType.SymbolScreenGroup)
			{
				return nat_areEqual(first.getNativeObject(), second.getNativeObject());
			}
			return false;
		}

		public static bool operator !=(Symbol first, Symbol second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Gets the symbol type
		/// </summary>
		public Symbol.SymbolType StyleType
		{
			get
			{
				return _symbolType;
			}
		}
		/// <summary>
		/// Gets or sets the horizontal alignment.
		/// </summary>
		unsafe public Symbol.HorizontalAlignment HAlignment
		{
			get
			{
				// The cast further down assumes the managed and native alignment enums share the
				// same numeric values.
				InterMAPhics.Symbol.HorizontalAlignment retVal = nat_getHAlignment(getNativeObject());
				GC.KeepAlive(this);
				return (Symbol.HorizontalAlignment)retVal;
			}
			set
			{
				// Passed straight to the native object without a range check, so values outside
				// the enum reach the native object unchanged.
				nat_setHAlignment(getNativeObject(), (InterMAPhics.Symbol.HorizontalAlignment)value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment.
		/// </summary>
		unsafe public Symbol.VerticalAlignment VAlignment
		{
			get
			{
				InterMAPhics.Symbol.VerticalAlignment retVal = nat_getVAlignment(getNativeObject());
				GC.KeepAlive(this);
				return (Symbol.VerticalAlignment)retVal;
			}
			set
			{
				// Like HAlignment, this casts directly and depends on the numbering of both enums
				// matching.
				nat_setVAlignment(getNativeObject(), (InterMAPhics.Symbol.VerticalAlignment)value);
				GC.KeepAlive(this);
			}
		}
		


		protected Symbol(Symbol.SymbolType type)
			: base()
		{
			// On failure the object is disposed before the exception is rethrown, so no partly
			// built wrapper remains.
			try
			{
				_symbolType = type;
			}
			catch
			{
				Dispose(true);
				throw;
			}
			
		}

		unsafe new public InterMAPhics.Symbol* getNativeObject()
		{
			return (InterMAPhics.Symbol*)base.getNativeObject();
		}
		#region External methods
		
		
		#endregion

		internal SymbolType _symbolType;
	}
}
