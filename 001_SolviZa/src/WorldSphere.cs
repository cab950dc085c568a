/*
 * Adds only a getNativeObject that recasts the WorldVolume base pointer to
 * InterMAPhics.WorldSphere.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldSphere : WorldVolume
	{
	
		public new unsafe InterMAPhics.WorldSphere* getNativeObject ()
		{
			return (InterMAPhics.WorldSphere*)base.getNativeObject();
		}
	}
}
