/*
 * Adds only a getNativeObject that recasts the WorldVolume base pointer to
 * InterMAPhics.WorldEllipsoidSector.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldEllipsoidSector : WorldVolume
	{
	
		public new unsafe InterMAPhics.WorldEllipsoidSector* getNativeObject ()
		{
			return (InterMAPhics.WorldEllipsoidSector*)base.getNativeObject();
		}
	}
}
