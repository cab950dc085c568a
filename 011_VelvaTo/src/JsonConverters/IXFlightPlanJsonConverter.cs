/*
 * Converts IXFlightPlan to and from a JSON object with Version, ExpectedCameraSystem and
 * PlanLines. The two strings are read and written directly. PlanLines, a list of PlanLine, goes to
 * JsonSerializer with the caller's options, so each PlanLine is handled by whatever converter
 * those options resolve.
 */
using VelvaTo.FlightManagement.Helpers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace VelvaTo.JsonConverters
{
    internal class IXFlightPlanJsonConverter : JsonConverter<IXFlightPlan>
    {
        public override IXFlightPlan Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad IXFlightPlan json format");
            }

            // Properties missing from the JSON keep the values this constructor gives, and a
            // PlanLines of JSON null deserializes to null.
            var ixFlightPlan = new IXFlightPlan();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    reader.Read();
                    switch (propertyName)
                    {
                        case "Version":
                            // Version is kept as the string it was written as; nothing here parses
                            // or compares it.
                            ixFlightPlan.Version = reader.GetString();
                            break;
                        case "ExpectedCameraSystem":
                            ixFlightPlan.ExpectedCameraSystem = reader.GetString();
                            break;
                        case "PlanLines":
                            ixFlightPlan.PlanLines = JsonSerializer.Deserialize<List<PlanLine>>(ref reader, options);
                            break;
                        default:
                            // Ignorez les propriétés non reconnues
                            break;
                    }
                }
            }

            return ixFlightPlan;
        }

        public override void Write(Utf8JsonWriter writer, IXFlightPlan value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString("Version", value.Version);
            writer.WriteString("ExpectedCameraSystem", value.ExpectedCameraSystem);
            writer.WritePropertyName("PlanLines");
            // A null PlanLines is written as JSON null, and an empty list is written as [].
            JsonSerializer.Serialize(writer, value.PlanLines, options);
            writer.WriteEndObject();
        }
    }
}
