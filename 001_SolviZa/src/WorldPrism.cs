/*
 * Adds only a getNativeObject that recasts the WorldPolyhedron base pointer to
 * InterMAPhics.WorldPrism.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldPrism : WorldPolyhedron
	{
	
		public new unsafe InterMAPhics.WorldPrism* getNativeObject ()
		{
			return (InterMAPhics.WorldPrism*)base.getNativeObject();
		}
	}
}
