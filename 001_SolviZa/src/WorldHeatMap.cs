/*
 * Forwards the intensity multiplier and the search-distance flag to the native heat map through
 * Module1 calls, keeping no values in this object. Its typed pointer getter is internal, so only
 * this assembly can reach the raw pointer.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldHeatMap : WorldPrimitive
	{
		public void setIntensityMultiplier (float multiplier)
		{
			Module1.fvl ((InterMAPhics.WorldHeatMap*)getNativeObject (),multiplier);
		} // End of setIntensityMultiplier
		public float getIntensityMultiplier ()
		{
			return (float)(Module1.fvm ((InterMAPhics.WorldHeatMap*)getNativeObject ()));
		} // End of getIntensityMultiplier
		public bool isScreenSearchDistance ()
		{
			return (bool)(Module1.fvq ((InterMAPhics.WorldHeatMap*)getNativeObject ()));
		} // End of isScreenSearchDistance

		internal new unsafe InterMAPhics.WorldHeatMap* getNativeObject ()
		{
			return (InterMAPhics.WorldHeatMap*)base.getNativeObject();
		}
	}
}
