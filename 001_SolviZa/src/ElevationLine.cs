using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Implementation of elevation/z-based line style objects
	/// </summary>
	public partial class ElevationLine : LineStyle
	{
		/// <summary>
		/// Special constructor for internal use only.  Create a line style from the native type
		/// </summary>
		/// <param name="ElevationLineNative">Native object to use as line style</param>
		unsafe internal ElevationLine(InterMAPhics.ElevationLine* ElevationLineNative)
			: base(LineStyleType.Elevation)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(ElevationLineNative);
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
		unsafe public static bool operator ==(ElevationLine first, ElevationLine second)
		{
			// Null handling matches the other styles: two nulls are equal, and one null is
			// unequal.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;
			// The native engine decides equality of the line content.
			return nat_areEqual(first.getNativeObject(), second.getNativeObject()); 
		}

		public static bool operator !=(ElevationLine first, ElevationLine second)
		{
			return !(first == second);
		}
		unsafe new public InterMAPhics.ElevationLine* getNativeObject()
		{
			return (InterMAPhics.ElevationLine*)base.getNativeObject();
		}
	}
}
