using System;
using System.Collections.Generic;

namespace ObvoNo.Model.Geo;

public static class BearingCalculator
{
    /// <summary>
    /// Only eight pairs are listed, and each pair appears once, so IsOpposite checks both ways
    /// round.
    /// </summary>
    private static readonly Dictionary<Bearing, Bearing> OppositesBearingMap = new()
    {
        { Bearing.North, Bearing.South },
        { Bearing.East, Bearing.West },
        { Bearing.NorthEast, Bearing.SouthWest },
        { Bearing.NorthWest, Bearing.SouthEast },
        { Bearing.NorthNorthEast, Bearing.SouthSouthWest },
        { Bearing.NorthNorthWest, Bearing.SouthSouthEast },
        { Bearing.WestNorthWest, Bearing.EastSouthEast },
        { Bearing.EastNorthEast, Bearing.WestSouthWest },
    };
    
    /// <summary>
    /// Converts a compass angle (0 to 360 degrees) to a strongly typed Bearing enum value.
    /// Each bearing represents a 22.5° increment (360° ÷ 16).
    /// </summary>
    /// <param name="angle">The compass angle in degrees.</param>
    /// <returns>The corresponding Bearing enum value.</returns>
    public static Bearing GetBearingFromAngle(double angle)
    {
        // Normalize the angle to ensure it's within 0-360
        angle = (angle % 360 + 360) % 360;

        // Each bearing covers 22.5°, centred on its own direction: North runs from 348.75 up to
        // but not including 11.25, so it wraps across 0.
        switch (angle)
        {
            case >= 348.75 or < 11.25:
                return Bearing.North;
            case >= 11.25 and < 33.75:
                return Bearing.NorthNorthEast;
            case >= 33.75 and < 56.25:
                return Bearing.NorthEast;
            case >= 56.25 and < 78.75:
                return Bearing.EastNorthEast;
            case >= 78.75 and < 101.25:
                return Bearing.East;
            case >= 101.25 and < 123.75:
                return Bearing.EastSouthEast;
            case >= 123.75 and < 146.25:
                return Bearing.SouthEast;
            case >= 146.25 and < 168.75:
                return Bearing.SouthSouthEast;
            case >= 168.75 and < 191.25:
                return Bearing.South;
            case >= 191.25 and < 213.75:
                return Bearing.SouthSouthWest;
            case >= 213.75 and < 236.25:
                return Bearing.SouthWest;
            case >= 236.25 and < 258.75:
                return Bearing.WestSouthWest;
            case >= 258.75 and < 281.25:
                return Bearing.West;
            case >= 281.25 and < 303.75:
                return Bearing.WestNorthWest;
            case >= 303.75 and < 326.25:
                return Bearing.NorthWest;
            case >= 326.25 and < 348.75:
                return Bearing.NorthNorthWest;
            // Only reachable for NaN, because every other normalized angle falls into one of the
            // cases above.
            default:
                return Bearing.None;
        }
    }
    
    public static bool IsOpposite(Bearing val1, Bearing val2)
    {
        return OppositesBearingMap.TryGetValue(val1, out Bearing opposite) && opposite == val2 ||
               OppositesBearingMap.TryGetValue(val2, out Bearing opposite2) && opposite2 == val1;
    }
    /// <summary>
    /// Converts a bearing to its corresponding angle in degrees.
    /// Each bearing represents a 22.5-degree increment on a compass.
    /// </summary>
    /// <param name="bearing">The bearing to convert.</param>
    /// <returns>The angle in degrees corresponding to the specified bearing.</returns>
    /// <exception cref="ArgumentException">Thrown when an unsupported bearing value is provided.</exception>
    public static double ToAngle(this Bearing bearing)
    {
        // Relies on the enum numbering clockwise from North = 1 in 22.5° steps. For example, East
        // (5) gives 90.
        return bearing switch
        {
            Bearing.None    => throw new ArgumentException("Bearing.None has no associated angle.", nameof(bearing)),
            _               => ((int)bearing - 1) * 22.5
        };
    }    

