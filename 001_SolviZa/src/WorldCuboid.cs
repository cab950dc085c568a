/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldCuboid.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldCuboid : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldCuboid* getNativeObject ()
		{
			return (InterMAPhics.WorldCuboid*)base.getNativeObject();
		}
	}
}
