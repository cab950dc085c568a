/*
 * Converts CameraColor to and from a JSON string holding the member's name, and rejects any other
 * token type or unknown name with JsonException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters
{
    /// <summary>
    /// Reads and writes CameraColor as its name; only "RGB", "NIR", "Mono", "Red", "Blue" and "RGBN" are accepted, and the match
    /// is case-sensitive.
    /// </summary>
    internal class CameraColorJsonConverter : JsonConverter<CameraColor>
    {
        public override CameraColor Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null or number is rejected here before GetString runs, so value in the switch
            // below is never null.
            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("bad CameraColor json format");
            }

            var value = reader.GetString();

            return value switch
            {
                "RGB" => CameraColor.RGB,
                "NIR" => CameraColor.NIR,
                "Mono" => CameraColor.Mono,
                "Red" => CameraColor.Red,
                "Blue" => CameraColor.Blue,
                "RGBN" => CameraColor.RGBN,
                _ => throw new JsonException("bad CameraColor json format"),
            };
        }

        public override void Write(Utf8JsonWriter writer, CameraColor value, JsonSerializerOptions options)
        {
            // Enum ToString gives the member name, so the six accepted names round-trip; a value
            // whose name is not one of them is written, but Read will reject it.
            writer.WriteStringValue(value.ToString());
        }
    }
}
