/*
 * Converts speeds and distances between metre-based values and the units a user can pick, and
 * supplies short and long labels for those units. Each unit has its own switch case: most
 * conversions go through unit classes that take a value in one unit and read it back in another,
 * kilometres and centimetres are scaled directly, and metre values pass through unchanged. Any
 * unit without a case throws NotSupportedException, except in GetDistanceUnitFullName.
 */
using iXProcess.Project;
using SolviZa;

namespace iXProcess.Utils
{
    class StandardToUiUnitConverter
    {

        /// <summary>
        /// Each case builds a unit object from the value in the chosen unit and reads its
        /// metres-per-second property; only MeterPerSecond skips this.
        /// </summary>
        public static double GetSpeedInMeterPerSecond(double value, SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.Knots:
                    return new Knots() { KnotsValue = value }.MetersPerSecondValue;
                case SpeedUnit.KmPerHour:
                    return new KilometersPerHour() { KilometersPerHourValue = value }.MetersPerSecondValue;
                case SpeedUnit.MilesPerHour:
                    return new MilesPerHour() { MilesPerHourValue = value }.MetersPerSecondValue;
                case SpeedUnit.MeterPerSecond:
                    return value;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Converts metres per second to the given unit; the inverse of GetSpeedInMeterPerSecond.
        /// </summary>
        public static double GetSpeedInUnit(double value, SpeedUnit unit)
        {
            // The cases mirror the ones above: each object is built from metres per second and
            // read back in the chosen unit.
            switch (unit)
            {
                case SpeedUnit.Knots:
                    return new Knots() { MetersPerSecondValue = value }.KnotsValue;
                case SpeedUnit.KmPerHour:
                    return new KilometersPerHour() { MetersPerSecondValue = value }.KilometersPerHourValue;
                case SpeedUnit.MilesPerHour:
                    return new MilesPerHour() { MetersPerSecondValue = value }.MilesPerHourValue;
                case SpeedUnit.MeterPerSecond:
                    return value;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Labels for display next to a value, e.g. "120" with KmPerHour gives "120 km/h".
        /// </summary>
        public static string GetSpeedUnitText(SpeedUnit unit)
        {
            
            switch (unit)
            {
                case SpeedUnit.Knots:
                    return "kn";
                case SpeedUnit.KmPerHour:
                    return "km/h";
                case SpeedUnit.MilesPerHour:
                    return "mph";
                case SpeedUnit.MeterPerSecond:
                    return "m/s";
                default:
                    throw new System.NotSupportedException();
            }

        }

        /// <summary>
        /// Kilometres and centimetres are scaled here by powers of ten: 2.5 km gives 2500 m and 150
        /// cm gives 1.5 m. Inches go through the Inches class, so 12 in gives 0.3048 m.
        /// </summary>
        public static double GetDistanceInMeter(double value, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return new Foot() { FootValue = value }.MeterValue;
                case DistanceUnit.NauticalMile:
                    return new NauticalMile() { NauticalMileValue = value }.MeterValue;
                case DistanceUnit.Meter:
                    return value;
                case DistanceUnit.Km:
                    return value * 1000;
                case DistanceUnit.Mile:
                    return new Mile() { MileValue = value }.MeterValue;
                case DistanceUnit.Centimeter:
                    return value / 100;
                case DistanceUnit.Inch:
                    return new Inches() { InchValue = value }.MeterValue;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Converts metres to the given unit; the inverse of GetDistanceInMeter.
        /// </summary>
        public static double GetDistance(double value, DistanceUnit unit)
        {
            // Inverse scaling: 2500 m gives 2.5 km and 1.5 m gives 150 cm.
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return new Foot() { MeterValue = value }.FootValue;
                case DistanceUnit.NauticalMile:
                    return new NauticalMile() { MeterValue = value }.NauticalMileValue;
                case DistanceUnit.Meter:
                    return value;
                case DistanceUnit.Km:
                    return value / 1000;
                case DistanceUnit.Mile:
                    return new Mile() { MeterValue = value }.MileValue;
                case DistanceUnit.Centimeter:
                    return value * 100;
                case DistanceUnit.Inch:
                    return new Inches() { MeterValue = value }.InchValue;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Short symbols for every unit that the distance conversions accept; "nm" is used for
        /// nautical miles.
        /// </summary>
        public static string GetDistanceUnitText(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return "ft";
                case DistanceUnit.NauticalMile:
                    return "nm";
                case DistanceUnit.Meter:
                    return "m";
                case DistanceUnit.Km:
                    return "km";
                case DistanceUnit.Mile:
                    return "mi";
                case DistanceUnit.Inch:
                    return "in";
                case DistanceUnit.Centimeter:
                    return "cm";
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Unlike the other methods this never throws: units without a listed name, such as
        /// Centimeter and Inch, give an empty string.
        /// </summary>
        public static string GetDistanceUnitFullName(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Meter:
                    return "Meters";
                case DistanceUnit.Km:
                    return "Kilometers";
                case DistanceUnit.Foot:
                    return "Feet";
                case DistanceUnit.NauticalMile:
                    return "Nautical Miles";
                case DistanceUnit.Mile:
                    return "Miles";
                default:
                    return "";
            }
        }
    }
}
