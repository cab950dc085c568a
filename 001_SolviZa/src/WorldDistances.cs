/*
 * Unit views over WorldDistance. Each class stores meters in the shared _meterValue field and
 * converts by a fixed meters-per-unit factor on each get and set.
 */
namespace SolviZa {
	public class Mile : WorldDistance	{
		public double MileValue
		{
			get
			{
				// For example, 1609.344 m reads as 1 mile.
				return _meterValue / metersPerMile;
			}
			set
			{
				_meterValue = metersPerMile * value;
			}
		}

		protected static double metersPerMile = 1609.344;
	}

	public class NauticalMile : WorldDistance
	{
		public double NauticalMileValue
		{
			get
			{
				// For example, 3704 m reads as 2 nautical miles.
				return _meterValue / metersPerNauticalMile;
			}
			set {
				_meterValue = metersPerNauticalMile * value;
			}
		}

		protected static double metersPerNauticalMile = 1852.0;
	}

	public class Foot : WorldDistance
	{
		public double FootValue
		{
			get
			{
				return _meterValue / metersPerFoot;
			}
			set {
				_meterValue = metersPerFoot * value;
			}
		}

		protected static double metersPerFoot = .3048;
	}

	public class Kilometer : WorldDistance
	{
		public Kilometer()
		{
		}

		public Kilometer(double kilometerValue)
		{
			// This goes through the property setter, so new Kilometer(2.5) stores 2500 m.
			KilometerValue = kilometerValue;
		}

		public double KilometerValue
		{
			get
			{
				return _meterValue / metersPerKilometer;
			}
			set {
				_meterValue = metersPerKilometer * value;
			}
		}

		protected static double metersPerKilometer = 1000;
	}
} // SolviZa
