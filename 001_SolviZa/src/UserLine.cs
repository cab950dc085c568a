using System;
using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Implementation of user line styles (line styles which specify a description for a line spanning from
	/// 0.0 to 1.0, normalized)
	/// </summary>
	public partial class UserLine : LineStyle
	{
		/// <summary>
		/// Special constructor for internal use only.  Create a line style from the native type
		/// </summary>
		/// <param name="userLineNative">Native user line to use as line style</param>
		unsafe internal UserLine(InterMAPhics.UserLine* userLineNative)
			: base(LineStyleType.User)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(userLineNative);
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
		unsafe public static bool operator ==(UserLine first, UserLine second)
		{
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Pointer identity: user lines with identical entries but different native objects are
			// unequal.
			return (first.getNativeObject() == second.getNativeObject());
		}

		unsafe public static bool operator !=(UserLine first, UserLine second)
		{
			// Kept as the exact inverse of == by repeating its null handling.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return true;
			}
			if ((object)first == null && (object)second == null)
			{
				return false;
			}
			return (first.getNativeObject() != second.getNativeObject());
		}

		unsafe public int NumberOfEntries
		{
			get
			{
				// The count comes from the native object and is read fresh on every call.
				int retVal = getNumberEntries(getNativeObject());
				GC.KeepAlive(this);
				return retVal;
			}
		}

		unsafe new public InterMAPhics.UserLine* getNativeObject()
		{
			return (InterMAPhics.UserLine*)base.getNativeObject();
		}
		#region External methods
		#endregion
	}
}
