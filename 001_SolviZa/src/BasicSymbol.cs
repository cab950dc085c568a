using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Implementation of basic/vanilla symbols
	/// </summary>
	public partial class BasicSymbol : Symbol
	{

		#region Types
		/// <summary>
		/// Pattern types of symbols currently supported with basic symbols
		/// </summary>
		public enum BasicSymbolType
		{ 
			None = 0,
			Dot
			}

		#endregion

		/// <summary>
		/// Creates a symbol style object from the native object using the parameter given.
		/// This constructor is only used from within this project.
		/// </summary>
		/// <param name="basicSymbolNative">Native object to use as symbol style</param>
		unsafe internal BasicSymbol(InterMAPhics.BasicSymbol* basicSymbolNative)
			: base(SymbolType.Basic)
		{
			
			// Assigned but never read; cleanup relies only on the catch block.
			bool success = false;
			try
			{
				// Attached before the type is read so that a throw from the native call can still
				// be disposed.
				setNativeObject(basicSymbolNative);
				switch (nat_getSymbolType(basicSymbolNative))
				{
					case InterMAPhics.BasicSymbol.BasicSymbolType.BasicSymbolDot:
						_basicSymbolType = BasicSymbolType.Dot;
						success = true;
						break;
					// Any native type other than Dot is treated as None.
					default:
						_basicSymbolType = BasicSymbolType.None;
						success = true;
						break;
				}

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
		unsafe public static bool operator ==(BasicSymbol first, BasicSymbol second)
		{
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Equality is decided by the native engine, not by the managed _basicSymbolType.
			return nat_areEqual(first.getNativeObject(), second.getNativeObject());
		}

		public static bool operator !=(BasicSymbol first, BasicSymbol second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Gets the symbol type
		/// </summary>
		public BasicSymbolType StyleType
		{
			get
			{
				return _basicSymbolType;
			}
		}

		unsafe new public InterMAPhics.BasicSymbol* getNativeObject()
		{
			return (InterMAPhics.BasicSymbol*)base.getNativeObject();
		}

		#region External methods
		#endregion
		#region member data
		internal BasicSymbolType _basicSymbolType;
		#endregion
	}
}
