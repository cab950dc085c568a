using System;
using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Represents a symbol image (stored in a file).
	/// </summary>
	public partial class FileSymbol : Symbol
	{
		/// <summary>
		/// Creates a symbol style object from the native object using the parameter given.
		/// This constructor is only used from within this project.
		/// </summary>
		/// <param name="fileSymbolNative">Native object to use as symbol style</param>
		unsafe internal FileSymbol(InterMAPhics.FileSymbol* fileSymbolNative)
			: base(Symbol.SymbolType.File)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(fileSymbolNative);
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
		public static bool operator ==(FileSymbol first, FileSymbol second)
		{
			// Two nulls are equal, and a null and a non-null symbol are unequal.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Symbols loaded from the same file name compare equal even when their native objects
			// differ; the comparison is ordinal and case-sensitive.
			return (first.FileName == second.FileName);
		}

		public static bool operator !=(FileSymbol first, FileSymbol second)
		{
			return !(first == second);
		}

		/// <summary>
		/// The filename from which the symbol is loaded.
		/// </summary>
		unsafe public string FileName
		{
			get
			{
				// The name is copied from native memory on every read.
				string str = new string(getFileName(getNativeObject()));
				GC.KeepAlive(this);
				return str;
			}
		}

		unsafe new public InterMAPhics.FileSymbol* getNativeObject()
		{
			return (InterMAPhics.FileSymbol*)base.getNativeObject();
		}
		#region External methods
		#endregion
	}
}
