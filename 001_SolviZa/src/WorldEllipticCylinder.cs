/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldEllipticCylinder.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldEllipticCylinder : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldEllipticCylinder* getNativeObject ()
		{
			return (InterMAPhics.WorldEllipticCylinder*)base.getNativeObject();
		}
	}
}
