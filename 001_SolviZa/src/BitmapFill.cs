using System;
using System.Linq;

namespace SolviZa
{
	public partial class BitmapFill : FillStyle
	{
		

		/// <summary>
		/// Creates a fill style object from the native object using the parameter given.
		/// This constructor is only used from within this project.
		/// </summary>
		/// <param name="bitmapFillNative">Native object to use as fill style</param>
		unsafe internal BitmapFill(InterMAPhics.BitmapFill* bitmapFillNative)
			: base(FillStyleType.Bitmap)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				// If attaching the native object throws, the object is disposed and the exception
				// is rethrown.
				setNativeObject(bitmapFillNative);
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
		public static bool operator ==(BitmapFill first, BitmapFill second)
		{
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Two bitmap fills compare equal when their file names match exactly, using an
			// ordinal, case-sensitive comparison.
			return (first.FileName == second.FileName);
		}

		public static bool operator !=(BitmapFill first, BitmapFill second)
		{
			return !(first == second);
		}

		unsafe public string FileName
		{
			get
			{
				// The native characters are copied into a new managed string on every read.
				string str = new string(getFileName(getNativeObject()));
				GC.KeepAlive(this);
				return str;
			}
		}

		unsafe new public InterMAPhics.BitmapFill* getNativeObject()
		{
			return (InterMAPhics.BitmapFill*)base.getNativeObject();
		}

		#region External methods
		#endregion
	}
}
