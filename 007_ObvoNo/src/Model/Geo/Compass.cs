using System;
namespace ObvoNo.Model.Geo;


public static class Compass
{
    // Method to calculate the angle of a line relative to North (Y+) with origin at North
    public static double GetAngleDegrees(Point2D p1, Point2D p2)
    {
        // Calculate the differences in x and y
        double deltaX = p2.X - p1.X;
        // With the Y component negated, this treats Y as growing downward, as on a screen. Going
        // from (0,0) to (0,-1) gives 0, and going to (1,0) gives 90.
        double deltaY = p2.Y - p1.Y;

        // Use Math.Atan2 to compute the angle in radians
        // Math.Atan2 gives the angle from the positive X-axis, so we adjust for North (Y+)
        double angleRadians = Math.Atan2(deltaX, -deltaY); // -deltaY flips Y for North as 0°

        // Convert the angle from radians to degrees
        double angleDegrees = angleRadians * (180.0 / Math.PI);

        // Normalize the angle to be between 0 and 360
        return (angleDegrees + 360) % 360;         
    }
    
    /// <summary>
    /// Unlike GetAngleDegrees, this treats Y as growing upward: (0,0) to (0,1) is North and (0,0)
    /// to (1,0) is East.
    /// </summary>
    public static Bearing BearingFromAngle(Point2D a, Point2D b)
    {
        double dx = b.X - a.X;
        double dy = b.Y - a.Y;

        // Two equal points give no direction, so None is returned instead of the Atan2 result for
        // a zero vector.
        if (dx == 0 && dy == 0)
            return Bearing.None;

        double angle = Math.Atan2(dx,dy); // in radians
        if (angle < 0)
            angle += 2 * Math.PI; // normalize to 0-2π

        // Convert angle to degrees and compute the bearing index
        // Since bearings are 22.5 degrees apart, divide by 22.5
        return (Bearing)((int)((angle * 180 / Math.PI + 11.25) / 22.5) % 16 + 1);
    }
}
