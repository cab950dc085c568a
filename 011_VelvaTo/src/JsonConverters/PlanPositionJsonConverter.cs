/*
 * Converts Position to and from a flat JSON object of latitude, longitude and altitude, with no
 * validation of the values.
 */
using VelvaTo.FlightManagement.Helpers;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class PlanPositionJsonConverter : JsonConverter<Position>
    {
        public override Position Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException("bad Position json format"); }
            Position result = new Position();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) { break; }
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Moves onto the value; unknown names are ignored, and fields that never
                    // appear keep Position's defaults.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "Latitude":
                            result.Latitude = reader.GetDouble();
                            break;
                        case "Longitude":
                            result.Longitude = reader.GetDouble();
                            break;
                        case "Altitude":
                            result.Altitude = reader.GetDouble();
                            break;
                        // AltitudeMeters is accepted as a second name for the same field, and if
                        // both appear the later one wins: Altitude 100 followed by AltitudeMeters
                        // 120 gives 120.
                        case "AltitudeMeters":
                            result.Altitude = reader.GetDouble();
                            break;
                    }
                }
            }
            return result;
        }

        public override void Write(Utf8JsonWriter writer, Position value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("Latitude", value.Latitude);
            writer.WriteNumber("Longitude", value.Longitude);
            // Only the Altitude name is written, so input that used AltitudeMeters comes back
            // under Altitude after a round trip.
            writer.WriteNumber("Altitude", value.Altitude);
            writer.WriteEndObject();
        }
    }
}
