/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldChordArc3D.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldChordArc3D : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldChordArc3D* getNativeObject ()
		{
			return (InterMAPhics.WorldChordArc3D*)base.getNativeObject();
		}
	}
}
