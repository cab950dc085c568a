/*
 * Holds a flight plan as a version string, an expected camera system and a list of plan lines. It
 * is converted to and from JSON text with System.Text.Json, through the custom converter attached
 * to the class.
 */
namespace VelvaTo.FlightManagement.Helpers;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using JsonConverters;

[JsonConverter(typeof(IXFlightPlanJsonConverter))]
public class IXFlightPlan
{
    public IXFlightPlan()
    {
        this.PlanLines = new List<PlanLine>();
        // A new plan starts with version "1.0" and an empty list, so a fresh instance never has a
        // null PlanLines.
        this.Version = "1.0";
    }

    /// <summary>
    /// Deserializer from json
    /// </summary>
    public static IXFlightPlan Deserialize(string data)
    {
        return JsonSerializer.Deserialize<IXFlightPlan>(data);
    }

    public string Version { get; set; }

    public string ExpectedCameraSystem { get; set; }

    public List<PlanLine> PlanLines { get; set; }

    /// <summary>
    /// convert class to a Json object
    /// </summary>
    public string Serialize()
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
        };
        return JsonSerializer.Serialize(this, options);
    }
}
