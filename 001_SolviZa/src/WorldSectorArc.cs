/*
 * Adds only a getNativeObject that recasts the WorldArea base pointer to
 * InterMAPhics.WorldSectorArc.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldSectorArc : WorldArea
	{
	
		public new unsafe InterMAPhics.WorldSectorArc* getNativeObject ()
		{
			return (InterMAPhics.WorldSectorArc*)base.getNativeObject();
		}
	}
}
