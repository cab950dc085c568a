/*
 * Keeps world distances in meters in mutable objects with arithmetic and ordering operators;
 * operands must be non-null, and every operator result is a plain WorldDistance.
 */
namespace SolviZa
{
	/// <summary>
	/// Distance in the world, held in meters; the unit classes (Meter, Kilometer, Mile, ...) convert
	/// on read and write.
	/// </summary>
	public class WorldDistance
	{
		internal double _meterValue;

		public WorldDistance()
		{
		}

		public WorldDistance(double meterValue)
		{
			_meterValue = meterValue;
		}

		public double MeterValue
		{
			get
			{
				return _meterValue;
			}
			set
			{
				_meterValue = value;
			}
		}

		public static WorldDistance operator +(WorldDistance first, WorldDistance second)
		{
			return new WorldDistance(first._meterValue + second._meterValue);
		}

		public static WorldDistance operator -(WorldDistance first, WorldDistance second)
		{
			return new WorldDistance(first._meterValue - second._meterValue);
		}

		/// <summary>
		/// Scales the length, so 250 m * 4 gives 1000 m; a negative factor gives a negative
		/// distance.
		/// </summary>
		public static WorldDistance operator *(WorldDistance source, double factor)
		{
			return new WorldDistance(source._meterValue * factor);
		}

		public static bool operator <(WorldDistance first, WorldDistance second)
		{
			return first._meterValue < second._meterValue;
		}

		public static bool operator >(WorldDistance first, WorldDistance second)
		{
			return first._meterValue > second._meterValue;
		}
	}

	public class Meter : WorldDistance
	{
		public Meter()
		{
		}

		/// <summary>
		/// The value is taken as meters unchanged; new Meter(3) + new Meter(2) gives a
		/// WorldDistance of 5, not a Meter.
		/// </summary>
		public Meter(double meterValue) : base(meterValue)
		{
		}
	}
} // SolviZa
