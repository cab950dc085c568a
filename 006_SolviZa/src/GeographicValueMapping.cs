/*
 * A mutable band pairing a minimum and maximum WorldDistance with a boolean outcome.
 * GeographicRangeFilter tests distances strictly between the two bounds. Setting Minimum, Maximum
 * or Value on a band already in a filter's list does not trigger that filter's checkRange.
 */
using System.Runtime.InteropServices;




namespace SolviZa
{
	public class GeographicValueMapping
	{
		
		public GeographicValueMapping(WorldDistance min, WorldDistance max, [MarshalAs(UnmanagedType.U1)] bool val)
		{
			this._Maximum = max;
			this._Minimum = min;
			this._Value = val;
		}

		
		public GeographicValueMapping()
		{
			this._Maximum = new Meter();
			this._Minimum = new Meter();
			this._Value = false;
		}

		
		public WorldDistance Maximum
		{
			get
			{
				return this._Maximum;
			}
			set
			{
				this._Maximum = value;
			}
		}

		
		public WorldDistance Minimum
		{
			get
			{
				return this._Minimum;
			}
			set
			{
				this._Minimum = value;
			}
		}

		
		public bool Value
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._Value;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this._Value = value;
			}
		}

		
		private WorldDistance _Maximum;

		
		private WorldDistance _Minimum;

		
		private bool _Value;
	}
}
