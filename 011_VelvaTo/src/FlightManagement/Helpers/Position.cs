namespace VelvaTo.FlightManagement.Helpers;

/// <summary>
/// A geographic position (degrees, altitude in metres) with the attitude in degrees. MathExtended
/// also uses it as a 3-D vector in Latitude/Longitude/Altitude.
/// </summary>
public class Position
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double Altitude { get; set; }

    public double Pitch { get; set; }

    public double Roll { get; set; }

    public double Yaw { get; set; }
}
