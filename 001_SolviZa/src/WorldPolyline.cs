/*
 * Adds only a getNativeObject that recasts the WorldLine base pointer to
 * InterMAPhics.WorldPolyline.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldPolyline : WorldLine
	{
	
		public new unsafe InterMAPhics.WorldPolyline* getNativeObject ()
		{
			return (InterMAPhics.WorldPolyline*)base.getNativeObject();
		}
	}
}
