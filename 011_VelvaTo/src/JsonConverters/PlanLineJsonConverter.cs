/*
 * Reads and writes PlanLine as a JSON object with four scalar fields and a Captures array. Each
 * capture is handed to JsonSerializer with the caller's options, so the PlanCapture converter must
 * be reachable there for captures to be parsed and validated. After reading, the line's own
 * IsValid check decides whether a JsonException is thrown.
 */
using VelvaTo.FlightManagement.Helpers;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class PlanLineJsonConverter : JsonConverter<PlanLine>
    {
        public override PlanLine Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException("bad PlanLine json format"); }
            PlanLine result = new PlanLine();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) { break; }
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves onto the value; unknown names are ignored and leave PlanLine's
                    // defaults in place.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "Id":
                            result.Id = reader.GetInt32();
                            break;
                        case "AltitudeMeters":
                            result.AltitudeMeters = reader.GetDouble();
                            break;
                        case "MaxSpeedKnots":
                            result.MaxSpeedKnots = reader.GetDouble();
                            break;
                        case "Segment":
                            result.Segment = reader.GetInt32();
                            break;
                        case "Captures":
                            reader.Read();
                            // After the first Read the reader is on the first capture's
                            // StartObject, or on EndArray if the array is empty. Each Deserialize
                            // ends on the capture's EndObject, and the next Read moves past it.
                            // Captures are appended, so they keep their JSON order.
                            while (reader.TokenType != JsonTokenType.EndArray)
                            {
                                result.Captures.Add(JsonSerializer.Deserialize<PlanCapture>(ref reader, options));
                                reader.Read();
                            }
                            break;
                    }
                }
            }

            // The line is checked only after all its fields and captures are set, so IsValid sees
            // the complete line whatever the property order.
            if (!result.IsValid(out string errorMsg))
            {
                throw new JsonException("Bad PlanLine json format: " + errorMsg);
            }

            return result;
        }

        public override void Write(Utf8JsonWriter writer, PlanLine value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("Id", value.Id);
            writer.WriteNumber("AltitudeMeters", value.AltitudeMeters);
            writer.WriteNumber("MaxSpeedKnots", value.MaxSpeedKnots);
            writer.WriteNumber("Segment", value.Segment);
            writer.WritePropertyName("Captures");
            writer.WriteStartArray();

            // Captures are written in list order with the caller's options, mirroring how Read
            // parses them.
            foreach (PlanCapture planCapture in value.Captures)
            {
                JsonSerializer.Serialize(writer, planCapture, options);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
    }
}
