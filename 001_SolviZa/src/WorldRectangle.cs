/*
 * Adds only a getNativeObject that recasts the WorldArea base pointer to
 * InterMAPhics.WorldRectangle.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldRectangle : WorldArea
	{
	
		public new unsafe InterMAPhics.WorldRectangle* getNativeObject ()
		{
			return (InterMAPhics.WorldRectangle*)base.getNativeObject();
		}
	}
}