    /// <summary>
    /// Converts an angle (in degrees) to its corresponding bearing.
    /// Angles range from 0 to 360 degrees.
    /// </summary>
    /// <param name="angle">The angle in degrees.</param>
    /// <returns>The corresponding <see cref="Bearing"/> for the given angle.</returns>
    public static Bearing BearingFromAngle(double angle)
    {
        // Normalize the angle to ensure it's within 0-360
        angle = (angle % 360 + 360) % 360;
        
        // Determine the bearing based on the angle
        return (Bearing)((int)((angle + 11.25) / 22.5 % 16) + 1);
    }

    /// <summary>
    /// Determines the polar opposite of a given bearing.
    /// For example, the polar opposite of North is South.
    /// Throws an exception for Bearing.None as it has no opposite.
    /// </summary>
    /// <param name="bearing">The bearing for which to find the polar opposite.</param>
    /// <returns>The polar opposite of the given bearing.</returns>
    /// <exception cref="ArgumentException">Thrown when Bearing.None is provided as the bearing value.</exception>
    public static Bearing PolarOpposite(this Bearing bearing)
    {
        return bearing switch
        {
            Bearing.None => throw new ArgumentException("Bearing.None has no opposite.", nameof(bearing)),
            _            => (Bearing)(((int)bearing + 7) % 16 + 1) // Opposite bearings
        };
    }

    /// <summary>
    /// Returns the perpendicular (90-degree rotated) bearing for the given bearing.
    /// Clockwise rotation is the default.
    /// Throws an exception for Bearing.None as it has no perpendicular.
    /// </summary>
    /// <param name="bearing">The bearing to find the perpendicular for.</param>
    /// <returns>The perpendicular bearing.</returns>
    /// <exception cref="ArgumentException">Thrown when Bearing.None is provided as the bearing value.</exception>
    public static Bearing Perpendicular(Bearing bearing)
    {
        if (bearing == Bearing.None)
            throw new ArgumentException("Bearing.None has no opposite.", nameof(bearing));
        
        // Adding 4 steps turns the bearing 90° clockwise, wrapping past 16. For example, index 14
        // becomes 2.
        int perp =  (int)bearing + 4;
        if (perp > 16)
            perp -= 16;
        return (Bearing)perp;
    }
    
    /// <summary>
    /// Determines whether the given bearing represents increasing direction was measured in degrees (0 to 360).
    /// </summary>
    /// <param name="bearing">The bearing to check.</param>
    /// <returns>
    /// True if the bearing is increasing; otherwise, false. 
    /// Bearing.None is considered to be increasing.
    /// </returns>
    public static bool IsIncreasingDirection(Bearing bearing)
    {
        if (bearing == Bearing.None)
            return true; // None is considered as increasing

        // True for bearings from North up to but not including South, that is 0 ≤ angle < 180.
        return ToAngle(bearing) < 180;
    }

    /// <summary>
    /// Rotates the bearing clockwise by the specified number of steps.
    /// </summary>
    /// <param name="bearing">The bearing to rotate.</param>
    /// <param name="steps">The number of steps to rotate.</param>
    /// <returns>The rotated bearing.</returns>
    /// <exception cref="ArgumentException">Thrown when Bearing.None is provided.</exception>
    public static Bearing Rotate(this Bearing bearing, int steps)
    {
        if (bearing == Bearing.None)
            throw new ArgumentException("Bearing.None cannot be rotated.", nameof(bearing));

        // Normalize steps to be within the range [0, 16)
        steps = (steps % 16 + 16) % 16;

        return (Bearing)(((int)bearing - 1 + steps) % 16 + 1);
    }

    public static string ToFriendlyString(this Bearing bearing)
    {
        return bearing.ToString();
    }    
}
