/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldConical.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldConical : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldConical* getNativeObject ()
		{
			return (InterMAPhics.WorldConical*)base.getNativeObject();
		}
	}
}
