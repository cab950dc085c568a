/*
 * Converts FieldOfView to and from a JSON object with the numbers WidthDegree, HeightDegree and
 * DiagonalDegree. Read fills a new instance by property name, and Write always emits all three.
 * Neither method derives one angle from the others, so each value is stored exactly as given.
 */
using VelvaTo.CameraSystem;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvaTo.JsonConverters
{
    internal class FieldOfViewJsonConverter : JsonConverter<FieldOfView>
    {
        public override FieldOfView Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("bad FieldOfView json format");
            }

            // Any of the three names missing from the JSON leaves that property at FieldOfView's
            // default.
            FieldOfView FOV = new();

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
                        case "WidthDegree":
                            // GetDouble throws if the value is not a JSON number, for example a
                            // quoted "60".
                            FOV.WidthDegree = reader.GetDouble();
                            break;
                        case "HeightDegree":
                            FOV.HeightDegree = reader.GetDouble();
                            break;
                        case "DiagonalDegree":
                            FOV.DiagonalDegree = reader.GetDouble();
                            break;
                        default:
                            // Ignorez les propriétés non reconnues
                            break;
                    }
                }
            }

            return FOV;
        }

        public override void Write(Utf8JsonWriter writer, FieldOfView value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // Values must be finite, because WriteNumber throws ArgumentException for NaN or
            // infinity.
            writer.WriteNumber("WidthDegree", value.WidthDegree);
            writer.WriteNumber("HeightDegree", value.HeightDegree);
            writer.WriteNumber("DiagonalDegree", value.DiagonalDegree);

            writer.WriteEndObject();
        }
    }
}
