/*
 * Adds only a getNativeObject that recasts the WorldArea base pointer to
 * InterMAPhics.WorldEllipse.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldEllipse : WorldArea
	{
	
		public new unsafe InterMAPhics.WorldEllipse* getNativeObject ()
		{
			return (InterMAPhics.WorldEllipse*)base.getNativeObject();
		}
	}
}
