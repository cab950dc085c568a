/*
 * Adds only a getNativeObject that recasts the WorldArea base pointer to InterMAPhics.WorldCircle.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldCircle : WorldArea
	{
	
		public new unsafe InterMAPhics.WorldCircle* getNativeObject ()
		{
			return (InterMAPhics.WorldCircle*)base.getNativeObject();
		}
	}
}
