/*
 * Adds a write-only alpha-color switch to the base map and forwards it to the native elevation map
 * behind the base pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class ElevationMap : Map
	{
		public bool UseAlphaColorValues
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					getNativeObject()->UseAlphaColorValues(value);
				}
				GC.KeepAlive(this);
			}
		}

		unsafe public InterMAPhics.ElevationMap* getNativeObject()
        {
			return (InterMAPhics.ElevationMap*)base.getNativeObject();
		}
	}
}
