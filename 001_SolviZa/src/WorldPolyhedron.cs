using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	/// <summary>
	/// Solid built by extruding a base outline; adds only the top-to-base ratio on top of the
	/// volume properties.
	/// </summary>
	public unsafe class WorldPolyhedron : WorldVolume
	{
		//! Constructors
		//!***********************************************************************
		
		//! The constructor is protected to prevent its
		//! instantiation from a CLI compliant space
		protected WorldPolyhedron() : base() { } 
		//!***********************************************************************
		//! Class Attributes

		public double TopRatio
		{
				get 
				{
					return (double)(Module1.fzv ((InterMAPhics.WorldPolyhedron*)getNativeObject ()));
				}
				set 
				{
					Module1.fzu ((InterMAPhics.WorldPolyhedron*)getNativeObject (), (double)value);
				}
		} // End of TopRatio

		
	
		/// <summary>
		/// Narrows the native pointer to the polyhedron type for the calls above.
		/// </summary>
		public new unsafe InterMAPhics.WorldPolyhedron* getNativeObject ()
		{
			return (InterMAPhics.WorldPolyhedron*)base.getNativeObject();
		}
	}
}
