using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Implementation of elevation/z-based fill style objects
	/// </summary>
	public partial class ElevationFill : FillStyle
	{
		

		/// <summary>
		/// Special constructor for internal use only.  Create a fill style from the native type
		/// </summary>
		/// <param name="ElevationFillNative">Native object to use as fill style</param>
		unsafe internal ElevationFill(InterMAPhics.ElevationFill* ElevationFillNative)
			: base(FillStyleType.Elevation)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(ElevationFillNative);
				success = true;
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}
		#region External methods
		

		/// <summary>
		/// A null and a non-null fill are unequal, and two nulls are equal; otherwise the native
		/// engine decides.
		/// </summary>
		unsafe public static bool operator ==(ElevationFill first, ElevationFill second)
		{
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;


			
			// The comparison is done on native content, not on wrapper identity.
			return nat_areEqual(first.getNativeObject(), second.getNativeObject());
			
		}

		public static bool operator !=(ElevationFill first, ElevationFill second)
		{
			return !(first == second);
		}
		unsafe new public InterMAPhics.ElevationFill* getNativeObject()
		{
			return (InterMAPhics.ElevationFill*)base.getNativeObject();
		}

		#endregion

		
	}
}
