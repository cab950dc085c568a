/*
 * Describes one planned capture point: its place in a line, its minimum, maximum and target ground
 * sample distance in centimetres, the distance to the next capture, and its position. Every
 * numeric field starts at -1, which IsValid treats as unset. IsValid reports the first required
 * value that is still missing. JSON reading and writing go through a custom converter.
 */
namespace VelvaTo.FlightManagement.Helpers;

using System.Text.Json.Serialization;
using JsonConverters;

[JsonConverter(typeof(PlanCaptureJsonConverter))]
public class PlanCapture
{
    /// <summary>
    /// NumberInLine
    /// </summary>
    public int NumberInLine { get; set; } = -1;

    /// <summary>
    /// LineNumber
    /// </summary>
    public int LineNumber { get; set; } = -1;

    /// <summary>
    /// MinGSD
    /// </summary>
    public double MinGSDCm { get; set; } = -1;

    /// <summary>
    /// MaxGSD
    /// </summary>
    public double MaxGSDCm { get; set; } = -1;

    /// <summary>
    /// TargetGSD
    /// </summary>
    public double TargetGSDCm { get; set; } = -1;

    /// <summary>
    /// DistanceToNextMeters
    /// </summary>
    public double DistanceToNextMeters { get; set; } = -1;

    /// <summary>
    /// Position
    /// </summary>
    public Position Position { get; set; }

    /// <summary>
    /// Validate the capture
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool IsValid(out string message)
    {
        // The checks run in a fixed order and stop at the first failure, so only one reason is
        // ever given. For example, a capture with a Position but LineNumber still at -1 gets
        // "LineNumber is not valid", even if the GSD values are also unset.
        message = "";
        if (Position == null)
        {
            message = "Position is null";
            return false;
        }

        if (this.NumberInLine == -1)
        {
            message = "NumberInLine is not valid";
            return false;
        }

        if (this.LineNumber == -1)
        {
            message = "LineNumber is not valid";
            return false;
        }

        // The sentinel is compared exactly, so any other negative value, such as -2, counts as
        // set.
        if (this.MinGSDCm == -1)
        {
            message = "MinGSD is not valid";
            return false;
        }

        if (this.MaxGSDCm == -1)
        {
            message = "GSDMax is not valid";
            return false;
        }

        if (this.TargetGSDCm == -1)
        {
            message = "TargetGSD is not valid";
            return false;
        }

        if (this.DistanceToNextMeters == -1)
        {
            message = "DistanceToNext is not valid";
            return false;
        }

        return true;
    }
}
