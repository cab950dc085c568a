/*
 * Unit views over Speed and WorldDistance. Each class keeps the value in the base
 * meters-per-second or meters field and converts it through its own static factor on every get and
 * set. Hour-based units also scale by 3600 seconds.
 */
namespace SolviZa
{
	public class FeetPerSecond : Speed
	{
		public double FeetPerSecondValue
		{
			get {
				// For example, 1 m/s reads as about 3.2808 ft/s.
				return _metersPerSecondValue / metersPerFoot;
			}
			set
			{
				_metersPerSecondValue = metersPerFoot * value;
			}
		}

		internal static double metersPerFoot = .3048;
	}

	public class KilometersPerHour : Speed
	{
		public KilometersPerHour()
		{
		}

		public double KilometersPerHourValue
		{
			get {
				// For example, 10 m/s × 3600 = 36000 m per hour, and / 1000 gives 36 km/h. Setting
				// 36 stores 1000 × (36 / 3600) = 10.
				double output = _metersPerSecondValue * secondsPerHour;
				return output / metersPerKilometer;
			}
			set
			{
				_metersPerSecondValue = metersPerKilometer * (value / secondsPerHour);
			}
		}

		internal static double metersPerKilometer = 1000;
		internal static int                    secondsPerHour  = 3600;
	}

	public class Knots : Speed
	{
		public Knots()
		{
		}

		public double KnotsValue
		{
			get {
				double output = _metersPerSecondValue * secondsPerHour;
				return output / metersPerNauticalMile;
			}
			set
			{
				// value is a double, so dividing by the int secondsPerHour is floating-point.
				// Setting 1 knot stores 1852 / 3600 ≈ 0.5144 m/s.
				_metersPerSecondValue = metersPerNauticalMile * (value / secondsPerHour);
			}
		}

		internal static  double metersPerNauticalMile = 1852.0;
		internal static int                    secondsPerHour      = 3600;
	}

	public class MilesPerHour : Speed
	{
		public MilesPerHour()
		{
		}

		public double MilesPerHourValue
		{
			get {
				double output = _metersPerSecondValue * secondsPerHour;
				return output / metersPerMile;
			}
			set
			{
				// For example, 60 mph stores 1609.344 × 60 / 3600 = 26.8224 m/s.
				_metersPerSecondValue = metersPerMile * (value / secondsPerHour);
			}
		}

		internal static  double metersPerMile = 1609.344;
		internal static  int                    secondsPerHour  = 3600;
	}

	/// <summary>
	/// This is a distance, not a speed: it converts the WorldDistance meter value.
	/// </summary>
	public class DataMile : WorldDistance
	{
		public double DataMileValue
		{
			get
			{
				return _meterValue / metersPerDataMile;
			}
			set
			{
				_meterValue = metersPerDataMile * value;
			}
		}

		protected static double metersPerDataMile = 1828.8000000000002;
	}

	public class DataMilesPerHour : Speed
	{
		public double DataMilesPerHourValue
		{
			get
			{
				double output = _metersPerSecondValue * secondsPerHour;
				return output / metersPerDataMile;
			}
			set
			{
				_metersPerSecondValue = metersPerDataMile * (value / secondsPerHour);
			}
		}

		internal static  double metersPerDataMile = 1828.8000000000002;
		internal static  int                    secondsPerHour    = 3600;
	}

	public class DataMilesPerSecond : Speed
	{
		public double DataMilesPerSecondValue
		{
			get
			{
				// The unit is per second, so there is no 3600 factor.
				return _metersPerSecondValue / metersPerDataMile;
			}
			set
			{
				_metersPerSecondValue = metersPerDataMile * value;
			}
		}

		internal static  double metersPerDataMile = 1828.8000000000002;
	}
} // SolviZa
