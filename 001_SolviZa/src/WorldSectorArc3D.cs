/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldSectorArc3D.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldSectorArc3D : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldSectorArc3D* getNativeObject ()
		{
			return (InterMAPhics.WorldSectorArc3D*)base.getNativeObject();
		}
	}
}
