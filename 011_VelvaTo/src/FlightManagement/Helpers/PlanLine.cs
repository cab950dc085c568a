namespace VelvaTo.FlightManagement.Helpers;

using System.Collections.Generic;
using System.Text.Json.Serialization;
using JsonConverters;

/// <summary>
/// A planned flight line with its captures. -1 means "not set", as in PlanCapture.
/// </summary>
[JsonConverter(typeof(PlanLineJsonConverter))]
public class PlanLine
{
    public int Id { get; set; } = -1;

    public double AltitudeMeters { get; set; } = -1;

    public double MaxSpeedKnots { get; set; } = -1;

    public int Segment { get; set; }

    public List<PlanCapture> Captures { get; set; } = new List<PlanCapture>();

    /// <summary>
    /// Validate the line and each of its captures; only the first failure is reported.
    /// </summary>
    public bool IsValid(out string message)
    {
        message = "";
        if (this.Id == -1)
        {
            message = "Id is not valid";
            return false;
        }

        if (this.AltitudeMeters == -1)
        {
            message = "AltitudeMeters is not valid";
            return false;
        }

        if (this.MaxSpeedKnots == -1)
        {
            message = "MaxSpeedKnots is not valid";
            return false;
        }

        foreach (var capture in this.Captures)
        {
            if (!capture.IsValid(out string captureMessage))
            {
                message = $"Capture {capture.NumberInLine}: {captureMessage}";
                return false;
            }
        }

        return true;
    }
}
