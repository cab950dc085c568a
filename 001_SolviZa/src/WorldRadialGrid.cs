/*
 * Wraps a native radial grid, forwarding every property to Module1 calls on the typed pointer and
 * copying per-azimuth sample bytes between managed arrays and native memory. The azimuth count and
 * the samples per azimuth are written together by one call, and so are the two sampling distances.
 * Each of those setters therefore reads its partner's current native value and passes it back
 * unchanged.
 */
using System;
using System.Runtime.InteropServices;

using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldRadialGrid : WorldSectorArc
	{
		public int Azimuths
		{
				get 		
				{
					return (int)(Module1.gal ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
				set 
				{
					// Example: with 360 azimuths and 100 samples, setting Azimuths to 180 calls
					// gak with 180 and 100, so the sample count stays the same.
					Module1.gak ((InterMAPhics.WorldRadialGrid*)getNativeObject (), value, Module1.gam ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
		} // End of Azimuths
		
		public int SamplesPerAzimuth
		{
				get 		
				{
					return (int)(Module1.gam ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
				set 
				{
					Module1.gak ((InterMAPhics.WorldRadialGrid*)getNativeObject (), Module1.gal ((InterMAPhics.WorldRadialGrid*)getNativeObject ()), value);
				}
		} // End of SamplesPerAzimuth
		
		public IndexSize SizeOfIndex
		{
				get 	
				{
					return (IndexSize)Module1.gar ((InterMAPhics.WorldRadialGrid*)getNativeObject ());
				}
				set 
				{
					// The enum is cast by number, so IntIndexes 0, ShortIndexes 1 and ByteIndexes
					// 2 must line up with the native enum's values, and the same holds for
					// Filtering.
					Module1.gaq ((InterMAPhics.WorldRadialGrid*)getNativeObject (), (InterMAPhics.WorldRadialGrid.IndexSize)value);
				}
		} // End of SizeOfIndex
		
		public byte Alpha
		{
				get 	
				{
					return (byte)(Module1.gat ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
				set 
				{
					Module1.gas ((InterMAPhics.WorldRadialGrid*)getNativeObject (), value);
				}
		} // End of Alpha
		
		public byte maxSamplingDistance
		{
				get 	
				{
					return (byte)(Module1.gav ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
				set 
				{
					// Same pairing as Azimuths: gau takes both distances, so the current average
					// is read back and passed unchanged.
					Module1.gau ((InterMAPhics.WorldRadialGrid*)getNativeObject (), value, Module1.gaw ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
		} // End of maxSamplingDistance
		
		public byte aveSamplingDistance
		{
				get 	
				{
					return (byte)(Module1.gaw ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
				}
				set 
				{
					Module1.gau ((InterMAPhics.WorldRadialGrid*)getNativeObject (), Module1.gav ((InterMAPhics.WorldRadialGrid*)getNativeObject ()), value);
				}
		} // End of aveSamplingDistance
		
		public Filtering filtering
		{
				get 	
				{
					return (Filtering)Module1.gay ((InterMAPhics.WorldRadialGrid*)getNativeObject ());
				}
				set 
				{
					Module1.gax ((InterMAPhics.WorldRadialGrid*)getNativeObject (), (InterMAPhics.WorldRadialGrid.Filtering)value);
				}
		} // End of filtering

		

public byte[] getAzimuthData (int nAzimuth)
{
	byte[] data = null;
	// Returns null when the native pointer for this azimuth is null, when gbb is zero, or when the
	// sample count is not positive. Otherwise a fresh array of gbc bytes is filled from native
	// memory.
	byte* ptrdata = Module1.gbd ((InterMAPhics.WorldRadialGrid*)getNativeObject (), nAzimuth);
	if (ptrdata != null)
	{
		ulong size;
		int samples;
		size = Module1.gbb ((InterMAPhics.WorldRadialGrid*)getNativeObject ());
		samples = Module1.gam ((InterMAPhics.WorldRadialGrid*)getNativeObject ());
		if ((size > 0) && (samples > 0))
		{
			data = new byte[(int)Module1.gbc ((InterMAPhics.WorldRadialGrid*)getNativeObject ())];
			nint b;
			b = (nint)ptrdata;
			 System.Runtime.InteropServices.Marshal.Copy (b, data, 0, (int)Module1.gbc ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
		}		
	}
	return data;
}
public bool setAzimuthData (byte[] data, int nAzimuth)
{
	if (data != null)
	{
		byte* ptrDataZone = Module1.gbd ((InterMAPhics.WorldRadialGrid*)getNativeObject (), nAzimuth);
		if (ptrDataZone != null)
		{
			if (Module1.gam ((InterMAPhics.WorldRadialGrid*)getNativeObject ()) > 0)
			{
				nint ptrDataCsharp;
				ptrDataCsharp = (nint)ptrDataZone;
				// Marshal.Copy throws if data holds fewer bytes than gbc reports, so callers must
				// pass an array of at least that length.
				System.Runtime.InteropServices.Marshal.Copy (data, 0, ptrDataCsharp, (int)Module1.gbc ((InterMAPhics.WorldRadialGrid*)getNativeObject ()));
			}	
		}
		// Runs whenever data is non-null, even if no bytes were copied because the pointer was
		// null or the sample count was zero.
		Module1.gbe ((InterMAPhics.WorldRadialGrid*)getNativeObject (), nAzimuth, false);		
	}
	return false;
}

		public bool PromoteAllAzimuths
		{
				set 
				{
					// Passes azimuth 0 together with the flag to the same gbe call that
					// setAzimuthData makes with false.
					Module1.gbe ((InterMAPhics.WorldRadialGrid*)getNativeObject (), 0, value);
				}
		} // End of PromoteAllAzimuths

	
		public new unsafe InterMAPhics.WorldRadialGrid* getNativeObject ()
		{
			return (InterMAPhics.WorldRadialGrid*)base.getNativeObject();
		}
public enum IndexSize
{
	IntIndexes,
	ShortIndexes,
	ByteIndexes
};
public enum Filtering
{
	None,
	Linear,
	Adaptive
};

	}
}
