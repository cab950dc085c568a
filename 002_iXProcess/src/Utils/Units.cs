namespace iXProcess.Utils
{
    /// <summary>Distance unit shown in the user interface.</summary>
    public enum DistanceUnit
    {
        Meter,
        Centimeter,
        Km,
        Inch,
        Foot,
        Mile,
        NauticalMile,
    }

    /// <summary>Speed unit shown in the user interface.</summary>
    public enum SpeedUnit
    {
        MeterPerSecond,
        KmPerHour,
        Knots,
        MilesPerHour,
    }
}
