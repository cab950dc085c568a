/*
 * Reads and writes PlanCapture as a JSON object of seven named properties, with the nested
 * Position handled by PlanPositionJsonConverter through a private options instance. Read fills a
 * new PlanCapture from whichever known properties appear. It then throws JsonException, carrying
 * the check's message, if IsValid fails. Write emits all seven properties every time.
 */
using VelvaTo.FlightManagement.Helpers;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class PlanCaptureJsonConverter : JsonConverter<PlanCapture>
    {
        /// <summary>
        /// Carries PlanPositionJsonConverter, so Position is read and written in that converter's
        /// Latitude/Longitude/Altitude form whatever options the caller passed.
        /// </summary>
        private readonly JsonSerializerOptions _options;

        public PlanCaptureJsonConverter()
        {
            _options = new JsonSerializerOptions { WriteIndented = true, Converters = { new PlanPositionJsonConverter() } };
        }

        public override PlanCapture Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException("bad PlanCapture json format"); }
            PlanCapture result = new PlanCapture();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) { break; }
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Steps onto the property's value; names outside the switch are ignored and
                    // leave that field at PlanCapture's default.
                    reader.Read();
                    switch (propertyName)
                    {
                        case "Position":
                            result.Position = JsonSerializer.Deserialize<Position>(ref reader, _options);
                            break;
                        case "NumberInLine":
                            // GetInt32 throws on fractional or out-of-range numbers, so a
                            // NumberInLine such as 2.5 fails the read.
                            result.NumberInLine = reader.GetInt32();
                            break;
                        case "LineNumber":
                            result.LineNumber = reader.GetInt32();
                            break;
                        case "MinGSDCm":
                            result.MinGSDCm = reader.GetDouble();
                            break;
                        case "MaxGSDCm":
                            result.MaxGSDCm = reader.GetDouble();
                            break;
                        case "TargetGSDCm":
                            result.TargetGSDCm = reader.GetDouble();
                            break;
                        case "DistanceToNextMeters":
                            result.DistanceToNextMeters = reader.GetDouble();
                            break;
                    }
                }
            }

            // Validation runs only after every property is read, so properties may come in any
            // order; what counts as valid is decided by PlanCapture.IsValid.
            if (!result.IsValid(out string errorMsg))
            {
                throw new JsonException("Bad PlanCapture json format: " + errorMsg);
            }

            return result;
        }

        public override void Write(Utf8JsonWriter writer, PlanCapture value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Position");
            // Uses _options, not the caller's options, so Position is always written in the form
            // Read parses back.
            JsonSerializer.Serialize(writer, value.Position, _options);
            writer.WriteNumber("NumberInLine", value.NumberInLine);
            writer.WriteNumber("LineNumber", value.LineNumber);
            writer.WriteNumber("MinGSDCm", value.MinGSDCm);
            writer.WriteNumber("MaxGSDCm", value.MaxGSDCm);
            writer.WriteNumber("TargetGSDCm", value.TargetGSDCm);
            writer.WriteNumber("DistanceToNextMeters", value.DistanceToNextMeters);
            writer.WriteEndObject();
        }
    }
}
