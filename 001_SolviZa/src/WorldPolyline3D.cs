/*
 * Adds only a getNativeObject that recasts the WorldLine3D base pointer to
 * InterMAPhics.WorldPolyline3D.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldPolyline3D : WorldLine3D
	{
	
		public new unsafe InterMAPhics.WorldPolyline3D* getNativeObject ()
		{
			return (InterMAPhics.WorldPolyline3D*)base.getNativeObject();
		}
	}
}
