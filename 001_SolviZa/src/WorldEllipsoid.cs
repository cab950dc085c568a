/*
 * Adds only a getNativeObject that recasts the WorldVolume base pointer to
 * InterMAPhics.WorldEllipsoid.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldEllipsoid : WorldVolume
	{
	
		public new unsafe InterMAPhics.WorldEllipsoid* getNativeObject ()
		{
			return (InterMAPhics.WorldEllipsoid*)base.getNativeObject();
		}
	}
}
