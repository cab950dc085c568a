/*
 * Converts Sensor to and from a JSON object holding the PixelSizeUm, WidthMm and HeightMm sizes
 * and the PixelsWidth and PixelsHeight counts. Read sets only the properties it finds and performs
 * no checks, so missing or mismatched values pass through unchanged.
 */
using VelvaTo.CameraSystem;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class SensorJsonConverter : JsonConverter<Sensor>
    {
        public override Sensor Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The reader must start on StartObject; any other token throws JsonException.
            if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException("bad Sensor json format"); }

            var result = new Sensor();

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) { break; }
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    reader.Read();
                    // Names other than the five handled here fall through the switch and set
                    // nothing.
                    switch (propertyName)
                    {
                        case "PixelSizeUm":
                            result.PixelSizeUm = reader.GetDouble();
                            break;
                        case "WidthMm":
                            result.WidthMm = reader.GetDouble();
                            break;
                        case "HeightMm":
                            result.HeightMm = reader.GetDouble();
                            break;
                        case "PixelsWidth":
                            // Pixel counts are read with GetInt32, so a value such as 4000.5, or
                            // one beyond int range, throws, while the sizes accept any double.
                            result.PixelsWidth = reader.GetInt32();
                            break;
                        case "PixelsHeight":
                            result.PixelsHeight = reader.GetInt32();
                            break;
                    }
                }
            }

            return result;
        }

        public override void Write(Utf8JsonWriter writer, Sensor value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // All five values are written on every call, in the order Read lists them.
            writer.WriteNumber("PixelSizeUm", value.PixelSizeUm);
            writer.WriteNumber("WidthMm", value.WidthMm);
            writer.WriteNumber("HeightMm", value.HeightMm);
            writer.WriteNumber("PixelsWidth", value.PixelsWidth);
            writer.WriteNumber("PixelsHeight", value.PixelsHeight);
            writer.WriteEndObject();
        }
    }
}
